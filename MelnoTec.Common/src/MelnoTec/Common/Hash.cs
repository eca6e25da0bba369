using System;
using System.Security.Cryptography;
using System.Text;

namespace MelnoTec.Common
{
    public static class Hash
    {
        /// <summary>
        /// Hashes the UTF-8 bytes of text.
        /// </summary>
        public static byte[] CalculateHash(string text, HashType type)
        {
            return CalculateHash(text, type, Encoding.UTF8);
        }

        public static byte[] CalculateHash(string text, HashType type, Encoding encoding)
        {
            return CalculateHash(encoding.GetBytes(text ?? string.Empty), type);
        }

        /// <summary>
        /// CRC32 gives the four bytes of the checksum, most significant first.
        /// </summary>
        public static byte[] CalculateHash(byte[] data, HashType type)
        {
            switch (type)
            {
                case HashType.CRC32:
                    uint crc = CRC32.Compute(data);
                    return new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
                case HashType.MD5:
                    using (var md5 = MD5.Create()) return md5.ComputeHash(data);
                case HashType.SHA1:
                    using (var sha1 = SHA1.Create()) return sha1.ComputeHash(data);
                case HashType.SHA256:
                    using (var sha256 = SHA256.Create()) return sha256.ComputeHash(data);
                case HashType.SHA384:
                    using (var sha384 = SHA384.Create()) return sha384.ComputeHash(data);
                case HashType.SHA512:
                    using (var sha512 = SHA512.Create()) return sha512.ComputeHash(data);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
