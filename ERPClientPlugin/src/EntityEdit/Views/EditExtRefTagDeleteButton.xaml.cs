/*
 * Shows or collapses a delete button for a displayed external-reference tag, based on two
 * dependency properties: the tag's info object and the tag model. Each property's change callback
 * calls UpdateVisibility, so the button checks again whenever either one changes, whichever is
 * assigned first. The button is visible only when both values are set and the model's
 * CanRemoveDisplayedTag accepts the info object. In every other case it is collapsed.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CheckBox = System.Windows.Controls.CheckBox;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Ribbon;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using DevExpress.XtraPrinting;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.XtraEditors.Filtering;
using MelnoTec.Reporting;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.Charts;
using Microsoft.Win32;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using MelnoTec.DMS.ClientPlugin.Base;
using ToggleButton = DevExpress.Xpf.Bars.ToggleButton;
using DevExpress.XtraReports.Parameters;
using DevExpress.Xpf.Bars;
using System.Windows.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
using DevExpress.XtraRichEdit.Model;
using DevExpress.Xpf.Scheduling;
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
using DevExpress.Xpf.Editors;
using MelnoTec.DMS.PAC;
using System.Xml.XPath;
using System.Web;
using DevExpress.XtraRichEdit;
using DevExpress.Xpf.LayoutControl;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Color = System.Drawing.Color;
using Size = System.Windows.Size;
using DevExpress.Xpf.Layout.Core.Platform;
using DevExpress.Xpf.Layout.Core;
using DevExpress.Xpf.Editors.Popups;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Converters;
using System.Web.UI.WebControls;
using System.Windows.Documents.DocumentStructures;
using DevExpress.Utils.Collections;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// A button whose only added behaviour is its visibility rule; it adds no click handling of its
    /// own.
    /// </summary>
    public class EditExtRefTagDeleteButton : System.Windows.Controls.Button
    {
        public EditExtRefTagDeleteButton()
        {

        }

        #region Dependency Properties

        /// <summary>
        /// Holds the tag info as an ExpandoObject, registered under the name ButtonInfo with a null
        /// default. Any change triggers a visibility update.
        /// </summary>
        public static readonly DependencyProperty ButtonInfoProperty =
            DependencyProperty.Register(
                "ButtonInfo",
                typeof(ExpandoObject),
                typeof(EditExtRefTagDeleteButton),
                new PropertyMetadata(null, OnButtonInfoChanged));

        /// <summary>
        /// Holds the tag model that decides whether the tag can be removed. It is null by default,
        /// and any change triggers a visibility update.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(
                "Model",
                typeof(EntityExtReferenceTagModel),
                typeof(EditExtRefTagDeleteButton),
                new PropertyMetadata(null, OnModelChanged));

        #endregion

        #region Properties

        /// <summary>
        /// CLR wrapper named Value that reads and writes ButtonInfoProperty, so Value and
        /// ButtonInfo refer to the same stored object.
        /// </summary>
        public ExpandoObject Value
        {
            get { return (ExpandoObject)GetValue(ButtonInfoProperty); }
            set { SetValue(ButtonInfoProperty, value); }
        }
        private static void OnButtonInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditExtRefTagDeleteButton)?.UpdateVisibility();
        }

        /// <summary>
        /// Internal wrapper over ModelProperty; code outside the assembly can reach the model only
        /// through the dependency property.
        /// </summary>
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
        /// Works out Visibility again from the current Value and Model. Collapsed is used rather
        /// than Hidden, so a button that is not shown takes no layout space.
        /// </summary>
        private void UpdateVisibility()
        {
            if (Value != null && Model != null)
            {
                // The model gets the whole info object and alone decides; for example, a model
                // returning false for this tag collapses the button even though both values are
                // present.
                this.Visibility = Model.CanRemoveDisplayedTag(Value)
                                   ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                // If either value is missing, for example while only one of the two has been
                // assigned so far, the button stays collapsed.
                this.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
