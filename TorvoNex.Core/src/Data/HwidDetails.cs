/*
 * Data carriers for HWID exchanges: component hashes, a per-component comparison, a set request
 * and the server's reply. They hold no logic, and their list and dictionary members start empty
 * rather than null, so callers can add to them or iterate over them at once.
 */
namespace TorvoNex.Core.Data
{
    /// <summary>
    /// The machine components the HWID is hashed from, with the resulting full and short HWID.
    /// </summary>
    public class HwidDetails
    {
        public Dictionary<string, string> Components { get; set; } = new();
        public string Hwid { get; set; } = string.Empty;
        public string ShortHwid { get; set; } = string.Empty;
    }

    public class HwidMatchResult
    {
        public bool IsMatch { get; set; }
        public List<string> MatchedComponents { get; set; } = new();
        public List<string> MismatchedComponents { get; set; } = new();
    }

    public class HwidSetRequest
    {
        public string? Hwid { get; set; }
        public HwidDetails? Details { get; set; }
    }

    public class HwidApiResponse
    {
        public bool Success { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; } = string.Empty;
        public string? Hwid { get; set; }
    }
}
