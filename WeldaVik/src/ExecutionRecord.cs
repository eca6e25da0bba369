/*
 * Plain mutable record for one processed entry, exposed through both the import-result and the
 * file-entry interfaces. It holds a file handle, an integer status code, a text, a status value
 * and an exception. Each setter overwrites its field without checks, so a field that was never set
 * keeps its type's default.
 */
using System;

internal sealed class ExecutionRecord : IImportResult, IFileEntry
{
    private FileHandle file;
    private int statusCode;
    private string text;
    private ResultStatus status;
    private Exception error;

    public ExecutionRecord()
    {
    }

    public FileHandle GetFile()
    {
        return file;
    }

    public void SetFile(FileHandle value)
    {
        file = value;
    }

    public int StatusCode()
    {
        return statusCode;
    }

    public void SetStatusCode(int value)
    {
        statusCode = value;
    }

    public string Text()
    {
        return text;
    }

    public void SetText(string value)
    {
        text = value;
    }

    public ResultStatus GetStatus()
    {
        return status;
    }

    public void SetStatus(ResultStatus value)
    {
        status = value;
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
