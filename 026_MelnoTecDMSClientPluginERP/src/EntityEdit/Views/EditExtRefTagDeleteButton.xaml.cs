using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CheckBox = System.Windows.Controls.CheckBox;
using MelnoTec.MSG.Messaging;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI.Native;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Records;
using DevExpress.Xpf.Ribbon;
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
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using MelnoTec.DMS.ClientPlugin.API.Enums;
using MelnoTec.DMS.ClientPlugin.Base;
using ToggleButton = DevExpress.Xpf.Bars.ToggleButton;
using MelnoTec.DMS.ClientPlugin.ERP.Reporting;
using DevExpress.XtraReports.Parameters;
using MelnoTec.DMS.ClientPlugin.ERP.Records;
using MelnoTec.DMS.ClientPlugin.ERP.PAC;
using MelnoTec.DMS.ClientPlugin.ERP.PAC.Views;
using DevExpress.Xpf.Bars;
using System.Windows.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
using DevExpress.XtraRichEdit.Model;
using DevExpress.Xpf.Scheduling;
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
using DevExpress.Xpf.Editors;
using MelnoTec.DMS.PAC;
using MelnoTec.DMS.ClientPlugin.ERP.PAC.Models;
using MelnoTec.DMS.PAC.Models;
using System.Xml.XPath;
using MelnoTec.DMS.ClientPlugin.ERP.Exception;
using SelectedValueChangedEventArgs = MelnoTec.DMS.ClientPlugin.API.SelectedValueChangedEventArgs;
using System.Web;
using Raygen.Report;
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
using DevExpress.Xpf.Layout.Core.Platform;
using DevExpress.Xpf.Layout.Core;
using DevExpress.Xpf.Editors.Popups;
using MelnoTec.DMS.ClientPlugin.ERP.Notes;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using static MelnoTec.DMS.ClientPlugin.ERP.SharedConstants;
using MelnoTec.DMS.ClientPlugin.ERP.Converters;
using System.Web.UI.WebControls;
using System.Windows.Documents.DocumentStructures;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Behaviors;
using DevExpress.Utils.Collections;
using static MelnoTec.DMS.ClientPlugin.ERP.Dialogs.EmbeddedEntityEditDialog;
using MelnoTec.DMS.ClientPlugin.ERP.Tools.ImportExport.Helper;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// Delete button for an external reference tag; it is visible only when both ButtonInfo and
    /// Model are set and the model allows removing the displayed tag.
    /// </summary>
    public class EditExtRefTagDeleteButton : System.Windows.Controls.Button
    {
        public EditExtRefTagDeleteButton()
        {

        }

        #region Dependency Properties

        /// <summary>
        /// Registered as "ButtonInfo" but exposed through the Value CLR wrapper, so XAML bindings
        /// must target ButtonInfo while code uses Value.
        /// </summary>
        public static readonly DependencyProperty ButtonInfoProperty =
            DependencyProperty.Register(
                "ButtonInfo",
                typeof(ExpandoObject),
                typeof(EditExtRefTagDeleteButton),
                new PropertyMetadata(null, OnButtonInfoChanged));

        /// <summary>
        /// Setting Model re-evaluates visibility, so ButtonInfo and Model may be bound in either
        /// order.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(
                "Model",
                typeof(EntityExtReferenceTagModel),
                typeof(EditExtRefTagDeleteButton),
                new PropertyMetadata(null, OnModelChanged));

        #endregion

        #region Properties

        public ExpandoObject Value
        {
            get { return (ExpandoObject)GetValue(ButtonInfoProperty); }
            set { SetValue(ButtonInfoProperty, value); }
        }
        private static void OnButtonInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditExtRefTagDeleteButton)?.UpdateVisibility();
        }

        internal EntityExtReferenceTagModel Model
        {
            get { return (EntityExtReferenceTagModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditExtRefTagDeleteButton)?.UpdateVisibility();
        }

        /// <summary>
        /// Collapsed is the default whenever either input is missing, so the button never shows
        /// before both bindings have resolved.
        /// </summary>
        private void UpdateVisibility()
        {
            if (Value != null && Model != null)
            {
                // The decision comes from the model's CanRemoveDisplayedTag for this button's
                // info; a changed answer is only picked up when Value or Model change again.
                this.Visibility = Model.CanRemoveDisplayedTag(Value)
                                   ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
