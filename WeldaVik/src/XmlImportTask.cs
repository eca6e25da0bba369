using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.ERP.Util.XmlImporter;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Imports one XML file per entry through the translation table found by FindViewAction, and adds
/// the files it references to the dependency sorter's group map.
/// </summary>
internal class XmlImportTask : ResXImportHandlerBase
{
    private bool disableMultiProcessCheck;
    private XmlExtractor _extractor;
    private string _actionName;

    public XmlImportTask(string serviceName, IConfig config)
        : base(serviceName, config, Constants.SYSTEM_VISIBLE_NAME)
    {
        // The configured folder doubles as the action name that a view action must carry for the
        // translation table to be found.
        var configFolder = config.GetStringSetting("Configuration.Folder");
        if (string.IsNullOrWhiteSpace(configFolder))
        {
            throw new Exception("Tag \"Configuration.Folder\" not found.");
        }

        this.SetActionName(configFolder);
        // The null-conditional only guards the second lookup; the first config call above has
        // already dereferenced config.
        this.disableMultiProcessCheck = config?.GetBoolSetting("Development.DisableMultiProcessCheck", false) ?? false;
    }

    protected override IImportSource OpenSource(EvaluationVars custVars)
    {
        var dependencySorter = new ImportDependencySorter();
        // The sorter's fallback name is taken from the "Target.Delimiter" setting.
        dependencySorter.SetFallbackName(Config.GetStringSetting("Target.Delimiter"));
        var result = dependencySorter;
        // A source that fails to configure is reported as null, not as an exception.
        if (!result.Configure(Config, custVars))
        {
            return null;
        }

        return result;
    }

    protected string GetActionName()
    {
        return _actionName;
    }

    private void SetActionName(string actionName)
    {
        _actionName = actionName;
    }

    /// <summary>
    /// Search for an IViewAction containing the necessary information for getting the XML Translation table
    /// </summary>
    public ERPViewAction FindViewAction()
    {
        var viewActions = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetViewActions();
        if (viewActions == null)
        {
            return null;
        }
        // The first view action that matches wins; with several matches, the order returned by the
        // session manager decides.
        return viewActions.FirstOrDefault(IsViewActionContainingXMLTranslationPath);
    }

    protected XmlExtractor GetXmlExtractor()
    {
        return _extractor;
    }

    public override (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars vars)
    {
        var result = base.PrepareProcessor(source, vars);
        // The extractor is rebuilt on every PrepareProcessor call, so ImportEntities depends on
        // PrepareProcessor having run first; until then GetXmlExtractor returns null.
        this._extractor = new XmlExtractor(
            new Func<ERPConnection>(this.GetERPConnectionForExtractor),
            Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetViewActions(), source.GetFileLock());
        return result;
    }

    protected override ResXImportEntityCollection[] ImportEntities(MailAttachmentContext f)
    {
        var ERPViewAction = this.FindViewAction();
        if (ERPViewAction == null)
        {
            throw new Exception(string.Format(
               "Could not execute ERPViewAction for Translationtable. Please check your definition. ERPViewAction needs to be of type \"A_ERPView\" with ActionName \"{0}\" and ActionParameter \"Translationtable\"."
               , this.GetActionName()));
        }

        var xmlImportEntityCollection = this.GetXmlExtractor()
           .GetXmlImportEntities(f.FileName(), false, ERPViewAction,
            out IEnumerable<ReferencedFileData> referencedFiles)
           .Values.ToArray();

        // References are merged into the group map before the read-error check, so files that
        // could not be read are still grouped.
        CollectReferences(f.File(), referencedFiles);

        // Any single unreadable referenced file aborts the whole entry; FileLockedException makes
        // the caller retry 7 times instead of 3.
        if (referencedFiles != null && referencedFiles.Any(x => x.HasReadError))
        {
            throw new FileLockedException($"One of the referenced files defined at \"Input.File.File\" were locked by another process. The process has been stopped to secure the file.");
        }

        // Both a null result and an empty table count as failure, so an XML file that yields no
        // entities never produces an import entry.
        if (xmlImportEntityCollection == null || !xmlImportEntityCollection.Any())
        {
            throw new Exception("Xml Table could not be retrieved. Please check if your table is named correcty and contains data.");
        }

        return xmlImportEntityCollection;
    }

    protected void CollectReferences(IImportSource f, IEnumerable<ReferencedFileData> referencedFiles)
    {
        if (referencedFiles != null && referencedFiles.Any())
        {
            // Only an ImportDependencySorter keeps a group map; any other source leaves the
            // references unrecorded.
            if (f is ImportDependencySorter sorter)
            {
                foreach (var refeFile in referencedFiles)
                {
                    if (!sorter.GetGroupMap().ContainsKey(refeFile.File))
                    {
                        sorter.GetGroupMap()[refeFile.File] = new string[] { };
                    }

                    var tempFilesToMove = new List<string>(sorter.GetGroupMap()[refeFile.File]);
                    // A file is never listed as its own reference, and Distinct keeps repeated
                    // references from piling up across calls. For example, existing {b} plus
                    // references {a, b, c} for file a gives {b, c}.
                    tempFilesToMove.AddRange(refeFile.References.Where(x => x != refeFile.File));
                    sorter.GetGroupMap()[refeFile.File] = tempFilesToMove.Distinct().ToArray();
                }
            }
        }
    }

    private bool IsViewActionContainingXMLTranslationPath(ERPViewAction viewAction)
    {
        return viewAction.ActionType == ERPActionType.A_VIEW_ACTION
            && string.Equals(viewAction.ActionName, GetActionName())
            && string.Equals(viewAction.ActionParameter, "Translationtable");
    }

    private ERPConnection GetERPConnectionForExtractor()
    {
        return ERPConnection;
    }
}
