using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TorroNix.Config.Views;
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI;

namespace TorroNix.Config
{
    /// <summary>
    /// Represents the top-level "User Management" node in the server configuration tree.
    /// Handles initialization of the UserManagement edit view and its data model,
    /// connection-lock lifecycle, and change-state operations
    /// (Save, Rollback, AcquireLock, ReleaseLock) as required by <see cref="IDynTreeItem"/>.
    /// Child items (e.g. Password Policy) are created on construction.
    /// </summary>
    internal class UserManagementItem : ConfigTreeItemBase
    {
        ServerConfigItem m_parent;
        UserManagement m_editControl;
        UserManagementModel m_model;
        ObservableCollection<IDynTreeItem> m_childItems;
        EntryLock m_Lock;

        /// <summary>The configuration lock of the users and groups; the rights and DMS parameter pages share it.</summary>
        internal const string LockName = "UserManagement";

        /// <summary>
        /// Construct UserManagement item
        /// </summary>
        /// <param name="parent">Parent item</param>
        public UserManagementItem(ServerConfigItem parent) :
            base(parent, parent.Id + TreeIdSeperator + "Users", tr._("User Management"))
        {
            m_parent = parent;
            // Set icon
            IconName = "User_16";
            // LockID is required to be able to acquire a lock
            LockId = LockName;
            // init props
            Init();
        }

        /// <summary>
        /// Init all props
        /// </summary>
        void Init()
        {
            // Order matters: the edit control binds to the model, and the child list reads the
            // model's IsExternAuth, so the model is created first.
            InitModel();
            InitEditControl();
            InitChildren();
        }

        /// <summary>
        /// init model
        /// </summary>
        void InitModel()
        {
            // Dispose the old model (if it exists)
            // !! Important to call DeregisterEventHandlers in the model
            if (m_model != null)
            {
                // The old model must be disposed before it is replaced, otherwise its event
                // handlers stay registered next to the new model's.
                m_model.Dispose();
            }
            m_model = new UserManagementModel(this);
        }

        /// <summary>
        /// init edit controls
        /// </summary>
        void InitEditControl()
        {
            // The view is created once and reused; re-running Init only swaps its DataContext to
            // the new model.
            if (m_editControl == null)
            {
                m_editControl = new UserManagement();
            }
            // Set the model as data context
            m_editControl.DataContext = m_model;
        }

        /// <summary>
        /// init child items
        /// </summary>
        void InitChildren()
        {
            if (m_childItems == null)
            {
                m_childItems = new ObservableCollection<IDynTreeItem>();
            }
            else
            {
                // Cleared rather than replaced so bindings to this collection keep seeing the same
                // instance.
                m_childItems.Clear();
            }

            // A null model counts as not false, so the password-policy child is added only when
            // the model exists and sign-in is not external.
            if (m_model?.IsExternAuth == false)
            {
                m_childItems.Add(new PasswordPolicyItem(this));
            }
        }

        /// <summary>
        /// Get the connection
        /// </summary>
        public SystemConnection Connection { get { return m_parent?.Connection; } }
        internal IParentWindow Window { get { return HelperService; } }

        #region IDynTreeItem Members

        /// <summary>
        /// The edit control. Is connected to the model
        /// </summary>
        public override FrameworkElement EditControl
        {
            get
            {
                return m_editControl;
            }
        }

        /// <summary>
        /// All child items
        /// </summary>
        public override ObservableCollection<IDynTreeItem> ChildItems
        {
            get
            {
                return m_childItems;
            }
        }

        /// <summary>
        /// Sort index of the item
        /// </summary>
        public override int SortIndex
        {
            get { return 15; }
        }

        /// <summary>
        /// Perform the save
        /// </summary>
        /// <param name="allowException">
        /// Indicates, if exceptions are to be thrown within the function (ostly in order to show a warning message to the user).
        /// </param>
        public override void PerformSave(bool allowException)
        {
            m_model.SaveChanges(allowException);
        }

        /// <summary>
        /// Indicates, of the model can save the user edits
        /// </summary>
        public override bool CanSave
        {
            get
            {
                // With no model, saving is reported as not possible.
                return m_model?.CanSaveCurrentChanges() ?? false;
            }
        }

