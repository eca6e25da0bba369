/*
 * Rewrites a matching line by deleting one character at the first occurrence of a fixed string.
 * The result is handed on as an InlineExpressionDirective.
 */
using MelnoTec.Common.Expression;
using System.Text.RegularExpressions;

sealed class UnescapeNode : Directive
{
    public UnescapeNode()
    {
    }

    private static Regex pattern = new Regex(StringDecoder.Decode(1594855129));

    public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
    {
        // ParseUnescape returns another directive type, so this output is never reached through
        // it.
        return new string[0];
    }

    public static bool MatchesUnescape(ExpressionContext line)
    {
        return pattern.IsMatch(line.FullLine);
    }

    public static Directive ParseUnescape(ParseSettings settings, ExpressionContext[] lines, ref int index)
    {
        ExpressionContext line = lines[index++].Clone();
        // Only the first character of the first occurrence is removed; later occurrences stay.
        line.FullLine = line.FullLine.Remove(line.FullLine.IndexOf(StringDecoder.Decode(1594855094)), 1);
        return new InlineExpressionDirective(line);
    }
}
