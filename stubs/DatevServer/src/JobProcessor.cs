// Stand-in for DATEV's processing of a finalized dxso job (part of the DATEV stand-in for 015
// MelnoTec.DATEVconnect): reads the uploaded document set (document.xml), ledger files (LedgerImport
// XML) and documents, writes a protocol entry per finding and sets the job status from them.
// Written from 015's callers, not from DATEV's service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DatevServer
{
    public static class JobProcessor
    {
        public const string Information = "information";
        public const string Warning = "warning";
        public const string Error = "error";

        public static bool TryParseMonth(string month, out DateTime start)
        {
            return DateTime.TryParseExact(month, "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out start);
        }

        /// <summary>
        /// Status 2 when every ledger entry was taken, 4 when some were and others or files
        /// failed, 3 when none was taken.
        /// </summary>
        public static void Process(Job job)
        {
            string expected = job.ImportType == "accountsPayableLedgerImport" ? "accountsPayableLedger" : "accountsReceivableLedger";
            TryParseMonth(job.AccountingMonth, out DateTime month);
            int taken = 0;
            int errors = 0;

            void Add(string type, UploadedFile file, string text)
            {
                if (type == Error)
                    errors++;
                job.Protocol.Add(new ProtocolEntry { Time = DateTime.UtcNow, Type = type, Text = text, Context = job.ImportType, FileName = file?.Name });
            }

            var documents = new Dictionary<UploadedFile, XDocument>();
            foreach (UploadedFile file in job.Files.Where(f => f.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    using (var stream = new MemoryStream(file.Content))
                        documents[file] = XDocument.Load(stream);
                }
                catch (XmlException ex)
                {
                    Add(Error, file, "Die Datei ist kein gültiges XML: " + ex.Message);
                }
            }

            // Files named in a document set (document.xml: extension elements with name or datafile).
            var referenced = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in documents.Where(d => d.Value.Root.Name.LocalName == "archive"))
            {
                var extensions = pair.Value.Descendants().Where(e => e.Name.LocalName == "extension").ToList();
                foreach (string name in extensions.SelectMany(e => new[] { (string)e.Attribute("name"), (string)e.Attribute("datafile") }).Where(n => !String.IsNullOrEmpty(n)))
                {
                    referenced.Add(name);
                    if (!job.Files.Any(f => String.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                        Add(Error, pair.Key, String.Format("Die im Belegsatz genannte Datei '{0}' wurde nicht übertragen.", name));
                }
                Add(Information, pair.Key, String.Format("Belegsatz mit {0} Dokument(en) gelesen.", pair.Value.Descendants().Count(e => e.Name.LocalName == "document")));
            }

            foreach (var pair in documents.Where(d => d.Value.Root.Name.LocalName != "archive"))
            {
                if (pair.Value.Root.Name.LocalName != "LedgerImport")
                {
                    Add(Warning, pair.Key, String.Format("Unbekanntes XML-Format '{0}', die Datei wurde nicht verarbeitet.", pair.Value.Root.Name.LocalName));
                    continue;
                }

                int takenHere = 0;
                foreach (XElement entry in pair.Value.Descendants().Where(e => e.Name.LocalName.EndsWith("Ledger") && Value(e, "date") != null))
                {
                    string date = Value(entry, "date");
                    if (entry.Name.LocalName != expected)
                        Add(Error, pair.Key, String.Format("Der Buchungssatz der Art '{0}' passt nicht zum Auftrag ({1}).", entry.Name.LocalName, job.ImportType));
                    else if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day)
                        || day.Year != month.Year || day.Month != month.Month)
                        Add(Error, pair.Key, String.Format("Das Belegdatum {0} liegt nicht im Buchungsmonat {1}.", date, job.AccountingMonth));
                    else if (!Decimal.TryParse(Value(entry, "amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) || amount == 0)
                        Add(Error, pair.Key, String.Format("Der Buchungssatz vom {0} hat keinen gültigen Betrag.", date));
                    else
                        takenHere++;
                }
                taken += takenHere;
                Add(Information, pair.Key, String.Format("{0} Buchungssatz/-sätze übernommen.", takenHere));
            }

            foreach (UploadedFile file in job.Files.Where(f => !documents.ContainsKey(f) && !f.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
            {
                if (referenced.Contains(file.Name))
                    Add(Information, file, "Beleg übernommen.");
                else
                    Add(Warning, file, "Die Datei gehört zu keinem Belegsatz und wurde nicht verarbeitet.");
            }

            job.Status = taken == 0 ? 3 : errors > 0 ? 4 : 2;
        }

        /// <summary>
        /// A child element's or an attribute's value.
        /// </summary>
        private static string Value(XElement element, string name)
        {
            XElement child = element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return child != null ? child.Value : (string)element.Attribute(name);
        }
    }
}
