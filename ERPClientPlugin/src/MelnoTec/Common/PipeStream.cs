using System;
using System.Linq;

namespace MelnoTec.Common
{
    /// <summary>
    /// Implements a stream that is used for piping functionality. 
    /// The write thread of the pipe calls the write functions of this pipe, the read thread the read functions.
    /// The is an internal ring buffer which can basically be set to any size (at least some KB up to some MB or even GB).
    /// Notice that an alternative to using a PipeStream is usually a the MemoryStream with maybe disposing it from time to time.
    /// Then of course it would be better to call the TOString function of the MemoryStream
    /// However its important to notice that the PipeStream blocks if a Write is called but the stream is not ready to write
    /// and blocks on Read() when the internal buffer is empty, so Read() must be called in an own thread.
    /// The Read function has two modes: The first mode is when ReturnParts is set to false. In this case, the read function is read until it has read the entire requested count bytes or it returns 0 when the pipe is closed meaning that no more data is available.
    /// The second mode is when ReturnParts is set to true. In thgis case, the Read() function blocks until any bytes are available. Then it returns this amount of bytes. 
    /// </summary>


    internal class PipeStream : System.IO.Stream
    {
        /// <summary>
        /// Read takes bytes from m_writePos and Write stores them at m_readPos. Both wrap to zero
        /// at m_bufferLength.
        /// </summary>
        private byte[] m_pipeBuffer;
        private int m_readPos = 0;
        private int m_writePos = 0;
        /// <summary>
        /// When both positions are equal, this flag separates a full buffer (true, set by Write)
        /// from an empty one (false, cleared by every Read).
        /// </summary>
        private bool m_emptyFlag = false;
        /// <summary>
        /// The default is 32 MiB, or 33,554,432 bytes. The buffer is never resized later.
        /// </summary>
        private int m_bufferLength = 1024 * 1024 * 32;
        private bool m_closedFlag = false;
        private bool m_waitForFullReadBuffer = false;
        /// <summary>
        /// Signalled whenever a Read frees space or the pipe closes. A Write that finds no room
        /// blocks on it.
        /// </summary>
        private System.Threading.AutoResetEvent m_WaitForWritingEvent = new System.Threading.AutoResetEvent(false);
        private bool m_returnParts = false;
        /// <summary>
        /// Running total of bytes returned by Read, which Seek reports.
        /// </summary>
        private long m_oldPosition = 0;

        public PipeStream()
        {
            m_pipeBuffer = new byte[m_bufferLength];
            m_readPos = 0;
            m_writePos = 0;
        }

        public PipeStream(int bufferLength)
        {
            m_bufferLength = bufferLength;
            m_pipeBuffer = new byte[m_bufferLength];
            m_readPos = 0;
            m_writePos = 0;
        }

        public int BufferLength => m_bufferLength;

        public bool WaitForFullReadBuffer
        {
            get { return m_waitForFullReadBuffer; }
            set
            {
                this.m_waitForFullReadBuffer = value;
                if (!m_waitForFullReadBuffer)
                {
                    // Monitor.Pulse must run while holding the lock. Clearing the flag wakes a
                    // Read blocked on an empty buffer, so it can return partial data when
                    // ReturnParts is set.
                    lock (m_pipeBuffer)
                    {
                        System.Threading.Monitor.Pulse(m_pipeBuffer);
                    }
                }
            }
        }

        public void Dispose()
        {
            m_pipeBuffer = null;
        }

        public bool ReturnParts { get => m_returnParts; set => m_returnParts = value; }

        public override void Close()
        {
            lock (m_pipeBuffer)
            {
                // Wakes both sides. A blocked Read then returns what it has (0 if nothing), and a
                // blocked Write throws EndOfStreamException.
                m_closedFlag = true;
                System.Threading.Monitor.Pulse(m_pipeBuffer);
                m_WaitForWritingEvent.Set();
            }
        }
        public override void Flush()
        {
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            // The position never moves. Every origin and offset yields the number of bytes read so
            // far.
            if (origin == System.IO.SeekOrigin.Begin && offset == m_oldPosition)
                return m_oldPosition;

            if (origin == System.IO.SeekOrigin.Current)
                return m_oldPosition;


            return m_oldPosition;
        }

