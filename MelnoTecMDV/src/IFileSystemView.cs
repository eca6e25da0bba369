using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Progress;
using TorroNix.SystemItems;

namespace TorroNix
{
    /// <summary>A view of folders and files the actions work on (the DMS window, the file dialogs).</summary>
    internal interface IFileSystemView
    {
        IParentWindow Window { get; }

        /// <summary>Ids of items to select once they are shown (e.g. a file just added).</summary>
        IList<string> AutoselectNodes { get; }

        /// <summary>The part of the view that has the focus (tree or list).</summary>
        ItemVisibility FocussedElement { get; }

        IExtProgressStatus Progress { get; }

        /// <summary>The selection or the focus changed: the actions are to be updated.</summary>
        event EventHandler UpdateActions;

        Task<BaseItem> GotoPath(GotoPath path);

        void ClearSelection();

        /// <summary>The folder and the selected items the action is for (false when there is no usable selection).</summary>
        bool GetSelectedItem(object sender, bool ignoreNoFocus, out BaseItem folder, out List<BaseItem> files);

        void MainWindowActivate();

        void RenameSelectedElement(BaseItem item);

        /// <summary>Drops the actions the view does not offer.</summary>
        void UpdateAllowedActions(ViewActions actions, AllowedActionFlags flags);
    }
}
