/*
 * Plugs EML loading into the rich-edit import pipeline. Register looks up the import manager
 * service and adds an instance; the service can then match files by Filter and Format, call
 * SetupLoading for options, and pass those options back to LoadDocument. Loading reuses the MHT
 * content reader, with the EML-specific options object.
 */
using System;
using System.IO;
using DevExpress.Office;
using DevExpress.Office.Internal;
using DevExpress.Office.Import;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Import;
using DevExpress.XtraRichEdit.Internal;
using DevExpress.XtraRichEdit.Model;

namespace MelnoTec.DMS.ClientPlugin.Preview;

    public class EmlDocumentImporter : IImporter<DocumentFormat, bool>
    {
        internal static readonly FileDialogFilter FileFilter = new FileDialogFilter(MelnoTec.Common.GUI.PreviewManager.Common.DocumentTypes.EML, "*.eml");

        #region IImporter<DocumentFormat,bool> Members

        public FileDialogFilter Filter => FileFilter;

        public DocumentFormat Format => EmlDocumentFormat.Id;

        public IImporterOptions SetupLoading()
        {
            return new EmlDocumentImporterOptions();
        }

        public bool LoadDocument(IDocumentModel documentModel, Stream stream, IImporterOptions options)
        {
            return LoadDocument(documentModel, stream, options, true);
        }

        public bool LoadDocument(IDocumentModel documentModel, Stream stream, IImporterOptions options, bool leaveOpen)
        {
            // Both casts throw InvalidCastException if the caller passes another model type or
            // options not created by SetupLoading.
            DocumentModel model = (DocumentModel)documentModel;
            EmlDocumentImporterOptions importerOptions = (EmlDocumentImporterOptions)options;
            model.InternalAPI.LoadDocumentMhtContent(stream, importerOptions);
            return true;
        }

        public static void Register(IServiceProvider provider)
        {
            if (provider == null)
            {
                return;
            }
            // A missing provider or service leaves the importer unregistered without any error.
            IDocumentImportManagerService service = provider.GetService(typeof(IDocumentImportManagerService)) as IDocumentImportManagerService;
            if (service != null)
            {
                service.RegisterImporter(new EmlDocumentImporter());
            }
        }

        #endregion
    }
