/*
 * Holds the custom format identifier shared by the EML importer and its options.
 */
using DevExpress.XtraRichEdit;

namespace MelnoTec.DMS.ClientPlugin.Preview;

public static class EmlDocumentFormat
{
    public static readonly DocumentFormat Id = new DocumentFormat(444);
}
