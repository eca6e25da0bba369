/// <summary>
/// What happens to a fetched mail on the server after its import. Keep moves it into the
/// configured folders (IMAP only); Delete removes it, which is the only mode POP3 (Import) offers.
/// </summary>
internal enum ProcessingMode
{
    MoveToFolders = 0,
    Keep = MoveToFolders,
    Delete = 1,
    Import = Delete
}
