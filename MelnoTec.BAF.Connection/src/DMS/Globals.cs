/*
 * Holds the connection layer's shared values: buffer sizes, timings, HTTP header and OIDC
 * parameter names, fixed record, field, lock and file IDs, export labels, a marshaled
 * header/footer layout and background-job message names. Only ConfigFilePath does work. Each time
 * it is read, it builds a per-user application-data path from the assembly's company attribute and
 * tries to create that directory. The two static lists reuse the field ID constants, so changing
 * an ID's value also changes the lists.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using MelnoTec.Common;

namespace MelnoTec.DMS
{
    /// <summary>
    /// Internal, so by default these members are visible only inside this assembly. Const values
    /// are compiled into every place that uses them.
    /// </summary>
    internal class Globals
    {
        /// <summary>
        /// Both namespace constants hold the same string but are separate, so either can change
        /// without the other.
        /// </summary>
        public const string Namespace = "http://schemas.melnotec.com/MelveVo/";
        public const string DataNamespace = "http://schemas.melnotec.com/MelveVo/";

        /// <summary>
        /// Sizes in bytes: 512 * 1024 = 524,288 for FileIOBlockSize and NetworkBufferSize, and 4 *
        /// 1024 * 1024 = 4,194,304 for the async block size, eight times larger.
        /// </summary>
        public const int FileIOBlockSize = 512 * 1024;
        public const int AsyncFileIOBlockSize = 4 * 1024 * 1024;
        public const int NetworkBufferSize = 512 * 1024;

        /// <summary>
        /// 64 * 1024 = 65,536.
        /// </summary>
        public const int MaxMetadataFieldSize = 64 * 1024;

        public const int MaxFieldNum = 16777215;



        // Misc
        public const int InfoFetchRetrySeconds = 30;
        /// <summary>
        /// Plain ints whose names state no unit, unlike DefaultKillTimeout, which is commented as
        /// seconds.
        /// </summary>
        public const int NotificationFetchInterval = 5;
        public const int KeepAliveInterval = 60;
        /// <summary>
        /// 5 * 60 = 300 seconds, i.e. five minutes.
        /// </summary>
        public const int DefaultKillTimeout = 5 * 60;//seconds

        /// <summary>
        /// The hash algorithm is kept as a name string, so a misspelled value only shows up where
        /// that name is resolved.
        /// </summary>
        public const int ChallengeResponseKeyLength = 4096;
        public const string ChallengeResponseHashAlgorithm = "SHA512";

        /// <summary>
        /// Kept separate from the challenge-response key length: 1024 here versus 4096 there.
        /// </summary>
        public const int DeviceIdKeyLength = 1024;
        /// <summary>
        /// Endpoints are compile-time constants. Nothing in this class reads an override for them.
        /// </summary>
        public const string ClientUpdateCheckURL = "https://update.melvevo.de/UpdateV3/client";

        public const string HostingURI = "https://cloud.melvevo.de/Cloud";
        public const string CheckoutLocalFileEntry = "local_file";

        public const string FilesystemImportUser = "";

        /// <summary>
        /// Computed on every read, not cached. Each get repeats the attribute lookup and the
        /// directory check, and may create the directory as a side effect.
        /// </summary>
        public static string ConfigFilePath
        {
            get
            {
                string companyName = "";
                // GetExecutingAssembly returns the assembly containing this code, so the company
                // comes from this library's own metadata. Only the first matching attribute is
                // used.
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // Without a company attribute, a hard-coded company folder name is used, so the
                // company segment is still filled.
                if (attributes.Length == 0)
                    companyName = "RenlarelKöln Dokument Management GmbH";
                else
                    companyName = ((AssemblyCompanyAttribute)attributes[0]).Company;
                // Example: <AppData>\<Company>\MelveVo on Windows, built with the platform
                // separator.
                var configPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + System.IO.Path.DirectorySeparatorChar + companyName + System.IO.Path.DirectorySeparatorChar + @"MelveVo";

                // Any exception while checking or creating the directory is swallowed. The
                // returned path may therefore not exist, and callers that write there must handle
                // that.
                try
                {
                    // CreateDirectory also creates missing parent folders, such as the company
                    // folder.
                    if (!System.IO.Directory.Exists(configPath))
                    {
                        System.IO.Directory.CreateDirectory(configPath);
                    }
                }
                catch (Exception) { }
                return configPath;
            }
        }


        /************************************************/
        /************** http request headers ************/
        /************************************************/
        public const string LoginChallengeHeaderName = "LoginChallenge";
        /// <summary>
        /// Names of custom HTTP headers. HTTP compares header names case-insensitively, so two
        /// names here must not differ only by case.
        /// </summary>
        public const string SecondFactorHeaderName = "SecondFactor";

        /// <summary>
        /// The result group: five Result* names plus ServerTimestamp.
        /// </summary>
        public const string RequestResultTypeHeaderName = "ResultType";
        public const string RequestResultCodeHeaderName = "ResultCode";
        public const string RequestResultMessageHeaderName = "ResultMessage";
        public const string RequestResultCallIdHeaderName = "ResultCallID";
        public const string RequestResultJobIdHeaderName = "ResultJobID";
        public const string RequestResultServerTimestampHeaderName = "ServerTimestamp";

        public const string OriginSessionHeaderName = "OriginSessionID";

        /************************************************/
        /*************** oidc scope values **************/
        /************************************************/
        public const string OidcLoginScope = "login";
        /// <summary>
        /// OIDC scopes are sent as a space-separated list, so a scope value must not contain a
        /// space.
        /// </summary>
        public const string OidcImpersonateScope = "impersonate";

        /************************************************/
        /*********** oidc custom parameter names ********/
        /************************************************/
        public const string OidcParameterDeviceId = "device_id";
        /// <summary>
        /// Custom parameter names are plain strings. Changing a value breaks any party that matches
        /// on the old one, while renaming the constant does not.
        /// </summary>
        public const string OidcParameterDeviceName = "device_name";

        /// <summary>
        /// The four impersonation parameters share the imp_ prefix, which keeps them distinct from
        /// the device_* names.
        /// </summary>
        public const string OidcParameterImpersonateSessionId = "imp_sid";
        public const string OidcParameterImpersonateAppName = "imp_app";
        public const string OidcParameterImpersonateDescription = "imp_desc";
        public const string OidcParameterImpersonateLifetime = "imp_life";

        /************************************************/
        /********* jwt/oidc constant definitions ********/
        /************************************************/
        public const string MelveVoTokenIssuer = "melvevo";


        /************************************************/
        /************** cloud shared keys ***************/
        /************************************************/
        public const string BAFTokenKey = "<BAF_TOKEN_KEY>";
        /// <summary>
        /// Holds the same string as MelveVoTokenIssuer, but the two are separate constants.
        /// </summary>
        public const string BAFAuthDispatcher = "melvevo";


        /************************************************/
        /******* Text messages from meta-data fields ****/
        /************************************************/

        public const string MetaData_Yes = "1";
        /// <summary>
        /// Stored values "1" and "0" pair with the display texts "Ja" and "Nein". Comparisons
        /// against stored data should use the digit strings, not the texts.
        /// </summary>
        public const string MetaData_Yes_Text = "Ja";

        public const string MetaData_No = "0";
        public const string MetaData_No_Text = "Nein";


        /************************************************/
        /***************  standard roles/credgroups *****/
        /************************************************/
        public const string SystemUserId = "00000000-0000-4000-a000-500000000000";
        /// <summary>
        /// The universal group is identified by the literal name "all", not by an ID.
        /// </summary>
        public const string UniversalCredGroupName = "all";


        /************************************************/
        /**************** standard records **************/
        /************************************************/
        public const string FileSystemRootId = "00000000-0000-4000-a000-000000000000";
        /// <summary>
        /// Fixed IDs share the prefix 00000000-0000-4000-a000- and differ only in the last group.
        /// Code compares them as strings, and C# == on strings is ordinal, so case and exact
        /// characters matter.
        /// </summary>
        public const string FileSystemObjectDataRoot = "00000000-0000-4000-a000-000000000003";
        public const string FieldRootId = "00000000-0000-4000-a000-000000000001";
        public const string FieldSystemId = "00000000-0000-4000-a000-000000000002";

        /// <summary>
        /// Field IDs are not assigned in declaration order, so look at every entry before picking a
        /// new one.
        /// </summary>
        public const string FieldCreatedId = "00000000-0000-4000-a000-100000000001";
        public const string FieldCreatedById = "00000000-0000-4000-a000-100000000002";
        public const string FieldModifiedId = "00000000-0000-4000-a000-100000000003";
          
        public const string FieldModifiedById = "00000000-0000-4000-a000-100000000004";
        public const string FieldArchivedId = "00000000-0000-4000-a000-100000000005";
        public const string FieldArchivedById = "00000000-0000-4000-a000-100000000006";
        public const string FieldVersionedId = "00000000-0000-4000-a000-100000000007";
        public const string FieldVersionedById = "00000000-0000-4000-a000-100000000008";
        /// <summary>
        /// Imported uses ...027 and ...028, out of sequence with its neighbours. The values ...024,
        /// ...025 and ...026 are declared further down.
        /// </summary>
        public const string FieldImportedId = "00000000-0000-4000-a000-100000000027";
        public const string FieldImportedById = "00000000-0000-4000-a000-100000000028";
        public const string FieldFilenameId = "00000000-0000-4000-a000-100000000009";
        public const string FieldStateId = "00000000-0000-4000-a000-100000000010";
        public const string FieldExpirationDateId = "00000000-0000-4000-a000-100000000011";
        public const string FieldDocumentContentId = "00000000-0000-4000-a000-100000000012";
        public const string FieldFolderId = "00000000-0000-4000-a000-100000000024";
        /// <summary>
        /// Unlike its neighbours, this name has no Id suffix, but the value follows the same ID
        /// pattern.
        /// </summary>
        public const string FieldAllowReadPermission = "00000000-0000-4000-a000-100000000025";
        public const string FieldExportInformationId = "00000000-0000-4000-a000-100000000013";
        public const string FieldModifiedOnBehalfOfId = "00000000-0000-4000-a000-100000000014";
        public const string FieldArchivedOnBehalfOfId = "00000000-0000-4000-a000-100000000015";
        public const string FieldVersionedOnBehalfOfId = "00000000-0000-4000-a000-100000000016";
        public const string FieldAdditionalInformationId = "00000000-0000-4000-a000-100000000017";
        public const string FieldCreatedOnBehalfOfId = "00000000-0000-4000-a000-100000000018";
        public const string FieldMetaDataContentId = "00000000-0000-4000-a000-100000000019";


        //emailing fields
        public const string FieldEmailGroup = "00000000-0000-4000-a000-100000000020";
        /// <summary>
        /// The last groups 1a through 1f contain hex letters and sit between ...019 and ...020. An
        /// uppercase spelling would not compare equal.
        /// </summary>
        public const string FieldEmailSubject = "00000000-0000-4000-a000-10000000001a";
        public const string FieldEmailReceived = "00000000-0000-4000-a000-10000000001b";
        public const string FieldEmailSender = "00000000-0000-4000-a000-10000000001c";
        public const string FieldEmailTo = "00000000-0000-4000-a000-10000000001d";
        public const string FieldEmailCc = "00000000-0000-4000-a000-10000000001e";
        public const string FieldEmailCurrentAttachmentName = "00000000-0000-4000-a000-10000000001f";
        public const string FieldEmailHasAttachments = "00000000-0000-4000-a000-100000000021";
        public const string FieldEmailAllAttachmentNames = "00000000-0000-4000-a000-100000000022";
        public const string FieldEmailSent = "00000000-0000-4000-a000-100000000023";
        public const string FieldEmailBcc = "00000000-0000-4000-a000-100000000026";

        /************************************************/
        /****************  standard locks ***************/
        /************************************************/
        public const string UserManagementLockID = "00000000-0000-4000-a000-200000000000";
        /// <summary>
        /// The three OCR lock IDs differ only in the final digit (0, 1, 2), so a one-character slip
        /// points at another lock.
        /// </summary>
        public const string OCRPrepareUserLockID = "00000000-0000-4000-a000-300000000000";
        public const string OCRQueueUserLockID = "00000000-0000-4000-a000-300000000001";
        public const string OCRActiveUserLockID = "00000000-0000-4000-a000-300000000002";


        /************************************************/
        /***************  standard files  ***************/
        /************************************************/
        public const string MenuBackgroundFileID = "00000000-0000-4000-a000-400000000000";
        /// <summary>
        /// Shares the file-ID block with MenuBackgroundFileID and differs only in the final digit.
        /// </summary>
        public const string ServerTempFolderID = "00000000-0000-4000-a000-400000000001";


        /************************************************/
        /*********** standard dev users/sessions  ********/
        /*************************************************************/
        public const string SystemSessionId = "00000000-0000-4000-a000-600000000000";
        /// <summary>
        /// Each label starts with "[Original]". Created, modified, archived, versioned and imported
        /// each have three labels (at, by, on behalf of), matching the field IDs above. Expiration
        /// date and additional information have one label each.
        /// </summary>
        public const string ExportCreatedName = "[Original] Erzeugt am";
        public const string ExportCreatedByName = "[Original] Erzeugt von";
        public const string ExportCreatedOnBehalfOfName = "[Original] Erzeugung ausgeführt durch";

        public const string ExportModifiedName = "[Original] Modifiziert am";
        public const string ExportModifiedByName = "[Original] Modifiziert von";
        public const string ExportModifiedOnBehalfOfName = "[Original] Modifizierung ausgeführt durch";

        public const string ExportArchivedName = "[Original] Archiviert am";
        public const string ExportArchivedByName = "[Original] Archiviert von";
        public const string ExportArchivedOnBehalfOfName = "[Original] Archivierung ausgeführt durch";

        public const string ExportVersionedName = "[Original] Versioniert am";
        public const string ExportVersionedByName = "[Original] Versioniert von";
        public const string ExportVersionedOnBehalfOfName = "[Original] Versionierung ausgeführt durch";

        public const string ExportImportedName = "[Original] Importiert am";
        public const string ExportImportedByName = "[Original] Importiert von";
        public const string ExportImportedOnBehalfOfName = "[Original] Import ausgeführt durch";

        public const string ExportExpirationDateName = "[Original] Ablaufdatum";
        public const string ExportAdditionalInformationName = "[Original] Zusatzinformationen";

        /// <summary>
        /// The OCR user is identified by a name string, unlike SystemUserId, which is an ID.
        /// </summary>
        public const string OCRUserName = "OCR";

        /// <summary>
        /// TimeSpan cannot be const, hence static readonly. For both transports the timeout is
        /// three times the interval: 60 / 20 for WebSocket and 30 / 10 for SignalR.
        /// </summary>
        public static readonly TimeSpan WebSocketKeepAliveInterval = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan WebSocketKeepAliveTimeout = TimeSpan.FromSeconds(60);

        public static readonly TimeSpan SignalRKeepAliveInterval = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan SignalRKeepAliveTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Six date field IDs. readonly fixes only the list reference, so Add or Remove on it would
        /// change the list for every user.
        /// </summary>
        public static readonly List<string> DateFields = new List<string>()
        {
            FieldCreatedId,
            FieldModifiedId,
            FieldArchivedId,
            FieldVersionedId,
            FieldImportedId,
            FieldExpirationDateId
        };

        /// <summary>
        /// Five by-field IDs. By position they pair with the first five entries of DateFields.
        /// DateFields has a sixth entry, expiration, with no counterpart here.
        /// </summary>
        public static readonly List<string> NameFields = new List<string>()
        {
            FieldCreatedById,
            FieldModifiedById,
            FieldArchivedById,
            FieldVersionedById,
            FieldImportedById
        };

        /// <summary>
        /// Not readonly, so an assignment anywhere replaces the encoding for all users. The
        /// parameterless UTF8Encoding emits no byte-order mark.
        /// </summary>
        public static Encoding FileEncoding = new UTF8Encoding();

        /// <summary>
        /// Size = 272 fixes the marshaled size of the struct at 272 bytes. Name is marshaled as an
        /// inline fixed-length string with SizeConst 260.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 272)]
        public struct MultiFileHeader
        {
            // sizeof == 272
            [MarshalAs(UnmanagedType.I4)]
            public uint Id;
            [MarshalAs(UnmanagedType.I8)]
            public Int64 Size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Name;
        }
        /// <summary>
        /// Expected Id values for the header and footer structs. The two values differ, so a header
        /// cannot be mistaken for a footer.
        /// </summary>
        public const uint MultiFileHeaderId = 0x44414548;

        /// <summary>
        /// The footer consists only of its 4-byte Id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 4)]
        public struct MultiFileFooter
        {
            // sizeof == 4
            [MarshalAs(UnmanagedType.I4)]
            public uint Id;
        }
        public const uint MultiFileFooterId = 0x544F4F46;


        /// <summary>
        /// Eight background-job message names, all with the bgjob_ prefix.
        /// </summary>
        public const string BgJobStartMessage = "bgjob_start";
        public const string BgJobFinishMessage = "bgjob_finish";
        public const string BgJobErrorMessage = "bgjob_error";
        public const string BgJobProgressMessage = "bgjob_progress";
        public const string BgJobOutputMessage = "bgjob_output";
        public const string BgJobHaltMessage = "bgjob_halt";
        public const string BgJobCancelMessage = "bgjob_cancel";
        public const string BgJobResumeMessage = "bgjob_resume";

    }
}
