/*
 * A base class for tree items that stand for a sub-file attached to a parent file or version. Each
 * item is identified by the sub-file id and version from its GroupData, and derived classes supply
 * the link identifier, preview type, extension and postfix. Hash, size and date are loaded lazily
 * by UpdateInfo and cached in m_info. The data comes from a version lookup when the sub-file
 * version is non-zero and from a file lookup otherwise. Almost all capabilities are off, while
 * opening, the goto path and the base file name come from the parent when it is an action item.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
  internal abstract class FileAttachmentItemBase : BaseItem, IActionItem
  {
    /// <summary>
    /// Null when the parent is not an IActionItem; FileName is then null, CanOpen false and
    /// GotoPath null.
    /// </summary>
    private IActionItem m_actionParent;
    private GroupData m_data;
    private FileVersionData m_info;

    #region abstract

    public abstract string LinkIdentifier { get; }
    public abstract PreviewType PreviewType { get; }
    public abstract string FilenameExtension { get; }
    public virtual string FilenamePostfix { get; } = string.Empty;

    #endregion

    public FileAttachmentItemBase(SystemConnection conn, BaseItem parent, GroupData gd)
      : base(conn, gd.SubfileId + ":" + gd.SubfileVersion)
    {
      Parent = parent;
      m_actionParent = parent as IActionItem;
      m_data = gd;
    }


    #region interface IActionItem

    public string LinkId
    {
      get
      {
        var v = string.Empty;
        // The version part is taken from an enclosing VersionItem and left empty otherwise. For
        // example, FileId "F1" under a non-version parent gives "F1:;" followed by LinkIdentifier.
        var vi = ProxyItem.As<VersionItem>(Parent);
        if (vi != null)
          v = vi.Version.ToString();
        return m_data.FileId + ":" + v + ";" + LinkIdentifier; // eindeutiger Link auf dieses Sub-Item
      }
    }

    public string ParentId { get { return m_data.FileId; } }

    public override string GetPreviewTabHeader(PreviewType tabType)
    {
      return Parent.GetPreviewTabHeader(tabType);
    }
    public string FileId { get { return m_data.SubfileId; } }
    public string FileName { get {
        if (m_actionParent == null)
          return null;

        // With a FileItem parent the name is the parent's base name plus postfix and extension, so
        // "report.docx" with an empty postfix and extension ".pdf" gives "report.pdf".
        if (Parent is FileItem) // ist die Version des parentitems, also keine extra Version darstellen
          return Path.GetFileNameWithoutExtension(m_actionParent.FileName) + FilenamePostfix + FilenameExtension;

        // Otherwise the sub-file version goes between the base name and postfix, formatted to the
        // configured number of displayed version fields.
        return Path.GetFileNameWithoutExtension(m_actionParent.FileName) + "."
          + new CKVersion(m_data.SubfileVersion).ToString(1, Connection.Configuration.DisplayedVersionFields) + FilenamePostfix + FilenameExtension;
      } }
    public CKVersion Version { get { return new CKVersion(m_data.SubfileVersion); } }
    /// <summary>
    /// Hash prefers the version info, while Size and Modified prefer the file info. A missing hash
    /// string is decoded as an empty string.
    /// </summary>
    public byte[] Hash { get {
        UpdateInfo();
        if (m_info?.VersionInfo != null)
          return UtilityFunctions.FromHexString(m_info.VersionInfo.Hash ?? string.Empty);
        if (m_info?.FileInfo != null)
          return UtilityFunctions.FromHexString(m_info.FileInfo.Hash ?? string.Empty);
        return null;
      } }
    public long Size { get {
        UpdateInfo();
        if (m_info?.FileInfo != null)
          return m_info.FileInfo.Size;
        if (m_info?.VersionInfo != null)
          return m_info.VersionInfo.Size;
        // 0 when nothing could be loaded, for example after a failed lookup.
        return default(long);
      } }
    public DateTime? Modified { get {
        UpdateInfo();
        if (m_info?.FileInfo != null)
          return (DateTime?)m_info.FileInfo.Created;
        if (m_info?.VersionInfo != null)
          return (DateTime?)m_info.VersionInfo.Created;
        return null;
      } }
    /// <summary>
    /// A non-zero sub-file version decides whether UpdateInfo uses the version lookup or the file
    /// lookup.
    /// </summary>
    public bool IsVersion { get { return new CKVersion(m_data?.SubfileVersion) != CKVersion.Zero; } }
    public bool IsFavorite { get { return false; } }
    public bool AlertUserOnChange { get { return false; } }
    public bool CreateVersionCreate { get { return false; } }
    public bool CreateVersionCheckin { get { return false; } }
    public bool AutomaticOCR { get { return false; } }
    public bool HasFileDeps(bool forEdit)
    {
      return false;
    }

    public FileGroupList GetDeps(bool forEdit)
    {
      return null;
    }

    public override void SetName(MelnoTec.DMS.ClientPlugin.API.IParentWindow pwin, string value)
    {
    }

    public override System.Threading.Tasks.Task<IBaseItemCollection> GetChildItems(ViewMode mode)
    {
      return System.Threading.Tasks.Task.FromResult<IBaseItemCollection>(BaseItem.EmptyList);
    }

    public override bool HasChildren(ViewMode mode) { return false; }
    public override bool VisibleChild(ViewMode mode, BaseItem item) { return false; }

    #endregion

    #region implement BaseItem

    public bool CanOpen { get { return m_actionParent?.CanOpen == true; } }
    public bool CanEdit { get { return false; } }
    public bool CanCreateVersion { get { return false; } }
    public bool CanArchive { get { return false; } }
    public bool CanRevertTo { get { return false; } }
    public bool CanDelete { get { return false; } }
    public bool CanDestroy { get { return false; } }
    public bool CanCheckout { get { return false; } }
    public bool CanStopCheckout { get { return false; } }
    public bool CanUpdateCheckout { get { return false; } }
    public bool CanBeFavorite { get { return false; } }
    public bool CanAlertUserOnChange { get { return false; } }
    public bool CanAddFiles { get { return false; } }
    public bool CanReadInfo { get { return false; } }
    public bool CanRename { get { return false; } }
    public bool CanLinkTo { get { return false; } }
    public bool CanDatevExport { get { return false; } }
    public GotoPath GotoPath { get { return m_actionParent?.GotoPath; } }
    public override string Name { get { return FileName; } }

    protected override uint SortLevel
    {
      get { return 100; }
    }

    public void UpdateInfo(bool forceRefresh = false)
    {
      // After the first successful load, later calls return at once unless a refresh is forced.
      if (m_info != null && !forceRefresh)
        return;
      // Cleared before the reload, so a failed lookup leaves it null and the next property access
      // tries again.
      m_info = null;
      try
      {
        // Locks on the instance so concurrent getters do not run the connection lookups at the
        // same time.
        lock (this)
        {
          if (IsVersion)
            m_info = new FileVersionData(null,
              Connection.GetVersion(m_data.SubfileId, m_data.SubfileVersion, false));
          else
            m_info = new FileVersionData(Connection.GetFile(m_data.SubfileId), null);
        }
        // Change notification is raised only after data was loaded without an exception.
        OnPropertiesChanged();
      }
      catch (Exception e)
      {
        // Errors are logged and swallowed, so the getters fall back to null or 0 instead of
        // throwing.
        Logging.WriteException(e);
      }
    }

    #endregion

  }
}
