using MelnoTec.Common;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    /// <summary>
    /// User-in-group check, keyed by operand 0 and looking for operand 1.
    /// </summary>
    internal class IsUserInGroup : IsMemberOfCusomFunctionBase
    {
        public IsUserInGroup(Dictionary<string, List<string>> values)
            : base(values, w.bcm(-643510667) /*"IsUserInGroup"*/, tr._(w.bcm(-643510687) /*"Liefert ob der Benutzer 1 ein Mitglied der Gruppe 2 ist"*/))
        {

        }
    }
}
