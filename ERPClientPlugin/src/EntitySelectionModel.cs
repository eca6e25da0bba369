/*
 * Backs a dialog where the user picks records from a reference field's selection view. UpdateView
 * builds a queryable view from the ERP connection, filtered by the ids that are already referenced
 * or pending deletion, and queues it to the UI thread, where SetDataSource wraps it as the grid's
 * data source. A lock guards the view while it is replaced or read, and Dispose releases both the
 * data source and the view. Commit and cancel set the current window's dialog result, and
 * SelectedIds yields the ids of the chosen rows.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Xpf.Core.DataSources;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class EntitySelectionModel : ERPGridModelBase
    {
        private EntityExtReferencePropertyModel m_parent;
        private int m_viewRef;
        private ListSourceDataSourceBase m_dataSource;
        private object m_viewLockObj;
        private QueryableResult m_view;
        private string m_filter;

        /// <summary>
        /// The records the selection action of a reference field offers, filtered by the action's
        /// filter.
        /// </summary>
        public EntitySelectionModel(EntityExtReferencePropertyModel parent, ERPViewAction action, string filter)
            : base(parent.Parent.Addon, parent.Parent.Model.Dispatcher)
        {
            m_parent = parent;
            m_viewRef = action.DialogRef;
            m_filter = filter;
            m_viewLockObj = new object();
            CancelCommand = new DelegateCommand(DoCancel);
            CommitCommand = new DelegateCommand(DoCommit, CanCommit);
        }

        /// <summary>
        /// Returns true only when a view was built and it holds at least one record; exceptions
        /// from building the view are logged and then rethrown.
        /// </summary>
        public bool UpdateView(MelnoTec.SME.GUI.ISMEHelperService helperService)
        {
            // Unbinds the grid synchronously on the UI thread before the old view is disposed
            // below.
            helperService.ThreadDispatcher.Invoke((Action)(() => DataSource = null));

            var filterIds = GetFilterIds();

            lock (m_viewLockObj)
            {
                // Errors from disposing the old view are swallowed, so a new one can still be
                // built.
                try
                {
                    m_view?.Dispose();
                }
                catch
                {
                }
                m_view = null;
            }
            try
            {
                m_view = Addon.ERPConnection.GetSelectViewQueryable(m_parent.Field.ViewInfo, m_viewRef, filterIds, m_filter, true);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                throw;
            }

            if (m_view != null)
            {
                // Binding is queued asynchronously on the UI thread, while the count below runs on
                // this thread.
                helperService.ThreadDispatcher.BeginInvoke(SetDataSource);
            }
            return m_view != null && m_view.Queryable.Count() > 0;
        }

        private void SetDataSource()
        {
            try
            {
                // Locking keeps a concurrent UpdateView from disposing the view while it is being
                // wrapped.
                lock (m_viewLockObj)
                {
                    if (m_view != null)
                    {
                        m_dataSource = DataSourceHelpers.GetDataSource(m_view);
                        DataSource = m_dataSource.Data;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        /// <summary>
        /// Each referenced entity must be a dictionary holding an int under "id". Union drops
        /// duplicates, e.g. referenced {3,5} and deleted {5,8} give {3,5,8}.
        /// </summary>
        private int[] GetFilterIds()
        {
            return m_parent.GetReferencedObjects(false).Select((a) => (int)((IDictionary<string, object>)a.Entity)["id"]).Union(m_parent.ChangesContainer.EntityActions.Where(a => a.State == EntityState.Deleted).Select(a => a.Id)).ToArray();
        }

        public System.ComponentModel.IListSource DataSource
        {
            get { return GetValue<IListSource>(); }
            protected set { SetValue(value); }
        }



        public DelegateCommand CancelCommand { get; private set; }

        public IEnumerable<int> SelectedIds
        {
            get { return SelectedItems.OfType<ERPViewEntity>().Select(a => a.__Id); }
        }

        public DelegateCommand CommitCommand { get; private set; }

        /// <summary>
        /// Sets the result only if none is set yet, so an already chosen result is not overwritten.
        /// </summary>
        private void DoCancel()
        {
            if (HelperService.CurrentWindow.DialogResult == null)
            {
                HelperService.CurrentWindow.DialogResult = false;
            }
        }

        public bool IsReadOnly => false;

        private void DoCommit()
        {
            if (HelperService.CurrentWindow.DialogResult == null)
            {
                HelperService.CurrentWindow.DialogResult = true;
            }
        }

        /// <summary>
        /// Commit is enabled only while at least one row is selected.
        /// </summary>
        private bool CanCommit()
        {
            return SelectedItems != null && SelectedItems.Count > 0;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                DataSourceHelpers.Dispose(m_dataSource);
                m_dataSource = null;
                try
                {
                    m_view?.Dispose();
                }
                catch { }
                m_view = null;
            }
        }
    }
}
