/*
 * Runs a copy of items into a destination as a background job and answers the job's halt requests
 * through dialogs. StartJob locks the destination entry and then picks a path. The local path
 * makes this object the progress channel. The server-side path hands that role to the destination
 * connection. Both copy routines are left to derived classes. When the job halts, JobHalt
 * translates or dispatches the request to one JobHalt* handler. Each handler validates the
 * arguments, resolves the items, shows a dialog on the window's thread and returns a result
 * dictionary. The destination lock lives from StartJob until the job finishes, is cancelled or
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.SME.GUI.Progress;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Models;
using TorroNix.SystemItems;
namespace TorroNix
{
  /// <summary>
  /// Generic base for copy jobs over source items of type U; derived classes supply DoLocalCopy and
  /// DoCopy. The three IBgProgressCommunication methods at the end dereference m_bgJob, which this
  /// class never assigns, so it must be set before they are called.
  /// </summary>
  internal abstract class CopyBgProgress<U> : BgProgressBase, IBgProgressCommunication
  {
    #region Variable
    /// <summary>
    /// Resolved in the constructor so that a folder link stands for its folder. Its Connection
    /// takes the lock, resolves "destfolder", "destelement" and "dest" arguments, and serves as the
    /// channel for the server-side path.
    /// </summary>
    protected BaseItem m_destination;
    protected IEnumerable<U> m_copyItems;
    /// <summary>
    /// When true, StartJob takes the local path even if source and destination share one
    /// connection.
    /// </summary>
    private readonly bool m_forceLocal;
    /// <summary>
    /// Compared by reference with the destination connection to choose the copy path; halt handlers
    /// resolve "baseelement" ids through it.
    /// </summary>
    private SystemConnection m_srcConnection;
    /// <summary>
    /// Like m_forceLocal, this also forces the local copy path.
    /// </summary>
    private bool m_TmpUpload;
    /// <summary>
    /// Held from StartJob until ReleaseDestLock runs; null whenever no lock is held.
    /// </summary>
    private EntryLock m_destLock;
    protected BackgroundJob m_bgJob;
    /// <summary>
    /// Created once and never replaced, so a caller holding the list from NewItems sees later
    /// additions.
    /// </summary>
    private List<String> m_NewItems = new List<string>();
    private Dictionary<String, String> m_TmpItems = new Dictionary<String, String>();
    #endregion

    #region Anfang
    private DateTime m_start = DateTime.Now;
    #endregion

    #region Konstruktor
    public CopyBgProgress(IProgressParentWindow pwin, BaseItem destination, SystemConnection from, IEnumerable<U> copyItems, bool forceLocal = false, bool tmpUpload = false)
      : base(pwin)
    {
      // AsFolderItem yields null for an item it does not turn into a folder; the ?? then keeps the
      // item that was passed in.
      m_destination = FolderLinkItem.AsFolderItem(destination) ?? destination;
      m_copyItems = copyItems;
      m_srcConnection = from;
      m_forceLocal = forceLocal;
      m_TmpUpload = tmpUpload;
    }
    #endregion

    #region TmpUpload
    protected bool TmpUpload { get { return m_TmpUpload; } }
    #endregion

    #region NewItems
    public List<String> NewItems { get { return m_NewItems; } }
    #endregion

    #region TmpItems
    public Dictionary<String, String> TmpItems { get { return m_TmpItems; } }
    #endregion

    #region ReleaseDestLock
    /// <summary>
    /// Safe to call more than once: the field is nulled after Dispose, so a second call does
    /// nothing. Exceptions from Dispose are swallowed so that cancel and error cleanup cannot
    /// throw.
    /// </summary>
    private void ReleaseDestLock()
    {
      try
      {
        if (m_destLock != null)
        {
          m_destLock.Dispose();
          m_destLock = null;
        }
      }
      catch { }
    }
    #endregion

    #region StartJob
    /// <summary>
    /// Returns the copy routine's result, or -1 when starting fails. comm tells the caller which
    /// object handles notifications, cancel and resume for the started job.
    /// </summary>
    protected override int StartJob(out IBgProgressCommunication comm)
    {
      comm = null;
      try
      {
        // The lock is taken before either copy routine starts, so the destination entry is locked
        // for the whole job.
        if (m_destination != null) m_destLock = m_destination.Connection.AcquireLock(m_destination.Id, true);
        int ret = 0;
        // Example: tmpUpload and forceLocal are both false and both sides use the same connection
        // object, so DoCopy runs with the connection as comm. A different connection object for
        // the source selects DoLocalCopy with this object as comm.
        if (TmpUpload || m_srcConnection != m_destination.Connection || m_forceLocal)
        {
          comm = this;
          ret = DoLocalCopy();
        }
        else
        {
          comm = m_destination.Connection;
          ret = DoCopy();
        }
        return ret;
      }
      catch (DMSSessionLostException)
      {
        // A lost session releases the lock and fails quietly, without the error dialog. This catch
        // must stay ahead of the general one.
        ReleaseDestLock();
        return -1;
      }
      catch (Exception ex)
      {
        ReleaseDestLock();
        // Error 44 shows the innermost message after Unwrap.
        Message.Error(ParentWindow, 44, ex, null, MelnoTec.Common.tr._("Fehler beim Kopieren\n\n{0}", ex.Unwrap().Message));
        return -1;
      }
    }
    #endregion

    #region JobFinished
    /// <summary>
    /// Normal completion only needs the lock released.
    /// </summary>
    protected override void JobFinished(Dictionary<string, string> args)
    {
      ReleaseDestLock();
    }
    #endregion

    #region JobHalt
    /// <summary>
    /// Answers a halt request from the running job: args describes the problem, rex is the error if
    /// any, and ret holds the answer. Returning false means no answer, and ret stays null. Requests
    /// in the handlers' own vocabulary are dispatched by "type". Questions from the client's own
    /// copies are first translated, as explained below.
    /// </summary>
    protected override bool JobHalt(Dictionary<String, String> args, DMSException rex, out Dictionary<String, String> ret)
    {
      var args1 = new List<String>();
      // args1 is the key = value dump passed to Message.Error as detail lines on every failure
      // path.
      foreach (var kvp in args) args1.Add(kvp.Key + " = " + kvp.Value + "\n");
      ret = null;
      // The client's own copies ask in their own names: the copy inside a PAC archive (019
      // CopyRecursive: "type" entry_exists or not_..., answered by "action" and "make_default"),
      // the copy between connections (CopyRecursive: "_jobtype_", answered by "_result_" and
      // "_always_") and the upload from the file system (CopyFSRecursive: "type" copyfile-...,
      // copyfolder-failed, pdf-ocr or no-permissions, answered by "resumeType" and
      // "opt_This_Action"). A name conflict goes to the overwrite dialog, anything else to the
      // error dialog; skip stays skip, overwrite or retry becomes the asker's way to go on.
      var asker = args.ContainsKey("_jobtype_") ? "_result_" : !args.ContainsKey("type") ? null
        : args["type"] == "entry_exists" || args["type"].StartsWith("not_") ? "action"
        : args["type"].StartsWith("copyf") || args["type"] == "pdf-ocr" || args["type"] == "no-permissions" ? "resumeType" : null;
      if (asker != null)
      {
        // kind is the question type, read from "_jobtype_" for copies between connections and from
        // "type" otherwise.
        var kind = asker == "_result_" ? args["_jobtype_"] : args["type"];
        bool conflict = kind == "entry_exists" || kind == "Conflict" || kind == "copyfile-conflict";
        // Only the presence of any of these keys counts, not their values.
        bool update = args.ContainsKey("can_update") || args.ContainsKey("_upd_") || args.ContainsKey("updateable");
        // q restates the question in the handlers' vocabulary. "errorfile" is set so that
        // JobHaltCustom's required key is present.
        var q = new Dictionary<String, String> { ["type"] = conflict ? "overwrite" : "custom", ["errorfile"] = String.Empty };
        // Each alias is source-key:target-key. Because an existing target is never overwritten,
        // the first present, non-null alias in list order wins. Example: src_name "a.txt" and
        // new_name "b.txt" give filename "a.txt".
        foreach (var alias in new[] { "existing_entry:destfolder", "_oitemid_:destfolder", "existingid:destfolder",
          "src_entry:baseelement", "src_id:baseelement", "_item_:baseelement", "_itemid_:baseelement", "destination_id:baseelement",
          "srcpath:localfile", "destinationpath:localfile", "srcsize:localsize", "srcmodified:localmodified",
          "src_name:filename", "new_name:filename", "_name_:filename", "_itemName_:filename", "_newname_:filename", "srcname:filename",
          "dstname:filename", "destination_path:filename", "destinationpath:filename", "_path_:filename", "error:errormessage", "_error_:errormessage" })
        {
          var k = alias.Split(':');
          if (args.ContainsKey(k[0]) && args[k[0]] != null && !q.ContainsKey(k[1])) q[k[1]] = args[k[0]];
        }
        // The recursive call sees type "overwrite" or "custom" and no "_jobtype_", so asker is
        // null there. It then dispatches to JobHaltOverwrite or JobHaltCustom without translating
        // again. A false result, such as a cancelled dialog, is passed straight on.
        if (!JobHalt(q, rex, out var answer))
          return false;
        // on is the answer word used when the user chose anything but skipping, in the asker's own
        // spelling.
        String on;
        if (asker == "action") on = conflict ? (update ? "update" : "rename") : "retry";
        else if (asker == "_result_") on = conflict ? (update ? "Update" : "Rename") : kind == "ConvertLink" ? "Convert" : kind == "ReconnectLink" ? "Skip" : "Retry";
        else on = kind == "copyfile-conflict" || kind == "copyfile-invalid" ? (update ? "create" : "update") : kind == "pdf-ocr" ? "create" : "retry";
        ret = new Dictionary<String, String>();
        // Ignore in the dialog yields RESULTCODE_NORMAL and becomes skip; every other code becomes
        // on. Example: asker "action", kind "entry_exists" and no update key make on "rename".
        // Clicking the skip button then sends action = "skip".
        ret[asker] = answer[BgJobs.Opener.RESULTCODE] != BgJobs.Opener.RESULTCODE_NORMAL ? on : asker == "_result_" ? "Skip" : "skip";
        if (answer.ContainsKey(BgJobs.Opener.DONTASK))
          ret[asker == "action" ? "make_default" : asker == "_result_" ? "_always_" : "opt_This_Action"] = true.ToString();
        return true;
      }
      // A request with neither a "type" entry nor a translatable question cannot be answered, so
      // error 45 is shown and the job gets no answer.
      if (!args.ContainsKey("type"))
      {
        Message.Error(ParentWindow, 45, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      // Only these types have handlers; any other value shows error 76.
      if (args["type"] != "overwrite" && args["type"] != "autorename" && args["type"] != "showelement" && args["type"] != "showlocation" &&
      args["type"] != "unpack-partially" && args["type"] != "unpack-fully" && args["type"] != "display-partly" &&
      args["type"] != "display-fully" && args["type"] != "notfirsttrydelete" && args["type"] != "custom" && args["type"] != "custom-fullpath")
      {
        Message.Error(ParentWindow, 76, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      if (args["type"] == "autorename" || args["type"] == "showelement" || args["type"] == "showlocation")
      {
        return JobHaltCopy(args, out ret);
      }
      else if (args["type"] == "overwrite")
        return JobHaltOverwrite(args, out ret);
      else if (args["type"] == "custom-fullpath")
        return JobHaltCustomFullPath(args, out ret);
      else if (args["type"] == "unpack-partially" || args["type"] == "unpack-fully" || args["type"] == "custom")
        return JobHaltCustom(args, rex, out ret);
      else if (args["type"] == "display-partly")
        return JobHaltDisplayPartly(args, rex, out ret);
      else if (args["type"] == "display-fully")
        return JobHaltDisplayFully(args, rex, out ret);
      else if (args["type"] == "notfirsttrydelete")
        return JobHaltNotFirstTryDelete(args, rex, out ret);
      // Every type that passes the check above has a branch, so this return is reached only if the
      // two lists get out of step.
      return false;
    }
    #endregion

    #region JobHaltCopy
    /// <summary>
    /// Handles the rename and display failures "autorename", "showelement" and "showlocation" with
    /// an Ignore/Retry dialog. Retry maps to RESULTCODE_RETRY and Ignore to RESULTCODE_NORMAL.
    /// Closing the dialog without a choice returns false.
    /// </summary>
    private bool JobHaltCopy(Dictionary<string, string> args, out Dictionary<string, string> ret)
    {
      #region CheckArgs
      var args1 = new List<String>();
      foreach (var kvp in args) args1.Add(kvp.Key + " = " + kvp.Value + "\n");
      ret = null;
      // autorename and showelement name the file from "source" plus "localfile", so both keys and
      // "tempdir" are required.
      if (args["type"] == "autorename" || args["type"] == "showelement")
      {
        if (!args.ContainsKey("tempdir") || !args.ContainsKey("source") ||
          !args.ContainsKey("localfile"))
        {
          Message.Error(ParentWindow, 77, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
          return false;
        }
      }



      // showlocation only names "filename", so that key and "tempdir" are required.
      if (args["type"] == "showlocation")
      {
        if (!args.ContainsKey("tempdir") || !args.ContainsKey("filename"))
        {
          Message.Error(ParentWindow, 78, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
          return false;
        }
      }
      #endregion
      // Stays Cancel unless the dialog reports another result, so a dismissed dialog ends in
      // return false.
      SimpleTaskResult resultcode = SimpleTaskResult.Cancel;
      bool donotaskanymore = false;
      // The dialog is built inside this action so that it runs on ParentWindow's thread. The
      // captured locals carry the choice back, which relies on Invoke returning only after the
      // action has run.
      Action act = (() =>
      {
        #region CreateDialogWindow
        var dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Arbeiten Sie mit der Datei direkt?"))
        {
          CheckBoxText = MelnoTec.Common.tr._("(Diesen Dialog nicht erneut anzeigen)"),
          CheckBoxVisible = true
        };
        // Each of the three types gets its own label text and button descriptions; the Ignore and
        // Retry results are the same for all.
        if (args["type"] == "showlocation")
        {
          dlg.AddControl(new SimpleTaskLabel()
          {
            Text = MelnoTec.Common.tr._("Der Speicherort \"{0}\" konnte nicht geöffnet werden", args["filename"]),
            Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
          });
          dlg.AddControl(new SimpleTaskButton()
          {
            Text = MelnoTec.Common.tr._("Ignorieren"),
            Description = MelnoTec.Common.tr._("Den Speicherort nicht anzeigen"),
            Result = SimpleTaskResult.Ignore
          });
          dlg.AddControl(new SimpleTaskButton()
          {
            Text = MelnoTec.Common.tr._("Versuchen wiederholen"),
            Description = MelnoTec.Common.tr._("Den Speicherort erneut öffnen"),
            Result = SimpleTaskResult.Retry
          });
        }
        else if (args["type"] == "autorename")
        {
          dlg.AddControl(new SimpleTaskLabel()
          {
            Text = MelnoTec.Common.tr._("Die Datei \"{0}\" konnte nicht umbenannt werden", Helper.PathCombine(args["source"], args["localfile"])),
            Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
          });
          dlg.AddControl(new SimpleTaskButton()
          {
            Text = MelnoTec.Common.tr._("Ignorieren"),
            Description = MelnoTec.Common.tr._("Die Datei nicht umbenennen"),
            Result = SimpleTaskResult.Ignore
          });
          dlg.AddControl(new SimpleTaskButton()
          {
            Text = MelnoTec.Common.tr._("Versuchen wiederholen"),
            Description = MelnoTec.Common.tr._("Das Umbenennen erneut versuchen"),
            Result = SimpleTaskResult.Retry
          });
        }
        else
        {
          dlg.AddControl(new SimpleTaskLabel()
          {
            Text = MelnoTec.Common.tr._("Die Datei \"{0}\" konnte nicht angezeigt werden", Helper.PathFileCombine(args["source"], args["localfile"])),
            Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
          });
          dlg.AddControl(new SimpleTaskButton()
          {
            Text = MelnoTec.Common.tr._("Ignorieren"),
            Description = MelnoTec.Common.tr._("Die Datei nicht anzeigen"),
            Result = SimpleTaskResult.Ignore
          });
          dlg.AddControl(new SimpleTaskButton()
          {
            Text = MelnoTec.Common.tr._("Versuchen wiederholen"),
            Description = MelnoTec.Common.tr._("Das Anzeigen erneut versuchen"),
            Result = SimpleTaskResult.Retry
          });
        }
        var wnd = new SimpleTaskDialog
        {
          DataContext = dlg
        };
        ParentWindow.HostDialog(wnd);
        resultcode = dlg.Result;
        donotaskanymore = dlg.CheckBoxChecked;
        #endregion
      });
      if (ParentWindow.InvokeRequired) ParentWindow.Invoke(act);
      else act();
      // Cancel is the only outcome that leaves ret null.
      if (resultcode == SimpleTaskResult.Cancel)
        return false;
      ret = new Dictionary<string, string>();
      if (resultcode == SimpleTaskResult.Retry) ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_RETRY;
      else ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_NORMAL;
      // The checkbox choice travels as DONTASK beside the result code.
      if (donotaskanymore)
        ret[BgJobs.Opener.DONTASK] = BgJobs.Opener.DONTASK_TRUE;
      return true;
    }
    #endregion

    #region GenHTML
    /// <summary>
    /// Builds the info block for a dialog button. A DMS item uses Helper.GenButtonInfos, with name
    /// falling back to "filename". Without an item, the block describes the local file from
    /// "localfile", "localsize", "localmodified" and "filename". In that case "localfile" must
    /// exist, or the indexer throws.
    /// </summary>
    protected SimpleTaskButtonInfos GenHTML(BaseItem srcItem, Dictionary<String, String> args, String name = null)
    {
      if (srcItem != null)
      {
        if (String.IsNullOrEmpty(name))
        {
          if (args.ContainsKey("filename"))
            name = args["filename"];
        }
        return Helper.GenButtonInfos(srcItem, name);
      }
      var file = new BgJobs.UploadFile();
      file.FullPath = args["localfile"];
      // A size that does not parse leaves Size at 0, since TryParse writes 0 on failure; "abc"
      // gives 0.
      if (args.ContainsKey("localsize"))
        Int64.TryParse(args["localsize"], out file.Size);
      if (args.ContainsKey("localmodified"))
      {
        DateTime date = new DateTime();
        // A date that does not parse leaves Modified as the UploadFile default.
        if (DateTime.TryParse(args["localmodified"], out date))
          file.Modified = date;
      }
      if (args.ContainsKey("filename"))
        file.FileName = args["filename"];
      return Helper.GenUploadHtml(file, name);
    }
    #endregion

    #region JobHaltOverwrite
    /// <summary>
    /// Handles a name conflict in a destination folder with skip and overwrite buttons, plus an
    /// optional button that jumps to the original. Retry maps to RESULTCODE_CUSTOMFILE, Ok to
    /// RESULTCODE_FINISH and Ignore to RESULTCODE_NORMAL.
    /// </summary>
    private bool JobHaltOverwrite(Dictionary<string, string> args, out Dictionary<string, string> ret)
    {
      #region CheckArgs
      var args1 = new List<String>();
      foreach (var kvp in args) args1.Add(kvp.Key + " = " + kvp.Value + "\n");
      ret = null;
      // && binds tighter than ||. The check needs "destfolder", "filename", and at least one of
      // "baseelement" or "localfile". Example: destfolder, localfile and filename without
      // baseelement passes.
      if (!args.ContainsKey("destfolder") || (!args.ContainsKey("baseelement") && !args.ContainsKey("localfile") ||
        !args.ContainsKey("filename")))
      {
        Message.Error(ParentWindow, 76, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      #endregion
      // The folder is resolved on the destination connection, the source element on the source
      // connection.
      var destfolder = m_destination.Connection.GetItem(args["destfolder"]);
      BaseItem version = null;
      if (args.ContainsKey("baseelement"))
      {
        version = m_srcConnection.GetItem(args["baseelement"]);
        // With a "version" key, the element must be a file and the version must be non-zero,
        // otherwise error 46. The file's version list is then searched for an equal CKVersion; no
        // match leaves version null.
        if (args.ContainsKey("version"))
        {
          var eversion = new CKVersion(args["version"]);
          if (!(version is FileItem) || eversion.IsZero)
          {
            Message.Error(ParentWindow, 46, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
            return false;
          }
          var fileItem = version;
          version = null;
          foreach (var it in m_srcConnection.GetVersions(fileItem))
          {
            if (it.Version == eversion)
            {
              version = it;
              break;
            }
          }
        }
        // The folder is checked here when a base element is given, and below for a purely
        // local source.
        if (version == null || destfolder == null)
        {
          Message.Error(ParentWindow, 47, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
          return false;
        }
        // Both items go through Helper.EnsureHasData before the dialog reads their names and
        // infos.
        Helper.EnsureHasData(version);
        Helper.EnsureHasData(destfolder);
      }
      else if (destfolder == null)
      {
        Message.Error(ParentWindow, 47, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      SimpleTaskResult resultcode = SimpleTaskResult.Cancel;
      bool donotaskanymore = false;
      Action act = (() =>
      {
        #region CreateDialogWindow
        SimpleTaskDialogModel dlg;
        String dtype = String.Empty;
        // A null version, as for a purely local source, fails every is test and gets the file
        // wording.
        if (version is FolderItem) { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Ordner wird überschrieben")); dtype = MelnoTec.Common.tr._("den Ordner"); }
        else if (version is VersionItem) { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Version wird überschrieben")); dtype = MelnoTec.Common.tr._("diese Version"); }
        else { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Datei wird überschrieben")); dtype = MelnoTec.Common.tr._("diese Datei"); }
        // A FolderItem target gets the folder label; any other target gets the generic "found"
        // label.
        if (destfolder is FolderItem)
        {
          dlg.AddControl(new SimpleTaskLabel()
          {
            Text = MelnoTec.Common.tr._("Im Ordner \"{0}\" befindet sich bereits ein Element gleichen Namens", destfolder.Name),
            Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
          });


          // The jump button appears only for a request that carries "baselinkid" and a source that
          // is not the folder itself; choosing it yields Ok, which maps to FINISH.
          if (args.ContainsKey("baselinkid") && version != destfolder)
          {
            dlg.AddControl(new SimpleTaskInfoButton()
            {
              Text = MelnoTec.Common.tr._("Originalordner"),
              Description = MelnoTec.Common.tr._("Direkt zum Originalordner"),
              Infos = Helper.GenButtonInfos(destfolder),
              Result = SimpleTaskResult.Ok
            });
          }

          dlg.AddControl(new SimpleTaskInfoButton()
          {
            Text = MelnoTec.Common.tr._("Ja, überspringen"),
            Description = MelnoTec.Common.tr._("Den vorhandenen {0} im DMS rechts öffnen (zum rechten Fenster springen)", dtype),
            Infos = Helper.GenButtonInfos(destfolder),
            Result = SimpleTaskResult.Ignore
          });
          dlg.AddControl(new SimpleTaskInfoButton()
          {
            Text = MelnoTec.Common.tr._("Nein, überschreiben"),
            Description = MelnoTec.Common.tr._("{0} \"{1}\" überschreiben.", dtype, args["filename"]),
            Infos = GenHTML(version, args, args["filename"]),
            Result = SimpleTaskResult.Retry
          });
        }
        else
        {
          dlg.AddControl(new SimpleTaskLabel()
          {
            Text = MelnoTec.Common.tr._("Zielordner gefunden"),
            Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
          });
          // For a non-folder target, the button is also withheld while CheckoutManager finds a
          // checkout for it.
          if (args.ContainsKey("baselinkid") && version != destfolder && CheckoutManager.FindCheckout(destfolder) == null)
          {
            dlg.AddControl(new SimpleTaskInfoButton()
            {
              Text = MelnoTec.Common.tr._("Originaldatei"),
              Description = MelnoTec.Common.tr._("Direkt zur Originaldatei"),
              Infos = GenHTML(version, args, null),
              Result = SimpleTaskResult.Ok
            });
          }
          dlg.AddControl(new SimpleTaskInfoButton()
          {
            Text = MelnoTec.Common.tr._("Ja, überspringen"),
            Description = MelnoTec.Common.tr._("Den vorhandenen {0} öffnen/zeigen", dtype),
            Infos = Helper.GenButtonInfos(destfolder),
            Result = SimpleTaskResult.Ignore
          });
          dlg.AddControl(new SimpleTaskInfoButton()
          {
            Text = MelnoTec.Common.tr._("Nein, überschreiben"),
            Description = MelnoTec.Common.tr._("{0} \"{1}\" überschreiben.", dtype, args["filename"]),
            Infos = GenHTML(version, args, args["filename"]),
            Result = SimpleTaskResult.Retry
          });
        }
        dlg.CheckBoxText = MelnoTec.Common.tr._("(Diesen Dialog nicht erneut anzeigen)");
        dlg.CheckBoxVisible = true;
        var wnd = new SimpleTaskDialog
        {
          DataContext = dlg
        };
        ParentWindow.HostDialog(wnd);
        resultcode = dlg.Result;
        donotaskanymore = dlg.CheckBoxChecked;
        #endregion
      });
      if (ParentWindow.InvokeRequired) ParentWindow.Invoke(act);
      else act();
      if (resultcode == SimpleTaskResult.Cancel)
        return false;
      ret = new Dictionary<string, string>();
      // Retry here means overwrite and is sent as CUSTOMFILE, not RETRY as in the error dialogs.
      if (resultcode == SimpleTaskResult.Retry)
        ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_CUSTOMFILE;
      else if (resultcode == SimpleTaskResult.Ok) ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_FINISH;
      else ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_NORMAL;
      if (donotaskanymore)
        ret[BgJobs.Opener.DONTASK] = BgJobs.Opener.DONTASK_TRUE;
      return true;
    }
    #endregion

    #region JobHaltCustomFullPath
    /// <summary>
    /// Like JobHaltOverwrite, but the target is named by path. "destfolder" is optional, so
    /// destItem may be null; then no jump button is offered. The result mapping is the same: Retry
    /// to CUSTOMFILE, Ok to FINISH, Ignore to NORMAL.
    /// </summary>
    private bool JobHaltCustomFullPath(Dictionary<string, string> args, out Dictionary<string, string> ret)
    {
      #region CheckArgs
      var args1 = new List<String>();
      foreach (var kvp in args) args1.Add(kvp.Key + " = " + kvp.Value + "\n");
      ret = null;
      // Needs "filename" and either "baseelement" or "localfile"; "destfolder" is not required
      // here.
      if (!args.ContainsKey("baseelement") && !args.ContainsKey("localfile") ||
        !args.ContainsKey("filename"))
      {
        Message.Error(ParentWindow, 76, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      #endregion
      BaseItem version = null;
      BaseItem destItem = null;
      if (args.ContainsKey("destfolder"))
        destItem = m_destination.Connection.GetItem(args["destfolder"]);
      // Only a resolved target is prepared; a missing one is allowed here.
      if (destItem != null)
        Helper.EnsureHasData(destItem);
      if (args.ContainsKey("baseelement"))
      {
        version = m_srcConnection.GetItem(args["baseelement"]);
        if (args.ContainsKey("version"))
        {
          var eversion = new CKVersion(args["version"]);
          if (!(version is FileItem) || eversion.IsZero)
          {
            Message.Error(ParentWindow, 46, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
            return false;
          }
          var fileItem = version;
          version = null;
          foreach (var it in m_srcConnection.GetVersions(fileItem))
          {
            if (it.Version == eversion)
            {
              version = it;
              break;
            }
          }
        }
        if (version == null)
        {
          Message.Error(ParentWindow, 47, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
          return false;
        }
        Helper.EnsureHasData(version);
      }
      SimpleTaskResult resultcode = SimpleTaskResult.Cancel;
      bool donotaskanymore = false;
      Action act = (() =>
      {
        #region CreateDialogWindow
        SimpleTaskDialogModel dlg;
        String itemtype;
        String dtype = String.Empty;
        // itemtype lets a purely local source be shown as a folder, since there is no FolderItem
        // to test.
        args.TryGetValue("itemtype", out itemtype);
        String name;
        // "filename" is already required by the check above; the fallbacks to the element name and
        // then "localfile" only apply if that check changes.
        if (!args.TryGetValue("filename", out name))
          name = version?.Name ?? args["localfile"];
        if (version is FolderItem || itemtype == "folder")
        {
          dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Ordner wird überschrieben"));
          dtype = MelnoTec.Common.tr._("den Ordner");
          dlg.AddControl(new SimpleTaskLabel()
          {
            Text = MelnoTec.Common.tr._("Zielordner \"{0}\" gefunden", name),
            Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
          });
          if (args.ContainsKey("baselinkid") && destItem != null && version != destItem)
          {
            dlg.AddControl(new SimpleTaskInfoButton()
            {
              Text = MelnoTec.Common.tr._("Originalordner"),
              Description = MelnoTec.Common.tr._("Direkt zum Originalordner \"{0}\"", destItem.Name),
              Infos = Helper.GenButtonInfos(destItem),
              Result = SimpleTaskResult.Ok
            });
          }
        }
        else
        {
          dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Datei wird überschrieben"));
          dtype = MelnoTec.Common.tr._("diese Datei");
          dlg.AddControl(new SimpleTaskLabel()
          {
            Text = MelnoTec.Common.tr._("Zieldatei \"{0}\" gefunden", name),
            Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
          });
          if (args.ContainsKey("baselinkid") && destItem != null && version != destItem && CheckoutManager.FindCheckout(destItem) == null)
          {
            dlg.AddControl(new SimpleTaskInfoButton()
            {
              Text = MelnoTec.Common.tr._("Originaldatei"),
              Description = MelnoTec.Common.tr._("Direkt zur Originaldatei \"{0}\"", destItem.Name),
              Infos = GenHTML(version, args, null),
              Result = SimpleTaskResult.Ok
            });
          }
        }
        // Unlike the other buttons, the skip button carries no info block here.
        dlg.AddControl(new SimpleTaskInfoButton()
        {
          Text = MelnoTec.Common.tr._("Ja, überspringen"),
          Description = MelnoTec.Common.tr._("Die vorhandene {0} öffnen", dtype),
          Result = SimpleTaskResult.Ignore
        });
        dlg.AddControl(new SimpleTaskInfoButton()
        {
          Text = MelnoTec.Common.tr._("Nein, überschreiben"),
          Description = MelnoTec.Common.tr._("Alte {0} \"{1}\" überschreiben.", dtype, args["filename"]),
          Infos = GenHTML(version, args, args["filename"]),
          Result = SimpleTaskResult.Retry
        });
        dlg.CheckBoxText = MelnoTec.Common.tr._("(Diesen Dialog nicht erneut anzeigen)");
        dlg.CheckBoxVisible = true;
        var wnd = new SimpleTaskDialog
        {
          DataContext = dlg
        };
        ParentWindow.HostDialog(wnd);
        resultcode = dlg.Result;
        donotaskanymore = dlg.CheckBoxChecked;
        #endregion
      });
      if (ParentWindow.InvokeRequired) ParentWindow.Invoke(act);
      else act();
      if (resultcode == SimpleTaskResult.Cancel)
        return false;
      ret = new Dictionary<string, string>();
      if (resultcode == SimpleTaskResult.Retry)
        ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_CUSTOMFILE;
      else if (resultcode == SimpleTaskResult.Ok) ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_FINISH;
      else ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_NORMAL;
      if (donotaskanymore)
        ret[BgJobs.Opener.DONTASK] = BgJobs.Opener.DONTASK_TRUE;
      return true;
    }
    #endregion

    #region JobHaltCustom
    /// <summary>
    /// Handles "custom", "unpack-partially" and "unpack-fully" failures, and translated
    /// non-conflict questions, with Ignore and Retry. Retry maps to RESULTCODE_RETRY; Ignore maps
    /// to RESULTCODE_NORMAL.
    /// </summary>
    private bool JobHaltCustom(Dictionary<String, String> args, DMSException rex, out Dictionary<String, String> ret)
    {
      #region CheckArgs
      var args1 = new List<String>();
      foreach (var kvp in args) args1.Add(kvp.Key + " = " + kvp.Value + "\n");
      ret = null;
      // Requires "errorfile" on top of "filename" and a source key; JobHalt's translation fills
      // "errorfile" with an empty string for this reason.
      if (!args.ContainsKey("errorfile") || (!args.ContainsKey("baseelement") && !args.ContainsKey("localfile") || !args.ContainsKey("filename")))
      {
        Message.Error(ParentWindow, 81, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      #endregion
      BaseItem version = null;
      if (args.ContainsKey("baseelement"))
      {
        version = m_srcConnection.GetItem(args["baseelement"]);
        if (args.ContainsKey("version"))
        {
          var eversion = new CKVersion(args["version"]);
          if (!(version is FileItem) || eversion.IsZero)
          {
            Message.Error(ParentWindow, 46, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
            return false;
          }
          var fileItem = version;
          version = null;
          foreach (var it in m_srcConnection.GetVersions(fileItem))
          {
            if (it.Version == eversion)
            {
              version = it;
              break;
            }
          }
        }
        // An element that cannot be found, or a version that is not listed, shows error 82.
        if (version == null)
        {
          Message.Error(ParentWindow, 82, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
          return false;
        }
        Helper.EnsureHasData(version);
      }
      SimpleTaskResult resultcode = SimpleTaskResult.Cancel;
      bool donotaskanymore = false;
      Action act = (() =>
      {
        #region CreateDialogWindow
        SimpleTaskDialogModel dlg;
        String dtype = String.Empty;
        // Besides folders, versions and files, this dialog also names file links and folder links.
        if (version is FolderItem) { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Ordner wird überschrieben")); dtype = MelnoTec.Common.tr._("den Ordner"); }
        else if (version is VersionItem) { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Version wird überschrieben")); dtype = MelnoTec.Common.tr._("diese Version"); }
        else if (version is FileLinkItem) { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Verknüpfung wird überschrieben")); dtype = MelnoTec.Common.tr._("diese Verknüpfung"); }
        else if (version is FolderLinkItem) { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Ordnerverknüpfung wird überschrieben")); dtype = MelnoTec.Common.tr._("diese Ordnerverknüpfung"); }
        else { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Datei wird überschrieben")); dtype = MelnoTec.Common.tr._("diese Datei"); }
        String message = null;
        // rex's message takes priority over "errormessage", and the generic access line is always
        // added. Example: rex null and errormessage "disk full" give "disk full", a line break,
        // then the generic line.
        if (rex != null)
          message = rex.Message;
        else if (args.ContainsKey("errormessage"))
          message = args["errormessage"];

        if (String.IsNullOrEmpty(message))
          message = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen");
        else
          message += "\n" + MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen");
        dlg.AddControl(new SimpleTaskLabel()
        {
          Text = MelnoTec.Common.tr._("Die Aktion konnte auf {0} nicht ausgeführt werden", dtype),
          Description = message
        });
        // With no element, GenHTML describes the local file from "localfile".
        dlg.AddControl(new SimpleTaskInfoButton()
        {
          Text = MelnoTec.Common.tr._("Ignorieren"),
          Description = MelnoTec.Common.tr._("{0} ignorieren", dtype),
          Infos = GenHTML(version, args, null),
          Result = SimpleTaskResult.Ignore
        });
        dlg.AddControl(new SimpleTaskButton()
        {
          Text = MelnoTec.Common.tr._("Versuchen wiederholen"),
          Description = MelnoTec.Common.tr._("Der Zugriff wird danach erneut versucht"),
          Result = SimpleTaskResult.Retry
        });
        dlg.CheckBoxText = MelnoTec.Common.tr._("(Diesen Dialog nicht erneut anzeigen)");
        dlg.CheckBoxVisible = true;
        var wnd = new SimpleTaskDialog
        {
          DataContext = dlg
        };
        ParentWindow.HostDialog(wnd);
        resultcode = dlg.Result;
        donotaskanymore = dlg.CheckBoxChecked;
        #endregion
      });
      if (ParentWindow.InvokeRequired) ParentWindow.Invoke(act);
      else act();
      if (resultcode == SimpleTaskResult.Cancel)
        return false;
      ret = new Dictionary<string, string>();
      if (resultcode == SimpleTaskResult.Retry)
        ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_RETRY;
      else ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_NORMAL;
      if (donotaskanymore)
        ret[BgJobs.Opener.DONTASK] = BgJobs.Opener.DONTASK_TRUE;
      return true;
    }
    #endregion

    #region JobHaltDisplayPartly
    /// <summary>
    /// Handles "display-partly" with three choices and no checkbox, so it never returns DONTASK.
    /// Retry maps to RETRY, overwrite (Ok) to CUSTOMFILE and keeping the existing folder (Ignore)
    /// to NORMAL.
    /// </summary>
    private bool JobHaltDisplayPartly(Dictionary<string, string> args, DMSException rex, out Dictionary<string, string> ret)
    {
      #region CheckArgs
      var args1 = new List<String>();
      foreach (var kvp in args) args1.Add(kvp.Key + " = " + kvp.Value + "\n");
      ret = null;
      // Needs "destelement", "filename", and either "baseelement" or "localfile".
      if (!args.ContainsKey("destelement") || (!args.ContainsKey("baseelement") && !args.ContainsKey("localfile") ||
        !args.ContainsKey("filename")))
      {
        Message.Error(ParentWindow, 83, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      #endregion

      BaseItem version = null;
      // "destelement" is resolved and checked for null before the source element is looked up.
      var destItem = m_destination.Connection.GetItem(args["destelement"]);
      if (destItem == null)
      {
        Message.Error(ParentWindow, 84, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      Helper.EnsureHasData(destItem);
      if (args.ContainsKey("baseelement"))
      {
        version = m_srcConnection.GetItem(args["baseelement"]);
        if (args.ContainsKey("version"))
        {
          var eversion = new CKVersion(args["version"]);
          if (!(version is FileItem) || eversion.IsZero)
          {
            Message.Error(ParentWindow, 46, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
            return false;
          }
          var fileItem = version;
          version = null;
          foreach (var it in m_srcConnection.GetVersions(fileItem))
          {
            if (it.Version == eversion)
            {
              version = it;
              break;
            }
          }
        }
        // Error 84 is shared by a missing target and a missing source element.
        if (version == null)
        {
          Message.Error(ParentWindow, 84, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
          return false;
        }
        Helper.EnsureHasData(version);
      }
      SimpleTaskResult resultcode = SimpleTaskResult.Cancel;
      Action act = (() =>
      {
        #region CreateDialogWindow
        SimpleTaskDialogModel dlg;
        String dtype = String.Empty;
        // Only versions get their own wording here; folders and links use the file wording.
        if (version is VersionItem) { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Version wird überschrieben")); dtype = MelnoTec.Common.tr._("diese Version"); }
        else { dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Datei wird überschrieben")); dtype = MelnoTec.Common.tr._("diese Datei"); }
        String message = null;
        if (rex != null)
          message = rex.Message;
        else if (args.ContainsKey("errormessage"))
          message = args["errormessage"];

        if (String.IsNullOrEmpty(message))
          message = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen");
        else
          message += "\n" + MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen");

        dlg.AddControl(new SimpleTaskLabel()
        {
          Text = MelnoTec.Common.tr._("Die Aktion konnte auf die Datei nicht ausgeführt werden"),
          Description = message
        });
        dlg.AddControl(new SimpleTaskInfoButton()
        {
          Text = MelnoTec.Common.tr._("Ignorieren"),
          Description = MelnoTec.Common.tr._("Ich verwende den vorhandenen Ordner"),
          Infos = Helper.GenButtonInfos(destItem),
          Result = SimpleTaskResult.Ignore
        });

        // The overwrite choice is reported as Ok here, while the overwrite dialogs above use Retry
        // for the same action.
        dlg.AddControl(new SimpleTaskInfoButton()
        {
          Text = MelnoTec.Common.tr._("Nein, überschreiben"),
          Description = MelnoTec.Common.tr._("{0} \"{1}\" überschreiben.", dtype, args["filename"]),
          Infos = GenHTML(version, args, args["filename"]),
          Result = SimpleTaskResult.Ok
        });
        dlg.AddControl(new SimpleTaskButton()
        {
          Text = MelnoTec.Common.tr._("Versuchen wiederholen"),
          Description = MelnoTec.Common.tr._("Ich versuche es erneut"),
          Result = SimpleTaskResult.Retry
        });
        // The checkbox is hidden, which matches the missing DONTASK handling below.
        dlg.CheckBoxVisible = false;
        var wnd = new SimpleTaskDialog
        {
          DataContext = dlg
        };
        ParentWindow.HostDialog(wnd);
        resultcode = dlg.Result;
        #endregion
      });
      if (ParentWindow.InvokeRequired) ParentWindow.Invoke(act);
      else act();
      if (resultcode == SimpleTaskResult.Cancel)
        return false;
      ret = new Dictionary<string, string>();
      if (resultcode == SimpleTaskResult.Retry)
        ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_RETRY;
      else if (resultcode == SimpleTaskResult.Ok) ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_CUSTOMFILE;
      else ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_NORMAL;
      return true;
    }
    #endregion

    #region JobHaltDisplayFully
    /// <summary>
    /// Handles "display-fully": the source element must exist, and the only button is Ignore. Any
    /// choice besides Cancel therefore answers RESULTCODE_NORMAL, possibly with DONTASK.
    /// </summary>
    private bool JobHaltDisplayFully(Dictionary<string, string> args, DMSException rex, out Dictionary<string, string> ret)
    {
      #region CheckArgs
      var args1 = new List<String>();
      foreach (var kvp in args) args1.Add(kvp.Key + " = " + kvp.Value + "\n");
      ret = null;
      // Only "baseelement" is required; a local-only source is rejected with error 81.
      if (!args.ContainsKey("baseelement"))
      {
        Message.Error(ParentWindow, 81, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      #endregion
      BaseItem item = null;
      item = m_srcConnection.GetItem(args["baseelement"]);
      if (item == null)
      {
        Message.Error(ParentWindow, 82, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      Helper.EnsureHasData(item);
      SimpleTaskResult resultcode = SimpleTaskResult.Cancel;
      bool donotaskanymore = false;
      Action act = (() =>
      {
        #region CreateDialogWindow
        var dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Die Aktion ist fehlgeschlagen"))
        {
          CheckBoxText = MelnoTec.Common.tr._("(Diesen Dialog nicht erneut anzeigen)"),
          CheckBoxVisible = true
        };
        dlg.AddControl(new SimpleTaskLabel()
        {
          Text = MelnoTec.Common.tr._("Die Aktion konnte nicht ausgeführt werden"),
          Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
        });
        dlg.AddControl(new SimpleTaskInfoButton()
        {
          Text = MelnoTec.Common.tr._("Ignorieren"),
          Description = MelnoTec.Common.tr._("Ich ignoriere den Misserfolg"),
          Infos = GenHTML(item, args, null),
          Result = SimpleTaskResult.Ignore
        });
        var wnd = new SimpleTaskDialog
        {
          DataContext = dlg
        };
        ParentWindow.HostDialog(wnd);
        resultcode = dlg.Result;
        donotaskanymore = dlg.CheckBoxChecked;
        #endregion
      });
      if (ParentWindow.InvokeRequired) ParentWindow.Invoke(act);
      else act();
      if (resultcode == SimpleTaskResult.Cancel)
        return false;
      ret = new Dictionary<string, string>();
      ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_NORMAL;
      if (donotaskanymore)
        ret[BgJobs.Opener.DONTASK] = BgJobs.Opener.DONTASK_TRUE;
      return true;
    }
    #endregion

    #region JobHaltNotFirstTryDelete
    /// <summary>
    /// Handles "notfirsttrydelete", where deleting an element failed. A button jumps to the linked
    /// file when the element resolves to one. Ignore maps to RESULTCODE_NORMAL. The jump button
    /// (Ok) sends the literal result code "custom".
    /// </summary>
    private bool JobHaltNotFirstTryDelete(Dictionary<string, string> args, DMSException rex, out Dictionary<string, string> ret)
    {
      #region CheckArgs
      var args1 = new List<String>();
      foreach (var kvp in args) args1.Add(kvp.Key + " = " + kvp.Value + "\n");
      ret = null;
      if (!args.ContainsKey("baseelement"))
      {
        Message.Error(ParentWindow, 81, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      #endregion
      BaseItem item = null;
      BaseItem fileItem = null;
      item = m_srcConnection.GetItem(args["baseelement"]);
      if (item == null)
      {
        Message.Error(ParentWindow, 82, null, args1, MelnoTec.Common.tr._("Fehler beim Kopieren"));
        return false;
      }
      // fileItem is null when the element does not resolve to a file; the check below then omits
      // the jump button.
      fileItem = FileLinkItem.AsFileItem(item);
      Helper.EnsureHasData(item);
      SimpleTaskResult resultcode = SimpleTaskResult.Cancel;
      bool donotaskanymore = false;
      Action act = (() =>
      {
        #region CreateDialogWindow
        var dlg = new SimpleTaskDialogModel(MelnoTec.Common.tr._("Die Aktion ist fehlgeschlagen"))
        {
          CheckBoxText = MelnoTec.Common.tr._("(Diesen Dialog nicht erneut anzeigen)"),
          CheckBoxVisible = true
        };
        dlg.AddControl(new SimpleTaskLabel()
        {
          Text = MelnoTec.Common.tr._("Das Element konnte nicht gelöscht werden"),
          Description = MelnoTec.Common.tr._("Der Zugriff auf die Datei oder den Ordner ist misslungen")
        });
        if (fileItem != null)
        {
          dlg.AddControl(new SimpleTaskInfoButton()
          {
            Text = MelnoTec.Common.tr._("Zur Datei"),
            Description = MelnoTec.Common.tr._("Direkt zur verknüpften Datei"),
            Infos = GenHTML(fileItem, args, null),
            Result = SimpleTaskResult.Ok
          });
        }
        dlg.AddControl(new SimpleTaskInfoButton()
        {
          Text = MelnoTec.Common.tr._("Ignorieren"),
          Description = MelnoTec.Common.tr._("Ich ignoriere den Misserfolg"),
          Infos = GenHTML(item, args, null),
          Result = SimpleTaskResult.Ignore
        });
        var wnd = new SimpleTaskDialog
        {
          DataContext = dlg
        };
        ParentWindow.HostDialog(wnd);
        resultcode = dlg.Result;
        donotaskanymore = dlg.CheckBoxChecked;
        #endregion
      });
      if (ParentWindow.InvokeRequired) ParentWindow.Invoke(act);
      else act();
      if (resultcode == SimpleTaskResult.Cancel)
        return false;
      ret = new Dictionary<string, string>();
      // Every result except Ignore and Cancel, which in practice is the jump button, becomes
      // "custom".
      if (resultcode == SimpleTaskResult.Ignore)
        ret[BgJobs.Opener.RESULTCODE] = BgJobs.Opener.RESULTCODE_NORMAL;
      else ret[BgJobs.Opener.RESULTCODE] = "custom";
      if (donotaskanymore)
        ret[BgJobs.Opener.DONTASK] = BgJobs.Opener.DONTASK_TRUE;
      return true;
    }
    #endregion

    /// <summary>
    /// A cancelled job only releases the lock; no message is shown.
    /// </summary>
    protected override void JobCanceled()
    {
      ReleaseDestLock();
    }

    /// <summary>
    /// Releases the lock before showing error 47, so the entry is free while the dialog is open.
    /// </summary>
    protected override void JobError(DMSException rex)
    {
      ReleaseDestLock();
      Message.Error(ParentWindow, 47, rex, null, MelnoTec.Common.tr._("Fehler beim Kopieren\n\n{0}", rex.Unwrap().Message));
    }

    /// <summary>
    /// Same as JobError but for non-DMS exceptions, reported as error 48.
    /// </summary>
    protected override void JobException(Exception ex)
    {
      ReleaseDestLock();
      Message.Error(ParentWindow, 48, ex, null, MelnoTec.Common.tr._("Fehler beim Kopieren\n\n{0}", ex.Unwrap().Message));
    }

    /// <summary>
    /// Runs with this object as comm; called when the connections differ, tmpUpload is set or
    /// forceLocal is set. StartJob returns its result unchanged.
    /// </summary>
    protected abstract int DoLocalCopy();

    /// <summary>
    /// Runs with the destination connection as comm, only when both sides share one connection
    /// object and neither flag is set.
    /// </summary>
    protected abstract int DoCopy();

    /// <summary>
    /// Returns the progress lines for an action. "new" gives a title and the source path. "custom"
    /// gives a count line and a from/to line. Any other action gives null.
    /// </summary>
    protected override String[] GetProgressLines(String action, Dictionary<String, String> args)
    {
      if (action == "new")
        return new String[]{MelnoTec.Common.tr._("Aktion: Element(e) kopieren"),
        "\t" + m_srcConnection.Name + args["destination"]};
      if (action == "custom")
      {
        // Windows reports major version 6 or higher from Vista onwards. Those systems get counts
        // and size; older ones show the current element's name.
        if (Environment.OSVersion.Version.Major >= 6)
        {
          var ret = new String[2];
          int items = 0;
          ulong size = 0;
          // Each field is parsed in its own try, so a missing or malformed value counts as 0
          // without losing the others. Example: directories "2", files "5" and alreadycopied
          // missing give items 7 and size 0, so only the count line appears.
          try
          {
            items += int.Parse(args["directories"]);
          }
          catch { }
          try
          {
            items += int.Parse(args["files"]);
          }
          catch { }
          try
          {
            size += ulong.Parse(args["alreadycopied"]);
          }
          catch { }
          try
          {
            // tr.P_ picks the singular or plural form from items and also formats it into {0}.
            ret[0] = MelnoTec.Common.tr.P_("{0} item copied", "{0} items copied", items, items);
            // The size part is added only when something has been copied.
            if (size > 0) ret[0] += " - "+ UtilityFunctions.FormatSize(size) +" copied";
            // If a key is missing, the catch leaves the affected entries null, and the array is
            // still returned.
            ret[1] = MelnoTec.Common.tr._("Copying from \"{0}\"\nto \"{1}\"", "\t" + m_srcConnection?.Name + args["source"] + args["destination"], "\t" + m_destination.Connection?.Name + args["dest"] + args["destination"]);
          }
          catch { }
          return ret;
        }
        else
        {
          var ret = new String[2];
          try
          {
            // Both entries may stay null when a key is missing, because the catch swallows
            // KeyNotFoundException.
            ret[0] = args["currentelement"];
            ret[1] = MelnoTec.Common.tr._("Copying from \"{0}\"\nto \"{1}\"", "\t" + m_srcConnection.Name + args["source"] + args["destination"], "\t" + m_destination.Connection.Name + args["dest"] + args["destination"]);
          }
          catch { }
          return ret;
        }
      }
      return null;
    }

    /// <summary>
    /// Answers only for the job this object runs; any other id gives null.
    /// </summary>
    public MelnoTec.DMS.Connection.Types.Notification[] GetJobNotifications(int id)
    {
      if (id == m_bgJob.Id)
        return m_bgJob.GetNotifications().ToArray();
      return null;
    }

    /// <summary>
    /// Sets the job's Cancel flag; requests for other ids are ignored.
    /// </summary>
    public void CancelBackgroundJob(int id)
    {
      if (id == m_bgJob.Id)
        m_bgJob.Cancel = true;
    }

    /// <summary>
    /// Forwards the answer arguments to the job's Resume; other ids are ignored.
    /// </summary>
    public void ResumeBackgroundJob(int id, Dictionary<String, String> args)
    {
      if (id == m_bgJob.Id)
        m_bgJob.Resume(args);
    }
  }
}
