/*
 * Adapts an Office field description to the base FieldMapping by building an ExtActionFieldInfo
 * from its name, display name and reduced type. For stored data of version 1 or later, it then
 * restores the saved choice from the JSON kept under the field's internal name. A text entry
 * becomes the special field "$text"; otherwise the named field is used, and Text and
 * ReferenceExpression are copied over. ReferenceExpression is a notifying property that
 * ClearExpressionCommand resets to null.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    public class OutlookFieldMapping : FieldMapping
    {
        public OutlookFieldMapping(OfficeFieldInfo fieldInfo, IDictionary<string, string> fieldData, int version, IEnumerable<OfficeField> mailFields)
            : base(new ExtActionFieldInfo() { DisplayName = fieldInfo.DisplayName, FieldName = fieldInfo.InternalName, Type = GetTypeFrom(fieldInfo.FieldType) }, fieldData, mailFields)
        {
            // Reference fields get the String type from GetTypeFrom, so this flag is the only
            // place here that records the field was a reference.
            IsReferenceField = fieldInfo.FieldType == ERPDataType.Reference;
            LookupColumns = fieldInfo.LookupColumns;
            ClearExpressionCommand = new DelegateCommand(ClearExpression);

            try
            {
                // Version 0 data, or a field with no stored entry, keeps the state the base
                // constructor set up. Any exception while reading the JSON is caught and ignored,
                // leaving the mapping as built.
                if (version >= 1 && fieldData.ContainsKey(fieldInfo.InternalName))
                {
                    var info = JsonConvert.DeserializeObject<ERPFieldDataInfo>(fieldData[fieldInfo.InternalName]);
                    if (info != null)
                    {
                        if (info.IsText)
                        {
                            Field = "$text";
                        }
                        else
                        {
                            Field = info.Field;
                        }
                        Text = info.Text;
                        ReferenceExpression = info.ReferenceExpression;
                    }
                }
            }
            catch 
            {  }
        }
        private void ClearExpression()
        {
            ReferenceExpression = null;
        }


        public DelegateCommand ClearExpressionCommand { get; set; }
        public OfficeLookupColumn[] LookupColumns { get; private set; }
        public bool IsReferenceField { get; private set; }

        public string ReferenceExpression
        {
            get { return GetProperty(() => ReferenceExpression); }
            set { SetProperty(() => ReferenceExpression, value); }
        }

        /// <summary>
        /// Reduces the ERP type to three ExtAction types. Image, Binary and Blob become Blob, and
        /// LookupList becomes Lookup. String, Reference and every other value fall back to String.
        /// </summary>
        private static ExtActionDataType GetTypeFrom(ERPDataType type)
        {
            switch (type)
            {
                case ERPDataType.Image:
                case ERPDataType.Binary:
                case ERPDataType.Blob:
                    return ExtActionDataType.Blob;

                case ERPDataType.String:
                    return ExtActionDataType.String;

                case ERPDataType.LookupList:
                    return ExtActionDataType.Lookup;
                    
                default:
                    return ExtActionDataType.String;
            }
        }
    }
}
