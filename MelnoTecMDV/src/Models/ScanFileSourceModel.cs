/*
 * Collects scanned documents as in-memory PDFs and later hands each one to an upload delegate
 * supplied by the caller. The scan window calls GetTypedDataFromStream once per entry: it renders
 * the entry's images through ScanWindowModel.PdfCreator, gives the file a name not yet queued, and
 * queues it together with that entry's version and OCR choices. PerformImport raises
 * ImportStarted, uploads the queue in order, and raises ImportFinished even when the upload
 * throws. AbortImport empties the queue. Dispose sets the delegate, the type list and the queue to
 * null, so the model must not be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static TorroNix.BgJobs;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.Scanning.ScanGui;
using MelnoTec.Scanning.ScanGui.Models;
using System.IO;

namespace TorroNix.Models
{
    internal class ScanFileSourceModel : IScanDataProvider, IDisposable
    {
        /// <summary>
        /// One queued upload. It holds the PDF bytes, the unique file name, and the version and OCR
        /// choices copied from the scan entry when it was queued.
        /// </summary>
        private sealed class ScanImportedFile
        {
            private byte[] _fileBytes;
            private string _fileName;
            private bool _createversion;
            private bool _ocr;
            public ScanImportedFile(byte[] bytes, string filename, bool createversion, bool ocr)
            {
                Bytes = bytes;
                FileName = filename;
                CreateVersion = createversion;
                OCR = ocr;
            }
            public byte[] Bytes
            {
                get => _fileBytes;
                set => _fileBytes = value;
            }
            public string FileName
            {
                get => _fileName;
                set => _fileName = value;
            }
            public bool CreateVersion
            {
                get => _createversion;
                set => _createversion = value;
            }
            public bool OCR
            {
                get => _ocr;
                set => _ocr = value;
            }
        }

        /// <summary>
        /// Called by performUpload with the UploadFile first, then the create-version flag, then
        /// the OCR flag.
        /// </summary>
        private Action<UploadFile, bool, bool> _uploadDelegate;
        /// <summary>
        /// Holds a single ScanFileDefinitionModel. GetTypedDataFromStream rejects any entry
        /// assigned another type.
        /// </summary>
        private List<IScanDataDefinition> _availableTypes;
        /// <summary>
        /// Filled by GetTypedDataFromStream and cleared by AbortImport. performUpload only reads it
        /// and removes nothing.
        /// </summary>
        private List<ScanImportedFile> _importedFiles;
        private BaseItem _parentItem;
        /// <summary>
        /// Always true, because no code assigns it after initialization.
        /// </summary>
        private readonly bool _UserSuppliesInstanceNames = true;
        private bool _OfferOcr = false;
        private bool _OfferVersion = false;
        private bool _VersionReadOnly = false;
        private bool _OcrReadOnly = false;
        private bool _SingleDocumentOnly = false;

        /// <summary>
        /// ImportStarted is raised before any upload begins. ImportFinished is raised from a
        /// finally block, so it follows every ImportStarted.
        /// </summary>
        public event EventHandler ImportStarted;
        public event EventHandler ImportFinished;
        /// <summary>The scan window's names: an upload was asked for (import started), the import is over.</summary>
        public event EventHandler UploadRequired { add => ImportStarted += value; remove => ImportStarted -= value; }
        public event EventHandler Canceled { add => ImportFinished += value; remove => ImportFinished -= value; }

        /// <summary>
        /// Throws ArgumentNullException when uploadDelegate is null. parentItem may be null, and it
        /// also feeds NamePatternElements.
        /// </summary>
        public ScanFileSourceModel(Action<UploadFile, bool, bool> uploadDelegate, bool offerCreateVersion = true, bool offerOcr = true, BaseItem parentItem = null)
        {
            _availableTypes = new List<IScanDataDefinition>(new IScanDataDefinition[] { new ScanFileDefinitionModel() });
            _importedFiles = new List<ScanImportedFile>();

            setOfferVersion(offerCreateVersion);
            setOfferOcr(offerOcr);
            // Both read-only flags come from the parent only when it is an IActionItem; otherwise
            // they are false.
            setOcrReadOnly((parentItem as SystemItems.IActionItem)?.AutomaticOCR ?? false);
            setVersionReadOnly((parentItem as SystemItems.IActionItem)?.CreateVersionCreate ?? false);

            _uploadDelegate = uploadDelegate ?? throw new System.ArgumentNullException();
            _parentItem = parentItem;
        }

        public IEnumerable<IScanDataDefinition> DataDefinitions => _availableTypes;

        public bool UserSuppliesInstanceNames => _UserSuppliesInstanceNames;

        public bool OfferOcr => _OfferOcr;

        private void setOfferOcr(bool value) => _OfferOcr = value;

        public bool OfferCreateVersion => _OfferVersion;

        private void setOfferVersion(bool value) => _OfferVersion = value;

        public bool VersionReadOnly => _VersionReadOnly;

        private void setVersionReadOnly(bool value) => _VersionReadOnly = value;

        public bool OcrReadOnly => _OcrReadOnly;

        private void setOcrReadOnly(bool value) => _OcrReadOnly = value;

        public bool SingleDocumentOnly => _SingleDocumentOnly;

        private void setSingleDocumentOnly(bool value) => _SingleDocumentOnly = value;

        /// <summary>
        /// Builds a new dictionary on every read. Each value is null-safe: a missing parent or
        /// connection, or a name that is only whitespace, becomes an empty string. For example,
        /// with no parent item all three keys map to "".
        /// </summary>
        public Dictionary<string, string> NamePatternElements => new Dictionary<string, string>
                    {
                        {"DocumentInfo", new Func<string, string>((a) => string.IsNullOrWhiteSpace(a) ? string.Empty : a).Invoke(_parentItem?.Name) },
                        {"Username", new Func<string, string>((a) => string.IsNullOrWhiteSpace(a) ? string.Empty : a).Invoke(_parentItem?.Connection?.UserName) },
                        {"RepoUsername", new Func<string, string>((a) => string.IsNullOrWhiteSpace(a) ? string.Empty : a).Invoke(_parentItem?.Connection?.ContentConnection?.UserDisplayName) },
                    };

        /// <summary>
        /// Discards queued PDFs without uploading them and always reports success.
        /// </summary>
        public bool AbortImport()
        {
            _importedFiles.Clear();

            return true;
        }

        /// <summary>
        /// Rejects entries of the wrong type (InvalidOperationException) and entries without images
        /// (ArgumentException). It throws a plain Exception when no PDF creator exists or the
        /// creator returns no bytes. On success it returns true and the queue has grown by one.
        /// </summary>
        public bool GetTypedDataFromStream(IScanDataType entry)
        {
            if (!(entry.AssignedType is ScanFileDefinitionModel))
                throw new InvalidOperationException();
            if (entry.Images == null || !entry.Images.Any())
                throw new ArgumentException();

            var pdfCreator = ScanWindowModel.PdfCreator ?? throw new System.Exception(tr._("No PDF-Create implementation."));

            // Uniqueness is checked only against names already in this queue, using an exact,
            // case-sensitive comparison.
            var refname = entry.AssignedName + ".pdf";

            var readOnlyLogFileInfosNumber = 1;

            // Trace with "Scan.pdf" already queued: "Scan" does not end in "(1)", so it becomes
            // "Scan(1)". If "Scan(1).pdf" is also taken, the text from the last "(" is cut and
            // "(2)" is appended, giving "Scan(2)". The renamed value is written back to
            // entry.AssignedName, so the caller sees it.
            while (_importedFiles.Any(f => f.FileName.Equals(refname)))
            {
                if (entry.AssignedName.EndsWith(string.Format("({0})", readOnlyLogFileInfosNumber)))
                {
                    entry.AssignedName = entry.AssignedName.Remove(entry.AssignedName.LastIndexOf("(")) + string.Format("({0})", ++readOnlyLogFileInfosNumber);
                }
                else
                {
                    entry.AssignedName += string.Format("({0})", readOnlyLogFileInfosNumber);
                }
                refname = entry.AssignedName + ".pdf";
            }

            // The PDF is built after the name is settled. If creation fails, nothing is queued,
            // but the entry keeps its adjusted name.
            byte[] pdfData = pdfCreator.CreatePdf(entry.Images);
            if (pdfData == null || !pdfData.Any())
                throw new System.Exception(tr._("PDF creation failed!"));

            _importedFiles.Add(new ScanImportedFile(pdfData, refname, entry.DoVersion, entry.DoOcr));

            return true;
        }

        /// <summary>
        /// Returns whatever performUpload returns. The finally block still raises ImportFinished if
        /// performUpload throws.
        /// </summary>
        public bool PerformImport()
        {
            ImportStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                return (performUpload());
            }
            finally
            {
                ImportFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Uploads in queue order and stops at the first delegate exception, returning false. Files
        /// sent before that point stay sent. A null or empty queue returns true.
        /// </summary>
        private bool performUpload()
        {
            if (_importedFiles?.Count > 0)
            {
                foreach (var file in _importedFiles)
                {
                    // The stream is disposed when this iteration ends, so the delegate must finish
                    // reading FileStream before it returns.
                    using (var str = new MemoryStream(file.Bytes))
                    {
                        UploadFile uf = new UploadFile();
                        // The lambda returns the same stream instance on every call, so repeated
                        // callers share its position.
                        uf.FileStream = () => str;

                        // A failure while filling the metadata is only logged. The upload is still
                        // attempted with whatever fields were set.
                        try
                        {
                            uf.FileName = file.FileName;
                            uf.Size = str.Length;
                            // Modified records the upload moment, not the scan moment.
                            uf.Modified = DateTime.Now;
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                        }

                        try
                        {
                            this._uploadDelegate.Invoke(uf, file.CreateVersion, file.OCR);
                        }
                        catch (System.Exception ex)
                        {
                            Logging.WriteError("Scan/Upload", ex);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public void Dispose()
        {
            this._uploadDelegate = null;
            this._availableTypes = null;
            this._importedFiles = null;
        }
    }
}
