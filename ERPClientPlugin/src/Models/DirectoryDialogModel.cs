using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Model for directory dialog settings
    /// </summary>
    [SimpleConfigDialog(SettingsType.Boolean, "Vorschau anzeigen", 798, PropertyNames = new string[] { "ShowPreview" })]
    internal class DirectoryDialogModel : ConfigModelBase
    {
        private static readonly String[] _attributeTranslationMarking = new String[]{
            tr._("Vorschau anzeigen")
        };

        /// <summary>
        /// Saved setting show_preview = show the preview of the directory
        /// </summary>
        [ConfigValue("show_preview", ERPConfigType.BOOLEAN, true)]
        public bool ShowPreview
        {
            // The third ConfigValue argument is true here, unlike other booleans, so the preview
            // defaults to shown.
            get { return GetValue<bool>(); }
            set { SetValue<bool>(value); }
        }
    }
}
