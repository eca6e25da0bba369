using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.Dashboard
{
    /// <summary>
    /// The dashboard of a connection: its entries shown now (show date reached), loaded again when the
    /// dashboard changes; the grid's filter is remembered for the "show filter" button.
    /// </summary>
    internal class DashboardViewModel : ViewModelBase
    {
        private readonly IParentWindow m_window;
        private readonly SystemConnection m_connection;
        private readonly Dispatcher m_dispatcher;

        public DashboardViewModel(IParentWindow window, SystemConnection connection, Dispatcher dispatcher)
        {
            m_window = window;
            m_connection = connection;
            m_dispatcher = dispatcher;
        }

        /// <summary>The entries shown (the grid's source).</summary>
        public ObservableCollection<IDashboardEntry> Items { get; } = new ObservableCollection<IDashboardEntry>();

        /// <summary>The filter the user set last.</summary>
        public CriteriaOperator Filter { get => GetValue<CriteriaOperator>(); private set => SetValue(value); }

        public void FilterChanged(CriteriaOperator filter)
        {
            if (!ReferenceEquals(filter, null))
                Filter = filter;
        }

        /// <summary>Loads the entries in the background and shows them.</summary>
        public void UpdateDataSource()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var tomorrow = DateTime.Today.AddDays(1);
                    var entries = m_connection.ContentConnection.GetDashboard().Queryable.Where(a => a.ShowFrom < tomorrow).ToArray();
                    m_dispatcher.BeginInvoke(() =>
                    {
                        Items.Clear();
                        foreach (var entry in entries)
                            Items.Add(entry);
                    });
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    m_window?.InvokeAsync(() => Message.ErrorBox(m_window, tr._("The dashboard could not be loaded: {0}", ex.Unwrap().Message)));
                }
            });
        }
    }
}
