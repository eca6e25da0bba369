/*
 * Imports scanned PDFs. The source is a DefaultImportContext, and each file is turned into a
 * single entity collection by a PDF extractor. The extractor is created only when the base
 * PrepareProcessor returns exit code 0, and it receives this importer as its callback.
 * ImportEntities therefore relies on a successful PrepareProcessor beforehand. ViewAction selects
 * the ERP scan-import action by name and falls back to a second name.
 */
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;

/// <summary>
/// Class for PDF scan importing operations.
/// </summary>
sealed class PdfScanImporter : ResXImportHandlerBase, MelnoTec.ERP.Util.ScanImporter.IPDFExtractor
{
    private MelnoTec.ERP.Util.ScanImporter.PDFExtractor pdfExtractor;

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    /// <param name="instanceName">The instance name that is running this importer.</param>
    /// <param name="mainConfigGroup">The configuration for this importer instance.</param>
    public PdfScanImporter(string instanceName, IConfig mainConfigGroup) : base(instanceName, mainConfigGroup, StringTable.Get(-1086278941))
    {
    }

    /// <summary>
    /// The ERP server view action used for the scan import.
    /// </summary>
    public ERPViewAction ViewAction
    {
        get
        {
            ERPViewAction[] actions = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetViewActions();
            // A null action list makes this null via the null-conditional operator, so the
            // fallback branch below is taken.
            ERPViewAction viewAction = actions?.FirstOrDefault(view => string.Equals(view.ActionName, StringTable.Get(-1086288479)) && view.ActionType == ERPActionType.ScanImport);
            if (viewAction == null)
            {
                // The actions are fetched again, and the second name is tried; if the list is
                // null, or neither name matches a ScanImport action, the result is null.
                ERPViewAction[] fallbackActions = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetViewActions();
                if (fallbackActions == null)
                {
                    return null;
                }

                viewAction = fallbackActions.FirstOrDefault(view => string.Equals(view.ActionName, StringTable.Get(-1086288461)) && view.ActionType == ERPActionType.ScanImport);
            }

            return viewAction;
        }
    }

    protected override IImportSource OpenSource(EvaluationVars variables)
    {
        var context = new DefaultImportContext();
        if (!context.Configure(Config, variables))
        {
            return null;
        }

        return context;
    }

    protected override ResXImportEntityCollection[] ImportEntities(MailAttachmentContext item)
    {
        var importInfos = pdfExtractor.GetScanImportInfos(item.FileName());
        // The extractor's result for one file is wrapped in a one-element array.
        return new ResXImportEntityCollection[] { pdfExtractor.GetScanImportEntities(item.FileName(), importInfos) };
    }

    public override (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars variables)
    {
        var result = base.PrepareProcessor(source, variables);
        if (result.Item1 == 0)
        {
            // This is set only on exit code 0; after a failed preparation the extractor stays
            // unset.
            pdfExtractor = new MelnoTec.ERP.Util.ScanImporter.PDFExtractor(this);
        }

        return result;
    }

    /// <summary>
    /// Files from this source are processed without being locked.
    /// </summary>
    protected override bool ShouldLockFile() => false;
}
