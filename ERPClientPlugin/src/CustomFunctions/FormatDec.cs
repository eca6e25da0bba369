/*
 * Evaluate reads up to four positional operands (value, minimum integer digits, decimal places,
 * grouping flag), turns them into a .NET custom numeric format string and renders the value with
 * that culture. Missing operands keep their defaults. IsValidOperandCount and IsValidOperandType
 * check the same positions and types that Evaluate reads. In the format string, "," and "." are
 * invariant placeholders, which the culture prints as "." and ",".
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    /// <summary>
    /// Formats a decimal with minimum integer digits, fixed decimals and optional grouping, in
    /// German culture.
    /// </summary>
    internal class FormatDec : ICustomFunctionOperatorBrowsable
    {
        public FormatDec()
        {

        }

        public FunctionCategory Category => FunctionCategory.Text;

        public string Description => tr._(w.bcm(-643510067) /*"Formatiert eine Dezimalzahl"*/);

        public int MaxOperandCount => 4;

        public int MinOperandCount => 1;

        public string Name => w.bcm(-643509792) /*"FormatDec"*/;

        public object Evaluate(params object[] operands)
        {
            decimal val = default;
            int left = 0;
            int right = 0;
            bool sep = false;
            if (operands.Length > 0)
                val = (operands[0] as decimal?).GetValueOrDefault();
            if (operands.Length > 1)
                left = (operands[1] as int?).GetValueOrDefault();
            if (operands.Length > 2)
                right = (operands[2] as int?).GetValueOrDefault();
            if (operands.Length > 3)
                sep = (operands[3] as bool?).GetValueOrDefault();
            string format;
            // With left of 0 or less, one integer digit still shows.
            if (left >= 1)
                format = new string('0', left);
            else
                format = w.bcm(-643509808) /*"0"*/;

            if (sep)
            {
                // The leading #, adds grouping separators.
                format = w.bcm(-643509800) /*"#"*/ + "," + format;
            }

            // With right at 0 or below, no decimal part is added and the value is rounded to a
            // whole number.
            if (right > 0)
                format += w.bcm(-643500290) /*"."*/ + new string('0', right);

            // Example: operands 1234.5, 2, 2, true build "#,00.00", which prints as "1.234,50".
            return val.ToString(format, CultureInfo.GetCultureInfo(w.bcm(-643510055) /*"de-DE"*/));
        }

        public bool IsValidOperandCount(int count)
        {
            // Accepts one to four operands, matching the positions Evaluate reads.
            return count <= MaxOperandCount && count >= MinOperandCount;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            switch (operandIndex)
            {
                case 0:
                    // Nullable types are accepted too, because Evaluate reads each position as a
                    // nullable.
                    return type == typeof(decimal) || type == typeof(decimal?);
                case 1:
                    return type == typeof(int) || type == typeof(int?);
                case 2:
                    return type == typeof(int) || type == typeof(int?);
                case 3:
                    return type == typeof(bool) || type == typeof(bool?);
                default:
                    return false;
            }
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }
}
