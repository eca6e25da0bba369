/*
 * Turns a matching line into a macro definition directive that, on expansion, registers the macro
 * in the macro table. ParseAssignment tries the parameterized pattern first and then the plain
 * one. It rewrites each parameter reference in the value into a numbered marker token. It falls
 * back to an InlineExpressionDirective when neither pattern matches or the name comes out empty.
 * Expand later expands the stored name and value inline and inserts the definition.
 */
using MelnoTec.Common.Expression;
using System;
using System.Linq;
using System.Text.RegularExpressions;

sealed class AssignmentNode : Directive
{
    private static Regex plainPattern = new Regex(StringDecoder.Decode(1594854421));

    public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
    {
        MacroTable.MacroDefinition definition = new MacroTable.MacroDefinition();
        definition.Pattern = macros.ExpandInline(targetName);
        definition.Replacement = macros.ExpandInline(valueText);
        definition.ArgumentCount = valueCount;
        definition.ParameterMarker = separator;
        MacroTable.MacroDefinition macro = definition;
        // AddFirst places the new definition ahead of every definition already in the list.
        macros.GetMacros().AddFirst(macro);
        // Called right after the list changes, so the table's cache does not outlive the change.
        macros.ClearCache();
        return new string[0];
    }

    public string targetName;
    public string valueText;
    /// <summary>
    /// Number of parameters in the definition; 0 on the plain path, where no parameter list is
    /// captured.
    /// </summary>
    public int valueCount;
    /// <summary>
    /// Token that wraps each parameter index inside valueText; empty when there are no parameters.
    /// </summary>
    public string separator;
    public AssignmentNode()
    {
    }

    private static Regex parameterPattern = new Regex(StringDecoder.Decode(1594854553));

    /// <summary>
    /// Accepting a line here does not guarantee an AssignmentNode, because ParseAssignment can
    /// still return an inline directive for it.
    /// </summary>
    public static bool MatchesAssignment(ExpressionContext line)
    {
        return plainPattern.IsMatch(line.FullLine) || parameterPattern.IsMatch(line.FullLine);
    }

    public static Directive ParseAssignment(ParseSettings settings, ExpressionContext[] lines, ref int index)
    {
        // The parameterized pattern wins when both could match. parameters is only filled on that
        // path, so it stays null on the plain path.
        Match match = parameterPattern.Match(lines[index].FullLine);
        string value;
        string[] parameters;
        int current;
        string name = value = string.Empty;
        parameters = null;
        string marker = string.Empty;
        if (!match.Success)
        {
            match = plainPattern.Match(lines[index].FullLine);
        }
        else if (match.Groups[StringDecoder.Decode(1594854889)].Success)
        {
            // The captured list is split on commas and each entry trimmed, so a captured "a, b "
            // yields the names "a" and "b".
            parameters = Enumerable.Select(match.Groups[StringDecoder.Decode(1594854889)].Value.Split(new char[]{','}), (string parameter) => parameter.Trim()).ToArray<string>();
        }

        // With no match at all, the line is consumed and passed on unchanged.
        if (!match.Success)
        {
            current = index;
            index = current + 1;
            return new InlineExpressionDirective(lines[current]);
        }

        if (match.Groups[StringDecoder.Decode(1594854246)].Success)
        {
            name = match.Groups[StringDecoder.Decode(1594854246)].Value;
        }

        if (match.Groups[StringDecoder.Decode(1594854876)].Success)
        {
            value = match.Groups[StringDecoder.Decode(1594854876)].Value;
        }

        if (parameters != null)
        {
            // The marker grows by repeating the base token until it no longer occurs in the value.
            // If the value already holds one copy, the marker becomes two copies, and so on. This
            // keeps the inserted markers from colliding with existing text.
            marker = StringDecoder.Decode(1594854862);
            while (value.Contains(marker))
            {
                marker = marker + StringDecoder.Decode(1594854862);
            }

            for (int position = 0; position < parameters.Length; position = current)
            {
                // Each parameter name is turned into marker + index + marker, so with a marker M
                // the second parameter becomes "M1M". The second replacement keeps capture groups
                // 1 and 3 around the name.
                value = Regex.Replace(value, StringDecoder.Decode(1594854838) + parameters[position] + StringDecoder.Decode(1594854845), marker + position.ToString() + marker);
                value = Regex.Replace(value, StringDecoder.Decode(1594854820) + parameters[position] + StringDecoder.Decode(1594854786), (Match found) => found.Groups[1].Value + marker + position.ToString() + marker + found.Groups[3].Value);
                current = position + 1;
            }
        }

        // A definition needs a name; without one the line is handled as an ordinary inline
        // expression.
        if (string.IsNullOrEmpty(name))
        {
            current = index;
            index = current + 1;
            return new InlineExpressionDirective(lines[current]);
        }

        AssignmentNode node = new AssignmentNode();
        node.targetName = name;
        node.valueText = value;
        node.valueCount = ((parameters != null) ? parameters.Length : 0);
        node.separator = marker;
        // An assignment always occupies exactly one line.
        index++;
        return node;
    }
}
