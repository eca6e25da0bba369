using System;
using System.IO;

namespace MelnoTec.Common
{
    /// <summary>
    /// Passes every call on to another stream and reports the number of bytes of each read
    /// through ReadCallback (used to show the progress of a copy or upload).
    /// </summary>
    internal class ProxyStream : Stream
    {
        private readonly Stream m_stream;

        public ProxyStream(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// Called after each read with the number of bytes read (not for the final 0).
        /// </summary>
        public Action<int> ReadCallback { get; set; }

        public override bool CanRead => m_stream.CanRead;
        public override bool CanSeek => m_stream.CanSeek;
        public override bool CanWrite => m_stream.CanWrite;
        public override long Length => m_stream.Length;

        public override long Position
        {
            get => m_stream.Position;
            set => m_stream.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = m_stream.Read(buffer, offset, count);
            if (read > 0)
                ReadCallback?.Invoke(read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count) => m_stream.Write(buffer, offset, count);
        public override void Flush() => m_stream.Flush();
        public override long Seek(long offset, SeekOrigin origin) => m_stream.Seek(offset, origin);
        public override void SetLength(long value) => m_stream.SetLength(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
