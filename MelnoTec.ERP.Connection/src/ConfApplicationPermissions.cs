/*
 * Holds an application's permission configuration as bindable data. Every property reads and
 * writes through BindableClass's GetProperty/SetProperty pair rather than a field. The permissions
 * are held as arrays of permission groups and virtual groups, plus a CredDescriptionObject tree.
 * Clone passes the whole object to the connection's MapTo with the same source and target type, so
 * that mapping decides what the copy contains.
 */
using MelnoTec.Common.Dynamic;

namespace MelnoTec.ERP.Connection
{
    public class ConfApplicationPermissions : BindableClass
	{
        public int ApplicationId { get { return GetProperty<int>(); } set { SetProperty(value); } }
        public string ConfigurationId { get { return GetProperty<string>(); } set { SetProperty(value); } }
        public ConfPermissionGroup[] PermissionGroups { get { return GetProperty<ConfPermissionGroup[]>(); } set { SetProperty(value); } }
		public ConfVirtualGroup[] VirtualGroups { get { return GetProperty<ConfVirtualGroup[]>(); } set { SetProperty(value); } }
        public CredDescriptionObject RootItem { get { return GetProperty<CredDescriptionObject>(); } set { SetProperty(value); } }

		/// <summary>
		/// Needs a connection because the copy is produced by that connection's mapper.
		/// </summary>
		public ConfApplicationPermissions Clone(ERPConnection conn)
		{
			return conn.MapTo<ConfApplicationPermissions, ConfApplicationPermissions>(this);
		}
	}

	public class CredDescriptionObject : BindableClass
	{
		public int Id { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		/// <summary>
		/// Each node lists children of its own type, so the description can nest to any depth, with
		/// RootItem above as the top node.
		/// </summary>
		public CredDescriptionObject[] SubItems { get { return GetProperty<CredDescriptionObject[]>(); } set { SetProperty(value); } }
		public bool WithInheritance { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public bool InheritRules { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public ERPCredRule[] CredRules { get { return GetProperty<ERPCredRule[]>(); } set { SetProperty(value); } }
		public System.DateTime? Timestamp { get { return GetProperty<System.DateTime?>(); } set { SetProperty(value); } }
	}
}
