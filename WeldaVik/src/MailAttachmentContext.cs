/*
 * Per-attachment state holding an import source, a file handle, evaluation variables and a file
 * name, exposed through IVariableHolder and IFileEntry.
 */
using MelnoTec.Common.Expression;

sealed class MailAttachmentContext : IVariableHolder, IFileEntry
{
    /// <summary>
    /// File returns this import source, while GetFile returns the separate FileHandle set by
    /// SetSource.
    /// </summary>
    private IImportSource importFile;
    private FileHandle source;
    private EvaluationVars vars;
    private string fileName;

    public IImportSource File()
    {
        return importFile;
    }

    public void SetFile(IImportSource value)
    {
        importFile = value;
    }

    public FileHandle GetFile()
    {
        return source;
    }

    public void SetSource(FileHandle value)
    {
        source = value;
    }

    public EvaluationVars GetVariables()
    {
        return vars;
    }

    public void SetVariables(EvaluationVars value)
    {
        vars = value;
    }

    public string FileName()
    {
        return fileName;
    }

    public void SetFileName(string value)
    {
        fileName = value;
    }
}
