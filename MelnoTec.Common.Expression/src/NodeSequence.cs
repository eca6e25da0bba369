/*
 * Holds directives in parse order and expands them one after another, concatenating their output
 * lines. An empty sequence yields an empty array.
 */
using MelnoTec.Common.Expression;
using System.Collections.Generic;

sealed class NodeSequence : Directive
{
    public List<Directive> children = new List<Directive>();

    public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
    {
        List<string> result = new List<string>();
        foreach (Directive child in children)
        {
            result.AddRange(child.Expand(settings, context, macros));
        }

        return result.ToArray();
    }
}
