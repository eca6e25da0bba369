/*
 * Code-behind for a control holding a grid whose records are edited either inline or in a dialog.
 * The InlineEditMode dependency property drives the grid's EditFormShowMode, which is applied
 * again whenever the property changes and when the control loads. The constructor installs the
 * edit form template and gives the outer grid a fixed height.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System.Windows.Markup;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
	/// <summary>
	/// Interaction logic for EditExtRefControl.xaml
	/// </summary>
    partial class EditExtRefControl : UserControl, IComponentConnector
    {
        public EditExtRefControl()
        {
            this.InitializeComponent();
            // The edit form uses the "saveEditTemplate" resource, so that resource must exist once
            // InitializeComponent has run.
            this.erpGrid.view.EditFormTemplate = (DataTemplate)this.Resources["saveEditTemplate"];
            this.extRefCtrlGrid.Height = 400;
        }
        /// <summary>
        /// The property defaults to false, which means dialog editing. Its change callback forwards
        /// to the instance's ApplyInlineEditMode.
        /// </summary>
        public static readonly DependencyProperty InlineEditModeProperty = DependencyProperty.Register("InlineEditModeOldCtrl", typeof(bool), typeof(EditExtRefControl), new PropertyMetadata(false, EditExtRefControl.OnInlineEditModeChanged));
        public bool InlineEditMode
        {
            get
            {
                return (bool)this.GetValue(EditExtRefControl.InlineEditModeProperty);
            }
            set
            {
                this.SetValue(EditExtRefControl.InlineEditModeProperty, value);
            }
        }
        private static void OnInlineEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditExtRefControl control = d as EditExtRefControl;
            if (control != null)
            {
                control.ApplyInlineEditMode();
            }
        }
        /// <summary>
        /// Applying the mode here also covers the default value, for which the change callback
        /// never fires.
        /// </summary>
        private void ViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ApplyInlineEditMode();
        }

        /// <summary>
        /// In inline edit mode a record is edited in the grid's own edit form (saveEditTemplate),
        /// otherwise in a dialog.
        /// </summary>
        private void ApplyInlineEditMode()
        {
            this.erpGrid.EditFormShowMode = this.InlineEditMode ? DevExpress.Xpf.Grid.EditFormShowMode.Inline : DevExpress.Xpf.Grid.EditFormShowMode.Dialog;
        }
    }
}
