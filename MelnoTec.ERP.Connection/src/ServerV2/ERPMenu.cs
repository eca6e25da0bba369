/*
 * Maps menu configuration JSON. Each ERPMenu entry holds naming, action, indicator and view
 * references as strings, plus a hidden flag, a MenuConfigType and a nested MenuGroup array, and
 * each group holds its own MenuItem entries.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPMenu
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("tileName")]
        public string TileName { get; set; }

        [JsonPropertyName("actionName")]
        public string ActionName { get; set; }

        [JsonPropertyName("action")]
        public string Action { get; set; }

        [JsonPropertyName("actionParameter")]
        public string ActionParameter { get; set; }

        /// <summary>
        /// This id is a string, unlike the integer ids on the other payloads in this namespace.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("icon")]
        public string Icon { get; set; }

        [JsonPropertyName("indicatorAppName")]
        public string IndicatorAppName { get; set; }

        [JsonPropertyName("indicatorViewName")]
        public string IndicatorViewName { get; set; }

        [JsonPropertyName("indicatorFilter")]
        public string IndicatorFilter { get; set; }

        [JsonPropertyName("mergeGroup")]
        public string MergeGroup { get; set; }

        [JsonPropertyName("viewName")]
        public string ViewName { get; set; }

        [JsonPropertyName("appName")]
        public string AppName { get; set; }

        /// <summary>
        /// A missing "hidden" key deserializes as false.
        /// </summary>
        [JsonPropertyName("hidden")]
        public bool Hidden { get; set; }

        [JsonPropertyName("type")]
        public MenuConfigType Type { get; set; }

        /// <summary>
        /// Groups add a second level of nesting, since each MenuGroup carries its own MenuItem
        /// array, and either array stays null when its key is absent.
        /// </summary>
        [JsonPropertyName("groups")]
        public MenuGroup[] Groups { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MenuGroup
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// MergeName is a separate key next to Name, much as MergeGroup sits next to Name on
        /// ERPMenu.
        /// </summary>
        [JsonPropertyName("mergeName")]
        public string MergeName { get; set; }

        [JsonPropertyName("items")]
        public MenuItem[] Items { get; set; }
    }
}
