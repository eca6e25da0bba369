using System;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Type of a management element
    /// </summary>
    [Flags]
    public enum MgmtElementTypes
    {
        /// <summary>
        /// No specified type
        /// </summary>
        None = 0,
        /// <summary>
        /// The element is a table
        /// </summary>
        Table = 0x1,
        /// <summary>
        /// The element is a dialog
        /// </summary>
        Dialog = 0x2,
        /// <summary>
        /// The element is a view group
        /// </summary>
        ViewGroup = 0x4,
        /// <summary>
        /// The element is the application properties
        /// </summary>
        RootProperties = 0x20,
        /// <summary>
        /// The element is an interface
        /// </summary>
        Interface = 0x40,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Tables = Table, Views = 128, Applications = 256,
    }

    /// <summary>
    /// Result type of an interface mapping
    /// </summary>
    public enum MgmtInterfaceFieldMappingType
    {
        /// <summary>
        /// No result
        /// </summary>
        None,
        /// <summary>
        /// A table column
        /// </summary>
        Column,
        /// <summary>
        /// An evaluated expression
        /// </summary>
        Expression,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        TableColumn = Column, ColumnPath = 3,
    }

    /// <summary>
    /// Type of an interface
    /// </summary>
    public enum MgmtInterfaceType
    {
        /// <summary>
        /// Interface is used as a reference
        /// </summary>
        Reference = 0,
        /// <summary>
        /// Interface is used as an external reference
        /// </summary>
        ExtReference = 1,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Normal = Reference, ExternalReference = ExtReference, EnumKeyInterface = 2, Import = 3, Export = 4,
    }

    /// <summary>
    /// Parts of a column configuration containing an invalid expression
    /// </summary>
    [Flags]
    public enum MgmtColumnExpressionError
    {
        /// <summary>
        /// No error
        /// </summary>
        None = 0,
        /// <summary>
        /// The default value is invalid
        /// </summary>
        DefaultValue = 0x1,
        /// <summary>
        /// A settings value is invalid
        /// </summary>
        SettingsValue = 0x2,
        /// <summary>
        /// The expression is invalid
        /// </summary>
        Expression = 0x4,
    }

    /// <summary>
    /// Locking state the configuration element management
    /// </summary>
    public enum MgmtChangeState
    {
        /// <summary>
        /// Element is unchanged
        /// </summary>
        Unchanged,

        /// <summary>
        /// Create a new element
        /// </summary>
        Create,

        /// <summary>
        /// Edit an existing element
        /// </summary>
        Edit,

        /// <summary>
        /// Delete an existing element
        /// </summary>
        Delete,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Neutral = Unchanged, NoChanges = Unchanged, NONE = Unchanged, None = Unchanged, Original = Unchanged,
        Synchron = Unchanged, UNCHANGED = Unchanged, Unmodified = Unchanged, Add = Create, Added = Create,
        CREATED = Create, Created = Create, Insert = Create, MGMT_ADDED = Create, New = Create, Changed = Edit,
        EDITED = Edit, Edited = Edit, Modified = Edit, Update = Edit, UPDATED = Edit, Updated = Edit,
        Deleted = Delete, DELETED = Delete, DeleteA = 4, ModifiedOrVerifiedStatus = 5, NewTable = 6,
    }

    /// <summary>
    /// Source of an entity derivation
    /// </summary>
    public enum MgmtDMSConfigEntityType
    {
        /// <summary>
        /// Current application entity
        /// </summary>
        CurrentEntity = 0,
        /// <summary>
        /// Entity from a configured ID
        /// </summary>
        EntityId = 1,
        /// <summary>
        /// Entity from an evaluated field expression
        /// </summary>
        UserExpr = 2,
        /// <summary>
        /// Entity from an evaluated field expression
        /// </summary>
        GroupExpr = 3,
        /// <summary>
        /// Entity from an evaluated field expression
        /// </summary>
        VirtualGroupExpr = 4,
        // Names the ERP plug-in uses
        DMSKey = 5, PAVKey = 6, Parameter = 7, PAV = 8, Boolean = 9, Credential = 10, FileExpression = 11,
        DocumentTypeExpression = 12, FolderExpression = 13, VirtualGroup = 14,
        // Names the ERP plug-in uses
        TableQuery = 15, StoredProcedure = 16, Expression = 17, Entity = 18,
    }

    /// <summary>
    /// Action handling strategy for scheduled actions
    /// </summary>
    [Flags]
    public enum MgmtScheduledActionExecutionStrategy
    {
        /// <summary>
        /// No strategy selected
        /// </summary>
        None = 0,
        /// <summary>
        /// Only execute once for the latest change since the last execution attempt
        /// </summary>
        OnlyNew = 1,
        /// <summary>
        /// Execute once for each entry that was added, changed or deleted
        /// since the last execution attempt
        /// </summary>
        AllMissed = 2,
        /// <summary>
        /// Execute action once in one transaction for all matching entries
        /// </summary>
        SingleTransaction = 4,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Transaction = SingleTransaction, WhenIdle = 8, Immediately = 16, PollInterval = 32, Unified = 64,
    }

    /// <summary>
    /// Base unit of a scheduled action
    /// </summary>
    public enum MgmtScheduledActionUnitType
    {
        /// <summary>
        /// no unit
        /// </summary>
        Inactive = 0,

        /// <summary>
        /// X every minutes
        /// </summary>
        IntervalMinutes = 1,

        /// <summary>
        /// Every X of the day
        /// </summary>
        Day = 2,

        /// <summary>
        /// Every X of the week
        /// </summary>
        Week = 3,

        /// <summary>
        /// Every X of the month
        /// </summary>
        Month = 4,

        /// <summary>
        /// Every X of the year
        /// </summary>
        Year = 5,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Disabled = Inactive, Never = Inactive, Minute = IntervalMinutes, Minutes = IntervalMinutes, Date = 6,
        Hours = 7,
    }

    /// <summary>
    /// Type of a server script action
    /// </summary>
    public enum MgmtScriptActionType
    {
        /// <summary>
        /// Script is exported to the client and executed after a client operation
        /// </summary>
        ExportedToClient = 0,
        /// <summary>
        /// Script is executed after a new entity creation
        /// </summary>
        PostOperationCreate,
        /// <summary>
        /// Script is executed after an entity change
        /// </summary>
        PostOperationEdit,
        /// <summary>
        /// Script is executed after an entity deletion
        /// </summary>
        PostOperationDelete,
        /// <summary>
        /// Script is executed when a credential object (user or group) is changed
        /// (renamed, changed or deleted)
        /// </summary>
        OnCredObjectsChanged,
        /// <summary>
        /// Script is executed after the completion before an application data import.
        /// </summary>
        ApplicationImport_BeforeImport,
        /// <summary>
        /// Script is executed after the completion after an application data import.
        /// </summary>
        ApplicationImport_AfterImport,
        /// <summary>
        /// Script is executed after a existing entity was destroyed
        /// </summary>
        PostOperationDestroy,
        /// <summary>
        /// Script is executed after the completion after an application data export.
        /// </summary>
        PostOperationExport,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Exported = ExportedToClient, Create = PostOperationCreate, Edit = PostOperationEdit,
        Delete = PostOperationDelete, Destroy = PostOperationDestroy, Export = PostOperationExport, API_Startup = 9,
        SchedulerAction = 10, PreSaveValidator = 11, BindingSourceSave = 12, DocumentGenerate = 13, Other = 14,
        FormTypeSave = 15, FormTypeLoaded = 16, BindingSource = 17, BindingSourceRefresh = 18, OpenDataStep = 19,
        LoadDataStep = 20, SaveDataStep = 21, NodeExecuted = 22,
    }
}
