namespace TorvoNex.Core
{
    /// <summary>
    /// Portal endpoints. The server is a setting: a run or test points it at this machine.
    /// HeartbeatServer carries no trailing slash; the paths start with one.
    /// </summary>
    public static class ApiConfig
    {
        public static string HeartbeatServer { get; set; } = "https://portal.example";
        public static string HeartbeatPath { get; set; } = "/api/heartbeat";
        public static string LoginPath { get; set; } = "/api/login";
        public static string HwidPath { get; set; } = "/api/hwid";
        public static string UpdatePath { get; set; } = "/api/releases/latest";
    }
}
