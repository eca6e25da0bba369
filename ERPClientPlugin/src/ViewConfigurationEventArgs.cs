/*
 * Event arguments carrying an ERPViewConfiguration, so a grid view configuration can travel with
 * an event. The data may be null, which is also the default when no argument is given.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


using DevExpress.Utils.Serializing;
using DevExpress.Utils.Serializing.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Themes;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Printing;
using DevExpress.Printing;
using DevExpress.Printing.Core;

using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.Printing.Native;
using DevExpress.XtraPrinting;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ViewConfigurationEventArgs : EventArgs
    {
        public ViewConfigurationEventArgs(ERPViewConfiguration data = null)
        {
            Data = data;
        }

        /// <summary>
        /// Settable after construction, so the carried configuration can be replaced.
        /// </summary>
        public ERPViewConfiguration Data { get; set; }
    }
}
