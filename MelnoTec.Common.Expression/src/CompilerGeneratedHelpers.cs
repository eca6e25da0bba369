/*
 * Holds helpers for a text macro preprocessor. TrackedString edits text while remembering each
 * character's original position. StringDecoder supplies cached strings by numeric id and reads
 * little-endian integers from a stream. MacroTable stores macro and block definitions and expands
 * macro calls in text, caching the results. DefineBlockStatement parses a block definition into a
 * body with numbered parameter placeholders. When that statement is expanded, it adds the block to
 * a MacroTable and clears the table's expansion cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using MelnoTec.Common.Expression;

/// <summary>
/// Pairs a string with a list holding each character's index in the source text, so positions can
/// still be reported after edits. Every method that changes the text also changes offsets, which
/// keeps offsets.Count equal to text.Length.
/// </summary>
sealed class TrackedString
{
	private string text;
	private List<int> offsets;
	public TrackedString(string text) : this(text, 0)
	{ }
	/// <summary>
	/// A null text becomes empty. The offset shifts the recorded positions, so "ab" with offset 5
	/// records positions 5 and 6.
	/// </summary>
	public TrackedString(string text, int offset)
	{
		this.text = text ?? string.Empty;
		offsets = new List<int>();
		for (int index = 0; index < this.text.Length; index++)
		{
			offsets.Add(index + offset);
		}
	}
	private TrackedString()
	{ }
	/// <summary>
	/// Copies the offset list, so edits to the clone leave this instance unchanged.
	/// </summary>
	public TrackedString Clone()
	{
		return new TrackedString()
		{
			text = text,
			offsets = offsets.ToList()
		};
	}
	/// <summary>
	/// Hashes only the text. This stays consistent with Equals, which returns false whenever the
	/// texts differ.
	/// </summary>
	public override int GetHashCode()
	{
		return text.GetHashCode();
	}
	/// <summary>
	/// Two instances are equal only when both their text and every recorded offset match.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (this == obj)
		{
			return true;
		}
		var other = obj as TrackedString;
		if (other != null)
		{
			if (text != other.text)
			{
				return false;
			}
			for (int index = 0; index < offsets.Count; index++)
			{
				if (offsets[index] != other.offsets[index])
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}
	public char this[int index]
	{
		get
		{
			return text[index];
		}
	}
	public bool IsEmpty()
	{
		return text.Length == 0;
	}
	public int Length()
	{
		return text.Length;
	}
	/// <summary>
	/// Replaced characters take the middle offset of the removed range, with the first and last
	/// offsets kept at the two ends. For example, offsets 10–15 with start 1, count 4 and a
	/// two-character replacement give first 11, middle 13, last 14, so the list becomes 10, 11, 14,
	/// 15. With a one-character replacement, the last offset overwrites the first.
	/// </summary>
	public void ReplaceRange(int start, int count, string replacement)
	{
		text = text.Remove(start, count);
		text = text.Insert(start, replacement);
		var first = offsets[start];
		var middle = offsets[start + count / 2];
		var last = offsets[start + (count - 1)];
		offsets.RemoveRange(start, count);
		offsets.InsertRange(start, Enumerable.Repeat(middle, replacement.Length));
		offsets[start] = first;
		offsets[start + (replacement.Length - 1)] = last;
	}
	public void RemoveRange(int start, int count)
	{
		text = text.Remove(start, count);
		offsets.RemoveRange(start, count);
	}
	public string GetText(int start, int count)
	{
		return text.Substring(start, count);
	}
	public TrackedString Slice(int start, int count)
	{
		return new TrackedString()
		{
			text = text.Substring(start, count),
			offsets = new List<int>(offsets.Skip(start).Take(count))
		};
	}
	public TrackedString SliceFrom(int start)
	{
		return new TrackedString()
		{
			text = text.Substring(start),
			offsets = new List<int>(offsets.Skip(start))
		};
	}
	public string AsText()
	{
		return text;
	}
	public int IndexOfChar(char value)
	{
		return text.IndexOf(value);
	}
	public int IndexOfText(string value)
	{
		return text.IndexOf(value, StringComparison.InvariantCulture);
	}
	public int IndexOfCharFrom(char value, int start)
	{
		return text.IndexOf(value, start);
	}
	public bool StartsWithText(string value)
	{
		return text.StartsWith(value, StringComparison.InvariantCulture);
	}
	public void RemoveAllChars(char value)
	{
		// The index is not advanced after a removal, so adjacent matching characters are all
		// caught.
		for (int index = 0; index < text.Length;)
		{
			if (text[index] == value)
			{
				text = text.Remove(index, 1);
				offsets.RemoveAt(index);
			}
			else
			{
				index++;
			}
		}
	}
	/// <summary>
	/// Maps a position in the current text back to its position in the source.
	/// </summary>
	public int GetOriginalIndex(int index)
	{
		return offsets[index];
	}
}

static partial class StringDecoder
{
	/// <summary>
	/// Holds strings already produced, keyed by id, and can be read from several threads.
	/// </summary>
	private static ConcurrentDictionary<int, string> cache = new ConcurrentDictionary<int, string>();

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string Decode(int id)
	{
		string text;
		if (cache.TryGetValue(id, out text))
		{
			return text;
		}
		// On a cache miss, the lookup is delegated to DecodeUncached.
		return DecodeUncached(id, true);
	}

	/// <summary>
	/// If GetName throws, the name is rebuilt by parsing the assembly's FullName instead.
	/// </summary>
	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			return new AssemblyName(assembly.FullName);
		}
	}

	/// <summary>
	/// An empty token is turned into null, so callers have only one case for an assembly without a
	/// key.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName name)
	{
		byte[] token = name.GetPublicKeyToken();
		if (token != null && token.Length == 0)
		{
			token = null;
		}
		return token;
	}

	/// <summary>
	/// Reads little-endian integers from a stream through a reused four-byte buffer.
	/// </summary>
	private sealed class ReadBuffer
	{
		private Stream stream;
		private byte[] buffer;
		public ReadBuffer(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}
		public Stream GetStream()
		{
			return stream;
		}
		public short ReadInt16()
		{
			Fill(2);
			// Builds the value low byte first, so bytes 0x34, 0x12 give 0x1234.
			return unchecked((short)(buffer[0] | (buffer[1] << 8)));
		}
		public int ReadInt32()
		{
			Fill(4);
			return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
		}
		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}
		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than asked for. A stream that ends
		/// before count bytes arrive raises EndOfStreamException.
		/// </summary>
		private void Fill(int count)
		{
			int filled = 0;
			int read;
			if (count == 1)
			{
				read = stream.ReadByte();
				if (read == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
				return;
			}
			do
			{
				read = stream.Read(buffer, filled, count - filled);
				if (read == 0)
				{
					ThrowEndOfStream();
				}
				filled += read;
			}
			while (filled < count);
		}
		/// <summary>
		/// Clears the stream and buffer fields, so any read after closing fails.
		/// </summary>
		public void Close()
		{
			Stream current = stream;
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}
		/// <summary>
		/// Unlike the integer readers, this returns a shorter array instead of throwing when the
		/// stream ends early.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] result = new byte[count];
			int total = 0;
			int read;
			do
			{
				read = stream.Read(result, total, count);
				if (read == 0)
				{
					break;
				}
				total += read;
				count -= read;
			}
			while (count > 0);
			if (total != result.Length)
			{
				var trimmed = new byte[total];
				Buffer.BlockCopy(result, 0, trimmed, 0, total);
				result = trimmed;
			}
			return result;
		}
	}
}

/// <summary>
/// Keeps macros and blocks in linked lists, plus a cache from input text to fully expanded text.
/// The cache must be cleared whenever definitions change, or stale expansions are returned.
/// </summary>
sealed class MacroTable
{
	private LinkedList<MacroDefinition> macros = new LinkedList<MacroDefinition>();
	private LinkedList<BlockDefinition> blocks = new LinkedList<BlockDefinition>();
	private Dictionary<string, string> expansionCache = new Dictionary<string, string>();
	public LinkedList<MacroDefinition> GetMacros()
	{
		return macros;
	}
	public LinkedList<BlockDefinition> GetBlocks()
	{
		return blocks;
	}
	public void ClearCache()
	{
		expansionCache.Clear();
	}
	/// <summary>
	/// Applies macros in list order. A macro without arguments replaces every occurrence of its
	/// pattern. A macro with arguments replaces only occurrences followed directly by '(' that
	/// supply exactly ArgumentCount top-level arguments.
	/// </summary>
	public string ExpandMacros(string text)
	{
		string result;
		if (expansionCache.TryGetValue(text, out result))
		{
			return result;
		}
		result = text;
		int position, searchStart, depth, matchIndex;
		System.Collections.Generic.List<string> arguments;
		int openIndex;
		string replacement;
		int argumentIndex, argumentStart;
		foreach (var macro in GetMacros())
		{
			if (result.Contains(macro.Pattern))
			{
				if (macro.ArgumentCount == 0)
				{
					result = result.Replace(macro.Pattern, macro.Replacement);
				}
				else
				{
					for (searchStart = 0; searchStart < result.Length && (matchIndex = result.IndexOf(macro.Pattern, searchStart)) >= 0;)
					{
						arguments = new System.Collections.Generic.List<string>();
						openIndex = matchIndex + macro.Pattern.Length;
						// The pattern is not followed by '(', so the search resumes one character
						// later.
						if (openIndex >= result.Length || result[openIndex] != '(')
						{
							searchStart++;
						}
						else
						{
							depth = 0;
							argumentStart = openIndex + 1;
							// Commas and the closing parenthesis split arguments only at nesting
							// depth zero. So "MAX(a,f(b,c))" yields the two arguments "a" and
							// "f(b,c)".
							for (position = openIndex + 1; position < result.Length; position++)
							{
								if (result[position] == '(')
								{
									depth++;
								}
								else if (result[position] == ')' && depth > 0)
								{
									depth--;
								}
								else if (depth <= 0)
								{
									if (result[position] == ',' || result[position] == ')')
									{
										arguments.Add(result.Substring(argumentStart, position - argumentStart));
										argumentStart = position + 1;
									}
									if (result[position] == ')')
									{
										break;
									}
								}
							}
							// The call is left unchanged when it is unclosed or has the wrong
							// number of arguments, and scanning moves on by one character.
							if (position == result.Length || result[position] != ')' || arguments.Count != macro.ArgumentCount)
							{
								searchStart++;
							}
							else
							{
								replacement = macro.Replacement;
								for (argumentIndex = 0; argumentIndex < arguments.Count; argumentIndex++)
								{
									// Each argument is inline-expanded and then substituted for
									// its placeholder: the parameter marker, the argument index,
									// and the marker again.
									replacement = replacement.Replace(macro.ParameterMarker + argumentIndex.ToString() + macro.ParameterMarker, ExpandInline(arguments[argumentIndex]));
								}
								result = result.Remove(matchIndex, (position + 1) - matchIndex);
								result = result.Insert(matchIndex, replacement);
								// Scanning resumes after the inserted text, so the replacement is
								// not scanned again for the same macro.
								searchStart = matchIndex + replacement.Length;
							}
						}
					}
				}
			}
		}
		expansionCache[text] = result;
		return result;
	}
	/// <summary>
	/// Replaces each macro pattern wrapped in the two delimiter strings with its replacement. The
	/// loop stops as soon as either delimiter no longer occurs in the text.
	/// </summary>
	public string ExpandInline(string text)
	{
		foreach (var macro in GetMacros())
		{
			if (!text.Contains(StringDecoder.Decode(1594854838)))
			{
				break;
			}
			if (!text.Contains(StringDecoder.Decode(1594854845)))
			{
				break;
			}
			text = text.Replace(StringDecoder.Decode(1594854838) + macro.Pattern + StringDecoder.Decode(1594854845), macro.Replacement);
		}
		return text;
	}
	/// <summary>
	/// Deep-copies both definition lists (including block bodies) and the cache, so the copy can be
	/// changed on its own.
	/// </summary>
	public MacroTable Clone()
	{
		var copy = new MacroTable();
		copy.macros = new System.Collections.Generic.LinkedList<MacroDefinition>(Enumerable.Select(GetMacros(), macro => macro.CloneMacro()));
		copy.blocks = new System.Collections.Generic.LinkedList<BlockDefinition>(Enumerable.Select(GetBlocks(), block => block.CloneWithBody()));
		copy.expansionCache = Enumerable.ToDictionary(expansionCache, entry => entry.Key, entry => entry.Value);
		return copy;
	}

	public sealed class BlockDefinition
	{
		public string Name;
		public ExpressionContext[] Body;
		public int ParameterCount;
		public string Id;
		/// <summary>
		/// Clones each body line, so changes to the copy's lines do not reach the original.
		/// </summary>
		public BlockDefinition CloneWithBody()
		{
			var copy = (BlockDefinition)MemberwiseClone();
			copy.Body = Enumerable.ToArray(Enumerable.Select(Body, line => line.Clone()));
			return copy;
		}
	}
	public sealed class MacroDefinition
	{
		public string Pattern;
		public string Replacement;
		public int ArgumentCount;
		public string ParameterMarker;
		/// <summary>
		/// A shallow copy is enough because the fields are only strings and an int.
		/// </summary>
		public MacroDefinition CloneMacro()
		{
			return (MacroDefinition)MemberwiseClone();
		}
	}
}

sealed class DefineBlockStatement : Directive
{
	private string name;
	private string marker;
	private int parameterCount;
	private System.Collections.Generic.List<ExpressionContext> bodyLines = new System.Collections.Generic.List<ExpressionContext>();

	private static Regex startPattern = new Regex(StringDecoder.Decode(1594851843));
	private static Regex endPattern = new Regex(StringDecoder.Decode(1594852055));
	private static Regex headerPattern = new Regex(StringDecoder.Decode(1594852041));

	/// <summary>
	/// Adds the block ahead of earlier definitions, with its name inline-expanded and its body
	/// cloned. It clears the expansion cache and produces no output lines.
	/// </summary>
	public override string[] Expand(ParseSettings settings, EvaluationContext context, MacroTable macros)
	{
		System.Collections.Generic.LinkedList<MacroTable.BlockDefinition> blocks = macros.GetBlocks();
		var block = new MacroTable.BlockDefinition();
		block.Name = macros.ExpandInline(name);
		block.Body = Enumerable.ToArray(Enumerable.Select(bodyLines, line => line.Clone()));
		block.Id = marker;
		block.ParameterCount = parameterCount;
		blocks.AddFirst(block);
		macros.ClearCache();
		return new string[0];
	}
	public static bool IsStartLine(ExpressionContext line)
	{
		return startPattern.IsMatch(line.FullLine);
	}
	/// <summary>
	/// Reads from the header line through the matching end line and leaves index just past it.
	/// Nested headers raise the depth, so an inner end line stays in the body. The method throws if
	/// the header does not match or no closing line is found.
	/// </summary>
	public static Directive ParseDefinition(ParseSettings settings, ExpressionContext[] lines, ref int index)
	{
		DefineBlockStatement statement;
		string[] parameters;
		int lineIndex, depth;
		var match = headerPattern.Match(lines[index].FullLine);
		if (!match.Success)
		{
			throw new ExpressionContextException(lines[index], StringDecoder.Decode(1594852106));
		}
		bool closed;
		int startIndex = index;
		statement = new DefineBlockStatement();
		statement.name = match.Groups[StringDecoder.Decode(1594854246)].Value;
		parameters = null;
		if (match.Groups[StringDecoder.Decode(1594854889)].Success)
		{
			parameters = Enumerable.ToArray(Enumerable.Select(match.Groups[StringDecoder.Decode(1594854889)].Value.Split(','), parameter => parameter.Trim()));
		}
		index++;
		depth = 0;
		closed = false;
		string marker = StringDecoder.Decode(1594854862);
		while (index < lines.Length)
		{
			if (endPattern.IsMatch(lines[index].FullLine))
			{
				if (depth == 0)
				{
					closed = true;
					index++;
					break;
				}
				depth--;
			}
			if (headerPattern.IsMatch(lines[index].FullLine))
			{
				depth++;
			}
			if (parameters != null)
			{
				// The marker is lengthened until this line does not contain it. A longer marker is
				// a repeat of the shorter one, so earlier lines that lacked the shorter marker
				// also lack the longer one.
				while (lines[index].FullLine.Contains(marker))
				{
					marker += StringDecoder.Decode(1594854862);
				}
			}
			statement.bodyLines.Add(lines[index].Clone());
			index++;
		}
		if (index == lines.Length && !closed)
		{
			throw new ExpressionContextException(lines[startIndex], StringDecoder.Decode(1594852333));
		}
		// Each parameter name in the body is rewritten as the marker, its index and the marker
		// again, matching the placeholders ExpandMacros fills. The second replacement keeps the
		// text captured by groups 1 and 3 around the name.
		if (parameters != null)
		{
			for (lineIndex = 0; lineIndex < statement.bodyLines.Count; lineIndex++)
			{
				for (int parameterIndex = 0; parameterIndex < parameters.Length; parameterIndex++)
				{
					statement.bodyLines[lineIndex].FullLine =
						System.Text.RegularExpressions.Regex.Replace(statement.bodyLines[lineIndex].FullLine, StringDecoder.Decode(1594854838) + parameters[parameterIndex] + StringDecoder.Decode(1594854845), marker + parameterIndex.ToString() + marker);
					statement.bodyLines[lineIndex].FullLine = System.Text.RegularExpressions.Regex
						.Replace(statement.bodyLines[lineIndex].FullLine, StringDecoder.Decode(1594852293) + parameters[parameterIndex] + StringDecoder.Decode(1594852263), found => found.Groups[1].Value + marker + parameterIndex.ToString() + marker + found.Groups[3].Value);
				}
			}
		}
		statement.marker = marker;
		statement.parameterCount = parameters != null ? parameters.Length : 0;
		return statement;
	}
}
