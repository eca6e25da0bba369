/*
 * Adapts a system item to the plug-in preview interface, optionally layered over another
 * IPreviewInfo passed in at construction. When that inner info is present, its file name,
 * commands, selection and highlighting are used first. Updates to commands and highlighting are
 * kept locally and also forwarded to it. Validity, hash, openability and the fallback file name
 * come from the item only when it implements IActionItem. DownloadFile fetches the item's file and
 * records its local path as Uri, which stays unset until a download succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Preview.Models
{
    class BaseItemPreviewInfo : MelnoTec.DMS.ClientPlugin.API.IPreviewInfo
    {
        /// <summary>
        /// info is optional; with null, every value comes from the item or from local state.
        /// </summary>
        public BaseItemPreviewInfo(SystemItems.BaseItem item, IPreviewInfo info = null)
        {
            m_info = info;
            Item = item;
        }

        public event EventHandler HighlightingUpdated;

        public bool IsValid
        {
            get
            {
                return Item is SystemItems.IActionItem;
            }
        }

        public bool HasFileName
        {
            get
            {
                // Needs both the action item's file name and the inner info's file name to be
                // non-null, so without an inner info this is always false.
                return ((Item as SystemItems.IActionItem)?.FileName != null) && m_info?.FileName != null;
            }
        }

        public string FileName
        {
            get
            {
                // The inner info's name wins, but its extension is replaced by the item's
                // lower-cased extension. For example, inner "Report.PDF" with item name "scan.pdf"
                // gives "Report.pdf". If path parsing throws, the exception is logged and the
                // inner name is returned as is.
                if (!string.IsNullOrEmpty(m_info?.FileName))
                {
                    if (!string.IsNullOrEmpty(Extension))
                    {
                        try
                        {
                            return System.IO.Path.GetFileNameWithoutExtension(m_info.FileName) + Extension;
                        }
                        catch(Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                    return m_info.FileName;
                }
                // With no inner file name, this falls back to the action item's own name, or null
                // for items that are not action items.
                return (Item as SystemItems.IActionItem)?.FileName;
            }
        }

        /// <summary>
        /// Only file items, held directly or behind a proxy, are touched. Their info is loaded once
        /// and is not retried after a failed load.
        /// </summary>
        public void Update()
        {
            if (SystemItems.ProxyItem.Is<SystemItems.FileItem>(Item))
            {
                var fileItem = SystemItems.ProxyItem.As<SystemItems.FileItem>(Item);

                if (!fileItem.HasInfo && !fileItem.LoadFailed)
                {
                    fileItem.UpdateInfo();
                }
            }
        }

        public bool CanOpen
        {
            get
            {
                return (Item as SystemItems.IActionItem)?.CanOpen ?? false;
            }
        }

        public SystemItems.BaseItem Item { get; private set; }

        public string Hash
        {
            get
            {
                // Items that are not action items are treated as having an empty hash, so the hex
                // conversion never receives null.
                return MelnoTec.Common.UtilityFunctions.ToHexString((Item as SystemItems.IActionItem)?.Hash ?? new byte[0]);
            }
        }

        public string Extension
        {
            get
            {
                // Uses the item's Name rather than FileName and lower-cases the result; a null
                // item or name is treated as an empty name.
                return System.IO.Path.GetExtension(Item?.Name ?? string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Set only by DownloadFile after a successful download; null before that.
        /// </summary>
        public Uri Uri { get { return m_uri; } }
        void SetUri(Uri uri)
        {
            m_uri = uri;
        }

        public IEnumerable<IPreviewAction> Commands
        {
            get
            {
                // The inner info's commands take precedence; the local list is used only when
                // there is no inner info or its commands are null.
                return m_info?.Commands ?? m_commands;
            }
        }
        /// <summary>
        /// A null argument is stored locally as an empty sequence but forwarded to the inner info
        /// unchanged.
        /// </summary>
        public void UpdateCommands(IEnumerable<IPreviewAction> updateContent)
        {
            m_commands = updateContent ?? Enumerable.Empty<IPreviewAction>();
            m_info?.UpdateCommands(updateContent);
        }

        public IEnumerable<IPreviewSelection> Selection
        {
            get
            {
                return m_info?.Selection ?? Array.Empty<IPreviewSelection>();
            }
        }

        public IHighlighting Highlighting
        {
            get
            {
                return m_info?.Highlighting ?? m_highlighting;
            }
        }

        /// <summary>
        /// The value is stored, then forwarded, and only then is HighlightingUpdated raised, on the
        /// calling thread.
        /// </summary>
        public void UpdateHighlighting(IHighlighting updateContent)
        {
            m_highlighting = updateContent;
            m_info?.UpdateHighlighting(updateContent);
            HighlightingUpdated?.Invoke(this, EventArgs.Empty);
        }


        Uri m_uri;
        IPreviewInfo m_info;

        IEnumerable<IPreviewAction> m_commands;
        IHighlighting m_highlighting;

        public IPreviewPlugin GetPlugin()
        {
            // Plug-ins are matched by a "file:///" URI built from the lower-cased extension of the
            // item's file name; the first plug-in that accepts it is used. The cast assumes an
            // IActionItem, so callers should check IsValid first.
            return TorroNix.PluginManager.Instance.PreviewPlugins.FirstOrDefault(p => p.Value.SupportsPreview(new Uri("file:///" + Uri.EscapeUriString(System.IO.Path.GetExtension((Item as SystemItems.IActionItem).FileName).ToLowerInvariant()))))?.Value;
        }
        /// <summary>
        /// e.Cancel is read through a lambda, so the download sees its value at each check rather
        /// than once at the start. Progress goes to a shared dummy status. Returns true only for a
        /// non-empty path, which then becomes Uri.
        /// </summary>
        public bool DownloadFile(CancelEventArgs e)
        {
            string filePath = DownloadManager.Instance.DownloadFile(MelnoTec.Common.Singleton<MelnoTec.Common.DummyProgressStatus>.Instance, Item, () => e.Cancel, checkExists: true);
            if (!string.IsNullOrEmpty(filePath))
            {
                SetUri(new Uri(filePath));
            }

            return !string.IsNullOrEmpty(filePath);
        }
    }
}
