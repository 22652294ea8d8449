using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TorvoNex.Core.Services;

namespace TorvoNex.App.Managers
{
    /// <summary>
    /// Interface texts by key. Each language is a plain strings file, Strings/&lt;code&gt;.json
    /// beside the app (a JSON object of key → text). A key missing from the current language gives
    /// the caller's fallback (the inline Turkish text).
    /// </summary>
    public static class LocalizationManager
    {
        public static IReadOnlyList<LanguageItem> AvailableLanguages { get; } = new[]
        {
            new LanguageItem("tr-TR", "Türkçe"),
            new LanguageItem("en-US", "English")
        };

        public static string CurrentLanguage { get; private set; } = string.Empty;

        public static string StringsDirectory => Path.Combine(AppContext.BaseDirectory, "Strings");

        /// <summary>Raised after the current language changed.</summary>
        public static event EventHandler? LanguageChanged;

        private static Dictionary<string, string> _strings = new();

        /// <summary>
        /// Loads the strings of the language with this code (an unknown code takes the first
        /// available language) and raises LanguageChanged if the language changed.
        /// </summary>
        public static void SetLanguage(string? code)
        {
            var language = AvailableLanguages.FirstOrDefault(l => l.Code == code) ?? AvailableLanguages[0];
            if (language.Code == CurrentLanguage) return;

            _strings = LoadStrings(language.Code);
            CurrentLanguage = language.Code;
            LanguageChanged?.Invoke(null, EventArgs.Empty);
        }

        private static Dictionary<string, string> LoadStrings(string code)
        {
            var path = Path.Combine(StringsDirectory, code + ".json");
            try
            {
                if (File.Exists(path))
                    return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new();
                AppConsole.Warn($"Strings file not found: {path}", "LANG");
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"Strings file unreadable: {path}", "LANG");
            }
            return new();
        }

        public static string GetString(string key, string fallback)
            => _strings.TryGetValue(key, out var text) && !string.IsNullOrEmpty(text) ? text : fallback;

        /// <summary>The text of key (the key itself when no language has it) formatted with args.</summary>
        public static string Format(string key, params object[] args)
            => string.Format(GetString(key, key), args);
    }

    public class LanguageItem
    {
        public LanguageItem(string code, string name)
        {
            Code = code;
            Name = name;
        }

        /// <summary>Culture code such as "tr-TR".</summary>
        public string Code { get; }

        public string Name { get; }

        /// <summary>Shown by the language combo boxes, which have no item template.</summary>
        public override string ToString() => Name;
    }
}
