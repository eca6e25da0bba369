/*
 * Criteria function with no operands that exposes the current user's group list, captured at
 * construction, to filters. A null list becomes an empty one. Evaluate returns the list object
 * itself. Format writes the groups as a series of quoted literals, so a criteria can be rendered
 * as text with the user's groups in place of the call.
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal class CurrentUserGroups : ICustomFunctionOperatorBrowsable, IERPCustomFunction, ICustomFunctionOperatorFormattable
    {
        private List<string> groups;

        public CurrentUserGroups(List<string> groups)
        {
            this.groups = groups ?? new List<string>();
        }

        public FunctionCategory Category => FunctionCategory.All;

        public string Description => tr._(w.bcm(-643509610) /*"Die Gruppen-Mitgliedschaft des aktuellen Nutzers"*/);

        public string FilterName => tr._(w.bcm(-643509662) /*"Die Gruppen-Mitgliedschaft des aktuellen Nutzers (Anzeigename)"*/);

        public int MaxOperandCount => 0;

        public int MinOperandCount => 0;

        public string Name => w.bcm(-643505355) /*"$CurrentUserGroups"*/;

        public object Evaluate(params object[] operands)
        {
            return groups;
        }

        public string Format(Type providerType, params string[] operands)
        {
            // Apostrophes inside each group are doubled before joining. A null group stays null,
            // and string.Join writes it as an empty item. An empty list yields only the two outer
            // quote strings.
            return w.bcm(-643509586) /*"'"*/ + string.Join(w.bcm(-643509690) /*"', '"*/, groups.Select(g => g?.Replace("'", "''"))) + w.bcm(-643509586) /*"'"*/;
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
