using System;
using System.IO;
using System.Linq;
using System.Text;
using MelnoTec.ERP.Util.DataImport;
using Xunit;

namespace Program.Tests.ErpUtil
{
    /// <summary>
    /// Data files read for the ERP import as 021 (ErpFileImportTask) and 026 (FileImportHelper,
    /// MgmtEditDataImportModel) read them: DataImporterFactory.GetImporterForType with the type and
    /// the configuration JSON, SetStream, GetData.
    /// </summary>
    public class DataImportTests
    {
        /// <summary>
        /// The importer is chosen by type and configuration JSON first, and only then given the
        /// data.
        /// </summary>
        static DataImporterBase Open(string type, string config, byte[] content)
        {
            DataImporterBase importer = DataImporterFactory.GetImporterForType(type, config);
            importer.SetStream(new MemoryStream(content));
            return importer;
        }

        static string[][] Read(DataImporterBase importer, out DataImportField[] fields, out string message)
        {
            importer.GetData(null, out string[][] data, out fields, out message);
            return data;
        }

        [Fact]
        public void Csv_file_is_read_with_the_configured_header_separator_quote_and_culture()
        {
            // SkipRows 1 drops the "Export vom" line ahead of the header. The quote character is
            // '"' and the culture is en-US.
            string config = "{\"WithHeader\":true,\"Encoding\":\"utf-8\",\"Separator\":\",\",\"Bracket\":\"\\\"\",\"SkipRows\":1,\"Culture\":\"en-US\"}";
            byte[] file = Encoding.UTF8.GetBytes("Export vom 01.02.2024\r\nName,Straße Nr.,Betrag\r\n\"Meier, Karl\",Hauptstr. 1,\"1,50\"\r\nSchulz,Ring 2,3\r\n");

            using (var importer = (GenericCsvDataImporter)Open(".csv", config, file))
            {
                string[][] data = Read(importer, out DataImportField[] fields, out string message);

                Assert.Null(message);
                Assert.Equal("en-US", importer.Culture);
                Assert.Equal(new[] { "Name", "Straße Nr.", "Betrag" }, fields.Select(f => f.DisplayName));
                // Internal names are column names the server can take: other characters become '_'.
                Assert.Equal(new[] { "Name", "Straße Nr_", "Betrag" }, fields.Select(f => f.InternalName));
                // Quoted cells keep their commas, and "1,50" stays text rather than becoming a
                // number.
                Assert.Equal(new[] { "Meier, Karl", "Hauptstr. 1", "1,50" }, data[0]);
                Assert.Equal(new[] { "Schulz", "Ring 2", "3" }, data[1]);
            }
        }

        [Fact]
        public void Csv_settings_an_unknown_culture_keeps_the_rest_and_no_usable_config_means_reader_defaults()
        {
            // The unknown culture falls back to de-DE, while the separator, skip rows and header
            // flag from the same JSON still apply.
            using (var importer = (GenericCsvDataImporter)DataImporterFactory.GetImporterForType(".csv", "{\"WithHeader\":false,\"Encoding\":\"utf-8\",\"Separator\":\"|\",\"SkipRows\":2,\"Culture\":\"keine Kultur\"}"))
            {
                Assert.Equal("de-DE", importer.Culture);
                Assert.Equal('|', importer.Separator);
                Assert.Equal(2, importer.SkipRows);
                Assert.False(importer.WithHeader);
            }
            // The type is matched regardless of case. Configuration that is not JSON leaves the
            // defaults: ';', '"', a header row and no skipped rows.
            using (var importer = (GenericCsvDataImporter)DataImporterFactory.GetImporterForType(".CSV", "not json"))
            {
                Assert.Equal(';', importer.Separator);
                Assert.Equal('"', importer.Bracket);
                Assert.True(importer.WithHeader);
                Assert.Equal(0, importer.SkipRows);
            }
        }

