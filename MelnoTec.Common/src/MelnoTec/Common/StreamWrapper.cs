using System;

using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace MelnoTec.Common
{
    /// <summary>
    /// Provides an implementation of an object that has an IStream COM interface. The object is implemented by
    /// using an instance of the Stream class. Note that it is not fully compliant.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class StreamWrapper : IStream
    {
        #region Constructors

        /// <summary>
        /// Block size
        /// </summary>
        public const int BlockSize = 512 * 1024; // 512Kb

        /// <summary>
        /// Initialize StreamWrapper instance with size
        /// </summary>
        /// <param name="stream">Base stream</param>
        /// <param name="size">Size of stream</param>
        public StreamWrapper(System.IO.Stream stream, long size)
            : this(stream)
        {
            // _size is used only by Stat. It stays 0 when the single-argument constructor is used.
            this._size = size;
        }


        #region Properties / Fields

        /// <summary>
        /// Size of stream
        /// </summary>
        private Int64 _size;

        /// <summary>
        /// Base stream
        /// </summary>
        private System.IO.Stream _stream;

        #endregion


        /// <summary>
        /// Initializes a new instance of the StreamWrapper class based on the specified stream.
        /// </summary>
        /// <param name="stream">The stream to use.</param>
        public StreamWrapper(System.IO.Stream stream)
        {
            if (stream == null) 
                throw new ArgumentNullException("stream",
                    "Stream should not be a NULL reference");

            this._stream = stream;
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        ~StreamWrapper()
        {
            // The wrapper owns the base stream. Finalization closes it, even if other code still
            // holds the stream. A wrapper whose constructor refused a null stream has none.
            this._stream?.Close();
        }
        #endregion

        #region IStream Members

        /// <summary>
        /// Не поддерживается
        /// </summary>
        /// <param name="ppstm">Всегда null</param>
        public void Clone(out IStream ppstm)
        {
            ppstm = null;
        }

        public void Commit(Int32 grfCommitFlags)
        {
        }

        /// <summary>
        /// Копирует данные в поточный стрим
        /// </summary>
        /// <param name="pstm">Поток, в который мы будем класть данные</param>
        /// <param name="cb">Размер загружаемых данных</param>
        /// <param name="pcbRead">Указатель в памяти, где хранится UINT64, который нам сообщает, сколько мы прочитали байт</param>
        /// <param name="pcbWritten">Указатель в памяти, где хранится UINT64, который нам сообщает, сколько мы записали байт</param>
        public void CopyTo(IStream pstm, Int64 cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            // The buffer never exceeds BlockSize. For example, cb of 100 gives a 100-byte buffer,
            // and cb of 2 MB is copied in four 512 KB passes.
            Byte[] buffer = new Byte[Math.Min(cb, BlockSize)];

            long totalRead = 0;
            long totalWritten = 0;
            int read = 0;
            // One 4-byte slot is reused for every Write call to the target and freed in finally.
            IntPtr cbw = Marshal.AllocHGlobal(4); // IStream.Write reports a ULONG - 4 bytes

            try
            {
                while (cb > 0)
                {
                    read = this._stream.Read(buffer, 0, (int)Math.Min(cb, BlockSize));

                    if (read == 0) break; // EOF

                    cb -= read;
                    totalRead += read;

                    // The slot is cleared before each call, so a target that reports nothing reads
                    // as 0 written and ends the copy.
                    Marshal.WriteInt32(cbw, 0);
                    pstm.Write(buffer, read, cbw);

                    int written = Marshal.ReadInt32(cbw);

                    totalWritten += written;
                    // A short write ends the copy, and the totals still report what moved.
                    if (written != read) break; //expected bytes NOT saved
                }
            }
            finally
            {
                Marshal.FreeHGlobal(cbw);
            }

            // Both totals are written as 64-bit values, and null pointers are skipped.
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt64(pcbRead, totalRead);
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt64(pcbWritten, totalWritten);
        }

        /// <summary>
        /// Не поддерживается
        /// </summary>
        public void LockRegion(long libOffset, Int64 cb, Int32 dwLockType)
        {
        }

        /// <summary>
        /// Считывает данные
        /// </summary>
        /// <param name="pv">Объект, куда мы складываем считанные из стрима данные</param>
        /// <param name="cb">Размер считываемых данных</param>
        /// <param name="pcbRead">Указатель, куда записывается число прочитанных байт</param>
        public void Read(Byte[] pv, Int32 cb, IntPtr pcbRead)
        {
            // The count is written to pcbRead when it is not null, and pv is always filled from
            // index 0.
            int read = this._stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.WriteInt32(pcbRead, read);
        }

        /// <summary>
        /// Перемещение в стриме
        /// </summary>
        /// <param name="dlibMove">Смещение</param>
        /// <param name="dwOrigin">Точка отсчета</param>
        /// <param name="plibNewPosition">Указатель, куда записывается новая позиция</param>
        public void Seek(Int64 dlibMove, Int32 dwOrigin, IntPtr plibNewPosition)
        {
            // The cast relies on the COM seek origins SET, CUR and END having the same values 0, 1
            // and 2 as SeekOrigin. The new position is written as 64 bits.
            long position = this._stream.Seek(dlibMove, (System.IO.SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.WriteInt64(plibNewPosition, position);
        }

        /// <summary>
        /// Не поддерживается
        /// </summary>
        public void Revert()
        {
        }

        /// <summary>
        /// Не поддерживается
        /// </summary>
        /// <param name="libNewSize">Новый размер</param>
        public void SetSize(Int64 libNewSize)
        {
        }

        /// <summary>
        /// Only the type and the size given at construction are filled in, not the base stream's
        /// length.
        /// </summary>
        public void Stat(out STATSTG pstatstg, Int32 grfStatFlag)
        {
            pstatstg = new STATSTG()
            {
                type = 2, // STGTY_STREAM (the framework names no STGTY enum)
                cbSize = this._size
            };
        }


        public void UnlockRegion(long libOffset, Int64 cb, Int32 dwLockType)
        {
        }

        /// <summary>
        /// Метод записи в стрим
        /// </summary>
        /// <param name="pv">Данные для записи</param>
        /// <param name="cb">Размер записываемых данных</param>
        /// <param name="pcbWritten">Указатель, куда записывается число записанных байт</param>
        public void Write(Byte[] pv, Int32 cb, IntPtr pcbWritten)
        {
            this._stream.Write(pv, 0, cb);

            if (pcbWritten != IntPtr.Zero)
            {
                // cb is reported as written because Stream.Write either takes the whole count or
                // throws.
                System.Runtime.InteropServices.Marshal.WriteInt32(pcbWritten, cb);
            }
        }
        #endregion
    }
}
