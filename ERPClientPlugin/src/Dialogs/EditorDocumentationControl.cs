/*
 * Extends the DevExpress expression editor documentation control with a tree of ERPDataInfo
 * fields. When an operator item is selected, TreeItems is filled from DataInfo's children whose
 * Category equals the selected item's display name. SelectedDataInfo and the base
 * SelectedOperatorInfo are mirrored in both directions. Choosing a data info that can create an
 * expression sets a new ERPColumnInfo as the operator. An ERPColumnInfo set as the operator writes
 * its DataInfo back into SelectedDataInfo.
 */
using DevExpress.Data.Controls.ExpressionEditor;
using DevExpress.Xpf.ExpressionEditor.Native;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public class EditorDocumentationControl : DocumentationControl
    {
        public EditorDocumentationControl()
        { }

        /// <summary>
        /// The root info; its Children are grouped by Category to match the selected operator item.
        /// </summary>
        public static readonly DependencyProperty DataInfoProperty =
            DependencyProperty.Register("DataInfo", typeof(ERPDataInfo), typeof(EditorDocumentationControl), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TreeItemsProperty =
            DependencyProperty.Register("TreeItems", typeof(IEnumerable<ERPDataInfo>), typeof(EditorDocumentationControl), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty SelectedDataInfoProperty =
            DependencyProperty.Register("SelectedDataInfo", typeof(ERPDataInfo), typeof(EditorDocumentationControl), new FrameworkPropertyMetadata(null, OnSelectedDataInfoChanged));

        /// <summary>
        /// Passed to each ERPColumnInfo that is created when SelectedDataInfo changes.
        /// </summary>
        public static readonly DependencyProperty UseFieldNamesProperty =
            DependencyProperty.Register("UseFieldNames", typeof(bool), typeof(EditorDocumentationControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to true, but SetSelectedOperator overwrites it with the
        /// ConcatenateInternalNames of whichever info supplies the tree.
        /// </summary>
        public static readonly DependencyProperty SortFieldNamesProperty =
            DependencyProperty.Register("SortFieldNames", typeof(bool), typeof(EditorDocumentationControl), new FrameworkPropertyMetadata(true));

        public ERPDataInfo DataInfo
        {
            get { return (ERPDataInfo)GetValue(DataInfoProperty); }
            set { SetValue(DataInfoProperty, value); }
        }

        public IEnumerable<ERPDataInfo> TreeItems
        {
            get { return (IEnumerable<ERPDataInfo>)GetValue(TreeItemsProperty); }
            set { SetValue(TreeItemsProperty, value); }
        }

        public ERPDataInfo SelectedDataInfo
        {
            get { return (ERPDataInfo)GetValue(SelectedDataInfoProperty); }
            set { SetValue(SelectedDataInfoProperty, value); }
        }

        public bool UseFieldNames
        {
            get { return (bool)GetValue(UseFieldNamesProperty); }
            set { SetValue(UseFieldNamesProperty, value); }
        }

        public bool SortFieldNames
        {
            get { return (bool)GetValue(SortFieldNamesProperty); }
            set { SetValue(SortFieldNamesProperty, value); }
        }

        protected override void SetSelectedOperator(ItemInfoBase item)
        {
            // The match uses this.SelectedItem, not the item parameter. Comparing with true treats
            // a null DataInfo like no match, which clears the tree.
            if (this.DataInfo?.Children.Any(x => x.Category == this.SelectedItem.DisplayName) == true)
            {
                // Example: if exactly one child has the selected category, the tree shows that
                // child's ChildItems; if two children match, the tree shows those two children
                // themselves.
                if (DataInfo.Children.Count(x => x.Category == this.SelectedItem.DisplayName) == 1)
                {
                    var selItem = DataInfo.Children.First(x => x.Category == this.SelectedItem.DisplayName);
                    this.SortFieldNames = selItem.ConcatenateInternalNames;
                    this.TreeItems = selItem.ChildItems;
                }
                else
                {
                    this.SortFieldNames = DataInfo.ConcatenateInternalNames;
                    this.TreeItems = DataInfo.Children.Where(x => x.Category == this.SelectedItem.DisplayName);
                }
            }
            else
            {
                TreeItems = null;
            }
            // The base logic runs only after TreeItems and SortFieldNames have been updated.
            base.SetSelectedOperator(item);
        }

        private static void OnSelectedDataInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var EditorDocumentationControl = d as EditorDocumentationControl;
            if (EditorDocumentationControl != null)
            {
                var dataInfo = e.NewValue as ERPDataInfo;
                // A null value, or one that cannot create an expression, clears the operator info.
                if (dataInfo?.CanCreateExpression == true)
                    EditorDocumentationControl.SelectedOperatorInfo = new ERPColumnInfo(dataInfo, EditorDocumentationControl.UseFieldNames);
                else
                    EditorDocumentationControl.SelectedOperatorInfo = null;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The property is matched by name; only ERPColumnInfo values are mirrored, so null or
            // other operator infos leave SelectedDataInfo unchanged.
            if (e.Property.Name == "SelectedOperatorInfo" && e.NewValue is ERPColumnInfo)
            {
                SelectedDataInfo = (e.NewValue as ERPColumnInfo).DataInfo;
            }
            base.OnPropertyChanged(e);
        }
    }
}
