/*
 * Percent-encodes strings for HTTP header values and decodes them again. The text is turned into
 * UTF-8 bytes, and each byte that is non-ASCII, a control character, '%' or '+' is written as %XX
 * in uppercase hex.
 */
using System;
using System.Linq;
using System.Text;

namespace MelnoTec.DMS
{
    internal static class RESTUtil
    {
        /// <summary>
        /// Maps 0–15 to an ASCII hex digit; for example, 12 gives 'C'.
        /// </summary>
        private static byte IntToHex(int n)
        {
            if (n <= 9)
                return (byte)(n + (byte)'0');
            else
                return (byte)(n - 10 + (byte)'A');
        }

        private static bool NeedsEncode(byte val)
        {
            if (val > 127)
                return true;

            if (val < 32)
                return true;

            if (val == (byte)'%' || val == (byte)'+')
                return true;

            return false;
        }

        public static string HeaderEncode(string value)
        {
            if (value == null)
                return null;

            byte[] bytes = Encoding.UTF8.GetBytes(value);

            // Each encoded byte grows to three. When the length is unchanged, nothing needs
            // encoding and the input is returned as is. For example, é is the UTF-8 bytes C3 A9
            // and becomes %C3%A9.
            int escapeLength = bytes.Sum(b => NeedsEncode(b) ? 3 : 1);
            if (escapeLength == bytes.Length)
                return value;

            byte[] escapedBytes = new byte[escapeLength];

            int count = 0;
            foreach (byte b in bytes)
            {
                if (NeedsEncode(b))
                {
                    escapedBytes[count++] = (byte)'%';
                    escapedBytes[count++] = IntToHex((b >> 4) & 0xF);
                    escapedBytes[count++] = IntToHex(b & 0xF);
                }
                else
                {
                    escapedBytes[count++] = b;
                }
            }

            return Encoding.UTF8.GetString(escapedBytes);
        }

        public static string HeaderDecode(string value)
        {
            // Uri.UnescapeDataString decodes %XX sequences and leaves '+' untouched, which matches
            // HeaderEncode writing '+' as %2B.
            string decodedValue = Uri.UnescapeDataString(value);

            return decodedValue;
        }

    }
}
