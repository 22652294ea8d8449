namespace TorvoNex.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text between the first startMarker and the next endMarker after it; empty when either is missing.
        /// </summary>
        public static string Substring(this string s, string startMarker, string endMarker, StringComparison comparison)
        {
            var start = s.IndexOf(startMarker, comparison);
            if (start < 0) return string.Empty;
            start += startMarker.Length;
            var end = s.IndexOf(endMarker, start, comparison);
            return end < 0 ? string.Empty : s.Substring(start, end - start);
        }
    }
}
