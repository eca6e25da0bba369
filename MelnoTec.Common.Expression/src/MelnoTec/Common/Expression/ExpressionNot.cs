/*
 * Evaluates the '!' prefix. The operand's string form must parse as a boolean, such as "True" or
 * "false" in any letter case, and the opposite value is returned. Any other value throws at the
 * operand's centre, and a missing operand yields true.
 */
namespace MelnoTec.Common.Expression
{
    public class ExpressionNot : Expression
    {
        private Expression p1;
        public ExpressionNot(ExpressionContext ctx, int start, Expression expr) : base(ctx, start, expr.End + 1 - start)
        {
            p1 = expr;
        }
        public override object Evaluate(EvaluationContext ctx)
        {
            if (p1 == null)
            {
                return true;
            }
            object val = p1.Evaluate(ctx);
            if (bool.TryParse(val.ToString(), out bool bval))
            {
                return !bval;
            }
            throw new ExpressionContextException(Context, string.Format("Unexpected argument \"{0}\" for operator !. Must be a boolean.", val.ToString()), this, p1.Center);
        }
    }
}
