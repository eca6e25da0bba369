/*
 * A user control whose content is defined entirely by its XAML markup. Its code only builds that
 * markup's element tree when the control is constructed, and it has no state, event handling or
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup.Localizer;
using System.Windows.Media;
using CheckBox = System.Windows.Controls.CheckBox;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Ribbon;
using System.Data.SqlClient;
using System.Windows.Threading;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using DevExpress.XtraPrinting;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.XtraEditors.Filtering;
using MelnoTec.Reporting;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.Charts;
using Microsoft.Win32;
using DevExpress.Xpf.Core;

using ToggleButton = DevExpress.Xpf.Bars.ToggleButton;
using DevExpress.XtraReports.Parameters;
using System.Windows.Media.TextFormatting;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using System.Windows.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
using DevExpress.XtraRichEdit.Model;
using DevExpress.Xpf.Scheduling;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.DataView.Native;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraScheduler;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid.Hierarchy;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.ReportDesigner;
using System.ComponentModel.DataAnnotations;
using ContextMenu = DevExpress.Xpf.Bars.ContextMenu;
using DevExpress.Pdf.ContentGeneration.Commands;
using DevExpress.Xpf.Editors.ExpressionEditor;
using DevExpress.XtraPrinting.BarCode;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using DevExpress.Xpf.Grid.TreeList;
using MelnoTec.DMS.PAC;
using System.Collections.Concurrent;
using System.Web;
using DevExpress.XtraRichEdit;
using DevExpress.Xpf.LayoutControl;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Color = System.Drawing.Color;
using Size = System.Windows.Size;
using ContentAlignment = System.Drawing.ContentAlignment;
using DevExpress.Xpf.Layout.Core.Platform;
using DevExpress.Xpf.Layout.Core;
using DevExpress.Xpf.Editors.Popups;
namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// Interaction logic for EntityEditSystemFields.xaml
    /// </summary>
    public partial class EntityEditSystemFields : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The constructor takes no arguments, so the control can be created directly from XAML
        /// markup or from code.
        /// </summary>
        public EntityEditSystemFields()
        {
            // Loads the compiled XAML for this control and creates its named elements. Any code
            // added to this constructor that touches those elements must come after this call.
            InitializeComponent();
        }
    }
}
