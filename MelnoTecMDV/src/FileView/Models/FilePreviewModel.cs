/*
 * Builds the preview tabs for a single selected item and keeps them matched to the configured
 * preview mode. UpdatePreview chooses the item only when exactly one is given. CreateFilePreview
 * asks ShouldShowPreviewTab which tabs apply, has the controller add each one through
 * CreatePreviewTab, and records the resulting collections by preview type. The last item and the
 * tab dictionary are shared state guarded by a lock. When the same item comes back with the same
 * set of tabs, those tabs are kept and only commands and highlighting are applied again, while an
 * empty selection clears the controller and shows an info text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroNix.Config;
using TorroNix.Preview;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.FileView.Models
{
    internal class FilePreviewModel
    {
        private IPreviewControllerInt m_previewController;
        /// <summary>
        /// Item whose tabs are currently built, compared by reference in the reuse check.
        /// </summary>
        private BaseItem m_lastItem;
        /// <summary>
        /// Guards only reads and writes of m_lastItem and m_previewDict; controller calls run
        /// outside the lock.
        /// </summary>
        private object m_lastItemLock = new object();
        /// <summary>
        /// Tab collections built for m_lastItem, keyed by preview type. A value may be null when no
        /// collection was found for the added item.
        /// </summary>
        private Dictionary<PreviewType, IPreviewItemCollection> m_previewDict = new Dictionary<PreviewType, IPreviewItemCollection>();

        public FilePreviewModel(IPreviewControllerInt previewController)
        {
            m_previewController = previewController;
        }

        /// <summary>
        /// Every tab type that the reuse check in CreateFilePreview compares against
        /// ShouldShowPreviewTab.
        /// </summary>
        private static readonly PreviewType[] PreviewTypes = { PreviewType.PdfPreview, PreviewType.FilePreview, PreviewType.EInvoicePreview, PreviewType.EInvoiceValidation, PreviewType.Details };

        public void CreatePreview()
        {
            CreateEmptyPreview();
        }

        public void CreatePreview(BaseItem file)
        {
            if (file == null)
            {
                CreateEmptyPreview();
                return;
            }

            CreateFilePreview(file);
        }

        /// <summary>
        /// Setting m_previewDict to null makes the next CreateFilePreview rebuild its tabs, even
        /// for the item shown before.
        /// </summary>
        private void CreateEmptyPreview()
        {
            lock (m_lastItemLock)
            {
                m_lastItem = null;
                m_previewDict = null;
            }

            m_previewController?.ClearPreviews();

            if (m_previewController != null)
            {
                m_previewController.InfoText = tr._("No file selected for preview");
            }
        }

        private void CreateFilePreview(BaseItem file, IEnumerable<IPreviewAction> previewCommands = null, IHighlighting highlighting = null)
        {
            if (m_previewController == null)
            {
                return;
            }

            // Read once, so the reuse check and the tab creation below both use the same mode.
            ConfigPreviewType previewConfig = ConfigManager.Instance.General.PreviewType.Value;

            lock (m_lastItemLock)
            {
                // Reuse needs the same item reference, an existing dictionary, and for each type,
                // key presence equal to what ShouldShowPreviewTab says now. Example: switching the
                // mode from MainFileOnly to Both for an item with a PDF attachment makes
                // PdfPreview required but absent, so the tabs are rebuilt.
                if (file == m_lastItem && m_previewDict != null && PreviewTypes.All(a => m_previewDict.ContainsKey(a) == ShouldShowPreviewTab(a, previewConfig, file)))
                {
                    // The existing tabs still receive the current commands and highlighting.
                    foreach (var entry in m_previewDict)
                    {
                        // Details tabs never get commands or highlighting, just as
                        // CreateFileDescriptionPreviewTab sets neither.
                        if (entry.Key != PreviewType.Details)
                        {
                            SetCommandsAndHighlighting(entry.Value, previewCommands, highlighting);
                        }
                    }
                    return;
                }
                else
                {
                    // m_previewDict still holds the old tabs until the new dictionary is assigned
                    // at the end.
                    m_lastItem = file;
                }
            }

            // Old tabs are removed before any new tab is added.
            m_previewController.ClearPreviews();

            if (file == null)
            {
                CreateEmptyPreview();
                return;
            }

            Dictionary<PreviewType, IPreviewItemCollection> dict = new Dictionary<PreviewType, IPreviewItemCollection>();

            // The controller receives the tabs in this order, and each factory runs only for a tab
            // that ShouldShowPreviewTab allows.
            AddPreviewTab(dict, PreviewType.PdfPreview, previewConfig, file, () => CreatePDFAttachmentPreviewTab(file, previewCommands, highlighting));
            AddPreviewTab(dict, PreviewType.FilePreview, previewConfig, file, () => CreateFilePreviewTab(file, previewCommands, highlighting));
            AddPreviewTab(dict, PreviewType.EInvoicePreview, previewConfig, file, () => CreateFileAttachmentPreviewTab(file, previewCommands, PreviewType.EInvoicePreview, highlighting));
            AddPreviewTab(dict, PreviewType.EInvoiceValidation, previewConfig, file, () => CreateFileAttachmentPreviewTab(file, previewCommands, PreviewType.EInvoiceValidation, highlighting));
            AddPreviewTab(dict, PreviewType.Details, previewConfig, file, () => CreateFileDescriptionPreviewTab(file));

            // Selects the first type in LastTypes that has a non-null new tab. Example: with
            // LastTypes [EInvoicePreview, FilePreview] and an item without an e-invoice
            // attachment, the FilePreview tab is selected. A null LastTypes leaves the selection
            // unchanged.
            foreach(var t in m_previewController.LastTypes ?? Array.Empty<PreviewType>())
            {
                if (dict.TryGetValue(t, out var preview) && preview != null)
                {
                    m_previewController.SelectedItem = preview;
                    break;
                }
            }

            // The dictionary is published only after every tab has been built.
            lock(m_lastItemLock)
            {
                m_previewDict = dict;
            }
        }

        /// <summary>
        /// The key is stored even when the factory returns null, so the reuse check still counts
        /// that tab as shown.
        /// </summary>
        private void AddPreviewTab(Dictionary<PreviewType, IPreviewItemCollection> dict, PreviewType type, ConfigPreviewType previewConfig, BaseItem file, Func<IPreviewItemCollection> factory)
        {
            if (ShouldShowPreviewTab(type, previewConfig, file))
            {
                dict[type] = factory();
            }
        }

        /// <summary>
        /// A null list, an empty list, or more than one item all clear the preview. The files
        /// sequence is enumerated by Count and again by FirstOrDefault.
        /// </summary>
        public void UpdatePreview(IEnumerable<BaseItem> files, IEnumerable<IPreviewAction> previewCommands = null, IHighlighting highlighting = null)
        {
            if (m_previewController == null)
            {
                return;
            }

            BaseItem file = files?.Count() == 1 ? files.FirstOrDefault() : null;
            m_previewController.AlwaysShowDocumentTabHeader = false;

            if (file != null)
            {
                CreateFilePreview(file, previewCommands, highlighting);
            }
            else
            {
                CreateEmptyPreview();
            }
        }

        /// <summary>
        /// Works in two stages: attachment checks for the e-invoice tabs and the main file tab,
        /// then the configured mode. Returns false when there is no controller or no item.
        /// </summary>
        private bool ShouldShowPreviewTab(PreviewType tab, ConfigPreviewType previewConfig, BaseItem fileToShow)
        {
            if (m_previewController == null || fileToShow == null)
            {
                return false;
            }

            switch (tab)
            {
                case PreviewType.EInvoicePreview:
                case PreviewType.EInvoiceValidation:
                    // E-invoice tabs depend only on having an attachment of exactly that type; the
                    // configured mode is never consulted for them.
                    return (fileToShow.AdditionalAttachments?.Any(a => a.PreviewType == tab)) ?? false;
                case PreviewType.FilePreview:
                    // Skip the file preview tab for e-invoices whose main file cannot be previewed
                    if ((fileToShow.AdditionalAttachments?.FirstOrDefault(a => a.PreviewType == PreviewType.EInvoicePreview) != null) && !m_previewController.IsPreviewSupported(fileToShow))
                    {
                        return false;
                    }
                    // A main file tab that passes this check goes on to the mode switch below.
                    break;
            }

            switch (previewConfig)
            {
                case ConfigPreviewType.MainFileOnly:
                    // MainFileOnly never shows the PDF tab.
                    return tab == PreviewType.FilePreview || tab == PreviewType.Details;
                case ConfigPreviewType.PreferAttached:
                    if (tab == PreviewType.FilePreview || tab == PreviewType.PdfPreview)
                    {
                        // Exactly one of the two document tabs is shown. Example: with a
                        // PdfAttachment, PdfPreview gives true == true and FilePreview gives false
                        // == true, so only the PDF tab appears.
                        return (fileToShow.PdfAttachment != null) == (tab == PreviewType.PdfPreview);
                    }
                    else if (tab == PreviewType.Details)
                    {
                        return true;
                    }
                    break;
                case ConfigPreviewType.Both:
                    if (tab == PreviewType.FilePreview)
                    {
                        // The main file stays when the controller can preview it, or when there is
                        // no PDF to show instead. Example: an unsupported file that has a PDF
                        // attachment shows only the PDF tab.
                        return m_previewController.IsPreviewSupported(fileToShow) || fileToShow.PdfAttachment == null;
                    }
                    else if (tab == PreviewType.PdfPreview)
                    {
                        return fileToShow.PdfAttachment != null;
                    }
                    else if (tab == PreviewType.Details)
                    {
                        return true;
                    }
                    break;
                case ConfigPreviewType.None:
                    return tab == PreviewType.Details;
            }

            // Reached by any mode value not handled above.
            return false;
        }

        private IPreviewItemCollection CreateFilePreviewTab(BaseItem item, IEnumerable<IPreviewAction> commands, IHighlighting highlighting)
        {
            IPreviewItemCollection preview = CreatePreviewTab(item, PreviewType.FilePreview);
            SetCommandsAndHighlighting(preview, commands, highlighting);
            return preview;
        }

        private IPreviewItemCollection CreatePDFAttachmentPreviewTab(BaseItem item, IEnumerable<IPreviewAction> commands, IHighlighting highlighting)
        {
            // Only reached when ShouldShowPreviewTab found a non-null PdfAttachment.
            IPreviewItemCollection preview = CreatePreviewTab(item.PdfAttachment, PreviewType.PdfPreview);
            SetCommandsAndHighlighting(preview, commands, highlighting);
            return preview;
        }

        private IPreviewItemCollection CreateFileAttachmentPreviewTab(BaseItem item, IEnumerable<IPreviewAction> commands, PreviewType type, IHighlighting highlighting)
        {
            // Uses the first additional attachment whose type matches the requested tab.
            IPreviewItemCollection preview = CreatePreviewTab(item.AdditionalAttachments?.FirstOrDefault(a => a.PreviewType == type), type);
            SetCommandsAndHighlighting(preview, commands, highlighting);
            return preview;
        }

        private static void SetCommandsAndHighlighting(IPreviewItemCollection preview, IEnumerable<IPreviewAction> commands, IHighlighting highlighting)
        {
            if (preview != null)
            {
                PreviewCollectionAdapter adapter = new PreviewCollectionAdapter(preview);
                adapter.SetCommands(commands);
                adapter.SetHighlighting(highlighting);
            }
        }

        private IPreviewItemCollection CreateFileDescriptionPreviewTab(BaseItem item)
        {
            return CreatePreviewTab(item, PreviewType.Details);
        }

        /// <summary>
        /// Blocks on the controller's task through Result, then finds the collection that contains
        /// the new item. Returns null when no item was added or no collection contains it.
        /// </summary>
        private IPreviewItemCollection CreatePreviewTab(BaseItem item, PreviewType tabType)
        {
            IPreviewItem previewItem = null;

            switch (tabType)
            {
                case PreviewType.Details:
                    previewItem = m_previewController.AddItemDescriptionPreview(item, GetTabHeader(item, tabType)).Result;
                    break;
                case PreviewType.PdfPreview:
                case PreviewType.FilePreview:
                case PreviewType.EInvoicePreview:
                case PreviewType.EInvoiceValidation:
                    previewItem = m_previewController.AddItemPreview(item, GetTabHeader(item, tabType)).Result;
                    break;
            }

            IPreviewItemCollection preview = null;
            if (previewItem != null)
            {
                // The collection is located by membership, because the controller returns only the
                // item.
                preview = m_previewController.PreviewItems.FirstOrDefault(a => a.Items?.Contains(previewItem) ?? false);
                if (preview != null)
                {
                    // The tab is named after its type, so a PDF tab gets the name "PdfPreview".
                    preview.Name = Enum.GetName(typeof(PreviewType), tabType);
                }
            }
            return preview;
        }

        /// <summary>
        /// The item's own header wins. A null item or an empty header falls back to a translated
        /// default, and FilePreview or any other type gets "main file".
        /// </summary>
        private string GetTabHeader(BaseItem item, PreviewType tabType)
        {
            string header = item?.GetPreviewTabHeader(tabType);

            if (!string.IsNullOrEmpty(header))
            {
                return header;
            }

            switch (tabType)
            {
                case PreviewType.Details:
                    return tr._("metadata");
                case PreviewType.PdfPreview:
                    return tr._("PDF attachment");
                case PreviewType.EInvoicePreview:
                    return tr._("eInvoice preview");
                case PreviewType.EInvoiceValidation:
                    return tr._("Validation");
                default:
                    return tr._("main file");

            }
        }

        /// <summary>
        /// Applies commands and highlighting only when the collection holds exactly one item and
        /// that item is a FilePreviewItem; otherwise both calls do nothing.
        /// </summary>
        private sealed class PreviewCollectionAdapter
        {
            private IPreviewItemCollection m_collection;

            public PreviewCollectionAdapter(IPreviewItemCollection collection)
            {
                m_collection = collection;
            }

            public void SetCommands(IEnumerable<IPreviewAction> commands)
            {
                GetFilePreviewItem()?.SetCommands(commands);
            }

            public void SetHighlighting(IHighlighting highlighting)
            {
                GetFilePreviewItem()?.SetHighlighting(highlighting);
            }

            private IPreviewItem GetSingleItem()
            {
                if (HasSingleItem())
                {
                    return m_collection?.Items?.FirstOrDefault();
                }

                return null;
            }

            private bool HasSingleItem()
            {
                // A null collection or a null Items list compares null with 1, which gives false.
                return m_collection?.Items?.Count == 1;
            }

            private FilePreviewItem GetFilePreviewItem()
            {
                // The as cast yields null for any other item type, which turns the adapter's calls
                // into no-ops.
                return GetSingleItem() as FilePreviewItem;
            }
        }
    }
}
