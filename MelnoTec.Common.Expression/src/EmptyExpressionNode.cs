/*
 * Consumes exactly one line matching its pattern and yields a directive that expands to no output
 * lines.
 */
using MelnoTec.Common.Expression;
using System.Text.RegularExpressions;

sealed class EmptyExpressionNode : Directive
{
    static Regex pattern = new Regex(StringDecoder.Decode(1594854457));

    public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
    {
        return new string[0];
    }

    public static bool MatchesEmpty(ExpressionContext line)
    {
        return pattern.IsMatch(line.FullLine);
    }

    public static Directive CreateEmpty(ParseSettings settings, ExpressionContext[] lines, ref int index)
    {
        // Only the current line is consumed; its content is dropped.
        index++;

        return new EmptyExpressionNode();
    }
}
