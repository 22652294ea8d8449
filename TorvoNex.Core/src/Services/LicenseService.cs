/*
 * Keeps one process-wide flag for full access, recomputed only when Refresh reads AuthService's
 * current verified ticket. Refresh compares the new value under a lock. Only when the value
 * changes does it log the new tier and raise AccessChanged, after the lock is released. MaxClients
 * reads the flag and returns either int.MaxValue or FreeTierMaxClients.
 */
using System;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// Read-only tier projection derived from AuthService.VerifiedTicket.
    /// Pro requires an active subscription; otherwise ProjectB is clamped to one client.
    /// </summary>
    public class LicenseService
    {
        public const int FreeTierMaxClients = 1;

        private readonly object _lock = new();
        private static readonly Lazy<LicenseService> _instance = new(() => new LicenseService());

        private bool _hasFullAccess;

        public event EventHandler<bool>? AccessChanged;

        public bool HasFullAccess
        {
            get
            {
                lock (_lock) { return _hasFullAccess; }
            }
        }

        /// <summary>Effective max concurrent Project B clients for the current licensee.</summary>
        public int MaxClients => HasFullAccess ? int.MaxValue : FreeTierMaxClients;

        public static LicenseService Instance => _instance.Value;

        public void Refresh()
        {
            var ticket = AuthService.Instance.VerifiedTicket;
            var hasFullAccess = EffectiveProTier(ticket);

            lock (_lock)
            {
                // An unchanged result returns early with no log or event. The field starts false,
                // so a first Refresh that also computes false stays silent.
                if (_hasFullAccess == hasFullAccess) return;
                _hasFullAccess = hasFullAccess;
            }

            if (hasFullAccess)
                AppConsole.Ok(AppStrings.Resolve("license.proActive"), nameof(LicenseService));
            else
                AppConsole.Warn(AppStrings.Format(AppStrings.Resolve("license.freeClamped"), FreeTierMaxClients), nameof(LicenseService));

            // The event is raised outside the lock, so handlers can read HasFullAccess without
            // blocking. Handlers run on the thread that called Refresh.
            AccessChanged?.Invoke(this, hasFullAccess);
        }

        private static bool EffectiveProTier(Security.VerifiedSecurityTicket? ticket)
        {
            if (ticket == null || !ticket.HasActiveSubscription) return false;
            var exp = ticket.SubscriptionExpiresAt;
            // Full access needs an active subscription and, if an expiry date parsed, a date still
            // in the future. With no date, access depends on the subscription check alone.
            return exp == null || exp.Value > DateTime.UtcNow;
        }
    }
}
