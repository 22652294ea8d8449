using TorvoNex.Core.Security;

namespace TorvoNex.Core.Data
{
    /// <summary>
    /// Outcome of AuthService.LoginAsync as the login window reads it. StatusCode 0 means no
    /// connection, 401 bad credentials, 403 disabled account or HWID refusal.
    /// </summary>
    public class LoginResult
    {
        public bool Success { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; } = string.Empty;
        public bool IsBanned { get; set; }
        public bool HwidCollision { get; set; }
        public bool HwidMismatch { get; set; }
        public string RegisteredHwid { get; set; } = string.Empty;
        public VerifiedSecurityTicket? SecurityTicket { get; set; }
        public UserInfo? User { get; set; }
    }

    public class UserInfo
    {
        public string Name { get; set; } = string.Empty;
    }
}
