/*
 * Holds several internal helpers. A Json.NET contract resolver leaves empty collection properties
 * out of the output, and a regex parser reads a hexadecimal range with two flags. A runtime string
 * decoder reads encoded text from an embedded resource, turns numeric ids into strings and caches
 * them, and integer sequence generators feed its key derivation. Also here are a plain holder for
 * scanned pages, timeout and folder helpers, and a walker that follows PDF content commands to
 * measure where images are drawn. RangeParser and AppPaths get their patterns, group names, list
 * entries and folder names from the decoder, so their first use runs its one-time setup.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using MelnoTec.Common;
using DevExpress.Pdf;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Contract resolver that gives each collection-typed property a ShouldSerialize test, so Json.NET
/// omits the property when the collection is null or has no items.
/// </summary>
internal sealed class CollectionNotEmptyResolver : DefaultContractResolver
{
    #region Construction

    public CollectionNotEmptyResolver()
    {
    }

    #endregion

    #region Protected

    /// <summary>
    /// Looks through the declared property type's interfaces for IEnumerable&lt;T&gt; and keeps the
    /// first T found. Only such properties get the extra test; all others come back exactly as the
    /// base resolver built them.
    /// </summary>
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        Type itemType = null;

        foreach (Type type in property.PropertyType.GetInterfaces())
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                itemType = type.GetGenericArguments()[0];
                break;
            }
        }

        // String implements IEnumerable<char>, so it is excluded here; otherwise an empty string
        // property would be dropped like an empty list.
        if (itemType != null && itemType != typeof(string))
        {
            property.ShouldSerialize = (target) =>
            {
                // The value is read through the JsonProperty's value provider.
                IEnumerable enumerable = property.ValueProvider.GetValue(target) as IEnumerable;
                // Count() walks the whole sequence just to compare with zero. A List<int> with no
                // items, or a null value, returns false and the property is skipped.
                return enumerable != null && enumerable.Cast<object>().Count() > 0;
            };
        }

        return property;
    }

    #endregion
}

/// <summary>
/// Parses a range from text with a single precompiled regex whose pattern and group names come from
/// the string decoder.
/// </summary>
internal sealed class RangeParser
{
    #region Fields

    private static readonly Regex rangeExpression = new Regex(StringDecryptor.Decode(-301588174));

    #endregion

    #region Methods

    /// <summary>
    /// Returns false and leaves zeros and false in all outputs when the regex finds no match. On a
    /// match, start and end are parsed as bare hexadecimal, so a captured "1F" gives 31. int.Parse
    /// throws if a captured group holds no hex digits.
    /// </summary>
    public static bool TryParseRange(string text, out int start, out int end, out bool startFlag, out bool endFlag)
    {
        // Out parameters must be set on every path, which also fixes the values seen by a caller
        // after a failed parse.
        start = 0;
        end = 0;
        startFlag = false;
        endFlag = false;
        Match match = rangeExpression.Match(text);

        if (match.Success)
        {
            string twelve = match.Groups[StringDecryptor.Decode(-301588060)].Value;
            string six = match.Groups[StringDecryptor.Decode(-301588038)].Value;
            startFlag = UtilityFunctions.ToBool(six);
            string eleven = match.Groups[StringDecryptor.Decode(-301587899)].Value;
            endFlag = UtilityFunctions.ToBool(eleven);
            string seven = match.Groups[StringDecryptor.Decode(-301587873)].Value;
            start = int.Parse(seven, global::System.Globalization.NumberStyles.HexNumber);
            string eight = match.Groups[StringDecryptor.Decode(-301587859)].Value;
            end = int.Parse(eight, global::System.Globalization.NumberStyles.HexNumber);

            return true;
        }

        return false;
    }

    #endregion
}

/// <summary>
/// Turns integer ids into strings stored in an embedded resource. On first use it derives a key,
/// and each id is mapped to a position in the resource. The bytes found there are unmasked,
/// optionally decompressed, turned into a string, then interned and cached.
/// </summary>
internal static class StringDecryptor
{
    #region Fields

    /// <summary>
    /// Decoded strings by id. The dictionary is also the lock object that serializes every use of
    /// the shared reader.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    private static Mode mode;
    private static int decryptionKey;
    private static int flags;
    private static int seed;
    private static BinaryStreamReader reader;
    private static byte[] keyBytes;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Per-entry key length used when the resource header declares no shared key; -1 means each
    /// entry carries its own length prefix.
    /// </summary>
    private static short fixedLength;

    #endregion

    #region Construction

    /// <summary>
    /// Creates the cache, adjusts the seed and sets the Initialized bit in mode. Decrypt later
    /// tests that bit while choosing the value of flags.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringDecryptor()
    {
        int baseValue = 1409936644;
        int offset = -149680755 - baseValue;
        cache = new ConcurrentDictionary<int, string>();
        seed += -~-~~-(-~~(-1268244212 + baseValue + offset));
        mode = Mode.Initialized | mode;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Cache hits return without locking. A miss goes to Decrypt with caching requested.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Decode(int id)
    {
        string value;

        if (cache.TryGetValue(id, out value))
        {
            return value;
        }

        return Decrypt(id, true);
    }

    /// <summary>
    /// Works in two phases. Under the lock it positions the shared stream and reads the entry's key
    /// bytes, header and payload. Outside the lock it works only on those local copies. An entry
    /// whose header marks a redirect replaces id and goes round the loop again.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decrypt(int id, bool cacheResult)
    {
        int baseKey = 919951350;
        int keyMask = baseKey ^ -1657178823;
        string result;
        bool lookupCache = false;
        int key;
        int expectedFlags;
        int currentFlags;
        int header;
        int state;
        int dataLength;
        byte[] data;
        byte[] token;
        byte[] xorKey;

        while (true)
        {
            if (lookupCache && cache.TryGetValue(id, out result))
            {
                return result;
            }

            // The reader's stream position is shared state, so seeking and reading must not
            // interleave between threads.
            lock (cache)
            {
                // One-time setup runs while reader is null: open the resource, read the key header
                // and derive decryptionKey.
                if (reader == null)
                {
                    Assembly executing = Assembly.GetExecutingAssembly();
                    flags |= -1962817623 - baseKey + keyMask;
                    StringBuilder resourceName = new StringBuilder();
                    int chunk = (baseKey ^ 764923616) - keyMask;
                    resourceName.Append((char)(byte)(chunk >> 8)).Append((char)(byte)(chunk >> 24)).Append((char)(byte)(chunk >> 16)).Append((char)(byte)chunk);
                    chunk = -597461386 - baseKey + keyMask;
                    resourceName.Append((char)(byte)(chunk >> 16)).Append((char)(byte)(chunk >> 24)).Append((char)(byte)chunk).Append((char)(byte)(chunk >> 8));
                    chunk = -1402201501 ^ baseKey ^ keyMask;
                    resourceName.Append((char)(byte)(chunk >> 16)).Append((char)(byte)(chunk >> 8)).Append((char)(byte)chunk).Append((char)(byte)(chunk >> 24));
                    Stream stream = executing.GetManifestResourceStream(resourceName.ToString());
                    reader = new BinaryStreamReader(stream);
                    // A zero length here means no shared key follows. Instead a fixed per-entry
                    // key length is read.
                    short keyLength = (short)(reader.ReadInt16() ^ (short)~-(-~~-~-~(490639822 + baseKey + keyMask)));
                    if (keyLength == 0)
                    {
                        fixedLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-(-~~(-490637909 - baseKey ^ keyMask))));
                    }
                    else
                    {
                        keyBytes = reader.ReadBytes(keyLength);
                    }

                    AssemblyName assemblyName = GetAssemblyName(executing);
                    publicKeyToken = GetPublicKeyToken(assemblyName);
                    // The seed is consumed into the key and then zeroed, so this derivation reads
                    // it only once.
                    key = seed;
                    seed = 0;
                    long check = IntegrityCheck.fb();
                    key ^= (int)(uint)check;
                    key ^= (baseKey ^ 1821328914) + keyMask;
                    key ^= baseKey + -1938067203 ^ keyMask;
                    int mixed = (116404172 ^ baseKey) + keyMask ^ key;
                    int accumulator = (-490631310 - baseKey - keyMask) * mixed % (1937119020 + baseKey ^ keyMask);
                    int offset = (1657178704 ^ baseKey) + keyMask;

                    // XorSequence yields at most seven values, each folded into the accumulator
                    // with a moving offset. The shift binds after the addition, so the offset
                    // drops by (3 + accumulator) >> 8.
                    foreach (int value in Iterators.XorSequence(accumulator))
                    {
                        accumulator ^= value - offset;
                        offset -= 3 + accumulator >> 8;
                    }

                    key ^= -~~-~-~-~(806056536 + baseKey - keyMask);
                    key += accumulator;
                    // Stored so that later calls skip setup and take the else branch below.
                    decryptionKey = key;
                    flags = flags & (1388743509 ^ baseKey) + keyMask ^ (-490631103 - baseKey ^ keyMask);
                    if (((int)mode & ~-(-~~-~-~((baseKey ^ 1657178856) + keyMask))) == 0)
                    {
                        flags = -490592641 - baseKey - keyMask;
                    }
                }
                else
                {
                    key = decryptionKey;
                }

                // With this flags value the method returns a fixed three-character string instead
                // of reading the entry.
                if (flags == (1656872733 ^ baseKey) + keyMask)
                {
                    char[] marker = new char[3];
                    marker[0] = (char)(1964428081 + baseKey - keyMask);
                    marker[1] = '0';
                    marker[2] = (char)(baseKey ^ -1657178783 ^ keyMask);

                    return new string(marker);
                }

                // The entry's stream position is the id mixed with decryptionKey and two
                // constants; + and - bind before ^ here.
                int position = id ^ 936384564 - baseKey + keyMask ^ key;
                position ^= -969117119 + baseKey - keyMask;
                reader.GetStream().Position = position;
                if (keyBytes != null)
                {
                    xorKey = keyBytes;
                }
                else
                {
                    short length;

                    if (fixedLength == -1)
                    {
                        length = (short)(reader.ReadInt16() ^ (-1964440160 - baseKey ^ keyMask) ^ position);
                    }
                    else
                    {
                        length = fixedLength;
                    }

                    if (length == 0)
                    {
                        xorKey = null;
                    }
                    else
                    {
                        xorKey = reader.ReadBytes(length);
                        // Each entry key byte is XORed with one byte of decryptionKey, cycling
                        // through its four bytes from the low end: i=0 uses bits 0–7, i=1 bits
                        // 8–15, i=4 bits 0–7 again.
                        for (int i = 0; i != xorKey.Length; i++)
                        {
                            xorKey[i] ^= (byte)(decryptionKey >> ((i & 3) << 3));
                        }
                    }
                }

                // The header's low bits hold the payload length, and its other bits are option
                // flags.
                header = reader.ReadInt32() ^ position ^ -~~-~-~-~((baseKey ^ 1436818210) + keyMask) ^ key;
                if (header == (-1964427993 - baseKey ^ keyMask))
                {
                    byte[] redirect = reader.ReadBytes(4);
                    id = baseKey + 232854933 + keyMask ^ key;
                    // The four redirect bytes are reassembled out of order: bytes
                    // 0x0A,0x0B,0x0C,0x0D give 0x0B0D0A0C, which is then XORed with the negated
                    // mixed id.
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    // A redirected id may already be decoded, so the next pass checks the cache
                    // before taking the lock.
                    lookupCache = true;
                    continue;
                }

                expectedFlags = baseKey ^ -1658716737 ^ keyMask;
                currentFlags = flags;
                state = currentFlags - 12;
                dataLength = header & (-1695992538 - baseKey + keyMask);
                data = reader.ReadBytes(dataLength);
                token = publicKeyToken;
            }

            break;
        }

        bool singleByte = (header & (-183055655 + baseKey ^ keyMask)) != 0;
        bool compressed = (header & -890686169 - baseKey + keyMask) != 0;
        bool skipCache = (header & (baseKey ^ -1120307911 ^ keyMask)) != 0;

        // The keystream uses xorKey[0], [1] and [2], so the entry key needs at least three bytes.
        byte seedByte = xorKey[1];
        int dataSize = data.Length;
        byte previous = (byte)(11 + dataSize ^ seedByte + 7);
        uint random = (xorKey[0] | (uint)xorKey[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;

        // One linear congruential step serves two bytes. If random >> 16 is 0x1234, byte i uses
        // 0x34 and byte i+1 uses 0x12.
        for (int i = 0; i < dataSize; i++)
        {
            if ((i & 1) == 0)
            {
                random = random * (uint)(-1964213980 - baseKey + keyMask) + (uint)(baseKey ^ -1658852358 ^ keyMask);
                bits = (ushort)(random >> 16);
            }

            byte mask = (byte)bits;
            bits >>= 8;
            byte current = data[i];
            // Reads as current ^ seedByte ^ (previous + 3) ^ mask. previous holds the encoded
            // byte, saved before the overwrite, so the chain follows the stored bytes rather than
            // the decoded ones.
            data[i] = (byte)(current ^ seedByte ^ previous + 3 ^ mask);
            previous = current;
        }

        // The second XOR layer runs when exactly one side is true: a public key token is present,
        // or the flags differ from the expected value.
        if ((token != null) != (expectedFlags != currentFlags))
        {
            for (int i = 0; i < dataLength; i++)
            {
                byte tokenByte = token[i & 7];
                // Rotates the token byte left by three bits: 0x81 becomes 0x0C. The token is used
                // cyclically, eight bytes at a time.
                tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                data[i] = (byte)(data[i] ^ tokenByte);
            }
        }

        byte[] plain;
        int size;

        if (!compressed)
        {
            plain = data;
            size = dataLength;
        }
        else
        {
            // A compressed payload starts with the output size in byte order 1,0,3,2 from high to
            // low. The compressed stream follows from offset 4.
            size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[size];
            Decompress(data, 4, plain);
        }

        // Single-byte entries map each byte straight to a char from 0 to 255. Otherwise byte pairs
        // are read as little-endian UTF-16, so 0x41,0x00 gives 'A'.
        if (singleByte && state == expectedFlags - 12)
        {
            char[] chars = new char[size];
            for (int i = 0; i < size; i++)
            {
                chars[i] = (char)plain[i];
            }

            result = new string(chars);
        }
        else
        {
            char[] chars = new char[size / 2];
            int index = 0;
            for (int i = 0; i < size; i += 2)
            {
                chars[index++] = (char)(plain[i] | plain[1 + i] << 8);
            }

            result = new string(chars);
        }

        // The shift binds last, so state grows by (constant + (state & 3)) << 5. The check below
        // compares it with the same sum built from the expected flags.
        state += -1964427866 - baseKey + keyMask + (state & 3) << 5;
        // When state differs, the decoded text is replaced by a number formatted with a
        // one-character format string.
        if (state != expectedFlags - 12 + ((baseKey ^ -1657178810 ^ keyMask) + (expectedFlags - 12 & 3) << 5))
        {
            int number = id + dataLength ^ 491573171 + baseKey + keyMask ^ state & (baseKey ^ -1657180108 ^ keyMask);
            StringBuilder format = new StringBuilder();
            int formatChar = -490636515 - baseKey - keyMask;
            format.Append((char)(byte)formatChar);
            result = number.ToString(format.ToString());
        }

        // Results are interned and cached unless the header or the caller opts out. When the cache
        // reaches a set size, the resource stream is closed and the key bytes and token are
        // released.
        if (!skipCache & cacheResult)
        {
            result = string.Intern(result);
            cache[id] = result;
            if (cache.Count == (baseKey ^ -1657178317 ^ keyMask))
            {
                lock (cache)
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                        keyBytes = null;
                        publicKeyToken = null;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// GetName can throw in some hosting setups; parsing FullName gives an equivalent name as a
    /// fallback.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return new AssemblyName(assembly.FullName);
        }
    }

    /// <summary>
    /// An empty token, as on an unsigned assembly, becomes null, so it counts as no token in the
    /// check before the second XOR layer.
    /// </summary>
    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] token = assemblyName.GetPublicKeyToken();
        if (token != null && token.Length == 0)
        {
            token = null;
        }

        return token;
    }

    /// <summary>
    /// Decompresses a back-reference stream into a target of known length. A control byte supplies
    /// one bit for each of the next eight items: a clear bit copies one literal byte, and a set bit
    /// reads a two-byte reference. Bytes 0x14,0x05 give count (0x14 &gt;&gt; 2) + 3 = 8 and
    /// distance 0x1405 &amp; 1023 = 5, so eight bytes are copied from five back. Overlapping copies
    /// repeat bytes. A reference before the start of the target stops decoding and leaves the rest
    /// zero.
    /// </summary>
    private static void Decompress(byte[] source, int sourceIndex, byte[] target)
    {
        int targetIndex = 0;
        int control = 0;
        int bit = 128;
        int length = target.Length;
        while (targetIndex < length)
        {
            // bit starts at 128, so the first shift reaches 256 and loads the first control byte
            // before any item is read.
            if ((bit = bit << 1) == 256)
            {
                bit = 1;
                control = source[sourceIndex++];
            }

            if ((control & bit) != 0)
            {
                int count = (source[sourceIndex] >> 2) + 3;
                int distance = (source[sourceIndex] << 8 | source[sourceIndex + 1]) & 1023;
                sourceIndex += 2;
                int copyIndex = targetIndex - distance;

                if (copyIndex < 0)
                {
                    return;
                }

                while ((count = count - 1) >= 0 && targetIndex < length)
                {
                    target[targetIndex++] = target[copyIndex++];
                }
            }
            else
            {
                target[targetIndex++] = source[sourceIndex++];
            }
        }
    }

    #endregion

    #region Inner Types

    /// <summary>
    /// Flags type; only Initialized is set anywhere, and Decrypt tests for it during setup.
    /// </summary>
    [Flags]
    private enum Mode
    {
        None = 0,
        Initialized = 16
    }

    /// <summary>
    /// Little-endian reader over a stream, using a four-byte scratch buffer for the integer reads.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        #region Fields

        private global::System.IO.Stream stream;
        private byte[] buffer;

        #endregion

        #region Construction

        public BinaryStreamReader(global::System.IO.Stream s)
        {
            stream = s;
            buffer = new byte[4];
        }

        #endregion

        #region Methods

        public global::System.IO.Stream GetStream()
        {
            return stream;
        }

        /// <summary>
        /// Bytes 0x34,0x12 give 0x1234.
        /// </summary>
        public short ReadInt16()
        {
            Fill(2);

            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);

            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new global::System.IO.EndOfStreamException();
        }

        /// <summary>
        /// Keeps reading until count bytes are in the buffer, since Stream.Read may return fewer.
        /// The stream ending early throws EndOfStreamException.
        /// </summary>
        private void Fill(int count)
        {
            int offset = 0;
            int read;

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
        /// Clears the field before closing, so a second Close does nothing to the stream.
        /// </summary>
        public void Close()
        {
            global::System.IO.Stream s = stream;
            stream = null;
            if (s != null)
            {
                s.Close();
            }

            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, a stream that ends early does not throw: the bytes read so far come back in
        /// a trimmed array.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] result = new byte[count];
            int total = 0;

            do
            {
                int read = stream.Read(result, total, count);

                if (read == 0)
                {
                    break;
                }

                total += read;
                count -= read;
            }
            while (count > 0);

            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                global::System.Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }

            return result;
        }

        #endregion
    }

    #endregion
}

/// <summary>
/// Integer sequences used as mixing input during key derivation.
/// </summary>
internal static class Iterators
{
    #region Methods

    /// <summary>
    /// Infinite sequence that doubles from 1 but jumps to 5 in place of 64:
    /// 1,2,4,8,16,32,5,10,20,40,80, and so on. Callers must stop it themselves.
    /// </summary>
    internal static IEnumerable<int> PowerSequence()
    {
        int value = 1;

        while (true)
        {
            yield return value;

            value += value;
            if (value == 64)
            {
                value = 5;
            }
        }
    }

    /// <summary>
    /// Yields at most seven values, fewer if AccumulatingSequence ends first. remaining drops
    /// before each yield and the loop stops right after the seventh.
    /// </summary>
    internal static IEnumerable<int> XorSequence(int seed)
    {
        int remaining = 7;

        foreach (int value in AccumulatingSequence(seed))
        {
            int result = value ^ seed;

            // Values whose low two bits are zero are XORed with one constant, and then values
            // whose low four bits are zero with another. Both tests can apply to the same value.
            if ((result & 3) == 0)
            {
                result = result ^ 2005660044;
            }

            remaining--;

            if ((result & 15) == 0)
            {
                result = result ^ -1189707964;
            }

            yield return result;

            if (remaining == 0)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// For a positive length n, yields exactly n values, starting with 1. Each next value mixes the
    /// last two values, the remaining count and the current PowerSequence term.
    /// </summary>
    internal static IEnumerable<int> AccumulatingSequence(int length)
    {
        int previous = 0;
        int current = 1;

        foreach (int power in PowerSequence())
        {
            yield return current;

            length--;

            if (length == 0)
            {
                yield break;
            }

            int last = current;
            // Addition binds before ^, so this is (last + previous + length) ^ (-1358275320 +
            // power).
            current = last + previous + length ^ -1358275320 + power;
            previous = last;
        }
    }

    #endregion
}

/// <summary>
/// Holds a page count, raw image bytes and decoded barcodes for one scanned batch. The setters
/// store the given array references as they are.
/// </summary>
internal sealed class ScanBatch
{
    #region Fields

    private int pageCount;
    private byte[] imageData;
    private MelnoTec.ERP.Util.ScanImporter.BarcodeInfo[] barcodes;

    #endregion

    #region Methods

    public int GetPageCount()
    {
        return pageCount;
    }

    public void SetPageCount(int value)
    {
        pageCount = value;
    }

    public byte[] GetImageData()
    {
        return imageData;
    }

    public void SetImageData(byte[] value)
    {
        imageData = value;
    }

    public MelnoTec.ERP.Util.ScanImporter.BarcodeInfo[] GetBarcodes()
    {
        return barcodes;
    }

    public void SetBarcodes(MelnoTec.ERP.Util.ScanImporter.BarcodeInfo[] value)
    {
        barcodes = value;
    }

    #endregion
}

/// <summary>
/// Shared timeouts, a UTF-8 encoding, two decoded string lists and the per-user application data
/// folder.
/// </summary>
internal sealed class AppPaths
{
    #region Fields

    public static Encoding Utf8Encoding = new UTF8Encoding();
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(20d);
    public static readonly TimeSpan LongTimeout = TimeSpan.FromSeconds(60d);
    public static readonly TimeSpan ShortTimeout = TimeSpan.FromSeconds(10d);
    public static readonly TimeSpan MediumTimeout = TimeSpan.FromSeconds(30d);

    /// <summary>
    /// Both lists are filled through the string decoder when the class is first used, so that is
    /// when decoder setup can run.
    /// </summary>
    public static readonly List<string> PrimaryEntries = new List<string>()
    {
        StringDecryptor.Decode(-301595019),
        StringDecryptor.Decode(-301595090),
        StringDecryptor.Decode(-301594941),
        StringDecryptor.Decode(-301594892),
        StringDecryptor.Decode(-301594967),
        StringDecryptor.Decode(-301594814)
    };

    public static readonly List<string> SecondaryEntries = new List<string>()
    {
        StringDecryptor.Decode(-301594761),
        StringDecryptor.Decode(-301594840),
        StringDecryptor.Decode(-301594659),
        StringDecryptor.Decode(-301594634),
        StringDecryptor.Decode(-301594709)
    };

    #endregion

    #region Methods

    /// <summary>
    /// Builds ApplicationData, then the company from AssemblyCompanyAttribute or a decoded default,
    /// then a decoded subfolder. Failures to create the folder are swallowed, so the returned path
    /// may not exist.
    /// </summary>
    public static string GetAppDataFolder()
    {
        string company = string.Empty;
        object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

        if (attributes.Length == 0)
        {
            company = StringDecryptor.Decode(-301596580);
        }
        else
        {
            company = ((AssemblyCompanyAttribute)attributes[0]).Company;
        }

        string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        folder = string.Concat(folder, Path.DirectorySeparatorChar.ToString(), company);
        folder = string.Concat(folder, Path.DirectorySeparatorChar.ToString(), StringDecryptor.Decode(-301596553));

        try
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
        catch (Exception)
        {
        }

        return folder;
    }

    #endregion

    #region Structs

    /// <summary>
    /// Fixed-layout struct for native calls: attribute flags, a 64-bit size and a name field of 260
    /// characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 272)]
    public struct NativeFindData
    {
        #region Fields

        [MarshalAs(UnmanagedType.I4)]
        public uint Attributes;
        [MarshalAs(UnmanagedType.I8)]
        public long Size;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string FileName;

        #endregion
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct NativeFlags
    {
        #region Fields

        [MarshalAs(UnmanagedType.I4)]
        public uint Flags;

        #endregion
    }

    #endregion
}

/// <summary>
/// Groups the PDF image walker and the placement record it produces.
/// </summary>
internal sealed class ImagePlacements
{
    #region Inner Types

    /// <summary>
    /// Tracks the current transformation matrix through a PDF content stream and records the drawn
    /// size of each painted image.
    /// </summary>
    public sealed class ImagePlacementWalker
    {
        #region Fields

        private readonly global::System.Collections.Generic.Stack<PdfTransformationMatrix> stateStack = new global::System.Collections.Generic.Stack<PdfTransformationMatrix>();
        /// <summary>
        /// Starts from the identity matrix, so with no transformation an image covers one unit by
        /// one unit.
        /// </summary>
        private PdfTransformationMatrix currentMatrix = new PdfTransformationMatrix(1d, 0d, 0d, 1d, 0d, 0d);
        private readonly global::System.Collections.Generic.IList<ImagePlacements.ImagePlacement> placements = new global::System.Collections.Generic.List<ImagePlacements.ImagePlacement>();

        #endregion

        #region Methods

        public global::System.Collections.Generic.IList<ImagePlacements.ImagePlacement> GetPlacements()
        {
            return placements;
        }

        /// <summary>
        /// Only save, restore, matrix, image, group and XObject commands matter; all others are
        /// skipped. Groups and forms run inside an extra save and restore, so their matrix changes
        /// do not leak out.
        /// </summary>
        public void Walk(global::System.Collections.Generic.IList<PdfCommand> commands)
        {
            foreach (PdfCommand command in commands)
            {
                if (command is PdfSaveGraphicsStateCommand)
                {
                    SaveState();
                }
                else if (command is PdfRestoreGraphicsStateCommand)
                {
                    RestoreState();
                }
                else if (command is PdfModifyTransformationMatrixCommand)
                {
                    ApplyMatrix(((PdfModifyTransformationMatrixCommand)command).Matrix);
                }
                else if (command is PdfPaintImageCommand)
                {
                    AddImage(((PdfPaintImageCommand)command).Image);
                }
                else if (command is PdfCommandGroup)
                {
                    WalkGroup(((PdfCommandGroup)command).Children);
                }
                else if (command is PdfPaintXObjectCommand)
                {
                    PdfXObject xObject = ((PdfPaintXObjectCommand)command).XObject;
                    PdfForm form = xObject as PdfForm;
                    if (form != null)
                    {
                        WalkGroup(form.Commands);
                    }
                    else if (xObject is PdfImage)
                    {
                        AddImage((PdfImage)xObject);
                    }
                }
            }
        }

        private static double Distance(PdfPoint from, PdfPoint to)
        {
            double dx = to.X - from.X;
            double dy = to.Y - from.Y;
            return global::System.Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Sends three corners of the unit square through the current matrix. For matrix
        /// (200,0,0,300,50,50), the origin lands at (50,50), the right corner at (250,50) and the
        /// top at (50,350), which gives lengths 200 and 300.
        /// </summary>
        private void AddImage(PdfImage image)
        {
            PdfPoint origin = currentMatrix.Transform(new PdfPoint(0d, 0d));
            PdfPoint top = currentMatrix.Transform(new PdfPoint(0d, 1d));
            PdfPoint right = currentMatrix.Transform(new PdfPoint(1d, 0d));
            GetPlacements().Add(new ImagePlacements.ImagePlacement(image.Width, image.Height, Distance(origin, right), Distance(top, origin)));
        }

        private void WalkGroup(global::System.Collections.Generic.IList<PdfCommand> commands)
        {
            SaveState();
            Walk(commands);
            RestoreState();
        }

        private void SaveState()
        {
            stateStack.Push(currentMatrix);
        }

        private void RestoreState()
        {
            // A restore with no matching save leaves the current matrix as it is instead of
            // throwing.
            if (stateStack.Count > 0)
            {
                currentMatrix = stateStack.Pop();
            }
        }

        private void ApplyMatrix(PdfTransformationMatrix matrix)
        {
            // The new matrix comes before the current one in the product, so it acts in the
            // current coordinate system.
            currentMatrix = PdfTransformationMatrix.Multiply(matrix, currentMatrix);
        }

        #endregion
    }

    /// <summary>
    /// One painted image: its pixel size and the drawn lengths of its two edges in user space
    /// units.
    /// </summary>
    public sealed class ImagePlacement
    {
        #region Fields

        private readonly int pixelWidth;
        private readonly int pixelHeight;
        private readonly double horizontalLength;
        private readonly double verticalLength;

        #endregion

        #region Construction

        public ImagePlacement(int width, int height, double horizontal, double vertical)
        {
            pixelWidth = width;
            pixelHeight = height;
            horizontalLength = horizontal;
            verticalLength = vertical;
        }

        #endregion

        #region Methods

        public int GetPixelWidth()
        {
            return pixelWidth;
        }

        public int GetPixelHeight()
        {
            return pixelHeight;
        }

        public double GetHorizontalLength()
        {
            return horizontalLength;
        }

        public double GetVerticalLength()
        {
            return verticalLength;
        }

        /// <summary>
        /// Treats the vertical length as points at 72 per inch: 3300 pixels over 792 points gives
        /// 11 inches, so 300 pixels per inch. A zero length gives infinity or NaN instead of
        /// throwing.
        /// </summary>
        public double GetResolution()
        {
            double inches = GetVerticalLength() / 72d;
            return GetPixelHeight() / inches;
        }

        #endregion
    }

    #endregion
}
