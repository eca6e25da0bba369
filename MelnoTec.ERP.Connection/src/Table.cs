/*
 * Property-bag models hold a table's management metadata. MgmtTable groups columns, scan profiles,
 * import and export configurations, credential rules, post-operation scripts and interface
 * mappings. MgmtInterfaceMapping ties an interface to a table, field and view group through
 * per-field MgmtInterfaceFieldMapping entries. MgmtImportConfiguration and MgmtExportConfiguration
 * describe import and export setups, and MgmtTableColumnWithTable pairs a column with its table's
 * name and id. Every property reads and writes through the base class's GetProperty/SetProperty.
 * Several types offer Clone, which delegates to the connection's MapTo, and
 * MgmtImportConfiguration.Update copies a chosen subset of settings from another instance in
 * place.
 */
using MelnoTec.Common.Base;
using MelnoTec.Mapping;
using System;
using System.Linq;
using System.Text.Json;
using MelnoTec.SME.SharedTypes;
using Remote.Linq.Expressions;
using Newtonsoft.Json.Linq;
using System.Text.Json.Nodes;


namespace MelnoTec.ERP.Connection
{
	/// <summary>
	/// Lets a column travel together with the name and id of its table, as
	/// MgmtInterface.ReferencingColumn uses it.
	/// </summary>
	public class MgmtTableColumnWithTable : BindableClass
	{
		public MgmtTableColumn Column { get { return GetProperty<MgmtTableColumn>(); } set { SetProperty(value); } }
		public string TableName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public int TableId { get { return GetProperty<int>(); } set { SetProperty(value); } }
	}

