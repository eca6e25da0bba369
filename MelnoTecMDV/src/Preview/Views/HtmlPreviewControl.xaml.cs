/*
 * User control that loads its XAML layout and forwards HTML panel image and stylesheet load
 * requests to shared HtmlHelper routines.
 */
using System.Windows.Controls;
using TheArtOfDev.HtmlRenderer.WPF;
using MelnoTec.Common;
using MelnoTec.DMS.App;
using System.Security.Cryptography;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TorroNix.Preview.Views
{
    /// <summary>
    /// Interaktionslogik für HtmlPreviewControl.xaml
    /// </summary>
    public partial class HtmlPreviewControl : UserControl
    {

        public HtmlPreviewControl()
        {
            InitializeComponent();
        }

        private void HtmlPanel_ImageLoad(object sender, RoutedEvenArgs<HtmlImageLoadEventArgs> e)
        {
            HtmlHelper.HtmlImageLoad(sender, e);
        }

        /// <summary>
        /// Only the event's Data payload is passed on, whereas the image handler passes the whole
        /// event arguments.
        /// </summary>
        private void HtmlPanel_StylesheetLoad(object sender, RoutedEvenArgs<HtmlStylesheetLoadEventArgs> e)
        {
            HtmlHelper.HtmlStylesheetLoad(sender, e.Data);
        }
    }
}
