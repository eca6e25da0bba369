using MelnoTec.Common;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    /// <summary>
    /// User-role check, keyed by operand 0 and looking for operand 1.
    /// </summary>
    internal class IsUserInRole : IsMemberOfCusomFunctionBase
    {
        public IsUserInRole(Dictionary<string, List<string>> values)
            : base(values, w.bcm(-643510728) /*"IsUserInRole"*/, tr._(w.bcm(-643510763) /*"Liefert ob der Benutzer 1 eine Rolle besitzt"*/))
        {

        }
    }

}
