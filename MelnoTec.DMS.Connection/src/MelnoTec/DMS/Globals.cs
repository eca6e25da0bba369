using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using System.Text.Json;
using MelnoTec.Common;


namespace MelnoTec.DMS
{
	internal class Globals
	{
		/// <summary>
		/// Fields are marshaled in declaration order. Name is a fixed in-place buffer of 260
		/// characters inside the struct, not a pointer.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Size = 272 )]
		public struct MultiFileHeader
		{
			// Kennung
			[MarshalAs( UnmanagedType.I4 )]
			public UInt32 Id;

			// Blockgröße
			[MarshalAs( UnmanagedType.I8 )]
			public Int64 Size;

			// Dateiname
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 260 )]
			public string Name;
		}


		/// <summary>
		/// Size = 4 covers exactly the single 4-byte Id.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Size = 4 )]
		public struct MultiFileFooter
		{
			[MarshalAs( UnmanagedType.I4 )]
			public UInt32 Id;
		}


		/// <summary>
		/// The parameterless UTF8Encoding does not emit a byte order mark.
		/// </summary>
		public static Encoding FileEncoding = new UTF8Encoding();

		public const string Namespace = "http://schemas.melnotec.com/MelveVo/";
		public const string DataNamespace = "http://schemas.melnotec.com/MelveVo/";

		/// <summary>
		/// 512 * 1024 = 524,288 bytes per block. The async block size is eight times larger, at
		/// 4,194,304 bytes.
		/// </summary>
		public const int FileIOBlockSize = 512 * 1024;			// 512 kB
		public const int AsyncFileIOBlockSize = 4096 * 1024;	// 4 MB

		public const int NetworkBufferSize = 512 * 1024;		// 512 kB

		public const int MaxMetadataFieldSize = 64 * 1024;			// Size = 64 kBytes
		/// <summary>
		/// 0xFFFFFF is 16,777,215, the largest value that fits in 24 bits.
		/// </summary>
		public const int MaxFieldNum = 0xFFFFFF;					// max. number of fields with numerical identifiers

		/// <summary>
		/// These values are plain int counts of seconds, unlike the TimeSpan values below, so
		/// callers convert them themselves.
		/// </summary>
		public const int InfoFetchRetrySeconds = 30;					// interval to retry fetching info from dataserver
		public const int NotificationFetchInterval = 5;					// interval to fetch notifications from server (if not using the WebSocket API) (5 seconds)
		public const int KeepAliveInterval = 60;						// interval to send keep-alive messages to the server (1 minute)
		public const int DefaultKillTimeout = 300;						// default idle-timeout to kill users

		/// <summary>
		/// A 4096-bit RSA key gives 512-byte signatures, and SHA512 gives a 64-byte digest.
		/// </summary>
		public const int ChallengeResponseKeyLength = 4096;						// RSA key size
		public const string ChallengeResponseHashAlgorithm = "SHA512";

		/// <summary>
		/// 1024 bits give 128-byte RSA signatures.
		/// </summary>
		public const int DeviceIdKeyLength = 1024;						// RSA key size

		public const string ClientUpdateCheckURL = "https://update.example/UpdateV3/client";

		/// <summary>
		/// The 60 s timeout spans three 20 s keep-alive intervals.
		/// </summary>
		public static readonly TimeSpan WebSocketKeepAliveInterval = TimeSpan.FromSeconds( 20 );
		public static readonly TimeSpan WebSocketKeepAliveTimeout = TimeSpan.FromSeconds( 60 );

		/// <summary>
		/// This uses the same ratio as the WebSocket values: a 30 s timeout spans three 10 s
		/// intervals.
		/// </summary>
		public static readonly TimeSpan SignalRKeepAliveInterval = TimeSpan.FromSeconds( 10 );
		public static readonly TimeSpan SignalRKeepAliveTimeout = TimeSpan.FromSeconds( 30 );


		public const string HostingURI = "https://cloud.example/Cloud";
		public const string CheckoutLocalFileEntry = "local_file";
		public const string FilesystemImportUser = "";

		/// <summary>
		/// HTTP header names compare case-insensitively, so only their spelling has to match the
		/// other side.
		/// </summary>
		public const string LoginChallengeHeaderName = "LoginChallenge";
		public const string SecondFactorHeaderName = "SecondFactor";
		public const string RequestResultTypeHeaderName = "ResultType";
		public const string RequestResultCodeHeaderName = "ResultCode";
		public const string RequestResultMessageHeaderName = "ResultMessage";
		public const string RequestResultCallIdHeaderName = "ResultCallID";
		public const string RequestResultJobIdHeaderName = "ResultJobID";
		public const string RequestResultServerTimestampHeaderName = "ServerTimestamp";
		public const string OriginSessionHeaderName = "OriginSessionID";

		public const string OidcLoginScope = "login";
		public const string OidcImpersonateScope = "impersonate";

		public const string OidcParameterDeviceId = "device_id";
		public const string OidcParameterDeviceName = "device_name";
		public const string OidcParameterImpersonateSessionId = "imp_sid";
		public const string OidcParameterImpersonateAppName = "imp_app";
		public const string OidcParameterImpersonateDescription = "imp_desc";
		public const string OidcParameterImpersonateLifetime = "imp_life";

		public const string MelveVoTokenIssuer = "melvevo";
		public const string BAFTokenKey = "<BAF_TOKEN_KEY>";
		public const string BAFAuthDispatcher = "melvevo";

		/// <summary>
		/// The stored value is the digit string; the _Text constant is only its display form.
		/// </summary>
		public const string MetaData_Yes = "1";
		public const string MetaData_Yes_Text = "Ja";

		public const string MetaData_No = "0";
		public const string MetaData_No_Text = "Nein";

		public const string UniversalCredGroupName = "all";

		/// <summary>
		/// All IDs below share one fixed prefix and differ only in the last group. The first digit
		/// of that group separates the kinds: 0 for roots, 1 for fields, and 2 to 6 for locks,
		/// files, users and sessions.
		/// </summary>
		public const string FileSystemRootId = "00000000-0000-4000-a000-000000000000";

		public const string FileSystemObjectDataRoot = "00000000-0000-4000-a000-000000000003";

		public const string FieldRootId = "00000000-0000-4000-a000-000000000001";
		public const string FieldSystemId = "00000000-0000-4000-a000-000000000002";

		public const string FieldCreatedId = "00000000-0000-4000-a000-100000000001";
		public const string FieldCreatedById = "00000000-0000-4000-a000-100000000002";

		public const string FieldModifiedId = "00000000-0000-4000-a000-100000000003";
		public const string FieldModifiedById = "00000000-0000-4000-a000-100000000004";

		public const string FieldArchivedId = "00000000-0000-4000-a000-100000000005";
		public const string FieldArchivedById = "00000000-0000-4000-a000-100000000006";

		public const string FieldVersionedId = "00000000-0000-4000-a000-100000000007";
		public const string FieldVersionedById = "00000000-0000-4000-a000-100000000008";

		public const string FieldImportedId = "00000000-0000-4000-a000-100000000027";
		public const string FieldImportedById = "00000000-0000-4000-a000-100000000028";

		/// <summary>
		/// FieldExpirationDateId is declared further down. Being a const, it is already set when
		/// this list is built.
		/// </summary>
		public static readonly List<string> DateFields = new List<string>{
			Globals.FieldCreatedId,
			Globals.FieldModifiedId,
			Globals.FieldArchivedId,
			Globals.FieldVersionedId,
			Globals.FieldImportedId,
			Globals.FieldExpirationDateId,
		};

		/// <summary>
		/// Same order as the first five DateFields entries. The expiration date has no name
		/// counterpart.
		/// </summary>
		public static readonly List<string> NameFields = new List<string>{
			Globals.FieldCreatedById,
			Globals.FieldModifiedById,
			Globals.FieldArchivedById,
			Globals.FieldVersionedById,
			Globals.FieldImportedById,
		};

		/// <summary>
		/// Field suffixes are spread over several blocks and are not in numeric order, such as
		/// ...1a to ...1f and ...24 to ...28. Check every block before choosing a new suffix so
		/// that none is used twice.
		/// </summary>
		public const string FieldFilenameId = "00000000-0000-4000-a000-100000000009";
		public const string FieldStateId = "00000000-0000-4000-a000-100000000010";
		public const string FieldExpirationDateId = "00000000-0000-4000-a000-100000000011";
		public const string FieldDocumentContentId = "00000000-0000-4000-a000-100000000012";
		public const string FieldFolderId = "00000000-0000-4000-a000-100000000024";
		public const string FieldAllowReadPermission = "00000000-0000-4000-a000-100000000025";

		public const string FieldExportInformationId = "00000000-0000-4000-a000-100000000013";
		public const string FieldModifiedOnBehalfOfId = "00000000-0000-4000-a000-100000000014";
		public const string FieldArchivedOnBehalfOfId = "00000000-0000-4000-a000-100000000015";
		public const string FieldVersionedOnBehalfOfId = "00000000-0000-4000-a000-100000000016";
		public const string FieldAdditionalInformationId = "00000000-0000-4000-a000-100000000017";
		public const string FieldCreatedOnBehalfOfId = "00000000-0000-4000-a000-100000000018";
		public const string FieldMetaDataContentId = "00000000-0000-4000-a000-100000000019";

		public const string FieldEmailGroup = "00000000-0000-4000-a000-100000000020";
		/// <summary>
		/// The identifier suffixes are hexadecimal, so ...1a follows ...19.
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

		public const string UserManagementLockID = "00000000-0000-4000-a000-200000000000";

		public const string OCRPrepareUserLockID = "00000000-0000-4000-a000-300000000000";
		public const string OCRQueueUserLockID = "00000000-0000-4000-a000-300000000001";
		public const string OCRActiveUserLockID = "00000000-0000-4000-a000-300000000002";

		public const string MenuBackgroundFileID = "00000000-0000-4000-a000-400000000000";
		public const string ServerTempFolderID = "00000000-0000-4000-a000-400000000001";

		public const string SystemUserId = "00000000-0000-4000-a000-500000000000";

		public const string SystemSessionId = "00000000-0000-4000-a000-600000000000";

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

		public const string OCRUserName = "OCR";

		/// <summary>
		/// All job messages share the "bgjob_" prefix, so a prefix test matches every one of them.
		/// </summary>
		public const string BgJobStartMessage		= "bgjob_start";
		public const string BgJobFinishMessage		= "bgjob_finish";
		public const string BgJobErrorMessage		= "bgjob_error";
		public const string BgJobProgressMessage	= "bgjob_progress";
		public const string BgJobOutputMessage		= "bgjob_output";
		public const string BgJobHaltMessage		= "bgjob_halt";
		public const string BgJobCancelMessage		= "bgjob_cancel";
		public const string BgJobResumeMessage		= "bgjob_resume";

		public const UInt32 MultiFileHeaderId = 0x44414548;		// ASCII 'HEAD' (little endian)
		public const UInt32 MultiFileFooterId = 0x544F4F46;		// ASCII 'FOOT' (little endian)

		/// <summary>
		/// Per-user roaming application data folder, then the company folder, then "MelveVo".
		/// </summary>
		public static string ConfigFilePath
		{
			// Every read repeats the reflection lookup and the directory check.
			get {
				string company = "";
				// GetExecutingAssembly returns the assembly that contains this class, not the
				// application's entry assembly, so the company name comes from this library's
				// attributes.
				object[] attr = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( System.Reflection.AssemblyCompanyAttribute ), false );
				// Without an AssemblyCompany attribute, a fixed company name is used as the folder
				// name.
				if( attr.Length == 0 ) { company = "PelvoNo Dokument Management GmbH"; } else { company = ( ( System.Reflection.AssemblyCompanyAttribute )attr[ 0 ] ).Company; }

				string localapp = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
				// DirectorySeparatorChar is '\' on Windows and '/' on Unix-like systems.
				localapp += Path.DirectorySeparatorChar + company;
				localapp += Path.DirectorySeparatorChar + "MelveVo";
				// Creation errors are swallowed, so the returned path may not exist. The folder is
				// checked or created on every read.
				try { if( !Directory.Exists( localapp ) ) { Directory.CreateDirectory( localapp ); } } catch( Exception ) { }

				return localapp;
			}
		}
	}
}
