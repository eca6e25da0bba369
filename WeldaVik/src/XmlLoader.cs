/*
 * Loads each matched file as XML, selects nodes with a configured XPath, and evaluates a
 * configured path expression once per node, with that node exposed as a variable. Each result
 * naming an existing file becomes a document in that file's group. HasData returns false, so
 * GetExitCode also moves the group files.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using WeldaVik.Imports.FileImport;

internal sealed class XmlLoader : IGroupResolver
{
  private IConfig config;

  public XmlLoader(IConfig config)
  {
    this.config = config;
  }

  // hier wird konfig aus importXML ausgewertet
  public Dictionary<string, Dictionary<string, EvaluationVars>> GroupVariables(Dictionary<string, EvaluationVars> fileVariables)
  {
    Dictionary<string, Dictionary<string, EvaluationVars>> groups = new Dictionary<string, Dictionary<string, EvaluationVars>>();
    foreach (KeyValuePair<string, EvaluationVars> keyValuePair in fileVariables)
    {
      // The group is created before the try block, so a file that fails to load still appears as a
      // key, with no documents.
      groups[keyValuePair.Key] = new Dictionary<string, EvaluationVars>();
      try
      {
        var xmlDocument = new XmlDocument();
        // Without a resolver, external entities and DTDs are not fetched while loading.
        xmlDocument.XmlResolver = null;
        xmlDocument.Load(keyValuePair.Key);
        XPathNodeIterator xpathNodeIterator = xmlDocument.CreateNavigator().Select(this.config.GetStringSetting(StringTable.yf(-1086291149), StringTable.yf(-1086288697)));

        // gehe alle Gefundenen Teilbaeume nach Children durch
        while (xpathNodeIterator.MoveNext())
        {
          XPathNavigator navigator = xpathNodeIterator.Current.Clone();
          EvaluationVars variables = new EvaluationVars(keyValuePair.Value);
          // The node is added under a fixed name so the path expression on the next lines can read
          // values from it.
          variables.Add(StringTable.yf(-1086288689), new XMLWrapper(navigator));
          string stringSetting = config.GetStringSetting(StringTable.yf(-1086284026));
          string path = ExpressionProcessing.Process(stringSetting, variables);
          if (!string.IsNullOrEmpty(path))
          {
            if (System.IO.File.Exists(path))
            {
              // The indexer is used instead of Add, so a later node resolving to the same path
              // replaces the earlier entry instead of throwing.
              groups[keyValuePair.Key][path] = variables;
            }
            else
            {
              Logging.WriteError(StringTable.yf(-1086288679), path);
            }
          }
          else
          {
            Logging.WriteError(StringTable.yf(-1086288642));
          }
        }
      }
      catch (Exception ex)
      {
        // The error is logged and the loop moves on to the next file. Documents already added from
        // this file stay in its group.
        Logging.WriteException(ex);
      }
    }
    return groups;
  }

  /// <summary>
  /// Always false, so GetExitCode also moves each group's source file.
  /// </summary>
  public bool HasData()
  {
    return false;
  }
}
