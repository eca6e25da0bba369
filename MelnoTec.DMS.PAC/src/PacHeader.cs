using System;
using System.Linq;

/// <summary>
/// Signatur der PAC-Datei.
/// </summary>
internal struct PacHeader
{
	/// <summary>
	/// PAC Signatur. ("PACX")
	/// </summary>
	public uint Magic;

	/// <summary>
	/// Formatversion
	/// </summary>
	public ushort FormatVersion;

	/// <summary>
	/// Blockgröße (0x0800).
	/// </summary>
	public ushort BlockSize;

	/// <summary>
	/// Überprüft die Signatur.
	/// </summary>
	/// <returns>TRUE wenn die Signatur gültig ist, andernfalls FALSE.</returns>
	public bool IsValid()
	{
		// Only the magic number is checked here; callers check format version and block size
		// separately.
		return Magic == 0x58434150;
	}

	/// <summary>
	/// Liest die Signatur aus dem gegebenen Puffer.
	/// </summary>
	/// <param name="sig">Zu befüllende Signatur.</param>
	/// <param name="data">Quellpuffer.</param>
	internal static void ReadFrom(ref PacHeader sig, byte[] data)
	{
		sig.Magic = 0;
		sig.BlockSize = 0;
		sig.FormatVersion = 0;

		// Buffers shorter than 8 bytes leave all fields zero, which IsValid rejects.
		if(data.Length < 8)
		{
			return;
		}

		if(BitConverter.IsLittleEndian)
		{
			sig.Magic = BitConverter.ToUInt32(data, 0);
			sig.FormatVersion = BitConverter.ToUInt16(data, 4);
			sig.BlockSize = BitConverter.ToUInt16(data, 6);
		}
		else
		{
			sig.Magic = BitConverter.ToUInt32(data.Take(4).Reverse().ToArray(), 0);
			sig.FormatVersion = BitConverter.ToUInt16(data.Skip(4).Take(2).Reverse().ToArray(), 0);
			sig.BlockSize = BitConverter.ToUInt16(data.Skip(6).Take(2).Reverse().ToArray(), 0);
		}
	}

	/// <summary>
	/// Schreibt die Signatur in den gegebenen Puffer.
	/// </summary>
	/// <param name="sig">Zu schreibende Signatur.</param>
	/// <param name="data">Zielpuffer.</param>
	internal static void WriteTo(PacHeader sig, byte[] data)
	{
		if(BitConverter.IsLittleEndian)
		{
			Array.Copy(BitConverter.GetBytes(sig.Magic), 0, data, 0, 4);
			Array.Copy(BitConverter.GetBytes(sig.FormatVersion), 0, data, 4, 2);
			Array.Copy(BitConverter.GetBytes(sig.BlockSize), 0, data, 6, 2);
		}
		else
		{
			Array.Copy(BitConverter.GetBytes(sig.Magic).Reverse().ToArray(), 0, data, 0, 4);
			Array.Copy(BitConverter.GetBytes(sig.FormatVersion).Reverse().ToArray(), 0, data, 4, 2);
			Array.Copy(BitConverter.GetBytes(sig.BlockSize).Reverse().ToArray(), 0, data, 6, 2);
		}
	}
}
