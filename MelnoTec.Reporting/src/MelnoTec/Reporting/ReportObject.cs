/*
 * Extends a DevExpress report so its layout can be stored in, and read back from, a compact file,
 * and exported to many document formats. Load reads a header straight from the stream. It handles
 * version 1 one way and treats every other version as version 2. The rest of the stream is
 * Deflate-compressed JSON that holds the layout XML bytes and the metadata used to rebuild an
 * empty sample data source. Save writes the same pieces in the same order, and ConvertToV2
 * rewrites a version 1 layout's XML text in memory. The fixed version and a pending-change flag
 * are the state these methods share.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using DevExpress.Drawing;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraRichEdit;
using Newtonsoft.Json;
using MelnoTec.Common;
using System.Collections.Generic;
using System.Data;

namespace MelnoTec.Reporting
{
    public class ReportObject : XtraReport
    {
        /// <summary>
        /// Runs once before the type is first used, so every Load and LoadLayoutFromXml call
        /// happens after this assembly is registered with the DevExpress deserialization settings.
        /// </summary>
        static ReportObject()
        {
            DeserializationSettings.RegisterTrustedAssembly(System.Reflection.Assembly.GetExecutingAssembly());
        }

        public ReportObject()
        {
            currentVersion = null;
        }

        /// <summary>
        /// Null until Load or ConvertToV2 fixes it; while it is null, CurrentVersion infers the
        /// version from DataSource.
        /// </summary>
        int? currentVersion;

        /// <summary>
        /// Example: a new ReportObject whose DataSource is a DataSet reports 1. One with no data
        /// source, or with any other object, reports 2, so a new report saves as version 2 unless
        /// it is given a DataSet.
        /// </summary>
        public int CurrentVersion
        {
            get {
                if(currentVersion != null)
                    return currentVersion.Value;
                else if(DataSource is DataSet)
                    return 1;
                else
                    return 2;
            }
        }

        private void SetVersion(int version)
        {
            currentVersion = version;
        }

        /// <summary>
        /// Set only by ConvertToV2 and cleared at the end of each Save, so HasUnsavedChanges is
        /// true from a conversion until the next save that completes.
        /// </summary>
        bool hasSchemaChange;

        internal bool HasUnsavedChanges()
        {
            return hasSchemaChange;
        }

        private void SetSchemaChange(bool value)
        {
            hasSchemaChange = value;
        }


        /// <summary>
        /// Every failure, whether in the header, the body or the layout, ends as an exception with
        /// the same German message, with the cause as the inner exception. Passing false for
        /// loadEmptyParameters skips building the empty sample data source from the stored metadata.
        /// </summary>
        public static ReportObject Load(Stream stream, bool loadEmptyParameters = true)
        {
            ushort headerValue;
            // The header is read from the raw stream, leaving the position at the start of the
            // compressed body; a null result means no usable header was found.
            ResourceHeader info = ResourceHeaderIO.ReadHeader(stream, out headerValue);
            if(info == null)
                throw new Exception("Layout-Datei ist nicht richtig formatiert oder beschädigt.");

            ReportObject report = new ReportObject();

            // Only version 1 takes this branch; every other header version, not just 2, goes to
            // the version 2 reader below.
            if(info.Header.Version == 1)
            {
                ReportFile file;
                try {
                    // leaveOpen on the Deflate and reader layers keeps the caller's stream open
                    // after these using blocks, because the caller owns it.
                    using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress, leaveOpen: true))
                    using (StreamReader streamReader = new StreamReader(deflateStream, Encoding.UTF8, true, 4096, leaveOpen: true))
                    using (JsonTextReader reader = new JsonTextReader(streamReader))
                    {
                        file = new JsonSerializer().Deserialize<ReportFile>(reader);
                    }
                } catch(Exception ex) {
                    throw new Exception("Layout-Datei ist nicht richtig formatiert oder beschädigt.", ex);
                }

                // If the JSON body is empty, the deserializer returns null; the code then fails
                // here on file.Data and is wrapped like any layout error.
                try {

                    report.LoadLayoutFromXml(new MemoryStream(file.Data), false);
                    // The version is fixed after the layout loads, so later Save calls write
                    // version 1 whatever DataSource is replaced with below.
                    report.SetVersion(1);
                    ReportHelper.ReplaceDataSources(report);
                    if(loadEmptyParameters) {
                        // With no stored metadata, the null-conditional leaves DataSource null
                        // instead of throwing.
                        report.DataSource = file.Metadata?.CreateDataSource();
                    }

                    // Rules with an empty condition get the literal expression True, so each such
                    // rule always matches instead of carrying a blank condition.
                    foreach(FormattingRule rule in report.FormattingRuleSheet)
                    {
                        if(string.IsNullOrEmpty(rule.Condition))
                            rule.Condition = "True";
                    }
                } catch(Exception ex) {
                    throw new Exception("Layout-Datei ist nicht richtig formatiert oder beschädigt.", ex);
                }
            } else {
                // Same steps as the version 1 branch, without the formatting-rule fix-up;
                // CreateDataSource here takes an argument, passed as null.
                ReportFileV2 file;
                try {
                    using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress, leaveOpen: true))
                    using (StreamReader streamReader = new StreamReader(deflateStream, Encoding.UTF8, true, 4096, leaveOpen: true))
                    using (JsonTextReader reader = new JsonTextReader(streamReader))
                    {
                        file = new JsonSerializer().Deserialize<ReportFileV2>(reader);
                    }
                } catch(Exception ex) {
                    throw new Exception("Layout-Datei ist nicht richtig formatiert oder beschädigt.", ex);
                }

                try {

                    report.LoadLayoutFromXml(new MemoryStream(file.Data), false);
                    report.SetVersion(2);
                    ReportHelper.ReplaceDataSources(report);
                    if(loadEmptyParameters) {
                        report.DataSource = file.Metadata?.CreateDataSource(null);
                    }
                } catch(Exception ex) {
                    throw new Exception("Layout-Datei ist nicht richtig formatiert oder beschädigt.", ex);
                }
            }
            // Any script text that came with the loaded layout is logged and then dropped, so
            // every report returned by Load has an empty ScriptsSource.
            if(!string.IsNullOrWhiteSpace(report.ScriptsSource))
            {
                Logging.WriteError("ScriptsSource of report object is not empty. Something went wrong before.", new string[] { });
            }
            report.ScriptsSource = string.Empty;

            ReportHelper.ClearPictureSources(report);

            return report;
        }

        public void Save(Stream stream)
        {
            // The version decides the file layout. Version 1 writes a ReportFile with DataSet
            // metadata. Any other version writes a ReportFileV2 behind a header whose version is
            // set to 2, which matches the two branches in Load.
            if(CurrentVersion == 1)
            {
                ReportFile file;
                using (MemoryStream xmlStream = new MemoryStream())
                {
                    SaveLayoutToXml(xmlStream);
                    file = new ReportFile {
                        Data = xmlStream.ToArray()
                    };
                }
                // DataSource as DataSet yields null for any other kind of source, and that null is
                // what GetMetadata receives.
                file.Metadata = Metadata.GetMetadata(DataSource as DataSet);

                var info = new ResourceHeader();

                // The header is written uncompressed before the Deflate stream opens, because Load
                // reads it from the raw stream before it starts decompressing.
                ResourceHeaderIO.WriteHeader(stream, info);

                // Disposing the Deflate stream at the end of the using chain writes its final
                // compressed block; leaveOpen keeps the caller's stream open.
                using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Compress, leaveOpen: true))
                using (StreamWriter streamWriter = new StreamWriter(deflateStream, Encoding.UTF8, 4096, leaveOpen: true))
                using (JsonTextWriter writer = new JsonTextWriter(streamWriter) { Formatting = Newtonsoft.Json.Formatting.Indented })
                {
                    new JsonSerializer().Serialize(writer, file);
                }
            }
            else
            {
                ReportFileV2 file = new ReportFileV2();
                using (MemoryStream xmlStream = new MemoryStream())
                {
                    SaveLayoutToXml(xmlStream);
                    file.Data = xmlStream.ToArray();
                }
                file.Metadata = MetadataV2.GetMetadata(this.DataSource);

                var info = new ResourceHeader();
                info.Header.Version = 2;

                ResourceHeaderIO.WriteHeader(stream, info);

                using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Compress, leaveOpen: true))
                using (StreamWriter streamWriter = new StreamWriter(deflateStream, Encoding.UTF8, 4096, leaveOpen: true))
                using (JsonTextWriter writer = new JsonTextWriter(streamWriter) { Formatting = Newtonsoft.Json.Formatting.Indented })
                {
                    new JsonSerializer().Serialize(writer, file);
                }
            }
            // Reached only if writing did not throw, so a failed save keeps HasUnsavedChanges
            // true.
            this.SetSchemaChange(false);
        }

        /// <summary>
        /// Each renames key is a regular expression and each value is its replacement. They are
        /// applied in turn to the whole layout XML text, each one on the output of the one before.
        /// Example: the key Orders\. with the value Order. turns every Orders. anywhere in the XML
        /// into Order. before the layout is loaded back. A report already at version 2 is left
        /// untouched.
        /// </summary>
        public void ConvertToV2(Dictionary<string, string> renames)
        {
            if(this.CurrentVersion == 1)
            {
                string text;
                using (MemoryStream writer = new MemoryStream())
                {
                    SaveLayoutToXml(writer);
                    text = Encoding.UTF8.GetString(writer.ToArray());
                }
                // DataSource is cleared and the version is fixed at 2 before the reload.
                // CurrentVersion then no longer depends on the old DataSet, and the next Save
                // writes version 2 metadata from whatever DataSource holds at that time.
                this.DataSource = null;
                SetVersion(2);
                SetSchemaChange(true);
                foreach (var replace in renames)
                {
                    text = Regex.Replace(text, replace.Key, replace.Value);
                }
                using (MemoryStream reader = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                {
                    // The rewritten XML is loaded back into this same instance, replacing the
                    // layout serialized above.
                    LoadLayoutFromXml(reader, false);
                }
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TopMargin = new TopMarginBand();
            this.Detail = new DetailBand();
            this.BottomMargin = new BottomMarginBand();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.TopMargin.Dpi = 100F;
            this.TopMargin.HeightF = 100F;
            this.TopMargin.Name = "TopMargin";
            this.Detail.Dpi = 100F;
            this.Detail.HeightF = 100F;
            this.Detail.Name = "Detail";
            this.BottomMargin.Dpi = 100F;
            this.BottomMargin.HeightF = 100F;
            this.BottomMargin.Name = "BottomMargin";
            this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
            this.TopMargin,
            this.Detail,
            this.BottomMargin});
            this.Version = "22.2";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
        #endregion

        TopMarginBand TopMargin;
        DetailBand Detail;
        BottomMarginBand BottomMargin;

        /// <summary>
        /// Both switches compare ext.ToLower(), so .PDF matches .pdf. An unsupported extension
        /// throws in the first switch, before anything is written to str. Where the report carries
        /// ExportOptions, the matching format-specific object from it is used; otherwise a new
        /// default one is created.
        /// </summary>
        public void CreateReportToStream(string ext, Stream str, Dictionary<string, string> exportConfig = null)
        {
            // The document is built on every call, before any options are chosen or anything is
            // exported.
            CreateDocument();
            ExportOptionsBase exportOptions = null;
            switch(ext.ToLower())
            {
                case ".pdf":
                    var pdfOpt = ExportOptions?.Pdf ?? new PdfExportOptions();
                    // PdfA is read only when a config is given: true turns on PDF/A-1b, and false
                    // or a missing entry leaves the option as it was.
                    if(exportConfig != null && DictionaryExtensions.GetBool(exportConfig, "PdfA", false))
                        pdfOpt.PdfACompatibility = PdfACompatibility.PdfA1b;
                    exportOptions = pdfOpt;
                    break;
                case ".csv":
                    var csvOpt = ExportOptions?.Csv ?? new CsvExportOptions();
                    if(exportConfig != null && DictionaryExtensions.GetBool(exportConfig, "CsvSkipEmptyRows", false))
                        csvOpt.SkipEmptyRows = true;
                    SetTextOptionValues(csvOpt, exportConfig);
                    exportOptions = csvOpt;
                    break;
                case ".rtf":
                case ".doc":
                case ".docx":
                case ".odt":
                    // doc, docx and odt share the RTF options because below they are produced by
                    // converting an RTF export.
                    exportOptions = ExportOptions?.Rtf ?? new RtfExportOptions();
                    break;
                case ".htm":
                case ".html":
                    exportOptions = ExportOptions?.Html ?? new HtmlExportOptions();
                    break;
                case ".mht":
                    exportOptions = ExportOptions?.Mht ?? new MhtExportOptions();
                    break;
                case ".txt":
                    var txtOpt = ExportOptions?.Text ?? new TextExportOptions();
                    SetTextOptionValues(txtOpt, exportConfig);
                    exportOptions = txtOpt;
                    break;
                case ".png":
                    exportOptions = ExportOptions?.Image ?? new ImageExportOptions();
                    // png, jpg and tif share the Image options; SetImageOptionValues sets the
                    // format on each call, so one object serves all three.
                    SetImageOptionValues((ImageExportOptions)exportOptions, ImageFormat.Png, exportConfig);
                    break;
                case ".jpg":
                    exportOptions = ExportOptions?.Image ?? new ImageExportOptions();
                    SetImageOptionValues((ImageExportOptions)exportOptions, ImageFormat.Jpeg, exportConfig);
                    break;
                case ".tif":
                case ".tiff":
                    exportOptions = ExportOptions?.Image ?? new ImageExportOptions();
                    SetImageOptionValues((ImageExportOptions)exportOptions, ImageFormat.Tiff, exportConfig);
                    break;
                case ".xls":
                    exportOptions = ExportOptions?.Xls ?? new XlsExportOptions();
                    SetXlOptionValues((XlExportOptionsBase)exportOptions, exportConfig);
                    break;
                case ".xlsx":
                    exportOptions = ExportOptions?.Xlsx ?? new XlsxExportOptions();
                    SetXlOptionValues((XlExportOptionsBase)exportOptions, exportConfig);
                    break;
                default:
                    throw new Exception($"Format: {ext} ist nicht unterstützt.");
            }

            // Dispatches on the same lowered extension; each cast matches the options type picked
            // above for that case.
            switch(ext.ToLower())
            {
                case ".pdf":
                    ExportToPdf(str, (PdfExportOptions)exportOptions);
                    break;
                case ".csv":
                    ExportToCsv(str, (CsvExportOptions)exportOptions);
                    break;
                case ".docx":
                    // docx, doc and odt follow the same path and differ only in the DocumentFormat
                    // passed to SaveDocument: OpenXml, Doc or OpenDocument.
                    using(var rt = new RichEditDocumentServer())
                    using(MemoryStream ms = new MemoryStream()) {
                        // The RTF goes to a memory buffer, which is then rewound; writing leaves
                        // the position at the end, where LoadDocument would find nothing to read.
                        ExportToRtf(ms, (RtfExportOptions)exportOptions);
                        ms.Seek(0, SeekOrigin.Begin);
                        rt.LoadDocument(ms, DocumentFormat.Rtf);
                        rt.SaveDocument(str, DocumentFormat.OpenXml);
                    }
                    break;
                case ".doc":
                    using(var rt = new RichEditDocumentServer())
                    using(MemoryStream ms = new MemoryStream()) {
                        ExportToRtf(ms, (RtfExportOptions)exportOptions);
                        ms.Seek(0, SeekOrigin.Begin);
                        rt.LoadDocument(ms, DocumentFormat.Rtf);
                        rt.SaveDocument(str, DocumentFormat.Doc);
                    }
                    break;
                case ".odt":
                    using(var rt = new RichEditDocumentServer())
                    using(MemoryStream ms = new MemoryStream()) {
                        ExportToRtf(ms, (RtfExportOptions)exportOptions);
                        ms.Seek(0, SeekOrigin.Begin);
                        rt.LoadDocument(ms, DocumentFormat.Rtf);
                        rt.SaveDocument(str, DocumentFormat.OpenDocument);
                    }
                    break;
                case ".htm":
                case ".html":
                    ExportToHtml(str, (HtmlExportOptions)exportOptions);
                    break;
                case ".mht":
                    ExportToMht(str, (MhtExportOptions)exportOptions);
                    break;
                case ".png":
                case ".jpg":
                case ".tif":
                case ".tiff":
                    ExportToImage(str, (ImageExportOptions)exportOptions);
                    break;
                case ".rtf":
                    ExportToRtf(str, (RtfExportOptions)exportOptions);
                    break;
                case ".txt":
                    ExportToText(str, (TextExportOptions)exportOptions);
                    break;
                case ".xls":
                    ExportToXls(str, (XlsExportOptions)exportOptions);
                    break;
                case ".xlsx":
                    ExportToXlsx(str, (XlsxExportOptions)exportOptions);
                    break;
                default:
                    throw new Exception($"Format: {ext} ist nicht unterstützt.");
            }

        }

        /// <summary>
        /// With a null config, the options keep their current encoding. Otherwise GetEncoding
        /// receives the Encoding entry, or Windows-1252 as the fallback, so any non-null config
        /// resets the encoding even without that key. An unknown name makes GetEncoding throw.
        /// </summary>
        private static void SetTextOptionValues(TextExportOptionsBase csvOpt, Dictionary<string, string> dict)
        {
            if(dict == null)
                return;
            csvOpt.Encoding = Encoding.GetEncoding(DictionaryExtensions.GetValueIfNotEmpty(dict, "Encoding", "Windows-1252"));
        }

        private static void SetImageOptionValues(ImageExportOptions opts, ImageFormat imageFormat, Dictionary<string, string> dict)
        {
            // The format is set even without a config, because the extension alone decides it.
            opts.Format = (DXImageFormat)imageFormat;
            if(dict == null)
                return;
            // With a config, the resolution becomes the ImageDPI entry, or 96 as the fallback,
            // replacing any value already on the options.
            opts.Resolution = DictionaryExtensions.GetInt(dict, "ImageDPI", 96);
        }

        private static void SetXlOptionValues(XlExportOptionsBase opts, Dictionary<string, string> dict)
        {
            if(dict == null)
                return;
            // ShowGridLines falls back to false, so a config without that key still turns grid
            // lines off. SheetName and RawDataMode fall back to their current values, so they stay
            // unchanged when their keys are absent.
            opts.ShowGridLines = DictionaryExtensions.GetBool(dict, "ShowGridLines", false);
            opts.SheetName = DictionaryExtensions.GetValueIfNotEmpty(dict, "SheetName", opts.SheetName);
            opts.RawDataMode = DictionaryExtensions.GetBool(dict, "RawDataMode", opts.RawDataMode);
        }
    }
}
