/*
 * Handles lines containing embedded expressions. ParseInline stores one named group of the matched
 * line together with the line as its origin. Expand scans for each opener, finds its closing
 * double brace while tracking nested double-brace pairs, and expands macros inside the span. It
 * then parses and evaluates the span and splices the value in place of the whole delimited span.
 * Expand never returns normally; every path ends by throwing ExpressionErrorException with the
 * origin and the final text.
 */
using MelnoTec.Common.Expression;
using System;
using System.Text.RegularExpressions;

sealed class InlineExpressionNode : Directive
{
    private string text;
    private ExpressionContext origin;
    public InlineExpressionNode()
    {
    }

    private static Regex pattern = new Regex(StringDecoder.Decode(1594854984));

    public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
    {
        // Substitution runs only when the first opener occurs before the last closer; otherwise
        // the text is thrown back unchanged.
        if (text.IndexOf(StringDecoder.Decode(1594854838)) < text.LastIndexOf(StringDecoder.Decode(1594854845)))
        {
            string result = text;
            int searchFrom = 0;
            while (true)
            {
                int start = result.IndexOf(StringDecoder.Decode(1594854838), searchFrom);
                if (start < 0)
                {
                    break;
                }

                int depth = 0;
                bool replaced = false;
                // The code treats the opener as two characters. The scan stops one short of the
                // end because it reads characters in pairs.
                for (int position = start + 2; position < result.Length - 1; position++)
                {
                    // A nested opening pair raises the depth and skips its second brace.
                    if (result[position] == '{' && result[position + 1] == '{')
                    {
                        depth++;
                        position++;
                    }
                    else if (result[position] == '}' && result[position + 1] == '}')
                    {
                        // A closing pair that only ends a nested pair lowers the depth and is not
                        // the match.
                        if (depth > 0)
                        {
                            depth--;
                            position++;
                            continue;
                        }

                        // The span is replaced by its macro-expanded form before parsing, so the
                        // context's start and length describe the expanded text.
                        string expression = result.Substring(start + 2, position - (start + 2));
                        expression = macros.ExpandMacros(expression);
                        result = result.Remove(start + 2, position - (start + 2));
                        result = result.Insert(start + 2, expression);
                        try
                        {
                            ExpressionContext expressionContext = origin.Clone();
                            expressionContext.FullLine = result;
                            expressionContext.ExpressionStart = start + 2;
                            expressionContext.ExpressionLength = expression.Length;
                            Expression parsed = ExpressionHandler.Parse(expressionContext);
                            // Removes opener, expression and closer: 2 + length + 2 characters, so
                            // a 3-character expression removes 7 characters from start.
                            result = result.Remove(start, expression.Length + 4);
                            // When parsing yields nothing the delimited span is simply dropped.
                            if (parsed != null)
                            {
                                object value = parsed.Evaluate(context);
                                if (value == null)
                                {
                                    // A null result is an error rather than an empty substitution.
                                    throw new ExpressionContextException(expressionContext, StringDecoder.Decode(1594854938));
                                }

                                expression = value.ToString();
                                result = result.Insert(start, expression);
                                // Moving start past the inserted value makes the next search begin
                                // after it, so evaluated output is not rescanned.
                                start += expression.Length;
                            }
                        }
                        catch (ExpressionContextException)
                        {
                            throw;
                        }
                        catch (Exception error)
                        {
                            throw new ExpressionContextException(origin, error.Message, error);
                        }
                        replaced = true;
                        searchFrom = start;
                        break;
                    }
                }

                // An opener with no matching closer ends the scan.
                if (!replaced)
                {
                    break;
                }
            }

            throw new ExpressionErrorException(origin, result);
        }

        throw new ExpressionErrorException(origin, text);
    }

    public static bool MatchesInline(ExpressionContext line)
    {
        return pattern.IsMatch(line.FullLine);
    }

    public static Directive ParseInline(ParseSettings settings, ExpressionContext[] lines, ref int index)
    {
        Match match = pattern.Match(lines[index].FullLine);
        if (!match.Success)
        {
            throw new ExpressionContextException(lines[index], StringDecoder.Decode(1594855142));
        }

        InlineExpressionNode node = new InlineExpressionNode();
        node.origin = lines[index].Clone();
        node.text = match.Groups[StringDecoder.Decode(1594854246)].Value;
        index++;
        return node;
    }
}
