/*
 * A DevExpress expression editor container that adds the Addon's custom filter functions to the
 * editor once its content is created. Addon is a dependency property that must be set before
 * content initialization; without it no functions are added.
 */
using System.Windows;
using DevExpress.Xpf.ExpressionEditor;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views { internal class
GridFilterEditorContainer : DevExpress.Xpf.Editors.ExpressionEditor.ExpressionEditorContainer
{
    public GridFilterEditorContainer() : base()
    {

    }

    public static readonly DependencyProperty AddonProperty= DependencyProperty.Register(nameof(Addon), typeof(ConnectionAddon), typeof(GridFilterEditorContainer),
        new FrameworkPropertyMetadata(null));
    public ConnectionAddon Addon
    {
        get { return (ConnectionAddon)GetValue(AddonProperty); }
        set { SetValue(AddonProperty, value); }
    }


    protected override void InitializeContent()
    {
        base.InitializeContent();
        // Functions are added only when the content is an ExpressionEditorControl; any other
        // content stays as the base created it.
        if(this.Content is ExpressionEditorControl expressionEditor)
        {
            if (Addon != null)
            {
                foreach(var customFunction in Addon.CustomFilterFunctions)
                {
                    // Only each entry's Value goes into the FunctionInfo that joins the editor
                    // context's function list.
                    expressionEditor.Context.Functions.Add(new DevExpress.Data.Controls.ExpressionEditor.FunctionInfo(customFunction.Value));
                }
            }
        }
    }
}
}
