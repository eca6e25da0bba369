using System.Reflection;

namespace TorroNix.Config
{
    /// <summary>
    /// The client itself as the plug-in of an office action link: the add-in hands such links back to the client
    /// under this name (the local actions are written with it, see DMSOutlookActionLinkModel).
    /// </summary>
    internal static class MelveVoPlugin
    {
        public static readonly AssemblyName PluginName = new AssemblyName("MelveVo");
    }
}
