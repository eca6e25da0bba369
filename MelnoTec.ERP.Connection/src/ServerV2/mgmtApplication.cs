using System;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Marked [Serializable] and shared by client and server, so member values are the wire format:
    /// renumbering or reusing one breaks peers built against the old numbers.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum ViewDataType
    {
        View = 0,
        Preview = 1,
        SelectView = 2,
    }

    /// <summary>
    /// Flags enum: values are single bits meant to be OR-ed; a new flag needs an unused power of
    /// two.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    [Flags]
    internal enum ViewFlags
    {
        None = 0,
        ConfView = 0b00000001,
        // Names the ERP plug-in uses
        Hidden = 2, HideInClient = 4,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtInterfaceFieldMappingType
    {
        None = 0,
        Column = 1,
        Expression = 2,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        TableColumn = Column, ColumnPath = 3,
    }

    /// <summary>
    /// Flags enum, so several failures can be reported at once, e.g. DefaultValue | Expression = 5.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    [Serializable]
    internal enum MgmtColumnExpressionError
    {
        None = 0,
        DefaultValue = 1,
        SettingsValue = 2,
        Expression = 4,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum UserConfigurationType
    {
        Global = 0,
        Application = 1,
        View = 2,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Root = Global, Applications = Application, Views = View,
    }

    /// <summary>
    /// Bit 0b1000 (8) is unused between ViewGroup and Counter, and the literals for RootProperties
    /// and Interface carry an extra leading zero; by value they are 32 and 64.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    [Flags]
    internal enum MgmtElementTypes
    {
        None = 0,
        Table = 0b00000001,
        Dialog = 0b00000010,
        ViewGroup = 0b00000100,
        /// <summary>
        /// Counter is 16, not 8, so code testing these bits must use the named members rather than
        /// assume consecutive bits.
        /// </summary>
        Counter = 0b00010000,
        RootProperties = 0b000100000,
        Interface = 0b001000000,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Tables = Table, Views = 128, Applications = 256,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtImportFileConflictType
    {
        None = 0,
        First = 1,
        Cancel = 2,
        // Names the ERP plug-in uses
        Update = 3, Insert = 4, File = 5, Directory = 6,
    }

    /// <summary>
    /// Cancel is 3 here but 2 in MgmtImportFileConflictType; the two enums are not interchangeable
    /// by number.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtImportDBConflictType
    {
        None = 0,
        Overwrite = 1,
        Ignore = 2,
        Cancel = 3,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Skip = Ignore, MarkAsConflict = 4, MarkAndUpdate = 5, DatabaseAndFile = 6, DatabaseOnly = 7, FileOnly = 8,
    }
}
