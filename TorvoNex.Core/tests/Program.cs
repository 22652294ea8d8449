using TorvoNex.Core.Data;
using TorvoNex.Core.Services;

namespace TorvoNex.Core.Tests;

/// <summary>
/// Entry point when this assembly runs as a process (`dotnet TorvoNex.Core.Tests.dll update URL VERSION TARGET UPDATER`):
/// it prepares and launches the updater the way the app does, then exits like the app, since the
/// updater waits for this process to end (and kills it after 15 s) before applying the package.
/// `hwid` prints this process's HWID.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args is ["hwid"])
        {
            Console.Write(HwidService.Instance.GetHwid());
            return 0;
        }
        if (args is not ["update", var url, var version, var target, var updater]) return 2;
        AppUpdateService.Instance.UpdaterPath = updater;
        var info = new AppUpdateInfo { IsUpdateAvailable = true, DownloadUrl = url, LatestVersion = version };
        return AppUpdateService.Instance.PrepareAndLaunchUpdaterAsync(info, target, silent: true).GetAwaiter().GetResult() ? 0 : 1;
    }
}
