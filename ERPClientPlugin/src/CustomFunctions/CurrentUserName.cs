/*
 * Criteria function with no operands that returns the login name captured at construction. A
 * fallback text is used when that name is null. Format renders the name as a quoted literal, so a
 * criteria using it can be written out as plain text containing the user's value.
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal class CurrentUserName : ICustomFunctionOperatorBrowsable, IERPCustomFunction, ICustomFunctionOperatorFormattable
    {
        private string username;

        public CurrentUserName(string username)
        {
            // Because of the fallback, username is never null, so Format can call Replace on it
            // without a check.
            this.username = username ?? w.bcm(-643508963) /*"n.v."*/;
        }

        public FunctionCategory Category => FunctionCategory.All;

        public string Description => tr._(w.bcm(-643509682) /*"Der Benutzername des aktuellen Nutzers"*/);

        public string FilterName => tr._(w.bcm(-643509759) /*"Der Benutzername des aktuellen Nutzers (Anmeldename)"*/);

        public int MaxOperandCount => 0;

        public int MinOperandCount => 0;

        public string Name => w.bcm(-643505288) /*"$CurrentUserName"*/;

        public object Evaluate(params object[] operands)
        {
            return username;
        }

        public string Format(Type providerType, params string[] operands)
        {
            // The name is quoted; embedded quotes are doubled.
            string quote = w.bcm(-643509586) /*"'"*/;
            // Replace uses the same quote text as the wrapper. If that text is an apostrophe, a
            // name O'Neil is written as 'O''Neil'.
            return quote + username.Replace(quote, quote + quote) + quote;
        }


        public bool IsValidOperandCount(int count)
        {
            return count == 0;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            return false;
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }

}