        [Fact]
        public void Csv_file_in_windows_1252_named_in_lowercase_keeps_the_euro_sign()
        {
            // The encoding name is given in lowercase.
            string config = "{\"WithHeader\":true,\"Encoding\":\"windows-1252\",\"Separator\":\";\",\"Bracket\":\"\\\"\"}";
            // In windows-1252 the euro sign is a single byte that a UTF-8 reading would not turn
            // back into '€'.
            byte[] file = Encoding.GetEncoding(1252).GetBytes("Betrag\r\n5 €\r\n");

            using (var importer = Open(".csv", config, file))
                Assert.Equal("5 €", Read(importer, out _, out _)[0][0]);
        }

        [Fact]
        public void Csv_rows_that_do_not_fit_the_header_or_are_empty_are_reported()
        {
            // With no configuration the defaults apply, so ';' separates. The third row has two
            // cells against three headings.
            using (var importer = Open(".csv", null, Encoding.UTF8.GetBytes("A;B;C\r\n1;2;3\r\n4;5\r\n")))
            {
                Read(importer, out _, out string message);
                Assert.Contains("Anzahl der Überschriften", message);
            }
            // The last row is only a separator, so both its cells are empty.
            using (var importer = Open(".csv", null, Encoding.UTF8.GetBytes("A;B\r\n1;2\r\n;\r\n")))
            {
                Read(importer, out _, out string message);
                Assert.Contains("leere Zeile", message);
            }
            // Assert.Throws wants exactly Exception, not a subtype.
            Assert.Throws<Exception>(() => DataImporterFactory.GetImporterForType(".xlsx"));
        }

        /// <summary>
        /// Two cards, in versions 3.0 and 2.1. They contain folded lines starting with a space,
        /// quoted-printable values with a soft break at a trailing '=', and the escapes \n and \,
        /// in NOTE.
        /// </summary>
        const string Cards =
            "BEGIN:VCARD\r\n" +
            "VERSION:3.0\r\n" +
            "N:Meier;Karl;;Dr.;\r\n" +
            "FN:Dr. Karl Meier\r\n" +
            "ORG:Meier GmbH;Vertrieb\r\n" +
            "TITLE:Geschäftsführer\r\n" +
            "EMAIL;TYPE=INTERNET,WORK,pref:karl@meier.de\r\n" +
            "EMAIL;TYPE=INTERNET,HOME:karl@home.de\r\n" +
            "TEL;TYPE=WORK,VOICE:+49 30 1234\r\n" +
            "TEL;TYPE=CELL:+49 170 5555\r\n" +
            "TEL;TYPE=WORK,FAX:+49 30 1235\r\n" +
            "ADR;TYPE=WORK:;;Hauptstr. 1;Berlin;BE;10115;Deutschland\r\n" +
            "URL:https://meier.example/\r\n" +
            "BDAY:1970-01-31\r\n" +
            "NOTE:erste Zeile\\nzweite Zeile\\, mit Komma\r\n" +
            "PHOTO;ENCODING=b;TYPE=JPEG:MIICajCCAdOgAwIBAgICBEUwDQYJKoZIhvcNAQEEBQAwdzELMAkGA1UEBhMCVVMxLDAqBgNVBAoTI05l\r\n" +
            " dHNjYXBlIENvbW11bmljYXRpb25zIENvcnBvcmF0aW9uMRwwGgYDVQQLExNJbmZvcm1hdGlvbiBTeXN0\r\n" +
            "END:VCARD\r\n" +
            "BEGIN:VCARD\r\n" +
            "VERSION:2.1\r\n" +
            "N;CHARSET=UTF-8;ENCODING=QUOTED-PRINTABLE:M=C3=BCller;J=C3=B6rg\r\n" +
            "FN:J\r\n" +
            " örg Müller\r\n" +
            "EMAIL;INTERNET:j@mueller.example\r\n" +
            "TEL;HOME:040 777\r\n" +
            "ADR;HOME;ENCODING=QUOTED-PRINTABLE:;;Gartenweg 5;Hamb=\r\n" +
            "urg;;20095;\r\n" +
            "END:VCARD\r\n";

