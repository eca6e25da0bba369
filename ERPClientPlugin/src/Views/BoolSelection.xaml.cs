/*
 * Combo box offering true and false as its items, with the drop-down suppressed while read-only.
 */
using System.Windows;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaktionslogik für BoolSelection.xaml
    /// </summary>
    public partial class BoolSelection : ComboBoxEdit
    {
        public BoolSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns a fresh two-element array on every read.
        /// </summary>
        public bool[] BoolItems => new[] { true, false };

        private void BoolSelect_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            e.Cancel = IsReadOnly;
        }
    } //class
} //namespace
