/*
 * Hosts the application permissions editor for one application. It creates a new
 * ApplicationPermissionsModel for each control, sets it as the control's DataContext, and routes
 * Save, Revert, HasChanges and IsEditable through that model. Update reloads the permissions from
 * ConfCache by ApplicationId and then pushes them into the live model. The control is held only by
 * a weak reference, and its DataContext is cleared before it is replaced or disposed.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class EditApplicationPermissionsControlWrapper : BaseControlWrapper
    {
        private ApplicationPermissionsModel m_vm;
        private ConfCache m_cache;
        private MelnoTec.ERP.Connection.ConfApplicationPermissions m_config;
        /// <summary>
        /// A weak reference, so this wrapper does not keep a closed control alive.
        /// </summary>
        private WeakReference<Control> m_control = null;

        public EditApplicationPermissionsControlWrapper(ConfCache cache, MelnoTec.ERP.Connection.ConfApplicationPermissions perm) : base(cache.Addon.ERPConnection)
        {
            m_cache = cache;
            m_config = perm;

            this.SaveCommand = new DevExpress.Mvvm.DelegateCommand(SaveCmd, CanSaveCmd);
            this.RevertCommand = new DevExpress.Mvvm.DelegateCommand(() =>
            {
                m_vm?.Revert();
            }, CanRevertCmd);
        }

        public override bool IsEditable
        {
            set
            {
                // The value is read back through the getter after setting it, so the model gets
                // whatever the base class stores.
                base.IsEditable = value;
                if (m_vm != null)
                {
                    m_vm.IsEditable = this.IsEditable;
                }
            }
        }

        public override void Update()
        {
            if (m_config != null)
            {
                // If the cache no longer has permissions for this application, m_config becomes
                // null, and later calls to Update and CreateControl work without permissions.
                m_config = m_cache.GetPermissions(m_config.ApplicationId);
            }

            if (m_vm != null && m_config != null)
            {
                m_vm.Update(m_config);
            }
        }

        public override FrameworkElement CreateControl()
        {
            // Detaches the previous control, if it is still alive, from the old model before a new
            // model replaces it.
            RemoveControlRefs();

            m_vm = new ApplicationPermissionsModel(m_cache, m_config);
            m_vm.IsEditable = this.IsEditable;

            Control control = new EditApplicationPermissionsControl() { DataContext = m_vm };
            m_control = new WeakReference<Control>(control);
            return control;
        }

        private void RemoveControlRefs()
        {
            Control control = null;
            // TryGetTarget fails once the control has been collected; m_control is then left as it
            // is.
            if (m_control?.TryGetTarget(out control) == true)
            {
                control.DataContext = null;
                m_control = null;
            }
        }

        public override void DisposeControl()
        {
            RemoveControlRefs();
            // The model is detached but kept, so HasChanges and the commands still consult it
            // after disposal.
            m_vm?.Detach();
            base.DisposeControl();
        }

        public override bool HasChanges
        {
            get
            {
                // Unsaved edits in the model count, as well as any change the base class tracks.
                if (m_vm != null && m_vm.HasChanges)
                {
                    return true;
                }
                return base.HasChanges;
            }
        }

        /// <summary>
        /// Revert is enabled only while a model exists and has unsaved changes.
        /// </summary>
        private bool CanRevertCmd()
        {
            if (m_vm == null)
            {
                return false;
            }
            return m_vm.HasChanges;
        }

        private bool CanSaveCmd()
        {
            if (m_vm == null)
            {
                return false;
            }
            return m_vm.CanSave;
        }

        private void SaveCmd()
        {
            if (this.m_vm != null)
            {
                this.m_vm.Save();
            }
        }
    }
}
