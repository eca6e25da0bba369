/*
 * Loads the context menu templates declared in ContextMenuTemplates.xaml as a resource dictionary,
 * and has no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Templates
{
    /// <summary>
    /// Interaction logic for ContextMenuTemplates.xaml
    /// </summary>
    public partial class ContextMenuTemplates : ResourceDictionary
    {
        public ContextMenuTemplates()
        {
            InitializeComponent();
        }        
    }
}
