namespace MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import
{
    /// <summary>
    /// What happens to a mail in the mailbox after it was imported.
    /// </summary>
    public enum PostOperationType
    {
        Nothing,
        Move,
        Delete,
    }

    /// <summary>
    /// Outcome of an IMAP import run.
    /// </summary>
    public enum ImapImportResult
    {
        OK,
        NO_DATA,
        ERROR,
    }
}
