/*
 * Unmasks a byte table in place once, then turns it into the control name as UTF-8 on first
 * request and caches the resulting string.
 */
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;

namespace TorvoNex.Resources
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class ControlStrings
    {
        internal static byte[] EncodedBytes;

        internal static string[] DecodedCache;

        static string Decode(int index, int offset, int length)
        {
            string text = Encoding.UTF8.GetString(EncodedBytes, offset, length);
            DecodedCache[index] = text;
            return text;
        }

        public static string GetControlName()
        {
            // The null check means decoding happens only on the first call, and later calls return
            // the cached string.
            return DecodedCache[0] ?? Decode(0, 0, 13);
        }

        static ControlStrings()
        {
            DecodedCache = new string[1];
            EncodedBytes = new byte[13]
            {
                239, 211, 248, 219, 193, 200, 222, 200, 209, 208,
                226, 192, 212
            };
            for (int index = 0; index < EncodedBytes.Length; index++)
            {
                // Each byte is XORed with its own index and with 0xAA.
                EncodedBytes[index] = (byte)(EncodedBytes[index] ^ (uint)index ^ 0xAA);
            }
        }
    }
}
