/*
 * Base exception for expression parsing and evaluation errors, carrying a message and an optional
 * inner exception.
 */
using System;

namespace MelnoTec.Common.Expression
{
    public class ExpressionException: Exception
    {
        public ExpressionException(string message)
            : base(message)
        {
        }

        public ExpressionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
