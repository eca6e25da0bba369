/*
 * Status entries a plug-in reports: a name with text, and a variant that adds a progress range.
 */
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.API
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    public interface IPluginStatusItem
    {
        string Name { get; }

        string Text { get; }
    }

    [Obfuscation(Feature = "renaming", Exclude = true)]
    public interface IPluginStatusItemWithProgress : IPluginStatusItem
    {
        /// <summary>
        /// Progress is CurrentValue within MinValue..MaxValue; for example, 0, 200 and 50 mean a
        /// quarter done.
        /// </summary>
        int MinValue { get; }

        int MaxValue { get; }

        int CurrentValue { get; }
    }
}
