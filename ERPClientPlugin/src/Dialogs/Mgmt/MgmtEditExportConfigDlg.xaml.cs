/*
 * Dialog for editing an export configuration. SetOwner caps the size at 90 percent of the owner's
 * measured size. After the first render, OnContentRendered lifts the caps, hides the tab header
 * when at most one tab is visible, and selects the first visible tab. The window follows the
 * StartEdit event of the model in DataContext: it moves to the field-name column and opens its
 * editor.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Grid;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt
{
  /// <summary>
  /// Interaction logic for MgmtEditExportConfigDlg.xaml
  /// </summary>
  partial class MgmtEditExportConfigDlg : Window
  {
    public MgmtEditExportConfigDlg()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Call this before the window is shown. The caps only take effect while the window still sizes
    /// to its content, because OnContentRendered removes them.
    /// </summary>
    public void SetOwner(Window owner)
    {
      Owner = owner;
      if(Owner != null)
      {
        double owidth, oheight;
        this.GetWindowSize(Owner, out owidth, out oheight);
        this.MaxHeight = owidth * 0.9;
        this.MaxWidth = oheight * 0.9;
      }
    }

    protected override void OnContentRendered(EventArgs e)
    {
      SizeToContent = SizeToContent.Manual;
      this.MaxHeight = this.MaxWidth = double.PositiveInfinity;
      tabCtrl.View.ShowHiddenTabItemsInHeaderMenu = false;
      // Counts the visible tabs and finds the lowest visible index. For tabs hidden, visible,
      // hidden, the result is iVisible 1 and iVisiblePos 1, so the header is hidden and tab 1 is
      // selected.
      int iVisible = 0;
      int iVisiblePos = tabCtrl.Items.Count;
      for(int i = 0; i < tabCtrl.Items.Count; i++)
      {
        if(tabCtrl.GetTabItem(i).Visibility == Visibility.Visible)
        {
          iVisible++;
          if(iVisiblePos > i)
            iVisiblePos = i;
        }
      }
      if(iVisible <= 1)
        tabCtrl.View.HeaderLocation = DevExpress.Xpf.Core.HeaderLocation.None;
      // If no tab is visible, iVisiblePos stays at Items.Count and the current selection is not
      // changed.
      if(iVisiblePos < tabCtrl.Items.Count)
        tabCtrl.SelectedIndex = iVisiblePos;
    }

    /// <summary>
    /// Moves the handler from the old model to the new one, so a replaced model no longer triggers
    /// edits in this window.
    /// </summary>
    private void Window_DataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
    {
      MgmtEditExportConfigModel old = e.OldValue as MgmtEditExportConfigModel;
      if(old != null)
        old.StartEdit -= StartEdit;

      MgmtEditExportConfigModel newvalue = e.NewValue as MgmtEditExportConfigModel;
      if(newvalue != null)
        newvalue.StartEdit += StartEdit;
    }

    void StartEdit(object sender, EventArgs e)
    {
      treeList.CurrentColumn = colFieldName;
      // Opening the editor is queued at Render priority so that it runs after the column change
      // has been processed.
      this.Dispatcher.BeginInvoke(() =>
      {
        treeItems.ShowEditor(true);
      }, System.Windows.Threading.DispatcherPriority.Render);
    }

  }
}
