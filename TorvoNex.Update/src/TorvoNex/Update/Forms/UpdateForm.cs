/*
 * Shows a fixed-size dialog that runs one update pass as soon as the form loads and reports its
 * progress. The Load handler starts RunUpdateFlowAsync, which does four things through
 * UpdateManager: it waits for the running application's process to end, applies either a staged
 * folder or a downloaded package, relaunches the application and exits. Status text and download
 * figures arrive through two Progress callbacks. These store the newest values under a shared lock
 * and hand them to ProcessUIUpdate, which writes them to the controls. One CancellationTokenSource
 * ties the abort button and form closing to the awaited steps that take its token.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TorvoNex.Update.Services;

namespace TorvoNex.Update.Forms;

public class UpdateForm : Form
{
    // UI Controls
    private readonly Label _lblTitle;
    private readonly Label _lblStatus;
    private readonly ProgressBar _progressBar;
    private readonly Label _lblPercent;
    private readonly Label _lblSpeed;
    private readonly Button _btnCancel;

    // Update Flow parameters
    private readonly string? _sourceDir;
    /// <summary>
    /// Used only when the staged folder is blank or does not exist; the package it points to is
    /// downloaded to a temp file that is deleted afterwards.
    /// </summary>
    private readonly string? _releaseUrl;
    private readonly string? _version;
    private readonly string _targetDir;
    /// <summary>
    /// Process to wait for before files are replaced; a value of zero or less makes UpdateManager
    /// skip the wait.
    /// </summary>
    private readonly int _mainAppPid;
    private readonly string _launchTarget;

    private readonly UpdateManager _manager = new();
    /// <summary>
    /// Cancelled by the abort button or by closing the form; a cancelled source stays cancelled, so
    /// both places test IsCancellationRequested and cancel only once.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Guards the three pending fields below, which the progress callbacks write and
    /// ProcessUIUpdate reads and clears.
    /// </summary>
    private readonly object _uiLock = new();
    /// <summary>
    /// Newest status not yet shown; an empty string means nothing is pending, so an empty report
    /// never blanks the label.
    /// </summary>
    private string _pendingStatus = string.Empty;
    private DownloadProgress? _pendingProgress;
    private bool _hasPendingProgress = false;

    public UpdateForm(
        string? sourceDir,
        string? releaseUrl,
        string? version,
        string targetDir,
        int pid,
        string launchTarget)
    {
        _sourceDir = sourceDir;
        _releaseUrl = releaseUrl;
        _version = version;
        _targetDir = targetDir;
        _mainAppPid = pid;
        _launchTarget = launchTarget;

        // Form Configuration
        Text = $"TorvoNex Updater {(string.IsNullOrWhiteSpace(_version) ? "" : "v" + _version)}";
        Size = new Size(460, 240);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(15, 23, 42); // Deep dark slate
        ForeColor = Color.White;
        Font = new Font("Segoe UI", 9F);

        // Title Label
        _lblTitle = new Label
        {
            Text = $"Updating to TorvoNex {(string.IsNullOrWhiteSpace(_version) ? "New Version" : "v" + _version)}",
            Location = new Point(20, 20),
            Size = new Size(400, 24),
            Font = new Font("Segoe UI", 12F, FontStyle.Bold),
            ForeColor = Color.FromArgb(6, 182, 212) // Cyan
        };

        // Status Label
        _lblStatus = new Label
        {
            Text = "Preparing for update...",
            Location = new Point(20, 55),
            Size = new Size(400, 20),
            ForeColor = Color.FromArgb(148, 163, 184) // Slate
        };

        // Progress Bar
        _progressBar = new ProgressBar
        {
            Location = new Point(20, 85),
            Size = new Size(400, 16),
            Style = ProgressBarStyle.Continuous,
            Minimum = 0,
            Maximum = 100,
            Value = 0
        };

        // Progress details label (Percentage & Speed)
        _lblPercent = new Label
        {
            Text = "0%",
            Location = new Point(20, 110),
            Size = new Size(120, 20),
            ForeColor = Color.FromArgb(209, 213, 219)
        };

        _lblSpeed = new Label
        {
            Text = "",
            Location = new Point(300, 110),
            Size = new Size(120, 20),
            TextAlign = ContentAlignment.MiddleRight,
            ForeColor = Color.FromArgb(6, 182, 212)
        };

        // Cancel Button
        _btnCancel = new Button
        {
            Text = "Abort Update",
            Location = new Point(310, 165),
            Size = new Size(110, 28),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(30, 41, 59),
            ForeColor = Color.White,
            Cursor = Cursors.Hand
        };
        _btnCancel.FlatAppearance.BorderSize = 1;
        _btnCancel.FlatAppearance.BorderColor = Color.FromArgb(51, 65, 85);
        _btnCancel.Click += (_, _) =>
        {
            // After a failure the catch block relabels this button "Close", so a click then closes
            // the form instead of cancelling.
            if (_btnCancel.Text == "Close") { Close(); return; }
            if (!_cts.IsCancellationRequested)
            {
                _cts.Cancel();
                // Update UI state on cancellation
                _lblStatus.Text = "Aborting update...";
                // Disabling the button blocks repeated aborts; the flow's catch for
                // OperationCanceledException then exits the application.
                _btnCancel.Enabled = false;
            }
        };

        Controls.Add(_lblTitle);
        Controls.Add(_lblStatus);
        Controls.Add(_progressBar);
        Controls.Add(_lblPercent);
        Controls.Add(_lblSpeed);
        Controls.Add(_btnCancel);

        // The flow starts from Load, so the Progress objects inside it are created on the UI
        // thread after the form's handle exists.
        Load += async (_, _) => await RunUpdateFlowAsync();
    }

    private async Task RunUpdateFlowAsync()
    {
        // Progress<T> captures the synchronization context current at construction, here the UI
        // thread's, and posts this callback through it; the InvokeRequired branch handles a call
        // from any other thread.
        IProgress<string> status = new Progress<string>(msg =>
        {
            lock (_uiLock)
            {
                // Only the newest message is kept; a message overwritten before ProcessUIUpdate
                // runs is never displayed.
                _pendingStatus = msg;
                if (InvokeRequired)
                {
                    // BeginInvoke throws once the form's handle is gone, as after closing; that
                    // exception is dropped so a late report cannot fail the work that reported it.
                    try { BeginInvoke(ProcessUIUpdate); } catch { }
                }
                else
                {
                    ProcessUIUpdate();
                }
            }
        });

        // Same coalescing as the status callback; the flag marks that a snapshot still waits to be
        // drawn.
        var downloadProgress = new Progress<DownloadProgress>(dp =>
        {
            lock (_uiLock)
            {
                _pendingProgress = dp;
                _hasPendingProgress = true;
                if (InvokeRequired)
                {
                    try { BeginInvoke(ProcessUIUpdate); } catch { }
                }
                else
                {
                    ProcessUIUpdate();
                }
            }
        });

        try
        {
            // 1. Wait for main TorvoNex.exe to close gracefully
            await _manager.WaitForProcessExitAsync(_mainAppPid, 15, status, _cts.Token);

            // Stays empty when the staged folder is used; only the URL branch assigns a real temp
            // path.
            string tempZip = "";

            // Prioritize applying staged folder if valid
            if (!string.IsNullOrWhiteSpace(_sourceDir) && System.IO.Directory.Exists(_sourceDir))
            {
                status.Report("Applying staged application files...");
                // Direct apply with staging directory
                await Task.Run(() =>
                {
                    // Task.Run checks the token only before starting; the copy itself does not
                    // observe it.
                    _manager.CopyDirectoryRecursive(_sourceDir!, _targetDir, status);
                }, _cts.Token);
            }
            else if (!string.IsNullOrWhiteSpace(_releaseUrl))
            {
                // The "N" GUID format gives 32 hex digits with no hyphens, so each run downloads
                // to its own file name.
                tempZip = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"TorvoNex_Release_{Guid.NewGuid().ToString("N")}.zip");

                try
                {
                    // 2. Download Release Update package
                    status.Report("Downloading compiler-signed release package...");
                    await _manager.DownloadPackageAsync(_releaseUrl!, tempZip, downloadProgress, _cts.Token);

                    // 3. Extract & Apply Release package
                    status.Report("Extracting & deploying platform updates...");
                    await _manager.ExtractAndApplyUpdateAsync(tempZip, _targetDir, status, _cts.Token);
                }
                finally
                {
                    // Runs on success, failure or cancellation; deletion errors are ignored so
                    // they do not replace the exception that is already propagating.
                    try { if (System.IO.File.Exists(tempZip)) System.IO.File.Delete(tempZip); } catch { }
                }
            }
            else
            {
                // Reached when the source folder does not exist and no URL was given; Program
                // accepts a source path without checking that it exists.
                throw new InvalidOperationException("No valid update source provided.");
            }

            // 4. Restart application
            status.Report("Update deployed successfully! Relaunching TorvoNex...");
            // Leaves the success message visible for 1.2 seconds; cancelling during this pause
            // still skips the relaunch.
            await Task.Delay(1200, _cts.Token);

            _manager.RestartApplication(_launchTarget, _targetDir);
            Application.Exit();
        }
        catch (OperationCanceledException)
        {
            // A cancelled step ends the application without relaunching it.
            Application.Exit();
        }
        catch (Exception ex)
        {
            // Both branches do the same work; the test moves it onto the UI thread if the catch
            // resumes elsewhere. The form stays open so the error can be read and dismissed with
            // the relabelled button.
            if (InvokeRequired)
            {
                BeginInvoke(() =>
                {
                    _lblStatus.Text = "Update failed. Please try again.";
                    _btnCancel.Text = "Close";
                    _btnCancel.Enabled = true;
                    MessageBox.Show($"Update process encountered an error:\n{ex}", "Update Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
            }
            else
            {
                _lblStatus.Text = "Update failed. Please try again.";
                _btnCancel.Text = "Close";
                _btnCancel.Enabled = true;
                MessageBox.Show($"Update process encountered an error:\n{ex}", "Update Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Closing the window, including through the Close button, cancels the token, so a running flow
    /// stops at its next cancellable await and its catch calls Application.Exit.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        if (!_cts.IsCancellationRequested)
        {
            _cts.Cancel();
        }
        base.OnFormClosing(e);
    }

    /// <summary>
    /// Applies and clears whatever is pending. Each callback queues a call and each call takes the
    /// current values, so one call may draw several reports and a later call may find nothing left.
    /// </summary>
    private void ProcessUIUpdate()
    {
        lock (_uiLock)
        {
            if (!string.IsNullOrEmpty(_pendingStatus))
            {
                _lblStatus.Text = _pendingStatus;
                _pendingStatus = string.Empty;
            }

            // The flag lets a second queued call skip a snapshot the first one already drew.
            if (_hasPendingProgress && _pendingProgress != null)
            {
                var p = _pendingProgress;
                _hasPendingProgress = false;

                // ProgressBar.Value throws outside Minimum to Maximum, so the value is clamped:
                // 103.7 becomes 100 and a negative value becomes 0. The cast truncates, so 49.9
                // fills the bar to 49 while the label shows 49.9%.
                _progressBar.Value = Math.Max(0, Math.Min(100, (int)p.Percentage));
                _lblPercent.Text = $"{p.Percentage:0.0}%";
                _lblSpeed.Text = $"{p.SpeedMBps:0.00} MB/s";
            }
        }
    }
}
