/*
 * Periodically reports this device to a license server and can end the process when a report
 * fails. Start creates a thread-pool Timer whose callback refreshes LicenseService, awaits
 * SendHeartbeatAsync, and passes any unsuccessful result or thrown exception to HandleFailure,
 * which runs OnFailureAction and then, with TerminateOnFailure left at its default of true, exits.
 * SendHeartbeatAsync builds a JSON payload from the HWID, client version, locale, timestamp and
 * optional active-client list, adds either bearer or Basic auth, and parses a 2xx body with
 * ParseResponse. That parse accepts a valid response only when the server's signed ticket verifies
 * against the HWID and username and no HWID mismatch is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Serilog;
using TorvoNex.Core.Data;
using TorvoNex.Core.Network;
using TorvoNex.Core.Security;

namespace TorvoNex.Core.Services
{
    public class HeartbeatService : IDisposable
    {
        /// <summary>
        /// Set from the constructor and never reassigned, so every heartbeat of one instance goes
        /// through the same client.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Decides whether Dispose also disposes _httpClient; an injected client is left for the
        /// caller to dispose.
        /// </summary>
        private readonly bool _ownsHttpClient;
        private Timer? _timer;
        private bool _disposed;
        /// <summary>
        /// Read and written under _gate in Start and Stop; the timer callback only reads it to skip
        /// ticks after Stop.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Set while a callback is awaiting a send, so a tick that fires during a slow request
        /// returns at once instead of overlapping it.
        /// </summary>
        private bool _isSending;

        /// <summary>
        /// Empty means "not set", which makes BaseUrl fall back to other sources.
        /// </summary>
        private string _baseUrl = string.Empty;

        private string _username = string.Empty;
        private string _password = string.Empty;
        private string _bearerToken = string.Empty;
        private string _endpointPath = ApiConfig.HeartbeatPath;
        private TimeSpan _interval = TimeSpan.FromMinutes(5);

        public event EventHandler<HeartbeatResult>? HeartbeatSucceeded;
        public event EventHandler<HeartbeatResult>? HeartbeatFailed;

        /// <summary>
        /// IP-агнозтична зберігачка сервера (за замовчуванням порожня, бере з HwidApiService)
        /// </summary>
        public string BaseUrl
        {
            // Resolved on every read: the explicit value first, then
            // HwidApiService.Instance.BaseUrl, then ApiConfig.HeartbeatServer, with
            // whitespace-only counting as unset; later changes in HwidApiService are therefore
            // picked up.
            get => string.IsNullOrWhiteSpace(_baseUrl) 
                ? (string.IsNullOrWhiteSpace(HwidApiService.Instance.BaseUrl) ? ApiConfig.HeartbeatServer : HwidApiService.Instance.BaseUrl)
                : _baseUrl;
            // Trailing slashes are stripped so GetEndpointUrl can append a path that starts with
            // '/', avoiding a double slash; null is stored as empty, which restores the fallback.
            set => _baseUrl = value?.TrimEnd('/') ?? string.Empty;
        }

        public string Username { get => _username; set => _username = value; }
        public string Password { get => _password; set => _password = value; }
        public string BearerToken { get => _bearerToken; set => _bearerToken = value; }
        public string EndpointPath { get => _endpointPath; set => _endpointPath = value; }
        /// <summary>
        /// The timer period is fixed when Start creates the timer, so changing this while running
        /// only matters after Stop and Start.
        /// </summary>
        public TimeSpan Interval { get => _interval; set => _interval = value; }
        /// <summary>
        /// Static and shared by all instances; an exception it throws is caught in
        /// SendHeartbeatAsync and the heartbeat goes out without the list.
        /// </summary>
        public static Func<IEnumerable<Data.ActiveClientInfo>>? ActiveClientsProvider { get; set; }

        /// <summary>
        /// Версія клієнта, що повідомляється в heartbeat body.
        /// Якщо не задано, бере автоматично з assembly модуля.
        /// </summary>
        public string? ClientVersion { get; set; }

        public bool IsRunning => _isRunning;
        /// <summary>
        /// Stamped in UTC just before the request is sent, so it marks the last attempt, successful
        /// or not.
        /// </summary>
        public DateTime? LastHeartbeatTime { get; private set; }
        /// <summary>
        /// Stays null until the first attempt completes.
        /// </summary>
        public bool? LastHeartbeatSuccess { get; private set; }

        /// <summary>
        /// Колбек для припинення роботи клієнта (Alive Protocol)
        /// </summary>
        public Action<HeartbeatResult>? OnFailureAction { get; set; }

        /// <summary>
        /// Вмикає або вимикає примусове припинення роботи при невдачі зв'язку/відкликанні
        /// </summary>
        public bool TerminateOnFailure { get; set; } = true;

        // ── Singleton ───────────────────────────────────────────

        private static readonly Lazy<HeartbeatService> _instance =
            new(() => new HeartbeatService());
        /// <summary>
        /// Serialises Start and Stop so the running flag and the timer change together.
        /// </summary>
        private readonly object _gate = new();

        /// <summary>
        /// The lazily created shared instance uses its own HttpClient from the parameterless
        /// constructor path.
        /// </summary>
        public static HeartbeatService Instance => _instance.Value;

        // ── Constructor ─────────────────────────────────────────

        public HeartbeatService(HttpClient? httpClient = null)
        {
            if (httpClient != null)
            {
                _httpClient = httpClient;
                _ownsHttpClient = false;
            }
            else
            {
                // A 15-second timeout; a timed-out request throws inside SendHeartbeatAsync and
                // comes back as a result with StatusCode 0.
                _httpClient = new ExHttpClient { Timeout = TimeSpan.FromSeconds(15) };
                _ownsHttpClient = true;
            }
        }

        // ── Configuration ───────────────────────────────────────

        public void SetCredentials(string username, string password)
        {
            // Null becomes empty, and empty makes SetAuthHeaders fall back to HwidApiService's
            // credentials.
            Username = username ?? string.Empty;
            Password = password ?? string.Empty;
        }

        public void SetBearerToken(string token)
        {
            BearerToken = token ?? string.Empty;
        }

        // ── Start / Stop ────────────────────────────────────────

        public void Start(TimeSpan? interval = null, bool sendImmediate = true)
        {
            lock (_gate)
            {
                // A second Start while running is ignored entirely, including any new interval
                // passed to it.
                if (_isRunning)
                    return;

                // A zero or negative interval is ignored and the previous Interval is kept.
                if (interval.HasValue && interval.Value > TimeSpan.Zero)
                    Interval = interval.Value;

                _isRunning = true;
                AppConsole.Log($"HeartbeatService started (interval: {Interval.TotalMinutes}m, server: {BaseUrl}{EndpointPath})", "HeartbeatService");

                // With sendImmediate false and the default five minutes, the first heartbeat goes
                // out five minutes after Start rather than at once.
                var dueTime = sendImmediate ? TimeSpan.Zero : Interval;
                _timer = new Timer(OnTimerElapsed, null, dueTime, Interval);
            }
        }

        public void Stop()
        {
            lock (_gate)
            {
                _isRunning = false;
                // Halting the timer before disposing it stops further ticks, but a callback
                // already past its checks is not cancelled and can still send and reach
                // HandleFailure.
                _timer?.Change(Timeout.Infinite, Timeout.Infinite);
                _timer?.Dispose();
                _timer = null;
                AppConsole.Log("HeartbeatService stopped", "HeartbeatService");
            }
        }

        // ── Timer callback ──────────────────────────────────────

        private async void OnTimerElapsed(object? state)
        {
            // Skips ticks after Stop and ticks that arrive while a previous send is still in
            // flight.
            if (!_isRunning || _isSending)
                return;

            _isSending = true;
            try
            {
                // Runs before each send; an exception from it lands in the catch below and is
                // treated as a failed heartbeat.
                LicenseService.Instance.Refresh();
                var result = await SendHeartbeatAsync().ConfigureAwait(false);
                if (!result.Success)
                {
                    AppConsole.Error($"Heartbeat failed ({result.StatusCode}): {result.Message}", "HeartbeatService");
                    // Reached for non-2xx responses, rejected or unparsable bodies, and transport
                    // errors, since SendHeartbeatAsync turns all of these into unsuccessful
                    // results.
                    HandleFailure(result);
                }
                else
                {
                    // Uses the server's timestamp when present, otherwise the local UTC time in
                    // round-trip format.
                    AppConsole.Ok($"Heartbeat OK — {result.Timestamp ?? DateTime.UtcNow.ToString("o")}" +
                                  (result.SecurityTicket?.Subscription?.ExpiresAt != null ? $" | Sub Expires: {result.SecurityTicket.Subscription.ExpiresAt}" : ""), "HeartbeatService");
                }
            }
            catch (Exception ex)
            {
                AppConsole.Error($"Heartbeat timer exception: {ex.Message}", "HeartbeatService");
                var failResult = new HeartbeatResult 
                { 
                    Success = false, 
                    StatusCode = 0, 
                    Message = $"Timer exception: {ex.Message}" 
                };
                // As an async void timer callback this method must not let exceptions escape, so
                // anything thrown before or outside SendHeartbeatAsync's own try is reported
                // through the same failure path.
                HandleFailure(failResult);
            }
            finally
            {
                // Cleared in all outcomes so the next tick can send again.
                _isSending = false;
            }
        }

        /// <summary>
        /// The custom callback always runs first, even when TerminateOnFailure is false, so it also
        /// works as a plain failure hook.
        /// </summary>
        private void HandleFailure(HeartbeatResult result)
        {
            // 1. Викликаємо кастомний колбек
            OnFailureAction?.Invoke(result);

            // 2. Примусове припинення роботи (Kill Switch)
            if (TerminateOnFailure)
            {
                // What follows blocks the calling thread for half a second before exiting.
                AppConsole.Error($"[ALIVE] Heartbeat failure ({result.StatusCode}) - TERMINATING APPLICATION IMMEDIATELY: {result.Message}", "Security");
                
                // Даємо час на запис у лог
                Thread.Sleep(500);
                
                try
                {
                    // Ends the process with exit code 1; the Kill below is used only if Exit
                    // throws.
                    Environment.Exit(1);
                }
                catch
                {
                    // Резервний метод вбивства процесу
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
        }

        // ── Send heartbeat ──────────────────────────────────────

        public async Task<HeartbeatResult> SendHeartbeatAsync(CancellationToken cancellationToken = default)
        {
            // These values are gathered before the try block, so exceptions here propagate to the
            // caller rather than becoming a failed result.
            var endpoint = GetEndpointUrl();
            var hwid = HwidService.Instance.GetHwid();
            var shortHwid = HwidService.Instance.GetShortHwid();
            var clientVersion = GetClientVersion();

            List<ActiveClientInfo>? activeClients = null;
            try
            {
                // Materialised once so the payload holds a fixed list; with no provider set
                // ActiveClients stays null.
                activeClients = ActiveClientsProvider?.Invoke()?.ToList();
            }
            catch (Exception ex)
            {
                AppConsole.Warn($"Failed to provide active clients list: {ex.Message}", "HeartbeatService");
            }

            var body = new HeartbeatRequestPayload
            {
                Hwid = hwid,
                ShortHwid = shortHwid,
                ClientVersion = clientVersion,
                Locale = ExHttpClient.CurrentLocale,
                Timestamp = DateTime.UtcNow.ToString("o"),
                ActiveClients = activeClients
            };

            // Serialised with default JsonSerializer options.
            var json = JsonSerializer.Serialize(body);

            using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            ExHttpClient.ApplyLocaleHeaders(request);
            // The HWID is sent both in the body and as a header.
            request.Headers.Add("X-Hwid", hwid);

            SetAuthHeaders(request);
            LastHeartbeatTime = DateTime.UtcNow;

            try
            {
                using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var responseBody = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                var statusCode = (int)response.StatusCode;

                // Only 2xx bodies are parsed; any other status becomes a failure carrying the
                // reason phrase and raw body.
                if (response.IsSuccessStatusCode)
                {
                    // Passes this instance's Username, not the HwidApiService fallback that
                    // SetAuthHeaders may have used for the header.
                    var result = ParseResponse(responseBody, statusCode, hwid, Username);
                    // Reflects the parsed verdict, so a 200 response with valid false is still
                    // recorded as a failure.
                    LastHeartbeatSuccess = result.Success;

                    if (result.Success)
                        HeartbeatSucceeded?.Invoke(this, result);
                    else
                        HeartbeatFailed?.Invoke(this, result);

                    return result;
                }

                // For example a 401 yields a message like "HTTP 401: Unauthorized. Body: ..."
                // followed by the response text.
                var failResult = new HeartbeatResult
                {
                    Success = false,
                    StatusCode = statusCode,
                    Message = $"HTTP {statusCode}: {response.ReasonPhrase}. Body: {responseBody}"
                };
                LastHeartbeatSuccess = false;
                HeartbeatFailed?.Invoke(this, failResult);
                return failResult;
            }
            catch (Exception ex)
            {
                // Covers network errors, the client timeout and cancellation through
                // cancellationToken; StatusCode 0 separates these from HTTP-level failures.
                var errorResult = new HeartbeatResult
                {
                    Success = false,
                    StatusCode = 0,
                    Message = $"Exception: {ex.Message}"
                };
                LastHeartbeatSuccess = false;
                HeartbeatFailed?.Invoke(this, errorResult);
                return errorResult;
            }
        }

        // ── Helpers ─────────────────────────────────────────────

        private string GetEndpointUrl()
        {
            // An EndpointPath of "hb" becomes "/hb" and is appended to BaseUrl, which has no
            // trailing slash.
            var path = EndpointPath.StartsWith('/') ? EndpointPath : "/" + EndpointPath;
            return BaseUrl + path;
        }

        private void SetAuthHeaders(HttpRequestMessage request)
        {
            // A bearer token takes precedence and no Basic header is added alongside it.
            if (!string.IsNullOrWhiteSpace(BearerToken))
            {
                request.Headers.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", BearerToken);
                return;
            }

            // Each field falls back separately, so this instance's username can be paired with
            // HwidApiService's password.
            var username = !string.IsNullOrWhiteSpace(Username) ? Username : HwidApiService.Instance.Username;
            var password = !string.IsNullOrWhiteSpace(Password) ? Password : HwidApiService.Instance.Password;

            // The header is added when either part is non-empty; a username "a" with an empty
            // password encodes "a:".
            if (!string.IsNullOrWhiteSpace(username) || !string.IsNullOrWhiteSpace(password))
            {
                var credentials = $"{username}:{password}";
                var encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentials));
                request.Headers.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", encoded);
            }
        }

        // ── Dispose ─────────────────────────────────────────────

        public void Dispose()
        {
            // Makes repeated Dispose calls harmless.
            if (_disposed) return;
            _disposed = true;

            Stop();

            if (_ownsHttpClient)
                _httpClient.Dispose();
        }

        /// <summary>
        /// Визначає версію застосунку з assembly
        /// </summary>
        public static string GetClientVersion()
        {
            try
            {
                // Reads the singleton's ClientVersion only, so a value set on another instance is
                // not used here.
                if (!string.IsNullOrWhiteSpace(Instance.ClientVersion))
                    return Instance.ClientVersion;

                // 1. Спроба отримати з Entry Assembly (основний додаток VortexChat або хост)
                var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    var entryName = entryAssembly.GetName().Name ?? "Unknown";
                    // Skips the test runner's host so its version is not reported as the client
                    // version.
                    if (!entryName.Equals("testhost", StringComparison.OrdinalIgnoreCase))
                    {
                        var version = entryAssembly.GetName().Version;
                        if (version != null)
                            return $"{version.Major}.{version.Minor}.{version.Build}";
                    }
                }

                // 2. Пошук асоціації збірки бібліотеки (або певних відомих компонентів)
                foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    var name = asm.GetName().Name ?? "Unknown";
                    // Scans loaded assemblies in load order; the first one with a matching name
                    // and a version wins.
                    if (name.Equals("TorvoNex.Core", StringComparison.OrdinalIgnoreCase) ||
                        name.Equals("VortexChat", StringComparison.OrdinalIgnoreCase))
                    {
                        var version = asm.GetName().Version;
                        if (version != null)
                            return $"{version.Major}.{version.Minor}.{version.Build}";
                    }
                }

                // 3. За замовчуванням повертаємо Entry Assembly, якщо нічого не знайшли
                if (entryAssembly != null)
                {
                    // Reached with a usable entry version only when the entry assembly was skipped
                    // as testhost above, so this reports the test host's version.
                    var version = entryAssembly.GetName().Version;
                    if (version != null)
                        return $"{version.Major}.{version.Minor}.{version.Build}";
                }
            }
            catch
            {
                // Ignore
            }
            // Fallback when no version was found or reflection threw.
            return "1.0.1";
        }

        /// <summary>
        /// Checks run in a fixed order: signed-ticket verification, then the HWID flag, then the
        /// rule that a valid verdict needs a verified ticket.
        /// </summary>
        private static HeartbeatResult ParseResponse(string body, int statusCode, string hwid, string username)
        {
            try
            {
                using var json = JsonDocument.Parse(body);
                var root = json.RootElement;

                // A missing "valid" counts as false; a non-boolean value makes GetBoolean throw,
                // which the outer catch turns into a parse error.
                var isValid = root.TryGetProperty("valid", out var validProp) && validProp.GetBoolean();
                var message = root.TryGetProperty("message", out var msgProp) ? msgProp.GetString() ?? "" : "";
                var timestamp = root.TryGetProperty("timestamp", out var tsProp) ? tsProp.GetString() : null;
                
                // Строга HWID верифікація: помилка при невідповідності HWID
                var hwidMatched = !root.TryGetProperty("hwidMatched", out var hwidProp) || hwidProp.GetBoolean();
                var signedToken = root.TryGetProperty("signed_token", out var signedTokenProp) ? signedTokenProp.GetString() : null;

                // Перевірка AuthTokenVerifier
                VerifiedSecurityTicket? securityTicket = null;
                if (!string.IsNullOrWhiteSpace(signedToken))
                {
                    // Verified against the HWID and username passed in, so a ticket issued for
                    // another device or user fails here.
                    var verifyResult = AuthTokenVerifier.VerifyTicket(signedToken, hwid, username);
                    if (!verifyResult.Success)
                    {
                        // The 403 is set here rather than taken from the HTTP response, which was
                        // 2xx to reach this method.
                        return new HeartbeatResult
                        {
                            Success = false,
                            StatusCode = 403,
                            Message = $"[tamper-evidence] {verifyResult.ErrorMessage}",
                            SignedToken = signedToken,
                            HwidMatched = false
                        };
                    }
                    securityTicket = verifyResult.Ticket;

                    // Cache ticket to persist security state locally
                    if (securityTicket != null)
                    {
                        // The ticket is cached as soon as it verifies, even if the HWID check
                        // below then rejects the response.
                        AuthService.Instance.CacheTicket(securityTicket);
                    }
                }

                if (!hwidMatched)
                {
                    // A server-reported mismatch fails the heartbeat while still returning any
                    // verified ticket.
                    return new HeartbeatResult
                    {
                        Success = false,
                        StatusCode = 403,
                        Message = $"[HWID MISMATCH] Token is not bound to this device.",
                        SignedToken = signedToken,
                        SecurityTicket = securityTicket,
                        HwidMatched = false
                    };
                }

                // Успішний статус приймається лише разом із перевіреним підписаним квитком
                if (isValid && securityTicket == null)
                {
                    // For example a 200 body with valid true but no signed_token is rejected here
                    // as tampered.
                    return new HeartbeatResult
                    {
                        Success = false,
                        StatusCode = 403,
                        Message = "[tamper-evidence] Response carries no verified signed ticket.",
                        Timestamp = timestamp,
                        SignedToken = signedToken,
                        HwidMatched = hwidMatched
                    };
                }

                // With a verified ticket and valid false this returns a failure carrying the
                // server's message and real status code; Clone keeps RawData usable after the
                // JsonDocument is disposed.
                return new HeartbeatResult
                {
                    Success = isValid,
                    StatusCode = statusCode,
                    Message = message,
                    Timestamp = timestamp,
                    HwidMatched = hwidMatched,
                    SignedToken = signedToken,
                    SecurityTicket = securityTicket,
                    RawData = root.Clone()
                };
            }
            catch (Exception ex)
            {
                // Also catches exceptions from VerifyTicket or CacheTicket, returning a failure
                // that keeps the HTTP status code.
                return new HeartbeatResult
                {
                    Success = false,
                    StatusCode = statusCode,
                    Message = $"JSON parse error: {ex.Message}"
                };
            }
        }
    }
}
