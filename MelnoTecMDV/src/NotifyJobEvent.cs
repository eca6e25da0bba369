namespace TorroNix
{
    /// <summary>
    /// Names in the arguments of a halted background job (what the server asks) and of the answer the
    /// client resumes it with.
    /// </summary>
    internal static class NotifyJobEvent
    {
        public const string CondArgAction = "Action";
        public const string CondArgApplyToAll = "ApplyToAll";
        public const string CondArgCurrentFolder = "CurrentFolder";
        public const string CondArgNumFolders = "NumFolders";
        public const string CondArgTotalFolders = "TotalFolders";

        public const string ActionIgnore = "Ignore";
        public const string ActionSkip = "Skip";
        public const string ActionRetry = "Retry";
        public const string RecursiveXXXApplyToAllValue = "1";

        public const string RecursiveContainerChanged = "ContainerChanged";
        public const string RecursiveContainerConflict = "ContainerConflict";
        public const string RecursiveContainerDeleted = "ContainerDeleted";
        /// <summary>A job step of the full-text index (the progress notices name it).</summary>
        public const string Fts = "Fts";
    }
}
