using TorvoNex.Core.Data;

namespace TorvoNex.Core.Interfaces
{public interface IHwidApiService
{string BaseUrl { get; set; }void SetBasicAuth(string username, string password);void ClearAuth();Task<HwidApiResponse> GetHwidAsync(CancellationToken cancellationToken = default);Task<HwidApiResponse> SetHwidAsync(string? hwid = null, HwidDetails? details = null, CancellationToken cancellationToken = default);Task<HwidApiResponse> SetHwidAsync(HwidSetRequest request, CancellationToken cancellationToken = default);Task<bool> ValidateLocalHwidAsync(CancellationToken cancellationToken = default);}}
