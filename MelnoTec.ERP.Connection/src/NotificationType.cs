using System;
using System.Linq;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Type of server notification
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Invalid value
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// An application was added to the application configuration
        /// </summary>
        ApplicationAdded = 1,
        /// <summary>
        /// An application was changed in the application configuration
        /// </summary>
        ApplicationChanged = 2,
        /// <summary>
        /// An application was removed from the application configuration
        /// </summary>
        ApplicationRemoved = 3,
        /// <summary>
        /// A view group was added to the configuration
        /// </summary>
        ViewGroupAdded = 4,
        /// <summary>
        /// A view group was changed in the configuration
        /// </summary>
        ViewGroupChanged = 5,
        /// <summary>
        /// A view group was removed from the configuration
        /// </summary>
        ViewGroupRemoved = 6,
        /// <summary>
        /// A view was added to the configuration
        /// </summary>
        ViewAdded = 7,
        /// <summary>
        /// A view was changed in the configuration
        /// </summary>
        ViewChanged = 8,
        /// <summary>
        /// A view was removed from the configuration
        /// </summary>
        ViewRemoved = 9,
        /// <summary>
        /// The view result was potentially changed
        /// and a re-query is recommended
        /// </summary>
        ViewDataChanged = 10,
        /// <summary>
        /// The metadata application properties were changed
        /// </summary>
        RootPropertiesChanged = 11,
        /// <summary>
        /// A job was started
        /// </summary>
        JobStarted = 12,
        /// <summary>
        /// A job was finished
        /// </summary>
        JobFinished = 13,
        /// <summary>
        /// A job has encountered an unrecoverable error and was aborted
        /// </summary>
        JobError = 14,
        /// <summary>
        /// A job received a progress update
        /// </summary>
        JobProgress = 15,
        /// <summary>
        /// A job exited with no error, but the worker waits for a client input before continuing
        /// </summary>
        JobHalt = 16,
        /// <summary>
        /// A table was added to the configuration
        /// </summary>
        TableAdded = 17,
        /// <summary>
        /// A table was changed in the configuration
        /// </summary>
        TableChanged = 18,
        /// <summary>
        /// A table was removed from the configuration
        /// </summary>
        TableRemoved = 19,
        /// <summary>
        /// A interface was added to the configuration
        /// </summary>
        InterfaceAdded = 20,
        /// <summary>
        /// A interface was changed in the configuration
        /// </summary>
        InterfaceChanged = 21,
        /// <summary>
        /// A interface was removed from the configuration
        /// </summary>
        InterfaceRemoved = 22,
        /// <summary>
        /// A dialog was added to the configuration
        /// </summary>
        DialogAdded = 23,
        /// <summary>
        /// A dialog was changed in the configuration
        /// </summary>
        DialogChanged = 24,
        /// <summary>
        /// A dialog was removed from the configuration
        /// </summary>
        DialogRemoved = 25,

        /// <summary>
        /// A liveness check, sent by the server to make sure the client watch is still alive
        /// </summary>
        JobKeepAlive = 26,

        /// <summary>
        /// A scheduled action was added to the configuration
        /// </summary>
        ScheduledActionAdded = 27,

        /// <summary>
        /// A scheduled action was changed in the configuration
        /// </summary>
        ScheduledActionChanged = 28,

        /// <summary>
        /// A scheduled action was removed from the configuration
        /// </summary>
        ScheduledActionRemoved = 29,

        /// <summary>
        /// A counter was added to the configuration
        /// </summary>
        CounterAdded = 30,

        /// <summary>
        /// A counter was changed in the configuration
        /// </summary>
        CounterChanged = 31,
        
        /// <summary>
        /// A counter was removed from the configuration
        /// </summary>
        CounterRemoved = 32,
        
        /// <summary>
        /// User configuration was changed
        /// </summary>
        UserConfigChanged = 33,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        AppChange = ApplicationChanged, AppModified = ApplicationChanged, ViewGroupCreated = ViewGroupAdded,
        ViewGroupChange = ViewGroupChanged, ViewGroupUpdate = ViewGroupChanged, ViewGroupUpdated = ViewGroupChanged,
        ViewGroupDeleted = ViewGroupRemoved, ViewChange = ViewChanged, ViewUpdate = ViewChanged,
        ViewDelete = ViewRemoved, ViewData = ViewDataChanged, RootPropChange = RootPropertiesChanged,
        UserConfigurationChanged = UserConfigChanged, DataInvalidated = ViewDataChanged, SaveView = ViewDataChanged, View = ViewChanged, ViewEntry = 37,
        EntryUpdate = ViewDataChanged, Application = ApplicationChanged, ForegroundTaskChanged = 40, WorkflowTypeChanged = 41, Command = 42,
        ViewStructure = 43, ical = 44, ViewActionChange = 45, ExportProfileChange = 46, ScanProfileChange = 47,
        MenuChange = 48, DataInvalidation = ViewDataChanged, NodeChanged = 50,
    }
}
