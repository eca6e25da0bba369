/*
 * Turns a grid mouse event into the row object under the pointer, so an event-to-command binding
 * can pass the clicked item as the command parameter. Only a left-button press that lands on a
 * data row or the data area yields a row; every other event yields null. As a markup extension it
 * returns itself, so XAML can create it inline.
 */
using MelnoTec.Common;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using System;
using System.Windows.Input;
using System.Windows.Markup;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class CustomEventArgsToDataRowConverter : MarkupExtension, IEventArgsConverter
    {
        public CustomEventArgsToDataRowConverter()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object sender, object args)
        {
            if (args is MouseButtonEventArgs && sender is GridControl)
            {
                MouseButtonEventArgs eventArgs = (MouseButtonEventArgs)args;
                if (eventArgs.ChangedButton == MouseButton.Left)
                {
                    GridControl gridControl = sender as GridControl;
                    TableView tableView = gridControl.View;
                    if (tableView != null)
                    {
                        // CalcHitInfo maps the clicked visual element to a hit-test kind and a row
                        // handle. GetRow then turns that handle into the bound item.
                        TableViewHitInfo info = tableView.CalcHitInfo(eventArgs.OriginalSource as System.Windows.DependencyObject);
                        if (info.HitTest == TableViewHitTest.DataArea || info.HitTest == TableViewHitTest.Row)
                            return gridControl.GetRow(info.RowHandle); //Return your business object instead of RowHandle
                    }
                }
            }
            return null; //NoOperation
        }

    }

}
