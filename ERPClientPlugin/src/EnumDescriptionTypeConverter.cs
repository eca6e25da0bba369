/*
 * Turns an enum value into display text when the target type is string. It looks up the enum field
 * whose name matches the value and reads the DisplayName of its EnumDisplayNameAttribute, falling
 * back to the value's own name when the attribute is missing or its name is empty, then passes the
 * chosen text through tr._. Conversions to any other type go to EnumConverter. The attribute class
 * only stores the text it is given.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;


namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType)
        {

            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // A flags combination whose ToString is "A, B", or an undefined number such as
                    // 5, matches no field, so fi is null and null is returned.
                    FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        EnumDisplayNameAttribute[] attributes = (EnumDisplayNameAttribute[])
                            fi.GetCustomAttributes(typeof(EnumDisplayNameAttribute), false);
                        if (attributes.Length == 0 || string.IsNullOrEmpty(attributes[0].DisplayName))
                        {
                            return MelnoTec.Common.tr._(value.ToString());
                        }
                        else
                        {
                            return MelnoTec.Common.tr._(attributes[0].DisplayName);
                        }
                    }
                }
                return null;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class EnumDisplayNameAttribute : Attribute
    {
        public EnumDisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        string _displayName;
        public string DisplayName { get {  return _displayName; } set { _displayName = value; } }
    }

}
