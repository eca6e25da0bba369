/*
 * Extends the DevExpress WPF pivot grid with three additions: nested update batching that respects
 * asynchronous operations, a one-time fallback that drops a filter which leaves no columns, and a
 * DateTimeMeasureUnit derived from the innermost column field's date grouping. SafeBeginUpdate and
 * SafeEndUpdate share two counters under one lock. An end that arrives while an async operation
 * runs is deferred, and RaiseAsyncOperationCompleted then performs it through
 * PerformPendingEndUpdate. Callers must pair each SafeBeginUpdate with one SafeEndUpdate. The
 * measure unit is recomputed when BestFit is turned on, and a change is announced through
 * OnDateTimeMeasureUnitChanged and a property-change notification.
 */
using System;
using System.Linq;
using DevExpress.Xpf.PivotGrid;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPivotGrid.Data;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Chart;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views
{
    public class PivotGridControlEx : PivotGridControl
    {
        #region Fields

        /// <summary>
        /// Set once the empty-result fallback has fired; nothing here resets it, so the filter is
        /// dropped at most once per control instance.
        /// </summary>
        private bool m_filterReloaded;
        /// <summary>
        /// Count of SafeEndUpdate calls made while an async operation was running; nonzero means an
        /// EndUpdate is owed and the grid is still inside its update batch.
        /// </summary>
        private int m_updateAfterAsyncReqs;
        /// <summary>
        /// Guards m_updateReqs and m_updateAfterAsyncReqs so that each check and update of them
        /// happens as one step.
        /// </summary>
        private object m_asyncEndLockObj = new object();
        /// <summary>
        /// Nesting depth of SafeBeginUpdate calls not yet matched; clamped so it never drops below
        /// zero.
        /// </summary>
        private int m_updateReqs;

        #endregion

        public PivotGridControlEx()
        {
        }

        public static readonly DependencyProperty DateTimeMeasureUnitProperty =
            DependencyProperty.Register(nameof(DateTimeMeasureUnit), typeof(DateTimeMeasureUnit), typeof(PivotGridControlEx));

        protected override DevExpress.Xpf.PivotGrid.Internal.PivotGridWpfData CreateData()
        {
            return base.CreateData();
        }

        /// <summary>
        /// Null when ThreadSafeAccessible is not a PivotGridData, which the null-conditional check
        /// in RaiseAsyncOperationCompleted allows for.
        /// </summary>
        public PivotGridData GridData
        {
            get
            {
                return ThreadSafeAccessible as PivotGridData;
            }
        }

        protected override void RaiseAsyncOperationCompleted()
        {
            base.RaiseAsyncOperationCompleted();

            if (!m_filterReloaded)
            {
                // Fires only when a filter is set and enabled and the result has zero column
                // cells.
                if (GridData?.ColumnCellCount == 0 && FilterCriteria != null && GridData.Filter.Enabled)
                {
                    // filter has been applied and all data removed
                    // -> might be to restrictive, let's reload without
                    m_filterReloaded = true;

                    // Queued on the dispatcher so the reload starts after this completion callback
                    // returns; errors are logged instead of thrown.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            FilterCriteria = null;
                            ReloadData();
                        }
                        catch (Exception exc)
                        {
                            Logging.WriteException(exc);
                        }
                    }));
                }
            }
            // Runs on every completion, including the reload case, so an EndUpdate deferred during
            // the operation is not lost.
            PerformPendingEndUpdate();
        }

        public void SafeBeginUpdate()
        {
            bool beginUpdate = false;

            lock (m_asyncEndLockObj)
            {
                // BeginUpdate is called only for the outermost request and only when no deferred
                // end is pending, because with a pending end the grid is still in its batch.
                // Example: begin gives depth 1 and BeginUpdate; an end during async gives depth 0
                // and deferred 1; a second begin gives depth 1 with no BeginUpdate.
                beginUpdate = m_updateReqs <= 0 && !(m_updateAfterAsyncReqs > 0);

                m_updateReqs = Math.Max(m_updateReqs + 1, 1);
            }
            if (beginUpdate)
                BeginUpdate();
        }

        public void SafeEndUpdate()
        {
            bool endUpdate = false;
            lock (m_asyncEndLockObj)
            {
                m_updateReqs = Math.Max(m_updateReqs - 1, 0);
                endUpdate = m_updateReqs <= 0;

                // While async work runs, the EndUpdate is postponed and counted instead;
                // PerformPendingEndUpdate issues it after the operation completes.
                if (IsAsyncInProgress)
                {
                    endUpdate = false;
                    m_updateAfterAsyncReqs++;
                }
            }

            if (endUpdate)
                DoEndUpdate();
        }

        private void PerformPendingEndUpdate()
        {
            bool endUpdate = false;
            lock (m_asyncEndLockObj)
            {
                // Ends the batch only if nothing reopened it; the deferred count is cleared either
                // way. Continuing the example: completion sees depth 1 and skips, so the final
                // SafeEndUpdate (depth 0, no async) issues the single EndUpdateAsync.
                endUpdate = m_updateAfterAsyncReqs > 0 && !(m_updateReqs > 0);
                m_updateAfterAsyncReqs = 0;
            }

            if (endUpdate)
                DoEndUpdate();
        }

        private void DoEndUpdate()
        {
            EndUpdateAsync();
        }

        /// <summary>
        /// Raised after BestFit is turned on and the recomputed measure unit differs from the
        /// previous one.
        /// </summary>
        public event EventHandler OnDateTimeMeasureUnitChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == BestFitProperty)
            {
                if ((e.NewValue as bool?).GetValueOrDefault())
                {
                    var oldValue = DateTimeMeasureUnit;
                    // Recomputes the unit from the current column layout; the change is reported
                    // before the base handling runs.
                    this.DateTimeMeasureUnit = DateTimeMeasureUnitInt;
                    if (oldValue != this.DateTimeMeasureUnit)
                    {
                        this.OnDateTimeMeasureUnitChanged?.Invoke(this, EventArgs.Empty);
                        this.RaisePropertyChanged(new DependencyPropertyChangedEventArgs(
                                PivotGridControlEx.DateTimeMeasureUnitProperty,
                                oldValue,
                                this.DateTimeMeasureUnit), this);
                    }
                }
            }

            base.OnPropertyChanged(e);
        }

        public DateTimeMeasureUnit DateTimeMeasureUnit
        {
            get { return (DateTimeMeasureUnit)GetValue(DateTimeMeasureUnitProperty); }
            set { SetValue(DateTimeMeasureUnitProperty, value); }
        }

        public DateTimeMeasureUnit DateTimeMeasureUnitInt
        {
            get
            {
                // Takes the column-area field with the highest AreaIndex, the innermost column
                // level; no fields or no column fields give Unknwon. Example: an innermost field
                // grouped by DateMonthYear maps to Month.
                var interval = Fields?.Where(f => f.Area == FieldArea.ColumnArea).OrderByDescending(a => a.AreaIndex)?.FirstOrDefault()?.GroupInterval;
                if (interval == null)
                    return DateTimeMeasureUnit.Unknwon;

                switch (interval)
                {
                    case FieldGroupInterval.DateYear:
                    case FieldGroupInterval.YearAge:
                        return DateTimeMeasureUnit.Year;
                    case FieldGroupInterval.DateQuarter:
                    case FieldGroupInterval.DateQuarterYear:
                        return DateTimeMeasureUnit.Quarter;
                    case FieldGroupInterval.DateMonth:
                    case FieldGroupInterval.MonthAge:
                    case FieldGroupInterval.DateMonthYear:
                        return DateTimeMeasureUnit.Month;
                    case FieldGroupInterval.DateWeekOfMonth:
                    case FieldGroupInterval.DateWeekOfYear:
                    case FieldGroupInterval.WeekAge:
                    case FieldGroupInterval.DateWeekYear:
                        return DateTimeMeasureUnit.Week;
                    case FieldGroupInterval.Default:
                    case FieldGroupInterval.Date:
                    case FieldGroupInterval.DateDay:
                    case FieldGroupInterval.DateDayOfWeek:
                    case FieldGroupInterval.DateDayOfYear:
                    case FieldGroupInterval.DayAge:
                        return DateTimeMeasureUnit.Day;
                    case FieldGroupInterval.Hour:
                    case FieldGroupInterval.DateHour:
                        return DateTimeMeasureUnit.Hour;
                    case FieldGroupInterval.Minute:
                    case FieldGroupInterval.DateHourMinute:
                        return DateTimeMeasureUnit.Minute;
                    case FieldGroupInterval.Second:
                    case FieldGroupInterval.DateHourMinuteSecond:
                        return DateTimeMeasureUnit.Second;
                    default:
                        return DateTimeMeasureUnit.Unknwon;
                }
            }
        }
    }
}
