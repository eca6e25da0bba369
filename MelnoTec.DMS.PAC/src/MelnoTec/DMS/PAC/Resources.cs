using System.Resources;

namespace MelnoTec.DMS.PAC
{
    /// <summary>
    /// The strings of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Resources are looked up under this class's full name in its own assembly, so renaming or
        /// moving the class breaks every lookup below.
        /// </summary>
        private static readonly ResourceManager manager = new ResourceManager(typeof(Resources).FullName, typeof(Resources).Assembly);

        internal static string _000295 { get { return manager.GetString("_000295"); } }

        internal static string _000898 { get { return manager.GetString("_000898"); } }

        internal static string _000958 { get { return manager.GetString("_000958"); } }

        internal static string _000961 { get { return manager.GetString("_000961"); } }

        internal static string _000983 { get { return manager.GetString("_000983"); } }
    }
}