        public override void SetLength(long value)
        {
            throw new Exception("No Seek Implemented in the Pipe-Stream");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {

            // A null buffer or a zero count returns 0, the same value a closed, drained pipe
            // gives.
            if (buffer == null) return 0;
            if (count == 0) return 0;
            int totalRead = 0;

            while (count > 0)
            {
                lock (m_pipeBuffer)
                {
                    // bufferCount is the contiguous readable run, ending at the buffer end or at
                    // the write position. Example: with length 10, m_writePos 7 and m_readPos 3, 3
                    // bytes are read now and the other 3 after the wrap.
                    int bufferCount = 0;
                    if (m_writePos == m_readPos)
                    {
                        bufferCount = m_emptyFlag == true ? m_pipeBuffer.Length - m_writePos : 0;
                    }
                    else if (m_writePos > m_readPos)
                    {
                        bufferCount = m_pipeBuffer.Length - m_writePos;
                    }
                    else
                    {
                        bufferCount = m_readPos - m_writePos;
                    }
                    bufferCount = Math.Min(bufferCount, count);

                    if (bufferCount <= 0)
                    {
                        // After Close the remaining bytes are still drained. Only an empty, closed
                        // pipe returns early, possibly with 0.
                        if (m_closedFlag == true)
                            return totalRead;

                        // Keeps waiting while nothing was read yet, while a full count is required
                        // (ReturnParts false), or while WaitForFullReadBuffer is set. Otherwise it
                        // returns the bytes already gathered.
                        if ((totalRead == 0) || ((totalRead > 0) && ReturnParts == false) || WaitForFullReadBuffer == true)
                        {
                            // Wakes a writer blocked on a full buffer before this reader sleeps,
                            // so the two sides do not wait on each other.
                            this.m_WaitForWritingEvent.Set();
                            System.Threading.Monitor.Wait(m_pipeBuffer);
                        }
                        else
                        {
                            if (ReturnParts == true && totalRead > 0)
                                break;   // exit the while loop here since there is some data but no more buffer data available!
                        }
                    }
                    else
                    {
                        Array.Copy(m_pipeBuffer, m_writePos, buffer, offset, bufferCount);

                        offset += bufferCount;
                        count -= bufferCount;
                        m_writePos += bufferCount;
                        m_emptyFlag = false;
                        totalRead += bufferCount;
                        if (m_writePos >= m_bufferLength)
                        {
                            m_writePos = 0;
                        }
                        System.Threading.Monitor.Pulse(m_pipeBuffer);
                        this.m_WaitForWritingEvent.Set();
                    }
                }
            }//end while

            m_oldPosition += totalRead;

            return totalRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A null buffer or a zero count writes nothing.
            if (buffer == null) return;
            if (count == 0) return;

            while (count > 0)
            {
                int bufferCount = 0;
                lock (m_pipeBuffer)
                {
                    int freeLength = m_bufferLength - (int)Length;
                    // Free contiguous run from the write position to the buffer end or to the read
                    // position. Equal positions mean empty unless m_emptyFlag marks the buffer as
                    // full.
                    if (m_writePos == m_readPos)
                    {
                        bufferCount = m_emptyFlag == true ? 0 : m_pipeBuffer.Length - m_readPos;
                    }
                    else if (m_writePos > m_readPos)
                    {
                        bufferCount = m_writePos - m_readPos;
                    }
                    else
                    {
                        bufferCount = m_pipeBuffer.Length - m_readPos;
                    }
                    bufferCount = Math.Min(bufferCount, count);
                }

                if (bufferCount <= 0)
                {
                    // Waits outside the lock, so Read can take it and free space.
                    m_WaitForWritingEvent.WaitOne();
                    if (m_closedFlag == true)
                        throw new System.IO.EndOfStreamException();
                }
                else
                {
                    lock (m_pipeBuffer)
                    {
                        Array.Copy(buffer, offset, m_pipeBuffer, m_readPos, bufferCount);

                        offset += bufferCount;
                        count -= bufferCount;
                        m_readPos += bufferCount;

                        if (m_readPos >= m_bufferLength)
                        {
                            m_readPos = 0;
                        }

                        // Catching up with the read position means the buffer is now full. The
                        // flag keeps that from reading as empty.
                        if (m_readPos == m_writePos)
                        {
                            m_emptyFlag = true;
                        }

                        // Wakes a Read waiting for data.
                        System.Threading.Monitor.Pulse(m_pipeBuffer);
                    }
                }

            }//end while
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

        public override long Length
        {
            get
            {
                // Number of buffered bytes. For length 10 with m_writePos 7 and m_readPos 3, that
                // is 10 - (7 - 3) = 6.
                if (m_writePos == m_readPos)
                {
                    return m_emptyFlag == true ? m_pipeBuffer.Length : 0;
                }
                else if (m_writePos > m_readPos)
                {
                    return m_pipeBuffer.Length - (m_writePos - m_readPos);
                }
                else
                {
                    return m_readPos - m_writePos;
                }

            }
        }

        public override long Position
        {
            get
            {
                // Always 0, unlike Seek, which reports bytes read.
                return 0;
            }
            set
            {
                throw new Exception("No Seek Implemented in the Pipe-Stream");
            }
        }
    }
}
