/*
 * Drives the preview pane for a reference property: when exactly one row of the reference grid is
 * selected, it builds and refreshes one or more preview items for each visible directory or
 * document column of that row. Init creates one preview per visible column, and each Update reads
 * the selected row's link values, loads the linked item and fills the previews. PDF, PNG and GIF
 * attachment previews are created lazily next to the column's main preview. All previews share the
 * controller's PreviewItemCollection, and each is matched back to its column through an internal
 * name built from the field name and an optional attachment type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;

using DevExpress.Mvvm.Native;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Works only when the property's data type is REFERENCE or REFERENCELIST; Init and Update both
    /// check this first.
    /// </summary>
    class ReferencePreviewModel : PreviewModelBase
    {
        /// <summary>
        /// Set by Update to true only when exactly one grid row is selected; GetErpLink returns an
        /// empty link while it is false.
        /// </summary>
        private bool m_referenceItemSelected;


        /// <summary>
        /// Uses the field's display name as the preview name.
        /// </summary>
        public ReferencePreviewModel(EntityDialogPropertyModelBase propModel, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null)
            : this(propModel, propModel.Field.DisplayName, folderPreviewActions)
        {
        }
        public ReferencePreviewModel(EntityPropertyModelBase propModel, string name, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null)
            : base(propModel, name, folderPreviewActions)
        {
        }


        /// <summary>
        /// Null when the property model is not a reference model; callers use null-conditional
        /// access, so a null here leads to no fields and no links.
        /// </summary>
        private EntityReferencePropertyModelBase ReferencePropertyModel
        {
            get
            {
                return PropertyModel as EntityReferencePropertyModelBase;
            }
        }

        private IList<IPreviewItem> Previews
        {
            get
            {
                return PreviewItemCollection.Items;
            }
        }

        private IPreviewItem SelectedPreview
        {
            get
            {
                return PreviewItemCollection.SelectedItem;
            }
            set
            {
                PreviewItemCollection.SelectedItem = value;
            }
        }

        public override bool ReferenceItemSelected
        {
            get
            {
                return m_referenceItemSelected;
            }
        }


        /// <summary>
        /// Field previews are created only when BeginInit succeeds, and EndInit is called only in
        /// that case. Only the main preview of each document column is created here; attachment
        /// previews are added later by Update as they are found.
        /// </summary>
        public override void Init(IPreviewController controller)
        {
            if (CheckDataType() && BeginInit(controller))
            {
                foreach (var field in GetVisibleFields())
                {
                    CreateFieldPreview(field);
                }

                SelectFirstPreview();

                EndInit();
            }
        }

        /// <summary>
        /// Nothing happens before Init has set a controller. Field updates run in parallel, and the
        /// check for an all-hidden pane runs only after every one of them has finished.
        /// </summary>
        public override void Update()
        {
            if (!CheckDataType() || Controller is null)
                return;

            m_referenceItemSelected = (ReferencePropertyModel?.SelectedItems?.Length ?? 0) == 1;
            if (ReferencePropertyModel?.IsSet == true)
            {
                // Show various previews of the single selected item
                PreviewItemCollection.Visible = true;

                if (m_referenceItemSelected)
                {
                    // The continuation is scheduled on the calling thread's synchronization
                    // context, so the placeholder is set on that context and not on the thread
                    // where the last update finished.
                    Task.WhenAll(GetVisibleFields().Select(f => UpdateFieldPreview(f))).
                        ContinueWith(a => {
                            if (PreviewItemCollection.Items?.Any(p => p.Visible) != true)
                            {
                                ShowPlaceholder(tr._(w.bcm(-643452225))); // "No preview available"
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    // With two or more rows selected the first message is used; with none selected
                    // the second one is used.
                    string infoText = ReferencePropertyModel?.SelectedItems?.Length > 1
                        ? tr._(w.bcm(-643473535)) // "Select only one item in the grid to preview."
                        : tr._(w.bcm(-643473498)); // "Select an item in the grid to preview."
                    ShowPlaceholder(infoText);
                }
            }
            else
            {
                // Hide the previews when grid values are undefined
                PreviewItemCollection.Visible = false;
            }
        }


        /// <summary>
        /// Keeps only the first preview visible, empties every preview and gives each the message,
        /// so the pane shows one placeholder. A null or empty message leaves the existing info
        /// texts unchanged.
        /// </summary>
        private void ShowPlaceholder(string infoText = null)
        {
            if (Previews != null)
            {
                var selectedPreview = Previews.FirstOrDefault();
                foreach (var preview in Previews)
                {
                    preview.Visible = preview == selectedPreview;
                    preview.ShowPreview(null);
                    if (!string.IsNullOrEmpty(infoText))
                        preview.ItemInfoText = infoText;
                }
                RaisePropertyChanged(w.bcm(-643544012)); // "Visibility"
            }
        }

        /// <summary>
        /// Returns an empty sequence when the reference model, its grid or its columns are missing,
        /// so callers can enumerate it without null checks.
        /// </summary>
        private IEnumerable<IColumnInfo> GetVisibleFields()
        {
            return ReferencePropertyModel?.GridModel?.GridColumns?.Where(g => IsVisible(g))
                ?? Enumerable.Empty<IColumnInfo>();
        }

        /// <summary>
        /// Directory columns are always shown when available. Document columns are shown unless
        /// their config sets NoPreview, and a missing config also counts as shown. Columns of any
        /// other type never get a preview.
        /// </summary>
        private bool IsVisible(IColumnInfo field)
        {
            if (field?.IsAvailable != true)
                return false;

            if (IsDirectoryField(field))
                return true;

            if (IsDocumentField(field))
            {
                var config = PreviewConfig.FromConfig(field.Config);
                return config?.NoPreview != true;
            }

            return false;
        }

        internal static bool IsDocumentField(IColumnInfo field)
        {
            return field?.DataType == ERPDataType.DOCUMENT ||
                field?.DataType == ERPDataType.DOCUMENTCATEGORY;
        }

        internal static bool IsDirectoryField(IColumnInfo field)
        {
            return field?.DataType == ERPDataType.DIRECTORY;
        }

        private void CreateFieldPreview(IColumnInfo field)
        {
            if (IsDirectoryField(field))
            {
                CreateDirectoryPreview(field);
            }
            else if (IsDocumentField(field))
            {
                CreateDocumentPreview(field, null);
            }
        }

        /// <summary>
        /// The folder preview is appended at the end of the collection; a directory column has only
        /// one internal name, so at most one folder preview can match it.
        /// </summary>
        private IFolderPreviewItem CreateDirectoryPreview(IColumnInfo field)
        {
            var directoryPreview = Controller.CreateFolderPreview(GetPreviewDisplayName(field, null));
            directoryPreview.InternalName = GetPreviewInternalName(field, null);

            Previews.Add(directoryPreview);
            return directoryPreview;
        }

        /// <summary>
        /// Creates the file preview of the specified type and inserts
        /// it into the associated collection of previews such so the items
        /// can be sorted by their AttachmentType.
        /// </summary>
        /// <param name="field">The Entity field with the associated document link.</param>
        /// <param name="attachmentType">
        /// The dms attachment type of the file.
        /// Null indicates an item which is not just an attachment, but a main document,
        /// and thus will be sorted first in the collection of previews.
        /// </param>
        /// <returns>The created preview.</returns>
        private IPreviewItem CreateDocumentPreview(IColumnInfo field, AttachmentType? attachmentType)
        {
            var documentPreview = Controller.CreateFilePreview(GetPreviewDisplayName(field, attachmentType));
            documentPreview.InternalName = GetPreviewInternalName(field, attachmentType);

            // Existing previews of the same column set where the new one goes, so a column's
            // previews stay next to each other.
            var eps = GetPreviews(field);
            if (eps.Any())
            {
                var indices = eps.Select(ep => Previews.IndexOf(ep));

                // Every index is valid because the previews were taken from this collection.
                // Example: with [A, PDF|F, F, B], a main preview would be inserted at 1 (the
                // lowest index), while a PNG preview would be inserted at 2 (the highest index),
                // so it goes before the last existing preview of column F.
                int index = attachmentType == null // Main document item
                    ? Math.Max(0, indices.Min())
                    : Math.Min(Previews.Count, indices.Max());

                Previews.Insert(index, documentPreview);
            }
            else
            {
                Previews.Add(documentPreview);
            }

            return documentPreview;
        }

        /// <summary>
        /// Takes whatever preview matches the column; for a directory column that can only be its
        /// single folder preview.
        /// </summary>
        private IPreviewItem GetOrCreateDirectoryPreview(IColumnInfo field)
        {
            var directoryPreview = GetPreviews(field).FirstOrDefault();
            if (directoryPreview == null)
            {
                directoryPreview = CreateDirectoryPreview(field);
            }

            return directoryPreview;
        }

        private IPreviewItem GetOrCreateDocumentPreview(IColumnInfo field, AttachmentType? attachmentType)
        {
            var documentPreview = GetDocumentPreview(field, attachmentType);
            if (documentPreview == null)
            {
                documentPreview = CreateDocumentPreview(field, attachmentType);
            }

            return documentPreview;
        }

        /// <summary>
        /// Matches on the exact internal name, so the main preview and each attachment type are
        /// found separately. Returns null when none has been created yet.
        /// </summary>
        private IPreviewItem GetDocumentPreview(IColumnInfo field, AttachmentType? attachmentType)
        {
            string internalName = GetPreviewInternalName(field, attachmentType);
            return GetPreviews(field).FirstOrDefault(a => a.InternalName == internalName);
        }

        /// <summary>
        /// Directory updates are synchronous; only document updates are awaited, because they may
        /// load the linked item first.
        /// </summary>
        private async Task UpdateFieldPreview(IColumnInfo field)
        {
            if (IsDirectoryField(field))
            {
                UpdateDirectoryPreview(field);
            }
            else if (IsDocumentField(field))
            {
                await UpdateDocumentPreview(field);
            }
        }

        /// <summary>
        /// An empty link, or one that starts with the checked prefix, clears the column's previews
        /// but keeps its main preview visible with the empty text.
        /// </summary>
        private void UpdateDirectoryPreview(IColumnInfo field)
        {
            if (!IsDirectoryField(field))
                return;

            var href = GetErpLink(field);
            if (string.IsNullOrEmpty(href) || href.StartsWith(w.bcm(-643510384))) // "entity:0:0"
            {
                ClearPreviews(field);
                return;
            }

            IPreviewItem preview = GetOrCreateDirectoryPreview(field);
            preview.Visible = true;

            string link = DMSHelper.GetLinkLink(PropertyModel.Parent.Addon.Connection, href);
            if (!string.IsNullOrEmpty(link))
            {
                // ShowPreview runs on a thread-pool thread, so this method returns before the
                // content has loaded.
                ThreadPool.QueueUserWorkItem(a => {
                    preview.ShowPreview(new PreviewInformation(link, PreviewActions, GetSelection(field.FieldName)));
                });
            }
            else
            {
                // The preview stays visible and shows the error text in place of the content.
                ClearPreview(preview, tr._(w.bcm(-643473558)), true); // "An error occured while updating the preview."
            }
        }

        private async Task UpdateDocumentPreview(IColumnInfo field)
        {
            if (!IsDocumentField(field))
                return;

            // When no config is stored, the default built from PreferAttached with false as the
            // second argument is used.
            var config = PreviewConfig.FromConfig(field.Config);
            if (config == null)
            {
                config = new PreviewConfig(PreviewType.PreferAttached, false);
            }

            if (config.NoPreview)
            {
                HidePreviews(field);
                return;
            }

            var href = GetErpLink(field);
            // ShowIfEmpty decides between keeping the main preview visible with the empty text
            // (ClearPreviews) and hiding every preview of the column (HidePreviews).
            if (string.IsNullOrEmpty(href) || href.StartsWith(w.bcm(-643510384))) // "entity:0:0"
            {
                if (config.ShowIfEmpty)
                {
                    ClearPreviews(field);
                }
                else
                {
                    HidePreviews(field);
                }
                return;
            }

            bool hasAttachment = false;
            // The linked item is loaded only when one of these three options needs its attachment
            // links; otherwise hasAttachment stays false.
            bool showAttachments = config.ShowAdditionalAttachments || config.ShowAttachedDocument || config.PreferAttachedDocument;

            if (showAttachments)
            {
                var item = await GetFileItem(href);
                // A non-empty PDF attachment link counts as an attachment and gets its own
                // preview, labelled and sorted as a PDF attachment.
                hasAttachment = !string.IsNullOrEmpty(item.PdfAttachmentLink);
                if (hasAttachment)
                {
                    // Main document preview which is a pdf attachment
                    var docPreview = GetOrCreateDocumentPreview(field, AttachmentType.PDF);
                    docPreview.Visible = true;

                    // The attachment reference is resolved to an id and then to a viewer link; if
                    // either step gives an empty result, the error text is shown in place of the
                    // content.
                    string pdfLink = DMSHelper.LinkToId(
                        PropertyModel.Parent.Addon.Connection,
                        item.PdfAttachmentLink,
                        PropertyModel.Parent.Addon.ERPConnection);
                    var link = DMSLinkHelper.CreateLink(PropertyModel.Parent.Addon.Connection, pdfLink);
                    if (!string.IsNullOrEmpty(link))
                    {
                        ThreadPool.QueueUserWorkItem(a => {
                            // Only the PDF attachment preview gets a file name, built by
                            // GetFilename with the attachment suffix.
                            docPreview.ShowPreview(new PreviewInformation(link, PreviewActions, GetSelection(field.FieldName), GetFilename(field, true)));
                        });
                    }
                    else
                    {
                        ClearPreview(docPreview, tr._(w.bcm(-643560286)), true); // "Failed to retrieve the main document viewer URL from the selected scope."
                    }
                }

                // PNG and GIF attachments are checked only when ShowAdditionalAttachments is set;
                // otherwise the loop has nothing to do.
                var attachmentTypes = config.ShowAdditionalAttachments
                    ? new List<AttachmentType>() { AttachmentType.PNG, AttachmentType.GIF }
                    : Enumerable.Empty<AttachmentType>();
                // Additional attachments in addition to the pdf preview above
                foreach (AttachmentType attachmentType in attachmentTypes)
                {
                    string strRef = item.GetAttachmentLink(attachmentType);
                    if (!string.IsNullOrEmpty(strRef))
                    {
                        var docPreview = GetOrCreateDocumentPreview(field, attachmentType);
                        string link1 = DMSHelper.LinkToId(PropertyModel.Parent.Addon.Connection, strRef, PropertyModel.Parent.Addon.ERPConnection);
                        var previewLink = DMSLinkHelper.CreateLink(PropertyModel.Parent.Addon.Connection, link1);
                        if (!string.IsNullOrEmpty(previewLink))
                        {
                            // Resets hasAttachment when a PNG link exists but the controller
                            // cannot preview the item's name. This affects showMainDocument and
                            // the placeholder logic below, so the main document can still be
                            // shown.
                            if (attachmentType == AttachmentType.PNG && !Controller.IsPreviewSupported(item.Name))
                            {
                                // Since gif is displayed in png container, if there is no gif
                                // available even tho one in the pdf, pretend there is no pdf
                                // in order for the main document preview to be updated accordingly.
                                hasAttachment = false;
                            }
                            docPreview.Visible = true;
                            ThreadPool.QueueUserWorkItem(a => {
                                docPreview.ShowPreview(new PreviewInformation(previewLink, PreviewActions, GetSelection(field.FieldName)));
                            });
                        }
                        else
                        {
                            // Unlike the PDF case, a failed link here hides the attachment preview
                            // (keepVisible is false).
                            ClearPreview(docPreview, tr._(w.bcm(-643560286)), false); // "Failed to retrieve the main document viewer URL from the selected scope."
                        }
                    }
                    else
                    {
                        // An attachment type with no link has its existing preview, if any,
                        // cleared and hidden with no message.
                        ClearPreview(field, attachmentType, string.Empty, false);
                    }
                }
            }

            // Preview main document which is a pdf attachment
            bool showMainDocument = config.ShowMainDocument && (!hasAttachment || !config.PreferAttachedDocument);
            if (showMainDocument)
            {
                var docPreview = GetOrCreateDocumentPreview(field, null);
                docPreview.Visible = true;

                var link = DMSHelper.GetLinkLink(PropertyModel.Parent.Addon.Connection, href);
                if (!string.IsNullOrEmpty(link))
                {
                    ThreadPool.QueueUserWorkItem(a => {
                        // The main document preview is given no file name.
                        docPreview.ShowPreview(new PreviewInformation(link, PreviewActions, GetSelection(field.FieldName), filename: null));
                    });
                }
                else
                {
                    ClearPreview(docPreview, tr._(w.bcm(-643560286)), true); // "Failed to retrieve the main document viewer URL from the selected scope."
                }
            }

            // Show main document placeholder if main doc preview should be hidden
            bool ShowPlaceholder = !showAttachments || (!hasAttachment && showMainDocument);
            if (ShowPlaceholder)
            {
                var mainDocumentPreview = GetDocumentPreview(field, AttachmentType.PDF);
                if (mainDocumentPreview != null)
                {
                    ClearPreview(mainDocumentPreview, GetEmptyPreviewText(field), false);
                }
            }

            // Show attachment document placeholder if attachment preview should be hidden
            bool showAttachmentPlaceholder = !showMainDocument;
            if (showAttachmentPlaceholder)
            {
                var attachmentDocumentPreview = GetDocumentPreview(field, null);
                if (attachmentDocumentPreview != null)
                {
                    ClearPreview(attachmentDocumentPreview, GetEmptyPreviewText(field), false);
                }
            }
        }

        /// <summary>
        /// Returns a new list with every preview whose internal name belongs to the column. It is
        /// empty for a null column or an empty collection.
        /// </summary>
        private IEnumerable<IPreviewItem> GetPreviews(IColumnInfo field)
        {
            var ret = new List<IPreviewItem>();
            if (field != null && Previews.Count > 0)
            {
                ret.AddRange(Previews.Where(a => GetPreviewInternalNames(field).Contains(a.InternalName)));
            }

            return ret;
        }

        /// <summary>
        /// Only visible columns are searched, so a preview of a column that is no longer visible
        /// maps to null.
        /// </summary>
        private IColumnInfo GetFieldFromPreview(IPreviewItem preview)
        {
            if (preview != null)
            {
                return GetVisibleFields().FirstOrDefault(g => GetPreviewInternalNames(g).Contains(preview.InternalName));
            }

            return null;
        }

        /// <summary>
        /// Ignores previews that are not in the collection.
        /// </summary>
        private void SelectPreview(IPreviewItem preview)
        {
            if (preview != null && Previews.Contains(preview))
            {
                SelectedPreview = preview;
            }
        }

        private void SelectFirstPreview()
        {
            SelectPreview(Previews.FirstOrDefault(a => a.Visible));
        }

        /// <summary>
        /// The column's main preview stays visible with the empty text, while its attachment
        /// previews are emptied and hidden.
        /// </summary>
        private void ClearPreviews(IColumnInfo field)
        {
            var previews = GetPreviews(field);
            var selectedPreview = previews.FirstOrDefault(a => a.InternalName == GetPreviewInternalName(field, null));
            if (selectedPreview != null)
            {
                ClearPreview(selectedPreview, GetEmptyPreviewText(field), true);
            }

            foreach (var preview in previews.Where(a => a != selectedPreview))
            {
                ClearPreview(preview, GetEmptyPreviewText(field), false);
            }
        }

        /// <summary>
        /// Unlike ClearPreviews, every preview of the column is hidden, including the main one.
        /// </summary>
        private void HidePreviews(IColumnInfo field)
        {
            var previews = GetPreviews(field);
            foreach (var preview in previews)
            {
                ClearPreview(preview, GetEmptyPreviewText(field), false);
            }
        }

        /// <summary>
        /// Does nothing when no preview of this column and attachment type has been created yet.
        /// </summary>
        private void ClearPreview(IColumnInfo field, AttachmentType attachmentType, string infoText, bool keepVisible)
        {
            var preview = GetPreviews(field).FirstOrDefault(a => a.InternalName == GetPreviewInternalName(field, attachmentType));
            if (preview != null)
            {
                ClearPreview(preview, infoText, keepVisible);
            }
        }

        /// <summary>
        /// Clears the specified preview, hides it, and updates/hides the associated column preview.
        /// </summary>
        /// <param name="preview">
        /// The preview which should be cleared.
        /// If null, the methods does nothing.
        /// </param>
        /// <param name="infoText">The visible message which should be shown after cleanup, can be empty or null.</param>
        /// <param name="keepVisible">
        /// If true, item is not changed to invisible.
        /// The column preview is updated if the column should no longer be shown completely.
        /// </param>
        private void ClearPreview(IPreviewItem preview, string infoText, bool keepVisible)
        {
            if (preview != null)
            {
                var selectedPreview = this.SelectedPreview;
                // Reselection is needed only when a selected preview is being hidden; a
                // kept-visible preview keeps the selection.
                bool selected = !keepVisible && preview == selectedPreview;

                preview.ShowPreview(null);
                preview.ItemInfoText = infoText ?? string.Empty;
                preview.Visible = keepVisible;

                if (selected)
                {
                    // The replacement is the first still-visible preview of the same column. If
                    // none is left, the hidden preview stays selected.
                    var newPreview = GetPreviews(GetFieldFromPreview(preview)).FirstOrDefault(a => a.Visible);
                    if (newPreview != null)
                    {
                        SelectPreview(newPreview);
                    }
                }
            }
        }


        /// <summary>
        /// Document previews with an attachment type get the type name as a prefix. Example: PDF
        /// for field Doc gives "PDF|Doc", while the main preview and every directory preview use
        /// the plain field name.
        /// </summary>
        private string GetPreviewInternalName(IColumnInfo col, AttachmentType? attachmentType)
        {
            string name = col.FieldName;
            if (attachmentType != null && IsDocumentField(col))
            {
                name = $"{attachmentType}|{name}";
            }
            return name;
        }
        /// <summary>
        /// For a directory column all four names are the plain field name, and Distinct reduces the
        /// list to that one name.
        /// </summary>
        private IEnumerable<string> GetPreviewInternalNames(IColumnInfo col)
        {
            return new List<string>()
            {
                GetPreviewInternalName(col, AttachmentType.PDF),
                GetPreviewInternalName(col, AttachmentType.PNG),
                GetPreviewInternalName(col, AttachmentType.GIF),
                GetPreviewInternalName(col, null),
            }.Distinct();
        }
        /// <summary>
        /// Attachment previews of document columns get the translated format name appended between
        /// ¤ marks. All other previews use the column's display name, or the field name when that
        /// is null.
        /// </summary>
        private string GetPreviewDisplayName(IColumnInfo col, AttachmentType? attachmentType)
        {
            string displayName = col.DisplayName ?? col.FieldName;
            if (IsDocumentField(col) && attachmentType != null)
            {
                switch (attachmentType)
                {
                    case AttachmentType.PDF:
                        displayName = $"{displayName}¤{tr._(w.bcm(-643452305))}¤"; // "Portable Document Format"
                        break;
                    case AttachmentType.PNG:
                        displayName = $"{displayName}¤{tr._(w.bcm(-643452328))}¤"; // "Portable Network Graphics"
                        break;
                    case AttachmentType.GIF:
                        displayName = $"{displayName}¤{tr._(w.bcm(-643452363))}¤"; // "Graphics Interchange Format"
                        break;
                }
            }
            return displayName;
        }

        /// <summary>
        /// Directory columns get a directory-specific empty text; all other columns get the generic
        /// no-preview text.
        /// </summary>
        private string GetEmptyPreviewText(IColumnInfo field)
        {
            return IsDirectoryField(field)
                ? tr._(w.bcm(-643454878)) // "Directory is empty"
                : tr._(w.bcm(-643452225)); // "No preview available"
        }

        /// <summary>
        /// Reads the name part of the column's link through GetLinkParts. For an attachment, the
        /// extension is dropped and "_2" is appended, for example "report.docx" becomes "report_2".
        /// The column's display name or column name is used when the name has no stem.
        /// </summary>
        private string GetFilename(IColumnInfo field, bool forAttachment)
        {
            var filename = string.Empty;
            if (IsDocumentField(field))
            {
                DMSHelper.GetLinkParts(PropertyModel.Parent.Addon.Connection, GetErpLink(field), out string name, out _);
                filename = name ?? string.Empty;
                if (forAttachment)
                {
                    string stem = System.IO.Path.GetFileNameWithoutExtension(filename);
                    if (string.IsNullOrEmpty(stem))
                    {
                        stem = field.DisplayName ?? field.ColumnName;
                    }
                    filename = $"{stem}_2"; // Indicate an attachment (pdf)
                }
            }
            return filename;
        }

        /// <summary>
        /// Reads the column's value from the first selected row. A value that is not a string, or a
        /// missing row, gives an empty string, which callers treat as no link.
        /// </summary>
        private string GetErpLink(IColumnInfo field)
        {
            if (field == null || !m_referenceItemSelected)
            {
                return string.Empty;
            }

            var refObject = ReferencePropertyModel?.SelectedItems?.FirstOrDefault();
            var ret = refObject != null ? EntityCopyHelper.GetValue(refObject, field.FieldName) : null;

            return ret as string ?? string.Empty;
        }

        /// <summary>
        /// Only the second part returned by GetLinkParts is used to load the item. EnforceFullLoad
        /// is called before the item is returned, because the caller reads its attachment links
        /// right afterwards.
        /// </summary>
        private async Task<IDMSSystemItem> GetFileItem(string erpLink)
        {
            DMSHelper.GetLinkParts(PropertyModel.Parent.Addon.Connection, erpLink, out _, out string link);

            var ret = await Helper.MelveVo.GetItemAsync(link);

            ret.EnforceFullLoad();

            return ret;
        }

        /// <summary>
        /// Reads the property model's data type and accepts only the two reference types.
        /// </summary>
        private bool CheckDataType()
        {
            return PropertyModel.DataType == ERPDataType.REFERENCE ||
                    PropertyModel.DataType == ERPDataType.REFERENCELIST;
        }
    }


}
