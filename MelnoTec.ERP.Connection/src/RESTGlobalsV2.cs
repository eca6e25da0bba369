/*
 * Bindable data holders for server-side configuration: per-application configuration text,
 * permission groups with their rules, applications with tables, and a tree of view groups. Every
 * property reads and writes the base class store under a key equal to its own name. Only the
 * permission types offer Clone, which copies through the connection's MapTo mapper.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection.ServerV2;
using System;

namespace MelnoTec.ERP.Connection
{
	/// <summary>
	/// Configuration text and template tied to an application through ApplicationId. Timestamp is
	/// nullable and stays null until it is assigned.
	/// </summary>
	public class ConfApplicationConfiguration : BindableClass
	{
		public int ApplicationId { get => GetProperty<int>("ApplicationId"); set => SetProperty(value, "ApplicationId"); }

		public string Configuration { get => GetProperty<string>("Configuration"); set => SetProperty(value, "Configuration"); }

		public string Template { get => GetProperty<string>("Template"); set => SetProperty(value, "Template"); }

		public string ConfigurationId { get => GetProperty<string>("ConfigurationId"); set => SetProperty(value, "ConfigurationId"); }

		public DateTime? Timestamp { get => GetProperty<DateTime?>("Timestamp"); set => SetProperty(value, "Timestamp"); }
	}
	/// <summary>
	/// One permission entry with a deny flag and an optional condition string, kept as given.
	/// </summary>
	public class ConfPermissionRule : BindableClass
	{
		public string Permission { get => GetProperty<string>("Permission"); set => SetProperty(value, "Permission"); }

		public bool Deny { get => GetProperty<bool>("Deny"); set => SetProperty(value, "Deny"); }

		public string Condition { get => GetProperty<string>("Condition"); set => SetProperty(value, "Condition"); }

		/// <summary>
		/// The copy is made by the connection's mapper, so a connection instance is required.
		/// </summary>
		public ConfPermissionRule Clone(ERPConnection conn) { return conn.MapTo<ConfPermissionRule, ConfPermissionRule>(this); } 
	}
	/// <summary>
	/// Bundles rules, an optional table with selected columns, credential objects, and a change
	/// state for a single permission group.
	/// </summary>
	public class ConfPermissionGroup : BindableClass
	{
		public int Id { get => GetProperty<int>("Id"); set => SetProperty(value, "Id"); }

		public string Name { get => GetProperty<string>("Name"); set => SetProperty(value, "Name"); }

		public string DisplayName { get => GetProperty<string>("DisplayName"); set => SetProperty(value, "DisplayName"); }

		public string Description { get => GetProperty<string>("Description"); set => SetProperty(value, "Description"); }

		/// <summary>
		/// Holds the group's rules as an array property in the base store. A group can have zero
		/// rules or a null array.
		/// </summary>
		public ConfPermissionRule[] Rules { get => GetProperty<ConfPermissionRule[]>("Rules"); set => SetProperty(value, "Rules"); }

		public ConfTable Table { get => GetProperty<ConfTable>("Table"); set => SetProperty(value, "Table"); }

		public ConfTableColumn[] TableColumns { get => GetProperty<ConfTableColumn[]>("TableColumns"); set => SetProperty(value, "TableColumns"); }

		public ERPCredObject[] Objects { get => GetProperty<ERPCredObject[]>("Objects"); set => SetProperty(value, "Objects"); }

		public bool ManagementGroup { get => GetProperty<bool>("ManagementGroup"); set => SetProperty(value, "ManagementGroup"); }

		public bool Disabled { get => GetProperty<bool>("Disabled"); set => SetProperty(value, "Disabled"); }

		/// <summary>
		/// Records the group's ConfChangeState. Clone copies the state along with the other values
		/// through the mapper.
		/// </summary>
		public ConfChangeState State { get => GetProperty<ConfChangeState>("State"); set => SetProperty(value, "State"); }

		/// <summary>
		/// Copies through MapTo like ConfPermissionRule.Clone; how deep the copy goes depends on
		/// that mapping.
		/// </summary>
		public ConfPermissionGroup Clone(ERPConnection conn) { return conn.MapTo<ConfPermissionGroup, ConfPermissionGroup>(this); } 
	}
	/// <summary>
	/// Application metadata with its tables and the root of its view-group tree. Unlike the
	/// permission types, this class has no Clone.
	/// </summary>
	public class ConfApplication : BindableClass
	{
		public int Id { get => GetProperty<int>("Id"); set => SetProperty(value, "Id"); }

		public string ConfigurationId { get => GetProperty<string>("ConfigurationId"); set => SetProperty(value, "ConfigurationId"); }

		public string Name { get => GetProperty<string>("Name"); set => SetProperty(value, "Name"); }

		public string DisplayName { get => GetProperty<string>("DisplayName"); set => SetProperty(value, "DisplayName"); }

		public string Configuration { get => GetProperty<string>("Configuration"); set => SetProperty(value, "Configuration"); }

		public bool PermissionDenied { get => GetProperty<bool>("PermissionDenied"); set => SetProperty(value, "PermissionDenied"); }

		public bool DeleteDenied { get => GetProperty<bool>("DeleteDenied"); set => SetProperty(value, "DeleteDenied"); }

		public bool ExtendedServiceUnlocked { get => GetProperty<bool>("ExtendedServiceUnlocked"); set => SetProperty(value, "ExtendedServiceUnlocked"); }

		public ConfTable[] Tables { get => GetProperty<ConfTable[]>("Tables"); set => SetProperty(value, "Tables"); }

		public ConfViewGroup RootViewGroup { get => GetProperty<ConfViewGroup>("RootViewGroup"); set => SetProperty(value, "RootViewGroup"); }
	}
	/// <summary>
	/// Tree node: Childs holds the child groups, recursively. ViewId is nullable, so a node can
	/// exist without a view id.
	/// </summary>
	public class ConfViewGroup : BindableClass
	{
		public int Id { get => GetProperty<int>("Id"); set => SetProperty(value, "Id"); }

		public string Name { get => GetProperty<string>("Name"); set => SetProperty(value, "Name"); }

		public string IconName { get => GetProperty<string>("IconName"); set => SetProperty(value, "IconName"); }

		public int? ViewId { get => GetProperty<int?>("ViewId"); set => SetProperty(value, "ViewId"); }

		public ConfViewGroup[] Childs { get => GetProperty<ConfViewGroup[]>("Childs"); set => SetProperty(value, "Childs"); }
	}
}
