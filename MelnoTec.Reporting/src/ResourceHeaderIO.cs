/*
 * Reads and writes the 8-byte header at the start of a stream. ReadHeader validates the header
 * before building a ResourceHeader, and WriteHeader overwrites the first 8 bytes in place.
 */
using System;
using System.IO;

using MelnoTec.Common;

internal sealed class ResourceHeaderIO
{
    public ResourceHeaderIO()
    {
    }

    public static ResourceHeader ReadHeader(Stream stream, out ushort version)
    {
        version = 0;
        // The length check covers the whole stream, but the 8 bytes are read from the current
        // position.
        if (stream.Length < 8L)
        {
            return null;
        }
        byte[] headerBytes = new byte[8];
        if (stream.Read(headerBytes, 0, 8) < 8)
        {
            return null;
        }
        FileHeader fileHeader = default(FileHeader);
        FileHeader.Parse(ref fileHeader, headerBytes);
        if (!fileHeader.IsValid())
        {
            return null;
        }
        // The version is set before the range checks, so a caller sees the stored version even
        // when version 0 or a version above 2 is rejected.
        version = fileHeader.Version;
        if (fileHeader.Version < 1)
        {
            return null;
        }
        if (fileHeader.Version > 2)
        {
            return null;
        }
        if (fileHeader.Size != 8)
        {
            return null;
        }
        return ResourceHeader.FromBytes(headerBytes);
    }

    public static bool WriteHeader(Stream stream, ResourceHeader header)
    {
        byte[] headerBytes = new byte[8];
        header.WriteTo(headerBytes);
        // Seeking to the start overwrites any existing header, so the stream must support seeking
        // and writing. The method returns true whenever no exception is thrown.
        stream.Seek(0L, SeekOrigin.Begin);
        stream.Write(headerBytes, 0, 8);
        stream.Flush();
        return true;
    }
}
