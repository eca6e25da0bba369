using System.Windows;
using System.ComponentModel;
using MelnoTec.DMS.ClientPlugin.API;
using System.Windows.Controls;
using MelnoTec.SME.GUI.Views;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PivotGrid;
using Newtonsoft.Json;
using MelnoTec.Common.Expression;
using System.Timers;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraPrinting;
using System.Windows.Forms.VisualStyles;
using System.Windows.Media;
using Rectangle = System.Drawing.Rectangle;

namespace TorroNix.FileView.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : AppWindow, IFavoriteAppWindow, IConnectionAppWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The base title and both ids below share one string. Changing one alone makes the ids
        /// disagree with the window's title.
        /// </summary>
        /// <summary>Keys of the file dialogs' size and tree split in their UI state.</summary>
        internal const string DialogWidthKey = "DialogWidth", DialogHeightKey = "DialogHeight", TreeContentFactorKey = "TreeContentFactor";

        public MainWindow() : base("Master Data")
        {
            InitializeComponent();
        }

        public string AddonId
        {
            get { return "Master Data"; }
        }

        public string RestoreId
        {
            get { return "Master Data"; }
        }

        /// <summary>
        /// Always null, so restoring this window carries no extra state beyond RestoreId.
        /// </summary>
        public string RestoreParameters
        {
            get { return null; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
