using System.Globalization;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// Built-in texts for messages the core library writes itself (dotted lower-case keys).
    /// </summary>
    public static class AppStrings
    {
        private static readonly Dictionary<string, string> Texts = new()
        {
            ["license.proActive"] = "Pro licence active: no client limit.",
            ["license.freeClamped"] = "No active subscription: free tier, limited to {0} client(s).",
        };

        /// <summary>The text for key, or the key itself when unknown.</summary>
        public static string Resolve(string key) => Texts.TryGetValue(key, out var text) ? text : key;

        /// <summary>string.Format in the current culture; returns the format unchanged if it does not fit the arguments.</summary>
        public static string Format(string format, params object?[] args)
        {
            try
            {
                return string.Format(CultureInfo.CurrentCulture, format, args);
            }
            catch (FormatException)
            {
                return format;
            }
        }
    }
}
