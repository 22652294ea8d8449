/*
 * Reads the update request from the command line and runs it either in the progress window or with
 * no interface at all. Flags are matched case-insensitively in long or short form. A staged source
 * folder or a package URL is required, otherwise usage help is shown. --silent hands off to
 * RunSilentUpdate, which waits, applies and relaunches through UpdateManager and logs failures to
 * a file instead of showing them.
 */
using TorvoNex.Update.Forms;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using TorvoNex.Update.Services;

namespace TorvoNex.Update;

static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();

        string sourceDir = "";
        string url = "";
        string version = "";
        // Defaults to the updater's own folder, so without --target the files are applied beside
        // this executable.
        string targetDir = AppContext.BaseDirectory;
        // Zero means there is no process to wait for; WaitForProcessExitAsync returns at once for
        // any pid of zero or less.
        int pid = 0;
        string launchTarget = "TorvoNex.exe";
        bool silentMode = false;

        for (int i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            // A value flag at the end with nothing after it falls through and is ignored, as is
            // any unrecognised argument; a repeated flag keeps its last value.
            if ((arg.Equals("--source", StringComparison.OrdinalIgnoreCase) || arg.Equals("-s", StringComparison.OrdinalIgnoreCase)) && i + 1 < args.Length)
            {
                // The pre-increment consumes the value so the loop does not examine it again as a
                // flag.
                sourceDir = args[++i];
            }
            else if ((arg.Equals("--url", StringComparison.OrdinalIgnoreCase) || arg.Equals("-u", StringComparison.OrdinalIgnoreCase)) && i + 1 < args.Length)
            {
                url = args[++i];
            }
            else if ((arg.Equals("--version", StringComparison.OrdinalIgnoreCase) || arg.Equals("-v", StringComparison.OrdinalIgnoreCase)) && i + 1 < args.Length)
            {
                version = args[++i];
            }
            else if ((arg.Equals("--target", StringComparison.OrdinalIgnoreCase) || arg.Equals("-t", StringComparison.OrdinalIgnoreCase)) && i + 1 < args.Length)
            {
                targetDir = args[++i];
            }
            else if ((arg.Equals("--pid", StringComparison.OrdinalIgnoreCase) || arg.Equals("-p", StringComparison.OrdinalIgnoreCase)) && i + 1 < args.Length)
            {
                // A non-numeric value leaves pid at 0, because TryParse writes zero on failure,
                // and the wait is then skipped.
                int.TryParse(args[++i], out pid);
            }
            else if ((arg.Equals("--launch", StringComparison.OrdinalIgnoreCase) || arg.Equals("-l", StringComparison.OrdinalIgnoreCase)) && i + 1 < args.Length)
            {
                launchTarget = args[++i];
            }
            else if (arg.Equals("--silent", StringComparison.OrdinalIgnoreCase))
            {
                silentMode = true;
            }
        }

        // Validate payload
        if (string.IsNullOrWhiteSpace(sourceDir) && string.IsNullOrWhiteSpace(url))
        {
            MessageBox.Show("TorvoNex Updater is designed to be invoked by the main TorvoNex application when updates are available.\n\nUsage:\nTorvoNex.Update.exe --source <temp_staged_dir> --target <target_dir> --pid <process_id> --launch <exe_name>",
                "TorvoNex Updater", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (silentMode)
        {
            // Runs the silent path to completion before Main returns; no form is created, and
            // version plays no part.
            RunSilentUpdate(sourceDir, url, targetDir, pid, launchTarget).GetAwaiter().GetResult();
            return;
        }

        Application.Run(new UpdateForm(sourceDir, url, version, targetDir, pid, launchTarget));
    }

    /// <summary>
    /// Unlike the window flow, this passes no progress or token. A missing source folder with no
    /// URL goes straight to the relaunch instead of raising an error.
    /// </summary>
    private static async Task RunSilentUpdate(string sourceDir, string url, string targetDir, int pid, string launchTarget)
    {
        try
        {
            var manager = new UpdateManager();
            await manager.WaitForProcessExitAsync(pid, 15);

            if (!string.IsNullOrWhiteSpace(sourceDir) && System.IO.Directory.Exists(sourceDir))
            {
                manager.CopyDirectoryRecursive(sourceDir, targetDir);
            }
            else if (!string.IsNullOrWhiteSpace(url))
            {
                var tempZip = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"TorvoNex_SilentUpdate_{Guid.NewGuid().ToString("N")}.zip");
                await manager.DownloadPackageAsync(url, tempZip);
                await manager.ExtractAndApplyUpdateAsync(tempZip, targetDir);
                try { if (System.IO.File.Exists(tempZip)) System.IO.File.Delete(tempZip); } catch { }
            }

            manager.RestartApplication(launchTarget, targetDir);
        }
        catch (Exception ex)
        {
            // The log is placed in the target folder and overwritten by each failed run; the
            // timestamp is in UTC.
            System.IO.File.WriteAllText(System.IO.Path.Combine(targetDir, "update_error.log"), $"[SilentUpdate Error] {DateTime.UtcNow}: {ex}");
        }
    }
}
