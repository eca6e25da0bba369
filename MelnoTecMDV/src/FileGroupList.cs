/*
 * Builds the list of sub files that belong to a grouped parent file and writes the whole set into
 * one target folder. The constructor resolves the parent item through the connection and wraps
 * each GroupData record in a FileGroupItem that is given this list as its owner. ExtractTo first
 * checks every entry and the parent, mapping each file name either to the current file or to a
 * fixed server version. Only then does it touch the disk: it may move an existing target aside,
 * asks before overwriting, streams each item with its own share of the progress bar, and moves the
 * old target back if anything fails.
 */
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorroNix
{
  class FileGroupList : List<FileGroupItem>
  {
    /// <summary>
    /// Throws when parentId does not resolve to a FileItem. A null data array gives an empty list,
    /// so ExtractTo then writes only the parent.
    /// </summary>
    public FileGroupList(SystemConnection connection, string parentId, string parentVersion, GroupData[] data)
    {
      Connection = connection;
      ParentFile = Connection.GetItem(parentId) as FileItem;
      ParentVersion = new CKVersion(parentVersion);

      if (ParentFile == null)
        throw new Exception("Elternteil des Untersatzes ist unbekannt.");

      if (data != null)
      {
        foreach (var item in data)
          Add(new FileGroupItem(this, item));
      }
    }


    public SystemConnection Connection
    {
      get;
      private set;
    }



    public FileItem ParentFile
    {
      get;
      private set;
    }



    /// <summary>
    /// When this is zero, ExtractTo writes the parent's current file; otherwise it fetches this
    /// stored version from the server.
    /// </summary>
    public CKVersion ParentVersion
    {
      get;
      private set;
    }



    /// <summary>
    /// Returns false after showing its own error box, and true once every file is written. All
    /// checks run before the disk is changed, so a validation failure leaves dstDir untouched.
    /// </summary>
    public bool ExtractTo(IParentWindow pwin, IProgressStatus progress, string dstDir, bool renameDir, bool readOnly = false)
    {
      // Keys are target file names compared with the default case-sensitive comparer; values are
      // either the current FileItem or a VersionItem for a fixed version.
      var orderedItems = new Dictionary<string, BaseItem>();

      // Without the trailing separator, the backup names built below would land inside the folder
      // rather than beside it. For example, "C:\out\set\" becomes "C:\out\set", which is backed up
      // as "C:\out\set.1A2F".
      dstDir = dstDir.TrimEnd(Path.DirectorySeparatorChar);

      foreach (var item in this)
      {
        if (item.Data.Flags.HasFlag(SubfileFlags.Group))
        {
          Message.ErrorBox(pwin, tr._("Subdateien von Untersätzen dürfen nicht selbst Untersäze sein ({0}).", item.Data.SubfileId));
          return false;
        }
        else if (item.Data.Deleted != null)
        {
          // In read-only mode a deleted sub file is skipped silently, so the set is still shown
          // without it.
          if (readOnly)
          {
            // Gelöschte Dateien können nicht ausgecheckt werden, sollen aber als option auch angezeigt werden
            continue;
          }
          else
          {
            Message.ErrorBox(pwin, tr._("Die Datei '{0}' ist gelöscht und kann nicht ausgewählt werden.", item.Data.LastName));
            return false;
          }
        }
        else if (item.FileItem == null)
        {
          Message.ErrorBox(pwin, tr._("Die Subdatei '{0}' ist unbekannt.", item.Data.SubfileId));
          return false;
        }
        else
        {
          // Item info is loaded on demand, because CanOpen, CanCheckout and MaxVersion are read
          // just below.
          if (!item.FileItem.HasInfo)
            item.FileItem.UpdateInfo(false);

          if (!item.FileItem.CanOpen)
          {
            Message.ErrorBox(pwin, tr._("Die Subdatei '{0}' wird nicht von der Anwendung unterstützt, von der diese Datei erstellt wurde.", item.FileItem.Name));
            return false;
          }
          else if (orderedItems.ContainsKey(item.FileName))
          {
            Message.ErrorBox(pwin, tr._("Der Ordner enthält mehrere Dateinamen '{0}'.", item.FileName));
            return false;
          }
          else if (item.Data.Flags.HasFlag(SubfileFlags.CheckedOut) || item.FileItem.MaxVersion.IsZero)
          {
            if (!readOnly && !item.FileItem.CanCheckout)
            {
              Message.ErrorBox(pwin, tr._("Die Subdatei '{0}' wird nicht von der Anwendung unterstützt, von der diese Datei erstellt wurde.", item.FileItem.Name));
              return false;
            }
            else
            {
              // This changes the shared GroupData, so the flag stays set even if a later entry
              // makes the method return false.
              item.Data.Flags |= SubfileFlags.CheckedOut;
              orderedItems[item.FileName] = item.FileItem;
            }
          }
          else
          {
            string version = item.Data.SubfileVersion;

            // The "latest" request is settled once. The flag is cleared and the current
            // MaxVersion, written with three-digit parts, is stored in SubfileVersion, so later
            // extractions keep this same version.
            if (item.Data.Flags.HasFlag(SubfileFlags.UseLatestVersion))
            {
              item.Data.Flags &= ~SubfileFlags.UseLatestVersion;
              version = item.Data.SubfileVersion = item.FileItem.MaxVersion.ToString(Versions.Max);
            }
            try
            {
              var verInfo = Connection.GetVersion(item.Data.SubfileId, version, false);

              orderedItems[item.FileName] = new VersionItem(Connection, verInfo, item.FileItem);
            }
            catch (Exception ex)
            {
              Message.ErrorBox(pwin, tr._("Die Version '{1}' der Subdatei '{0}' wurde nicht gefunden. Ursache: {2}.", item.FileName, CKVersion.ToString(version, Connection.Configuration.DisplayedVersionFields), ex.Unwrap().Message));
              return false;
            }
          }
        }
      }

      // Hier wird zum Abschluss die Datei selbst hinzugefügt
      if (!ParentFile.HasInfo)
        ParentFile.UpdateInfo(false);

      if (readOnly && !ParentFile.CanOpen)
      {
        Message.ErrorBox(pwin, tr._("Die Untersatz-Datei '{0}' kann aufgrund mangelnder Rechte nicht ausgecheckt werden.", ParentFile.FileName));
        return false;
      }
      else if (!readOnly && !ParentFile.CanCheckout)
      {
        Message.ErrorBox(pwin, tr._("Die Untersatz-Datei '{0}' kann aufgrund mangelnder Rechte nicht ausgecheckt werden.", ParentFile.FileName));
        return false;
      }
      else if (orderedItems.ContainsKey(ParentFile.FileName))
      {
        Message.ErrorBox(pwin, tr._("Der Ordner enthält mehrere Dateinamen '{0}'.", ParentFile.FileName));
        return false;
      }
      else if (ParentVersion.IsZero)
      {
        orderedItems[ParentFile.FileName] = ParentFile;
      }
      else
      {
        try
        {
          var verInfo = Connection.GetVersion(ParentFile.Id, ParentVersion.ToString(Versions.Max), false);

          orderedItems[ParentFile.FileName] = new VersionItem(Connection, verInfo, ParentFile);
        }
        catch (Exception ex)
        {
          Message.ErrorBox(pwin, tr._("Die Version '{1}' der Untersatz-Datei '{0}' wurde nicht gefunden. Ursache: {2}.", ParentFile.FileName, ParentVersion.ToString(Connection.Configuration.DisplayedVersionFields), ex.Unwrap().Message));
          return false;
        }
      }

      // Vorhandenden Ordner umbenennen
      var renamedDir = (string)null;
      var renamedFile = (string)null;

      // Because & binds tighter than &&, an empty existing folder is reused as it is and is never
      // renamed.
      if (Directory.Exists(dstDir) & renameDir && Directory.GetFileSystemEntries(dstDir).Length > 0)
      {
        var i = 0;
        var toDir = string.Empty;

        // Picks a random suffix of four hex digits until no folder of that name exists. The check
        // sits after the name is built, so at most 1000 names are tried before giving up.
        do
        {
          toDir = dstDir + "." + string.Format("{0:X4}", new Random().Next(0, UInt16.MaxValue));

          if (++i > 1000)
          {
            Message.ErrorBox(pwin, tr._("Es kann kein neuer Name für den Ordner an seinem Pfad erzeugt werden."));
            return false;
          }
        }
        while (Directory.Exists(toDir));

        try
        {
          Directory.Move(dstDir, toDir);
        }
        catch (Exception ex)
        {
          Message.Error(pwin, 88, ex, null, tr._("Der Ordner '{0}' kann nicht umbenannt werden: {1}", dstDir, ex.Unwrap().Message));
          return false;
        }

        renamedDir = toDir;
      }
      else if (File.Exists(dstDir) & renameDir)
      {
        var i = 0;
        var toFile = string.Empty;

        do
        {
          toFile = Path.Combine(Path.GetDirectoryName(dstDir) ?? string.Empty, Path.GetFileNameWithoutExtension(dstDir) + "." + string.Format("{0:X4}", new Random().Next(0, UInt16.MaxValue)) + Path.GetExtension(dstDir));

          if (++i > 1000)
          {
            Message.ErrorBox(pwin, tr._("Es kann kein neuer Name für den Ordner erzeugt werden."));
            return false;
          }
        }
        while (File.Exists(toFile));

        try
        {
          File.Move(dstDir, toFile);
        }
        catch (Exception ex)
        {
          Message.Error(pwin, 91, ex, null, tr._("Der Ordner '{0}' kann nicht umbenannt werden: {1}", dstDir, ex.Unwrap().Message));
          return false;
        }

        renamedFile = toFile;
      }


      // Ordner erstellen
      if (!Directory.Exists(dstDir))
      {
        try
        {
          // If renameDir is false and a file still occupies the path, this throws, and the error
          // box below reports it.
          Directory.CreateDirectory(dstDir);
        }
        catch (Exception ex)
        {
          Message.Error(pwin, 86, ex, null, tr._("Der Ordner '{0}' kann nicht erstellt werden: {1}", dstDir, ex.Unwrap().Message));
          return false;
        }
      }

      try
      {
        // Bestätigung für Überschreiben einholen
        var firstExisting = string.Empty;
        var nExisting = 0;

        foreach (string file in orderedItems.Keys)
        {
          if (File.Exists(UtilityFunctions.PathFileCombine(dstDir, file)))
          {
            firstExisting = file;
            nExisting++;
          }
        }

        if (nExisting > 0 && Message.Question(pwin, tr.P_("Der angegebene Ordner enthält die Datei '{1}', die beim Auschecken überschrieben wird - wollen Sie die Datei überschreiben?", "Der angegebene Ordner enthält die {0} Dateien '{1};...', die beim Auschecken überschrieben werden - wollen Sie die Dateien überschreiben?", nExisting, firstExisting)) != System.Windows.MessageBoxResult.Yes)
          return false;


        // Dateien auschecken
        var bytesTotal = Math.Max(orderedItems.Values.Cast<IActionItem>().Sum(a => a.Size), 1);
        var bytesAt = 0L;

        foreach (var file in orderedItems)
        {
          var item = (IActionItem)file.Value;

          using (var progressRange = progress.GetProgressRange(bytesAt * 100 / bytesTotal, (bytesAt + item.Size) * 100 / bytesTotal, tr._("Die Datei '{0}' wird geschrieben.", file.Key)))
          {
            var layoutFile = UtilityFunctions.PathFileCombine(dstDir, file.Key);

            try
            {
              // Vorhandenen Schreibschutz entfernen - Können wir die Datei noch überschreiben?
              if (File.Exists(layoutFile))
              {
                try
                {
                  var attributes = File.GetAttributes(layoutFile);

                  // ReadOnly-Attribut entfernen
                  attributes &= ~FileAttributes.ReadOnly;

                  File.SetAttributes(layoutFile, attributes);
                }
                catch (Exception)
                {
                }
              }

              using (FileStream inStm = new FileStream(layoutFile, FileMode.Create))
              {
                Connection.ExtractToStream(progressRange, file.Value, inStm, false);
              }
            }
            catch (IOException ex)
            {
              Logging.WriteException(ex);


              Message.ErrorBox(pwin, tr._("Die Datei '{0}' kann nicht geschrieben werden. Bitte prüfen Sie, ob die Datei bereits geöffnet ist.\n{1}", layoutFile, ex.Message));
              return false;
            }
            catch (Exception ex)
            {
              Message.Error(pwin, 87, ex, null, tr._("Die Untersatzdatei '{0}' kann nicht ausgecheckt werden: {1}", file.Key, ex.Unwrap().Message));
              return false;
            }

            // ReadOnly-Attribut etzen?
            if (item.IsVersion | readOnly)
            {
              try
              {
                var attributes = File.GetAttributes(layoutFile);

                // ReadOnly-Attribut setzen
                attributes |= FileAttributes.ReadOnly;

                File.SetAttributes(layoutFile, attributes);
              }
              catch (Exception)
              {
              }
            }

            bytesAt += item.Size;
          }
        }

        // Änderungen nur noch auf Festplatte machen, wenn das Auschecken komplett erfolgreich war
        if (renamedDir != null)
        {
          Program.TempPaths.Add(renamedDir);
          renamedDir = null;
        }
        if (renamedFile != null)
        {
          Program.TempFiles.Add(renamedFile);
          renamedFile = null;
        }

        progress.Status(100, tr._("Alle Dateien wurde geschrieben."));

        return true;
      }
      finally
      {
        // Änderungen am Filesystem rückgängig machen
        if (renamedDir != null)
        {
          try
          {
            Directory.Delete(dstDir, true);
            Directory.Move(renamedDir, dstDir);
          }
          catch
          {
          }
        }
        if (renamedFile != null)
        {
          try
          {
            Directory.Delete(dstDir, true);
            File.Move(renamedFile, dstDir);
          }
          catch
          {
          }
        }
      }
    }
  }

  /// <summary>How the server writes version numbers: each part with this many digits (parts go up to 999), as CKVersion.ToString(Max).</summary>
  internal static class Versions
  {
    public const int Max = 3;
  }
}
