using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup.Localizer;
using System.Windows.Media;
using CheckBox = System.Windows.Controls.CheckBox;
using MelnoTec.MSG.Messaging;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI.Native;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Records;
using DevExpress.Xpf.Ribbon;
using System.Data.SqlClient;
using System.Windows.Threading;
using MelnoTec.MSG.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Tools.ImportExport;
using DevExpress.XtraPrinting;
using MelnoTec.DMS.ClientPlugin.ERP.Tools;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.XtraEditors.Filtering;
using MelnoTec.Reporting;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.Charts;
using Microsoft.Win32;
using MelnoTec.DMS.ClientPlugin.ERP.Tools.Commands;
using DevExpress.Xpf.Core;

using ToggleButton = DevExpress.Xpf.Bars.ToggleButton;
using MelnoTec.DMS.ClientPlugin.ERP.Reporting;
using DevExpress.XtraReports.Parameters;
using MelnoTec.DMS.ClientPlugin.ERP.Records;
using MelnoTec.DMS.ClientPlugin.ERP.PAC;
using MelnoTec.DMS.ClientPlugin.ERP.PAC.Views;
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
using MelnoTec.DMS.ClientPlugin.API.Constants;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.ReportDesigner;
using System.ComponentModel.DataAnnotations;
using ContextMenu = DevExpress.Xpf.Bars.ContextMenu;
using DevExpress.Pdf.ContentGeneration.Commands;
using MelnoTec.DMS.ClientPlugin.ERP.Tools.Report;
using DevExpress.Xpf.Editors.ExpressionEditor;
using DevExpress.XtraPrinting.BarCode;
using MelnoTec.DMS.ClientPlugin.ERP.DocumentTags;
using MelnoTec.DMS.ClientPlugin.ERP.Solr;
using MelnoTec.DMS.ClientPlugin.ERP.Solr.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using DevExpress.Xpf.Grid.TreeList;
using MelnoTec.DMS.ClientPlugin.ERP.Environment;
using static MelnoTec.DMS.ClientPlugin.ERP.Tools.ContractRuleHelper;
using MelnoTec.DMS.ClientPlugin.ERP.CheckLists;
using MelnoTec.DMS.PAC;
using System.Collections.Concurrent;
using MelnoTec.DMS.ClientPlugin.ERP.PAC.Models;
using MelnoTec.DMS.PAC.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Exception;
using System.Web;
using MelnoTec.DMS.ClientPlugin.ERP.Tools.Commands.Forward;
using MelnoTec.SME.Util;
using DevExpress.XtraRichEdit;
using MelnoTec.DMS.ClientPlugin.ERP.Tools.Mail;
using DevExpress.Xpf.LayoutControl;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Notes;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Color = System.Drawing.Color;
using Size = System.Windows.Size;
using ScheduleRecords = MelnoTec.DMS.ClientPlugin.API.ScheduleRecords;
using ContentAlignment = System.Drawing.ContentAlignment;
using DevExpress.Xpf.Layout.Core.Platform;
using DevExpress.Xpf.Layout.Core;
using DevExpress.Xpf.Editors.Popups;
using MelnoTec.DMS.ClientPlugin.ERP.Notes;
namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// Interaction logic for EntityEditSystemFields.xaml
    /// </summary>
    public partial class EntityEditSystemFields : System.Windows.Controls.UserControl
    {
        public EntityEditSystemFields()
        {
            InitializeComponent();
        }
    }
}
