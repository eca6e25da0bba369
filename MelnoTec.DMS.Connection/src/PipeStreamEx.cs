using System;
using System.Runtime.ExceptionServices;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Implementiert ein '<see cref="MelnoTec.Common.PipeStream"/>' dass Ausnahmebehandlung unterstützt.
    /// </summary>
    internal class PipeStreamEx : Common.PipeStream
    {
        /// <summary>
        /// Die zu transportierende Ausnahme.
        /// </summary>
        private Exception m_exception;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public PipeStreamEx()
            : base()
        {
        }

        /// <summary>
        /// Konstruktor mit vorgegebener Buffergröße.
        /// </summary>
        /// <param name="bufferLength">Größe des Datenaustauschbuffers.</param>
        public PipeStreamEx(int bufferLength)
            : base(bufferLength)
        {
        }

        /// <summary>
        /// Merkt die zu transportierende Ausnahme vor und markiert das Ende des Datenstroms.
        /// </summary>
        /// <param name="ex">Die zu transportierende Ausnahme.</param>
        public void ThrowException(Exception ex)
        {
            // The exception is stored before closing so that a reader woken by the close already
            // sees it on its next read.
            this.m_exception = ex;
            this.Close();
        }
        /// <summary>
        /// Liest Daten aus dem Datenstrom und wirft gegebenenfalls die transportierte Ausnahme.
        /// </summary>
        /// <param name="buffer">Der zu füllende Buffer.</param>
        /// <param name="offset">Start innerhalb des Buffers.</param>
        /// <param name="count">Die Anzahl der zu lesenden Bytes.</param>
        /// <returns>Anzahl der gelesenen Bytes.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // The base read runs first, so bytes still buffered are drained before the stored
            // exception surfaces.
            int result = base.Read(buffer, offset, count);
            if (this.m_exception != null)
            {
                // An exception that was already thrown keeps its original stack trace through
                // ExceptionDispatchInfo; a fresh one is thrown as is.
                if (m_exception.StackTrace != null)
                    ExceptionDispatchInfo.Capture(m_exception).Throw();
                else
                    throw m_exception;
            }
            return result;
        }

    }
}
