using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.SharedTypes.Layout;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Util;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    internal static class DialogLayoutManagement
    {
        public static void InitFieldActionsAndTranslate(
            this DialogLayout dialog,
            EntityEditModel model,
            IEnumerable<IEntityPropertyFieldInfo> fieldList)
        {
            // The visitor may return a new root element, so the result replaces the content
            // instead of being discarded.
            dialog.Content = new InitFieldActionsAndTranslateVisitor(model, fieldList).Process(dialog.Content);
        }

        public static void AssignStableElementNames(this DialogLayout dialog)
        {
            dialog.Content = new AssignStableElementNamesVisitor().Process(dialog.Content);
        }

        /// <summary>
        /// Fields are returned in layout order; fields not placed in the layout are dropped, and a
        /// field placed twice appears twice.
        /// </summary>
        public static IEnumerable<EntityPropertyModelBase> GetSortedFields(
            this DialogLayout dialg,
            IEnumerable<EntityPropertyModelBase> fieldList)
        {
            var visitor = new GetSortedFieldsVisitor(fieldList);

            visitor.Process(dialg.Content);
            return visitor.Fields;
        }

        public static IEnumerable<string> GetSortedFields(
            this DialogLayout dialg,
            IEnumerable<string> fieldNames)
        {
            var visitor = new GetSortedFieldsVisitor(fieldNames);

            visitor.Process(dialg.Content);
            return visitor.FieldNames;
        }

        /// <summary>
        /// Creates a DialogLayout for a field list where no layout config could be determined.
        /// Dynamically constructs a layout with all fields in a single-column, one-per-row layout.
        /// </summary>
        /// <param name="fields">Fields to create layout for</param>
        /// <param name="hasExtRef">Whether this layout contains an external reference table field</param>
        /// <returns>A dialog layout containing the given fields formatted vertically</returns>
        public static DialogLayout CreateFallbackLayout(IEnumerable<string> fields, bool hasExtRef)
        {
            var dialog = new DialogLayout();
            var table = new LayoutTable();
            // Rows are 1-based; three fields land in rows 1, 2 and 3.
            int curRow = 1;

            // Simply add all fields, in supplied order
            table.Content.AddRange(fields.Select(name =>
            {
                return new LayoutTableCell
                {
                    Row = curRow++, // Position
                    Content = new LayoutField { FieldName = name }
                };
            }));

            dialog.Content = table;
            // An external reference table needs more room than the small size gives.
            dialog.Size = hasExtRef ? DialogSize.Medium : DialogSize.Small;

            return dialog;
        }

        /// <summary>
        /// Only string dialog fields are supported; any other field type yields null, which callers
        /// must handle.
        /// </summary>
        public static EntityPropertyModelBase CreateDialogField(this DialogField field, EntityPropertyList parent)
        {
            if (field is DialogFieldString stringField)
            {
                // Determine data type
                ERPDataType dataType = ERPDataType.String;
                switch (stringField.Type)
                {
                    case StringSubType.Default:
                        dataType = ERPDataType.Text;
                        break;
                    case StringSubType.Email:
                        dataType = ERPDataType.String;
                        break;
                }

                // Find translation
                string translatedFieldname = parent != null ? parent.Model.Translate(field.DisplayName) : field.DisplayName;
                if (string.IsNullOrEmpty(translatedFieldname))
                {
                    translatedFieldname = field.FieldName;
                }

                return new PrimitiveProperty<string>(parent, field.FieldName, translatedFieldname, dataType, stringField.DefaultValue);
            }     

            return null;
        }

        /// <summary>
        /// Computes width according to layout size, current monitor width and existence of
        /// preview. Also writes into <paramref name="isFullScreen"/> if layout has
        /// predefined fullscreen width (to remove bottom panel and to overwrite
        /// remembered size).
        /// </summary>
        /// <param name="size">Current layout size</param>
        /// <param name="handle">Window handle, used to compute monitor width</param>
        /// <param name="hasPreview">Whether preview is shown</param>
        /// <param name="isFullScreen">Returns true if layout size is full screen</param>
        /// <returns>Floating width of layout</returns>
        public static double ComputeLayoutWidth(DialogSize size, IntPtr handle, bool hasPreview, out bool isFullScreen)
        {
            // Used when no screen can be found for the handle.
            double width = 500;

            // Check if we are dealing with full screen layouts
            isFullScreen = (size == DialogSize.FullScreenWide);

            Rectangle? workingArea = Screen.FromHandle(handle)?.WorkingArea;
            if (workingArea.HasValue)
            {
                // Adjust size to current screen width
                var screen = workingArea.Value;
                if (size == DialogSize.Small)
                {
                    width = screen.Width * 0.25;
                    width = Math.Max(width, 300);
                    width = Math.Min(width, 600);
                }
                else if (size == DialogSize.Medium)
                {

                    width = screen.Width * 0.5;
                    width = Math.Max(width, 650);
                    width = Math.Min(width, 1000);
                    if (hasPreview)
                    {
                        width *= 0.8;
                    }
                }
                else if (size == DialogSize.Large || size == DialogSize.FullScreenWide)
                {
                    width = screen.Width * 0.75;
                    width = Math.Max(width, 1000);
                    width = Math.Min(width, 1800);
                    if (hasPreview)
                    {
                        width *= 0.8;
                    }
                }

            }
            return width;
        }
    }
}
