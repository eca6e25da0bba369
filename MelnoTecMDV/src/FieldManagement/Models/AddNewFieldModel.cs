/*
 * Backs a dialog for adding a metadata field, made up of a name, a type from FieldTypes.Types and
 * a type-specific configuration model. The constructor removes the types that the connection's
 * permissions rule out and selects the first type left, which builds that type's config model.
 * Close packs the name, type and config text into Field and sets Result to true; Cancel sets
 * Result to false.
 */
namespace TorroNix.FieldManagement.Models
{
    using MelnoTec.Common;
    using MelnoTec.Common.WPF;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.DMS.Connection;
    using MelnoTec.DMS.Connection.Types;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class AddNewFieldModel : ViewModelBase
    {
        private IParentWindow m_ParentWindow;
        /// <summary>
        /// Holds one config model per type key, so switching back to a type shows the settings
        /// already entered for it.
        /// </summary>
        private Dictionary<String, IConfigModel> m_CreatedModels = new Dictionary<String, IConfigModel>();

        internal AddNewFieldModel(IParentWindow parentWindow, SystemConnection conn)
        {
            m_ParentWindow = parentWindow;
            var types = FieldTypes.Types;
            if (Helper.HasPermission(conn.Configuration, DMSConnection.NO_META_DATA_TYPE_DATETIME))
            {
                types = types.Where(a => a.Type != FieldTypes.DATETIME).ToArray();
            }

            if (Helper.HasPermission(conn.Configuration, DMSConnection.NO_META_DATA_TYPE_YESNO))
            {
                types = types.Where(a => a.Type != FieldTypes.INTEGER).ToArray();
            }

            Elements = types.Select(a => new ElementType() { Type = a.Type, TypeName = a.TypeName }).ToArray();
            // Setting this runs the setter below, so a config model exists as soon as the dialog
            // opens.
            SelectedElement = Elements.FirstOrDefault().Type;
        }

        public IHelperService HelperService => GetService<IHelperService>();

        public String FieldName
        {
            get { return GetValue<String>(); }
            set { SetValue<String>(value); }
        }

        public IEnumerable<ElementType> Elements
        {
            get;
            private set;
        }



        public String SelectedElement
        {
            get { return GetValue<String>(); }
            set
            {
                SetValue<String>(value);
                if (m_CreatedModels.ContainsKey(value))
                {
                    ConfigModel = m_CreatedModels[value];
                }
                else
                {
                    // New models start editable and with no stored config.
                    ConfigModel = FieldManagementModel.CreateConfigModel(m_ParentWindow, false, value, null);
                    m_CreatedModels.Add(value, ConfigModel);
                }
            }
        }

        public IConfigModel? ConfigModel
        {
            get { return GetValue<IConfigModel?>(); }
            set { SetValue<IConfigModel?>(value); }
        }

        public MetaField? Field
        {
            get;
            private set;
        }

        public Boolean Result
        {
            get;
            set;
        }

        [Command]
        public void Close()
        {
            // A type without a config model stores an empty string as its config.
            Field = new MetaField() { Name = FieldName, Type = SelectedElement, Config = ConfigModel?.GetConfig() ?? String.Empty };

            Result = true;
            HelperService?.CloseWindow();
        }

        /// <summary>
        /// Allows Close only with a valid name, a selected type, and a config model that is valid
        /// or absent.
        /// </summary>
        public Boolean CanClose()
        {
            if (Helper.ValidFieldName(FieldName) && !String.IsNullOrEmpty(SelectedElement))
            {
                return ConfigModel?.IsValid ?? true;
            }
            return false;
        }

        [Command]
        public void Cancel()
        {
            Result = false;
            HelperService?.CloseWindow();
        }

        public Boolean CanCancel()
        {
            return true;
        }
    }
}
