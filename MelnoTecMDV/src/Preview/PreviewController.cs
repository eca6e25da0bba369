using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.FileView.Models;
using TorroNix.Preview.Models;
using TorroNix.SystemItems;

namespace TorroNix.Preview
{
    /// <summary>
    /// The preview area: tabs (PreviewItemCollection) of previews - a link's content, a folder's list,
    /// an item's content or description. It remembers which kind of tab the user looked at last.
    /// </summary>
    internal class PreviewController : ViewModelBase, IPreviewControllerInt
    {
        private const string LastTypesKey = "PreviewLastTypes";
        private readonly IParentWindow m_pwin;
        private readonly Views.PreviewContainer m_control;
        private readonly ObservableCollection<IPreviewItemCollection> m_items = new ObservableCollection<IPreviewItemCollection>();
        private List<PreviewType> m_lastTypes = new List<PreviewType>();

        public PreviewController(IParentWindow pwin)
        {
            m_pwin = pwin;
            m_control = new Views.PreviewContainer { DataContext = this };
            // Any add, remove or clear of tabs re-raises the visible-tab properties and moves the
            // selection off a tab that is gone or hidden.
            m_items.CollectionChanged += (s, e) => UpdateVisible();
            InfoText = tr._("Bitte wählen Sie ein Element aus, um die Vorschau aufzurufen.");
        }

        public IParentWindow Window => m_pwin;

        public UIElement Control => m_control;

        /// <summary>Shown when there is no preview.</summary>
        public string InfoText { get => GetValue<string>(); set => SetValue(value); }

        public bool AlwaysShowDocumentTabHeader { get => GetValue<bool>(); set { SetValue(value); RaisePropertyChanged(nameof(ShowTabs)); } }

        public IList<IPreviewItemCollection> PreviewItems => m_items;

        /// <summary>The tabs that are shown.</summary>
        public IEnumerable<IPreviewItemCollection> VisibleItems => m_items.Where(a => a.Visible).ToArray();

        public bool HasPreviews => m_items.Any(a => a.Visible);

        public bool ShowTabs => AlwaysShowDocumentTabHeader || m_items.Count(a => a.Visible) > 1;

        public IPreviewItemCollection SelectedItem
        {
            get => GetValue<IPreviewItemCollection>();
            set
            {
                // Only a changed selection whose tab name parses as a PreviewType is recorded.
                // Other tabs change the selection but not the history, and a null selection
                // records nothing.
                if (!SetValue(value) || value?.Name == null || !Enum.TryParse(value.Name, out PreviewType type))
                    return;
                // Removing before inserting at the front keeps each type once, most recent first.
                // For example, history [A, B] and selecting B gives [B, A].
                m_lastTypes.Remove(type);
                m_lastTypes.Insert(0, type);
            }
        }

        public PreviewType[] LastTypes => m_lastTypes.ToArray();

        /// <summary>A tab's visibility changed: the selection moves to a shown tab.</summary>
        internal void UpdateVisible()
        {
            RaisePropertiesChanged(nameof(VisibleItems), nameof(HasPreviews), nameof(ShowTabs));
            // The fallback goes through SetValue by name rather than the SelectedItem setter, so
            // an automatic selection is never recorded in LastTypes. With no visible tab,
            // FirstOrDefault clears the selection to null.
            if (SelectedItem == null || !SelectedItem.Visible || !m_items.Contains(SelectedItem))
                SetValue(m_items.FirstOrDefault(a => a.Visible), nameof(SelectedItem));
        }

