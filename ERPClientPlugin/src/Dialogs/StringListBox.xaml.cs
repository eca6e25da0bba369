/*
 * A user control for editing a bound list of strings. The add command opens a CreateEnumValue
 * dialog, hosted by the parent app window if one is found and shown as a modal dialog owned by the
 * containing window otherwise, and appends the entered text wrapped in a StringWrapper. The remove
 * command deletes the currently selected item. Both commands are disabled while IsReadOnly is
 * true.
 */
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for StringListBox.xaml
    /// </summary>
    public partial class StringListBox : UserControl
    {
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand RemoveCommand { get; private set; }
        public StringWrapper SelectedItem { get; set; }

        public StringListBox()
        {
            // The commands are assigned before InitializeComponent because these properties raise
            // no change notification, so a value set afterwards would not reach bindings made
            // while the markup loads.
            AddCommand = new DelegateCommand(add, canAdd);
            RemoveCommand = new DelegateCommand(remove, canRemove);
            InitializeComponent();
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ICollection<StringWrapper>), typeof(StringListBox), null);
        public ICollection<StringWrapper> ItemsSource
        {
            get { return (ICollection<StringWrapper>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(StringListBox), new PropertyMetadata(false));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        private void add()
        {
            var dlg = new CreateEnumValue();
            bool? dr;
            var parentWindow = WpfParentWindow.GetParentWindow(this, true);
            if (parentWindow != null)
                dr = parentWindow.HostDialog(dlg);
            else
                dr = WPFExtensions.ShowDialog(dlg, Window.GetWindow(this));

            // The dialog result is nullable, and only an explicit true adds a value; false or
            // null, as when the dialog is dismissed, leaves the list unchanged.
            if (dr == true)
            {
                // ItemsSource must have been set by the time the command runs, because the new
                // item is added directly to the bound collection.
                ItemsSource.Add(new StringWrapper { Value = dlg.Value });
            }
        }

        private void remove()
        {
            // The check is repeated here because Execute can be called directly even when
            // CanExecute would return false.
            if (!canRemove()) return;
            ItemsSource.Remove(SelectedItem);
        }

        private bool canRemove()
        {
            return !IsReadOnly && SelectedItem != null;
        }

        private bool canAdd()
        {
            return !IsReadOnly;
        }

        private void grid_DragOver(object sender, GridDragOverEventArgs e)
        {
            // Suppresses the drag information tooltip while items are dragged over the grid.
            e.ShowDragInfo = false;
        }
    }

    /// <summary>
    /// Wraps a string so that each grid row has a bindable Value property that raises change
    /// notifications.
    /// </summary>
    public class StringWrapper : BindableBase
    {
        public string Value { get => GetValue<string>("Value"); set => SetValue(value, "Value"); }

        public override string ToString()
        {
            // Returns the raw text so that displays and lookups show the value itself; this is
            // null when Value has not been set.
            return Value;
        }
    }
}
