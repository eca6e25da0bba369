using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core.ConditionalFormatting;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Wrapps a DXGrid Format to serialize it to xaml.
    /// </summary>
    public class FormatWrapper : ConditionalWrapper
    {
        /// <summary>
        /// for xml serialization
        /// </summary>
        public FormatWrapper()
        {

        }

        /// <summary>
        /// Gets or sets a background brush used to shade the cell.
        /// </summary>
        public XamlConditionalValue<Brush> Background { get; set; }
        /// <summary>
        /// Gets or sets a FontFamily of text used in the cell.
        /// </summary>
        public XamlConditionalValue<FontFamily> FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the font size of the cell's text.
        /// </summary>
        public ConditionalValue<double> FontSize { get; set; }

        /// <summary>
        /// Gets or sets a desired degree to which the font is stretched.
        /// </summary>
        public ConditionalValue<FontStretch> FontStretch { get; set; }

        /// <summary>
        /// Gets or sets a desired style of the text's font.
        /// </summary>
        public ConditionalValue<FontStyle> FontStyle { get; set; }

        /// <summary>
        /// Gets or sets the desired weight of the font used within the cell.
        /// </summary>
        public ConditionalValue<FontWeight> FontWeight { get; set; }

        /// <summary>
        /// Gets or sets a brush used to render the cell's text.
        /// </summary>
        public XamlConditionalValue<Brush> Foreground { get; set; }

        /// <summary>
        /// Gets or sets an image source used to add an icon to a cell.
        /// </summary>
        public ConditionalValue<ImageSource, ImageConverter> Icon { get; set; }

        /// <summary>
        /// Gets or sets an image name used to add an icon to a cell.
        /// </summary>
        public ConditionalValue<ImageSource, ImageNameConverter> IconName { get; set; }

        /// <summary>
        /// Specifies the vertical alignment of the cell's data item icon.
        /// </summary>
        public ConditionalValue<VerticalAlignment> IconVerticalAlignment { get; set; }

        /// <summary>
        /// Gets or sets a TextDecorationCollection, used to draw text decorations within the cell.
        /// </summary>
        public ConditionalValue<TextDecorationWrapper[]> TextDecorations { get; set; }


        /// <summary>
        /// Converts an Format to wrapper
        /// </summary>
        /// <param name="fmt">The Format to wrap</param>
        /// <returns>The wrapped object, or null if the format is null.</returns>
        public static FormatWrapper FromDXType(DevExpress.Xpf.Core.ConditionalFormatting.Format fmt)
        {
            // Each property is copied through its own conditional wrapper, so the serialized form
            // carries only what was set on the source Format.
            if (fmt == null) return null;
            var result = new FormatWrapper();
            result.Background.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.BackgroundProperty);
            result.FontFamily.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontFamilyProperty);
            result.FontSize.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontSizeProperty);
            result.FontStretch.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontStretchProperty);
            result.FontStyle.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontStyleProperty);
            result.FontWeight.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontWeightProperty);
            result.Foreground.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.ForegroundProperty);
            // IconName and Icon read the same Icon property through different converters. One
            // keeps a name and the other keeps the image itself, so both forms are stored.
            result.IconName.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.IconProperty);
            result.Icon.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.IconProperty);
            result.IconVerticalAlignment.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.IconVerticalAlignmentProperty);
            // The decoration collection is flattened into an array of wrappers. Any other value is
            // stored as null, and an empty array is passed as the fallback value.
            result.TextDecorations.AssignFrom(fmt, DevExpress.Xpf.Core.ConditionalFormatting.Format.TextDecorationsProperty, a =>
            {
                var tdc = a as TextDecorationCollection;
                if (!(a is TextDecorationCollection)) return null;
                // ReSharper disable once PossibleNullReferenceException
                return tdc.Select(d => TextDecorationWrapper.FromDXType(d))?.ToArray();
            }, new TextDecorationWrapper[0]);
            return result;
        }

        /// <summary>
        /// Converts an wrapped format to a Format object.
        /// </summary>
        /// <returns>The unwrapped object.</returns>
        public DevExpress.Xpf.Core.ConditionalFormatting.Format ToDXType()
        {
            var result = new DevExpress.Xpf.Core.ConditionalFormatting.Format();
            this.Background.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.BackgroundProperty);
            this.FontFamily.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontFamilyProperty);
            this.FontSize.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontSizeProperty);
            this.FontStretch.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontStretchProperty);
            this.FontStyle.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontStyleProperty);
            this.FontWeight.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.FontWeightProperty);
            this.Foreground.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.ForegroundProperty);
            IconName.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.IconProperty);
            // The name form is restored first. The stored image is used only when the name gave no
            // icon, so a resolvable name takes precedence.
            if (result.Icon == null) Icon.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.IconProperty);
            this.IconVerticalAlignment.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.IconVerticalAlignmentProperty);
            // The wrapped decorations are rebuilt into a new TextDecorationCollection, keeping
            // their stored order.
            this.TextDecorations.AssignTo(result, DevExpress.Xpf.Core.ConditionalFormatting.Format.TextDecorationsProperty, a => new TextDecorationCollection(a.Select(d => d.ToDXType()).ToArray()));
            return result;
        }
    }
}
