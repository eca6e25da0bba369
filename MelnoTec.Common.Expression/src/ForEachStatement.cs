/*
 * Implements a loop directive. It evaluates a header expression to a sequence and expands its body
 * once per item, with the loop variable bound to that item. ParseBlock gathers the body nodes up
 * to the end line, and Expand concatenates the output of each pass.
 */
using System.Text.RegularExpressions;
using MelnoTec.Common.Expression;

sealed class ForEachStatement : Directive
{
	public NodeSequence Body;
	public string VariableName;
	public ExpressionContext Header;

	private static Regex startPattern = new Regex(StringDecoder.Decode(1594855101));
	private static Regex headerPattern = new Regex(StringDecoder.Decode(1594855053));
	private static Regex endPattern = new Regex(StringDecoder.Decode(1594855230));

	/// <summary>
	/// Only the header's expression part is macro-expanded. The result is spliced into a clone of
	/// the line, and the length is updated so the parser reads exactly the new expression.
	/// </summary>
	public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
	{
		ExpressionContext header;
		var result = new System.Collections.Generic.List<string>();
		var expanded = macros.ExpandMacros(Header.ExpressionString);
		header = Header.Clone();
		header.FullLine = header.FullLine.Remove(header.ExpressionStart, header.ExpressionLength).Insert(header.ExpressionStart, expanded);
		header.ExpressionLength = expanded.Length;
		var expression = MelnoTec.Common.Expression.ExpressionHandler.Parse(header);
		var value = expression.Evaluate(context);
		// The value must be enumerable, otherwise an error is raised that points at the
		// expression.
		if (!(value is System.Collections.IEnumerable))
		{
			throw new ExpressionContextException(header, StringDecoder.Decode(1594855198), null, expression.Center);
		}
		foreach (var item in (System.Collections.IEnumerable)value)
		{
			// Each item gets its own scope for the loop variable. PopContext runs in finally, so
			// scopes stay balanced even when expanding the body throws.
			context.PushContext();
			try
			{
				context.SetLocalVariable(VariableName, item);
				result.AddRange(Body.Expand(settings, context, macros));
			}
			finally
			{
				context.PopContext();
			}
		}
		return result.ToArray();
	}
	public static bool IsStartLine(ExpressionContext line)
	{
		return startPattern.IsMatch(line.FullLine);
	}
	/// <summary>
	/// Records the expression's position within the header line. It then parses nested nodes until
	/// the end line, leaving index past that line, and throws if the lines run out first.
	/// </summary>
	public static Directive ParseBlock(ParseSettings settings, ExpressionContext[] lines, ref int index)
	{
		var match = headerPattern.Match(lines[index].FullLine);
		if (!match.Success)
		{
			throw new ExpressionContextException(lines[index], StringDecoder.Decode(1594855407));
		}
		var startIndex = index;
		var statement = new ForEachStatement();
		statement.VariableName = match.Groups[StringDecoder.Decode(1594854246)].Value;
		statement.Header = lines[index].Clone();
		statement.Header.ExpressionStart = match.Groups[StringDecoder.Decode(1594855360)].Index;
		statement.Header.ExpressionLength = match.Groups[StringDecoder.Decode(1594855360)].Length;
		statement.Body = new NodeSequence();
		index++;
		while (index < lines.Length)
		{
			if (endPattern.IsMatch(lines[index].FullLine))
			{
				index++;
				return statement;
			}
			statement.Body.children.Add(NodeParser.ParseNode(settings, lines, ref index));
		}
		if (index == lines.Length)
		{
			throw new ExpressionContextException(lines[startIndex], StringDecoder.Decode(1594855348));
		}
		return statement;
	}
}
