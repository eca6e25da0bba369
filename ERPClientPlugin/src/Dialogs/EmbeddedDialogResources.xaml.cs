/*
 * Code-behind for the resource dictionary that EmbeddedDialog's constructor assigns and takes its
 * "EmbeddedDialog" style from.
 */
using System.Windows.Controls;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
   /// <summary>
   /// Interaktionslogik für EmbeddedDialogResources.xaml
   /// </summary>
   public partial class EmbeddedDialogResources : ResourceDictionary
   {
      public EmbeddedDialogResources()
      {
         InitializeComponent();
      }
   }
}
