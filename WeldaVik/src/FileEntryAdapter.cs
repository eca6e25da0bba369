/*
 * Presents a mail attachment context as a file entry. The file handle and the stream both come
 * from the wrapped context.
 */
using System.IO;

sealed class FileEntryAdapter : EntryBase, IFileEntry
{
    private readonly MailAttachmentContext context;

    public FileEntryAdapter(MailAttachmentContext context)
    {
        this.context = context;
    }

    public MailAttachmentContext GetSource()
    {
        return context;
    }

    public FileHandle GetFile()
    {
        return GetSource().GetFile();
    }

    public Stream OpenStream()
    {
        // The stream is opened through the context's file lock, using the context's file name.
        return GetSource().File().GetFileLock().OpenFile(GetSource().FileName());
    }
}
