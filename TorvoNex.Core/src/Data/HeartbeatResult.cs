/*
 * Data carrier with no logic; RawData is a JsonElement, so when never set its ValueKind is
 * Undefined rather than the property being null.
 */
using System.Text.Json;
using TorvoNex.Core.Security;

namespace TorvoNex.Core.Data
{
    /// <summary>
    /// Outcome of one heartbeat, handed to HeartbeatSucceeded/HeartbeatFailed and OnFailureAction.
    /// </summary>
    public class HeartbeatResult
    {
        public bool Success { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; } = string.Empty;
        public string? Timestamp { get; set; }
        public bool HwidMatched { get; set; }
        public string? SignedToken { get; set; }
        public VerifiedSecurityTicket? SecurityTicket { get; set; }
        public JsonElement RawData { get; set; }
    }
}
