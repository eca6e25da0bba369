using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using System.Linq;

namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// The configuration of a yes/no field: a selection configuration of its two stored values
    /// (SelectionConfiguration.YesValue and NoValue), each with its icon - the form the properties
    /// editor and the search read. Its values are fixed: "add" picks the icon of the selected value.
    /// </summary>
    internal class MetaDataYesNoConfiguration : MetaDataSelectionConfiguration
    {
        public MetaDataYesNoConfiguration(IParentWindow parentWindow, bool isReadOnly, string config)
            : base(parentWindow, isReadOnly, config)
        {
            foreach (var value in new[] { SelectionConfiguration.YesValue, SelectionConfiguration.NoValue })
            {
                if (!Values.Any(a => a.Text == value))
                    Values.Add(new SelectionEntry(value, null, true, Values.Count));
            }
        }

        protected override void AddItem()
        {
            var entry = SelectedValues.FirstOrDefault();
            if (entry == null)
                return;
            IconNameSelection dialog = new IconNameSelection();
            IconNameSelectionModel model = new IconNameSelectionModel(entry.ImageName ?? string.Empty, dialog, true);
            dialog.DataContext = model;
            if (m_ParentWindow.HostDialog(dialog) == true)
                entry.ImageName = model.SelectedIconName;
        }
    }
}
