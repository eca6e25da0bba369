using System.Resources;

namespace MelnoTec.Common.WPF.GlobalResources
{
    /// <summary>
    /// The strings of Texts.resx, shared by the views of the plug-ins.
    /// </summary>
    public static class Texts
    {
        private static readonly ResourceManager manager = new ResourceManager(typeof(Texts).FullName, typeof(Texts).Assembly);

        public static string LoadingErrorText { get { return manager.GetString("LoadingErrorText"); } }
    }
}
