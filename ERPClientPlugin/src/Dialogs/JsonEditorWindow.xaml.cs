/*
 * A window that edits a JSON string in Value, which binds two-way by default, with a CheckType
 * that callers can set. The OK and Abort handlers set DialogResult to true or false. When the
 * window is shown modally, setting DialogResult closes it and the caller receives that result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for JsonEditorWindow.xaml
    /// </summary>
    public partial class JsonEditorWindow : Window
    {
        public JsonEditorWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Two-way by default, so edits flow back to the bound source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof (string), typeof (JsonEditorWindow), new FrameworkPropertyMetadata {BindsTwoWayByDefault = true});

        public static readonly DependencyProperty CheckTypeProperty =
            DependencyProperty.Register("CheckType", typeof(Type), typeof(JsonEditorWindow));

        public string Value
        {
            get { return (string) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Type CheckType
        {
            get { return (Type)GetValue(CheckTypeProperty); }
            set { SetValue(CheckTypeProperty, value); }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog.
            DialogResult = true;
        }

        private void OnAbortClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
