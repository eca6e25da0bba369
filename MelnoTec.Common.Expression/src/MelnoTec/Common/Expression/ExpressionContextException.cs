/*
 * Exception that carries an ExpressionContext. Its Message is rebuilt on each read into a
 * multi-line report: the file and line chain of the context and its parents, the original text,
 * the failing sub-expression and the full line, each with a bar placed under the error position.
 * Positions are offsets into the context's FullLine, and -1 means none.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace MelnoTec.Common.Expression
{
    public class ExpressionContextException: ExpressionException
    {
        public ExpressionContextException(ExpressionContext ctx, string message)
            : this(ctx, message, null, -1, null)
        {
        }
        public ExpressionContextException(ExpressionContext ctx, string message, Exception inner)
            : this(ctx, message, null, -1, inner)
        {
        }
        public ExpressionContextException(ExpressionContext ctx, string message, Expression expr, int errorPos)
            : this(ctx, message, expr, errorPos, null)
        {
        }

        private Expression _expression;
        private int _errorPos = -1;
        public ExpressionContextException(ExpressionContext ctx, string message, Expression expr, int errorPos, Exception inner):
            base(message, inner)
        {
            this.Context = ctx;
            // The context is required because Message dereferences it without further checks.
            if (ctx == null)
            {
                throw new ArgumentNullException("ctx == null");
            }
            this._expression = expr;
            this._errorPos = errorPos;

        }

        public ExpressionContext Context { get; private set; }

        public override string Message
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Walks the parents only while each one has a File; the first without one ends the
                // chain. If this context has no File, only its line number, if any, is shown.
                string context = GetContextString(this.Context);
                if (!String.IsNullOrEmpty(context))
                {
                    sb.AppendLine("In Context: " + context);
                    var parent = this.Context.Parent;
                    while (parent != null)
                    {
                        context = GetContextString(parent);
                        if (String.IsNullOrEmpty(context))
                        {
                            break;
                        }
                        else
                        {
                            sb.AppendLine("Called from: " + context);
                        }
                        parent = parent.Parent;
                    }
                }
                else if (this.Context.Line.HasValue)
                {
                    sb.AppendLine("Line: " + this.Context.Line.Value.ToString());
                }
                
                sb.AppendLine("Error Message: " + base.Message);
                if (_expression != null)
                {
                    sb.AppendLine("Error Expression: " + this.Context.FullLine.Substring(_expression.Start, _expression.Length));
                    // The sub-expression bar is drawn only when the error position is not before
                    // the expression start, so it is skipped when errorPos is -1.
                    if ((_errorPos - _expression.Start)>= 0)
                    {
                        // Pads with 13 spaces plus the offset into the sub-expression; errorPos 7
                        // and Start 4 give 16 spaces before the bar.
                        sb.Append((new char[13 + (_errorPos - _expression.Start)]).Select(e => ' ').ToArray());
                        sb.AppendLine("|");
                    }
                }
                sb.AppendLine("Full Line:  " + this.Context.FullLine);
                if (_errorPos >= 0)
                {
                    // Same padding against the full line: 13 plus errorPos spaces.
                    sb.Append((new char[13 + _errorPos]).Select(e => ' ').ToArray());
                    sb.AppendLine("|");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Shows only the file name part, with ':line' appended when a line is set. Returns null
        /// when no file is recorded.
        /// </summary>
        private static string GetContextString(ExpressionContext ctx)
        {
            if (!String.IsNullOrEmpty(ctx.File))
            {
                if (ctx.Line.HasValue)
                {
                    return Path.GetFileName(ctx.File) + ":" + ctx.Line.Value.ToString();
                }
                else
                {
                    return Path.GetFileName(ctx.File);
                }
            }
            return null;
        }
    }
}
