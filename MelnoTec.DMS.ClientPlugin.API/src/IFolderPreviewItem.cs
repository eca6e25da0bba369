/*
 * A folder preview item holds a settable list of commands and a set-only FSExtension for folder
 * metadata. Each command's behaviour, enabled state and visibility are delegates over the list of
 * selected items, so they are evaluated per selection. Commands nest through ChildActions.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IFolderPreviewActionParameter
    {
        List<IDMSSystemItem> SelectedItems { get; }
    }

    public interface IFolderPreviewAction
    {
        string Name { get; }
        Action<IFolderPreviewActionParameter> PerformAction { get; }
        Func<IFolderPreviewActionParameter, bool> IsEnabled { get; }
        Func<IFolderPreviewActionParameter, bool> IsVisible { get; }
        bool IsSeparator { get; }
        IEnumerable<IFolderPreviewAction> ChildActions { get; }
    }

    public interface IFolderPreviewItem : IPreviewItem, IDisposable
    {
        IEnumerable<IFolderPreviewAction> ItemCommands { get; set; }
        IFSExtension FSExtension { set; }
    }
}
