using System;
using MelnoTec.SME.GUI;

namespace TorroNix.Models
{
    /// <summary>
    /// An Office or Outlook add-in action that saves into a DMS folder, as the add-in settings edit it.
    /// </summary>
    internal interface IDMSActionLinkModel
    {
        string Name { get; set; }
        SystemConnection Connection { get; set; }
        Func<ISMEHelperService> HelperService { get; set; }
        void SaveFields();
        void Check();
    }
}
