using MahApps.Metro.IconPacks;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Icon names for the icons of the app icon pack (an icon registry looks them up by name).
    /// </summary>
    internal static class IconHelper
    {
        public static string App(PackIconApp2019Kind kind) => kind.ToString();
    }
}
