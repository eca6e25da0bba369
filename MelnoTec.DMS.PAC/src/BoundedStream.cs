using System;
using System.IO;

/// <summary>
/// Stream, der den Zugriff auf eine begrenzte Anzahl Bytes ab der aktuellen Position des zugrunde liegenden Streams beschränkt.
/// </summary>
internal sealed class BoundedStream : Stream
{
	private Stream baseStream;

	private long remaining;

	private long limit;

	private long start;

	public BoundedStream(Stream baseStream, long limit)
	{
		this.baseStream = baseStream;
		// Positions are relative to where the base stream stood when this was constructed.
		this.start = baseStream.Position;
		this.remaining = limit;
		this.limit = limit;
	}

	public override bool CanSeek
	{
		get
		{
			return baseStream.CanSeek;
		}
	}

	public override bool CanRead
	{
		get
		{
			return baseStream.CanRead;
		}
	}

	public override bool CanWrite
	{
		get
		{
			return baseStream.CanWrite;
		}
	}

	public override long Length
	{
		get
		{
			// Compares the limit with what is left of the base stream after start.
			return Math.Min(limit, baseStream.Length - start);
		}
	}

	public override long Position
	{
		get
		{
			return baseStream.Position - start;
		}
		set
		{
			Seek(value, SeekOrigin.Begin);
		}
	}

	public override void Flush()
	{
		baseStream.Flush();
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		switch(origin)
		{
			case SeekOrigin.Begin:
				// Remaining tracks bytes left before the limit, so each seek adjusts it to match
				// the new position.
				remaining = limit - offset;
				return baseStream.Seek(start + offset, origin);
			case SeekOrigin.Current:
				remaining -= offset;
				return baseStream.Seek(offset, origin);
			case SeekOrigin.End:
				remaining = -offset;
				// Offsets from End count from start plus limit, so negative ones go backwards; for
				// limit 100 and offset -10 this seeks to start+90.
				return baseStream.Seek(start + limit + offset, SeekOrigin.Begin);
			default:
				return baseStream.Seek(offset, origin);
		}
	}

	public override void SetLength(long value)
	{
		baseStream.SetLength(value);
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		int read;

		// Reads are cut at the limit, so a read at the limit returns 0 as if at end of stream.
		if(count > remaining)
		{
			read = baseStream.Read(buffer, offset, (int)remaining);
			remaining -= read;
			return read;
		}

		read = baseStream.Read(buffer, offset, count);
		remaining -= read;
		return read;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		if(count > remaining)
		{
			baseStream.Write(buffer, offset, (int)remaining);
			// Only the bytes up to the limit are written, so remaining ends at zero.
			remaining = 0;
			return;
		}

		baseStream.Write(buffer, offset, count);
		remaining -= count;
	}
}
