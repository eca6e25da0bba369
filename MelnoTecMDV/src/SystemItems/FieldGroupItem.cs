/*
 * A tree node for a group of fields that can be renamed and whose children are fields and nested
 * groups loaded from the connection. A rename from the user is checked with Helper.ValidFieldName,
 * then sent through BgJobs.RenameItem, and the local name changes only when both succeed.
 */
using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
  internal class FieldGroupItem : FileSystemEntryItem
  {
    public FieldGroupItem(SystemConnection conn, FileSystemEntry fi)
      : base(conn, fi) 
    {
      Type = tr._("Feldgruppe");
      IconName = "FolderQuery";
    }

    #region implement BaseItem

    public override string Name { get { return m_name; } }

    public override void SetName(MelnoTec.DMS.ClientPlugin.API.IParentWindow pwin, string value)
    {
      // The trimmed value is compared but the untrimmed value is stored, so " A" against a current
      // name "A" counts as no change.
      if (value.Trim() != m_name)
      {
        // With property changes ignored, validation and the server rename are skipped and only the
        // local name is set.
        if (!IgnorePropertyChanges)
        {
          if (!Helper.ValidFieldName(value))
          {
            Message.ErrorBox(pwin, tr._("Bitte nur alphanumerische ASCII-Zeichen, keine Leerzeichen und darf nicht mit $ beginnen."));
            return;
          }
          if (!BgJobs.RenameItem(pwin, this, value, false))
            return;
        }
        m_name = value;
      }
    }

    public override System.Threading.Tasks.Task<IBaseItemCollection> GetChildItems(ViewMode mode)
    {
      return Connection.GetItems(this, new System.Type[] { typeof(FieldItem), typeof(FieldGroupItem) }, false);
    }

    public override bool HasChildren(ViewMode mode) 
    {
      // True if the stored counts show either leaf fields or sub-containers; the children
      // themselves are not loaded.
      return NumChildren + NumContainers != 0; 
    }
    public override bool VisibleChild(ViewMode mode, BaseItem item) { return true; }

    protected override uint SortLevel
    {
      get { return 100u; }
    }

    #endregion
    
  }
}
