using MelnoTec.Common;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    /// <summary>
    /// Group-role check: operand 0 is looked up as the key and operand 1 in its list.
    /// </summary>
    internal class IsGroupInRole : IsMemberOfCusomFunctionBase
    {
        public IsGroupInRole(Dictionary<string, List<string>> values)
            : base(values, w.bcm(-643509915) /*"IsGroupInRole"*/, tr._(w.bcm(-643509935) /*"Liefert ob die Gruppe 1 eine Rolle besitzt"*/))
        {

        }
    }
}
