using System.Linq;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// ERP Table tree item.
    /// </summary>
    internal class ERPTableTreeItem : ERPTreeItem
    {
        private bool m_showWithApp;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="tab">The underlying application.</param>
        /// <param name="showWithApp">Show with application?</param>
        public ERPTableTreeItem(MgmtTableWrapperBase tab, bool showWithApp = false) : base (tab.ElementCache)
        {
            m_showWithApp = showWithApp;
            Table = tab;
            SetIcon();
        }

        /// <inheritdoc/>
        protected override void SetIcon()
		{
			IconName = "Table";
		}

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        public MgmtTableWrapperBase Table { get; private set; }

        /// <inheritdoc/>
        public override string DisplayName
		{
 		    get
 		    {
				if (m_showWithApp)
				{
					// Looks up the application on every read. If it is not found, the text ends in
					// "()".
					var app = ElementCache.GetMgmtApplications(new[] { Table.ApplicationId }).FirstOrDefault();

				    return $"{Table.DisplayName} ({app?.DisplayName})";
				}
				else
				{
					return Table.DisplayName;    
				}
  			}
		}
 
		/// <inheritdoc/>
		public override string InternalName
		{
            get => Table.TableName;
		}

		/// <inheritdoc/>
		public override int ID
		{
			// The ID is a hash of UniqueId, so two tables can collide and the value is not stable
			// across processes if UniqueId is a string.
			get => Table.UniqueId.GetHashCode();
		}

		/// <inheritdoc/>
		public override int Parent => Table.ApplicationId;

		/// <inheritdoc/>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
