/*
 * Context-bearing exception whose Message is only the raw text it was given, while FullMessage
 * returns the formatted report built by ExpressionContextException.
 */
using System;

namespace MelnoTec.Common.Expression
{
    public class ExpressionErrorException: ExpressionContextException
    {
        public ExpressionErrorException(ExpressionContext ctx, string message)
            : this(ctx, message, null, -1, null)
        {
        }
        public ExpressionErrorException(ExpressionContext ctx, string message, Exception inner)
            : this(ctx, message, null, -1, inner)
        {
        }
        public ExpressionErrorException(ExpressionContext ctx, string message, Expression expr, int errorPos)
            : this(ctx, message, expr, errorPos, null)
        {
        }
        public ExpressionErrorException(ExpressionContext ctx, string message, Expression expr, int errorPos, Exception inner)
            : base(ctx, message, expr, errorPos, inner)
        {
            _message = message;
        }

        public override string Message
        {
            get
            {
                return _message;
            }
        }
        private string _message;

        public string FullMessage
        {
            get
            {
                // base.Message runs the ExpressionContextException override, which builds the full
                // report around the stored text.
                return base.Message;
            }
        }
    }
}
