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
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraReports.UI
{
    public enum PromptBoolean { Prompt, True, False }

    public enum DataBindingMode { Bindings, Expressions, ExpressionsAdvanced }
}

namespace DevExpress.XtraReports.Parameters
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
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
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraReports.Configuration
{
    public class Settings
    {
        public static Settings Default { get; } = new Settings();
        public UserDesignerOptions UserDesignerOptions { get; } = new UserDesignerOptions();
    }

    public class UserDesignerOptions
    {
        public DevExpress.XtraReports.UI.DataBindingMode DataBindingMode { get; set; }
        public DevExpress.XtraReports.UI.PromptBoolean ConvertBindingsToExpressions { get; set; }
    }
}

namespace DevExpress.XtraReports.Import
{
    public class BindingsConverter
    {
        public BindingsConverter(DevExpress.XtraReports.UI.XtraReport report) { Report = report; }
        public DevExpress.XtraReports.UI.XtraReport Report { get; }
        // The stand-in's report controls hold no data bindings (their texts carry the field references), so there is nothing to convert.
        public bool CanConvert() => false;
        public void Convert() { }
    }
}

namespace DevExpress.XtraReports.Localization
{
    public static class ReportLocalizer
    {
        public static string GetString(ReportStringId id) => id.ToString();
    }

    public enum ReportStringId { SaveDialog_Title, UD_Title }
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
        public PdfACompatibility PdfACompatibility { get; set; }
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
        public bool SkipEmptyRows { get; set; } = true;
    }

    public class CsvExportOptionsEx : CsvExportOptions
    {
        public event DevExpress.Export.CustomizeCellEventHandler CustomizeCell;
        internal void RaiseCustomizeCell(DevExpress.Export.CustomizeCellEventArgs e) => CustomizeCell?.Invoke(e);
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
        public DevExpress.XtraReports.UI.IReportStorage ReportStorage { get; set; }
        public ReportDesignerDocument OpenDocument(string reportID) => new ReportDesignerDocument();
        public ReportDesignerDocument OpenDocument(DevExpress.XtraReports.UI.XtraReport report) => new ReportDesignerDocument();
        public void NewDocument(DevExpress.XtraReports.UI.XtraReport report) { }
    }

    public class ReportDesignerDocument : Control
    {
        public ReportDesignerDiagram Diagram { get; }
    }

    public interface IReportDesignerUI
    {
        void DoWithOpenFileDialogService(Action<DevExpress.Mvvm.IOpenFileDialogService> action);
        void DoWithSaveFileDialogService(Action<DevExpress.Mvvm.ISaveFileDialogService> action);
        void DoWithMessageBoxService(Action<DevExpress.Mvvm.IMessageBoxService> action);
    }

    public interface IReportProvider
    {
        DevExpress.XtraReports.UI.XtraReport GetReport();
    }

    public interface IReportSerializer
    {
    }

    public class SaveFileResult
    {
        public bool Cancelled { get; set; }
        public string ExistingFileId { get; set; }
        public string ExistingFileLink { get; set; }
        public string Filename { get; set; }
        public string ParentDirectoryId { get; set; }
    }
}

namespace DevExpress.Xpf.Reports.UserDesigner.FieldList
{
    public class FieldListNodeBase
    {
        public object DataSource { get; set; }
        public string DataMember { get; set; }
    }
}

namespace DevExpress.Xpf.Reports.UserDesigner.Native
{
    public class TypeSpecificsToImageSourceConverter : System.Windows.Data.IValueConverter
    {
        protected virtual System.Windows.Media.ImageSource Convert(DevExpress.Xpf.Reports.UserDesigner.FieldList.FieldListNodeBase value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;
        protected virtual DevExpress.Xpf.Reports.UserDesigner.FieldList.FieldListNodeBase ConvertBack(System.Windows.Media.ImageSource value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;
        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => Convert(value as DevExpress.Xpf.Reports.UserDesigner.FieldList.FieldListNodeBase, targetType, parameter, culture);
        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => ConvertBack(value as System.Windows.Media.ImageSource, targetType, parameter, culture);
    }
}

namespace DevExpress.Xpf.ReportDesigner
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}
