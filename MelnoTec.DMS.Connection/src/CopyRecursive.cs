/*
 * Copies a source folder tree inside the DMS to a destination folder. The base recursive iterator
 * walks the source while this job keeps a stack of destination folders that follows the current
 * depth. Folders are created or merged, file content is streamed from a download straight into an
 * upload, and links are created again. Before each write the job checks credentials, which are
 * cached by id, and looks for name clashes. When no default action is set, it pauses through
 * Job.WaitForResume with a parameter dictionary and reads the answer from Job.Params. Running
 * counters against externally set totals feed UpdateProgress.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using System.Net;
using System.Collections.Concurrent;
using System.Threading;

#endregion


namespace MelnoTec.DMS.Connection
{
  #region CopyRecursive

  /// <summary>
  /// Kopien innerhalb des DMS
  /// </summary>
  class CopyRecursive : RecursiveFileSystemJob
  {

    #region ConflictAction

    /// <summary>
    /// NotSet in a Default... property means no default is stored and the user is asked; the other
    /// values are both answers and stored defaults.
    /// </summary>
    public enum ConflictAction
    {
      NotSet = 0, Skip, Rename, Update
    }
    
    #endregion


    #region Constructor

    /// <summary>
    /// Initialisierung
    /// </summary>
    /// <param name="progress">Fortschritt</param>
    /// <param name="conn">Connection</param>
    /// <param name="destination">Ziel</param>
    public CopyRecursive(IProgressStatus progress, DMSConnection conn, FileSystemEntry destination)
      : base(conn, FileSystemEntryType.FilesystemMask)
    {
      // Handed to every download and upload call so the connection can report transfer progress.
      m_progress = progress;
      // Seeds the destination stack with the root, so Tail is valid before EnterContainer pushes
      // anything.
      m_destination.Add(destination);
    }

    #endregion


    #region properties

    private IProgressStatus m_progress;
    /// <summary>
    /// Credential lists keyed by entry id, filled by ContainerChildren and GetCred; a retry removes
    /// an entry so the next check fetches it again.
    /// </summary>
    public Dictionary<string, Credential[]> m_credCache = new Dictionary<string, Credential[]>();
    public Dictionary<string,Credential[]> CredentialCache{ get { return m_credCache; } }

    /// <summary>
    /// Used for clashes that cannot be resolved by updating, for folder clashes when no folder
    /// default applies, and for every link clash.
    /// </summary>
    public ConflictAction DefaultAction { get; set; }
    /// <summary>
    /// Used only when the clashing entry is an existing folder that can be merged into.
    /// </summary>
    public ConflictAction DefaultFolderUpdAction { get; set; }
    /// <summary>
    /// Used only when the clashing file passes CanUpdate.
    /// </summary>
    public ConflictAction DefaultUpdAction { get; set; }
    /// <summary>
    /// Only the value Skip is read: it makes every missing-rights case return without asking.
    /// </summary>
    public ConflictAction DefaultCredAction { get; set; }
    
    #endregion

    #region methods
    /// <summary>
    /// Initialisierung
    /// </summary>
    public override bool BeginIteration()
    {
      // Both the source parent and the destination root must be folders; otherwise false is
      // returned without calling the base.
      if (!Parent.Type.HasFlag(FileSystemEntryType.Folder))
      {
        return false;
      }
      if (!m_destination[0].Type.HasFlag(FileSystemEntryType.Folder))
      {
        return false;
      }
      // Sends an initial report with an empty element, before any counter has moved.
      UpdateProgress("");
      return base.BeginIteration();
    }

    /// <summary>
    /// One dispatcher runs all downloads; each file copy or update queues its download here and
    /// waits for it.
    /// </summary>
    private ThreadDispatcher m_extractThread = new ThreadDispatcher("CopyRecursive dispatcher");

    #endregion

    #region destination

    /// <summary>
    /// Destination folders that match the current source depth: index 0 is the root from the
    /// constructor and the last item is Tail.
    /// </summary>
    private List<FileSystemEntry> m_destination = new List<FileSystemEntry>();

    /// <summary>
    /// Ziel-Pfad
    /// </summary>
    public string CurrentPath
    {
      get
      {
        string sz = "";
        // Built from the base Path of source entries, e.g. entries A and B give "\A\B"; an empty
        // path gives "".
        foreach (FileSystemEntry fse in Path)
          sz += "\\" + fse.Name;
        return sz;
      }
    }

    /// <summary>
    /// Ziel-Pfad
    /// </summary>
    public string CurrentDestinationPath
    {
      get
      {
        string sz = "";
        // Same format as CurrentPath, but over the destination stack, so the root's name comes
        // first.
        foreach (FileSystemEntry fse in m_destination)
          sz += "\\" + fse.Name;
        return sz;
      }
    }

    /// <summary>
    /// Das Ziel-Folder des aktuell kopierten Folders
    /// </summary>
    public FileSystemEntry Tail
    {
      // Needs at least one item, which the constructor provides and the push/pop pairs keep.
      get { return m_destination[m_destination.Count - 1]; }
    }

    #endregion

    #region sizes
    /// <summary>
    /// Display-only strings, passed unchanged to the progress statistics.
    /// </summary>
    private string m_srcPath = ""; // Fuer Anzeige
    private string m_dstPath = "";
    /// <summary>
    /// Running counters grow while copying; the Total... values below are only set from outside and
    /// form the denominator in UpdateProgress.
    /// </summary>
    long m_sumSize = 0;
    int m_numFolders = 0;
    int m_numFiles = 0;
    int m_numLinks = 0;
    long m_totalSize = 0;
    int m_totalFolders = 0;
    int m_totalFiles = 0;
    int m_totalLinks = 0;
    public string SourcePath
    {
      get { return m_srcPath; }
      set { m_srcPath = value; }
    }
    public string DestinationPath
    {
      get { return m_dstPath; }
      set { m_dstPath = value; }
    }
    public long Size
    {
      get { return m_sumSize; }
      set { m_sumSize = value; }
    }
    public int NumFolders
    {
      get { return m_numFolders; }
      set { m_numFolders = value; }
    }
    public int NumFiles
    {
      get { return m_numFiles; }
      set { m_numFiles = value; }
    }
    public int NumLinks
    {
      get { return m_numLinks; }
      set { m_numLinks = value; }
    }
    public long TotalSize
    {
      get { return m_totalSize; }
      set { m_totalSize = value; }
    }
    public int TotalFolders
    {
      get { return m_totalFolders; }
      set { m_totalFolders = value; }
    }
    public int TotalFiles
    {
      get { return m_totalFiles; }
      set { m_totalFiles = value; }
    }
    public int TotalLinks
    {
      get { return m_totalLinks; }
      set { m_totalLinks = value; }
    }
    #endregion

    /// <summary>
    /// Einen Ordner aus dem Quellsystem in den Ziel-Ordner kopieren
    /// </summary>
    /// <param name="entry">Block aus dem Iterator</param>
    /// <returns>ob der Ordner kopiert wurde</returns>
    public override bool EnterContainer(FileSystemEntry entry)
    {
      // Checks for the create right on the current Tail before anything is made in it.
      if (!CheckDestination())
        return false;
      if (!entry.Type.HasFlag(FileSystemEntryType.Folder))
        return false;
      // Null means skipped, cancelled or not created; on Update the existing folder comes back, so
      // children are merged into it.
      var fs = CopyFolder(Tail, entry);
      if (fs == null)
        return false;
      else
        m_destination.Add(fs);
      // The new folder must also allow creating, or its children could not be written; on failure
      // it is popped again so the stack holds only folders that were entered.
      if (!CheckDestination())
      {
        m_destination.RemoveAt(m_destination.Count-1);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Ein Kind kopieren
    /// </summary>
    /// <param name="entry">Block aus dem Iterator </param>
    public override void IterateChild(FileSystemEntry entry)
    {
      // Only files and file or folder links are handled here; folders go through EnterContainer.
      if ((entry.Type & (FileSystemEntryType.File | FileSystemEntryType.FileLink | FileSystemEntryType.FolderLink)) == 0)
        return;
      // Link flags take precedence, so a folder link becomes a link and not a copy; files are
      // copied with CKVersion.Zero.
      if (CheckDestination())
        if ((entry.Type & (FileSystemEntryType.FileLink | FileSystemEntryType.FolderLink)) != 0)
          CopyLink(Tail, entry, entry.Name);
        else
          CopyFile(Tail, entry, entry.Name, CKVersion.Zero);
    }


    /// <summary>
    /// Einen Ordner im Recursive Iterator verlassen
    /// </summary>
    /// <param name="entry">Block aus dem Iterator</param>
    public override void LeaveContainer(FileSystemEntry entry)
    {
      // Undoes the push done by EnterContainer, bringing Tail back to the parent destination.
      m_destination.RemoveAt(m_destination.Count - 1);
    }


    /// <summary>
    /// Identifier cachen
    /// </summary>
    /// <param name="entries">Verzeichnis-Blöcke</param>
    public override void ContainerChildren(IEnumerable<FileSystemEntry> entries)
    {
      // Prefetches rights for child folders that are not cached yet, so later GetCred calls for
      // them skip the server; files are fetched on demand.
      foreach (var fse in entries.Where((x) => { return x.Type.HasFlag(FileSystemEntryType.Folder) && !CredentialCache.ContainsKey(x.Id); }))
        CredentialCache[fse.Id] = Connection.GetCredentialsInternal(fse.Id);
    }

    /// <summary>
    /// Rechte abfragen und cachen
    /// </summary>
    /// <param name="obj">Folder</param>
    /// <returns>Rechte</returns>
    Credential[] GetCred(FileSystemEntry obj)
    {
      return GetCred(obj.Id);
    }

    /// <summary>
    /// Rechte abfragen und cachen
    /// </summary>
    /// <param name="obj">Identifier</param>
    /// <returns>Rechte</returns>
    Credential[] GetCred(string obj)
    {
      // Fetches only on a miss; a cached list is reused until something removes it.
      if (!CredentialCache.ContainsKey(obj))
        CredentialCache[obj] = Connection.GetCredentialsInternal(obj);
      return CredentialCache[obj];
    }

    /// <summary>
    /// Einen Ordner kopieren
    /// </summary>
    /// <param name="parent">Zielordner</param>
    /// <param name="src">Quellordner</param>
    /// <returns>Neuer Ordner oder Ordner bei Update</returns>
    public FileSystemEntry CopyFolder(FileSystemEntry parent, FileSystemEntry src)
    {
      // Counted before any check, so skipped or failed folders also add to NumFolders.
      NumFolders++;
      try
      {
        // Folder infos abfragen
        FolderInfo fi = Connection.GetFoldersInternal(new string[] { src.Id }).FirstOrDefault();
        // The destination name starts as the name from the server's folder info and changes only
        // on Rename.
        string newName = fi.Name;

        // Rechte abfragen
        while (!GetCred(src).Contains(Credential.ReadFolder))
        {
          // A stored Skip default skips the folder without asking.
          if (DefaultCredAction == ConflictAction.Skip)
            return null;

          Dictionary<string, string> p = new Dictionary<string, string>();
          p["type"] = "not_read_folder";
          p["src_id"] = src.Id;
          p["src_path"] = fi.Path;
          p["src_name"] = newName;

          // Nachfragen
          Job.WaitForResume(p);
          if (Job.Cancel)
            return null;

          // parameter verarbeiten
          p = Job.Params;
          // A missing or unknown action throws; the catch below logs and rethrows it.
          if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "retry"))
            throw new Exception("Permission denied.");
          if (p["action"] == "skip")
          {
            if (p.ContainsKey("make_default"))
              DefaultCredAction = ConflictAction.Skip;
            return null;
          }
          // Retry drops the cached rights so the loop condition fetches them fresh from the
          // server.
          CredentialCache.Remove(src.Id);
        }

        // Schreibvorgang erlaubt wenn kein Konflikt
        FileSystemEntry existingEntry = null;
        string newCandidate = null;
        // isFile is false, so GenNewName keeps the whole name and does not split off an extension.
        if (!CanCreateEntry(parent, src.Name, false, out existingEntry, out newCandidate))
        {
          bool canUpdate = false;
          // Merging is offered only when the clash is with an entry whose type is exactly Folder
          // and which is not the source object itself.
          if (existingEntry?.Type == FileSystemEntryType.Folder
            && !object.ReferenceEquals(existingEntry, src))
          {
            canUpdate = true;
          }

          // Standard Action
          ConflictAction act = ConflictAction.NotSet;
          // Order: the folder-update default when merging is possible, then DefaultAction, and
          // only then a prompt.
          if (canUpdate && DefaultFolderUpdAction != ConflictAction.NotSet)
          {
            act = DefaultFolderUpdAction;
          }
          else if (DefaultAction != ConflictAction.NotSet)
          {
            act = DefaultAction;
          }
          else
          {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p["type"] = "entry_exists";
            p["parent"] = parent.Id;
            p["existing_entry"] = existingEntry.Id;
            if (canUpdate)
            {
              p["can_update"] = true.ToString();
            }
            p["src_entry"] = src.Id;
            p["new_name"] = newCandidate;

            // Nachfragen
            Job.WaitForResume(p);

            // parameter verarbeiten
            p = Job.Params;
            if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "rename" && p["action"] != "update"))
              throw new Exception("Invalid parameter.");
            if (p["action"] == "skip")
              act = ConflictAction.Skip;
            else if (p["action"] == "update")
              act = ConflictAction.Update;
            else
              act = ConflictAction.Rename;
            // make_default is stored in the folder-update default when merging was possible,
            // otherwise in DefaultAction.
            if (p.ContainsKey("make_default"))
              if(canUpdate)
                DefaultFolderUpdAction = act;
              else
                DefaultAction = act;
          }
          // Update returns the existing folder without creating one, so iteration continues inside
          // it.
          if (act == ConflictAction.Skip)
            return null;
          else if (act == ConflictAction.Update)
            return existingEntry;
          newName = newCandidate;
        }

        // The fetched info is reused as the template for the new folder, with the resolved name
        // and Fields set to null.
        fi.Name = newName;
        fi.Fields = null;
        return CopyFolderIntern(parent, src, fi);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        throw;
      }
    }

    /// <summary>
    /// Copy, einfache Operation insb. ohne Konfliktbehandlung
    /// </summary>
    /// <param name="parent">Parent-Entry</param>
    /// <param name="src">Quellordner</param>
    /// <returns>Ergebnis</returns>
    public FileSystemEntry CopyFolderIntern(FileSystemEntry parent, FileSystemEntry src, FolderInfo fi)
    {
      // Repeats the create until it succeeds, the user skips, or the job is cancelled.
      string id;
      while (true)
      {
        string err = "";
        try
        {
          id = Connection.CreateFolderInternal(parent.Id, fi);
          break;
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
          // The unwrapped message is sent in the prompt as "error".
          err = ex.Unwrap().Message;
        }

        Dictionary<string, string> p = new Dictionary<string, string>();
        p["type"] = "not_write_folder";
        p["src_entry"] = src.Id;
        p["new_name"] = fi.Name;
        p["destination"] = parent.Id;
        p["error"] = err;

        // Nachfragen
        Job.WaitForResume(p);
        if (Job.Cancel)
          return null;

        // parameter verarbeiten
        p = Job.Params;
        if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "retry"))
          throw new Exception("Invalid parameter.");
        if (p["action"] != "retry")
          return null;
      }

      // Reads the created folder back by its new id, so the caller can push a full entry onto the
      // destination stack.
      FileSystemEntry fse = Connection.GetEntriesInternal(new string[] { id }).FirstOrDefault();
      UpdateProgress(src.Name);
      return fse;
    }

    /// <summary>
    /// Eine Datei kopieren
    /// </summary>
    /// <param name="parent">Zielordner</param>
    /// <param name="src">Quelldatei</param>
    /// <param name="name">Name im Zielordner</param>
    /// <param name="srcVersion">Version der Datei (CKVersion.Zero um alle Versionen zu kopieren)</param>
    public void CopyFile(FileSystemEntry parent, FileSystemEntry src, string name, CKVersion srcVersion)
    {
      // Counted before any check, like NumFolders in CopyFolder.
      NumFiles++;
      try
      {
        FileDataInfo file_src = Connection.GetFilesInternal(new string[] { src.Id }).FirstOrDefault();
        // No file info for the id means the file is passed over without a prompt.
        if (file_src == null)
          return;

        // Rechte prüfen
        while (!GetCred(src).Contains(Credential.Read))
        {
          if (DefaultCredAction == ConflictAction.Skip)
            return;

          Dictionary<string, string> p = new Dictionary<string, string>();
          p["type"] = "not_read_file";
          p["src_id"] = src.Id;
          p["src_path"] = file_src.Path;
          p["src_name"] = name;
          if (srcVersion != CKVersion.Zero)
            p["src_version"] = srcVersion.ToString(3);

          // Nachfragen
          Job.WaitForResume(p);
          if (Job.Cancel)
            return;

          // parameter verarbeiten
          p = Job.Params;
          if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "retry"))
            throw new Exception("Permission denied.");
          if (p["action"] == "skip")
          {
            if (p.ContainsKey("make_default"))
              DefaultCredAction = ConflictAction.Skip;
            return;
          }
          // Clears the cache entry and asks again on the next pass. The key removed is the file's
          // own id.
          CredentialCache.Remove(src.Id);
        }

        // Schreibvorgang erlaubt wenn kein Konflikt
        FileSystemEntry existingEntry = null;
        string newCandidate = null;
        // isFile is true, so a new name keeps the extension, e.g. "a.txt" becomes "a (2).txt".
        bool canCreate = CanCreateEntry(parent, name, true, out existingEntry, out newCandidate);
        // Runs even without a clash; with a null existing entry it simply returns false.
        bool canUpdate = CanUpdate(existingEntry);

        if (!canCreate)
        {
          // Standard Action
          ConflictAction act = ConflictAction.NotSet;
          // When the file can be updated only DefaultUpdAction is used, and if that is unset the
          // user is asked even if DefaultAction is set.
          if (canUpdate && DefaultUpdAction != ConflictAction.NotSet)
            act = DefaultUpdAction;
          else if (!canUpdate && DefaultAction != ConflictAction.NotSet)
            act = DefaultAction;
          else
          {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p["type"] = "entry_exists";
            p["existing_entry"] = existingEntry.Id;
            p["src_entry"] = src.Id;
            if (srcVersion != CKVersion.Zero)
              p["src_version"] = srcVersion.ToString(3);
            p["new_name"] = newCandidate;
            if (canUpdate)
              p["can_update"] = true.ToString();

            // Nachfragen
            Job.WaitForResume(p);
            if (Job.Cancel)
              return;


            // parameter verarbeiten
            p = Job.Params;
            if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "rename" && p["action"] != "update"))
              throw new Exception("Invalid parameter.");
            // "update" is honoured only when the file can be updated; any other answer except skip
            // turns into Rename.
            if (p["action"] == "skip")
              act = ConflictAction.Skip;
            else if (canUpdate && p["action"] == "update")
            {
              act = ConflictAction.Update;
            }
            else
              act = ConflictAction.Rename;
            // With an updatable file the choice goes into DefaultUpdAction, and a skip or rename
            // also goes into DefaultAction so that later non-updatable clashes follow it.
            if (p.ContainsKey("make_default"))
              if (canUpdate)
              {
                DefaultUpdAction = act;
                if (act != ConflictAction.Update)
                  DefaultAction = act;
              }
              else
                DefaultAction = act;
          }
          if (act == ConflictAction.Update)
          {
            // newCandidate is passed so that UpdateFile can fall back to copying under that name.
            UpdateFile(file_src, srcVersion, existingEntry, parent, newCandidate);
            return;
          }
          else if (act == ConflictAction.Skip)
          {
            // A skipped file still adds its size, so Size can reach TotalSize.
            Size += file_src.Size;
            UpdateProgress(src.Name);
            return;
          }
          // Rename falls through to the plain copy below with the generated name.
          name = newCandidate;
        }

        // Kopieren versuchen, ansonsten Standardaktion ausfuehren
        CopyFileIntern(parent, file_src, srcVersion, name);

      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        throw;
      }
    }

    /// <summary>
    /// Einfache Kopieroperation ohne Behandlung von Konflikten
    /// </summary>
    /// <param name="src">Quelldatei</param>
    /// <param name="parent">Zielverzeichnis</param>
    /// <param name="name">neuer Name</param>
    /// <param name="srcVersion">Quellversion</param>
    public void CopyFileIntern(FileSystemEntry parent, FileDataInfo src, CKVersion srcVersion, string name)
    {
      // Each pass builds a new pipe and download; the loop ends on success, skip or cancel.
      while (true)
      {
        string szErr = "";
        long addedSize = 0;
        try
        {
          // Pipe entsprechend callbacks initialisieren
          PipeStream pipe = new PipeStream(524288);
          ProxyStream ps = new ProxyStream(pipe);
          DateTime last = DateTime.Now;
          // Called with the byte count of each read by the upload: adds it to Size and to
          // addedSize and reports progress at most once every 200 ms.
          ps.ReadCallback = (i) =>
          {
            Size += i;
            addedSize += i;
            if ((DateTime.Now - last).TotalMilliseconds > 200)
            {
              UpdateProgress(src.Name);
              last = DateTime.Now;
            }
          };

          Exception extractEx = null;

          // Hash explizit ermitteln bzw. benutzen wenn neueste Version
          string hash = "";
          // CKVersion.Zero uses the hash from the file info; any other version fetches that
          // version's own hash, which the download gets as bytes.
          if (srcVersion == CKVersion.Zero)
            hash = src.Hash;
          else
          {
            VersionInfo vi = this.Connection.GetVersionInternal(src.Id, srcVersion.ToString(3), false);
            hash = vi.Hash;
          }
          // asynchron auslesen und in die Pipe schreiben
          System.Threading.Tasks.Task extract = m_extractThread.BeginInvoke(new Action(() =>
          {
            try
            {
              this.Connection.DownloadToStreamInternal(m_progress, src.Id, srcVersion.ToString(), pipe, hash.FromHexString(), false);
            }
            catch (Exception exExtract)
            {
              // Keeps the error for this thread and closes the pipe, ending the stream the upload
              // reads.
              extractEx = exExtract;
              pipe.Close();
            }
          }));

          // Datei in DMS hochladen
          try
          {
            // Creates the new file under parent with the given name, taking its content from the
            // proxy stream.
            this.Connection.CreateFileInternal(m_progress, parent.Id, name, ps, null);
          }
          finally
          {
            // Closed even when the upload throws.
            pipe.Close();
          }
          // A download error is only visible here after the upload has finished, so an upload that
          // ended without error can still be turned into a failure and offered for retry. The
          // download closes the pipe before it checks the hash, so its end is awaited first.
          extract.Wait();
          if (extractEx != null)
            // InvalidOperationException anstelle von SecurityException, da dieses die weitere
            // Berarbeitung unterbricht
            throw new InvalidOperationException("Extraktionsfehler: " + extractEx.Unwrap().Message, extractEx);
          break;
        }
        catch (Exception ex)
        {
          // The transformed exception's message is sent in the prompt as "error".
          ex = ExceptionHandling.TransformException(ex);
          Logging.WriteException(ex);
          szErr = ex.Message;
        }

        // Neuaufsetzen mit dem Fehlertext
        Dictionary<string, string> p = new Dictionary<string, string>();
        p["type"] = "not_write_file";
        p["src_entry"] = src.Id;
        if (srcVersion != CKVersion.Zero)
          p["src_version"] = srcVersion.ToString(3);
        p["new_name"] = name;
        p["destination"] = parent.Id;
        p["error"] = szErr;

        // Nachfragen
        Job.WaitForResume(p);
        // Cancel leaves the loop, so the final progress report still runs.
        if (Job.Cancel)
          break;

        // parameter verarbeiten
        p = Job.Params;
        if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "retry"))
          throw new Exception("Invalid parameter.");
        // Retry takes this pass's bytes back out of Size, e.g. 300000 bytes read before a failure
        // are subtracted so they are not counted twice.
        if (p["action"] != "retry")
          break;
        else
          Size -= addedSize;
      }
      UpdateProgress(src.Name);
    }

    /// <summary>
    /// Kopieren von Soft- und Hardlinks
    /// </summary>
    /// <param name="parent">Zielordner</param>
    /// <param name="src">Quellknoten </param>
    /// <param name="name">neuer Name</param>
    public void CopyLink(FileSystemEntry parent, FileSystemEntry src, string name)
    {
      // Counted before the empty-target check, so links that are passed over are counted too.
      NumLinks++;
      try
      {
        // Prüfen ob Liste der Verknüpfungspunkte leer ist, dann aussteigen
        if (String.IsNullOrEmpty(src.LinkTo))
          return;

        // Ggf. Konflikt und Standardaktion behandeln
        FileSystemEntry existingEntry = null;
        string newCandidate = null;
        // Links are named like files, so a generated name keeps the extension.
        if (!CanCreateEntry(parent, name, true, out existingEntry, out newCandidate))
        {
          ConflictAction act = ConflictAction.NotSet;
          // Links are never updated: only DefaultAction applies and only skip or rename is
          // accepted.
          if (DefaultAction != ConflictAction.NotSet)
            act = DefaultAction;
          else
          {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p["type"] = "entry_exists";
            p["existing_entry"] = existingEntry.Id;
            p["src_entry"] = src.Id;
            p["new_name"] = newCandidate;

            // Nachfragen
            Job.WaitForResume(p);
            if (Job.Cancel)
              return;


            // parameter verarbeiten
            p = Job.Params;
            if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "rename"))
              throw new Exception("Invalid parameter.");
            if (p["action"] == "skip")
              act = ConflictAction.Skip;
            else
              act = ConflictAction.Rename;
            if (p.ContainsKey("make_default"))
              DefaultAction = act;
          }
          if (act == ConflictAction.Skip)
          {
            return;
          }
          name = newCandidate;
        }

        // Link ins DMS hochladen
        string szErr;
        Dictionary<string, string> errParams;
        // Loops while the answer is retry; success and cancel leave through break before the loop
        // condition reads errParams.
        do
        {
          // Cleared on each pass so an earlier message does not stay.
          szErr = ""; // Reset fuer retry
          try
          {
            this.Connection.CreateLinkInternal(parent.Id, src.LinkTo, name);
            break;
          }
          catch (Exception ex)
          {
            ex = ExceptionHandling.TransformException(ex);
            Logging.WriteException(ex);
            szErr = ex.Message;
          }
          // Fehler behandeln
          errParams = new Dictionary<string, string>();
          errParams["type"] = "not_write_file";
          errParams["src_entry"] = src.Id;
          errParams["new_name"] = name;
          errParams["destination"] = parent.Id;
          errParams["error"] = szErr;

          // Nachfragen
          Job.WaitForResume(errParams);
          if (Job.Cancel)
            break;

          // parameter verarbeiten
          errParams = Job.Params;
          if (!errParams.ContainsKey("action") || (errParams["action"] != "skip" && errParams["action"] != "retry"))
            throw new Exception("Invalid parameter.");
        } while (errParams["action"] == "retry");
        // Reported after success, skip or cancel alike.
        UpdateProgress(src.Name);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        throw;
      }
    }

    /// <summary>
    /// Eine Datei aktualisieren
    /// </summary>
    /// <param name="src">Quelldatei</param>
    /// <param name="srcVersion">Version der Quelle</param>
    /// <param name="dst">Zieldatei</param>
    /// <param name="parent">Parent der Zieldatei (nur bei Behandlung von Fehlern)</param>
    /// <param name="newName">neuer Name (nur bei Behandlung von Fehlern)</param>
    public void UpdateFile(FileDataInfo src, CKVersion srcVersion, FileSystemEntry dst, FileSystemEntry parent, string newName)
    {
      // Overwrites an existing file with the source content using the same pipe scheme as
      // CopyFileIntern, retrying on failure.
      while (true)
      {
        string szErr = "";
        long addedSize = 0;
        try
        {
          // The lock on the target is held for the whole transfer and released when the using
          // block disposes it.
          using (this.Connection.AcquireLockInternal(new string[] { dst.Id }, false,false))
          {
            // Pipe entsprechend callbacks initialisieren
            PipeStream pipe = new PipeStream(524288);
            ProxyStream ps = new ProxyStream(pipe);
            DateTime last = DateTime.Now;
            ps.ReadCallback = (i) =>
            {
              Size += i;
              addedSize += i;
              if ((DateTime.Now - last).TotalMilliseconds > 200)
              {
                UpdateProgress(src.Name);
                last = DateTime.Now;
              }
            };

            Exception extractEx = null;

            // Hash explizit ermitteln bzw. benutzen wenn neueste Version
            string hash = "";
            if (srcVersion == CKVersion.Zero)
              hash = src.Hash;
            else
            {
              VersionInfo vi = this.Connection.GetVersionInternal(src.Id, srcVersion.ToString(3), false);
              hash = vi.Hash;
            }
            // asynchron auslesen und in die Pipe schreiben
            System.Threading.Tasks.Task extract = m_extractThread.BeginInvoke(new Action(() =>
            {
              try
              {
                this.Connection.DownloadToStreamInternal(m_progress, src.Id, srcVersion.ToString(), pipe, hash.FromHexString(), false);
              }
              catch (Exception exExtract)
              {
                extractEx = exExtract;
                pipe.Close();
              }
            }));

            try
            {
              // Datei in DMS aktualisieren
              this.Connection.UpdateFileInternal(m_progress, dst.Id, ps, FileSystemEditOptions.None);
            } finally
            {
              // The proxy stream is closed and disposed in the finally even when the update
              // throws.
              ps.Close();
              ps.Dispose();
              ps = null;
            }
            // Waits for the download before its error is checked, so a failed download turns the
            // update into a failure.
            extract.Wait();
            if (extractEx != null)
              throw new InvalidOperationException("Extraktionsfehler: " + extractEx.Unwrap().Message, extractEx);
          }
          // Success returns here directly, so the UpdateProgress at the end runs only after a skip
          // or cancel.
          return;
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
          szErr = ex.Unwrap().Message;
        }

        // Neuaufsetzen mit dem Fehlertext
        Dictionary<string, string> p = new Dictionary<string, string>();
        // Unlike the copy prompt, this one also accepts "rename".
        p["type"] = "not_update_file";
        p["src_entry"] = src.Id;
        if (srcVersion != CKVersion.Zero)
          p["src_version"] = srcVersion.ToString(3);
        p["dst_entry"] = dst.Id;
        // The target's Parent field is sent as the destination.
        p["destination"] = dst.Parent;
        p["new_name"] = newName;
        p["error"] = szErr;

        // Nachfragen
        Job.WaitForResume(p);
        if (Job.Cancel)
          break;

        // parameter verarbeiten
        p = Job.Params;
        if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "retry" && p["action"] != "rename"))
          throw new Exception("Invalid parameter.");
        // Rename gives up updating and copies into parent under the name generated by
        // CanCreateEntry.
        if (p["action"] == "rename")
        {
          // in diesem Fall eine Kopieroperation versuchen
          CopyFileIntern(parent, src, srcVersion, newName);
          return;
        }
        if (p["action"] != "retry")
          break;
        else
          Size -= addedSize;
      }
      UpdateProgress(src.Name);
    }

    /// <summary>
    /// Prüfen ob ein Kind im Verzeichnis angelegt werden kann
    /// </summary>
    /// <param name="parent">Parent-Verzeichnis</param>
    /// <param name="name">Name des Kindes</param>
    /// <param name="isFile">ob es sich um ein File handelt</param>
    /// <param name="existingEntry">Entry, mit dem es in Konflikt steht</param>
    /// <param name="newName">Vorgeschlagener neuer Name</param>
    /// <returns>ob ohne Konflikt angelegt werden kann</returns>
    public bool CanCreateEntry(FileSystemEntry parent, string name, bool isFile, out FileSystemEntry existingEntry, out string newName)
    {
      // Both outputs stay null when there is no clash or when the listing is denied.
      existingEntry = null;
      newName = null;

      // Lists every file-system child of the destination so the new name can be compared with
      // them.
      EntriesResult source = Connection.GetChildEntriesInternal(parent.Id, FileSystemEntryType.FilesystemMask);
      // A denied listing counts as "cannot create" with no clashing entry and no suggested name.
      if (source.PermissionDenied)
        return false;

      // wenn keine kinder vorhanden, true
      if (source.Entries == null || source.Entries.Length == 0)
        return true;

      // kann angelegt werden wenn alle namen ungleich sind
      if (source.Entries.All((e) => { return ! e.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase); }))
        return true;

      // ansonsten den konflikt und den neuen namen ermitteln
      foreach (var e in source.Entries)
        if (e.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
        {
          // Takes the first child whose name matches, ignoring case with the invariant culture.
          existingEntry = e;
          break;
        }
      // The suggestion is checked against all siblings, not just the clashing one.
      newName = GenNewName(name, isFile, source.Entries);
      return false;
    }

    /// <summary>
    /// Prüfen ob eine vorhandene Datei aktualisiert werden kann
    /// </summary>
    /// <param name="existingEntry">Zieldatei (kann null sein)</param>
    /// <returns>ob aktualisiert werden kann</returns>
    public bool CanUpdate(FileSystemEntry existingEntry)
    {
      // Only files can be updated; folders, links and null return false.
      if (existingEntry == null
        || (!existingEntry.Type.HasFlag(FileSystemEntryType.File)))
        return false;

      // prüfen ob genügend rechte auf der gegebenen datei vorhanden sind
      if (!GetCred(existingEntry).Contains(Credential.Write))
        return false;

      // Fresh file info is needed for the lock and expiration checks below.
      FileDataInfo fileInfo = this.Connection.GetFilesInternal(new string[] { existingEntry.Id }).FirstOrDefault();

      // Nicht aktualisieren, wenn die Datei von jemand anderem reserviert ist
      if (fileInfo.Lock != null && !fileInfo.Lock.Flags.HasFlag(LockFlags.OwnLock))
        return false;

      // Wenn das Expiration Datum da ist, kann update der Datei vom gleichen namen nie gehen
      if (fileInfo.ExpirationDate.HasValue)
        return false;

      // Reached only with write rights, no lock held by another user and no expiration date.
      return true;
    }


    #region functions

    /// <summary>
    /// Neuen Namen im Algo generieren
    /// </summary>
    /// <param name="name">Alter Name</param>
    /// <returns>neuer Name</returns>
    public static string GenNewName(string name, bool isFile, IEnumerable<FileSystemEntry> existingItems)
    {
      // Matches a trailing " (n)" suffix so an already numbered name continues from its number.
      Regex nameNum = new Regex(@"(?<name>.*) \((?<num>\d+)\)$");
      string candidate;
      string field = name;
      string fileExt = "";
      // For files the extension is kept apart and added back after the number; for folders the
      // whole name is numbered.
      if (isFile)
      {
        field = System.IO.Path.GetFileNameWithoutExtension(name);
        fileExt = System.IO.Path.GetExtension(name);
      }

      // Example: "Report.pdf" gives "Report (2).pdf"; "Report (3).pdf" gives field "Report" and
      // starts at 4.
      int num = 2;
      Match m = nameNum.Match(field);
      if (m.Success)
      {
        num = Convert.ToInt32(m.Groups["num"].Value);
        field = m.Groups["name"].Value;
        num++;
      }
      int previousNum;
      do
      {
        previousNum = num;
        candidate = field + " (" + num.ToString() + ")" + fileExt;
        // Each pass scans the siblings, ignoring case in the current culture; a hit raises num and
        // the loop repeats until one pass finds no match. With null siblings the first candidate
        // is returned.
        if(existingItems != null)
          foreach (var ei in existingItems)
          {
            if (candidate.Equals(ei.Name, StringComparison.CurrentCultureIgnoreCase))
            {
              num++;
              break;
            }
          }
      } while (previousNum != num);
      return candidate;
    }

    #endregion


    #region helpers

    /// <summary>
    /// Zielverzeichnis prüfen
    /// </summary>
    /// <returns>Ob kopiert werden darf</returns>
    public bool CheckDestination()
    {
      // Schreibrecht prüfen
      while (!GetCred(Tail).Contains(Credential.Create))
      {
        // Same pattern as the read checks: a stored Skip skips without asking, otherwise the user
        // is asked to skip or retry.
        if (DefaultCredAction == ConflictAction.Skip)
          return false;

        Dictionary<string, string> p = new Dictionary<string, string>();
        p["type"] = "not_write_destination";
        p["destination_id"] = Tail.Id;
        p["destination_path"] = CurrentDestinationPath;

        // Nachfragen
        Job.WaitForResume(p);
        if (Job.Cancel)
          return false;

        // parameter verarbeiten
        p = Job.Params;
        if (!p.ContainsKey("action") || (p["action"] != "skip" && p["action"] != "retry"))
          throw new Exception("Permission denied.");
        if (p["action"] == "skip")
        {
          if (p.ContainsKey("make_default"))
            DefaultCredAction = ConflictAction.Skip;
          return false;
        }
        // Retry drops the cached rights for Tail so the loop fetches them again.
        CredentialCache.Remove((Tail.Id));
      }
      return true;
    }

    /// <summary>
    /// Fortschritt aktualisieren
    /// </summary>
    /// <param name="currentElement">Element das gerade bearbeitet wird</param>
    public void UpdateProgress(string currentElement)
    {
      // Ausgabe-Statistik zusammenbauen
      Dictionary<string, string> stat = new Dictionary<string, string>();
      // Link counters are not part of the statistics.
      stat["path"] = CurrentPath;
      stat["element"] = currentElement;
      stat["src_path"] = SourcePath;
      stat["dst_path"] = DestinationPath;
      stat["num_files"] = NumFiles.ToString();
      stat["num_folders"] = NumFolders.ToString();
      stat["size"] = Size.ToString();
      stat["total_files"] = TotalFiles.ToString();
      stat["total_folders"] = TotalFolders.ToString();
      stat["total_size"] = TotalSize.ToString();

      // Ausgabe protokollieren
      long done = (NumFolders + NumFiles) * 100 + Size;
      long total = (TotalFolders + TotalFiles) * 100 + TotalSize;
      // The job receives done and total together with the statistics under the kind "copy".
      Job.NotifyProgress(done, total, "copy", stat);
    }

    #endregion
  }
  #endregion

}
