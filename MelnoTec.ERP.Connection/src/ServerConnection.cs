/*
 * Defines the data objects carried over an ERP connection: export fields and tables, import field
 * mappings, table columns, export and import package history, dialogs with their fields and
 * actions, and view groups. Every class derives from BindableClass and keeps each property value
 * through GetProperty and SetProperty rather than in fields of its own. The classes nest one
 * another through arrays and single references, so a dialog can hold its table, its fields, each
 * field's column and view, and its actions as one tree. No Clone method copies anything itself.
 * Each passes the instance to ERPConnection.MapTo with its own type as both source and target, so
 * cloning needs a connection at hand.
 */
using System;
using System.Linq;
using MelnoTec.Common.Base;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Describes one field an export can fill, with flags for which kinds of source it accepts.
    /// SubFields lets the type nest inside itself, but nothing here ties IsGroup to SubFields being
    /// filled.
    /// </summary>
    public class MgmtExportField : BindableClass
    {
        /// <summary>
        /// The getter and setter pass no name or key, so which stored value each reaches is
        /// resolved inside BindableClass; every property in the file follows this pattern.
        /// </summary>
        public string Name { get => GetProperty<string>(); set => SetProperty(value); }
        public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }
        public string TableColumnName { get => GetProperty<string>(); set => SetProperty(value); }
        public string Expression { get => GetProperty<string>(); set => SetProperty(value); }
        public string DMSField { get => GetProperty<string>(); set => SetProperty(value); }
        public string DMSSubField { get => GetProperty<string>(); set => SetProperty(value); }
        public bool CanBeExpression { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool CanBeRef { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsDynamicField { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool CanBeSystemField { get => GetProperty<bool>(); set => SetProperty(value); }
        /// <summary>
        /// This is nullable, unlike MgmtTableColumn.Type, so null stays distinct from every
        /// ERPDataType value, including the enum's first one.
        /// </summary>
        public ERPDataType? DataType{ get => GetProperty<ERPDataType?>(); set => SetProperty(value); }
        public bool Optional { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool ShowInDialog { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsGroup { get => GetProperty<bool>(); set => SetProperty(value); }
        /// <summary>
        /// This may be null or empty. Readers must check before walking it, because nothing in this
        /// class fills it.
        /// </summary>
        public MgmtExportField[] SubFields { get => GetProperty<MgmtExportField[]>(); set => SetProperty(value); }

        /// <summary>
        /// Returns whatever conn.MapTo builds from this field when mapped onto its own type.
        /// Whether SubFields end up copied or shared is decided by MapTo, not here.
        /// </summary>
        public MgmtExportField Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtExportField, MgmtExportField>(this);
        }
    }

    /// <summary>
    /// Pairs a FieldName and DisplayName with the export fields listed under them, using the same
    /// MgmtExportField type that nests through SubFields.
    /// </summary>
    public class MgmtExportTable : BindableClass
    {
        public string FieldName { get => GetProperty<string>(); set => SetProperty(value); }
        public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }
        public MgmtExportField[] Fields { get => GetProperty<MgmtExportField[]>(); set => SetProperty(value); }

        /// <summary>
        /// Clones through the connection's mapper, as the other Clone methods do; how deeply the
        /// Fields array is copied depends on MapTo.
        /// </summary>
        public MgmtExportTable Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtExportTable, MgmtExportTable>(this);
        }
    }

    /// <summary>
    /// Holds one import mapping as three plain strings. Nothing here checks that any of them is set
    /// or that they agree with each other.
    /// </summary>
    public class FieldImportConfiguration : BindableClass
    {
        public string TableField { get => GetProperty<string>(); set => SetProperty(value); }
        public string FieldName { get => GetProperty<string>(); set => SetProperty(value); }
        public string Expression { get => GetProperty<string>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Describes a table column with its change State, data and storage types, an optional
    /// reference to another table or interface, and nested configuration and DMS permission arrays.
    /// </summary>
    public class MgmtTableColumn : BindableClass
    {
        public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }
        public int Id { get => GetProperty<int>(); set => SetProperty(value); }
        /// <summary>
        /// ReferencedTableId and ReferencedInterfaceId are independent nullable ids, and nothing
        /// here stops both or neither from being set. The referenced names and display names below
        /// are separate strings that are not kept in step with these ids.
        /// </summary>
        public int? ReferencedTableId { get => GetProperty<int?>(); set => SetProperty(value); }
        public int? ReferencedInterfaceId { get => GetProperty<int?>(); set => SetProperty(value); }
        public string ReferencedTableName { get => GetProperty<string>(); set => SetProperty(value); }
        public string ReferencedTableDisplayName { get => GetProperty<string>(); set => SetProperty(value); }
        public string ReferencedColumnName { get => GetProperty<string>(); set => SetProperty(value); }
        public string Description { get => GetProperty<string>(); set => SetProperty(value); }
        public string ReferencedColumnDisplayName { get => GetProperty<string>(); set => SetProperty(value); }
        public string ColumnName { get => GetProperty<string>(); set => SetProperty(value); }
        public bool IsSystemField { get => GetProperty<bool>(); set => SetProperty(value); }
        public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }
        /// <summary>
        /// This is non-nullable, unlike MgmtExportField.DataType, so a column always carries some
        /// ERPDataType value even when none was set explicitly.
        /// </summary>
        public ERPDataType Type { get => GetProperty<ERPDataType>(); set => SetProperty(value); }
        public ERPStorageType StorageType { get => GetProperty<ERPStorageType>(); set => SetProperty(value); }
        public string ReferenceName { get => GetProperty<string>(); set => SetProperty(value); }
        /// <summary>
        /// Each entry is a Key/Value pair, and nothing here prevents two entries from sharing the
        /// same Key, so lookups must decide which entry wins.
        /// </summary>
        public MgmtTableColumnConfiguration[] Configuration { get => GetProperty<MgmtTableColumnConfiguration[]>(); set => SetProperty(value); }
        public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }
        public MgmtColumnExpressionError ExpressionError { get => GetProperty<MgmtColumnExpressionError>(); set => SetProperty(value); }
        public bool Archivable { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsTranslateable { get => GetProperty<bool>(); set => SetProperty(value); }
        public MgmtDMSPermissionConfig[] DMSPermissions { get => GetProperty<MgmtDMSPermissionConfig[]>(); set => SetProperty(value); }

        /// <summary>
        /// Returns the mapper's copy of this column. The nested Configuration and DMSPermissions
        /// arrays are handled by MapTo.
        /// </summary>
        public MgmtTableColumn Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtTableColumn, MgmtTableColumn>(this);
        }
    }

    /// <summary>
    /// Value stays a string whatever ConfigType says, so any conversion to the type that ConfigType
    /// names happens in the code that reads it.
    /// </summary>
    public class MgmtTableColumnConfiguration : BindableClass
    {
        public string Key { get => GetProperty<string>(); set => SetProperty(value); }
        public string Value { get => GetProperty<string>(); set => SetProperty(value); }
        public ERPConfigType ConfigType { get => GetProperty<ERPConfigType>(); set => SetProperty(value); }
        public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Summarises the export state of a package, with flags for lock, change and data inclusion
    /// plus a list of history entries. ExportID is a string here, just as it is on
    /// MgmtImportInformation and MgmtExportDependency.
    /// </summary>
    public class MgmtExportInformation : BindableClass
    {
        public bool HasChanged { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsLocked { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool WithData { get => GetProperty<bool>(); set => SetProperty(value); }
        public string ExportID { get => GetProperty<string>(); set => SetProperty(value); }
        public string RootDirSuggestion { get => GetProperty<string>(); set => SetProperty(value); }
        public bool KeepPermission { get => GetProperty<bool>(); set => SetProperty(value); }
        public MgmtExportHistoryEntry[] History { get => GetProperty<MgmtExportHistoryEntry[]>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Each entry records one exported Version with who created it, its texts and the dependencies
    /// that version listed.
    /// </summary>
    public class MgmtExportHistoryEntry : BindableClass
    {
        public DateTime Timestamp { get => GetProperty<DateTime>(); set => SetProperty(value); }
        public int Version { get => GetProperty<int>(); set => SetProperty(value); }
        public string CreatedBy { get => GetProperty<string>(); set => SetProperty(value); }
        public string Changelog { get => GetProperty<string>(); set => SetProperty(value); }
        public string Description { get => GetProperty<string>(); set => SetProperty(value); }
        public MgmtExportDependency[] Dependencies { get => GetProperty<MgmtExportDependency[]>(); set => SetProperty(value); }

        /// <summary>
        /// The value is computed on each read, so it follows the current array. If Dependencies is
        /// null, ?.Any() yields null and null == true is false. An empty array gives false, and an
        /// array with one entry gives true.
        /// </summary>
        public bool HasDependencies => Dependencies?.Any() == true;
    }

    /// <summary>
    /// Holds the state of an imported package: its Version, PackageName and ExportID, an import
    /// History, and Dependencies of the same MgmtExportDependency type that export history entries
    /// use.
    /// </summary>
    public class MgmtImportInformation : BindableClass
    {
        public bool IsLocked { get => GetProperty<bool>(); set => SetProperty(value); }
        public int Version { get => GetProperty<int>(); set => SetProperty(value); }
        public string ImportId { get => GetProperty<string>(); set => SetProperty(value); }
        public string PackageName { get => GetProperty<string>(); set => SetProperty(value); }
        public bool IsReadonly { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }
        public string ExportID { get => GetProperty<string>(); set => SetProperty(value); }
        public MgmtImportHistoryEntry[] History { get => GetProperty<MgmtImportHistoryEntry[]>(); set => SetProperty(value); }
        /// <summary>
        /// These dependencies are stored directly on the import information. On the export side
        /// they sit on each history entry instead.
        /// </summary>
        public MgmtExportDependency[] Dependencies { get => GetProperty<MgmtExportDependency[]>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Records one imported Version together with when it was imported and by whom.
    /// </summary>
    public class MgmtImportHistoryEntry : BindableClass
    {
        public DateTime Timestamp { get => GetProperty<DateTime>(); set => SetProperty(value); }
        public int Version { get => GetProperty<int>(); set => SetProperty(value); }
        public string ImportedBy { get => GetProperty<string>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Names a required package by PackageName and ExportID along with a Version number. Nothing
    /// here compares versions or resolves the package.
    /// </summary>
    public class MgmtExportDependency : BindableClass
    {
        public string PackageName { get => GetProperty<string>(); set => SetProperty(value); }
        public int Version { get => GetProperty<int>(); set => SetProperty(value); }
        public string ExportID { get => GetProperty<string>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Carries export options for the item with the given Id. WithData, IsLocked and LockServer are
    /// three independent flags that nothing here constrains against each other.
    /// </summary>
    public class ExportAppStruct : BindableClass
    {
        public int Id { get => GetProperty<int>(); set => SetProperty(value); }
        public bool WithData { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsLocked { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool LockServer { get => GetProperty<bool>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Describes a dialog bound to an application and either a table or an interface, along with
    /// its layout, script, fields and actions.
    /// </summary>
    public class MgmtDialog : BindableClass
    {
        public int Id { get => GetProperty<int>(); set => SetProperty(value); }
        public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }
        public bool IsInternal { get => GetProperty<bool>(); set => SetProperty(value); }
        /// <summary>
        /// This is nullable, so a dialog can lack a timestamp entirely rather than carry DateTime's
        /// default value.
        /// </summary>
        public DateTime? Timestamp { get => GetProperty<DateTime?>(); set => SetProperty(value); }
        public int ApplicationId { get => GetProperty<int>(); set => SetProperty(value); }
        /// <summary>
        /// TableId and Table, like InterfaceId and Interface, are an id held beside an object.
        /// Setting one of a pair does not update the other here, so code that replaces the object
        /// must set the id as well if both are read.
        /// </summary>
        public int? TableId { get => GetProperty<int?>(); set => SetProperty(value); }
        public MgmtTable Table { get => GetProperty<MgmtTable>(); set => SetProperty(value); }
        public int? InterfaceId { get => GetProperty<int?>(); set => SetProperty(value); }
        public MgmtInterface Interface { get => GetProperty<MgmtInterface>(); set => SetProperty(value); }
        public string Name { get => GetProperty<string>(); set => SetProperty(value); }
        public string InternalName { get => GetProperty<string>(); set => SetProperty(value); }
        public string TableName { get => GetProperty<string>(); set => SetProperty(value); }
        public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }
        public string Title { get => GetProperty<string>(); set => SetProperty(value); }
        public string HelpText { get => GetProperty<string>(); set => SetProperty(value); }
        public string LayoutConfig { get => GetProperty<string>(); set => SetProperty(value); }
        public string Script { get => GetProperty<string>(); set => SetProperty(value); }
        public bool ShowSystemFields { get => GetProperty<bool>(); set => SetProperty(value); }
        /// <summary>
        /// Fields and Actions are plain arrays that may be null. Adding an element means assigning
        /// a new array, which also passes through SetProperty.
        /// </summary>
        public MgmtDialogField[] Fields { get => GetProperty<MgmtDialogField[]>(); set => SetProperty(value); }
        public MgmtDialogAction[] Actions { get => GetProperty<MgmtDialogAction[]>(); set => SetProperty(value); }
        public string IconName { get => GetProperty<string>(); set => SetProperty(value); }
        public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }
        public bool SingleEntityOnly { get => GetProperty<bool>(); set => SetProperty(value); }

        /// <summary>
        /// Returns the mapper's copy of the whole dialog. Whether nested Table, Interface, Fields
        /// and Actions are copied or shared is up to MapTo.
        /// </summary>
        public MgmtDialog Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtDialog, MgmtDialog>(this);
        }

        public bool HasError { get => GetProperty<bool>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Places one field on a dialog, pointing at a table column through Field or at an interface
    /// field through InterfaceField. Nothing here requires exactly one of them to be set.
    /// </summary>
    public class MgmtDialogField : BindableClass
    {
        public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }
        public MgmtTableColumn Field { get => GetProperty<MgmtTableColumn>(); set => SetProperty(value); }
        public MgmtInterfaceField InterfaceField { get => GetProperty<MgmtInterfaceField>(); set => SetProperty(value); }
        public string Name { get => GetProperty<string>(); set => SetProperty(value); }
        public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }
        /// <summary>
        /// IsReadOnlyExpr and IsVisibleExpr are expression strings kept apart from the plain
        /// IsReadOnly flag. This class neither evaluates them nor reconciles them with that flag.
        /// </summary>
        public string IsReadOnlyExpr { get => GetProperty<string>(); set => SetProperty(value); }
        public string IsVisibleExpr { get => GetProperty<string>(); set => SetProperty(value); }
        public MgmtView View { get => GetProperty<MgmtView>(); set => SetProperty(value); }
        public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }
        public MgmtDialogFieldConfig[] Configuration { get => GetProperty<MgmtDialogFieldConfig[]>(); set => SetProperty(value); }

        /// <summary>
        /// Returns the mapper's copy of this dialog field, including whatever MapTo does with
        /// Field, InterfaceField, View and Configuration.
        /// </summary>
        public MgmtDialogField Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtDialogField, MgmtDialogField>(this);
        }
    }

    /// <summary>
    /// Holds a string Key and Value with an ERPConfigType. Unlike MgmtTableColumnConfiguration, it
    /// has no read-only flag, and the type property is named Type.
    /// </summary>
    public class MgmtDialogFieldConfig : BindableClass
    {
        public string Key { get => GetProperty<string>(); set => SetProperty(value); }
        public string Value { get => GetProperty<string>(); set => SetProperty(value); }
        public ERPConfigType Type { get => GetProperty<ERPConfigType>(); set => SetProperty(value); }
    }

    /// <summary>
    /// Describes a button or command on a dialog: the Function it runs, whether it shows in the
    /// toolbar, whether it closes the dialog, and an AvailableExpression string.
    /// </summary>
    public class MgmtDialogAction : BindableClass
    {
        public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }
        public string Name { get => GetProperty<string>(); set => SetProperty(value); }
        public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }
        public string IconName { get => GetProperty<string>(); set => SetProperty(value); }
        public bool ShowInToolbar { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool ExportAction { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool ExportShowDialog { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool CloseDialog { get => GetProperty<bool>(); set => SetProperty(value); }
        public string Function { get => GetProperty<string>(); set => SetProperty(value); }
        public bool SingleEntityOnly { get => GetProperty<bool>(); set => SetProperty(value); }
        public string AvailableExpression { get => GetProperty<string>(); set => SetProperty(value); }
        public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

        /// <summary>
        /// Returns the mapper's copy of this action.
        /// </summary>
        public MgmtDialogAction Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtDialogAction, MgmtDialogAction>(this);
        }
    }

    /// <summary>
    /// Describes a node in a view group tree, with its own credential rules, visibility flags and
    /// optional parent.
    /// </summary>
    public class MgmtViewGroup : BindableClass
    {
        public int Id { get => GetProperty<int>(); set => SetProperty(value); }
        public int? ApplicationId { get => GetProperty<int?>(); set => SetProperty(value); }
        /// <summary>
        /// Parent holds a number rather than a MgmtViewGroup reference, and null is distinct from
        /// every id. Walking up the tree means looking the parent up by this value.
        /// </summary>
        public int? Parent { get => GetProperty<int?>(); set => SetProperty(value); }
        public bool IsHidden { get => GetProperty<bool>(); set => SetProperty(value); }
        public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }
        public string Name { get => GetProperty<string>(); set => SetProperty(value); }
        public string TableName { get => GetProperty<string>(); set => SetProperty(value); }
        public bool HasView { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }
        public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }
        /// <summary>
        /// These are the rules attached to this group alone. StopInheritance is a separate flag,
        /// and nothing in this class merges in rules from a parent.
        /// </summary>
        public ERPCredRule[] CredRules { get => GetProperty<ERPCredRule[]>(); set => SetProperty(value); }
        public bool StopInheritance { get => GetProperty<bool>(); set => SetProperty(value); }
        public string IconName { get => GetProperty<string>(); set => SetProperty(value); }
        public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }
        public string AvailableExpression { get => GetProperty<string>(); set => SetProperty(value); }
        public bool HasError { get => GetProperty<bool>(); set => SetProperty(value); }
        /// <summary>
        /// This is three-valued, so null is kept apart from false. Code that treats it as a plain
        /// bool must decide what null means.
        /// </summary>
        public bool? HasChildViewGroups { get => GetProperty<bool?>(); set => SetProperty(value); }
        public DateTime? Timestamp { get => GetProperty<DateTime?>(); set => SetProperty(value); }

        /// <summary>
        /// Returns the mapper's copy of this view group, including whatever MapTo does with the
        /// CredRules array.
        /// </summary>
        public MgmtViewGroup Clone(ERPConnection conn)
        {
            return conn.MapTo<MgmtViewGroup, MgmtViewGroup>(this);
        }
    }


}
