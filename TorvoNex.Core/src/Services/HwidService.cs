/*
 * Derives a machine fingerprint from four components: machine id, processor name, one MAC address
 * and the machine name. They are joined and hashed with SHA-256. Build computes the details;
 * GetDetails caches them under a lock until Refresh replaces them, and the HWID getters,
 * VerifyHwid and Compare all read that cached copy. A component that cannot be read becomes an
 * empty string and logs a warning, so a hash is still produced.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using TorvoNex.Core.Data;
using TorvoNex.Core.Interfaces;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// Stable fingerprint of this machine: a SHA-256 over its machine id, CPU, MAC and name, cached
    /// until Refresh. The full HWID is what goes out as X-Hwid and is compared with the ticket's claim.
    /// </summary>
    public class HwidService : IHwidService
    {
        private static readonly Lazy<HwidService> _instance = new(() => new HwidService());
        /// <summary>
        /// This lock guards _details, so concurrent first callers share one built instance.
        /// </summary>
        private readonly object _lock = new();
        private HwidDetails? _details;

        public static HwidService Instance => _instance.Value;

        public string GetHwid() => GetDetails().Hwid;

        public string GetShortHwid() => GetDetails().ShortHwid;

        public HwidDetails GetDetails()
        {
            // ??= builds the details only on the first call and returns the cached object
            // afterwards.
            lock (_lock)
                return _details ??= Build();
        }

        public HwidDetails Refresh()
        {
            // Refresh rebuilds unconditionally. Callers that still hold the previous HwidDetails
            // keep the old values.
            lock (_lock)
                return _details = Build();
        }

        /// <summary>Compared the way AuthTokenVerifier compares the ticket's hwid claim: trimmed, ignoring case.</summary>
        public bool VerifyHwid(string hwid)
            => !string.IsNullOrWhiteSpace(hwid) && string.Equals(hwid.Trim(), GetHwid(), StringComparison.OrdinalIgnoreCase);

        public HwidMatchResult Compare(HwidDetails targetDetails)
        {
            var result = new HwidMatchResult();
            // Only our own components are checked. A name missing from the target counts as a
            // mismatch, and names present only in the target are ignored.
            foreach (var (name, value) in GetDetails().Components)
            {
                var same = targetDetails.Components.TryGetValue(name, out var other) && other == value;
                (same ? result.MatchedComponents : result.MismatchedComponents).Add(name);
            }
            // IsMatch depends only on the full HWID, not on how many components matched.
            result.IsMatch = VerifyHwid(targetDetails.Hwid);
            return result;
        }

        private static HwidDetails Build()
        {
            // For MAC, loopback, empty and all-zero addresses are skipped, and the ordinally
            // smallest address is taken, so interface order does not change the result. For
            // example, from "A0B1C2D3E4F5" and "00155D01AB02" it picks the second.
            var components = new Dictionary<string, string>
            {
                ["MachineId"] = ReadMachineId(),
                ["Cpu"] = ReadCpuModel(),
                ["Mac"] = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .Where(a => a.Length > 0 && a.Trim('0').Length > 0)
                    .OrderBy(a => a, StringComparer.Ordinal)
                    .FirstOrDefault() ?? string.Empty,
                ["MachineName"] = Environment.MachineName,
            };
            // This produces "MachineId=…|Cpu=…|Mac=…|MachineName=…". Changing any value or key
            // name changes the hash.
            var raw = string.Join("|", components.Select(c => $"{c.Key}={c.Value}"));
            // ToHexString gives 64 upper-case hex characters, and ShortHwid is the first 16 of
            // them.
            var hwid = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw)));
            return new HwidDetails { Components = components, Hwid = hwid, ShortHwid = hwid[..16] };
        }

        /// <summary>
        /// The processor as the machine names it, not as this process sees it (affinity, environment):
        /// the registry's processor name on Windows; elsewhere the model lines of /proc/cpuinfo, which
        /// on ARM are its implementer and part numbers.
        /// </summary>
        private static string ReadCpuModel()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                    return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", null) as string ?? string.Empty;
                // Each line is split at its first colon. Values under the matching keys are
                // trimmed and deduplicated, so eight identical "model name" lines collapse to one
                // value. Distinct values are joined with "/".
                if (File.Exists("/proc/cpuinfo"))
                    return string.Join("/", File.ReadLines("/proc/cpuinfo").Select(l => l.Split(':', 2))
                        .Where(p => p.Length == 2 && p[0].Trim() is "model name" or "CPU implementer" or "CPU part")
                        .Select(p => p[1].Trim()).Distinct());
            }
            catch (Exception ex)
            {
                // Any read error leaves the CPU component empty instead of failing the
                // fingerprint.
                AppConsole.Warn(ex, $"Processor name unreadable: {ex.Message}", nameof(HwidService));
            }
            return string.Empty;
        }

        private static string ReadMachineId()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                    return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string ?? string.Empty;
                // The first file that exists wins, and Trim drops its trailing newline.
                foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    if (File.Exists(path))
                        return File.ReadAllText(path).Trim();
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"Machine id unreadable: {ex.Message}", nameof(HwidService));
            }
            // This is also the result on a non-Windows system where neither file exists.
            return string.Empty;
        }
    }
}
