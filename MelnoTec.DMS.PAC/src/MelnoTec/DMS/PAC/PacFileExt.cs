/*
 * Implements three operations of the archive: streaming a stored file version out while hashing
 * it, adding a new version to a file and its attachments, reverting a file to an earlier version,
 * and deleting a file entry. Version numbers are parsed with CKVersion and formatted with
 * ToString(3) before they are compared with the stored Versions strings. Binaries are found
 * through BuildVersionedName, where a null version gives the unversioned name. Changes to binaries
 * are queued with EnqueueAction inside a PACTransaction. Change events are collected as actions
 * and run only after CommitTransaction returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.PAC
{
  public partial class PACFile : IDisposable , IPacArchive
  {

    #region File extraction

    /// <summary>
    /// Extract the file content.
    /// </summary>
    /// <param name="progress">Progresss status. Can be null.</param>
    /// <param name="id">The file id.</param>
    /// <param name="version">The file version. </param>
    /// <param name="stream">A stream.</param>
    /// <param name="hash">>An MD5 hashvalue. </param>
    public void ExtractToStream(MelnoTec.Common.IProgressStatus progress , String id , String version, System.IO.Stream stream, out byte[] hash)
    {

      string pathspec = version;
      hash = null;
      // Upper bound for the adaptive read size. The receive buffer is always allocated at this
      // size, so buffersize may shrink but never grows past it.
      const int BUFFERSIZE = 1024 * 512;
      int buffersize = BUFFERSIZE;
      // Opened inside the lock and closed in the finally block. It is non-null only once
      // activeReaders has been incremented, so the matching decrement and idleEvent.Set happen
      // exactly when a reader was counted.
      System.IO.Stream sin = null;
      try
      {
        lock (syncRoot)
        {
          long size;
          PacVersionInfo verinfo = null;
          PacFileAction fileEntry;
          PacFileInfo fileinfo;
          lock (this)
          {
            if (!Files.ContainsKey(id))
            {
              throw new PacException(-28, PacErrorType.InvalidId);
            }
            fileinfo = Files[id];
            // map to internal filenames
            verinfo = null;
            // An empty version means "current". A non-empty one is parsed so that, for example,
            // "2.1" is matched by its ToString(3) form against the stored version strings.
            var ver = (!String.IsNullOrEmpty(pathspec)) ? new MelnoTec.Common.CKVersion(pathspec) : MelnoTec.Common.CKVersion.Zero;
            pathspec = ver.ToString(3);
            if (!ver.IsZero)
            {
              // An explicit version must exist in the file's history, otherwise the call fails
              // with InvalidVersion.
              verinfo = fileinfo.Versions.FirstOrDefault(p => pathspec == p.Version);
              if (verinfo == null)
              {
                throw new PacException(-29, PacErrorType.InvalidVersion);
              }
            }
            else if (!String.IsNullOrEmpty(fileinfo.BinaryVersion))
            {
              // With no version requested, a file that already has a BinaryVersion resolves
              // through that version's entry. A missing entry means the metadata is inconsistent,
              // hence DataCorrupted rather than InvalidVersion.
              ver = new MelnoTec.Common.CKVersion(fileinfo.BinaryVersion);
              pathspec = ver.ToString(3);
              verinfo = fileinfo.Versions.FirstOrDefault(p => pathspec == p.Version);
              if (verinfo == null)
              {
                throw new PacException(-29, PacErrorType.DataCorrupted);
              }
            }
            // When verinfo is still null (no version requested and no BinaryVersion), pathspec
            // becomes null and the unversioned binary name is used.
            pathspec = verinfo?.BinaryVersion;
            // The pending action for the name decides where the bytes live. A Delete makes the
            // entry unreadable, a Create points to a temp file not yet written into the archive,
            // and anything else is read from the zip.
            fileEntry = LookupZipFile(BuildVersionedName(id, pathspec));
            if (fileEntry.Operation == PacFileOp.Delete)
            {
              throw new PacException(-77, PacErrorType.InvalidId);
            }
            if (fileEntry.Operation == PacFileOp.Create)
            {
              // ReadWrite sharing lets the temp file stay open for other writers while it is being
              // extracted.
              sin = System.IO.File.Open(fileEntry.TempName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
              size = sin.Length;
            }
            else
            {
              var entry = zipFile.FirstOrDefault(p => fileEntry.SrcNameComparer(p.FileName));
              if (entry == null)
              {
                throw new PacException(-30, PacErrorType.DataCorrupted);
              }
              size = entry.UncompressedSize;
              sin = entry.OpenReader(password);
            }
            // Counted while still under the lock, so the reader is registered before the lock is
            // released.
            System.Threading.Interlocked.Increment(ref activeReaders);
          }
          string title = String.Format(Resources._000961);
          MelnoTec.Common.ProgressStatusExt.Status(progress, 0.0, title);
          DateTime startTime;
          startTime = DateTime.Now;
          var md5writer = new System.Security.Cryptography.MD5CryptoServiceProvider();
          md5writer.Initialize();
          // Every byte written to the target passes through the MD5 transform, so the hash
          // describes exactly what the caller received.
          var cstream = new System.Security.Cryptography.CryptoStream(stream, md5writer, System.Security.Cryptography.CryptoStreamMode.Write);
          long filepos = 0;
          int count;
          var buffer = new byte[BUFFERSIZE];
          while (true)
          {
            // override any 'premature' end of streams
            count = 0;
            int totalcount = 0;
            // Repeats Read until the buffer holds buffersize bytes or Read returns 0. Short reads
            // therefore still fill a whole chunk, and count of 0 after the loop marks the end of
            // the source.
            do
            {
              totalcount = sin.Read(buffer, count, buffersize - count);
              count += totalcount;
            } while (totalcount > 0 && count < buffersize);
            if (count == 0)
            {
              break;
            }
            filepos += count;
            TimeSpan timeDifference = DateTime.Now - startTime;
            ulong bytesPerSecond = 0;
            // The rate is the average since the start, not for the last chunk. For example,
            // 1,048,576 bytes after 500 ms gives 2,097,152 bytes per second.
            var elapsedMs = (ulong)timeDifference.TotalMilliseconds;
            if (elapsedMs > 0)
            {
              bytesPerSecond = (ulong)(filepos * 1000) / elapsedMs;
            }
            // The chunk size doubles up to 512 KiB when the average rate exceeds the chunk size.
            // It halves down to 8 KiB when the rate falls below half the chunk. Starting at
            // 524,288, a rate of 100,000 B/s halves it to 262,144.
            if (bytesPerSecond > (ulong)buffersize && buffersize < BUFFERSIZE)
            {
              buffersize = Math.Min(BUFFERSIZE, buffersize * 2);
            }
            else if (bytesPerSecond < (ulong)(buffersize / 2) && buffersize > 8 * 1024)
            {
              buffersize = Math.Max(8 * 1024, buffersize / 2);
            }
            // The percentage is taken from the size found above, either the temp file length or
            // the zip entry's uncompressed size.
            MelnoTec.Common.ProgressStatusExt.Status(progress, (filepos * 100.0) / size, MelnoTec.Common.tr._(Resources._000961, title, MelnoTec.Common.UtilityFunctions.FormatSize(bytesPerSecond)));
            if (count > 0)
            {
              cstream.Write(buffer, 0, count);
            }
          }
          // Closing the CryptoStream finishes the MD5 computation, which must happen before
          // md5writer.Hash is read.
          cstream.Close();
          stream.Close();
          sin.Close();
          hash = md5writer.Hash;
        }
      }
      catch (System.IO.EndOfStreamException)
      {
        // A source that ends with EndOfStreamException yields an empty hash array instead of an
        // exception for the caller.
        hash = new byte[0];
      }
      finally
      {
        if (sin != null)
        {
          sin.Close();
          // Pairs with the increment under the lock. idleEvent is signalled after every counted
          // reader finishes, whether it succeeded or failed.
          System.Threading.Interlocked.Decrement(ref activeReaders);
          idleEvent.Set();
        }
      }
      // Final 100% status is reported after the finally block, so it is only reached when no
      // exception other than EndOfStreamException escaped.
      MelnoTec.Common.ProgressStatusExt.Status(progress, 100.0, MelnoTec.Common.tr._(Resources._000958));
    }
    #endregion

    #region File version

    /// <summary>
    /// Create a new version of an existing file.
    /// </summary>
    /// <param name="id">The file id.</param>
    /// <param name="ver">The new version. </param>
    /// <param name="data">Folder fields and values information.</param>
    /// <param name="links">Subfile information. Null if no subfiles are associated.</param>
    public void CreateVersion(String id, String ver, PacFieldData[] data, PacSubfileLink[] links = null)
    {
      if (ReadOnly)
      {
        throw new PacException(-98, PacErrorType.ReadOnly);
      }
      PACEntryEventArgs args;
      // Any exception thrown before CommitTransaction leaves the using block without committing.
      using (var transaction = new PACTransaction(this))
      {
        if (!Files.ContainsKey(id))
        {
          throw new PacException(-32, PacErrorType.InvalidId);
        }
        var verinfo = new PacVersionInfo();
        var fileinfo = Files[id];
        var info = Entries[id];
        var finfo = Folders[info.Parent];
        // Only main files can be versioned. Subfiles get their versions from their parent in the
        // loop below.
        if ((info.Type & PacFSEntryType.Subfile) != 0)
        {
          throw new PacException(-148, PacErrorType.InvalidId);
        }
        if (fileinfo.Archived != null)
        {
          throw new PacException(-33, PacErrorType.FileIsArchived);
        }
        // build up version info
        var fileversion = new MelnoTec.Common.CKVersion(ver);
        // The new version must be strictly higher than MaxVersion. With MaxVersion 1.2.0, the
        // input "1.2" throws -31, while "1.3" passes.
        if (!fileversion.IsHigher(new MelnoTec.Common.CKVersion(fileinfo.MaxVersion)))
        {
          throw new PacException(-31, PacErrorType.InvalidVersion);
        }
        verinfo.Version = fileversion.ToString(3);
        // The new version records the file's current hash and size, so it is a snapshot of the
        // content as it is now.
        verinfo.Hash = fileinfo.Hash;
        verinfo.Size = fileinfo.Size;
        verinfo.Created = DateTime.Now;
        verinfo.CreatedBy = PACFile.CurrentUser;
        // set up folder field data
        verinfo.FieldData = data.Select(p => p.Clone()).ToArray();
        // Each field is flagged as a file field when the parent folder defines that field id or
        // when it is the Resources._000983 id. Otherwise the flag is cleared, whatever the caller
        // passed.
        verinfo.HasFileFields = true;
        foreach (var album in verinfo.FieldData)
        {
          bool isFilefield = finfo.Fields.Any(p => p.FieldId == album.FieldId) || album.FieldId == Resources._000983;
          if (isFilefield)
          {
            album.Flags |= PacFieldDataFlags.FileField;
          }
          else
          {
            album.Flags &= ~PacFieldDataFlags.FileField;
          }
        }

        if (verinfo.FieldData != null && verinfo.FieldData.Any(p => p.FieldId == Resources._000295))
        {
          // Entries with the Resources._000295 id are accepted only when their flags equal exactly
          // FileField, which the loop above sets only for folder-defined ids. Anything else throws
          // -157.
          if (verinfo.FieldData.Where(p => p.FieldId == Resources._000295).All(p => (int)p.Flags.Enum == (int)PacFieldDataFlags.FileField))
          {
            this.EnsureFieldEntry();
          }
          else
          {
            throw new PacException(-157, PacErrorType.InvalidId);
          }
        }

        // The file's own field data leaves out the Resources._000295 entries. It is cloned again
        // so it shares no objects with the version's copy.
        var fieldData = verinfo.FieldData.Where(p => p.FieldId != Resources._000295).Select(p => p.Clone()).ToArray();

        // Modified and ModifiedBy change only when the field data actually differs.
        if (!CompareFieldData(fileinfo.FieldData, fieldData))
        {
          fileinfo.FieldData = fieldData;
          fileinfo.Modified = DateTime.Now;
          fileinfo.ModifiedBy = PACFile.CurrentUser;
        }

        // migrate to binary versions
        if (!String.IsNullOrEmpty(fileinfo.BinaryVersion))
        {
          verinfo.BinaryVersion = fileinfo.BinaryVersion;
        }
        else
        {
          // First versioning of a file. The current unversioned binary is renamed to the versioned
          // name, so both later reads and this version refer to it through BinaryVersion.
          verinfo.BinaryVersion = verinfo.Version;
          fileinfo.BinaryVersion = verinfo.Version;
          EnqueueAction(new PacFileAction { Operation = PacFileOp.Rename, DstName = BuildVersionedName(id, verinfo.Version), SrcName = BuildVersionedName(id, null) });
        }
        // Versions is an array, so appending means copying it through a list.
        var vers = fileinfo.Versions.ToList();
        vers.Add(verinfo);
        fileinfo.Versions = vers.ToArray();
        fileinfo.OnLastVersion = true;
        fileinfo.MaxVersion = verinfo.Version;
        // update directory info
        info.Timestamp = DateTime.Now;
        AppendJournalEntry(fileinfo.Id, PacJournalAction.Version);

        // Links collected here become the new version's SubfileLinks. Each attachment gets one
        // link flagged FileAttachment.
        var masterlink = new List<PacSubfileLink>();
        // set all attached files
        foreach (var entry in Entries.Values.ToArray().Where(p => p.Parent == info.Id))
        {
          // Each child entry receives a version with the same number as the parent and no field
          // data. This is what lets RevertToVersion find it by version later.
          var item = Files[entry.Id];
          var v = new PacVersionInfo();
          v.Version = fileversion.ToString(3);
          v.Hash = item.Hash;
          v.Size = item.Size;
          v.Created = DateTime.Now;
          v.CreatedBy = PACFile.CurrentUser;
          v.FieldData = null;
          if (!String.IsNullOrEmpty(item.BinaryVersion))
          {
            v.BinaryVersion = item.BinaryVersion;
          }
          else
          {
            v.BinaryVersion = v.Version;
            item.BinaryVersion = v.Version;
            // verinfo.Version equals v.Version here, since both come from fileversion.ToString(3).
            EnqueueAction(new PacFileAction { Operation = PacFileOp.Rename, DstName = BuildVersionedName(item.Id, verinfo.Version), SrcName = BuildVersionedName(item.Id, null) });
          }
          var versions = item.Versions.ToList();
          versions.Add(v);
          item.Versions = versions.ToArray();
          item.OnLastVersion = true;
          item.MaxVersion = v.Version;
          entry.Timestamp = DateTime.Now;

          var link = new PacSubfileLink();
          link.SubfileId = item.Id;
          link.SubfileVersion = v.Version;
          link.Deleted = null;
          link.DeletedBy = null;
          link.LastName = entry.Name;
          link.Flags = PacSubfileFlags.FileAttachment;
          masterlink.Add(link);
          AppendJournalEntry(entry.Id, PacJournalAction.Version);
        }

        // merge additional content links
        if (links != null)
        {
          // Caller links are cloned so the checks and changes below don't alter the caller's
          // array.
          var links2 = links.Select(p => p.Clone()).ToArray();
          foreach (var link in links2)
          {
            PacSubfileLink masterentry = masterlink.FirstOrDefault(p => p.SubfileId == link.SubfileId);
            if (masterentry != null)
            {
              // A caller link that matches an attachment adds only its ExtendedContent bit. Its
              // other flags and version are ignored.
              masterentry.Flags |= link.Flags & PacSubfileFlags.ExtendedContent;
            }
            else if ((link.Flags & PacSubfileFlags.FileAttachment) == 0)
            { // a link to a subfile; this subfile should be a content which is not a main content file itself (where the flag should be already set)
              // A content link to a non-attachment must name its subfile only once, must refer to
              // an existing file, and, when its version is non-zero, must name a version that file
              // has. Each rule throws its own code with "id + Resources._000898 + version" as
              // detail.
              if (links2.Count(p => p.SubfileId == link.SubfileId) > 1)
              {
                throw new PacException(-142, PacErrorType.InvalidSubfileLink, link.SubfileId + Resources._000898 + MelnoTec.Common.CKVersion.ToString(link.SubfileVersion, 3));
              }
              if (!Files.ContainsKey(link.SubfileId))
              {
                throw new PacException(-143, PacErrorType.InvalidSubfileLink, link.SubfileId + Resources._000898 + MelnoTec.Common.CKVersion.ToString(link.SubfileVersion, 3));
              }
              if (!new MelnoTec.Common.CKVersion(link.SubfileVersion).IsZero)
              {
                var version = new MelnoTec.Common.CKVersion(link.SubfileVersion);
                if (Files[link.SubfileId].Versions == null || !Files[link.SubfileId].Versions.Any(p => new MelnoTec.Common.CKVersion(p.Version) == version))
                {
                  throw new PacException(-144, PacErrorType.InvalidSubfileLink, link.SubfileId + Resources._000898 + MelnoTec.Common.CKVersion.ToString(link.SubfileVersion, 3));
                }
              }
              // Links flagged FileAttachment that match no child fall through both branches and
              // are dropped.
              link.Deleted = null;
              link.DeletedBy = null;
              link.LastName = null;
              masterlink.Add(link);
            }
          }
        }

        verinfo.SubfileLinks = masterlink.ToArray();
        
        args = new PACEntryEventArgs(info.Id, info.Parent);
        // The EntryRenamed event and SetModified run only after a successful commit.
        transaction.CommitTransaction();
      }
      MelnoTec.Common.EventHandlerExt.Raise(EntryRenamed, this, args);

      SetModified(true);
    }

    /// <summary>
    /// Reinserts a former file version into the content folder as a normal file.
    /// </summary>
    /// <param name="id">The file id.</param>
    /// <param name="ver">The former file version. </param>
    public void RevertToVersion(String id, String ver)
    {
      // The hard quota check runs before any change, with a difference of zero. The real size
      // change is checked again inside the transaction.
      CheckDiskQuotaHard(0);
      if (ReadOnly)
      {
        throw new PacException(-99, PacErrorType.ReadOnly);
      }
      long fileSizeDifference;
      // Change notifications are collected here and run only after the commit, so listeners see
      // the reverted state.
      var actions = new List<Action>();
      using (var transaction = new PACTransaction(this))
      {
        if (!Files.ContainsKey(id))
        {
          throw new PacException(-34, PacErrorType.InvalidId);
        }
        var info = Entries[id];
        var fileinfo = Files[id];
        long oldSize = fileinfo.Size;
        if ((info.Type & PacFSEntryType.Subfile) != 0)
        {
          throw new PacException(-149, PacErrorType.InvalidId);
        }
        if (fileinfo.Archived != null)
        {
          throw new PacException(-35, PacErrorType.FileIsArchived);
        }
        // build up version info
        var fileversion = new MelnoTec.Common.CKVersion(ver);
        ver = fileversion.ToString(3);
        // The requested version must exist in the file's history, compared in its ToString(3)
        // form.
        var verinfo = fileinfo.Versions.FirstOrDefault(p => ver == p.Version);
        if (verinfo == null)
        {
          throw new PacException(-36, PacErrorType.InvalidVersion);
        }
        // A file with no BinaryVersion is still using its unversioned binary. Once it points at
        // the version's binary, that file is queued for deletion.
        if (String.IsNullOrEmpty(fileinfo.BinaryVersion))
        {
          // mark file for deletion
          EnqueueAction(new PacFileAction { Operation = PacFileOp.Delete, DstName = BuildVersionedName(id, null) });
        }
        // set new version info
        fileinfo.BinaryVersion = verinfo.BinaryVersion;
        fileinfo.Modified = DateTime.Now;
        fileinfo.ModifiedBy = PACFile.CurrentUser;
        fileinfo.Hash = verinfo.Hash;
        fileinfo.Size = verinfo.Size;
        // OnLastVersion stays true only when reverting to MaxVersion itself. Reverting to 1.0.0
        // while MaxVersion is 1.2.0 sets it to false.
        fileinfo.OnLastVersion = (verinfo.Version == fileinfo.MaxVersion);
        info.Timestamp = DateTime.Now;
        // Only versions that carry file fields restore field data, and only the entries flagged
        // FileField.
        if (verinfo.HasFileFields)
        {
          fileinfo.FieldData = verinfo.FieldData.Where(p => p.Flags.HasAnyFlag(PacFieldDataFlags.FileField)).Select(p => p.Clone()).ToArray();
        }
        // adjust file sizes
        long dirSizeDifference = 0;
        // Every link first loses SyncedToWorkingCopy. Only links for attachments that are actually
        // reverted below get it back.
        if (fileinfo.SubfileLinks != null)
          foreach (var item in fileinfo.SubfileLinks)
          {
            item.Flags &= ~PacSubfileFlags.SyncedToWorkingCopy;
          }
        foreach (var entry in Entries.Values.ToArray().Where(p => p.Parent == info.Id))
        {
          var item = Files[entry.Id];
          // Children are matched by the same version number. Attachments without that version keep
          // their current state and are not counted.
          var version = item.Versions.FirstOrDefault(p => new MelnoTec.Common.CKVersion(p.Version) == fileversion);
          if (version != null)
          {
            var link = verinfo.SubfileLinks?.FirstOrDefault(p => p.SubfileId == entry.Id);
            var masterentry = fileinfo.SubfileLinks?.FirstOrDefault(p => p.SubfileId == entry.Id);
            // Accumulates the attachments' size change for the quota notification. For example,
            // going from 300 to 200 bytes adds -100.
            dirSizeDifference += version.Size - item.Size;
            entry.Timestamp = DateTime.Now;
            if (link != null && !String.IsNullOrEmpty(link.LastName))
            {
              entry.Name = link.LastName;
            }
            if (masterentry != null)
            {
              // The master link is marked synced when the old version had no link for this child
              // or its link was a PDF document. Otherwise it stays unsynced.
              if (link == null || (link.Flags & PacSubfileFlags.PdfDocument) != PacSubfileFlags.None)
              {
                masterentry.Flags |= PacSubfileFlags.SyncedToWorkingCopy;
              }
              else
              {
                masterentry.Flags &= ~PacSubfileFlags.SyncedToWorkingCopy;
              }
            }
            // A reverted attachment becomes a visible file again.
            entry.Type &= ~PacFSEntryType.Hidden;
            entry.Type |= PacFSEntryType.File;
            item.Modified = DateTime.Now;
            item.ModifiedBy = PACFile.CurrentUser;
            item.Hash = version.Hash;
            item.Size = version.Size;
            // Same migration rule as for the main file: an unversioned child binary is queued for
            // deletion once the child points at a versioned one.
            if (String.IsNullOrEmpty(item.BinaryVersion))
            {
              EnqueueAction(new PacFileAction { Operation = PacFileOp.Delete, DstName = BuildVersionedName(item.Id, null) });
            }
            item.OnLastVersion = (version.Version == item.MaxVersion);
            item.BinaryVersion = version.BinaryVersion;
            AppendJournalEntry(item.Id, PacJournalAction.RevertToVersion);

            // add post commit action
            actions.Add(() =>
            {
              // broadcast changes
              this.RaiseFileChanged(entry.Id);
            });
          }
        }
        // Only the main file's size change counts toward the hard quota. If the check throws, the
        // transaction isn't committed.
        fileSizeDifference = fileinfo.Size - oldSize;
        CheckDiskQuotaHard(fileSizeDifference);
        // The notification carries the attachments' size total, not fileSizeDifference.
        actions.Add(() => OnQuotaChanged(dirSizeDifference));
        AppendJournalEntry(fileinfo.Id, PacJournalAction.RevertToVersion);
        transaction.CommitTransaction();
      }
      // perform post commit actions
      foreach (var action in actions)
      {
        action();
      }
      SetModified(true);

      // The soft quota check runs after everything is committed and notified.
      CheckDiskQuotaSoft();
    }
    #endregion

    #region File removal
    /// <summary>
    /// Removes a directory entry.
    /// </summary>
    /// <param name="id">The parameter id.</param>
    /// <param name="removeLinked">Also delete all linked files.</param>
    public void RemoveFile(String id, Boolean removeLinked)
    {
      if (ReadOnly)
      {
        throw new PacException(-100, PacErrorType.ReadOnly);
      }
      // A locked entry is rejected before any transaction is opened.
      if (GetEntry(id).Lock != null)
      {
        throw new PacException(-115, PacErrorType.LockError);
      }
      var actions = new List<Action>();
      using (var transaction = new PACTransaction(this))
      {
        if (!Files.ContainsKey(id))
        {
          throw new PacException(-38, PacErrorType.InvalidId);
        }
        PacFSEntry info = Entries[id];
        PacFileInfo fileinfo = Files[id];
        // A subfile is removed on its own through DeleteFileEntry. The versioning, link and
        // favorites rules below apply only to main files.
        if ((info.Type & PacFSEntryType.Subfile) != 0)
        {
          DeleteFileEntry(info, false, actions);
        }
        else
        {
          // A versioned file can be removed only after its ExpirationDate has passed. With
          // MaxVersion set and no date the error is FileIsVersioned, and with a future date it is
          // ExpieredFile.
          if (!String.IsNullOrEmpty(fileinfo.MaxVersion))
          {
            if (!fileinfo.ExpirationDate.HasValue || fileinfo.ExpirationDate.Value > DateTime.Now)
            {
              throw new PacException(-39, (fileinfo.ExpirationDate == null) ? PacErrorType.FileIsVersioned : PacErrorType.ExpieredFile);
            }
          }
          // References from other files' subfile links. Unless removeLinked is true, any reference
          // blocks the removal.
          var links = CollectLinkRefs(id).ToArray();
          if (!removeLinked && links.Length > 0)
          {
            throw new PacException(-141, PacErrorType.FileIsLinked);
          }
          // Attachments are deleted before the parent entry itself is removed.
          foreach (var item in Entries.Values.ToArray().Where(p => p.Parent == id))
          {
            DeleteFileEntry(item, true, actions);
          }
          // Only binaries of versions that carry file fields are queued for deletion. These are
          // the versions CreateVersion builds for main files.
          foreach (var item in fileinfo.Versions.Where(p => p.HasFileFields))
          {
            EnqueueAction(new PacFileAction { Operation = PacFileOp.Delete, DstName = BuildVersionedName(id, item.BinaryVersion) });
          }
          // An unversioned binary exists only while BinaryVersion is empty. Archived files are
          // skipped here.
          if (fileinfo.Archived == null && String.IsNullOrEmpty(fileinfo.BinaryVersion))
          {
            // mark file for deletion
            EnqueueAction(new PacFileAction { Operation = PacFileOp.Delete, DstName = BuildVersionedName(id, null) });
          }
          AppendJournalEntry(fileinfo.Id, PacJournalAction.Delete);
          Entries.Remove(id);
          Files.Remove(id);
          // Entries that link to the removed file keep existing, but their LinkTo is cleared.
          foreach (var item in Entries.Values.Where(p => p.LinkTo == id))
          {
            item.LinkTo = null;
          }
          actions.Add(() =>
          {
            // broadcast changes
            this.RaiseFileChanged(info.Parent);
          });
          // The HashSet reduces the referencing files to distinct ids, so each gets a single
          // change event even with several links.
          var names = new HashSet<String>();
          foreach (var item in links)
          {
            names.Add(item.FileId);
            // Referencing links are marked deleted rather than removed. LastName keeps the file's
            // name when it had none.
            item.Link.Deleted = DateTime.Now;
            item.Link.DeletedBy = PACFile.CurrentUser;
            if (String.IsNullOrEmpty(item.Link.LastName))
            {
              item.Link.LastName = info.Name;
            }
          }
          foreach (var item in names)
          {
            actions.Add(() => this.RaiseFileChanged(item));
          }
          foreach (var item in Favorites.ToArray())
          {
            // Favorites are keyed as "id + Resources._000898 + user id". All users' favorites for
            // this file are removed. Only removing the current user's favorite triggers the
            // document state update.
            if (item.StartsWith(id + Resources._000898))
            {
              Favorites.Remove(item);
              if (item == id + Resources._000898 + PACFile.CurrentUserId)
              {
                actions.Add(() => this.SendXmlDocumentStateChange(false));
              }
            }
          }
        }
        transaction.CommitTransaction();
      }
      // Notifications run only after a successful commit. An exception inside the transaction
      // skips them along with SetModified.
      foreach (var item in actions)
      {
        item();
      }
      SetModified(true);
    }
    #endregion
  }
}
