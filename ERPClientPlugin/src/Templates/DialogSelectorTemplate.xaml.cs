/*
 * Backs the dialog selector resource dictionary with its XAML and adds no behaviour beyond loading
 * it.
 */
using MelnoTec.Common.WPF;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelnoTec.DMS.ClientPlugin.ERP.Templates
{
    /// <summary>
    /// Interaction logic for DialogSelectorTemplate.xaml
    /// </summary>
    public partial class DialogSelectorTemplate : ResourceDictionary
    {
        /// <summary>
        /// InitializeComponent runs here so the resources defined in XAML exist as soon as the
        /// dictionary is constructed.
        /// </summary>
        public DialogSelectorTemplate()
        {
            InitializeComponent();
        }
    }
}
