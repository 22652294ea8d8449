/*
 * Plain data carrier serialized as a heartbeat POST body; string fields default to empty, and
 * ActiveClients may be null.
 */
namespace TorvoNex.Core.Data
{
    /// <summary>
    /// JSON body of a heartbeat POST.
    /// </summary>
    public class HeartbeatRequestPayload
    {
        public string Hwid { get; set; } = string.Empty;
        public string ShortHwid { get; set; } = string.Empty;
        public string ClientVersion { get; set; } = string.Empty;
        public string Locale { get; set; } = string.Empty;
        public string Timestamp { get; set; } = string.Empty;
        public List<ActiveClientInfo>? ActiveClients { get; set; }
    }
}
