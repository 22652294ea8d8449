using System.Text;
using System.Text.Json.Serialization;

namespace TorvoNex.Core.Data
{
    /// <summary>
    /// One captured WSS or HTTP packet, as PacketMonitorService stores it and the monitor page shows it.
    /// </summary>
    public class PacketLogEntry
    {
        public long Id { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public PacketType Type { get; set; }
        public string Url { get; set; } = string.Empty;
        public string Payload { get; set; } = string.Empty;
        public string AccountName { get; set; } = string.Empty;

        [JsonIgnore]
        public string FormattedTimestamp => Timestamp.ToString("HH:mm:ss.fff");

        [JsonIgnore]
        public string SizeDisplay => $"{Encoding.UTF8.GetByteCount(Payload ?? string.Empty)} B";

        [JsonIgnore]
        public string TypeDisplay => Type.ToString();
    }
}
