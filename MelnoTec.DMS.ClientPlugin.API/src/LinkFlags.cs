using MelnoTec.DMS.ClientPlugin.API.Credentials;
using System;
using System.ServiceModel;
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.API
{
    [Flags]
    public enum LinkFlags
    {
        /// <summary>
        /// Bit flags; combine Silent, Inline and Invoice with a bitwise OR.
        /// </summary>
        None = 0,
        Silent = 0x0001,
        Inline = 0x0002,
        Invoice = 0x0004,
        OpenInline = Inline,
        // Names the ERP plug-in (026) uses (the same as the members above, then new ones)
        DoActionInline = Inline, Asgn = 8,
        // Names the desktop client (017) uses: no window is opened; only a file attachment is a valid target; the search stays as it is
        LinkFlagNoOpen = Silent, AcceptFileAttachments = 16, LeaveSearch = 32,
    }


}
