// Stand-in for DevExpress (DevExpress.XtraReports.UI): the report object model - bands, controls, formatting rules,
// parameters, scripts - and its layout as XML text (SaveLayoutToXml / LoadLayoutFromXml restore one another).
// Exports write no rendered document: there is no layout engine. Free of WPF, so it loads under Mono.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UserDesigner;

namespace DevExpress.XtraReports.UI
{
    public abstract class XRControl : Component
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public float Dpi { get; set; } = 100F;

        internal virtual void WriteLayout(XElement element)
        {
            if (Name != null) element.SetAttributeValue("Name", Name);
            if (Text != null) element.SetAttributeValue("Text", Text);
            element.SetAttributeValue("Dpi", Dpi.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        internal virtual void ReadLayout(XElement element)
        {
            Name = (string)element.Attribute("Name");
            Text = (string)element.Attribute("Text");
            if (element.Attribute("Dpi") != null)
                Dpi = float.Parse((string)element.Attribute("Dpi"), System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static XRControl Create(string typeName)
        {
            // Only these six types can be read back from a layout, and any other control type
            // throws here, while DevExpress restores its full set of report controls.
            switch (typeName)
            {
                case nameof(XRLabel): return new XRLabel();
                case nameof(XRPictureBox): return new XRPictureBox();
                case nameof(XRPdfContent): return new XRPdfContent();
                case nameof(DetailBand): return new DetailBand();
                case nameof(TopMarginBand): return new TopMarginBand();
                case nameof(BottomMarginBand): return new BottomMarginBand();
                default: throw new InvalidDataException("Unknown report control type '" + typeName + "'");
            }
        }
    }

    public class XRControlCollection : Collection<XRControl>
    {
        public void AddRange(XRControl[] controls)
        {
            foreach (var control in controls)
                Add(control);
        }
    }

    public class XRLabel : XRControl
    {
    }

    public class XRPictureBox : XRControl
    {
        public string ImageUrl { get; set; }

        internal override void WriteLayout(XElement element)
        {
            base.WriteLayout(element);
            if (ImageUrl != null) element.SetAttributeValue("ImageUrl", ImageUrl);
        }

        internal override void ReadLayout(XElement element)
        {
            base.ReadLayout(element);
            ImageUrl = (string)element.Attribute("ImageUrl");
        }
    }

    public class XRPdfContent : XRControl
    {
        public string SourceUrl { get; set; }

        internal override void WriteLayout(XElement element)
        {
            base.WriteLayout(element);
            if (SourceUrl != null) element.SetAttributeValue("SourceUrl", SourceUrl);
        }

        internal override void ReadLayout(XElement element)
        {
            base.ReadLayout(element);
            SourceUrl = (string)element.Attribute("SourceUrl");
        }
    }

    public abstract class Band : XRControl
    {
        public float HeightF { get; set; }
        public XRControlCollection Controls { get; } = new XRControlCollection();
        public object DataSource { get; set; }

        internal override void WriteLayout(XElement element)
        {
            base.WriteLayout(element);
            element.SetAttributeValue("HeightF", HeightF.ToString(System.Globalization.CultureInfo.InvariantCulture));
            foreach (var control in Controls)
            {
                var child = new XElement("Control", new XAttribute("ControlType", control.GetType().Name));
                control.WriteLayout(child);
                element.Add(child);
            }
        }

        internal override void ReadLayout(XElement element)
        {
            base.ReadLayout(element);
            if (element.Attribute("HeightF") != null)
                HeightF = float.Parse((string)element.Attribute("HeightF"), System.Globalization.CultureInfo.InvariantCulture);
            Controls.Clear();
            foreach (var child in element.Elements("Control"))
            {
                var control = Create((string)child.Attribute("ControlType"));
                control.ReadLayout(child);
                Controls.Add(control);
            }
        }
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

    public class BandCollection : Collection<Band>
    {
        public void AddRange(Band[] bands)
        {
            foreach (var band in bands)
                Add(band);
        }
    }

    public class FormattingRule : Component
    {
        public string Name { get; set; }
        public string Condition { get; set; }
    }

    public class FormattingRuleSheet : Collection<FormattingRule>
    {
    }

    public class ExportOptions
    {
        public PdfExportOptions Pdf { get; } = new PdfExportOptions();
        public CsvExportOptions Csv { get; } = new CsvExportOptions();
        public RtfExportOptions Rtf { get; } = new RtfExportOptions();
        public HtmlExportOptions Html { get; } = new HtmlExportOptions();
        public MhtExportOptions Mht { get; } = new MhtExportOptions();
        public TextExportOptions Text { get; } = new TextExportOptions();
        public ImageExportOptions Image { get; } = new ImageExportOptions();
        public XlsExportOptions Xls { get; } = new XlsExportOptions();
        public XlsxExportOptions Xlsx { get; } = new XlsxExportOptions();
    }

    public interface IReportStorage
    {
        bool CanCreateNew();
        XtraReport CreateNew();
        XtraReport CreateNewSubreport();
        bool CanOpen();
        string Open(DevExpress.Xpf.Reports.UserDesigner.IReportDesignerUI designer);
        XtraReport Load(string reportID, DevExpress.Xpf.Reports.UserDesigner.IReportSerializer designerReportSerializer);
        string Save(string reportID, DevExpress.Xpf.Reports.UserDesigner.IReportProvider reportProvider, bool saveAs, string reportTitle, DevExpress.Xpf.Reports.UserDesigner.IReportDesignerUI designer);
        string GetErrorMessage(Exception exception);
    }

    public class XtraReport : Component, ISupportInitialize
    {
        public static event FilterComponentPropertiesEventHandler FilterComponentProperties;

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Version { get; set; }
        public string SourceUrl { get; set; }
        public string ScriptsSource { get; set; }
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public BandCollection Bands { get; } = new BandCollection();
        public FormattingRuleSheet FormattingRuleSheet { get; } = new FormattingRuleSheet();
        public ParameterCollection Parameters { get; } = new ParameterCollection();
        public ExportOptions ExportOptions { get; } = new ExportOptions();

        public void BeginInit() { }
        public void EndInit() { }

        public IEnumerable<T> AllControls<T>() where T : XRControl
        {
            foreach (var band in Bands)
                foreach (var control in Enumerate(band))
                    if (control is T typed)
                        yield return typed;
        }

        static IEnumerable<XRControl> Enumerate(XRControl control)
        {
            yield return control;
            if (control is Band band)
                foreach (var child in band.Controls)
                    foreach (var nested in Enumerate(child))
                        yield return nested;
        }

        public void SaveLayoutToXml(Stream stream)
        {
            var root = new XElement("XtraReportsLayout",
                new XAttribute("Version", Version ?? string.Empty));
            if (Name != null) root.SetAttributeValue("Name", Name);
            if (DisplayName != null) root.SetAttributeValue("DisplayName", DisplayName);
            if (SourceUrl != null) root.SetAttributeValue("SourceUrl", SourceUrl);
            if (DataMember != null) root.SetAttributeValue("DataMember", DataMember);
            if (!string.IsNullOrEmpty(ScriptsSource)) root.Add(new XElement("ScriptsSource", ScriptsSource));
            var bands = new XElement("Bands");
            foreach (var band in Bands)
            {
                var element = new XElement("Band", new XAttribute("ControlType", band.GetType().Name));
                band.WriteLayout(element);
                bands.Add(element);
            }
            root.Add(bands);
            root.Add(new XElement("FormattingRuleSheet", FormattingRuleSheet.Select(r =>
                new XElement("Rule", new XAttribute("Name", r.Name ?? string.Empty), new XAttribute("Condition", r.Condition ?? string.Empty)))));
            root.Add(new XElement("Parameters", Parameters.Select(p =>
            {
                var element = new XElement("Parameter", new XAttribute("Name", p.Name ?? string.Empty));
                if (p.Description != null) element.SetAttributeValue("Description", p.Description);
                if (p.Value != null)
                {
                    element.SetAttributeValue("Type", p.Value.GetType().FullName);
                    element.SetAttributeValue("Value", Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture));
                }
                return element;
            })));
            new XDocument(root).Save(stream);
        }

        public void LoadLayoutFromXml(Stream stream) => LoadLayoutFromXml(stream, true);

        public void LoadLayoutFromXml(Stream stream, bool raiseEvents)
        {
            var root = XDocument.Load(stream).Root;
            if (root == null || root.Name != "XtraReportsLayout")
                throw new InvalidDataException("The stream holds no report layout.");
            Version = (string)root.Attribute("Version");
            Name = (string)root.Attribute("Name");
            DisplayName = (string)root.Attribute("DisplayName");
            SourceUrl = (string)root.Attribute("SourceUrl");
            DataMember = (string)root.Attribute("DataMember");
            ScriptsSource = (string)root.Element("ScriptsSource") ?? string.Empty;
            Bands.Clear();
            foreach (var element in root.Element("Bands")?.Elements("Band") ?? Enumerable.Empty<XElement>())
            {
                var band = (Band)XRControl.Create((string)element.Attribute("ControlType"));
                band.ReadLayout(element);
                Bands.Add(band);
            }
            FormattingRuleSheet.Clear();
            foreach (var element in root.Element("FormattingRuleSheet")?.Elements("Rule") ?? Enumerable.Empty<XElement>())
                FormattingRuleSheet.Add(new FormattingRule { Name = (string)element.Attribute("Name"), Condition = (string)element.Attribute("Condition") });
            Parameters.Clear();
            foreach (var element in root.Element("Parameters")?.Elements("Parameter") ?? Enumerable.Empty<XElement>())
            {
                var parameter = new Parameter { Name = (string)element.Attribute("Name"), Description = (string)element.Attribute("Description") };
                var typeName = (string)element.Attribute("Type");
                var type = typeName == null ? null : Type.GetType(typeName);
                var value = (string)element.Attribute("Value");
                if (type != null && value != null)
                    parameter.Value = type == typeof(string) ? value : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Builds no pages here, unlike DevExpress, where this generates the report document before
        /// it is previewed, printed or exported.
        /// </summary>
        public void CreateDocument() { }

        // No layout engine: the exports write no rendered document.
        public void ExportToPdf(string path, PdfExportOptions options = null) { }
        public void ExportToPdf(Stream stream, PdfExportOptions options = null) { }
        public void ExportToCsv(Stream stream, CsvExportOptions options = null) { }
        public void ExportToRtf(Stream stream, RtfExportOptions options = null) { }
        public void ExportToHtml(Stream stream, HtmlExportOptions options = null) { }
        public void ExportToMht(Stream stream, MhtExportOptions options = null) { }
        public void ExportToImage(Stream stream, ImageExportOptions options = null) { }
        public void ExportToText(Stream stream, TextExportOptions options = null) { }
        public void ExportToXls(Stream stream, XlsExportOptions options = null) { }
        public void ExportToXlsx(Stream stream, XlsxExportOptions options = null) { }

        internal static void OnFilterComponentProperties(object sender, FilterComponentPropertiesEventArgs e) => FilterComponentProperties?.Invoke(sender, e);
    }
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter : Component
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
        public Type Type { get; set; } = typeof(string);
        public bool Visible { get; set; } = true;
    }

    public class ParameterCollection : Collection<Parameter>
    {
        public Parameter this[string name] => this.FirstOrDefault(p => p.Name == name);
    }
}

namespace DevExpress.XtraReports.UserDesigner
{
    public class FilterComponentPropertiesEventArgs : EventArgs
    {
        public FilterComponentPropertiesEventArgs(object component, IDictionary properties)
        {
            Component = component;
            Properties = properties;
        }

        public object Component { get; }
        public IDictionary Properties { get; }
    }

    public delegate void FilterComponentPropertiesEventHandler(object sender, FilterComponentPropertiesEventArgs e);
}

namespace DevExpress.XtraReports
{
    /// <summary>Finds and swaps the data sources of a report and its bands.</summary>
    public static class DataSourceManager
    {
        /// <summary>
        /// includeSubreports is ignored, so only the report and its own bands are searched, while
        /// DevExpress also looks into subreports when it is true.
        /// </summary>
        public static IEnumerable<object> GetDataSources(UI.XtraReport report, bool includeSubreports)
        {
            if (report == null)
                yield break;
            if (report.DataSource != null)
                yield return report.DataSource;
            foreach (var band in report.Bands)
                if (band.DataSource != null)
                    yield return band.DataSource;
        }

        /// <summary>
        /// includeSubreports is ignored here too, so subreports keep their data sources.
        /// </summary>
        public static void ReplaceDataSource(UI.XtraReport report, object oldDataSource, object newDataSource, bool includeSubreports)
        {
            if (report == null)
                return;
            if (Equals(report.DataSource, oldDataSource))
                report.DataSource = newDataSource;
            foreach (var band in report.Bands)
                if (Equals(band.DataSource, oldDataSource))
                    band.DataSource = newDataSource;
        }
    }
}

namespace DevExpress.XtraReports.Expressions
{
    public static class ExpressionBindingDescriptor
    {
        static readonly Dictionary<Type, HashSet<string>> hidden = new Dictionary<Type, HashSet<string>>();

        public static void HidePropertyDescriptions(Type type, string[] names)
        {
            lock (hidden)
            {
                if (!hidden.TryGetValue(type, out var set))
                    hidden[type] = set = new HashSet<string>();
                set.UnionWith(names);
            }
        }
    }
}
