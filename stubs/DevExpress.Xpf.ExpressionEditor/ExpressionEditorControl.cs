// Stand-in for DevExpress (DevExpress.Xpf.ExpressionEditor): the expression editor control as a plain WPF
// control; nothing of its own is rendered.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.ExpressionEditor
{
    public class ExpressionEditorControl : Control
    {
        public DevExpress.Data.Controls.ExpressionEditor.ExpressionEditorContext Context { get; set; } = new DevExpress.Data.Controls.ExpressionEditor.ExpressionEditorContext();
    }
}
