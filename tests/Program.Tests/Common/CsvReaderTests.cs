using System;
using System.IO;
using System.Text;
using MelnoTec.Common.Base.CSV;
using Xunit;

namespace Program.Tests.Common
{
    public class CsvReaderTests
    {
        private static CsvData Read(string text, CsvReader reader)
        {
            var csv = new CsvData();
            reader.Read(text, ref csv);
            return csv;
        }

        [Fact]
        public void ReadsHeaderAndRowsWithQuotedSeparators()
        {
            CsvData csv = Read("Name;City\r\nMeyer;\"Berlin; Mitte\"\r\nSchulz ; Hamburg\r\n", new CsvReader { Header = true });

            Assert.Equal(new[] { "Name", "City" }, csv.Headers);
            Assert.Equal(2, csv.Data.Length);
            Assert.Equal(new[] { "Meyer", "Berlin; Mitte" }, csv.Data[0]);
            Assert.Equal(new[] { "Schulz", "Hamburg" }, csv.Data[1]);
        }

        [Fact]
        public void SkipsRowsNamesExtraColumnsAndStopsAtMaxRowCount()
        {
            var reader = new CsvReader { Header = true, SkipRows = 1, KeepLine = true };
            var csv = new CsvData();
            using (var stream = new MemoryStream(Encoding.GetEncoding("ISO-8859-1").GetBytes("title\nA;B\n1;2;3;4\n5;6\n7;8\n")))
            {
                reader.Read(stream, ref csv, true, 2);
            }

            Assert.Equal(new[] { "A", "B", "C", "D" }, csv.Headers);
            Assert.Equal(2, csv.Data.Length);
            Assert.Equal(new[] { "5", "6" }, csv.Data[1]);
            Assert.Equal(new[] { "1;2;3;4", "5;6" }, csv.OrigLine);
        }

        [Fact]
        public void QuotedFieldSpansLinesAndUnclosedQuoteFails()
        {
            CsvData csv = Read("1;\"two\nlines\";3\n", new CsvReader());
            Assert.Equal(new[] { "1", "two\nlines", "3" }, csv.Data[0]);

            Exception ex = Assert.ThrowsAny<Exception>(() => Read("x\n1;\"open\n", new CsvReader()));
            Assert.Contains("Unusable data at line 1", ex.Message);
        }

        [Fact]
        public void ConfiguredBracketQuotesFieldsAndIsEscapedByDoubling()
        {
            CsvData csv = Read("'Meier, Karl',Hauptstr. 1,'O''Brien'\n", new CsvReader { Separator = ',', Bracket = '\'' });
            Assert.Equal(new[] { "Meier, Karl", "Hauptstr. 1", "O'Brien" }, csv.Data[0]);
        }

        [Fact]
        public void QuotedFieldsReadAsWrittenWithDoubledQuoteAsOne()
        {
            CsvData csv = Read("\"Er sagte \"\"Hallo\"\"\";\"C:\\Temp\"\n", new CsvReader());
            Assert.Equal(new[] { "Er sagte \"Hallo\"", "C:\\Temp" }, csv.Data[0]);
        }
    }
}
