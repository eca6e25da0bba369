/*
 * Tree nodes for metadata fields: a leaf item for each field and a root node that lists fields and
 * field groups from the connection. Each field item subscribes to its field's ValuesChanged event
 * and uses it to keep its name and lock overlay current. A user rename goes through validation and
 * a background rename, then flags the field for update. The local name is left as it was, and it
 * changes later only when the event reports a new name.
 */
using System.Threading.Tasks;
using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
  internal class FieldItem : FileSystemEntryItem
  {
    /// <summary>
    /// Two overlays are added together, and UpdateIcon keeps exactly one of them visible: the
    /// standard icon when the field is editable, the lock when it is config read-only.
    /// </summary>
    private BaseItem.IconOverlay m_overlayStd = new BaseItem.IconOverlay() { IconName = "IF_admin_Right_16x16" };
    private BaseItem.IconOverlay m_overlayStdLocked = new BaseItem.IconOverlay() { IconName = "Lock24", IsVisible = false };
    public FieldItem(SystemConnection conn, FileSystemEntry fi)
      : base(conn, fi) 
    {
      Type = tr._("Feld");
      IconOverlays.Add(m_overlayStd);
      IconOverlays.Add(m_overlayStdLocked);
      NumChildren = 0;
      NumContainers = 0;
      // The field is looked up once here, so the event handler is attached to this instance and
      // the initial icon state comes from it.
      var field = Field;
      field.ValuesChanged += OnValuesChanged;
      UpdateIcon(field.ServerField);
    }

    void UpdateIcon(MetaField serverField)
    {
      // A missing server field counts as unlocked, so the standard overlay shows.
      bool locked = serverField?.ConfigReadOnly == true;
      m_overlayStd.IsVisible = !locked;
      m_overlayStdLocked.IsVisible = locked;
    }

    void OnValuesChanged(object sender, System.EventArgs e)
    {
      // Senders that are not a MetadataField are ignored. An empty name never overwrites the
      // current one.
      var mf = sender as MetadataField;
      if (mf != null)
      {
        if (!string.IsNullOrEmpty(mf.Name) && m_name != mf.Name)
          m_name = mf.Name;
        UpdateIcon(mf.ServerField);
      }
    }

    /// <summary>
    /// Each of these properties looks up the field by Id on every access, so nothing is cached in
    /// this item.
    /// </summary>
    public MetadataField Field { get { return Connection.GetField(Id); } }
    public string FieldType { get { return Connection.GetField(Id).FieldType; } }
    public bool ReadOnly { get { return Connection.GetField(Id).ReadOnly; } }

    #region implement BaseItem

    public override string Name { get { return m_name; } }

    public override void SetName(MelnoTec.DMS.ClientPlugin.API.IParentWindow pwin, string value)
    {
      if (value.Trim() != m_name)
      {
        if (!IgnorePropertyChanges)
        {
          if (!Helper.ValidFieldName(value))
          {
            Message.ErrorBox(pwin, tr._("Bitte nur alphanumerische ASCII-Zeichen, keine Leerzeichen und darf nicht mit $ beginnen."));
            return;
          }
          // On success, m_name is deliberately not assigned here; the new name arrives through
          // OnValuesChanged.
          if (!BgJobs.RenameItem(pwin, this, value, false))
            return;
          // The flag is set on a thread-pool thread, so SetName returns before it is set.
          System.Threading.ThreadPool.QueueUserWorkItem( (o) =>
          {
            Connection.GetField(Id).NeedsUpdate = true;
          });
        }
        else
          m_name = value;
      }
    }

    public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
    {
      return Task.FromResult<IBaseItemCollection>(EmptyList);
    }

    public override bool HasChildren(ViewMode mode) { return false; }
    public override bool VisibleChild(ViewMode mode, BaseItem item) { return false; }

    protected override uint SortLevel
    {
      get { return 200; }
    }

    #endregion
  }
  /// <summary>
  /// Top node of the field tree, with the fixed id "$Felder" and an untranslated display name.
  /// </summary>
  internal class FieldRootItem : BaseItem
  {
    public FieldRootItem(SystemConnection conn)
      : base(conn, "$Felder") 
    {
      // Counts start at 1 so HasChildren reports true and the node can expand before anything is
      // loaded.
      NumChildren = 1;
      NumContainers = 1;
    }

    #region implement BaseItem

    public override string Name { get { return "Felder"; } }

    public override void SetName(MelnoTec.DMS.ClientPlugin.API.IParentWindow pwin, string value)
    {
    }

    public override System.Threading.Tasks.Task<IBaseItemCollection> GetChildItems(ViewMode mode)
    {
      return Connection.GetItems(this, new System.Type[] { typeof(FieldItem), typeof(FieldGroupItem) }, false);
    }

    public override bool HasChildren(ViewMode mode) 
    {
      return NumChildren + NumContainers != 0; 
    }
    public override bool VisibleChild(ViewMode mode, BaseItem item) { return true; }

    protected override uint SortLevel {
      get { return 0; }
    }

    #endregion
  }
}
