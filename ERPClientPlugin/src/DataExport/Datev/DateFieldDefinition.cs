/*
 * Formats date values for DATEV CSV columns, using a pattern chosen per column and German culture.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    internal class DateFieldDefinition : FieldDefinitionBase
    {
        /// <summary>
        /// Date formats of the DATEV columns (day and month of a booking line; a full date in the
        /// header).
        /// </summary>
        public static class DateFormat
        {
            public const string DDMM = "ddMM";
            public const string YYYYMMDD = "yyyyMMdd";
        }

        private readonly string _format;

        public DateFieldDefinition(string header, Func<object, object> getValue, string format, bool optional = true) : base(header, getValue, optional)
        {
            _format = format;
        }

        private string GetDateFormat()
        {
            return _format;
        }

        protected override string GetCSVStringInternal(object value)
        {
            // Non-DateTime values count as missing: an optional column yields an empty cell, and a
            // required one throws naming the header.
            var val = value as DateTime?;
            if (val == null)
            {
                if (Optional)
                {
                    return string.Empty;
                }
                else
                {
                    throw new Exception("The field " + Header + " is required!");
                }
            }
            // With DDMM, day 5 of month 3 gives "0503". YYYYMMDD writes year, month and day with
            // no separators.
            return val.Value.ToString(GetDateFormat(), System.Globalization.CultureInfo.GetCultureInfo("de-de"));
        }
    }
}
