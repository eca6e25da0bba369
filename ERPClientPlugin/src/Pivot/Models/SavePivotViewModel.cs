/*
 * Backs a dialog that saves a pivot layout, either under a new name or over an existing
 * configuration. DevExpress pairs the Save command with CanSave by name, so Save is enabled only
 * when CanSave's rules hold. Save only closes the window; the chosen name or configuration stays
 * in this model's properties.
 */
using MelnoTec.Common.WPF;
using DevExpress.Mvvm.DataAnnotations;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    internal class SavePivotViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Starts empty and is never filled here; while it stays empty, any non-blank new name
        /// passes the duplicate check.
        /// </summary>
        public List<PivotViewConfiguration> ExistingConfigurations { get; } = new List<PivotViewConfiguration>();

        public SavePivotViewModel()
        {

        }

        public MelnoTec.SME.GUI.ISMEHelperService HelperService => this.GetService<MelnoTec.SME.GUI.ISMEHelperService>();

        public PivotViewConfiguration SelectedViewConfiguration { get { return this.GetValue<PivotViewConfiguration>(); } set { this.SetValue(value); } }
        public bool NewView { get { return this.GetValue<bool>(); } set { this.SetValue(value); } }
        public string NewViewName { get { return this.GetValue<string>(); } set { this.SetValue(value); } }

        [Command]
        public void Save()
        {
            // Setting DialogResult to true closes the dialog and reports that saving was
            // confirmed.
            this.HelperService.CurrentWindow.DialogResult = true;
        }

        public bool CanSave()
        {
            if (this.NewView)
            {
                // A new name must be non-blank and must not equal an existing configuration name
                // exactly; the comparison is case sensitive.
                return (string.IsNullOrWhiteSpace(this.NewViewName) == false) && this.ExistingConfigurations.Any(c => c.Name == this.NewViewName) == false;
            }
            else
            {
                // Overwriting requires an existing configuration to be chosen.
                return this.SelectedViewConfiguration != null;
            }
        }
    }
}
