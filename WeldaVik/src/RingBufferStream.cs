/*
 * A fixed-size circular byte buffer used as a stream between a writer thread and a reader thread.
 * Write copies into free space and waits on spaceAvailable when the buffer is full. Read copies
 * out contiguous runs and waits on the sync monitor when the buffer is empty; writes, reads, Close
 * and SetStopped(false) pulse that monitor. Close ends both sides: a waiting reader returns what
 * it has, and a writer throws EndOfStreamException.
 */
using System;
using System.IO;
using System.Threading;

sealed class RingBufferStream : Stream
{
    private byte[] buffer;
    // The lock stays when ReleaseBuffer drops the buffer, so Close still works after it.
    private readonly object sync = new object();
    private int readPos;
    private int writePos;
    /// <summary>
    /// Needed because equal positions mean either empty or full; Write sets it when writePos
    /// reaches readPos, and every read clears it.
    /// </summary>
    private bool isFull;
    /// <summary>
    /// While set, Read keeps waiting for data even after end of data is flagged; clearing it wakes
    /// a waiting reader.
    /// </summary>
    private bool stopped;
    private bool closed;
    /// <summary>
    /// Lets a Read that already holds some bytes return them instead of waiting to fill count.
    /// </summary>
    private bool endOfData;
    /// <summary>
    /// Total bytes read; returned only by Seek.
    /// </summary>
    private long position;
    /// <summary>
    /// Default capacity is 33,554,432 bytes (32 MiB).
    /// </summary>
    private int capacity = 33554432;
    /// <summary>
    /// Signalled when the reader takes data, finds the buffer empty, or the stream closes; Write
    /// waits on it when no space is free.
    /// </summary>
    private AutoResetEvent spaceAvailable = new AutoResetEvent(false);

    public RingBufferStream()
    {
        buffer = new byte[capacity];
        readPos = 0;
        writePos = 0;
    }

    public RingBufferStream(int capacity)
    {
        this.capacity = capacity;
        buffer = new byte[this.capacity];
        readPos = 0;
        writePos = 0;
    }

    public int Capacity()
    {
        return capacity;
    }

    public bool IsStopped()
    {
        return stopped;
    }

    public void SetStopped(bool value)
    {
        stopped = value;
        if (!stopped)
        {
            lock (sync)
            {
                Monitor.Pulse(sync);
            }
        }
    }

    public void ReleaseBuffer()
    {
        buffer = null;
    }

    public bool IsEndOfData()
    {
        return endOfData;
    }

    public void SetEndOfData(bool value)
    {
        endOfData = value;
    }

    public override void Close()
    {
        lock (sync)
        {
            closed = true;
            Monitor.Pulse(sync);
            spaceAvailable.Set();
        }
    }

    public override void Flush()
    {
    }

    /// <summary>
    /// Does not move; returns the number of bytes read so far.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin)
    {
        return position;
    }

    public override void SetLength(long value)
    {
        throw new Exception(StringTable.Get(-1086266251));
    }

    /// <summary>
    /// Copies up to count bytes, looping across the wrap point. With nothing available it returns
    /// what it has if closed, waits if nothing is read yet, end of data is unset or the stream is
    /// stopped, and otherwise returns the partial count. Example: count 100, 40 bytes buffered, end
    /// of data set, gives 40.
    /// </summary>
    public override int Read(byte[] data, int offset, int count)
    {
        if (data == null)
            return 0;
        if (count == 0)
            return 0;

        int total = 0;
        while (count > 0)
        {
            lock (sync)
            {
                int available;
                // Only the run up to the end of the array counts, so a wrapped read takes two
                // passes. Example: capacity 10, readPos 8, writePos 3 gives 2 now and 3 on the
                // next pass.
                if (readPos == writePos)
                    available = isFull ? buffer.Length - readPos : 0;
                else if (readPos > writePos)
                    available = buffer.Length - readPos;
                else
                    available = writePos - readPos;
                available = Math.Min(available, count);

                if (available <= 0)
                {
                    if (closed)
                        return total;

                    if (total == 0 || (total > 0 && !IsEndOfData()) || stopped)
                    {
                        // Wakes a writer that may be waiting for space before this thread sleeps
                        // on the monitor.
                        spaceAvailable.Set();
                        Monitor.Wait(sync);
                        continue;
                    }

                    if (IsEndOfData() && total > 0)
                        break;

                    continue;
                }

                Array.Copy(buffer, readPos, data, offset, available);
                offset += available;
                count -= available;
                readPos += available;
                isFull = false;
                total += available;
                // Wraps to the start once reading reaches the end of the array.
                if (readPos >= capacity)
                    readPos = 0;

                Monitor.Pulse(sync);
                spaceAvailable.Set();
            }
        }

        position += total;
        return total;
    }

    /// <summary>
    /// Blocks until all count bytes are copied in, splitting at the array end; throws
    /// EndOfStreamException if the stream closes while writing or waiting.
    /// </summary>
    public override void Write(byte[] data, int offset, int count)
    {
        if (data == null)
            return;
        if (count == 0)
            return;

        while (count > 0)
        {
            int free;
            // Free space runs up to readPos or to the array end, whichever comes first, so a
            // wrapping write takes two passes.
            if (readPos == writePos)
                free = isFull ? 0 : buffer.Length - writePos;
            else if (readPos > writePos)
                free = readPos - writePos;
            else
                free = buffer.Length - writePos;
            free = Math.Min(free, count);

            if (free <= 0)
            {
                // The auto-reset event lets one waiting write retry after the reader frees space
                // or Close is called.
                spaceAvailable.WaitOne();
                if (closed)
                    throw new EndOfStreamException();
            }
            else
            {
                lock (sync)
                {
                    if (closed)
                        throw new EndOfStreamException();
                    Array.Copy(data, offset, buffer, writePos, free);
                    offset += free;
                    count -= free;
                    writePos += free;
                    if (writePos >= capacity)
                        writePos = 0;
                    // Reaching readPos means the buffer is now full; without isFull this state
                    // would look empty.
                    if (writePos == readPos)
                        isFull = true;

                    Monitor.Pulse(sync);
                }
            }
        }
    }

    public override bool CanRead
    {
        get { return true; }
    }

    public override bool CanSeek
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get { return true; }
    }

    /// <summary>
    /// Bytes currently buffered. Example: capacity 10, readPos 7, writePos 2 gives 10 - 5 = 5.
    /// </summary>
    public override long Length
    {
        get
        {
            if (readPos == writePos)
                return isFull ? buffer.Length : 0;
            if (readPos > writePos)
                return buffer.Length - (readPos - writePos);
            return writePos - readPos;
        }
    }

    public override long Position
    {
        get { return 0L; }
        set { throw new Exception(StringTable.Get(-1086266251)); }
    }
}
