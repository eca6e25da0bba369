/*
 * Builds the tree item for a subfile's PDF attachment from the group data records the server
 * returns for it. GetAttachment picks the first record whose flags mark a PDF attachment as
 * present and not missing, invalid or mixed. It creates the item only when that record has a
 * non-zero subfile version or the attachment is flagged as included; otherwise it returns null.
 * The item's display name is derived from its parent's.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{

    internal class PdfAttachmentItem : FileAttachmentItemBase
    {
        #region Constructors

        public PdfAttachmentItem(SystemConnection conn, BaseItem parent, GroupData gd)
            : base(conn, parent, gd)
        {
        }

        #endregion

        #region Factory functions

        public static PdfAttachmentItem GetAttachment(SystemConnection conn, BaseItem parent, IEnumerable<GroupData> gd)
        {
            PdfAttachmentItem attachment = null;

            // A null gd leaves groupData1 null, so the method returns null.
            GroupData groupData1 = gd?.FirstOrDefault(a => a.Flags.HasFlag(SubfileFlags.HasPdfAttachment)
                                                                  && !a.Flags.HasFlag(SubfileFlags.PdfAttachmentMissing)
                                                                  && !a.Flags.HasFlag(SubfileFlags.PdfAttachmentInvalid)
                                                                  && !a.Flags.HasFlag(SubfileFlags.PdfAttachmentMixed));
            // A record that passes the flag filter still produces no item if its version is zero
            // and the included flag is not set.
            if (groupData1 != null && (new CKVersion(groupData1.SubfileVersion) != CKVersion.Zero
                                       || groupData1.Flags.HasFlag(SubfileFlags.PdfAttachmentIncluded)))
            {
                attachment = new PdfAttachmentItem(conn, parent, groupData1);
            }

            return attachment;
        }

        #endregion

        #region Properties

        public override PreviewType PreviewType => PreviewType.PdfPreview;
        public override string LinkIdentifier => "#zzzzz1";
        public override string FilenameExtension => ".pdf";

        public override string DisplayName
        {
            get
            {
                // A parent is needed for the name, so an item without one has no display name.
                if (Parent == null)
                    return null;
                var extText = tr._(@"Anhang");
                // For a parent named "Report" this gives "Report", a space, the translated
                // attachment label, then ".pdf".
                return Parent.DisplayName + " " + extText + ".pdf";
            }
        }

        #endregion
    }

}
