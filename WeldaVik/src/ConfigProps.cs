/// <summary>
/// Setting names of a job's DMS section (user name and password as 019's ConsoleLoginHandler reads
/// them) and of the plug-in settings handed to the DMS login.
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
    // The session id and token as the server hands them to the ERP and BAF plug-ins (026's and
    // 016's ConnectionAddon read the same names).
    public const string PluginConfigKey_SessionId = "session_id";
    public const string PluginConfigKey_BearerToken = "bearer_token";

    public static class PAC
    {
        public const string PublicRSAKey = "PublicRSAKey";
    }
}
