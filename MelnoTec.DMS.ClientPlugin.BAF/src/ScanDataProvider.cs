using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.Scanning.ScanGui;
using Scan = MelnoTec.DMS.ClientPlugin.BAF.Scan;

/// <summary>
/// Scans for a hosted web app (JSBridge.ScanFiles): the scan dialog offers the app's scan
/// settings; each scanned document becomes one PDF, which is uploaded to the DMS (ReturnType
/// Upload: the new file's id is handed back) or handed back as bytes (ReturnType Bytes).
/// </summary>
internal sealed class ScanDataProvider : IScanDataProvider
{
    private readonly ConnectionAddon addon;
    private readonly ScanSettingsModel settings;
    private readonly List<DocumentUploadModel> scanned = new List<DocumentUploadModel>();
    private readonly DocumentContainer result = new DocumentContainer();

    public event EventHandler ImportStarted;
    public event EventHandler ImportFinished;

    public ScanDataProvider(ConnectionAddon addon, ScanSettingsModel settings)
    {
        this.addon = addon;
        this.settings = settings;
    }

    /// <summary>
    /// Shows the scan dialog modally over the window; null when no scan dialog could be opened (one
    /// is open already, or there is no scanner).
    /// </summary>
    public static DocumentContainer ShowScanDialog(IParentWindow window, ConnectionAddon addon, ScanSettingsModel request)
    {
        if (!ScanWindowModel.CanCreateModelPreview())
        {
            ScanWindowModel.ShowCurrentScanWindow();
            return null;
        }

        using (var provider = new ScanDataProvider(addon, request))
        {
            var melveVo = MelveVoHolder.GetMelveVo();
            var scanWindow = new ScanWindow();
            using (var model = ScanWindowModel.Create(scanWindow, provider, window, melveVo.GetConfigPath(), melveVo.ClientLanguage, melveVo.UseExtendedLogging, true))
            {
                if (model == null)
                    return null;
                scanWindow.DataContext = model;
                window.HostDialog(scanWindow);
            }
            return provider.result;
        }
    }

    public IEnumerable<IScanDataDefinition> DataDefinitions => settings.Definitions ?? Enumerable.Empty<IScanDataDefinition>();

    public bool UserSuppliesInstanceNames => settings.AllowCustomDocumentTitles;

    public bool OfferOcr => settings.AllowOcr;

    public bool OfferCreateVersion => settings.AllowCreateVersion;

    public bool OcrReadOnly => !settings.AllowChangeOcr;

    public bool VersionReadOnly => !settings.AllowChangeCreateVersion;

    public bool SingleDocumentOnly => settings.SingleDocument;

    public Dictionary<string, string> NamePatternElements => settings.NamePatternElements ?? new Dictionary<string, string>();

    public bool AbortImport()
    {
        scanned.Clear();
        return true;
    }

    /// <summary>
    /// Turns the scanned entry (or each of its sub-entries) into a PDF named after it.
    /// </summary>
    public bool GetTypedDataFromStream(IScanDataType entry)
    {
        var pdfCreator = ScanWindowModel.PdfCreator ?? throw new Exception(tr._("No PDF-Create implementation."));
        var types = entry.Subtypes?.Any() == true ? entry.Subtypes : new[] { entry };
        foreach (var type in types.Where(t => t.Images?.Any() == true))
        {
            byte[] pdf = pdfCreator.CreatePdf(type.Images);
            if (pdf == null || pdf.Length == 0)
                throw new Exception(tr._("PDF creation failed!"));
            scanned.Add(new DocumentUploadModel { FileName = type.AssignedName + ".pdf", ByteData = pdf, DoOcr = type.DoOcr, CreateVersion = type.DoVersion });
        }
        return true;
    }

    public bool PerformImport()
    {
        ImportStarted?.Invoke(this, EventArgs.Empty);
        try
        {
            foreach (var document in scanned)
            {
                if (settings.ReturnType == Scan.ReturnType.Upload)
                {
                    string fileId;
                    using (var stream = new MemoryStream(document.ByteData))
                        FileUploadHelper.CreateNewFile(stream, document.FileName, addon.DMSConnection, out fileId);
                    document.FileId = fileId;
                    document.ByteData = null;
                }
                result.Documents.Add(document);
            }
            scanned.Clear();
            return true;
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            return false;
        }
        finally
        {
            ImportFinished?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Dispose()
    {
        scanned.Clear();
    }
}
