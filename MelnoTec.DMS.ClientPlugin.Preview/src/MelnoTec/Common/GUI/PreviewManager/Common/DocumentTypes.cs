namespace MelnoTec.Common.GUI.PreviewManager.Common
{
    /// <summary>
    /// Names of the document types the preview reads, as file dialogs show them.
    /// </summary>
    internal static class DocumentTypes
    {
        public static string EML => Translator._("E-mail message");
    }
}
