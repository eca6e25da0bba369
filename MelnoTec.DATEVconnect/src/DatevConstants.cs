/*
 * Holds fixed limits, timing values, import type names and application credentials shared by the
 * upload code.
 */
using System;

namespace MelnoTec.DATEVconnect
{
    public class DatevConstants
    {
        internal const int MB = 1024 * 1024;
        /// <summary>
        /// Checked with &gt;=, so a job of exactly 150 MB (157286400 bytes) is already refused.
        /// </summary>
        public const int MAX_JOBSIZE = 150 * MB;
        public const string MAX_JOBSIZE_STR = "150 MB";
        public const int MAX_FILESIZE = 20 * MB;
        public const string MAX_FILESIZE_STR = "20 MB";

        public const int REVOKE_TIMEOUT_AFTER = 60000;
        /// <summary>
        /// Counted in polling rounds rather than seconds; with the one-second pause between rounds
        /// this gives about five minutes.
        /// </summary>
        public const int MAX_RETRY_TIMER = 5 * 60;//(5min)
        public const double PAUSE_LENGTH_TO_RETRY = 1000;//(1s)

        internal const string PayableLedgerImport = "accountsPayableLedgerImport";
        internal const string ReceivableLedgerImport = "accountsReceivableLedgerImport";

        /// <summary>
        /// Eleven hours, zero minutes, zero seconds.
        /// </summary>
        public static readonly TimeSpan REFRESHTOKEN_LIFETIME = new TimeSpan(11, 00, 00);
        public static string DATEV_SOURCE = "datev";

        public const string AppClientIdSandbox = "YOUR_CLIENT_ID";
        internal const string RedirectURL = "http://localhost";

        internal const string SecretSandbox = "YOUR_CLIENT_SECRET";

        public const string AppClientIdProductive = "YOUR_CLIENT_ID";
        internal const string SecretProductive = "YOUR_CLIENT_SECRET";
    }
}
