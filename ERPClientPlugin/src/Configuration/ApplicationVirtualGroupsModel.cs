/*
 * Edits the virtual groups in one application's permission set: Update wraps each group in an
 * ApplicationVirtualGroupModel and rebuilds the bound collection, and Save sends only the changed
 * groups through ConfCache.SavePermissions and feeds the returned permissions back into Update.
 * The last permissions given are kept in m_permissions, so Revert simply rebuilds from them and
 * drops any edits held by the child models. Cache must be set before Update runs, because the
 * child models receive this instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using DevExpress.Mvvm;

using MelnoTec.SME.GUI;
using System.Windows;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class ApplicationVirtualGroupsModel : ViewModelBase
    {
        /// <summary>
        /// The permissions last loaded or saved; Application, Revert and Save all read from it.
        /// </summary>
        private ConfApplicationPermissions m_permissions;
        public ApplicationVirtualGroupsModel(ConfCache cache, ConfApplicationPermissions permissions)
        {
            this.Cache = cache;
            this.Update(permissions);
        }

        internal ISMEHelperService HelperService
        {
            get { return GetService<ISMEHelperService>(); }
        }

        public void Detach()
        {
            ServiceContainer?.Clear();
        }

        public ConfApplication Application
        {
            get
            {
                // Returns null when the cache holds no application with the permissions'
                // ApplicationId.
                return this.Cache.Applications.FirstOrDefault(a => a.Id == m_permissions.ApplicationId);
            }
        }

        /// <summary>
        /// Replaces every child model, so edits not yet saved are lost; a null VirtualGroups list
        /// gives an empty collection.
        /// </summary>
        public void Update(ConfApplicationPermissions permissions)
        {
            m_permissions = permissions;

            // The selection is remembered by group Id, because the old model instances are not in
            // the rebuilt collection.
            int? selId = null;
            if (this.SelectedVirtualGroup != null)
            {
                selId = this.SelectedVirtualGroup.Group.Id;
            }

            this.VirtualGroups = new ObservableCollection<ApplicationVirtualGroupModel>(
                    permissions.VirtualGroups?.Select(a => new ApplicationVirtualGroupModel(this, a))
                    ?? Enumerable.Empty<ApplicationVirtualGroupModel>()
            );

            // If a group with Id 7 was selected and the new data still has group 7, its new model
            // is selected. If nothing was selected, the first group is selected, or null when the
            // list is empty.
            if (selId.HasValue)
            {
                var sel = this.VirtualGroups.FirstOrDefault(a => a.Group.Id == selId.Value);
                if (sel != null)
                {
                    this.SelectedVirtualGroup = sel;
                }
            } else if (this.SelectedVirtualGroup == null)
            {
                this.SelectedVirtualGroup = this.VirtualGroups.FirstOrDefault();
            }
            
        }

        public bool IsEditable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool HasChanges
        {
            get
            {
                // False for an empty collection; any single changed group is enough.
                if (this.VirtualGroups.Any(a => a.HasChanges))
                {
                    return true;
                }
                return false;
            }
        }

        public bool CanSave
        {
            get { return this.HasChanges; }
        }

        public void Revert() { Update(m_permissions); }

        public void Save()
        {
            if (HasChanges == false)
            {
                return;
            }

            // A clone is sent, so m_permissions keeps the loaded state until the saved result
            // comes back.
            ConfApplicationPermissions perm = m_permissions.Clone(this.Cache.Addon.ERPConnection);
            perm.RootItem = null;

            // Only modified groups are sent, not the full list.
            perm.VirtualGroups = this.VirtualGroups.Where(a => a.HasChanges).Select(a => a.ToGroup()).ToArray();

            perm = this.Cache.SavePermissions(perm);
            // Rebuilding from the returned permissions clears each child's changed state and keeps
            // the selection by Id.
            this.Update(perm);
         }

        public ApplicationVirtualGroupModel SelectedVirtualGroup
        {
            get { return GetValue<ApplicationVirtualGroupModel>(); }
            set { SetValue(value); }
        }

        public ObservableCollection<ApplicationVirtualGroupModel> VirtualGroups
        {
            get { return GetValue<ObservableCollection<ApplicationVirtualGroupModel>>(); }
            set { SetValue(value); }
        }

        public ConfCache Cache
        {
            get { return GetValue<ConfCache>(); }
            set { SetValue(value); }
        }
    }
}
