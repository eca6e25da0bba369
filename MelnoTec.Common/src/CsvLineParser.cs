/*
 * Splits one line of text into fields on a delimiter character. Parse walks the line field by
 * field. StartOfNextDelimiterPart finds where a field ends, or whether it opens with a quote.
 * Quoted fields are closed by EndOfQuotedPart, have doubled quotes collapsed by UnquotePart and
 * have placeholder tokens turned into characters by InsertIcpDelimiters. Unquoted fields are only
 * space-trimmed. Every field passes through AddToResult, which applies the FieldOptions filter.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A class providing methods to parse the content of a string into parts
/// based on specific list whith the option to remove the surrounding
/// qoute-characters (if existing) and insert other characters in their
/// place.
/// </summary>
internal sealed class CsvLineParser
{
	/// <summary>
	/// Options controlling which parsed fields are added to the result.
	/// </summary>
	internal enum FieldOptions
	{
		/// <summary>
		/// ALL_EMPTY drops every empty field from the result; NONE keeps them all.
		/// </summary>
		NONE = 0,
		ALL_EMPTY = 1
	}

	/// <summary>
	/// This is the static collection of replacements for the content
	/// encoding
	/// </summary>
	private static List<KeyValuePair<string, string>> _delimiters
		= new List<KeyValuePair<string, string>>();

	private char _delimiter;
	private char _quote;
	private FieldOptions _trim;

	public CsvLineParser(char delimiter, char quote, FieldOptions trim) {
		_delimiter = delimiter;
		_quote = quote;
		_trim = trim;
	}

	/// <summary>
	/// Placeholder tokens are tried in this list order, and the first token matching at a position
	/// wins.
	/// </summary>
	static CsvLineParser() {
		_delimiters.Add(new KeyValuePair<string, string>("€APOSTROPHE€", "\'"));
		_delimiters.Add(new KeyValuePair<string, string>("€QUOTE€", "\""));
		_delimiters.Add(new KeyValuePair<string, string>("€BACKSLASH€", "\\"));
		_delimiters.Add(new KeyValuePair<string, string>("€NEWLINE€", "\n"));
	}

	/// <summary>
	/// Returns the index of the delimiter ending the field that starts at p_startPos, or -1 if
	/// there is none. When a quote character is set and only spaces come before a quote, that
	/// quote's index is returned instead, marking a quoted field; after any other character a quote
	/// counts as plain text. Example: for two spaces, a quoted a and then ",b", scanning from 0
	/// returns 2.
	/// </summary>
	private int StartOfNextDelimiterPart(string p_data, int p_startPos) {
		bool found = false;
		bool checkBegin = _quote != '\0';
		for (int i = p_startPos; i < p_data.Length; i++) {
			char c = p_data[i];
			if (checkBegin && (c != ' ') && (c != _quote)) {
				found = true;
			}
			if (!found && checkBegin && (c == _quote)) {
				return i;
			}
			if (c == _delimiter) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the absolute index of the closing quote at or after p_startPos, or -1 if the field
	/// never closes. A quote after an odd run of backslashes, or a doubled quote, is stepped over.
	/// Example: for a, two quotes, b, quote, starting from 0, the pair at 1 and 2 is skipped and 4
	/// is returned.
	/// </summary>
	private int EndOfQuotedPart(string p_data, int p_startPos) {
		string restString = p_data.Substring(p_startPos);
		int posQuote = restString.IndexOf(_quote);
		while (posQuote >= 0) {
			bool precededByBackslash = false;
			if (posQuote > 0) {
				for (int i = posQuote - 1; (i >= 0) && (restString[i] == '\\'); i--) {
					precededByBackslash = !precededByBackslash;
				}
			}
			if (!precededByBackslash && (posQuote < restString.Length - 1) && (restString[posQuote + 1] == _quote)) {
				posQuote++;
				precededByBackslash = true;
			}
			if (precededByBackslash) {
				posQuote++;
				p_startPos += posQuote;
				restString = restString.Substring(posQuote);
				posQuote = restString.IndexOf(_quote);
			} else {
				return p_startPos + posQuote;
			}
		}
		return -1;
	}

	/// <summary>
	/// Collapses each doubled quote into one. The curPos++ moves past the quote that was kept, so
	/// four quotes in a row become two, not one.
	/// </summary>
	private string UnquotePart(string p_data) {
		if (_quote == '\0') {
			return p_data;
		}
		string noDub = _quote.ToString() + _quote;
		int curPos = 0;
		while (true) {
			curPos = p_data.IndexOf(noDub, curPos);
			if (curPos == -1) {
				break;
			}
			p_data = p_data.Remove(curPos++, 1);
		}
		return p_data;
	}

	/// <summary>
	/// Copies the text, replacing each placeholder token from _delimiters with its character;
	/// characters that do not start a token are copied one at a time.
	/// </summary>
	private string InsertIcpDelimiters(string p_data) {
		StringBuilder dataBuilder = new  StringBuilder();

		int i = 0;
		while (i < p_data.Length) {
			string rest = p_data.Substring(i);
			bool replaced = false;
			foreach (KeyValuePair<string, string> kvp in _delimiters) {
				if (rest.StartsWith(kvp.Key, StringComparison.InvariantCulture)) {
					dataBuilder.Append(kvp.Value);
					replaced = true;
					i += kvp.Key.Length;
					break;
				}
			}
			if (!replaced) {
				dataBuilder.Append(p_data[i]);
				++i;
			}
		}

		return dataBuilder.ToString();
	}

	private void AddToResult(ref List<string> result, string data) {
		if ((_trim == FieldOptions.ALL_EMPTY) && (data == String.Empty)) {
			return;
		}
		result.Add(data);
	}

	/// <summary>
	/// Empty input yields one empty field, and a trailing delimiter yields a trailing empty field;
	/// for example "a," gives "a" and "". ALL_EMPTY removes both.
	/// </summary>
	public List<string> Parse(string p_data) {
		List<string> result = new List<string>();
		int currentPosition = 0;
		while (true) {
			if (currentPosition >= p_data.Length) {
				AddToResult(ref result, String.Empty);
				break;
			}
			int delimiterPos = StartOfNextDelimiterPart(p_data, currentPosition);
			if (delimiterPos == -1) {
				delimiterPos = p_data.Length;
			}
			if ((delimiterPos < p_data.Length) && p_data[delimiterPos] == _quote) {
				int endOfQuotedPos = EndOfQuotedPart(p_data, delimiterPos + 1);
				if (endOfQuotedPos == -1) {
					// An opening quote with no closing quote aborts the whole line.
					throw new Exception("Unexpected End of File with unclosed character " + _quote.ToString() + " found");
				}
				string tmpData = p_data.Substring(delimiterPos + 1, endOfQuotedPos - (delimiterPos + 1));
				tmpData = UnquotePart(tmpData);
				tmpData = InsertIcpDelimiters(tmpData);
				AddToResult(ref result, tmpData);
				// Any text between the closing quote and the next delimiter is discarded. If no
				// delimiter follows, the line ends without an extra empty field.
				currentPosition = p_data.IndexOf(_delimiter, endOfQuotedPos + 1);
				if (currentPosition == -1) {
					// This is the end of the data.
					break;
				}
				++currentPosition;	// Start at the first character after _delimiter.
			} else {
				// Unquoted fields lose leading and trailing spaces only, and get no unquoting or
				// token replacement.
				String tmpData = p_data.Substring(currentPosition, delimiterPos - currentPosition);
				char[] charsToTrim = { ' ' };
				tmpData = tmpData.TrimStart(charsToTrim);
				tmpData = tmpData.TrimEnd(charsToTrim);
				AddToResult(ref result, tmpData);
				// Reaching the end without a delimiter means this was the last field.
				if (delimiterPos >= p_data.Length) {
					break;
				}
				currentPosition = (delimiterPos + 1);
			}
		}
		return result;
	}
}
