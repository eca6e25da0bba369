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
}
