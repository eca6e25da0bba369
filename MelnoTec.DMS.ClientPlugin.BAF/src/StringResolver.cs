/*
 * Maps integer ids to strings stored in encoded form in an embedded resource of the executing
 * assembly. GetString answers from a concurrent cache and otherwise calls Resolve. Under a lock,
 * Resolve opens the resource once, derives a stream key, seeks to a position computed from the id
 * and reads a key and a data block. Outside the lock it unmasks the bytes, optionally decompresses
 * them and builds either a one-byte-per-char or a UTF-16 string. A record may redirect to another
 * id, which restarts the loop. Once the cache reaches a set count, the reader and keys are
 * released.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

#pragma warning disable 1591

/// <summary>
/// String obfuscation service (resolves string constants only at runtime when accessed)
/// </summary>
static internal class StringResolver
{
    /// <summary>
    /// Besides holding resolved strings, this dictionary is the lock object guarding the reader and
    /// key fields.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    /// <summary>
    /// The static constructor sets a bit here, and the first open tests it to decide whether mode
    /// is overridden.
    /// </summary>
    private static int flags;
    /// <summary>
    /// Derived on the first open and reused both as the seed for later lookups and to unmask
    /// per-record key bytes.
    /// </summary>
    private static int streamKey;
    private static int mode;
    private static int seedOffset;
    /// <summary>
    /// Null before the first lookup and after release; its nullness decides whether setup runs.
    /// </summary>
    private static ResourceStreamReader reader;
    /// <summary>
    /// Set when the header gives a nonzero length, and then shared by every record.
    /// </summary>
    private static byte[] fixedKey;
    /// <summary>
    /// The executing assembly's public key token, or null when it has none.
    /// </summary>
    private static byte[] tokenKey;
    /// <summary>
    /// A value of -1 means each record stores its own masked key length.
    /// </summary>
    private static short keyLength;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResolver()
    {
        int typeId = 969341534;
        int salt = -1097798483 ^ typeId;
        cache = new ConcurrentDictionary<int, string>();
        seedOffset += -~~-~-~-~-~(typeId + 546525782 + salt);
        flags |= 16;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string result;
        if (cache.TryGetValue(id, out result))
        {
            return result;
        }
        return Resolve(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Resolve(int id, bool addToCache)
    {
        int typeId = -208065769;
        int salt = -683161486 - typeId;
        string result = null;
        bool lookupCache = false;
        // A second pass happens only after a redirect, and it checks the cache for the new id
        // first.
        while (true)
        {
            if (lookupCache && cache.TryGetValue(id, out result))
            {
                return result;
            }
            lookupCache = true;

            int flagsValue;
            int dataLength;
            int expected;
            int currentMode;
            int check;
            byte[] key;
            byte[] data;
            byte[] token;
            bool lockTaken = false;
            ConcurrentDictionary<int, string> syncRoot = cache;
            try
            {
                // Seeking and reading must not interleave between threads, since all records share
                // one stream position.
                Monitor.Enter(syncRoot, ref lockTaken);
                int seed;
                if (reader == null)
                {
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    Assembly assembly;
                    try
                    {
                        assembly = Assembly.GetCallingAssembly();
                    }
                    catch (PlatformNotSupportedException)
                    {
                        assembly = executingAssembly;
                    }
                    mode |= typeId + 684771856 + salt;
                    StringBuilder stringBuilder = new StringBuilder();
                    int num = 1051655124 - typeId - salt;
                    // The resource name is assembled from bytes of constants.
                    stringBuilder.Append((char)(byte)(num >> 8)).Append((char)(byte)(num >> 24)).Append((char)(byte)(num >> 16)).Append((char)(byte)num);
                    num = 1577952497 + typeId + salt;
                    stringBuilder.Append((char)(byte)(num >> 16)).Append((char)(byte)(num >> 24)).Append((char)(byte)num).Append((char)(byte)(num >> 8));
                    num = (-1366625116 ^ typeId) - salt;
                    stringBuilder.Append((char)(byte)(num >> 16)).Append((char)(byte)(num >> 8)).Append((char)(byte)num).Append((char)(byte)(num >> 24));
                    num = -267011819 + typeId ^ salt;
                    stringBuilder.Append((char)(byte)(num >> 8)).Append((char)(byte)num);
                    Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(stringBuilder.ToString());

                    reader = new ResourceStreamReader(manifestResourceStream);
                    // The header's first Int16 is the shared key length; zero means a second Int16
                    // gives the per-record key length instead.
                    short fixedLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-~(267007169 - typeId + salt)));
                    if (fixedLength == 0)
                    {
                        keyLength = (short)(reader.ReadInt16() ^ (short)~-(-~-~-~~-~(683168272 + typeId ^ salt)));
                    }
                    else
                    {
                        fixedKey = reader.ReadBytes(fixedLength);
                    }
                    assembly = executingAssembly;
                    AssemblyName name = GetAssemblyName(assembly);
                    tokenKey = GetPublicKeyToken(name);

                    // seedOffset is consumed here and cleared, so it feeds only this setup.
                    seed = seedOffset;
                    seedOffset = 0;
                    long stamp = CallerGuard.GetStamp();
                    seed ^= (int)(uint)stamp;
                    seed ^= (typeId ^ -787563441) + salt;
                    seed ^= typeId + -1753658288 ^ salt;
                    int mixKey = (201053881 ^ typeId) + salt ^ seed;
                    int accumulator = (-683156193 - typeId - salt) * mixKey % (typeId + 710903163 + salt);
                    int shift = 272086585 ^ typeId ^ salt;
                    IValueEnumerator<int> enumerator = ((IValueEnumerable<int>)new SequenceIterators.MixedSequence(267029946 - typeId + salt) { Seed = accumulator }).GetEnumerator();
                    try
                    {
                        // Each enumerated value is folded into accumulator, while shift changes
                        // with the running accumulator.
                        while (enumerator.MoveNext())
                        {
                            int value = enumerator.GetCurrent();
                            accumulator ^= value - shift;
                            shift -= 3 + accumulator >> 8;
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }
                    seed ^= -~-~-~~-~((344235063 ^ typeId) - salt);
                    seed = accumulator + seed;
                    // Stored so later lookups take the else branch instead of repeating setup.
                    streamKey = seed;
                    mode = mode & 535465262 - typeId + salt ^ typeId + -267023160 - salt;
                    if ((flags & ~-~-(-~~-~(267029929 - typeId + salt))) == 0)
                    {
                        mode = typeId ^ 272047606 ^ salt;
                    }
                }
                else
                {
                    seed = streamKey;
                }
                // In this mode a short string built from constants is returned without reading the
                // stream or caching.
                if (mode == -683117524 - typeId - salt)
                {
                    char[] chars = new char[3];
                    chars[0] = (char)(-267030036 + typeId ^ salt);
                    chars[1] = '0';
                    chars[2] = (char)((typeId ^ 272086692) - salt);
                    result = new string(chars);
                    return result;
                }

                // The seek position depends on both the id and the seed, so a different seed lands
                // elsewhere in the resource.
                int position = id ^ (-1575729485 - typeId ^ salt) ^ seed;
                position ^= (-1628561126 ^ typeId) + salt;
                reader.GetStream().Position = position;
                if (fixedKey != null)
                {
                    key = fixedKey;
                }
                else
                {
                    short keySize;
                    if (keyLength == -1)
                    {
                        keySize = (short)(reader.ReadInt16() ^ -683145634 - typeId - salt ^ position);
                    }
                    else
                    {
                        keySize = keyLength;
                    }
                    if (keySize == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(keySize);
                        // Key bytes are XORed with the stream key's bytes in turn, low byte first:
                        // i=0 uses bits 0–7, i=3 uses bits 24–31 and i=4 wraps back to bits 0–7.
                        for (int i = 0; i != key.Length; i = 1 + i)
                        {
                            key[i] ^= (byte)(streamKey >> ((i & 3) << 3));
                        }
                    }
                }
                dataLength = reader.ReadInt32() ^ position ^ -~~-~-~-~(-1396008326 + typeId + salt) ^ seed;
                // A sentinel length marks a redirect: four bytes, taken as bits from index 2, 0,
                // 3, 1 (low to high), give the target id, and only that target id gets cached.
                if (dataLength == (typeId ^ -272086606 ^ salt))
                {
                    byte[] redirect = reader.ReadBytes(4);
                    id = 1396008323 - typeId - salt ^ seed;
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    continue;
                }
                expected = typeId + 684769300 + salt;
                currentMode = mode;
                flagsValue = dataLength;
                check = currentMode - 12;
                // The masked length keeps only the byte count; its other bits are the flags tested
                // after the lock.
                dataLength &= -538276421 - typeId ^ salt;
                data = reader.ReadBytes(dataLength);
                token = tokenKey;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot);
                }
            }

            // Three flag bits select one-byte characters, compression and skipping the cache.
            bool asciiEncoded = (flagsValue & 1880453700 + typeId - salt) != 0;
            bool compressed = (flagsValue & (1345828428 ^ typeId ^ salt)) != 0;
            bool noCache = (flagsValue & typeId + 269840964 - salt) != 0;

            byte keyByte = key[1];
            int count = data.Length;
            byte previous = (byte)(count + 11 ^ keyByte + 7);
            // The keystream state is seeded from key bytes 0 and 2 and the block length. It
            // advances once every two bytes, and each step's upper 16 bits serve as pad, low byte
            // then high byte. Each output byte also mixes in the previous encoded byte.
            uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
            ushort pad = 0;
            for (int i = 0; i < count; i = 1 + i)
            {
                if ((i & 1) == 0)
                {
                    state = state * (uint)(-683210307 - typeId ^ salt) + (uint)((273422089 ^ typeId) - salt);
                    pad = (ushort)(state >> 16);
                }
                byte mask = (byte)pad;
                pad >>= 8;
                byte current = data[i];
                data[i] = (byte)(current ^ keyByte ^ 3 + previous ^ mask);
                previous = current;
            }
            // The token pass runs when exactly one of "token present" and "mode differs from
            // expected" holds; each token byte, cycling over eight, is rotated left by 3 before
            // the XOR.
            if ((token != null) != (expected != currentMode))
            {
                for (int i = 0; i < dataLength; i++)
                {
                    byte tokenByte = token[i & 7];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            }

            int size;
            byte[] buffer;
            if (!compressed)
            {
                size = dataLength;
                buffer = data;
            }
            else
            {
                // Compressed blocks begin with the uncompressed size, whose bits come from bytes
                // 2, 3, 0, 1 (low to high); the payload starts at offset 4.
                size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                buffer = new byte[size];
                Decompress(data, 4, buffer);
            }
            if (asciiEncoded && check == expected - 12)
            {
                char[] chars = new char[size];
                for (int i = 0; i < size; i = 1 + i)
                {
                    chars[i] = (char)buffer[i];
                }
                result = new string(chars);
            }
            else
            {
                // Otherwise byte pairs are read little-endian as UTF-16, e.g. 0x41 0x00 becomes
                // 'A'.
                char[] chars = new char[size / 2];
                int index = 0;
                for (int i = 0; i < size; i += 2)
                {
                    chars[index++] = (char)(buffer[i] | buffer[i + 1] << 8);
                }
                result = new string(chars);
            }

            check += 267030075 - typeId + salt + (check & 3) << 5;
            // When the check derived from mode does not match, the decoded text is replaced by a
            // number formatted from the length, id and check.
            if (check != expected - 12 + (typeId + -267029821 - salt + (expected - 12 & 3) << 5))
            {
                int fallback = dataLength + id ^ 267966516 - typeId + salt ^ check & (typeId ^ 272085825 ^ salt);
                StringBuilder formatBuilder = new StringBuilder();
                int formatChar = -683161398 - typeId - salt;
                formatBuilder.Append((char)(byte)formatChar);
                result = fallback.ToString(formatBuilder.ToString());
            }
            if (!noCache & addToCache)
            {
                // Interning makes equal strings share one instance; the indexer overwrites any
                // value another thread stored meanwhile.
                result = string.Intern(result);
                cache[id] = result;
                // The test is equality, so the release fires only when the count hits that exact
                // value, and it happens under the same lock as reading.
                if (cache.Count == (-267030276 + typeId ^ salt))
                {
                    bool releaseTaken = false;
                    ConcurrentDictionary<int, string> releaseRoot = cache;
                    try
                    {
                        Monitor.Enter(releaseRoot, ref releaseTaken);
                        if (reader != null)
                        {
                            reader.Close();
                            reader = null;
                            fixedKey = null;
                            tokenKey = null;
                        }
                    }
                    finally
                    {
                        if (releaseTaken)
                        {
                            Monitor.Exit(releaseRoot);
                        }
                    }
                }
            }
            return result;
        }
    }

    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            // Falls back to parsing FullName when GetName throws.
            return new AssemblyName(assembly.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName name)
    {
        // An empty token is turned into null, so "no token" looks the same whichever form the
        // runtime returns.
        byte[] array = name.GetPublicKeyToken();
        if (array != null && array.Length == 0)
        {
            array = null;
        }
        return array;
    }

    /// <summary>
    /// A byte-wise LZ decoder. A control byte precedes each group of eight items, read from bit 0
    /// upward. A clear bit copies one literal byte. A set bit reads two bytes: length is the first
    /// byte shifted right by 2, plus 3 (3–66), and distance is the low 10 bits of the pair.
    /// Example: at position 10 with distance 4 and length 3, bytes 6, 7 and 8 are copied to 10, 11
    /// and 12; overlapping copies run byte by byte.
    /// </summary>
    private static void Decompress(byte[] input, int index, byte[] buffer)
    {
        int position = 0;
        int control = 0;
        // Starting at 128 makes the first shift reach 256, which loads the first control byte.
        int bit = 128;
        int length = buffer.Length;
        while (position < length)
        {
            if ((bit = bit << 1) == 256)
            {
                bit = 1;
                control = input[index++];
            }
            if ((control & bit) != 0)
            {
                int count = (input[index] >> 2) + 3;
                int distance = ((input[index] << 8) | input[index + 1]) & 0x3FF;
                index += 2;
                int source = position - distance;
                if (source >= 0)
                {
                    while (--count >= 0 && position < length)
                    {
                        buffer[position++] = buffer[source++];
                    }
                    continue;
                }
                // A reference reaching before the buffer start ends decoding, leaving the
                // remaining bytes zero.
                return;
            }

            buffer[position++] = input[index++];
        }
    }

    /// <summary>
    /// A minimal little-endian reader over the resource stream, using a four-byte scratch buffer.
    /// </summary>
    private sealed class ResourceStreamReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceStreamReader(Stream stream)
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
            FillBuffer(2);
            return (short)(buffer[0] | (buffer[1] << 8));
        }

        public int ReadInt32()
        {
            FillBuffer(4);
            return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops until exactly count bytes are in the buffer and throws EndOfStreamException if the
        /// stream ends first; a count of 1 uses ReadByte.
        /// </summary>
        private void FillBuffer(int count)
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
        /// The stream field is cleared before closing, so later reads hit a null stream.
        /// </summary>
        public void Close()
        {
            Stream current = stream;
            stream = null;
            current?.Close();
            buffer = null;
        }

        /// <summary>
        /// Negative counts throw; at end of stream the result is trimmed to the bytes actually
        /// read, so it may be shorter than asked.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] array = new byte[count];
            int total = 0;
            do
            {
                int read = stream.Read(array, total, count);
                if (read == 0)
                {
                    break;
                }
                total += read;
                count -= read;
            }
            while (count > 0);
            if (total != array.Length)
            {
                byte[] array2 = new byte[total];
                Buffer.BlockCopy(array, 0, array2, 0, total);
                array = array2;
            }
            return array;
        }
    }
}
