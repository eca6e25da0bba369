namespace TorroNix
{
    /// <summary>
    /// Names of the mail ticket's attachments (their LinkIdentifier): the answer and the request mail. A link that accepts
    /// file attachments only goes to one of them when it points at the ticket mail itself. The server's spelling is not
    /// known here: these are the names' plain words, an attachment not matched keeps the link on the mail.
    /// </summary>
    internal static class TicketManager
    {
        public const string TAG_ATTACHMENT_RESPONSE = "response";
        public const string TAG_ATTACHMENT_REQUEST = "request";
    }
}