        /// <summary>
        /// Perform the rollback
        /// </summary>
        public override void PerformRollback()
        {
            m_model.ReloadData(allNew: false);
        }

        /// <summary>
        /// Indicates, if the model has unsaved changes
        /// </summary>
        public override bool CanRollback
        {
            get
            {
                // Without the lock no rollback is offered, even when the model reports changes.
                if (!HasLock)
                {
                    // Lock is a needed to be able to Change all settings
                    return false;
                }
                return base.CanRollback;
            }
        }

        /// <summary>
        /// Indicates, whether there are any unsaved edits
        /// </summary>
        public override bool HasChanged
        {
            get
            {
                return m_model?.HasChanges ?? false;
            }
        }

        /// <summary>
        /// Perform the lock / unlock request
        /// </summary>
        public override void PerformAquireLock()
        {
            if (!HasLock)
            {
                try
                {
                    // A lock object left from an earlier attempt is released first so only one
                    // lock is held at a time.
                    if (m_Lock != null)
                    {
                        // Release old locks
                        PerformReleaseLock();
                    }
                    // acquire the lock
                    m_Lock = Connection.AcquireLock(LockId, blockWrite: false);
                    base.PerformAquireLock();
                    // User can view and edit userwithGroups etc.
                    RefreshValues(true);
                }
                catch (Exception ex)
                {
                    // Any failure after the request, including one raised by the refresh, releases
                    // whatever lock was taken so the item is not left half-locked.
                    PerformReleaseLock();
                    DMSException dmsEx = ex as DMSException;
                    // A lock held by someone else gets its own message with the server's
                    // sub-message; every other failure shows the raw exception text.
                    if (dmsEx != null && dmsEx.Type == RequestResultType.LockAlreadyExists)
                    {
                        ShowError(tr._("Lock already taken.\n{0}", dmsEx.SubMessage));
                    }
                    else
                    {
                        ShowError(tr._("Not able to acquire Lock:\n{0}", ex.Message));
                    }
                }
            }
            else
            {
                // In the locked state this method acts as an unlock toggle; it stops when the
                // connection is down or the save prompt does not return true, so the lock is kept
                // and edits are not discarded.
                if (!Connection.Connected || !Model.AskForSave(this, false))
                {
                    return;
                }
                // Unsaved edits are reloaded from the server before the lock is released, so the
                // view does not keep changes that can no longer be saved.
                if (HasChanged)
                {
                    PerformRollback();
                }
                PerformReleaseLock();
            }
        }

        /// <summary>
        /// Performs RELEASE LOCK to server.
        /// If releasing fails, an error is shown and false is returned
        /// </summary>
        public override bool PerformReleaseLock()
        {
            try
            {
                if (m_Lock != null)
                {
                    m_Lock.Release(false);
                    // Cleared only after Release returns; if Release throws, the field keeps the
                    // old lock and the next acquire tries to release it again.
                    m_Lock = null;
                }
                return base.PerformReleaseLock();
            }
            catch (Exception ex)
            {
                ShowError(tr._("Error releasing lock:\n{0}", ex.Message));
                return false;
            }
            finally
            {
                // Runs whether or not the release succeeded, so the displayed values always follow
                // the new lock state without reloading data.
                RefreshValues(false);
            }
        }

        #endregion

        #region update
        /// <summary>
        /// Refresh all displayed values
        /// </summary>
        internal void RefreshValues(bool doReload)
        {
            RaisePropertiesChanged();
            m_model?.RefreshValues(doReload);
            // Only password-policy children are refreshed; a missing child list is treated as
            // empty.
            foreach (var child in m_childItems?.OfType<PasswordPolicyItem>() ?? Enumerable.Empty<PasswordPolicyItem>())
            {
                child.RefreshValues(doReload);
            }
        }

        /// <summary>
        /// Update password policies
        /// </summary>
        internal void UpdatePasswordPolicies(IEnumerable<string> policies)
        {
            // A null list is passed on as an empty array, so the model never receives null.
            m_model?.UpdatePasswordPolicies(policies ?? Array.Empty<string>());
        }
        #endregion
    }
}
