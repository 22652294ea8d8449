/*
 * Checks a JSON release feed for a newer version and hands the package to a separate updater
 * process. CheckForUpdatesAsync reads "version" and "url", resolves the URL against the feed and
 * compares versions numerically. The resulting AppUpdateInfo goes to one of two methods:
 * PrepareAndLaunchUpdaterAsync downloads and extracts the zip itself and passes the folder with
 * --source, while LaunchUpdater passes the URL with --url. Both end in Launch, which adds the
 * target folder, this process id, the executable to relaunch and the version to the updater's
 * command line. One HttpClient serves the feed and the download, and callers reach the service
 * through the lazily built Instance.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using TorvoNex.Core.Data;
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Network;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// Checks the release feed ({"version": "...", "url": "..."}) and hands a newer package to
    /// TorvoNex.Update.exe, which waits for this process to exit, applies it and relaunches the app.
    /// </summary>
    public class AppUpdateService : IAppUpdateService
    {
        /// <summary>
        /// With its default mode, Lazy&lt;T&gt; builds the single instance once, even when several
        /// threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<AppUpdateService> _instance = new(() => new AppUpdateService());
        /// <summary>
        /// This one client serves both the small feed request and the whole package download, so
        /// its timeout has to allow for the download.
        /// </summary>
        private readonly HttpClient _httpClient = new ExHttpClient { Timeout = TimeSpan.FromMinutes(5) };
        private string _updateApiUrl = string.Empty;

        public static AppUpdateService Instance => _instance.Value;

        public string UpdateApiUrl
        {
            // An empty or whitespace value falls back to ApiConfig.HeartbeatServer +
            // ApiConfig.UpdatePath, so assigning null or "" restores the default.
            get => string.IsNullOrWhiteSpace(_updateApiUrl) ? ApiConfig.HeartbeatServer + ApiConfig.UpdatePath : _updateApiUrl;
            set => _updateApiUrl = value ?? string.Empty;
        }

        /// <summary>The updater program; by default beside the app.</summary>
        public string UpdaterPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "TorvoNex.Update.exe");

        /// <summary>
        /// The installed version is the heartbeat's client version string, so both report the same
        /// number.
        /// </summary>
        public static string GetCurrentVersion() => HeartbeatService.GetClientVersion();

        public async Task<AppUpdateInfo> CheckForUpdatesAsync(string? updateUrlOverride = null, string? currentVersionOverride = null, CancellationToken cancellationToken = default)
        {
            var feedUrl = string.IsNullOrWhiteSpace(updateUrlOverride) ? UpdateApiUrl : updateUrlOverride;
            // Only null selects the real version; an empty override stays empty, fails
            // Version.TryParse below and makes IsUpdateAvailable false.
            var info = new AppUpdateInfo { CurrentVersion = currentVersionOverride ?? GetCurrentVersion() };
            using var response = await _httpClient.GetAsync(feedUrl, cancellationToken).ConfigureAwait(false);
            // A non-success status, a body that is not JSON or a missing "version" or "url"
            // property all throw to the caller; this method catches nothing.
            response.EnsureSuccessStatusCode();
            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            info.LatestVersion = doc.RootElement.GetProperty("version").GetString() ?? string.Empty;
            var url = doc.RootElement.GetProperty("url").GetString() ?? string.Empty;
            // A relative package URL is taken relative to the feed.
            info.DownloadUrl = new Uri(new Uri(feedUrl), url).ToString();
            // Version compares part by part, so "1.10.0" counts as newer than "1.9.2". If either
            // string fails to parse, the result is false, so an update is never offered.
            info.IsUpdateAvailable = Version.TryParse(info.LatestVersion, out var latest)
                && Version.TryParse(info.CurrentVersion, out var current)
                && latest > current;
            return info;
        }

        /// <summary>
        /// Downloads and extracts the package into a temp staging folder (a single top-level folder is
        /// unwrapped), then starts the updater with --source. The caller exits the app afterwards.
        /// </summary>
        public async Task<bool> PrepareAndLaunchUpdaterAsync(AppUpdateInfo updateInfo, string? targetDirectory = null, bool silent = false, IProgress<double>? progress = null, CancellationToken cancellationToken = default)
        {
            // A GUID in "N" form gives each run its own staging folder, and the zip sits beside it
            // under the same name plus ".zip".
            var workDir = Path.Combine(Path.GetTempPath(), "TorvoNex_Update_" + Guid.NewGuid().ToString("N"));
            var zipPath = workDir + ".zip";
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so the body streams
                // to disk instead of being buffered in memory, and progress can be reported as
                // bytes come in.
                using (var response = await _httpClient.GetAsync(updateInfo.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    // Without a Content-Length header total is -1, so no intermediate progress is
                    // reported and only the final 100 appears.
                    var total = response.Content.Headers.ContentLength ?? -1;
                    await using var input = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                    await using var output = File.Create(zipPath);
                    var buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = await input.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                        done += read;
                        // Example: 40,960 of 163,840 bytes reports 25.
                        if (total > 0) progress?.Report(done * 100.0 / total);
                    }
                }
                ZipFile.ExtractToDirectory(zipPath, workDir);
                var source = workDir;
                // The list pattern matches exactly one subdirectory. A zip holding only "App/..."
                // stages from workDir/App, while loose root files or several folders leave source
                // at workDir.
                if (Directory.GetFiles(workDir).Length == 0 && Directory.GetDirectories(workDir) is [var single])
                    source = single;
                progress?.Report(100);
                // workDir is kept on purpose, because the updater reads it after this method has
                // returned.
                return Launch(updateInfo, ["--source", source], targetDirectory, silent);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation is excluded from this filter and reaches the caller. Every other
                // failure is logged and reported as false.
                AppConsole.Error(ex, $"Update preparation failed: {ex.Message}", nameof(AppUpdateService));
                return false;
            }
            finally
            {
                // This runs on success, failure and cancellation alike. Any error, such as a file
                // that is still locked, is swallowed. Only the zip is removed; the extracted
                // folder remains.
                try { File.Delete(zipPath); } catch { }
            }
        }

        /// <summary>Starts the updater with --url: it downloads and applies the package itself.</summary>
        public bool LaunchUpdater(AppUpdateInfo updateInfo, string? targetDirectory = null, bool silent = false)
            => Launch(updateInfo, ["--url", updateInfo.DownloadUrl], targetDirectory, silent);

        /// <summary>
        /// Both entry points come here. The argument order is payload first, then --target, --pid,
        /// --launch, --version and, when silent is set, --silent.
        /// </summary>
        private bool Launch(AppUpdateInfo updateInfo, string[] payload, string? targetDirectory, bool silent)
        {
            try
            {
                // A missing updater is reported as false without throwing, before any process is
                // started.
                if (!File.Exists(UpdaterPath))
                {
                    AppConsole.Error($"Updater not found: {UpdaterPath}", nameof(AppUpdateService));
                    return false;
                }
                // A .exe starts directly only on Windows; elsewhere the net48 updater runs under Mono.
                var psi = new ProcessStartInfo(OperatingSystem.IsWindows() ? UpdaterPath : "mono") { UseShellExecute = false };
                // On other systems the updater path becomes mono's first argument, ahead of the
                // payload.
                if (!OperatingSystem.IsWindows())
                    psi.ArgumentList.Add(UpdaterPath);
                foreach (var arg in payload)
                    psi.ArgumentList.Add(arg);
                psi.ArgumentList.Add("--target");
                // When no target is given, the updater is pointed at this application's own
                // folder.
                psi.ArgumentList.Add(targetDirectory ?? AppContext.BaseDirectory);
                psi.ArgumentList.Add("--pid");
                // Passing this process id lets the updater wait until the app has exited before it
                // replaces files.
                psi.ArgumentList.Add(Environment.ProcessId.ToString());
                psi.ArgumentList.Add("--launch");
                psi.ArgumentList.Add("TorvoNex.exe");
                psi.ArgumentList.Add("--version");
                psi.ArgumentList.Add(updateInfo.LatestVersion);
                if (silent)
                    psi.ArgumentList.Add("--silent");
                AppConsole.Log($"Starting updater for v{updateInfo.LatestVersion}", nameof(AppUpdateService));
                // True only means the updater process started, not that the update was applied.
                return Process.Start(psi) != null;
            }
            catch (Exception ex)
            {
                // Errors while starting the process, such as a missing mono, end here as false.
                AppConsole.Error(ex, $"Updater launch failed: {ex.Message}", nameof(AppUpdateService));
                return false;
            }
        }
    }
}
