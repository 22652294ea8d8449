namespace TorvoNex.Core.Data
{
    /// <summary>
    /// Result of an update check: the running version against the newest release in the feed.
    /// </summary>
    public class AppUpdateInfo
    {
        public bool IsUpdateAvailable { get; set; }
        public string CurrentVersion { get; set; } = string.Empty;
        public string LatestVersion { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
    }
}
