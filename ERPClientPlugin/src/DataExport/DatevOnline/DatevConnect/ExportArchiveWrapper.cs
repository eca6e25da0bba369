/*
 * Presents an ExportArchive and a connection through IDatevExportArchive for the upload code.
 * Property getters forward to the wrapped archive, and Ledger wraps each ledger in an
 * ExportLedgerWrapper. GetFiles builds the upload set: the archive XML as document.xml, then for
 * each ledger its stored document, when it has an extension, fetched through the connection,
 * followed by that ledger's XML. Both Serialize overloads write XML into a caller's stream, check
 * it against two schemas held as resource bytes through ValidateStreamXml, and rewind the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MelveVoCommon.DatevOnlineExport;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnline.DatevConnect;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;


namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnline.DatevConnect
{
    class ExportArchiveWrapper : IDatevExportArchive
    {
        private ExportArchive m_archive;
        private MelveVoConnection m_connection;

        public ExportArchiveWrapper(ExportArchive archive, MelveVoConnection connection)
        {
            Internal = archive;
            m_connection = connection;
        }

        private ExportArchive Internal
        {
            get { return m_archive; }
            set { m_archive = value; }
        }

        public string Directory { get { return Internal.Directory; } }

        public int ClientId { get { return Internal.ClientId; } }

        public int ConsultantId { get { return Internal.ConsultantId; } }

        public string BookingPeriod { get { return Internal.BookingPeriod; } }

        public int LedgerAccountLength { get { return Internal.LedgerAccountLength; } }

        public string Folder { get { return Internal.Folder; } }

        public bool IsIncomingInvoice { get { return Internal.IsIncomingInvoice; } }

        public List<int> EntityIds { get { return Internal.EntityIds; } }

        /// <summary>
        /// Builds a new list of new wrappers on every access, so changes to the returned list do
        /// not reach Internal.Ledger.
        /// </summary>
        public IEnumerable<IExportLedger> Ledger
        {
            get
            {
                var ledgers = new List<IExportLedger>();
                foreach (var ledger in Internal.Ledger)
                {
                    ledgers.Add(new ExportLedgerWrapper(ledger));
                }
                return ledgers;
            }
        }

        /// <summary>
        /// Files come in a fixed order: with two ledgers where only the first has a
        /// DocumentExtension, the result is document.xml, document 1, ledger XML 1, ledger XML 2.
        /// </summary>
        public IEnumerable<IDatevImportFile> GetFiles()
        {
            var files = new List<IDatevImportFile>();

            // add xml-file
            var archiveMemory = new DatevImportFileERP { FileContent = new MemoryStream(), FileName = "document.xml" };
            string fileXMLMessage;

            // The archive is serialized with an empty version string; after passing validation
            // Serialize leaves the stream at position 0, ready to read.
            this.Serialize(this.Internal, string.Empty, archiveMemory.FileContent, out fileXMLMessage);

            files.Add(archiveMemory);

            foreach (var ledger in this.Internal.Ledger)
            {
                // get underlying file
                // because the dokument is a temporary file
                if (!string.IsNullOrEmpty(ledger.DocumentExtension))
                {
                    DatevImportFileERP lfile = new DatevImportFileERP();
                    // Looks up the stored file by the ledger's FileId; only the first returned
                    // entry is passed on, and FirstOrDefault gives null when none comes back.
                    FileDataInfo[] attchmetFileID2 = this.m_connection.GetFiles(new string[] { ledger.FileId });
                    lfile.FileName = ledger.GetDocumentFilename(string.Empty);
                    using (var streamHelper = StreamHelper.GetStream(attchmetFileID2.FirstOrDefault(), this.m_connection, true))
                    {
                        lfile.FileContent = streamHelper.Stream;

                        if (lfile.FileContent.CanSeek)
                        {
                            lfile.FileContent.Seek(0, SeekOrigin.Begin);
                        }
                    }
                    files.Add(lfile);
                }

                var memory = new DatevImportFileERP { FileContent = new MemoryStream(), FileName = ledger.GetExportFilename(string.Empty) };
                string messageSub;
                this.Serialize(ledger, memory.FileContent, out messageSub);
                if (memory.FileContent.CanSeek)
                {
                    memory.FileContent.Seek(0, SeekOrigin.Begin);
                }
                files.Add(memory);

            }
            return files.ToArray();
        }

        #region - Serialization/Validation

        /// <summary>
        /// Converts the ledger with ToDatevType and writes it as LedgerImport; leaveOpen is true,
        /// so disposing the writer does not close the caller's stream.
        /// </summary>
        protected bool Serialize(ExportLedger ledger, Stream stream, out string message)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MelveVoCommon.DatevOnlineExport.Ledger.LedgerImport));
            var ledgerObj = ledger.ToDatevType();
            using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            {
                serializer.Serialize(sw, ledgerObj);
                // Validation reads from the current position, so the stream is rewound to the
                // start of the freshly written XML first.
                stream.Seek(0, SeekOrigin.Begin);
                if (!ValidateStreamXml(stream, out message, Tuple.Create(DatevOnlineConstants.LEDGER_NS, Resources.Belegverwaltung_online_ledger_import_v050), Tuple.Create("http://xml.datev.de/bedi/tps/ledger-types/v050", Resources.Belegverwaltung_online_ledger_types_v050)))
                    return false;
            }

            // Reached only after validation passes; on failure the early return leaves the stream
            // where the validating reader stopped.
            if (stream.CanSeek) { stream.Seek(0, SeekOrigin.Begin); }
            return true;
        }

        /// <summary>
        /// Same steps as the ledger overload, with the archive type, the version passed to
        /// ToDatevType, and the document schemas.
        /// </summary>
        protected bool Serialize(ExportArchive archive, string version, Stream stream, out string message)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MelveVoCommon.DatevOnlineExport.Dok.archive));
            var archiveObj = archive.ToDatevType(version);
            using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            {
                serializer.Serialize(sw, archiveObj);
                stream.Seek(0, SeekOrigin.Begin);
                if(!ValidateStreamXml(stream, out message, Tuple.Create("http://xml.datev.de/bedi/tps/document-types/v050", Resources.Document_types_v050), Tuple.Create(DatevOnlineConstants.DOCUMENT_NS, Resources.Document_v050)))
                    return false;
            }

            if (stream.CanSeek) { stream.Seek(0, SeekOrigin.Begin); }
            return true;
        }

        /// <summary>
        /// Each schema pairs a target namespace with schema bytes. Returns false if any
        /// error-severity event occurs, while warnings are ignored; with several errors, message
        /// holds only the last one, and each exception is logged.
        /// </summary>
        private bool ValidateStreamXml(Stream stream, out string message, params Tuple<string, byte[]>[] schemas)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            foreach (var schema in schemas)
            {
                XmlReader uReader = XmlReader.Create(new MemoryStream(schema.Item2));
                settings.Schemas.Add(schema.Item1, uReader);
            }
            settings.ValidationType = ValidationType.Schema;
            message = String.Empty;
            bool valid = true;
            string msg = string.Empty;

            ValidationEventHandler eventHandler = delegate (object sender2, ValidationEventArgs e)
            {
                if (e.Severity == XmlSeverityType.Error)
                {
                    valid = false;
                    msg = e.Message;
                    if (e.Exception != null)
                        Logging.WriteException(e.Exception);
                }
            };
            settings.ValidationEventHandler += eventHandler;

            // Reading to the end is what drives validation; malformed XML surfaces as an
            // XmlException from Read rather than through the handler.
            XmlReader reader = XmlReader.Create(stream, settings);
            while (reader.Read()) ;
            settings.ValidationEventHandler -= eventHandler;
            message = msg;
            return valid;
        }
        #endregion
    }
}
