using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.Connection;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using TorroNix.Models;
using TorroNix.Config.Views;
using TorroNix.Views;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace TorroNix.Config
{
    /// <summary>ein Unterbaum der Konfigurationselemente</summary>
    class PushedGlobalSettingsGroupItem : ConfigTreeItemBase
    {
        #region Variablen

        #region privat
        /// <summary>
        /// Taken from the parent in the constructor; all groups share one connection.
        /// </summary>
        private SystemConnection m_Connection;
        private PushedGlobalSettingsItemParameters m_Parameters;
        private ObservableCollection<ConfigurationPartConfigWrapper> m_Configs = new ObservableCollection<ConfigurationPartConfigWrapper>();
        private ObservableCollection<IDynTreeItem> m_ChildItems;
        /// <summary>
        /// JSON snapshot of m_Configs; HasChanged compares it with the current state.
        /// </summary>
        private string m_InitialState = string.Empty;
        /// <summary>
        /// Set in SetData; AddSubItem resolves credential ids against this array, so it must be set
        /// before any entry is added.
        /// </summary>
        private ICredentialObject[] m_CredObjects;
        #endregion
        #endregion

        #region Eigenschaften

        #region static
        /// <summary>Alle Konfigurationsarten</summary>
        public static Array ConfigTypes { get { return Enum.GetValues(typeof(GlobalConfigType)); } }

        #endregion
        #region privat
        /// <summary>die System-Konfiguration</summary>
        internal SystemConnection Connection { get { return m_Connection; } }
        #endregion
        #endregion

        #region Konstruktor
        /// <summary>Initialisiert eine Instanz der <see cref="ConfigTreeItemBase"/> Klasse.</summary>
        /// <param name="parent">der übergeordnete Konfigurationsknoten, muss PushedGlobalSettingsParentItem sein</param>
        public PushedGlobalSettingsGroupItem(PushedGlobalSettingsParentItem parent, PushedGlobalSettingsItemParameters parameters)
            : base(parent, parent.Id + TreeIdSeperator + parameters.Id, parameters.DisplayName)
        {
            m_Connection = parent.Connection;
            m_Parameters = parameters;
            m_ChildItems = new ObservableCollection<IDynTreeItem>();

            IconName = parameters.IconName;

            // A group has no lock of its own; it uses the parent's lock id, so locking state is
            // the same for all groups.
            LockId = parent.LockId;

            // Commands für die Konfigurationsverwaltung
            AddConfigCommand = new DelegateCommand(AddConfig, CanAddConfig);
            RemoveConfigCommand = new DelegateCommand(RemoveConfig, CanRemoveConfig);

            // Commands für die Credentials der Konfiguration
            AddCredObjectCommand = new DelegateCommand(AddCredObject, CanAddCredObject);
            RemoveCredObjectCommand = new DelegateCommand(RemoveCredObject, CanRemoveCredObject);

            // Any add, move or reset of the list renumbers the positions and re-sorts the tree;
            // removals are renumbered by RemoveSubItem instead.
            m_Configs.CollectionChanged += Configs_CollectionChanged;
        }
        #endregion

        #region override

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Copied to an array first, because disposing a child may change the collection
                // during the loop.
                foreach (var child in m_ChildItems.OfType<IDisposable>().ToArray()) child.Dispose();
                m_ChildItems.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>Sortierzahl für die Sortierung des Konfigurationsbaums</summary>
        public override int SortIndex { get { return m_Parameters.SortIndex; } }

        /// <summary>Unterelemente im Konfigurationsbaum</summary>
        public override ObservableCollection<IDynTreeItem> ChildItems { get { return m_ChildItems; } }

        /// <summary>das Edit-Control für die Konfiguration</summary>
        public override FrameworkElement EditControl { get { return new ManageConfigurationParts { DataContext = this }; } }

        public override bool HasChanged
        {
            // Changes count only while the lock is held; the current state is compared as a JSON
            // snapshot against the one taken after the last load, clear or save.
            get { return HasLock && string.Compare(m_InitialState, GetStateString()) != 0; }
        }

        #endregion override

        #region Methoden

        /// <summary>aktuelle Daten löschen</summary>
        internal void ClearData()
        {
            // The snapshot is taken after clearing, so an emptied group counts as unchanged.
            m_Configs.Clear();
            m_ChildItems.Clear();
            m_InitialState = GetStateString();
        }

        /// <summary>aktuelle Daten holen</summary>
        /// <returns>das ConfigurationPart</returns>
        internal IEnumerable<ConfigurationPart> GetData()
        {
            // Child editors write back first and credential ids are refreshed, so the snapshot and
            // the returned data show the saved state.
            UpdateConfigurations();
            m_InitialState = GetStateString();
            // Always one part per group, keyed by the group id, even when it holds no entries.
            return new[] { new ConfigurationPart { GroupId = m_Parameters.Id, Configs = m_Configs.Select(a => a.ConfigPart).ToArray() } };
        }

        /// <summary>aktuelle Daten in den Konfigurationsbaum übernehmen</summary>
        /// <param name="credObjects">alle registrierten Credential-Objekte</param>
        /// <param name="configurationParts">die übernehmenden Daten</param>
        internal void SetData(ICredentialObject[] credObjects, ConfigurationPart[] configurationParts)
        {
            // ClearData empties both lists before reloading, so entries are never duplicated on
            // repeated loads.
            ClearData();
            m_CredObjects = credObjects;
            if (configurationParts != null)
            {
                foreach (var pc in configurationParts)
                {
                    // The server may return parts for all groups; only the matching group id is
                    // taken. A part with a null GroupId would throw here.
                    if (pc.GroupId.Equals(m_Parameters.Id))
                    {
                        foreach (var cfg in pc.Configs) AddSubItem(cfg);
                    }
                }
            }
            SelectFirst();
            // The snapshot is taken after loading and selecting, so a fresh load reports no
            // changes.
            m_InitialState = GetStateString();
        }

        /// <summary>den ersten Konfigurationseintrag selektieren</summary>
        private void SelectFirst()
        {
            if (m_Configs.Count > 0)
                SelectedConfig = m_Configs[0];
            else
                SelectedConfig = null;
        }

        /// <summary>aktualisiert die Positionen der Einträge</summary>
        /// <param name="updateTree">Aktualisiert auch die Reihenfolge im Konfigurationsbaum</param>
        private void UpdatePositions(bool updateTree)
        {
            for (int i = 0; i < m_Configs.Count; i++)
            {
                // Positions follow list order: entries 0, 1, 2 get positions 0, 1, 2.
                m_Configs[i].SetPosition(i);
            }
            if (updateTree)
            {
                // Any child that is not a ConfigTreeItemBase becomes null and would fail in the
                // sort.
                var itemList = new List<ConfigTreeItemBase>(m_ChildItems.Select(cti => cti as ConfigTreeItemBase));
                itemList.Sort((a, b) => a.SortIndex.CompareTo(b.SortIndex));
                // Cleared and refilled, so the bound tree sees the new order.
                m_ChildItems.Clear();
                foreach (var item in itemList) m_ChildItems.Add(item);
            }
        }

        /// <summary>die Änderungen in der aktuellen Konfiguration übernehmen</summary>
        private void UpdateConfigurations()
        {
            // The cast throws if a child of another type is present; every child is created by
            // CreateChild.
            foreach (var cfgItem in m_ChildItems.Cast<PushedGlobalSettingsConfigItem>()) cfgItem.SaveData();
            // Rebuilds the id array from the wrappers' current credential list, so ids removed in
            // the UI are not saved.
            foreach (var config in m_Configs) config.ConfigPart.CredentialIds = config.CredObjects.Select(c => c.Id).ToArray();
        }

        /// <summary>hinzufügen einer neuen Konfiguration in die Liste</summary>
        /// <param name="config">die Konfigurationsdaten</param>
        /// <returns>der hinzugefügte Eintrag</returns>
        private ConfigurationPartConfigWrapper AddSubItem(ConfigurationPartConfig config)
        {
            var wrapper = new ConfigurationPartConfigWrapper(config);
            foreach (string id in config.CredentialIds)
            {
                // Ids without a matching registered credential are dropped silently, and are gone
                // after the next save.
                ICredentialObject obj = m_CredObjects.FirstOrDefault(a => a.Id.Equals(id));
                if (obj != null) wrapper.CredObjects.Add(obj);
            }
            wrapper.TreeItem = m_Parameters.CreateChild(this, wrapper);
            // Groups with an unknown id get no tree child, but the entry is still listed and
            // saved.
            if (wrapper.TreeItem != null) ChildItems.Add(wrapper.TreeItem);
            // Added after the tree child, so the CollectionChanged re-sort already sees the new
            // child.
            m_Configs.Add(wrapper);
            return wrapper;
        }

        /// <summary>entfernen einer Konfiguration aus der Liste</summary>
        /// <param name="wrapper">der zu entfernende Eintrag</param>
        private void RemoveSubItem(ConfigurationPartConfigWrapper wrapper)
        {
            if (wrapper.TreeItem != null) ChildItems.Remove(wrapper.TreeItem);
            m_Configs.Remove(wrapper);
            // Removal does not trigger renumbering in the handler, so positions and tree order are
            // refreshed here.
            UpdatePositions(true);
        }

        /// <summary>Statusinfo abfragen</summary>
        /// <returns>String mit Statusinfo</returns>
        private string GetStateString()
        {
            // Serializes the wrappers with everything Json.NET picks up; any serialized property
            // change counts as a change.
            return JsonConvert.SerializeObject(m_Configs);
        }

        #endregion

        #region Eigenschaften

        #region Bereich Konfigurationen

        /// <summary>gibt oder setzt den ausgewählten Konfigurationseintrag</summary>
        public ConfigurationPartConfigWrapper SelectedConfig
        {
            get { return GetProperty(() => SelectedConfig); }
            set { SetProperty(() => SelectedConfig, value); }
        }

        /// <summary>liefert die Liste der Konfigurationen</summary>
        public ObservableCollection<ConfigurationPartConfigWrapper> Configurations { get { return m_Configs; } }

        /// <summary>Befehl: hinzufügen einer neuen Konfiguration</summary>
        public DelegateCommand AddConfigCommand { get; private set; }
        /// <summary>Befehl: entfernen einer Konfiguration</summary>
        public DelegateCommand RemoveConfigCommand { get; private set; }

        /// <summary>Befehl: eine Konfiguration nach oben verschieben</summary>
        public DelegateCommand MoveUpCommand { get; private set; }
        /// <summary>Befehl: eine Konfiguration nach unten verschieben</summary>
        public DelegateCommand MoveDownCommand { get; private set; }

        /// <summary>Kommandoimplementierung: hinzufügen einer neuen Konfiguration</summary>
        private void AddConfig()
        {
            var values = new List<QueryStringValuesProperties>();
            // Existing display names are passed so the dialog can reject duplicates within this
            // group.
            values.Add(new QueryStringValuesProperties { ValueName = tr._("Displayname des Config-Eintrags"), ExistingValues = m_Configs.Select(cfg => cfg.ConfigPart.DisplayName).ToArray(), Criteria = QueryStringValuesProperties.IsAllowedDisplayName });
            var queryDlg = new QueryStringDialog { DialogTitle = tr._("Datensatz hinzufügen"), Values = values.ToArray() };
            if (HelperService.HostDialog(queryDlg) == true)
            {
                // New entries start from the group's default JSON and with no credentials, so
                // CredentialIds is never null.
                var cfg = new ConfigurationPartConfig { DisplayName = values[0].NewValue, JsonString = m_Parameters.DefaultConfig, CredentialIds = new string[0] };
                SelectedConfig = AddSubItem(cfg);
            }
        }

        /// <summary>Kommandoimplementierung: Prüft ob "AddConfig" ausführbar ist</summary>
        /// <returns>ist ausführbar</returns>
        private bool CanAddConfig()
        {
            return HasLock;
        }

        /// <summary>Kommandoimplementierung: entfernen der aktuell ausgewählten Konfiguration</summary>
        private void RemoveConfig()
        {
            // CanRemoveConfig ensures a selection while the lock is held.
            RemoveSubItem(SelectedConfig);
            // After a removal the selection always jumps to the first remaining entry, or null if
            // none remain.
            SelectFirst();
        }

        /// <summary>Kommandoimplementierung: Prüft ob "RemoveConfig" ausführbar ist</summary>
        /// <returns>ist ausführbar</returns>
        private bool CanRemoveConfig()
        {
            return HasLock && SelectedConfig != null;
        }

        /// <summary>Handler für das Ändern der Collection in der Konfigurationsliste</summary>
        /// <param name="sender">das aufrufende Objekt</param>
        /// <param name="e">die aufgetretenen Änderungen</param>
        private void Configs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A null argument or a Remove action skips renumbering; RemoveSubItem handles
            // removals.
            if (e != null && e.Action != NotifyCollectionChangedAction.Remove) UpdatePositions(true);
        }

        #endregion

        #region Credential-Objekte

        /// <summary>Befehl: hinzufügen einer Credential-Referenz</summary>
        public DelegateCommand AddCredObjectCommand { get; private set; }
        /// <summary>Befehl: entfernen einer Credential-Referenz</summary>
        public DelegateCommand RemoveCredObjectCommand { get; private set; }

        /// <summary>Kommandoimplementierung: hinzufügen einer neuen Credential-Referenz</summary>
        private void AddCredObject()
        {
            if (SelectedConfig != null)
            {
                var dlg = new EntityPickerWindow();
                var dataContext = new EntityPickerModel { CredObjects = m_CredObjects };
                dlg.DataContext = dataContext;
                // Without a HelperService the picker is shown modally with no owner.
                dlg.Owner = HelperService?.CurrentWindow;
                bool? result = HelperService != null ? HelperService.HostDialog(dlg) : dlg.ShowDialog();
                if (result == true)
                {
                    ICredentialObject credObject = dataContext.SelectedObject;
                    if (credObject != null)
                    {
                        // The same credential is never added twice to an entry; picking it again
                        // only selects it.
                        if (!SelectedConfig.CredObjects.Contains(credObject)) SelectedConfig.CredObjects.Add(credObject);
                        SelectedConfig.SelectedCredObject = credObject;
                    }
                }
            }
        }

        /// <summary>Kommandoimplementierung: Prüft ob "AddCredObject" ausführbar ist</summary>
        /// <returns>ist ausführbar</returns>
        private bool CanAddCredObject()
        {
            return HasLock && SelectedConfig != null;
        }

        /// <summary>Kommandoimplementierung: entfernen der aktuellen Credential-Referenz</summary>
        private void RemoveCredObject()
        {
            if (SelectedConfig != null && SelectedConfig.SelectedCredObject != null)
            {
                IList<ICredentialObject> credObjects = SelectedConfig.CredObjects;
                credObjects.Remove(SelectedConfig.SelectedCredObject);
                // After removal the first remaining credential is selected, or none if the list is
                // empty.
                if (credObjects.Count > 0) SelectedConfig.SelectedCredObject = credObjects[0];
                else SelectedConfig.SelectedCredObject = null;
            }
        }

        /// <summary>Kommandoimplementierung: Prüft ob "RemoveCredObject" ausführbar ist</summary>
        /// <returns>ist ausführbar</returns>
        private bool CanRemoveCredObject()
        {
            return HasLock && SelectedConfig != null && SelectedConfig.SelectedCredObject != null;
        }
        #endregion

        #endregion

        #region geerbte Methoden

        /// <summary>die Aktuellen getätigten Änderungen in die Datenbank übernehmen ohne eine Exception an die höher gelegenen Methoden zu reichen</summary>
        private void PerformSave()
        {
            PerformSave(false);
        }

        /// <summary>die Aktuellen getätigten Änderungen in die Datenbank übernehmen</summary>
        /// <param name="allowException">Gibt an ob eine Exception aufgrund eines Fehlers am höchsten Interface akzeptiert wird</param>
        public override void PerformSave(bool allowException)
        {
            try
            {
                // Saving is always done by the parent, which saves all groups together.
                var parent = Parent as PushedGlobalSettingsParentItem;
                if (parent != null) parent.PerformSave(allowException);
            }
            catch (Exception ex)
            {
                // When exceptions are allowed, the caller handles the error; otherwise it is shown
                // here.
                if (allowException)
                    throw;
                ShowSaveError(ex.Message);
            }
        }

        /// <summary>die Aktuellen getätigten Änderungen rückgängig machen und die Systemkonfiguration erneut laden</summary>
        public override void PerformRollback()
        {
            var parent = Parent as PushedGlobalSettingsParentItem;
            if (parent != null) parent.PerformRollback();
        }

        /// <summary>gibt das Sperrobjekt der Systemkonfiguration frei</summary>
        public override bool PerformReleaseLock()
        {
            var parent = Parent as PushedGlobalSettingsParentItem;
            // Without a parent of this type nothing is released and false is returned.
            return parent != null && parent.PerformReleaseLock();
        }

        /// <summary>versucht das Sperrobjekt der Systemkonfiguration anzufordern</summary>
        public override void PerformAquireLock()
        {
            var parent = Parent as PushedGlobalSettingsParentItem;
            if (parent != null) parent.PerformAquireLock();
        }

        /// <summary>Textanzeige wenn die Konfiguration nicht geöffnet ist</summary>
        public override string UnlockedInfoText
        {
            get
            {
                var parent = Parent as PushedGlobalSettingsParentItem;
                if (parent != null)
                    return parent.UnlockedInfoText;
                return base.UnlockedInfoText;
            }
        }
        #endregion
    }
}
