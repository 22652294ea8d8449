using System.Collections.Generic;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using TorvoNex.Core.Services;

namespace TorvoNex.App.Managers
{
    public static partial class SettingsManager
    {
        /// <summary>Windows styled by ApplyThemeAndBackdrop, restyled by every Apply while open.</summary>
        private static readonly List<Window> _windows = new();

        /// <summary>
        /// Hands the settings to what they govern: language, theme and backdrop of every open
        /// window, packet capture, Discord presence. Safe to call before or after Save.
        /// </summary>
        public static void Apply()
        {
            LocalizationManager.SetLanguage(Current.Language);
            foreach (var window in _windows.ToArray())
                ApplyThemeAndBackdrop(window);
            PacketMonitorService.Instance.IsCapturing = Current.PacketSnifferEnabled;
            PacketMonitorService.Instance.MaxPacketCount = Current.MaxPackets;
            Services.DiscordRpcService.Instance.SetEnabled(Current.DiscordRpcEnabled);
        }

        public static void ApplyThemeAndBackdrop(Window window)
        {
            if (!_windows.Contains(window))
            {
                _windows.Add(window);
                window.Closed += (s, e) => _windows.Remove(window);
            }

            if (window.Content is FrameworkElement root)
            {
                root.RequestedTheme = Current.ThemeIndex switch
                {
                    1 => ElementTheme.Light,
                    2 => ElementTheme.Dark,
                    _ => ElementTheme.Default
                };
            }

            window.SystemBackdrop = Current.BackdropIndex switch
            {
                0 => new MicaBackdrop { Kind = MicaKind.BaseAlt },
                1 => new MicaBackdrop { Kind = MicaKind.Base },
                2 => new DesktopAcrylicBackdrop(),
                _ => null
            };
        }
    }
}
