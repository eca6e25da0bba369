using System.Collections.Generic;
using System.Windows;
using System.Xaml;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using DevExpress.Mvvm;

namespace MelnoTec.SME.GUI.Models
{
    /// <summary>
    /// View model for the record picker dialog; single or multiple selection is chosen with
    /// MultiSelection.
    /// </summary>
    public class EntityPickerModel : ViewModelBase
    {
        public EntityPickerModel()
        {
            // OK closes the dialog with a true result only when a helper service and its window
            // are present; otherwise it does nothing.
            this.OkCommand = new DelegateCommand(() =>
            {
                if (this.HelperService?.CurrentWindow != null)
                {
                    this.HelperService.CurrentWindow.DialogResult = true;
                }
            }, () =>
            {
                // OK is enabled only when SelectedObject is set, even in multiselect mode where
                // SelectedObjects is the list that is filled.
                return this.SelectedObject != null;
            });
        }

        public ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

        /// <summary>
        /// Gets or sets a list of objects to display (recent documents or search result)
        /// </summary>
        public IEnumerable<ICredentialObject> CredObjects
        {
            get => this.GetValue<IEnumerable<ICredentialObject>>();
            set => this.SetValue(value);
        }

        /// <summary>
        /// Gets or sets if the source column should be displayed
        /// </summary>
        public bool ShowSource
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        /// <summary>
        /// Gets or sets any multiple selection is allowed
        /// </summary>
        public bool MultiSelection
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        /// <summary>
        /// Created once and never replaced, so bindings keep the same list instance for the
        /// lifetime of the model.
        /// </summary>
        private List<ICredentialObject> m_selectedObjects = new List<ICredentialObject>();

        /// <summary>
        /// Gets the selected objects (in multiselect mode)
        /// </summary>
        public List<ICredentialObject> SelectedObjects
        {
            get => this.m_selectedObjects;
        }

        /// <summary>
        /// Gets or sets the selected object (in single select mode)
        /// </summary>
        public ICredentialObject SelectedObject
        {
            get => this.GetValue<ICredentialObject>();
            set => this.SetValue(value);
        }

        public DelegateCommand OkCommand { get; }

        public DelegateCommand RefreshCommand { get; set; }
    }
}
