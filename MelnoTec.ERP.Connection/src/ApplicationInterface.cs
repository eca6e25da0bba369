/*
 * Plain property-bag models describe an application interface. MgmtInterface holds the interface's
 * identity and type, optional links to a mapping table, column and view group, its field list, the
 * column that references it and its mapping. MgmtInterfaceField describes each field's data type,
 * storage type and mapping. Every property reads and writes through the base class's
 * GetProperty/SetProperty rather than a backing field, and both models offer Clone, which hands
 * copying to the connection's MapTo. CheckImportResult carries a version, an import-allowed flag,
 * a message, an optional application id and a root-directory flag.
 */
using MelnoTec.Common.Base;
using MelnoTec.Mapping;
using MelnoTec.SME.SharedTypes;
using Remote.Linq.Expressions;
using System;
using System.Text.Json;

namespace MelnoTec.ERP.Connection
{
	public class MgmtInterface : BindableClass
	{
		/// <summary>
		/// This is an int, whereas MgmtInterfaceMapping.ApplicationId is a string, so matching the
		/// two needs a conversion.
		/// </summary>
		public int ApplicationId { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public MgmtChangeState State { get { return GetProperty<MgmtChangeState>(); } set { SetProperty(value); } }
		public int Id { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public string Name { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public MgmtInterfaceType Type { get { return GetProperty<MgmtInterfaceType>(); } set { SetProperty(value); } }

		public bool IsReadOnly { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		/// <summary>
		/// The three mapping ids are nullable, so null (no link) stays distinct from an id of 0.
		/// </summary>
		public int? MappingTableId { get { return GetProperty<int?>(); } set { SetProperty(value); } }
		public int? MappingTableColumnId { get { return GetProperty<int?>(); } set { SetProperty(value); } }
		public int? MappingViewGroupId { get { return GetProperty<int?>(); } set { SetProperty(value); } }

		public bool Mandatory { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public string ExtendedConfiguration { get { return GetProperty<string>(); } set { SetProperty(value); } }

		/// <summary>
		/// Fields, ReferencingColumn and InterfaceMapping are object references; whether Clone
		/// duplicates them or shares them depends on the mapping that MapTo applies.
		/// </summary>
		public MgmtInterfaceField[] Fields { get { return GetProperty<MgmtInterfaceField[]>(); } set { SetProperty(value); } }

		public MgmtTableColumnWithTable ReferencingColumn { get { return GetProperty<MgmtTableColumnWithTable>(); } set { SetProperty(value); } }

		public MgmtInterface Clone(ERPConnection conn)
		{
			// Maps this instance onto a new MgmtInterface through the given connection. The
			// result's content follows that connection's mapping configuration, not a
			// member-by-member copy written here.
			return conn.MapTo<MgmtInterface, MgmtInterface>(this);
		}

		public bool HasError { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public DateTime? Timestamp { get { return GetProperty<DateTime?>(); } set { SetProperty(value); } }
		public MgmtInterfaceMapping InterfaceMapping { get { return GetProperty<MgmtInterfaceMapping>(); } set { SetProperty(value); } }
	}

	public class MgmtInterfaceField : BindableClass
	{
		public int Id { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public string FieldName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string DisplayName { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public string Description { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public bool Mandatory { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public bool IsReadOnly { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public ERPDataType Type { get { return GetProperty<ERPDataType>(); } set { SetProperty(value); } }
		public ERPStorageType StorageType { get { return GetProperty<ERPStorageType>(); } set { SetProperty(value); } }
		public MgmtInterfaceFieldMappingType MappingType { get { return GetProperty<MgmtInterfaceFieldMappingType>(); } set { SetProperty(value); } }
		public string Mapping { get { return GetProperty<string>(); } set { SetProperty(value); } }
		public MgmtChangeState State { get { return GetProperty<MgmtChangeState>(); } set { SetProperty(value); } }

		public string ExtendedConfiguration { get { return GetProperty<string>(); } set { SetProperty(value); } }

		public bool IsSystemField { get { return GetProperty<bool>(); } set { SetProperty(value); } }

		public MgmtInterfaceField Clone(ERPConnection conn)
		{
			// Follows the same pattern as MgmtInterface.Clone, mapping a field onto a new
			// MgmtInterfaceField through the connection.
			return conn.MapTo<MgmtInterfaceField, MgmtInterfaceField>(this);
		}
	}

	public class CheckImportResult : BindableClass
	{
		public int Version { get { return GetProperty<int>(); } set { SetProperty(value); } }
		public bool CanImport { get { return GetProperty<bool>(); } set { SetProperty(value); } }
		public string Message { get { return GetProperty<string>(); } set { SetProperty(value); } }
		/// <summary>
		/// Nullable, so a result can carry no application id at all, distinct from id 0.
		/// </summary>
		public int? ApplicationId { get { return GetProperty<int?>(); } set { SetProperty(value); } }

		public bool NeedsRootDir { get { return GetProperty<bool>(); } set { SetProperty(value); } }
	}
}
