using System.Linq;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP;

namespace MelnoTec.ERP
{
    /// <summary>
    /// Registers the plug-in's own icon names (its icon name constants) in the global icon registry.
    /// The image files are not part of the plug-in's sources, so each name stands for the empty icon.
    /// </summary>
    internal static class AdditionalIcons
    {
        private static bool alreadyRegistered;

        public static void RegisterIcons()
        {
            if (alreadyRegistered)
                return;

            var names = new[] { typeof(ApplicationImageNames), typeof(MelnoTecIcons), typeof(IconNames), typeof(KnownIconNames), typeof(FileImageName) }
                .SelectMany(t => t.GetFields()).Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue()).Distinct();
            foreach (var name in names)
            {
                Icons.RegisterCustomIcon(new IconInfo(name) { Path = Icons.EmptyIcon.Path });
            }

            alreadyRegistered = true;
        }
    }
}
