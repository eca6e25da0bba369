/*
 * A fixed-size byte ring buffer exposed as a Stream, so one thread can write bytes and another can
 * read them, each blocking when it has to. readPosition and writePosition index into ringBuffer,
 * and isFull tells a full buffer from an empty one when the two are equal. A reader with nothing
 * to read waits on sync, and a writer pulses sync after each copy. A writer with no free space
 * waits on dataEvent, which the reader sets after consuming bytes and before it waits. Close sets
 * closed and wakes both sides.
 */
using System;

using System.Threading;

internal sealed class CircularBufferStream : System.IO.Stream
{
    private byte[] ringBuffer;

    // The lock stays when ReleaseBuffer drops the buffer, so Close still works after it.
    private readonly object sync = new object();

    private int readPosition;

    private int writePosition;

    private bool paused;

    private bool closed;

    /// <summary>
    /// Only meaningful when readPosition equals writePosition: true means every byte is unread,
    /// false means nothing is.
    /// </summary>
    private bool isFull;

    private bool allowPartial;

    private long position;

    /// <summary>
    /// Default size is 32 MiB (32 × 1024 × 1024 bytes).
    /// </summary>
    private int capacity = 33554432;

    /// <summary>
    /// Set by Read after it consumes bytes or before it waits, and by Close; Write waits on it when
    /// there is no free space.
    /// </summary>
    private AutoResetEvent dataEvent = new AutoResetEvent(initialState: false);

    public CircularBufferStream()
    {
        ringBuffer = new byte[capacity];
        readPosition = 0;
        writePosition = 0;
    }

    /// <summary>
    /// bufferSize becomes both capacity and the array length; wrap-around checks use capacity while
    /// chunk sizes use ringBuffer.Length, so the two stay equal.
    /// </summary>
    public CircularBufferStream(int bufferSize)
    {
        capacity = bufferSize;
        ringBuffer = new byte[capacity];
        readPosition = 0;
        writePosition = 0;
    }

    public int GetCapacity()
    {
        return capacity;
    }

    public bool IsPaused()
    {
        return paused;
    }

    /// <summary>
    /// Unpausing pulses sync so a reader held in Read by the pause flag re-checks for data.
    /// </summary>
    public void SetPaused(bool pause)
    {
        paused = pause;
        if (!paused)
        {
            lock (sync)
            {
                Monitor.Pulse(sync);
            }
        }
    }

    /// <summary>
    /// Read, Write and Length all index ringBuffer, so after this only Close can still be called.
    /// </summary>
    public void ReleaseBuffer()
    {
        ringBuffer = null;
    }

    public bool GetAllowPartial()
    {
        return allowPartial;
    }

    public void SetAllowPartial(bool allow)
    {
        allowPartial = allow;
    }

    /// <summary>
    /// A waiting reader wakes and returns what it has read so far; a writer waiting for space
    /// wakes, sees closed and throws EndOfStreamException.
    /// </summary>
    public override void Close()
    {
        lock (sync)
        {
            closed = true;
            Monitor.Pulse(sync);
            dataEvent.Set();
        }
    }

    public override void Flush()
    {
    }

    /// <summary>
    /// Never moves: every origin and offset just return the count of bytes read so far.
    /// </summary>
    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
        if (origin == System.IO.SeekOrigin.Begin && offset == position)
        {
            return position;
        }

        if (origin == System.IO.SeekOrigin.Current)
        {
            return position;
        }

