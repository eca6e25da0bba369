using System;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Config.Views;

namespace TorroNix.Config
{
    /// <summary>
    /// The password policies below the user administration: edited under the user administration's lock; saved
    /// policies go to the users' policy choice.
    /// </summary>
    internal class PasswordPolicyItem : ConfigTreeItemBase
    {
        private readonly UserManagementItem m_parent;
        private readonly PasswordPolicyListModel m_model;
        private PasswordPolicyList m_editControl;

        /// <summary>
        /// The id is the parent's id, the separator, then "PasswordPolicies".
        /// </summary>
        public PasswordPolicyItem(UserManagementItem parent)
            : base(parent, parent.Id + TreeIdSeperator + "PasswordPolicies", tr._("Password Policies"))
        {
            m_parent = parent;
            IconName = "Key";
            // Shares the parent's lock id, because the policies are edited under the user
            // administration's lock.
            LockId = parent.LockId;
            m_model = new PasswordPolicyListModel(this);
            m_model.PoliciesChanged += Model_PoliciesChanged;
            // Runs once here, so the parent has the policy names before any change event.
            UpdatePolicies();
        }

        public SystemConnection Connection => m_parent?.Connection;

        internal IParentWindow Window => HelperService;

        /// <summary>
        /// Built on first use and reused afterwards.
        /// </summary>
        public override FrameworkElement EditControl => m_editControl ??= new PasswordPolicyList { DataContext = m_model };

        public override int SortIndex => 10;

        public override bool HasChanged => m_model.HasChanges;

        public override bool CanSave => m_model.CanSaveChanges();

        public override void PerformSave(bool allowException) => m_model.SaveChanges(allowException);

        public override void PerformRollback() => m_model.ReloadData();

        /// <summary>The lock is the user administration's: taking or giving it back goes through that item.</summary>
        public override void PerformAquireLock() => m_parent.PerformAquireLock();

        public override bool PerformReleaseLock() => m_parent.PerformReleaseLock();

        internal void RefreshValues(bool doReload)
        {
            // Property notifications go out before the model refreshes its values.
            RaisePropertiesChanged();
            m_model.RefreshValues(doReload);
        }

        private void Model_PoliciesChanged(object sender, EventArgs e) => UpdatePolicies();

        /// <summary>
        /// Only saved policies are offered to the users. If the model has no list, null is passed
        /// on.
        /// </summary>
        private void UpdatePolicies() => m_parent.UpdatePasswordPolicies(m_model.Policies?.Where(a => !a.IsNewPolicy).Select(a => a.Policy.Name).ToArray());

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes before disposing the model, so no late event reaches this item.
                m_model.PoliciesChanged -= Model_PoliciesChanged;
                m_model.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
