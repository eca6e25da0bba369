using System.Windows.Controls;

namespace TorroNix.DatevExport.Config
{
    /// <summary>The DATEV online connection page of the configuration.</summary>
    internal partial class DatevManager : UserControl
    {
        public DatevManager()
        {
            InitializeComponent();
        }
    }
}
