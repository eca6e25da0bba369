/*
 * Groups a sequence of selection infos under one name. The sequence is stored as given and may be
 * null.
 */
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class Selection : ISelection
    {
        public string Name
        {
            get;
            set;
        }

        public IEnumerable<ISelectionInfo> SelectionInfo
        {
            get;
            set;
        }
    }
}
