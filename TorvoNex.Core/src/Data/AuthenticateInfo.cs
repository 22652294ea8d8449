namespace TorvoNex.Core.Data
{
    /// <summary>
    /// Game session data read from the game website after its login, used to start a client.
    /// </summary>
    public class AuthenticateInfo
    {
        public int GlobalID { get; set; }
        public int UserID { get; set; }
        public string SessionID { get; set; } = string.Empty;
        public string ProjectID { get; set; } = string.Empty;
        public string UniqueTrackingID { get; set; } = string.Empty;
        public string BaseUrl { get; set; } = string.Empty;
        public string Language { get; set; } = string.Empty;
        public string GameServer { get; set; } = string.Empty;
    }
}
