using System;
using System.IO;
using System.Security.Cryptography;

namespace MelnoTec.Common
{
    /// <summary>
    /// Read-only stream over file data that travels with its MD5 hash appended (16 bytes after
    /// the data). AddHash: reads give the data of the inner stream followed by its MD5 hash, which
    /// is computed while reading (for uploads). ReadHash: the inner stream holds data plus the
    /// hash; reads give the data only, and Hash holds the received hash once the end is reached
    /// (for downloads).
    /// </summary>
    internal class HashAppendStream : Stream
    {
        private const int HashLength = 16;

        private readonly HashAppendStreamMode m_mode;
        private readonly Stream m_stream;
        private readonly MD5 m_md5;
        // AddHash: the hash bytes still to be handed out; ReadHash: the last bytes held back.
        private byte[] m_tail;
        private int m_tailPos;
        private int m_tailLen;
        private bool m_innerDone;
        private long m_position;

        public HashAppendStream(HashAppendStreamMode mode, Stream stream)
        {
            m_mode = mode;
            m_stream = stream;
            if (mode == HashAppendStreamMode.AddHash)
                m_md5 = MD5.Create();
            else
                m_tail = new byte[HashLength];
        }

        /// <summary>
        /// AddHash: the MD5 hash of the data, once all of it has been read. ReadHash: the hash
        /// received behind the data, once the end was reached; null before.
        /// </summary>
        public byte[] Hash { get; private set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return 0;
            int read = m_mode == HashAppendStreamMode.AddHash ? ReadAdd(buffer, offset, count) : ReadStrip(buffer, offset, count);
            m_position += read;
            return read;
        }

        private int ReadAdd(byte[] buffer, int offset, int count)
        {
            if (!m_innerDone)
            {
                int read = m_stream.Read(buffer, offset, count);
                if (read > 0)
                {
                    m_md5.TransformBlock(buffer, offset, read, null, 0);
                    return read;
                }
                m_innerDone = true;
                m_md5.TransformFinalBlock(new byte[0], 0, 0);
                Hash = m_md5.Hash;
                m_tail = Hash;
                m_tailPos = 0;
                m_tailLen = Hash.Length;
            }
            int n = Math.Min(count, m_tailLen - m_tailPos);
            Array.Copy(m_tail, m_tailPos, buffer, offset, n);
            m_tailPos += n;
            return n;
        }

        private int ReadStrip(byte[] buffer, int offset, int count)
        {
            if (m_innerDone)
                return 0;
            // The held-back tail always keeps the last HashLength bytes seen; only what lies
            // before it is data.
            var chunk = new byte[count + HashLength];
            Array.Copy(m_tail, 0, chunk, 0, m_tailLen);
            int have = m_tailLen;
            while (have < chunk.Length)
            {
                int read = m_stream.Read(chunk, have, chunk.Length - have);
                if (read <= 0)
                {
                    m_innerDone = true;
                    break;
                }
                have += read;
                if (have > HashLength)
                    break;
            }
            if (m_innerDone && have < HashLength)
                throw new EndOfStreamException();
            int data = have - HashLength;
            Array.Copy(chunk, 0, buffer, offset, data);
            Array.Copy(chunk, data, m_tail, 0, HashLength);
            m_tailLen = HashLength;
            if (m_innerDone)
                Hash = (byte[])m_tail.Clone();
            return data;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => m_position;
            set => throw new NotSupportedException();
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_stream.Dispose();
                m_md5?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
