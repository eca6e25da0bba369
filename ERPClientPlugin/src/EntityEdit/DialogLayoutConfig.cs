using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.SME.SharedTypes.Layout;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    /// <summary>
    /// Describes a configuration for converting a dialog layout to a visible object.
    /// </summary>
    internal class DialogLayoutConfig
    {
        /// <summary>
        /// Creates a new instance of<see cref="DialogLayoutConfig"/>, and triggers layout element name refresh.
        /// </summary>
        /// <param name="layout">The layout to generate the control for.</param>
        /// <param name="fields">An enumerable of fields handled by the operation view model.</param>
        /// <param name="multiEdit">Whether the layout shall be geared towards single or multi edit.</param>
        public DialogLayoutConfig(DialogLayout layout, IEnumerable<IEntityPropertyFieldInfo> fields, bool multiEdit, bool isPreview = false)
        {
            MultiEdit = multiEdit;
            IsPreview = isPreview;
            // The layout is serialized once and the string kept, so compatibility checks compare
            // text rather than walking two object trees.
            _cachedLayout = LayoutParsing.GetStringFromDialog(layout);
            // Parsing the string back gives this config its own copy, so assigning element names
            // below never alters the caller's layout.
            Layout = LayoutParsing.GetDialogFromString(_cachedLayout);
            DialogLayoutManagement.AssignStableElementNames(Layout);
            // Duplicate field names make ToDictionary throw, so each field name must be unique.
            Fields = fields.ToDictionary(a => a.FieldName, a => new DialogLayoutFieldInfo(a));
        }

        /// <summary>
        /// Whether the layout shall be geared towards single or multi edit.
        /// </summary>
        public bool MultiEdit { get; }

        /// <summary>
        /// Whether the created control is a preview for a layout editor. If this is false, it is a layout for an actual dialog.
        /// </summary>
        public bool IsPreview { get; }

        /// <summary>
        /// The fields handled by the operation view model.
        /// </summary>
        public Dictionary<string, DialogLayoutFieldInfo> Fields { get; }

        /// <summary>
        /// The layout that the control is being based on.
        /// </summary>
        public DialogLayout Layout { get; }

        /// <summary>
        /// Returns if two configurations can be converted to similar controls, that can be exchanged with each other.
        /// </summary>
        /// <param name="confA">The first config.</param>
        /// <param name="confB">The second config.</param>
        /// <returns>True if compatible, false otherwise.</returns>
        public static bool IsCompatible(DialogLayoutConfig confA, DialogLayoutConfig confB)
        {
            if (confA == null || confB == null)
            {
                return false;
            }

            // A multi edit control can serve a single edit config, but a single edit control
            // cannot serve a multi edit one; the check is therefore one-sided.
            if (confB.MultiEdit && !confA.MultiEdit)
            {
                return false;
            }

            if (confA.IsPreview != confB.IsPreview)
            {
                return false;
            }

            if (confA._cachedLayout != confB._cachedLayout)
            {
                return false;
            }

            // Equal counts plus every key of A being found in B means both dictionaries hold the
            // same key set.
            if (confA.Fields.Count != confB.Fields.Count)
            {
                return false;
            }
            
            foreach (var kvp in confA.Fields)
            {
                if (!confB.Fields.TryGetValue(kvp.Key, out var other))
                {
                    return false;
                }

                if (!kvp.Value.Equals(other))
                {
                    return false;
                }
            }

            return true;
        }

        /* IMPLEMENTATION *******************************************************/

        /// <summary>
        /// A cached layout string used for comparison purposes.
        /// </summary>
        private string _cachedLayout;
    }
}
