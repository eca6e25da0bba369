/*
 * Dialog that creates a new form, a dialog for one application. It starts with an empty dialog
 * marked as new and bound to the application id. The table can be passed in, which locks it, or
 * chosen in the window. On confirm, each non-system field of the table is turned into a dialog
 * field, the table is attached, and the standard navigation, new, save and scan actions are added.
 * DialogResult then becomes true, so the caller reads Dialog.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SharedTypes = MelnoTec.SME.SharedTypes;
using system = System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaktionslogik für CreateDialog.xaml
    /// </summary>
    internal partial class CreateDialog : Window
    {
        public CreateDialog(int appId, MgmtCache elementCache, MgmtTableWrapperBase table = null)
        {
            ElementCache = elementCache;
            this.DataContext = this;
            ApplicationId = appId;
            Dialog = new MgmtDialog();
            Dialog.State = MgmtChangeState.New;
            // A table passed in by the caller fixes the choice, so the XAML can lock the table
            // selection.
            IsTableReadOnly = (table != null);
            Table = table;
            Dialog.ApplicationId = appId;
            InitializeComponent();
            this.Loaded += CreateApplication_Loaded;
        }

        public MgmtCache ElementCache { get; private set; }

        public bool IsTableReadOnly { get; private set; }

        private void CreateApplication_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this.nameInput);
        }

        public MgmtDialog Dialog { get; private set; }

        public MgmtTableWrapperBase Table { get; set; }

        public int ApplicationId { get; private set; }

        /// <summary>
        /// Runs only when New_CanExecute found a name and a table, so Table is not null at this
        /// point.
        /// </summary>
        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            List<MgmtDialogField> flist = new List<MgmtDialogField>();
            // System fields never become dialog fields. Fields keep the order the table lists them
            // in.
            foreach (MgmtFieldWrapperBase field in Table.Fields.Where(a=>!a.IsSystemField))
            {
                // DoubleLink fields are left out of the generated form.
                if(field.Type == ERPDataType.DoubleLink)
                {
                    continue;
                }
                MgmtDialogField mgmtDialogField = FormsHelper.GetFieldConfiguration( field, true );
                flist.Add(mgmtDialogField);
            }
            Dialog.Fields = flist.ToArray();
            // Attaches the table only after Fields is set.
            Table.SetTable(Dialog);
            // Every new dialog starts with the same seven standard actions.
            Dialog.Actions = new[]
            {
                MgmtDialogActionsModel.GetInitialPrevAction(null, null),
                MgmtDialogActionsModel.GetInitialNextAction(null, null),
                MgmtDialogActionsModel.GetInitialNewAction(null, null),
                MgmtDialogActionsModel.GetInitialSaveAction(null, null),
                MgmtDialogActionsModel.GetInitialSaveAndNewAction(null, null),
                MgmtDialogActionsModel.GetInitialSaveAndCloseAction(null, null),
                MgmtDialogActionsModel.GetInitialScanAction(null, null)
            };
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Confirm needs both a non-empty name and a selected table.
            e.CanExecute = !string.IsNullOrEmpty(Dialog.Name) && Table!=null;
        }

    }
}
