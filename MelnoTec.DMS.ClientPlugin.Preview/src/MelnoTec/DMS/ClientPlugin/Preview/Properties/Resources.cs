using System.Resources;

namespace MelnoTec.DMS.ClientPlugin.Preview.Properties
{
    /// <summary>
    /// The strings of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Strings are looked up under this class's full name in this assembly. GetString returns
        /// null for a missing key.
        /// </summary>
        private static readonly ResourceManager manager = new ResourceManager(typeof(Resources).FullName, typeof(Resources).Assembly);

        internal static string MailMessageFileExtension { get { return manager.GetString("MailMessageFileExtension"); } }
    }
}
