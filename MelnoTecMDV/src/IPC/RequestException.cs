using System;

namespace TorroNix.IPC
{
    /// <summary>
    /// Exception form of a failed request result, keeping its type and code.
    /// </summary>
    public class RequestException : Exception
    {
        public RequestResultType Type;
        public int Code;

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestException" /> class.
        /// </summary>
        /// <param name="type">Type of the result.</param>
        /// <param name="code">The error code.</param>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">Inner exception.</param>
        public RequestException(RequestResultType type, int code, string message = null, Exception innerException = null) : base(message, innerException)
        {
            this.Type = type;
            this.Code = code;
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <value>
        /// The error message that explains the reason for the exception, or an empty string ("").
        /// </value>
        public override string Message
        {
            get
            {
                // An empty message is replaced by the type and code, e.g. "RequestException (X-5)"
                // for type X and code 5. RawMessage still returns the original empty text.
                if (String.IsNullOrEmpty(base.Message))
                    return String.Format("RequestException ({0}-{1})", Type, Code);
                else
                    return base.Message;
            }
        }

        /// <summary>
        /// Gets the raw message.
        /// </summary>
        /// <value>
        /// The raw message.
        /// </value>
        public string RawMessage
        {
            get { return base.Message; }
        }
    }
}
