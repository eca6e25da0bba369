/*
 * Parses and evaluates conditional blocks. ParseIf reads the header, records where the condition
 * sits in the line and which kind it is, and then collects lines into a then sequence. After an
 * else line it collects into an else sequence, stopping at an end line. An else-if line is parsed
 * recursively into a nested ConditionalNode that becomes the else branch. Expand picks a branch by
 * checking whether a macro's pattern equals the condition text, whether none does, or by
 * evaluating the condition.
 */
using MelnoTec.Common.Expression;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

sealed class ConditionalNode : Directive
{
    private static Regex ifPattern = new Regex(StringDecoder.Decode(1594855338));
    private static Regex headerPattern = new Regex(StringDecoder.Decode(1594851437));
    private static Regex elsePattern = new Regex(StringDecoder.Decode(1594851370));
    private static Regex endPattern = new Regex(StringDecoder.Decode(1594851328));
    private static Regex elseIfPattern = new Regex(StringDecoder.Decode(1594851557));
    /// <summary>
    /// 0 evaluates the condition as an expression, 1 is true when some macro's pattern equals the
    /// condition text, and 2 is the negation of that.
    /// </summary>
    public int conditionKind;
    public Directive thenBranch;
    public Directive elseBranch;
    public ExpressionContext conditionLine;

    public ConditionalNode()
    {
    }

    public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
    {
        List<string> result = new List<string>();
        bool condition = false;
        if (conditionKind == 1)
        {
            condition = macros.GetMacros().Any(MatchesConditionPattern);
        }
        else if (conditionKind == 2)
        {
            condition = !macros.GetMacros().Any(macro => macro.Pattern == conditionLine.ExpressionString);
        }
        else
        {
            // Macros are expanded in the condition and spliced into a copy of the line, so
            // positions reported by the parser refer to the expanded text.
            string expanded = macros.ExpandMacros(conditionLine.ExpressionString);
            ExpressionContext line = conditionLine.Clone();
            line.FullLine = line.FullLine.Remove(line.ExpressionStart, line.ExpressionLength).Insert(line.ExpressionStart, expanded);
            line.ExpressionLength = expanded.Length;
            Expression parsed = ExpressionHandler.Parse(line);
            string value = parsed.Evaluate(context).ToString();
            // The value is read as a bool first and then as an int, with nonzero meaning true. So
            // "0" is false, "3" is true, and anything else raises an error.
            if (!bool.TryParse(value, out condition))
            {
                int number = 0;
                if (!int.TryParse(value, out number))
                {
                    throw new ExpressionContextException(line, StringDecoder.Decode(1594851489), null, parsed.Center);
                }

                condition = number != 0;
            }
        }

        // When the chosen branch is absent the node expands to nothing.
        if (condition && thenBranch != null)
        {
            result.AddRange(thenBranch.Expand(settings, context, macros));
        }
        else if (!condition && elseBranch != null)
        {
            result.AddRange(elseBranch.Expand(settings, context, macros));
        }

        return result.ToArray();
    }

    public static bool MatchesIf(ExpressionContext line)
    {
        return ifPattern.IsMatch(line.FullLine);
    }

    public static Directive ParseIf(ParseSettings settings, ExpressionContext[] lines, ref int index)
    {
        Match match = headerPattern.Match(lines[index].FullLine);
        if (!match.Success)
        {
            throw new ExpressionContextException(lines[index], StringDecoder.Decode(1594851684));
        }

        int start = index;
        ConditionalNode node = new ConditionalNode();
        node.conditionLine = lines[index].Clone();
        // The condition's position and length come from one named group of the header match.
        node.conditionLine.ExpressionStart = match.Groups[StringDecoder.Decode(1594853884)].Index;
        node.conditionLine.ExpressionLength = match.Groups[StringDecoder.Decode(1594853884)].Length;
        node.conditionKind = 0;
        if (match.Groups[StringDecoder.Decode(1594851649)].Success)
        {
            // Kind 1 is chosen when the group's text equals the same decoded string used as the
            // group's name; any other successful text gives kind 2.
            node.conditionKind = ((match.Groups[StringDecoder.Decode(1594851649)].Value == StringDecoder.Decode(1594851649)) ? 1 : 2);
        }

        index++;
        bool inElse = false;
        NodeSequence thenSequence;
        // current is where body lines go; it switches to a fresh sequence at the else line.
        NodeSequence current = thenSequence = new NodeSequence();
        node.thenBranch = thenSequence;
        while (index < lines.Length)
        {
            if (elsePattern.IsMatch(lines[index].FullLine))
            {
                // Only one else is allowed per conditional.
                if (inElse)
                {
                    throw new ExpressionContextException(lines[index], StringDecoder.Decode(1594851639));
                }

                current = new NodeSequence();
                node.elseBranch = current;
                inElse = true;
                index++;
            }
            else if (endPattern.IsMatch(lines[index].FullLine))
            {
                index++;
                return node;
            }
            else if (elseIfPattern.IsMatch(lines[index].FullLine))
            {
                // The recursive call starts at the else-if line itself and consumes the closing
                // line. The outer node therefore returns without looking for another end line, and
                // one end line closes the whole chain.
                node.elseBranch = ParseIf(settings, lines, ref index);
                return node;
            }
            else
            {
                // Nested directives are parsed by NodeParser, so inner blocks consume their own
                // closing lines before this loop sees the next line.
                current.children.Add(NodeParser.ParseNode(settings, lines, ref index));
            }
        }

        if (index == lines.Length)
        {
            // Running out of lines without an end line is reported at the header line.
            throw new ExpressionContextException(lines[start], StringDecoder.Decode(1594851626));
        }

        return node;
    }

    private bool MatchesConditionPattern(MacroTable.MacroDefinition macro)
    {
        return macro.Pattern == conditionLine.ExpressionString;
    }
}
