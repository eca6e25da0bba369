namespace TorroNix.SystemItems
{
    internal enum PreviewType
    {
        Details,
        EInvoicePreview,
        EInvoiceValidation,
        FilePreview,
        HtmlView,
        PdfPreview,
        Value
    }
}
