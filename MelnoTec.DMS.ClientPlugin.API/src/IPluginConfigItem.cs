/*
 * Describes one plug-in setting by caption and name, with a current value and a default, both
 * typed as object.
 */
using System.Windows.Controls;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.API
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    public enum PluginConfigItemValueType
    {
        String,

        Bool
    }

    [Obfuscation(Feature = "renaming", Exclude = true)]
    public interface IPluginConfigItem
    {
        string Caption { get; }

        string Name { get; }

        PluginConfigItemValueType ValueType { get; }

        /// <summary>
        /// Value is an object; ValueType says whether it holds a string or a bool, so a reader
        /// checks ValueType before casting.
        /// </summary>
        object Value { get; set; }

        object DefaultValue { get; }
    }
}
