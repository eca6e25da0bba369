/*
 * Computes a 64-bit key from this assembly's public key token, its simple name and the metadata
 * tokens of the nested seed types, and keeps it encrypted in an XteaCipher instance.
 * ComputeIntegrityKey returns 0 unless the call comes from this assembly and a stack check passes.
 * Otherwise, under a lock on that instance, it decrypts the stored value. A zero result means
 * nothing is stored yet, so it hashes the gathered bytes, xors in a constant and stores the
 * result. The seed classes feed into one another through MetadataMath and read only metadata
 * tokens, so adding, removing or reordering types can change the key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class IntegrityGuard
{
    /// <summary>
    /// Holds the computed key in encrypted form and doubles as the lock object. Its constructor
    /// stores encrypted zero, which DecryptStored reads back as 0, the value ComputeIntegrityKey
    /// treats as not yet computed.
    /// </summary>
    private static XteaCipher storage = new XteaCipher();

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeIntegrityKey()
    {
        // Callers from another assembly, or calls that fail the frame check, get 0. NoInlining
        // keeps this method as its own stack frame, so GetCallingAssembly and the frame count in
        // IsCallerFrameTrusted see the real caller.
        if (Assembly.GetCallingAssembly() != typeof(IntegrityGuard).Assembly || !IsTrustedCaller()) {
            return 0;
        }

        lock (storage) {
            long result = storage.DecryptStored();
            // A computed key that happens to equal 0 cannot be told apart from an empty store, so
            // it would be recomputed on every call.
            if (result == 0) {
                Assembly asm = Assembly.GetExecutingAssembly();
                List<byte> state = new List<byte>();
                AssemblyName name;
                // If GetName throws, the name is parsed from FullName instead.
                try {
                    name = asm.GetName();
                } catch {
                    name = new AssemblyName(asm.FullName);
                }

                byte[] pkt = name.GetPublicKeyToken();
                // An empty token, as an assembly without a public key has, is treated like null
                // and contributes no bytes.
                if (pkt != null && pkt.Length == 0) {
                    pkt = null;
                }

                if (pkt != null) {
                    state.AddRange(pkt);
                }

                state.AddRange(System.Text.Encoding.Unicode.GetBytes(name.Name));

                int t1 = GetMetadataToken(typeof(IntegrityGuard));
                int t2 = SeedFive.DeriveSeedFive();
                // The eight bytes interleave t1 and t2. For t1 = 0x02000005, the t1 bytes land as
                // 0x02, 0x05, 0x00 and 0x00 at list positions 0, 2, 4 and 6.
                state.Add(unchecked((byte)(t1 >> 24)));
                state.Add(unchecked((byte)(t2 >> 8)));
                state.Add(unchecked((byte)t1));
                state.Add(unchecked((byte)(t2 >> 24)));
                state.Add(unchecked((byte)(t1 >> 8)));
                state.Add(unchecked((byte)(t2 >> 16)));
                state.Add(unchecked((byte)(t1 >> 16)));
                state.Add(unchecked((byte)(t2)));

                int count = state.Count;
                ulong h = 0;
                // Each byte is folded into h with an add, a shift-add and a shift-xor, and is
                // zeroed once it is used. The three steps after the loop spread the last bytes
                // across all 64 bits.
                for (int i = 0; i != count; i++) {
                    h += state[i];
                    h += (h << 20);
                    h ^= (h >> 12);
                    state[i] = 0;
                }
                h += (h << 6);
                h ^= (h >> 22);
                h += (h << 30);
                result = unchecked((long)h);

                // Callers receive the hash xored with this constant, and that xored value is what
                // gets stored.
                result ^= -3087512974229758697L;
                storage.EncryptAndStore(result);
            }

            return result;
        }
    }

    /// <summary>
    /// Passes exactly when IsCallerFrameTrusted passes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsTrustedCaller()
    {
        if (!IsCallerFrameTrusted()) {
            return false;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsCallerFrameTrusted()
    {
        // Frame 0 is this method, 1 is IsTrustedCaller, 2 is the method that called
        // IsTrustedCaller and 3 is that method's caller. NoInlining on each of these keeps the
        // count stable.
        var st = new StackTrace();
        var sf = st.GetFrame(3);

        var methodThatCalledIntoHere = sf == null ? null : sf.GetMethod();
        var typeThatDeclaredMethodThatCalledIntoHere = methodThatCalledIntoHere == null ? null : methodThatCalledIntoHere.DeclaringType;
        // The check fails for a frame declared by RuntimeMethodHandle, for a missing frame and for
        // a method declared outside this assembly.
        if (typeThatDeclaredMethodThatCalledIntoHere == typeof(System.RuntimeMethodHandle)) {
            return false;
        }

        if (typeThatDeclaredMethodThatCalledIntoHere == null) {
            return false;
        }

        if (typeThatDeclaredMethodThatCalledIntoHere.Assembly != typeof(IntegrityGuard).Assembly) {
            return false;
        }

        return true;
    }

    private static int GetMetadataToken(Type t)
    {
        return t.MetadataToken;
    }

    private sealed class SeedOne
    {
        public SeedOne()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedOne()
        {
            // Calls DeriveSeedThree, which calls DeriveSeedTwo. The remaining inputs are metadata
            // tokens and fixed constants.
            return unchecked(MetadataMath.XorDifference(
                MetadataMath.XorSubtract(SeedThree.DeriveSeedThree() ^ 527758446, GetMetadataToken(typeof(SeedTwo))),
                MetadataMath.SubtractXor(GetMetadataToken(typeof(SeedFive)) ^ GetMetadataToken(typeof(SeedSix)), -542504350)));
        }
    }

    private sealed class SeedTwo
    {
        public SeedTwo()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedTwo()
        {
            // Reads only metadata tokens, so every derivation chain in this class ends here.
            return MetadataMath.XorDifference(GetMetadataToken(typeof(SeedTwo)),
                MetadataMath.XorSubtract(GetMetadataToken(typeof(SeedFive)),
                    MetadataMath.SubtractXor(GetMetadataToken(typeof(SeedThree)),
                        MetadataMath.XorDifference(GetMetadataToken(typeof(SeedOne)),
                            MetadataMath.XorSubtract(GetMetadataToken(typeof(SeedFour)), GetMetadataToken(typeof(SeedSix)))))));
        }
    }

    private sealed class SeedThree
    {
        public SeedThree()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedThree()
        {
            return MetadataMath.XorSubtract(GetMetadataToken(typeof(SeedOne)),
                GetMetadataToken(typeof(SeedTwo)) ^ MetadataMath.SubtractXor(GetMetadataToken(typeof(SeedThree)),
                    MetadataMath.XorDifference(GetMetadataToken(typeof(SeedSix)), SeedTwo.DeriveSeedTwo())));
        }
    }

    private sealed class SeedFour
    {
        public SeedFour()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedFour()
        {
            return MetadataMath.SubtractXor(
                MetadataMath.SubtractXor(SeedOne.DeriveSeedOne(), MetadataMath.XorSubtract(GetMetadataToken(typeof(SeedFour)), SeedThree.DeriveSeedThree())),
                GetMetadataToken(typeof(SeedSix)));
        }
    }

    private sealed class SeedFive
    {
        public SeedFive()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedFive()
        {
            // ComputeIntegrityKey starts here. This calls DeriveSeedSix, which calls
            // DeriveSeedFour, which calls both DeriveSeedOne and DeriveSeedThree, so one call
            // evaluates DeriveSeedThree and DeriveSeedTwo twice each.
            return MetadataMath.XorDifference(
                MetadataMath.SubtractXor(GetMetadataToken(typeof(SeedThree)), MetadataMath.XorDifference(GetMetadataToken(typeof(SeedFive)), GetMetadataToken(typeof(SeedFour)))),
                SeedSix.DeriveSeedSix());
        }
    }

    private sealed class SeedSix
    {
        public SeedSix()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedSix()
        {
            return MetadataMath.XorSubtract(GetMetadataToken(typeof(SeedSix)),
                MetadataMath.XorDifference(
                    MetadataMath.SubtractXor(GetMetadataToken(typeof(SeedFour)), GetMetadataToken(typeof(SeedFive))),
                    MetadataMath.XorDifference(GetMetadataToken(typeof(SeedOne)) ^ -563120045, SeedFour.DeriveSeedFour())));
        }
    }

    /// <summary>
    /// Three mixers that each combine two ints with fixed offsets, wrapping on overflow. Example:
    /// XorSubtract(0, 0) gives 0 ^ 1942515397 = 1942515397.
    /// </summary>
    private static class MetadataMath
    {
        internal static int XorSubtract(int x, int y)
        {
            return x ^ unchecked(y + 1942515397);
        }

        internal static int SubtractXor(int x, int y)
        {
            return unchecked((x + 226905050) ^ (y - 1711746669));
        }

        internal static int XorDifference(int x, int y)
        {
            // When x equals y, the (x - y) term is 0 and the result reduces to x ^ (x -
            // 246136659).
            return x ^ unchecked((y - 246136659) ^ (x - y));
        }
    }

    /// <summary>
    /// An XTEA-style 64-bit block cipher with a fixed 128-bit key that keeps one value split across
    /// low and high. EncryptAndStore and DecryptStored run the same rounds in opposite directions,
    /// so when both pass the caller checks, a stored value reads back unchanged.
    /// </summary>
    private sealed class XteaCipher
    {
        private int low;
        private int high;

        internal XteaCipher()
        {
            EncryptAndStore(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long DecryptStored()
        {
            // Callers from another assembly, or calls that fail the stack check, get a fixed
            // nonzero value instead of the decrypted one.
            if (Assembly.GetCallingAssembly() != typeof(XteaCipher).Assembly) {
                return 2918384L;
            }

            if (!IsTrustedCaller()) {
                return 2918384L;
            }

            int[] key = new int[4];
            key[3] = 0x44444444;
            key[1] = 0x22222222;
            key[2] = 0x33333333;
            key[0] = 0x11111111;
            int y = low;
            int z = high;
            int delta = unchecked((int)0x9E3779B9);
            // The starting sum is 32 times delta modulo 2^32, which is where encryption's 32
            // rounds leave it, so these rounds undo encryption in reverse order.
            int sum = unchecked((int)0xC6EF3720);
            for (int i = 0; i != 32; i++) {
                z -= ((y << 4 ^ y >> 5) + y) ^ (sum + key[(sum >> 11) & 3]);
                sum -= delta;
                y -= ((z << 4 ^ z >> 5) + z) ^ (sum + key[sum & 3]);
            }

            // The local key copy is zeroed once the rounds are done.
            for (int xx = 0; xx != 4; xx++) {
                key[xx] = 0;
            }

            ulong result;
            // z becomes the upper 32 bits and y the lower 32, matching how EncryptAndStore split
            // the value.
            result = ((ulong)((uint)z)) << 32;
            result |= ((uint)y);
            return unchecked((long)result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void EncryptAndStore(long value)
        {
            // If either check fails, the stored pair stays as it was.
            if (Assembly.GetCallingAssembly() != typeof(XteaCipher).Assembly) {
                return;
            }

            if (!IsTrustedCaller()) {
                return;
            }

            int[] key = new int[4];
            key[1] = 0x22222222;
            key[0] = 0x11111111;
            key[2] = 0x33333333;
            key[3] = 0x44444444;
            int y, z, sum, round, xx;
            int delta = unchecked((int)0x9E3779B9);
            // The low half goes into y and the high half into z, so for value 1 the rounds start
            // with y = 1 and z = 0.
            y = unchecked((int)(value));
            z = unchecked((int)(value >> 32));
            sum = 0;
            for (round = 0; round != 32; round++) {
                y += ((z << 4 ^ z >> 5) + z) ^ (sum + key[sum & 3]);
                sum += delta;
                z += ((y << 4 ^ y >> 5) + y) ^ (sum + key[(sum >> 11) & 3]);
            }

            for (xx = 0; xx != 4; xx++) {
                key[xx] = 0;
            }

            low = y;
            high = z;
        }
    }
}
