using System;
using System.Collections.Generic;
using System.Windows.Media;
using MelnoTec.SME.GUI;

namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// A selection field's configuration as stored (XML) in the field's Config: its values (a yes/no
    /// field: YesValue and NoValue), the icon name of each value, their order, how they are shown and
    /// whether other text may be typed.
    /// </summary>
    [Serializable]
    public class SelectionConfiguration
    {
        public const string YesValue = "1";
        public const string NoValue = "0";

        public string[] Values { get; set; } = new string[0];

        /// <summary>Icon name of the value with the same index (may be shorter than Values).</summary>
        public string[] Images { get; set; }

        public ValueSortOrder SortOrder { get; set; }

        public DisplayMode DisplayMode { get; set; }

        public bool AllowCustom { get; set; }

        /// <summary>The icon of each value that has one, drawn from its icon name.</summary>
        public Dictionary<string, ImageSource> CreateImageSourceDirectory()
        {
            var result = new Dictionary<string, ImageSource>();
            for (int i = 0; i < (Values?.Length ?? 0) && i < (Images?.Length ?? 0); i++)
            {
                if (!string.IsNullOrEmpty(Images[i]) && !result.ContainsKey(Values[i]))
                    result.Add(Values[i], IconRenderer.RenderIconToImage(Images[i], 16, 16));
            }
            return result;
        }
    }
}
