/// <summary>
/// Setting names of the program's settings file and of its jobs, and the default file names.
/// </summary>
internal static class CkCfg
{
    public const string DEFAULTXMLFILENAME = "WeldaVik.cfg";
    public const string DEFAULTINIFILENAME = "WeldaVik.ini";
    public const string LOGPATH = "LogPath";
    public const string WORKFLOWCAPTION = "WorkflowCaption";
    public const string PROCESSINGMODE = "ProcessingMode";
    public const string TABLE = "Table";
    public const string IMPORTCONFIG = "ImportConfig";
    public const string IMPORTPATH = "ImportPath";
}
