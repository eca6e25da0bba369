/*
 * Hosts the tag column selection and exposes its state as dependency properties: a
 * MgmtEditDialogTagModel in Model, plus SelectionEnabled and IsReadOnly flags that both default to
 * false.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using DevExpress.Mvvm;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaktionslogik für SelectTagColumnControl.xaml
    /// </summary>
    public partial class SelectTagColumnControl : UserControl
    {
        public static readonly DependencyProperty SelectionEnabledProperty =
            DependencyProperty.Register("SelectionEnabled", typeof(bool), typeof(SelectTagColumnControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(MgmtEditDialogTagModel), typeof(SelectTagColumnControl), new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SelectTagColumnControl), new PropertyMetadata(false));

        public SelectTagColumnControl()
        {
            InitializeComponent();
            // The control is its own DataContext, so bindings in its markup without an explicit
            // source resolve against these properties.
            DataContext = this;
        }

        public bool SelectionEnabled
        {
            get => (bool)GetValue(SelectionEnabledProperty);
            set => SetValue(SelectionEnabledProperty, value);
        }

        /// <summary>
        /// The wrapper is internal while ModelProperty is public, so code outside the assembly can
        /// still reach the value through ModelProperty, for example in a binding.
        /// </summary>
        internal MgmtEditDialogTagModel Model
        {
            get => (MgmtEditDialogTagModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }
    }
}
