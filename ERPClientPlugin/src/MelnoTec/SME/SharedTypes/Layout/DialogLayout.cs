using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelnoTec.SME.SharedTypes.Layout
{
    public enum DialogSize
    {
        /// <summary>
        /// Members keep their numeric order. An unset DialogSize is Small, so inserting or
        /// reordering members changes the numeric values and the default.
        /// </summary>
        Small,
        Medium,
        Large,
        FullScreenWide,
    }

    public enum LabelPosition
    {
        /// <summary>
        /// Left is the value of an unset LabelPosition, as the first member.
        /// </summary>
        Left,
        Top,
        None,
    }

    public enum HeaderLocation
    {
        /// <summary>
        /// Top, the first member, is the default of an unset HeaderLocation.
        /// </summary>
        Top,
        None,
        Bottom,
        Left,
        Right,
    }

    public enum StringSubType
    {
        Default,
        Email,
    }

    /// <summary>
    /// The layout of a record dialog: the element tree, its size, the fields shown in the preview,
    /// the scripts run on create and load, and fields that exist only in the layout.
    /// </summary>
    public class DialogLayout
    {
        public LayoutElement Content { get; set; }

        public DialogSize Size { get; set; }

        public List<LayoutPreviewField> Preview { get; set; } = new List<LayoutPreviewField>();

        public string OnCreate { get; set; }

        public string OnLoad { get; set; }

        public List<DialogField> DialogFields { get; set; } = new List<DialogField>();

        /// <summary>
        /// Throws when a table cell has no position, or when a field of the layout is not one of
        /// <paramref name="fieldNames"/> (unless <paramref name="ignoreUnknownFields"/>: a dialog
        /// only knows the fields the user may see) or is placed twice.
        /// </summary>
        public void Validate(IEnumerable<string> fieldNames, bool ignoreUnknownFields)
        {
            // A null fieldNames counts as empty. Fields declared in DialogFields are always known,
            // so fieldNames {A} with DialogFields {B} lets the layout place both A and B.
            var known = new HashSet<string>(fieldNames ?? Enumerable.Empty<string>());
            known.UnionWith(DialogFields.Select(f => f.FieldName));
            // The default string comparer is ordinal and case-sensitive, so "Name" and "name"
            // count as two fields.
            var placed = new HashSet<string>();
            new ValidateVisitor(name =>
            {
                // A missing name throws even when unknown fields are ignored.
                if (string.IsNullOrEmpty(name))
                    throw new Exception("A layout field has no field name.");
                if (!ignoreUnknownFields && !known.Contains(name))
                    throw new Exception("The layout contains the unknown field '" + name + "'.");
                // Duplicates are checked in both modes, including unknown fields.
                if (!placed.Add(name))
                    throw new Exception("The field '" + name + "' is placed twice in the layout.");
            }).Process(Content);
        }

        private class ValidateVisitor : LayoutVisitorBase
        {
            private readonly Action<string> field;

            public ValidateVisitor(Action<string> field)
            {
                this.field = field;
            }

            public override LayoutTableCell VisitTableCell(LayoutTableCell elem)
            {
                // Cells are 1-based, matching their defaults of 1. A zero or negative row, column
                // or span throws, though the message names only the row and column.
                if (elem.Row < 1 || elem.Column < 1 || elem.RowSpan < 1 || elem.ColumnSpan < 1)
                    throw new Exception("A table cell has an invalid position (row " + elem.Row + ", column " + elem.Column + ").");
                return base.VisitTableCell(elem);
            }

            public override LayoutElement VisitField(LayoutField elem)
            {
                // Only LayoutField names reach this check; a label's FieldName is not reported.
                field(elem.FieldName);
                return base.VisitField(elem);
            }
        }
    }

    /// <summary>
    /// A field shown in the dialog's preview area, with its caption.
    /// </summary>
    public class LayoutPreviewField
    {
        public string FieldName { get; set; }

        public string Name { get; set; }
    }

    public class LayoutMargin
    {
        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    /// <summary>
    /// An element of a dialog layout. LayoutElementName identifies it to the dialog's scripts.
    /// </summary>
    public abstract class LayoutElement
    {
        public string LayoutElementName { get; set; }

        [LayoutTreeField]
        public LayoutMargin Margin { get; set; }
    }

    [DisplayName("Table"), LayoutType("table"), LayoutDisplay("Table")]
    public class LayoutTable : LayoutElement
    {
        [LayoutTreeField(DisplayByDefault = true), LayoutChild(typeof(LayoutTableCell))]
        public List<LayoutTableCell> Content { get; set; } = new List<LayoutTableCell>();

        [LayoutTreeField]
        public double ColumnSpacing { get; set; }

        [LayoutTreeField]
        public double RowSpacing { get; set; }
    }

    /// <summary>
    /// A cell is not a LayoutElement. It has no name or margin of its own and appears only in a
    /// table's Content.
    /// </summary>
    [DisplayName("Cell"), LayoutType("cell")]
    public class LayoutTableCell
    {
        [LayoutTreeField(DisplayByDefault = true)]
        public int Row { get; set; } = 1;

        [LayoutTreeField(DisplayByDefault = true)]
        public int Column { get; set; } = 1;

        [LayoutTreeField]
        public int RowSpan { get; set; } = 1;

        [LayoutTreeField]
        public int ColumnSpan { get; set; } = 1;

        /// <summary>
        /// The LayoutChild attributes list the element types a cell may hold.
        /// </summary>
        [LayoutTreeField(DisplayByDefault = true)]
        [LayoutChild(typeof(LayoutField)), LayoutChild(typeof(LayoutLabel)), LayoutChild(typeof(LayoutButton)), LayoutChild(typeof(LayoutSpacer)), LayoutChild(typeof(LayoutTable)), LayoutChild(typeof(LayoutTabControl))]
        public LayoutElement Content { get; set; }
    }

    [DisplayName("Field"), LayoutType("field"), LayoutDisplay("Feld_blau")]
    public class LayoutField : LayoutElement
    {
        [LayoutTreeField(DisplayByDefault = true)]
        public string FieldName { get; set; }

        [LayoutTreeField]
        public double Height { get; set; }

        [LayoutTreeField]
        public LabelPosition LabelPosition { get; set; }

        [LayoutTreeField]
        public string OnChange { get; set; }
    }

    [DisplayName("Label"), LayoutType("label"), LayoutDisplay("Label")]
    public class LayoutLabel : LayoutElement
    {
        [LayoutTreeField(DisplayByDefault = true)]
        public string Text { get; set; }

        [LayoutTreeField]
        public string FieldName { get; set; }
    }

    [DisplayName("Button"), LayoutType("button"), LayoutDisplay("Button")]
    public class LayoutButton : LayoutElement
    {
        [LayoutTreeField(DisplayByDefault = true)]
        public string Text { get; set; }

        [LayoutTreeField(DisplayByDefault = true)]
        public string OnClick { get; set; }
    }

    [DisplayName("Spacer"), LayoutType("spacer"), LayoutDisplay("Spacer")]
    public class LayoutSpacer : LayoutElement
    {
        [LayoutTreeField(DisplayByDefault = true)]
        public double Width { get; set; }

        [LayoutTreeField(DisplayByDefault = true)]
        public double Height { get; set; }
    }

    [DisplayName("Tabs"), LayoutType("tabcontrol"), LayoutDisplay("Tabs")]
    public class LayoutTabControl : LayoutElement
    {
        [LayoutTreeField(DisplayByDefault = true), LayoutChild(typeof(LayoutTab))]
        public List<LayoutTab> Tabs { get; set; } = new List<LayoutTab>();

        [LayoutTreeField]
        public double Height { get; set; }

        [LayoutTreeField]
        public HeaderLocation HeaderLocation { get; set; }
    }

    /// <summary>
    /// A tab is not a LayoutElement either, so it declares its own LayoutElementName and has no
    /// margin.
    /// </summary>
    [DisplayName("Tab"), LayoutType("tab")]
    public class LayoutTab
    {
        public string LayoutElementName { get; set; }

        [LayoutTreeField]
        public string Name { get; set; }

        [LayoutTreeField(DisplayByDefault = true)]
        public string Header { get; set; }

        /// <summary>
        /// A tab lists fewer child types than a cell: no label, button or spacer.
        /// </summary>
        [LayoutTreeField(DisplayByDefault = true)]
        [LayoutChild(typeof(LayoutTable)), LayoutChild(typeof(LayoutTabControl)), LayoutChild(typeof(LayoutField))]
        public LayoutElement Content { get; set; }
    }

    /// <summary>
    /// A field that exists only in the layout (not in the table), e.g. an input for a script.
    /// </summary>
    public abstract class DialogField
    {
        public string FieldName { get; set; }

        public string DisplayName { get; set; }
    }

    [LayoutType("string")]
    public class DialogFieldString : DialogField
    {
        public StringSubType Type { get; set; }

        public string DefaultValue { get; set; }
    }
}
