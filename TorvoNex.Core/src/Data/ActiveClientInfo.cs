namespace TorvoNex.Core.Data
{
    /// <summary>
    /// One running game client, reported in the heartbeat body.
    /// </summary>
    public class ActiveClientInfo
    {
        public string AccountName { get; set; } = string.Empty;
    }
}
