/*
 * Abstract base for parsed expression nodes. Each node records its parse context and the span it
 * covers in that context's FullLine, and subclasses supply Evaluate. End is inclusive: Start 4 and
 * Length 3 give End 6 and Center 5.
 */
using System;

namespace MelnoTec.Common.Expression
{
    public abstract class Expression
    {
        public Expression(ExpressionContext ctx, int start, int length): base()
        {
            this.Context = ctx;
            this.Start = start;
            if (length < 0)
            {
                throw new ArgumentException("length", "Expression Len < 0");
            }
            this.Length = length;
        }

        public ExpressionContext Context { get; private set; }
        public int Start { get; private set; }

        public int End { get { return this.Start + this.Length -1 ; } }
        public int Center { get { return this.Start + this.Length / 2; } }
        public int Length { get; private set; }

        public abstract object Evaluate(EvaluationContext ctx);
    }
}
