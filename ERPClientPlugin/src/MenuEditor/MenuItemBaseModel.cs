/*
 * Abstract base for menu editor item models that holds the shared element cache and gives every
 * IMenuItem member an inert default: no sub items, no view, no indicator, no-op commands, and no
 * children or siblings accepted. Subclasses must supply Name, RemoveFromParent and HasChanges. Any
 * PropertyChanged raised on the instance is forwarded to the virtual OnPropertyChanged hook, so a
 * subclass can react to all property changes in one place.
 */
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    internal abstract class MenuItemBaseModel : ViewModelBase, IMenuItem
    {
        public MenuItemBaseModel(MgmtCache cache)
        {
            ElementCache = cache;
            IsVisible = true;
            ShowMainItem = true;
            ShowOldMenu = false;
            // Subscribing to its own PropertyChanged event sends every notification raised through
            // ViewModelBase to the parameterless hook, whichever property changed.
            PropertyChanged += MenuItemBaseModel_PropertyChanged;
        }

        private void MenuItemBaseModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged();
        }
        
        protected virtual void OnPropertyChanged() { }

        public MgmtCache ElementCache { get; private set; }

        public abstract string Name { get; set; }

        /// <summary>
        /// Only IsVisible uses ViewModelBase storage and so raises PropertyChanged; the plain
        /// auto-properties here do not notify.
        /// </summary>
        public bool IsVisible { get { return GetValue<bool>(); } set { SetValue(value); } }

        public virtual bool IsSpecial { get { return false; } }

        public virtual string IconName { get; set; }

        public virtual string MainItemName { get; set; }

        public virtual string MainItemIcon { get; set; }

        public virtual bool ShowMainItem { get; set; }

        public virtual bool ShowOldMenu { get; set; }

        public string Id { get; protected set; }

        public virtual ObservableCollection<IMenuItem> SubItems
        {
            get { return null; }
        }

        /// <summary>
        /// Unless overridden, the editor sees the same collection as SubItems, which is null by
        /// default.
        /// </summary>
        public virtual ObservableCollection<IMenuItem> EditorSubItems
        {
            get { return SubItems; }
        }

        public virtual int IndicatorValue { get { return 0; } set { } }

        public virtual bool ShowIndicator { get { return false; } set { } }

        public virtual IndicatorType IndicatorFlags { get; set; }

        public virtual bool HasView
        {
            get { return false; }
        }

        public virtual IViewControlWrapper CreateView()
        {
            return null;
        }

        public virtual ICommand Command { get; set; } = new DelegateCommand(() => { });
        public virtual ICommand MainItemCommand { get; set; } = new DelegateCommand(() => { });
        public abstract void RemoveFromParent();

        public virtual bool CanBeChild(MenuItemBaseModel item)
        {
            return false;
        }

        public virtual void AddChild(MenuItemBaseModel item) { }

        public virtual bool CanBeSibling(MenuItemBaseModel item)
        {
            return false;
        }

        public virtual void AddSibling(MenuItemBaseModel item, bool before) { }

        public abstract bool HasChanges { get; }

        /// <summary>
        /// The setter discards the value, so every item reports 100 until a subclass overrides both
        /// accessors.
        /// </summary>
        public virtual int SortIndex { get { return 100; } set { } }

        public MenuFlags Flags { get; set; }
    }
}
