using System.Runtime.InteropServices;
using TorvoNex.Core.Interfaces;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Clients;
using TorvoNex.Seafight.Messages;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// The account's keyboard shortcuts, saved per account. A pressed key runs the enabled shortcuts
/// bound to it on the client whose account is ActiveAppAccountName (the account of the tab the app
/// shows). Keys are read through a global keyboard hook, which exists on Windows only.
/// </summary>
public class ShortcutManager : IHasConfigs
{
    private static readonly List<ShortcutManager> Instances = [];
    private readonly Client _client;

    public ShortcutManager(Client client)
    {
        _client = client;
        lock (Instances) Instances.Add(this);
        if (OperatingSystem.IsWindows())
            KeyHook.EnsureStarted();
    }

    /// <summary>The account of the client tab the app shows; set by the pages.</summary>
    public static string? ActiveAppAccountName { get; set; }

    public string Name => "Shortcuts";

    public List<ShortcutEntry> Shortcuts { get; private set; } = [];

    /// <summary>Runs the enabled shortcuts bound to the key on the active account's client.</summary>
    public static void KeyPressed(int virtualKeyCode)
    {
        ShortcutManager? active;
        lock (Instances)
            active = Instances.FirstOrDefault(m => m._client.Account.Name == ActiveAppAccountName);

        foreach (ShortcutEntry entry in active?.Shortcuts.ToList() ?? [])
        {
            if (!entry.IsEnabled || entry.VirtualKeyCode != virtualKeyCode)
                continue;

            if (entry.ActionType == ShortcutActionType.ApplyPreset && entry.PresetId is long presetId)
                active!._client.Send(new ChangePresetRequest { presetId = presetId });
        }
    }

    /// <summary>Stops routing keys to this account; called when its client is removed.</summary>
    internal void Detach()
    {
        lock (Instances) Instances.Remove(this);
    }

    public bool Save() => ManagerConfig.Save(_client, Name, Shortcuts);

    public bool Load()
    {
        if (!ManagerConfig.Load(_client, Name, out List<ShortcutEntry>? shortcuts))
            return false;

        Shortcuts = shortcuts!;
        return true;
    }

    /// <summary>Low-level keyboard hook on a thread of its own, which runs the hook's message loop.</summary>
    private static class KeyHook
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG { public IntPtr hwnd; public uint message; public IntPtr wParam; public IntPtr lParam; public uint time; public int x; public int y; }

        [DllImport("user32.dll", SetLastError = true)] private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc fn, IntPtr hMod, uint threadId);
        [DllImport("user32.dll")] private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] private static extern int GetMessage(out MSG msg, IntPtr hWnd, uint min, uint max);
        [DllImport("kernel32.dll")] private static extern IntPtr GetModuleHandle(string? name);

        // Kept in a field so the delegate the hook calls is never collected.
        private static readonly LowLevelKeyboardProc Proc = OnKey;
        private static int _started;

        public static void EnsureStarted()
        {
            if (Interlocked.Exchange(ref _started, 1) == 1)
                return;

            new Thread(() =>
            {
                if (SetWindowsHookEx(WH_KEYBOARD_LL, Proc, GetModuleHandle(null), 0) == IntPtr.Zero)
                {
                    AppConsole.Warn($"Keyboard hook failed (error {Marshal.GetLastWin32Error()}).", "Shortcuts");
                    return;
                }
                while (GetMessage(out _, IntPtr.Zero, 0, 0) > 0) { }
            }) { IsBackground = true, Name = "ShortcutKeyHook" }.Start();
        }

        private static IntPtr OnKey(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && (wParam == WM_KEYDOWN || wParam == WM_SYSKEYDOWN))
            {
                int vk = Marshal.ReadInt32(lParam);
                ThreadPool.QueueUserWorkItem(_ => KeyPressed(vk));
            }
            return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }
    }
}
