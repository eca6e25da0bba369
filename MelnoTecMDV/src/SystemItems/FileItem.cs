/*
 * Represents one file from a document management server as a bindable tree item whose server data
 * loads lazily. Most getters check the cached FileVersionData, and when it is missing they start a
 * background fetch and return a placeholder (empty, null, -1, Unknown or false) until
 * property-change events report the real values. A fetch goes through UpdateInfo (blocking) or
 * UpdateInfoAsync (deduplicated and throttled). Both store the data through the Info setter, which
 * derives the cached flags, and then rebuild the version children when requested, the attachment
 * items and the HTML description. Permissions come from a cached credential set and from the
 * parent item. Server notifications about this file's attachments trigger a refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using TorroNix.Collections;
using static TorroNix.MainActions;
using TorroNix.Properties;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// Item used to represent files
    /// </summary>
    /// <remarks>
    /// <para>
    /// This item type is bindable WPF-style. The basic properties like Name are updated
    /// immediately. Any network related data acquisition happens asynchronously, so the
    /// item might contain no properly initialized value after construction. Tracking
    /// the retrieval state, for example to display a busy indicator, can be done through
    /// the <see cref="HasInfo"/> and <see cref="FetchFailed"/> property.
    /// </para>
    /// </remarks>
    internal class FileItem : FileSystemEntryItem, IActionItem, ICredentialItem
    {
        /// <summary>
        /// Server data for the file plus, when the file sits on its last version, that version's
        /// data; null until a fetch succeeds or after Update or a cancelled fetch.
        /// </summary>
        private FileVersionData      m_info;
        /// <summary>
        /// GUID path recorded when credentials were last merged; SetDataInfo compares it with a
        /// newly supplied path to decide whether the cached parent ids are stale.
        /// </summary>
        private string               m_lastGuidPath;
        /// <summary>
        /// Set when the last fetch reported access denied or failed with a NotPermitted server
        /// error; it makes StateString show "No Access" and Date return null.
        /// </summary>
        private bool                 m_permissionDenied;
        /// <summary>
        /// PDF attachment item found by UpdatePdfAttachment, taken from the max-version attachments
        /// when they exist and from the file's own attachments otherwise.
        /// </summary>
        private FileAttachmentItemBase m_pdf;
        /// <summary>
        /// E-invoice preview and validation items that exist for this file; starts empty, so
        /// AdditionalAttachments never returns null.
        /// </summary>
        private IEnumerable<FileAttachmentItemBase> m_addtionalAttachments = Array.Empty<FileAttachmentItemBase>();
        /// <summary>
        /// Version children built by UpdateVersions; null until the versions are first requested,
        /// which SetDataInfo relies on to skip a version reload.
        /// </summary>
        private ObservableCollection<BaseItem> m_childVersions;
        /// <summary>
        /// Fetch task in progress; it is cleared when the fetch finishes, so a non-null,
        /// uncompleted value means a request is still outstanding.
        /// </summary>
        private Task<FileVersionData> m_fetchActive;
        /// <summary>
        /// Time of the last failed or access-denied fetch; it drives the 30-second retry throttle
        /// and the failure reporting in StateString and LoadFailed.
        /// </summary>
        private DateTime?            m_fetchFailed;
        /// <summary>
        /// Set by Update so that the next successful fetch also reloads the version list.
        /// </summary>
        private bool                 m_updateRequired;
        /// <summary>
        /// File state derived in the Info setter; the State getter re-evaluates it only while it is
        /// Archived.
        /// </summary>
        private FileState            m_state;
        private string               m_htmlDescription;
        /// <summary>
        /// Whether the server configuration allows favorites; read once in the constructor and not
        /// refreshed afterwards.
        /// </summary>
        private bool                 m_canBeFavorite;
        private bool                 m_OnLastVersion;
        /// <summary>
        /// Max version taken from the last fetched FileInfo; reset to Zero when Info is cleared.
        /// </summary>
        private CKVersion m_maxVersion = CKVersion.Zero;
        /// <summary>
        /// Cached credential set; MergeCredentialsSafe fills it in place, and a refetch or
        /// SetDataInfo sets it to null so it is rebuilt.
        /// </summary>
        private HashSet<Credential> m_credentials;
        /// <summary>
        /// Lazily built set of ancestor ids plus the server root and this item's own id; dropped
        /// when the file's GUID path changes.
        /// </summary>
        private HashSet<string> m_parentItemIds;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="conn">Connection used</param>
        /// <param name="fi">File information used</param>
        public FileItem(
            SystemConnection    conn,
            FileSystemEntry     fi)
        :
        base(conn, fi)
        {
            // A file never contains folders, so the container count is fixed at zero.
            NumContainers = 0;

            Type = FileTypeNames.GetExtensionTypeName(Name);
            Action cacheIcon =
                () => Image = IconWrapper.getSystemIconForExtension(Path.GetExtension(Name));

            // When the icon for this extension is not cached yet, the default icon is shown now
            // and the real lookup is queued on the dispatcher; when it is cached, it is assigned
            // right away.
            if (!IconWrapper.HasCachedSystemIconForExtension(Path.GetExtension(Name)))
            {
                Image = IconWrapper.DefaultIcon;
                Dispatcher.BeginInvoke(cacheIcon);
            }
            else
                cacheIcon();

            IsZUGFeRD = false;
            // Permission to use favorites comes from the server configuration, not from per-item
            // credentials.
            m_canBeFavorite =
                Helper.HasPermission(Connection.Configuration, DMSConnection.FAVORITE_ACTION);
                
            // The handler is registered through WeakEventManager, so the connection's event does
            // not keep this item alive.
            WeakEventManager<SystemConnection, DMSItemNotificationEventArgs>
                .AddHandler(conn, nameof(SystemConnection.ItemNotification), ProcessItemNotifications);
        }

        /// <summary>
        /// Name of the item on the server side
        /// </summary>
        public override string Name { get { return m_name; } }


        /// <inheritdoc />
        public override void SetName(IParentWindow pwin, string value)
        {
            // The new value is compared after trimming, so a name that differs only in surrounding
            // whitespace is ignored.
            if (value.Trim() != m_name)
            {
                // While IgnorePropertyChanges is set, the name is applied locally only, with no
                // validation and no server rename.
                if (!IgnorePropertyChanges)
                {
                    if (!UtilityFunctions.ValidFileSystemName(value))
                    {
                        Message.ErrorBox(pwin, tr._("The name '$name' is not a valid file system name. Please use another name.")); // trm
                        return;
                    }
                    // The rename is carried out by the background job helper, which is told
                    // whether the file is locked by the current user; a false result leaves the
                    // local name unchanged.
                    if (!BgJobs.RenameItem(pwin, this, value, Locked && OwnLock))
                        return;
                }

                // The type name and icon both follow the extension, so they are recomputed with
                // the name before listeners are notified.
                m_name = value;
                Type   = FileTypeNames.GetExtensionTypeName(m_name);
                Image  = IconWrapper.getSystemIconForExtension(Path.GetExtension(Name));

                OnPropertiesChanged(nameof(Name));
            }
        }

        /// <inheritdoc />
        public override void Update()
        {
            // The cached data is dropped so that the next getter access triggers a fetch, and the
            // flag makes that fetch also rebuild the version children.
            m_updateRequired = true;
            m_info = null;
            base.Update();
        }

        /// <summary>
        /// Size of the file item
        /// </summary>
        public long                      Size        { get { var i = m_info; if (i == null) { UpdateInfo(true); return -1; } return i.FileInfo.Size; } }

        /// <summary>
        /// Size of the file item
        /// </summary>
        public long?                     SizeValue
        { get
            {                var i = m_info; if (i == null) { UpdateInfo(true); return null; }
                // A file the user may not access reports no size, which leaves the size column
                // blank instead of showing a value.
                if(i.FileInfo.AccessDenied)
                    return null;
                return i.FileInfo.Size; 
            }
        }

        /// <summary>
        /// State of the file in the repository
        /// </summary>
        public FileState                 State       
        { get {
                // Without data the state is Unknown, and the first read starts the fetch.
                var i = m_info; if (i == null)
                {
                    UpdateInfo(true);
                    return FileState.Unknown; 
                }

                // Only an Archived state is recomputed from the cached FileInfo on each read, so
                // it can change into another state without a new fetch; every other state stays as
                // the Info setter derived it.
                if (m_state == FileState.Archived) // Update state
                    m_state = Helper.GetFileState(i.FileInfo); // CKMeta-18547 Nachträgliche Archivzeitänderung

                return m_state;
            } 
        }

        /// <summary>
        /// State of the item as string
        /// </summary>
        public override string StateString { get {

            // Precedence order: missing data, then no access, then a lock held by someone else
            // (with its lock owner categories), then the user's own checkout with pending changes,
            // and finally the server-derived state text.
            var i = m_info;
            if (i == null)
            {
                UpdateInfo(true);

                // A missing m_fetchActive compares as not false, so this branch covers a failure
                // with no fetch running; while a retry is still running, the text stays empty.
                if (m_fetchFailed != null &&
                    m_fetchActive?.IsCompleted != false)
                {
                    if (m_permissionDenied)
                        return tr._("No Access");
                    else
                        return tr._("unknown");
                }

                return string.Empty;
            }
            
            
            if (m_permissionDenied)
                return tr._("No Access");

            // A foreign lock is reported by the kind of lock owner, so local, import and
            // cloud-sync locks can be told apart from a plain user lock.
            if (Locked && !OwnLock)
            {
                if (LockInfo.LockId == LockInfo.LocalUser)
                    return tr._("Locked (local)");
                else if (LockInfo.LockId == LockInfo.ImportUser)
                    return tr._("Locked (import)");
                else if(LockInfo.LockId == DMSConnection.SYSTEM_PARTNER)
                    return tr._("Locked (Cloud Synchronisation)");
                else
                    return tr._("Locked");
            }

            // The user's own checkout counts as locked only once it holds unsaved changes.
            var cb = CheckoutManager.FindCheckout(this);
            if (cb != null &&
                cb.HasChanges)
                return tr._("Locked");

            return Helper.GetFileStateString(i.FileInfo); 
        } }

        /// <summary>
        /// Version of the item as string
        /// </summary>
        public override string VersionString { get {
                                // Empty until data arrives; the formatting itself is delegated to
                                // the helper together with the connection.
                                var i = m_info; if (i == null) { UpdateInfo(true); return string.Empty; }
                                return Helper.GetVersionString(i.FileInfo, Connection); } }

        /// <summary>
        /// Date of the item
        /// </summary>
        public override DateTime? Date { get {
                                // Follows the same precedence as StateString: the lock timestamp
                                // for foreign locks, then the checkout's modification time, then
                                // the date that fits the file state.
                                var i = m_info; if (i == null) { UpdateInfo(true); return null; }
                                if (m_permissionDenied)
                                    return null;
                                if (Locked && !OwnLock)
                                    return LockTimestamp;
                                var cb = CheckoutManager.FindCheckout(this);
                                if (cb != null &&
                                    cb.HasChanges)
                                    return cb.LastModificationTime;
                                switch (State)
                                {
                                    case FileState.Created:     return i.FileInfo.Created;
                                    case FileState.Modified:    return i.FileInfo.Modified;
                                    // For a versioned file, the max version's creation date is
                                    // preferred. Without version data it falls back to Modified,
                                    // or to Created when the file was never modified.
                                    case FileState.OnVersion:   
                                        if (i.VersionInfo != null) return i.VersionInfo.Created;
                                        if (i.FileInfo.Modified == null) return i.FileInfo.Created; // Shouldn't actually happen
                                        return i.FileInfo.Modified;
                                    case FileState.Archived:    return i.FileInfo.Archived;
                                    case FileState.Expired:     return i.FileInfo.ExpirationDate;
                                }
                                return null; } }

        /// <summary>
        /// Date of the item as string
        /// </summary>
        public override string DateString { get {
                                // Access-denied files show no date even though Date itself would
                                // still run its state logic.
                                var i = m_info; if (i == null) { UpdateInfo(true); return string.Empty; }
                                if (i.FileInfo.AccessDenied)
                                    return string.Empty;
                                var d = Date;
                                if (d != null)
                                    return d.Value.ToShortDateString() + " " + d.Value.ToShortTimeString();
                                return string.Empty; } }

        /// <summary>
        /// Last operator of the item as string
        /// </summary>
        public override string UserString { get {

            // Mirrors Date: it reports the person behind the same event that Date uses for its
            // timestamp, and falls back to a translated "Unknown" when the name is empty.
            var i = m_info;
            if (i == null) { UpdateInfo(true); return string.Empty; }

            // ReSharper disable once PossibleNullReferenceException
            var li = LockInfo;
            // The lock info is read once into a local so that the null check and the use refer to
            // the same instance.
            if (Locked && !OwnLock && li != null)
                return li.LockedBy;

            var cb = CheckoutManager.FindCheckout(this);
            if (cb != null &&
                cb.HasChanges &&
                li != null)
                return li.LockedBy;

            switch (State)
            {
                case FileState.Created:
                    return !string.IsNullOrEmpty(i.FileInfo.CreatedBy) ? i.FileInfo.CreatedBy : tr._("Unknown");

                case FileState.Modified:
                    return !string.IsNullOrEmpty(i.FileInfo.ModifiedBy) ? i.FileInfo.ModifiedBy : tr._("Unknown");

                // Same fallback chain as in Date: the version creator, then the creator when the
                // file was never modified, then the last modifier.
                case FileState.OnVersion:
                    if (i.VersionInfo != null) return !string.IsNullOrEmpty(i.VersionInfo.CreatedBy) ? i.VersionInfo.CreatedBy : tr._("Unknown");
                    if (i.FileInfo.Modified == null) return !string.IsNullOrEmpty(i.FileInfo.CreatedBy) ? i.FileInfo.CreatedBy : tr._("Unknown");
                    return !string.IsNullOrEmpty(i.FileInfo.ModifiedBy) ? i.FileInfo.ModifiedBy : tr._("Unknown");

                case FileState.Archived:
                    return i.FileInfo.ArchivedBy;

                case FileState.Expired:
                    return string.Empty;
            }
            return string.Empty; } }

        /// <summary>
        /// Meta data of an item as html blob
        /// </summary>
        /// <remarks>
        /// Blob may retrieve data on first access.
        /// </remarks>
        public override string HtmlDescription { get {  if (!HasInfo)
            {
                UpdateInfo(true);
                return base.HtmlDescription;
            }
            return m_htmlDescription;
        } }

        /// <summary>
        /// Number of the maximum version of the file
        /// </summary>
        /// <remarks>
        /// This is the preferred method of retrieving the used maximum version because, when available, it's read from the content
        /// of the file item. Otherwise the version is left as it is until an explicit refresh occurs. This is crucial when files are edited on the client
        /// side, because editing can take a lot of time and the code that manages locked files assumes the max version in the blob is still valid and
        /// doesn't force a refresh to keep the state of items in sync with each other. Doing so would make any people that edit files happy. ;)
        /// </remarks>
        public CKVersion                 MaxVersion { get {  
                                // Returns Zero without data. Otherwise it returns the value
                                // captured in the Info setter, which changes only on a new fetch
                                // or on SetDataInfo.
                                var i = m_info; if (i == null) { UpdateInfo(true); return CKVersion.Zero; }
                                return m_maxVersion; } }
                                
        /// <summary>
        /// Indicates whether item contains data from the server
        /// </summary>
        /// <seealso cref="Info"/>
        public override bool HasInfo { get { return m_info != null; } }

        /// <summary>
        /// Reports a failure only for 30 seconds after it happened. For example, a failure at
        /// 10:00:00 reads true at 10:00:20 and false at 10:00:31, matching the window in which
        /// UpdateInfoAsync refuses to retry.
        /// </summary>
        public bool FetchFailed { get {
                if (m_fetchFailed != null)
                {
                    var secondsSince = (DateTime.Now - m_fetchFailed.Value).TotalSeconds;
                    return secondsSince < 30;
                }

                return false;
        } }

        /// <summary>
        /// True if this item is a ZUGFeRD summary
        /// </summary>
        bool IsZUGFeRD { get; set; }

        /// <summary>
        /// ZUGFeRD invoices label the file preview tab "Preview" and the e-invoice tab "ZUGFeRD";
        /// all other cases, including the HTML view, use the base headers.
        /// </summary>
        public override string GetPreviewTabHeader(PreviewType tabType)
        {
            if(IsZUGFeRD)
            {
                if (tabType == PreviewType.FilePreview)
                    return tr._("Preview");
                else if (tabType == PreviewType.EInvoicePreview)
                    return tr._("ZUGFeRD");
                else
                    System.Diagnostics.Debug.Assert(tabType == PreviewType.HtmlView);
            }

            return base.GetPreviewTabHeader(tabType);
        }

        /// <summary>
        /// The retry flag is not used; the load goes through the same throttled path as every lazy
        /// getter.
        /// </summary>
        protected override void LoadInfo(bool async, bool allowRetry) => UpdateInfo(async);

        /// <summary>
        /// Initiates retrieval of information about the item
        /// </summary>
        public void UpdateInfo(bool async)
        {
            // The async path returns at once, and the result arrives later through property-change
            // events.
            if (async)
            {
                UpdateInfoAsync();
                return;
            }

            // The blocking path holds the item lock across the server calls, so other locked
            // sections such as the async continuation wait until it finishes.
            try
            {
                lock (this)
                {

                    FileDataInfo fdi = Connection.GetFile(Id);

                    // Version details are fetched only when the file sits on its last version.
                    // Otherwise the second part of FileVersionData stays null, and the getters
                    // fall back to file-level data.
                    var maxVersion = fdi.OnLastVersion ? Connection.GetVersion(Id, fdi.MaxVersion, true) : null;
                    Info = new FileVersionData(fdi, maxVersion);
                    // A missing FileInfo counts as access denied, through the ?? true fallback.
                    if (DataInfo?.AccessDenied ?? true)
                    {
                        m_fetchFailed = DateTime.Now;
                        m_permissionDenied = true;
                    }
                    else
                    {
                        m_fetchFailed = null;
                        m_permissionDenied = false;
                    }
                    // The version reload started here is not awaited; the rebuilt children appear
                    // when the server answers.
                    if (m_updateRequired)
                    {
                        m_updateRequired = false;
                        UpdateVersions();
                    }
                    UpdatePdfAttachment();
                    UpdateHtmlDescription();
                }
                // Events are raised after the lock is released, so listeners that read properties
                // back do not run while the lock is held.
                OnPropertiesChanged();
                OnStructureChanged();
            }
            catch (Exception e)
            {
                // Only a server error of type NotPermitted marks the item as access denied; any
                // other exception just records the failure time.
                m_permissionDenied = e is DMSException me && me.Type == RequestResultType.NotPermitted;
                m_fetchFailed      = DateTime.Now;
                OnPropertiesChanged();
            }
        }

        /// <summary>
        /// Returns the running task when one exists. Within 30 seconds of a failure it returns a
        /// completed null task; otherwise it starts a new server request whose continuation stores
        /// the result.
        /// </summary>
        private Task<FileVersionData> UpdateInfoAsync()
        {
            Task<FileVersionData> task = null;
            lock (this)
            {
                // Check if we're already attempting to load this.
                if (m_fetchActive?.IsCompleted == false)
                    return m_fetchActive;

                // Check whether we may want to have another go at updating the item.
                if(m_fetchFailed != null)
                {
                    var secondsSince = (DateTime.Now - m_fetchFailed.Value).TotalSeconds;
                    if (secondsSince < 30 )
                        return Task.FromResult<FileVersionData>(null);
                }

                // The task is stored inside the lock, so a concurrent caller sees it and joins it
                // instead of starting a second request.
                task = m_fetchActive = Connection.GetFileAsync(Id);
            }

            // The continuation reacquires the lock and handles three outcomes: success,
            // cancellation and failure.
            return task.ContinueWith(t =>
            {

                lock (this)
                {
                    if (t.IsCompleted &&
                        !t.IsFaulted  &&
                        !t.IsCanceled)
                    {
                        Info = t.Result;
                        // Fresh file data may carry different credentials, so the cached set is
                        // dropped and rebuilt on the next Credentials read.
                        m_credentials = null;
                        if (DataInfo?.AccessDenied ?? true)
                        {
                            m_fetchFailed = DateTime.Now;
                            m_permissionDenied = true;
                        }
                        else
                        {
                            m_fetchFailed = null;
                            m_permissionDenied = false;
                        }

                        if (m_updateRequired)
                        {
                            m_updateRequired = false;
                            UpdateVersions();
                        }

                        UpdatePdfAttachment();
                        UpdateHtmlDescription();
                    }
                    else if(t.IsCanceled)
                    {
                        // A cancelled fetch leaves no data, and the failure time is set to
                        // DateTime.MinValue. That keeps LoadFailed true but lets the 30-second
                        // guard allow an immediate retry.
                        m_info    = null;
                        m_fetchFailed = DateTime.MinValue;
                    }
                    else // failed
                    {
                        m_fetchFailed = DateTime.Now;
                        // Task failures arrive wrapped in an AggregateException, so the server
                        // error is read from InnerException.
                        m_permissionDenied = t.Exception?.InnerException is DMSException me && me.Type == RequestResultType.NotPermitted;
                        OnPropertiesChanged();
                    }

                    // We clear this reference to make it possible to start over next
                    // time nothing is flagged as valid.
                    m_fetchActive = null; // We're done
                }

                // These events fire for every outcome, so bound views re-query the getters, which
                // may start another fetch if the data is still missing.
                OnPropertiesChanged();
                OnStructureChanged();

                return m_info;
            });
        }

        /// <summary>
        /// Update the pdf attachment, if one is available.
        /// </summary>
        private void UpdatePdfAttachment()
        {
            // Max-version attachments take priority over the file's own, so the PDF and e-invoice
            // items describe the released version when there is one.
            var attachments = MaxVersionInfo != null ? MaxVersionInfo.AttachmentData :
                              DataInfo?.AttachmentData;
            {
                // Find and update PDF attachment
                m_pdf = PdfAttachmentItem.GetAttachment(Connection, this, attachments);
            }

            {
                // Find additional attachments like preview or validation html
                List<FileAttachmentItemBase> attachmentList =
                    new List<FileAttachmentItemBase>()
                    {
                        EInvoicePreviewItem.GetAttachment(Connection, this, attachments),
                        EInvoiceValidationItem.GetAttachment(Connection, this, attachments),
                    };

                // Unlike the items above, the ZUGFeRD flag is read from the file-level attachments
                // only, as a bit test of each attachment's flags against SubfileFlags.ZUGFeRD.
                IsZUGFeRD =
                    DataInfo?.AttachmentData?.Any(a => ((uint)a.Flags & (uint)SubfileFlags.ZUGFeRD) == (uint)SubfileFlags.ZUGFeRD) == true;

                // The lookups return null for attachments that are absent, so only the items that
                // exist are kept.
                m_addtionalAttachments = attachmentList.Where(a => a != null).ToArray();
            }
        }

        /// <summary>
        /// Wraps the description table in a complete XHTML document with UTF-8 encoding and zero
        /// margins, and caps image size at the viewer's bounds.
        /// </summary>
        private void UpdateHtmlDescription()
        {
            var builder = new StringBuilder();
            builder.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            builder.AppendLine("<html><head>");
            builder.AppendLine(String.Format("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head>"));
            builder.AppendLine("<style type=text/css>img{max-width:100%; max-height:100%;}body{margin:0px}</style>");
            builder.AppendLine("<body dir=\"ltr\" style=\"margin:0px\">");
            builder.Append(CreateHtmlDescription());
            builder.AppendLine("</body>");
            builder.AppendLine("</html>");

            m_htmlDescription = builder.ToString();
        }

        /// <summary>
        /// Quote the contents of a string for the use as a plain value
        /// (f.e. as part of the description HTML blob).
        /// </summary>
        /// <remarks>
        /// This removes all invalid markup characters and truncates
        /// the strings to a reasonable length.
        /// </remarks>
        /// <param name="input">Input string</param>
        /// <returns>String suitable for embedding in HTML</returns>
        public static string ToHtmlFieldValue(string input)
        {
            // Works on text elements rather than UTF-16 chars. For example, a 2000-element value
            // keeps its first 1021 elements and gets a trailing "…", and any element made of more
            // than one char, such as a surrogate pair, is itself replaced by "…". The result is
            // HTML-encoded at the end.
            var si = new StringInfo(input);
            var builder = new StringBuilder();

            for (int i = 0; i < Math.Min(1021, si.LengthInTextElements); ++i)
            {
                if(si.SubstringByTextElements(i, 1) is string s)
                {
                    if (s.Length > 1)
                        builder.Append('…'); // max breite 3 echte Zeichen für ein "Schriftzeichen"
                    else
                        builder.Append(s);
                }
            }

            if (si.LengthInTextElements > 1024)
                builder.Append("…"); // Sichtbare Überlänge

            return System.Web.HttpUtility.HtmlEncode(builder.ToString());
        }

        /// <summary>
        /// Builds the description table in this order: a header with the extension, then name,
        /// status and version, then the user-defined fields, then max-version details, then file
        /// history, and finally type, location, size and id. Free-text values are HTML-encoded.
        /// </summary>
        string CreateHtmlDescription()
        {
            var builder = new StringBuilder();
            builder.AppendLine("<TABLE tabIndex=\"3\" class=\"DescriptionTable\">");
            builder.AppendLine(@"
<tbody><tr><td valign=""top"" width=""12"" height=""26"">
    <table width=""100%"" cellspacing=""0"" cellpadding=""0"" border=""0"">
    <tbody>
        <tr>");
            builder.Append(@"        <td style=""padding: 3px 8px 3px 8px;"" class=""base-text table-header"" align=""middle"" colspan=""2""><b>");
            builder.Append(System.Web.HttpUtility.HtmlEncode(Path.GetExtension(Name)));
            builder.AppendLine(@"
File Information
</b></td></tr></tbody></table>
</td></tr><tr><td class=""UserPropertyTable"">");
            builder.AppendLine(@"<table width=""100%"" style=""border-color: #DDDDDD"" cellspacing=""0"" cellpadding=""2"" border=""0"">");
            builder.Append(@"<tr><td valign=""top"" width=""130""><b>Name: </b></td><td>");
            builder.Append(System.Web.HttpUtility.HtmlEncode(FileName));
            builder.AppendLine("</td></tr>");
            builder.Append(@"<tr><td valign=""top""><b>Status: </b></td><td>");
            builder.Append(System.Web.HttpUtility.HtmlEncode(StateString));
            // A versioned file shows its version string. A file that is not versioned but has an
            // expiration date (and is not yet expired) shows "last version" and the expiration
            // date instead.
            if( State == FileState.OnVersion)
            {
                builder.Append(@"</td></tr><tr><td valign=""top""><b>Version: </b></td><td>");
                builder.Append(System.Web.HttpUtility.HtmlEncode(VersionString));
                builder.Append("</td></tr>");
            }
            else if (ExpirationDate != null &&
                     State != FileState.Expired)
            {
                builder.Append(@"</td></tr><tr><td valign=""top""><b>Version: </b></td><td>");
                builder.Append(tr._("last version"));
                builder.Append(@"</td></tr><tr><td valign=""top""><b>Archived: </b></td><td>");
                builder.Append(ExpirationDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                builder.Append("</td></tr>");
            }
            builder.AppendLine("</table>");
            builder.AppendLine("</td></tr>");

            builder.AppendLine(@"
<tr>
    <td valign=""top"">
    <table width=""100%"" cellspacing=""0"" cellpadding=""2"" border=""0"">");
            builder.AppendLine(@"<tr><td style="" height: 2                  px; text-align: center;""></td></tr>");
            // The field values come from the same source as the version rows: max-version data
            // when the file is on its last version, and file data otherwise.
            FieldData[] fieldData = OnLastVersion ? MaxVersionInfo?.FieldData : DataInfo?.FieldData;
            if (fieldData != null && fieldData.Length > 0)
            {
                builder.Append(@"<tr><td colspan=""2"" style=""padding: 3px 8px 3px 8px;"" class=""DescWindowHeading"">");
                builder.Append(tr._("User Properties"));
                builder.AppendLine("</td></tr>");
                foreach (FieldData data in fieldData)
                {
                    MetadataField field = Connection.GetField(data.FieldId);
                    // The field is skipped when the connection returns no definition or the
                    // definition is flagged as non-existent.
                    if (field?.NotExists != false)
                        continue;

                    // For a field whose value list is not loaded yet, the field is left out of
                    // this render, and the description is rebuilt once ValueListReceived fires.
                    // Removing the handler before adding it keeps repeated renders from
                    // registering it twice.
                    lock (field)
                    {
                        if (field.NeedsValues)
                        {
                            WeakEventManager<MetadataField, EventArgs>.RemoveHandler(field, nameof(MetadataField.ValueListReceived), HtmlDescriptionChanged);
                            WeakEventManager<MetadataField, EventArgs>.AddHandler(field, nameof(MetadataField.ValueListReceived), HtmlDescriptionChanged);
                            continue;
                        }
                    }

                    builder.Append(@"<tr><td width=""130"" valign=""top"">");
                    builder.Append(System.Web.HttpUtility.HtmlEncode(field.Name));
                    builder.AppendLine("</td>");
                    builder.AppendLine(@"<td  valign=""top"">");
                    // The raw value is truncated and encoded first and then formatted for its
                    // field type. CRLF is replaced before LF, so a Windows line break becomes a
                    // single <br>.
                    builder.AppendLine(Helper.GetAsMetafieldDisplayText(ToHtmlFieldValue(data.Data), field.ServerField).Replace("\r\n", "<br>").Replace("\n", "<br>"));
                    builder.AppendLine("</td></tr>");
                }
                builder.AppendLine(@"<tr><td style="" height: 2                  px; text-align: center;""></td></tr>");
            }

            var maxVersion = MaxVersionInfo;
            // This section appears only when version data was fetched, which UpdateInfo does only
            // for files on their last version.
            if (OnLastVersion &&
                maxVersion != null)
            {
                builder.Append(@"<tr><td colspan=""2"" style=""padding: 3px 8px 3px 8px;"" class=""DescWindowHeading"">");
                builder.Append(tr._("Version Information"));
                builder.AppendLine("</td></tr>");

                builder.Append(@"<tr><td valign=""top""><b>");
                builder.Append(tr._("Created:"));
                builder.Append(@"</b></td><td>");
                builder.Append(maxVersion.Created.ToString(@"yyyy-MM-dd HH:mm:ss"));
                builder.AppendLine("</td></tr>");

                builder.Append(@"<tr><td valign=""top""><b>");
                builder.Append(tr._("Created by:"));
                builder.Append(@"</b></td><td>");
                builder.Append(System.Web.HttpUtility.HtmlEncode(maxVersion.CreatedBy));
                builder.AppendLine("</td></tr>");

                if (!string.IsNullOrEmpty(maxVersion.CreatedOnBehalfOf))
                {
                    builder.Append(@"<tr><td valign=""top""></td><td>");
                    builder.Append(tr._("{0} (delegated user)", System.Web.HttpUtility.HtmlEncode(maxVersion.CreatedOnBehalfOf)));
                    builder.AppendLine("</td></tr>");
                }

                builder.AppendLine(@"<tr height=""18""><td colspan=""2"">&nbsp;</td></tr>");
            }


            // The history rows appear only for values that are present, except Created, which
            // falls back to "Unknown".
            builder.Append(@"<tr><td colspan=""2"" style=""padding: 3px 8px 3px 8px;"" class=""DescWindowHeading"">");
            builder.Append(tr._("File History"));
            builder.AppendLine("</td></tr>");

            if (Imported != null)
            {
                builder.Append(@"<tr><td valign=""top""><b>");
                builder.Append(tr._("Imported:"));
                builder.Append(@"</b></td><td>");
                builder.Append(Imported.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                builder.AppendLine("</td></tr>");
            }

            if (!string.IsNullOrEmpty(ImportedBy))
            {
                builder.Append(@"<tr><td valign=""top""><b>");
                builder.Append(tr._("Imported by:"));
                builder.Append(@"</b></td><td>");
                builder.Append(System.Web.HttpUtility.HtmlEncode(ImportedBy));
                builder.AppendLine("</td></tr>");
            }

            if (!string.IsNullOrEmpty(DataInfo?.ImportedOnBehalfOf))
            {
                builder.Append(@"<tr><td valign=""top""></td><td>");
                builder.Append(tr._("{0} (delegated user)", System.Web.HttpUtility.HtmlEncode(DataInfo.ImportedOnBehalfOf)));
                builder.AppendLine("</td></tr>");
            }

            builder.Append(@"<tr><td valign=""top""><b>");
            builder.Append(tr._("Created:"));
            builder.Append(@"</b></td><td>");
            if (Created != null)
                builder.Append(Created.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            else
                builder.Append(tr._("Unknown"));
            builder.AppendLine("</td></tr>");

            builder.AppendLine();

            if (!string.IsNullOrEmpty(CreatedBy))
            {
                builder.Append(@"<tr><td valign=""top""><b>");
                builder.Append(tr._("Created by:"));
                builder.Append(@"</b></td><td>");
                builder.Append(System.Web.HttpUtility.HtmlEncode(CreatedBy));
                builder.AppendLine("</td></tr>");
            }
            if (!string.IsNullOrEmpty(DataInfo?.CreatedOnBehalfOf))
            {
                builder.Append(@"<tr><td valign=""top""></td><td>");
                builder.Append(tr._("{0} (delegated user)", System.Web.HttpUtility.HtmlEncode(DataInfo.CreatedOnBehalfOf)));
                builder.AppendLine("</td></tr>");
            }

            if (DataInfo?.Modified != null)
            {
                builder.Append(@"<tr><td valign=""top""><b>");
                builder.Append(tr._("Modified:"));
                builder.Append(@"</b></td><td>");
                builder.Append(DataInfo.Modified.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                builder.AppendLine("</td></tr>");

                if (!string.IsNullOrEmpty(DataInfo?.ModifiedBy))
                {
                    builder.Append(@"<tr><td valign=""top""><b>");
                    builder.Append(tr._("Modified by:"));
                    builder.Append(@"</b></td><td>");
                    builder.Append(System.Web.HttpUtility.HtmlEncode(DataInfo.ModifiedBy));
                    builder.AppendLine("</td></tr>");
                }
                if (!string.IsNullOrEmpty(DataInfo?.ModifiedOnBehalfOf))
                {
                    builder.Append(@"<tr><td valign=""top""></td><td>");
                    builder.Append(tr._("{0} (delegated user)", System.Web.HttpUtility.HtmlEncode(DataInfo.ModifiedOnBehalfOf)));
                    builder.AppendLine("</td></tr>");
                } 
            }

            if (Archived != null)
            {
                builder.Append(@"<tr><td valign=""top""><b>");
                builder.Append(tr._("Archived:"));
                builder.Append(@"</b></td><td>");
                builder.Append(Archived.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                builder.AppendLine("</td></tr>");

                if (!string.IsNullOrEmpty(ArchivedBy))
                {
                    builder.Append(@"<tr><td valign=""top""><b>");
                    builder.Append(tr._("Archived by:"));
                    builder.Append(@"</b></td><td>");
                    builder.Append(System.Web.HttpUtility.HtmlEncode(ArchivedBy));
                    builder.AppendLine("</td></tr>");
                }

                if (DataInfo?.ArchivedOnBehalfOf != null)
                {
                    builder.Append(@"<tr><td valign=""top""></td><td>");
                    builder.Append(tr._("{0} (delegated user)", System.Web.HttpUtility.HtmlEncode(DataInfo.ArchivedOnBehalfOf)));
                    builder.AppendLine("</td></tr>");
                }
            }

            builder.AppendLine(@"<tr height=""18""><td colspan=""2"">&nbsp;</td></tr>");

            builder.Append(@"<tr><td valign=""top""><b>");
            builder.Append(tr._("Type:"));
            builder.Append(@"</b></td><td>");
            builder.Append(System.Web.HttpUtility.HtmlEncode(FileTypeNames.GetExtensionTypeName(Name)));
            builder.AppendLine("</td></tr>");

            builder.Append(@"<tr><td valign=""top""><b>");
            builder.Append(tr._("Location:"));
            builder.Append(@"</b></td><td>");
            builder.Append(System.Web.HttpUtility.HtmlEncode(DataInfo?.Path ?? string.Empty));
            builder.AppendLine("</td></tr>");

            builder.Append(@"<tr><td valign=""top""><b>");
            builder.Append(tr._("Size:"));
            builder.Append(@"</b></td><td>");
            // The size is rounded up to whole kilobytes; for example, 1500 bytes gives 1.46, shown
            // as 2 KB.
            builder.AppendFormat("{0} KB",
                                 Math.Ceiling(Size / 1024.0));
            builder.AppendLine("</td></tr>");

            builder.Append(@"<tr><td valign=""top""><b>");
            builder.Append(tr._("DMS ID:"));
            builder.Append(@"</b></td><td>");
            builder.Append(System.Web.HttpUtility.HtmlEncode(Id));
            builder.AppendLine("</td></tr>");

            builder.AppendLine(@"</table></td></tr></tbody></table>");

            return builder.ToString();
        }

        /// <summary>
        /// Raised by a metadata field once its value list arrives; it regenerates the whole HTML
        /// blob so that the skipped field appears.
        /// </summary>
        private void HtmlDescriptionChanged(object sender, EventArgs args)
        {
            UpdateHtmlDescription();
            OnPropertiesChanged(nameof(HtmlDescription));
        }

        /// <summary>
        /// Unlike FetchFailed, this has no 30-second limit: any recorded failure with no fetch
        /// running counts as a load failure until a later fetch succeeds.
        /// </summary>
        public override bool LoadFailed
        {
            get
            {
                if (m_fetchFailed != null &&
                    m_fetchActive?.IsCompleted != false)
                    return true;

                return base.LoadFailed;
            }
            set
            {
                // Structure listeners are notified only when the stored base flag actually
                // changes.
                if (base.LoadFailed != value)
                {
                    base.LoadFailed = value;
                    OnStructureChanged();
                }
            }
        }

        /// <summary>
        /// Information about the item
        /// </summary>
        /// <remarks>
        /// May be null if item is not available (yet)
        /// </remarks>
        public FileVersionData Info
        {
            get { return m_info; }
            // Every write of the data also refreshes the derived fields (on-last-version flag, max
            // version and state), so they always match m_info; null resets them to their empty
            // values.
            private set
            {
                m_info = value;
                if (value != null)
                {
                    m_OnLastVersion = value.FileInfo.OnLastVersion;
                    m_maxVersion = new CKVersion(value.FileInfo.MaxVersion);
                    m_state = Helper.GetFileState(value.FileInfo);
                }
                else
                {
                    m_OnLastVersion = false;
                    m_maxVersion = CKVersion.Zero;
                    m_state = FileState.Unknown;
                }
            }
        }

        /// <summary>
        /// Shortcut to the file-level part of the cached data; null while nothing is loaded.
        /// </summary>
        public FileDataInfo DataInfo { get {  return m_info?.FileInfo; } }

        public VersionInfo MaxVersionInfo { get { return m_info?.VersionInfo; } }

        /// <summary>
        /// Applies data obtained elsewhere instead of fetching it. It requires a non-null info,
        /// because AccessDenied is read without a null check. Derived data and events are refreshed
        /// only when notify is true.
        /// </summary>
        public void SetDataInfo(FileDataInfo info, bool notify, VersionInfo maxVer)
        {
            lock (this)
            {
                Info = new FileVersionData(info, maxVer);
                if (DataInfo.AccessDenied)
                {
                    m_fetchFailed = DateTime.Now;
                    m_permissionDenied = true;
                }
                else
                {
                    m_fetchFailed = null;
                    m_permissionDenied = false;
                }
                m_credentials = null;
                // The cached ancestor ids are discarded only when the GUID path differs from the
                // one recorded at the last credential merge, that is, when the file has moved.
                if (m_lastGuidPath != null && m_lastGuidPath != info.GuidPath)
                    m_parentItemIds = null;
            }
            if(notify)
            {
                UpdateHtmlDescription();
                UpdatePdfAttachment();
                OnPropertiesChanged();
                OnStructureChanged();
                // The versions are reloaded only when they were loaded before, so an item whose
                // children were never expanded stays cheap.
                if (m_childVersions != null)
                    UpdateVersions();
            }
        }

        /// <summary>
        /// Reading Credentials can start a fetch or a server lookup, and a null set counts as no
        /// permission.
        /// </summary>
        private bool HasPermission(Credential c)
        {
            return Credentials?.Contains(c) == true;
        }

        /// <summary>
        /// Rights such as rename, delete and destroy come from the parent container; a parent that
        /// does not expose credentials grants nothing.
        /// </summary>
        private bool ParentHasPermission(Credential c)
        {
            var cp = Parent as ICredentialItem;
            if (cp == null)
                return false;
            return cp.Credentials.Contains(c);
        }

        /// <summary>
        /// Id of the file
        /// </summary>
        public string FileId { get { return Id; } }

        /// <summary>
        /// Name of the file
        /// </summary>
        public string FileName { get { return m_name; } }

        /// <summary>
        /// Version of the file
        /// </summary>
        public CKVersion Version { get { return CKVersion.Zero; } }

        /// <summary>
        /// Hash of the file contents
        /// </summary>
        /// <remarks>
        /// Usually null if file is not retrieved from the repository. When available, it may 
        /// not have been updated to it's actual value, because the uploaded file was not 
        /// yet confirmed by the server.
        /// </remarks>
        public Byte[] Hash
        {
            // Unlike most getters, this one fetches synchronously when data is missing, so it can
            // block on the network. The stored hex string is converted to bytes.
            get
            {
                if (m_info == null)
                    UpdateInfo(false);
                if (m_info != null && m_info.FileInfo == null)
                {
                    Logging.WriteWarn("Fileinfo missing: Hash");
                    return null;
                }
                if (m_info?.FileInfo.Hash == null)
                    return null;
                return UtilityFunctions.FromHexString(m_info.FileInfo.Hash); 
            }
        }

        /// <summary>
        /// Item is a version?
        /// </summary>
        public bool IsVersion { get { return false; } }

        /// <summary>
        /// True, if we're allowed to rename this file
        /// </summary>
        public bool CanRename
        {
            get
            {
                // Needs no file data: renaming depends only on the lock and the parent's
                // CHANGE_NAME credential.
                if ((Locked && !OwnLock) || !ParentHasPermission(Credential.CHANGE_NAME))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// True, if we're allowed to open this file
        /// </summary>
        public bool CanOpen
        {
            get
            {
                // Before the data arrives, the answer is false and a fetch starts; the UI is
                // expected to re-query after the change events.
                if (m_info == null)
                {
                    UpdateInfo(true);
                    return false;
                }

                return HasPermission(Credential.OPEN_FILE);
            }
        }

        /// <summary>
        /// True, if we're allowed to edit this file
        /// </summary>
        public bool CanEdit
        {
            // Editing requires the EDIT credential, no lock other than a local one, and a state
            // other than Unknown, Archived or Expired.
            get
            {
                if (m_info == null)
                {
                    UpdateInfo(true);
                    return false;
                }

                if (!HasPermission(Credential.EDIT))
                    return false;

                if (Locked && !IsLocalLock)
                    return false;

                switch (State)
                {
                    case FileState.Unknown:
                    case FileState.Archived:
                    case FileState.Expired:
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True, if we're allowed to create a new version
        /// </summary>
        public bool CanCreateVersion
        {
            // A new version requires both OPEN_FILE and CREATE_VERSION, an editable state, and no
            // checkout with unsaved changes, since those changes would not be part of the version.
            get
            {
                if (m_info == null)
                {
                    UpdateInfo(true);
                    return false;
                }

                if (!HasPermission(Credential.OPEN_FILE))
                    return false;

                if (!HasPermission(Credential.CREATE_VERSION))
                    return false;

                if (Locked && !IsLocalLock)
                    return false;

                switch (State)
                {
                    case FileState.Created:
                    case FileState.Modified:
                    case FileState.OnVersion:
                        break;

                    default:
                        return false;
                }

                var cb = CheckoutManager.FindCheckout(this);
                if (cb != null && cb.HasChanges)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// True, if we're allowed to archive this file
        /// </summary>
        public bool CanArchive
        {
            // Archiving is allowed only for a versioned file on its last version with no checkout
            // at all, not even one without changes.
            get
            {
                if (m_info == null)
                {
                    UpdateInfo(true);
                    return false;
                }

                if (!HasPermission(Credential.OPEN_FILE))
                    return false;

                if (!HasPermission(Credential.ARCHIVE))
                    return false;

                if (Locked && !IsLocalLock)
                    return false;

                if (State != FileState.OnVersion)
                    return false;

                if (CheckoutManager.FindCheckout(this) != null)
                    return false;

                return OnLastVersion;
            }
        }

        /// <summary>
        /// True, if we're allowed to revert to a prior version of this file
        /// </summary>
        public bool CanRevertTo
        {
            get
            {
                // Reverting is never offered for the file itself.
                return false;
            }
        }

        /// <summary>
        /// True, if we're allowed to delete this file
        /// </summary>
        public bool CanDelete
        {
            get
            {
                // Deletion needs the parent's DELETE credential and no foreign lock. Beyond that,
                // only access-denied files, files that were never versioned (MaxVersion zero) and
                // expired files may be deleted.
                if (m_info == null)
                {
                    UpdateInfo(true);
                    return false;
                }

                if (!ParentHasPermission(Credential.DELETE))
                    return false;

                if (Locked && !OwnLock)
                    return false;

                // File not available or access denied? Make sure user can delete even without proper info.
                if ((m_info?.FileInfo.AccessDenied ?? false))
                    return true;

                // If the file has no version delete it safely. ;)
                if (MaxVersion.IsZero || State == FileState.Expired)
                    return true;
                
                // Default case: The element was once released to the (client)
                // file system and cached there. Deleting it would fail.
                return false;
            }
        }

        /// <summary>
        /// True, if we're allowed to destroy this file
        /// </summary>
        public bool CanDestroy
        {
            get
            {
                if (m_info == null)
                {
                    UpdateInfo(true);
                    return false;
                }

                // Destroying needs the action enabled in the server configuration, the parent's
                // DESTROY credential and no foreign lock; the file state does not matter.
                var config = Connection?.Configuration;
                if (config == null || !Helper.HasPermission(config, DMSConnection.DESTROY_ACTION))
                    return false;

                if (!ParentHasPermission(Credential.DESTROY))
                    return false;

                if (Locked && !OwnLock)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The export needs server support, the open, create-version and edit rights, and a parent
        /// folder that has the extra fields; any other parent gives false.
        /// </summary>
        public bool CanDatevExport
        {
            get
            {
                if (!Helper.HasPermission(Connection.Configuration, DMSConnection.ACTION_DATEV_EXPORT))
                    return false; // Not supported by the server
                if (!CanOpen || !CanCreateVersion || !CanEdit)
                    return false; // No permission for the action
                return (Parent as FolderItem)?.HasDatevFields ?? false; // Non-standard directory
            }
        }

        /// <summary>
        /// True, if this file can be checked out
        /// </summary>
        public bool CanCheckout
        {
            get
            {
                // FindCheckout runs first, so an existing checkout short-circuits the permission
                // checks and the fetch they may start.
                return CheckoutManager.FindCheckout(this) == null &&
                        CanEdit &&
                        CanOpen;
            }
        }

        /// <summary>
        /// True, if the current checkout state can be reverted
        /// </summary>
        public bool CanStopCheckout
        {
            get
            {
                // Stopping is only possible while a checkout exists; the lock combination checked
                // next also has to allow it.
                if (CheckoutManager.FindCheckout(this) == null)
                    return false;
                if(Locked == !OwnLock)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// True, if the current checkout can be updated
        /// </summary>
        public bool CanUpdateCheckout
        {
            get
            {
                // Updating a checkout needs the EDIT credential and a checkout that holds unsaved
                // changes.
                if (!HasPermission(Credential.EDIT))
                    return false;
                var cb = CheckoutManager.FindCheckout(this);
                if (cb == null)
                    return false;

                return cb.HasChanges;
            }
        }

        public bool CanAddFiles { get { return false; } }

        /// <summary>
        /// Either the right to open the file or the parent's READ_INFO right is enough to read its
        /// info.
        /// </summary>
        public bool CanReadInfo { get { return HasPermission(Credential.OPEN_FILE) || ParentHasPermission(Credential.READ_INFO); } }
        /// <summary>
        /// Linking needs server support for links and the OPEN_FILE credential.
        /// </summary>
        public bool CanLinkTo   { get
            {                return Helper.HasPermission(Connection.Configuration, DMSConnection.SUPPORTS_LINKS) &&
                                HasPermission(Credential.OPEN_FILE);
            }
        }

        /// <summary>
        /// Fetches synchronously when needed. The GUID path is split on backslashes with empty
        /// parts dropped, so "\a\b\" gives the structure path ["a","b"], and the file id becomes
        /// the content path.
        /// </summary>
        public GotoPath GotoPath { get {
                if (m_info == null)
                    UpdateInfo(false);
                var i = m_info;
                if (i == null)
                    return null;
                var path = i.FileInfo.GuidPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                return new GotoPath()
                {
                    Server = Connection,
                    StructurePath = path,
                    ContentPath = new string[] { i.FileInfo.Id }
                };                                  } }


        /// <summary>
        /// Whether this item is currently marked as favorite
        /// </summary>
        public bool IsFavorite { get { return m_canBeFavorite && Connection.Favorites.ItemIds.Contains(Id); } }

        /// <summary>
        /// Whether this item can currently be marked as favorite
        /// </summary>
        public bool CanBeFavorite { get { return m_canBeFavorite && (CanOpen || IsFavorite); } }

        /// <summary>
        /// Whether this item is marked as a favorite with user notifications
        /// </summary>
        public bool AlertUserOnChange { get { return CanAlertUserOnChange && Connection.Favorites.UserNotificationItemIds.Contains(Id); } }

        /// <summary>
        /// Both version-creation options are always off for a plain file.
        /// </summary>
        public bool CreateVersionCreate { get { return false; } }
        public bool CreateVersionCheckin { get { return false; } }

        public bool AutomaticOCR { get { return false; } }

        /// <summary>
        /// Whether we can currently enable to disable user notifications as favorite
        /// </summary>
        public bool CanAlertUserOnChange { get { return Helper.HasPermission(Connection.Configuration, DMSConnection.FAVORITE_CHANGE_NOTIFICATIONS) && IsFavorite; } }

        /// <summary>
        /// For editing, the dependencies come from the current file data; otherwise they come from
        /// the max version when it exists. A missing or empty group array means no dependencies.
        /// </summary>
        public bool HasFileDeps(bool forEdit)
        {
            if (m_info == null)
                UpdateInfo(false);
            if (m_info == null)
                return false;

            if (forEdit || MaxVersionInfo == null)
                return m_info.FileInfo.GroupData != null && m_info.FileInfo.GroupData.Length > 0;
            else
                return MaxVersionInfo.GroupData != null && MaxVersionInfo.GroupData.Length > 0;
        }

        /// <summary>
        /// Mirrors HasFileDeps. The edit case addresses the file by id with no version; the other
        /// case addresses the max version by its id and version number.
        /// </summary>
        public FileGroupList GetDeps(bool forEdit) {
            if (m_info == null)
                UpdateInfo(false);
            if (m_info == null)
                return null;

            if (forEdit || MaxVersionInfo == null)
                return new FileGroupList(Connection, Id, null, Helper.CloneGroupDataArr(m_info.FileInfo.GroupData));
            else
                return new FileGroupList(Connection, MaxVersionInfo.Id, MaxVersionInfo.Version, Helper.CloneGroupDataArr(MaxVersionInfo.GroupData));
        }

        /// <summary>
        /// The id is matched as a substring of the GUID path, so a change to any ancestor in the
        /// path causes an async refresh; without data, nothing happens.
        /// </summary>
        public override void CheckPathElementChange(string id) {
            var i = m_info; if (i == null) return;
            if (i.FileInfo.GuidPath.Contains(id))
                UpdateInfo(true);
        }

        /// <summary>
        /// Version children exist only in the content structure view. The first request loads them,
        /// awaiting the load outside the lock, and null is returned when the server supplied no
        /// versions.
        /// </summary>
        public override async Task<IBaseItemCollection> GetChildItems(ViewMode mode) {
            if (mode != ViewMode.ContentViewStructure)
                return BaseItem.EmptyList;

            if (NumChildren == 0)
                return BaseItem.EmptyList;

            // As priority is to prevent synchronous operations on the pool thread,
            // we async call in case updating the versions has to be done.
            var tempTask = Task.CompletedTask;
            // The check runs under the lock so that concurrent callers see the same state, but the
            // awaited load runs outside it, because an await cannot happen while a lock is held.
            lock (this)
            {
                if (m_childVersions == null)
                {
                    tempTask = UpdateVersions();
                }
            }
            await tempTask;

            lock (this)
            {
                if (m_childVersions == null)
                    return null;

                return new WrappedBaseItemCollection(m_childVersions, null);
            }
        }

        /// <summary>
        /// Loads the versions, sorts them newest first and fills the child list. The first
        /// MaxDisplayedVersions versions appear individually and older ones are bundled into
        /// groups. The collection instance is reused, so bound views keep their reference.
        /// </summary>
        private async Task UpdateVersions() {
            var versions = await Connection.GetVersionsAsync(this);
            lock (this)
            {
                var childVersions = m_childVersions;
                // A null answer empties an existing list but does not create one, so GetChildItems
                // keeps returning null until versions arrive.
                if (versions == null)
                {
                    childVersions?.Clear();
                    return;
                }
                if (childVersions == null)
                {
                    m_childVersions = childVersions = new ObservableCollection<BaseItem>();
                }
                else
                    childVersions.Clear();

                var sortedVersions = new List<VersionItem>(versions);
                var comparer =  new CKVersion.AscendingComparer();
                // Negating the ascending comparer gives descending order, so the newest version
                // comes first.
                sortedVersions.Sort((a, b) => -comparer.Compare(a.Version, b.Version));

                // When the file itself stands for the last version, that version is removed from
                // the list, so it is not shown twice.
                if (HideLastVersion)
                {
                    for (var i = 0; i < sortedVersions.Count; ++i)
                    {
                        if (sortedVersions[i].Version == MaxVersion)
                        {
                            sortedVersions.RemoveAt(i);
                            break;
                        }
                    }
                }

                int visibleChildren;
                for (visibleChildren = 0;
                     visibleChildren < Settings.Default.MaxDisplayedVersions &&
                     visibleChildren < sortedVersions.Count;
                     ++visibleChildren)
                {
                    childVersions.Add(sortedVersions[visibleChildren]);
                }

                // A single leftover version is shown directly rather than as a group of one.
                if(sortedVersions.Count - visibleChildren == 1)
                {
                    childVersions.Add(sortedVersions[visibleChildren++]);
                }

                // Create groups for the oldest versions
                while (visibleChildren < sortedVersions.Count)
                {
                    // Math.Max guards against a group size setting of zero or less, which would
                    // otherwise keep this loop from making progress.
                    var groupSize = Math.Min(
                                        Math.Max(1, Settings.Default.MaxVersionsPerGroup),
                                        sortedVersions.Count - visibleChildren);

                    var group = sortedVersions.GetRange(visibleChildren, groupSize);

                    visibleChildren += group.Count;

                    if (sortedVersions.Count - visibleChildren == 1) // If there would be a group with one element, instead show the version itself.
                        group.Add(sortedVersions[visibleChildren++]);

                    childVersions.Add(new VersionGroupItem(Connection, this, group));
                }
            }
        }

        /// <summary>
        /// Notifications can arrive on another thread, so handling is re-posted to the item's
        /// dispatcher before any state is read.
        /// </summary>
        private void ProcessItemNotifications(object sender, DMSItemNotificationEventArgs args)
        {
            if (Dispatcher?.CheckAccess() == false)
            {
                Dispatcher.BeginInvoke((EventHandler<DMSItemNotificationEventArgs>)ProcessItemNotifications, sender, args);
                return;
            }

            // The subfile ids come from the same source UpdatePdfAttachment uses, which is
            // max-version attachments first.
            var attachments = 
                (MaxVersionInfo != null ? MaxVersionInfo.AttachmentData : 
                DataInfo?.AttachmentData)?.Select(t => t.SubfileId);

            // This item has attachments
            if (attachments?.Any() == true)
            {
                var notifications = args.Notifications;

                // A refresh is triggered only when a notification names one of this file's
                // attachments; other notifications are ignored.
                if (notifications?.Any(a => attachments.Contains(a.ItemId)) == true)
                    UpdateInfo(true);
            }
        }

        /// <summary>
        /// Before the data arrives, a single child is assumed visible. Once the data is known, a
        /// file with exactly one version has no visible children when that version is hidden as the
        /// last version.
        /// </summary>
        public override bool HasChildren(ViewMode mode)
        {
            if (LoadFailed)
                return false;

            if (mode != ViewMode.ContentViewStructure)
                return false;

            if (NumChildren > 1)
                return true;

            if (NumChildren == 0)
                return false;

            if (m_info == null)
                return true;

            if (HideLastVersion)
                return false;

            return true;
        }

        /// <summary>
        /// Version children are hidden in the explorer view and visible in every other view.
        /// </summary>
        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            return mode != ViewMode.Explorer;
        }

        protected override uint SortLevel { get { return 1000; } }

        public bool OnLastVersion
        {
            get { return m_OnLastVersion; }
            private set { m_OnLastVersion = value; }
        }

        private bool HideLastVersion
        {
            // The last version is hidden only while the file is on it and not archived or expired;
            // in those two states the version stays in the list.
            get { return OnLastVersion && State != FileState.Archived && State != FileState.Expired; }
        }

        /// <summary>
        /// Retrieves the (string) value for a metadata field
        /// </summary>
        /// <param name="field">Name of the field</param>
        /// <returns>Decoded value of the field, or null</returns>
        public string GetFieldValue(string field)
        {
            // The file's own field values take priority, then the max version's. The result is
            // null when neither defines the field.
            var val = DataInfo?.FieldData?.FirstOrDefault(a => a.FieldId == field);
            if (val != null)
                return val.Data;

            return MaxVersionInfo?.FieldData?.FirstOrDefault(a => a.FieldId == field)?.Data;
        }

        public override HashSet<Credential> Credentials
        {
            get
            {
                // Any exception while resolving credentials is logged and yields an empty set,
                // which callers treat as no permissions.
                try
                {
                    var creds = m_credentials;
                    if (creds == null)
                    {
                        if (m_info == null)
                            UpdateInfo(true);
                        // Without a cached set, the credentials from the file data are used, or a
                        // direct server lookup when no data is loaded yet; either way the result
                        // is merged into the cache.
                        return MergeCredentialsSafe(m_info?.FileInfo.Credentials ?? Connection.GetCredentials(Id));
                    }

                    if (m_info == null)
                        UpdateInfo(true);
                    return creds;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return new HashSet<Credential>();
                }
            }
        }

        public HashSet<Credential> ParentCredentials
        {
            get
            {
                // A parent that does not expose credentials yields a new empty set.
                return (Parent as ICredentialItem)?.Credentials ?? new HashSet<Credential>();
            }
        }

        public HashSet<string> ParentItemIds
        {
            get
            {
                // Without data or a recorded path, an empty set is returned and nothing is cached.
                if (m_info == null && m_lastGuidPath == null)
                    return new HashSet<string>();

                if (m_parentItemIds == null)
                {
                    // Fresh file data is preferred, and the path recorded at the last credential
                    // merge is the fallback. The server root and the item's own id are always
                    // included.
                    if (m_info != null)
                        m_parentItemIds = new HashSet<string>(m_info.FileInfo.GuidPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
                    else
                        m_parentItemIds = new HashSet<string>(m_lastGuidPath.Split(         new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));

                    m_parentItemIds.Add(DMSConnection.SERVER_ROOT);
                    m_parentItemIds.Add(Id);
                }

                return m_parentItemIds;
            }
        }

        /// <summary>
        /// Replaces the cached credentials with the given ones, with null treated as an empty set.
        /// </summary>
        public void SetCredentials(IEnumerable<Credential> creds)
        {
            MergeCredentialsSafe(creds);
        }

        /// <summary>
        /// The existing HashSet is cleared and refilled rather than replaced, so callers that
        /// already hold the set see the new contents. The current GUID path is recorded for later
        /// move detection.
        /// </summary>
        private HashSet<Credential> MergeCredentialsSafe(IEnumerable<Credential> creds)
        {
            var newCreds = creds ?? Enumerable.Empty<Credential>();
            var hs = m_credentials;
            if (hs == null)
                m_credentials = hs = new HashSet<Credential>(newCreds);
            else
            {
                hs.Clear();
                hs.UnionWith(newCreds);
            }
            if (m_info != null)
                m_lastGuidPath = m_info.FileInfo.GuidPath;
            return hs;
        }

        /// <summary>
        /// Clearing the failure time as well bypasses the 30-second throttle, so the refetch starts
        /// immediately.
        /// </summary>
        public void UpdateCredentials()
        {
            m_credentials = null;
            m_fetchFailed = null;
            UpdateInfo(true);
        }

        /// <summary>
        /// Both attachment properties return the values cached by UpdatePdfAttachment and do not
        /// start a fetch.
        /// </summary>
        public override FileAttachmentItemBase PdfAttachment { get { return m_pdf; } }

        public override IEnumerable<FileAttachmentItemBase> AdditionalAttachments { get { return m_addtionalAttachments; } }

        /// <summary>
        /// These date and user getters read the cached file data directly and return null while it
        /// is missing, without starting a fetch.
        /// </summary>
        public DateTime? Created
        {
            get { return m_info?.FileInfo?.Created; }
        }

        public string CreatedBy
        {
            get { return m_info?.FileInfo?.CreatedBy; }
        }

        public DateTime? Imported
        {
            get { return m_info?.FileInfo?.Imported; }
        }

        public string ImportedBy
        {
            get { return m_info?.FileInfo?.ImportedBy; }
        }

        public DateTime? Archived
        {
            get { return m_info?.FileInfo?.Archived; }
        }

        public string ArchivedBy
        {
            get { return m_info?.FileInfo?.ArchivedBy; }
        }

        public DateTime? ExpirationDate
        {
            get { return m_info?.FileInfo?.ExpirationDate; }
        }

        /// <summary>
        /// The full retention period is the expiration date minus the archive date; for example, a
        /// file archived on day 0 that expires 3650 days later gives 3650 days. It is null if
        /// either date is missing.
        /// </summary>
        public TimeSpan? ArchiveSpan
        {
            get
            {
                if (DataInfo?.Archived != null &&
                    DataInfo?.ExpirationDate != null)
                    return DataInfo.ExpirationDate.Value - DataInfo.Archived.Value;

                return null;
            }
        }

        /// <summary>
        /// An expired file returns zero. Otherwise the result is the expiration date minus the
        /// current local time, which can be negative when the date has passed but the state is not
        /// yet Expired.
        /// </summary>
        public TimeSpan? RemainingArchiveSpan
        {
            get
            {
                if (State == FileState.Expired)
                    return TimeSpan.Zero;

                if (DataInfo?.ExpirationDate != null)
                    return DataInfo.ExpirationDate.Value - DateTime.Now;

                return null;
            }
        }
    }
}
