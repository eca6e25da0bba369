/*
 * Reads DMS file access, a permission expression and id suffix rules, and uses them in two ways.
 * When building import entries, CreateProcessor checks the DMS connection, lets the subclass build
 * its processor through ExecuteCore, and then loads the expression and id rules; BuildRequest
 * later uses them to attach a cloud user column to each entry. GetDelaySeconds instead walks the
 * destination folder tree and collects file ids in uploadedDocumentIds. SetPermissions then reads
 * each file's field data in batches, extracts ids with containsProtocolRegex and saves one READ
 * rule per accepted id. Both paths set hasFileAccess from the connection's permissions and filter
 * ids through InSet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using MelnoTec.Common;
using MelnoTec.Common.Expression;

using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

abstract class CredentialImportBase : MappedImportBase
{
  /// <summary>
  /// Set from the connection by CreateProcessor and GetDelaySeconds, and true only when the
  /// connection's permissions lack NO_CUSTOM_CREDENTIAL_TYPE. While it is false, BuildRequest adds
  /// no user column.
  /// </summary>
  bool hasFileAccess = false;
  /// <summary>
  /// Expression from erp.cloudapi.permissions, default "*", evaluated per item in BuildRequest; it
  /// is assigned only when hasFileAccess is true.
  /// </summary>
  string accessPermissions;

  /// <summary>
  /// Builds the subclass's processor. CreateProcessor returns a result with a non-zero first item
  /// unchanged and skips the permission setup.
  /// </summary>
  protected abstract (int, IImportProcessor) ExecuteCore(IImportSource source, EvaluationVars startVars, RulesSource rulesSource);

  /// <summary>
  /// Suffixes an id must end with, compared ignoring case. While the array is empty, InSet accepts
  /// every id.
  /// </summary>
  string[] idRules = Array.Empty<string>();
  /// <summary>
  /// FieldIds whose data SetPermissions scans for ids. Static fields are initialized before any
  /// instance, so this starts as fileFieldsGetFiles; GetDelaySeconds replaces it with folder ids
  /// when a subfolder structure is configured.
  /// </summary>
  string[] permittedFields = fileFieldsGetFiles;
  /// <summary>
  /// Filled by GetTargetFolders and consumed by SetPermissions; GetDelaySeconds resets it before
  /// each walk.
  /// </summary>
  List<string> uploadedDocumentIds = new List<string>();
  Regex containsProtocolRegex = new Regex(@"\w{3,5}\:\/\/\w+", RegexOptions.IgnorePatternWhitespace);

  protected CredentialImportBase(string name, IConfig cfg, string section)
    : base(name, cfg, section)
  {
  }

  /// <summary>
  /// Every rule built in SetPermissions allows READ and denies nothing.
  /// </summary>
  static Credential[] allowedDocumentRead = new[] { Credential.READ };
  static Credential[] deniedDocuments = new Credential[0];
  static string[] fileFieldsGetFiles = new[] { "read", "dmscloud.timestamp", "dmscloud.globalid", "dmscloud.storageid" };

  /// <summary>
  /// Returns (4, null) when the DMS cannot be reached, or when permissions are configured but the
  /// connection may not set them.
  /// </summary>
  protected override (int, IImportProcessor) CreateProcessor(IImportSource source, EvaluationVars startVars)
  {
    try
    {
      RequireAccess(false);
    }
    catch (Exception ex)
    {
      Logging.WriteError("Unable to connect to DMS. Terminating import!", ex);
      return (4, null);
    }

    // The rules source names the generic DMS user and the cloud user key, and is passed to the
    // subclass's processor.
    var rulesSource = new RulesSource();
    rulesSource.SetName(ExpressionParserBase.DMSGenericUserId);
    rulesSource.SetDisplayName(ExpressionParserBase.DMSGenericUserName);
    rulesSource.SetUsersFieldKey(ExpressionParserBase.CloudUserIdPrefix);
    var result = this.ExecuteCore(source, startVars, rulesSource);
    if (result.Item1 != 0)
    {
      return result;
    }

    hasFileAccess = !Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().Configuration.Permissions.Contains(DMSConnection.NO_CUSTOM_CREDENTIAL_TYPE);
    if (hasFileAccess)
    {
      accessPermissions = IConfigExt.GetStringSetting(Config, "erp.cloudapi.permissions", "*");
      LoadIdsJson();
    }
    else if (!string.IsNullOrEmpty(IConfigExt.GetStringSetting(Config, "erp.cloudapi.permissions", null)))
    {
      Logging.WriteError("Credentials to DMS are not sufficient to set permissions on imported documents.");
      return (4, null);
    }

    return result;
  }

  /// <summary>
  /// Copies the variables and mapping columns into item, then may add a user column; item itself is
  /// returned as the request.
  /// </summary>
  protected EntryBase BuildRequest(IVariableHolder rs, IEvaluableRow item, EvaluationVars startVars)
  {
    foreach (var kv in rs.GetVariables())
    {
      ImportExtensions.SetVariable(item.GetVariables(), kv.Key, kv.Value);
    }

    // startVars are set after rs's variables, so for a key present in both, the startVars value is
    // written last.
    foreach (var kv in startVars)
    {
      ImportExtensions.SetVariable(item.GetVariables(), kv.Key, kv.Value);
    }

    foreach (TextSanitizer mapping in mappings)
    {
      item.GetColumns().Add((TextSanitizer)mapping.Clone());
    }

    if (hasFileAccess && !string.IsNullOrEmpty(accessPermissions))
    {
      var globalIds = ExpressionProcessing.Process(accessPermissions, item.GetVariables()).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      var credRuleUserIds = new List<string>();

      foreach (var globalId in globalIds.Select(s => s.Trim()))
      {
        if (InSet(globalId))
        {
          credRuleUserIds.Add(globalId);
        }
      }

      // The column is added only when at least one id passed the filter; its secondary text holds
      // the ids joined by CloudUserIdSeparator.
      if (credRuleUserIds.Count > 0)
      {
        var columns = item.GetColumns();
        var userColumn = new TextSanitizer();
        userColumn.SetPrimaryText(ExpressionParserBase.CloudUserIdPrefix);
        userColumn.SetSecondaryText(string.Join(ExpressionParserBase.CloudUserIdSeparator, credRuleUserIds.ToArray()));
        columns.Add(userColumn);
      }
    }

    return item;
  }

  /// <summary>
  /// Reads erp.cloudapi.ids_json as a ';'-separated list into idRules. An empty or absent setting
  /// leaves idRules as it was.
  /// </summary>
  void LoadIdsJson()
  {
    string fn = IConfigExt.GetStringSetting(Config, "erp.cloudapi.ids_json", string.Empty);
    if (!string.IsNullOrEmpty(fn))
    {
      idRules = fn.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
    }
  }

  bool InSet(string globalId)
  {
    return (idRules.Length == 0) || idRules.Any(idRule => globalId.EndsWith(idRule, StringComparison.InvariantCultureIgnoreCase));
  }

  /// <summary>
  /// Runs a full permission pass over the destination tree. Returns 0 on success, and 4 when the
  /// DMS is unreachable, permissions cannot be set, or any step throws.
  /// </summary>
  internal override int GetDelaySeconds()
  {
    try
    {
      RequireAccess(false);
    }
    catch (Exception ex)
    {
      Logging.WriteError("Unable to connect to DMS. Terminating import!", ex);
      return 4;
    }

    hasFileAccess = !Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().Configuration.Permissions.Contains(DMSConnection.NO_CUSTOM_CREDENTIAL_TYPE);
    // Unlike CreateProcessor, missing file access always stops this pass, because its only output
    // is saved rules.
    if (!hasFileAccess)
    {
      Logging.WriteError("Unable to set permissions on imported documents. Connect with a service account that is allowed to set permissions!");
      return 4;
    }
    try
    {
      // Reset so that ids from an earlier run are not processed again.
      uploadedDocumentIds = new List<string>();
      var con = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection();

      string azPath = Config.GetStringSetting("erp.destination.path");
      var destination = con.ResolvePath(azPath);
      LoadIdsJson();

      string azParams = IConfigExt.GetStringSetting(Config, "erp.destination.subfolderstructure", string.Empty);
      // Each ';'-separated segment must match a root entry name, ignoring case, and the matching
      // folder ids replace the default field list. One unknown segment throws, and the whole pass
      // returns 4.
      if (!string.IsNullOrEmpty(azParams))
      {
        List<string> parentIds = new List<string>();
        string[] pathSegments = azParams.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
        for (int i = 0; i < pathSegments.Length; i++)
        {
          var seg = pathSegments[i];
          var folder = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetRootEntries()?.FirstOrDefault(e => e.Name.Equals(seg, StringComparison.OrdinalIgnoreCase));
          if (folder != null)
          {
            parentIds.Add(folder.Id);
          }
          else
          {
            throw new Exception("Argument abschnittsystruktur contains segment '" + seg + "' that does not exist in DMS. Until this is resolved the file list will be empty.");
          }
        }

        // Reached when the setting holds only separators: for example, ";;" splits to no segments.
        if (parentIds.Count == 0)
        {
          throw new Exception("Argument abschnittsystruktur contains entries but none of them exist in DMS. Until this is resolved the file list will be empty. Empty entries are not allowed, add only existing segments!");
        }

        permittedFields = parentIds.ToArray();
      }
      else
      {
        permittedFields = fileFieldsGetFiles;
      }

      // The whole tree is walked depth-first before any rule is saved. SetPermissions runs only if
      // at least one file was found.
      Singleton<ConsoleProgressStatus, ConsoleProgressStatus>.Instance.Status(-1, "Determine possible target folders recursive. This may take a while ...");
      GetTargetFolders(con, destination.Id);

      if (uploadedDocumentIds.Count > 0)
      {
        SetPermissions(Singleton<ConsoleProgressStatus, ConsoleProgressStatus>.Instance.GetProgressRange(0, 100, string.Empty), con);
      }
      return 0;
    }
    catch (Exception ex)
    {
      Logging.WriteError("Unable to create DMS File list.", ex);
      return 4;
    }
  }

  /// <summary>
  /// Adds the ids of files below parentId to uploadedDocumentIds and recurses into each subfolder.
  /// A failure is logged and ends only this folder's subtree; the caller's loop goes on with the
  /// remaining sibling folders.
  /// </summary>
  void GetTargetFolders(DMSConnection con, string parentId)
  {
    try
    {
      var entries = con.GetChildEntries(parentId, FileSystemEntryType.File | FileSystemEntryType.Folder);

      this.uploadedDocumentIds.AddRange(entries?.Entries?.Where(e => e.Type == FileSystemEntryType.File)?.Select(e => e.Id).ToArray() ?? Array.Empty<string>());

      var childDirs = entries?.Entries?.Where(e => e.Type == FileSystemEntryType.Folder)?.Select(e => e.Id).ToArray() ?? Array.Empty<string>();
      foreach (var idC in childDirs)
      {
        GetTargetFolders(con, idC); // recursive
      }
    }
    catch (Exception ex)
    {
      Logging.WriteException(ex);
    }
  }

  /// <summary>
  /// Processes ids in batches of 1000: 2500 ids become batches of 1000, 1000 and 500. For the last,
  /// smaller batch the buffer is reallocated to n, so GetFiles receives exactly n ids.
  /// </summary>
  void SetPermissions(IProgressStatusRange range, DMSConnection con)
  {
    int j = 0;
    int filePackageCount = 1000;
    int entriesCount = 0;
    // Progress is entriesCount * 1000 / (count * 10), which is a percentage for the 0..100 range.
    // With 2500 files, 500 processed entries report 20.
    int totalEntriesCount = uploadedDocumentIds.Count * 10;
    string[] fileIds = new string[filePackageCount];

    Logging.WriteInfo("Total  files: {0}", uploadedDocumentIds.Count);

    while (j < uploadedDocumentIds.Count)
    {
      int n = Math.Min(uploadedDocumentIds.Count - j, filePackageCount);
      if (n < filePackageCount)
      {
        fileIds = new string[n];
      }
      uploadedDocumentIds.CopyTo(j, fileIds, 0, n);

      j += n;

      try
      {
        var rulesList = new List<SaveRulesInfo>();
        range.Status(-1, "Loading file data");

        var fdi = con.GetFiles(fileIds, default(GetFilesFlag));

        VersionInfo[] vis = null;
        // Version data is loaded once per batch, and only for files on their last version.
        if (fdi.Any(fi => fi.OnLastVersion))
        {
          range.Status(-1, "Loading version data");

          vis = con.GetVersions(fdi.Where(fi => fi.OnLastVersion).Select(fi => fi.Id).ToArray(), true);
        }

        foreach (var fi in fdi)
        {
          if (!fi.AccessDenied)
          {
            var rules = new List<CredRule>();
            FieldData[] fieldsOfInterest;
            // Such files take their fields from the version entry with the same id and MaxVersion.
            // vis is non-null here because this batch contained at least one such file.
            if (fi.OnLastVersion)
            {
              fieldsOfInterest = vis.FirstOrDefault(vi => vi.Id == fi.Id && vi.Version == fi.MaxVersion)?.FieldData;
            }
            else
            {
              fieldsOfInterest = fi?.FieldData;
            }

            if (fieldsOfInterest != null)
            {
              // Only permitted fields are scanned. Each regex match that passes InSet becomes one
              // READ rule for this file.
              foreach (var fieldsOfInterestItem in fieldsOfInterest.Where(IsPermittedFields))
              {
                foreach (var iD in ParsedIdRules(fieldsOfInterestItem.Data))
                {
                  rules.Add(new CredRule() { ResourceId = fi.Id, Object = new CredObject { Type = CredObjectType.CloudUser, Name = iD }, Allowed = allowedDocumentRead, Denied = deniedDocuments, SourceName = ExpressionParserBase.DMSGenericUserId, SourceDisplayName = ExpressionParserBase.DMSGenericUserName });
                }
              }
            }

            // A SaveRulesInfo is added for every accessible file, even one with no rules, and
            // inheritance is not stopped.
            rulesList.Add(new SaveRulesInfo() { Object = fi.Id, Rules = rules.ToArray(), StopInheritance = false, HideInaccessible = false, SourceName = ExpressionParserBase.DMSGenericUserId, SourceDisplayName = ExpressionParserBase.DMSGenericUserName });
          }
          else
          {
            Logging.WriteInfo("Document " + Path.Combine(fi.Path, fi.Name) + " is not accessable by Permissionchanger-Account and was skipped setting Permissions");
          }

          entriesCount++;
          range.Status(entriesCount * 1000d / totalEntriesCount, "Processing entry");
        }

        if (rulesList.Count > 0)
        {
          range.Status(entriesCount * 1000d / totalEntriesCount, "Saving cred rules");

          con.SaveCredRules(rulesList.ToArray());

          range.Status(entriesCount * 1000d / totalEntriesCount, "Credrules save successfully");
        }
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        // After a batch fails, progress jumps to the end of that batch and the loop continues with
        // the next batch.
        entriesCount = j;
      }
    }
  }

  /// <summary>
  /// Returns every regex match in text that passes InSet.
  /// </summary>
  IEnumerable<string> ParsedIdRules(string text)
  {
    var matches = containsProtocolRegex.Matches(text);

    return matches?.OfType<Match>().Select(m => m.Value).Where(IsInSet) ?? Array.Empty<string>();
  }

  /// <summary>
  /// Checks that the field id appears exactly in permittedFields.
  /// </summary>
  bool IsPermittedFields(FieldData fd)
  {
    return permittedFields.Contains(fd.FieldId);
  }

  /// <summary>
  /// Method-group wrapper over InSet, used by ParsedIdRules.
  /// </summary>
  bool IsInSet(string ids)
  {
    return InSet(ids);
  }
}
