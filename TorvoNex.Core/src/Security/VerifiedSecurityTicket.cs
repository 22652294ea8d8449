/*
 * Defines the claim shapes read from a verified ticket payload, mapping short JSON names such as
 * "uid" and "iat" onto properties, and derives status values from them. Ticket times are Unix
 * seconds, converted to UTC DateTime each time they are read. The nested subscription carries its
 * expiry as a string that is parsed on demand. The subscription's IsExpired combines the active
 * flag, the remaining days, an optional server verdict and the parsed date. The ticket's
 * HasActiveSubscription adds more conditions on top of that.
 */
using System;
using System.Text.Json.Serialization;

namespace TorvoNex.Core.Security
{
    /// <summary>
    /// Subscription claims contained inside a verified security ticket.
    /// </summary>
    public class VerifiedSubscriptionClaims
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("is_active")]
        public bool IsActive { get; set; }

        [JsonPropertyName("days")]
        public int DaysRemaining { get; set; }

        /// <summary>
        /// This "exp" belongs to the nested subscription object and is a string, unlike the
        /// ticket's numeric "exp".
        /// </summary>
        [JsonPropertyName("exp")]
        public string? ExpiresAt { get; set; }

        [JsonIgnore]
        public DateTime? ExpiresAtUtc
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ExpiresAt)) return null;
                // RoundtripKind keeps a "Z" or an offset, so "2030-01-01T00:00:00Z" stays UTC. A
                // string with no zone is read as unspecified, and ToUniversalTime then treats it
                // as local time. Text that cannot be parsed gives null instead of throwing.
                if (DateTime.TryParse(ExpiresAt, null, System.Globalization.DateTimeStyles.RoundtripKind, out var parsed))
                {
                    return parsed.ToUniversalTime();
                }
                return null;
            }
        }

        [JsonPropertyName("slug")]
        public string Slug { get; set; } = string.Empty;

        [JsonPropertyName("is_expired")]
        public bool? IsExpiredFromServer { get; set; }

        [JsonIgnore]
        public bool IsExpired
        {
            get
            {
                // The order matters. Inactive, or zero or fewer days, counts as expired whatever
                // the server says. Only after that does the server flag decide, and the parsed
                // date is consulted only when that flag is absent. A missing or unparseable date
                // counts as not expired.
                if (!IsActive || DaysRemaining <= 0) return true;
                if (IsExpiredFromServer.HasValue) return IsExpiredFromServer.Value;
                var expAt = ExpiresAtUtc;
                return expAt.HasValue && DateTime.UtcNow >= expAt.Value;
            }
        }
    }

    /// <summary>
    /// Cryptographically signed security payload ticket issued by the server.
    /// </summary>
    public class VerifiedSecurityTicket
    {
        [JsonPropertyName("v")]
        public int Version { get; set; }

        [JsonPropertyName("uid")]
        public int UserId { get; set; }

        [JsonPropertyName("uname")]
        public string Username { get; set; } = string.Empty;

        [JsonPropertyName("email")]
        public string Email { get; set; } = string.Empty;

        [JsonPropertyName("role")]
        public string Role { get; set; } = "user";

        [JsonPropertyName("hwid")]
        public string Hwid { get; set; } = string.Empty;

        [JsonPropertyName("sub")]
        public VerifiedSubscriptionClaims? Subscription { get; set; }

        /// <summary>
        /// This value is in seconds since the Unix epoch; IssuedAt converts it to UTC.
        /// </summary>
        [JsonPropertyName("iat")]
        public long IssuedAtUnix { get; set; }

        [JsonPropertyName("exp")]
        public long ExpiresAtUnix { get; set; }

        [JsonPropertyName("nonce")]
        public string Nonce { get; set; } = string.Empty;

        /// <summary>
        /// Whether this account has administrator privileges.
        /// </summary>
        public bool IsAdmin => string.Equals(Role, "admin", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Whether this account has active premium subscription status.
        /// </summary>
        public bool HasActiveSubscription =>
            Subscription != null && Subscription.IsActive && !Subscription.IsExpired &&
            (Subscription.DaysRemaining > 0 || (Subscription.ExpiresAtUtc.HasValue && Subscription.ExpiresAtUtc.Value > DateTime.UtcNow));

        /// <summary>
        /// Expiration date of subscription if present.
        /// </summary>
        public DateTime? SubscriptionExpiresAt => Subscription?.ExpiresAtUtc;

        /// <summary>
        /// UTC time of ticket issuance.
        /// </summary>
        public DateTime IssuedAt => DateTimeOffset.FromUnixTimeSeconds(IssuedAtUnix).UtcDateTime;

        /// <summary>
        /// UTC time of ticket expiration.
        /// </summary>
        public DateTime ExpiresAt => DateTimeOffset.FromUnixTimeSeconds(ExpiresAtUnix).UtcDateTime;

        /// <summary>
        /// The comparison is strict, so the ticket is still valid during its exact expiry second.
        /// ExpiresAtUnix 0 maps to 1970-01-01 and is therefore always expired.
        /// </summary>
        public bool IsExpired => DateTime.UtcNow > ExpiresAt;
    }
}
