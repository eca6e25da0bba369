/*
 * Holds the editable list of DMS permission rules for one table column and tracks what must be
 * sent back. Rows live in m_collection as DMSPermissionConfigModel wrappers. Saved rules the user
 * deletes move to m_toDelete with a Deleted state, so GetConfigs returns the remaining rows
 * followed by those deletions. UpdateConfigs merges a fresh source list by Id without bringing
 * back pending deletions. The create, edit and delete commands open dialogs through the parent
 * column's HelperService and are disabled while the parent is read-only.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    using Dialogs.Mgmt;
    internal class DMSPermissionConfigsModel : ViewModelBase
    {
        readonly ObservableBindingList<DMSPermissionConfigModel> m_collection;
        /// <summary>
        /// Rules removed by PerformDelete, kept with state Deleted so GetConfigs can hand them out;
        /// nothing in this class clears this list, not even UpdateConfigs with null input.
        /// </summary>
        readonly List<MgmtDMSPermissionConfig> m_toDelete;

        public DMSPermissionConfigsModel(MgmtEditTableColumnModel parent, MgmtDMSPermissionConfig[] config)
        {
            Parent = parent;

            m_collection = new();
            m_toDelete = new();

            // A null array simply starts an empty list.
            if (config != null)
            {
                foreach (var c in config)
                {
                    m_collection.Add(new DMSPermissionConfigModel(this, c));
                }
            }

            // The can-execute lambdas read Parent.IsReadOnly and SelectedConfig each time the
            // command is queried, so both gate the commands live.
            CreateAction = new DelegateCommand(PerformCreate, () => !Parent.IsReadOnly);
            EditAction = new DelegateCommand(PerformEdit, () => SelectedConfig != null && !Parent.IsReadOnly);
            DeleteAction = new DelegateCommand(PerformDelete, () => SelectedConfig != null && !Parent.IsReadOnly);

            // Fixed once at construction from the parent column's type: true only for File and
            // Archive columns.
            ForFiles = parent.Type == ERPDataType.File || parent.Type == ERPDataType.Archive;
        }

        public MgmtEditTableColumnModel Parent { get; }

        public bool ForFiles { get; }

        public bool HasChanges
        {
            get
            {
                // A pending deletion counts as a change even when every remaining row reports no
                // change.
                if (m_toDelete.Count > 0)
                {
                    return true;
                }

                if (m_collection.Any(a => a.HasChanges))
                {
                    return true;
                }

                return false;
            }
        }

        public DMSPermissionConfigModel SelectedConfig
        {
            get => GetValue<DMSPermissionConfigModel>();
            set => SetValue(value);
        }

        public DelegateCommand CreateAction { get => GetValue<DelegateCommand>(); set => SetValue(value); }

        public DelegateCommand EditAction { get => GetValue<DelegateCommand>(); set => SetValue(value); }

        public DelegateCommand DeleteAction { get => GetValue<DelegateCommand>(); set => SetValue(value); }

        /// <summary>
        /// True whenever at least one row exists, whether or not anything changed.
        /// </summary>
        public bool HasScheduledActions
        {
            get => m_collection.Any();
        }

        public ObservableBindingList<DMSPermissionConfigModel> Collection => m_collection;

        public void UpdateConfigs(IEnumerable<MgmtDMSPermissionConfig> sourceCollection)
        {
            // A null source disposes every row that implements IDisposable and empties the list,
            // while pending deletions in m_toDelete stay queued.
            if (sourceCollection == null)
            {
                foreach (var disposable in m_collection.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }

                m_collection.Clear();
                return;
            }

            // Loop over a snapshot because rows are removed from m_collection inside the loop.
            var items = m_collection.ToArray();

            foreach (var item in items)
            {
                // Only rows with an Id are checked, and rows without one are kept whatever the
                // source holds. Example: rows with Ids 1 and 2 plus one without, source Ids 2 and
                // 3: row 1 is removed and disposed, row 2 is updated, 3 is added, the Id-less row
                // stays.
                if (item.Id.HasValue)
                {
                    if (!sourceCollection.Any(a => a.Id == item.Id.Value))
                    {
                        m_collection.Remove(item);
                        (item as IDisposable)?.Dispose();
                    }
                }
            }

            foreach (var item in sourceCollection)
            {
                // Rules already deleted here are skipped so a refresh does not bring them back
                // into the list.
                if (m_toDelete.Any(a => a.Id == item.Id))
                {
                    continue;
                }

                var a = m_collection.FirstOrDefault(a => a.Id == item.Id);
                if (a == null)
                {
                    a = new DMSPermissionConfigModel(this, item);
                    m_collection.Add(a);
                }
                else
                {
                    a.Update(item);
                }
            }

            // Notify bindings on the selection, which is not reset here even if the selected row
            // was removed or updated.
            RaisePropertyChanged(nameof(SelectedConfig));
        }

        public MgmtDMSPermissionConfig[] GetConfigs()
        {
            // Current rows come first, then the queued deletions.
            var result = new List<MgmtDMSPermissionConfig>(m_collection.Select(a => a.GetConfig()));
            result.AddRange(m_toDelete);
            return result.ToArray();
        }

        void PerformCreate()
        {
            // First throws InvalidOperationException when the cache returns no application for
            // this Id.
            var application = Parent.Parent.Parent.ElementCache.GetMgmtApplications(Parent.Parent.App.Id).First();
            var vgs = application.VirtualGroups.Select(a => new MgmtVirtualGroupCredentialObjectWrapper(application, a)).ToArray();

            // The new row starts from a null config, defaulting to a virtual-group entity and the
            // first group's Id, or null when the application has no virtual groups.
            var config = new DMSPermissionConfigModel(this, null)
            {
                EntityType = MgmtDMSConfigEntityType.VirtualGroup,
                Entity = vgs.FirstOrDefault()?.Id
            };

            var editModel = new MgmtEditDMSPermissionConfigModel(config, vgs);
            var dlg = new EditDMSPermissionConfigDlg
            {
                DataContext = editModel
            };

            // Only a true dialog result adds and selects the row; false or null drops it.
            if (Parent.HelperService.HostDialog(dlg) == true)
            {
                config.UpdateGUIElements();
                this.Collection.Add(config);
                SelectedConfig = config;
            }

            RaisePropertyChanged(nameof(SelectedConfig));
        }

        void PerformEdit()
        {
            if (this.SelectedConfig == null) return;

            MgmtApplication application = Parent.Parent.Parent.ElementCache.GetMgmtApplications(Parent.Parent.App.Id).First();
            var vgs = application.VirtualGroups.Select(a => new MgmtVirtualGroupCredentialObjectWrapper(application, a)).ToArray();

            var editModel = new MgmtEditDMSPermissionConfigModel(this.SelectedConfig, vgs);
            var dlg = new EditDMSPermissionConfigDlg
            {
                DataContext = editModel
            };
            // The edit model is built around the selected row itself; the row is refreshed after
            // the dialog closes, whatever HostDialog returns.
            Parent.HelperService.HostDialog(dlg);
            SelectedConfig.UpdateGUIElements();
            RaisePropertyChanged(nameof(SelectedConfig));
        }

        void PerformDelete()
        {
            if (this.SelectedConfig == null) return;

            // The index is read before removal so the selection can move to the row that takes its
            // place.
            int index = m_collection.IndexOf(this.SelectedConfig);

            // Only rows with an Id are queued for deletion; a row without one just leaves the
            // list.
            if (this.SelectedConfig.Id != null)
            {
                var deletedConfig = this.SelectedConfig.GetConfig();
                deletedConfig.State = MgmtChangeState.Deleted;
                m_toDelete.Add(deletedConfig);
            }

            this.m_collection.Remove(this.SelectedConfig);

            // Removing the last rule moves the selection to the new last one, e.g. index 3 of 4
            // becomes 2; an emptied list leaves index -1 and clears the selection.
            if (index >= m_collection.Count)
            {
                index--;
            }

            if (index >= 0)
            {
                this.SelectedConfig = m_collection[index];
            }
            else
            {
                this.SelectedConfig = null;
            }

            RaisePropertyChanged(nameof(SelectedConfig));
        }
    }
}
