namespace TorroNix.SystemItems
{
    public enum PreviewType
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
