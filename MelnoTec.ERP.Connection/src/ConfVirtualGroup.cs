/*
 * Models a virtual group and its members as bindable data. Both the group and each member carry
 * their own ConfChangeState and ExtendedConfiguration string. Each class offers Clone, which
 * passes the instance to the connection's MapTo with the same source and target type, so a member
 * can be copied on its own as well as inside the group's Members array.
 */
using MelnoTec.Common.Dynamic;

namespace MelnoTec.ERP.Connection
{
	public class ConfVirtualGroup : BindableClass
	{
		public int Id { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public ConfChangeState State { get { return GetProperty<ConfChangeState>(); } set { SetProperty(value); } }
		public string Name { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string Description { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string ExtendedConfiguration { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public ConfVirtualGroupMember[] Members { get { return GetProperty<ConfVirtualGroupMember[]>(); } set { SetProperty(value); } }

		public ConfVirtualGroup Clone(ERPConnection conn)
		{
			return conn.MapTo<ConfVirtualGroup, ConfVirtualGroup>(this);
		}
	}

	public class ConfVirtualGroupMember : BindableClass
	{
		public int Id { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public ConfChangeState State { get { return GetProperty<ConfChangeState>(); } set { SetProperty(value); } }
		/// <summary>
		/// The member holds an ERPCredObject itself rather than just an id.
		/// </summary>
		public ERPCredObject Object { get { return GetProperty<ERPCredObject>(); } set { SetProperty(value); } }
		public string ExtendedConfiguration { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public ConfVirtualGroupMember Clone(ERPConnection conn)
		{
			return conn.MapTo<ConfVirtualGroupMember, ConfVirtualGroupMember>(this);
		}
	}
}
