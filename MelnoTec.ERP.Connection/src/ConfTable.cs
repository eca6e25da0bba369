/*
 * Describes a table and its columns as bindable data. Every property goes through BindableClass's
 * GetProperty/SetProperty, and a ConfTable holds its columns in the TableColumns array.
 */
using MelnoTec.Common.Dynamic;

namespace MelnoTec.ERP.Connection
{
    public class ConfTable : BindableClass
    {
        public int Id {get {return GetProperty<int>();} set {SetProperty(value);}}
        public string TableName {get {return GetProperty<string>();} set {SetProperty(value);}}
        public string DisplayName {get {return GetProperty<string>();} set {SetProperty(value);}}
        public bool IsInterface {get {return GetProperty<bool>();} set {SetProperty(value);}}
        public bool StaticTable {get {return GetProperty<bool>();} set {SetProperty(value);}}
        public ConfTableColumn[] TableColumns {get {return GetProperty<ConfTableColumn[]>();} set {SetProperty(value);}}
    }

	public class ConfTableColumn : BindableClass
	{
		public int Id {get {return GetProperty<int>();} set {SetProperty(value);}}
		public string ColumnName {get {return GetProperty<string>();} set {SetProperty(value);}}
		public string DisplayName {get {return GetProperty<string>();} set {SetProperty(value);}}
		/// <summary>
		/// Type and StorageType are two separate enum settings on each column, set independently of
		/// each other.
		/// </summary>
		public ERPDataType Type {get {return GetProperty<ERPDataType>();} set {SetProperty(value);}}
		public ERPStorageType StorageType {get {return GetProperty<ERPStorageType>();} set {SetProperty(value);}}
		public bool IsSystemColumn {get {return GetProperty<bool>();} set {SetProperty(value);}}
		/// <summary>
		/// Nullable, so a column can carry no table id at all, which stays distinct from id 0.
		/// </summary>
		public int? ReferencedTable {get {return GetProperty<int?>();} set {SetProperty(value);}}
		public string ReferenceName {get {return GetProperty<string>();} set {SetProperty(value);}}
	}
}
