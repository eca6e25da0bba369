/*
 * Declares a previewed file's actions: open, open-with, save-as and copy commands, each taking the
 * parent window, plus reading file information, renaming and opening its content as a stream.
 */
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using System.IO;
using System.Windows.Forms;
using System.Windows.Interop;

namespace MelnoTec.DMS.ClientPlugin.Preview {
    public interface IFileActionProvider {
        ICommand<IParentWindow> OpenCommand { get; }
        ICommand<IParentWindow> OpenWithCommand { get; }
        ICommand<IParentWindow> SaveAsCommand { get; }
        ICommand<IParentWindow> CopyCommand { get; }

        FileInformation GetFileInfo();
        void UpdateFilename(string newName);
        Stream OpenStream();
    }
}
