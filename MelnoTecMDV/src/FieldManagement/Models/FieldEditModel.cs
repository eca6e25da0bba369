/*
 * Edit model for one metadata field that exposes an editable name and a type-specific config model
 * built from the field's server-side definition. RevertChanges reloads both from the item.
 * SaveChanges writes them back through the connection under a lock on the item and then reloads.
 * If the server definition is not yet present, the model waits for the field's first ValuesChanged
 * event and rebuilds then.
 */
namespace TorroNix.FieldManagement.Models
{
    using TorroNix.SystemItems;
    using MelnoTec.Common;
    using MelnoTec.Common.WPF;
    using Message = TorroNix.Message;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.DMS.Connection;
    using MelnoTec.DMS.Connection.Types;
    using MelnoTec.SME.GUI.Progress;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;
    using System;

    internal class FieldEditModel : ViewModelBase, IEditObject
    {
        private IParentWindow m_ParentWindow;
        private FieldItem m_Item;

        internal FieldEditModel(IParentWindow parentWindow, FieldItem fgi)
        {
            m_ParentWindow = parentWindow;
            m_Item = fgi;
            // The handler detaches itself on its first call, so this rebuild happens only once.
            if(m_Item.Field.ServerField == null)
            {
                m_Item.Field.ValuesChanged += Field_ValuesChanged;
            }
            // Must be set before RevertChanges, which passes it on to the config model; a missing
            // server definition counts as editable.
            IsReadOnly = m_Item?.Field?.ServerField?.ConfigReadOnly ?? false;
            RevertChanges();
        }

        private void Field_ValuesChanged(object sender, EventArgs e)
        {
            m_Item.Field.ValuesChanged -= Field_ValuesChanged;
            RevertChanges();
        }

        public Boolean IsValid
        {
            get
            {
                // Valid only when the name passes the field-name check and the config model, if
                // there is one, is valid too.
                var isValid = Helper.ValidFieldName(Name);
                if (ConfigModel != null)
                {
                    isValid &= ConfigModel.IsValid;
                }
                return isValid;
            }
        }

        public Boolean HasChanges
        {
            get
            {
                if (Name != m_Item.Name) { return true; }
                return ConfigModel?.HasChanges ?? false;
            }
        }

        public void RevertChanges()
        {
            Name = m_Item.Name;
            var field = m_Item?.Field?.ServerField;
            // Without a server definition, the type and config are passed as null.
            ConfigModel = FieldManagementModel.CreateConfigModel(m_ParentWindow, IsReadOnly, field?.Type, field?.Config);

            // Header, IconName and FieldType read straight from the item, so change notices are
            // raised here for bound views to pick up the rebuilt values.
            RaisePropertiesChanged();
        }

        public Boolean SaveChanges()
        {
            // A read-only item reports success without saving anything.
            if (m_Item.ReadOnly) { return true; }
            try
            {
                if (m_Item?.Field?.ServerField != null)
                {
                    // The new values are written into the server definition object first, and the
                    // job then sends that same object.
                    m_Item.Field.ServerField.Name = Name;
                    if(ConfigModel != null)
                    {
                        m_Item.Field.ServerField.Config = ConfigModel.GetConfig();
                    }
                    ProgressWrapper.RunJob(m_ParentWindow, tr._("Saving field changes"), (a) =>
                    {
                        Action<FieldItem, MetaField> action = (item, server) =>
                        {
                            // The lock taken for the item id is held only around the update call
                            // and is released when the using block ends.
                            using (item.Connection.AcquireLock(item.Id))
                            {
                                item.Connection.UpdateFieldData(server);
                            }
                        };
                        action(m_Item, m_Item.Field.ServerField);
                    }, ProgressWindow.Options.IgnoreErrors);
                }
                // With no server definition nothing is sent, but the model still reloads and
                // reports success.
                RevertChanges();
                return true;
            }
            catch (Exception ex)
            {
                // A lost session, thrown directly or wrapped in a ContainerException, counts as
                // success and shows no message; any other error is shown with its unwrapped
                // message and the method returns false.
                if (ex is DMSSessionLostException ||
                   (ex is ContainerException && ex.InnerException is DMSSessionLostException)) { return true; }

                Message.Error(m_ParentWindow, 50, ex, null, tr._("Saving changes failed.{0}", ExceptionExtensions.Unwrap(ex).Message));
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

        public String FieldType
        {
            get
            {
                // Falls back to a translated placeholder when the item has no type.
                if (String.IsNullOrEmpty(m_Item.FieldType))
                {
                    return tr._("No Type");
                }
                return m_Item.FieldType;
            }
        }

        public IConfigModel? ConfigModel
        {
            get { return GetValue<IConfigModel?>(); }
            set { SetValue<IConfigModel?>(value); }
        }
    }
}
