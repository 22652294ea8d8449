using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TorvoNex.Core.Services;

namespace TorvoNex.Seafight.Clients;

/// <summary>
/// Manages the lifecycle of the Seafight game-client child process (GLClient.exe).
///
/// The process is started with the user folder and the sender/receiver ports on the
/// command line; the ports are also passed as environment variables.
/// </summary>
public class ClientGameProcess : IDisposable
{
    // ── Win32 P/Invoke ───────────────────────────────────────────────────────
    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")] private static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);
    [DllImport("user32.dll", SetLastError = true)] private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
    [DllImport("user32.dll")] private static extern bool IsWindow(IntPtr hWnd);

    // ShowWindow constants
    private const int SW_HIDE            = 0;
    private const int SW_SHOW            = 5;
    private const int SW_MINIMIZE        = 6;
    private const int SW_RESTORE         = 9;

    [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")] private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr hWnd);

    // ── State ────────────────────────────────────────────────────────────────
    private IntPtr _cachedHandle = IntPtr.Zero;
    private bool _disposed;

    /// <summary>Raised on a thread-pool thread when the game process exits.</summary>
    public event Action? Exited;

    public Process? Process { get; private set; }

    public int? ProcessId
    {
        get
        {
            try
            {
                // Both HasExited and Id can throw, for example for a process this object cannot
                // query, so any failure reads as "no live process" instead of propagating.
                return Process is { HasExited: false } ? Process.Id : null;
            }
            catch
            {
                return null;
            }
        }
    }

    public bool HasExited => Process is null || Process.HasExited;

    // ── Launch ───────────────────────────────────────────────────────────────

    /// <summary>
    /// Starts GLClient.exe from <paramref name="clientPath"/>.
    /// The user folder and the ports are passed as command-line arguments, and the ports
    /// are also set as environment variables of the new process.
    /// </summary>
    /// <param name="clientPath">Directory that contains GLClient.exe.</param>
    /// <param name="userDir">Game data folder passed on the command line as -userDir.</param>
    /// <param name="senderPort">Sender port passed to the client.</param>
    /// <param name="receiverPort">Receiver port passed to the client.</param>
    /// <param name="hideWindowAtStart">Launch minimized so the game window does not flash.</param>
    public bool Start(string clientPath, string userDir, int senderPort, int receiverPort,
        bool hideWindowAtStart = true)
    {
        try
        {
            var exePath = Path.Combine(clientPath, "GLClient.exe");
            if (!File.Exists(exePath))
            {
                AppConsole.Error($"GLClient.exe not found: {exePath}", "ClientGameProcess");
                return false;
            }

            // EnvironmentVariables only reach the child because UseShellExecute defaults to false.
            // The child inherits this process's environment plus these two entries.
            var startInfo = new ProcessStartInfo
            {
                FileName              = exePath,
                Arguments             = $"-userDir \"{userDir}\" -senderPort {senderPort} -receiverPort {receiverPort}",
                WindowStyle           = hideWindowAtStart ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal,
                EnvironmentVariables  =
                {
                    ["SEAFIGHT_SENDER_PORT"]   = senderPort.ToString(),
                    ["SEAFIGHT_RECEIVER_PORT"] = receiverPort.ToString(),
                },
            };

            Process = Process.Start(startInfo);
            if (Process is null)
            {
                AppConsole.Error("Process.Start returned null — GLClient.exe failed to launch.", "ClientGameProcess");
                return false;
            }

            // Captured once so the exit handler logs the PID of this launch even if Process is
            // later reassigned by another Start.
            var pid = Process.Id;
            AppConsole.Ok($"GLClient.exe started, PID={pid}.", "ClientGameProcess");

            Process.EnableRaisingEvents = true;
            Process.Exited += (_, _) =>
            {
                AppConsole.Warn($"GLClient process exited (PID={pid}).", "ClientGameProcess");
                // Runs on a thread-pool thread, so subscribers that touch UI must marshal back
                // themselves.
                Exited?.Invoke();
            };

            // WaitForInputIdle(): wait for GLClient.exe to create its message loop.
            // Only Windows has an input-idle state; elsewhere WaitForInputIdle always throws.
            if (OperatingSystem.IsWindows() && !Process.WaitForInputIdle())
            {
                // Only logged. A false result does not fail the launch, and the delayed hide below
                // still runs.
                AppConsole.Warn(
                    $"GLClient.exe (PID={pid}): WaitForInputIdle failed or returned false. " +
                    "Process may have exited early or the initial message pump is not idle yet.",
                    "ClientGameProcess");
            }

            if (hideWindowAtStart)
                _ = Task.Delay(2000).ContinueWith(_ => { GetGameWindowHandle(); MinimizeWindow(); });

            return true;
        }
        catch (Exception ex)
        {
            // An exception thrown after Process.Start, such as WaitForInputIdle on a client
            // without a message loop, leaves a running client in Process. A false result therefore
            // still needs Kill or Dispose.
            AppConsole.Error(ex, $"Failed to start GLClient.exe: {ex.Message}", "ClientGameProcess");
            return false;
        }
    }

    // ── Window management ─────────────────────────────────────────────────────

    /// <summary>
    /// Discovers the main window handle for GLClient.exe.
    /// Falls back to enumerating top-level windows by PID when Process.MainWindowHandle is 0.
    /// </summary>
    public IntPtr GetGameWindowHandle()
    {
        // Return the cached handle if it is still valid.
        if (_cachedHandle != IntPtr.Zero && IsWindow(_cachedHandle))
            return _cachedHandle;

        // Checked after the cache, so a still-valid cached handle is returned even once the
        // process has exited.
        if (Process is null || Process.HasExited)
        {
            AppConsole.Warn("GetGameWindowHandle: process is null or has exited.", "ClientGameProcess");
            return IntPtr.Zero;
        }

        // Try the fast path first (works for non-transparent / normal windows).
        try
        {
            // MainWindowHandle is cached by Process, and Refresh makes it re-query the window
            // instead of reusing an earlier zero.
            Process.Refresh();
            var mainHandle = Process.MainWindowHandle;
            if (mainHandle != IntPtr.Zero)
            {
                _cachedHandle = mainHandle;
                return _cachedHandle;
            }
        }
        catch (Exception ex)
        {
            AppConsole.Warn($"GetGameWindowHandle: Process.MainWindowHandle threw: {ex.Message}", "ClientGameProcess");
        }

        // Slow path: enumerate all top-level windows and find the one owned by this PID.
        uint targetPid    = (uint)Process.Id;
        var  foundHandle  = IntPtr.Zero;

        try
        {
            // The first top-level window of this PID wins, in enumeration order, which need not be
            // the window the game draws in.
            EnumWindows((hWnd, _) =>
            {
                GetWindowThreadProcessId(hWnd, out uint pid);
                if (pid == targetPid && IsWindow(hWnd))
                {
                    foundHandle = hWnd;
                    return false; // stop enumeration
                }
                return true; // continue
            }, IntPtr.Zero);
        }
        catch (Exception ex)
        {
            AppConsole.Error(ex, $"GetGameWindowHandle: EnumWindows threw for PID={targetPid}: {ex.Message}", "ClientGameProcess");
        }

        if (foundHandle != IntPtr.Zero)
        {
            _cachedHandle = foundHandle;
        }
        else
        {
            AppConsole.Warn(
                $"GetGameWindowHandle: could not find a top-level window for GLClient PID={targetPid}",
                "ClientGameProcess");
        }

        return _cachedHandle;
    }

    /// <summary>
    /// Minimizes and then hides the GLClient.exe window.
    /// </summary>
    public void MinimizeWindow()
    {
        try
        {
            var handle = GetGameWindowHandle();
            if (handle != IntPtr.Zero)
            {
                // Minimize first, then hide.
                ShowWindowAsync(handle, SW_MINIMIZE);
                ShowWindowAsync(handle, SW_HIDE);
                // ShowWindow on another thread's window waits for that thread to handle it, so the
                // window is hidden on return. The async calls before it never wait on a hung
                // client.
                ShowWindow(handle, SW_HIDE);
            }
            else
            {
                AppConsole.Warn($"MinimizeWindow: no window handle found for PID={Process?.Id}.", "ClientGameProcess");
            }
        }
        catch (Exception ex)
        {
            AppConsole.Error(ex, $"MinimizeWindow failed: {ex.Message}", "ClientGameProcess");
        }
    }

    /// <summary>
    /// Shows the GLClient.exe window and brings it to the foreground.
    /// </summary>
    public void RestoreWindow()
    {
        try
        {
            var handle = GetGameWindowHandle();
            if (handle != IntPtr.Zero)
            {
                ShowWindowAsync(handle, SW_SHOW);
                ShowWindowAsync(handle, SW_RESTORE);
                // One synchronous restore to ensure the window is actually visible before activation.
                ShowWindow(handle, SW_SHOW);
                ShowWindow(handle, SW_RESTORE);
                // The return value is ignored. Windows may refuse the focus change, leaving the
                // window restored but not in front.
                SetForegroundWindow(handle);
                AppConsole.Log($"RestoreWindow: handle={handle} PID={Process?.Id}.", "ClientGameProcess");
            }
            else
            {
                AppConsole.Warn($"RestoreWindow: no window handle found for PID={Process?.Id}.", "ClientGameProcess");
            }
        }
        catch (Exception ex)
        {
            AppConsole.Error(ex, $"RestoreWindow failed: {ex.Message}", "ClientGameProcess");
        }
    }

    // ── Shutdown ─────────────────────────────────────────────────────────────

    public void Kill()
    {
        try
        {
            if (Process is not null && !Process.HasExited)
            {
                var pid = Process.Id;
                AppConsole.Warn($"Killing GLClient PID={pid}.", "ClientGameProcess");
                // Ends only GLClient.exe itself, not processes it started.
                Process.Kill();
                AppConsole.Log($"GLClient PID={pid} killed.", "ClientGameProcess");
            }
        }
        catch (Exception ex)
        {
            AppConsole.Error(ex, $"Kill failed for PID={Process?.Id}: {ex.Message}", "ClientGameProcess");
        }
    }

    public void Dispose()
    {
        // Repeated calls do nothing, so Dispose is safe to call after Kill or more than once.
        if (_disposed) return;
        _disposed = true;

        if (Process is not null)
        {
            try
            {
                var pid = Process.Id;
                if (!Process.HasExited)
                {
                    AppConsole.Warn($"Disposing, killing GLClient PID={pid}.", "ClientGameProcess");
                    Process.Kill();
                }
                Process.Dispose();
            }
            catch (Exception ex)
            {
                AppConsole.Error(ex, $"Dispose error for PID={Process?.Id}: {ex.Message}", "ClientGameProcess");
            }
        }
    }
}
