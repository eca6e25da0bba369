/*
 * Defines tree item data identified by display name, internal name and icon name, plus a tree item
 * that displays such data.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public abstract class TreeItemData
	{
		protected TreeItemData()
		{
		}

		public virtual string DisplayName { get; set; }
		public virtual string InternalName { get; set; }
		public virtual string IconName { get; set; }

		/// <summary>
		/// Joins the three names with a separator so that items equal under Equals, which compares
		/// all three names ordinally, always get the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return (DisplayName + w.bcm(-643521599) + InternalName + w.bcm(-643521599) + IconName).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			TreeItemData item = obj as TreeItemData;
			if (item == null) {
				return false;
			}
			if (!string.Equals(this.DisplayName, item.DisplayName)
				|| !string.Equals(this.InternalName, item.InternalName)
				|| !string.Equals(this.IconName, item.IconName)) {
				return false;
			}
			return true;
		}
	}

	internal class TreeItemDataItem : ERPTreeItem
	{
		public TreeItemDataItem(TreeItemData data, MgmtCache ec)
			: base(ec)
		{
			this.Data = data;
			// SetIcon reads Data, so it runs after Data is assigned.
			this.SetIcon();
		}

		public TreeItemData Data { get; }

		/// <summary>
		/// With no data, the item falls back to UndefinedName, an empty internal name and
		/// DefaultIcon; Parent and ID are always 0.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return this.Data?.DisplayName ?? this.UndefinedName;
			}
		}

		public override string InternalName
		{
			get
			{
				return this.Data?.InternalName ?? string.Empty;
			}
		}

		public override int Parent => 0;

		public override int ID => 0;

		protected override void SetIcon()
		{
			this.IconName = Data?.IconName ?? this.DefaultIcon;
		}
	}
}
