using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// A client item (folder, file, version, connection) as the plug-ins see it (IDMSSystemItem): its
    /// names, rights, link and children; changes of the item are passed on.
    /// </summary>
    internal class SystemItemWrapper : IDMSSystemItem, IDisposable
    {
        private ObservableCollection<ISystemItem> m_children;

        public SystemItemWrapper(BaseItem item)
        {
            Item = item;
            // An empty property name forwards every change of the item. Dispose removes the
            // handler.
            PropertyChangedEventManager.AddHandler(item, Item_PropertyChanged, string.Empty);
        }

        public BaseItem Item { get; }

        private IActionItem Action => Item as IActionItem;

        public event PropertyChangedEventHandler PropertyChanged;

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

        public string Id => Item.Id;

        public string Name
        {
            get => Item.Name;
            // Renames with no parent window, so any error box has no owner.
            set => Item.SetName(null, value);
        }

        public string IconName => Item.IconName;

        public byte[] Icon => null;

        public ItemVisibility VisibleIn => ItemVisibility.All;

        /// <summary>
        /// Any visibility without the ContentView flag is asked as ContentViewStructure.
        /// </summary>
        public bool HasChildItems(ItemVisibility vis) => Item.HasChildren(vis.HasFlag(ItemVisibility.ContentView) ? ViewMode.ContentView : ViewMode.ContentViewStructure);

        /// <summary>The item's children (the content list's), loaded on first use.</summary>
        public ObservableCollection<ISystemItem> ChildItems
        {
            get
            {
                if (m_children == null)
                {
                    // The empty collection is returned at once and filled later; a failed or null
                    // load leaves it empty for good.
                    m_children = new ObservableCollection<ISystemItem>();
                    Item.GetChildItems(ViewMode.ContentView).ContinueWith(t =>
                    {
                        if (t.Status != TaskStatus.RanToCompletion || t.Result == null)
                            return;
                        var items = t.Result.ToArray();
                        // Items are added on the dispatcher thread, where the bound collection
                        // must change.
                        BaseItem.Dispatcher.BeginInvoke(() =>
                        {
                            foreach (var child in items)
                                m_children.Add(child is PluginItem plugin ? plugin.Item : new SystemItemWrapper(child));
                        });
                    });
                }
                return m_children;
            }
        }

        public bool ShowViewControl => Item.ShowViewControl;

        public IViewControlWrapper ViewControl => Item.ViewControl;

        public bool LoadFailed => Item.LoadFailed;

        /// <summary>
        /// A folder that allows adding files gives FileDestination only, since its CanOpen is
        /// always false.
        /// </summary>
        public SystemItemProperties ItemProperties =>
            (Action?.CanOpen == true ? SystemItemProperties.FileSource : SystemItemProperties.None)
            | (Action?.CanAddFiles == true ? SystemItemProperties.FileDestination : SystemItemProperties.None);

        public Task<IEnumerable<IExtAction>> GetExternalActions() => Item.GetExternalActions();

        /// <summary>
        /// Folders give their display path and files their info's path; otherwise, or without info,
        /// the name.
        /// </summary>
        public string DisplayPath => (Item as FolderItem)?.DisplayPath ?? (Item as FileItem)?.DataInfo?.Path ?? Item.Name;

        public SystemItemType ItemType
        {
            get
            {
                // The first matching case wins, so the more specific types must stay above the
                // more general ones.
                switch (Item)
                {
                    case VersionItem _: return SystemItemType.Version;
                    case FileAttachmentItemBase _: return SystemItemType.SubFile;
                    case FileItem _:
                    case FileLinkItem _: return SystemItemType.File;
                    case FolderItem _:
                    case FolderLinkItem _: return SystemItemType.Folder;
                    case ServerItem _: return SystemItemType.Connection;
                    default: return SystemItemType.CustomType;
                }
            }
        }

        public string CustomItemTypeName => Item.Type;

        public bool CanOpen => Action?.CanOpen == true;

        public bool CanEdit => Action?.CanEdit == true;

        public bool CanRead => Action?.CanReadInfo == true;

        /// <summary>Files of this type are rather opened (read-only) than edited.</summary>
        public bool PreferOpen => Action?.FileName != null && Helper.PreferOpen(Action.FileName);

        public byte[] Hash => Action?.Hash;

        public string ItemLink => MainActions.ToMelveVoURL(Item, true);

        public string PdfAttachmentLink => GetAttachmentLink(AttachmentType.PDF);

        /// <summary>The link of the item's attachment of the type (null when it has none).</summary>
        public string GetAttachmentLink(AttachmentType type)
        {
            FileAttachmentItemBase attachment;
            switch (type)
            {
                case AttachmentType.PDF: attachment = Item.PdfAttachment; break;
                case AttachmentType.EInvoicePreview: attachment = Item.AdditionalAttachments.FirstOrDefault(a => a.PreviewType == PreviewType.EInvoicePreview); break;
                case AttachmentType.EInvoiceValidation: attachment = Item.AdditionalAttachments.FirstOrDefault(a => a.PreviewType == PreviewType.EInvoiceValidation); break;
                default: attachment = null; break;
            }
            // With no attachment of the type, the result is null.
            return attachment == null ? null : MainActions.ToMelveVoURL(attachment, true);
        }

        public void EnforceFullLoad()
        {
            // Errors of the load are logged, not passed to the plug-in.
            try
            {
                (Item as FileSystemEntryItem)?.UpdateInfo(true);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        public void Dispose()
        {
            PropertyChangedEventManager.RemoveHandler(Item, Item_PropertyChanged, string.Empty);
        }
    }
}
