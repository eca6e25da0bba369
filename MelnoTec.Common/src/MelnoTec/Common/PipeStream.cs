/*
 * Passes bytes from writing threads to reading threads through a fixed-size ring buffer held in
 * memory. Read and Write both lock on the byte array, copy only the contiguous run between the two
 * positions in each pass, and loop until their count is met. A reader with nothing to take waits
 * on the array's monitor and is woken by Monitor.Pulse from Write, Close or the
 * WaitForFullReadBuffer setter. A writer with no room waits on the AutoResetEvent, which Read sets
 * after consuming data and before it waits. Close sets the closed flag and wakes both sides; Read
 * then returns what it has and Write throws EndOfStreamException.
 */
using System;
using System.IO;
using System.Threading;

namespace MelnoTec.Common
{
	/// <summary>
	/// Pipe stream implementation
	/// </summary>
	class PipeStream : Stream
	{
		/// <summary>
		/// Buffer
		/// </summary>
		Byte[] _buffer;
		/// <summary>
		/// Кольцевой буффер: На каком байте будем читать
		/// </summary>
		int _rbp;
		/// <summary>
		/// Кольцевой буффер: На каком байте будем писать
		/// </summary>
		int _wbp;
		/// <summary>
		/// Выставляется в true, когда буффер заполнен, но мы еще не начали читать
		/// </summary>
		Boolean _full;
		/// <summary>
		/// When true, Read keeps waiting after a partial read even with ReturnParts on, so it
		/// returns only once count bytes have arrived or the stream is closed.
		/// </summary>
		Boolean _waitForFullReadBuffer;
		/// <summary>
		/// Стрим закрыт
		/// </summary>
		Boolean _closed;
		/// <summary>
		/// Размер буфера
		/// </summary>
		int _bufferLength = 33554432; // 32 megabytes default
		/// <summary>
		/// Сигнал для писателя, ожидающего свободного места
		/// </summary>
		AutoResetEvent _pulseEvent = new AutoResetEvent(false);

		/// <summary>
		/// Создание стрима
		/// </summary>
		/// <param name="bufferLength">Новый размер буффера</param>
		public PipeStream(int bufferLength)
		{
			// The size is fixed for the life of the stream: positions wrap at this value, and
			// Read, Write and Length use it together with the array length.
			_bufferLength = bufferLength;

			_buffer = new Byte[_bufferLength];
			_rbp = 0;
			_wbp = 0;
		}

		/// <summary>
		/// Создание стрима
		/// </summary>
		public PipeStream()
		{
			_buffer = new Byte[_bufferLength];
			_rbp = 0;
			_wbp = 0;
		}

		/// <summary>
		/// Размер буффера
		/// </summary>
		public int BufferLength
		{
			get { return this._bufferLength; }
		}

		/// <summary>
		/// Turning it off pulses the buffer's monitor so a reader blocked in Read can recheck and,
		/// with ReturnParts on, return the part it already holds.
		/// </summary>
		public bool WaitForFullReadBuffer
		{
			get { return this._waitForFullReadBuffer; }
			set
			{
				this._waitForFullReadBuffer = value;
				if (!this._waitForFullReadBuffer)
				{
                    lock (_buffer)
                    {
                        Monitor.Pulse(_buffer);
                    }
				}
			}
		}

        /// <summary>
        /// Dispose stream
        /// </summary>
        public void Dispose()
        {
            _buffer = null;
        }

        bool _returnPartsMode = false;

        /// <summary>
        /// Если true, Read возвращает уже прочитанную часть, не дожидаясь полного объема
        /// </summary>
        public bool ReturnParts
        {
            get { return this._returnPartsMode; }
            set { this._returnPartsMode = value; }
        }

		/// <summary>
		/// Close stream
		/// </summary>
		public override void Close()
		{
			lock (this._buffer)
			{
				this._closed = true;
                Monitor.Pulse(this._buffer);
				this._pulseEvent.Set();
			}
		}

		#region implemented abstract members of System.IO.Stream

		public override void Flush()
		{

		}


		/// <summary>
		/// The position never moves: every call returns the running total of bytes Read has
		/// returned, whatever the offset and origin.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
            if (origin == SeekOrigin.Begin && offset == _lengthRead)
            {
                return _lengthRead;
            }
            else if (origin == SeekOrigin.Current)
            {
                return _lengthRead;
            }

            return _lengthRead;
		}

		/// <summary>
		/// Setting the length is not supported
		/// </summary>
		/// <param name="value">New length</param>
		public override void SetLength(long value)
		{
			throw new Exception("Parallels Secure Socket Layer stream is not able to return length");
		}

		/// <summary>
		/// Blocks until count bytes are copied, the stream is closed, or, with ReturnParts on and
		/// WaitForFullReadBuffer off, some bytes were read and the buffer runs empty. A null buffer
		/// or a zero count returns 0 at once.
		/// </summary>
		public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (buffer == default(Byte[])) return 0;
			if (count == 0) return 0;

			int totalRead = 0;

