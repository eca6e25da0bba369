/*
 * Holds one mail message together with its file handle, text parts and evaluation variables. Each
 * value is set through its setter and returned as stored. MailImportProcessor records a null
 * message as a message with no documents.
 */
using MelnoTec.Common.Expression;
using MimeKit;
using System.Collections.Generic;

/// <summary>
/// Holds a mail message together with its file, text parts and evaluation variables.
/// </summary>
internal sealed class MailMessageItem : IEvaluableRow, EntryBase, IFileEntry
{
    private FileHandle m_File;
    private IList<TextSanitizer> m_Parts;
    private EvaluationVars m_Variables;
    private MimeMessage m_Message;

    public FileHandle GetFile()
    {
        return m_File;
    }

    public void SetSource(FileHandle file)
    {
        m_File = file;
    }

    /// <summary>
    /// Returns the parts given to SetParts; MailImportProcessor passes them as the columns of the
    /// file it imports.
    /// </summary>
    public IList<TextSanitizer> GetColumns()
    {
        return m_Parts;
    }

    public void SetParts(IList<TextSanitizer> parts)
    {
        m_Parts = parts;
    }

    public EvaluationVars GetVariables()
    {
        return m_Variables;
    }

    public void SetVariables(EvaluationVars vars)
    {
        m_Variables = vars;
    }

    public MimeMessage Message()
    {
        return m_Message;
    }

    public void SetMessage(MimeMessage message)
    {
        m_Message = message;
    }
}
