/*
 * A REST client that reads and registers this machine's HWID at the portal's HWID endpoint. Every
 * public call builds an HttpRequestMessage and passes it to SendAsync. SendAsync adds the locale
 * and X-Hwid headers and, when credentials are set, Basic authorization. It then turns any reply
 * into an HwidApiResponse whose Success and StatusCode come from the HTTP status. AuthService sets
 * BaseUrl and the credentials after login, and ClearAuth empties the credentials.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using TorvoNex.Core.Data;
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Network;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// REST client for the HWID registered on the portal (Basic auth). Its BaseUrl and credentials are
    /// also what HeartbeatService falls back to.
    /// </summary>
    public class HwidApiService : IHwidApiService
    {
        private static readonly Lazy<HwidApiService> _instance = new(() => new HwidApiService());
        /// <summary>
        /// Web defaults use camelCase names and case-insensitive reading, for both the request body
        /// and the reply.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
        private readonly HttpClient _httpClient = new ExHttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private string _baseUrl = string.Empty;

        public static HwidApiService Instance => _instance.Value;

        public string BaseUrl
        {
            get => _baseUrl;
            // Trailing slashes are trimmed so the appended HwidPath does not double them. An empty
            // value makes Endpoint fall back to the heartbeat server.
            set => _baseUrl = value?.TrimEnd('/') ?? string.Empty;
        }

        public string Username { get; private set; } = string.Empty;
        public string Password { get; private set; } = string.Empty;

        public void SetBasicAuth(string username, string password)
        {
            // A null argument is stored as empty, and empty credentials mean no Authorization
            // header is sent.
            Username = username ?? string.Empty;
            Password = password ?? string.Empty;
        }

        public void ClearAuth() => SetBasicAuth(string.Empty, string.Empty);

        public Task<HwidApiResponse> GetHwidAsync(CancellationToken cancellationToken = default)
            => SendAsync(new HttpRequestMessage(HttpMethod.Get, Endpoint), cancellationToken);

        /// <summary>
        /// Parameters left null are filled from HwidService's cached fingerprint.
        /// </summary>
        public Task<HwidApiResponse> SetHwidAsync(string? hwid = null, HwidDetails? details = null, CancellationToken cancellationToken = default)
            => SetHwidAsync(new HwidSetRequest
            {
                Hwid = hwid ?? HwidService.Instance.GetHwid(),
                Details = details ?? HwidService.Instance.GetDetails()
            }, cancellationToken);

        public Task<HwidApiResponse> SetHwidAsync(HwidSetRequest request, CancellationToken cancellationToken = default)
            => SendAsync(new HttpRequestMessage(HttpMethod.Post, Endpoint) { Content = JsonContent.Create(request, options: JsonOptions) }, cancellationToken);

        public async Task<bool> ValidateLocalHwidAsync(CancellationToken cancellationToken = default)
        {
            var response = await GetHwidAsync(cancellationToken).ConfigureAwait(false);
            // The check passes only when the call succeeded and the server's hwid matches ours
            // after trimming, ignoring case. A missing hwid becomes "" and fails.
            return response.Success && HwidService.Instance.VerifyHwid(response.Hwid ?? string.Empty);
        }

        /// <summary>
        /// This is evaluated on every request, so a later change to BaseUrl applies at once.
        /// </summary>
        private string Endpoint => (string.IsNullOrWhiteSpace(BaseUrl) ? ApiConfig.HeartbeatServer : BaseUrl) + ApiConfig.HwidPath;

        private async Task<HwidApiResponse> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // SendAsync takes ownership of the request and disposes it, content included, once the
            // call has finished.
            using (request)
            {
                ExHttpClient.ApplyLocaleHeaders(request);
                request.Headers.Add("X-Hwid", HwidService.Instance.GetHwid());
                // A header is sent if either value is set. For example, user "alice" and an empty
                // password encode "alice:" in base64.
                if (!string.IsNullOrWhiteSpace(Username) || !string.IsNullOrWhiteSpace(Password))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Username}:{Password}")));
                try
                {
                    using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    HwidApiResponse? parsed = null;
                    // A body that is not JSON, or the JSON literal null, leaves parsed null; the
                    // raw body then becomes the message.
                    try { parsed = JsonSerializer.Deserialize<HwidApiResponse>(body, JsonOptions); } catch (JsonException) { }
                    parsed ??= new HwidApiResponse { Message = body };
                    // The HTTP status always overrides whatever the body says about status or
                    // success.
                    parsed.StatusCode = (int)response.StatusCode;
                    parsed.Success = response.IsSuccessStatusCode;
                    return parsed;
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
                {
                    // When there is no HTTP answer at all, status 0 carries the exception message,
                    // in the same way AuthService reports it.
                    return new HwidApiResponse { StatusCode = 0, Message = ex.Message };
                }
            }
        }
    }
}
