using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid.DragDrop;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt
{
  /// <summary>
  /// Interaction logic for MgmtEditScanProfileDlg.xaml
  /// </summary>
  partial class MgmtEditScanProfileDlg : Window
  {
    public MgmtEditScanProfileDlg()
    {
      InitializeComponent();
    }

    private void Window_Loaded(Object sender, RoutedEventArgs e)
    {
      // Der Fokus ist unter *manchen* Umständen (ich blicke bisher noch nicht so genau welche)
      // nicht wirklich im TextBox-Control sobald wir hier sind. Eingaben werden nicht registriert.
      // Deshalb manuell auf das Textbox-Control den Fokus setzen.
      Keyboard.Focus(nameEdit);

      // spaltenanzahl aendert sich - werkt nicht in design
      SizeToContent = SizeToContent.Manual;
    }

    /// <summary>
    /// Suppresses the drag hint tooltip.
    /// </summary>
    private void gridControl_DragOver(object sender, GridDragOverEventArgs e)
    {
      e.ShowDragInfo = false;
    }

    /// <summary>
    /// Only MgmtScanConfig rows that are not read-only can be dragged; any other row type is
    /// blocked.
    /// </summary>
    private void gridControl_StartDrag(object sender, GridStartDragEventArgs e)
    {
      MgmtScanConfig cf = e.Row as MgmtScanConfig;
      if (cf == null)
      {
        e.CanDrag = false;
        return;
      }

      e.CanDrag = !cf.IsReadOnly; 

    }
  }
}
