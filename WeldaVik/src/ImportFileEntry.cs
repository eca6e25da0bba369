/*
 * Ties an import definition and a file name to a mail attachment. File access goes through the
 * attachment.
 */
using MelnoTec.BAF.Connection;
using System.IO;

internal sealed class ImportFileEntry : EntryBase, IFileEntry
{
  private readonly MailAttachmentContext attachment;
  private readonly ImportDefinition definition;
  private readonly string fileName;

  public ImportFileEntry(ImportDefinition definition, MailAttachmentContext attachment, string fileName)
  {
    this.attachment = attachment;
    this.fileName = fileName;
    this.definition = definition;
  }

  public MailAttachmentContext GetRoot()
  {
    return this.attachment;
  }

  public ImportDefinition GetDefinition()
  {
    return this.definition;
  }

  public string GetFileName()
  {
    return this.fileName;
  }

  public FileHandle GetFile()
  {
    // The file handle comes from the attachment, not from the fileName field.
    return this.GetRoot().GetFile();
  }

  public Stream OpenStream()
  {
    // The stream is opened through the attachment file's lock, using the attachment's own
    // FileName() rather than the fileName passed to the constructor.
    return this.GetRoot().File().GetFileLock().OpenFile(this.GetRoot().FileName());
  }
}
