using System.Resources;

namespace MelnoTec.DMS.ClientPlugin.ExeActions
{
    /// <summary>
    /// Texts of the exe actions dialog (tr.resx): the start button before and after a run, the cancel button.
    /// </summary>
    public static class tr
    {
        private static readonly ResourceManager manager = new ResourceManager(typeof(tr).FullName, typeof(tr).Assembly);

        public static string ExeActions_Run { get { return manager.GetString("ExeActions_Run"); } }

        public static string ExeActions_Repeat { get { return manager.GetString("ExeActions_Repeat"); } }

        public static string ExeActions_Cancel { get { return manager.GetString("ExeActions_Cancel"); } }
    }
}
