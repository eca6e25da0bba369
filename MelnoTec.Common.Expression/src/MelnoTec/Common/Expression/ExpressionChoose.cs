/*
 * Ternary conditional node. ParseTernary splits text at a '?' and a following ':' into test, true
 * and false operands, reusing cached parses found by text. Evaluate runs the test and then only
 * the chosen branch. The node's span runs from the start of the test to the end of the false
 * branch.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.Common.Expression
{
    public class ExpressionChoose: Expression
    {
        public ExpressionChoose(ExpressionContext ctx, Expression test, Expression trueExpr, Expression falseExpr)
            : base(ctx, test.Start, falseExpr.End + 1- test.Start)
        {
            Test = test;
            NichtNullExpr = trueExpr;
            NullExpr = falseExpr;
        }

        private Expression Test { get; set; }
        private Expression NichtNullExpr { get; set; }
        private Expression NullExpr { get; set; }

        /// <summary>
        /// Returns null when the text is not a conditional, so the caller can try other forms: that
        /// is, no '?' after position 0, or no ':' after it. The split uses the first '?' and the
        /// first ':' after it; for "x&gt;1?a:b" the test is "x&gt;1", the true part is "a" and the
        /// false part is "b".
        /// </summary>
        internal static Expression ParseTernary(ExpressionContext context, TrackedString expr, ref Dictionary<string, Expression> cache)
        {
            int posCH = expr.IndexOfChar('?');
            if (posCH > 0)
            {
                int posA = expr.IndexOfCharFrom(':', posCH);
                if (posA >= 0)
                {
                    TrackedString firstArg = expr.Slice(0, posCH);
                    TrackedString rest = expr.SliceFrom(posCH + 1);

                    // Recomputed relative to rest, whose indexes start just after the '?'.
                    posA = rest.IndexOfChar(':');
                    TrackedString secondArg = rest.Slice(0, posA);
                    TrackedString thirdArg = rest.SliceFrom(posA + 1);

                    Expression _test;
                    if (!cache.TryGetValue(firstArg.AsText(), out _test))
                    {
                        _test = ExpressionHandler.ParseOperand(context, firstArg, ref cache);
                    }

                    Expression _true;
                    if (!cache.TryGetValue(secondArg.AsText(), out _true))
                    {
                        _true = ExpressionHandler.ParseOperand(context, secondArg, ref cache);
                    }

                    Expression _false;
                    if (!cache.TryGetValue(thirdArg.AsText(), out _false))
                    {
                        _false = ExpressionHandler.ParseOperand(context, thirdArg, ref cache);
                    }

                    // A missing part, as in "a?b:" or "a?:c", is an error rather than a branch
                    // without its test.
                    if (_test == null || _true == null || _false == null)
                    {
                        throw new ExpressionContextException(context, "Expression missing at conditional operator '?:'", null, expr.GetOriginalIndex(posCH));
                    }

                    return new ExpressionChoose(context, _test, _true, _false);
                }
            }
            return null;
        }

        /// <summary>
        /// The test value is read as text. bool.TryParse accepts "True" or "false" in any case;
        /// failing that, an integer counts as true when non-zero, so "0" picks the false branch. A
        /// null test becomes an empty string, fails both parses and throws, as does "abc".
        /// </summary>
        public override object Evaluate(EvaluationContext ctx)
        {
            var test = Test.Evaluate(ctx);
            bool bResult;
            if (bool.TryParse(Convert.ToString(test), out bResult))
            {
                return bResult ? NichtNullExpr.Evaluate(ctx) : NullExpr.Evaluate(ctx);
            }
            else
            {
                int iResult;
                if (int.TryParse(Convert.ToString(test), out iResult))
                {
                    return iResult != 0 ? NichtNullExpr.Evaluate(ctx) : NullExpr.Evaluate(ctx);
                }
            }
            throw new ExpressionContextException(this.Context, string.Format("Type incompatibility: Cannot convert '{0}' to bool.", Convert.ToString(test)), this, Test.Center);
        }
    }
}
