using System.Collections.Concurrent;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// App-wide scanner state. Safety decisions per ship or guild are cached here; the dashboard calls
    /// InvalidateSafetyCache after a client's guild lists change so they are decided afresh.
    /// </summary>
    public class Scanner
    {
        private static readonly Lazy<Scanner> _instance = new(() => new Scanner());
        private readonly ConcurrentDictionary<string, bool> _safetyCache = new();

        public static Scanner Instance => _instance.Value;

        public void InvalidateSafetyCache() => _safetyCache.Clear();
    }
}
