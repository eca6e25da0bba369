/*
 * Edits a pivot view setup over a management view's data. It works on a clone of the passed
 * configuration, so the caller's copy stays as it was. Its state is taken from the parent grid's
 * columns, leaving out columns marked Added. The chart model shares that state through a property
 * binding. The data comes from the parent's queryable result, which this model owns and disposes.
 * Save syncs the state and closes the dialog with a positive result.
 */
using System.Linq;

using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core.FilteringUI;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    internal class MgmtEditPivotViewModel : PivotViewModelBase
    {
        private MelnoTec.ERP.Connection.QueryableResult m_ds;
        private MgmtEditViewModelBase m_parentModel;

        public MgmtEditPivotViewModel(ConnectionAddon addon,
                                      System.Windows.Threading.Dispatcher dispatcher,
                                      PivotViewConfiguration viewConfiguration,
                                      MgmtEditViewModelBase parentModel)
            : base(addon, dispatcher)
        {
            ViewConfiguration = viewConfiguration.Clone();
            // Config and State end up as the same object; only parent columns not in the Added
            // state are used to start it.
            ViewConfiguration.Configuration = State = ViewConfiguration.Configuration.InitializeFrom(parentModel.GridColumns.OfType<ColumnInfoMgmtWrapper>().Where(a => !(a.Column.State == MelnoTec.ERP.Connection.MgmtChangeState.Added)));

            ChartModel = new PivotChartViewModel(State, null);
            // Keeps the chart's state in step with the pivot (neither has a filter of its own). The
            // binding is removed in Dispose.
            this.BindProperty(nameof(State), ChartModel, nameof(PivotChartViewModel.State));

            m_parentModel = parentModel;
            // The result is owned here and disposed in Dispose; if it is null, DataSource stays
            // null.
            m_ds = parentModel.GetQueryable(false);
            DataSource = m_ds?.Queryable;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The query result is released before the chart binding is removed and before the
                // base class disposes.
                m_ds?.Dispose();

                this.UnbindProperty(nameof(State), ChartModel);
            }
            base.Dispose(disposing);
        }

        #region Bindings

        public PivotViewConfiguration ViewConfiguration { get; }

        /// <summary>
        /// Writes straight into the cloned configuration and raises a change only when the name
        /// really differs.
        /// </summary>
        public string Name { get => ViewConfiguration.Name; set { if (ViewConfiguration.Name != value) { ViewConfiguration.Name = value; RaisePropertyChanged(); } } }

        public string AvailableExpression { get => ViewConfiguration.Available; set { if (ViewConfiguration.Available != value) { ViewConfiguration.Available = value; RaisePropertyChanged(); } } }

        public ERPDataInfo DataInfo => m_parentModel?.DataInfo;

        public CustomFunctionCollection CustomFunctions => Addon.CustomFunctions;

        public PivotChartViewModel ChartModel { get => GetValue<PivotChartViewModel>(); set => SetValue(value); }

        #endregion

        #region Commands

        [Command]
        public void Save()
        {
            // The state is synced before the dialog result is set, so the grid's current layout is
            // in State by the time the window closes.
            SyncStateFromGrid();

            HelperService.CurrentWindow.DialogResult = true;
        }

        /// <summary>
        /// Under the DevExpress POCO command convention this is Save's can-execute check, so a
        /// blank name disables saving.
        /// </summary>
        public bool CanSave()
        {
            return !string.IsNullOrWhiteSpace(Name);
        }

        #endregion
    }
}
