/*
 * A template selector for the expression editor's field list. It gives a CategoryNode the
 * "CategoryTemplate" from ExpressionEditorStyle when the enclosing EditorDocumentationControl's
 * DataInfo has a child whose Category equals the node's DisplayName. Every other item is handed to
 * DevExpress's FieldsPresenterTemplateSelector.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.DataAccess.Native.ExpressionEditor;
using DevExpress.Mvvm.DataAnnotations;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public class FieldlistTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The built-in selector used as the fallback.
        /// </summary>
        DataTemplateSelector m_orig = new DevExpress.Xpf.ExpressionEditor.Native.FieldsPresenterTemplateSelector();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is CategoryNode)
            {
                CategoryNode node = item as CategoryNode;
                var editor = GetParentOfType<EditorDocumentationControl>(container);
                // Comparing with true treats a missing editor or a null DataInfo as no match.
                if (editor?.DataInfo?.Children.Any(e => e.Category == node.DisplayName) == true)
                {
                    return ExpressionEditorStyle.Resources["CategoryTemplate"] as DataTemplate;
                }
            }
            return m_orig.SelectTemplate(item, container);
        }

        /// <summary>
        /// Walks the visual tree upward from the parent of depObj, recursing until a T is found; it
        /// returns null at the root.
        /// </summary>
        static T GetParentOfType<T>(DependencyObject depObj) where T : class
        {
            if (depObj == null) return default(T);
            var parent = VisualTreeHelper.GetParent(depObj);
            if (parent == null) return default(T);
            if (parent is T)
                return parent as T;
            return GetParentOfType<T>(parent);
        }
    }

}
