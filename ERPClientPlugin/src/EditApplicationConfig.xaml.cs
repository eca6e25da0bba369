/*
 * Code-behind that connects the tree list to whichever EditApplicationConfigModel is the
 * DataContext and expands every tree node each time that model raises ExpandAll.
 */
using DevExpress.Xpf.Bars;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.TreeList;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaction logic for EditApplicationConfig.xaml
    /// </summary>
    public partial class EditApplicationConfig : UserControl
    {
        private EditApplicationConfigModel m_Model;

        public EditApplicationConfig()
        {
            InitializeComponent();
           
            // Handles a DataContext that is already present, because the handler added next only
            // fires on later changes.
            OnDataContextChanged();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler((a, b)=>  OnDataContextChanged());
        }

        void OnDataContextChanged()
        {
            if(m_Model != null)
            {
                // Unhooks the previous model first so it can no longer expand this tree; the weak
                // handler does not keep the control alive through the model.
                WeakEventManager<EditApplicationConfigModel, EventArgs>.RemoveHandler(m_Model, "ExpandAll" ,M_Model_ExpandAll);
            }
            m_Model = DataContext as EditApplicationConfigModel;
            if (m_Model != null)
            {
                WeakEventManager<EditApplicationConfigModel, EventArgs>.AddHandler(m_Model, "ExpandAll", M_Model_ExpandAll);
            }
        }

        void M_Model_ExpandAll(object sender, EventArgs e)
        {
            if(treeItems != null)
            {
                treeItems.ExpandAllNodes();
            }
        }

        private void TreeList_UnboundColumnData(object sender, DevExpress.Xpf.Grid.TreeList.TreeListUnboundColumnDataEventArgs e)
        {
            if (e.IsGetData)
            {
                // The unbound column gets the node's own content object as its value.
                e.Value = e.Node?.Content;
            }
        }
    }
}
