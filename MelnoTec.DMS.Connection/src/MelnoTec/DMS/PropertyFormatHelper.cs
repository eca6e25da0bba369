/*
 * Replaces each occurrence of formatName in a line with the string value of the named public
 * property, read from the object by reflection. A missing property or a null value inserts an
 * empty string.
 */
using System;
using System.Reflection;

namespace MelnoTec.DMS
{
    internal class PropertyFormatHelper : FormatHelper
    {
        private string propertyName;

        public PropertyFormatHelper(string formatName, string heading, string propertyName) : base(formatName, heading)
        {
            this.propertyName = propertyName;
        }

        public override string ReplaceValue(object o, string line)
        {
            PropertyInfo pi = o.GetType().GetProperty(propertyName);
            string s = "";
            if (pi != null)
            {
                object v = pi.GetValue(o, null);
                if (v != null)
                {
                    s = v.ToString();
                }
            }
            return line.Replace(formatName, s);
        }
    }

}
