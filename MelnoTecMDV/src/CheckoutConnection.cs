/*
 * Keeps a per-user record of the permanent locks this machine holds on a server connection and
 * turns them into Checkout and CheckoutGroup objects for the UI tree. Reload asks the connection
 * for locked file and folder items and splits them into locks held by other machines and locks
 * held by this machine. It then reconciles this machine's locks with the sections of an INI file
 * named after the server user id, and rebuilds the maps while reusing earlier instances.
 * CreateCheckout and CreateGroupCheckout acquire locks before building objects. A CheckoutGroup
 * registers itself with its parent when constructed and undoes that in Stop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using TorroNix.Properties;
using TorroNix.SystemItems;

using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Mapping;

namespace TorroNix
{
  /// <summary>
  /// Holds checkouts keyed by item id and groups keyed by group id. The constructor runs Reload at
  /// once, so the connection must already be usable.
  /// </summary>
  internal class CheckoutConnection : IDisposable
  {
    private SystemConnection                                     m_connection;
    private Dictionary<string, Checkout>                         m_checkouts   = new Dictionary<string, Checkout> ();
    /// <summary>
    /// Locks whose LockId differs from this machine's MachineId; they are only listed, not tracked
    /// as Checkout objects.
    /// </summary>
    private readonly ObservableCollection<BaseItem>              m_remoteCheckouts        = new ObservableCollection<BaseItem> ();
    /// <summary>
    /// Top-level tree entries: each group's tree item plus the items of checkouts that have no
    /// group id.
    /// </summary>
    private readonly ObservableCollection<BaseItem>              m_checkoutItems          = new ObservableCollection<BaseItem> ();
    /// <summary>
    /// Public field; CheckoutGroups returns the same dictionary.
    /// </summary>
    public Dictionary<string, CheckoutGroup>                     m_groups      = new Dictionary<string, CheckoutGroup> ();


    public CheckoutConnection (SystemConnection connection)
    {
      m_connection = connection;
      Reload ();
    }

    public void Dispose ()
    {
      Dispose (true);
      GC.SuppressFinalize (this);
    }

    protected void Dispose (bool disposing)
    {
      if (disposing)
      {
        // Iterates a snapshot so the loop does not depend on the dictionary staying unchanged
        // while each Dispose runs.
        foreach(var kvp in m_checkouts.ToArray ())
        {
          kvp.Value.Dispose ();
        }
        m_checkouts.Clear ();
      }
    }

    public void Reload ()
    {
      try
      {
        // Copies of the previous maps let instances for ids that are still locked be reused.
        // Whatever is left in them at the end is disposed.
        var oldCheckouts = m_checkouts.ToDictionary (a => a.Key, a => a.Value);
        var oldCheckoutGroups = m_groups.ToDictionary (a => a.Key, a => a.Value);
        m_groups.Clear ();

        m_checkouts.Clear ();
        RemoteCheckouts.Clear ();
        CheckoutItems.Clear ();
        // Only FileItem and FolderItem locks are requested.
        var checkouts = Connection.GetLockedItems (new Type[] { typeof (FileItem), typeof (FolderItem) });
        if (checkouts != null)
        {
          IniConfig config = new IniConfig (ConfigFileName);
          var openCheckoutsDict = new Dictionary<string, FileSystemEntryItem> ();
          var sysCheckoutsDict = new Dictionary<string, IniConfig.ConfigSection> ();
          // Bit flags per id: 0x01 means this machine holds the lock on the server, and 0x02 means
          // an INI section exists. For example, locked only gives 1, locked plus a section gives
          // 3, and a section only gives 2.
          var allDict = new Dictionary<string, int> ();

          foreach (var checkout in checkouts)
          {
            // Items without lock info, or with a non-permanent lock, are ignored.
            if(checkout.LockInfo != null && checkout.PermanentLock)
            {
              if(!Settings.Default.MachineId.Equals (checkout.LockInfo.LockId, StringComparison.InvariantCultureIgnoreCase))
              {
                RemoteCheckouts.Add (checkout);
              }
              else
              {
                // Dictionary.Add throws on a repeated id, which leads to the catch block and marks
                // the load as failed.
                openCheckoutsDict.Add (checkout.Id, checkout);
                allDict.Add (checkout.Id, 1);
              }
            }
          }

          foreach (var sec in config.Sections)
          {
            sysCheckoutsDict.Add (sec.Name, sec);
            if (allDict.ContainsKey (sec.Name))
            {
              allDict[sec.Name] |= 0x02;
            }
            else
            {
              allDict[sec.Name] = 0x02;
            }
          }

          List<string> alreadyClosed = new List<string> ();
          foreach (var id in allDict)
          {
            // A value of exactly 2 means the INI remembers a checkout the server no longer holds
            // for this machine. Its section is dropped, and its local file is reported only if it
            // still exists on disk.
            if(id.Value == 0x02)
            {
              var sec = config.Sections[id.Key];
              config.Sections.Remove (id.Key);
              if (sec.HasValue (Globals.CheckoutLocalFileEntry) && !string.IsNullOrEmpty (sec[Globals.CheckoutLocalFileEntry].Value) && File.Exists (sec[Globals.CheckoutLocalFileEntry].Value))
              {
                alreadyClosed.Add (sec[Globals.CheckoutLocalFileEntry].Value);
              }
            }
          }
          // Saves the INI even when no section was removed.
          config.Save ();

          // One closed file gets its own message. Several files are listed up to five; for
          // example, 7 files show the first 5 followed by "...".
          if(alreadyClosed.Count == 1)
          {
            Message.Warning (Singleton<WindowManager, WindowManager>.Instance.GetAppWindow (), tr._ ("CheckoutFileAlreadyClosed", Helper.DetectSpecialPath (alreadyClosed[0])));
          }
          else if(alreadyClosed.Count > 1)
          {
            string alreadyClosedFiles = tr._ ("CheckoutFilesAlreadyClosed");
            int max = Math.Min (5, alreadyClosed.Count);
            alreadyClosedFiles += "\n";
            alreadyClosedFiles += string.Join ("\n", alreadyClosed.Take (max).Select (a => Helper.DetectSpecialPath (a)));
            if(alreadyClosed.Count > max)
            {
              alreadyClosedFiles += "\n...";
            }
            Message.Warning (Singleton<WindowManager, WindowManager>.Instance.GetAppWindow (), alreadyClosedFiles);
          }

          foreach (var id in allDict)
          {
            // Values 1 and 3 both rebuild a checkout, so a lock with no INI section (value 1) is
            // still shown.
            if (id.Value != 0x02)
            {
              var remoteItem = openCheckoutsDict[id.Key];
              // Each lock group is set up once. The old instance is reused, and its tree item is
              // re-added because CheckoutItems was cleared. Otherwise the reload constructor reads
              // the group back from the INI and registers itself.
              if (!string.IsNullOrEmpty (remoteItem.LockInfo.LockGroup) && !CheckoutGroups.ContainsKey (remoteItem.LockInfo.LockGroup))
              {
                if (oldCheckoutGroups.ContainsKey (remoteItem.LockInfo.LockGroup))
                {
                  var ng = oldCheckoutGroups[remoteItem.LockInfo.LockGroup];
                  oldCheckoutGroups.Remove (remoteItem.LockInfo.LockGroup);
                  CheckoutGroups.Add (ng.Id, ng);
                  CheckoutItems.Add (ng.TreeItem);
                }
                else
                {
                  new CheckoutGroup (this, remoteItem.LockInfo.LockGroup);
                }
              }
              // A reused Checkout gets the freshly fetched item. Only checkouts without a group id
              // are placed at top level.
              if (oldCheckouts.ContainsKey (remoteItem.Id))
              {
                var nc = oldCheckouts[remoteItem.Id];
                oldCheckouts.Remove (remoteItem.Id);
                nc.Item = remoteItem;
                Checkouts.Add (nc.Id, nc);
                if (string.IsNullOrEmpty (nc.GroupId))
                {
                  CheckoutItems.Add (nc.Item);
                }
              }
              else
              {
                // The reference is not kept here, as in the group case above.
                new Checkout (this, id.Key, remoteItem);
              }
            }
          }
        }
        // Old instances not claimed above are no longer locked for this machine and are disposed.
        foreach (var old in oldCheckouts.ToArray ())
        {
          old.Value.Dispose ();
        }
        foreach (var old in oldCheckoutGroups.ToArray ())
        {
          old.Value.Dispose ();
        }
        Connection.CheckoutsRootItem.OnStructureChanged ();
        Connection.CheckoutsRootItem.RemoteCheckoutsRootItem.OnStructureChanged ();
      }
      catch (Exception exc)
      {
        // On any failure the collections are emptied on a best-effort basis, errors while clearing
        // are swallowed, and the root item is marked as failed to load.
        try
        {
          CheckoutGroups.Clear ();
          Checkouts.Clear ();
          CheckoutItems.Clear ();
          RemoteCheckouts.Clear ();
        }
        catch
        {
        }
        Connection.CheckoutsRootItem.LoadFailed = true;
        Logging.WriteException (exc);
      }

    }

    public SystemConnection Connection
    {
      get { return m_connection; }
    }

    public Dictionary<string, Checkout> Checkouts
    {
      get { return m_checkouts; }
    }

    public ObservableCollection<BaseItem> RemoteCheckouts
    {
      get{ return m_remoteCheckouts; }
    }

    public ObservableCollection<BaseItem> CheckoutItems
    {
      get { return m_checkoutItems; }
    }

    public Dictionary<string, CheckoutGroup > CheckoutGroups
    {
      get { return m_groups; }
    }

    public string ConfigFileName
    {
      // One INI per server user id; for example, ServerUserId "u1" gives <ConfigFilePath>/u1.ini.
      get { return Globals.ConfigFilePath + Path.DirectorySeparatorChar + Connection.ServerUserId + ".ini"; }
    }

    /// <summary>
    /// Locks the item first with no group id; if locking throws, no Checkout is built, an error is
    /// shown and null is returned.
    /// </summary>
    public Checkout CreateCheckout (IParentWindow pwin, BaseItem item, string localFile)
    {
      try
      {
        Connection.AcquirePermanentLock (null, new string[] { item.Id }, Settings.Default.MachineId, null);
        return new Checkout (this, item.Id, item, localFile, null);
      }
      catch (Exception exc)
      {
        Message.Error (pwin, 55, exc, null, tr._ ("CheckoutFocFailed", item.Name, exc.Unwrap ().Message));
        return null;
      }
    }

    /// <summary>
    /// Returns null without locking when the item is not a checkout-capable IActionItem with file
    /// dependencies, or when the dependencies are null. It also returns null when the target folder
    /// is already used or extraction fails, and returns null after an error message when locking
    /// fails.
    /// </summary>
    public CheckoutGroup CreateGroupCheckout (IParentWindow pwin, IProgressStatus progress, BaseItem item)
    {
      var actionItem = item as IActionItem;
      if (actionItem == null || !actionItem.CanCheckout || !actionItem.HasFileDeps (true))
      {
        return null;
      }
      var deps = actionItem.GetDeps (true);
      if (deps == null)
      {
        return null;
      }
      // Folder name is the file name with dots replaced; for example, "plan.dwg" becomes
      // "plan_dwg" under CheckoutPath.
      var localFile = UtilityFunctions.PathFileCombine (CheckoutManager.CheckoutPath, actionItem.FileName.Replace('.', '_'));
      // Checks groups in every connection, not only this one, comparing paths case-insensitively
      // with the current culture.
      if(CheckoutManager.Connections.SelectMany(a => a.Value.CheckoutGroups.Values).Any(a => a.LocalPath.Equals (localFile, StringComparison.CurrentCultureIgnoreCase)))
      {
        Message.ErrorBox (pwin, tr._ ("CheckoutFileAlreadyCheckedOut", localFile));
        return null;
      }
      try
      {
        if(!deps.ExtractTo (pwin, progress, localFile, true))
        {
          return null;
        }
      }
      catch(Exception exc)
      {
        Message.Error (pwin, 92, exc, null, tr._ ("CheckoutFocFailedWithFile", actionItem.FileName, exc.Unwrap ().Message));
        return null;
      }
      var groupId = item.Id;
      var lockList = new List<string>();
      lockList.Add (item.Id);
      // Locks the main item plus the subfile id of every SPECIAL dependency; other dependencies
      // are extracted but not locked.
      lockList.AddRange (deps.Where (a => a.Data.Flags.HasFlag (SubfileFlags.SPECIAL)).Select (a => a.Data.SubfileId));
      try
      {
        Connection.AcquirePermanentLock (groupId, lockList.ToArray (), Settings.Default.MachineId, null);
        // The main checkout's local file is the group folder plus the parent file name. Each
        // SPECIAL dependency gets its own Checkout with the same group id, and the group is built
        // last, writing its INI section.
        new Checkout (this, item.Id, item, UtilityFunctions.PathFileCombine (localFile, deps.ParentFile.FileName), groupId);
        foreach(var specialDep in deps.Where (a => a.Data.Flags.HasFlag (SubfileFlags.SPECIAL)))
        {
          new Checkout (this, specialDep.Data.SubfileId, specialDep.FileItem, UtilityFunctions.PathFileCombine (localFile, specialDep.FileName), groupId);
        }
        var group = new CheckoutGroup (this, groupId, localFile, deps);
        // Removes the folder from Program.TempPaths; Stop adds it back once the group ends.
        if (Program.TempPaths.Contains (localFile))
        {
          Program.TempPaths.Remove (localFile);
        }
        return group;
      }
      catch(Exception exc)
      {
        Message.Error (pwin, 93, exc, null, tr._ ("CheckoutFocFailed", item.Name, exc.Unwrap ().Message));
        return null;
      }
    }
  }



  /// <summary>
  /// A set of checkouts sharing one group id, which is the main item's id. Its member list (file
  /// name, id, version) is persisted in the INI section named after that id.
  /// </summary>
  internal class CheckoutGroup : IDisposable
  {
    public class Item
    {
      public string FileName;
      public string Id;
      public CKVersion Version;
    }

    private CheckoutGroupItem m_item;
    private List<Item> m_items;
    private bool m_disposed;
    private CheckoutConnection m_connection;
    private string m_id;
    /// <summary>
    /// Public counter, also exposed through OpenCount; nothing in this file changes it.
    /// </summary>
    public int m_openCount = 0;
    private string m_path;

    /// <summary>
    /// Builds the member list from the extracted dependencies, giving SPECIAL entries
    /// CKVersion.Zero. It creates or overwrites the INI section, then registers itself.
    /// Dictionary.Add throws if the id is already registered.
    /// </summary>
    public CheckoutGroup (CheckoutConnection parent, string id, string path, FileGroupList fl)
    {
      Parent = parent;
      Id = id;
      LocalPath = path;
      m_items = new List<Item> (fl.Select (a =>
      {
        return new Item
        {
          FileName = a.FileName,
          Id = a.Data.SubfileId,
          Version = a.Data.Flags.HasFlag (SubfileFlags.SPECIAL) ? CKVersion.Zero : new CKVersion (a.Data.SubfileVersion)
        };
      }));

      var config = new IniConfig (parent.ConfigFileName);
      IniConfig.ConfigSection sec;
      if (config.Sections.HasSection (Id))
      {
        sec = config.Sections[Id];
      }
      else
      {
        sec = new IniConfig.ConfigSection (Id);
        config.Sections.Add (Id, sec);
      }
      sec[Globals.CheckoutLocalFileEntry].Value = path;
      // Entries are "id:version:name" joined by '|'; the reload constructor parses this same
      // format.
      sec["idlist"].Value = string.Join ("|", m_items.Select (a => a.Id + ":" + a.Version.ToString (3) + ":" + a.FileName).ToArray ());
      config.Save ();

      m_item = new CheckoutGroupItem (this);
      Parent.CheckoutGroups.Add (id, this);
      Parent.CheckoutItems.Add (TreeItem);
    }

    /// <summary>
    /// Rebuilds a group from the INI during Reload. With no section, LocalPath stays null and Items
    /// stays empty. Entries that do not split into exactly three parts are skipped, so a file name
    /// containing ':' is dropped.
    /// </summary>
    public CheckoutGroup (CheckoutConnection parent, string id)
    {
      Parent = parent;
      Id = id;
      m_items = new List<Item> ();

      var config = new IniConfig (parent.ConfigFileName);
      if (config.Sections.HasSection (Id))
      {
        var sec = config.Sections[Id];
        if (sec.HasValue (Globals.CheckoutLocalFileEntry))
        {
          LocalPath = sec[Globals.CheckoutLocalFileEntry].Value;
        }
        if(sec.HasValue ("idlist"))
        {
          foreach (var al in sec["idlist"].Value.Split ('|'))
          {
            if (!string.IsNullOrEmpty (al))
            {
              var spl = al.Split (':');
              if (spl.Length == 3)
              {
                var i = new Item ();
                i.Id = spl[0];
                i.Version = new CKVersion (spl[1]);
                i.FileName = spl[2];
                m_items.Add (i);
              }
            }
          }
        }
      }

      m_item = new CheckoutGroupItem (this);
      Parent.CheckoutGroups.Add (id, this);
      Parent.CheckoutItems.Add (TreeItem);
    }

    public void Dispose ()
    {
      Dispose (true);
      GC.SuppressFinalize (this);
    }

    /// <summary>
    /// Only sets the flag and drops the tree item; TreeItem returns null afterwards and Stop
    /// becomes a no-op.
    /// </summary>
    protected void Dispose (bool disposing)
    {
      if (disposing)
      {
        m_disposed = true;
        m_item = null;
      }
    }

    public bool Disposed
    {
      get { return m_disposed; }
    }

    public CheckoutGroupItem TreeItem
    {
      get { return m_item; }
    }

    public IEnumerable<Item> Items
    {
      get { return m_items; }
    }

    public CheckoutConnection Parent
    {
      get { return m_connection; }
      private set { m_connection = value; }
    }

    public string Id
    {
      get { return m_id; }
      private set { m_id = value; }
    }

    public int OpenCount
    {
      get { return m_openCount; }
      set { m_openCount = value; }
    }

    public IEnumerable<Checkout> Checkouts
    {
      get
      {
        // Yields the main checkout (id equal to the group id) first, then every other checkout
        // whose GroupId matches, from a snapshot.
        if(Parent.Checkouts.ContainsKey(Id))
        {
          yield return Parent.Checkouts[Id];
        }
        foreach(var chk in Parent.Checkouts.Values.Where(a => a.Id != Id && a.GroupId == Id).ToArray())
        {
          yield return chk;
        }
      }
    }

    public bool CanStop
    {
      // True for a group with no checkouts, since All holds on an empty sequence.
      get { return Checkouts.All (a => a.CanStop); }
    }

    public bool IgnoreOnDisconnect
    {
      // False for a group with no checkouts.
      get { return Checkouts.Any (a => a.IgnoreOnDisconnect); }
    }

    public string LocalPath
    {
      get { return m_path; }
      private set { m_path = value; }
    }

    public Checkout MainFile
    {
      get { return Parent.Checkouts.ContainsKey (Id) ? Parent.Checkouts[Id] : null; }
    }

    /// <summary>
    /// Releases every member lock in one call under a lock on Parent. If the release throws, an
    /// error is shown and nothing else changes. Otherwise each grouped checkout is removed from the
    /// map and INI, then notified and disposed, and finally the group unregisters and disposes
    /// itself.
    /// </summary>
    public void Stop (IParentWindow pwin, bool ignoreErrors = false)
    {
      if (m_disposed)
      {
        return;
      }
      lock (Parent)
      {
        try
        {
          Parent.Connection.ReleasePermanentLock (Id, Checkouts.Select (a => a.Id).ToArray (), ignoreErrors);
        }
        catch(Exception exc)
        {
          var main = MainFile;
          if(main != null)
          {
            Message.Error (pwin, 94, exc, null, tr._ ("CheckoutCfFailed", main.Item.Name, exc.Unwrap ().Message));
          }
          else
          {
            Message.Error (pwin, 95, exc, null, tr._ ("CheckoutCreFailed", exc.Unwrap ().Message));
          }
          return;
        }
        var config = new IniConfig (Parent.ConfigFileName);
        // Selects by GroupId alone, so it includes the main checkout when that checkout carries
        // the group id, as CreateGroupCheckout sets it. The INI is saved after each removal.
        foreach (var chk in Parent.Checkouts.Values.Where (a => a.GroupId == Id).ToArray ())
        {
          Parent.Checkouts.Remove (chk.Id);
          if (config.Sections.HasSection (chk.Id))
          {
            config.Sections.Remove (chk.Id);
            config.Save ();
          }
          chk.OnCheckoutStopped ();
          chk.Dispose ();
        }
        if(!string.IsNullOrEmpty(LocalPath) && Directory.Exists(LocalPath))
        {
          // Hands the existing folder back to Program.TempPaths.
          Program.TempPaths.Add (LocalPath);
        }
        if (config.Sections.HasSection (Id))
        {
          config.Sections.Remove (Id);
          config.Save ();
        }
        Parent.CheckoutItems.Remove (TreeItem);
        Parent.CheckoutGroups.Remove (Id);
        Dispose ();
      }
    }
  }
}
