/*
 * Keeps the preview panes of one grid column in step with the selected row. PreparePreview asks
 * the parent's preview controller for preview items, chosen by the column's data type and
 * configuration, and places each item in a collection. UpdatePreview then reads the row's field
 * value. For document and decimal columns it resolves that value to a DMS item, and
 * SetAttachmentList shows the item's PDF, attached document and attachments. The shown DMS item is
 * kept in m_DpsItem with a weak PropertyChanged subscription, so a later change of its PDF link
 * runs SetAttachmentList again. PreparePreview must run first: until collections exist, HasPreview
 * is false and UpdatePreview only hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Preview Wrapper for grid columns.
    /// </summary>
    internal class ColumnPreviewWrapper
    {
        #region Variables

        /// <summary>
        /// Attachment collections paired with the attachment type used to fetch their link. They
        /// are a subset of m_AllPreviewCollections. PreparePreview fills them external first, then
        /// internal, and only when ShowAdditionalAttachments is set.
        /// </summary>
        private List<Tuple<IPreviewItemCollection, AttachmentType>> m_InternalAttachmentPreviewCollections = new List<Tuple<IPreviewItemCollection, AttachmentType>>();

        /// <summary>
        /// Supplies the preview controller, the DMS and ERP connections, the folder extension and
        /// the control whose dispatcher applies previews.
        /// </summary>
        private readonly ViewWindowModel m_Parent;
        private readonly IColumnInfo m_Column;

        /// <summary>
        /// Collection holding the single main item. It is a folder preview, a URI preview or a file
        /// preview, depending on the column's data type.
        /// </summary>
        private IPreviewItemCollection m_MainDocumentPreviewCollection;
        /// <summary>
        /// Collection holding the attached-document file preview. It is created only for document
        /// and decimal columns with ShowAttachedDocument.
        /// </summary>
        private IPreviewItemCollection m_AttachedDocumentPreviewCollection;
        /// <summary>
        /// Every collection this wrapper created. They are disposed and cleared when PreparePreview
        /// runs again, and they back Previews, HasPreview and SetVisibility.
        /// </summary>
        private List<IPreviewItemCollection> m_AllPreviewCollections = new List<IPreviewItemCollection>();

        /// <summary>
        /// Last row value that UpdatePreview handled. An equal value skips all work.
        /// SetVisibility(false) resets it to null, so the next non-null value is processed again.
        /// </summary>
        private string m_PreviewValue = string.Empty;

        /// <summary>
        /// DMS item currently subscribed to. HookPreviewEvents disposes it when it is replaced, if
        /// it implements IDisposable.
        /// </summary>
        private IDMSSystemItem m_DpsItem;
        /// <summary>
        /// Value passed to HookPreviewEvents together with m_DpsItem and reused when a property
        /// change runs SetAttachmentList again.
        /// </summary>
        private string m_DPSSearch;
        /// <summary>
        /// Snapshot of m_DpsItem.PdfAttachmentLink taken at hook time, with null stored as empty. A
        /// change event only triggers work when the current link differs from it.
        /// </summary>
        private string m_DPSLinkCheck;
        /// <summary>
        /// Assigned only in the document/decimal branch of PreparePreview, so it can be null for
        /// folder and link columns. UpdatePreview therefore reads it with a null check.
        /// </summary>
        private PreviewConfig m_Config;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Parent view model</param>
        /// <param name="col">Column this preview wrapper is for</param>
        public ColumnPreviewWrapper(ViewWindowModel parent, IColumnInfo col)
        {
            // Nothing is built here. Previews stay empty until PreparePreview is called.
            this.m_Parent = parent;
            this.m_Column = col;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Access to sdpar instance the items belong to.
        /// </summary>
        public ViewWindowModel Parent => this.m_Parent;

        /// <summary>
        /// Access to column information.
        /// </summary>
        public IColumnInfo Column => this.m_Column;

        /// <summary>
        /// Collection of preview collections for this column.
        /// </summary>
        public IEnumerable<IPreviewItemCollection> Previews => this.m_AllPreviewCollections.ToArray();

        /// <summary>
        /// Flag if preview is enabled in config?
        /// </summary>
        public bool HasPreview => this.m_AllPreviewCollections.Count > 0;
        #endregion

        #region Thread safety

        /// <summary>
        /// One static dispatcher, created with Send priority, shared by all wrappers. Every
        /// weak-event subscribe and unsubscribe below goes through it.
        /// </summary>
        private static ThreadDispatcher EventDispatcher { get; } = new ThreadDispatcher(System.Windows.Threading.DispatcherPriority.Send);

        /// <summary>
        /// Subscribes to a weak event with thread safety.
        /// </summary>
        /// <typeparam name="TEventSource">Event source type</typeparam>
        /// <typeparam name="TEventArgs">Event arguments type</typeparam>
        /// <param name="source">Event source</param>
        /// <param name="eventName">Event name</param>
        /// <param name="handler">Event handler</param>
        private void AddWeakEvent<TEventSource, TEventArgs>(TEventSource source, string eventName, EventHandler<TEventArgs> handler) where TEventArgs : EventArgs
        {
            // WeakEventManager keeps the handler's target only weakly, so the DMS item's event
            // does not keep this wrapper alive.
            ColumnPreviewWrapper.EventDispatcher.Invoke(new Action(() => System.Windows.WeakEventManager<TEventSource, TEventArgs>.AddHandler(source, eventName, handler)));
        }

        /// <summary>
        /// Unsubscribes from a weak event with thread safety.
        /// </summary>
        /// <typeparam name="TEventSource">Event source type</typeparam>
        /// <typeparam name="TEventArgs">Event arguments type</typeparam>
        /// <param name="source">Event source</param>
        /// <param name="eventName">Event name</param>
        /// <param name="handler">Event handler</param>
        private void RemoveWeakEvent<TEventSource, TEventArgs>(TEventSource source, string eventName, EventHandler<TEventArgs> handler) where TEventArgs : EventArgs
        {
            // Must be called with the same source, event name and handler that AddWeakEvent used,
            // as HookPreviewEvents does.
            ColumnPreviewWrapper.EventDispatcher.Invoke(new Action(() => System.Windows.WeakEventManager<TEventSource, TEventArgs>.RemoveHandler(source, eventName, handler)));
        }

        #endregion

        #region Methods


        private IPreviewController GetPreviewController()
        {
            // Returns null when there is no parent. PreparePreview then builds nothing.
            return m_Parent?.PreviewController;
        }

        private string GetMainDocumentDisplayName()
        {
            // Base label. SetAttachmentList switches the main collection between this label and
            // the attached-document label, depending on what it shows.
            return Column.DisplayName;
        }

        private string GetAttachedDocumentDisplayName()
        {
            // Column display name followed by a translated label in parentheses. The next two
            // methods follow the same pattern.
            return $"{Column.DisplayName} ({tr._("Attached Document")})";
        }

        private string GetAdditionalAttachmentsDisplayName()
        {
            return $"{Column.DisplayName} ({tr._("External Attachments")})";
        }

        private string GetInternalAdditionalAttachmentsDisplayName()
        {
            return $"{Column.DisplayName} ({tr._("Internal Attachments")})";
        }

        /// <summary>
        /// Prepares preview by adding and registering all required items 
        /// </summary>
        public void PreparePreview()
        {
            // Re-running disposes the previous collections before new ones are created. Both lists
            // are cleared, so the attachment list never keeps disposed entries.
            if (m_AllPreviewCollections.Count > 0)
            {
                foreach (var collection in m_AllPreviewCollections)
                {
                    collection.Dispose();
                }
                m_AllPreviewCollections.Clear();
                m_InternalAttachmentPreviewCollections.Clear();
            }

            // Checked after the clearing, so a missing column or controller leaves the wrapper
            // with no previews and HasPreview false.
            if (this.Column == null || GetPreviewController() == null) { return; }

            // Each item stays null unless its branch creates it. Only non-null items get a
            // collection below.
            IPreviewItem mainDocumentItem = null;
            IPreviewItem attachedDocumentItem = null;
            List<Tuple<IPreviewItem, AttachmentType>> itemsAttachmentArray = new List<Tuple<IPreviewItem, AttachmentType>>();

            // Decimal columns are handled exactly like document columns. Which file previews exist
            // is decided by the column's preview configuration.
            if (Column.DataType == ERPDataType.Document || Column.DataType == ERPDataType.Decimal)
            {
                m_Config = PreviewConfig.FromConfig(Column.Config);

                if (m_Config.ShowMainDocument)
                {
                    // File preview for the document resolved from the row value. SetAttachmentList
                    // may show the DMS item's PDF in it instead.
                    mainDocumentItem = GetPreviewController().CreateFilePreview(GetMainDocumentDisplayName());
                }

                if (m_Config.ShowAttachedDocument)
                {
                    attachedDocumentItem = GetPreviewController().CreateFilePreview(GetAttachedDocumentDisplayName());
                }

                if (m_Config.ShowAdditionalAttachments)
                {
                    // One configuration flag creates two separate previews: external attachments
                    // here and internal attachments on the next line.
                    itemsAttachmentArray.Add(new Tuple<IPreviewItem, AttachmentType>(GetPreviewController().CreateFilePreview(GetAdditionalAttachmentsDisplayName()), AttachmentType.ExternalAttachment));
                    itemsAttachmentArray.Add(new Tuple<IPreviewItem, AttachmentType>(GetPreviewController().CreateFilePreview(GetInternalAdditionalAttachmentsDisplayName()), AttachmentType.InternalAttachment));
                }
            }
            else if (Column.DataType == ERPDataType.Folder)
            {
                // Folder columns get a single folder preview, with the file-system extension taken
                // from the parent for this column.
                mainDocumentItem = GetPreviewController().CreateFolderPreview(this.Column.DisplayName);
                (mainDocumentItem as IFolderPreviewItem).FSExtension = this.Parent.GetFSExtension(this.Column);
            }
            else if (Column.DataType == ERPDataType.DMSLink)
            {
                // DMS link columns get a single URI preview. UpdatePreview passes the raw row
                // value to it.
                mainDocumentItem = GetPreviewController().CreateUriPreview(this.Column.DisplayName);
            }

            // The attached collection is registered before the main one. m_AllPreviewCollections
            // is therefore ordered attached, main, then external and internal attachments.
            if (attachedDocumentItem != null)
            {
                // The collection is looked up by the item's name, then the item is added to it.
                m_AttachedDocumentPreviewCollection = GetPreviewController().GetPreviewCollection(attachedDocumentItem.ItemName);
                m_AttachedDocumentPreviewCollection.Items.Add(attachedDocumentItem);
                m_AllPreviewCollections.Add(m_AttachedDocumentPreviewCollection);
            }

            if (mainDocumentItem != null)
            {
                m_MainDocumentPreviewCollection = GetPreviewController().GetPreviewCollection(mainDocumentItem.ItemName);
                m_MainDocumentPreviewCollection.Items.Add(mainDocumentItem);
                m_AllPreviewCollections.Add(m_MainDocumentPreviewCollection);
            }

            foreach (var item in itemsAttachmentArray)
            {
                // Each attachment collection is also recorded with its type, so SetAttachmentList
                // can ask the DMS item for the matching attachment link.
                IPreviewItemCollection collection = GetPreviewController().GetPreviewCollection(item.Item1.ItemName);
                collection.Items.Add(item.Item1);
                m_AllPreviewCollections.Add(collection);
                m_InternalAttachmentPreviewCollections.Add(new Tuple<IPreviewItemCollection, AttachmentType>(collection, item.Item2));
            }
        }

        /// <summary>
        /// Sets the preview item display.
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="searchValue">Search value</param>
        /// <returns>TRUE, if a document was found; otherwise false</returns>
        private bool SetPreviewItemDisplay(IPreviewItem item, string searchValue)
        {
            if (item != null)
            {
                item.Visible = true;
                if (!string.IsNullOrEmpty(searchValue))
                {
                    bool result = true;
                    item.ShowPreview(new PreviewInformation(searchValue, null, null));
                    return result;
                }
                else
                {
                    item.ShowPreview(null);
                    item.ItemInfoText = tr._("No document available.");
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the DMS item has a non-empty link for the attachment type. A null
        /// DMS item drops the current subscription through HookPreviewEvents(null, null) and clears
        /// the preview.
        /// </summary>
        private bool SetPreviewItemDisplay_Attachment(IPreviewItem previewItem, IDMSSystemItem systemItem, string searchValue, AttachmentType attachmentType)
        {
            if (previewItem != null)
            {
                previewItem.Visible = true;

                if (systemItem == null)
                {
                    HookPreviewEvents(null, null);
                    previewItem.ShowPreview(null);
                    previewItem.ItemInfoText = tr._("No document available.");
                }
                else
                {
                    // Full load happens before hooking and before reading the attachment link, so
                    // the link is read from the fully loaded item.
                    systemItem?.EnforceFullLoad();

                    HookPreviewEvents(systemItem, searchValue);

                    string link = systemItem.GetAttachmentLink(attachmentType);
                    if (!string.IsNullOrEmpty(link))
                    {
                        // The link overload of UpdatePreviewItem converts the attachment link and
                        // applies it, possibly later on the UI thread.
                        UpdatePreviewItem(systemItem, previewItem, link);
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the DMS item's PDF in the given preview item. Returns true only when
        /// PdfAttachmentLink is non-empty; a null item returns false after clearing the preview and
        /// dropping the subscription.
        /// </summary>
        private bool SetPreviewItemDisplay_PDF(IPreviewItem previewItem, IDMSSystemItem systemItem, string searchValue)
        {
            if (previewItem != null)
            {
                previewItem.Visible = true;

                if (systemItem == null)
                {
                    HookPreviewEvents(null, null);
                    previewItem.ShowPreview(null);
                    previewItem.ItemInfoText = tr._("No document available.");
                }
                else
                {
                    systemItem?.EnforceFullLoad();

                    HookPreviewEvents(systemItem, searchValue);

                    // With no PDF link and PreferAttachedDocument set, the preview is left
                    // untouched here. For the main item, SetAttachmentList then falls back to
                    // SetPreviewItemDisplay.
                    if (systemItem.PdfAttachmentLink != null)
                    {
                        UpdatePreviewItem(systemItem, previewItem);
                    }
                    else if (!m_Config.PreferAttachedDocument)
                    {
                        // Passing null makes UpdatePreviewItem find no link, so it clears the
                        // preview and shows the no-document text.
                        UpdatePreviewItem(null, previewItem);
                    }

                    return !string.IsNullOrEmpty(systemItem.PdfAttachmentLink);
                }
            }
            return false;
        }


        /// <summary>
        /// Sets every attachment collection to isVisible, skipping those that already have that
        /// value. The folder and link branches call it with false.
        /// </summary>
        private void HideAllPreviewAttachmentGroups(bool isVisible)
        {
            foreach (var collection in m_InternalAttachmentPreviewCollections.Select(x => x.Item1))
            {
                if (collection?.Visible != isVisible)
                {
                    collection.Visible = isVisible;
                }
            }
        }

        /// <summary>
        /// Called when the value of the column has changed for the item calling this wrapper. 
        /// </summary>
        /// <param name="entity">Row entity</param>
        public async Task UpdatePreview(ERPViewEntity entity)
        {
            // Any missing input hides the column's previews and stops. Without collections
            // SetVisibility itself does nothing.
            if (entity == null || this.Column == null || this.Parent == null || !this.HasPreview)
            {
                SetVisibility(false);
                return;
            }

            // Reads the property named by the column's field name through reflection. A missing
            // property or a non-string value gives null.
            string searchValue = entity.GetType().GetProperty(this.Column?.FieldName)?.GetValue(entity) as string;
            if (searchValue != m_PreviewValue)
            {
                m_PreviewValue = searchValue;

                // An empty value hides everything unless ShowIfEmpty is set. With ShowIfEmpty the
                // branches below still run with the empty value.
                if (string.IsNullOrEmpty(searchValue))
                {
                    if (m_Config?.ShowIfEmpty != true)
                    {
                        SetVisibility(false);
                        return;
                    }
                }

                if (Column.DataType == ERPDataType.Document || Column.DataType == ERPDataType.Decimal)
                {
                    // Turns the row value into a DMS link. An empty link skips the lookup, so
                    // SetAttachmentList receives a null item and clears the previews.
                    string dpsLink = DMSHelper.GetLinkLink(this.Parent.Addon.Connection, searchValue);
                    IDMSSystemItem dpsItem = null;

                    if (!string.IsNullOrEmpty(dpsLink))
                    {
                        try
                        {
                            // A failed lookup is logged, and dpsItem stays null. The previews then
                            // show the no-document state rather than an error.
                            dpsItem = await Helper.MelveVo.GetItemAsync(dpsLink);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                    }

                    // A newer row value arrived while this lookup was pending; its own call
                    // fills the preview.
                    if (searchValue != m_PreviewValue)
                    {
                        return;
                    }

                    // The resolved link, not the raw row value, is passed on. HookPreviewEvents
                    // stores it, and SetPreviewItemDisplay may show it in the main item.
                    SetAttachmentList(dpsItem, dpsLink);

                    dpsLink = null;
                    dpsItem = null;
                }
                else if (Column.DataType == ERPDataType.Folder)
                {
                    // Folder columns use only the main collection, so the attached and attachment
                    // groups are hidden first.
                    if (m_AttachedDocumentPreviewCollection?.Visible == true)
                    {
                        m_AttachedDocumentPreviewCollection.Visible = false;
                    }

                    HideAllPreviewAttachmentGroups(false);

                    if (m_MainDocumentPreviewCollection != null)
                    {
                        m_MainDocumentPreviewCollection.Visible = true;

                        foreach (var item in m_MainDocumentPreviewCollection.Items)
                        {
                            item.Visible = true;

                            // The link is resolved again for each item. An unresolvable value
                            // gives null info, which clears that item's preview.
                            var link = DMSHelper.GetLinkLink(this.Parent.Addon.Connection, searchValue);
                            IPreviewInfo info = null;
                            if (!string.IsNullOrEmpty(link))
                            {
                                info = new PreviewInformation(link);
                            }
                            item.ShowPreview(info);
                        }
                    }
                }
                else if (Column.DataType == ERPDataType.DMSLink)
                {
                    // Link columns also hide the attached and attachment groups and use only the
                    // main collection.
                    if (m_AttachedDocumentPreviewCollection?.Visible == true)
                    {
                        m_AttachedDocumentPreviewCollection.Visible = false;
                    }

                    HideAllPreviewAttachmentGroups(false);

                    if (m_MainDocumentPreviewCollection != null)
                    {
                        m_MainDocumentPreviewCollection.Visible = true;

                        foreach (var item in m_MainDocumentPreviewCollection.Items)
                        {
                            item.Visible = true;
                            // The raw row value is used as the URI, with no DMS lookup.
                            item.ShowPreview(new PreviewInformation(searchValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the main document, the attached document and the attachments of a DMS item
        /// and sets the visibility of their preview groups.
        /// </summary>
        /// <param name="systemItem">DMS item</param>
        /// <param name="searchValue">Search value</param>
        private void SetAttachmentList(IDMSSystemItem systemItem, string searchValue)
        {
            bool attachedDocumentFound = false;
            bool mainDocumentFound = false;

            if (m_AttachedDocumentPreviewCollection != null)
            {
                IPreviewItem attachedItem = m_AttachedDocumentPreviewCollection.Items?.FirstOrDefault();
                // The attached group shows the DMS item's PDF. Its result decides that group's
                // visibility when ShowIfEmpty is off.
                attachedDocumentFound = SetPreviewItemDisplay_PDF(attachedItem, systemItem, searchValue);
            }

            if (m_MainDocumentPreviewCollection != null)
            {
                IPreviewItem mainItem = m_MainDocumentPreviewCollection.Items?.FirstOrDefault();
                // With PreferAttachedDocument the main item first tries the PDF. Only if none is
                // found does it show the link value and keep the main label; otherwise it is
                // relabelled as attached document.
                if (m_Config.PreferAttachedDocument)
                {
                    mainDocumentFound = SetPreviewItemDisplay_PDF(mainItem, systemItem, searchValue);
                }

                if (!mainDocumentFound)
                {
                    mainDocumentFound = SetPreviewItemDisplay(mainItem, searchValue);
                    m_MainDocumentPreviewCollection.DisplayName = GetMainDocumentDisplayName();
                }
                else
                {
                    m_MainDocumentPreviewCollection.DisplayName = GetAttachedDocumentDisplayName();
                }
            }

            Dictionary<IPreviewItemCollection, bool> attachmentVisibility = new Dictionary<IPreviewItemCollection, bool>();
            bool externalAttachmentFound = false;
            // Each attachment group's visibility is stored under its collection. The external
            // result is kept separately for the main group's rule below.
            foreach (var entry in m_InternalAttachmentPreviewCollections)
            {
                IPreviewItem attachmentItem = entry.Item1.Items?.FirstOrDefault();
                bool found = SetPreviewItemDisplay_Attachment(attachmentItem, systemItem, searchValue, entry.Item2);
                attachmentVisibility[entry.Item1] = found;
                if (entry.Item2 == AttachmentType.ExternalAttachment)
                {
                    externalAttachmentFound = found;
                }
            }

            // ShowIfEmpty forces the main and attached groups visible. Attachment groups still
            // follow their own found flags below.
            if (m_Config.ShowIfEmpty)
            {
                if (m_MainDocumentPreviewCollection != null)
                {
                    m_MainDocumentPreviewCollection.Visible = true;
                }
                if (m_AttachedDocumentPreviewCollection != null)
                {
                    m_AttachedDocumentPreviewCollection.Visible = true;
                }
            }
            else
            {
                if (m_MainDocumentPreviewCollection != null)
                {
                    // If a PDF or an external attachment exists, the main group stays visible only
                    // when the controller supports previewing the item's name. Example: item
                    // "Drawing.xyz" with an external attachment and an unsupported type hides the
                    // main group even though it was found.
                    if (attachedDocumentFound | externalAttachmentFound)
                    {
                        m_MainDocumentPreviewCollection.Visible = mainDocumentFound && GetPreviewController().IsPreviewSupported(systemItem?.Name);
                    }
                    else
                    {
                        m_MainDocumentPreviewCollection.Visible = mainDocumentFound;
                    }
                }
                if (m_AttachedDocumentPreviewCollection != null)
                {
                    m_AttachedDocumentPreviewCollection.Visible = attachedDocumentFound;
                }
            }

            // Applied last, so attachment group visibility is set regardless of ShowIfEmpty.
            foreach (var pair in attachmentVisibility)
            {
                if (pair.Key != null)
                {
                    pair.Key.Visible = pair.Value;
                }
            }
        }

        /// <summary>
        /// Sets the visibility of this preview item group.
        /// </summary>
        /// <param name="isVisible">Visible?</param>
        public void SetVisibility(bool isVisible)
        {
            // No-op until PreparePreview has created collections.
            if (m_AllPreviewCollections.Count == 0)
            {
                return;
            }

            // Iterates over a copy of the list.
            foreach (var collection in m_AllPreviewCollections.ToArray())
            {
                collection.Visible = isVisible;
            }

            if (isVisible)
            {
                // When shown again, the attached group's item is refreshed if present, otherwise
                // the main item, using the last hooked DMS item.
                // Folder and link columns have no DMS item and keep their preview.
                if (Column.DataType == ERPDataType.Document || Column.DataType == ERPDataType.Decimal)
                {
                    IPreviewItem item = m_AttachedDocumentPreviewCollection?.Items?.FirstOrDefault() ?? m_MainDocumentPreviewCollection?.Items?.FirstOrDefault();
                    UpdatePreviewItem(m_DpsItem, item);
                }
            }
            else
            {
                // Forgets the last value, so the next UpdatePreview with a non-null value redoes
                // the lookup instead of being skipped as unchanged.
                m_PreviewValue = null;
            }
        }

        /// <summary>
        /// Hook the preview events for this column.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="searchString">Search string</param>
        private void HookPreviewEvents(IDMSSystemItem target, string searchString)
        {
            // Nothing happens when the same item is hooked again. The stored search value and link
            // snapshot therefore keep the values from the first hook of that item.
            if (m_DpsItem != target)
            {
                if (m_DpsItem != null)
                {
                    // The old item is unsubscribed and then disposed, so this wrapper owns each
                    // item it was given until the item is replaced or cleared with null.
                    this.RemoveWeakEvent<INotifyPropertyChanged, PropertyChangedEventArgs>(m_DpsItem, nameof(m_DpsItem.PropertyChanged), PreviewItemDPSPropertyChanged);
                    (m_DpsItem as IDisposable)?.Dispose();
                }

                m_DpsItem = target;
                m_DPSSearch = searchString;
                // Snapshot of the PDF link, with null stored as empty, to match the comparison in
                // PreviewItemDPSPropertyChanged.
                m_DPSLinkCheck = m_DpsItem?.PdfAttachmentLink ?? string.Empty;

                if (m_DpsItem != null)
                {
                    this.AddWeakEvent<INotifyPropertyChanged, PropertyChangedEventArgs>(m_DpsItem, nameof(m_DpsItem.PropertyChanged), PreviewItemDPSPropertyChanged);
                }
            }
        }

        /// <summary>
        /// Called when a property gets changed on a DMS item
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void PreviewItemDPSPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is IDMSSystemItem systemItem)
            {
                // Any property change is filtered by this comparison. Only a PDF link different
                // from the snapshot rebuilds the whole attachment list.
                if ((systemItem.PdfAttachmentLink ?? string.Empty) != m_DPSLinkCheck)
                {
                    SetAttachmentList(systemItem, m_DPSSearch);
                }
            }
        }

        /// <summary>
        /// Shows an explicit attachment link. The link is converted to an ID with both connections,
        /// then back to a DMS link, and an empty result at either step clears the preview.
        /// </summary>
        private void UpdatePreviewItem(IDMSSystemItem systemItem, IPreviewItem previewItem, string link)
        {
            // If column is not visible anymore, skip!
            if (previewItem?.Visible != true) { return; }

            try
            {
                // Update link
                string dpsLink = string.Empty;
                if (!string.IsNullOrEmpty(link))
                {
                    dpsLink = DMSHelper.LinkToId(Parent.Addon.Connection, link, Parent.Addon.ERPConnection);
                }

                if (!string.IsNullOrEmpty(dpsLink))
                {
                    // Only a non-empty ID is turned into a link, so dpsLink stays empty when the
                    // conversion yields nothing.
                    dpsLink = DMSLinkHelper.CreateLink(Parent.Addon.Connection, dpsLink);                 
                }

                // Set for preview
                Action action = () =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(dpsLink))
                        {
                            string name = null;
                            // Folder uri like "DMS-LINK::drive://folder443" won't resolve a name because it's not IDMSSystemItem (Folder !== Document)
                            try
                            {
                                // Example: an item named "Invoice.docx" gives "Invoice.pdf". A
                                // null systemItem throws here, the error is logged, and the name
                                // stays null.
                                name = $"{Path.GetFileNameWithoutExtension(systemItem.Name)}.pdf";

                            }
                            catch (Exception ex)
                            {
                                Logging.WriteException(ex);
                            }

                            previewItem.ShowPreview(new PreviewInformation(dpsLink, null, null, name));
                        }
                        else
                        {
                            previewItem.ShowPreview(null);
                            previewItem.ItemInfoText = tr._("No document available.");
                        }
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                    }
                };

                if (Parent.Control?.Dispatcher != null)
                {
                    // BeginInvoke queues the action on the control's dispatcher and returns at
                    // once, so the preview may change after this method returns. Without a
                    // dispatcher the action runs inline.
                    Parent.Control.Dispatcher.BeginInvoke(action);
                }
                else
                {
                    action();
                }
            }
            catch (Exception e)
            {
                // Covers failures of the link conversions. Errors inside the action are logged by
                // its own handler, since it may run later.
                Logging.WriteException(e);
            }
        }

        /// <summary>
        /// Updates the preview item with main or attached .pdf document
        /// </summary>
        /// <param name="systemItem">Target</param>
        /// <param name="previewItem">Preview item attached to the grid</param>
        private void UpdatePreviewItem(IDMSSystemItem systemItem, IPreviewItem previewItem)
        {
            // Read before the visibility check, and null-safe, so a null systemItem simply gives
            // an empty link.
            string pdfAttachmentLink = systemItem?.PdfAttachmentLink;

            // If column is not visible anymore, skip!
            if (previewItem?.Visible != true) { return; }

            try
            {
                // Update link
                string dpsLink = string.Empty;
                if (!string.IsNullOrEmpty(pdfAttachmentLink))
                {
                    dpsLink = DMSHelper.LinkToId(Parent.Addon.Connection, pdfAttachmentLink, Parent.Addon.ERPConnection);
                }

                if (!string.IsNullOrEmpty(dpsLink))
                {
                    dpsLink = DMSLinkHelper.CreateLink(Parent.Addon.Connection, dpsLink);
                }

                // Set for preview
                Action action = () =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(dpsLink))
                        {
                            string name = null;

                            // Folder uri like "DMS-LINK::drive://folder443" won't resolve a name because it's not IDMSSystemItem (Folder !== Document)
                            try
                            {
                                name = $"{Path.GetFileNameWithoutExtension(systemItem.Name)}.pdf";

                            }
                            catch (Exception ex)
                            {
                                Logging.WriteException(ex);
                            }

                            previewItem.ShowPreview(new PreviewInformation(dpsLink, null, null, name));
                        }
                        else
                        {
                            previewItem.ShowPreview(null);
                            previewItem.ItemInfoText = tr._("No document available.");
                        }
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                    }
                };

                // Marshals the action onto the control's dispatcher when there is one, as in the
                // link overload.
                if (Parent.Control?.Dispatcher != null)
                {
                    Parent.Control.Dispatcher.BeginInvoke(action);
                }
                else
                {
                    action();
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        #endregion

    }
}
