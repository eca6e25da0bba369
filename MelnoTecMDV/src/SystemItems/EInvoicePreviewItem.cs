/*
 * Exposes a document's e-invoice preview subfile as a PDF attachment item. GetAttachment takes the
 * first group entry flagged einvoice_preview. It creates an item only when that entry has a
 * nonzero subfile version or the pdfa flag. It returns null for null input, when no entry is
 * flagged, or when neither condition holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
    class EInvoicePreviewItem : FileAttachmentItemBase
    {
        public EInvoicePreviewItem(SystemConnection conn, BaseItem parent, GroupData gd) : base(conn, parent, gd) { }

        public static EInvoicePreviewItem GetAttachment(SystemConnection conn, BaseItem parent, IEnumerable<GroupData> gd)
        {
            EInvoicePreviewItem ad = null;
            var ad_ = gd?.FirstOrDefault(a => a.Flags.HasFlag(SubfileFlags.einvoice_preview));
            if (ad_ != null)
            {
                var av = new CKVersion(ad_.SubfileVersion);
                // An entry with version zero still counts when it is flagged pdfa.
                var contains = av != CKVersion.Zero || ad_.Flags.HasFlag(SubfileFlags.pdfa);
                if (contains)
                    ad = new EInvoicePreviewItem(conn, parent, ad_);
            }
            return ad;
        }

        public override PreviewType PreviewType => PreviewType.EInvoicePreview;
        public override string LinkIdentifier => "infopreview";
        public override string FilenameExtension => ".pdf";
        public override string FilenamePostfix => "_EpologPreview";
        /// <summary>
        /// Parent display name followed by the localized preview label in parentheses; null while
        /// there is no parent.
        /// </summary>
        public override string DisplayName {
            get {
                if (Parent == null)
                    return null;
                var infoTitle = MelnoTec.Common.tr._("_Preview");
                return Parent.DisplayName + " (" + infoTitle + ")";
            }
        }
    }
}
