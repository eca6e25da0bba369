/*
 * Adapts the selection configuration for multiple-selection fields: it hides the display-mode
 * choice and replaces the icon-and-name dialog with a plain text prompt. Each entered value is
 * checked before the base AddItem inserts it, so values stay non-empty, unique and free of '|'.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static MelnoTec.Common.tr;

namespace TorroNix.FieldManagement.Models
{
    internal class MetaDataMultiSelectionConfiguration : MetaDataSelectionConfiguration
    {
        public MetaDataMultiSelectionConfiguration(IParentWindow parentWindow, bool isReadOnly, string config)
            : base(parentWindow, isReadOnly, config)
        {
            // Runs after the base constructor has set ShowDisplayMode to true, so this overrides
            // it.
            ShowDisplayMode = false;
        }

        protected override void AddItem()
        {
            List<TorroNix.Models.QueryStringValuesProperties> valueProperties = new List<TorroNix.Models.QueryStringValuesProperties>();
            valueProperties.Add(new TorroNix.Models.QueryStringValuesProperties()
            {
                ValueName = _("New value"),
                ExistingValues = Values.Select(a => a.Text).ToArray(),
                Criteria = IsValidMultiSelectionValue
            });

            var dialog = new TorroNix.Views.QueryStringDialog()
            {
                DialogTitle = _("Change Value"),
                Values = valueProperties.ToArray(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // A dialog result of false or null discards the input; the added entry gets no icon.
            if (m_ParentWindow.HostDialog(dialog) == true)
                AddItem(valueProperties[0].NewValue);
        }
        /// <summary>
        /// Rejects empty text, any '|' and any exact match of an existing text; the existing texts
        /// are the ones captured when the dialog opened.
        /// </summary>
        private bool IsValidMultiSelectionValue(string valueToCheck, IEnumerable<string> existingValues)
        {
            if (string.IsNullOrEmpty(valueToCheck))
                return false;

            if (valueToCheck.Contains("|"))
                return false;

            if (existingValues != null && existingValues.Contains(valueToCheck))
                return false;

            return true;
        }
    }
}
