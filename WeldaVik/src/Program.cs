using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

internal sealed class Program
{
    private static IConfig m_Config = null;
    private static bool m_RunInBackground = false;

    /// <summary>
    /// Gets the global config class instance.
    /// </summary>
    public static IConfig GetConfig()
    {
        return m_Config;
    }

    private static void SetConfig(IConfig value)
    {
        m_Config = value;
    }

    /// <summary>
    /// Indicates whether or not the program runs in the background.
    /// </summary>
    public static bool IsRunInBackground()
    {
        return m_RunInBackground;
    }

    private static void SetRunInBackground(bool value)
    {
        m_RunInBackground = value;
    }

    /// <summary>
    /// Display a header (aka. help).
    /// </summary>
    static void DisplayHeader()
    {
        Console.WriteLine(Strings.Header_AppName, Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName));
        Console.WriteLine();
        Console.WriteLine(Strings.Header_Description);
        Console.WriteLine(Strings.Header_Separator);
        Console.WriteLine(Strings.Header_Params);
        Console.WriteLine(Strings.Header_Param_Setup);
        Console.WriteLine(Strings.Header_Param_OnlineSetup);
        Console.WriteLine(Strings.Header_Param_Console);
        Console.WriteLine(Strings.Header_Param_Config);
        Console.WriteLine(Strings.Header_ExitCodes);
        Console.WriteLine(Strings.Header_ExitCodeList);
        Console.WriteLine();
        Console.WriteLine(Strings.Misc_Usage);
        Console.WriteLine(Strings.Header_Separator);
        Console.WriteLine(Strings.Misc_UsageExample);
        Console.WriteLine();
    }

    /// <summary>
    /// Parse the command line and start the program.
    /// </summary>
    /// <param name="args">Command line arguments.</param>
    static int Main(string[] args)
    {
        try
        {
            InitializeProgram();
            Logging.WriteInfo(UtilityFunctions.AppInfoHeader);
        }
        catch (Exception e)
        {
            Logging.WriteError(Strings.Logging_Initialization_Failed, e);
            // Initialization failures return exit code 4, the same code used for config errors
            // below; logging listeners may not be attached yet at this point.
            return 4;
        }
        // /SETUP

        if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(CkPar.SETUP))
        {
            SetRunInBackground(false);
            // SETUP runs in the foreground with the second flag false; ONLINESETUP differs only in
            // passing true.
            return CreateProgram().ProcessItems(true, false);
        }

        // /ONLINESETUP

        if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(CkPar.ONLINESETUP))
        {
            SetRunInBackground(false);
            return CreateProgram().ProcessItems(true, true);
        }

        // /CONSOLE
        if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(CkPar.CONSOLE))
        {
            // CONSOLE uses the same flags as ONLINESETUP but marks the run as background.
            SetRunInBackground(true);
            return CreateProgram().ProcessItems(true, true);
        }
        return DefaultProgramStart();
    }

    private static ProviderRegistry CreateProgram()
    {
        return new ProviderRegistry(GetConfig());
    }

    private static int DefaultProgramStart()
    {
        string configpath = string.Empty;
        // The short form is the same switch (CommandLine files /C under CONFIG).
        if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(CkPar.CONFIG) || Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(CkPar.CONFIG_SHORT))
        {
            try
            {
                configpath = ValidateConfigPath();
            }
            catch (FileNotFoundException ex)
            {
                Logging.WriteError(Strings.InvalidConfigFile, ex);
                return 4;
            }
            catch (Exception ex)
            {
                Logging.WriteError(Strings.Main_Unexpected_error, ex);
                return 4;
            }
        }
        SetRunInBackground(true);
        // The registry write happens only after Dispatch returns, so it sees the outcome of an
        // install done by the dispatcher.
        CommandDispatcher.Dispatch(CreateProgram, DisplayHeader, null);

        // Set config file path to registry if service
        SetConfigPathToRegistry(configpath);
        return 0;
    }


    /// <summary>
    /// If a config path is specified, we will remember it for the automatic Windows service restart .
    /// </summary>
    /// <param name="configPath"></param>
    private static void SetConfigPathToRegistry(string configPath)
    {
        // Only installed Windows services can be restarted automatically.
        if (!WindowsServiceInstaller.IsServiceInstalled() || string.IsNullOrEmpty(configPath))
        {
            return;
        }
        string serviceName = ServiceNameAttribute.GetServiceNameAttribute()?.ServiceName;
        string exePath = Assembly.GetExecutingAssembly().Location;
        // Both paths are quoted so spaces in either survive as single arguments.
        string runString = $"\"{exePath}\" /CONFIG \"{configPath}\"";
        if (string.IsNullOrWhiteSpace(serviceName))
        {
            Logging.WriteError(Strings.Main_Cannot_identify_service);
            return;
        }
        try
        {
            // The service's own key, where the service control manager reads its command line; a
            // failure is logged and the program still returns 0.
            Microsoft.Win32.Registry.SetValue(
                "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + serviceName,
                "ImagePath",
                runString
            );
        }
        catch (Exception Ex)
        {
            Logging.WriteError(Strings.Main_Exception_Setting_Reg_Value, Ex);
        }
    }

    /// <summary>
    /// Prepares the environment for the main loop by loading the configuration.
    /// </summary>
    private static void InitializeProgram()
    {
        // Add ExpressionFunction for escaping strings
        ExpressionFunction.RegisterFunction("Escape", JsonEscape, 1, 1);
        ExpressionFunction.RegisterFunction("XMLEscape", XMLEscape, 1, 1);

        // Use the configuration within the specified file if the parameter was specified.
        if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(CkPar.CONFIG))
        {
            SetConfig(new XmlConfig(Singleton<CommandLine, CommandLine>.Instance[CkPar.CONFIG], 30));
        }
        else if (WindowsServiceInstaller.IsServiceInstalled() && !Environment.UserInteractive)
        {
            string configPath = Singleton<CommandLine, CommandLine>.Instance[CkPar.CONFIG];
            if (!string.IsNullOrWhiteSpace(configPath))
            {
                SetConfig(new XmlConfig(configPath, 30));
            }
        }

        // Load the default configuration in case none was specified above.
        if (GetConfig() == null)
        {
            string configPath = GetDefaultConfigPath();
            if (!string.IsNullOrEmpty(configPath))
            {
                SetConfig(new XmlConfig(configPath, 30));
            }
            else
            {
                // The timeout-only constructor is used when no config file exists in the program
                // folder.
                SetConfig(new XmlConfig(30));
            }
        }

        // Listener zum Logging im Infomodus auf der Konsole hinzufugen

        Logging.Listeners.Clear();
        SimpleConsoleTraceListener consolelistener = new SimpleConsoleTraceListener();
        Logging.Listeners.Add(consolelistener);

        // Listener zum Logging in die Logdatei hinzufugen
        AppTraceListener listener = new AppTraceListener();
        listener.ReportWriteErrors = ErrorReporting.LOG;

        if (GetConfig().HasSetting(CkCfg.LOGPATH))
            listener.LogPath = GetConfig().GetStringSetting(CkCfg.LOGPATH);
        else
        {
            Logging.WriteWarn(Strings.Logging_LogPathNotSet);
            // Without a configured log path the log file goes to the user's temp folder.
            listener.LogPath = Path.GetTempPath();
        }

        // The instance id needs the loaded config, so it is set after config loading and before
        // the file listener is added.
        SetInstallationIdName(GetConfig());

        CKTraceFilter filter = new CKTraceFilter();
        filter.AndAboveEventMask = SourceLevels.Verbose;
        listener.Filter = filter;

        Logging.Listeners.Add(listener);
    }

    private static object JsonEscape(object[] parameter)
    {
        try
        {
            // Serializing a string gives a quoted JSON literal; trimming the quotes leaves only
            // the escaped content, e.g. a"b becomes a\"b. Null input serializes to null and
            // becomes the text null.
            return (JsonSerializer.Serialize(parameter[0]?.ToString()) ?? string.Empty).Trim('\"');
        }
        catch (Exception Ex)
        {
            throw new ExpressionException("'Escape' Function failed with exception: " + Ex.Message, Ex);
        }
    }
    private static object XMLEscape(object[] parameter)
    {
        try
        {
            string raw = parameter[0]?.ToString();
            // Empty or null input is returned unchanged, so null stays null rather than becoming
            // text.
            if (string.IsNullOrEmpty(raw))
            {
                return raw;
            }

            XElement x = new XElement("text");
            x.Value = raw;

            // The element's only child is the text node, whose ToString returns the XML-escaped
            // text, e.g. a<b becomes a&lt;b.
            return x.LastNode.ToString();
        }
        catch (Exception Ex)
        {
            throw new ExpressionException("'Escape' Function failed with exception: " + Ex.Message, Ex);
        }
    }
    /// <summary>
    /// Validates the <c>Config Path</c> parameter of the command line.
    /// </summary>
    /// <returns>Validated File Path</returns>
    /// <exception cref="FileNotFoundException">Exception thrown if the parameter exists but the config file at Path does not.</exception>
    private static string ValidateConfigPath()
    {
        if (!Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(CkPar.CONFIG))
        {
            return string.Empty;
        }
        string path = Path.GetFullPath(Singleton<CommandLine, CommandLine>.Instance[CkPar.CONFIG]);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(Strings.Config_File_Does_Not_Exist, path);
        }
        // Constructing the config here surfaces parse errors before the path is stored; the
        // instance is discarded.
        _ = new XmlConfig(path, 30);

        return path;
    }
    /// <summary>
    /// Attempts to gather the Most recent Default Config location
    /// </summary>
    /// <returns>Path of latest default config file</returns>
    private static string GetDefaultConfigPath()
    {
        string lasttimeConfigPath = Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath);

        // MinValue makes any existing file win the first comparison.
        DateTime lastConfigChanged = DateTime.MinValue;
        string resultingConfig = String.Empty;

        // check for the XML config in the program folder
        FindLatestConfigFile(lasttimeConfigPath, CkCfg.DEFAULTXMLFILENAME, ref lastConfigChanged, ref resultingConfig);

        // check for old ini-config (legacy)
        FindLatestConfigFile(lasttimeConfigPath, CkCfg.DEFAULTINIFILENAME, ref lastConfigChanged, ref resultingConfig);
        return resultingConfig;
    }
    /// <summary>
    /// This finds the most recent Modified config XML or INI File
    /// </summary>
    private static void FindLatestConfigFile (string commonpath, string configfilename, ref DateTime previousModifiedDate, ref string resultConfigPath
        )
    {
        configfilename = Path.Combine(commonpath, configfilename);
        if (File.Exists(configfilename))
        {
            DateTime configlastwritedate = File.GetLastWriteTime(configfilename);
            if (configlastwritedate > previousModifiedDate)
            {
                previousModifiedDate = configlastwritedate;
                resultConfigPath = configfilename;
            }
        }
    }
    /// <summary>
    /// Instance name
    /// </summary>
    static string m_InstanceId;

    /// <summary>
    /// Gets the instance name.
    /// </summary>
    internal static string GetInstanceId()
    {
        return m_InstanceId;
    }

    private static void SetInstanceId(string value)
    {
        m_InstanceId = value;
    }

    private static void SetInstallationIdName(IConfig config)
    {
        string wfname = config.GetStringSetting(CkCfg.WORKFLOWCAPTION, string.Empty);

        // Without a workflow caption the id is derived from the stored instance name, or the
        // default name, as an 8-digit uppercase hex CRC32.
        if (string.IsNullOrEmpty(wfname))
        {
            string filename = GetInstanceNameFromSettings();

            if (string.IsNullOrEmpty(filename))
                filename = GetDefaultInstanceName();

            wfname = ComputeChecksum(filename);
        }

        SetInstanceId(wfname);
    }
    /// <summary>
    /// Computes a checksum based on the specified string value.
    /// </summary>
    /// <returns>The checksum</returns>
    private static string ComputeChecksum(string value)
    {
        // X8 pads to eight hex digits, so the id always has the same length, e.g. 0000ABCD.
        return CRC32.Compute(Encoding.UTF8.GetBytes(value)).ToString("X8");
    }

    /// <summary>
    /// Attempts to obtain the instance name from the settings file in the user's application data folder.
    /// </summary>
    /// <returns>The stored instance name or an empty string.</returns>
    private static string GetInstanceNameFromSettings()
    {
        string retVal = string.Empty;

        try
        {
            string iniPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                + Path.DirectorySeparatorChar + UtilityFunctions.ApplicationCompany
                + Path.DirectorySeparatorChar + Strings.Settings_ProductFolder
                + Path.DirectorySeparatorChar + Strings.Settings_FileName;
            IniConfig settings = new IniConfig(iniPath);
            if (settings.Sections.HasSection(CkPar.CONFIG))
            {
                IniConfig.ConfigSection section = settings.Sections[CkPar.CONFIG];
                if (section.HasValue(Strings.Settings_InstanceKey))
                    retVal = section[Strings.Settings_InstanceKey].Value;
            }
        }
        catch (Exception ex)
        {
            // Any failure reading the settings file is logged and treated as "no name stored", so
            // the default name is used.
            Logging.WriteException(ex);
        }
        return retVal;
    }
    /// <summary>
    /// Returns the fallback value for the instance name.
    /// </summary>
    /// <returns>The default instance name.</returns>
    private static string GetDefaultInstanceName()
    {
        return Strings.Misc_DefaultInstanceName;
    }
}
