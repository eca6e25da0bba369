/*
 * Base for all importers. Derived classes supply the input stream and GetDataInternal. GetData
 * runs GetDataInternal, then CheckData, and returns the first problem as a message, or null if
 * there is none. Stream.Null stands for no input, which HasData tests and Dispose restores.
 */
using MelnoTec.ERP.Util.DataImport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelnoTec.ERP.Util.DataImport
{
    public abstract class DataImporterBase : IDisposable
    {
        public abstract void SetStream(Stream str, bool copy = false);

        public abstract string Extension { get; }

        public abstract string FileFilter { get; }

        protected abstract void GetDataInternal(int? maxCount, out string[][] data, out DataImportField[] headers);

        private Stream m_inputStream = Stream.Null;

        protected Stream Stream
        {
            get => m_inputStream; set => m_inputStream = value;
        }

        public bool HasData => Stream != Stream.Null;

        public virtual bool CanCreateTemplate => false;

        public virtual void CreateTemplate(Stream s, IEnumerable<DataImportField> fields)
        {
        }

        /// <summary>
        /// A null message means all checks passed; otherwise data and headers are still returned,
        /// together with the first message.
        /// </summary>
        public void GetData(int? maxCount, out string[][] data, out DataImportField[] headers, out string message)
        {
            GetDataInternal(maxCount, out data, out headers);

            message = CheckData(data, headers);
        }


        /// <summary>
        /// An empty default; CheckData uses it only to choose between the two column-count
        /// messages.
        /// </summary>
        public virtual DataImportField[] Fields => Array.Empty<DataImportField>();

        /// <summary>
        /// Checks run in this order and stop at the first failure: blank internal names, duplicate
        /// internal names, then for each row its column count, an all-blank row, and Validate. With
        /// headers A, B, A the message names 'A'.
        /// </summary>
        private string CheckData(string[][] data, DataImportField[] headers)
        {
            // check headers
            if (headers.Any(s => string.IsNullOrWhiteSpace(s.InternalName)))
            {
                return Common.Translator._("Die Datei enthält ungültige Überschriften. Der Import wird abgebrochen.");
            }

            var duplicates = headers.GroupBy(s => s.InternalName).FirstOrDefault(g => g.Count() > 1);
            var headerName = duplicates?.FirstOrDefault()?.InternalName;
            if (headerName != null)
            {
                return Common.Translator._("Eine von Ihnen importierte Datei enthält die Überschrift '{0}' doppelt. Der Import wird abgebrochen.", headerName);
            }

            // check data
            foreach (var line in data)
            {
                // check length of data
                if (line.Length != headers.Length)
                {
                    // When a fixed field set exists, the message speaks of the expected column
                    // count; otherwise it speaks of the number of headers.
                    return Fields?.Any() == true
                        ? Common.Translator._("Die aktuelle Spaltenzahl stimmt nicht mit der erwarteten Spaltenzahl überein. Bitte überprüfen Sie Ihre Datenbasis.")
                        : Common.Translator._("Die aktuelle Spaltenzahl stimmt nicht mit der Anzahl der Überschriften überein. Bitte überprüfen Sie Ihre Datenbasis.");
                }

                // check if all columns are empty
                if (line.All(l => string.IsNullOrWhiteSpace(l)))
                {
                    return Common.Translator._("Datei enthielt eine leere Zeile. Leere Zeilen dürfen nicht enthalten sein.");
                }

                // start specific validation
                if (!Validate(line, out var lineMessage))
                {
                    return lineMessage;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts every row by default; derived importers override it for their own row rules.
        /// </summary>
        protected virtual bool Validate(string[] line, out string message)
        {
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Disposes the input stream once and resets it to Stream.Null, so HasData becomes false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (Stream != Stream.Null)
                    {
                        Stream.Dispose();
                        Stream = Stream.Null;
                    }
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private bool m_disposed;
    }
}
