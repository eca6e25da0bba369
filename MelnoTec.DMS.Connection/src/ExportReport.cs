/*
 * Builds a plain-text summary of an export and checks that such a summary has not been altered.
 * Code in this assembly fills an ExportReport through the Append overloads with parameters,
 * results, messages, file records and errors. Save then lays these out as sorted, column-aligned
 * sections, computes an MD5 over a salt constant followed by that text, and writes the text and a
 * trailing "HASH;1;<hex>" line as UTF-8. VerifyHash reads such a file back, splits off the last
 * line and recomputes the same salted hash to compare with the stored hex value. The smaller
 * classes only carry the strings that Save formats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// generic name value pair, which is used in ExportReport class
    /// </summary>
    public class ExportReportParameter : ExportReportNameValuePair
    {
        public ExportReportParameter(string name, string value) : base(name, value) { }
        public ExportReportParameter(string name, long value) : base(name, value) { }
    }

    /// <summary>
    /// generic name value pair, which is used in ExportReport class
    /// </summary>
    public class ExportReportResult : ExportReportNameValuePair
    {
        public ExportReportResult(string name, long value) : base(name, value) { }
        public ExportReportResult(string name, DateTime value) : base(name, value) { }
    }

    /// <summary>
    /// generic name value pair, which is used in ExportReport class
    /// </summary>
    public class ExportReportNameValuePair
    {
        public string Name { get; private set; }
        /// <summary>
        /// Value stays settable after construction, while Name is fixed; Save sorts by Name and
        /// pads it, and prints Value unpadded after the " : " separator.
        /// </summary>
        public string Value { get; set; }

        public ExportReportNameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }
        /// <summary>
        /// Renders the number with the invariant culture, so 1234567 becomes "1234567" with no
        /// group separators, whatever the current thread culture is.
        /// </summary>
        public ExportReportNameValuePair(string name, long value) : this(name, value.ToString(CultureInfo.InvariantCulture)) { }
        /// <summary>
        /// Formats as day.month.year followed by hour:minute:second on a 24-hour clock, again
        /// culture-independent, so the report text does not depend on the machine's regional
        /// settings.
        /// </summary>
        public ExportReportNameValuePair(string name, DateTime value) : this(name, value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)) { }

    }

    /// <summary>
    /// reports a message, which will be logged by ExportReport class
    /// </summary>
    public class ExportReportMessage
    {
        public string Message { get; private set; }

        public ExportReportMessage(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// holds information about a single file, which was processed during an export action
    /// </summary>
    public class ExportReportFile
    {
        public string Name { get; private set; }
        public string DMSPath { get; private set; }
        public string FileHash { get; private set; }
        public string Version { get; set; }

        public string MetaFilePath { get; set; }
        public string MetaFileHash { get; set; }

        public string LocalPathOfBinaryData { get; set; }

        /// <summary>
        /// Passes no version, so the hash is taken from the FileDataInfo and Version becomes empty.
        /// </summary>
        public ExportReportFile(FileDataInfo fileDataInfo) : this(fileDataInfo, null)
        {            
        }

        /// <summary>
        /// When a VersionInfo is given, its hash and version replace the file's own hash, so the
        /// report records the hash of that specific version; name and DMS path always come from the
        /// FileDataInfo.
        /// </summary>
        public ExportReportFile(FileDataInfo fileDataInfo, VersionInfo versionInfo)
        {
            Name = fileDataInfo.Name;
            DMSPath = fileDataInfo.Path;

            if (versionInfo == null)
            {
                FileHash = fileDataInfo.Hash;
                Version = string.Empty;
            }
            else
            {
                FileHash = versionInfo.Hash;
                Version = versionInfo.Version;
            }

            // The optional fields start as empty strings rather than null, because Save reads the
            // Length of every field to size the columns.
            LocalPathOfBinaryData = string.Empty;

            MetaFileHash = string.Empty;
            MetaFilePath = string.Empty;
        }
    }


    /// <summary>
    /// every error that occure during an export is written to the checksum-file with source and message in same line
    /// </summary>
    public class ExportReportError
    {
        public string Source { get; private set; }
        public ErrorType Type { get; private set; }
        public enum ErrorType
        {
            Failed,
            PermissionDenied,
            MissingMetadata,
            MissingVersionData,
            UnrequestedFileDownload,
            UnknownFileDownload,
            MissingFileDownload,
            FileDataCorrupted
        }

        /// <summary>
        /// Source is printed as the first column of the error table in Save; Type selects the text
        /// shown by Description.
        /// </summary>
        public ExportReportError(string source, ErrorType type)
        {
            Source = source;
            Type = type;
        }

        /// <summary>
        /// Maps Type to a text passed through tr._; a value outside the named members, such as an
        /// integer cast to ErrorType, falls through to the default text.
        /// </summary>
        public string Description
        {
            get
            {
                switch (Type)
                {
                    case ErrorType.Failed:
                        return tr._("Export fehlgeschlagen");
                    case ErrorType.PermissionDenied:
                        return tr._("Zugriff verweigert");
                    case ErrorType.MissingMetadata:
                        return tr._("Fehlende Metadaten");
                    case ErrorType.MissingVersionData:
                        return tr._("Fehlende Versionsinformationen");
                    case ErrorType.UnrequestedFileDownload:
                        return tr._("Download für nicht angeforderten Typ erhalten");
                    case ErrorType.UnknownFileDownload:
                        return tr._("Keine Downloadinformationen gefunden");
                    case ErrorType.MissingFileDownload:
                        return tr._("Angeforderten Download nicht erhalten");
                    case ErrorType.FileDataCorrupted:
                        return tr._("Fehlerhafte Daten gelesen");
                    default:
                        return tr._("Unbekannter Fehler");
                }
            }
        }
    }


    /// <summary>
    /// generates an report after the export is finished, contains export parameters, results and a list of all actions (for example created files)
    /// </summary>
    public class ExportReport
    {
        /// <summary>
        /// Each label is a property rather than a constant, so tr._ is called again every time Save
        /// reads a label.
        /// </summary>
        internal static class ExportReportTexts
        {
            internal static string Title { get { return tr._("Zusammenfassung des Exports"); } }
            internal static string Parameters { get { return tr._("Parameter:"); } }
            internal static string Results { get { return tr._("Ergebnisse:"); } }
            internal static string Messages { get { return tr._("Ausgegebene Nachrichten:"); } }
            internal static string Files { get { return tr._("Exportierte Dateien:"); } }

            internal static string Col_Name { get { return tr._("Name"); } }
            internal static string Col_DmsPath { get { return tr._("DMS-Pfad"); } }
            internal static string Col_Version { get { return tr._("Version"); } }
            internal static string Col_Hash { get { return tr._("Hashwert der exportierten Datei"); } }
            internal static string Col_LocalFile { get { return tr._("Pfad der exportierten Datei"); } }
            internal static string Col_MetaHash { get { return tr._("Hashwert der Metadaten"); } }
            internal static string Col_MetaFile { get { return tr._("Pfad der Metadatendatei"); } }

            #region Export Parameters and Results
            internal static string Export_Finished { get { return tr._("Export beendet"); } }
            internal static string Export_Started { get { return tr._("Export gestartet"); } }
            internal static string Export_Mode { get { return tr._("Export-Modus"); } }
            internal static string Num_Of_Files { get { return tr._("Anzahl exportierter Dateien"); } }
            internal static string Exported_Directory { get { return tr._("Exportiertes Verzeichnis"); } }
            internal static string Target_Directory { get { return tr._("Zielverzeichnis"); } }
            internal static string Server { get { return tr._("Uri des Servers"); } }
            internal static string Server_Id { get { return tr._("Id des Servers"); } }
            internal static string User { get { return tr._("Name des Benutzers"); } }
            internal static string Machine { get { return tr._("Name des Rechners"); } }
            internal static string Target_Repository { get { return tr._("Exportiert in Repository"); } }
            #endregion

            internal static string Errors { get { return tr._("Export nicht erfolgreich:"); } }
            internal static string Col_ErrorSource { get { return tr._("Fehlerquelle"); } }
            internal static string Col_ErrorDescription { get { return tr._("Beschreibung"); } }
        }

        /// <summary>
        /// Prepended to the report text before hashing, both in Save and in VerifyHash, so a stored
        /// hash can only be reproduced with this same value.
        /// </summary>
        private const string s_HashSalt = "<REPORT_HASH_SALT>";
        /// <summary>
        /// Written as the second field of the trailing hash line to tag the algorithm; VerifyHash
        /// only checks that three fields exist and compares the third.
        /// </summary>
        private const string s_HashId_MD5 = "1";

        /// <summary>
        /// These lists are filled in Append call order; Save sorts m_Files in place, whereas
        /// parameters and results are sorted on a copy.
        /// </summary>
        private List<ExportReportParameter> m_Parameters = new List<ExportReportParameter>();
        private List<ExportReportResult> m_Results = new List<ExportReportResult>();
        private List<ExportReportMessage> m_Messages = new List<ExportReportMessage>();
        private List<ExportReportFile> m_Files = new List<ExportReportFile>();
        private List<ExportReportError> m_errors = new List<ExportReportError>();

        internal ExportReport()
        {
        }

        /// <summary>
        /// Every Append overload skips null, so callers can pass optional entries without checking
        /// them first.
        /// </summary>
        internal void Append(ExportReportParameter parameter)
        {
            if (parameter != null)
            {
                m_Parameters.Add(parameter);
            }
        }

        internal void Append(ExportReportResult result)
        {
            if (result != null)
            {
                m_Results.Add(result);
            }
        }

        internal void Append(ExportReportMessage message)
        {
            if (message != null)
            {
                m_Messages.Add(message);
            }
        }

        internal void Append(ExportReportFile file)
        {
            if (file != null)
            {
                m_Files.Add(file);
            }
        }

        internal void Append(ExportReportError error)
        {
            if (error != null)
            {
                m_errors.Add(error);
            }
        }

        /// <summary>
        /// Writes the sections in a fixed order: title, parameters, results, messages, files if
        /// any, errors if any, then the hash line. The hashed text is exactly the StringBuilder
        /// content, which ends with a line break; the extra Environment.NewLine placed before the
        /// hash line is the one VerifyHash later finds as the last line break. An existing file
        /// with the same name is overwritten.
        /// </summary>
        internal void Save(String fullFileName)
        {
            var fileContent = new StringBuilder();

            // Title
            fileContent.AppendLine(ExportReportTexts.Title);
            fileContent.AppendLine();

            // Parameters
            AppendNameValuePairList(fileContent, m_Parameters, ExportReportTexts.Parameters);

            // Results
            AppendNameValuePairList(fileContent, m_Results, ExportReportTexts.Results);

            // Messages
            var messageFormat = "    {0}";
            fileContent.AppendLine(ExportReportTexts.Messages);
            foreach (var message in m_Messages)
            {
                // Each line of a multi-line message becomes its own indented row; splitting on
                // "\n" with RemoveEmptyEntries drops blank lines, so "a\n\nb" yields two rows.
                foreach (var line in message.Message.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    fileContent.AppendFormat(messageFormat, line);
                    fileContent.AppendLine();
                }
            }
            fileContent.AppendLine();

            // Three spaces separate columns, and every file or error row is indented by four
            // spaces, matching the indent used for messages and name-value pairs.
            var columnDelimiter = "   ";
            var filesListMargin = "    ";

            // Exported Files
            if (m_Files.Count > 0)
            {
                // Sort A-Z
                m_Files.Sort((f1, f2) =>
                {
                    // Orders by DMS path, then by name, then by version text, using
                    // culture-sensitive string comparison, so all versions of one file at one path
                    // end up next to each other.
                    var compVal = f1.DMSPath.CompareTo(f2.DMSPath);
                    if (0 == compVal)
                    {
                        compVal = f1.Name.CompareTo(f2.Name);
                    }
                    if (0 == compVal)
                    {
                        compVal = f1.Version.CompareTo(f2.Version);
                    }

                    return compVal;
                });
                
                // Get Format
                var maxNameLength = m_Files.Select((file) => { return file.Name.Length; }).Max();
                // Each width is the longest value in its column. A width of 0, for example Version
                // when no file was given a VersionInfo, removes that column from both the header
                // and the rows, because AppendColumnHeader and AppendColumnData test the same
                // width.
                var maxDmsPathLength = m_Files.Select((file) => { return file.DMSPath.Length; }).Max();
                var maxVersionLength = m_Files.Select((file) => { return file.Version.Length; }).Max();
                var maxLocalPathLength = m_Files.Select((file) => { return file.LocalPathOfBinaryData.Length; }).Max();
                var maxHashLength = m_Files.Select((file) => { return file.FileHash.Length; }).Max();
                var maxMetaFilePathLength = m_Files.Select((file) => { return file.MetaFilePath.Length; }).Max();
                var maxMetaHashLength = m_Files.Select((file) => { return file.MetaFileHash.Length; }).Max();

                // Add header
                fileContent.AppendLine(ExportReportTexts.Files);
                fileContent.Append(filesListMargin);
                // messageFormat is reused here as the format of the Name column. The first column
                // gets no delimiter because the margin already precedes it.
                messageFormat = AppendColumnHeader(fileContent, maxNameLength, ExportReportTexts.Col_Name, string.Empty);
                var dmsPathFormat = AppendColumnHeader(fileContent, maxDmsPathLength, ExportReportTexts.Col_DmsPath, columnDelimiter);
                var versionFormat = AppendColumnHeader(fileContent, maxVersionLength, ExportReportTexts.Col_Version, columnDelimiter);
                var hashFormat = AppendColumnHeader(fileContent, maxHashLength, ExportReportTexts.Col_Hash, columnDelimiter);
                var localPathFormat = AppendColumnHeader(fileContent, maxLocalPathLength, ExportReportTexts.Col_LocalFile, columnDelimiter);
                var metaHashFormat = AppendColumnHeader(fileContent, maxMetaHashLength, ExportReportTexts.Col_MetaHash, columnDelimiter);
                var metaFilePathFormat = AppendColumnHeader(fileContent, maxMetaFilePathLength, ExportReportTexts.Col_MetaFile, columnDelimiter);

                fileContent.AppendLine();
                foreach (var file in m_Files)
                {
                    fileContent.Append(filesListMargin);
                    // The widths passed here must be the same ones given to the header calls,
                    // otherwise a column could appear in the header but not in the rows, or the
                    // reverse.
                    AppendColumnData(fileContent, string.Empty, messageFormat, maxNameLength, file.Name);
                    AppendColumnData(fileContent, columnDelimiter, dmsPathFormat, maxDmsPathLength, file.DMSPath);
                    AppendColumnData(fileContent, columnDelimiter, versionFormat, maxVersionLength, file.Version);
                    AppendColumnData(fileContent, columnDelimiter, hashFormat, maxHashLength, file.FileHash);
                    AppendColumnData(fileContent, columnDelimiter, localPathFormat, maxLocalPathLength, file.LocalPathOfBinaryData);
                    AppendColumnData(fileContent, columnDelimiter, metaHashFormat, maxMetaHashLength, file.MetaFileHash);
                    AppendColumnData(fileContent, columnDelimiter, metaFilePathFormat, maxMetaFilePathLength, file.MetaFilePath);
                    fileContent.AppendLine();
                }
            }

            //Errors
            if(0 < m_errors.Count)
            {
                // A null Source counts as width 0. The description column is sized from the texts
                // returned by tr._ for the recorded error types.
                var maxErrorSourceLength = m_errors.Max(e => e.Source?.Length ?? 0);
                var maxDescriptionLength = m_errors.Max(e => e.Description?.Length ?? 0);

                fileContent.AppendLine();
                fileContent.AppendLine(ExportReportTexts.Errors);
                fileContent.Append(filesListMargin);
                var sourceFormat = AppendColumnHeader(fileContent, maxErrorSourceLength, ExportReportTexts.Col_ErrorSource, string.Empty);
                var descFormat = AppendColumnHeader(fileContent, maxDescriptionLength, ExportReportTexts.Col_ErrorDescription, columnDelimiter);
                fileContent.AppendLine();
                foreach (var error in m_errors)
                {
                    fileContent.Append(filesListMargin);
                    AppendColumnData(fileContent, string.Empty, sourceFormat, maxErrorSourceLength, error.Source);
                    AppendColumnData(fileContent, columnDelimiter, descFormat, maxDescriptionLength, error.Description);
                    fileContent.AppendLine();
                }

            }

            // Hash
            var hash = Hash.CalculateHash(s_HashSalt + fileContent, HashType.MD5, Encoding.UTF8);
            // The hex text of the MD5 over the salt plus the report is appended after a separating
            // line break, as three ;-separated fields, which is the layout VerifyHash expects.
            var hashString = hash.ToHexString();
            File.WriteAllText(fullFileName,
                fileContent + Environment.NewLine
                            + "HASH" + ";"
                            + s_HashId_MD5 + ";"
                            + hashString,
                Encoding.UTF8);
        }

        private static void AppendNameValuePairList(StringBuilder fileContent, IEnumerable<ExportReportNameValuePair> list, string header)
        {
            // Copies the input first, so sorting does not reorder the report's own parameter or
            // result list.
            var ordered = new List<ExportReportNameValuePair>(list);
            ordered.Sort((p1, p2) =>
            {
                return p1.Name.CompareTo(p2.Name);
            });

            // The name column is padded to the longest name. For example, with names "Server" and
            // "User" the width is 6, giving "    {0,-6} : {1}" and a row such as "    User   :
            // value".
            var maxColumnLength = ordered.Select((parameter) => { return parameter.Name.Length; }).Max();
            var messageFormat = "    {0," + "-" + maxColumnLength.ToString() + "}"
                          + " : "
                          + "{1}";
            fileContent.AppendLine(header);
            foreach (var param in ordered)
            {
                fileContent.AppendFormat(messageFormat, param.Name, param.Value);
                fileContent.AppendLine();
            }
            fileContent.AppendLine();
        }

        /// <summary>
        /// Returns true only when the text before the last Environment.NewLine, salted and hashed
        /// with MD5, matches the third ;-separated field of the text after it. For a file written
        /// by Save, that last line break is the one inserted before the HASH line, so the remaining
        /// text equals the hashed content exactly. A file with no line break, or whose last line
        /// does not split into exactly three fields, yields false. The comparison is
        /// case-sensitive.
        /// </summary>
        public static bool VerifyHash(String fileName)
        {
            var fileContent = File.ReadAllText(fileName, Encoding.UTF8);
            var lastNewLine = fileContent.LastIndexOf(Environment.NewLine);
            if (-1 < lastNewLine)
            {
                // hashLine still begins with the line break, which only affects the first field;
                // that field is never compared.
                var hashLine = fileContent.Substring(lastNewLine);
                fileContent = fileContent.Substring(0, lastNewLine);
                var parts = hashLine.Split(new char[] { ';' });
                if (parts.Length == 3)
                {
                    var hash = Hash.CalculateHash(s_HashSalt + fileContent, HashType.MD5, Encoding.UTF8);
                    var hashString = hash.ToHexString();
                    return (string.Compare(hashString, parts[2]) == 0);
                }
            }

            return false;
        }

        /// <summary>
        /// Writes nothing for a column of width 0, which keeps each row consistent with the header
        /// built by AppendColumnHeader from the same width.
        /// </summary>
        private static void AppendColumnData(StringBuilder fileContent, string columnDelimiter, string format, int maxLength, string data)
        {
            if(0 < maxLength)
            {
                fileContent.Append(columnDelimiter);
                fileContent.AppendFormat(format, data);
            }
        }

        /// <summary>
        /// Returns a left-aligned format whose width is the larger of the widest data value and the
        /// header text, so header and data cells line up. For example, a widest name of 12 with
        /// header "Name" gives "{0,-12}", and a widest name of 2 gives "{0,-4}". With width 0
        /// nothing is written and an empty format is returned, which AppendColumnData then never
        /// uses.
        /// </summary>
        private static string AppendColumnHeader(StringBuilder fileContent, int maxLength, string header, string columnDelimiter)
        {
            var format = string.Empty;

            if (0 < maxLength)
            {
                format = "{0,-" + Math.Max(maxLength, header.Length).ToString() + "}";

                fileContent.Append(columnDelimiter);
                fileContent.AppendFormat(format, header);
            }

            return format;
        }

    }


}
