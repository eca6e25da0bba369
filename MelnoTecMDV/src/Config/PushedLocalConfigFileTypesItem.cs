/*
 * Edits a list of file extensions stored under the pushed local configuration's general group as
 * PreferOpen. The constructor wraps that value in a ModelValue and wires add, edit and remove
 * commands. Each command opens an EditFileType dialog through the model's helper service, or, for
 * remove, changes the collection directly, so the list is always changed in place. The commands
 * can run only while the value may be modified, and edit and remove also depend on how many
 * entries are in SelectedItems.
 */
using TorroNix.Config.Views;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace TorroNix.Config
{
    class PushedLocalConfigFileTypesItem : PushedGlobalSettingsConfigItem
    {
        /// <summary>
        /// Entries the edit and remove commands act on: edit needs exactly one, remove needs at
        /// least one.
        /// </summary>
        public List<string> SelectedItems { get; } = new List<string>();

        internal PushedLocalConfigFileTypesItem(PushedGlobalSettingsGroupItem parent, ConfigurationPartConfigWrapper configWrapper)
            : base(parent, new PushedLocalConfigFileTypesConfigManager(), configWrapper)
        {
            // The base constructor receives the manager as its base type, so it is cast back here
            // to reach the General group.
            PushedLocalConfigFileTypesConfigManager configManager = m_ConfigManager as PushedLocalConfigFileTypesConfigManager;

            PreferOpen = new ModelValue<ObservableCollection<string>>(configManager.General.PreferOpen);

            AddEntryCommand = new DelegateCommand(PerformAddEntry, () => PreferOpen.ConfigValue.CanModify);
            EditEntryCommand = new DelegateCommand(PerformEditEntry, () => PreferOpen.ConfigValue.CanModify && SelectedItems.Count == 1);
            RemoveEntryCommand = new DelegateCommand(PerformRemoveEntry, () => PreferOpen.ConfigValue.CanModify && SelectedItems.Count > 0);

            InitModelValues();
        }

        public ModelValue<ObservableCollection<string>> PreferOpen { get; private set; }

        public DelegateCommand AddEntryCommand { get; }
        public DelegateCommand EditEntryCommand { get; }
        public DelegateCommand RemoveEntryCommand { get; }

        private void PerformAddEntry()
        {
            var dlg = new EditFileType();
            // The entry is added only when HostDialog returns true; false or null leaves the list
            // unchanged.
            dlg.ForbiddenExtensions = PreferOpen.Value;
            if (Model.HelperService.HostDialog(dlg) == true)
                PreferOpen.Value.Add(dlg.GetExtension());
        }

        private void PerformEditEntry()
        {
            string currentEntry = SelectedItems.First();

            var dlg = new EditFileType();
            // The entry being edited is left out of the forbidden set, so the dialog may return
            // its current value.
            dlg.ForbiddenExtensions = PreferOpen.Value.Where(x => x != currentEntry);
            dlg.Extension = currentEntry;
            if (Model.HelperService.HostDialog(dlg) == true)
            {
                // If the extension is unchanged nothing is written; otherwise the new value
                // replaces the old one at the same index, so the list keeps its order.
                if (dlg.Extension != currentEntry)
                {
                    int index = PreferOpen.Value.IndexOf(currentEntry);
                    PreferOpen.Value[index] = dlg.GetExtension();
                }
            }
        }

        private void PerformRemoveEntry()
        {
            // The selection is copied first so the loop does not enumerate SelectedItems while
            // removals from the list may change it.
            foreach (var item in SelectedItems.ToArray())
                PreferOpen.Value.Remove(item);
        }

        /// <summary>
        /// Each read creates a new view bound to this item.
        /// </summary>
        public override FrameworkElement EditControl => new FileTypesConfig() { DataContext = this };
    }
}
