/*
 * Computes a 64-bit activation value from this assembly's identity and the metadata tokens of its
 * own nested types, and keeps it in encrypted form between calls. GetActivationKey refuses callers
 * from other assemblies and call chains that fail CheckCallChain, then decrypts the stored value.
 * A result of 0 means nothing is stored yet, so it hashes the public key token, the assembly name
 * and mixed type tokens, XORs the hash with a constant and encrypts the result back into the
 * shared TeaCipher. The nested seed classes combine only metadata tokens and constants through
 * MixOps, so their output is fixed for a given build.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class LicenseKeyProvider
{
	/// <summary>
	/// Single cipher instance holding the stored value; it is also the lock object that serialises
	/// computing and storing that value.
	/// </summary>
	private static TeaCipher tea = new TeaCipher();

	[MethodImpl(MethodImplOptions.NoInlining)]
	[SuppressMessage("Sonar", "S3011:Reflection should not be used to increase accessibility of classes, methods, or fields", Justification = "Security feature to protect against obfuscation.")]
	internal static long GetActivationKey()
	{
		// Any caller outside this assembly gets 0.
		if (Assembly.GetCallingAssembly() != typeof(LicenseKeyProvider).Assembly)
		{
			return 0;
		}
		if (CheckTokens() == false)
		{
			return 0;
		}

		lock (tea)
		{
			// The constructor stores an encrypted 0, so 0 here means the value has not been
			// computed yet.
			long validation = tea.Decrypt();
			if (validation == 0)
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				System.Collections.Generic.List<byte> aBytes = new System.Collections.Generic.List<byte>();

				System.Reflection.AssemblyName name;
				try
				{
					name = assembly.GetName();
				}
				catch 
				{
					name = new AssemblyName(assembly.FullName);
				}
				byte[] key = name.GetPublicKeyToken();
				// An unsigned assembly gives an empty token, which is treated the same as none.
				if (key != null && key.Length == 0) key = null;
				if (key != null) aBytes.AddRange(key);

				aBytes.AddRange(System.Text.Encoding.Unicode.GetBytes(name.Name));

				int skelToken = GetToken(typeof(LicenseKeyProvider));
				// Starts the seed chain: Tertiary calls Quaternary, which calls Senary, which
				// calls Primary and Quinary, and these end in Secondary, so the recursion always
				// terminates.
				int aToken = TertiarySeed.GetTertiarySeed();

				// Interleaves bytes of the two ints: skelToken's bytes 3, 0, 1 and 2 alternate
				// with aToken's bytes 1, 3, 2 and 0.
				aBytes.Add((byte)(skelToken >> 24));
				aBytes.Add((byte)(aToken >> 8));
				aBytes.Add((byte)skelToken);

				aBytes.Add((byte)(aToken >> 24));
				aBytes.Add((byte)(skelToken >> 8));
				aBytes.Add((byte)(aToken >> 16));

				aBytes.Add((byte)(skelToken >> 16));
				aBytes.Add((byte)aToken);

				int keyLength = aBytes.Count;
				ulong oaat = 0;

				// Mixes each byte into a 64-bit accumulator with wrap-around addition, shifts and
				// XORs, then clears the byte from the list.
				for (int i = 0; i != keyLength; i++)
				{
					oaat += aBytes[i];
					oaat += (oaat << 20);
					oaat ^= (oaat >> 12);
					aBytes[i] = 0;
				}
				// Final shift-and-mix steps over the whole accumulator.
				oaat += (oaat << 6);
				oaat ^= (oaat >> 22);
				oaat += (oaat << 30);
				validation = (long)oaat;

				validation ^= 6118928045536510102L;

				tea.Encrypt(validation);
			}
			return validation;
		}
	}

	/// <summary>
	/// Passes exactly when CheckCallChain passes.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool CheckTokens()
	{
		if (CheckCallChain() == false)
		{
			return false;
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool CheckCallChain()
	{
		// Frame 0 is this method, 1 is CheckTokens and 2 is the method that called CheckTokens, so
		// frame 3 is that method's caller; the NoInlining attributes keep this numbering.
		System.Diagnostics.StackTrace stack = new System.Diagnostics.StackTrace();
		System.Diagnostics.StackFrame frame = stack.GetFrame(3);
		MethodBase entryMethode = frame == null ? null : frame.GetMethod();
		Type entryType = entryMethode == null ? null : entryMethode.DeclaringType;

		// Rejects a frame 3 declared by RuntimeMethodHandle, a missing frame or method, and any
		// method from another assembly.
		if (entryType == typeof(RuntimeMethodHandle))
		{
			return false;
		}
		if (entryType == null)
		{
			return false;
		}

		if (entryType.Assembly != typeof(LicenseKeyProvider).Assembly)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Metadata tokens are fixed when the assembly is built, so every seed derived from them is
	/// stable for that build.
	/// </summary>
	private static int GetToken(Type aType)
	{
		return aType.MetadataToken;
	}

	private sealed class PrimarySeed
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetPrimarySeed()
		{
			return MixOps.MixThird(
				MixOps.MixFirst(QuinarySeed.GetQuinarySeed() ^ 527758446, GetToken(typeof(SecondarySeed))),
				MixOps.MixSecond(GetToken(typeof(TertiarySeed)) ^ GetToken(typeof(QuaternarySeed)), 1065796149));
		}
	}

	private sealed class SecondarySeed
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSecondarySeed()
		{
			return MixOps.MixThird(GetToken(typeof(SecondarySeed)),
				MixOps.MixFirst(GetToken(typeof(TertiarySeed)),
					MixOps.MixSecond(GetToken(typeof(QuinarySeed)),
						MixOps.MixThird(GetToken(typeof(PrimarySeed)),
							MixOps.MixFirst(GetToken(typeof(SenarySeed)), GetToken(typeof(QuaternarySeed)))))));
		}
	}

	private sealed class TertiarySeed
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetTertiarySeed()
		{
			return MixOps.MixThird(
				MixOps.MixSecond(GetToken(typeof(QuinarySeed)), MixOps.MixThird(GetToken(typeof(TertiarySeed)), GetToken(typeof(SenarySeed)))),
				QuaternarySeed.GetQuaternarySeed());
		}
	}

	/// <summary>
	/// Three unchecked int mixers; overflow wraps instead of throwing, whatever the project's
	/// overflow-checking setting.
	/// </summary>
	private static class MixOps
	{
		internal static int MixFirst(int a, int b)
		{
			return unchecked(a ^ (b + 730405561));
		}

		internal static int MixSecond(int a, int b)
		{
			return unchecked((a + 213053707) ^ (b + 1420029223));
		}

		internal static int MixThird(int a, int b)
		{
			return unchecked(a ^ ((b + 820371099) ^ (a - b)));
		}
	}

	private sealed class QuaternarySeed
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetQuaternarySeed()
		{
			return MixOps.MixFirst(GetToken(typeof(QuaternarySeed)),
				MixOps.MixThird(
					MixOps.MixSecond(GetToken(typeof(SenarySeed)), GetToken(typeof(TertiarySeed))),
					MixOps.MixThird(GetToken(typeof(PrimarySeed)) ^ -270303137, SenarySeed.GetSenarySeed())));
		}
	}

	/// <summary>
	/// Keeps one 64-bit value as two encrypted ints, using 32 rounds of a TEA-style routine with a
	/// fixed key.
	/// </summary>
	private sealed class TeaCipher
	{
		private int low;
		private int high;

		internal TeaCipher()
		{
			// Stores an encrypted 0 so that a fresh cipher decrypts to the "not yet computed"
			// marker.
			Encrypt(0);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long Decrypt()
		{
			// Callers outside this assembly, or those failing the call-chain check, get a fixed
			// non-zero number instead of the stored value.
			if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
			{
				return 2918384;
			}
			if (CheckTokens() == false)
			{
				return 2918384;
			}

			int[] key = new int[4];
			key[0] = 0x01010101;
			key[1] = 0x02020202;
			key[2] = 0x03030303;
			key[3] = 0x04040404;

			int v0 = low;
			int v1 = high;
			int delta = -1640531527;
			// Starts at delta times 32, the value sum reaches after Encrypt's 32 rounds in 32-bit
			// arithmetic, and undoes the rounds in reverse order.
			int sum = -957401312;
			unchecked
			{
				for (int round = 0; round != 32; round++)
				{
					// By C# precedence each step computes ((shifts) + v) ^ (sum + key word); the
					// key word is picked by bits 11 and 12 of sum for v1, and by bits 0 and 1 for
					// v0.
					v1 -= (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3];
					sum -= delta;
					v0 -= (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3];
				}
			}
			// Clears the local key copy after use.
			for (int i = 0; i != 4; i++)
			{
				key[i] = 0;
			}

			// v1 becomes the high 32 bits and v0 the low ones, matching how Encrypt split the
			// value.
			ulong result = unchecked((ulong)v1) << 32;
			result |= unchecked((uint)v0);
			return unchecked((long)result);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Encrypt(long value)
		{
			// On refusal the stored pair is left unchanged.
			if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
			{
				return;
			}
			if (CheckTokens() == false)
			{
				return;
			}

			int[] key = new int[4];
			key[0] = 0x01010101;
			key[1] = 0x02020202;
			key[2] = 0x03030303;
			key[3] = 0x04040404;

			int delta = -1640531527;
			// The low 32 bits go to v0 and the high 32 bits to v1.
			int v0 = unchecked((int)value);
			int v1 = unchecked((int)(value >> 32));
			int sum = 0;
			unchecked
			{
				for (int round = 0; round != 32; round++)
				{
					v0 += (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3];
					sum += delta;
					v1 += (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3];
				}
			}
			for (int i = 0; i != 4; i++)
			{
				key[i] = 0;
			}

			low = v0;
			high = v1;
		}
	}

	private sealed class QuinarySeed
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetQuinarySeed()
		{
			return MixOps.MixFirst(GetToken(typeof(PrimarySeed)),
				GetToken(typeof(SecondarySeed)) ^ MixOps.MixSecond(GetToken(typeof(QuinarySeed)),
					MixOps.MixThird(GetToken(typeof(QuaternarySeed)), SecondarySeed.GetSecondarySeed())));
		}
	}

	private sealed class SenarySeed
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSenarySeed()
		{
			return MixOps.MixSecond(
				MixOps.MixSecond(PrimarySeed.GetPrimarySeed(), MixOps.MixFirst(GetToken(typeof(SenarySeed)), QuinarySeed.GetQuinarySeed())),
				GetToken(typeof(QuaternarySeed)));
		}
	}
}
