/*
 * Holds the data shapes and validation rules for a configuration template read from JSON, along
 * with barcode scan settings, import descriptions, file-selection options and shared constant
 * strings. ERPConfigurationTemplate.Parse hands a JSON string to Newtonsoft.Json together with
 * ERPConfigurationTemplateItemConverter. The converter builds each item by reading its itemType,
 * then choosing how to read its value and which ERPParameters subclass to build from its
 * parameters object. Category items hold a nested template in Value, parsed with the same
 * converter, so templates can nest to any depth. Each ERPParameters subclass implements
 * CheckConfigValue, which tests a candidate value for its item type and hands back the accepted
 * value or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MelnoTec.ERP
{
    /// <summary>
    /// Every member is nullable or a reference type, so a new instance starts with all settings
    /// null until JSON or a caller fills them in.
    /// </summary>
    public class BarcodeConfig
    {
        public string[] BarcodeTypes { get; set; }
        public bool? LeftToRight { get; set; }
        public bool? RightToLeft { get; set; }
        public bool? TopToBottom { get; set; }
        public bool? BottomToTop { get; set; }
        public int? SkewTolerance { get; set; }
        public int? MaxLength { get; set; }
        public int? MinLength { get; set; }
        public ScanRect Area { get; set; }
    }
}

namespace MelnoTec.ERP.Configuration
{
    public class ERPBoolParameters : ERPParameters
    {
        /// <summary>
        /// Accepts only a value whose runtime type is exactly bool; a boxed int such as 1 or the
        /// string "true" is rejected, and null also yields false with a null checkedValue.
        /// </summary>
        internal override bool CheckConfigValue(object valueToCheck, out object checkedValue)
        {
            if (valueToCheck != null && valueToCheck.GetType().Equals(typeof(bool)))
            {
                checkedValue = (bool) valueToCheck;
                return true;
            }

            checkedValue = null;
            return false;
        }
    }

    internal class ERPConfigurationTemplate
    {
        internal ERPConfigurationTemplate()
        {
            Items = new List<ERPConfigurationTemplateItem>();
        }

        public IList<ERPConfigurationTemplateItem> Items { get; private set; }

        /// <summary>
        /// Returns null when jsonString is null or empty, and also when deserialization throws for
        /// any reason, because the catch swallows every exception; callers therefore cannot tell
        /// malformed JSON from no input. The converter passed here is applied to every
        /// ERPConfigurationTemplateItem met while reading, including those inside nested
        /// categories.
        /// </summary>
        internal static ERPConfigurationTemplate Parse(string jsonString)
        {
            ERPConfigurationTemplateItemConverter cvtr = new ERPConfigurationTemplateItemConverter();
            try
            {
                if (!String.IsNullOrEmpty(jsonString))
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ERPConfigurationTemplate>(jsonString, cvtr);
                }
            }
            catch
            {
                
            }

            return null;
        }
    }

    /// <summary>
    /// Value's runtime type follows ItemType as set by the converter: a string, bool, int, double,
    /// DateTime, or a nested ERPConfigurationTemplate for categories.
    /// </summary>
    public class ERPConfigurationTemplateItem
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public ERPConfigurationItemType ItemType { get; set; }
        public object Value { get; set; }
        public string Description { get; set; }
        public bool ProtectedEdit { get; set; }
        public ERPParameters Parameters { get; set; }
    }

    internal class ERPConfigurationTemplateItemConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Restricts the converter to template items, so the parameter objects that are
        /// deserialized with this converter passed in still go through ordinary deserialization.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType.Equals(typeof(ERPConfigurationTemplateItem));
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue,
            Newtonsoft.Json.JsonSerializer serializer)
        {
            // check if the object to convert is an ERPConfigurationTemplateItem...
            if (objectType == typeof(ERPConfigurationTemplateItem))
            {
                // load the json item
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Load(reader);

                // The item kind comes from an integer itemType, which is cast directly to the
                // enum.
                ERPConfigurationItemType valType = (ERPConfigurationItemType) obj.Value<int>("itemType");

                Newtonsoft.Json.Linq.JObject parameterItem;
                // Categories and leaf items differ in which property carries the nested object: a
                // category keeps its child template under "value", while a leaf keeps its rules
                // under "parameters".
                if (valType == ERPConfigurationItemType.Category)
                {
                    // check if parameters token is valid too
                    parameterItem = obj.Value<Newtonsoft.Json.Linq.JObject>("value");
                    // A category whose "value" is missing or null skips this block and reaches the
                    // final return null, so the method yields null for that item.
                    if (parameterItem != null)
                    {
                        ERPConfigurationTemplateItem item = new ERPConfigurationTemplateItem();
                        item.Name = obj.Value<string>("name");
                        item.DisplayName = obj.Value<string>("displayName");
                        item.Description = obj.Value<string>("description");
                        item.ProtectedEdit = obj.Value<bool>("protectedEdit");
                        item.ItemType = valType;

                        // use json converter...
                        item.Value =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<ERPConfigurationTemplate>(
                                parameterItem.ToString(), this);

                        return item;
                    }
                }
                else
                {
                    // check if parameters token is valid too
                    parameterItem = obj.Value<Newtonsoft.Json.Linq.JObject>("parameters");
                    if (parameterItem != null)
                    {
                        ERPConfigurationTemplateItem item = new ERPConfigurationTemplateItem();
                        item.Name = obj.Value<string>("name");
                        item.DisplayName = obj.Value<string>("displayName");
                        item.Description = obj.Value<string>("description");
                        item.ProtectedEdit = obj.Value<bool>("protectedEdit");
                        item.ItemType = valType;

                        // Item types not handled in this switch keep Value and Parameters null,
                        // while the name, display name, description and ProtectedEdit fields are
                        // still filled in.
                        switch (valType)
                        {
                            case ERPConfigurationItemType.String:
                            {
                                item.Value = obj.Value<string>("value");

                                item.Parameters =
                                    Newtonsoft.Json.JsonConvert.DeserializeObject<ERPStringParameters>(
                                        parameterItem.ToString(), this);

                                break;
                            }
                            case ERPConfigurationItemType.Bool:
                            {
                                item.Value = obj.Value<bool>("value");

                                item.Parameters =
                                    Newtonsoft.Json.JsonConvert.DeserializeObject<ERPBoolParameters>(
                                        parameterItem.ToString(), this);

                                break;
                            }

                            case ERPConfigurationItemType.Int:
                            {
                                item.Value = obj.Value<int>("value");

                                item.Parameters =
                                    Newtonsoft.Json.JsonConvert.DeserializeObject<ERPIntParameters>(
                                        parameterItem.ToString(), this);

                                break;
                            }
                            case ERPConfigurationItemType.Double:
                            {
                                item.Value = obj.Value<double>("value");

                                item.Parameters =
                                    Newtonsoft.Json.JsonConvert.DeserializeObject<ERPDoubleParameters>(
                                        parameterItem.ToString(), this);

                                break;
                            }
                            // The three date kinds share one DateTime value and one
                            // ERPDateTimeParameters, so they differ only in ItemType.
                            case ERPConfigurationItemType.Date:
                            case ERPConfigurationItemType.Time:
                            case ERPConfigurationItemType.DateTime:
                            {
                                item.Value = obj.Value<DateTime>("value");
                                    
                                item.Parameters =
                                    Newtonsoft.Json.JsonConvert.DeserializeObject<ERPDateTimeParameters>(
                                        parameterItem.ToString(), this);

                                break;
                            }
                            case ERPConfigurationItemType.MailProfile:
                            {
                                item.Value = obj.Value<string>("value");

                                item.Parameters =
                                    Newtonsoft.Json.JsonConvert.DeserializeObject<ERPMailProfileParameters>(
                                        parameterItem.ToString(), this);

                                break;
                            }
                        }

                        return item;
                    }

                    // Without a parameters object, the whole JSON object is mapped onto
                    // ERPConfigurationTemplateItem by Newtonsoft's default handling, with no
                    // per-type reading of Value.
                    return obj.ToObject<ERPConfigurationTemplateItem>();
                }
            }

            return null;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value,
            Newtonsoft.Json.JsonSerializer serializer)
        {
        }
    }

    public class ERPDateTimeParameters : ERPParameters
    {
        internal override bool CheckConfigValue(object valueToCheck, out object checkedValue)
        {
            // Only a boxed DateTime passes; a date written as text is rejected rather than parsed.
            if (valueToCheck != null && valueToCheck.GetType().Equals(typeof(DateTime)))
            {
                checkedValue = (DateTime) valueToCheck;
                return true;
            }

            checkedValue = null;
            return false;
        }
    }

    public class ERPDoubleParameters : ERPParameters, INotifyPropertyChanged
    {
        private double? m_MinValue;
        private double? m_MaxValue;
        private string m_Mask;

        public event PropertyChangedEventHandler PropertyChanged;

        public double? MinValue
        {
            get => m_MinValue;
            set
            {
                // Uses lifted nullable comparison, so null to null counts as unchanged and null to
                // 0 counts as a change; PropertyChanged fires only after the field already holds
                // the new value.
                bool hasChanged = m_MinValue != value;
                m_MinValue = value;
                if (hasChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MinValue)));
                }
            }
        }

        public double? MaxValue
        {
            get => m_MaxValue;
            set
            {
                bool hasChanged = m_MaxValue != value;
                m_MaxValue = value;
                if (hasChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxValue)));
                }
            }
        }

        public string Mask
        {
            get => m_Mask;
            set
            {
                // String.Compare treats two nulls as equal and null as less than any string,
                // including an empty one, so setting "" over null raises PropertyChanged.
                bool hasChanged = String.Compare(m_Mask, value) != 0;
                m_Mask = value;

                if (hasChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Mask)));
                }
            }
        }

        internal override bool CheckConfigValue(object valueToCheck, out object checkedValue)
        {
            if (valueToCheck != null)
            {
                try
                {
                    double temp = Convert.ToDouble(valueToCheck);

                    if (MaxValue.HasValue)
                    {
                        if (MaxValue.Value.CompareTo(temp) < 0)
                        {
                            checkedValue = null;
                            return false;
                        }
                    }

                    // If MinValue is greater than MaxValue, no value can pass both checks.
                    if (MinValue.HasValue)
                    {
                        if (MinValue.Value.CompareTo(temp) > 0)
                        {
                            checkedValue = null;
                            return false;
                        }
                    }

                    checkedValue = temp;
                    return true;
                }
                catch
                {
                }
            }

            checkedValue = null;
            return false;
        }
    }

    public class ERPIntParameters : ERPParameters, INotifyPropertyChanged
    {
        private int? m_MinValue;
        private int? m_MaxValue;
        private string m_Mask;

        public event PropertyChangedEventHandler PropertyChanged;

        public int? MinValue
        {
            get => m_MinValue;
            set
            {
                // Same lifted comparison as the double version: null to null is unchanged, and any
                // switch between null and a number raises PropertyChanged.
                bool hasChanged = m_MinValue != value;
                m_MinValue = value;
                if (hasChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MinValue)));
                }
            }
        }

        public int? MaxValue
        {
            get => m_MaxValue;
            set
            {
                bool hasChanged = m_MaxValue != value;
                m_MaxValue = value;
                if (hasChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxValue)));
                }
            }
        }

        public string Mask
        {
            get => m_Mask;
            set
            {
                bool hasChanged = String.Compare(m_Mask, value) != 0;
                m_Mask = value;

                if (hasChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Mask)));
                }
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds fractional input to the nearest even integer, so 2.5 becomes 2
        /// and 3.5 becomes 4 before the bounds are checked. Input outside the int range throws
        /// OverflowException and returns false through the catch. Bounds are inclusive, as in the
        /// double version.
        /// </summary>
        internal override bool CheckConfigValue(object valueToCheck, out object checkedValue)
        {
            if (valueToCheck != null)
            {
                try
                {
                    int temp = Convert.ToInt32(valueToCheck);

                    if (MaxValue.HasValue)
                    {
                        if (MaxValue.Value.CompareTo(temp) < 0)
                        {
                            checkedValue = null;
                            return false;
                        }
                    }

                    if (MinValue.HasValue)
                    {
                        if (MinValue.Value.CompareTo(temp) > 0)
                        {
                            checkedValue = null;
                            return false;
                        }
                    }

                    checkedValue = temp;
                    return true;
                }
                catch
                {
                }
            }

            checkedValue = null;
            return false;
        }
    }

    public class ERPMailProfileParameters : ERPParameters
    {
        internal override bool CheckConfigValue(object valueToCheck, out object checkedValue)
        {
            // Accepts only an exact string; checkedValue receives the same text, and anything
            // else, null included, gives false.
            if (valueToCheck != null && valueToCheck.GetType().Equals(typeof(string)))
            {
                checkedValue = valueToCheck.ToString();
                return true;
            }

            checkedValue = null;
            return false;
        }
    }

    /// <summary>
    /// Base for the per-type rules attached to each template item; since CheckConfigValue is
    /// internal, only code in this assembly can validate values through it.
    /// </summary>
    public abstract class ERPParameters
    {
        internal abstract bool CheckConfigValue(object valueToCheck, out object checkedValue);
    }

    public class ERPStringParameters : ERPParameters
    {
        internal override bool CheckConfigValue(object valueToCheck, out object checkedValue)
        {
            // Accepts only an exact string, so a number or a char is rejected rather than turned
            // into text.
            if (valueToCheck != null && valueToCheck.GetType().Equals(typeof(string)))
            {
                checkedValue = valueToCheck.ToString();
                return true;
            }

            checkedValue = null;
            return false;
        }
    }
}

namespace MelnoTec.ERP
{
    public class DataImportInformation
    {
        public string KeyField { get; set; }
        public string KeyExpression { get; set; }

        /// <summary>
        /// Writes the enum as its member name instead of its numeric value, and reads it back from
        /// that name.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DataImportType Type { get; set; }
    }

    internal class ERPGlobals
    {
#region Global constants

        public const string Namespace = "http://schemas.melnotec.com/RenlarelERP/";
        public const int NotificationFetchInterval = 5; // five seconds interval to check the notifications
        public const int KeepAliveInterval = 60; // one minute keep alive interval
        public const string ERPRootResource = "__renlarel_erp";


#region ERP Gate permissions

        /// <summary>
        /// General access to ERP feature
        /// </summary>
        public const string ERPPermission = "erp";

        public const string AppManagementPermission = "app_mgmt";
        public const string AppManagementConfigureApplication = "app_cfg";
        public const string AppManagementEditCredentials = "app_edit_cred";

        public const string ViewViewPermission = "view";
        public const string ViewAnalyzePermission = "analyze";
        public const string ViewCreatePermission = "create";
        public const string ViewEditPermission = "edit";
        public const string ViewDeletePermission = "delete";
        public const string ViewDestroyPermission = "destroy";

        public const string TableImportPermission = "import";
        public const string TableExportPermission = "export";

        public const string TableColumnReadPermission = "col_read";
        public const string TableColumnWritePermission = "col_write";

        public const string TablePostOpPostCreate = "post_create";
        public const string TablePostOpPostEdit = "post_edit";
        public const string TablePostOpPostDelete = "post_delete";
        public const string TablePostOpPostDestroy = "post_destroy";

        /// <summary>
        /// Matches the leading text shared by the four TablePostOp constants above.
        /// </summary>
        public const string ExportPostOpPrefix = "post_";

#endregion

#region Event names

        public const string Application_Event_AfterImport = "Application_ImportCompleted";
        public const string Application_Event_BeforeImport = "Application_StartingUpdate";
        public const string Application_Event_CredObjectsChanged = "UserMgmt_ItemChanged";

#endregion

#region Runtime constants

        public const string ERPScanPrefix = "erp";

#endregion

#endregion

    }

    /// <summary>
    /// The edges are plain ints with no check that they are ordered or within any range.
    /// </summary>
    public class ScanRect
    {
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
    }

    public class SelectFileAndCreateParameters
    {
        /// <summary>
        /// ShowDialog is the only member with a non-default initial value; the rest start as false
        /// or null.
        /// </summary>
        public bool ShowDialog { get; set; } = true;
        public string ColumnName { get; set; }
        public bool AllowMultiSelection { get; set; }
        public string[] AllowedFileExtensions { get; set; }
    }
}
