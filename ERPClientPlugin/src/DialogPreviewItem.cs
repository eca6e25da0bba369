/*
 * Builds tree nodes for the preview part of a dialog: one node reports whether a field's view
 * holds any binary columns, and a script-bearing node is built either for a dialog field or for a
 * single view column. Both node types take their labels and icons from the wrapped field or
 * column. When those are blank they fall back to UndefinedName and DefaultIcon. Each constructor
 * calls SetIcon only after the wrapped object is in place, because the icon is computed from it.
 */
using System;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogPreviewFieldItem : ERPTreeItem
    {
        #region Properties

        /// <summary>
        /// True only when the field references no other interface and its view has at least one
        /// DB_BINARY or DB_TRANSACTION_BINARY column. The trailing == true turns a missing view or
        /// column list (null) into false.
        /// </summary>
        public bool HasPreviews { get { return !Field.Field.ReferencedInterfaceId.HasValue && Field.View?.Columns?.Any(p => p.TableColumn?.Type == ERPDataType.DB_BINARY || p.TableColumn?.Type == ERPDataType.DB_TRANSACTION_BINARY) == true; } }
        public MelnoTec.ERP.Connection.MgmtDialogField Field { get; }


        #endregion Properties

        #region Overrides

        public override string DisplayName { get { return string.IsNullOrWhiteSpace(Field?.DisplayName) ? UndefinedName : Field.DisplayName; } }

        public override string InternalName { get { return Field?.Name ?? string.Empty; } }


        public override int Parent { get { return 0; } }

        public override int ID { get { return 0; } }

        #endregion Overrides

        #region Constructor

        public DialogPreviewFieldItem(MgmtDialogField field, MgmtCache ec) : base(ec)
        {
            Field = field;
            SetIcon();
        }

        #endregion Constructor

        #region Methods

        protected override void SetIcon()
        {
            // The null-conditional chain yields null when Field or its inner Field is missing, and
            // that case then falls back to DefaultIcon.
            string icon = Field?.Field?.Type.GetIconName();
            if (string.IsNullOrWhiteSpace(icon))
                icon = DefaultIcon;
            IconName = icon + IconExtension;
        }

        #endregion Methods
    }

    internal class DialogPreviewItem : ScriptContainerTreeItem
    {
        #region Properties

        public MelnoTec.ERP.Connection.MgmtViewColumn Column { get; }

        #endregion Properties

        #region Overrides
        public override string DisplayName
        {
            get
            {
                // The field's display name takes priority. When it is blank the column's name is
                // used, and when both are blank the result is UndefinedName.
                if (!string.IsNullOrWhiteSpace(Field?.DisplayName))
                    return Field.DisplayName;

                if (!string.IsNullOrWhiteSpace(Column?.DisplayName))
                    return Column.DisplayName;

                return UndefinedName;
            }
        }
        public override string InternalName
        {
            get
            {
                // Unlike DisplayName, a non-null Field wins even when its Name is null. That case
                // returns an empty string and never tries the column's FieldName.
                if (Field != null)
                    return Field.Name ?? string.Empty;

                if (Column != null)
                    return Column.FieldName ?? string.Empty;

                return string.Empty;
            }
        }

        public override int Parent { get { return 0; } }
        public override int ID { get { return 0; } }

        public override Type GetScriptType(MgmtDialogField field)
        {
            if (field != null)
            {
                // Only the two binary field types map to a script type; any other type, or a
                // missing field or inner field, yields null.
                if (field.Field is object && field.Field.Type is object)
                {
                    switch (field.Field.Type)
                    {
                        case ERPDataType.DB_BINARY:
                        case ERPDataType.DB_TRANSACTION_BINARY:
                            return typeof(JSPreviewWrapper);
                        default:
                            break;
                    }
                }
            }
            return null;
        }

        #endregion Overrides

        #region Constructor

        /// <summary>
        /// Root element wiring up toplevel Script
        /// </summary>
        public DialogPreviewItem(MgmtDialogField field, MgmtCache ec) : base(field, ec)
        {
            Column = null;
            SetIcon();
        }
        /// <summary>
        /// Element wiring up view columns inside Composite Fields
        /// </summary>
        public DialogPreviewItem(MgmtViewColumn column, MgmtCache ec) : base(typeof(JSPreviewWrapper), ec)
        {
            // The column node passes JSPreviewWrapper straight to the base as its script type
            // instead of deriving it through GetScriptType.
            Column = column;
            SetIcon();
        }

        #endregion Constructor

        #region Methods

        protected override void SetIcon()
        {
            string icon = string.Empty;
            if (Field is object)
                icon = Field.Field?.Type.GetIconName();

            // Checked after Field, so when both a field and a column are present, the column's
            // type decides the icon.
            if (Column is object)
                icon = Column.TableColumn?.Type.GetIconName();

            if (string.IsNullOrWhiteSpace(icon))
                icon = DefaultIcon;
            IconName = icon + IconExtension;
        }

        #endregion Methods
    }
}
