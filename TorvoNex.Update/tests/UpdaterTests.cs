/*
 * Runs the updater end to end. Each test starts its Program.Main by reflection with command-line
 * arguments on one shared STA thread, finds its forms through Application.OpenForms and drives
 * them with Invoke, while PackageServer serves the package over HTTP on the loopback address.
 * Results are judged from disk: files copied into the target folder, a launched.txt written by a
 * small compiled TorvoNex.exe when the updater starts it, an installer's marker file and an error
 * log. Tests wait on the Task from RunMain with a timeout, so an updater that hangs fails the Wait
 * instead of blocking the run.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TorvoNex.Update.Services;
using Xunit;

namespace TorvoNex.Update.Tests;

// The updater's jobs run through Program.Main as the user starts it (needs a display: run under Xvfb).
[Collection("ui")]
public class UpdaterJobTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder; Target inside it is not created here, so
    /// tests can check that a failed update leaves it missing.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tnu_" + Guid.NewGuid().ToString("N"))).FullName;
    private string Target => Path.Combine(_dir, "target");

    /// <summary>
    /// Cleanup errors are ignored so a leftover file cannot fail a test that passed.
    /// </summary>
    public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

    // Mono's WinForms keeps its message plumbing on the first UI thread, so every run shares one STA thread.
    private static readonly System.Collections.Concurrent.BlockingCollection<Action> UiQueue = StartUiThread();

    /// <summary>
    /// The consumer runs queued actions one at a time in order, so a Main still running holds back
    /// the next; as a background thread it does not keep the test process alive.
    /// </summary>
    private static System.Collections.Concurrent.BlockingCollection<Action> StartUiThread()
    {
        var queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        var t = new Thread(() => { foreach (var work in queue.GetConsumingEnumerable()) work(); }) { IsBackground = true };
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        return queue;
    }

    private static Task RunMain(params string[] args)
    {
        // Main is non-public and static, so it is found by assembly-qualified type name with
        // matching binding flags.
        var main = Type.GetType("TorvoNex.Update.Program, TorvoNex.Update")!.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!;
        var done = new TaskCompletionSource<bool>();
        // The completion is set in finally, so the returned task finishes whether Main returns or
        // throws.
        UiQueue.Add(() => { try { main.Invoke(null, new object[] { args }); } finally { done.SetResult(true); } });
        return done.Task;
    }

    private static Form WaitForm(string title)
    {
        var sw = Stopwatch.StartNew();
        while (sw.Elapsed.TotalSeconds < 30)
        {
            // The open forms are copied to an array before searching, and a form matches only on
            // its exact title.
            var f = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(x => x.Text == title);
            if (f != null) return f;
            Thread.Sleep(100);
        }
        // After 30 seconds without a match, the title is reported in a TimeoutException.
        throw new TimeoutException(title);
    }

    /// <summary>
    /// Reads a private instance field by name; if no field has that name, the lookup returns null
    /// and the call on it throws.
    /// </summary>
    private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(o)!;

    // A managed TorvoNex.exe that records that it was started.
    internal static void WriteLaunchTarget(string dir)
    {
        Directory.CreateDirectory(dir);
        // The compiled program writes launched.txt beside its own assembly, which is how tests see
        // that the updater started it.
        var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "TorvoNex.exe") },
            "class P { static void Main() { System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"launched.txt\"), \"ok\"); } }");
        Assert.False(result.Errors.HasErrors);
    }

    private static bool Eventually(Func<bool> check)
    {
        var sw = Stopwatch.StartNew();
        while (!check() && sw.Elapsed.TotalSeconds < 20) Thread.Sleep(100);
        // The check runs once more after the 20-second limit, so the result reflects the final
        // state.
        return check();
    }

    [Fact]
    public void NoSourceAndNoUrl_ShowsUsage()
    {
        var t = RunMain();
        var box = WaitForm("TorvoNex Updater");
        // Closing the box on its own thread lets Main return, and the 10-second wait confirms that
        // it did.
        box.Invoke(new Action(box.Close));
        Assert.True(t.Wait(10000));
    }

    [Fact]
    public void Source_CopiesTreeOverReadOnlyFiles_ThenLaunches()
    {
        var staged = Path.Combine(_dir, "staged");
        WriteLaunchTarget(staged);
        Directory.CreateDirectory(Path.Combine(staged, "sub"));
        File.WriteAllText(Path.Combine(staged, "sub", "b.txt"), "new");
        Directory.CreateDirectory(Path.Combine(Target, "sub"));
        File.WriteAllText(Path.Combine(Target, "sub", "b.txt"), "old");
        // The old file is read-only, and the next assertion expects "new", so the copy has to
        // replace it anyway.
        File.SetAttributes(Path.Combine(Target, "sub", "b.txt"), FileAttributes.ReadOnly);

        Assert.True(RunMain("--source", staged, "--target", Target, "--launch", "TorvoNex.exe").Wait(30000));
        Assert.Equal("new", File.ReadAllText(Path.Combine(Target, "sub", "b.txt")));
        Assert.True(Eventually(() => File.Exists(Path.Combine(Target, "launched.txt"))));
    }

    [Fact]
    public void Url_DownloadsUnwrapsAppliesAndRelaunches()
    {
        var pkg = Path.Combine(_dir, "pkg");
        // The package holds one versioned folder, while TorvoNex.exe is expected at the root of
        // Target, so the updater must lift that folder's contents out.
        WriteLaunchTarget(Path.Combine(pkg, "TorvoNex_v2.0.0"));
        using var server = new PackageServer(ZipOf(pkg));

        var t = RunMain("--url", server.Url, "--version", "2.0.0", "--target", Target);
        var form = WaitForm("TorvoNex Updater v2.0.0");
        // The title text comes from the --version argument and is read from a private label.
        Assert.Equal("Updating to TorvoNex v2.0.0", Field<Label>(form, "_lblTitle").Text);
        Assert.True(t.Wait(30000));
        Assert.True(File.Exists(Path.Combine(Target, "TorvoNex.exe")));
        Assert.True(Eventually(() => File.Exists(Path.Combine(Target, "launched.txt"))));
    }

    [Fact]
    public void Url_ExeInstallerRunsUnderAnExeName()
    {
        var marker = Path.Combine(_dir, "installer.txt");
        var installer = Path.Combine(_dir, "setup.exe");
        // The installer writes its own entry assembly path into the marker, so the extension shows
        // the file name the updater gave the download, even though the URL ends in .zip.
        var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = installer },
            "class P { static void Main() { System.IO.File.WriteAllText(@\"" + marker + "\", System.Reflection.Assembly.GetEntryAssembly().Location); } }");
        Assert.False(result.Errors.HasErrors);
        using var server = new PackageServer(File.ReadAllBytes(installer));

        Assert.True(RunMain("--url", server.Url, "--target", Target, "--silent").Wait(30000));
        Assert.Equal(".exe", Path.GetExtension(File.ReadAllText(marker)));
    }

    [Fact]
    public void NotAZip_FormReportsErrorAndButtonCloses()
    {
        // An HTML page is served instead of a package. The error box is closed first, then the
        // main form's button must change to Close before clicking it ends Main.
        using var server = new PackageServer(System.Text.Encoding.UTF8.GetBytes("<!DOCTYPE html><html>404</html>"));
        var t = RunMain("--url", server.Url, "--version", "2.0.0", "--target", Target);
        var error = WaitForm("Update Error");
        error.Invoke(new Action(error.Close));
        var form = WaitForm("TorvoNex Updater v2.0.0");
        var button = Field<Button>(form, "_btnCancel");
        // The button text is read through Invoke because the form belongs to the UI thread.
        Assert.True(Eventually(() => (string)form.Invoke(new Func<string>(() => button.Text)) == "Close"));
        form.Invoke(new Action(button.PerformClick));
        Assert.True(t.Wait(10000));
        // A failed update must leave the target folder uncreated.
        Assert.False(Directory.Exists(Target));
    }

    [Fact]
    public void Silent_FailureIsWrittenToLogInTarget()
    {
        // Target exists beforehand so the silent run has a folder to write its error log into.
        Directory.CreateDirectory(Target);
        // The bytes begin a gzip header rather than a zip archive, and the log is expected to name
        // GZIP.
        using var server = new PackageServer(new byte[] { 0x1F, 0x8B, 8, 0 });
        Assert.True(RunMain("--url", server.Url, "--target", Target, "--silent").Wait(30000));
        Assert.Contains("GZIP", File.ReadAllText(Path.Combine(Target, "update_error.log")));
    }

    [Fact]
    public void Pid_WaitsForTheAppToExitBeforeApplying()
    {
        var staged = Path.Combine(_dir, "staged");
        Directory.CreateDirectory(staged);
        File.WriteAllText(Path.Combine(staged, "a.txt"), "new");
        // The app is a sleep process that exits after about 3 seconds; an elapsed time of at least
        // 2.5 seconds shows the updater waited for it. This needs a sleep command on the path.
        using var app = Process.Start("sleep", "3")!;
        var sw = Stopwatch.StartNew();
        Assert.True(RunMain("--source", staged, "--target", Target, "--pid", app.Id.ToString(), "--silent").Wait(30000));
        Assert.True(app.HasExited);
        Assert.InRange(sw.Elapsed.TotalSeconds, 2.5, 15);
        Assert.True(File.Exists(Path.Combine(Target, "a.txt")));
    }

    [Fact]
    public void AbortUpdate_CancelsRunningDownload()
    {
        // 4 MiB in 16 KiB chunks with 50 ms pauses makes 256 chunks, about 12.8 seconds, which
        // leaves time to cancel mid-download.
        using var server = new PackageServer(new byte[4 * 1024 * 1024], slow: true);
        var t = RunMain("--url", server.Url, "--version", "2.0.0", "--target", Target);
        var form = WaitForm("TorvoNex Updater v2.0.0");
        var percent = Field<Label>(form, "_lblPercent");
        // Cancel is clicked only after the percent label moves off 0%, so the download is known to
        // have started.
        Assert.True(Eventually(() => (string)form.Invoke(new Func<string>(() => percent.Text)) != "0%"));
        form.Invoke(new Action(Field<Button>(form, "_btnCancel").PerformClick));
        Assert.True(t.Wait(10000));
        // Completed stays false because the server never finished writing the body.
        Assert.False(server.Completed);
        Assert.False(Directory.Exists(Target));
    }

    internal static byte[] ZipOf(string folder)
    {
        // The zip is written beside the folder rather than inside it, so the archive does not
        // contain itself.
        var zip = folder + ".zip";
        ZipFile.CreateFromDirectory(folder, zip);
        return File.ReadAllBytes(zip);
    }
}

// Serves one package on 127.0.0.1, optionally slowly.
internal sealed class PackageServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Url { get; }
    public bool Completed { get; private set; }

    public PackageServer(byte[] body, bool slow = false)
    {
        // Random.Next excludes its upper bound, so the port falls between 20000 and 39999.
        var port = new Random().Next(20000, 40000);
        Url = $"http://127.0.0.1:{port}/package.zip";
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        // Serves requests in a loop, and every request gets the same body whatever its path.
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var ctx = await _listener.GetContextAsync();
                try
                {
                    // The length is set up front so the client can report progress as a
                    // percentage.
                    ctx.Response.ContentLength64 = body.Length;
                    for (int i = 0; i < body.Length; i += 16384)
                    {
                        await ctx.Response.OutputStream.WriteAsync(body, i, Math.Min(16384, body.Length - i));
                        if (slow) await Task.Delay(50);
                    }
                    ctx.Response.Close();
                    // Completed is set only after the whole body is written and the response
                    // closed. A failed write, such as when the client cancels, is swallowed and
                    // leaves it false.
                    Completed = true;
                }
                catch { }
            }
        });
    }

    /// <summary>
    /// Stopping the listener makes IsListening false, which ends the serving loop.
    /// </summary>
    public void Dispose() { try { _listener.Stop(); } catch { } }
}
