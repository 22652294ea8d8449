/*
 * Logs in to the portal by POSTing the credentials together with this machine's HWID. The login
 * counts as verified only when the reply's signed ticket passes AuthTokenVerifier for that same
 * HWID and username. LoginAsync sets the process-wide locale, sends the request and hands the body
 * to Parse, which fills a LoginResult from optional JSON fields. On success it passes the portal
 * address and credentials to HwidApiService and HeartbeatService and then refreshes
 * LicenseService. The verified ticket is stored under a lock so that other threads can read it
 * through VerifiedTicket.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using TorvoNex.Core.Data;
using TorvoNex.Core.Network;
using TorvoNex.Core.Security;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// Portal login. A reply's signed ticket counts only once AuthTokenVerifier has checked it against
    /// this machine's HWID and the username; the verified ticket is cached for LicenseService.
    /// </summary>
    public class AuthService
    {
        private static readonly Lazy<AuthService> _instance = new(() => new AuthService());
        private readonly HttpClient _httpClient = new ExHttpClient { Timeout = TimeSpan.FromSeconds(15) };
        /// <summary>
        /// This lock guards _verifiedTicket, which the login path writes and other callers read.
        /// </summary>
        private readonly object _lock = new();
        private VerifiedSecurityTicket? _verifiedTicket;
        private string _baseUrl = string.Empty;

        public static AuthService Instance => _instance.Value;

        public string BaseUrl
        {
            get => string.IsNullOrWhiteSpace(_baseUrl) ? ApiConfig.HeartbeatServer : _baseUrl;
            // Trailing slashes are trimmed before ApiConfig paths are appended, and null becomes
            // empty, which restores the default.
            set => _baseUrl = value?.TrimEnd('/') ?? string.Empty;
        }

        public VerifiedSecurityTicket? VerifiedTicket
        {
            get { lock (_lock) return _verifiedTicket; }
        }

        public void CacheTicket(VerifiedSecurityTicket ticket)
        {
            lock (_lock) _verifiedTicket = ticket;
        }

        public async Task<LoginResult> LoginAsync(string username, string password, string appVersion, string language, CancellationToken cancellationToken = default)
        {
            // CurrentLocale is static, so this changes the Accept-Language header of every later
            // request made through ApplyLocaleHeaders, not just this one.
            if (!string.IsNullOrWhiteSpace(language))
                ExHttpClient.CurrentLocale = language;
            // The same HWID is used in the body, in the X-Hwid header and in ticket verification,
            // so all three agree.
            var hwid = HwidService.Instance.GetHwid();
            using var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + ApiConfig.LoginPath)
            {
                Content = JsonContent.Create(new
                {
                    username,
                    password,
                    hwid,
                    shortHwid = HwidService.Instance.GetShortHwid(),
                    appVersion,
                    language
                })
            };
            ExHttpClient.ApplyLocaleHeaders(request);
            request.Headers.Add("X-Hwid", hwid);

            LoginResult result;
            try
            {
                using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                // Non-2xx replies are parsed as well, so the server's message and the ban and HWID
                // flags still reach the caller.
                result = Parse(body, (int)response.StatusCode, response.IsSuccessStatusCode, hwid, username);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // No HTTP answer at all: the login window shows its connection error for status 0.
                return new LoginResult { StatusCode = 0, Message = ex.Message };
            }

            // Parse leaves Success set in two cases: a verified ticket, or a successful reply that
            // carried no signed_token at all.
            if (result.Success)
            {
                // Hand the portal and credentials to the HWID API, which the heartbeat falls back to.
                HwidApiService.Instance.BaseUrl = BaseUrl;
                HwidApiService.Instance.SetBasicAuth(username, password);
                HeartbeatService.Instance.SetCredentials(username, password);
                // Parse has already cached the ticket by this point, so the refresh runs after the
                // ticket is in place.
                LicenseService.Instance.Refresh();
            }
            return result;
        }

        private LoginResult Parse(string body, int statusCode, bool isHttpSuccess, string hwid, string username)
        {
            var result = new LoginResult { StatusCode = statusCode };
            JsonElement root = default;
            try
            {
                using var doc = JsonDocument.Parse(body);
                // The clone copies the root element, so it stays usable after the using block
                // disposes the document.
                root = doc.RootElement.Clone();
            }
            catch (JsonException)
            {
                // A body that is not JSON, such as an HTML error page, becomes the message, and
                // Success stays false.
                result.Message = body;
                return result;
            }
            // A JSON array, string or number yields a result carrying only the status code.
            if (root.ValueKind != JsonValueKind.Object)
                return result;

            result.Message = Str(root, "message");
            result.IsBanned = Bool(root, "isBanned");
            result.HwidCollision = Bool(root, "hwidCollision");
            result.HwidMismatch = Bool(root, "hwidMismatch");
            result.RegisteredHwid = Str(root, "registeredHwid");
            if (root.TryGetProperty("user", out var user) && user.ValueKind == JsonValueKind.Object)
                result.User = new UserInfo { Name = Str(user, "name") };
            // HTTP 200 without a "success" field counts as success. HTTP 200 with "success": false
            // fails, and so does a 500 with "success": true. A string "true" also fails, because
            // Bool accepts only a JSON true.
            result.Success = isHttpSuccess && (!root.TryGetProperty("success", out _) || Bool(root, "success"));
            if (!result.Success)
                return result;

            var signedToken = Str(root, "signed_token");
            if (string.IsNullOrWhiteSpace(signedToken))
                return result; // no ticket: the login window rejects a login without one

            var verify = AuthTokenVerifier.VerifyTicket(signedToken, hwid, username);
            if (!verify.Success || verify.Ticket == null)
            {
                result.Success = false;
                // A 2xx reply whose ticket fails verification is reported as a refusal with status
                // 403.
                result.StatusCode = 403;
                result.Message = $"[tamper-evidence] {verify.ErrorMessage}";
                return result;
            }
            CacheTicket(verify.Ticket);
            result.SecurityTicket = verify.Ticket;
            return result;
        }

        /// <summary>
        /// A missing property, a number or a JSON null all give an empty string.
        /// </summary>
        private static string Str(JsonElement e, string name)
            => e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() ?? string.Empty : string.Empty;

        /// <summary>
        /// Only a JSON true counts; "true", 1 and a missing property give false.
        /// </summary>
        private static bool Bool(JsonElement e, string name)
            => e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.True;
    }
}
