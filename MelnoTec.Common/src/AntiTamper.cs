/*
 * Derives integer values by running the metadata tokens of its nested Hash classes through the
 * three Mixer functions, and keeps a 64-bit value scrambled by a 32-round Feistel routine in Xtea.
 * GetSeed is the link StringTable uses: it folds the returned value into its table key. The Hash
 * results call each other in one direction: ComputeE uses tokens only, ComputeB uses E, ComputeF
 * uses B, ComputeA uses F and B, ComputeD uses A and ComputeC uses D, so no call chain loops back
 * on itself. Xtea's Encrypt and Decrypt work only when the call comes from this assembly, tested
 * both with GetCallingAssembly and with a stack walk.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Security;
using MelnoTec.Common;
using System.Security.Cryptography;
internal static partial class AntiTamper
{
    /// <summary>
    /// Built when the class initializes; its constructor runs Encrypt(0L), so left and right hold
    /// the scrambled halves of zero, provided both caller checks pass at that point.
    /// </summary>
    private static Xtea cipher = new Xtea();
    /// <summary>
    /// The seed StringTable folds into its table key: IntegrityGuard's key, the same check under
    /// its other name.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long GetSeed()
    {
        return IntegrityGuard.ComputeIntegrityKey();
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CheckCaller()
    {
        // Only a pass-through; NoInlining keeps this method as its own stack frame, which the
        // fixed frame index in IsCalledFromOwnAssembly counts on.
        if (!IsCalledFromOwnAssembly())
        {
            return false;
        }
        return true;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsCalledFromOwnAssembly()
    {
        // Frame 0 is IsCalledFromOwnAssembly, 1 is CheckCaller and 2 is the Encrypt or Decrypt
        // that called it, so frame 3 is the code that called Encrypt or Decrypt; the NoInlining
        // marks keep that count fixed.
        System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
        System.Diagnostics.StackFrame frame = stackTrace.GetFrame(3);
        System.Reflection.MethodBase methodBase = (frame == null) ? null : frame.GetMethod();
        Type type = (methodBase != null) ? methodBase.DeclaringType : null;
        // A frame whose declaring type is RuntimeMethodHandle fails, and so does a missing frame
        // or method, for example when the stack is shallower than four frames.
        if (type == typeof(System.RuntimeMethodHandle))
        {
            return false;
        }
        if (type == null)
        {
            return false;
        }
        // Passes only when the calling method's type lives in the same assembly as AntiTamper.
        if (type.Assembly != typeof(AntiTamper).Assembly)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Metadata tokens are fixed when the assembly is built, so every Hash result below depends on
    /// the type layout of the build.
    /// </summary>
    private static int GetToken(Type type)
    {
        return type.MetadataToken;
    }
    private sealed class HashA
    {
        public HashA()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeA()
        {
            // The result is MixSub(MixSub(F, MixAnd(token of HashA, B)), token of HashD), so it
            // changes whenever ComputeF or ComputeB changes.
            return Mixer.MixSub(
                Mixer.MixSub(
                    HashF.ComputeF(),
                    Mixer.MixAnd(AntiTamper.GetToken(typeof(AntiTamper.HashA)), HashB.ComputeB())
                ),
                AntiTamper.GetToken(typeof(AntiTamper.HashD))
            );
        }
    }
    private sealed class HashB
    {
        public HashB()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeB()
        {
            // The token of HashE is XORed with the MixSub result before MixAnd, and ComputeE feeds
            // the innermost MixXor.
            return Mixer.MixAnd(
                AntiTamper.GetToken(typeof(AntiTamper.HashF)),
                AntiTamper.GetToken(typeof(AntiTamper.HashE)) ^ Mixer.MixSub(
                    AntiTamper.GetToken(typeof(AntiTamper.HashB)),
                    Mixer.MixXor(
                        AntiTamper.GetToken(typeof(AntiTamper.HashD)),
                        HashE.ComputeE()
                    )
                )
            );
        }
    }
    private sealed class HashC
    {
        public HashC()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeC()
        {
            // This is the only result that calls ComputeD, which in turn calls ComputeA, so it
            // sits at the far end of the chain.
            return Mixer.MixXor(
                Mixer.MixSub(
                    AntiTamper.GetToken(typeof(AntiTamper.HashB)),
                    Mixer.MixXor(
                        AntiTamper.GetToken(typeof(AntiTamper.HashC)),
                        AntiTamper.GetToken(typeof(AntiTamper.HashA))
                    )
                ),
                HashD.ComputeD()
            );
        }
    }
    private sealed class HashD
    {
        public HashD()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeD()
        {
            // The token of HashF is XORed with a fixed constant before it is mixed with ComputeA's
            // result.
            return Mixer.MixAnd(
                AntiTamper.GetToken(typeof(AntiTamper.HashD)),
                Mixer.MixXor(
                    Mixer.MixSub(
                        AntiTamper.GetToken(typeof(AntiTamper.HashA)),
                        AntiTamper.GetToken(typeof(AntiTamper.HashC))
                    ),
                    Mixer.MixXor(
                        AntiTamper.GetToken(typeof(AntiTamper.HashF)) ^ unchecked(-~-~-~~-~-~234724204),
                        HashA.ComputeA()
                    )
                )
            );
        }
    }
    private sealed class Xtea
    {
        private const int KeyPlaceholder = 0;
        /// <summary>
        /// left holds the low 32 bits and right the high 32 bits of the last value given to
        /// Encrypt, in scrambled form.
        /// </summary>
        private int left;
        private int right;
        internal Xtea()
        {
            Encrypt(0L);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            // A call from another assembly, or one that fails the stack check, gets the fixed
            // value 2918384 instead of an unscrambled result.
            if (System.Reflection.Assembly.GetCallingAssembly() != typeof(AntiTamper.Xtea).Assembly)
            {
                return 2918384L;
            }
            if (!AntiTamper.CheckCaller())
            {
                return 2918384L;
            }
            // The four key words come from KeyPlaceholder and are set back to zero after the
            // rounds.
            int[] array = new int[] { KeyPlaceholder, KeyPlaceholder, KeyPlaceholder, KeyPlaceholder };
            int num = left;
            int num2 = right;
            // num4 is the running sum the rounds start from and num3 is the amount taken off it
            // each round; the rounds undo Encrypt's in reverse order, right half first, with the
            // sum lowered between the two half-updates.
            int num3 = unchecked(-~-~-~~-~1640531528);
            int num4 = ~unchecked(-~-(-~~-~957401309));
            for (int i = 0; i != 32; i = 1 + i)
            {
                num2 -= ((num << 4) ^ (num >> 5)) + num ^ num4 + array[num4 >> 11 & 3];
                num4 -= num3;
                num -= ((num2 << 4) ^ (num2 >> 5)) + num2 ^ num4 + array[num4 & 3];
            }
            for (int j = 0; j != 4; j = 1 + j)
            {
                array[j] = 0;
            }
            // The cast of num to uint before the OR stops sign extension: with num = -1 the low
            // word becomes 0xFFFFFFFF and the high 32 bits still come only from num2.
            ulong num5 = (ulong)num2 << 32;
            num5 |= (uint)num;
            return (long)num5;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long value)
        {
            if (System.Reflection.Assembly.GetCallingAssembly() != typeof(AntiTamper.Xtea).Assembly)
            {
                return;
            }
            if (!AntiTamper.CheckCaller())
            {
                return;
            }
            int[] array = new int[] { KeyPlaceholder, KeyPlaceholder, KeyPlaceholder, KeyPlaceholder };
            int num = ~unchecked(-~-(-~~-~1640531524));
            // The low 32 bits become num2 (stored in left) and the high 32 bits num3 (stored in
            // right), matching how Decrypt packs them back.
            int num2 = (int)value;
            int num3 = (int)(value >> 32);
            int num4 = 0;
            for (int i = 0; i != 32; i = 1 + i)
            {
                // Each round first updates the low half from the high half using key word num4 &
                // 3, adds num to the sum, then updates the high half using key word (num4 >> 11) &
                // 3.
                num2 += ((num3 << 4) ^ (num3 >> 5)) + num3 ^ num4 + array[num4 & 3];
                num4 += num;
                num3 += ((num2 << 4) ^ (num2 >> 5)) + num2 ^ num4 + array[num4 >> 11 & 3];
            }
            for (int j = 0; j != 4; j = 1 + j)
            {
                array[j] = 0;
            }
            left = num2;
            right = num3;
        }
    }
    private static class Mixer
    {
        /// <summary>
        /// Subtraction binds tighter than ^, so this is first ^ (second - constant); the method
        /// names do not describe the operators used.
        /// </summary>
        internal static int MixAnd(int first, int second)
        {
            return first ^ second - unchecked(-~-~-~-~~-~537454693);
        }
        internal static int MixSub(int first, int second)
        {
            // The result is (first - c1) ^ (second + c2), with both constants worked out inside
            // unchecked so they wrap instead of failing to compile.
            return unchecked(first - ~-(-~~-~-~-~574165706) ^ second + -~~-~-~-~-1737499795);
        }
        internal static int MixXor(int first, int second)
        {
            // The result is first ^ ((second - c) ^ (first - second)), so first enters twice and
            // second twice.
            return first ^ (second - unchecked(-~-~-~~-(-~~-535748998)) ^ first - second);
        }
    }
    private sealed class HashE
    {
        public HashE()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeE()
        {
            // The only Hash result built from tokens alone, which is why the chain of Compute
            // calls ends here.
            return Mixer.MixXor(
                AntiTamper.GetToken(typeof(AntiTamper.HashE)),
                Mixer.MixAnd(
                    AntiTamper.GetToken(typeof(AntiTamper.HashC)),
                    Mixer.MixSub(
                        AntiTamper.GetToken(typeof(AntiTamper.HashB)),
                        Mixer.MixXor(
                            AntiTamper.GetToken(typeof(AntiTamper.HashF)),
                            Mixer.MixAnd(
                                AntiTamper.GetToken(typeof(AntiTamper.HashA)),
                                AntiTamper.GetToken(typeof(AntiTamper.HashD))
                            )
                        )
                    )
                )
            );
        }
    }
    private sealed class HashF
    {
        public HashF()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeF()
        {
            // Calls ComputeB and XORs it with a constant before mixing, then combines that with
            // the XOR of the HashC and HashD tokens.
            return unchecked(
                Mixer.MixXor(
                    Mixer.MixAnd(
                        HashB.ComputeB() ^ -~-~-~~-~-527758445,
                        AntiTamper.GetToken(typeof(AntiTamper.HashE))
                    ),
                    Mixer.MixSub(
                        AntiTamper.GetToken(typeof(AntiTamper.HashC)) ^ AntiTamper.GetToken(typeof(AntiTamper.HashD)),
                        -~-~~-(-~~-~-1541390528)
                    )
                )
            );
        }
    }
}
