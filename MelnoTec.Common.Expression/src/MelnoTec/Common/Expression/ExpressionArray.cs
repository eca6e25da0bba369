/*
 * Indexer-style node that holds a key expression and is applied, through IObjectEvaluation, to an
 * object its caller supplies. On its own, Evaluate throws because there is no object to index.
 */
using System;

namespace MelnoTec.Common.Expression
{
    public class ExpressionArray: Expression, IObjectEvaluation
    {
        public ExpressionArray(ExpressionContext ctx, int start, int length, Expression key)
            : base(ctx, start, length)
        {
            Key = key;
        }

        private Expression Key { get; set; }

        public override object Evaluate(EvaluationContext ctx)
        {
            throw new ExpressionContextException(this.Context, "Array has no context.", this, this.Center);
        }

        /// <summary>
        /// The key is evaluated in the current context and passed on as its ToString text. A null
        /// key is reported at the key's center.
        /// </summary>
        public object Evaluate(object obj, EvaluationContext ctx)
        {
            var key = Key.Evaluate(ctx);
            if (key == null)
            {
                throw new ExpressionContextException(this.Context, "Could not determine key for array access.", this, Key.Center);
            }
            return ExpressionVar.AccessObjectByKey(obj, key.ToString());
        }
    }
}
