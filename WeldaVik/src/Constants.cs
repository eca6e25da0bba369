/// <summary>
/// The name the program shows to the servers it logs in to, and the log line of a processed file.
/// </summary>
internal static class Constants
{
    public const string SYSTEM_VISIBLE_NAME = "WeldaVik";
    public const string LOG_PROCESS_FILE = "Processing file {0}";
}
