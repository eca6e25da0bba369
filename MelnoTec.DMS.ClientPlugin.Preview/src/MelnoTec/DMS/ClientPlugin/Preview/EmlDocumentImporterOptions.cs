/*
 * Reuses the MHT import options unchanged, except that Format reports the EML identifier, matching
 * the importer's Format.
 */
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Import;

namespace MelnoTec.DMS.ClientPlugin.Preview;

    public class EmlDocumentImporterOptions : MhtDocumentImporterOptions
    {
        protected override DocumentFormat Format
        {
            get
            {
                return EmlDocumentFormat.Id;
            }
        }
    }
