using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview;
using DevExpress.Mvvm;

/// <summary>
/// The actions on a local file shown by the preview (the previewed file itself, or a page exported from it): open it
/// with its program, choose the program, save a copy, copy it to the clipboard. The file stays where it is; the name
/// is the one the user sees and the copies get.
/// </summary>
internal sealed class TempPreviewFile : IFileActionProvider
{
    private readonly string _path;
    private string _name;

    public TempPreviewFile(string path, string name)
    {
        _path = path;
        _name = name;
        OpenCommand = SaveCommand.Create<IParentWindow>(ExecuteOpen, null);
        OpenWithCommand = SaveCommand.Create<IParentWindow>(ExecuteOpenWith, null);
        SaveAsCommand = SaveCommand.Create<IParentWindow>(ExecuteSaveAs, null);
        CopyCommand = SaveCommand.Create<IParentWindow>(ExecuteCopy, null);
    }

    public ICommand<IParentWindow> OpenCommand { get; }
    public ICommand<IParentWindow> OpenWithCommand { get; }
    public ICommand<IParentWindow> SaveAsCommand { get; }
    public ICommand<IParentWindow> CopyCommand { get; }

    public FileInformation GetFileInfo()
    {
        return new FileInformation { Filename = _name, Length = new FileInfo(_path).Length };
    }

    public void UpdateFilename(string newName)
    {
        _name = newName;
    }

    public Stream OpenStream()
    {
        return new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
    }

    private void ExecuteOpen(IParentWindow parentWindow)
    {
        Process.Start(new ProcessStartInfo(_path) { UseShellExecute = true });
    }

    private void ExecuteOpenWith(IParentWindow parentWindow)
    {
        Process.Start(new ProcessStartInfo(_path) { UseShellExecute = true, Verb = "openas" });
    }

    private void ExecuteSaveAs(IParentWindow parentWindow)
    {
        using (SaveFileDialog dlg = new SaveFileDialog
        {
            CheckPathExists = true,
            AddExtension = true,
            FileName = Path.GetFileName(_name),
            Filter = Translator._("All Files") + "|*.*"
        })
        {
            if (dlg.ShowDialog(parentWindow) == DialogResult.OK)
            {
                File.Copy(_path, dlg.FileName, true);
            }
        }
    }

    private void ExecuteCopy(IParentWindow parentWindow)
    {
        AttachmentDragDrop.CopyFiles(this, parentWindow);
    }
}
