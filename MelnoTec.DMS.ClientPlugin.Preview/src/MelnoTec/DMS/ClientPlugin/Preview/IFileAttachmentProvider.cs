/*
 * Declares a list of attachments, each with a name, icon, open command, verb check and
 * copy-to-path, plus a provider-level OpenAllCommand that also takes the parent window.
 */
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using System.Collections.Generic;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.Preview {
    public interface IFileAttachment {
        string Name { get; }
        ICommand<IParentWindow> OpenCommand { get; }
        ImageSource FileIcon { get; }
        bool HasVerbs();
        void CopyToPath(string path);
    }

    public interface IFileAttachmentProvider {
        List<IFileAttachment> Attachments { get; }
        ICommand<IParentWindow> OpenAllCommand { get; }
    }
}
