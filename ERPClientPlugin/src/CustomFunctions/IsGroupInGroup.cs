using MelnoTec.Common;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    /// <summary>
    /// Group-in-group check: true when operand 1 is listed under group operand 0.
    /// </summary>
    internal class IsGroupInGroup : IsMemberOfCusomFunctionBase
    {
        public IsGroupInGroup(Dictionary<string, List<string>> values)
            : base(values, w.bcm(-643509821) /*"IsGroupInGroup"*/, tr._(w.bcm(-643509826) /*"Liefert ob die Gruppe 1 ein Mitglied der Gruppe 2 ist"*/))
        {

        }
    }

}
