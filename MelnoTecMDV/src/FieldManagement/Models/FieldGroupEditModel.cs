/*
 * Edit model for a field group in which only the name can change. IsValid checks the name, and
 * HasChanges compares it with the item's current name. SaveChanges renames the entry through the
 * connection inside a progress job while holding the item's lock, then resets the edited name from
 * the item.
 */
namespace TorroNix.FieldManagement.Models
{
    using TorroNix.SystemItems;
    using MelnoTec.Common;
    using MelnoTec.Common.WPF;
    using Message = TorroNix.Message;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.DMS.Connection;
    using MelnoTec.SME.GUI.Progress;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;
    using System;

    internal class FieldGroupEditModel : ViewModelBase, IEditObject
    {
        private IParentWindow m_ParentWindow;
        private FieldGroupItem m_Item;

        internal FieldGroupEditModel(IParentWindow parentWindow, FieldGroupItem fgi)
        {
            m_ParentWindow = parentWindow;
            m_Item = fgi;
            // Field groups are never read-only in this model.
            IsReadOnly = false;
            RevertChanges();
        }

        public Boolean IsValid
        {
            get
            {
                return Helper.ValidFieldName(Name);
            }
        }

        public Boolean HasChanges
        {
            get
            {
                return Name != m_Item.Name;
            }
        }

        public void RevertChanges()
        {
            Name = m_Item.Name;
            RaisePropertiesChanged();
        }

        public Boolean SaveChanges()
        {
            try
            {
                ProgressWrapper.RunJob(m_ParentWindow, tr._("Saving field group changes"), (a) =>
                {
                    Action<FieldGroupItem> action = (fgi) =>
                    {
                        using (fgi.Connection.AcquireLock(fgi.Id))
                        {
                            // The rename runs while the lock on the group's id is held and uses
                            // the name as edited in this model.
                            fgi.Connection.RenameEntry(m_Item, Name);
                        }
                    };
                    action(m_Item);
                }, ProgressWindow.Options.IgnoreErrors);
                RevertChanges();
                return true;
            }
            catch (Exception ex)
            {
                // A lost session, direct or wrapped in a ContainerException, returns true without
                // a message; any other error is shown with its unwrapped message and the method
                // returns false.
                if (ex is DMSSessionLostException ||
                   (ex is ContainerException && ex.InnerException is DMSSessionLostException)) { return true; }
                Message.Error(m_ParentWindow, 101, ex, null, tr._("Saving changes failed.{0}", ExceptionExtensions.Unwrap(ex).Message));
                return false;
            }
        }

        public String Name
        {
            get { return GetValue<String>(); }
            set { SetValue<String>(value); }
        }

        public Boolean IsReadOnly
        {
            get { return GetValue<Boolean>(); }
            set { SetValue<Boolean>(value); }
        }

        public String Header
        {
            get { return m_Item.Name ?? String.Empty; }
        }

        public String IconName
        {
            get { return m_Item.DisplayIconName; }
        }

        /// <summary>
        /// Every field group shows the same translated label.
        /// </summary>
        public String FieldType
        {
            get { return tr._("Field Group"); }
        }

        /// <summary>
        /// A field group carries no configuration, so this is always null.
        /// </summary>
        public IConfigModel? ConfigModel
        {
            get { return null; }
        }
    }

}
