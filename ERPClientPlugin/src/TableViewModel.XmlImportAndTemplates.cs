/*
 * Runs an XML import chosen by a view action, and supplies the grid's per-cell template choice and
 * the hyperlink, memo and phone handlers used by its XAML resources. The import finds a named
 * configuration, hands it the view's services and default entity references, then reloads the
 * grid, turning any failure into an error dialog. The hyperlink handlers open mail, browser or
 * phone targets, and they log launch failures and show them on the sending editor.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Mail;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.Reporting;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using MimeKit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Runtime.CompilerServices;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, IExportModel, IPrefilterModelParent
    {
        /// <summary>
        /// The action's ActionParameter selects the import configuration by its Name, and with
        /// duplicate names First takes the earliest.
        /// </summary>
        private void DoXmlImport(ERPViewAction viewAction)
        {
            var imapConfiguration = IMAP_Import.ImapHelper.ImportConfiguration.First(a => a.Name == viewAction.ActionParameter);

            try
            {
                // Both default entity references are read through .Value, so they must be present;
                // the reload runs only when Import returns without throwing.
                imapConfiguration.Import(HelperService, Addon, View.Info, ViewActions.ViewRef, ViewActions.GetDefaultCreateEntityRef(Addon).Value, ViewActions.GetDefaultEditEntityRef(Addon).Value);
                ReloadDataSource();
            }
            catch (Exception ex)
            {
                // Any failure is shown as an error dialog, and the data source is left as it was,
                // without a reload.
                HelperService.ShowMessage(ex.Unwrap().Message, tr._("Fehler"), MessageButton.OK, MessageIcon.Error);
            }
        }
    }

    /// <summary>
    /// Picks a cell template from the grid's own Resources; returning null leaves the cell with its
    /// default template.
    /// </summary>
    public class TableViewTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var cell = (GridCellData)item;

            var grid = ((GridViewBase)cell.View).Grid;

            // Only columns whose Tag carries an IColumnInfo get a special template, and untagged
            // columns end with null.
            if (cell.Column.Tag is IColumnInfo column)
            {
                // Text columns are decided here and never reach the DataType switch.
                if (column.IsTextColumn())
                {
                    // Memo-Häkchen anzeigen, wenn die Spalte es vorsieht
                    if (column.ColumnState.ShowMemo)
                        return (DataTemplate)grid.Resources["memoButtonTemplate"];

                    // Sonst nur im Edit-Mode eines ERPGrid (GUI-Editor) einblenden
                    var grid_ = grid.GetParentOfType<ERPGrid>();

                    // An enclosing ERPGrid in EditMode shows the memo button even when ShowMemo is
                    // false, so ShowMemo false with EditMode true still returns
                    // memoButtonTemplate.
                    if (grid_ != null && grid_.EditMode)
                        return (DataTemplate)grid.Resources["memoButtonTemplate"];
                    else
                        return null;
                }

                switch (column.DataType)
                {
                    // DateTime and DateOnly share the date template, Time gets its own, and every
                    // other type keeps the default.
                    case ERPDataType.DateTime:
                    case ERPDataType.DateOnly:
                        return (DataTemplate)grid.Resources["dateTimeDateTemplate"];

                    case ERPDataType.Time:
                        return (DataTemplate)grid.Resources["dateTimeTimeTemplate"];

                    default:
                        return null;
                }
            }

            return null;
        }
    }

    public partial class TemplateHelper : ResourceDictionary
    {
        public void HyperlinkEdit_OnRequestNavigationMail(object sender, RequestNavigateEventArgs e)
        {
            // The event is marked handled before any early return, so routing stops even when
            // there is nothing to open.
            e.Handled = true;

            var target = e.Uri?.ToString();

            if (string.IsNullOrWhiteSpace(target))
                return;

            // The link holds a bare address, so the mailto scheme is put in front of it before
            // launching.
            var url = "mailto:" + target;

            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                // Launch failures are logged and also shown as an error box on the editor that
                // raised the event.
                Logging.WriteException(ex);

                (sender as DevExpress.Xpf.Editors.BaseEdit).ErrorBox(tr._("Das Mailprogramm konnte nicht geöffnet werden.\n({0})", ex.Unwrap().Message), tr._("Fehler"));
            }
        }

        public void MemoEdit_Opening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            var memoEdit = sender as DevExpress.Xpf.Editors.MemoEdit;

            if (memoEdit is DevExpress.Xpf.Editors.MemoEdit)
            {
                // Wert muss in der Zelle besonders gespeichert worden sein, da wir sonst auch hier sehr tief
                // in die XAML-Vorlage von DevExpress abtauchen müssen  
                var show = (memoEdit.Tag as bool?).GetValueOrDefault();

                // The popup opens only when Tag holds true and the value is a non-empty string; a
                // null Tag gives false through GetValueOrDefault, which cancels it.
                e.Cancel = !show || string.IsNullOrEmpty(memoEdit.EditValue as string);
            }
        }

        public void HyperlinkEdit_OnRequestNavigation(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;

            var target = e.Uri?.ToString();

            if (string.IsNullOrEmpty(target))
                return;

            var uri = e.Uri;

            // A relative target such as a bare host name is tried again with an http prefix, and
            // if that still fails to parse, nothing opens.
            if (!uri.IsAbsoluteUri && !Uri.TryCreate("http://" + uri.OriginalString, UriKind.Absolute, out uri))
                return;

            // Only http and https targets are launched, so schemes such as mailto or file are
            // ignored here.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return;

            try
            {
                Process.Start(uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                (sender as DevExpress.Xpf.Editors.BaseEdit).ErrorBox(tr._("Der Browser konnte nicht geöffnet werden.\n({0})", ex.Unwrap().Message), tr._("Fehler"));
            }
        }

        public void HyperlinkEdit_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Handling ToolTipOpening stops the hyperlink editor's tooltip from appearing.
            e.Handled = true;
        }

        public void HyperlinkEdit_OnRequestNavigationPhone(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;

            // Window finden für den Fall, dass wir im Embedded-Dialog leben
            Window window = null;

            if (sender is DependencyObject)
                window = Window.GetWindow(sender as DependencyObject);

            // Inside an EmbeddedDialog the dialog's Owner is passed instead, so the call is tied
            // to the host window.
            if (window is EmbeddedDialog)
                window = (window as EmbeddedDialog).Owner;

            Helper.MakeCall(window, e.Uri?.ToString());
        }
    }
}
