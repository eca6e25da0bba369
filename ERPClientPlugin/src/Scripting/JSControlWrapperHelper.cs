/*
 * Rebuilds a dialog model's control map for scripts from its layout tree. The map is cleared, then
 * tables and tab controls are walked recursively. Each field, button, label and tab control is
 * registered under its layout element name. Fields are matched by name against the model's field
 * models, and the kind of model found decides the wrapper. Layout elements of any other kind are
 * skipped.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.SME.SharedTypes.Layout;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    internal static class JSControlWrapperHelper
    {
        public static void GetJSControlWrapper(this DialogLayout dialog, IDialogModel model)
        {
            // Clearing first keeps controls from an earlier layout out of the rebuilt map.
            model.Controls.Clear();
            GetJSControlWrapperRecursive(dialog.Content, model);
        }

        private static void GetJSControlWrapperRecursive(this LayoutElement l, IDialogModel model)
        {
            if (l is LayoutTable table)
            {
                foreach (var child in table.Content)
                {
                    GetJSControlWrapperRecursive(child.Content, model);
                }
            }
            else if (l is LayoutField field)
            {
                // A field with no model of a matching name, or one of an unhandled kind, gets no
                // entry.
                IEntityPropertyFieldInfo found = model.Fields.Values.FirstOrDefault(f => f.FieldName == l.LayoutElementName);
                // The reference check comes first, so a model that matches both reference and
                // property types gets the reference wrapper.
                if (found is EntityReferencePropertyModelBase refModel)
                {
                    model.Controls[l.LayoutElementName] = new JSReferrenceFieldControlWrapper(model, refModel);
                }
                else if (found is EntityPropertyModelBase propModel)
                {
                    model.Controls[l.LayoutElementName] = new JSFieldControlWrapper(model, propModel);
                }
                else if (found is IJSControlWrapper wrapper)
                {
                    // A field model that is already a control wrapper is stored as it is, not
                    // wrapped.
                    model.Controls[l.LayoutElementName] = wrapper;
                }
            }
            else if (l is LayoutButton button)
            {
                model.Controls[l.LayoutElementName] = new JSButtonControlWrapper(model);
            }
            else if (l is LayoutLabel label)
            {
                model.Controls[l.LayoutElementName] = new JSLabelControlWrapper(model);
            }
            else if (l is LayoutTabControl tabControl)
            {
                // The tab control is registered under its own name before the content of each of
                // its tabs is walked.
                model.Controls[l.LayoutElementName] = new JSTabControlWrapper(model, tabControl);
                foreach (LayoutTab tab in tabControl.Tabs)
                {
                    GetJSControlWrapperRecursive(tab.Content, model);
                }
            }
        }
    }
}
