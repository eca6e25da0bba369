/*
 * Holds the application's shared static helpers. Feature flags come lazily from an ini file beside
 * the executable and from user settings; several flags are bound to this machine by hashing them
 * with UpdateId, which is read from or written to a machine-wide settings file. The class also
 * sets up the three log listeners, builds display info for files, folders, versions and uploads,
 * and loads embedded resources with a language fallback and result caches. It wraps Win32 window
 * enumeration and focus and checks once whether WebView2 is installed. Most lazy fields are filled
 * on first access without locking; only InitEvents and HasWebView lock.
 */
using static TorroNix.BgJobs;
using TorroNix.Config;
using TorroNix.FileView.Models;
using TorroNix.Models;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DATEVconnect;
using TorroNix.DatevExport;
using MelnoTec.DMS;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Schema;
using IWin32Window = System.Windows.Forms.IWin32Window;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix;

internal static class Helper
{
	/// <summary>
	/// Wraps a raw window handle as a WinForms IWin32Window so it can be passed as an owner;
	/// ToWindow creates these and returns null instead for a zero handle.
	/// </summary>
	public class Win32Window : IWin32Window
	{
		private IntPtr _hwnd = IntPtr.Zero;

		public IntPtr Handle => _hwnd;

		public Win32Window(IntPtr handle)
		{
			_hwnd = handle;
		}
	}

	/// <summary>
	/// Signature used by FindFocusedControl to marshal itself onto the control's UI thread through
	/// BeginInvoke.
	/// </summary>
	private delegate System.Windows.Forms.Control FocusControl(System.Windows.Forms.Control parent);

	/// <summary>
	/// Cached result of ConfigPath; it is computed once from the settings provider and then reused
	/// for the rest of the process.
	/// </summary>
	private static string _ConfigPath;

	private static AppTraceListener _AppTraceListener;

	/// <summary>The folder the log files are written to (null before logging starts).</summary>
	internal static string LogDirectory => _AppTraceListener?.LogPath;

	/// <summary>
	/// Filter of the main log listener, kept so UpdateLoggingState can change its level later; it
	/// stays null until InitLog runs.
	/// </summary>
	private static CKTraceFilter _AppTraceFilter;

	/// <summary>
	/// Built and translated on the first FolderCredentials call, then reused, so the captions keep
	/// the language that was active at that moment.
	/// </summary>
	private static CredEditAction[] _FolderCredentials;

	private static CredEditAction[] _FileCredentials;

	public const string PWD_POLICY_NAME = "default";

	public const string PWD_POLICY_DISPLAY_NAME = "Standard Richtlinie";

	public const string HOME_DIR_ATTR_NAME = "DMS_USER_HOME_DIR";

	public const string EMAIL_ATTR_NAME = "EMAIL";

	public const string SECOND_FACTOR_REQUIRED_ATTRIBUTE_NAME = "SECOND_FACTOR_REQUIRED";

	public const string SECOND_FACTOR_KEY_ATTRIBUTE_NAME = "SECOND_FACTOR_KEY";

	/// <summary>
	/// Credential-to-caption map filled on the first TranslateCredential call; its captions pass
	/// through tr._ at that time.
	/// </summary>
	private static Dictionary<Credential, string> _CredEdit_Captions_en;

	/// <summary>
	/// Lazily filled by RedirectorDict from the executable's ".redirect.ini" file.
	/// </summary>
	private static Dictionary<string, string> _RedirectorDict;

	/// <summary>
	/// Set by EnsureIniConfigLoaded; each lazy configuration getter checks it and triggers the load
	/// only while it is false.
	/// </summary>
	private static bool _iniConfigLoaded = false;

	/// <summary>
	/// Null means the stored AllowedUpdate value is missing or does not match ComputeAUID for its
	/// own embedded version.
	/// </summary>
	private static short? _AllowedUpdate = null;

	private static bool _EventsInitialized = false;

	private static object _EventsMutex = new object();

	/// <summary>
	/// These defaults apply whenever the ini file or its DMSManager section lacks the matching key.
	/// </summary>
	private static bool _PacAllowed = true;

	/// <summary>
	/// Becomes true only when the stored PacUnlock setting equals the hash computed from UpdateId.
	/// </summary>
	private static bool _NewPacAllowed = false;

	private static bool _LicensedMachineLoaded = false;

	private static bool _CustomServers = true;

	private static bool _CustomCloud = true;

	private static bool _UpdateCheckDisabled = false;

	private static string _GlobalCheckoutPath = null;

	private static bool _DisableRegCheck = false;

	/// <summary>
	/// Numeric acceptance value from the ini file; it stays 0 when the key is missing.
	/// </summary>
	private static int _EulaAccepted = 0;

	private static string _MenuBackground = null;

	private static bool _SoftwareRendering = false;

	private static string _UserIniName = null;

	/// <summary>
	/// Font name, size and pixel height are filled together by the HtmlFont getter; a null name
	/// means they have not been computed yet.
	/// </summary>
	private static string _Font_Name = null;

	private static float _Font_Size = 8.25f;

	private static int _Font_Height_Px = 0;

	/// <summary>
	/// Maps special folder paths, each ending in a separator, to display names; DetectSpecialPath
	/// builds it on first use.
	/// </summary>
	private static Dictionary<string, string> _SpecialDirs = null;

	public static string DATEV_SOURCE = "DATEV";

	private static bool _DnDActive = false;

	/// <summary>
	/// Reference time for ElapsedTime; it starts at class initialisation and moves forward on every
	/// call.
	/// </summary>
	private static DateTime _ElapsedLastTime = DateTime.Now;

	/// <summary>
	/// Cached by UpdateId. The hash-bound flags (PacUnlock, LicensedMachine, AllowedUpdate) all
	/// depend on this value staying the same.
	/// </summary>
	private static string _UpdateId = null;

	/// <summary>
	/// Lazy set of warning names parsed from the IgnoredWarnings setting; it is reset to null so
	/// that it is parsed again.
	/// </summary>
	private static HashSet<string> _WarningsToIgnore = null;

	private static string _AppId = null;

	private static bool _InvalidFrameworkVersionForPlugins = false;

	/// <summary>
	/// Per-process caches keyed by fileName or "language.fileName". A null entry records a resource
	/// that was looked up and not found.
	/// </summary>
	private static Dictionary<string, System.Drawing.Image> _Resource_imageCache = new Dictionary<string, System.Drawing.Image>();

	private static Dictionary<string, ImageSource> _Resource_imageSourceCache = new Dictionary<string, ImageSource>();

	private static Dictionary<string, System.Drawing.Icon> _Resource_iconCache = new Dictionary<string, System.Drawing.Icon>();

	/// <summary>
	/// An empty set means "not scanned yet" and null means "scan failed"; see
	/// _InitializeResourceFileAssemblyList.
	/// </summary>
	private static HashSet<string> _Resource_FilesInAssembly = new HashSet<string>();

	/// <summary>
	/// Version string found in the registry by the WebView2 check; it stays null when none was
	/// found, and the dialog text depends on this.
	/// </summary>
	private static string _Wv2GivenVersion = null;

	/// <summary>
	/// Null until HasWebView runs the check once; after that it holds the result for the lifetime
	/// of the process.
	/// </summary>
	private static bool? _Wv2Checked = null;

	private static object _Wv2Mutex = new object();

	private static string _Wv2ExpectedVersion = "0.0.0.0";

	/// <summary>
	/// Raised with a null sender after EnsureIniConfigLoaded and after any of the flag setters
	/// actually changes a value.
	/// </summary>
	public static event EventHandler ConfigChanged;

	/// <summary>
	/// Win32 GetFocus reports the focused window of the calling thread's message queue only, which
	/// is why FindFocusedControl marshals onto the control's thread.
	/// </summary>
	[DllImport("user32.dll")]
	private static extern IntPtr GetFocus();

	/// <summary>
	/// Reads the DMSManager section of the executable's ini file into the static fields. It then
	/// checks the three hash-bound user settings against values recomputed from UpdateId, so
	/// copying these settings to another machine with a different UpdateId does not carry them
	/// over. It is called from the lazy getters, and every call reloads the file and raises
	/// ConfigChanged.
	/// </summary>
	private static void EnsureIniConfigLoaded()
	{
		// The ini file has the executable's name with an ".ini" extension, in the executable's
		// folder.
		IniConfig iniConfig = new IniConfig(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath) + ".ini");
		if (iniConfig.Sections.HasSection("DMSManager"))
		{
			IniConfig.ConfigSection configSection = iniConfig.Sections["DMSManager"];
			if (configSection.HasValue("AllowCustomServers"))
			{
				_CustomServers = !configSection["AllowCustomServers"].Value.ToBool();
			}
			if (configSection.HasValue("AllowCustomCloud"))
			{
				_CustomCloud = !configSection["AllowCustomCloud"].Value.ToBool();
			}
			if (configSection.HasValue("AllowPluginInstall"))
			{
				_PacAllowed = !configSection["AllowPluginInstall"].Value.ToBool();
			}
			if (configSection.HasValue("DisableUpdateCheck"))
			{
				_UpdateCheckDisabled = configSection["DisableUpdateCheck"].Value.ToBool();
			}
			if (configSection.HasValue("GlobalCheckoutPath"))
			{
				_GlobalCheckoutPath = configSection["GlobalCheckoutPath"].Value;
			}
			if (configSection.HasValue("DisableRegCheck"))
			{
				_DisableRegCheck = configSection["DisableRegCheck"].Value.ToBool();
			}
			if (configSection.HasValue("EulaAccepted"))
			{
				_EulaAccepted = int.TryParse(configSection["EulaAccepted"].Value, out int eula) ? eula : 0; // unreadable: not accepted
			}
			if (configSection.HasValue("MenuBackground"))
			{
				_MenuBackground = configSection["MenuBackground"].Value;
			}
			if (configSection.HasValue("SoftwareRendering"))
			{
				_SoftwareRendering = configSection["SoftwareRendering"].Value.ToBool();
			}
			if (configSection.HasValue("UserIniName"))
			{
				_UserIniName = configSection["UserIniName"].Value;
			}
		}
        // The flag is set before the settings checks and before ConfigChanged fires, so handlers
        // that read the getters do not trigger the load again.
        _iniConfigLoaded = true;

        // PacUnlock must equal the first 6 MD5 bytes of "Unlock-PAC:" plus UpdateId, written as 12
        // lowercase hex digits (the comparison ignores case). The NewPACAllowed setter stores
        // exactly this string.
        if (!string.IsNullOrEmpty(TorroNix.Properties.Settings.Default.PacUnlock))
		{
			byte[] bytes = MelnoTec.Common.Hash.CalculateHash("Unlock-PAC:" + Helper.UpdateId, HashType.MD5);
			string text = $"{bytes[0]:x2}{bytes[1]:x2}{bytes[2]:x2}{bytes[3]:x2}{bytes[4]:x2}{bytes[5]:x2}";
			if (TorroNix.Properties.Settings.Default.PacUnlock.Equals(text, StringComparison.InvariantCultureIgnoreCase))
			{
				_NewPacAllowed = true;
			}
		}
		// A missing LicensedMachine setting simply fails the comparison, so the flag is false.
		_LicensedMachineLoaded = string.Equals(TorroNix.Properties.Settings.Default.LicensedMachine, ComputeMachineId(), StringComparison.InvariantCultureIgnoreCase);
		_AllowedUpdate = null;
		// The value must be longer than 4 characters. Its first 4 hex digits are parsed as the
		// version, and the whole string must equal ComputeAUID of that version. Example: a stored
		// value "0005" followed by 12 hex digits gives version 5, which counts only if
		// ComputeAUID(5) produces the same string.
		if (TorroNix.Properties.Settings.Default.AllowedUpdate?.Length > 4 && short.TryParse(TorroNix.Properties.Settings.Default.AllowedUpdate.Substring(0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result) && string.Equals(TorroNix.Properties.Settings.Default.AllowedUpdate, ComputeAUID(result), StringComparison.InvariantCultureIgnoreCase))
		{
			_AllowedUpdate = result;
		}
		ConfigChanged?.Invoke(null, EventArgs.Empty);
	}

