using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using TorvoNex.App.Managers;

namespace TorvoNex.App
{
    /// <summary>
    /// MinimizeBehavior of the main window: "Taskbar" minimizes as usual, "Tray" hides the window
    /// behind a notification-area icon (a click on it brings the window back), "Ask" asks which.
    /// </summary>
    public sealed partial class LandingPage
    {
        private const uint TrayCallbackMessage = 0x8001; // WM_APP + 1
        private const int WM_LBUTTONUP = 0x0202, WM_LBUTTONDBLCLK = 0x0203;
        private const uint NIM_ADD = 0, NIM_DELETE = 2, NIF_MESSAGE = 1, NIF_ICON = 2, NIF_TIP = 4;

        private SubclassProc? _subclassProc;
        private bool _inTray, _asking, _minimizeHandled;

        private void InitializeMinimizeBehavior()
        {
            AppWindow.Changed += (s, e) =>
            {
                if (AppWindow.Presenter is not OverlappedPresenter { State: OverlappedPresenterState.Minimized })
                {
                    _minimizeHandled = false;
                    return;
                }
                if (_minimizeHandled) return;
                _minimizeHandled = true;
                switch (SettingsManager.Current.MinimizeBehavior)
                {
                    case "Tray": HideToTray(); break;
                    case "Taskbar": break;
                    default: _ = AskMinimizeTargetAsync(); break;
                }
            };
            Closed += (s, e) => RemoveTrayIcon();
        }

        private async Task AskMinimizeTargetAsync()
        {
            if (_asking || Content?.XamlRoot == null || AppWindow.Presenter is not OverlappedPresenter presenter) return;
            _asking = true;
            presenter.Restore();
            var dialog = new ContentDialog
            {
                Title = LocalizationManager.GetString("Settings_Minimize_Title", "Simge Durumuna Küçültme Davranışı"),
                PrimaryButtonText = LocalizationManager.GetString("Settings_Minimize_Tray", "Sistem Tepsisi (Bildirim Alanı)"),
                SecondaryButtonText = LocalizationManager.GetString("Settings_Minimize_Taskbar", "Görev Çubuğu"),
                CloseButtonText = LocalizationManager.GetString("Common_Cancel", "İptal"),
                XamlRoot = Content.XamlRoot
            };
            ContentDialogResult result;
            try
            {
                result = await dialog.ShowAsync();
            }
            finally
            {
                _asking = false;
            }
            if (result == ContentDialogResult.Primary)
                HideToTray();
            else if (result == ContentDialogResult.Secondary)
            {
                _minimizeHandled = true;
                presenter.Minimize();
            }
        }

        private void HideToTray()
        {
            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
            if (_subclassProc == null)
            {
                _subclassProc = TrayWindowProc;
                SetWindowSubclass(hwnd, _subclassProc, 1, IntPtr.Zero);
            }
            var iconPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "app.ico");
            var data = NewIconData(hwnd);
            data.uFlags = NIF_MESSAGE | NIF_ICON | NIF_TIP;
            data.uCallbackMessage = TrayCallbackMessage;
            data.hIcon = System.IO.File.Exists(iconPath) ? LoadImage(IntPtr.Zero, iconPath, 1, 0, 0, 0x10) : LoadIcon(IntPtr.Zero, (IntPtr)32512);
            data.szTip = "TorvoNex";
            if (!_inTray) _inTray = Shell_NotifyIcon(NIM_ADD, ref data);
            // Without the icon a hidden window could not be reached again: it goes to the taskbar.
            if (_inTray) AppWindow.Hide();
            else
            {
                _minimizeHandled = true;
                (AppWindow.Presenter as OverlappedPresenter)?.Minimize();
            }
        }

        private IntPtr TrayWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, UIntPtr id, IntPtr refData)
        {
            if (msg == TrayCallbackMessage && ((int)lParam == WM_LBUTTONUP || (int)lParam == WM_LBUTTONDBLCLK))
            {
                RemoveTrayIcon();
                AppWindow.Show();
                (AppWindow.Presenter as OverlappedPresenter)?.Restore();
                Activate();
            }
            return DefSubclassProc(hWnd, msg, wParam, lParam);
        }

        private void RemoveTrayIcon()
        {
            if (!_inTray) return;
            var data = NewIconData(WinRT.Interop.WindowNative.GetWindowHandle(this));
            Shell_NotifyIcon(NIM_DELETE, ref data);
            _inTray = false;
        }

        private static NotifyIconData NewIconData(IntPtr hwnd) => new()
        {
            cbSize = Marshal.SizeOf<NotifyIconData>(), hWnd = hwnd, uID = 1, szTip = string.Empty, szInfo = string.Empty, szInfoTitle = string.Empty
        };

        private delegate IntPtr SubclassProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, UIntPtr id, IntPtr refData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NotifyIconData
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uID, uFlags, uCallbackMessage;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szTip;
            public uint dwState, dwStateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szInfo;
            public uint uVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szInfoTitle;
            public uint dwInfoFlags;
            public Guid guidItem;
            public IntPtr hBalloonIcon;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "Shell_NotifyIconW")]
        private static extern bool Shell_NotifyIcon(uint message, ref NotifyIconData data);

        [DllImport("comctl32.dll")]
        private static extern bool SetWindowSubclass(IntPtr hWnd, SubclassProc proc, UIntPtr id, IntPtr refData);

        [DllImport("comctl32.dll")]
        private static extern IntPtr DefSubclassProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadImageW")]
        private static extern IntPtr LoadImage(IntPtr hInstance, string name, uint type, int cx, int cy, uint load);

        [DllImport("user32.dll", EntryPoint = "LoadIconW")]
        private static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr iconName);
    }
}