        return position;
    }

    public override void SetLength(long value)
    {
        throw new Exception(StringDecryptor.Decode(-301595575));
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (buffer == null)
        {
            return 0;
        }

        if (count == 0)
        {
            return 0;
        }

        int totalRead = 0;
        while (count > 0)
        {
            int chunk = 0;
            lock (sync)
            {
                // Readable bytes up to the array end or up to writePosition, whichever comes
                // first. Example: capacity 8, readPosition 6, writePosition 2 gives 8 - 6 = 2; the
                // next pass starts at 0 and reads 2 more.
                chunk = ((readPosition != writePosition) ? ((readPosition > writePosition) ? (ringBuffer.Length - readPosition) : (writePosition - readPosition)) : (isFull ? (ringBuffer.Length - readPosition) : 0));
                chunk = Math.Min(chunk, count);
                if (chunk <= 0)
                {
                    if (closed)
                    {
                        return totalRead;
                    }

                    // Waits when nothing has been read yet, when the request is not yet filled and
                    // partial reads are off, or when paused. Setting dataEvent first lets a writer
                    // blocked on space re-check; Monitor.Wait releases sync until a pulse.
                    if (totalRead == 0 || (totalRead > 0 && !GetAllowPartial()) || paused)
                    {
                        dataEvent.Set();
                        Monitor.Wait(sync);
                        continue;
                    }

                    // Partial reads allowed and some bytes already copied: return them instead of
                    // waiting.
                    break;
                }

                Array.Copy(ringBuffer, readPosition, buffer, offset, chunk);
                offset += chunk;
                count -= chunk;
                readPosition += chunk;
                isFull = false;
                totalRead += chunk;
                if (readPosition >= capacity)
                {
                    readPosition = 0;
                }

                // Consuming bytes frees space, so dataEvent wakes a writer blocked for room.
                Monitor.Pulse(sync);
                dataEvent.Set();
            }
        }

        // Position stays 0, but Seek returns this running total.
        position += totalRead;
        return totalRead;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (buffer == null)
        {
            return;
        }

        while (true)
        {
            if (count > 0)
            {
                int chunk = capacity - (int)Length;
                // Free space up to the array end or up to readPosition. Example: capacity 8,
                // readPosition 2, writePosition 6 gives 8 - 6 = 2; after wrapping to 0 the next
                // pass gets 2 - 0 = 2, and equal positions with isFull set give 0.
                if (readPosition == writePosition)
                {
                    chunk = ((!isFull) ? (ringBuffer.Length - writePosition) : 0);
                }
                else if (readPosition > writePosition)
                {
                    chunk = readPosition - writePosition;
                }
                else
                {
                    chunk = ringBuffer.Length - writePosition;
                }

                chunk = Math.Min(chunk, count);
                // Waits until Read frees space or Close is called; a close exits the loop and
                // reaches the EndOfStreamException.
                if (chunk <= 0)
                {
                    dataEvent.WaitOne();
                    if (closed)
                    {
                        break;
                    }

                    continue;
                }

                lock (sync)
                {
                    closed = false;
                    Array.Copy(buffer, offset, ringBuffer, writePosition, chunk);
                    offset += chunk;
                    count -= chunk;
                    writePosition += chunk;
                    if (writePosition >= capacity)
                    {
                        writePosition = 0;
                    }

                    // Meeting the read index after a write means the buffer is exactly full, not
                    // empty, so Length and Read must see isFull.
                    if (writePosition == readPosition)
                    {
                        isFull = true;
                    }

                    // Wakes a reader waiting in Read for data.
                    Monitor.Pulse(sync);
                    continue;
                }
            }

            // Reached only once all count bytes have been copied.
            return;
        }

        throw new System.IO.EndOfStreamException();
    }

    public override bool CanRead
    {
        get
        {
            return true;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return false;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Unread bytes in the buffer. Example: length 8, readPosition 6, writePosition 2 gives 8 - (6
    /// - 2) = 4.
    /// </summary>
    public override long Length
    {
        get
        {
            if (readPosition == writePosition)
            {
                return isFull ? ringBuffer.Length : 0;
            }

            if (readPosition > writePosition)
            {
                return ringBuffer.Length - (readPosition - writePosition);
            }

            return writePosition - readPosition;
        }
    }

    public override long Position
    {
        get
        {
            return 0L;
        }
        set
        {
            throw new Exception(StringDecryptor.Decode(-301595575));
        }
    }
}
