/*
 * Hosts the virtual groups editor for one application. It creates a new
 * ApplicationVirtualGroupsModel for each control, binds it as the DataContext, and routes Save,
 * Revert, HasChanges and IsEditable through it. Update takes fresh permissions from ConfCache by
 * ApplicationId and calls the model's Update, which keeps the selected group by Id. The control is
 * held only weakly, and its DataContext is cleared before it is replaced or disposed.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class EditApplicationVirtualGroupsControlWrapper : BaseControlWrapper
    {
        private ApplicationVirtualGroupsModel m_vm;
        private ConfCache m_cache;
        private MelnoTec.ERP.Connection.ConfApplicationPermissions m_config;
         /// <summary>
         /// A weak reference, so the wrapper does not keep the editor control alive.
         /// </summary>
         private WeakReference<Control> m_control = null;

        public EditApplicationVirtualGroupsControlWrapper(ConfCache cache, MelnoTec.ERP.Connection.ConfApplicationPermissions perm) : base(cache.Addon.ERPConnection)
        {
            m_cache = cache;
            m_config = perm;

            // Both commands check m_vm, so they are disabled until CreateControl has built a
            // model.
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
                // The model is updated only if a control has been created; CreateControl copies
                // the flag into each new model.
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
                // When no permissions exist for this application, m_config becomes null and the
                // model is not updated.
                m_config = m_cache.GetPermissions(m_config.ApplicationId);
            }

            if (m_vm != null && m_config != null)
            {
                // This rebuilds the group models, so unsaved edits in the editor are discarded.
                m_vm.Update(m_config);
            }
        }

        public override FrameworkElement CreateControl()
        {
            // Frees the previous control from the old model, if it still exists, before the model
            // is replaced.
            RemoveControlRefs();

            m_vm = new ApplicationVirtualGroupsModel(m_cache, m_config);
            m_vm.IsEditable = this.IsEditable;

            Control control = new EditApplicationVirtualGroupsControl() { DataContext = m_vm };
            m_control = new WeakReference<Control>(control);
            return control;
        }

        private void RemoveControlRefs()
        {
            Control control = null;
            // If the control has already been collected, nothing needs clearing.
            if (m_control?.TryGetTarget(out control) == true)
            {
                control.DataContext = null;
                m_control = null;
            }
        }

        public override void DisposeControl()
        {
            RemoveControlRefs();
            // This clears the model's service container, so HelperService finds no services
            // afterwards.
            m_vm?.Detach();
            base.DisposeControl();
        }

        public override bool HasChanges
        {
            get
            {
                // True when the model has unsaved group edits, otherwise the base class decides.
                if (m_vm != null && m_vm.HasChanges)
                {
                    return true;
                }
                return base.HasChanges;
            }
        }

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
            // CanSave is the same as the model's HasChanges.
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
