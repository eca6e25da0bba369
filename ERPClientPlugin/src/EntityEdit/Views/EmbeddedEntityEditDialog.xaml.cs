/*
 * Hosts the entity edit form in an embedded dialog and ties the dialog's lifetime to an
 * EntityEditModel. The DataContext is pushed down to editCtrl whenever it changes, and the model's
 * preview is started once the dialog is shown. Closing goes through the model's DoCancel, which
 * can stop it. One nested dialog of the same type can be created on demand and is detached
 * together with its parent.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Printing.Preview;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Ribbon;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// Interaction logic for EmbeddedEntityEditDialog.xaml
    /// </summary>
    internal partial class EmbeddedEntityEditDialog : EmbeddedDialog
    {
        public EmbeddedEntityEditDialog()
        {
            // Lifts any height cap before the XAML content loads, so the dialog can grow to fit
            // the edit form; the width is then fixed at 500.
            this.MaxHeight = double.PositiveInfinity;
            InitializeComponent();
            this.Width = 500;
            ((IWindowSurrogate)this).Closing += EmbeddedEntityEditDialog_Closing;
            this.Shown += new EventHandler(OnShown);
        }

        #region IEmbeddedDialog
        /// <summary>
        /// Cached nested dialog. It stays null until GetChildDialog is first called, and Detach
        /// sets it back to null.
        /// </summary>
        private EmbeddedEntityEditDialog childDialog = null;
        /// <summary>
        /// Returns the same child instance on every call until Detach clears it; after that, a
        /// fresh one is created.
        /// </summary>
        public EmbeddedEntityEditDialog GetChildDialog()
        {
            if (childDialog == null)
            {
                childDialog = new EmbeddedEntityEditDialog();
            }
            return childDialog;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property != null && e.Property.Name == nameof(DataContext))
            {
                UpdateDataContext();
            }
            base.OnPropertyChanged(e);
        }

        public void UpdateDataContext()
        {
            // Skips the assignment when the edit control does not exist yet or already has the
            // same context, which avoids a needless DataContext change on it.
            if (editCtrl != null && editCtrl.DataContext != this.DataContext)
            {
                editCtrl.DataContext = this.DataContext;
            }
        }

        public override void Detach()
        {
            // The child is detached before the parent and then dropped, so a later GetChildDialog
            // call builds a new one.
            if (childDialog != null)
            {
                childDialog.Detach();
                childDialog = null;
            }
            base.Detach();
        }
        #endregion

        /// <summary>
        /// Initializes the preview of the edited entity once the dialog is shown and re-assigns the owner
        /// </summary>
        private void OnShown(object sender, EventArgs e)
        {
            if (DataContext is EntityEditModel dataCtxt)
            {
                // The preview starts only after the dialog is shown, and only when the DataContext
                // is an EntityEditModel.
                dataCtxt.InitPreview(false);
            }
            // re-assign the owner through the internal owner property of the window
            var field = typeof(Window).GetField("OwnerProperty", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // Runs only when reflection found the non-public static field; its value is used as
            // the DependencyProperty to write the current Owner into.
            if (field != null)
            {
                this.SetValue(field.GetValue(null) as DependencyProperty, this.Owner);
            }
        }

        /// <summary>
        /// If cancelling edit. query user if changes should be discarded.
        /// </summary>
        private void EmbeddedEntityEditDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (DataContext is EntityEditModel model)
                {
                    // If DoCancel returns false, the dialog stays open; if it returns true, the
                    // close goes ahead.
                    if (!model.DoCancel())
                    {
                        //cancel the closure
                        e.Cancel = true;
                    }
                }
            }
            catch (System.Exception exc)
            {
                // The exception is logged and swallowed. Cancel has not been set at that point, so
                // the dialog closes anyway.
                Common.Logging.WriteException(exc);
            }
        }
    }
}
