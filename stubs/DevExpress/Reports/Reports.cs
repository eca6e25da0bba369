// Stand-in for DevExpress (XtraReports, XtraPrinting, report designer and printing viewers): report, band, control,
// parameter and export-option types with the members callers use; no layout engine and no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Drawing;
using System.Windows.Controls;
using DevExpress.XtraPrinting;
using DevExpress.Export;

namespace DevExpress.XtraReports
{
    public static class DataSourceManager
    {
    }
}

namespace DevExpress.XtraReports.UI
{
    public enum DataBindingMode { Bindings, Expressions, ExpressionsAdvanced }

    public class XtraReport : Component
    {
        public object DataSource { get; set; }
        public string DisplayName { get; set; }
        public void ExportToPdf(string path, PdfExportOptions options) { }
        public void ExportToPdf(Stream stream, PdfExportOptions options) { }
        public static event FilterComponentPropertiesEventHandler FilterComponentProperties;
        public DetailBand Detail { get; }
        public TopMarginBand TopMargin { get; }
        public BottomMarginBand BottomMargin { get; }
    }

    public abstract class Band : Component
    {
        public float Dpi { get; set; }
        public float HeightF { get; set; }
        public string Name { get; set; }
    }

    public class DetailBand : Band
    {
    }

    public class TopMarginBand : Band
    {
    }

    public class BottomMarginBand : Band
    {
    }

    public abstract class XRControl : Component
    {
    }

    public class XRPictureBox : XRControl
    {
    }

    public class XRPdfContent : XRControl
    {
    }

    public class FormattingRule : Component
    {
        public string Condition { get; set; }
        public string Name { get; set; }
    }

    public interface IReportStorage
    {
    }

    public class FilterComponentPropertiesEventArgs : EventArgs
    {
    }

    public delegate void FilterComponentPropertiesEventHandler(object sender, FilterComponentPropertiesEventArgs e);
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter : Component
    {
    }
}

namespace DevExpress.XtraReports.Security
{
    public class ScriptPermissionManager
    {
        public ScriptPermissionManager(ExecutionMode scriptExecutionMode) { ScriptExecutionMode = scriptExecutionMode; }
        public static ScriptPermissionManager GlobalInstance { get; set; }
        public ExecutionMode ScriptExecutionMode { get; }
    }

    public enum ExecutionMode { Deny, Unrestricted, Restricted }
}

namespace DevExpress.XtraReports.Expressions
{
    public class ExpressionBindingDescriptor
    {
    }
}

namespace DevExpress.XtraReports.Configuration
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraReports.Import
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraReports.Native.ExpressionEditor
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraReports.UserDesigner
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraPrinting
{
    public enum PdfACompatibility { None, PdfA1b, PdfA2b, PdfA3b }

    public abstract class ExportOptionsBase
    {
    }

    public class PdfExportOptions : ExportOptionsBase
    {
    }

    public class HtmlExportOptions : ExportOptionsBase
    {
    }

    public class MhtExportOptions : HtmlExportOptions
    {
    }

    public class RtfExportOptions : ExportOptionsBase
    {
    }

    public abstract class TextExportOptionsBase : ExportOptionsBase
    {
        public System.Text.Encoding Encoding { get; set; } = System.Text.Encoding.UTF8;
    }

    public class TextExportOptions : TextExportOptionsBase
    {
    }

    public class CsvExportOptions : TextExportOptionsBase
    {
    }

    public class CsvExportOptionsEx : CsvExportOptions
    {
    }

    public abstract class XlExportOptionsBase : ExportOptionsBase
    {
        public bool RawDataMode { get; set; }
        public string SheetName { get; set; } = "Sheet";
        public bool ShowGridLines { get; set; }
    }

    public class XlsExportOptions : XlExportOptionsBase
    {
    }

    public class XlsxExportOptions : XlExportOptionsBase
    {
    }

    public class XlsxExportOptionsEx : XlsxExportOptions
    {
        public event CustomizeCellEventHandler CustomizeCell;
        public DevExpress.Export.ExportType ExportType { get; set; }
    }

    public class ImageExportOptions : ExportOptionsBase
    {
        public DevExpress.Drawing.DXImageFormat Format { get; set; }
        public int Resolution { get; set; } = 96;
    }
}

namespace DevExpress.XtraPrinting.BarCode
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraPrinting.Drawing
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraPrinting.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraPrinting.Serialization
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraPrinting.Shape.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Printing
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Printing.Core
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Printing.Preview
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Printing.ServiceModel.DataContracts
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Printing
{
    public static class PrintHelper
    {
        public static void Print(object source) { }
    }
}

namespace DevExpress.Xpf.Printing.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Reports
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Reports.UserDesigner
{
    public class ReportDesignerDiagram
    {
        public void SetHasChanges(bool value) { HasChanges = value; }
        public bool HasChanges { get; set; }
    }

    public class ReportDesigner : Control
    {
    }

    public class ReportDesignerDocument : Control
    {
        public ReportDesignerDiagram Diagram { get; }
    }

    public interface IReportDesignerUI
    {
    }

    public interface IReportProvider
    {
    }

    public interface IReportSerializer
    {
    }

    public class SaveFileResult
    {
    }
}

namespace DevExpress.Xpf.Reports.UserDesigner.FieldList
{
    public class FieldListNodeBase
    {
    }
}

namespace DevExpress.Xpf.Reports.UserDesigner.Native
{
    public class TypeSpecificsToImageSourceConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
}

namespace DevExpress.Xpf.ReportDesigner
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}
