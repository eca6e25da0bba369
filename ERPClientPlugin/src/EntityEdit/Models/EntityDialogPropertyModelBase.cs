using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Editors;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// base Model for all model dialog property types, 
    /// is associated with an entity to show a field’s content.
    /// </summary>
    internal abstract class EntityDialogPropertyModelBase : EntityPropertyModelBase
    {
        /// <summary>
        /// validates the current content
        /// </summary>
        /// <param name="message">validation message</param>
        /// <returns></returns>
        public abstract bool Validate(out string? message);
        /// <summary>
        /// create an instance of the appropiate dialog property model type for the dialog field t parent EntityPropertyList
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="field"></param>
        /// <param name="refPath">ReferenceChangeID for Directory DialogFields.</param>
        /// <returns></returns>
        public static EntityDialogPropertyModelBase Create(EntityPropertyList parent, ERPDialogField field, int refPath)
        {
            // Data types with no case here leave ret null, so the method returns null even though
            // the return type is not nullable.
            EntityDialogPropertyModelBase? ret = null;
            switch (field.DataType)
            {
                case ERPDataType.Counter:
                    ret = new CounterProperty(parent, field);
                    break;

                case ERPDataType.Char:
                case ERPDataType.Text:
                case ERPDataType.Memo:
                case ERPDataType.MultiEnum:
                case ERPDataType.SQL:
                case ERPDataType.Select:
                case ERPDataType.TextLine:
                case ERPDataType.Mail:
                case ERPDataType.Url:
                    // Only string types get a validator; the other primitive types are created
                    // with none.
                    ret = new PrimitiveProperty<ERPEntityStringProperty, string?>(parent, field, null, ValidateString);
                    break;

                case ERPDataType.Document:
                    ret = new EntityDocumentPropertymodel(parent, field);
                    break;

                case ERPDataType.MailDocument:
                    ret = new EntityMailDocumentPropertyModel(parent, field);
                    break;

                case ERPDataType.Directory:
                    ret = new EntityDirectoryPropertyModel(parent, field, refPath);
                    break;

                case ERPDataType.Integer:
                    ret = new PrimitiveProperty<ERPEntityIntegerProperty, int?>(parent, field, null, null);
                    break;

                case ERPDataType.Date:
                case ERPDataType.DateTime:
                case ERPDataType.Time:
                    ret = new PrimitiveProperty<ERPEntityDateTimeProperty, DateTime?>(parent, field, null, null);
                    break;

                case ERPDataType.Decimal:
                    ret = new PrimitiveProperty<ERPEntityDecimalProperty, decimal?>(parent, field, null, null);
                    break;

                case ERPDataType.Bool:
                    // Bool fields default to false and not to null.
                    ret = new PrimitiveProperty<ERPEntityBooleanProperty, bool?>(parent, field, false, null); // default to false!
                    break;

                case ERPDataType.Reference:
                    ret = new EntityReferencePropertyModel(parent, field);
                    break;

                case ERPDataType.ExtReference:
                    ret = new EntityExtReferencePropertyModel(parent, field);
                    break;
            }
            if (ret != null)
            {
                // The server flag is read from the field's config key "IsMandatory", and it is set
                // before UpdateIsMandatory raises the change and validates again.
                ret.IsMandatoryServer = ret.Field.Config.GetBoolValue("IsMandatory", false);
                ret.UpdateIsMandatory();
                // The field config is applied last, after the model has been fully built.
                AssignFieldConfig(ret, ret.Field.Config);
            }
            return ret;
        }
        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="parent">Associated Entity</param>
        /// <param name="field">Field to show</param>
        public EntityDialogPropertyModelBase(EntityPropertyList parent, ERPDialogField field)
            : base(parent, field.FieldName, field.DisplayName, field.DataType)
        {
            Field = field;

            // store: "Multiplevalues has priority"
            HasMultipleValues = parent.Values.Length > 1;
        }
        /// <summary>
        /// associated Field
        /// </summary>
        public ERPDialogField Field { get; private set; }

        private static bool ValidateString(PrimitiveProperty<ERPEntityStringProperty, string?> model, out string? message)
        {
            message = null;
            var stringvalue = model.Value;
            // A value counts as missing only when it is null or empty, the field is mandatory, and
            // AllSet is false. With several entities selected the message says that one of them
            // lacks the value.
            if (model.IsMandatory && string.IsNullOrEmpty(stringvalue) && !model.AllSet)
            {
                if (model.HasMultipleValues)
                {
                    message = $"{tr._("Value missing for one of the selected entities in '{0}'", model.DisplayName)}";
                }
                else
                {
                    message = $"{tr._("Entry is mandatory for '{0}'", model.DisplayName)}";
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// check if the current content is valid.
        /// Shadows base value, should return allways false when HasMultipleValues is set without an AllSet entry
        /// </summary>
        public bool IsValid
        {
            get
            {
                string? msg;
                return Validate(out msg);
            }
        }

        /// <summary>
        /// Checks if a field is mandatory, this takes ServerMandatory and ClientMandatory into account
        /// this can be either from the server or the client
        /// </summary>
        internal bool IsMandatory { get { return IsMandatoryClient || IsMandatoryServer; } }
        /// <summary>
        /// Sets the server mandatory flag, this has priority compared to the ClientMandatory Flag an allways overrules it
        /// </summary>
        internal bool IsMandatoryServer { get; private protected set; }
        /// <summary>
        /// allows the setting of mandatory from client side
        /// </summary>
        internal bool IsMandatoryClient
        {
            // The client and server flags are combined with OR, so the client can add a mandatory
            // requirement but never remove the server one.
            get { return GetValue<bool>(); }
            set { SetValue(value, UpdateIsMandatory); }
        }
        /// <summary>
        /// Method is used to update the IsMandatory Flag, should raise the associated event
        /// </summary>
        protected virtual void UpdateIsMandatory()
        {
            RaisePropertyChanged(nameof(IsMandatory));
            // Validation runs again here so that a change to the mandatory state is reflected at
            // once.
            Validate(out var _);
        }
        /// <summary>
        /// applies settings from the server Field from the current Dictionary and entity
        /// parameters will be inserted into the FieldConfig
        /// </summary>
        /// <param name="fi">fieldinfo</param>
        /// <param name="fieldConfig"></param>
        public static void AssignFieldConfig(IEntityPropertyFieldInfo fi, Dictionary<string, string>? fieldConfig)
        {
            IDictionary<string, object> fc = fi.FieldConfig;
            // With a null config nothing is written, and fi.FieldConfig stays as it was.
            if (fieldConfig != null)
            {
                switch (fi.DataType)
                {
                    case ERPDataType.Document:
                    case ERPDataType.MailDocument:
                    case ERPDataType.Reference:
                    case ERPDataType.ExtReference:
                    case ERPDataType.Text:
                        // currently not use
                        break;

                    case ERPDataType.MultiEnum:
                        //Multienum, select and ENUM Fields
                        fc[PropertyConstants.cMultiEnumItemList] = string.IsNullOrEmpty(fieldConfig.GetStringValue(PropertyConstants.cMultiEnumItemList)) ? [] : Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(fieldConfig.GetStringValue(PropertyConstants.cMultiEnumItemList)!)!;
                        break;

                    case ERPDataType.Memo:
                        //Multiline Text Field
                        fc[PropertyConstants.cNumLines] = fieldConfig.GetIntValue(PropertyConstants.cNumLines, 0);
                        fc[PropertyConstants.cInputValidation] = fieldConfig.GetStringValue(PropertyConstants.cInputValidation);
                        // A regex mask is used only when an input validation pattern is set.
                        fc[PropertyConstants.cMaskType] = string.IsNullOrEmpty(fieldConfig.GetStringValue(PropertyConstants.cInputValidation)) ? MaskType.None : MaskType.RegEx;
                        fc[PropertyConstants.cMaskShowPlaceHolders] = fieldConfig.GetBoolValue(PropertyConstants.cMaskShowPlaceHolders, false);
                        break;

                    case ERPDataType.Char:
                        // TextInput
                        fc[PropertyConstants.cMaskShowPlaceHolders] = fieldConfig.GetBoolValue(PropertyConstants.cMaskShowPlaceHolders, true);
                        break;

                    case ERPDataType.Integer:
                        // Number and Numeric Edit fields are threated the same
                        fc[PropertyConstants.cInputValidation] = string.IsNullOrEmpty(fieldConfig.GetStringValue(PropertyConstants.cInputValidation)) ? @"(0|[+-]?[1-9]\d*)" : fieldConfig.GetStringValue(PropertyConstants.cInputValidation);
                        // Integer limits are kept as decimals and default to the full decimal
                        // range, so bounds that are not set place no limit.
                        fc[PropertyConstants.cMin] = fieldConfig.GetDecimalValue(PropertyConstants.cMin, decimal.MinValue);
                        fc[PropertyConstants.cMax] = fieldConfig.GetDecimalValue(PropertyConstants.cMax, decimal.MaxValue);
                        break;

                    case ERPDataType.DateTime:
                    case ERPDataType.Date:
                        // Datefield, Date/Time field
                        fc[PropertyConstants.cMin] = fieldConfig.GetDateTimeValue(PropertyConstants.cMin, DateTime.MinValue);
                        fc[PropertyConstants.cMax] = fieldConfig.GetDateTimeValue(PropertyConstants.cMax, DateTime.MaxValue);
                        break;

                    case ERPDataType.Time:
                        // - Time field, (special) DateTimeField
                        fc[PropertyConstants.cMin] = fieldConfig.GetTimeValue(PropertyConstants.cMin);
                        fc[PropertyConstants.cMax] = fieldConfig.GetTimeValue(PropertyConstants.cMax);
                        break;

                    case ERPDataType.Decimal:
                        // Numeric Edit fields
                        fc[PropertyConstants.cInputValidation] = fieldConfig.GetStringValue(PropertyConstants.cInputValidation);
                        fc[PropertyConstants.cMin] = fieldConfig.GetDecimalValue(PropertyConstants.cMin, decimal.MinValue);
                        fc[PropertyConstants.cMax] = fieldConfig.GetDecimalValue(PropertyConstants.cMax, decimal.MaxValue);
                        break;
                }
            }
        }
    }
}
