/*
 * Imports scan metadata from an XML file. The configured path is an expression expanded with the
 * item's variables. The file text is expanded the same way and deserialized into an XmlImportRoot,
 * which the XML extractor turns into entity collections, recording any referenced files. A failed
 * path expansion or a missing file is logged and returns null. A missing view action, an
 * unreadable root, no entities or an empty extractor result throws instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.ERP.Util.XmlImporter;

/// <summary>
/// Class for XML importing operations.
/// </summary>
sealed class XmlFileImporter : XmlImportTask
{
    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    /// <param name="instanceName">The instance name that is running this importer.</param>
    /// <param name="mainConfigGroup">The configuration for this importer instance.</param>
    public XmlFileImporter(string instanceName, IConfig mainConfigGroup) : base(instanceName, mainConfigGroup)
    {
    }

    /// <summary>
    /// Imports the scan metadata.
    /// </summary>
    /// <returns>An array of <see cref="ResXImportEntityCollection"/>.</returns>
    protected override ResXImportEntityCollection[] ImportEntities(MailAttachmentContext item)
    {
        var viewAction = FindViewAction();
        if (viewAction == null)
        {
            // The ERP view action is required before any file is read, so a missing one fails the
            // item at once.
            throw new Exception(String.Format("no ERP view action for mapped source directory {0} defined", GetActionName()));
        }

        // Reading input file
        var fileName = Config.GetStringSetting(StringTable.Get(-1086277811));
        try
        {
            // GetFullPath resolves a relative expanded path against the process's current
            // directory.
            fileName = Path.GetFullPath(ExpressionProcessing.Process(fileName, item.GetVariables()));
        }
        catch (Exception ex)
        {
            Logging.WriteError("cannot determine expanded filename", ex);
            return null;
        }

        if (!File.Exists(fileName))
        {
            Logging.WriteError("file " + fileName + " does not exist");
            return null;
        }

        string xmlString = File.ReadAllText(fileName);
        // An empty file is passed on unexpanded, and deserializing the empty text then throws.
        if (!string.IsNullOrEmpty(xmlString))
        {
            // Expressions inside the XML text are expanded before parsing, so variable values
            // become part of the XML that the serializer reads.
            xmlString = ExpressionProcessing.Process(xmlString, item.GetVariables());
        }

        XmlImportRoot root = null;
        using (TextReader reader = new StringReader(xmlString))
        {
            var serializer = new XmlSerializer(typeof(XmlImportRoot));
            // The as cast yields null when the deserialized object is not an XmlImportRoot, which
            // the check below turns into an error.
            root = serializer.Deserialize(reader) as XmlImportRoot;
            if (root == null)
            {
                throw new Exception(tr._("ER_XML_FILE_MISSING"));
            }

            if (root.Entities == null || root.Entities.Length == 0)
            {
                throw new Exception(tr._("ER_XML_FILE_EMPTY_ENTITY"));
            }
        }

        ResXImportEntityCollection[] scanImportEntities = GetXmlExtractor().GetXmlImportEntities(root, item.FileName(), false, viewAction, out IEnumerable<ReferencedFileData> relatedFiles).Values.ToArray();
        // References are collected before the empty-result check, so they are recorded even when
        // that check then throws.
        CollectReferences(item.File(), relatedFiles);
        if (scanImportEntities is null || !scanImportEntities.Any())
        {
            throw new Exception(StringTable.Get(-1086279515));
        }

        return scanImportEntities;
    }
}
