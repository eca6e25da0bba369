using System;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Values are serialized, so the non-sequential grouping (Destroy 7, Export 8 after the import
    /// actions) must stay as numbered.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtScriptActionType
    {
        ExportedToClient = 0,
        PostOperationCreate = 1,
        PostOperationEdit = 2,
        PostOperationDelete = 3,
        OnCredObjectsChanged = 4,
        ApplicationImport_BeforeImport = 5,
        ApplicationImport_AfterImport = 6,
        PostOperationDestroy = 7,
        PostOperationExport = 8,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Exported = ExportedToClient, Create = PostOperationCreate, Edit = PostOperationEdit,
        Delete = PostOperationDelete, Destroy = PostOperationDestroy, Export = PostOperationExport, API_Startup = 9,
        SchedulerAction = 10, PreSaveValidator = 11, BindingSourceSave = 12, DocumentGenerate = 13, Other = 14,
        FormTypeSave = 15, FormTypeLoaded = 16, BindingSource = 17, BindingSourceRefresh = 18, OpenDataStep = 19,
        LoadDataStep = 20, SaveDataStep = 21, NodeExecuted = 22,
    }

    /// <summary>
    /// Flags may be combined, e.g. OnlyNew | SingleTransaction = 5; None (0) means no strategy bit
    /// is set.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    [Flags]
    internal enum MgmtScheduledActionExecutionStrategy
    {
        None = 0,
        OnlyNew = 0b00000001,
        AllMissed = 0b00000010,
        SingleTransaction = 0b00000100,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Transaction = SingleTransaction, WhenIdle = 8, Immediately = 16, PollInterval = 32, Unified = 64,
    }

    /// <summary>
    /// Zero is Inactive, so a schedule whose unit is never set stays inactive by default.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtScheduledActionUnitType
    {
        Inactive = 0,
        IntervalMinutes = 1,
        Day = 2,
        Week = 3,
        Month = 4,
        Year = 5,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Disabled = Inactive, Never = Inactive, Minute = IntervalMinutes, Minutes = IntervalMinutes, Date = 6,
        Hours = 7,
    };

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtInterfaceType
    {
        Reference = 0,
        ExtReference = 1,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Normal = Reference, ExternalReference = ExtReference, EnumKeyInterface = 2, Import = 3, Export = 4,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MenuConfigType
    {
        ViewItem = 0,
        GroupItem = 1,
        RefItem = 2,
        ActionItem = 3,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Item = ViewItem, Group = GroupItem, MenuGroup = GroupItem, Reference = RefItem, AppMenu = RefItem, Unknown = 5,
        TableView = ViewItem, MenuView = 7,
    }
}
