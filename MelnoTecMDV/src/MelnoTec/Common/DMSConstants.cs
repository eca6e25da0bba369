namespace MelnoTec.Common
{
    /// <summary>
    /// Names in the arguments of the server's background jobs: the halt reasons and counters it sends
    /// and the commands and flags the client resumes a job with.
    /// </summary>
    internal static class DMSConstants
    {
        public const string REASON = "Reason";
        public const string COMMAND = "Command";
        public const string FLAGS = "Flags";
        public const string JOB_ARG_HALTREASON = "HaltReason";
        public const string JOB_ARG_FILSCANNED = "FilesScanned";
        public const string JOB_ARG_FILREJECTED = "FilesRejected";
        public const string JOB_PARAM_CONTINUATION = "Continuation";

        public const string WREASON_FILE_EXISTS = "FileExists";
        public const string WARN_FILEREJECTED = "FileRejected";
        public const string CMD_RESTART = "Restart";
        public const string CMD_KEEPCOUNTER = "KeepCounter";
        public const string FLAG_DONTRETRY = "DontRetry";
        public const string JOB_PAR_CONT_CONTINUE = "Continue";
    }

    /// <summary>
    /// Actions of the server's import jobs in their progress notifications (the DMSX import's steps). The values are the
    /// names themselves: the server's spelling is not known here, an action not matched just shows no progress text.
    /// </summary>
    internal static class BackgroundRequestType
    {
        public const string DMS_INDEXIMPORT = nameof(DMS_INDEXIMPORT), DMS_IDXPAPER = nameof(DMS_IDXPAPER),
            DMS_IMPORT_SCAN_FILE = nameof(DMS_IMPORT_SCAN_FILE), DMS_IMPORT_SCAN_EXTRACT = nameof(DMS_IMPORT_SCAN_EXTRACT),
            DMS_IMPORT_SCAN_ANALYZE = nameof(DMS_IMPORT_SCAN_ANALYZE), DMS_IMPORT_SCAN_ADAPT = nameof(DMS_IMPORT_SCAN_ADAPT),
            DMS_IMPORT_SCAN_ADAPT_REJECTED = nameof(DMS_IMPORT_SCAN_ADAPT_REJECTED);
    }
}