			while (count > 0)
			{
				Int32 availableToRead;

				lock (this._buffer)
				{
                    // Only the contiguous run is readable per pass. With an 8-byte buffer, rbp=6
                    // and wbp=2 give 2 bytes (indexes 6 and 7); rbp then wraps to 0 and the next
                    // pass takes 2 more. Equal positions mean empty unless _full is set.
                    if (this._rbp == this._wbp)
                    {
                        availableToRead = this._full ? this._buffer.Length - this._rbp : 0;
                    }
                    else if (this._rbp > this._wbp)
                    {
                        availableToRead = this._buffer.Length - this._rbp;
                    }
                    else
                    {
                        availableToRead = this._wbp - this._rbp;
                    }

                    availableToRead = Math.Min(availableToRead, count);


                    if (availableToRead <= 0)
                    {
                        // After a close with nothing left, the partial total is returned, or 0 if
                        // nothing was read, which Stream callers treat as end of stream.
                        if (_closed) return totalRead;

                        // Данных нет, нужно дождаться записи
                        if (totalRead == 0 || (totalRead > 0 && !this.ReturnParts) || this._waitForFullReadBuffer)
                        {
                            // The event is set before waiting so a writer blocked for space can
                            // fill the buffer; Monitor.Wait releases the lock until Write, Close
                            // or the property setter pulses.
                            this._pulseEvent.Set();
                            Monitor.Wait(this._buffer);
                            continue;
                        }
                        else if (this.ReturnParts && totalRead > 0) break;
                    }
                    else
                    {
                        System.Array.Copy(this._buffer, this._rbp, buffer, offset, availableToRead);
                        offset += availableToRead;
                        count -= availableToRead;
                        this._rbp += availableToRead;
                        this._full = false;

                        totalRead += availableToRead;

                        if (this._rbp >= this._bufferLength) this._rbp = 0;
                        // Wakes a thread waiting on the monitor, and the event set below releases
                        // a writer waiting for the space just freed.
                        Monitor.Pulse(this._buffer);

                        this._pulseEvent.Set();
                    }
				}
			}

            // Only the total actually returned is added to the count that Seek reports.
            this._lengthRead += totalRead;
			return totalRead;
		}

		/// <summary>
		/// Writes data into the ring buffer
		/// </summary>
		/// <param name="count">Number of bytes to write</param>
		/// <param name="buffer">Source data</param>
		/// <param name="offset">Offset in the source data</param>
		public override void Write(byte[] buffer, Int32 offset, Int32 count)
		{
			if (buffer == default(Byte[])) return;
			if (count == 0) return;
            while (count > 0)
            {
                Int32 availableToWrite;
                lock (this._buffer)
                {
                availableToWrite = this._bufferLength - (int)this.Length;

                // Only the contiguous free run is writable per pass: with 8 bytes, rbp=6 and wbp=2
                // allow 4 bytes (indexes 2 to 5). Equal positions free the whole tail from wbp, or
                // nothing if _full is set.
                if (this._rbp == this._wbp)
                {
                    availableToWrite = this._full ? 0 : this._buffer.Length - this._wbp;
                }
                else if (this._rbp > this._wbp)
                {
                    availableToWrite = this._rbp - this._wbp;
                }
                else
                {
                    availableToWrite = this._buffer.Length - this._wbp;
                }

                availableToWrite = Math.Min(availableToWrite, count);
                }

                // The lock was released above, so Read can take it, consume data and set the event
                // this writer waits on; the event keeps a Set made before WaitOne.
                if (availableToWrite <= 0)
                {
					_pulseEvent.WaitOne();
					// Once a close wakes the writer, the unwritten rest is abandoned with
					// EndOfStreamException.
					if (_closed) throw new EndOfStreamException();
                }
                else
                {
                    lock (this._buffer)
                    {

                        if (this._closed) throw new EndOfStreamException();

                        System.Array.Copy(buffer, offset, this._buffer, this._wbp, availableToWrite);
                        offset += availableToWrite;
                        count -= availableToWrite;
                        this._wbp += availableToWrite;

                        if (this._wbp >= this._bufferLength) this._wbp = 0;
                        // Equal positions after a write mean the writer caught up with the reader;
                        // _full tells this apart from an empty buffer and is cleared by Read.
                        if (this._wbp == this._rbp) this._full = true;

                        // Wakes a reader waiting in Read for data.
                        Monitor.Pulse(this._buffer);
                    }
                }
            }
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
        /// Прочитанный объем, нужен для Seek
        /// </summary>
        private long _lengthRead;

		/// <summary>
		/// Объем данных в буфере
		/// </summary>
		public override long Length
		{
			get
			{
				// Counts all buffered bytes, wrapped ones included: with 8 bytes, rbp=6 and wbp=2
				// give 8-(6-2)=4 (indexes 6, 7, 0, 1).
				if (this._rbp == this._wbp)
				{
					return this._full ? this._buffer.Length : 0;
				}
				else if (this._rbp > this._wbp)
				{
					return this._buffer.Length - (this._rbp - this._wbp);
				}
				else
				{
					return this._wbp - this._rbp;
				}
			}
		}

		/// <summary>
		/// Position always reads 0 and setting it throws; Seek reports the read total instead.
		/// </summary>
		public override long Position
		{
			get
			{
				return 0;
			}
			set
			{
				throw new Exception("Parallels Secure Socket Layer stream is not able to return length");
			}
		}
		#endregion
	}
}
