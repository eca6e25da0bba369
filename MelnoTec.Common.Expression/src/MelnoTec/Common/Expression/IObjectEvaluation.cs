/*
 * Evaluates an expression against a parent object; ExpressionVar requires this for
 * expression-named child accessors, otherwise it throws.
 */
namespace MelnoTec.Common.Expression {
	public interface IObjectEvaluation {
		object Evaluate(object obj, EvaluationContext ctx);
	}
}
