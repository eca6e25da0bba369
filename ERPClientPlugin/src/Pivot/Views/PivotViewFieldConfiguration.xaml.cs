/*
 * Edits one pivot field chosen from an owner grid's fields and keeps that choice valid as the
 * owner's field list changes. Setting Owner moves a CollectionChanged subscription from the old
 * grid to the new one, and the handler clears SelectedField whenever the selected field leaves the
 * collection. The property grid opens with all nodes expanded.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.PropertyGrid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views
{
    /// <summary>
    /// Interaction logic for PivotViewFieldConfiguration.xaml
    /// </summary>
    public partial class PivotViewFieldConfiguration : UserControl
    {
        public PivotViewFieldConfiguration()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty OwnerProperty = DependencyProperty.Register(nameof(Owner),
                                                                  typeof(PivotGridControl), typeof(PivotViewFieldConfiguration),
                                                                  new FrameworkPropertyMetadata(OnPivotGridChanged));

        /// <summary>
        /// Binds two-way by default, so clearing it in OnFieldCollectionChanged also clears the
        /// bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedFieldProperty = DependencyProperty.Register(nameof(SelectedField),
                                                                          typeof(PivotGridFieldEx), typeof(PivotViewFieldConfiguration),
                                                                          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gets or sets the displayed <see cref="Owner"/>.
        /// </summary>
        public PivotGridControl Owner
        {
            get { return GetValue(OwnerProperty) as PivotGridControl; }
            set { SetValue(OwnerProperty, value); }
        }

        /// <summary>
        /// Unsubscribes from the previous grid so a replaced owner can no longer clear this view's
        /// selection.
        /// </summary>
        private static void OnPivotGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as PivotViewFieldConfiguration;
            if (view != null)
            {
                var oldPivot = e.OldValue as PivotGridControl;
                if (oldPivot != null)
                {
                    oldPivot.Fields.CollectionChanged -= view.OnFieldCollectionChanged;
                }
                var newPivot = e.NewValue as PivotGridControl;
                if (newPivot != null)
                {
                    newPivot.Fields.CollectionChanged += view.OnFieldCollectionChanged;
                }
            }
        }

        public PivotGridFieldEx SelectedField
        {
            get { return GetValue(SelectedFieldProperty) as PivotGridFieldEx; }
            set { this.SetValue(SelectedFieldProperty, value); }
        }

        private void OnFieldCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Move keep the selection; Remove and Replace clear it only when the selected
            // field is among the old items, and Reset always clears it because a reset reports no
            // old items.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems.Cast<object>().Contains(SelectedField))
                        SelectedField = null;
                    break;
                case NotifyCollectionChangedAction.Reset:
                    SelectedField = null;
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems.Cast<object>().Contains(SelectedField))
                        SelectedField = null;
                    break;
            }
        }

        /// <summary>
        /// Handles <see cref="PropertyGridControl.CustomExpand"/> to expand all nodes of the property tree.
        /// </summary>
        private void PropertyGrid_CustomExpand(object sender, CustomExpandEventArgs e)
        {
            // Applies only while the tree is first built, leaving later collapses by the user
            // alone.
            if (e.IsInitializing)
                e.IsExpanded = true;
        }

    }
}
