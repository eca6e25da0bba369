/*
 * Connects an ERPGrid to a MgmtDialogColumnViewModel. Assigning Model subscribes the control to
 * the model's request for the grid's view configuration and to the grid's configuration changes,
 * then makes the model the DataContext. When the model asks, the control answers by building a
 * configuration from the grid. Grid configuration changes and data-source loads are passed back to
 * the model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.SME;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduling;
using MelnoTec.DMS.ClientPlugin.ERP.Views.Mgmt;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    internal partial class MgmtEditDialogColumnViewControl : UserControl
    {
        public MgmtEditDialogColumnViewControl()
        {
            InitializeComponent();

            // The grid is set up here, before any Model exists, so it is editable and bordered no
            // matter which model is assigned later.
            erpgrid.ShowBorder = true;
            erpgrid.EditMode = true;
            // This handler is attached once in the constructor and reads Model when it fires, so
            // it follows whichever model is current and does nothing when none is set.
            erpgrid.DataSourceLoaded += (s, e) =>
            {
                Model?.Loaded();
            };
        }

        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(MgmtDialogColumnViewModel), typeof(MgmtEditDialogColumnViewControl),
            new PropertyMetadata(ModelChanged));

        /// <summary>
        /// Setting Model to null does nothing here, so DataContext and any earlier subscriptions
        /// stay as they were.
        /// </summary>
        void updateDataContext()
        {
            if (Model != null)
            {
                // Weak event managers hold this control weakly, so the model's event does not keep
                // the control alive.
                WeakEventManager<MgmtDialogColumnViewModel, ViewConfigurationEventArgs>.AddHandler(Model, nameof(MgmtDialogColumnViewModel.GetGridConfiguration), Model_ViewConfigurationEvent);

                WeakEventManager<ERPGrid, EventArgs>.AddHandler(erpgrid, nameof(ERPGrid.ViewConfigChanged), Erpgrid_ViewConfigurationChanged);

                this.DataContext = Model;
            }
        }

        private void Model_ViewConfigurationEvent(object sender, ViewConfigurationEventArgs e)
        {
            // The model raises this event to get the current grid layout; the handler fills e.Data
            // rather than returning a value.
            e.Data = ViewConfigurationDevexpressHelper.CreateViewConfiguration(erpgrid, Model);
        }

        /// <summary>
        /// The handler is added only once a non-null Model has been set; a change that arrives
        /// after Model was cleared again is ignored.
        /// </summary>
        private void Erpgrid_ViewConfigurationChanged(object sender, EventArgs e)
        {
            Model?.ViewConfigChanged();
        }

        public MgmtDialogColumnViewModel Model
        {
            get
            {
                return (MgmtDialogColumnViewModel)GetValue(ModelProperty);
            }
            set
            {
                SetValue(ModelProperty, value);
            }
        }

        /// <summary>
        /// Change callback for ModelProperty; it fires on every change of Model, including a change
        /// to null.
        /// </summary>
        public static void ModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MgmtEditDialogColumnViewControl)
            {
                (d as MgmtEditDialogColumnViewControl)?.updateDataContext();
            }
        }
    }
}
