using System.Resources;

/// <summary>
/// The program's texts (Strings.resx).
/// </summary>
internal static class Strings
{
    /// <summary>
    /// The base name is the class's full name. With no namespace around the class, that is
    /// "Strings", so the embedded resources must carry that name or every lookup throws
    /// MissingManifestResourceException. Lookups follow the current UI culture and fall back to the
    /// neutral resources.
    /// </summary>
    private static readonly ResourceManager manager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);

    /// <summary>
    /// Each property reads the resource on every call, so a change of the current UI culture shows
    /// on the next read. A key that is missing from the resources gives null rather than an
    /// exception, so a typo here only surfaces as missing text. The literal key must match the
    /// entry name in Strings.resx, and renaming the property does not rename the key.
    /// </summary>
    internal static string Header_AppName { get { return manager.GetString("Header_AppName"); } }

    internal static string Header_Description { get { return manager.GetString("Header_Description"); } }

    internal static string Header_Separator { get { return manager.GetString("Header_Separator"); } }

    internal static string Header_Params { get { return manager.GetString("Header_Params"); } }

    internal static string Header_Param_Setup { get { return manager.GetString("Header_Param_Setup"); } }

    internal static string Header_Param_OnlineSetup { get { return manager.GetString("Header_Param_OnlineSetup"); } }

    internal static string Header_Param_Console { get { return manager.GetString("Header_Param_Console"); } }

    internal static string Header_Param_Config { get { return manager.GetString("Header_Param_Config"); } }

    internal static string Header_ExitCodes { get { return manager.GetString("Header_ExitCodes"); } }

    internal static string Header_ExitCodeList { get { return manager.GetString("Header_ExitCodeList"); } }

    internal static string Misc_Usage { get { return manager.GetString("Misc_Usage"); } }

    internal static string Misc_UsageExample { get { return manager.GetString("Misc_UsageExample"); } }

    internal static string Misc_DefaultInstanceName { get { return manager.GetString("Misc_DefaultInstanceName"); } }

    internal static string Misc_DefaultFilePattern { get { return manager.GetString("Misc_DefaultFilePattern"); } }

    internal static string Logging_Initialization_Failed { get { return manager.GetString("Logging_Initialization_Failed"); } }

    internal static string Logging_LogPathNotSet { get { return manager.GetString("Logging_LogPathNotSet"); } }

    internal static string InvalidConfigFile { get { return manager.GetString("InvalidConfigFile"); } }

    internal static string Config_File_Does_Not_Exist { get { return manager.GetString("Config_File_Does_Not_Exist"); } }

    internal static string Main_Unexpected_error { get { return manager.GetString("Main_Unexpected_error"); } }

    internal static string Main_Cannot_identify_service { get { return manager.GetString("Main_Cannot_identify_service"); } }

    internal static string Main_Exception_Setting_Reg_Value { get { return manager.GetString("Main_Exception_Setting_Reg_Value"); } }

    internal static string Settings_ProductFolder { get { return manager.GetString("Settings_ProductFolder"); } }

    internal static string Settings_FileName { get { return manager.GetString("Settings_FileName"); } }

    internal static string Settings_InstanceKey { get { return manager.GetString("Settings_InstanceKey"); } }

    internal static string ProcessingMode_Keep { get { return manager.GetString("ProcessingMode_Keep"); } }

    internal static string ProcessingMode_Delete { get { return manager.GetString("ProcessingMode_Delete"); } }

    internal static string ProcessingMode_Invalid { get { return manager.GetString("ProcessingMode_Invalid"); } }

    internal static string Receiver_DefaultWorkflowName { get { return manager.GetString("Receiver_DefaultWorkflowName"); } }

    internal static string Receiver_No_Docs { get { return manager.GetString("Receiver_No_Docs"); } }

    internal static string Receiver_Mail_Couldnt_be_Stored { get { return manager.GetString("Receiver_Mail_Couldnt_be_Stored"); } }

    internal static string Receiver_Generic_Error_on_Storing_Document { get { return manager.GetString("Receiver_Generic_Error_on_Storing_Document"); } }

    internal static string ErpFileImport_TaskKind { get { return manager.GetString("ErpFileImport_TaskKind"); } }

    internal static string ERP_NoTable { get { return manager.GetString("ERP_NoTable"); } }

    internal static string ERP_Trying_Import_Attachment { get { return manager.GetString("ERP_Trying_Import_Attachment"); } }

    internal static string ERP_MissingERPImportConfig { get { return manager.GetString("ERP_MissingERPImportConfig"); } }

    internal static string ERP_Couldnt_Import_Attachment_file { get { return manager.GetString("ERP_Couldnt_Import_Attachment_file"); } }

    internal static string ERP_Error_Importing_Attachment_file { get { return manager.GetString("ERP_Error_Importing_Attachment_file"); } }

    internal static string ERP_Attachment_eml_File_not_found { get { return manager.GetString("ERP_Attachment_eml_File_not_found"); } }
}