        public Task ClearPreviews()
        {
            return InvokeAsyncIfNeeded(m_control, () =>
            {
                // This takes a snapshot, then clears the list before disposing, so the view drops
                // the tabs before they are torn down.
                var items = m_items.ToArray();
                m_items.Clear();
                foreach (var item in items)
                {
                    try
                    {
                        // One tab failing to dispose is logged and does not stop the others from
                        // being disposed.
                        item.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
                // The value only satisfies the Func<bool> that InvokeAsyncIfNeeded takes.
                return true;
            });
        }

        public IPreviewItem CreateUriPreview(string itemName) => new UriPreviewItem(this, itemName);

        /// <summary>A file given by its DMS link: the item is resolved and shown (downloaded) as the file preview.</summary>
        public IPreviewItem CreateFilePreview(string itemName) => new FilePreviewItem(this, itemName);

        public IFolderPreviewItem CreateFolderPreview(string itemName) => new FolderPreviewItem(this, itemName);

        /// <summary>The tab of the name (a new one when there is none; the caller adds it to PreviewItems).</summary>
        public IPreviewItemCollection GetPreviewCollection(string itemName) =>
            m_items.FirstOrDefault(a => a.Name == itemName) ?? new PreviewItemCollection(this, itemName);

        /// <summary>Any kind of item can be previewed (a link's preview finds its plug-in when shown).</summary>
        public bool IsPreviewSupported(string itemName) => true;

        public Task<IPreviewItem> AddItemPreview(BaseItem item, string header) => AddTab(new FilePreviewItem(this, header), item, header);

        /// <summary>A preview plug-in shows files of the item's type.</summary>
        public bool IsPreviewSupported(BaseItem item)
        {
            var info = new BaseItemPreviewInfo(item);
            // An item without a file name is not previewable, even when a plug-in exists for its
            // type.
            return info.IsValid && !string.IsNullOrEmpty((item as IActionItem)?.FileName) && info.GetPlugin() != null;
        }

        public Task<IPreviewItem> AddItemDescriptionPreview(BaseItem item, string header) => AddTab(new ItemDescriptionPreviewItem(this, header), item, header);

        private Task<IPreviewItem> AddTab(PreviewItemBase preview, BaseItem item, string header)
        {
            // The tab takes the preview's InternalName, so selecting it can record its PreviewType
            // in LastTypes.
            var tab = new PreviewItemCollection(this, preview.InternalName, header);
            tab.Items.Add(preview);
            // This is not awaited: the tab is added and returned at once while the content loads.
            // A failure of ShowPreview is not observed here.
            _ = preview.ShowPreview(new BaseItemPreviewInfo(item));
            m_items.Add(tab);
            return Task.FromResult<IPreviewItem>(preview);
        }

        public void SaveState(UIState state)
        {
            // This stores the PreviewType names joined by commas, most recent first. RestoreState
            // drops any name that no longer parses.
            state.StringParameters[LastTypesKey] = string.Join(",", m_lastTypes);
            PreviewControlModel.SaveState(state);
        }

        public void RestoreState(UIState state)
        {
            // A missing or empty value keeps the current history rather than clearing it.
            if (state.StringParameters.TryGetValue(LastTypesKey, out var value) && !string.IsNullOrEmpty(value))
                m_lastTypes = value.Split(',').Select(a => Enum.TryParse(a, out PreviewType t) ? (PreviewType?)t : null).Where(a => a.HasValue).Select(a => a.Value).ToList();
            PreviewControlModel.RestoreState(state);
        }

        /// <summary>The DMS item a link names (null when it names none).</summary>
        internal async Task<BaseItem> GetItemAsync(Uri uri)
        {
            var link = LinkHelper.Instance.ResolveLink(m_pwin, uri.OriginalString, null, false, true);
            // Only a link handled by the DMS link handler gives an item. Links of other handlers,
            // or one without an item id, give null.
            if (link?.Handler is DMSLinkHandler dms)
            {
                var id = dms.GetItemId(link.Query);
                if (id != null)
                    return await dms.Connection.GetItemAsync(id);
            }
            return null;
        }

        /// <summary>Runs the function on the control's thread (at once when already there).</summary>
        internal static Task<bool> InvokeAsyncIfNeeded(UIElement control, Func<bool> func)
        {
            // Without a control, func runs on the calling thread. A synchronous result is wrapped
            // so callers always get a Task.
            if (control == null || control.Dispatcher.CheckAccess())
                return Task.FromResult(func());
            return control.Dispatcher.InvokeAsync(func).Task;
        }

        public void Dispose()
        {
            // This is not awaited. Off the control's thread, the tabs are disposed later on its
            // dispatcher.
            ClearPreviews();
        }
    }

    /// <summary>A tab showing an item's description (its details as HTML).</summary>
    internal class ItemDescriptionPreviewItem : PreviewItemBase
    {
        private readonly HtmlPreviewControlModel m_model = new HtmlPreviewControlModel();

        public ItemDescriptionPreviewItem(PreviewController controller, string itemName) : base(controller, itemName) { }

        public override UIElement Control => m_model.Control;

        public override string ItemInfoText { get => m_model.InfoText; set => m_model.InfoText = value; }

        public override Task<bool> ShowPreview(IPreviewInfo info) => PreviewController.InvokeAsyncIfNeeded(m_model.Control, () =>
        {
            m_model.SelectionChanged(info as BaseItemPreviewInfo);
            // Any other kind of info still reaches SelectionChanged as null, and the result is
            // false.
            return info is BaseItemPreviewInfo;
        });

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                ((IDisposable)m_model).Dispose();
        }
    }

    /// <summary>A tab listing a folder's content (the folder given by its DMS link).</summary>
    internal class FolderPreviewItem : PreviewItemBase, IFolderPreviewItem
    {
        private readonly Views.FolderPreview m_control = new Views.FolderPreview();
        private FileViewModel m_list;
        private string m_infoText;

        public FolderPreviewItem(PreviewController controller, string itemName) : base(controller, itemName) { }

        public override UIElement Control => m_control;

        public override string ItemInfoText { get => m_infoText; set => m_infoText = value; }

        public IEnumerable<IFolderPreviewAction> ItemCommands { get; set; }

        public IFSExtension FSExtension { private get; set; }

        public override async Task<bool> ShowPreview(IPreviewInfo info)
        {
            // The folder is looked up before switching to the control's thread, so the server call
            // does not block it. A failed lookup is logged and shown as "no preview".
            BaseItem folder = null;
            try
            {
                if (info?.Uri != null)
                    folder = await Controller.GetItemAsync(info.Uri);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            return await PreviewController.InvokeAsyncIfNeeded(m_control, () =>
            {
                // The previous list is disposed before it is replaced, so each preview holds at
                // most one FileViewModel.
                m_list?.Dispose();
                m_list = folder == null ? null : new FileViewModel(new FolderParent(Controller.Window), folder, null);
                m_control.DataContext = m_list;
                ItemInfoText = folder == null ? tr._("No preview available for selected file") : null;
                return folder != null;
            });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                m_list?.Dispose();
        }

        /// <summary>
        /// This is the least IFileViewParent the folder list needs: just the window to show dialogs
        /// on.
        /// </summary>
        private sealed class FolderParent : IFileViewParent
        {
            public FolderParent(IParentWindow window)
            {
                Window = window;
            }

            public IParentWindow Window { get; }
        }
    }
}
