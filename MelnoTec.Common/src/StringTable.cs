/*
 * Turns integer ids into strings stored scrambled in an embedded resource, caching each result.
 * Lookup answers from the cache and otherwise calls Decode, which under a lock on the cache opens
 * the resource on first use, works out a table key from seedAccumulator, AntiTamper.GetSeed and a
 * number sequence, and keeps it in streamKey. Each id then maps to a stream position holding a
 * header, a length word with flag bits and the data, which is unscrambled with a generator stream
 * and optionally the assembly's public key token, then decompressed if flagged and built into a
 * string. A record can redirect to another id, and once the cache reaches a fixed size the reader
 * and shared buffers are released.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
internal static partial class StringTable
{
    /// <summary>
    /// Read without a lock in Lookup, and also used as the lock object for opening the resource and
    /// reading records, since the stream position is shared.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    private static StringTableFlags flags;
    /// <summary>
    /// The table key saved after first setup so later calls reuse it; its four bytes also
    /// unscramble per-record header bytes.
    /// </summary>
    private static int streamKey;
    private static int state;
    /// <summary>
    /// Given a value by the static constructor and read once during first setup, then reset to
    /// zero.
    /// </summary>
    private static int seedAccumulator;
    private static ResourceReader reader;
    /// <summary>
    /// Set when the resource starts with a non-zero length, in which case every record uses this
    /// one header; otherwise headerLength applies.
    /// </summary>
    private static byte[] sharedHeader;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Read only when no shared header exists; -1 means each record carries its own header length,
    /// any other value is the header length for all records.
    /// </summary>
    private static short headerLength;
    [Flags]
    private enum StringTableFlags
    {
        /// <summary>
        /// Set by the static constructor; Decode tests this bit and, if it is missing, forces state
        /// to another value.
        /// </summary>
        Initialized = 16
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringTable()
    {
        int first = 1656327655;
        int second = -313635549 + first;
        cache = new ConcurrentDictionary<int, string>();
        // The first two values combine into the starting seed that Decode later folds into the
        // table key.
        seedAccumulator += -~-~-~~-(-~~(first ^ -1479638813 ^ second));
        flags |= StringTableFlags.Initialized;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Lookup(int id)
    {
        string value;
        // A hit returns with no locking; a miss decodes with store true, so the result is cached
        // unless the record's own flag says otherwise.
        if (cache.TryGetValue(id, out value))
        {
            return value;
        }
        return Decode(id, true);
    }
    /// <summary>
    /// The names the callers in 021 use for Lookup.
    /// </summary>
    internal static string yf(int id)
    {
        return Lookup(id);
    }
    internal static string Get(int id)
    {
        return Lookup(id);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decode(int id, bool store)
    {
        // baseValue and mixValue are folded into nearly every constant in Decode, so the offsets,
        // masks and flag bits below all depend on them together.
        int baseValue = 1667319602;
        int mixValue = baseValue + -185996388;
        bool redirected = false;
        string result;
        int tableKey;
        byte[] header;
        int dataLength;
        int flagsWord;
        int stateValue;
        int expectedState;
        int stateCheck;
        byte[] data;
        byte[] token;
        // Normally runs once; it repeats only when a record redirects to another id, and then
        // checks the cache for the new id before reading again.
        while (true)
        {
            if (redirected && cache.TryGetValue(id, out result))
            {
                return result;
            }
            lock (cache)
            {
                // First call, or first call after release: the resource is opened and the table
                // key worked out here, while later calls take the else branch and reuse streamKey.
                if (reader == null)
                {
                    System.Reflection.Assembly executing = System.Reflection.Assembly.GetExecutingAssembly();
                    state |= baseValue ^ 993191806 ^ mixValue;
                    // The resource name is put together four characters at a time from the bytes
                    // of three computed ints, in a different byte order for each.
                    StringBuilder name = new StringBuilder();
                    int part = 1600750277 - baseValue + mixValue;
                    name.Append((char)(byte)(part >> 8)).Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 16)).Append((char)(byte)part);
                    part = baseValue + 774577886 - mixValue;
                    name.Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 24)).Append((char)(byte)part).Append((char)(byte)(part >> 8));
                    part = (1770783393 ^ baseValue) + mixValue;
                    name.Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 8)).Append((char)(byte)part).Append((char)(byte)(part >> 24));
                    Stream stream = executing.GetManifestResourceStream(name.ToString());
                    reader = new ResourceReader(stream);
                    // The first 16-bit field chooses the layout: non-zero is the length of one
                    // shared header, zero means a second field gives headerLength.
                    short sharedLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(185995054 - baseValue ^ mixValue))));
                    if (sharedLength == 0)
                    {
                        headerLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~((baseValue ^ -992708558) + mixValue))));
                    }
                    else
                    {
                        sharedHeader = reader.ReadBytes(sharedLength);
                    }
                    // Null when the assembly has no public key token, which changes whether the
                    // token pass at the data stage runs.
                    publicKeyToken = GetPublicKeyToken(GetAssemblyName(executing));
                    tableKey = seedAccumulator;
                    seedAccumulator = 0;
                    long tamperSeed = AntiTamper.GetSeed();
                    tableKey ^= (int)(uint)tamperSeed;
                    tableKey ^= -1049735761 - baseValue ^ mixValue;
                    tableKey ^= 1571214808 + baseValue - mixValue;
                    int mix = tableKey;
                    int factor = baseValue ^ -415502603 ^ mixValue ^ mix;
                    int accumulator = (1146329773 + baseValue + mixValue) * factor % ((982763401 ^ baseValue) - mixValue);
                    int sequenceLength = accumulator;
                    int step = -185996407 + baseValue ^ mixValue;
                    // The accumulator folds in every value the enumerator yields, and the finally
                    // block calls Execute on it even if MoveNext throws.
                    ITypedEnumerator<int> enumerator = ((ITypedEnumerable<int>)new NumberSequences.NestedSequence(185996386 - baseValue | mixValue) { Start = sequenceLength }).GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            int current = enumerator.GetCurrent();
                            accumulator ^= current - step;
                            step -= accumulator + 3 >> 8;
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Execute();
                        }
                    }
                    tableKey ^= ~-~-~-(-~~-~(-142098569 + baseValue + mixValue));
                    tableKey += accumulator;
                    streamKey = tableKey;
                    // state is mixed with fixed values here; the Initialized check right after
                    // overrides it when the static constructor's flag is absent.
                    state = state & (886409870 ^ baseValue ^ mixValue) ^ baseValue + 1146331268 + mixValue;
                    if (((int)flags & -~-~-~~-~-~(-1146324496 - baseValue - mixValue)) == 0)
                    {
                        state = 1146368442 + baseValue + mixValue;
                    }
                }
                else
                {
                    tableKey = streamKey;
                }
                // When state holds this value, every id gets the same fixed three-character string
                // and no record is read.
                if (state == -1146280518 - baseValue - mixValue)
                {
                    char[] marker = new char[3];
                    marker[0] = (char)(992638372 ^ baseValue ^ mixValue);
                    marker[1] = '0';
                    marker[2] = (char)(-185996300 + baseValue - mixValue);
                    return new string(marker);
                }
                // The id is XORed with the table key and two constants to give the record's byte
                // offset in the resource, so each id maps to one fixed position.
                int position = id ^ 1027469224 - baseValue + mixValue ^ tableKey;
                position ^= (-904815356 ^ baseValue) - mixValue;
                reader.GetStream().Position = position;
                if (sharedHeader != null)
                {
                    header = sharedHeader;
                }
                else
                {
                    short length;
                    if (headerLength == -1)
                    {
                        // Per-record lengths are XORed with the record's position, so the same
                        // stored bytes give different lengths at different offsets.
                        length = (short)(reader.ReadInt16() ^ (-1146313571 - baseValue ^ mixValue) ^ position);
                    }
                    else
                    {
                        length = headerLength;
                    }
                    if (length == 0)
                    {
                        header = null;
                    }
                    else
                    {
                        header = reader.ReadBytes(length);
                        for (int i = 0; i != header.Length; i++)
                        {
                            // Byte i is XORed with byte (i & 3) of streamKey: for i = 5 the shift
                            // is (5 & 3) << 3 = 8, so the second-lowest key byte is used.
                            header[i] ^= (byte)(streamKey >> ((i & 3) << 3));
                        }
                    }
                }
                dataLength = reader.ReadInt32() ^ position ^ -~~-~-~-(-~~((1239317815 ^ baseValue) - mixValue)) ^ tableKey;
                // A length word equal to this marker means the record points elsewhere: the next
                // four bytes, reordered and XORed with a value derived from the table key, give
                // the id to decode instead.
                if (dataLength == (185996386 - baseValue | mixValue))
                {
                    byte[] target = reader.ReadBytes(4);
                    id = baseValue ^ 379686203 ^ mixValue ^ tableKey;
                    id = (target[2] | (target[3] << 16) | (target[0] << 8) | (target[1] << 24)) ^ -id;
                    redirected = true;
                    continue;
                }
                // state and the public key token are copied to locals inside the lock, so the work
                // after the lock does not depend on later changes by other threads.
                stateValue = state;
                expectedState = baseValue + -184388574 - mixValue;
                flagsWord = dataLength;
                stateCheck = stateValue - 12;
                dataLength &= (baseValue ^ -724203005) + mixValue;
                data = reader.ReadBytes(dataLength);
                token = publicKeyToken;
            }
            break;
        }
        // Three bits of the length word choose one byte per character, compressed data, and
        // whether the result skips the cache.
        bool isAnsi = (flagsWord & baseValue + 1961487260 - mixValue) != 0;
        bool isCompressed = (flagsWord & 1259738212 - baseValue + mixValue) != 0;
        bool skipCache = (flagsWord & (baseValue ^ 455767548 ^ mixValue)) != 0;
        byte seedByte = header[1];
        int byteCount = data.Length;
        // previous starts from the data length and the second header byte, and from then on holds
        // the last scrambled byte read, chaining each byte to the one before.
        byte previous = (byte)(11 + byteCount ^ 7 + seedByte);
        uint generator = (header[0] | ((uint)header[2] << 8)) + ((uint)previous << 3);
        ushort keyStream = 0;
        for (int index = 0; index < byteCount; index++)
        {
            // One generator step serves two bytes: at an even index the generator advances and
            // bits 16 to 23 mask that byte, then bits 24 to 31 mask the next odd byte.
            if ((1 & index) == 0)
            {
                generator = generator * (uint)(-185782375 + baseValue - mixValue) + (uint)(baseValue ^ 990702399 ^ mixValue);
                keyStream = (ushort)(generator >> 16);
            }
            byte mask = (byte)keyStream;
            keyStream = (ushort)(keyStream >> 8);
            byte encrypted = data[index];
            // Because previous is the scrambled input byte, the bytes must be processed in order
            // from the start.
            data[index] = (byte)(seedByte ^ encrypted ^ 3 + previous ^ mask);
            previous = encrypted;
        }
        // The token pass runs when having a token and a state mismatch differ, that is token
        // present with matching state, or no token with mismatched state.
        if ((token != null) != !(stateValue == expectedState))
        {
            for (int index = 0; index < dataLength; index++)
            {
                byte rotated = token[7 & index];
                // Rotates the token byte left by three: 0x81 becomes 0x0C.
                rotated = (byte)((rotated << 3) | (rotated >> 5));
                data[index] = (byte)(data[index] ^ rotated);
            }
        }
        byte[] plain;
        int plainLength;
        if (!isCompressed)
        {
            plain = data;
            plainLength = dataLength;
        }
        else
        {
            // The first four bytes hold the output length, with data[1] the highest byte, then
            // data[0], data[3] and data[2]; compressed data starts at offset 4.
            plainLength = data[2] | (data[0] << 16) | (data[3] << 8) | (data[1] << 24);
            plain = new byte[plainLength];
            Decompress(data, 4, plain);
        }
        // One byte per character only when the flag is set and the saved state matched; otherwise
        // bytes are read as little-endian UTF-16 pairs.
        if (isAnsi && stateCheck == expectedState - 12)
        {
            char[] chars = new char[plainLength];
            for (int index = 0; index < plainLength; index++)
            {
                chars[index] = (char)plain[index];
            }
            result = new string(chars);
        }
        else
        {
            char[] chars = new char[plainLength / 2];
            int charIndex = 0;
            for (int index = 0; index < plainLength; index += 2)
            {
                chars[charIndex++] = (char)(plain[index] | (plain[1 + index] << 8));
            }
            result = new string(chars);
        }
        // stateCheck goes through the same formula as the expected value, so the two match only if
        // the state snapshot matched; otherwise the string is replaced by the number below
        // formatted with a one-character format string.
        stateCheck += -185996261 + baseValue - mixValue + (stateCheck & 3) << 5;
        if (stateCheck != expectedState - 12 + (185996515 - baseValue + mixValue + (expectedState - 12 & 3) << 5))
        {
            int number = dataLength + id ^ (-186371708 + baseValue ^ mixValue) ^ stateCheck & (baseValue ^ 992637161) - mixValue;
            StringBuilder format = new StringBuilder();
            int formatChar = -185996444 + baseValue ^ mixValue;
            format.Append((char)(byte)formatChar);
            result = number.ToString(format.ToString());
        }
        if (!skipCache & store)
        {
            // Interned before caching, so equal strings from different ids share one instance.
            result = string.Intern(result);
            cache[id] = result;
            // When the cache reaches this fixed count, the reader, its stream and the shared
            // buffers are dropped under the lock; a later miss finds reader null and runs the
            // setup branch again.
            if (cache.Count == (baseValue ^ 992638021) - mixValue)
            {
                lock (cache)
                {
                    if (reader != null)
                    {
                        reader.Release();
                        reader = null;
                        sharedHeader = null;
                        publicKeyToken = null;
                    }
                }
            }
        }
        return result;
    }
    private static System.Reflection.AssemblyName GetAssemblyName(System.Reflection.Assembly assembly)
    {
        try
        {
            // Falls back to parsing FullName if GetName throws.
            return assembly.GetName();
        }
        catch
        {
            return new System.Reflection.AssemblyName(assembly.FullName);
        }
    }
    private static byte[] GetPublicKeyToken(System.Reflection.AssemblyName name)
    {
        byte[] token = name.GetPublicKeyToken();
        // An empty token is turned into null, so an unsigned assembly counts as having no token in
        // Decode.
        if (token != null && token.Length == 0)
        {
            token = null;
        }
        return token;
    }
    /// <summary>
    /// Back-reference decompressor: a control byte comes before every eight items, read from its
    /// lowest bit up; a set bit means a two-byte copy command and a clear bit a literal byte.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        int written = 0;
        int control = 0;
        // bit starts at 128 so the first shift gives 256 and a control byte is read before the
        // first item.
        int bit = 128;
        int length = target.Length;
        while (written < length)
        {
            if ((bit = bit << 1) == 256)
            {
                bit = 1;
                control = source[offset++];
            }
            if ((control & bit) != 0)
            {
                // The top six bits of the first byte plus 3 give the count (3 to 66), and its low
                // two bits with the second byte give a 10-bit distance (0 to 1023); bytes 0x14,
                // 0x05 copy 8 bytes starting 5 back.
                int count = (source[offset] >> 2) + 3;
                int distance = ((source[offset] << 8) | source[offset + 1]) & 1023;
                offset += 2;
                int from = written - distance;
                // A distance reaching before the start of the output stops decompression, leaving
                // the rest of target as zeros.
                if (from < 0)
                {
                    return;
                }
                // Copies byte by byte, so a distance shorter than the count repeats bytes just
                // written, and the copy stops at the end of target.
                while ((count = count - 1) >= 0 && written < length)
                {
                    target[written++] = target[from++];
                }
            }
            else
            {
                target[written++] = source[offset++];
            }
        }
    }
    private sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;
        /// <summary>
        /// Holds the stream with a four-byte buffer for the 16- and 32-bit reads, which are
        /// little-endian.
        /// </summary>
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
            return (short)(buffer[0] | (buffer[1] << 8));
        }
        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
        }
        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }
        /// <summary>
        /// Loops until count bytes have been read and throws EndOfStreamException if the stream
        /// ends first; a single byte uses ReadByte instead.
        /// </summary>
        private void Fill(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                offset += read;
            }
            while (offset < count);
        }
        /// <summary>
        /// The field is cleared before Close, so the reader no longer holds the stream even if
        /// Close throws.
        /// </summary>
        public void Release()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }
        /// <summary>
        /// Unlike Fill, a stream that ends early gives a shorter array instead of an exception.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int offset = 0;
            do
            {
                int read = stream.Read(result, offset, count);
                if (read == 0)
                {
                    break;
                }
                offset += read;
                count -= read;
            }
            while (count > 0);
            if (offset != result.Length)
            {
                byte[] trimmed = new byte[offset];
                System.Buffer.BlockCopy(result, 0, trimmed, 0, offset);
                result = trimmed;
            }
            return result;
        }
    }
}
