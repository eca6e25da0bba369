/*
 * Wraps a FileHeader preset to a valid version 1, size 8 header, and loads it from or writes it to
 * an 8-byte buffer.
 */
using System;

internal sealed class ResourceHeader
{
    public FileHeader Header;

    public ResourceHeader()
    {
        Header.Signature = 1347570499u;
        Header.Size = 0x0008;
        Header.Version = 0x0001;
    }

    internal static ResourceHeader FromBytes(byte[] bytes)
    {
        ResourceHeader result = new ResourceHeader();
        // Parse zeroes every field first, so the constructor's defaults do not survive a buffer
        // shorter than 8 bytes.
        FileHeader.Parse(ref result.Header, bytes);
        return result;
    }

    internal void WriteTo(byte[] bytes)
    {
        // Bytes past the first 8 end up zero.
        for (int iList = 0; iList < bytes.Length; iList++)
            bytes[iList] = 0;

        FileHeader.Serialize(Header, bytes);
    }
}
