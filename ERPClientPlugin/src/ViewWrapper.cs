/*
 * Plain data holder tying a server URI and view ID to a scheduler view index, a timestamp and a
 * forms view configuration. It has no behaviour of its own.
 */
using System;
using System.Security;
using DevExpress.Xpf.Scheduling;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ViewWrapper
    {
        public ViewWrapper()
        {
        }

        public string ServerURI { get; set; }

        public string ViewID { get; set; }

        public int SchedulerViewIndex { get; set; }

        public DateTime Timestamp { get; set; }

        public FormsViewConfiguration ViewConfig { get; set; }
    }
}
