/*
 * Reads and writes the 2048-byte header block of a PAC stream. It accepts format versions 1 and 2
 * with a block size of 2048, and converts version 1 headers through FixedRecord.
 */
using System;
using System.IO;

internal sealed class HeaderCodec
{
    public HeaderCodec()
    {

    }

    public static PacRecord ReadHeader(Stream stream, out UInt16 version)
    {
        version = 0;

        // Mindestanzahl Bytes unterschritten?
        if (stream.Length < 2048) {
            return null;
        }

        byte[] buf = new byte[2048];
        // Reads from the stream's current position rather than from the start, whereas WriteHeader
        // always seeks to 0.
        stream.Read(buf, 0, 2048);

        PacHeader header = default(PacHeader);
        PacHeader.ReadFrom(ref header, buf);

        if (!header.IsValid()) {
            return null;
        }

        // version is set as soon as the header is valid, so a caller can see the version even when
        // it is rejected below.
        version = header.FormatVersion;

        if (header.FormatVersion < 1) {
            return null;
        }

        if (header.FormatVersion > 2) {
            return null;
        }

        if (header.BlockSize != 2048) {
            return null;
        }

        if (header.FormatVersion == 1) {
            return new PacRecord(FixedRecord.Deserialize(buf));
        }

        return new PacRecord(buf);
    }

    public static bool WriteHeader(Stream stream, PacRecord record)
    {
        byte[] buf = new byte[2048];

        record.WriteTo(buf);

        stream.Seek(0, SeekOrigin.Begin);
        stream.Write(buf, 0, 2048);

        // Flush(true) on a FileStream also flushes operating system buffers to disk.
        if (stream is FileStream) {
            (stream as FileStream).Flush(true);
        }
        else {
            stream.Flush();
        }

        return true;
    }
}
