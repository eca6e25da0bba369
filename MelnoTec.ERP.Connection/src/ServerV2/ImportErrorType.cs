/*
 * Lists the error kinds an application package import can report, each with a fixed integer value
 * from 0 to 69 and no value shared between two names. Every member has an explicit number. What a
 * stored or transmitted code means therefore depends on that number, not on where the member sits
 * in the list.
 */
using System;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum ImportErrorType
    {
        /// <summary>
        /// Zero is the default for any ImportErrorType field or array element, so an error that was
        /// never assigned reads as Unknown.
        /// </summary>
        Unknown = 0,
        ApplicationInEditMode = 1,
        IncompatiblePackage = 2,
        AppNameConflict = 3,
        /// <summary>
        /// Values 4 to 10 report a reference in the package to a column, table, interface, view,
        /// dialog or virtual group that cannot be found.
        /// </summary>
        ColumnNotFound = 4,
        TableNotFound = 5,
        InterfaceNotFound = 6,
        ViewNotFound = 7,
        DialogNotFound = 8,
        VirtualGroupNotFound = 9,
        VirtualGroupNotFoundInApp = 10,
        /// <summary>
        /// Values 11 to 25 report that an element the package would create already exists.
        /// </summary>
        CounterExists = 11,
        TableExists = 12,
        InterfaceExists = 13,
        ColumnExists = 14,
        SheduledActionExists = 15,
        VirtualGroupExists = 16,
        PermissionRuleExists = 17,
        FieldInTableExists = 18,
        FieldInInterfaceExists = 19,
        ImportConfigExists = 20,
        ExportConfigExists = 21,
        ScanprofileExists = 22,
        ScanconfigExists = 23,
        ActionInViewExists = 24,
        DialogExists = 25,
        /// <summary>
        /// 26 and 27 compare the package version with the installed one, for the equal and the
        /// newer case.
        /// </summary>
        CurrentVersionInstalled = 26,
        NewerVersionInstalled = 27,
        /// <summary>
        /// From here on the members are not grouped by kind. Duplicate-name, invalid-name and
        /// not-found errors are interleaved, so look a code up by its number.
        /// </summary>
        VirtaulGroupDuplicateName = 28,
        ScheduledActionDuplicateName = 29,
        CounterDuplicateName = 30,
        ViewGroupDuplicateName = 31,
        ViewDuplicateName = 32,
        InterfaceDuplicateName = 33,
        InterfaceFieldDuplicateName = 34,
        InterfaceInvalidName = 35,
        InterfaceFieldInvalidName = 36,
        DialogDuplicateName = 37,
        DialogActionDuplicateName = 38,
        DialogInvalidLayout = 39,
        DialogFieldDuplicateName = 40,
        DialogConfigurationDuplicateKey = 41,
        FieldConfigurationDuplicateKey = 42,
        FieldNotFound = 43,
        TableInvalidName = 44,
        InvalidExportConfiguration = 45,
        InvalidImportConfiguration = 46,
        PostOpDuplicateName = 47,
        PostOpDuplicateActionType = 48,
        TableColumnDuplicateName = 49,
        TableColumnDuplicateRefName = 50,
        ScanProfileDuplicateName = 51,
        ScanProfileInvalidFieldAssignment = 52,
        ScanConfigDuplicateField = 53,
        ScanConfigInvalidTable = 54,
        FieldInvalidName = 55,
        ViewGroupNotFound = 56,
        InvalidAppName = 57,
        InvalidConfigurationTemplate = 58,
        InvalidExportedFunctions = 59,
        InvalidFormatConditions = 60,
        DialogActionNotFound = 61,
        ViewColumnDuplicate = 62,
        ColumnConfigurationDuplicateKey = 63,
        ViewActionDuplicateName = 64,
        DataInvalidLineCount = 65,
        DataInvliadValue = 66,
        InvalidAppRef = 67,
        InvalidMenuConfiguration = 68,
        /// <summary>
        /// 69 is the highest value, so a new member needs 70 or above to leave every existing code
        /// unchanged.
        /// </summary>
        IncompatibleExportVersion = 69,
    }
}
