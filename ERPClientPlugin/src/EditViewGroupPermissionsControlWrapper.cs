/*
 * Wraps a CredEdit permissions editor for one view group within an application's permission tree,
 * offering read and change rights. The wrapper keeps the application's ConfApplicationPermissions
 * and the group's CredDescriptionObject. The CredEditModel is built in CreateControl and reloaded
 * from the group's CredRules and InheritRules in four cases: when the group raises
 * PropertyChanged, on Revert, after Save, and when Update finds a newer copy in the ConfCache.
 * Save sends the group's id and rules as the root item, re-reads the application's permissions and
 * copies the returned rules back into the held tree. Until CreateControl runs, the model is null
 * and the steps that use it do nothing.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    using DevExpress.Mvvm;

    using MelnoTec.Common;
    using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
    using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
    using MelnoTec.DMS.ClientPlugin.ERP.Models;
    using MelnoTec.ERP.Connection;
    using MelnoTec.SME.GUI.Models;

    internal class EditViewGroupPermissionsControlWrapper : BaseControlWrapper
    {
        private MelnoTec.ERP.Connection.ConfApplicationPermissions applicationPermissions;
        private CredEditModel credEditModel;
        private CredDescriptionObject viewGroup;
        private ConfCache cache;

        public EditViewGroupPermissionsControlWrapper(ConfCache cache, MelnoTec.ERP.Connection.ConfApplicationPermissions applicationPermissions, CredDescriptionObject viewGroup)
            : base(cache.Addon.ERPConnection)
        {
            this.applicationPermissions = applicationPermissions;
            this.cache = cache;
            this.viewGroup = viewGroup;
            // The subscription is made on the group passed to the constructor; any property change
            // on it reloads the model.
            this.viewGroup.PropertyChanged += Credential_PropertyChanged;

            this.RevertCommand = new DevExpress.Mvvm.DelegateCommand(this.Revert);
            this.SaveCommand = new DevExpress.Mvvm.DelegateCommand(this.Save);
        }

        /// <summary>
        /// The setter also pushes the flag into an existing model; CreateControl copies it when the
        /// model is built.
        /// </summary>
        public override bool IsEditable
        {
            set
            {
                base.IsEditable = value;

                if (this.credEditModel != null)
                {
                    this.credEditModel.IsEditable = this.IsEditable;
                }
            }
        }

        protected void Credential_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateCredEditModel();
        }

        private IEnumerable<CredPermissionInfo> GetCredPermissions(ERPConnection connection)
        {
            // Two entries: Read maps to ViewViewPermission and Change maps to ViewEditPermission,
            // with display names taken from translation keys.
            return new CredPermissionInfo[]
            {
                new CredPermissionInfo { DisplayName = tr._("ERP.Configuration.Permissions.Read"), Name = MelnoTec.ERP.ERPGlobals.ViewViewPermission },
                new CredPermissionInfo { DisplayName = tr._("ERP.Configuration.Permissions.Change"), Name = MelnoTec.ERP.ERPGlobals.ViewEditPermission },
            };
        }

        private void UpdateCredEditModel()
        {
            if (this.credEditModel != null)
            {
                // Reloads the model from the rules currently on viewGroup; Revert, Save and Update
                // all rely on this.
                this.credEditModel.SetCredRules(this.viewGroup.CredRules, this.viewGroup.InheritRules);
            }
        }

        public override void Update()
        {
            if (this.viewGroup != null)
            {
                // The cache is read by application id; a null result leaves the wrapper unchanged.
                var newPermissions = this.cache.GetPermissions(this.applicationPermissions.ApplicationId);

                if (newPermissions != null)
                {
                    // The root group is compared directly. Any other group is searched for by id
                    // in the root's subtree.
                    if (this.viewGroup.Id == newPermissions.RootItem.Id)
                    {
                        // The held objects are swapped only when CheckTimeStamps accepts the new
                        // timestamp. A group not found in the new tree keeps the old objects.
                        if (this.CheckForUpdate(newPermissions.RootItem))
                        {
                            this.applicationPermissions = newPermissions;
                            this.viewGroup = newPermissions.RootItem;

                            this.UpdateCredEditModel();
                        }
                    }
                    else
                    {
                        var subItem = GetSubItemById(newPermissions.RootItem.SubItems, this.viewGroup.Id);

                        if (subItem != null && this.CheckForUpdate(subItem))
                        {
                            this.applicationPermissions = newPermissions;
                            this.viewGroup = subItem;

                            this.UpdateCredEditModel();
                        }
                    }
                }
            }
        }

        private bool CheckForUpdate(CredDescriptionObject newViewGroup)
        {
            return this.CheckTimeStamps(this.viewGroup?.Timestamp, newViewGroup?.Timestamp);
        }

        public override FrameworkElement CreateControl()
        {
            // Each call builds a new model, and every step that uses the model afterwards talks to
            // this one.
            this.credEditModel = new CredEditModel(this.cache.Addon, this.GetCredPermissions(this.cache.Addon.ERPConnection), true);
            this.credEditModel.IsEditable = base.IsEditable;
            this.credEditModel.WithInheritance = this.viewGroup.WithInheritance;
            this.credEditModel.ShowAdditionalColumns = true;
            this.credEditModel.CreateEntityPickerModel = new System.Func<EntityPickerModel>(this.CreateEntityPickerModel);

            this.UpdateCredEditModel();

            return new CredEdit()
            {
                DataContext = this.credEditModel,
            };
        }

        public override void DisposeControl()
        {
            // The model is detached before the base disposes the control.
            this.credEditModel?.Detach();
            base.DisposeControl();
        }

        public override bool HasChanges
        {
            get
            {
                // Before a control exists, the base class decides whether there are changes.
                return this.credEditModel != null ? this.credEditModel.HasChanges : base.HasChanges;
            }
        }

        protected void Revert()
        {
            this.UpdateCredEditModel();
        }

        protected void Save()
        {
            if (this.credEditModel != null && this.m_Connection != null)
            {
                // If RemoveUnknownUsers returns false, the save is abandoned before anything is
                // sent.
                if (!this.credEditModel.RemoveUnknownUsers())
                {
                    return;
                }

                this.credEditModel.WarnIfUnusedCredObject();

                // The group goes in as RootItem with only its id and rules, even when it is a
                // nested group; no sub items are sent.
                var toSave = new ConfApplicationPermissions
                {
                    ApplicationId = this.applicationPermissions.ApplicationId,
                    ConfigurationId = this.applicationPermissions.ConfigurationId,
                    RootItem = new CredDescriptionObject
                    {
                        Id = this.viewGroup.Id,
                        InheritRules = this.credEditModel.InheritRules,
                        CredRules = this.credEditModel.GetCredRules(),
                    },
                };

                this.m_Connection.SaveApplicationPermissions(new ConfApplicationPermissions[] { toSave });

                // The application is read back by id. Its rules are copied only when exactly one
                // entry returns: the root's rules directly, and nested groups matched by id
                // through CopyCredInheritance.
                var saved = this.m_Connection.GetApplicationPermissions(new int[] { this.applicationPermissions.ApplicationId });

                if (saved != null && saved.Length == 1)
                {
                    var savedPermissions = saved[0];
                    this.applicationPermissions.RootItem.CredRules = savedPermissions.RootItem.CredRules;
                    this.applicationPermissions.RootItem.InheritRules = savedPermissions.RootItem.InheritRules;
                    CopyCredInheritance(savedPermissions.RootItem.SubItems, this.applicationPermissions.RootItem.SubItems);
                }

                // When viewGroup is a node of the held tree, this picks up the rules just copied
                // back.
                this.UpdateCredEditModel();
            }
        }

        /// <summary>
        /// Walks every target at every depth and copies CredRules and InheritRules from the source
        /// node with the same id. The recursion passes the whole source tree each time, so a target
        /// with id 7 matches a source node with id 7 at any depth. Targets with no match keep their
        /// rules.
        /// </summary>
        private static void CopyCredInheritance(IEnumerable<CredDescriptionObject> source, IEnumerable<CredDescriptionObject> targets)
        {
            if (source != null && targets != null)
            {
                foreach (var target in targets)
                {
                    var sourceItem = GetSubItemById(source, target.Id);
                    if (sourceItem != null)
                    {
                        target.CredRules = sourceItem.CredRules;
                        target.InheritRules = sourceItem.InheritRules;
                    }

                    CopyCredInheritance(source, target.SubItems);
                }
            }
        }

        /// <summary>
        /// Depth-first pre-order search of items and their descendants; the first node whose id
        /// matches wins, and null is returned when none does.
        /// </summary>
        private static CredDescriptionObject GetSubItemById(IEnumerable<CredDescriptionObject> items, int id)
        {
            CredDescriptionObject foundItem = null;

            foreach (var item in items)
            {
                if (item.Id == id)
                {
                    return item;
                }
                else if (item.SubItems != null)
                {
                    foundItem = GetSubItemById(item.SubItems, id);
                    if (foundItem != null)
                    {
                        return foundItem;
                    }
                }
            }

            return foundItem;
        }

        private EntityPickerModel CreateEntityPickerModel()
        {
            // The picker gets one filter string, a minus sign followed by the application id, for
            // example "-12" for id 12.
            return new EntityPickerModelEx(this.cache.Addon, new string[] { "-" + this.applicationPermissions.ApplicationId.ToString() });
        }
    }
}
