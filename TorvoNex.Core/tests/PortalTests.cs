/*
 * Integration tests run against a portal server process that is started once for the whole test
 * class. The fixture builds a releases folder, launches the server with `dotnet`, points ApiConfig
 * at it and waits until it answers. The login, heartbeat and HWID tests expect refusals with
 * status 403. The update test first checks version comparison. It then runs this test assembly as
 * a separate process to launch the updater, and waits until the package's file shows up in a
 * target folder.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using TorvoNex.Core.Services;

namespace TorvoNex.Core.Tests;

/// <summary>
/// Starts the portal stand-in (stubs/PortalServer) on a free 127.0.0.1 port, with a releases folder
/// holding one package whose files sit under a single top-level folder, and points ApiConfig at it.
/// </summary>
public sealed class PortalFixture : IDisposable
{
    /// <summary>
    /// Found by walking up the parent folders from the test output folder until one holds both
    /// `stubs` and `TorvoNex.Core`.
    /// </summary>
    public static readonly string RepoRoot = FindRoot(AppContext.BaseDirectory);
    public string Url { get; }
    private readonly Process _server;

    public PortalFixture()
    {
        var releases = Directory.CreateTempSubdirectory("tnx-releases").FullName;
        var package = Directory.CreateTempSubdirectory("tnx-package").FullName;
        Directory.CreateDirectory(Path.Combine(package, "TorvoNex-9.1.0", "data"));
        File.WriteAllText(Path.Combine(package, "TorvoNex-9.1.0", "data", "new.txt"), "v9.1.0");
        ZipFile.CreateFromDirectory(package, Path.Combine(releases, "TorvoNex-9.1.0.zip"));
        // This file is not a zip. The update check must still report 9.1.0 as the latest version.
        File.WriteAllText(Path.Combine(releases, "TorvoNex-1.0.0.zip"), "older release, never served");

        var port = FreePort();
        Url = $"http://127.0.0.1:{port}";
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(Built("stubs/PortalServer/bin", "PortalServer.dll"));
        psi.ArgumentList.Add(releases);
        psi.ArgumentList.Add(port.ToString());
        _server = Process.Start(psi)!;
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        ApiConfig.HeartbeatServer = Url;

        using var http = new HttpClient();
        // Tries up to 200 times, 100 ms apart, which is about 20 s. Any HTTP response counts as
        // started, even an error status; only connection failures retry.
        for (var i = 0; i < 200; i++)
        {
            try { http.GetAsync(Url + ApiConfig.UpdatePath).GetAwaiter().GetResult().Dispose(); return; }
            catch (HttpRequestException) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("Portal stand-in did not start.");
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick a free port. The listener is stopped before returning so
    /// the caller can bind that port. The login test also uses this to get an address where nothing
    /// listens.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Takes the newest match by write time, so the latest build output is used when several
    /// configuration folders hold the file.
    /// </summary>
    public static string Built(string dir, string file) =>
        Directory.GetFiles(Path.Combine(RepoRoot, dir), file, SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();

    private static string FindRoot(string dir) =>
        Directory.Exists(Path.Combine(dir, "stubs")) && Directory.Exists(Path.Combine(dir, "TorvoNex.Core")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/', '\\'))!);

    /// <summary>
    /// Kills the server together with any child processes it started.
    /// </summary>
    public void Dispose() => _server.Kill(entireProcessTree: true);
}

public class PortalTests(PortalFixture portal) : IClassFixture<PortalFixture>
{
    [Fact]
    public async Task LoginIsRefusedWithStatusAndMessage_OrStatus0WhenNothingListens()
    {
        AuthService.Instance.BaseUrl = portal.Url;
        var refused = await AuthService.Instance.LoginAsync("alice", "secret", AppUpdateService.GetCurrentVersion(), "en");
        Assert.False(refused.Success);
        Assert.Equal(403, refused.StatusCode);
        Assert.Contains("Refused", refused.Message);
        Assert.Null(refused.SecurityTicket);
        Assert.Null(AuthService.Instance.VerifiedTicket);

        // Status 0 stands for "no HTTP response at all".
        AuthService.Instance.BaseUrl = "http://127.0.0.1:" + PortalFixture.FreePort();
        var unreachable = await AuthService.Instance.LoginAsync("alice", "secret", "1.0.0", "en");
        Assert.False(unreachable.Success);
        Assert.Equal(0, unreachable.StatusCode);
    }

    [Fact]
    public async Task HeartbeatAndHwidCallsAreRefused()
    {
        using var heartbeat = new HeartbeatService { BaseUrl = portal.Url };
        var failedEvents = 0;
        heartbeat.HeartbeatFailed += (_, _) => failedEvents++;
        var result = await heartbeat.SendHeartbeatAsync();
        Assert.False(result.Success);
        Assert.Equal(403, result.StatusCode);
        Assert.Equal(1, failedEvents);
        Assert.False(heartbeat.LastHeartbeatSuccess);

        HwidApiService.Instance.BaseUrl = portal.Url;
        Assert.Equal(403, (await HwidApiService.Instance.SetHwidAsync(hwid: null)).StatusCode);
        Assert.False(await HwidApiService.Instance.ValidateLocalHwidAsync());
    }

    [Fact]
    public async Task UpdateFoundDownloadedStagedAndAppliedByTheUpdater()
    {
        // Reporting 1.0.0 as the current version makes 9.1.0 newer. With 9.1.0 reported, the
        // versions are equal and no update is offered.
        var info = await AppUpdateService.Instance.CheckForUpdatesAsync(currentVersionOverride: "1.0.0");
        Assert.True(info.IsUpdateAvailable);
        Assert.Equal("9.1.0", info.LatestVersion);
        Assert.False((await AppUpdateService.Instance.CheckForUpdatesAsync(currentVersionOverride: "9.1.0")).IsUpdateAvailable);

        var target = Directory.CreateTempSubdirectory("tnx-target").FullName;
        File.WriteAllText(Path.Combine(target, "keep.txt"), "kept");
        var psi = new ProcessStartInfo("dotnet");
        // The arguments follow Program.Main's `update URL VERSION TARGET UPDATER` pattern.
        foreach (var arg in new[] { typeof(Program).Assembly.Location, "update", info.DownloadUrl, info.LatestVersion, target, PortalFixture.Built("TorvoNex.Update/bin", "TorvoNex.Update.exe") })
            psi.ArgumentList.Add(arg);
        Process? xvfb = null;
        if (!OperatingSystem.IsWindows() && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
        {
            // The updater is a WinForms program: under Mono it needs an X display even when silent.
            xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { RedirectStandardOutput = true })!;
            // With `-displayfd 1`, Xvfb writes its display number to standard output, so the first
            // line read gives the display.
            psi.Environment["DISPLAY"] = ":" + xvfb.StandardOutput.ReadLine();
        }
        try
        {
            using var app = Process.Start(psi)!;
            await app.WaitForExitAsync();
            Assert.Equal(0, app.ExitCode);
            var applied = Path.Combine(target, "data", "new.txt");
            // Exit code 0 only means the launcher finished. The updater applies the package after
            // that process ends, so this polls up to 300 × 100 ms. It waits for the full 6 bytes
            // of "v9.1.0" to avoid reading a half-written file.
            for (var i = 0; i < 300 && !(File.Exists(applied) && new FileInfo(applied).Length == 6); i++)
                await Task.Delay(100);
            // data/new.txt lands directly under target, so the package's top-level TorvoNex-9.1.0
            // folder is not kept.
            Assert.Equal("v9.1.0", File.ReadAllText(applied));
            // A file the package does not contain must survive the update.
            Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "keep.txt")));
        }
        finally
        {
            xvfb?.Kill();
        }
    }
}
