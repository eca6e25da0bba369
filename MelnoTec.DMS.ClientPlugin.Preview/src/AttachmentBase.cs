using System;
using System.IO;
using System.Windows.Media;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview;
using DevExpress.Mvvm;

/// <summary>
/// A file attached to the previewed file (to a mail or a PDF): its name and icon, and opening it with its program
/// through a copy in the temp folder, which the host deletes later. Each kind writes its content in CopyToPath.
/// </summary>
internal abstract class AttachmentBase : IFileAttachment
{
    private static SystemIconWrapper s_iconWrapper;

    protected AttachmentBase(string name)
    {
        Name = name;
        OpenCommand = SaveCommand.Create<IParentWindow>(Open, null);
    }

    public string Name { get; }

    public ICommand<IParentWindow> OpenCommand { get; }

    public ImageSource FileIcon
    {
        get { return (s_iconWrapper ?? (s_iconWrapper = new SystemIconWrapper())).getSystemIconForExtension(Path.GetExtension(Name)); }
    }

    /// <summary>
    /// True when a program is registered for the attachment's type.
    /// </summary>
    public bool HasVerbs()
    {
        return FileTypeRegistry.GetOpenWithHandlers(Name).Count > 0;
    }

    public abstract void CopyToPath(string path);

    private void Open(IParentWindow parentWindow)
    {
        // An executable or script asks first, as a mail attachment opened from the mail's view does.
        if (MelnoTec.DMS.ClientPlugin.Preview.Models.MailAttachment.IsExecutable(Name) &&
            MelnoTec.Common.WPF.Message.Question(null, MelnoTec.Common.Translator._("Файл  [b]{0}[/b] cодержит вредоносный код. Открыть?", Name)) != System.Windows.MessageBoxResult.Yes)
            return;

        // A folder of its own keeps the attachment's name, even when several have the same.
        string directory = Path.Combine(Path.GetTempPath(), "DMS", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        string path = Path.Combine(directory, Path.GetFileName(Name));
        CopyToPath(path);
        PreviewPlugin.MelveVoHelper?.AddTempFile(path);
        new TempPreviewFile(path, Name).OpenCommand.Execute(parentWindow);
    }
}
