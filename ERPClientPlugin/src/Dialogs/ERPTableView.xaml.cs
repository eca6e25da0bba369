/*
 * Hosts either a scheduler or a grid in the content control cc and binds it to the TableViewModel
 * and its selected items. The scheduler is used when the model carries scheduler information. The
 * constructor subscribes to three model events, loads the XAML, makes the model the DataContext
 * and hands the model a reference back to this view. Layout requests from the model are answered
 * on the UI thread by reading the grid's configuration or restoring it into the grid. With a
 * scheduler hosted, Grid is null and these requests do nothing. Once the control is loaded, the
 * grid's DataSourceLoaded event is passed on to the model.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaktionslogik für ERPTableView.xaml
    /// </summary>
    internal partial class ERPTableView : System.Windows.Controls.UserControl
    {
        static TableViewTemplateSelector TemplateSelector = new TableViewTemplateSelector();

        public ERPTableView(TableViewModel model)
        {
            Model = model;
            // WeakEventManager holds these handlers weakly, so the model's events do not keep this
            // view alive.
            WeakEventManager<TableViewModel, EventArgs>.AddHandler(Model, nameof(TableViewModel.ResetColumnList), OnDataModelLoaded);
            WeakEventManager<TableViewModel, ViewConfigurationEventArgs>.AddHandler(Model, nameof(TableViewModel.RestoreViewConfiguration), RestoreUIConfigurationRequested);
            WeakEventManager<TableViewModel, ViewConfigurationEventArgs>.AddHandler(Model, nameof(TableViewModel.GetGridConfiguration), DataConfigurationRequested);

            InitializeComponent();
            // Setting the model as DataContext lets the path-less Bindings in InitializeVisual
            // bind to the model object itself.
            DataContext = Model;
            Model.TableView = this;

            InitializeVisual();
        }

        /// <summary>
        /// Das ERPGrid
        /// </summary>
        public ERPGrid Grid
        {
            // The as-cast yields null while a scheduler is hosted, and callers check for that.
            get { return cc.Content as ERPGrid; }
        }

        private void InitializeVisual()
        {
            if (Model.SchedulerInformation != null)
            {
                // verwende eine Schedulersicht
                var schedulerView = new ERPScheduler();
                // A Binding without a path passes the whole DataContext, the TableViewModel, into
                // the scheduler's Model property.
                var binding = new Binding();
                schedulerView.SetBinding(ERPScheduler.ModelProperty, binding);
                var selBinding = new Binding(nameof(TableViewModel.SelectedItems));
                schedulerView.SetBinding(ERPScheduler.SelectedItemsProperty, selBinding);
                cc.Content = schedulerView;
            }
            else
            {
                ERPGrid grid = new ERPGrid();
                grid.ShowBorder = false;
                grid.EditMode = false;
                grid.AllowColumnChooser = true;

                // As in the scheduler branch, this path-less Binding gives the grid the
                // TableViewModel itself as its Model.
                var binding = new Binding();
                grid.SetBinding(ERPGrid.ModelProperty, binding);
                var selBinding = new Binding(nameof(TableViewModel.SelectedItems));
                grid.SetBinding(ERPGrid.SelectedItemsProperty, selBinding);
                cc.Content = grid;
            }
        }

        /// <summary>
        /// Daten wurden geladen und können auf der Gridseite angezeigt werden (der Model-Layer kann nicht direkt auf das Control zugreifen, dafür dann ein Event)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataSourceLoaded(object sender, EventArgs e)
        {
            // The model layer has no access to the control, so it learns through this handler that
            // the grid's data has arrived.
            Model.DataSourceLoaded();
        }

        private void OnDataModelLoaded(object sender, EventArgs e)
        {
            InitializeColumns();
        }

        private void InitializeColumns()
        {
        }

        private void DataConfigurationRequested(object sender, ViewConfigurationEventArgs e)
        {
            // Dispatcher.Invoke runs synchronously, so e.Data is filled in before control returns
            // to the code that raised GetGridConfiguration, even when that code runs off the UI
            // thread.
            Dispatcher.Invoke(() =>
            {
                
                if (Grid != null)
                {
                    // Konfiguration lesen
                    e.Data = ViewConfigurationDevexpressHelper.CreateViewConfiguration(Grid, Model);
                }
            });

        }


        private void RestoreUIConfigurationRequested(object sender, ViewConfigurationEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (Grid != null)
                {
                    // The stored configuration is applied to the inner grid control, Grid.grid,
                    // and not to the ERPGrid wrapper.
                    ViewConfigurationDevexpressHelper.RestoreViewConfiguration(e.Data, Grid.grid, Model);
                }
            });

        }


        #region Properties

        private TableViewModel model;

        /// <summary>
        /// Das Modell
        /// </summary>
        public TableViewModel Model
        {
            get { return model; }
            private set { model = value; }
        }

        #endregion

        private void ViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Grid != null)
            {
                // The handler is attached here because Grid is null when a scheduler is hosted.
                WeakEventManager<ERPGrid, EventArgs>.AddHandler(Grid, nameof(ERPGrid.DataSourceLoaded), DataSourceLoaded);
            }
        }
    }
}
