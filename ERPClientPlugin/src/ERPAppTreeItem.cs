using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class ERPAppTreeItem : ERPTreeItem
	{
        private int m_parent;

		/// <summary>
		/// Table is null for the application node itself; parent defaults to zero.
		/// </summary>
		public ERPAppTreeItem(MgmtApplication app, MgmtCache elementCache, MgmtTableWrapperBase table = null, int parent = 0) : base(elementCache)
		{
			this.Application = app;
			this.Table = table;
            m_parent = parent;
			SetIcon();
		}

		protected override void SetIcon()
		{
			// An empty icon name on the application falls back to the default icon.
			if (!string.IsNullOrEmpty(Application.IconName))
            {
                this.IconName = Application.IconName;
                return;
            }
            IconName = DefaultIcon;
		}

		/// <summary>
		/// Gets the application of this node
		/// </summary>
		public MgmtApplication Application { get; private set; }

		/// <summary>
		/// Gets the table of this node (may be null for the application node)
		/// </summary>
		public MgmtTableWrapperBase Table { get; private set; }

		public override string DisplayName
		{
			get { return this.Application.DisplayName; }
		}

		public override string InternalName
		{
			get { return this.Application.Name; }
		}

		/// <summary>
		/// The node id is the application id, so nodes for different tables of one application
		/// share it.
		/// </summary>
		public override int ID
		{
			get { return this.Application.Id; }
		}

		public override int Parent
		{
			// Only the value given to the constructor, zero by default.
			get { return m_parent; }
		}
	}
}
