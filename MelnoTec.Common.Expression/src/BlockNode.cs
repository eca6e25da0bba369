/*
 * Invokes a named block with arguments. ParseBlockOpen reads the block name and splits the
 * argument text at commas outside nested parentheses. Expand looks up a definition with that name
 * and the same parameter count, then substitutes each expanded argument for its numbered marker in
 * every body line. It then parses and expands the result as a nested directive sequence sharing
 * the same macro table. Failures other than ExpressionContextException are wrapped so they report
 * the invoking line.
 */
using MelnoTec.Common.Expression;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

sealed class BlockNode : Directive
{
    private string blockName;
    private ExpressionContext origin;
    private List<string> arguments = new List<string>();
    public BlockNode()
    {
    }

    private static Regex pattern = new Regex(StringDecoder.Decode(1594854252));

    public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
    {
        string name = macros.ExpandInline(blockName);
        // Both name and argument count must match, so blocks sharing a name but differing in
        // parameter count are told apart here.
        MacroTable.BlockDefinition block = macros.GetBlocks().FirstOrDefault(candidate => candidate.Name == name && candidate.ParameterCount == arguments.Count);
        if (block == null)
        {
            throw new ExpressionContextException(origin, StringDecoder.Decode(1594854353) + name + StringDecoder.Decode(1594854339) + arguments.Count.ToString() + StringDecoder.Decode(1594854325));
        }

        // Arguments are expanded once, in the caller's macro state, before any substitution.
        string[] values = arguments.Select(argument => macros.ExpandInline(argument)).ToArray<string>();
        string[] result;
        try
        {
            ExpressionContext[] body = new ExpressionContext[block.Body.Length];
            for (int row = 0; row < body.Length; row++)
            {
                string text = block.Body[row].FullLine;
                for (int parameter = 0; parameter < block.ParameterCount; parameter++)
                {
                    // The marker is block.Id + index + block.Id, so with Id "X" parameter 1 is
                    // "X1X". The closing Id keeps "X1X" distinct from "X10X". This is a plain
                    // string replace.
                    text = text.Replace(block.Id + parameter.ToString() + block.Id, values[parameter]);
                }

                // The rebuilt line keeps the invoking line as its parent but takes the file and
                // line number of the definition.
                body[row] = new ExpressionContext(origin, text);
                body[row].File = block.Body[row].File;
                body[row].Line = block.Body[row].Line;
            }

            // The body runs with the same macro table, so definitions made inside it remain after
            // the call.
            result = NodeParser.ParseAll(settings, body).Expand(settings, context, macros);
        }
        catch (ExpressionContextException)
        {
            // Already carries a location, so it is passed through unchanged.
            throw;
        }
        catch (Exception error)
        {
            throw new ExpressionContextException(origin, StringDecoder.Decode(1594854312) + error.Message, error);
        }

        return result;
    }

    public static bool MatchesBlockOpen(ExpressionContext line)
    {
        return pattern.IsMatch(line.FullLine);
    }

    public static Directive ParseBlockOpen(ParseSettings settings, ExpressionContext[] lines, ref int index)
    {
        Match match = pattern.Match(lines[index].FullLine);
        if (!match.Success)
        {
            throw new ExpressionContextException(lines[index], StringDecoder.Decode(1594854284));
        }

        BlockNode node = new BlockNode();
        node.origin = lines[index].Clone();
        node.blockName = match.Groups[StringDecoder.Decode(1594854246)].Value;
        // Argument parsing runs only when the captured argument text is non-blank; otherwise the
        // block is called with zero arguments.
        if (match.Groups[StringDecoder.Decode(1594854507)].Success && match.Groups[StringDecoder.Decode(1594854507)].Value.Trim().Length > 0)
        {
            // The loop below stops at the first ')' outside parentheses, and the check after it
            // requires that stop to be the last character. The appended text therefore has to
            // close the list.
            string text = match.Groups[StringDecoder.Decode(1594854507)].Value + StringDecoder.Decode(1594854495);
            int start;
            List<string> parts = new List<string>();
            int depth = 0;
            start = 0;
            int position = 0;
            // depth counts open parentheses, and commas or ')' only split at depth 0. So "a,
            // g(b,c)" gives "a" and " g(b,c)", and parts are not trimmed.
            for (position = 0; position < text.Length; position++)
            {
                if (text[position] == '(')
                {
                    depth++;
                    continue;
                }

                if (text[position] == ')' && depth > 0)
                {
                    depth--;
                    continue;
                }

                if (depth > 0)
                    continue;

                if (text[position] == ',' || text[position] == ')')
                {
                    parts.Add(text.Substring(start, position - start));
                    start = position + 1;
                }

                if (text[position] == ')')
                {
                    break;
                }
            }

            // Fails when a top-level ')' ends the scan early, as with "a), b", or when no closing
            // ')' is reached.
            if (position != text.Length - 1 || text[position] != ')')
            {
                throw new ExpressionContextException(lines[index], StringDecoder.Decode(1594854471));
            }

            node.arguments.AddRange(parts);
        }

        index++;
        return node;
    }
}
