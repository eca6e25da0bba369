/*
 * Wraps one search hit, built from a file record and an optional version record, as a row for a
 * search result grid that belongs to a SearchGridItemsSource. Most display properties read the
 * version record when one is present and fall back to the file record otherwise. The PDF and
 * e-invoice attachments are looked up once on first read and cached, and reading the additional
 * attachments also sets the ZUGFeRD flag that the preview tab headers depend on. The mail
 * properties read named fields, and they are also counted into a score. Rows are equal and ordered
 * by Id first, then by version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
    internal class SearchGridItem : TorroNix.SystemItems.SearchResultItem, IComparable, IComparable<SearchGridItem>
    {
        public string Extension { get; private set; } = string.Empty;
        private bool m_PdfLoaded;
        private TorroNix.SystemItems.FileAttachmentItemBase m_PdfAttachmentItem;
        /// <summary>
        /// Starts empty, so it is never null even before the lazy load in AdditionalAttachments has
        /// run.
        /// </summary>
        private IEnumerable<SystemItems.FileAttachmentItemBase> m_addtionalAttachments = Array.Empty<SystemItems.FileAttachmentItemBase>();
        private bool m_additionalAttachmentsLoaded;
        /// <summary>
        /// Matches the five mail fields that GetMailScore counts; that score can still reach six
        /// because it also counts the extension.
        /// </summary>
        public const int NumberOfMailFields = 5;
        private string m_SearchDetailsHtml = string.Empty;
        private bool m_InfoPending = false;

        internal SearchGridItem(SearchGridItemsSource parent, MelnoTec.DMS.Connection.Types.FileDataInfo fi, MelnoTec.DMS.Connection.Types.VersionInfo vi)
            : base(parent.Connection, fi, vi)
        {
            if (!string.IsNullOrEmpty(this.Name))
            {
                try
                {
                    // If GetExtension throws, the exception is swallowed and Extension stays
                    // empty, so FileType and FileTypeImage return empty or null.
                    this.Extension = System.IO.Path.GetExtension(this.Name);
                }
                catch { }
            }
            this.SearchParent = parent;
        }

        #region Properties
        public string FileType
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Extension))
                {
                    // Gives the extension, then a fixed separator, then the name the type-name
                    // table has for that extension.
                    return this.Extension + ap.atn(56716404) + MelnoTec.Common.FileTypeNames.GetNameForExtension(this.Extension);
                }
                return string.Empty;
            }
        }
        public ImageSource FileTypeImage
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Extension))
                {
                    return MainActions.IconWrapper.getSystemIconForExtension(this.Extension);
                }
                return null;
            }
        }
        public string Directory => this.FileInfo.Path;
        public string State
        {
            get
            {
                // The checks run in a fixed order: a version row shows the version text even if
                // the file is locked, and a lock held by the current user falls through to the
                // normal file state.
                if (this.IsVersion)
                {
                    return MelnoTec.Common.tr._(ap.atn(56715353));
                }
                else if (this.Locked && !this.OwnLock && this.LockInfo != null)
                {
                    return MelnoTec.Common.tr._(ap.atn(56716398), this.LockInfo.LockedBy);
                }
                else
                {
                    return Helper.GetFileStateString(this.FileInfo);
                }
            }
        }
        public override string VersionString
        {
            get
            {
                if (this.VersionInfo is object)
                {
                    MelnoTec.Common.CKVersion temp = new MelnoTec.Common.CKVersion(this.VersionInfo.Version);
                    // The displayed version is cut to the number of fields set in the connection
                    // configuration.
                    return temp.ToString(1, this.SearchParent.Connection.Configuration.DisplayedVersionFields);
                }
                return string.Empty;
            }
        }
        public DateTime CreatedOn => this.FileInfo.Created;
        public string CreatedBy => this.FileInfo.CreatedBy;
        public DateTime? ModifiedOn => this.FileInfo.Modified;
        /// <summary>
        /// Returns null when there is no modification date, even if a ModifiedBy value is stored.
        /// </summary>
        public string ModifiedBy => this.FileInfo.Modified.HasValue ? this.FileInfo.ModifiedBy : null;
        public DateTime? VersionedOn => this.VersionInfo is object ? this.VersionInfo.Created : null;
        public string VersionedBy => this.VersionInfo is object ? this.VersionInfo.CreatedBy : null;
        public DateTime? ImportedOn => this.VersionInfo is object ? this.VersionInfo.Imported : this.FileInfo.Imported;
        public string ImportedBy => this.VersionInfo is object ? this.VersionInfo.ImportedBy : this.FileInfo.ImportedBy;
        public string LockIconName
        {
            get
            {
                if (!this.IsVersion && this.Locked && this.LockInfo != null)
                {
                    // When bit 512 is clear the lock gets the plain icon. When it is set, the low
                    // bits choose the icon. For example, flags 513 give 513 & 257 = 1, the first
                    // icon, while 769 give 257, which moves on to the permanent-lock check. That
                    // check returns null when the lock is not permanent.
                    if (((int)this.LockInfo.Flags & 512) != 0)
                    {
                        if (((int)this.LockInfo.Flags & 257) == 1)
                        {
                            return ap.atn(56716303);
                        }
                        else if (this.PermanentLock)
                        {
                            // A permanent lock shows a different icon when a checkout for this
                            // item is found.
                            if (CheckoutManager.FindCheckout(this) != null)
                                return ap.atn(56716334);
                            else
                                return ap.atn(56716303);
                        }
                    }
                    else
                    {
                        return ap.atn(56638521);
                    }
                }
                return null;
            }
        }
        #endregion

        public override TorroNix.SystemItems.FileAttachmentItemBase PdfAttachment
        {
            get
            {
                // m_PdfLoaded is set even when GetAttachment returns null, so a missing PDF is
                // looked up only once.
                if (!m_PdfLoaded)
                {
                    if (this.VersionInfo is object)
                    {
                        m_PdfAttachmentItem = TorroNix.SystemItems.PdfAttachmentItem.GetAttachment(this.Connection, this, this.VersionInfo.AttachmentData);
                    }
                    else if (this.FileInfo is object)
                    {
                        m_PdfAttachmentItem = TorroNix.SystemItems.PdfAttachmentItem.GetAttachment(this.Connection, this, this.FileInfo.AttachmentData);
                    }
                    m_PdfLoaded = true;
                }
                return m_PdfAttachmentItem;
            }
        }

        private bool IsZUGFeRD { get; set; }
        public override IEnumerable<TorroNix.SystemItems.FileAttachmentItemBase> AdditionalAttachments
        {
            get
            {
                if (!m_additionalAttachmentsLoaded)
                {
                    // Version attachment data wins over file data, and an empty array is used when
                    // neither record exists.
                    var attachmentData = this.VersionInfo is not null ? this.VersionInfo.AttachmentData : this.FileInfo is not null ? this.FileInfo.AttachmentData : Array.Empty<MelnoTec.DMS.Connection.Types.GroupData>();
                    List<TorroNix.SystemItems.FileAttachmentItemBase> attachments = new List<TorroNix.SystemItems.FileAttachmentItemBase>() { TorroNix.SystemItems.EInvoicePreviewItem.GetAttachment(this.Connection, this, attachmentData), TorroNix.SystemItems.EInvoiceValidationItem.GetAttachment(this.Connection, this, attachmentData) };
                    // Each factory may return null, so the nulls are filtered out and the result
                    // holds zero to two items.
                    m_addtionalAttachments = attachments.Where(a => a != null).ToArray();
                    m_additionalAttachmentsLoaded = true;
                    // Computed here as a side effect of the lazy load. A null attachmentData makes
                    // the comparison false, not an exception.
                    IsZUGFeRD = attachmentData?.Any(a => a.Flags.HasFlag(MelnoTec.DMS.Connection.Types.SubfileFlags.ZUGFeRD)) == true;
                }
                return m_addtionalAttachments;
            }
        }

        public override string GetPreviewTabHeader(PreviewType tabType)
        {
            // Reading the property forces the lazy load, so IsZUGFeRD is set before it is tested
            // below.
            _ = AdditionalAttachments;
            if (this.IsZUGFeRD)
            {
                if (tabType == PreviewType.FilePreview)
                    return MelnoTec.Common.tr._(ap.atn(56717543));
                if (tabType == PreviewType.EInvoicePreview)
                    return MelnoTec.Common.tr._(ap.atn(56716750));
            }
            return base.GetPreviewTabHeader(tabType);
        }



        #region Mail Info Properties
        public string MailSubject => this.GetField(ap.atn(56636627), string.Empty);
        public DateTime? MailReceived
        {
            get
            {
                try
                {
                    // Parses with an exact format and the invariant culture. A missing or
                    // malformed field gives null rather than an exception.
                    if (DateTime.TryParseExact(this.GetField(ap.atn(56636644), string.Empty), ap.atn(56674919), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
                    {
                        return value;
                    }
                }
                catch { }
                return null;
            }
        }
        public string MailSender => this.GetField(ap.atn(56636498), string.Empty);
        /// <summary>
        /// Unlike the subject and the sender, recipient lists pass a separator, so multi-line field
        /// data stays separated when flattened onto one line.
        /// </summary>
        public string MailTo => this.GetField(ap.atn(56636519), ap.atn(56716782));
        public string MailCC => this.GetField(ap.atn(56636472), ap.atn(56716782));
        public string MailHasAttachments
        {
            get
            {
                string hasAttachments = this.GetField(ap.atn(56636902), string.Empty);
                // Only two stored values map to text, and any other value, including a missing
                // field, gives null.
                if (hasAttachments == ap.atn(56633509))
                    return MelnoTec.Common.tr._(ap.atn(56718283));
                if (hasAttachments == ap.atn(56633517))
                    return MelnoTec.Common.tr._(ap.atn(56716769));
                return null;
            }
        }

        private string GetField(string id, string newLineSpeparator = "")
        {
            MelnoTec.DMS.Connection.Types.FieldData field = null;
            // Nothing is read without a file record, even when a version record exists.
            if (this.FileInfo is not null)
            {
                // The version's field data takes priority, and the first field with a matching id
                // is used.
                field = (this.VersionInfo is not null ? this.VersionInfo.FieldData : this.FileInfo.FieldData)?.FirstOrDefault(a => a.FieldId == id);
            }
            // One marker is removed and another is replaced by the separator. Returns null when
            // the field or its data is missing.
            return field?.Data?.Replace(ap.atn(56716698), string.Empty).Replace(ap.atn(56647356), newLineSpeparator);
        }

        internal int GetMailScore()
        {
            // Adds one point for each mail field present plus one for a matching extension, so the
            // result is 0 to 6. If something throws, the points counted so far are kept.
            int score = 0;
            try
            {
                if (!string.IsNullOrEmpty(this.MailSubject))
                    score++;
                if (this.MailReceived.HasValue)
                    score++;
                if (!string.IsNullOrEmpty(this.MailTo))
                    score++;
                if (!string.IsNullOrEmpty(this.MailSender))
                    score++;
                if (!string.IsNullOrEmpty(this.MailCC))
                    score++;
                // The extension check ignores case.
                if (string.Compare(this.Extension, ap.atn(56716690), true) == 0)
                    score++;
            }
            catch { }
            return score;
        }
        #endregion

        #region GridSource
        internal SearchGridItemsSource SearchParent { get; private set; }
        public override string HtmlDescription
        {
            get { return this.SearchDetailsHtml; }
        }
        #endregion

        #region HTML
        internal string SearchDetailsHtml
        {
            get
            {
                // An empty value starts generation in the parent. The value is read back
                // afterwards, so it stays empty unless that call assigns it through the setter. In
                // that case generation is tried again on the next read.
                if (string.IsNullOrEmpty(this.m_SearchDetailsHtml))
                {
                    this.SearchParent.GenDetailsHtmlCode(this);
                }
                return this.m_SearchDetailsHtml;
            }
            set
            {
                // Change notification is raised only when the text actually differs, which avoids
                // needless refreshes when the same HTML is assigned again.
                var diff = string.Compare(value, this.m_SearchDetailsHtml) != 0;
                this.m_SearchDetailsHtml = value;
                if (diff)
                {
                    this.OnPropertiesChanged();
                }
            }
        }
        internal bool InfoPending
        {
            get { return this.m_InfoPending; }
            set
            {
                this.m_InfoPending = value;
                // Notifies only when the pending state is cleared, so bound views refresh once the
                // details are ready.
                if (!this.m_InfoPending) { this.OnPropertiesChanged(); }
            }
        }

        internal void FieldChanged(object sender, EventArgs args)
        {
            // Has an event-handler signature, so it can be attached to field change events. It
            // regenerates the details HTML for this row.
            this.SearchParent.GenDetailsHtmlCode(this);
        }
        #endregion

        #region IComparable Interface and overrides
        public override bool Equals(object obj)
        {
            // Equality follows CompareTo, so a non-SearchGridItem argument becomes null there and
            // compares as 1, which makes it unequal.
            return this.CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            // Only Id is hashed, since items that compare equal always share the same Id.
            return this.Id.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as SearchGridItem);
        }

        public int CompareTo(SearchGridItem other)
        {
            // Any row sorts after null.
            if (other == null) { return 1; }
            int cmp = this.Id.CompareTo(other.Id);
            if (cmp == 0)
            {
                // With equal Ids, the row without a version sorts before any versioned row. For
                // example, file-only against a version gives -1, and a version against file-only
                // gives 1.
                if (this.VersionInfo is null)
                {
                    cmp = other.VersionInfo is null ? 0 : -1;
                }
                else if (other.VersionInfo is null)
                {
                    cmp = 1;
                }
                else
                {
                    // Two versions of the same Id are ordered by their version values.
                    cmp = this.VersionInfo.Version.CompareTo(other.VersionInfo.Version);
                }
            }
            return cmp;
        }
        #endregion
    }
}
