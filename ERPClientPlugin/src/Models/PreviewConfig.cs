/*
 * Turns two string config entries into read-only flags that say which documents a preview shows.
 * FromConfig reads the preview type and the show-if-empty flag and passes them to the constructor.
 * The constructor's switch sets the flags once, and the properties only expose them.
 * PreviewCallback simply holds two untyped handler slots.
 */
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class PreviewCallback
    {
        /// <summary>
        /// Typed as object, so any value can be stored; nothing here checks or invokes it.
        /// </summary>
        public object Execute { get; set; }
        public object CanExecute { get; set; }
    }

    class PreviewConfig
    {
        private readonly bool m_showIfEmpty;
        private readonly bool m_noPreview;
        private readonly bool m_showMainDocument;
        private readonly bool m_showAttachments;
        private readonly bool m_showAdditionalAttachments;
        private readonly bool m_preferAttached;

        /// <summary>
        /// Unlisted type values leave all flags false, so nothing is shown and NoPreview stays
        /// false too.
        /// </summary>
        internal PreviewConfig(PreviewType type, bool showIfEmpty)
        {
            switch (type)
            {
                // This is the only case that sets m_preferAttached, and unlike Both it leaves
                // m_showAttachments false.
                case PreviewType.PreferAttached:
                    m_showMainDocument = true;
                    m_preferAttached = true;
                    m_showAdditionalAttachments = true;
                    break;
                case PreviewType.MainFileOnly:
                    m_showMainDocument = true;
                    break;
                case PreviewType.Both:
                    m_showMainDocument = true;
                    m_showAttachments = true;
                    m_showAdditionalAttachments = true;
                    break;
                // Only NoPreview is set here, which is what tells this case apart from an unlisted
                // type.
                case PreviewType.None:
                    m_noPreview = true;
                    break;
            }

            // Assigned after the switch for every type, so even None keeps the given showIfEmpty.
            m_showIfEmpty = showIfEmpty;
        }

        /// <summary>
        /// Missing keys give PreviewType.PreferAttached and showIfEmpty false.
        /// </summary>
        public static PreviewConfig FromConfig(Dictionary<string, string> config)
        {
            var showIfEmpty = config.GetBoolValue("show_preview_if_empty", false);
            var previewType = config.GetIntValue("preview_type", (int)PreviewType.PreferAttached);
            // The stored integer is cast without range checking; out-of-range numbers take the
            // unlisted-type path.
            return new PreviewConfig((PreviewType)previewType, showIfEmpty);
        }

        public bool ShowIfEmpty => m_showIfEmpty;
        public bool NoPreview => m_noPreview;
        public bool ShowMainDocument => m_showMainDocument;
        /// <summary>
        /// Reads m_showAttachments, which only the Both case sets.
        /// </summary>
        public bool ShowAttachedDocument => m_showAttachments;
        public bool ShowAdditionalAttachments => m_showAdditionalAttachments;
        public bool PreferAttachedDocument => m_preferAttached;
    }
}
