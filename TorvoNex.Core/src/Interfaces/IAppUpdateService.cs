using TorvoNex.Core.Data;

namespace TorvoNex.Core.Interfaces
{public interface IAppUpdateService
{string UpdateApiUrl { get; set; }Task<AppUpdateInfo> CheckForUpdatesAsync(string? updateUrlOverride = null, string? currentVersionOverride = null, CancellationToken cancellationToken = default);Task<bool> PrepareAndLaunchUpdaterAsync(AppUpdateInfo updateInfo, string? targetDirectory = null, bool silent = false, IProgress<double>? progress = null, CancellationToken cancellationToken = default);bool LaunchUpdater(AppUpdateInfo updateInfo, string? targetDirectory = null, bool silent = false);}}
