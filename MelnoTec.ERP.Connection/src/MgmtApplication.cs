/*
 * A property-bag model of a whole application. It holds identity and version, protection and
 * permission flags, export and import information, credential rules, script and configuration
 * strings, and translation settings. It also holds arrays of exported functions, scheduled
 * actions, counters, menu entries, virtual groups and permission groups. Every property is stored
 * through the base class's GetProperty/SetProperty, and Clone hands copying to the connection's
 * MapTo.
 */
using MelnoTec.Common.Base;
using MelnoTec.Mapping;
using MelnoTec.SME.SharedTypes;
using Remote.Linq.Expressions;
using System;
using System.Net.Http;
using System.Text.Json;

namespace MelnoTec.ERP.Connection
{
	public class MgmtApplication : BindableClass
	{
		public MgmtChangeState State { get { return GetProperty<MgmtChangeState>(); } set { SetProperty(value); } }
		public int Id { get { return GetProperty<int>(); } set { SetProperty(value); } }
		/// <summary>
		/// Id is an int while ApplicationId is a string. Other models refer to an application
		/// either way: MgmtTable.ApplicationId and MgmtInterface.ApplicationId are ints, while
		/// MgmtInterfaceMapping.ApplicationId is a string.
		/// </summary>
		public string ApplicationId { get { return GetProperty<string>(); } set { SetProperty(value); } }
		/// <summary>
		/// Nullable, so null can mark a missing timestamp.
		/// </summary>
		public DateTime? Timestamp { get { return GetProperty<DateTime?>(); } set { SetProperty(value); } }
		public int RootViewGroupId { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public string Name { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string RootDir { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string Copyright { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string Description { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string Changelog { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public int Version { get { return GetProperty<int>(); } set { SetProperty(value); } }
		/// <summary>
		/// IsProtected, PermissionDenied and DeleteDenied are independent flags; nothing in this
		/// class derives one from another or enforces them.
		/// </summary>
		public bool IsProtected { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public bool PermissionDenied { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public bool DeleteDenied { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public MgmtExportInformation ExportInformation { get { return GetProperty<MgmtExportInformation>(); } set { SetProperty(value); } }
		public MgmtImportInformation ImportInformation { get { return GetProperty<MgmtImportInformation>(); } set { SetProperty(value); } }

		public bool IsReadOnly { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public ERPCredRule[] CredRules { get { return GetProperty<ERPCredRule[]>(); } set { SetProperty(value); } }
		public string IconName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string ExtendedConfiguration { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string Script { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string ConfigurationTemplate { get { return GetProperty<string>(); } set { SetProperty(value); } }
		/// <summary>
		/// ConfigurationTemplate, Configuration, ConfigurationId, UserConfiguration,
		/// ExtendedConfiguration and Script are all kept as raw strings; any parsing happens
		/// outside this class.
		/// </summary>
		public string Configuration { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string ConfigurationId { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public bool HasError { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public bool StopInheritance { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public MgmtScriptAction[] ExportedFunctions { get { return GetProperty<MgmtScriptAction[]>(); } set { SetProperty(value); } }
		public MgmtScheduledAction[] ScheduledActions { get { return GetProperty<MgmtScheduledAction[]>(); } set { SetProperty(value); } }
		public MgmtCounter[] Counters { get { return GetProperty<MgmtCounter[]>(); } set { SetProperty(value); } }

		/// <summary>
		/// Typed by the interface IERPMenu, so the array may hold any implementation of it.
		/// </summary>
		public IERPMenu[] Menu { get { return GetProperty<IERPMenu[]>(); } set { SetProperty(value); } }

		public MgmtVirtualGroup[] VirtualGroups { get { return GetProperty<MgmtVirtualGroup[]>(); } set { SetProperty(value); } }
		public MgmtPermissionGroup[] PermissionGroups { get { return GetProperty<MgmtPermissionGroup[]>(); } set { SetProperty(value); } }

		public MgmtTranslationConfiguration TranslationConfiguration { get { return GetProperty<MgmtTranslationConfiguration>(); } set { SetProperty(value); } }

		public string UserConfiguration { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public MgmtApplication Clone(ERPConnection conn)
		{
			// Produces a new MgmtApplication by mapping this one through the connection. How
			// deeply the nested arrays and objects are copied follows that connection's mapping,
			// not this method.
			return conn.MapTo<MgmtApplication, MgmtApplication>(this);
		}
	}
}
