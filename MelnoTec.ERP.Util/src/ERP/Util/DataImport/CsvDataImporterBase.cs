/*
 * Base for CSV importers. It holds the CSV options as plain properties and copies them into its
 * CsvReader only when a derived class calls UpdateReader. It also writes header-only templates,
 * prepares the input stream, and makes column names non-empty and unique, optionally restricted to
 * safe characters.
 */
using MelnoTec.Common.Base.CSV;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MelnoTec.ERP.Util.DataImport
{
    public abstract class CsvDataImporterBase : DataImporterBase
    {
        private bool m_withHeader;

        private int m_skipRows;

        private CsvReader m_reader;

        private char m_bracket;

        private char m_separator;

        private string m_encoding;

        /// <summary>
        /// Stored and exposed, but not copied into the reader by UpdateReader.
        /// </summary>
        private string m_culture;

        public override string Extension => ".csv";

        public override string FileFilter => Common.Translator._("CSV-Dateien") + "|*.csv";

        public bool WithHeader
        {
            get => m_withHeader;
            set => m_withHeader = value;
        }

        public int SkipRows
        {
            get => m_skipRows;
            set => m_skipRows = value;
        }


        public char Bracket
        {
            get => m_bracket;
            set => m_bracket = value;
        }


        public char Separator
        {
            get => m_separator;
            set => m_separator = value;
        }

        public string Encoding
        {
            get => m_encoding;
            set => m_encoding = value;
        }

        public string Culture
        {
            get => m_culture;
            set => m_culture = value;
        }

        protected CsvReader Reader => m_reader;

        /// <summary>
        /// The reader's ISO-8859-1 default is mirrored into Encoding so the property and the reader
        /// agree; Separator and Bracket start as '\0' until set.
        /// </summary>
        public CsvDataImporterBase()
        {
            m_reader = new CsvReader();

            Reader.Encoding = "ISO-8859-1";
            m_encoding = Reader.Encoding;
        }

        /// <summary>
        /// Must be called after changing options and before reading; Culture is not passed on.
        /// </summary>
        protected void UpdateReader()
        {
            Reader.Header = WithHeader;
            Reader.Encoding = Encoding;
            Reader.Separator = Separator;
            Reader.Bracket = Bracket;
            Reader.SkipRows = SkipRows;
        }

        /// <summary>
        /// Writes a single line of display names, each quoted through CSVHelper and joined by
        /// Separator, in the encoding named by Encoding. Disposing the StreamWriter also closes s.
        /// </summary>
        public override void CreateTemplate(Stream s, IEnumerable<DataImportField> fields)
        {
            List<string> headers = new List<string>();
            foreach (var field in fields)
            {
                headers.Add(CSVHelper.GetCSVString(field.DisplayName, Separator, Bracket, false));
            }
            string headerString = string.Join(Separator.ToString(), headers);

            using (var writer = new StreamWriter(s, System.Text.Encoding.GetEncoding(Encoding)))
            {
                writer.WriteLine(headerString);
            }
        }

        /// <summary>
        /// A copy is made when requested or when the source cannot seek, so a stream that can seek
        /// is always available for later reads.
        /// </summary>
        public override void SetStream(Stream str, bool copyStream = false)
        {
            if (copyStream || !str.CanSeek)
            {
                Stream = new MemoryStream();
                str.CopyTo(Stream);
            }
            else
            {
                Stream = str;
            }
        }

        /// <summary>
        /// Each header is checked only against the ones before it, so the first occurrence keeps
        /// its name. Display names are only made unique; internal names may also be sanitized.
        /// </summary>
        protected void ModifyHeaders(ref DataImportField[] headers, bool replaceInvalidChars)
        {
            // convert null or whitespace headers to a default name
            // make headers unique
            for (int i = 0; i < headers.Length; i++)
            {
                headers[i].DisplayName = GetHeaderName(headers[i].DisplayName, headers.Take(i).Select(s => s.DisplayName), false);
                headers[i].InternalName = GetHeaderName(headers[i].InternalName, headers.Take(i).Select(s => s.InternalName), replaceInvalidChars);
            }
        }

        /// <summary>
        /// Blank names become "Empty". When sanitizing, FormD splits accents off and drops them,
        /// letters stay, and digits or spaces stay unless they come first; every other character
        /// becomes "_", so "1 Größe" becomes "_ Große". Then 2, 3 and so on are appended until the
        /// name is unused: with "Name" and "Name2" taken, "Name" becomes "Name3".
        /// </summary>
        private string GetHeaderName(string baseName, IEnumerable<string> usedValue, bool replaceInvalidChars)
        {
            if (string.IsNullOrWhiteSpace(baseName))
            {
                baseName = "Empty";
            }

            string newName = baseName;
            if (replaceInvalidChars)
            {
                string normalized = baseName.Normalize(NormalizationForm.FormD);
                StringBuilder sb = new StringBuilder();
                for (int j = 0; j < normalized.Length; j++)
                {
                    char currChar = normalized[j];
                    if (CharUnicodeInfo.GetUnicodeCategory(currChar) != UnicodeCategory.NonSpacingMark)
                    {
                        // allow Letters
                        // allow digits and blanks but not at the start
                        if (char.IsLetter(currChar)
                            || (sb.Length != 0 && (char.IsNumber(currChar) || currChar == ' ')))
                        {
                            sb.Append(currChar);
                        }
                        else
                        {
                            sb.Append("_");
                        }
                    }
                }
                newName = sb.ToString();
            }

            int i = 2;
            string columnName = newName;
            while (usedValue != null && usedValue.Contains(columnName))
            {
                columnName = newName + i;
                i++;
            }
            return columnName;
        }
    }
}
