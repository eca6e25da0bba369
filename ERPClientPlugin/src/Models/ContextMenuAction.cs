/*
 * Base for context menu entries. Subclasses supply name, icon, command and whether an entry is
 * needed, and may override the separator, enabled and visible flags, which default to false, true
 * and true. SubItems holds nested entries, and OnPropertyChanged lets subclasses notify bindings.
 */
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    abstract class ContextMenuAction : INotifyPropertyChanged
    {
        public ObservableCollection<ContextMenuAction> SubItems { get; private set; } = new ObservableCollection<ContextMenuAction>();

        public abstract string Name { get; }
        public abstract string IconName { get; }
        public abstract ICommand<object> Command { get; }
        public abstract bool NeedsEntry { get; }

        public virtual bool IsSeparator => false;
        public virtual bool IsEnabled => true;
        public virtual bool IsVisible => true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
