/*
 * Checks a server-issued ticket of the form "v1.<payload>.<signature>", where both the payload and
 * the signature are base64url. VerifyTicket runs a fixed series of gates: format, decoding, ECDSA
 * P-256/SHA-256 signature against the key from CryptoConfig, JSON claims, expiry, issue time, and
 * then optional machine and user matching. It returns a VerificationResult holding either the
 * parsed ticket or the message of the first gate that failed. The signature is checked over the
 * decoded payload bytes, and the claims are parsed only after it passes. Decoding, crypto and JSON
 * errors are caught and turned into Fail results.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace TorvoNex.Core.Security
{
    /// <summary>
    /// Result model representing if the signed security response was cryptographically verified.
    /// </summary>
    public class VerificationResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// Only Ok sets Ticket; on failure it stays null and ErrorMessage holds the reason.
        /// </summary>
        public VerifiedSecurityTicket? Ticket { get; set; }

        public static VerificationResult Ok(VerifiedSecurityTicket ticket) => new() { Success = true, Ticket = ticket };
        public static VerificationResult Fail(string error) => new() { Success = false, ErrorMessage = error };
    }

    /// <summary>
    /// Cryptographic ECDSA P-256 SHA-256 signature verifying engine.
    /// Inspects signed v1 tokens to prevent response manipulation.
    /// </summary>
    public static class AuthTokenVerifier
    {
        /// <summary>
        /// Verifies a signed ticket string.
        /// </summary>
        /// <param name="signedToken">The signed token string</param>
        /// <param name="expectedHwid">Optional expected HWID</param>
        /// <param name="expectedUsername">Optional expected username or email</param>
        public static VerificationResult VerifyTicket(string signedToken, string? expectedHwid = null, string? expectedUsername = null)
        {
            if (string.IsNullOrWhiteSpace(signedToken))
            {
                return VerificationResult.Fail("Authentication ticket is missing from server response.");
            }

            // Whitespace around the token is trimmed. Exactly three dot-separated parts are
            // required, so "v1.a" and "v1.a.b.c" both fail. The version check ignores case, so
            // "V1" passes.
            var parts = signedToken.Trim().Split('.');
            if (parts.Length != 3 || !string.Equals(parts[0], "v1", StringComparison.OrdinalIgnoreCase))
            {
                return VerificationResult.Fail("Invalid ticket protocol format (Expected version 'v1').");
            }

            string payloadJson;
            byte[] payloadBytes;
            byte[] signatureBytes;

            try
            {
                // Invalid characters or a length of 1 mod 4 make the decoder throw, and the catch
                // below reports that. The signature is later checked against these raw bytes, not
                // against the decoded string.
                payloadBytes = Base64UrlDecode(parts[1]);
                payloadJson = Encoding.UTF8.GetString(payloadBytes);
                signatureBytes = Base64UrlDecode(parts[2]);
            }
            catch (Exception ex)
            {
                return VerificationResult.Fail($"Corrupted ticket base64 payload: {ex.Message}");
            }

            // Empty parts, as in "v1..sig", decode to zero bytes without an error, so they are
            // rejected here.
            if (payloadBytes.Length == 0 || signatureBytes.Length == 0)
            {
                return VerificationResult.Fail("Empty payload or signature bytes in ticket.");
            }

            // ECDSA P-256 / SHA-256 Cryptographic Verification
            var signatureValid = false;
            try
            {
                using var ecdsa = ECDsa.Create();
                // The key is read from CryptoConfig on every call, so a custom key set there
                // affects all later verifications. A malformed PEM throws, and the catch below
                // reports it as a verification error.
                ecdsa.ImportFromPem(CryptoConfig.GetPublicKeyPem().AsSpan());

                // Try verifying a DER-encoded signature first
                signatureValid = ecdsa.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);

                // If not valid, try IEEE P1363 fixed-field concatenation (r||s format - 64 bytes)
                if (!signatureValid && signatureBytes.Length == 64)
                {
                    // 64 bytes is the raw P-256 form: a 32-byte r followed by a 32-byte s. DER
                    // signatures vary in length and are tried first.
                    signatureValid = ecdsa.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
                }
            }
            catch (Exception ex)
            {
                return VerificationResult.Fail($"ECDSA signature verification error: {ex.Message}");
            }

            if (!signatureValid)
            {
                return VerificationResult.Fail("Cryptographic digital signature verification failed: Invalid or forged signature (Fiddler/Proxy mock detected).");
            }

            // Decode JSON Claims
            VerifiedSecurityTicket? ticket;
            try
            {
                // Properties are matched through their JsonPropertyName attributes. A missing
                // field keeps its default, so a payload without "exp" gets ExpiresAtUnix 0 and
                // fails the expiry check below.
                ticket = JsonSerializer.Deserialize<VerifiedSecurityTicket>(payloadJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception ex)
            {
                return VerificationResult.Fail($"Failed to deserialize verified claims JSON: {ex.Message}");
            }

            if (ticket == null)
            {
                return VerificationResult.Fail("Decoded claims ticket is null.");
            }

            // This uses the ticket's own top-level expiry, not the subscription's.
            if (ticket.IsExpired)
            {
                return VerificationResult.Fail($"Authentication ticket expired at {ticket.ExpiresAt:u} UTC.");
            }

            // Reject tickets issued too far in the future
            var nowUnix = DateTime.UtcNow;
            // Up to 10 minutes of clock skew is allowed. A ticket stamped 5 minutes ahead of local
            // UTC passes; one stamped 11 minutes ahead fails.
            if (ticket.IssuedAt > nowUnix.AddMinutes(10))
            {
                return VerificationResult.Fail("Authentication ticket has invalid future timestamp.");
            }

            // Optional HWID verification check
            if (!string.IsNullOrWhiteSpace(expectedHwid) && !string.IsNullOrWhiteSpace(ticket.Hwid) && 
                !string.Equals(ticket.Hwid.Trim(), expectedHwid.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                // This check runs only when both the expected and the ticket HWID are non-blank; a
                // blank value on either side skips it. The comparison trims both values and
                // ignores case.
                return VerificationResult.Fail($"Cryptographic HWID mismatch: Token is signed for machine '{ticket.Hwid}' but current PC is '{expectedHwid}'.");
            }

            // Optional username verification check
            if (!string.IsNullOrWhiteSpace(expectedUsername) && !string.IsNullOrWhiteSpace(ticket.Username) && 
                !string.Equals(ticket.Username.Trim(), expectedUsername.Trim(), StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(ticket.Email.Trim(), expectedUsername.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                // The expected value may match either Username or Email, trimmed and ignoring
                // case. As with the HWID, a blank value on either side skips the check.
                return VerificationResult.Fail($"Cryptographic username mismatch: Token belongs to '{ticket.Username}'.");
            }

            return VerificationResult.Ok(ticket);
        }

        /// <summary>
        /// Decoder base64url to standard binary bytes.
        /// </summary>
        public static byte[] Base64UrlDecode(string input)
        {
            // Base64url uses '-' and '_' in place of '+' and '/' and drops the padding, which is
            // restored from the length mod 4. For example, "AQ" (length 2) becomes "AQ==" and
            // decodes to the single byte 01. A remainder of 1 gets no padding and is left for
            // FromBase64String to reject.
            var output = input.Replace('-', '+').Replace('_', '/');
            switch (output.Length % 4)
            {
                case 2: output += "=="; break;
                case 3: output += "="; break;
            }
            return Convert.FromBase64String(output);
        }

        /// <summary>
        /// Encodes binary back into Base64Url.
        /// </summary>
        public static string Base64UrlEncode(byte[] input)
        {
            // This reverses the decoder's steps. Bytes FB FF encode to "+/8=", then the padding is
            // stripped and the characters swapped, giving "-_8".
            return Convert.ToBase64String(input)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }
    }
}
