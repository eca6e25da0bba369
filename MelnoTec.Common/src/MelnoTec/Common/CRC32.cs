namespace MelnoTec.Common
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320), as used by zip.
    /// </summary>
    public static class CRC32
    {
        /// <summary>
        /// Built once when the type is first used.
        /// </summary>
        private static readonly uint[] table = CreateTable();

        private static uint[] CreateTable()
        {
            var result = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                result[i] = c;
            }
            return result;
        }

        public static uint Compute(byte[] data)
        {
            // Starts at all ones and is inverted at the end. The ASCII bytes of "123456789" give
            // 0xCBF43926, and empty data gives 0.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return ~crc;
        }
    }
}
