/*
 * Code-behind for the debug window that colours the text of the message grid's Level and Message
 * cells by message level.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Debugging.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging.Views {
    public partial class DebugWindow : ConnectionAppWindow {
        internal DebugWindow(ConnectionAddon addon) : base(addon, "DebugWindow.xaml") {
            InitializeComponent();
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e) {
            // Only the foreground of these two columns is changed; Trace and unknown levels are
            // left unhandled so the grid's default colour stays.
            if (e.Column?.FieldName == nameof(DebugWindowModel.DebugMessage.Level) || 
                e.Column?.FieldName == nameof(DebugWindowModel.DebugMessage.Message)) {
                if (e.Property != TextBlock.ForegroundProperty) {
                    return;
                }
                // Rows that are not a DebugMessage keep their default appearance.
                var data = msgGrid.GetRow(e.RowHandle) as DebugWindowModel.DebugMessage;
                if (data == null) {
                    return;
                }
                switch(data.Level) {
                    case DebugMessageLevel.Trace:
                        return;
                    case DebugMessageLevel.Debug:
                        e.Result = new SolidColorBrush(Colors.Gray);
                        // Setting Handled makes the grid use Result in place of its own brush.
                        e.Handled = true;
                        return;
                    case DebugMessageLevel.Warn:
                        e.Result = new SolidColorBrush(Colors.Orange);
                        e.Handled = true;
                        return;
                    case DebugMessageLevel.Error:
                        e.Result = new SolidColorBrush(Colors.Red);
                        e.Handled = true;
                        return;
                    default:
                        return;
                }
            }
        }

        private void TableView_CustomRowAppearance(object sender, CustomRowAppearanceEventArgs e) {
        }
    }
}
