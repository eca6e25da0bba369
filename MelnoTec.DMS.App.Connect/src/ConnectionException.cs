/*
 * Exception carrying an error type and a 64-bit code, built either directly or from a lower-level
 * DMSException whose type and code are packed into one value.
 */
using System;
using MelnoTec.DMS.Connection;

namespace MelnoTec.DMS.App.Connect
{
    public class ConnectionException : Exception
    {
        private long errorCode;
        private ExceptionErrorType errorType;

        public ConnectionException(ExceptionErrorType type, long code, string message, Exception innerException = null)
            : base(message, innerException)
        {
            this.errorType = type;
            this.errorCode = code;
        }

        internal ConnectionException(DMSException ex)
            : base(ex.Message, ex)
        {
            this.errorType = TypeConversions.ToAppAPI(ex.Type);
            // Packs the type into the upper 32 bits and the code into the lower ones: a type value
            // of 2 with code 5 gives (2 << 32) | 5 = 8589934597.
            this.errorCode = ((long)ex.Type << 32) | (long)ex.Code;
        }

        internal ConnectionException(ExceptionErrorType type)
            : this(type, 0)
        {
        }

        /// <summary>
        /// The message is just the name of the error type.
        /// </summary>
        internal ConnectionException(ExceptionErrorType type, long code)
            : base(type.ToString())
        {
            this.errorType = type;
            this.errorCode = code;
        }

        public ExceptionErrorType Type
        {
            get { return this.errorType; }
        }

        public long Code
        {
            get { return this.errorCode; }
        }
    }
}
