/*
 * An exception that carries an integer Code with its message. The code-only and parameterless
 * constructors use an empty message, and the parameterless one sets Code to 0.
 */
using System;

namespace MelnoTec.DMS
{
    class SearchException : Exception
    {
        public int Code;

        public SearchException(int code, string message) : base(message)
        {
            Code = code;
        }

        public SearchException(int code) : base("")
        {
            Code = code;
        }

        public SearchException() : base("")
        {
            Code = 0;
        }

    }
}
