/*
 * Turns integer ids into strings decoded from an embedded manifest resource and caches each
 * result. Lookup serves cached strings and otherwise calls Resolve. On first use Resolve opens the
 * resource, reads its header and derives a stream key from the static constructor's seed, the low
 * 32 bits of IntegrityGuard.ComputeIntegrityKey and a checksum over a number sequence. Each lookup
 * seeks to an offset computed from the id and that key, reads one record and, outside the lock,
 * undoes a chained byte cipher and an optional public-key-token layer, then decompresses if
 * flagged. All stream access and shared reader fields are guarded by locking the cache, and the
 * reader is released once the cache reaches a set size.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringResolver
{
    /// <summary>
    /// Maps ids to finished strings, and also serves as the lock object for all reader state.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    private static ResolverState state;
    private static int streamKey;
    private static int mode;
    /// <summary>
    /// Set by the static constructor and consumed by the first reader setup, which zeroes it.
    /// </summary>
    private static int seedAdjust;
    private static ResourceReader reader;
    private static byte[] sharedFieldData;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Used only when there is no shared field data. A value of -1 means each record carries its
    /// own length prefix, and 0 means records have no field bytes.
    /// </summary>
    private static short fieldLength;

    [Flags]
    private enum ResolverState
    {
        None = 0,
        Ready = 16
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResolver()
    {
        // Sets seedAdjust and the Ready flag. Resolve forces mode to a fixed value if Ready is
        // missing.
        int baseValue = -684450472;
        int delta = -463135887 - baseValue;
        cache = new ConcurrentDictionary<int, string>();
        seedAdjust += -((692998311 ^ baseValue) - delta) - 3;
        state = ResolverState.Ready | state;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Lookup(int id)
    {
        string result;

        // A lock-free fast path: ConcurrentDictionary allows this read while Resolve writes.
        if (cache.TryGetValue(id, out result)) {
            return result;
        }

        return Resolve(id, true);
    }

    /// <summary>
    /// The name the callers in 009, 016 and 018 use for Lookup.
    /// </summary>
    internal static string GetString(int id)
    {
        return Lookup(id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Resolve(int id, bool addToCache)
    {
        int mixA = -1279426187;
        int mixB = mixA ^ -521136111;
        string result = null;
        bool firstPass = true;

        // Each pass resolves one id. A redirect record replaces id and loops, and later passes
        // check the cache for the new id first.
        while (true) {
            if (!firstPass && cache.TryGetValue(id, out result)) {
                return result;
            }
            firstPass = false;

            int key;
            int length;
            int flags;
            int expectedMode;
            int currentMode;
            int modeCheck;
            byte[] data;
            byte[] fieldData;
            byte[] token;

            // The lock covers setup, seeking and reading, because every record read moves the
            // single shared stream position.
            lock (cache) {
                // First use opens the resource and derives the key. Later calls reuse streamKey.
                if (reader == null) {
                    Assembly executing = Assembly.GetExecutingAssembly();
                    Assembly caller;
                    try {
                        caller = Assembly.GetCallingAssembly();
                    } catch (PlatformNotSupportedException) {
                        caller = executing;
                    }
                    mode |= 118656347 - mixA ^ mixB;
                    // The resource name is assembled from the mixed constants as eleven
                    // characters, one byte each.
                    StringBuilder builder = new StringBuilder();

                    int nameWord = (mixA ^ 706970081) - mixB;
                    builder.Append(unchecked((char)(byte)(nameWord >> 8)));
                    builder.Append(unchecked((char)(byte)(nameWord >> 24)));
                    builder.Append(unchecked((char)(byte)(nameWord >> 16)));
                    builder.Append(unchecked((char)(byte)nameWord));
                    nameWord = 501119392 - mixA ^ mixB;
                    builder.Append(unchecked((char)(byte)(nameWord >> 16)));
                    builder.Append(unchecked((char)(byte)(nameWord >> 24)));
                    builder.Append(unchecked((char)(byte)nameWord));
                    builder.Append(unchecked((char)(byte)(nameWord >> 8)));
                    nameWord = (525885059 ^ mixA) + mixB;
                    builder.Append(unchecked((char)(byte)(nameWord >> 8)));
                    builder.Append(unchecked((char)(byte)nameWord));
                    builder.Append(unchecked((char)(byte)(nameWord >> 16)));
                    Stream stream = executing.GetManifestResourceStream(builder.ToString());
                    reader = new ResourceReader(stream);
                    // After unmasking, the header's first word is the length of the shared field
                    // data. Zero means a second word follows and sets fieldLength instead.
                    short sharedLength = unchecked((short)(reader.ReadInt16() ^ unchecked((short)(-(1617945315 - mixA ^ mixB) - 3))));
                    if (sharedLength == 0) {
                        fieldLength = unchecked((short)(reader.ReadInt16() ^ unchecked((short)(1 - (mixA + -118164676 + mixB)))));
                    }
                    else {
                        sharedFieldData = reader.ReadBytes(sharedLength);
                    }

                    // The caller found above is overwritten here, so the token always comes from
                    // this assembly.
                    caller = executing;
                    AssemblyName assemblyName = GetAssemblyName(caller);
                    publicKeyToken = GetPublicKeyToken(assemblyName);
                    // seedAdjust is read once and then zeroed, so only this first setup sees it.
                    key = seedAdjust;
                    seedAdjust = 0;
                    long integrityKey = IntegrityGuard.ComputeIntegrityKey();
                    key ^= unchecked((int)(uint)integrityKey);
                    key ^= -424268638 ^ mixA ^ mixB;
                    key ^= 139264555 + mixA - mixB;

                    int seed = key;
                    int factor = 1125745634 - mixA ^ mixB ^ seed;
                    int checksum = (mixA + -118162988 + mixB) * factor % ((mixA ^ -414620124) - mixB);
                    int drift = mixA + -118168164 + mixB;
                    // Folds each value of the sequence into checksum. drift drops by (3 +
                    // checksum) >> 8 at each step, because + binds tighter than >>.
                    NumberSequences.NestedSequence sequence = new NumberSequences.NestedSequence(521136111 ^ mixA | mixB);
                    sequence.Start = checksum;
                    ITypedEnumerator<int> enumerator = ((ITypedEnumerable<int>)sequence).GetEnumerator();
                    try {
                        while (enumerator.MoveNext()) {
                            int current = enumerator.GetCurrent();
                            checksum ^= current - drift;
                            drift -= 3 + checksum >> 8;
                        }
                    }
                    finally {
                        // Execute is called on the enumerator in finally, so it runs even if the
                        // loop throws.
                        if (enumerator != null) {
                            enumerator.Execute();
                        }
                    }

                    key ^= -(mixA + 1893354396 - mixB) - 2;
                    key += checksum;
                    // Stored so that later calls, which skip setup, use the same key.
                    streamKey = key;
                    mode = mode & (275769227 - mixA ^ mixB) ^ (mixA ^ 521076821) + mixB;
                    // mode is forced to a fixed value when the static constructor has not set
                    // Ready.
                    if ((state & ResolverState.Ready) == 0) {
                        mode = 118142035 - mixA ^ mixB;
                    }
                }
                else {
                    key = streamKey;
                }

                // For this one mode value no record is read, and a fixed three-character string is
                // returned instead.
                if (mode == (-520895381 ^ mixA) - mixB) {
                    char[] marker = new char[3];
                    marker[0] = unchecked((char)(mixA + -118168193 + mixB));
                    marker[1] = '0';
                    marker[2] = unchecked((char)((-521135927 ^ mixA) - mixB));
                    result = new string(marker);
                    return result;
                }

                // The record offset mixes id with key and constants, so the same id gives a
                // different offset under a different key.
                int offset = id ^ mixA + 1554652174 + mixB ^ key;
                offset ^= -1239040127 - mixA ^ mixB;
                reader.GetStream().Position = offset;
                // Field bytes come from the shared header block if there is one. Otherwise they
                // are read per record, either after a length prefix when fieldLength is -1 or with
                // the fixed fieldLength.
                if (sharedFieldData != null) {
                    fieldData = sharedFieldData;
                }
                else {
                    short recordFieldLength;
                    if (fieldLength == -1) {
                        // The per-record length prefix is also masked with the offset.
                        recordFieldLength = unchecked((short)(reader.ReadInt16() ^ (mixA ^ -521087480) - mixB ^ offset));
                    }
                    else {
                        recordFieldLength = fieldLength;
                    }

                    if (recordFieldLength == 0) {
                        fieldData = null;
                    }
                    else {
                        fieldData = reader.ReadBytes(recordFieldLength);
                        for (int index = 0; index != fieldData.Length; index++) {
                            // Each field byte is xored with one byte of streamKey, cycling from
                            // low to high: index 0 uses bits 0-7, index 1 uses bits 8-15, and
                            // index 5 uses bits 8-15 again.
                            fieldData[index] = unchecked((byte)(fieldData[index] ^ (byte)(streamKey >> ((3 & index) << 3))));
                        }
                    }
                }

                length = reader.ReadInt32() ^ offset ^ (2 - ((mixA + 104244323) ^ mixB)) ^ key;
                // A sentinel length marks a redirect. The next four bytes give another id, with
                // redirect[1] highest, then [3], [0] and [2], and the loop resolves that id
                // instead.
                if (length == (mixA ^ 521136111 | mixB)) {
                    byte[] redirect = reader.ReadBytes(4);
                    id = 475094559 - mixA - mixB ^ key;
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    continue;
                }

                expectedMode = -521629545 ^ mixA ^ mixB;
                currentMode = mode;
                modeCheck = currentMode - 12;
                // flags keeps the whole word for the bit tests below, while length keeps only the
                // masked part.
                flags = length;
                length &= 1886382096 - mixA + mixB;
                data = reader.ReadBytes(length);
                // Everything needed later is copied into locals, so decoding can run after the
                // lock is released.
                token = publicKeyToken;
            }

            bool singleByteChars = (flags & (1626347537 ^ mixA) - mixB) != 0;
            bool compressed = (flags & 955573543 + mixA + mixB) != 0;
            bool skipCache = (flags & 655039193 - mixA - mixB) != 0;

            byte[] cipher = data;
            byte[] fieldBytes = fieldData;
            // Decoding needs at least three field bytes: [0] and [2] seed the generator, and [1]
            // is xored into every byte.
            byte fieldByte = fieldBytes[1];
            int cipherLength = cipher.Length;
            // previous starts from the data length and the field byte. Each step then xors in the
            // prior ciphertext byte plus 3 (+ binds before ^), so each output byte depends on the
            // byte before it.
            byte previous = unchecked((byte)(11 + cipherLength ^ fieldByte + 7));
            uint generator = (fieldBytes[0] | (uint)fieldBytes[2] << 8) + ((uint)previous << 3);
            ushort keyStream = 0;
            for (int position = 0; position < cipherLength; position++) {
                if ((position & 1) == 0) {
                    // A 32-bit linear congruential step runs once per two bytes. Its top 16 bits
                    // supply the low byte for an even position and the high byte for the odd
                    // position that follows.
                    generator = unchecked(generator * (uint)(-117954268 + mixA + mixB) + (uint)(120699292 - mixA - mixB));
                    keyStream = (ushort)(generator >> 16);
                }
                byte streamByte = unchecked((byte)keyStream);
                keyStream >>= 8;
                byte cipherByte = cipher[position];
                cipher[position] = unchecked((byte)(cipherByte ^ fieldByte ^ previous + 3 ^ streamByte));
                previous = cipherByte;
            }
            data = cipher;

            // When mode matches expectedMode, the token layer is removed only if the assembly has
            // a public key token.
            if ((token != null) != (expectedMode != currentMode)) {
                for (int index = 0; index < length; index++) {
                    byte tokenByte = token[7 & index];
                    // Each token byte is rotated left by 3, so 0x81 becomes 0x0C, and token[7 &
                    // index] cycles through the eight token bytes.
                    tokenByte = unchecked((byte)(tokenByte << 3 | tokenByte >> 5));
                    data[index] = unchecked((byte)(data[index] ^ tokenByte));
                }
            }

            int byteCount;
            byte[] plain;
            if (!compressed) {
                byteCount = length;
                plain = data;
            }
            else {
                // A compressed record starts with its output size, with data[1] highest, then
                // data[0], data[3] and data[2]. For example, bytes 00 00 10 00 give 16.
                // Decompression begins after these four bytes.
                byteCount = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[byteCount];
                Decompress(data, 4, plain);
            }

            // Single-byte records widen each byte to a char. Otherwise bytes are read as
            // little-endian UTF-16 pairs, so 0x41 0x00 gives 'A'.
            if (singleByteChars && modeCheck == expectedMode - 12) {
                char[] chars = new char[byteCount];
                for (int index = 0; index < byteCount; index++) {
                    chars[index] = (char)plain[index];
                }
                result = new string(chars);
            }
            else {
                char[] chars = new char[byteCount / 2];
                int charIndex = 0;
                for (int index = 0; index < byteCount; index += 2) {
                    chars[charIndex++] = (char)(plain[index] | plain[index + 1] << 8);
                }
                result = new string(chars);
            }

            // modeCheck is reshaped and compared against the same reshaping of expectedMode, which
            // passes when mode equalled expectedMode. On a mismatch, the decoded text is replaced
            // by a number formatted with a one-character format string.
            modeCheck += mixA + -118168154 + mixB + (modeCheck & 3) << 5;
            if (modeCheck != expectedMode - 12 + ((-521135978 ^ mixA) - mixB + (expectedMode - 12 & 3) << 5)) {
                int fallback = length + id ^ (117527697 - mixA ^ mixB) ^ modeCheck & -1617945348 + mixA - mixB;
                StringBuilder format = new StringBuilder();
                int formatChar = 118168241 - mixA ^ mixB;
                format.Append(unchecked((char)(byte)formatChar));
                result = fallback.ToString(format.ToString());
            }

            // Results are interned and cached unless the record's skip flag is set or the caller
            // asked not to cache.
            if (!skipCache & addToCache) {
                result = string.Intern(result);
                cache[id] = result;
                // When the cache reaches a set size, the reader is released and the shared field
                // data and token are dropped, under the same lock used for reading.
                if (cache.Count == (-521135275 ^ mixA) - mixB) {
                    lock (cache) {
                        if (reader != null) {
                            reader.Release();
                            reader = null;
                            sharedFieldData = null;
                            publicKeyToken = null;
                        }
                    }
                }
            }

            return result;
        }
    }

    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try {
            return assembly.GetName();
        }
        catch {
            return new AssemblyName(assembly.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName name)
    {
        var token = name.GetPublicKeyToken();
        if (token != null && token.Length == 0) {
            token = null;
        }

        return token;
    }

    private static void Decompress(byte[] input, int inputPosition, byte[] output)
    {
        // An LZ-style decoder. Each flag byte governs the next eight items, lowest bit first: a
        // clear bit copies one literal byte, and a set bit reads a two-byte back-reference. bit
        // starts at 128 so that the first shift reaches 256 and loads the first flag byte.
        int outputPosition = 0;
        int bit = 128;
        int flagByte = 0;
        int outputLength = output.Length;
        while (outputPosition < outputLength) {
            if ((bit = bit << 1) == 256) {
                bit = 1;
                flagByte = input[inputPosition++];
            }

            if ((flagByte & bit) != 0) {
                // count is the top six bits of the first byte plus 3, and distance is the low ten
                // bits of the pair. For example, 0x09 0x05 gives count 5 and distance 261.
                int count = (input[inputPosition] >> 2) + 3;
                int distance = (input[inputPosition] << 8 | input[inputPosition + 1]) & 1023;
                inputPosition += 2;
                int source = outputPosition - distance;
                // A reference that points before the start of output ends decoding and leaves the
                // rest of output as zeros.
                if (source < 0) {
                    return;
                }
                // Copying one byte at a time lets a reference overlap its own output, so distance
                // 1 repeats the last byte count times.
                while (--count >= 0 && outputPosition < outputLength) {
                    output[outputPosition++] = output[source++];
                }
            }
            else {
                output[outputPosition++] = input[inputPosition++];
            }
        }
    }

    /// <summary>
    /// Reads little-endian integers and raw bytes from one stream through a four-byte buffer.
    /// ReadInt16 and ReadInt32 throw EndOfStreamException on a short read, while ReadBytes returns
    /// a shorter array.
    /// </summary>
    private sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            // Two bytes are read little-endian, so 0x34 0x12 gives 0x1234.
            return unchecked((short)(buffer[0] | buffer[1] << 8));
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        private void Fill(int count)
        {
            int read = 0;
            int value = 0;
            if (count == 1) {
                value = stream.ReadByte();
                if (value == -1) {
                    ThrowEndOfStream();
                }

                buffer[0] = unchecked((byte)value);
                return;
            }

            do {
                // Read may return fewer bytes than requested, so this loops until count bytes are
                // in buffer.
                value = stream.Read(buffer, read, count - read);
                if (value == 0) {
                    ThrowEndOfStream();
                }

                read += value;
            }
            while (read < count);
        }

        /// <summary>
        /// Closes the stream and drops the buffer, leaving the reader unusable afterwards.
        /// </summary>
        public void Release()
        {
            Stream current = stream;
            stream = null;
            if (current != null) {
                current.Close();
            }

            buffer = null;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0) {
                throw new ArgumentOutOfRangeException();
            }
            byte[] bytes = new byte[count];
            int total = 0;
            do {
                int read = stream.Read(bytes, total, count);
                if (read == 0) {
                    break;
                }

                total += read;
                count -= read;
            }
            while (count > 0);

            // At end of stream the array is trimmed to the bytes actually read.
            if (total != bytes.Length) {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(bytes, 0, trimmed, 0, total);
                bytes = trimmed;
            }

            return bytes;
        }
    }
}
