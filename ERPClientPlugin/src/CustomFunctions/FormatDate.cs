/*
 * Criteria function that formats a date as text with an optional .NET format string. It always
 * uses one fixed culture looked up by name, never the current thread culture. Both operands are
 * declared required, but Evaluate also copes with a shorter array, a non-date first operand or a
 * null format.
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;
using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal class FormatDate : ICustomFunctionOperatorBrowsable
    {
        public FormatDate()
        {

        }

        public FunctionCategory Category => FunctionCategory.DateTime;

        public string Description => tr._(w.bcm(-643509439) /*"Formatiert das Datum gemäß des übergebenen Formats"*/);

        public int MaxOperandCount => 2;

        public int MinOperandCount => 2;

        public string Name => w.bcm(-643510034) /*"FormatDate"*/;

        public object Evaluate(params object[] operands)
        {
            string specifier = null;
            // A first operand that is missing, null or not a DateTime leaves date null, and the
            // result is then null rather than text.
            DateTime? date = default;
            if (operands.Length > 0)
                date = operands[0] as DateTime?;
            if (operands.Length > 1)
                specifier = operands[1] as string;

            // An empty or missing specifier uses the culture's default date-and-time pattern.
            // Otherwise the specifier is applied, so "yyyy" yields only the four-digit year.
            if (string.IsNullOrEmpty(specifier))
                return date?.ToString(CultureInfo.GetCultureInfo(w.bcm(-643510055) /*"de-DE"*/));
            else
                return date?.ToString(specifier, CultureInfo.GetCultureInfo(w.bcm(-643510055) /*"de-DE"*/));
        }

        public bool IsValidOperandCount(int count)
        {
            return count <= MaxOperandCount && count >= MinOperandCount;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            // Operand 0 must be DateTime or nullable DateTime and operand 1 must be string. Any
            // other index is rejected.
            switch (operandIndex)
            {
                case 0:
                    return (type == typeof(DateTime) || type == typeof(DateTime?));
                case 1:
                    return type == typeof(string);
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
