namespace MelnoTec.Common.Base.CSV
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>CSV data cache.</summary>
    public class CsvData
    {
        /// <summary>CSV headers.</summary>
        public string[] Headers;

        /// <summary>CSV data.</summary>
        public string[][] Data;

        /// <summary>original file lines</summary>
        public string[] OrigLine;
    }

    /// <summary>CSV reader.</summary>
    public class CsvReader
    {
        /// <summary>Default encoding.</summary>
        private string encoding;

        /// <summary>Field separator.</summary>
        private char separator;

        /// <summary>Bracket.</summary>
        private char bracket;

        /// <summary>Has CSV header.</summary>
        private bool hasHeader;

        /// <summary>Num of rows to skip.</summary>
        private int skipRows;

        /// <summary>Keep lines of the file.</summary>
        private bool keepLine;

        /// <summary>Initializes a new instance of the <see cref="CsvReader" /> class.</summary>
        public CsvReader()
        {
            // ISO-8859-1 is used both to encode strings in CreateStream and to decode the stream,
            // so strings make the round trip without loss.
            this.encoding = "ISO-8859-1";
            this.separator = ';';
            this.bracket = '\"';
            this.hasHeader = false;
            this.skipRows = 0;
        }

        /// <summary>Creates a memory stream using a string.</summary>
        /// <param name="str">The string.</param>
        /// <returns>Memory stream.</returns>
        private Stream CreateStream(string str)
        {
            Encoding enc = System.Text.Encoding.GetEncoding(encoding);
            MemoryStream stream = new MemoryStream();
            // The writer is not disposed because that would close the MemoryStream the caller
            // still needs.
            StreamWriter writer = new StreamWriter(stream, enc);
            writer.Write(str);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>Reads csv from string.</summary>
        /// <param name="str">The string.</param>
        /// <param name="csv">CsvData.</param>
        public void Read(string str, ref CsvData csv)
        {
            using (Stream stream = this.CreateStream(str))
            {
                this.Read(stream, ref csv);
            }
        }

        /// <summary>Reads csv from stream.</summary>
        /// <param name="stream">Stream to read from.</param>
        /// <param name="csv">CsvData.</param>
        /// <param name="close">specifies whether to close the stream before returning</param>
        /// <param name="maxRowCount">Maximum number of data rows to read.</param>
        public void Read(Stream stream, ref CsvData csv, bool close = true, int? maxRowCount = null)
        {
            // This is the global-namespace CsvReader that does the low-level parsing, not this
            // class.
            global::CsvReader csvStream = new global::CsvReader(stream, this.encoding, this.separator, this.bracket);

            // Headers
            List<string> csvHeaders = new List<string>();

            // skip rows
            for (int i = 0; i < this.SkipRows; i++)
            {
                if (csvStream.HasMore())
                {
                    csvStream.ReadRecord();
                }
                else
                {
                    break;
                }
            }

            if (hasHeader)
            {
                if (csvStream.HasMore())
                {
                    csvHeaders = csvStream.ReadRecord();
                }
            }

            // Empty header names become a single space, so every header is non-empty.
            for (int i = 0; i < csvHeaders.Count; i++)
            {
                if (string.IsNullOrEmpty(csvHeaders[i]))
                    csvHeaders[i] = " ";
            }

            // Data
            List<string[]> csvData = new List<string[]>();

            // origLine
            List<string> origLine = new List<string>();

            // max row count
            while (csvStream.HasMore())
            {
                // maxRowCount counts data rows only; header and skipped rows do not count. A value
                // of 0 reads no data.
                if (maxRowCount.HasValue && maxRowCount.Value <= csvData.Count)
                    break;

                List<string> data = csvStream.ReadRecord();

                // Rows wider than the header row get generated names, so Headers is at least as
                // long as the widest row. Shorter rows are not padded.
                while (data.Count > csvHeaders.Count)
                {
                    csvHeaders.Add(FormatHeader(csvHeaders.Count));
                }

                csvData.Add(data.ToArray());

                if (KeepLine)
                    origLine.Add(csvStream.GetCurrentLine());
            }

            if (close)
                csvStream.Close();

            csv.Headers = csvHeaders.ToArray();
            csv.Data = csvData.ToArray();

            if (KeepLine)
                csv.OrigLine = origLine.ToArray();
        }

        /// <summary>Formats a header (e.g. creates header A for column 1) </summary>
        /// <param name="col">Columns (zero based).</param>
        /// <returns>Column letter (base 1).</returns>
        private string FormatHeader(int col)
        {
            StringBuilder name = new StringBuilder();

            // This produces spreadsheet-style bijective base-26 names: 0 gives A, 25 gives Z, 26
            // gives AA, 27 gives AB, and 701 gives ZZ.
            do
            {
                char c = (char)('A' + col % 26);
                name.Insert(0, c);
                col /= 26;
                // The decrement after dividing is what makes the numbering bijective, so that 26
                // maps to AA rather than BA.
                col--;
            }
            while (col >= 0);

            return name.ToString();
        }

        /// <summary>Gets or sets the default encoding.</summary>
        public string Encoding
        {
            get { return this.encoding; }
            set { this.encoding = value; }
        }

        /// <summary>Gets or sets the field separator.</summary>
        public char Separator
        {
            get { return this.separator; }
            set { this.separator = value; }
        }

        /// <summary>Gets or sets the bracket.</summary>
        public char Bracket
        {
            get { return this.bracket; }
            set { this.bracket = value; }
        }

        /// <summary>Gets or sets how mamy rows to skip.</summary>
        public int SkipRows
        {
            get { return this.skipRows; }
            set { this.skipRows = value; }
        }

        /// <summary>Sets if the CSV has headers or not.</summary>
        public bool Header
        {
            set { this.hasHeader = value; }
        }

        /// <summary>Gets or sets if the CSV lines should be copied</summary>
        public bool KeepLine
        {
            get { return this.keepLine; }
            set { this.keepLine = value; }
        }
    }
}
