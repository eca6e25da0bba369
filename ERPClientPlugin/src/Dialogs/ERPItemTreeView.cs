/*
 * Lets handlers veto focus moves in a tree list: coercing the focused row handle raises
 * FocusedRowChanging, and a cancel keeps the current row.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
  public class ERPItemTreeView : TreeListView
  {
    static ERPItemTreeView()
    {
      // Every new focused row handle goes through coercion first.
      DataViewBase.FocusedRowHandleProperty.OverrideMetadata(typeof (ERPItemTreeView), new FrameworkPropertyMetadata(int.MinValue, null, (element, baseValue) => ((ERPItemTreeView) element).CoerceFocusedRowHandle((int) baseValue)));
    }

    public event EventHandler<CanceledEventArgs> FocusedRowChanging;

    private object CoerceFocusedRowHandle(int value)
    {
      // Same-row sets and sets before loading skip the event.
      if (this.FocusedRowHandle == value || !this.IsLoaded)
        return value;
      if (this.FocusedRowChanging != null)
      {
        CanceledEventArgs args = new CanceledEventArgs(this.FocusedRowHandle, value);
        this.FocusedRowChanging(this, args);
        if (args.Cancel)
          return this.FocusedRowHandle;
      }
      return value;
    }
  }
}