        [Fact]
        public void VCard_file_gives_one_row_of_the_36_columns_per_card()
        {
            using (var importer = Open(".vcf", null, Encoding.UTF8.GetBytes(Cards)))
            {
                string[][] data = Read(importer, out DataImportField[] fields, out string message);

                Assert.Null(message);
                Assert.Equal(36, fields.Length);
                Assert.Equal(2, data.Length);
                // The birthday is expected in the current culture's short date form, so the
                // expectation is built the same way.
                string birthday = new DateTime(1970, 1, 31).ToString("d");
                // Columns are in a fixed order, and one value can fill several of them, as the
                // preferred work e-mail and the work address do here.
                Assert.Equal(new[] {
                    "Dr. Karl Meier", "Meier", "Karl", "Dr.", "Meier GmbH", "Geschäftsführer",
                    "karl@meier.de", "karl@meier.de", "karl@home.de", "",
                    "", "+49 30 1234", "+49 170 5555", "", "",
                    "", "+49 30 1235", "", "",
                    "Hauptstr. 1", "10115", "Berlin", "BE", "Deutschland",
                    "Hauptstr. 1", "10115", "Berlin", "BE", "Deutschland",
                    "", "", "", "", "",
                    "https://meier.example/", birthday }, data[0]);
                // The folded FN and the quoted-printable N and ADR come back joined and decoded.
                // Absent values are "" rather than null.
                Assert.Equal(new[] {
                    "Jörg Müller", "Müller", "Jörg", "", "", "",
                    "j@mueller.example", "", "", "",
                    "040 777", "", "", "040 777", "",
                    "", "", "", "",
                    "Gartenweg 5", "20095", "Hamburg", "", "",
                    "", "", "", "", "",
                    "Gartenweg 5", "20095", "Hamburg", "", "",
                    "", "" }, data[1]);
            }
        }

        /// <summary>
        /// The first line has four cells followed by 27 more ';', which makes 30 separators and 31
        /// cells. Then come the column headings and the records, all in windows-1252.
        /// </summary>
        static byte[] DatevFile(string kind, params string[] records)
        {
            // The first line of the bookkeeping export: 31 cells, the third tells the kind.
            string first = "\"EXTF\";700;" + kind + ";\"Debitoren/Kreditoren\"" + string.Concat(Enumerable.Repeat(";", 27));
            return Encoding.GetEncoding(1252).GetBytes(first + "\r\nKonto;Geschäftspartner;Beschriftung\r\n" + string.Join("\r\n", records) + "\r\n");
        }

        [Fact]
        public void Datev_account_file_prefixes_each_record_with_the_first_line()
        {
            using (var importer = Open("datev-account", null, DatevFile("C", "70000;K1;Müller AG", "70001;K2;Schulz KG")))
            {
                string[][] data = Read(importer, out DataImportField[] fields, out string message);

                Assert.Null(message);
                // 31 first-line cells plus 3 headed record columns gives 34.
                Assert.Equal(34, fields.Length);
                Assert.Equal(new[] { "LogicalKey", "BusinessPartnerKey", "Description" }, fields.Skip(31).Select(f => f.InternalName));
                Assert.Equal("_Diverse Adressnummer", fields[15].InternalName);
                Assert.Equal(2, data.Length);
                // Every row starts with the first line's cells, so the second record also begins
                // with "EXTF".
                Assert.Equal("EXTF", data[1][0]);
                Assert.Equal(new[] { "70001", "K2", "Schulz KG" }, data[1].Skip(31));
            }
        }

        [Fact]
        public void Datev_account_file_of_another_kind_is_refused_and_wider_records_get_extra_columns()
        {
            // Kind "D" is refused, while "C" is read.
            using (var importer = Open("datev-account", null, DatevFile("D", "70000;K1;Müller AG")))
            {
                Read(importer, out _, out string message);
                Assert.Equal("Der Kunden-Typ wird vom Kreditoren-Import nicht unterstützt.", message);
            }
            using (var importer = Open("datev-account", null, DatevFile("C", "70000;K1;Müller AG;x;y")))
            {
                string[][] data = Read(importer, out DataImportField[] fields, out string message);
                Assert.Null(message);
                // Two cells beyond the three headings get generated names, which makes each row 31
                // + 5 = 36 wide.
                Assert.Equal(new[] { "Field 4", "Field 5" }, fields.Skip(34).Select(f => f.InternalName));
                Assert.Equal(36, data[0].Length);
            }
        }
    }
}
