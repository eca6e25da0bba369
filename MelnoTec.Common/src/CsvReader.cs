using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

/// <summary>
/// A simple textfile parser that takes the separator and qualifier as constructor's parameter and then
/// returns one row of the textfile in a List object.
/// </summary>
internal sealed class CsvReader {
	private char wQualifier;
	private StreamReader reader;
	private CsvLineParser wParser;
	private int wRowNr;
	private string wCurRow;

	public CsvReader(Stream p_inputStream, string p_encoding, char p_chSeperator, char p_chQualifier)
	{
		// Starts at -1 so the first record is reported as row 0; rows count records, not physical
		// lines, since a record may span lines.
		wRowNr = -1;

		// create the StreamReader based on the passed Stream and Encoding
		System.Text.Encoding enc = System.Text.Encoding.GetEncoding(p_encoding);
		reader = new StreamReader(p_inputStream, enc);

		// create the line parser
		char separator = ';';
		// '\0' selects the default: ';' as separator, and no qualifier.
		if (p_chSeperator != '\0') separator = p_chSeperator;
		wQualifier = '\0';
		if (p_chQualifier != '\0') wQualifier = p_chQualifier;
		this.wParser = new CsvLineParser(separator, wQualifier, CsvLineParser.FieldOptions.NONE);
	}

	public void Close()
	{
		if (reader != null) reader.Close();
	}

	public bool HasMore() {
		return reader.Peek() != -1;
	}

	public List<string> ReadRecord()
	{
		this.wRowNr++;

		// read the next row, which may span several lines inside quotes
		this.wCurRow = ReadLine(reader);

		// use the line parser to split the row
		List<string> retList = null;
		try {
			retList = wParser.Parse(this.wCurRow);
		}
		catch (Exception ex) {
			throw new Exception("Unusable data at line " + wRowNr.ToString() + ": " + ex.Message + ", Payload: " +
			                    this.wCurRow, ex);
		}

		return retList;
	}

	public bool IsBlank() {
		// Call only after ReadRecord; wCurRow is null before the first read.
		return wCurRow.Trim() == string.Empty;
	}

	public string GetCurrentLine()
	{
		return wCurRow;
	}

	private string ReadLine(StreamReader reader) {
		bool backslashfollows;
		char actChar;
		bool inQuotes;
		StringBuilder actLine = new StringBuilder();
		// Returns null at end of stream, never an empty string for it.
		if (reader.Peek() == -1) return null;
		inQuotes = false;
		backslashfollows = false;
		while (true)
		{
			int c = reader.Read();
			if (c == -1) break;

			actChar = (char)c;
			if (!inQuotes)
			{
				// "\r\n" ends the line once because the '\r' is skipped and the '\n' breaks; a
				// lone '\r' counts as '\n'. Inside quotes, line breaks stay in the record.
				if (actChar == '\r') {
					int next = reader.Peek();
					if (next == -1)
						break;
					if (next == '\n')
						continue;
					actChar = '\n';
				}
				if (actChar == '\n') break;
			}
			if (inQuotes)
			{
				// Toggling makes a doubled backslash literal, so a qualifier after it still closes
				// the quotes.
				if (actChar == '\\') backslashfollows = !backslashfollows;
				else if (actChar == wQualifier)
				{
					if (!backslashfollows)
					{
						// A doubled qualifier is an escaped qualifier: the flag makes the second
						// one leave the quotes open.
						if (reader.Peek() == wQualifier)
						{
							backslashfollows = true;
						}
						else inQuotes = false;
					}
					else backslashfollows = false;
				}
				else backslashfollows = false;
			}
			else if (actChar == wQualifier) 
			{
				backslashfollows = false;
				inQuotes = true;
			}
			// The raw text is kept, qualifiers and backslashes included; only line terminators
			// outside quotes are dropped.
			actLine.Append(actChar);
		}
		return actLine.ToString();
	}
}
