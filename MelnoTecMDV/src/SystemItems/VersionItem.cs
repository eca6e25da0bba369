/*
 * Represents one stored version of a document as a read-only leaf item under its file item. The
 * constructor copies display values from the VersionInfo, looks up the PDF and the
 * EInvoicePreviewItem and EInvoiceValidationItem attachments, and builds an HTML description once.
 * That HTML is rebuilt later when a metadata field finishes loading its values. Most action flags
 * are fixed false; the ones that vary (CanOpen, CanReadInfo, CanRevertTo) defer to the parent when
 * it is a FileItem. Paths, ids and file names are derived from the parent, so the parent must be
 * set before anything reads them.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using TorroNix.Collections;

namespace TorroNix.SystemItems
{
    class VersionItem : BaseItem, IActionItem
    {
        private VersionInfo m_info;
        private FileAttachmentItemBase m_pdf;
        private IEnumerable<FileAttachmentItemBase> m_addtionalAttachments = Array.Empty<FileAttachmentItemBase>();
        private string m_name;
        private string m_displayName;
        private string m_htmlDescription = string.Empty;

        /// <summary>
        /// parent must not be null: its DisplayName is read here, and Parent.Name is read again
        /// while the HTML description is built. The base id joins file id and version with an
        /// underscore, so each version of one file gets its own id.
        /// </summary>
        public VersionItem(SystemConnection conn, VersionInfo vi, BaseItem parent)
            : base(conn, vi.Id + "_" + vi.Version)
        {
            m_info = vi;
            m_name = CKVersion.ToString(vi.Version, 1, Connection.Configuration.DisplayedVersionFields);
            // E.g. a parent shown as Report.docx with version name 2.1 becomes Report.docx [2.1].
            m_displayName = parent.DisplayName + " [" + m_name + "]";
            Parent = parent;
            Timestamp = vi.Created;
            Type = "Dokumentenversion"._();
            m_pdf = PdfAttachmentItem.GetAttachment(conn, this, vi.AttachmentData);
            // Either lookup may return null; the Where drops nulls, so AdditionalAttachments holds
            // zero, one or two entries.
            m_addtionalAttachments = new FileAttachmentItemBase[]
                {
                    EInvoicePreviewItem.GetAttachment(Connection, this, vi.AttachmentData) ,
                    EInvoiceValidationItem.GetAttachment(Connection, this, vi.AttachmentData)
                }
                .Where(a => a != null).ToArray();
            // Runs last because the description reads Parent, Name, FileName and m_info, all set
            // above.
            CreateHtmlDescription();
        }

        public override string Name => m_name;

        public override string DisplayName => m_displayName;

        public override void SetName(IParentWindow pwin, string value)
        {
            // ignore
        }

        public VersionInfo DataInfo => m_info;
        public long Size => m_info.Size;

        public long? SizeValue => m_info.Size;

        public override DateTime? Date => m_info.Created;

        public override string DateString
        {
            get
            {
                // Shows the created date and time in the current culture's short formats; empty
                // when there is no date.
                var d = Date;
                if (d.HasValue)
                    return d.Value.ToShortDateString() + " " + d.Value.ToShortTimeString();
                return string.Empty;
            }
        }

        public override string UserString
        {
            get
            {
                if (!string.IsNullOrEmpty(m_info.CreatedBy))
                    return m_info.CreatedBy;
                return "Unbekannt"._();
            }
        }

        /// <summary>
        /// Inserts the version before the extension with dots turned into underscores: parent
        /// Report.docx with version text 2.1 gives Report_2_1.docx.
        /// </summary>
        public string FileNameWithVersion => System.IO.Path.GetFileNameWithoutExtension(Parent.Name) + "_" + Version.ToString(1, Connection.Configuration.DisplayedVersionFields).Replace('.', '_') + Path.GetExtension(Parent.Name);

        /// <summary>
        /// Prefers the grandparent's Id; when the parent has no parent of its own, asks the parent
        /// for its ParentId if it is an IActionItem, else null.
        /// </summary>
        public string ParentId => Parent?.Parent != null ? Parent.Parent.Id : (Parent is IActionItem parentAction ? parentAction.ParentId : null);
        public string FileId => m_info.Id;
        public string FileName => (Parent as IActionItem)?.FileName;
        /// <summary>
        /// Built anew from the raw version on every read.
        /// </summary>
        public CKVersion Version => new CKVersion(m_info.Version);

        /// <summary>
        /// Parses the hex text stored in the VersionInfo into bytes on each read.
        /// </summary>
        public byte[] Hash => UtilityFunctions.FromHexString(m_info.Hash);
        public bool IsVersion => true;


        public bool CanOpen => (Parent as FileItem)?.CanOpen ?? false;

        public bool CanDatevExport => false;

        public bool CanEdit => false;

        public bool CanCreateVersion => false;

        public bool CanArchive => false;

        /// <summary>
        /// Reverting needs an editable FileItem parent whose state is Modified or OnVersion; any
        /// other parent type gives false.
        /// </summary>
        public bool CanRevertTo => (Parent as FileItem)?.CanEdit == true
                                   && (((Parent as FileItem)?.State == FileState.Modified) || ((Parent as FileItem)?.State == FileState.OnVersion));

        public bool CanDelete => false;

        public bool CanDestroy  => false;

        public bool CanCheckout  => false;

        public bool CanRename  => false;

        public bool CanStopCheckout  => false;

        public bool CanUpdateCheckout  => false;

        public bool CanAddFiles  => false;

        public bool CanReadInfo => (Parent as FileItem)?.CanReadInfo ?? false;

        public GotoPath GotoPath
        {
            get
            {
                if (Parent == null)
                    return null;
                if (!(Parent is IActionItem))
                    return null;
                // Takes the parent's path and appends Version.ToString(3) as the last ContentPath
                // segment, so segments A, B become A, B, <version>. The object the parent returned
                // gets its ContentPath replaced.
                var path = ((IActionItem)Parent).GotoPath;
                if (path == null)
                    return null;
                if (Version != null)
                    path.ContentPath = path.ContentPath.Concat(new[] { Version.ToString(3) }).ToArray();
                return path;
            }
        }

        public bool IsFavorite => false;

        public bool CanBeFavorite => false;

        public bool AlertUserOnChange => false;

        public bool CreateVersionCreate  => false;

        public bool CreateVersionCheckin  => false;

        public bool AutomaticOCR  => false;

        public bool CanAlertUserOnChange  => false;

        public bool CanCreate  => false;

        public bool CanLinkTo  => false;

        /// <summary>
        /// Dependencies exist only outside edit mode and only when the version carries non-empty
        /// GroupData; GetDeps returns null in exactly the cases this returns false.
        /// </summary>
        public bool HasFileDeps(bool forEdit)
        {
            if (forEdit)
                return false;
            return m_info.GroupData != null && m_info.GroupData.Length > 0;
        }

        public FileGroupList GetDeps(bool forEdit)
        {
            if (m_info.GroupData == null || m_info.GroupData.Length == 0 || forEdit)
                return null;
            // Built from this version's id, version number and GroupData.
            return new FileGroupList(Connection, m_info.Id, m_info.Version, m_info.GroupData);
        }

        /// <summary>
        /// Versions are leaves: no children, and no item counts as a visible child.
        /// </summary>
        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            return Task.FromResult(EmptyList);
        }

        public override bool HasChildren(ViewMode mode)
        {
            return false;
        }

        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            return false;
        }

        protected override uint SortLevel => 65_636;

        public override string GetPreviewTabHeader(PreviewType tabType)
        {
            // Uses the parent's tab headers; null when there is no parent.
            return Parent?.GetPreviewTabHeader(tabType);
        }

        public override FileAttachmentItemBase PdfAttachment => m_pdf;

        public override IEnumerable<FileAttachmentItemBase> AdditionalAttachments => m_addtionalAttachments;

        public override string HtmlDescription => m_htmlDescription;

        public DateTime? Created => m_info?.Created;
        public string CreatedBy => m_info?.CreatedBy;
        public DateTime? Imported => m_info?.Imported;
        public string ImportedBy => m_info?.ImportedBy;

        /// <summary>
        /// Wraps the detail table in a full HTML page with an inline table stylesheet and stores it
        /// for HtmlDescription. It is called from the constructor and again on each ValuesLoaded
        /// event.
        /// </summary>
        private void CreateHtmlDescription()
        {
            var b = new StringBuilder();

            b.AppendLine("<html>");
            b.AppendLine("<head>");
            b.AppendLine("<style>table, th, td { border: 1px solid rgb(173, 204, 228); border-collapse: collapse; vertical-align:middle;} th, td { padding: 2px 5px; } th { border-bottom: 2px solid rgb(119, 162, 203); text-shadow: 0px 1px 0px white; background: linear-gradient(rgb(228, 241, 255) 0%, rgb(217, 236, 255) 2%, rgb(200, 222, 242) 47%, rgb(183, 208, 229) 100%)} tr:nth-child(even) { background-color: rgb(244, 244, 244) }</style>");
            b.AppendLine("</head>");
            b.AppendLine("<body>");

            b.Append(CreateDetailDescription());

            b.AppendLine("</body>");
            b.AppendLine("</html>");

            m_htmlDescription = b.ToString();
        }

        /// <summary>
        /// Builds the HTML body. It starts with a head table holding the extension, FileName and
        /// version name. Rows follow for metadata fields, creation and import details, type, size
        /// and Id. Text from data goes through WebUtility.HtmlEncode, and metadata values have
        /// angle brackets replaced with entities.
        /// </summary>
        private string CreateDetailDescription()
        {
            var b = new StringBuilder();
            b.AppendLine("<table style=\"text-align: justify;\" width=\"98%\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">");

            b.AppendLine("<tbody>");
            
            // File type
            b.Append("<tr><td width=\"30%\">");
            b.Append(WebUtility.HtmlEncode(Path.GetExtension(Parent.Name)));
            b.AppendLine(" Datei</td><td><br/></td></tr>");

            b.AppendLine("<td width=\"30%\"><strong>Dokumenttyp</strong></td>");
            b.Append("<td width=\"70%\" >");
            b.Append(WebUtility.HtmlEncode(FileName));
            b.AppendLine("</td></tr>");

            // Version
            b.Append("<tr><td><strong>"); b.Append("Version"._()); b.Append("</strong></td><td>"); b.Append(WebUtility.HtmlEncode(Name)); b.Append("</td></tr>");
            b.AppendLine("<tbody>");
            b.AppendLine("</table>");


            b.AppendLine("<br/>");

            // Metadata
            var fieldData = DataInfo?.FieldData;
            if (fieldData != null && fieldData.Length > 0)
            {
                b.Append("<tr><td colspan='2'>");
                b.Append("Metadata"._());
                b.AppendLine("</td></tr>");

                foreach (var field in fieldData)
                {
                    // A field that the connection doesn't return, or that reports NotExists, is
                    // skipped: the null case falls back to true.
                    var metadataField = Connection.GetField(field.FieldId);
                    if (!(metadataField?.NotExists ?? true))
                    {
                        lock (metadataField)
                        {
                            // Fields still waiting for their value list get no row yet; the item
                            // subscribes to ValuesLoaded and rebuilds on that event. Remove before
                            // Add keeps a single subscription when the description is built
                            // repeatedly, and the weak manager doesn't keep this item alive. The
                            // check and the subscription run under a lock on the field object.
                            if (metadataField.NeedsValues)
                            {
                                WeakEventManager<MetadataField, EventArgs>.RemoveHandler(metadataField, nameof(MetadataField.ValuesLoaded), HtmlDescriptionChanged);
                                WeakEventManager<MetadataField, EventArgs>.AddHandler(metadataField, nameof(MetadataField.ValuesLoaded), HtmlDescriptionChanged);
                                continue;
                            }
                        }

                        b.Append("<tr><td><strong>");
                        b.Append(WebUtility.HtmlEncode(metadataField.Name));
                        b.AppendLine("</strong></td>");
                        b.AppendLine("<td>");
                        // The value is converted by FileItem.ToHtmlFieldValue, formatted for the
                        // server field, then < and > are replaced with entities.
                        var datafield = FileItem.ToHtmlFieldValue(field.Data);
                        b.AppendLine(Helper.GetAsMetafieldDisplayText(datafield, metadataField.ServerField).Replace("<", "&lt;").Replace(">", "&gt;"));
                        b.AppendLine("</td></tr>");
                    }
                }
                b.AppendLine("<br/>");
            }

            // Instance metadata
            b.Append("<tr><td colspan='2'>");
            b.Append("Systeminformationen"._());
            b.AppendLine("</td></tr>");

            // Import rows appear only when recorded; the on-behalf-of rows have an empty label
            // cell so they sit under the preceding row.
            if (Imported.HasValue)
            { // only show if set
                b.Append("<tr><td width='60%'>"); b.Append("Importiert am"._()); b.Append("</td><td width='40%'>"); b.Append(Imported.Value.ToString("G")); b.AppendLine("</td></tr>");
            }
            if (!string.IsNullOrEmpty(ImportedBy))
            {
                b.Append("<tr><td width='60%'>"); b.Append("Importiert von"._()); b.Append("</td><td width='40%'>"); b.Append(WebUtility.HtmlEncode(ImportedBy)); b.AppendLine("</td></tr>");
            }
            if (!string.IsNullOrEmpty(DataInfo.ImportedOnBehalfOf))
            {
                b.Append("<tr><td width='60%'></td><td width='40%'>"); b.Append("im Auftrag von {0}"._(WebUtility.HtmlEncode(DataInfo.ImportedOnBehalfOf))); b.AppendLine("</td></tr>");
            }

            // Dates use the general G pattern of the current culture.
            b.Append("<tr><td width='60%'>"); b.Append("Erzeugt am"._()); b.Append("</td><td width='40%'>"); b.Append(DataInfo.Created.ToString("G")); b.AppendLine("</td></tr>");
            b.Append("<tr><td width='60%'>"); b.Append("Erzeugt von"._()); b.Append("</td><td width='40%'>"); b.Append(WebUtility.HtmlEncode(DataInfo.CreatedBy)); b.AppendLine("</td></tr>");
            if (!string.IsNullOrEmpty(DataInfo.CreatedOnBehalfOf))
            {
                b.Append("<tr><td width='60%'></td><td width='40%'>"); b.Append("im Auftrag von {0}"._(WebUtility.HtmlEncode(DataInfo.CreatedOnBehalfOf))); b.AppendLine("</td></tr>");
            }

            // File general information
            b.AppendLine("<tr><td colspan='2'><br/></td></tr>");
            b.Append("<tr><td width='60%'>"); b.Append("Dateityp"._()); b.Append("</td><td width='40%'>"); b.Append(WebUtility.HtmlEncode(FileTypeNames.GetExtensionTypeName(Parent.Name))); b.AppendLine("</td></tr>");
            // Rounds bytes up to whole kilobytes before formatting with the F format: 1500 bytes
            // gives 1500/1024 ≈ 1.46, ceiling 2, shown e.g. as 2.00; 0 bytes shows 0.00.
            b.Append("<tr><td width='60%'>"); b.Append("Größe in KByte"._()); b.Append("</td><td width='40%'>"); b.AppendFormat("{0:F}", Math.Ceiling(Size / 1024.0)); b.AppendLine("</td></tr>");
            // Id here is the base id, file id and version joined by an underscore.
            b.Append("<tr><td width='60%'>"); b.Append("Vorgangszahl"._()); b.Append("</td><td width='40%'>"); b.Append(WebUtility.HtmlEncode(Id)); b.AppendLine("</td></tr>");
            b.AppendLine("</tbody></table>");

            return b.ToString();
        }

        /// <summary>
        /// ValuesLoaded handler: rebuilds the whole HTML, then raises a change notification named
        /// HtmlDescription so bound views reread it.
        /// </summary>
        private void HtmlDescriptionChanged(object sender, EventArgs args)
        {
            CreateHtmlDescription();
            OnPropertiesChanged("HtmlDescription");
        }

        private string ToSaveString(string input)
        {
            var si = new System.Globalization.StringInfo(input);

            var sb = new StringBuilder();
            for (int i = 0; i < si.LengthInTextElements; i++)
            {
                string c = si.SubstringByTextElements(i, 1);
                if (c.Length > 1)
                    sb.Append('�'); // a symbol in 16bit Unicode resides always in one wchar (Char), but there might be multiple wchar (Char) needed for a visible character.
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }
    }
}
