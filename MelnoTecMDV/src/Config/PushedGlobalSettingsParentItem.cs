/*
 * Root node of the push configuration in the settings tree, placed under a server configuration
 * item. Its constructor creates three group nodes and loads their data from the connection, and
 * the groups forward save, rollback and lock requests back here. A single named lock, held in
 * m_Lock, puts the whole subtree into edit mode, and acquiring it reloads the data. Saving
 * collects the configuration parts of every group and writes them in one call, while rollback
 * simply reloads from the connection.
 */
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroNix.Config
{
    /// <summary>
    /// Every child is a PushedGlobalSettingsGroupItem. The loops in PerformSave, ClearData and
    /// UpdateData cast each child to that type, so a child of any other type would make them throw.
    /// </summary>
    internal class PushedGlobalSettingsParentItem : ConfigTreeItemBase, IDisposable
    {
        #region Variablen

        /// <summary>
        /// Group identifiers. Each one serves as a group Id, as a filter value in UpdateData and as
        /// the value that CreateChild in PushedGlobalSettingsItemParameters compares against, so
        /// all three places must agree.
        /// </summary>
        internal const string GlobalSettingsSettings_GUID = "6938040E-8AE5-4011-95AA-0F77B1B683CD";

        internal const string GlobalSettingsFileType_GUID = "0EB70C63-5702-4D43-A80B-B0E4E34966CF";

        internal const string GlobalSettingsPhone_GUID = "8A265D0B-C2DE-41CC-BB72-4CB7F50D56F6";

        internal const string OfficeAddinSettings_GUID = "572EE7C4-0B04-4C6A-82F6-01E2CF775CFF";

        #endregion Variablen

        #region privat

        private SystemConnection m_Connection;

        /// <summary>
        /// Named lock held while the subtree is in edit mode; it is null whenever no lock is held.
        /// </summary>
        private EntryLock m_Lock;
        private System.Collections.ObjectModel.ObservableCollection<IDynTreeItem> m_ChildItems;
        #region Konstruktor
        /// <summary>Initialisiert eine Instanz der <see cref="ConfigTreeItemBase"/> Klasse.</summary>
        /// <param name="parent">der übergeordnete Konfigurationsknoten, muss ServerConfigItem sein</param>
        public PushedGlobalSettingsParentItem(ServerConfigItem parent)
            : base(parent, parent.Id + TreeIdSeperator + "GlobalSettings", MelnoTec.Common.tr._("Push-Konfiguration"))
        {
            m_ChildItems = new System.Collections.ObjectModel.ObservableCollection<IDynTreeItem>();
            m_Connection = parent.Connection;
            IconName = "edit.home.conf.local";
            // Must be set before the groups are created, because each group copies its parent's
            // LockId in its constructor.
            LockId = "systemconfig";
            ChildItems.Add(new PushedGlobalSettingsGroupItem(this, new PushedGlobalSettingsItemParameters { Id = GlobalSettingsSettings_GUID, DisplayName = MelnoTec.Common.tr._("allgemeine Infos"), IconName = "edit.home.general", SortIndex = 1, DefaultConfig = String.Empty }));
            ChildItems.Add(new PushedGlobalSettingsGroupItem(this, new PushedGlobalSettingsItemParameters { Id = GlobalSettingsFileType_GUID, DisplayName = MelnoTec.Common.tr._("PushTypes"), IconName = "edit.home.filetype", SortIndex = 2, DefaultConfig = String.Empty }));
            ChildItems.Add(new PushedGlobalSettingsGroupItem(this, new PushedGlobalSettingsItemParameters { Id = GlobalSettingsPhone_GUID, DisplayName = MelnoTec.Common.tr._("PushDatsource<>DMS"), IconName = "edit.home.phone", SortIndex = 3, DefaultConfig = String.Empty }));
            UpdateData(false);
        }
        #endregion
        #endregion

        #region Methoden

        /// <summary>
        /// Returns true when the connection's permission list contains
        /// NO_QUERY_SELECTED_CONFIGPARTS. UpdateData then passes null instead of the three group
        /// identifiers to GetConfigurationParts.
        /// </summary>
        internal static bool QueryAllConfigurationParts(SystemConnection m_Connection)
        {
            return m_Connection.Configuration.Permissions.Contains(DMSConnection.NO_QUERY_SELECTED_CONFIGPARTS);
        }

        #endregion
        #region Eigenschaften

        #region Controlelemente vom Konfigurationsbaum
        /// <summary>liefert die Systemkonfiguration</summary>
        public SystemConnection Connection { get { return m_Connection; } }
        #endregion
        #endregion

        #region Methoden

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Children are copied with ToArray before they are disposed, so the loop does not
                // enumerate the collection that is cleared right after.
                foreach (var child in m_ChildItems.OfType<IDisposable>().ToArray()) child.Dispose();
                m_ChildItems.Clear();
                if (m_Lock != null)
                {
                    m_Lock.Dispose();
                    m_Lock = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Eigenschaften

        #region Controlelemente des Konxfigurationsbaums
        /// <summary>Unterelemente im Konfigurationsbaum
        /// <para>Unterelemente sind vom Typ: <see cref="PushedGlobalSettingsGroupItem"/></para>
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<IDynTreeItem> ChildItems { get { return m_ChildItems; } }

        /// <summary>Sortierzahl für die Sortierung des Konfigurationsbaums</summary>
        public override int SortIndex { get { return 100; } }

        #endregion
        #endregion

        #region Methoden

        /// <summary>aktuell ausgewählten Knoten in den Bearbeitungsmodus setzen</summary>
        public override void PerformAquireLock()
        {
            // Acts as a toggle. Without a lock it tries to acquire one; with a lock it leaves edit
            // mode.
            if (!HasLock)
            {
                try
                {
                    if (m_Lock != null)
                    {
                        // An old lock object is released first so it is not left behind when
                        // m_Lock is overwritten.
                        PerformReleaseLock();
                    }
                    m_Lock = m_Connection.AcquireNamedLock(LockId);
                    base.PerformAquireLock();
                    // Reloads after locking so editing starts from the stored data, and keeps the
                    // selected tree item.
                    UpdateData(true);
                }
                catch (Exception ex)
                {
                    // Any failure, whether from AcquireNamedLock or from the reload, releases the
                    // lock again. A DMSException of type NamedLockExists means another user holds
                    // the lock, and its SubMessage is shown.
                    PerformReleaseLock();
                    DMSException dmsEx = ex as DMSException;
                    if (dmsEx != null && dmsEx.Type == RequestResultType.NamedLockExists)
                        ShowError(MelnoTec.Common.tr._("Die Konfiguration wird derzeit von einem anderen Benutzer verwendet.\nLock: {0}", dmsEx.SubMessage));
                    else
                        ShowError(MelnoTec.Common.tr._("Beim versuch die Datensatz zu sperren ist ein Fehler aufgetreten.\n{0}", ex.Message));
                }
            }
            else
            {
                // Leaving edit mode: if the selected item is this node or lies beneath it and has
                // unsaved changes, the user is asked to save. When AskForSave returns false the
                // method returns and the lock is kept. Changes still present after the dialog are
                // rolled back before the release.
                var path = Model.SelectedTreeItem;
                if (IsCandidateOrCandidateIsChild(path))
                {
                    if (path.HasChanged)
                    {
                        if (!Model.AskForSave(path, false))
                        {
                            return;
                        }
                        if (path.HasChanged)
                        {
                            path.PerformRollback();
                        }
                    }
                }
                PerformReleaseLock();
            }
        }

        /// <summary>gibt das Sperrobjekt der Systemkonfiguration frei</summary>
        /// <returns>Flag ob das Objekt freigegeben werden konnte</returns>
        public override bool PerformReleaseLock()
        {
            try
            {
                if (m_Lock != null)
                {
                    // If Release throws, the error is shown, false is returned and m_Lock stays
                    // set.
                    m_Lock.Release(false);
                    m_Lock = null;
                }
                return base.PerformReleaseLock();
            }
            catch (Exception ex)
            {
                ShowError(MelnoTec.Common.tr._("Beim verwerfen der Änderungen ist ein Fehler aufgetreten\n{0}", ex.Message));
                return false;
            }
        }

        /// <summary>die Änderungen verwerfen und die Daten neu laden</summary>
        public override void PerformRollback()
        {
            UpdateData(true);
        }

        /// <summary>die Änderungen in die Datenbank übernehmen</summary>
        /// <param name="allowException">Fehlerbahandlung wird an das höchste Interface (in der Aufrufhierarchie) weitergereicht</param>
        public override void PerformSave(bool allowException)
        {
            try
            {
                var data = new List<ConfigurationPart>();
                // GetData also records each group's current state as its baseline, so HasChanged
                // on the groups turns false.
                foreach (PushedGlobalSettingsGroupItem groupItem in m_ChildItems)
                {
                    data.AddRange(groupItem.GetData());
                }
                // All groups are written in one call. With allowException false, errors are shown
                // instead of rethrown.
                m_Connection.SetConfigurationParts(data.ToArray());
            }
            catch (Exception ex)
            {
                if (allowException)
                    throw;
                ShowSaveError(ex.Message);
            }
        }

        /// <summary>löscht alle derzeitig gültigen Daten</summary>
        private void ClearData()
        {
            foreach (PushedGlobalSettingsGroupItem groupItem in m_ChildItems)
                groupItem.ClearData();
        }

        /// <summary>lädt die Daten</summary>
        /// <param name="retainSelectedItem">gibt an, ob die aktuell selektierte Position bestehen bleiben soll</param>
        private void UpdateData(bool retainSelectedItem)
        {
            // The selected id is read before the reload because the groups clear and rebuild their
            // child items.
            string selectedItemId = Model.SelectedTreeItem != null ? Model.SelectedTreeItem.Id : null;
            try
            {
                if (retainSelectedItem)
                {
                    // Selection moves to this node, which survives the reload, and
                    // ProgramaticalNodeChange marks the change as made by code. The finally block
                    // resets the flag even when loading fails.
                    Model.ProgramaticalNodeChange = true;
                    Model.SelectedTreeItem = this;
                }
                ClearData();
                // Credential objects are loaded once and shared by all groups. Each group resolves
                // its entries' CredentialIds against them and drops ids that have no match.
                var credObjects = new SystemConnectionCredentialProvider(m_Connection).GetCredentialObjects().ToArray();
                string[] configs = QueryAllConfigurationParts(m_Connection) ? null : new string[] { GlobalSettingsSettings_GUID, GlobalSettingsFileType_GUID, GlobalSettingsPhone_GUID };
                var configurationParts = m_Connection.GetConfigurationParts(configs);
                foreach (PushedGlobalSettingsGroupItem groupItem in m_ChildItems)
                {
                    // Each group keeps only the parts whose GroupId equals its own Id, then
                    // selects its first entry.
                    groupItem.SetData(credObjects, configurationParts);
                }
                // If no item with the saved id exists after the reload, the selection stays on
                // this node.
                if (retainSelectedItem && !string.IsNullOrEmpty(selectedItemId))
                {
                    var selectedItem = FindItem(ChildItems, selectedItemId) as ConfigTreeItemBase;
                    if (selectedItem != null)
                        Model.SelectedTreeItem = selectedItem;
                }
            }
            finally
            {
                Model.ProgramaticalNodeChange = false;
            }
        }

        /// <summary>
        /// Depth-first search that returns the first item whose Id equals id, or null. Each node is
        /// checked before its children, so for the id of the second group, the first group and all
        /// its entries are searched before the match is found.
        /// </summary>
        private IDynTreeItem FindItem(IEnumerable<IDynTreeItem> baseItems, string id)
        {
            IDynTreeItem result = null;
            if (baseItems != null)
            {
                foreach (var child in baseItems)
                {
                    if (string.Compare(id, child.Id) == 0) return child;
                    result = FindItem(child.ChildItems, id);
                    if (result != null) return result;
                }
            }
            return result;
        }

        /// <summary>Textanzeige wenn die Konfiguration nicht geöffnet ist</summary>
        public override string UnlockedInfoText
        {
            get
            {
                return MelnoTec.Common.tr._("Push-Konfiguration nicht geöffnet");
            }
        }
        #endregion
    }
}
