/*
 * User control whose constructor only builds the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace TorroNix.Preview.Views
{
   /// <summary>
   /// Interaktionslogik für FolderPreview.xaml
   /// </summary>
   internal partial class FolderPreview : UserControl
   {
      public FolderPreview()
      {
         InitializeComponent();
      }
   }
}
