/*
 * Evaluates the '@' prefix operator to a count. For an array or other enumerable it is the element
 * count, otherwise the length of the value's string form, so 1234 gives 4. A missing operand or a
 * null value gives 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.Common.Expression
{
    public class ExpressionLength : Expression
    {
        private Expression p1;
        public ExpressionLength(ExpressionContext ctx, int start, Expression expr)
            : base(ctx, start, expr.End + 1 - start)
        {
            p1 = expr;
        }
        public override object Evaluate(EvaluationContext ctx)
        {
            if (p1 == null)
            {
                return 0;
            }
            object res = p1.Evaluate(ctx);
            switch (res)
            {
                case Array arr:
                    return arr.Length;
                // A string is IEnumerable too, so its character count comes from this case.
                case System.Collections.IEnumerable enm:
                    return enm.Cast<object>().Count();
                default:
                    // A null result yields 0 here.
                    return res?.ToString().Length ?? 0;
            }
        }
    }
}
