using System;
using System.Linq;
using System.Text;

namespace MelnoTec.DMS
{
    /// <summary>
    /// MIME headers may only contain the ASCII character set.
    /// Since some API calls contain UTF8 coded data in headers,
    /// the following two methods help to encode the data in compliance
    /// with the MIME restrictions.
    /// </summary>
    internal static class RESTUtil
    {
        /// <summary>
        /// Maps 0..15 to '0'..'9' and uppercase 'A'..'F'; 11 gives 'B'.
        /// </summary>
        private static byte IntToHex(int n)
        {
            if (n <= 9)
                return (byte) (n + 0x30);
            else
                return (byte) (n - 10 + 0x41);
        }
        
        /// <summary>
        /// Escapes bytes above 127, controls below 32, '%' (37) and '+' (43); '%' must be escaped
        /// so that decoding stays unambiguous.
        /// </summary>
        private static bool NeedsEncode(byte val)
        {
            if (val > 127)
                return true;
            if (val < 32)
                return true;
            if (val == 37 || val == 43)
                return true;
            return false;
        }

        public static string HeaderEncode(this string value)
        {
            if (value == null)
                return null;
            byte[] utf8 = Encoding.UTF8.GetBytes(value);
            // Each escaped byte becomes three, e.g. "ä" (UTF-8 C3 A4) turns into "%C3%A4"; if the
            // total equals the byte count nothing needs escaping and the input is returned as is.
            int encodedLength = utf8.Sum(b => NeedsEncode(b) ? 3 : 1);
            if (encodedLength == utf8.Length)
                return value;
            byte[] utf8enc = new byte[encodedLength];
            int idx = 0;
            foreach (var c in utf8)
            {
                if (NeedsEncode(c))
                {
                    utf8enc[idx++] = (byte)'%';
                    utf8enc[idx++] = IntToHex((c >> 4) & 0xf);
                    utf8enc[idx++] = IntToHex(c & 0xf);
                }
                else
                {
                    utf8enc[idx++] = c;
                }
            }
            // The output bytes are all ASCII, so decoding them as UTF-8 is lossless.
            return Encoding.UTF8.GetString(utf8enc);
        }

        public static string HeaderDecode(string value)
        {
            // Null throws ArgumentNullException here, while HeaderEncode returns null.
            return Uri.UnescapeDataString(value);
        }
    }
}
