/*
 * Code-behind for the themed message window; it only loads its XAML layout.
 */
using MelnoTec.Common.WPF;
using DevExpress.Xpf.Core;

namespace TorroNix.DatevExport
{
    public partial class MessageWindow : ThemedWindow
    {
        public MessageWindow()
        {
            InitializeComponent();
        }
    }
}
