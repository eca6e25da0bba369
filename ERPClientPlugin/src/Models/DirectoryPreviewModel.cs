/*
 * Shows a single folder preview for a property model whose data type is ERP_DIRECTORY, and does
 * nothing for any other type. Init creates the folder item through the controller between
 * BeginInit and EndInit. It wires in the folder actions and a DialogFSExtension for the same
 * property model. Update reads the directory id, resolves it through the DMS connection and loads
 * the preview on a thread-pool thread. When there is no usable id, Update hides the collection and
 * shows a "no directory" text instead.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Preview model for directory property models, suitable for directory attributes and directory
    /// columns in entity- and reftable-views and for EntityDialog reftable and entity directories.
    /// </summary>
    internal class DirectoryPreviewModel : PreviewModelBase
    {
        /// <summary>
        /// Uses the field's display name as the preview name.
        /// </summary>
        public DirectoryPreviewModel(EntityDialogPropertyModelBase propModel, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null)
            : this(propModel, propModel.Field.DisplayName, folderPreviewActions)
        { }

        public DirectoryPreviewModel(EntityPropertyModelBase propModel, string name, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null)
            : base(propModel, name, folderPreviewActions)
        { }


        public override void Init(IPreviewController controller)
        {
            // CheckDataType runs first, so BeginInit is never called for other data types; if
            // BeginInit returns false, no item is created.
            if(!CheckDataType() || !BeginInit(controller))
                return;

            var item = Controller.CreateFolderPreview(Name);
            item.InternalName = PropertyModel.FieldName;
            item.ItemCommands = FolderPreviewActions;
            item.FSExtension = new DialogFSExtension(PropertyModel);
                        
            PreviewItemCollection.Items.Add(item);

            EndInit();
        }

        public override void Update()
        {
            if (!CheckDataType() || Controller == null)
                return;

            // The one item that Init added; Update never adds items itself.
            var folderPreviewItem = PreviewItemCollection.Items.FirstOrDefault();
            var dirId = (PropertyModel as EntityDirectoryPropertyModel)?.Value;
            // A value starting with "@" is handled like an empty one. Example: "@x" becomes
            // String.Empty, so the check below hides the collection.
            if (!string.IsNullOrEmpty(dirId) && !dirId.StartsWith("@"))
            {
                PreviewItemCollection.Visible = true;

                // If resolution returns null, nothing is queued, and the check below hides the
                // collection again after Visible was set to true above.
                dirId = DMSHelper.GetLinkLink(PropertyModel.Parent.Addon.Connection, dirId);

                if (dirId != null)
                {
                    // Loading runs off the calling thread and captures the resolved dirId and the
                    // current selection for this item's InternalName.
                    ThreadPool.QueueUserWorkItem((a) =>
                    {
                        folderPreviewItem.ShowPreview(new PreviewInformation(dirId, PreviewActions, GetSelection(folderPreviewItem.InternalName)));
                    });
                }
            }
            else
                dirId = String.Empty;

            // Reached for an empty id, an "@" id and a failed link resolution alike.
            if (string.IsNullOrEmpty(dirId))
            {
                PreviewItemCollection.Visible = false;
                folderPreviewItem.ShowPreview(null);
                folderPreviewItem.ItemInfoText = tr._("Kein Verzeichnis vorhanden");
            }
        }

        private bool CheckDataType()
        {
            return PropertyModel.DataType == ERPDataType.ERP_DIRECTORY;
        }
    }
}
