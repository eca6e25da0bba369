/*
 * Turns enum values into localized display strings. When converting to string, it reads the
 * EnumDisplayNameAttribute on the matching enum field and passes its DisplayName, or the member
 * name when the attribute is absent or empty, to tr._. Conversions to any other type fall back to
 * EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

using MelnoTec.Common;

namespace TorroNix
{
    /// <summary>
    /// Provides an enum converter that presents values based on attribute set on
    /// each enum member.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // The field is looked up by the value's ToString text. A value with no single
                    // named member, such as an undefined 7 (text "7") or combined flags ("A, B"),
                    // finds no field and converts to null, the same as a null value.
                    FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
						EnumDisplayNameAttribute[] attributes = (EnumDisplayNameAttribute[])fi.GetCustomAttributes(typeof(EnumDisplayNameAttribute), false);
                        // Only the first attribute is used.
                        if (attributes.Length == 0 || string.IsNullOrEmpty(attributes[0].DisplayName))
                            return tr._(value.ToString());
						else
							return tr._(attributes[0].DisplayName);
                    }
                }
                return null;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
	}

	public class EnumDisplayNameAttribute : Attribute
    {
        /// <summary>
        /// The stored text is passed through tr._ before it is displayed.
        /// </summary>
        private string displayName;
        public EnumDisplayNameAttribute(string displayName)
        {
            this.DisplayName = displayName;
        }
        public string DisplayName { get { return this.displayName; } set { this.displayName = value; } }
    }
}
