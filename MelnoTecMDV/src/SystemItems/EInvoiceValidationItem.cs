/*
 * Exposes a document's e-invoice validation report subfile as a PDF attachment item. GetAttachment
 * takes the first group entry flagged einvoice_validationreport. It creates an item only when that
 * entry has a nonzero subfile version or the pdfa flag. It returns null for null input, when no
 * entry is flagged, or when neither condition holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
    class EInvoiceValidationItem : FileAttachmentItemBase
    {
        public EInvoiceValidationItem(SystemConnection conn, BaseItem parent, GroupData gd) : base(conn, parent, gd) { }

        public static EInvoiceValidationItem GetAttachment(SystemConnection conn, BaseItem parent, IEnumerable<GroupData> gd)
        {
            EInvoiceValidationItem ad = null;
            var ad_ = gd?.FirstOrDefault(a => a.Flags.HasFlag(SubfileFlags.einvoice_validationreport));
            if (ad_ != null)
            {
                var av = new CKVersion(ad_.SubfileVersion);
                // An entry with version zero still counts when it is flagged pdfa.
                var contains = av != CKVersion.Zero || ad_.Flags.HasFlag(SubfileFlags.pdfa);
                if (contains)
                    ad = new EInvoiceValidationItem(conn, parent, ad_);
            }
            return ad;
        }

        public override PreviewType PreviewType => PreviewType.EInvoiceValidation;
        public override string LinkIdentifier => "valreport";
        public override string FilenameExtension => ".pdf";
        public override string FilenamePostfix => "_EpologReport";
        public override string DisplayName {
            get {
                if (Parent == null)
                    return null;
                // Uses the same localized key as the preview attachment, so this item reads as the
                // parent name plus the preview label; null while there is no parent.
                var infoTitle = MelnoTec.Common.tr._("_Preview");
                return Parent.DisplayName + " (" + infoTitle + ")";
            }
        }
    }
}
