using System;

namespace TorvoNex.Core.Security
{
    /// <summary>
    /// Cryptographic configurations for asymmetric signature verification of signed tokens.
    /// </summary>
    public static class CryptoConfig
    {
        /// <summary>
        /// Public ECDSA P-256 verification key.
        /// </summary>
        public const string DefaultPublicKeyPem = "-----BEGIN PUBLIC KEY-----\r\n" +
            "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAECfvsSgAYfH85KZpkcJ4CH0RtJdbn\r\n" +
            "9dosMGQE9WAFCCbEQOJpwOVX+ArJgSWdfFrDUFwJ0/xkZCcVWOxzkxyAKA==\r\n" +
            "-----END PUBLIC KEY-----";

        /// <summary>
        /// Protocol version of cryptographic ticket transport.
        /// </summary>
        public const string ProtocolVersion = "v1";

        /// <summary>
        /// Returns user-defined custom verification public key PEM if present, otherwise default embedded fallback key.
        /// </summary>
        public static string GetPublicKeyPem()
        {
            // A null, empty or whitespace-only custom key falls back to the embedded default.
            if (!string.IsNullOrWhiteSpace(_customPublicKeyPem))
            {
                return _customPublicKeyPem;
            }
            return DefaultPublicKeyPem;
        }

        private static string? _customPublicKeyPem;

        public static void SetCustomPublicKeyPem(string? pem)
        {
            // Stored trimmed. Passing null or a blank string restores the default key.
            _customPublicKeyPem = pem?.Trim();
        }
    }
}
