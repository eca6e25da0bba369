using System;


namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The ERP tree item for interfaces.
    /// </summary>
    internal class ERPInterfaceTreeItem : ERPTreeItem
    {
        /// <summary>
        /// The element cache is taken from the wrapper; iface must not be null.
        /// </summary>
        public ERPInterfaceTreeItem(MgmtTableWrapperBase iface) : base(iface.ElementCache)
        {
            Interface = iface;
            // Called only after Interface is assigned.
            SetIcon();
        }

        protected override void SetIcon()
        {
            IconName = "Interfaces.svg";
        }

        public MgmtTableWrapperBase Interface { get; private set; }

        public override string DisplayName { get { return Interface.DisplayName; } }

        public override string InternalName
        {
            get
            {
                // remove the schema prefix part of the technical name,
                // because this gets added when referencing the schema name
                string result = Interface.TableName;
                if (result.StartsWith("COM_ERP_SCHEMA_"))
                {
                    result = result.Substring("COM_ERP_SCHEMA_".Length);
                }
                return result;
            }
        }

        /// <summary>
        /// Uses the hash of UniqueId, so two different interfaces can end up with the same ID.
        /// </summary>
        public override int ID { get { return Interface.UniqueId.GetHashCode(); } }

        /// <summary>
        /// The parent is the application the interface belongs to.
        /// </summary>
        public override int Parent { get { return Interface.ApplicationId; } }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
