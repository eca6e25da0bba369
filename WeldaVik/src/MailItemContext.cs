/*
 * Per-message state pairing a file handle and evaluation variables, exposed through IFileEntry and
 * IVariableHolder, with the parsed MimeKit message.
 */
using MelnoTec.Common.Expression;
using MimeKit;

sealed class MailItemContext : IVariableHolder, IFileEntry
{
    private FileHandle file;
    private EvaluationVars vars;
    private MimeMessage message;

    public FileHandle GetFile()
    {
        return file;
    }

    /// <summary>
    /// SetSource fills the handle that GetFile returns.
    /// </summary>
    public void SetSource(FileHandle value)
    {
        file = value;
    }

    public EvaluationVars GetVariables()
    {
        return vars;
    }

    public void SetVariables(EvaluationVars value)
    {
        vars = value;
    }

    public MimeMessage Message()
    {
        return message;
    }

    public void SetMessage(MimeMessage value)
    {
        message = value;
    }
}
