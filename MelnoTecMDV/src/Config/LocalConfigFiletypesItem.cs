using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using MelnoTec.Common;
using TorroNix.Config.Views;

namespace TorroNix.Config
{
    /// <summary>
    /// This client's list of file extensions that are rather opened than previewed (the local twin of
    /// PushedLocalConfigFileTypesItem, on the general ini group's PreferOpen).
    /// </summary>
    internal class LocalConfigFiletypesItem : ModelValuesItem
    {
        /// <summary>Filled by the view with the rows currently selected.</summary>
        public List<string> SelectedItems { get; } = new List<string>();

        /// <summary>
        /// Wraps the general group's PreferOpen, taken from the config manager when the item is
        /// built.
        /// </summary>
        public ModelValue<ObservableCollection<string>> PreferOpen { get; } = new ModelValue<ObservableCollection<string>>(Singleton<ConfigManager, ConfigManager>.Instance.General.PreferOpen);

        public LocalConfigFiletypesItem(ConfigTreeItemBase parent) : base(parent, "LocalFileTypes", tr._("File types"))
        {
            IconName = "edit.home.filetype";
            // All three commands need a modifiable value. Edit needs exactly one selected row, and
            // remove needs at least one.
            AddEntryCommand = new DelegateCommand(PerformAddEntry, () => PreferOpen.ConfigValue.CanModify);
            EditEntryCommand = new DelegateCommand(PerformEditEntry, () => PreferOpen.ConfigValue.CanModify && SelectedItems.Count == 1);
            RemoveEntryCommand = new DelegateCommand(PerformRemoveEntry, () => PreferOpen.ConfigValue.CanModify && SelectedItems.Count > 0);
            InitModelValues();
        }

        public DelegateCommand AddEntryCommand { get; }
        public DelegateCommand EditEntryCommand { get; }
        public DelegateCommand RemoveEntryCommand { get; }

        private void PerformAddEntry()
        {
            // The dialog gets the whole current list as forbidden, so an extension already listed
            // cannot be added twice.
            var dlg = new EditFileType { ForbiddenExtensions = PreferOpen.Value };
            if (Model.HelperService.HostDialog(dlg) == true)
                PreferOpen.Value.Add(dlg.GetExtension());
        }

        private void PerformEditEntry()
        {
            string currentEntry = SelectedItems.First();
            // The edited entry is left out of the forbidden list, so it may be kept as it is.
            var dlg = new EditFileType { ForbiddenExtensions = PreferOpen.Value.Where(x => x != currentEntry), Extension = currentEntry };
            // The entry is replaced at its index so it keeps its position. An unchanged extension
            // writes nothing.
            if (Model.HelperService.HostDialog(dlg) == true && dlg.Extension != currentEntry)
                PreferOpen.Value[PreferOpen.Value.IndexOf(currentEntry)] = dlg.GetExtension();
        }

        private void PerformRemoveEntry()
        {
            // Loops over a copy, since the view may change SelectedItems while rows disappear.
            foreach (var item in SelectedItems.ToArray())
                PreferOpen.Value.Remove(item);
        }

        public override FrameworkElement EditControl => new FileTypesConfig { DataContext = this };

        public override int SortIndex => 120;
    }
}
