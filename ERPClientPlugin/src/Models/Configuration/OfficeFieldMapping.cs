/*
 * Mapping of one action field in the Office editor, extending the shared FieldMapping with
 * reference-field support. GetTypeFrom reduces the ERP data type to the shared type set. For
 * version 1 or later, the stored JSON for the field restores Field, Text and ReferenceExpression.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    public class OfficeFieldMapping : FieldMapping
    {
        public OfficeFieldMapping(OfficeFieldInfo fieldInfo, IDictionary<string, string> fieldData, int version, IEnumerable<OfficeField> mailFields) : base(new Base.ExtActionFieldInfo
        {
            DisplayName = fieldInfo.DisplayName,
            FieldName = fieldInfo.InternalName,
            Type = GetTypeFrom(fieldInfo.FieldType)
        }, fieldData, mailFields)
        {
            IsReferenceField = fieldInfo.FieldType == ERPDataType.Reference;
            LookupColumns = fieldInfo.LookupColumns;
            ClearExpressionCommand = new DelegateCommand(ClearExpression);

            // A missing key or malformed JSON leaves the values set by the base constructor, and
            // errors are swallowed. Versions below 1 skip this step entirely.
            try
            {
                if (version >= 1)
                {
                    if (fieldData.ContainsKey(fieldInfo.InternalName))
                    {
                        ERPFieldDataInfo fieldJson = JsonConvert.DeserializeObject<ERPFieldDataInfo>(fieldData[fieldInfo.InternalName]);
                        if (fieldJson != null)
                        {
                            // For a text entry, Field is set to an empty string, so only Text
                            // applies.
                            if (fieldJson.IsText)
                            {
                                Field = String.Empty;
                            }
                            else
                            {
                                Field = fieldJson.Field;
                            }

                            Text = fieldJson.Text;
                            ReferenceExpression = fieldJson.ReferenceExpression;
                        }
                    }
                }
            }
            catch
            { }
        }

        private void ClearExpression()
        {
            ReferenceExpression = null;
        }

        /// <summary>
        /// Bound in the editor and created in the constructor; running it sets ReferenceExpression
        /// back to null.
        /// </summary>
        public DelegateCommand ClearExpressionCommand { get; set; }

        public OfficeLookupColumn[] LookupColumns { get; private set; }

        public bool IsReferenceField { get; private set; }

        public string ReferenceExpression
        {
            get { return GetProperty(() => ReferenceExpression); }
            set { SetProperty(() => ReferenceExpression, value); }
        }

        /// <summary>
        /// Number, date-and-time and date-only map to Number, CheckBox maps to CheckBox, and every
        /// other type, ComboBox included, maps to Text.
        /// </summary>
        private static ExtActionDataType GetTypeFrom(ERPDataType type)
        {
            switch (type)
            {
                case ERPDataType.Number:
                case ERPDataType.DateAndTime:
                case ERPDataType.DateOnly:
                    return ExtActionDataType.Number;

                case ERPDataType.CheckBox:
                    return ExtActionDataType.CheckBox;

                case ERPDataType.ComboBox:
                    return ExtActionDataType.Text;

                default:
                    return ExtActionDataType.Text;
            }
        }
    }
}