	public class MgmtTable : BindableClass
	{
		public MgmtChangeState State { get { return GetProperty<MgmtChangeState>(); } set { SetProperty(value); } }
		public int Id { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public DateTime? Timestamp { get { return GetProperty<DateTime?>(); } set { SetProperty(value); } }
		/// <summary>
		/// An int application id, matching MgmtInterface.ApplicationId but not the string
		/// ApplicationId of MgmtInterfaceMapping.
		/// </summary>
		public int ApplicationId { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public string TableName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public bool IsReadOnly { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public int ImportDataRef { get { return GetProperty<int>(); } set { SetProperty(value); } }

		public MgmtTableColumn[] TableColumns { get { return GetProperty<MgmtTableColumn[]>(); } set { SetProperty(value); } }

		/// <summary>
		/// Import information is kept as a JSON string; this class does not parse it.
		/// </summary>
		public string ImportInformationJson { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public MgmtScanProfile[] ScanProfiles { get { return GetProperty<MgmtScanProfile[]>(); } set { SetProperty(value); } }

		public MgmtImportConfiguration[] ImportConfigurations { get { return GetProperty<MgmtImportConfiguration[]>(); } set { SetProperty(value); } }
		public MgmtExportConfiguration[] ExportConfigurations { get { return GetProperty<MgmtExportConfiguration[]>(); } set { SetProperty(value); } }

		public ERPCredRule[] CredRules { get { return GetProperty<ERPCredRule[]>(); } set { SetProperty(value); } }
		public bool StopInheritance { get { return GetProperty<bool>(); } set { SetProperty(value); } }


		public MgmtTable Clone(ERPConnection conn)
		{
			// Returns a new MgmtTable mapped from this one through the connection. The nested
			// arrays (columns, configurations, mappings) are handled by that mapping, not here.
			return conn.MapTo<MgmtTable, MgmtTable>(this);
		}

		public string ExtendedConfiguration { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public MgmtScriptAction[] PostOperations { get { return GetProperty<MgmtScriptAction[]>(); } set { SetProperty(value); } }

		/// <summary>
		/// Each entry is a full MgmtInterfaceMapping that names the application, interface, table,
		/// field and view group it applies to.
		/// </summary>
		public MgmtInterfaceMapping[] InterfaceMapping { get { return GetProperty<MgmtInterfaceMapping[]>(); } set { SetProperty(value); } }

		public bool HasError { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public bool StaticTable { get { return GetProperty<bool>(); } set { SetProperty(value); } }
	}

	public class MgmtInterfaceMapping : BindableClass
	{
		public string ApplicationId { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string InterfaceName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string TableName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string FieldName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string ViewGroupName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		/// <summary>
		/// Unlike the nullable timestamps of the other models, this one is a non-nullable DateTime,
		/// so it always holds some value.
		/// </summary>
		public DateTime Timestamp { get { return GetProperty<DateTime>(); } set { SetProperty(value); } }
		public MgmtInterfaceFieldMapping[] FieldMapping { get { return GetProperty<MgmtInterfaceFieldMapping[]>(); } set { SetProperty(value); } }

		public MgmtInterfaceMapping Clone(ERPConnection conn)
		{
			return conn.MapTo<MgmtInterfaceMapping, MgmtInterfaceMapping>(this);
		}
	}

	public class MgmtInterfaceFieldMapping : BindableClass
	{
		/// <summary>
		/// InterfaceFieldName names the interface field and Mapping holds the mapping text. Type
		/// classifies the entry with the same enum as MgmtInterfaceField.MappingType.
		/// </summary>
		public string InterfaceFieldName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string Mapping { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public MgmtInterfaceFieldMappingType Type { get { return GetProperty<MgmtInterfaceFieldMappingType>(); } set { SetProperty(value); } }

		public MgmtInterfaceFieldMapping Clone(ERPConnection conn)
		{
			return conn.MapTo<MgmtInterfaceFieldMapping, MgmtInterfaceFieldMapping>(this);
		}
	}

	public class MgmtImportField : BindableClass
	{
		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string InternalName { get { return GetProperty<string>(); } set { SetProperty(value); } }
	}

	public class MgmtImportConfiguration : BindableClass
	{
		public string ImportType { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string InternalName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public string ImportName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		/// <summary>
		/// The expression is stored as a string; nothing here evaluates it.
		/// </summary>
		public string IsActiveExpression { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DisplayNameConfig { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string ImportConfigJson { get { return GetProperty<string>(); } set { SetProperty(value); } }

		/// <summary>
		/// FileKeyField/FileKeyExpression and DBKeyField/DBKeyExpression form two key pairs, each
		/// with its own conflict type below (FileConflictType and DBConflictType).
		/// </summary>
		public string FileKeyField { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string FileKeyExpression { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public string DBKeyField { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DBKeyExpression { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public MgmtImportFileConflictType FileConflictType { get { return GetProperty<MgmtImportFileConflictType>(); } set { SetProperty(value); } }
		public MgmtImportDBConflictType DBConflictType { get { return GetProperty<MgmtImportDBConflictType>(); } set { SetProperty(value); } }

		public FieldImportConfiguration[] FieldConfig { get { return GetProperty<FieldImportConfiguration[]>(); } set { SetProperty(value); } }
		public MgmtImportField[] ImportFields { get { return GetProperty<MgmtImportField[]>(); } set { SetProperty(value); } }

		public string IconName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public bool IsReadOnly { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public MgmtImportConfiguration Clone(ERPConnection conn)
		{
			return conn.MapTo<MgmtImportConfiguration, MgmtImportConfiguration>(this);
		}

		/// <summary>
		/// Overwrites this instance's settings with those of other, in place. ImportType,
		/// InternalName, ImportName and IsReadOnly are not copied, so the target keeps its own
		/// values for these.
		/// </summary>
		public void Update(MgmtImportConfiguration other)
		{
			// The assignments run one by one through SetProperty; a null other throws on this
			// first line, before anything has changed.
			DBConflictType = other.DBConflictType;
			DBKeyExpression = other.DBKeyExpression;
			DBKeyField = other.DBKeyField;
			DisplayName = other.DisplayName;
			DisplayNameConfig = other.DisplayNameConfig;
			FileConflictType = other.FileConflictType;
			// ImportFields takes the same array reference as other, so a later change to an
			// element shows through both instances.
			ImportFields = other.ImportFields;
			FileKeyExpression = other.FileKeyExpression;
			FileKeyField = other.FileKeyField;
			ImportConfigJson = other.ImportConfigJson;
			// FieldConfig gets a new array from LINQ ToArray, so later replacing entries in
			// other's array does not affect this one. If other.FieldConfig is null, ToArray throws
			// ArgumentNullException after the earlier properties were already copied, which leaves
			// a partial update.
			FieldConfig = other.FieldConfig.ToArray();
			IconName = other.IconName;
			IsActiveExpression = other.IsActiveExpression;
		}
	}

	/// <summary>
	/// Unlike the other configuration models here, this one has no Clone or Update, so a caller
	/// must build any copy itself.
	/// </summary>
	public class MgmtExportConfiguration : BindableClass
	{
		public string InternalName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string ExportTypeId { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public int Version { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public bool MultiExport { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		/// <summary>
		/// Extra export settings are held as a JSON string under this name; this class does not
		/// parse it.
		/// </summary>
		public string AdditioanlConfigJson { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public MgmtExportField[] Fields { get { return GetProperty<MgmtExportField[]>(); } set { SetProperty(value); } }

		public string RootDisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		/// <summary>
		/// HasConfig and IsActive are plain flags. IsActive is not computed from IsActiveExpression
		/// here, so the two can disagree unless the caller keeps them in step.
		/// </summary>
		public bool HasConfig { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public bool IsActive { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public string IsActiveExpression { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public string IconName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public bool IsReadOnly { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public MgmtExportTable[] Tables { get { return GetProperty<MgmtExportTable[]>(); } set { SetProperty(value); } }
		/// <summary>
		/// ConfigurationVersion is a separate value from Version; this class does not link the two.
		/// </summary>
		public int ConfigurationVersion { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public string PostOperation { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DataProcessingFunction { get { return GetProperty<string>(); } set { SetProperty(value); } }
	}
}
