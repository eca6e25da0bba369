/*
 * Holds an 8-byte header and converts it to and from a byte array: the signature in bytes 0-3, the
 * version in bytes 4-5 and the size in bytes 6-7. The fields are always stored little-endian, and
 * the big-endian branches reverse each field so the byte layout is the same on any host.
 */
using System;
using System.Linq;

internal struct FileHeader
{
    public uint Signature;
    public ushort Version;
    public ushort Size;
	
	public bool IsValid()
	{
	    // Only the signature is checked here; the version and size limits are enforced in
	    // ResourceHeaderIO.ReadHeader.
	    return Signature == 1347570499u;
	}

    internal static void Parse(ref FileHeader header, byte[] bytes)
    {
        // Fields are zeroed first, so input shorter than 8 bytes leaves a header that fails
        // IsValid.
        header.Signature = 0;
        header.Size = 0;
        header.Version = 0;

        if (bytes.Length < 8) return;

        // Little Endian ist on the most systems the default, but not on all
        if (BitConverter.IsLittleEndian)
        {
            header.Signature = BitConverter.ToUInt32(bytes, 0); // 4 bytes
            header.Version = BitConverter.ToUInt16(bytes, 4); // 2 bytes
            header.Size = BitConverter.ToUInt16(bytes, 6); // 2 bytes
        }
        else
        {
            header.Signature = BitConverter.ToUInt32(bytes.Take(4).Reverse().ToArray(), 0); // 4 bytes
            header.Version = BitConverter.ToUInt16(bytes.Skip(4).Take(2).Reverse().ToArray(), 0); // 2 bytes
            header.Size = BitConverter.ToUInt16(bytes.Skip(6).Take(2).Reverse().ToArray(), 0); // 2 bytes
        }
    }

    /// <summary>
    /// Writes only the first 8 bytes; the target array must hold at least that many, or Array.Copy
    /// throws.
    /// </summary>
    internal static void Serialize(FileHeader header, byte[] bytes)
    {
        if (BitConverter.IsLittleEndian)
        {
            Array.Copy(BitConverter.GetBytes(header.Signature), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(header.Version), 0, bytes, 4, 2);
            Array.Copy(BitConverter.GetBytes(header.Size), 0, bytes, 6, 2);
        }
        else
        {
            Array.Copy(BitConverter.GetBytes(header.Signature).Reverse().ToArray(), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(header.Version).Reverse().ToArray(), 0, bytes, 4, 2);
            Array.Copy(BitConverter.GetBytes(header.Size).Reverse().ToArray(), 0, bytes, 6, 2);
        }
    }
}
