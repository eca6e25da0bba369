/*
 * Defines the directive kinds that a line-based expression preprocessor expands at evaluation
 * time, each turning one source line into zero or more output lines. Every class shown with a
 * static Matches/ParseDirective pair tests a line against its regex, then builds an instance from
 * contexts[index] and advances index by one line. Expand then runs with the shared evaluation
 * context and macro table. A ConditionDirective can switch strict mode, which makes
 * InlineExpressionDirective emit nothing. IncludeDirective reads another file and parses and
 * expands it recursively with the same settings. Failures other than ExpressionContextException
 * are wrapped in one that carries the directive's source context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MelnoTec.Common;
using MelnoTec.Common.Expression;

/// <summary>
/// Replaces every expression embedded in a line with its evaluated value and returns the rewritten
/// line.
/// </summary>
internal sealed class InlineExpressionDirective : Directive
{
	private ExpressionContext context;
	private static string[] noParts = new string[0];
	private static readonly Regex inlineExpressionRegex = new Regex(StringDecoder.Decode(1594853672), RegexOptions.Compiled);

	public InlineExpressionDirective(ExpressionContext context)
	{
		this.context = context;
	}

	public override string[] Expand(ParseSettings parseContext, EvaluationContext evalContext, MacroTable macros)
	{
		// In strict mode the whole line is dropped. ConditionDirective sets this flag.
		if (evalContext.GetStrictMode())
		{
			return noParts;
		}
		// Macros are expanded once over the whole line before any expression is searched for.
		string input = macros.ExpandMacros(context.FullLine);
		while (true)
		{
			// Each pass re-matches from the start of the already rewritten input, so the loop ends
			// only when the regex no longer matches.
			Match match = inlineExpressionRegex.Match(input);
			if (!match.Success)
			{
				break;
			}
			try
			{
				// A clone is used so the stored context is not modified, and the clone points at
				// the expression group inside the current input.
				ExpressionContext expressionContext = context.Clone();
				expressionContext.FullLine = input;
				expressionContext.ExpressionStart = match.Groups[StringDecoder.Decode(1594853884)].Index;
				expressionContext.ExpressionLength = match.Groups[StringDecoder.Decode(1594853884)].Length;
				Expression expression = ExpressionHandler.Parse(expressionContext);
				// The matched text is removed before evaluation, so a null parse result simply
				// deletes the match.
				input = input.Remove(match.Index, match.Length);
				if (expression != null)
				{
					object obj = expression.Evaluate(evalContext);
					if (obj == null)
					{
						throw new ExpressionContextException(expressionContext, StringDecoder.Decode(1594854938));
					}
					// The value goes back at match.Index, where the removed text began.
					input = input.Insert(match.Index, obj.ToString());
				}
			}
			catch (ExpressionContextException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Other failures are reported against the directive's own context rather than the
				// clone.
				throw new ExpressionContextException(context, ex.Message, ex);
			}
			if (match.Success)
			{
				continue;
			}
			break;
		}
		return new string[1]
		{
			input
		};
	}
}

internal sealed class ConditionDirective : Directive
{
	private string command;
	private string message;
	private ExpressionContext context;
	/// <summary>
	/// ParseDirective lowercases the command before checking it against this list, so matching
	/// ignores case.
	/// </summary>
	private static string[] commands = new string[2]
	{
		StringDecoder.Decode(1594852231),
		StringDecoder.Decode(1594852234)
	};
	private static Regex statementRegex = new Regex(StringDecoder.Decode(1594852478));

	public override string[] Expand(ParseSettings parseContext, EvaluationContext evalContext, MacroTable macros)
	{
		// The message is converted to a bool and strict mode is set to its inverse, so a true
		// value turns strict mode off.
		if (command == StringDecoder.Decode(1594852231))
		{
			evalContext.SetStrictMode(!UtilityFunctions.ToBool(message));
		}
		else if (command == StringDecoder.Decode(1594852234))
		{
			WriteMessage(evalContext, macros);
		}
		return new string[0];
	}

	/// <summary>
	/// Logs the message after evaluating each embedded expression delimited by two-character
	/// markers.
	/// </summary>
	private void WriteMessage(EvaluationContext evalContext, MacroTable macros)
	{
		// Scanning is skipped, and the raw message logged, unless the first opening marker comes
		// before the last closing one.
		if (message.IndexOf(StringDecoder.Decode(1594854838)) < message.LastIndexOf(StringDecoder.Decode(1594854845)))
		{
			string text = message;
			int searchStart = 0;
			bool replaced;
			// Each pass finds the next opening marker from searchStart, then looks for its closing
			// "}}", counting nested "{{" pairs in depth.
			do
			{
				int depth = 0;
				int start = text.IndexOf(StringDecoder.Decode(1594854838), searchStart);
				if (start < 0)
				{
					break;
				}
				replaced = false;
				// The loop stops at Length - 1 so text[i + 1] stays in range, and i++ skips the
				// second character of a pair. If no closing pair is found, replaced stays false
				// and the rest is logged unevaluated.
				for (int i = start + 2; i < text.Length - 1; i++)
				{
					if (text[i] == '{' && text[i + 1] == '{')
					{
						depth++;
						i++;
					}
					else if (text[i] == '}' && text[i + 1] == '}')
					{
						if (depth > 0)
						{
							depth--;
							i++;
						}
						else
						{
							// The inner text is macro expanded and spliced back before parsing, so
							// the clone's start and length refer to the expanded text.
							string inner = text.Substring(start + 2, i - (start + 2));
							inner = macros.ExpandMacros(inner);
							text = text.Remove(start + 2, i - (start + 2));
							text = text.Insert(start + 2, inner);
							try
							{
								ExpressionContext expressionContext = context.Clone();
								expressionContext.FullLine = text;
								expressionContext.ExpressionStart = start + 2;
								expressionContext.ExpressionLength = inner.Length;
								Expression expression = ExpressionHandler.Parse(expressionContext);
								// This removes both markers and the inner text, two characters
								// each side. For "a{{x}}b" with start 1 and inner "x", it removes
								// five characters and leaves "ab", and the value is inserted at
								// index 1.
								text = text.Remove(start, inner.Length + 4);
								if (expression != null)
								{
									object obj = expression.Evaluate(evalContext);
									if (obj == null)
									{
										throw new ExpressionContextException(expressionContext, StringDecoder.Decode(1594854938));
									}
									inner = obj.ToString();
									text = text.Insert(start, inner);
									// The search resumes after the inserted value, so markers
									// inside a result are not evaluated again.
									start += inner.Length;
								}
							}
							catch (ExpressionContextException)
							{
								throw;
							}
							catch (Exception ex)
							{
								throw new ExpressionContextException(context, ex.Message, ex);
							}
							replaced = true;
							searchStart = start;
							break;
						}
					}
				}
			}
			while (replaced);
			Logging.WriteDebug(text);
			return;
		}
		Logging.WriteDebug(message);
	}

	public static bool Matches(ExpressionContext expressionContext)
	{
		return statementRegex.IsMatch(expressionContext.FullLine);
	}

	/// <summary>
	/// The lowercased command is kept, but the error text shows it as written. Only the condition
	/// directive's context is cloned.
	/// </summary>
	public static Directive ParseDirective(ParseSettings parseContext, ExpressionContext[] contexts, ref int index)
	{
		Match match = statementRegex.Match(contexts[index].FullLine);
		if (!match.Success)
		{
			throw new ExpressionContextException(contexts[index], StringDecoder.Decode(1594852414));
		}
		string commandText = match.Groups[StringDecoder.Decode(1594854246)].ToString().ToLower();
		if (!commands.Contains(commandText))
		{
			throw new ExpressionContextException(contexts[index], StringDecoder.Decode(1594852368) + match.Groups[StringDecoder.Decode(1594854246)].ToString() + StringDecoder.Decode(1594858942));
		}
		string messageText = match.Groups[StringDecoder.Decode(1594855360)].ToString();
		ConditionDirective directive = new ConditionDirective();
		directive.command = commandText;
		directive.message = messageText;
		directive.context = contexts[index].Clone();
		index++;
		return directive;
	}
}

internal sealed class IncludeDirective : Directive
{
	private ExpressionContext context;

	/// <summary>
	/// This is the path text from the directive. SearchIncludePaths records which regex group
	/// supplied it.
	/// </summary>
	public string IncludePath;

	public bool SearchIncludePaths;

	private static Regex includeRegex = new Regex(StringDecoder.Decode(1594851589));

	/// <summary>
	/// A rooted path is used as given. Otherwise a plain include tries the including file's
	/// directory first, and a search include tries the include paths first. Both fall back to the
	/// other location. Tried directories are collected for the error message.
	/// </summary>
	public override string[] Expand(ParseSettings parseContext, EvaluationContext evalContext, MacroTable macros)
	{
		string path = IncludePath;
		List<string> searchedDirectories = new List<string>();
		ExpressionContext[] includedLines;
		if (!Path.IsPathRooted(path))
		{
			if (!SearchIncludePaths)
			{
				if (!string.IsNullOrEmpty(context.File))
				{
					path = UtilityFunctions.PathFileCombine(Path.GetDirectoryName(context.File), IncludePath);
				}
				path = Path.GetFullPath(path);
				searchedDirectories.Add(Path.GetDirectoryName(path));
			}
			// A plain include that was found relative to its file skips the include-path search.
			if (!File.Exists(path) || SearchIncludePaths)
			{
				foreach (string item in evalContext.IncludePaths)
				{
					try
					{
						path = UtilityFunctions.PathFileCombine(item, IncludePath);
						path = Path.GetFullPath(path);
						searchedDirectories.Add(item);
						if (File.Exists(path))
						{
							// When no candidate exists, path is left as the last one tried, and
							// the fallback below replaces it.
							break;
						}
					}
					catch (Exception innerException)
					{
						throw new ExpressionContextException(context, StringDecoder.Decode(1594851779) + item + StringDecoder.Decode(1594858942), innerException);
					}
				}
				if (!File.Exists(path))
				{
					if (!string.IsNullOrEmpty(context.File))
					{
						path = UtilityFunctions.PathFileCombine(Path.GetDirectoryName(context.File), IncludePath);
					}
					path = Path.GetFullPath(path);
					searchedDirectories.Add(Path.GetDirectoryName(path));
				}
			}
		}
		if (!File.Exists(path))
		{
			// The list is empty only for a rooted path, so the message does not list any
			// directories.
			if (searchedDirectories.Count == 0)
			{
				throw new ExpressionContextException(context, StringDecoder.Decode(1594851750) + IncludePath + StringDecoder.Decode(1594851753));
			}
			throw new ExpressionContextException(context, StringDecoder.Decode(1594851750) + IncludePath + StringDecoder.Decode(1594851713) + string.Join(StringDecoder.Decode(1594851941), searchedDirectories.ToArray()) + StringDecoder.Decode(1594858942));
		}
		try
		{
			// Each included line gets a context derived from this directive's context. File and
			// 1-based Line are then set, so errors point into the included file. The lines are
			// parsed and expanded with the same evaluation context and macro table.
			includedLines = File.ReadAllLines(path, parseContext.FileEncoding).Select(CreateContext).ToArray();
			for (int i = 0; i < includedLines.Length; i++)
			{
				includedLines[i].File = path;
				includedLines[i].Line = i + 1;
			}
			return NodeParser.ParseAll(parseContext, includedLines).Expand(parseContext, evalContext, macros);
		}
		catch (ExpressionContextException)
		{
			throw;
		}
		catch (Exception ex)
		{
			// Read and parse failures are wrapped together with the resolved path.
			throw new ExpressionContextException(context, StringDecoder.Decode(1594851948) + path + StringDecoder.Decode(1594851908) + ex.Message, ex);
		}
	}

	public static bool Matches(ExpressionContext expressionContext)
	{
		return includeRegex.IsMatch(expressionContext.FullLine);
	}

	public static Directive ParseDirective(ParseSettings parseContext, ExpressionContext[] contexts, ref int index)
	{
		Match match = includeRegex.Match(contexts[index].FullLine);
		if (!match.Success)
		{
			throw new ExpressionContextException(contexts[index], StringDecoder.Decode(1594851914));
		}
		IncludeDirective directive = new IncludeDirective();
		if (match.Groups[StringDecoder.Decode(1594851883)].Success)
		{
			directive.IncludePath = match.Groups[StringDecoder.Decode(1594851883)].Value;
			directive.SearchIncludePaths = false;
		}
		else
		{
			directive.IncludePath = match.Groups[StringDecoder.Decode(1594851871)].Value;
			directive.SearchIncludePaths = true;
		}
		directive.context = contexts[index];
		index++;
		return directive;
	}

	/// <summary>
	/// Used by Select so every included line inherits this directive's context.
	/// </summary>
	private ExpressionContext CreateContext(string line)
	{
		return new ExpressionContext(context, line);
	}
}

internal abstract class Directive
{
	/// <summary>
	/// Returns the output lines. Directives that only change state return an empty array.
	/// </summary>
	public abstract string[] Expand(ParseSettings parseContext, EvaluationContext evalContext, MacroTable macros);
}

internal sealed class EndOfBlockDirective : Directive
{
	private static Regex endRegex = new Regex(StringDecoder.Decode(1594852596));

	/// <summary>
	/// Expands to no output.
	/// </summary>
	public override string[] Expand(ParseSettings parseContext, EvaluationContext evalContext, MacroTable macros)
	{
		return new string[0];
	}

	public static bool Matches(ExpressionContext expressionContext)
	{
		return endRegex.IsMatch(expressionContext.FullLine);
	}

	public static Directive ParseDirective(ParseSettings parseContext, ExpressionContext[] contexts, ref int index)
	{
		if (!endRegex.Match(contexts[index].FullLine).Success)
		{
			throw new ExpressionContextException(contexts[index], StringDecoder.Decode(1594852587));
		}
		index++;
		return new EndOfBlockDirective();
	}
}

internal sealed class SetVariableDirective : Directive
{
	private ExpressionContext context;

	private string variableName;

	/// <summary>
	/// Matches uses matchRegex and ParseDirective uses parseRegex, so a line can be detected yet
	/// still fail to parse.
	/// </summary>
	private static Regex matchRegex = new Regex(StringDecoder.Decode(1594854136));

	private static Regex parseRegex = new Regex(StringDecoder.Decode(1594854106));

	public ExpressionContext GetContext()
	{
		return context;
	}

	private void SetContext(ExpressionContext value)
	{
		context = value;
	}

	public string GetVariableName()
	{
		return variableName;
	}

	private void SetVariableName(string value)
	{
		variableName = value;
	}

	public override string[] Expand(ParseSettings parseContext, EvaluationContext evalContext, MacroTable macros)
	{
		try
		{
			// Only the expression span is macro expanded. It is then spliced into a clone's
			// FullLine and the length updated. A span of length 3 expanding to 4 characters
			// becomes length 4 at the same start.
			string text = macros.ExpandMacros(GetContext().ExpressionString);
			ExpressionContext expressionContext = GetContext().Clone();
			expressionContext.FullLine = expressionContext.FullLine.Remove(expressionContext.ExpressionStart, expressionContext.ExpressionLength).Insert(expressionContext.ExpressionStart, text);
			expressionContext.ExpressionLength = text.Length;
			Expression expression = ExpressionHandler.Parse(expressionContext);
			// The result is stored under the variable name without a null check, unlike inline
			// expressions.
			evalContext[GetVariableName()] = expression.Evaluate(evalContext);
		}
		catch (ExpressionContextException)
		{
			throw;
		}
		catch (Exception ex)
		{
			throw new ExpressionContextException(GetContext(), ex.Message, ex);
		}
		return new string[0];
	}

	public static bool Matches(ExpressionContext expressionContext)
	{
		return matchRegex.IsMatch(expressionContext.FullLine);
	}

	public static Directive ParseDirective(ParseSettings parseContext, ExpressionContext[] contexts, ref int index)
	{
		Match match = parseRegex.Match(contexts[index].FullLine);
		if (!match.Success)
		{
			throw new ExpressionContextException(contexts[index], StringDecoder.Decode(1594854020));
		}
		SetVariableDirective directive = new SetVariableDirective();
		directive.SetContext(contexts[index].Clone());
		directive.SetVariableName(match.Groups[StringDecoder.Decode(1594854246)].Value);
		// The recorded span lets Expand locate and replace the expression text within the full
		// line.
		directive.GetContext().ExpressionStart = match.Groups[StringDecoder.Decode(1594853884)].Index;
		directive.GetContext().ExpressionLength = match.Groups[StringDecoder.Decode(1594853884)].Length;
		index++;
		return directive;
	}
}
