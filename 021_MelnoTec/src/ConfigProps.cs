/// <summary>
/// Setting names of a job's DMS section (user name and password as 019's ConsoleLoginHandler reads
/// them), of the plug-in settings handed to the DMS login, and the
/// variable that holds an imported file's path.
/// </summary>
internal static class ConfigProps
{
    public const string DMS = "DMS";
    public const string URI = "uri";
    public const string User = "username";
    public const string Password = "password";
    public const string DefaultLanguage = "DefaultLanguage";

    public const string PluginConfig = "PluginConfig";
    public const string PluginConfigEntry = "Entry";
    public const string PluginConfigKey = "Key";
    public const string PluginConfigKey_C4A_ERP = "C4A.ERP";
    public const string PluginConfigDefaultValue_ERP = "1";
    public const string PluginConfigKey_C4A_BAF = "C4A.BAF";
    public const string PluginConfigKey_C4A_RestApiToken = "C4A.RestApiToken";

    public const string File_FileName = "File.FileName";

    public static class PAC
    {
        public const string PublicRSAKey = "PublicRSAKey";
    }
}
