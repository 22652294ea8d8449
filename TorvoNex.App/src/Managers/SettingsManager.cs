using System;
using System.IO;
using System.Text.Json;
using TorvoNex.Core.Services;

namespace TorvoNex.App.Managers
{
    /// <summary>
    /// The app's settings: Current, loaded from and saved to settings.json beside the app.
    /// Apply (SettingsManager.Apply.cs) hands them to what they govern.
    /// </summary>
    public static partial class SettingsManager
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        public static string FilePath => Path.Combine(AppContext.BaseDirectory, "settings.json");

        public static AppSettings Current { get; private set; } = new();

        /// <summary>Reads the settings file; a missing or unreadable file gives the defaults.</summary>
        public static void Load()
        {
            try
            {
                Current = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new AppSettings()
                    : new AppSettings();
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"Settings file unreadable, using defaults: {ex.Message}", "SETTINGS");
                Current = new AppSettings();
            }
        }

        public static void Save()
        {
            try
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, JsonOptions));
            }
            catch (Exception ex)
            {
                AppConsole.Error(ex, $"Settings could not be saved: {ex.Message}", "SETTINGS");
            }
        }
    }

    public class AppSettings
    {
        public string Language { get; set; } = "tr-TR";
        public bool RememberMe { get; set; }
        public string? SavedUsername { get; set; } = string.Empty;
        public string? SavedPassword { get; set; } = string.Empty;
        /// <summary>0 System, 1 Light, 2 Dark.</summary>
        public int ThemeIndex { get; set; }
        /// <summary>0 Mica Alt, 1 Mica, 2 Acrylic, 3 None.</summary>
        public int BackdropIndex { get; set; }
        /// <summary>"Ask", "Tray" or "Taskbar".</summary>
        public string MinimizeBehavior { get; set; } = "Ask";
        public bool HideClientProcessAtStart { get; set; } = true;
        public bool AutoLoginEnabled { get; set; } = true;
        public bool CleanseBrowser { get; set; }
        public bool UseAppLanguageInGame { get; set; }
        public bool CloseClientOnDisconnect { get; set; }
        public bool DevToolsEnabled { get; set; }
        public bool DiscordRpcEnabled { get; set; }
        public bool PacketSnifferEnabled { get; set; }
        public int MaxPackets { get; set; } = 1000;
        /// <summary>Portal address (ApiConfig.HeartbeatServer); empty keeps the built-in one.</summary>
        public string? PortalUrl { get; set; }
        /// <summary>Folder holding GLClient.exe; empty means the GLClient folder beside the app.</summary>
        public string? GameClientPath { get; set; }
    }
}
