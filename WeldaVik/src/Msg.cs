using System.Resources;

/// <summary>
/// The messages of the job loop (Msg.resx).
/// </summary>
internal static class Msg
{
    /// <summary>
    /// The resource base name is the class's full name; GetString returns null for a missing key.
    /// </summary>
    private static readonly ResourceManager manager = new ResourceManager(typeof(Msg).FullName, typeof(Msg).Assembly);

    internal static string PROCESS_SERVICE { get { return manager.GetString("PROCESS_SERVICE"); } }

    internal static string PROCESS_ENDSERVICE { get { return manager.GetString("PROCESS_ENDSERVICE"); } }

    internal static string PROCESS_ABORT { get { return manager.GetString("PROCESS_ABORT"); } }

    internal static string MESSAGE_SERVICE_NOTHING { get { return manager.GetString("MESSAGE_SERVICE_NOTHING"); } }
}