	/// <summary>
	/// Copies the top-level files of fromDir that match the wildcard into toDir, overwriting
	/// existing files. A failure on one file is logged and the loop continues; a failure while
	/// listing the folder is logged and nothing is copied.
	/// </summary>
	private static void CopyFilesFromTo(string fromDir, string toDir, string wildcard)
	{
		try
		{
			string[] files = Directory.GetFiles(fromDir, wildcard, SearchOption.TopDirectoryOnly);
			foreach (string file in files)
			{
				try
				{
					string fileName = Path.GetFileName(file);
					// Empty files are skipped, so a zero-length file never replaces an existing
					// copy in the target folder.
					if (new FileInfo(file).Length > 0L)
					{
						File.Copy(file, UtilityFunctions.PathFileCombine(toDir, fileName), overwrite: true);
					}
				}
				catch (Exception exception)
				{
					Logging.WriteError(string.Format("Could not copy file '{0}' into directory '{1}'", file, toDir));
					Logging.WriteException(exception);
				}
			}
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
	}

	/// <summary>
	/// Folder of the user settings file, taken from IniSettingsProviderEx. InitLog uses the same
	/// folder for its log files.
	/// </summary>
	public static string ConfigPath
	{
		get
		{
			if (string.IsNullOrEmpty(_ConfigPath))
			{
				_ConfigPath = Path.GetDirectoryName(new IniSettingsProviderEx().GetSettingsPath(true, true));
			}
			return _ConfigPath;
		}
	}

	/// <summary>
	/// Registers a class-wide Unloaded handler for every LoadingDecorator in the process. The lock
	/// and the flag make repeated calls harmless; without them the handler would be registered
	/// again and run once per registration.
	/// </summary>
	public static void InitEvents()
	{
		lock (_EventsMutex)
		{
			if (!_EventsInitialized)
			{
				EventManager.RegisterClassHandler(typeof(LoadingDecorator), FrameworkElement.UnloadedEvent, new RoutedEventHandler(OnSplashUnloaded));
				_EventsInitialized = true;
			}
		}
	}

	/// <summary>
	/// When a LoadingDecorator unloads while its splash screen is still shown, this clears
	/// IsSplashScreenShown. Any exception is logged rather than passed back into the routed event.
	/// </summary>
	private static void OnSplashUnloaded(object sender, RoutedEventArgs e)
	{
		if (sender is LoadingDecorator loadingDecorator)
		{
			try
			{
				// IsSplashScreenShown is nullable; null is treated as not shown.
				if (loadingDecorator.IsSplashScreenShown ?? false)
				{
					loadingDecorator.IsSplashScreenShown = false;
				}
			}
			catch (Exception exception)
			{
				Logging.WriteException(exception);
			}
		}
	}

	/// <summary>
	/// Builds the per-user folder as company and product subfolders under local or roaming AppData,
	/// plus the config file inside it.
	/// </summary>
	private static void NewConfigPath(bool local, out string path, out string fn)
	{
		path = (local ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
		path = path + Path.DirectorySeparatorChar + UtilityFunctions.ApplicationCompany;
		path = path + Path.DirectorySeparatorChar + UtilityFunctions.ApplicationProduct;
		fn = UtilityFunctions.PathFileCombine(path, "FileBoss7.config");
	}

	/// <summary>
	/// Moves the config files and logs from local AppData to roaming AppData once. It runs only
	/// while no roaming config exists and a local one does. Errors are logged, and the settings are
	/// reloaded in every case.
	/// </summary>
	internal static void CheckAndMoveConfigAndLog()
	{
		try
		{
			NewConfigPath(local: true, out var localConfigDir, out var localConfigFile);
			NewConfigPath(local: false, out var roamingConfigDir, out var roamingConfigFile);
			if (!File.Exists(roamingConfigFile) && File.Exists(localConfigFile))
			{
				if (!Directory.Exists(roamingConfigDir))
				{
					Directory.CreateDirectory(roamingConfigDir);
				}
				CopyFilesFromTo(localConfigDir, roamingConfigDir, "FileBoss7.config*");
				CopyFilesFromTo(localConfigDir, roamingConfigDir, "FileBoss*.log");
				// The local folder is renamed with a date suffix only when the config file really
				// arrived in the roaming folder. If the copy failed, the local data stays in place
				// and the migration is tried again on the next start.
				if (File.Exists(roamingConfigFile))
				{
					Directory.Move(localConfigDir, localConfigDir + "_old_" + DateTime.Now.ToString("yyyyMMdd"));
				}
			}
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		// Reload runs even after a failure or when nothing was migrated, so Settings.Default
		// re-reads whatever is now on disk.
		TorroNix.Properties.Settings.Default.Reload();
	}

	/// <summary>
	/// Every configuration getter below follows the same pattern: load the ini and settings once,
	/// then return the cached field.
	/// </summary>
	public static bool PACAllowed
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _PacAllowed;
		}
	}

	public static bool NewPACAllowed
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return PACAllowed;
		}
		// Changes take effect only when the value differs. Enabling stores the same UpdateId-based
		// digest that EnsureIniConfigLoaded checks; disabling clears it. Each change saves the
		// settings immediately and raises ConfigChanged.
		set
		{
			if (_NewPacAllowed != value)
			{
				if (value)
				{
					byte[] bytes = MelnoTec.Common.Hash.CalculateHash("Unlock-PAC:" + Helper.UpdateId, HashType.MD5);
					TorroNix.Properties.Settings.Default.PacUnlock = $"{bytes[0]:x2}{bytes[1]:x2}{bytes[2]:x2}{bytes[3]:x2}{bytes[4]:x2}{bytes[5]:x2}";
					TorroNix.Properties.Settings.Default.Save();
				}
				else
				{
					TorroNix.Properties.Settings.Default.PacUnlock = string.Empty;
					TorroNix.Properties.Settings.Default.Save();
				}
				_NewPacAllowed = value;
				ConfigChanged?.Invoke(null, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// True when the stored LicensedMachine setting equals ComputeMachineId. Setting it stores or
	/// clears that id, saves the settings and raises ConfigChanged, but only on a real change.
	/// </summary>
	public static bool LicensedMachine
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _LicensedMachineLoaded;
		}
		set
		{
			if (_LicensedMachineLoaded != value)
			{
				if (value)
				{
					TorroNix.Properties.Settings.Default.LicensedMachine = ComputeMachineId();
					TorroNix.Properties.Settings.Default.Save();
				}
				else
				{
					TorroNix.Properties.Settings.Default.LicensedMachine = string.Empty;
					TorroNix.Properties.Settings.Default.Save();
				}
				_LicensedMachineLoaded = value;
				ConfigChanged?.Invoke(null, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Returns the first 6 MD5 bytes of "FB-MachineId:" plus UpdateId as 12 lowercase hex digits,
	/// so the id follows UpdateId rather than any hardware value.
	/// </summary>
	private static string ComputeMachineId()
	{
		byte[] bytes = MelnoTec.Common.Hash.CalculateHash("FB-MachineId:" + Helper.UpdateId, HashType.MD5);
		return $"{bytes[0]:x2}{bytes[1]:x2}{bytes[2]:x2}{bytes[3]:x2}{bytes[4]:x2}{bytes[5]:x2}";
	}

	/// <summary>
	/// Setting a version stores ComputeAUID(version) and setting null clears the stored value.
	/// Either change is saved and ConfigChanged is raised only when the value differs from the
	/// cached one.
	/// </summary>
	public static short? AllowedUpdate
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _AllowedUpdate;
		}
		set
		{
			if (!_AllowedUpdate.Equals(value))
			{
				if (value.HasValue)
				{
					TorroNix.Properties.Settings.Default.AllowedUpdate = ComputeAUID(value.Value);
					TorroNix.Properties.Settings.Default.Save();
				}
				else
				{
					TorroNix.Properties.Settings.Default.AllowedUpdate = string.Empty;
					TorroNix.Properties.Settings.Default.Save();
				}
				_AllowedUpdate = value;
				ConfigChanged?.Invoke(null, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// The result is the version as 4 hex digits followed by 12 hex digits of the MD5 of
	/// "FB-Update:", the version, ":", UpdateId and the version again. Example: version 10 gives
	/// "000a" plus 12 digits. Because of this prefix, EnsureIniConfigLoaded can read the version
	/// back from a stored value.
	/// </summary>
	private static string ComputeAUID(short version)
	{
		byte[] bytes = MelnoTec.Common.Hash.CalculateHash("FB-Update:" + version + ":" + Helper.UpdateId + version, HashType.MD5);
		return $"{version:x4}{bytes[0]:x2}{bytes[1]:x2}{bytes[2]:x2}{bytes[3]:x2}{bytes[4]:x2}{bytes[5]:x2}";
	}

	public static bool CustomServersAllowed
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _CustomServers;
		}
	}

	public static bool CustomCloudAllowed
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _CustomCloud;
		}
	}

	public static bool UpdateCheckDisabled
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _UpdateCheckDisabled;
		}
	}

	public static string GlobalCheckoutPath
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _GlobalCheckoutPath;
		}
	}

	public static bool DisableRegCheck
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _DisableRegCheck;
		}
	}

	public static int EulaAccepted
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _EulaAccepted;
		}
	}

	public static string MenuBackground
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _MenuBackground;
		}
	}

	public static bool SoftwareRendering
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _SoftwareRendering;
		}
	}

	public static string UserIniName
	{
		get
		{
			if (!_iniConfigLoaded)
			{
				EnsureIniConfigLoaded();
			}
			return _UserIniName;
		}
	}

	/// <summary>
	/// Compares only Id, Num, Name, Type, Config and ReadOnly; any other members of MetaField are
	/// ignored.
	/// </summary>
	public static bool Equal(this MetaField field, MetaField compare)
	{
		if (field.Id != compare.Id || field.Num != compare.Num || field.Name != compare.Name || field.Type != compare.Type || field.Config != compare.Config || field.ReadOnly != compare.ReadOnly)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns rawText unchanged when metaField is null, is neither a boolean nor a date type, or
	/// its text does not parse. Date text is formatted in the current culture.
	/// </summary>
	public static string GetAsMetafieldDisplayText(string rawText, MetaField metaField)
	{
		string displayText = rawText;
		if (metaField?.Type == MetaField.TYPE_BOOLEAN)
		{
			displayText = TranslateBoolMetafield(rawText);
		}
		if (metaField?.Type == MetaField.TYPE_DATE_DMY || metaField?.Type == MetaField.TYPE_DATE_MDY)
		{
			// Eight digits in yyyyMMdd form are shown as a short date ("d"). Fourteen digits
			// including the time are shown as short date plus time ("g"). Anything else is left as
			// it is.
			if (DateTime.TryParseExact(rawText, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
			{
				displayText = date.ToString("d");
			}
			else if (DateTime.TryParseExact(rawText, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
			{
				displayText = dateTime.ToString("g");
			}
		}
		return displayText;
	}

	/// <summary>
	/// Replaces every occurrence of the stored true and false values, not only whole values, so
	/// surrounding text stays and a longer string can be partly translated.
	/// </summary>
	public static string TranslateBoolMetafield(string text)
	{
		text = text.Replace(MetaField.VALUE_BOOLEAN_TRUE, tr._("Ja"));
		text = text.Replace(MetaField.VALUE_BOOLEAN_FALSE, tr._("Nein"));
		return text;
	}

	public static IEnumerable<string> GetDateFields(DMSConnection conn)
	{
		return GetDateFields(conn?.Configuration);
	}

	/// <summary>
	/// Returns a fresh copy of Globals.DateFields, so callers can change it freely. "kfm2" is
	/// dropped only when a configuration exists, has a Permissions array, and that array lacks the
	/// permission.
	/// </summary>
	public static IEnumerable<string> GetDateFields(ConnectionConfiguration config)
	{
		List<string> list = Globals.DateFields.ToList();
		// Array Contains is an exact, case-sensitive match, unlike HasPermission. A null config or
		// null Permissions keeps the full list.
		if (config != null && config.Permissions?.Contains("dms.fileimport.kfm-dates") == false)
		{
			list.Remove("kfm2");
		}
		return list;
	}

	public static IEnumerable<string> GetNameFields(DMSConnection conn)
	{
		return GetNameFields(conn?.Configuration);
	}

	/// <summary>
	/// Same rule as GetDateFields: "SUBJECT" is removed under the same permission condition.
	/// </summary>
	public static IEnumerable<string> GetNameFields(ConnectionConfiguration config)
	{
		List<string> list = Globals.NameFields.ToList();
		if (config != null && config.Permissions?.Contains("dms.fileimport.kfm-dates") == false)
		{
			list.Remove("SUBJECT");
		}
		return list;
	}

	/// <summary>
	/// Reads a public property by name via reflection and returns it only when the runtime type is
	/// exactly T. A missing property, a null value, or a derived or different type all give
	/// default(T). For example, asking for long on an int property returns 0. obj must not be null.
	/// </summary>
	public static T GetPropertyValue<T>(object obj, string name)
	{
		T result = default(T);
		PropertyInfo property = obj.GetType().GetProperty(name);
		if (property != null)
		{
			object value = property.GetValue(obj, null);
			if (value != null && value.GetType() == typeof(T))
			{
				result = (T)value;
			}
		}
		return result;
	}

	public static CKVersion GetMaxVersion(this FileDataInfo info)
	{
		return new CKVersion(info.MaxVersion);
	}

	/// <summary>
	/// Checks apply in order of priority. An expiration date wins: it gives Expired if already
	/// past, otherwise Archived. Next comes OnLastVersion, then Modified when the file was modified
	/// but never imported or modified after import. Everything else counts as Created. For example,
	/// a file with a past expiration date is Expired even if it was modified.
	/// </summary>
	public static FileState GetFileState(this FileDataInfo fi)
	{
		if (fi.ExpirationDate.HasValue)
		{
			if (fi.ExpirationDate.Value < DateTime.Now)
			{
				return FileState.Expired;
			}
			return FileState.Archived;
		}
		if (fi.OnLastVersion)
		{
			return FileState.OnVersion;
		}
		// Comparing nullable DateTimes is false when Imported is null, which is why a missing
		// Imported value is checked explicitly first.
		if (fi.Modified.HasValue && (!fi.Imported.HasValue || fi.Modified > fi.Imported))
		{
			return FileState.Modified;
		}
		return FileState.Created;
	}

	public static string GetFileStateString(this FileDataInfo fi)
	{
		return fi.GetFileState() switch
		{
			FileState.Created => tr._("Neu"), 
			FileState.Modified => tr._("Geändert"), 
			FileState.OnVersion => tr._("Version"), 
			FileState.Archived => tr._("Archiv"), 
			FileState.Expired => tr._("Abgelaufen"), 
			_ => tr._("Unbekannt"), 
		};
	}

	/// <summary>
	/// Created and Modified files show no version. The other states format MaxVersion with the
	/// connection's DisplayedVersionFields, so conn must not be null for those states.
	/// </summary>
	public static string GetVersionString(this FileDataInfo fi, SystemConnection conn)
	{
		switch (fi.GetFileState())
		{
		case FileState.Created:
		case FileState.Modified:
			return string.Empty;
		case FileState.OnVersion:
		case FileState.Archived:
		case FileState.Expired:
			return CKVersion.ToString(fi.MaxVersion, 1, conn.Configuration.DisplayedVersionFields);
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Copies the notification values into a new dictionary. Add throws if Values yields the same
	/// key twice.
	/// </summary>
	public static Dictionary<string, string> GetDictionary(this Notification n)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (KeyValuePair<string, string> value in n.Values)
		{
			dictionary.Add(value.Key, value.Value);
		}
		return dictionary;
	}

	/// <summary>
	/// Matches the permission case-insensitively against the granted list. A null configuration or
	/// null Permissions counts as not granted.
	/// </summary>
	public static bool HasPermission(this ConnectionConfiguration conf, string permission)
	{
		if (conf == null || conf.Permissions == null)
		{
			return false;
		}
		string[] permissions = conf.Permissions;
		foreach (string granted in permissions)
		{
			if (permission.Equals(granted, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Probes Calibri 9pt through GDI+. When the font is not installed, GDI+ substitutes another
	/// family, so the returned Name differs and the system message-box font is used instead. Name,
	/// size and pixel height are cached together for the process.
	/// </summary>
	public static string HtmlFont
	{
		get
		{
			if (_Font_Name == null)
			{
				using (Font font = new Font("Calibri", 9f))
				{
					// This comparison is the installation check; constructing the Font itself does
					// not fail for a missing family.
					if (font.Name.Equals("Calibri", StringComparison.InvariantCultureIgnoreCase))
					{
						_Font_Name = "Calibri";
						_Font_Size = 9f;
						_Font_Height_Px = font.Height;
					}
					else
					{
						_Font_Name = System.Drawing.SystemFonts.MessageBoxFont.Name;
						_Font_Size = System.Drawing.SystemFonts.MessageBoxFont.SizeInPoints;
						_Font_Height_Px = System.Drawing.SystemFonts.MessageBoxFont.Height;
					}
				}
			}
			return _Font_Name;
		}
	}

	/// <summary>
	/// Reading HtmlFont fills the shared font cache, so this size always belongs to the same choice
	/// as the name.
	/// </summary>
	public static float HtmlFontSize
	{
		get
		{
			if (_Font_Name == null)
			{
				HtmlFont.ToString();
			}
			return _Font_Size;
		}
	}

	public static int HtmlFontSizePx
	{
		get
		{
			if (_Font_Name == null)
			{
				HtmlFont.ToString();
			}
			return _Font_Height_Px;
		}
	}

	/// <summary>
	/// Builds the hover/button info for a file: its extension icon, its name in bold, the
	/// connection plus path truncated to 50 characters, status and version, size, any lock holder,
	/// and the modification time, or the creation time when never modified.
	/// </summary>
	public static SimpleTaskButtonInfos GenFileDataHtml(FileDataInfo item, SystemConnection conn)
	{
		SimpleTaskButtonInfos simpleTaskButtonInfos = new SimpleTaskButtonInfos();
		simpleTaskButtonInfos.Image = MainActions.IconWrapper.getSystemIconForExtension(GetFileExtension(item.Name));
		simpleTaskButtonInfos.BoldText = item.Name;
		simpleTaskButtonInfos.ColoredText = UtilityFunctions.TruncatePath("[" + conn.Name + item.Path, 50);
		simpleTaskButtonInfos.SubTextLines.Add(tr._("Status: {0}", item.GetFileStateString() + " : " + item.GetVersionString(conn)));
		simpleTaskButtonInfos.SubTextLines.Add(tr._("Größe: {0}", UtilityFunctions.FormatSize((ulong)item.Size)));
		if (item.Lock != null)
		{
			simpleTaskButtonInfos.SubTextLines.Add(tr._("Gesperrt von: {0}", item.Lock.LockedBy));
		}
		if (item.Modified.HasValue)
		{
			simpleTaskButtonInfos.SubTextLines.Add(tr._("Änderung: {0}", item.Modified.Value.ToShortDateString() + " : " + item.Modified.Value.ToShortTimeString()));
		}
		else
		{
			simpleTaskButtonInfos.SubTextLines.Add(tr._("Änderung: {0}", item.Created.ToShortDateString() + " : " + item.Created.ToShortTimeString()));
		}
		return simpleTaskButtonInfos;
	}

	/// <summary>
	/// Starts a non-blocking info refresh (wait: false) for items whose info has not been loaded.
	/// For link items the refresh goes to the link's source; a null source is skipped. Other item
	/// types are ignored.
	/// </summary>
	public static void EnsureHasData(BaseItem item)
	{
		if (item is FileItem)
		{
			FileItem fileItem = (FileItem)item;
			if (!fileItem.HasInfo)
			{
				fileItem.UpdateInfo(wait: false);
			}
		}
		else if (item is FolderItem)
		{
			FolderItem folderItem = (FolderItem)item;
			if (!folderItem.HasInfo)
			{
				folderItem.UpdateInfo(wait: false);
			}
		}
		else if (item is FileLinkItem)
		{
			FileLinkItem fileLinkItem = (FileLinkItem)item;
			if (!fileLinkItem.Source?.HasInfo ?? false)
			{
				fileLinkItem.Source.UpdateInfo(wait: false);
			}
		}
		else if (item is FolderLinkItem)
		{
			FolderLinkItem folderLinkItem = (FolderLinkItem)item;
			if (!folderLinkItem.Source?.HasInfo ?? false)
			{
				folderLinkItem.Source.UpdateInfo(wait: false);
			}
		}
	}

	/// <summary>
	/// Builds the button info for a pending upload. Files get their extension icon and anything
	/// else gets the folder icon. newName overrides the displayed name when it is given.
	/// </summary>
	public static SimpleTaskButtonInfos GenUploadHtml(UploadFile file, string newName)
	{
		SimpleTaskButtonInfos simpleTaskButtonInfos = new SimpleTaskButtonInfos();
		if (file.UploadType == BgJobs.UploadType.File)
		{
			simpleTaskButtonInfos.Image = MainActions.IconWrapper.getSystemIconForExtension(GetFileExtension(file.FileName));
		}
		else
		{
			simpleTaskButtonInfos.IconName = "Icon_Folder";
		}
		simpleTaskButtonInfos.BoldText = (string.IsNullOrEmpty(newName) ? file.FileName : newName);
		if (!file.IsTempPath && !string.IsNullOrEmpty(file.Path))
		{
			simpleTaskButtonInfos.ColoredText = UtilityFunctions.TruncatePath(file.Path, 50);
		}
		// A negative Size leaves out the size line; zero is still shown.
		if (file.Size >= 0)
		{
			simpleTaskButtonInfos.SubTextLines.Add(tr._("Größe: {0}", UtilityFunctions.FormatSize((ulong)file.Size)));
		}
		if (file.Modified.HasValue)
		{
			simpleTaskButtonInfos.SubTextLines.Add(tr._("Änderung: {0}", file.Modified.Value.ToShortDateString() + " : " + file.Modified.Value.ToShortTimeString()));
		}
		return simpleTaskButtonInfos;
	}

	/// <summary>
	/// Never returns an empty string; a name without an extension yields ".", so the icon lookup
	/// always receives an extension argument.
	/// </summary>
	private static string GetFileExtension(string fileName)
	{
		string extension = Path.GetExtension(fileName);
		if (string.IsNullOrEmpty(extension))
		{
			extension = ".";
		}
		return extension;
	}

	/// <summary>
	/// Link items are first replaced by their target file or folder. newName defaults to the link's
	/// own name, so the link's name is shown rather than the target's. Returns null for item types
	/// that are not file, version or folder items.
	/// </summary>
	public static SimpleTaskButtonInfos GenButtonInfos(BaseItem item, string newName = null)
	{
		SimpleTaskButtonInfos simpleTaskButtonInfos = new SimpleTaskButtonInfos();
		// Checked before the item is replaced by its target, because after unwrapping the link
		// information is gone; it is needed to choose the link icons.
		bool isLink = item is ILinkItem;
		if (FileLinkItem.IsFileItem(item))
		{
			if (string.IsNullOrEmpty(newName))
			{
				newName = item.Name;
			}
			item = FileLinkItem.AsFileItem(item);
		}
		else if (FolderLinkItem.IsFolderItem(item))
		{
			if (string.IsNullOrEmpty(newName))
			{
				newName = item.Name;
			}
			item = FolderLinkItem.AsFolderItem(item);
		}
		if (item is FileItem)
		{
			FileItem fileItem = (FileItem)item;
			simpleTaskButtonInfos.Image = MainActions.IconWrapper.getSystemIconForExtension(GetFileExtension(fileItem.Name));
			if (isLink)
			{
				simpleTaskButtonInfos.IconName = "Icon_Link";
			}
			simpleTaskButtonInfos.BoldText = (string.IsNullOrEmpty(newName) ? fileItem.Name : newName);
			if (fileItem.DataInfo != null)
			{
				simpleTaskButtonInfos.ColoredText = UtilityFunctions.TruncatePath("[" + fileItem.Connection.Name + fileItem.DataInfo.Path, 50);
				simpleTaskButtonInfos.SubTextLines.Add(tr._("Status: {0}", fileItem.StateString + " : " + fileItem.VersionString));
				simpleTaskButtonInfos.SubTextLines.Add(tr._("Größe: {0}", UtilityFunctions.FormatSize((ulong)fileItem.Size)));
				if (fileItem.DataInfo.Lock != null)
				{
					simpleTaskButtonInfos.SubTextLines.Add(tr._("Gesperrt von: {0}", fileItem.DataInfo.Lock.LockedBy));
				}
				if (fileItem.DataInfo.Modified.HasValue)
				{
					simpleTaskButtonInfos.SubTextLines.Add(tr._("Änderung: {0}", fileItem.DataInfo.Modified.Value.ToShortDateString() + " : " + fileItem.DataInfo.Modified.Value.ToShortTimeString()));
				}
				else
				{
					simpleTaskButtonInfos.SubTextLines.Add(tr._("Änderung: {0}", fileItem.DataInfo.Created.ToShortDateString() + " : " + fileItem.DataInfo.Created.ToShortTimeString()));
				}
			}
			return simpleTaskButtonInfos;
		}
		if (item is VersionItem)
		{
			VersionItem versionItem = (VersionItem)item;
			simpleTaskButtonInfos.Image = MainActions.IconWrapper.getSystemIconForExtension(GetFileExtension(versionItem.FileName));
			simpleTaskButtonInfos.BoldText = (string.IsNullOrEmpty(newName) ? versionItem.FileName : newName);
			// The path line is shown only when the version's parent is a FileItem with loaded
			// data.
			FileItem fileItem2 = versionItem.Parent as FileItem;
			if (fileItem2 != null && fileItem2.DataInfo != null)
			{
				simpleTaskButtonInfos.ColoredText = UtilityFunctions.TruncatePath("[" + fileItem2.Connection.Name + fileItem2.DataInfo.Path, 50);
			}
			simpleTaskButtonInfos.SubTextLines.Add(tr._("Version: {0}", versionItem.Version.ToString(1, versionItem.Connection.Configuration.DisplayedVersionFields)));
			simpleTaskButtonInfos.SubTextLines.Add(tr._("Größe: {0}", UtilityFunctions.FormatSize((ulong)versionItem.Size)));
			simpleTaskButtonInfos.SubTextLines.Add(tr._("Änderung: {0}", versionItem.DateString));
			return simpleTaskButtonInfos;
		}
		if (item is FolderItem)
		{
			FolderItem folderItem = (FolderItem)item;
			if (isLink)
			{
				simpleTaskButtonInfos.IconName = "Icon_Link_Folder";
			}
			else
			{
				simpleTaskButtonInfos.IconName = "Icon_Folder";
			}
			simpleTaskButtonInfos.BoldText = (string.IsNullOrEmpty(newName) ? folderItem.Name : newName);
			if (folderItem.DataInfo != null && folderItem.DataInfo.Lock != null)
			{
				simpleTaskButtonInfos.SubTextLines.Add(tr._("Gesperrt von: {0}", folderItem.DataInfo.Lock.LockedBy));
			}
			if (folderItem.Date.HasValue)
			{
				simpleTaskButtonInfos.SubTextLines.Add(tr._("Änderung: {0}", folderItem.DateString));
			}
			return simpleTaskButtonInfos;
		}
		// Callers must handle null for any other item type.
		return null;
	}

	/// <summary>
	/// True only when the application has a main window and the foreground window belongs to this
	/// process, whichever of its windows that is.
	/// </summary>
	public static bool ApplicationIsActivated()
	{
		if (Singleton<WindowManager, WindowManager>.Instance.GetAppWindow() == null)
		{
			return false;
		}
		nint foregroundWindow = Win32.GetForegroundWindow();
		if (foregroundWindow == IntPtr.Zero)
		{
			return false;
		}
		int id = Process.GetCurrentProcess().Id;
		Win32.GetWindowThreadProcessId(foregroundWindow, out var procId);
		return procId == id;
	}

	/// <summary>
	/// Replaces a leading Desktop, Documents or temp folder with "&lt;display name&gt;" for
	/// display. Matching ignores case and uses the first special folder that matches. Null, empty
	/// or unmatched paths come back unchanged.
	/// </summary>
	public static string DetectSpecialPath(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return path;
		}
		if (_SpecialDirs == null)
		{
			_SpecialDirs = new Dictionary<string, string>();
			Environment.SpecialFolder[] source = new Environment.SpecialFolder[2]
			{
				Environment.SpecialFolder.Desktop,
				Environment.SpecialFolder.Personal
			};
			foreach (Environment.SpecialFolder specialFolder in source)
			{
				string path2 = Environment.GetFolderPath(specialFolder);
				string displayName = UtilityFunctions.GetDisplayName(specialFolder);
				if (!string.IsNullOrEmpty(path2) && !string.IsNullOrEmpty(displayName))
				{
					// Keys end with a separator, so a prefix match always ends at a folder
					// boundary and a sibling folder whose name only starts with the same letters
					// does not match.
					if (path2[path2.Length - 1] != Path.DirectorySeparatorChar)
					{
						path2 += Path.DirectorySeparatorChar;
					}
					_SpecialDirs.Add(path2, displayName);
				}
			}
			_SpecialDirs.Add(Path.GetTempPath(), tr._("Temporäres Verzeichnis"));
		}
		// The substring starts one character before the end of the key, so the separator that ends
		// the matched folder stays in the returned text.
		foreach (KeyValuePair<string, string> specialDir in _SpecialDirs)
		{
			if (path.StartsWith(specialDir.Key, StringComparison.InvariantCultureIgnoreCase))
			{
				return "<" + specialDir.Value + ">\\" + path.Substring(specialDir.Key.Length - 1);
			}
		}
		return path;
	}

	/// <summary>
	/// Deletes old logs down to 10 per kind, then registers three listeners in the settings folder.
	/// The main listener logs at Information level, or everything when ExtendedLogging is on, but
	/// drops event id 1000 and the DATEV_SOURCE source. A second listener receives only id 1000,
	/// and a third receives only DATEV_SOURCE. Call it before UpdateLoggingState or LogDirectory
	/// are used.
	/// </summary>
	public static void InitLog()
	{
		string logDirectory = Path.GetDirectoryName(new IniSettingsProviderEx().GetSettingsPath(true, true));
		if (Directory.Exists(logDirectory))
		{
			// The main logs are named yyyy-MM-dd_<assembly>.log (CKTraceListener's default name),
			// the DATEV logs yyyy-MM-dd.<assembly>.datev.HH-mm-ss.log.
			List<string> logs = new List<string>(Directory.GetFiles(logDirectory, "*_" + Assembly.GetExecutingAssembly().GetName().Name + ".log"));
			List<string> datevLogs = new List<string>(Directory.GetFiles(logDirectory, "*." + Assembly.GetExecutingAssembly().GetName().Name + ".datev.*.log"));
			LimitLogs(logs);
			LimitLogs(datevLogs);
		}
		// LogDirectory reads its path from this listener, so it is null until this line has run.
		_AppTraceListener = new AppTraceListener
		{
			LogPath = logDirectory,
			UserLogfile = false
		};
		_AppTraceFilter = new CKTraceFilter();
		_AppTraceListener.Filter = _AppTraceFilter;
		// The initial level follows ExtendedLogging; the handler added below keeps it in step with
		// later changes.
		_AppTraceFilter.AndAboveEventMask = ((!Singleton<ConfigManager, ConfigManager>.Instance.General.ExtendedLogging.Value) ? SourceLevels.Information : SourceLevels.All);
		_AppTraceFilter.DeniedIds.Add(1000);
		_AppTraceFilter.DeniedSources.Add(DATEV_SOURCE);
		// Its file name is fixed once here from the current time, so one DATEV log file is used
		// per process run.
		DatevTraceListener datevTraceListener = new DatevTraceListener
		{
			LogPath = logDirectory,
			UserLogfile = false
		};
		CKTraceFilter datevTraceFilter = new CKTraceFilter();
		datevTraceListener.Filter = datevTraceFilter;
		datevTraceFilter.AndAboveEventMask = SourceLevels.All;
		datevTraceFilter.AllowedSources.Add(DATEV_SOURCE);
		datevTraceListener.FileName = datevTraceListener.GetLogFileName(DateTime.Now);
		Singleton<ConfigManager, ConfigManager>.Instance.General.ExtendedLogging.PropertyChanged += delegate
		{
			UpdateLoggingState();
		};
		// Because of its filter this listener records only events with id 1000, which the main
		// listener rejects.
		AppTraceListener appTraceListener = new AppTraceListener
		{
			LogPath = logDirectory,
			UserLogfile = false
		};
		CKTraceFilter idTraceFilter = new CKTraceFilter();
		appTraceListener.Filter = idTraceFilter;
		idTraceFilter.AndAboveEventMask = SourceLevels.All;
		idTraceFilter.AllowedIds.Add(1000);
		Logging.Listeners.Add(_AppTraceListener);
		Logging.Listeners.Add(appTraceListener);
		Logging.Listeners.Add(datevTraceListener);
	}

	/// <summary>
	/// Deletes the oldest files until 10 remain. The list is sorted by name, and the names start
	/// with a date, so sorting puts the oldest first. For example, 13 logs lose the 3 with the
	/// earliest names. A file that cannot be deleted is still taken off the list, so the loop
	/// always ends.
	/// </summary>
	private static void LimitLogs(List<string> logs, int maxLogs = 10)
	{
		if (logs == null || !logs.Any() || maxLogs <= 0 || logs.Count <= maxLogs)
		{
			return;
		}
		// The date prefix in each name is what makes this name sort chronological.
		logs.Sort();
		while (logs.Count > 10)
		{
			string oldestLog = logs[0];
			logs.RemoveAt(0);
			try
			{
				File.Delete(oldestLog);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Reapplies the ExtendedLogging level to the main listener. It needs InitLog to have created
	/// _AppTraceFilter first.
	/// </summary>
	internal static void UpdateLoggingState()
	{
		_AppTraceFilter.AndAboveEventMask = ((!Singleton<ConfigManager, ConfigManager>.Instance.General.ExtendedLogging.Value) ? SourceLevels.Information : SourceLevels.All);
	}

	/// <summary>
	/// Rejects null, empty or blank names and any name containing a backslash or a parenthesis.
	/// </summary>
	public static bool ValidFieldName(string name)
	{
		if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
		{
			return false;
		}
		if (name.IndexOfAny(new char[3] { '\\', '(', ')' }) >= 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the cached nine folder actions. When the connection grants
	/// DMSConnection.DESTROY_ACTION, it returns a new array with DeleteVersions appended, which
	/// leaves the cached array unchanged for other connections.
	/// </summary>
	public static CredEditAction[] FolderCredentials(SystemConnection conn)
	{
		if (_FolderCredentials == null)
		{
			_FolderCredentials = new CredEditAction[9]
			{
				new CredEditAction(Credential.CreateSubfolder, tr._("Neuer Ordner"), tr._("in diesem anlegen")),
				new CredEditAction(Credential.CreateSublink, tr._("Neue Verknüpfung"), tr._("nach hier")),
				new CredEditAction(Credential.DeleteFolder, tr._("Löschen"), tr._("löschen")),
				new CredEditAction(Credential.Rename, tr._("Umbenennen"), tr._("umbenennen")),
				new CredEditAction(Credential.LinkMetaFromClipboard, tr._("Signieren"), tr._("signieren")),
				new CredEditAction(Credential.LinkMetaFromFiles, tr._("Teilen"), tr._("teilen")),
				new CredEditAction(Credential.Templates, tr._("Vorlagen"), tr._("als Vorlage speichern")),
				new CredEditAction(Credential.Sign, tr._("Dokumente hinzufügen"), tr._("in diesem Ordner")),
				new CredEditAction(Credential.WriteFolderMetaData, tr._("Metadaten"), tr._("Metadaten"))
			};
		}
		if (conn != null)
		{
			ConnectionConfiguration config = conn.Configuration;
			if (config != null && config.HasPermission(DMSConnection.DESTROY_ACTION))
			{
				// A fresh array is built on every call for such connections, so the caller may
				// change it without affecting the cache.
				return new List<CredEditAction>(_FolderCredentials)
				{
					new CredEditAction(Credential.DeleteVersions, tr._("Versionen löschen"), tr._("Versionen löschen"))
				}.ToArray();
			}
		}
		return _FolderCredentials;
	}

	/// <summary>
	/// Caption pairs are translated once on first access and shared afterwards; callers receive the
	/// same array instance each time.
	/// </summary>
	public static CredEditAction[] FileCredentials
	{
		get
		{
			if (_FileCredentials == null)
			{
				_FileCredentials = new CredEditAction[4]
				{
					new CredEditAction(Credential.LinkMetaFromClipboard, tr._("Metadaten aus Zwischenablage"), tr._("aus Zwischenablage importieren")),
					new CredEditAction(Credential.LinkMetaFromFiles, tr._("Metadaten aus Dateiliste"), tr._("aus einer Datei importieren")),
					new CredEditAction(Credential.Templates, tr._("Dateimetadaten bearbeiten"), tr._("Dateimetadaten bearbeiten")),
					new CredEditAction(Credential.Sign, tr._("Speichern unter"), tr._("speichern unter"))
				};
			}
			return _FileCredentials;
		}
	}

	/// <summary>
	/// Makes srcA end with a separator, combines it with srcB, and makes the result end with a
	/// separator. Example: "C:\a" and "b" give "C:\a\b\". If srcB is rooted, Path.Combine returns
	/// srcB, which then gets the trailing separator.
	/// </summary>
	public static string PathCombine(string srcA, string srcB)
	{
		string path = srcA;
		if (!path.EndsWith(Path.DirectorySeparatorChar.ToString() ?? ""))
		{
			path = srcA;
			srcA = path + Path.DirectorySeparatorChar;
		}
		string combined = Path.Combine(srcA, srcB);
		path = combined;
		if (!path.EndsWith(Path.DirectorySeparatorChar.ToString() ?? ""))
		{
			path = combined;
			combined = path + Path.DirectorySeparatorChar;
		}
		return combined;
	}

	/// <summary>
	/// Same as PathCombine but without the trailing separator, for paths that end in a file name;
	/// "C:\a" and "f.txt" give "C:\a\f.txt".
	/// </summary>
	public static string PathFileCombine(string srcA, string srcB)
	{
		string path = srcA;
		if (!path.EndsWith(Path.DirectorySeparatorChar.ToString() ?? ""))
		{
			path = srcA;
			srcA = path + Path.DirectorySeparatorChar;
		}
		return Path.Combine(srcA, srcB);
	}

	public static bool DnDActive
	{
		get
		{
			return _DnDActive;
		}
		set
		{
			_DnDActive = value;
		}
	}

	/// <summary>
	/// Returns the WinForms control that owns the focused window on the given control's UI thread.
	/// The result can be outside the given control's tree. From another thread the call is
	/// marshalled and waits at most 100 ms, returning null on timeout. Null is also returned when
	/// nothing has focus or the focused window is not a WinForms control.
	/// </summary>
	public static System.Windows.Forms.Control FindFocusedControl(System.Windows.Forms.Control control)
	{
		if (control == null)
		{
			return null;
		}
		if (control.InvokeRequired)
		{
			// Runs this same method on the owning thread, where InvokeRequired is false and
			// GetFocus reads that thread's focus.
			IAsyncResult asyncResult = control.BeginInvoke(new FocusControl(FindFocusedControl), control);
			if (asyncResult.AsyncWaitHandle.WaitOne(100))
			{
				return (System.Windows.Forms.Control)control.EndInvoke(asyncResult);
			}
			return null;
		}
		System.Windows.Forms.Control result = null;
		// Called on the control's own thread, because GetFocus answers only for the calling
		// thread.
		IntPtr focus = GetFocus();
		if (focus != IntPtr.Zero)
		{
			result = System.Windows.Forms.Control.FromHandle(focus);
		}
		return result;
	}

	/// <summary>
	/// Calls Exception's non-public InternalPreserveStackTrace so that the existing stack trace is
	/// kept when the exception is thrown again.
	/// </summary>
	public static void PreserveStackTrace(this Exception exception)
	{
		typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(exception, null);
	}

	/// <summary>
	/// Adds or removes the file's extension, in lower case, in the PreferOpen list and saves the
	/// config. It does nothing when the option is locked, when no extension can be derived, or when
	/// the state already matches.
	/// </summary>
	public static void SetPreferOpen(string filename, bool value)
	{
		if (!Singleton<ConfigManager, ConfigManager>.Instance.General.PreferOpen.CanModify)
		{
			return;
		}
		string extension;
		try
		{
			// Path.GetExtension throws on a null name under this NullReferenceException path and
			// on invalid characters on some frameworks; either case ends the method without a
			// change.
			extension = Path.GetExtension(filename).ToLowerInvariant();
		}
		catch
		{
			return;
		}
		if (value == PreferOpen(filename))
		{
			return;
		}
		if (value)
		{
			Singleton<ConfigManager, ConfigManager>.Instance.General.PreferOpen.Value.Add(extension);
		}
		else
		{
			Singleton<ConfigManager, ConfigManager>.Instance.General.PreferOpen.Value.Remove(extension);
		}
		Singleton<ConfigManager, ConfigManager>.Instance.Save();
	}

	/// <summary>
	/// True when the file's extension appears in PreferOpen, compared without regard to case, so
	/// ".PDF" matches a stored ".pdf". Names whose extension cannot be read return false.
	/// </summary>
	public static bool PreferOpen(string filename)
	{
		string extension;
		try
		{
			extension = Path.GetExtension(filename);
		}
		catch
		{
			return false;
		}
		return Singleton<ConfigManager, ConfigManager>.Instance.General.PreferOpen.Value.Any((string a) => a.Equals(extension, StringComparison.CurrentCultureIgnoreCase));
	}

	/// <summary>
	/// Returns the seconds since the previous call, or since class initialisation for the first
	/// call, and restarts the interval.
	/// </summary>
	public static double ElapsedTime()
	{
		DateTime now = DateTime.Now;
		TimeSpan timeSpan = now - _ElapsedLastTime;
		_ElapsedLastTime = now;
		return timeSpan.TotalSeconds;
	}

	/// <summary>
	/// Machine-wide id read from section "app", key "id", of the global settings file. If missing,
	/// a new GUID is created and written. When that write fails and a MachineId setting exists,
	/// MachineId is used instead, so the id stays the same across runs. The value is cached for the
	/// process.
	/// </summary>
	public static string UpdateId
	{
		get
		{
			if (_UpdateId == null)
			{
				_UpdateId = ReadGlobalAppSetting("app", "id");
				if (_UpdateId == null)
				{
					_UpdateId = Guid.NewGuid().ToString();
					// If the write fails and there is no MachineId, the new GUID is used for this
					// run only, and the next run creates a different one.
					if (!WriteGlobalAppSetting("app", "id", _UpdateId) && !string.IsNullOrEmpty(TorroNix.Properties.Settings.Default.MachineId))
					{
						_UpdateId = TorroNix.Properties.Settings.Default.MachineId;
					}
				}
			}
			return _UpdateId;
		}
	}

	/// <summary>
	/// Builds the config path under the all-users application data folder and creates the
	/// company/product folder if it is missing; errors while creating it are ignored. The folder is
	/// checked on every access.
	/// </summary>
	public static string GlobalSettingsFileName
	{
		get
		{
			string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			path += Path.DirectorySeparatorChar;
			path += UtilityFunctions.ApplicationCompany;
			path += Path.DirectorySeparatorChar;
			path += UtilityFunctions.ApplicationProduct;
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			catch (Exception)
			{
			}
			return path + Path.DirectorySeparatorChar + "FileBoss7.config";
		}
	}

	/// <summary>
	/// Loads the global file again on each call. Returns null for a missing section or key and logs
	/// and returns null on any error.
	/// </summary>
	public static string ReadGlobalAppSetting(string section, string setting)
	{
		if (string.IsNullOrEmpty(GlobalSettingsFileName))
		{
			return null;
		}
		try
		{
			IniConfig iniConfig = new IniConfig(GlobalSettingsFileName);
			iniConfig.Load();
			if (!iniConfig.Sections.HasSection(section))
			{
				return null;
			}
			IniConfig.ConfigSection configSection = iniConfig.Sections[section];
			if (!configSection.HasValue(setting))
			{
				return null;
			}
			return configSection[setting].Value;
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
			return null;
		}
	}

	/// <summary>
	/// Loads the global file, creates the section and key when missing or updates the existing
	/// value, then saves. The result reflects IniConfig.Save; errors are logged and give false.
	/// </summary>
	public static bool WriteGlobalAppSetting(string section, string setting, string value)
	{
		if (string.IsNullOrEmpty(GlobalSettingsFileName))
		{
			return false;
		}
		try
		{
			IniConfig iniConfig = new IniConfig(GlobalSettingsFileName);
			iniConfig.Load();
			IniConfig.ConfigSection configSection = null;
			if (!iniConfig.Sections.HasSection(section))
			{
				configSection = new IniConfig.ConfigSection(section);
				iniConfig.Sections.Add(section, configSection);
			}
			else
			{
				configSection = iniConfig.Sections[section];
			}
			if (!configSection.HasValue(setting))
			{
				configSection.Add(setting, new IniConfig.ConfigValue(setting, value));
			}
			else
			{
				configSection[setting].Value = value;
			}
			return iniConfig.Save();
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
			return false;
		}
	}

	/// <summary>
	/// Wraps a window handle as an IWin32Window owner; a zero handle gives null instead of an empty
	/// wrapper.
	/// </summary>
	public static IWin32Window ToWindow(this IntPtr hwnd)
	{
		if (hwnd == IntPtr.Zero)
		{
			return null;
		}
		return new Win32Window(hwnd);
	}

	/// <summary>
	/// Returns the common projected value when func gives equal values for every element, otherwise
	/// def. Example: values 2,2,2 give 2, and 2,3 give def. An empty source returns default(U), not
	/// def.
	/// </summary>
	public static U AllOrDefault<T, U>(this IEnumerable<T> source, U def, Func<T, U> func)
	{
		bool first = true;
		U firstValue = default(U);
		foreach (T current in source)
		{
			if (first)
			{
				firstValue = func(current);
			}
			first = false;
			U currentValue = func(current);
			if (!currentValue.Equals(firstValue))
			{
				return def;
			}
		}
		return firstValue;
	}

	/// <summary>
	/// True when func gives the same value for every element; an empty source also returns true.
	/// </summary>
	public static bool AllEqual<T, U>(this IEnumerable<T> source, Func<T, U> func)
	{
		bool first = true;
		U firstValue = default(U);
		foreach (T current in source)
		{
			if (first)
			{
				firstValue = func(current);
			}
			first = false;
			if (!func(current).Equals(firstValue))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns a new array one element longer; the input array is not changed.
	/// </summary>
	public static T[] AddEntryToArray<T>(T[] arr, T value)
	{
		List<T> list = arr.ToList();
		list.Add(value);
		return list.ToArray();
	}

	/// <summary>
	/// Returns a new array without any element equal to value, so every duplicate is removed, not
	/// only the first.
	/// </summary>
	public static T[] RemoveEntryFromArray<T>(T[] arr, T value)
	{
		return arr.Where((T a) => !a.Equals(value)).ToArray();
	}

	/// <summary>
	/// Copies the four fields into a new ColumnState, so changes to the clone do not reach the
	/// source; null gives null.
	/// </summary>
	private static ColumnState CloneColumnState(ColumnState state)
	{
		if (state == null)
		{
			return null;
		}
		return new ColumnState
		{
			Id = state.Id,
			IsSystemColumn = state.IsSystemColumn,
			SortOrder = state.SortOrder,
			Width = state.Width
		};
	}

	/// <summary>
	/// Clones each element; a null element stays null and a null sequence gives null.
	/// </summary>
	public static List<ColumnState> CloneColumnStateArr(IEnumerable<ColumnState> arr)
	{
		if (arr == null)
		{
			return null;
		}
		return arr.Select((ColumnState a) => CloneColumnState(a)).ToList();
	}

	/// <summary>
	/// Field-by-field copy of GroupData, so the clone can be changed independently of the source.
	/// </summary>
	private static GroupData CloneGroupData(GroupData gd)
	{
		if (gd == null)
		{
			return null;
		}
		return new GroupData
		{
			Deleted = gd.Deleted,
			DeletedBy = gd.DeletedBy,
			FileId = gd.FileId,
			Flags = gd.Flags,
			LastName = gd.LastName,
			SubfileId = gd.SubfileId,
			SubfileVersion = gd.SubfileVersion,
			Version = gd.Version
		};
	}

	/// <summary>
	/// Clones each element into a new array; a null input returns null.
	/// </summary>
	public static GroupData[] CloneGroupDataArr(IEnumerable<GroupData> arr)
	{
		if (arr == null)
		{
			return null;
		}
		return arr.Select((GroupData gd) => CloneGroupData(gd)).ToArray();
	}

	/// <summary>
	/// Returns the cached translated caption. Credentials without a caption fall back to their
	/// numeric value, because of the "d" format, for example "7".
	/// </summary>
	public static string TranslateCredential(Credential cred)
	{
		if (_CredEdit_Captions_en == null)
		{
			_CredEdit_Captions_en = new Dictionary<Credential, string>();
			_CredEdit_Captions_en.Add(Credential.ManageAccess, tr._("Zugriffsrechte verwalten"));
			_CredEdit_Captions_en.Add(Credential.Checkout, tr._("Sperren & Auschecken"));
			_CredEdit_Captions_en.Add(Credential.Delete, tr._("Löschen"));
			_CredEdit_Captions_en.Add(Credential.Download, tr._("Download"));
			_CredEdit_Captions_en.Add(Credential.ListView, tr._("Dateiliste ansehen"));
			_CredEdit_Captions_en.Add(Credential.MetaView, tr._("Metadaten anzeigen"));
			_CredEdit_Captions_en.Add(Credential.Read, tr._("Lesen"));
			_CredEdit_Captions_en.Add(Credential.WriteAccess, tr._("Schreiben"));
			_CredEdit_Captions_en.Add(Credential.Expire, tr._("Ablaufdatum setzen"));
			_CredEdit_Captions_en.Add(Credential.Share, tr._("Verbreiten"));
			_CredEdit_Captions_en.Add(Credential.WriteMetaData, tr._("Bearbeiten der Metadaten"));
		}
		if (_CredEdit_Captions_en.ContainsKey(cred))
		{
			return _CredEdit_Captions_en[cred];
		}
		return cred.ToString("d");
	}

	public static bool IsEmailValid(string email)
	{
		try
		{
			new MailAddress(email);
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// For a folder this starts a non-blocking info load if needed and returns the current
	/// DataInfo, which may still be null. For server and PAC items it asks the connection for the
	/// root folder "/", returning null on error. Other items give null.
	/// </summary>
	public static FolderInfo GetFolderInfo(BaseItem item)
	{
		if (item is FolderItem)
		{
			if (item is FolderItem folderItem)
			{
				if (!folderItem.HasInfo)
				{
					folderItem.UpdateInfo(wait: false);
				}
				return folderItem.DataInfo;
			}
		}
		else if (item is ServerItem || item is PACItem)
		{
			try
			{
				return item.Connection.GetFolder("/");
			}
			catch (Exception exception)
			{
				Logging.WriteException(exception);
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// Copies the stored UI state from the source item's id to the id in "to", within the state of
	/// the source connection's server user.
	/// </summary>
	public static void CopyUIState(BaseItem from, string to)
	{
		UIStateHelper.GetState(from.Connection.ServerUserId).CopyUIState(from.Id, to);
	}

	/// <summary>
	/// Parses the ';'-separated IgnoredWarnings setting once, skipping empty entries, and caches
	/// the set.
	/// </summary>
	private static HashSet<string> loadWarningsToIgnore()
	{
		if (_WarningsToIgnore == null)
		{
			_WarningsToIgnore = new HashSet<string>();
			string[] entries = TorroNix.Properties.Settings.Default.IgnoredWarnings?.Split(new char[1] { ';' });
			if (entries != null)
			{
				foreach (string entry in entries)
				{
					if (!string.IsNullOrEmpty(entry))
					{
						_WarningsToIgnore.Add(entry);
					}
				}
			}
		}
		return _WarningsToIgnore;
	}

	public static bool IsWarningIgnored(string name)
	{
		return loadWarningsToIgnore().Contains(name);
	}

	/// <summary>
	/// Persists the whole set again as a ';'-joined string, but only when the name is new, which
	/// avoids writing settings when nothing changed.
	/// </summary>
	public static void AddWarningToIgnore(string name)
	{
		if (!loadWarningsToIgnore().Contains(name))
		{
			loadWarningsToIgnore().Add(name);
			string ignoredWarnings = string.Join(";", loadWarningsToIgnore());
			TorroNix.Properties.Settings.Default.IgnoredWarnings = ignoredWarnings;
			TorroNix.Properties.Settings.Default.Save();
		}
	}

	/// <summary>
	/// Clears the stored list and drops the cache, so the next lookup parses the now-empty setting.
	/// </summary>
	public static void ResetWarningsToIgnore()
	{
		TorroNix.Properties.Settings.Default.IgnoredWarnings = null;
		TorroNix.Properties.Settings.Default.Save();
		_WarningsToIgnore = null;
	}

	/// <summary>
	/// Resets the DisableRegCheck user setting. The DisableRegCheck property above reads the ini
	/// file, not this setting.
	/// </summary>
	public static void ResetRegCheck()
	{
		TorroNix.Properties.Settings.Default.DisableRegCheck = false;
		TorroNix.Properties.Settings.Default.Save();
	}

	/// <summary>
	/// CRC32 of the MachineId setting's UTF-8 bytes as 8 lowercase hex digits, cached for the
	/// process.
	/// </summary>
	public static string AppId
	{
		get
		{
			if (_AppId == null)
			{
				_AppId = CRC32.Compute(Encoding.UTF8.GetBytes(TorroNix.Properties.Settings.Default.MachineId)).ToString("x8");
			}
			return _AppId;
		}
	}

	/// <summary>
	/// Loaded on first access and never reloaded, so later changes to the redirect file need a
	/// restart.
	/// </summary>
	public static Dictionary<string, string> RedirectorDict
	{
		get
		{
			if (_RedirectorDict == null)
			{
				_RedirectorDict = loadRedirectorDict();
			}
			return _RedirectorDict;
		}
	}

	/// <summary>
	/// Starts with one fixed entry. Every ini section whose name begins with "Redirect", ignoring
	/// case, and has non-empty "from" and "to" values adds a mapping. A later section with the same
	/// "from" value overwrites an earlier one, including the fixed entry.
	/// </summary>
	private static Dictionary<string, string> loadRedirectorDict()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary["hardcoded.redirect.url"] = "hardcoded.redirect.url.TEST";
		string redirectIniPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath) + ".redirect.ini";
		foreach (IniConfig.ConfigSection section in new IniConfig(redirectIniPath).Sections)
		{
			if (section.Name.StartsWith("Redirect", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(section["from"].Value) && !string.IsNullOrEmpty(section["to"].Value))
			{
				dictionary[section["from"].Value] = section["to"].Value;
			}
		}
		return dictionary;
	}

	public static bool InvalidFrameworkVersionForPlugins
	{
		get
		{
			return _InvalidFrameworkVersionForPlugins;
		}
		set
		{
			_InvalidFrameworkVersionForPlugins = value;
		}
	}

	/// <summary>
	/// Native callback for EnumChildWindows. It recovers the managed callback and its argument from
	/// the GCHandle passed in lParam. Returning false stops the enumeration.
	/// </summary>
	private static bool CallbackConsumer(IntPtr hWnd, IntPtr lParam)
	{
		GCHandle gCHandle = GCHandle.FromIntPtr(lParam);
		if (!(gCHandle.Target is Tuple<Func<IntPtr, object, bool>, object> tuple))
		{
			throw new InvalidCastException("GCHandle Target could not be cast as Tuple<Func<IntPtr, object, bool>, object>");
		}
		return tuple.Item1(hWnd, tuple.Item2);
	}

	/// <summary>
	/// Passes a managed callback and its argument through native code in one GCHandle. The handle
	/// is freed in finally once the synchronous enumeration returns. The delegate local stays
	/// referenced during the native call.
	/// </summary>
	public static void EnumChildWindows(IntPtr parent, Func<IntPtr, object, bool> callback, object param)
	{
		GCHandle value = GCHandle.Alloc(new Tuple<Func<IntPtr, object, bool>, object>(callback, param));
		try
		{
			Win32.Win32Callback lpEnumFunc = CallbackConsumer;
			Win32.EnumChildWindows(parent, lpEnumFunc, GCHandle.ToIntPtr(value));
		}
		finally
		{
			if (value.IsAllocated)
			{
				value.Free();
			}
		}
	}

	/// <summary>
	/// Convenience overload that drops the extra argument.
	/// </summary>
	public static void EnumChildWindows(IntPtr parent, Func<IntPtr, bool> callback)
	{
		EnumChildWindows(parent, (IntPtr a, object b) => callback(a), null);
	}

	/// <summary>
	/// Returns each window's position in the top-level enumeration, with -1 for windows that were
	/// not found. With a zero parent, Win32 EnumChildWindows enumerates top-level windows in Z
	/// order from the top, so a smaller value means higher in the stack. Enumeration stops once
	/// every window has been found.
	/// </summary>
	public static int[] GetZOrder(params IntPtr[] hWnds)
	{
		IntPtr[] wnds = hWnds;
		int[] o = new int[wnds.Length];
		for (int j = 0; j < wnds.Length; j++)
		{
			o[j] = -1;
		}
		int position = 0;
		int k = wnds.Length;
		// position counts every window visited, so the positions can be compared with each other but
		// are not dense.
		EnumChildWindows(IntPtr.Zero, delegate(IntPtr a)
		{
			// IndexOf finds only the first copy of a handle. If a handle appears twice, its second
			// slot stays -1 and the count never reaches zero, so all windows are enumerated.
			int index = Array.IndexOf(wnds, a);
			if (index != -1)
			{
				o[index] = position;
				k--;
				if (k == 0)
				{
					return false;
				}
			}
			position++;
			return true;
		});
		return o;
	}

	/// <summary>
	/// Runs synchronously on the control's dispatcher. It prefers the hosting WPF Window; otherwise
	/// it looks for the WinForms form that hosts the control through its HwndSource. Null when
	/// neither exists or the control is null.
	/// </summary>
	public static ParentWindow GetParentWindow(System.Windows.Controls.Control ctrl)
	{
		System.Windows.Controls.Control target = ctrl;
		if (target == null)
		{
			return null;
		}
		return target.Dispatcher.Invoke<ParentWindow>(delegate
		{
			Window window = Window.GetWindow(target);
			if (window != null)
			{
				return new WpfParentWindow(window);
			}
			HwndSource hwndSource = PresentationSource.FromVisual(target) as HwndSource;
			if (hwndSource == null)
			{
				return null;
			}
			System.Windows.Forms.Form form = System.Windows.Forms.Control.FromChildHandle(hwndSource.Handle)?.FindForm();
			if (form != null)
			{
				return new FormsParentWindow(form, false);
			}
			return null;
		});
	}

	/// <summary>
	/// Finds the main DMS window with the same handle as pwin and returns its progress model. Null
	/// when pwin is null or no window matches.
	/// </summary>
	public static IExtProgressStatus GetProgress(this IParentWindow pwin)
	{
		MainWindowModel mainWindowModel = null;
		if (pwin != null)
		{
			mainWindowModel = Singleton<WindowManager, WindowManager>.Instance.GetDMSWindows().FirstOrDefault((MainWindowModel a) => pwin.Handle == a.Window.Handle);
		}
		if (mainWindowModel == null)
		{
			return null;
		}
		return mainWindowModel.Progress;
	}

	/// <summary>
	/// Client language: an empty or auto-select pushed value yields the local language if one is
	/// set, otherwise auto-select. Any other pushed value wins over the local language. Application
	/// language is the pushed value or auto-select. Without pushed settings only the local language
	/// is applied. For example, pushed auto-select with local "fr" gives client "fr".
	/// </summary>
	internal static MelnoTec.DMS.Connection.Types.LanguageSettings GetLanguageSettings()
	{
		MelnoTec.DMS.Connection.Types.LanguageSettings languageSettings = new MelnoTec.DMS.Connection.Types.LanguageSettings();
		Config.LanguageSettings value = Singleton<ConfigManager, ConfigManager>.Instance.General.Languages.Value;
		string localLanguage = Singleton<ConfigManager, ConfigManager>.Instance.General.LocalLanguage?.Value;
		if (value != null)
		{
			string pushedClientLanguage = value.PushedClientLanguage;
			string applicationLanguage = value.ApplicationLanguage;
			if (string.IsNullOrWhiteSpace(pushedClientLanguage) || pushedClientLanguage.Equals(TranslationManager.AutoSelectLanguage))
			{
				if (!string.IsNullOrWhiteSpace(localLanguage))
				{
					languageSettings.ClientLanguage = localLanguage;
				}
				else
				{
					languageSettings.ClientLanguage = (string.IsNullOrWhiteSpace(pushedClientLanguage) ? TranslationManager.AutoSelectLanguage : pushedClientLanguage);
				}
			}
			else
			{
				languageSettings.ClientLanguage = (string.IsNullOrWhiteSpace(pushedClientLanguage) ? TranslationManager.AutoSelectLanguage : pushedClientLanguage);
			}
			languageSettings.ApplicationLanguage = (string.IsNullOrWhiteSpace(applicationLanguage) ? TranslationManager.AutoSelectLanguage : applicationLanguage);
		}
		else if (!string.IsNullOrWhiteSpace(localLanguage))
		{
			languageSettings.ClientLanguage = localLanguage;
		}
		return languageSettings;
	}

	/// <summary>
	/// Reads the whole resource as UTF-8 text in the current client language. A missing resource or
	/// an error gives an empty string.
	/// </summary>
	public static string GetContentOfResourceFile(string fileName, bool languageSensitive = true)
	{
		return GetContentOfResourceFile(fileName, Encoding.UTF8, languageSensitive);
	}

	public static string GetContentOfResourceFile(string fileName, Encoding encoding, bool languageSensitive = true)
	{
		try
		{
			StreamResourceInfo resourceFileInfo = GetResourceFileInfo(fileName, languageSensitive);
			if (resourceFileInfo?.Stream != null)
			{
				using StreamReader streamReader = new StreamReader(resourceFileInfo.Stream, encoding);
				return streamReader.ReadToEnd();
			}
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		return string.Empty;
	}

	/// <summary>
	/// Copies the resource into a new MemoryStream positioned at 0, which the caller owns. A
	/// missing resource or an error gives an empty stream, never null.
	/// </summary>
	public static Stream GetResourceFileAsStream(string fileName, string language = null)
	{
		MemoryStream memoryStream = new MemoryStream();
		try
		{
			StreamResourceInfo resourceFileInfo = GetResourceFileInfo(fileName, language);
			if (resourceFileInfo?.Stream != null)
			{
				resourceFileInfo.Stream.Seek(0L, SeekOrigin.Begin);
				resourceFileInfo.Stream.CopyTo(memoryStream);
				memoryStream.Seek(0L, SeekOrigin.Begin);
			}
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		return memoryStream;
	}

	/// <summary>
	/// Same copy as GetResourceFileAsStream, but returned as bytes; a missing resource gives an
	/// empty array.
	/// </summary>
	public static byte[] GetResourceFileAsByteArray(string fileName, string language = null)
	{
		using MemoryStream memoryStream = new MemoryStream();
		try
		{
			StreamResourceInfo resourceFileInfo = GetResourceFileInfo(fileName, language);
			if (resourceFileInfo?.Stream != null)
			{
				resourceFileInfo.Stream.Seek(0L, SeekOrigin.Begin);
				resourceFileInfo.Stream.CopyTo(memoryStream);
				memoryStream.Seek(0L, SeekOrigin.Begin);
			}
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		return memoryStream.ToArray();
	}

	/// <summary>
	/// Returns the cached instance, so every caller shares one Image and none may dispose it.
	/// </summary>
	public static System.Drawing.Image GetResourceFileAsImage(string fileName, string language = null)
	{
		System.Drawing.Image image = null;
		try
		{
			string key = fileName;
			if (!string.IsNullOrEmpty(language))
			{
				key = language + "." + key;
			}
			if (_Resource_imageCache.ContainsKey(key))
			{
				return _Resource_imageCache[key];
			}
			StreamResourceInfo resourceFileInfo = GetResourceFileInfo(fileName, language);
			if (resourceFileInfo?.Stream != null)
			{
				image = System.Drawing.Image.FromStream(resourceFileInfo.Stream);
			}
			// A resource that was not found is cached as null and not looked up again. An
			// exception while decoding skips this line, so a later call tries again.
			_Resource_imageCache[key] = image;
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		return image;
	}

	/// <summary>
	/// Results are frozen and cached per key, so the same ImageSource can be used from any thread.
	/// </summary>
	public static ImageSource GetResourceFileAsImageSource(string fileName, string language = null)
	{
		ImageSource imageSource = null;
		try
		{
			string key = fileName;
			if (!string.IsNullOrEmpty(language))
			{
				key = language + "." + key;
			}
			if (_Resource_imageSourceCache.ContainsKey(key))
			{
				return _Resource_imageSourceCache[key];
			}
			StreamResourceInfo resourceFileInfo = GetResourceFileInfo(fileName, language);
			if (resourceFileInfo?.Stream != null)
			{
				// The comparison is case-sensitive, so only a lower-case ".svg" goes to the SVG
				// renderer; everything else is decoded as a bitmap.
				if (string.Equals(Path.GetExtension(fileName), ".svg"))
				{
					imageSource = WpfSvgRenderer.CreateImageSource(resourceFileInfo.Stream);
				}
				else
				{
					imageSource = BitmapFrame.Create(resourceFileInfo.Stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
				}
				// Freezing makes the WPF object read-only, which allows it to be shared across
				// threads from the cache.
				imageSource.Freeze();
			}
			_Resource_imageSourceCache[key] = imageSource;
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		return imageSource;
	}

	/// <summary>
	/// Cached like the images: a missing resource is stored as null, and the shared Icon must not
	/// be disposed by callers.
	/// </summary>
	public static System.Drawing.Icon GetResourceFileAsIcon(string fileName, string language = null)
	{
		System.Drawing.Icon result = null;
		try
		{
			string key = fileName;
			if (!string.IsNullOrEmpty(language))
			{
				key = language + "." + key;
			}
			if (_Resource_iconCache.ContainsKey(key))
			{
				return _Resource_iconCache[key];
			}
			StreamResourceInfo resourceFileInfo = GetResourceFileInfo(fileName, language);
			if (resourceFileInfo?.Stream != null)
			{
				result = new System.Drawing.Icon(resourceFileInfo.Stream);
			}
			_Resource_iconCache[key] = result;
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		return result;
	}

	/// <summary>
	/// Fills the list once from the entry assembly's ".g" resources, storing keys as plain paths. A
	/// load failure sets the field to null, so the reload is never attempted again and callers get
	/// a new empty set each time. An assembly with no "/" resources leaves the set empty, which
	/// triggers a rescan on each call.
	/// </summary>
	private static HashSet<string> _InitializeResourceFileAssemblyList()
	{
		if (_Resource_FilesInAssembly != null && _Resource_FilesInAssembly.Count == 0)
		{
			try
			{
				Assembly entryAssembly = Assembly.GetEntryAssembly();
				string name = entryAssembly.GetName().Name + ".g";
				using Stream stream = entryAssembly.GetManifestResourceStream(name);
				using ResourceReader resourceReader = new ResourceReader(stream);
				_Resource_FilesInAssembly = new HashSet<string>();
				resourceReader.Cast<DictionaryEntry>().Select((DictionaryEntry a) => (string)a.Key).Where((string a) => a.StartsWith("/"))
					.ToList()
					.ForEach(delegate(string a)
					{
						_Resource_FilesInAssembly.Add(a);
					});
			}
			catch (Exception exception)
			{
				Logging.WriteError("Unable to load resource file!", exception);
				_Resource_FilesInAssembly = null;
			}
		}
		return _Resource_FilesInAssembly ?? new HashSet<string>();
	}

	/// <summary>
	/// Uses the current client language when languageSensitive is true; otherwise the base file is
	/// loaded without language suffixes.
	/// </summary>
	private static StreamResourceInfo GetResourceFileInfo(string name, bool languageSensitive)
	{
		string language = (languageSensitive ? GetLanguageSettings().ClientLanguage : null);
		return GetResourceFileInfo(name, language);
	}

	/// <summary>
	/// Looks for "/Ressources/" plus name in the entry assembly's WPF resources. Candidates that
	/// fail to load are dropped from the known-file set so they are not tried again. Null means
	/// even the base file is missing or an error occurred.
	/// </summary>
	private static StreamResourceInfo GetResourceFileInfo(string name, string language)
	{
		try
		{
			// Example: name "help.html" with language "de-DE" tries "/Ressources/help_de-DE.html",
			// then "/Ressources/help_de.html", then "/Ressources/help.html".
			string resourcePath = "/Ressources/" + name;
			StreamResourceInfo streamResourceInfo = null;
			if (!string.IsNullOrWhiteSpace(language))
			{
				string fallbackLanguageName = (new CultureInfo("en-US")).Name;
				CultureInfo cultureInfo;
				try
				{
					cultureInfo = new CultureInfo(language);
				}
				catch
				{
					Logging.WriteError("Illegal Client-Language {0} reported on GetResourceFileInfo!", language);
					cultureInfo = CultureInfo.GetCultureInfo(fallbackLanguageName);
				}
				// English (en-US or its neutral parent), the invariant culture and invalid
				// language names go straight to the base file; no suffix is tried for them.
				if (!cultureInfo.Equals(CultureInfo.GetCultureInfo(fallbackLanguageName)) && !cultureInfo.Parent.Equals(CultureInfo.GetCultureInfo(fallbackLanguageName)) && !cultureInfo.Equals(CultureInfo.InvariantCulture))
				{
					// The language string is used exactly as given first, before its normalized
					// culture name.
					string suffixedFileName = GetSuffixedFileName(resourcePath, language, '_');
					if (_InitializeResourceFileAssemblyList().Contains(suffixedFileName))
					{
						try
						{
							streamResourceInfo = Application.GetResourceStream(new Uri(suffixedFileName, UriKind.Relative));
							if (streamResourceInfo != null)
							{
								return streamResourceInfo;
							}
						}
						catch (IOException)
						{
						}
						// Reached when loading failed, so this candidate is dropped from the
						// known-file set.
						_InitializeResourceFileAssemblyList().Remove(suffixedFileName);
					}
					// The culture-name candidate is added without checking the known-file set; a
					// failed load just falls through to the next candidate.
					List<Uri> list = new List<Uri>();
					list.Add(new Uri(GetSuffixedFileName(resourcePath, cultureInfo.Name, '_'), UriKind.Relative));
					CultureInfo[] cultures2 = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
					CultureInfo[] cultures3 = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
					// A specific culture also tries its neutral parent, for example "de" after
					// "de-DE". A neutral culture tries every specific child that exists in the
					// assembly, for example "de-AT" or "de-DE" after "de".
					if (cultures2.Contains(cultureInfo))
					{
						string parentSuffixedFileName = GetSuffixedFileName(resourcePath, cultureInfo.Parent.Name, '_');
						if (_InitializeResourceFileAssemblyList().Contains(parentSuffixedFileName))
						{
							list.Add(new Uri(parentSuffixedFileName, UriKind.Relative));
						}
					}
					else if (cultures3.Contains(cultureInfo))
					{
						IEnumerable<Uri> enumerable = from x in from x in cultures2.Where((CultureInfo x) => x.Parent.Equals(cultureInfo))
								select GetSuffixedFileName(resourcePath, x.Name, '_')
							where _InitializeResourceFileAssemblyList().Contains(x)
							select new Uri(x, UriKind.Relative);
						if (enumerable != null && enumerable.Any())
						{
							list.AddRange(enumerable);
						}
					}
					foreach (Uri item in list)
					{
						try
						{
							streamResourceInfo = Application.GetResourceStream(item);
							if (streamResourceInfo != null)
							{
								return streamResourceInfo;
							}
						}
						catch
						{
						}
						// Failed candidates are removed from the set so that later lookups skip
						// them.
						_InitializeResourceFileAssemblyList().Remove(item.ToString());
					}
					Logging.WriteWarn("Resource file '" + name + "' in language '" + cultureInfo.EnglishName + "' is missing!");
				}
			}
			// Base file without a suffix. A missing file is logged as an error and null is
			// returned.
			Uri uri = new Uri(resourcePath, UriKind.Relative);
			try
			{
				return Application.GetResourceStream(uri);
			}
			catch (IOException)
			{
				Logging.WriteError("Fallback resource file '" + name + "' is missing!", Array.Empty<object>());
			}
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		return null;
	}

	/// <summary>
	/// Inserts sep and suffix before the last dot, or appends them when there is no dot. Example:
	/// "/Ressources/a.b.txt", "fr", '_' gives "/Ressources/a.b_fr.txt". An empty file name gives an
	/// empty string; an empty suffix returns the name unchanged.
	/// </summary>
	private static string GetSuffixedFileName(string fileName, string suffix, char sep)
	{
		if (string.IsNullOrWhiteSpace(fileName))
		{
			return string.Empty;
		}
		if (string.IsNullOrWhiteSpace(suffix))
		{
			return fileName;
		}
		int dotIndex = fileName.LastIndexOf('.');
		string baseName = ((dotIndex >= 0) ? fileName.Substring(0, dotIndex) : fileName);
		string extension = ((dotIndex >= 0) ? fileName.Substring(dotIndex) : string.Empty);
		return baseName + sep + suffix + extension;
	}

	/// <summary>
	/// Returns the cached WebView2 check. When it fails, a dialog hosted on parent explains what is
	/// missing. Any exception, including a null parent, is logged and treated as false.
	/// </summary>
	public static bool EnsureHasWebView(IParentWindow parent)
	{
		try
		{
			bool hasWebView = HasWebView();
			if (!hasWebView)
			{
				string detailInfo = GetDialogInfoText();
				string message = getFormattedInfoText();
				SimpleTaskDialogModel simpleTaskDialogModel = new SimpleTaskDialogModel(tr._("Erforderliche Komponente fehlt!"));
				SimpleTaskControl control = new SimpleTaskHTMLLabel
				{
					Text = detailInfo,
					Description = message
				};
				simpleTaskDialogModel.AddControl(control);
				SimpleTaskDialog simpleTaskDialog = new SimpleTaskDialog
				{
					DataContext = simpleTaskDialogModel
				};
				parent.HostDialog(simpleTaskDialog);
			}
			return hasWebView;
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
			return false;
		}
	}

	/// <summary>
	/// Chooses the text for "not installed" when no registry version was found, or for "outdated"
	/// otherwise. It relies on HasWebView having filled _Wv2GivenVersion first.
	/// </summary>
	private static string GetDialogInfoText()
	{
		if (string.IsNullOrEmpty(_Wv2GivenVersion))
		{
			return tr._("Die Plugins werden beim Öffnen und Speichern der Dokumente benötigt. Ohne die Laufzeitkomponente <a href=\"https://developer.microsoft.com/en-us/microsoft-edge/webview2/\">Microsoft Edge WebView2 Runtime</a> stehen diese Funktionen im FileBoss Client nicht zur Verfügung.");
		}
		return tr._("Die Plugins werden beim Öffnen und Speichern der Dokumente benötigt. Mit der veralteten Version der Laufzeitkomponente <a href=\"https://developer.microsoft.com/en-us/microsoft-edge/webview2/\">Microsoft Edge WebView2 Runtime</a> stehen diese Funktionen im FileBoss Client nicht oder nur eingeschränkt zur Verfügung.");
	}

	/// <summary>
	/// The outdated variant adds the installed and the required version numbers to the message.
	/// </summary>
	private static string getFormattedInfoText()
	{
		if (string.IsNullOrEmpty(_Wv2GivenVersion))
		{
			return tr._("Info: Auf Ihrem Rechner ist die Laufzeitkomponente <a href=\"https://developer.microsoft.com/en-us/microsoft-edge/webview2/\">Microsoft Edge WebView2 Runtime</a> <b>nicht</b> in der erforderlichen Version installiert.") + "<br/><br/>" + tr._("Mit dem Installieren dieser Komponente erhalten Sie alle Funktionen der FileBoss Plugins in Ihrer Software-Anwendung.<br/><br/>Lassen Sie sich die aktuelle Microsoft Edge WebView2 Runtime von unserem BOSS Support per Teamviewer auf Ihren Rechner installieren oder bestellen Sie die Installationsdatei des {0}", "<a href=\"https://support.example\">BOSS Supports</a>");
		}
		string message = tr._("Info: Auf Ihrem Rechner ist die Laufzeitkomponente <a href=\"https://developer.microsoft.com/en-us/microsoft-edge/webview2/\">Microsoft Edge WebView2 Runtime</a> <b>nicht</b> in der erforderlichen Version installiert.");
		message = message + "<br/><br/>" + tr._("Installierte Version") + " : " + _Wv2GivenVersion;
		message = message + "<br/>" + tr._("Erforderliche Version") + " : " + _Wv2ExpectedVersion;
		message = message + "<br/><br/>" + tr._("Führen Sie das Microsoft Edge WebView2 Runtime Installer Paket aus, um die aktuelle Laufzeitkomponente zu installieren. Danach wird die fehlende Microsoft Edge WebView2 Runtime in der aktuellen Version mit den passenden Update-Dateien installiert.<br/><br/>Lassen Sie sich die aktuelle Microsoft Edge WebView2 Runtime von unserem BOSS Support per Teamviewer auf Ihren Rechner installieren oder bestellen Sie die Installationsdatei des {0}", "<a href=\"https://support.example\">BOSS Supports</a>");
		return message;
	}

	/// <summary>
	/// Double-checked lock: the registry is read at most once per process, so installing WebView2
	/// later needs a restart before it is detected.
	/// </summary>
	public static bool HasWebView()
	{
		if (!_Wv2Checked.HasValue)
		{
			lock (_Wv2Mutex)
			{
				if (!_Wv2Checked.HasValue)
				{
					_Wv2Checked = _CheckForWebView2Installation();
				}
			}
		}
		return _Wv2Checked.Value;
	}

	/// <summary>
	/// Reads the runtime version from the current user key first and the machine key second. It
	/// returns true only when that version is higher than _Wv2ExpectedVersion. No version or an
	/// error logs a warning and gives false.
	/// </summary>
	private static bool _CheckForWebView2Installation()
	{
		try
		{
			string registryVersion = _WVGetRegistryEntry(Registry.CurrentUser);
			if (string.IsNullOrEmpty(registryVersion))
			{
				registryVersion = _WVGetRegistryEntry(Registry.LocalMachine);
			}
			if (!string.IsNullOrEmpty(registryVersion))
			{
				_Wv2GivenVersion = registryVersion;
				Logging.WriteInfo("Windows Registry gibt aus, dass die Anwendung Microsoft.Web.WebView2.Wpf auf dem Rechner in folgender Version installiert sein sollte: " + registryVersion);
				Logging.WriteInfo("WebView2 Anforderungsversion: " + _Wv2ExpectedVersion);
				CKVersion installedVersion = new CKVersion(registryVersion);
				CKVersion expectedVersion = new CKVersion(_Wv2ExpectedVersion);
				// An outdated version returns false without the "not installed" warning, but
				// _Wv2GivenVersion is kept so the dialog can show the outdated text.
				if (installedVersion.IsHigher(expectedVersion))
				{
					return true;
				}
				return false;
			}
		}
		catch (Exception exception)
		{
			Logging.WriteException(exception);
		}
		Logging.WriteWarn("Die Anwendung Microsoft.Web.WebView2.Wpf scheint nicht auf dem Rechner installiert zu sein! Kann keine gebundenen WebView Controls verwenden!");
		return false;
	}

	/// <summary>
	/// Returns the "pv" value of the given key. A missing key or a value that is not a string gives
	/// null.
	/// </summary>
	private static string _WVGetRegistryEntry(RegistryKey registry, string subKey = "SOFTWARE\\Microsoft\\EdgeUpdate\\Clients\\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}")
	{
		return registry.OpenSubKey(subKey)?.GetValue("pv") as string;
	}

	public static void Checkpoint(string msg = null, [CallerFilePath] string path = null, [CallerLineNumber] int? line = null, [CallerMemberName] string member = null)
	{
	}

	public static void ResetTimers()
	{
	}
}
