/*
 * Holds a constant read from the text, such as a number, boolean or string, and returns that same
 * object on every evaluation.
 */
namespace MelnoTec.Common.Expression
{
    public class ExpressionObject : Expression
    {
        private object obj;
        public ExpressionObject(ExpressionContext ctx, int start, int length, object obj) : base(ctx, start, length)
        {
            this.obj = obj;
        }
        public override object Evaluate(EvaluationContext ctx)
        {
            return obj;
        }
    }
}
