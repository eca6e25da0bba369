/// <summary>
/// The program's command-line switches.
/// </summary>
internal static class CkPar
{
    public const string SETUP = "SETUP";
    public const string ONLINESETUP = "ONLINESETUP";
    public const string CONSOLE = "CONSOLE";
    public const string CONFIG = "CONFIG";
    public const string CONFIG_SHORT = "C";
}
