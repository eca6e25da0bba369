using System;

/// <summary>
/// Holds the outcome for one processed item; all fields start unset and are filled by setters.
/// </summary>
internal sealed class ExecutionRecord : IImportResult, IFileEntry
{
    private FileHandle file;
    /// <summary>
    /// Defaults to zero until set.
    /// </summary>
    private int retryCount;
    private string subject;
    private ResultStatus mailbox;
    /// <summary>
    /// Stays null unless a failure is recorded.
    /// </summary>
    private Exception error;

    public ExecutionRecord()
    {
    }

    public FileHandle GetFile()
    {
        return file;
    }

    public void SetOwner(FileHandle value)
    {
        file = value;
    }

    public int StatusCode()
    {
        return retryCount;
    }

    public void SetRetryCount(int value)
    {
        retryCount = value;
    }

    public string Text()
    {
        return subject;
    }

    public void SetSubject(string value)
    {
        subject = value;
    }

    public ResultStatus GetMailbox()
    {
        return mailbox;
    }

    public void SetMailbox(ResultStatus value)
    {
        mailbox = value;
    }

    public Exception Error()
    {
        return error;
    }

    public void SetError(Exception value)
    {
        error = value;
    }
}
