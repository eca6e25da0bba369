/*
 * A popup editor whose grid closes the popup whenever its selected item changes, so one pick both
 * chooses and dismisses.
 */
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaktionslogik für SelectExtRefInterfaceMappingControl.xaml
    /// </summary>
    public partial class SelectExtRefInterfaceMappingControl : PopupBaseEdit
    {
        public SelectExtRefInterfaceMappingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every change of the selected item closes the popup.
        /// </summary>
        private void OnGridControlSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            this.ClosePopup();
        }
    }
}
