using System.Windows.Controls;
using System.Windows.Media;

namespace TorroNix.Preview.Views
{
    /// <summary>
    /// Interaktionslogik für PreviewControl.xaml
    /// </summary>
    public partial class PreviewControl : UserControl
    {
        public PreviewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a new font family from the configured HTML font on every read.
        /// </summary>
        public FontFamily TextFont => new FontFamily(TorroNix.Helper.HtmlFont);

        public double TextFontSize 
        { 
            get 
            {
                // 1pt = 1*4/3 px 
                return (TorroNix.Helper.HtmlFontSize + 1) * 4.0 / 3.0; // zuzüglich 1pt, tz. wird für Outlook in der Grid verwendet
            }
        }
    }
}
