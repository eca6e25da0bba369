/*
 * Enumerates the change and job events a notification can carry, with primary members numbered 0
 * to 33. The trailing block adds alternate names. Many are aliases that share a value with an
 * earlier member, so they compare equal and cannot be told apart once stored as a number. The
 * others take new values from 37 to 50, leaving 34 to 36, 38, 39 and 49 unused.
 */
using Newtonsoft.Json;
using System;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum NotificationType
    {
        Unknown = 0,
        ApplicationAdded = 1,
        ApplicationChanged = 2,
        ApplicationRemoved = 3,
        ViewGroupAdded = 4,
        ViewGroupChanged = 5,
        ViewGroupRemoved = 6,
        ViewAdded = 7,
        ViewChanged = 8,
        ViewRemoved = 9,
        ViewDataChanged = 10,
        RootPropertiesChanged = 11,
        /// <summary>
        /// Values 12 to 16, together with JobKeepAlive at 26, describe a job's lifecycle: start,
        /// finish, error, progress, halt and keep-alive.
        /// </summary>
        JobStarted = 12,
        JobFinished = 13,
        JobError = 14,
        JobProgress = 15,
        JobHalt = 16,
        TableAdded = 17,
        TableChanged = 18,
        TableRemoved = 19,
        InterfaceAdded = 20,
        InterfaceChanged = 21,
        InterfaceRemoved = 22,
        DialogAdded = 23,
        DialogChanged = 24,
        DialogRemoved = 25,
        JobKeepAlive = 26,
        ScheduledActionAdded = 27,
        ScheduledActionChanged = 28,
        ScheduledActionRemoved = 29,
        CounterAdded = 30,
        CounterChanged = 31,
        CounterRemoved = 32,
        UserConfigChanged = 33,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        AppChange = ApplicationChanged, AppModified = ApplicationChanged, ViewGroupCreated = ViewGroupAdded,
        ViewGroupChange = ViewGroupChanged, ViewGroupUpdate = ViewGroupChanged, ViewGroupUpdated = ViewGroupChanged,
        ViewGroupDeleted = ViewGroupRemoved, ViewChange = ViewChanged, ViewUpdate = ViewChanged,
        ViewDelete = ViewRemoved, ViewData = ViewDataChanged, RootPropChange = RootPropertiesChanged,
        /// <summary>
        /// ViewData, DataInvalidated, SaveView, EntryUpdate and DataInvalidation all equal
        /// ViewDataChanged, which is 10. For such a shared value Enum.ToString may return any of
        /// those names.
        /// </summary>
        UserConfigurationChanged = UserConfigChanged, DataInvalidated = ViewDataChanged, SaveView = ViewDataChanged, View = ViewChanged, ViewEntry = 37,
        EntryUpdate = ViewDataChanged, Application = ApplicationChanged, ForegroundTaskChanged = 40, WorkflowTypeChanged = 41, Command = 42,
        ViewStructure = 43, ical = 44, ViewActionChange = 45, ExportProfileChange = 46, ScanProfileChange = 47,
        MenuChange = 48, DataInvalidation = ViewDataChanged, NodeChanged = 50,
    }
}
