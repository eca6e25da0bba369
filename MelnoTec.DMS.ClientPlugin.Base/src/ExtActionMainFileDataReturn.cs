/*
 * Adds an array of subordinate file results to the file return of an external action.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class ExtActionMainFileDataReturn : ExtActionFileDataReturn, IExtActionMainFileDataReturn
    {
        public IExtActionFileDataReturn[] SubFiles { get; set; }
    }
}
