/*
 * Carries out the long file operations of a document-management client against a server
 * connection. These cover deleting and destroying entries, renaming, moving and copying, uploading
 * and updating files, versioning, archiving and OCR, downloading trees to disk, opening, printing,
 * comparing, converting and mailing files, and folder configuration jobs. Most public methods take
 * a parent window that carries a Progress object, report status through it, run their server
 * writes inside RequestDelayedUpdates and then refresh the cache and item lists of the folders
 * they touched. Moves and copies first resolve locks and name clashes in PrepareMoveCopyItems, and
 * uploads pass the new ids on to DoVersionArchiveOCR, which may create versions, show the archive
 * dialog and finally start OCR. Dialogs are built as SimpleTaskDialog models and are run through
 * Invoke when the caller is not on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TorroNix.FileView.Models;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using TorroNix.Config;
using TorroNix.DatevExport;
using TorroNix.Mail;
using TorroNix.Models;
using TorroNix.SystemItems;
using TorroNix.Views;

namespace TorroNix
{
    /// <summary>
    /// Static entry points for the long-running operations. The class keeps no static state between
    /// calls: each method takes its connection from the items or the parent passed in and keeps its
    /// working data in locals.
    /// </summary>
    internal static class BgJobs
    {
        /// <summary>
        /// The answer to a halt of a job that opens or extracts files (overwrite, rename, show, unpack):
        /// the chosen result under RESULTCODE and, when the user asked not to be asked again, DONTASK.
        /// </summary>
        internal static class Opener
        {
            public const string RESULTCODE = "resultcode", RESULTCODE_NORMAL = "normal", RESULTCODE_RETRY = "retry",
                RESULTCODE_FINISH = "finish", RESULTCODE_CUSTOMFILE = "customfile", DONTASK = "dontask", DONTASK_TRUE = "true";
        }

        /// <summary>
        /// Bit flags handed to ChangeFolderConfigBgProgress; OCR and Version can be combined, so a
        /// value of 3 asks for both changes at once.
        /// </summary>
        [Flags]
        public enum ChangeFolderConfigFlag
        {
            None = 0,
            OCR = 1,
            Version = 2,
        }
        /// <summary>
        /// Deletes the given entries in a single DeleteBgProgress job, then refreshes each distinct
        /// parent folder. An empty list returns before any status is shown. All entries are sent
        /// through the connection of the first item.
        /// </summary>
        public static void RemoveItems(IProgressParentWindow pwin, List<BaseItem> items)
        {
            if (items.Count == 0)
            {
                return;
            }

            pwin?.Progress?.Status(-1, tr._("Bearbeitung wird gestartet..."));

            // The connection of the first item serves the whole batch, including the refresh of
            // every parent below.
            var conn = items[0].Connection;
            var idList = new List<string>();
            var parentItemList = new List<string>();
            foreach (var item in items)
            {
                idList.Add(item.Id);
                // Parent ids are gathered without duplicates, so deleting three files from one
                // folder refreshes that folder once.
                if (!parentItemList.Contains(item.Parent.Id))
                {
                    parentItemList.Add(item.Parent.Id);
                }
            }

            // The job and the parent refreshes both run inside the connection's delayed-update
            // scope, which is disposed when the block ends.
            using (conn.RequestDelayedUpdates())
            {
                var job = new DeleteBgProgress(pwin, conn, idList.ToArray());
                job.Run();
                foreach (var parentItem in parentItemList)
                {
                    // For each parent the cache entry is refreshed first and its item list after
                    // it, one parent at a time.
                    conn.UpdateCache(parentItem);
                    conn.UpdateItems(new[] { parentItem });
                }
            }

            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Same flow as RemoveItems, but the ids go to a DestroyBgProgress job, constructed with
        /// false and null as its extra arguments. An empty list returns at once; every parent of
        /// the removed entries is refreshed once afterwards.
        /// </summary>
        public static void DestroyItems(IProgressParentWindow pwin, List<BaseItem> items)
        {
            if (items.Count == 0)
            {
                return;
            }

            pwin?.Progress?.Status(-1, tr._("Bearbeitung wird gestartet..."));

            var conn = items[0].Connection;
            var idList = new List<string>();
            var parentItemList = new List<string>();
            foreach (var item in items)
            {
                idList.Add(item.Id);
                if (!parentItemList.Contains(item.Parent.Id))
                {
                    parentItemList.Add(item.Parent.Id);
                }
            }

            using (conn.RequestDelayedUpdates())
            {
                // The job gets the id array as built above; the parents are refreshed after it
                // ends, even when it reports no success, because nothing checks its result.
                var job = new DestroyBgProgress(pwin, conn, idList.ToArray(), false, null);
                job.Run();
                foreach (var parentItem in parentItemList)
                {
                    conn.UpdateCache(parentItem);
                    conn.UpdateItems(new[] { parentItem });
                }
            }

            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Renames one entry under its lock inside a progress job. Returns true on success. Returns
        /// false without a message when the session was lost, and false after an error message for
        /// any other failure; the message uses the old name.
        /// </summary>
        public static bool RenameItem(IParentWindow pwin, BaseItem item, string newName, bool suppressExceptionIfNoLockAquired = false)
        {
            bool result = true;
            var oldName = item.Name;
            (pwin as IProgressParentWindow)?.Progress?.Status(0, tr._("{0} wird in {1} umbennant...", oldName, newName));
            try
            {
                ProgressWrapper.RunJob(pwin, tr._("{0} wird in {1} umbennant...", oldName, newName),
                    (w) =>
                    {
                        // The lock is held only for the RenameEntry call and is released on
                        // disposal even if the rename throws. suppressExceptionIfNoLockAquired is
                        // passed straight to AcquireLock as its second argument.
                        using (item.Connection.AcquireLock(item.Id, suppressExceptionIfNoLockAquired))
                        {
                            item.Connection.RenameEntry(item, newName);
                        }
                    },
                    ProgressWindow.Options.RequestDelayed);
            }
            catch (DMSSessionLostException)
            {
                // A lost session ends the rename without any message.
                return false;
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 8, ex, null, tr._("Der Eintrag '{0}' konnte nicht umbenannt werden: {1}", oldName, ex.Unwrap().Message));
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Moves moveItems and copies copyItems into newParent. PrepareMoveCopyItems locks the move
        /// sources and settles locked entries and name clashes with the user; the list it returns
        /// drives one pass that uploads copies by streaming each source through a pipe and moves
        /// the other entries with MoveEntry. The first failure stops the pass. Ids of new copies
        /// are appended to newItems.
        /// </summary>
        public static void MoveCopyItems(IProgressParentWindow pwin, BaseItem newParent, List<BaseItem> moveItems, List<BaseItem> copyItems, IList<string> newItems, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            // A folder link as target is replaced by the folder it points to; when AsFolderItem
            // gives null, the target stays as passed.
            newParent = FolderLinkItem.AsFolderItem(newParent) ?? newParent;
            if ((moveItems.Count == 0) && (copyItems.Count == 0))
            {
                return;
            }
            // The source folder is taken from the first move item, or from the first copy item
            // when nothing is moved; only this one folder is refreshed as the source afterwards.
            var oldParent = moveItems.Count > 0 ? moveItems[0].Parent : copyItems[0].Parent;
            // A null list means the user cancelled in a dialog or no entry was left to process; in
            // both cases nothing is moved or copied.
            var fileList = PrepareMoveCopyItems(pwin, newParent, moveItems, copyItems);
            if (fileList == null)
            {
                return;
            }

            var movedItems = new List<BaseItem>();
            // max is the number of prepared entries and state grows by one per finished entry, so
            // with 4 entries the second one starts at 25 percent.
            double max = fileList.Length;
            double state = 0d;

            var dontCreateVersion = false;
            // dontCreateVersion is set when the target reports CreateVersionCreate; it then
            // triggers versioning of the moved files before they are moved.
            if (newParent is IActionItem actionItemParent && actionItemParent.CreateVersionCreate)
                dontCreateVersion = true;

            if (dontCreateVersion)
            {
                var searchItems = new List<BaseItem>();
                // Only move items are checked, and only files whose MaxVersion is zero are
                // versioned; copies and files that already have a version are left as they are.
                foreach (var item in moveItems)
                    if (item is FileItem fileItem && fileItem.MaxVersion == CKVersion.Zero)
                        searchItems.Add(item);

                if (searchItems.Any())
                {
                    var saveFlags = UploadFlags.None;
                    saveFlags |= UploadFlags.EnforceCreateVersion | UploadFlags.VersionWithoutDialog;
                    // Versioning is forced and runs without its dialog. A false result from
                    // DoVersionArchiveOCR ends the method before any entry is moved or copied.
                    if (!DoVersionArchiveOCR(pwin, newParent, searchItems.Select(x => x.Id).ToArray(), saveFlags))
                        return;
                }
            }

            // Releases the locks of a failed entry and of all entries after it.
            void ReleaseLocksFrom(FileState failed)
            {
                // SkipWhile drops the entries before failed, so failed itself and every later
                // entry give up their locks; entries without a lock are passed over by the null
                // check.
                foreach (var rest in fileList.SkipWhile(x => x != failed))
                    rest.entryLock?.Release(false);
            }

            // All uploads, moves and the final refreshes run inside one delayed-update scope of
            // the target's connection.
            using (newParent.Connection.RequestDelayedUpdates())
            {
                foreach (var file in fileList)
                {
                    // Copies cover explicit copy items, versions from the move list and moves that
                    // a rename answer turned into copies; each is uploaded as a new file and the
                    // source remains.
                    if (file.isCopy)
                    {
                        pwin.Progress.Status(state * 100 / max, tr._("{0} wird kopiert...", file.name));
                        try
                        {
                            // The range maps the upload's own 0 to 100 into this entry's slice;
                            // with 4 entries the second one, state 1, covers 25 to 50 percent.
                            using (var range = pwin.Progress.GetProgressRange(state * 100 / max, (state + 1) * 100 / max,
                                tr._("{0} wird kopiert...", file.name)))
                            {
                                // The source is extracted on a second thread into a PipeStream
                                // while this thread uploads from the other end, so download and
                                // upload overlap instead of running one after the other.
                                var myStream = new PipeStream();
                                Exception extractEx = null;
                                var thread = new Thread(() =>
                                {
                                    try
                                    {
                                        file.item.Connection.ExtractToStream(DummyProgressStatus.Instance, file.item, myStream, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        // An extraction error is logged, stored in extractEx for
                                        // this thread to inspect, and the pipe is closed so the
                                        // upload side stops reading.
                                        Logging.WriteException(ex);
                                        extractEx = ex;
                                        myStream.Close();
                                    }
                                });
                                thread.Start();

                                // A copy that the clash dialog renamed uses the name chosen in
                                // PrepareMoveCopyItems; otherwise it keeps its display name, which
                                // for versions includes the version.
                                var newName = file.isRename ? file.newname : file.name;
                                // Default metadata comes from the target folder's settings and the
                                // final name, as for any new file in that folder.
                                var metaData = DMSConnection.GetDefaultMetadata(Helper.GetFolderInfo(newParent), newName);
                                try
                                {
                                    var newId = file.item.Connection.UploadNewFile(range, newParent.Id, myStream, newName, metaData, opt);
                                    // A failed extraction closes the pipe, so the upload ends early;
                                    // the copy then counts as failed.
                                    if (extractEx != null)
                                        throw extractEx;
                                    newItems.Add(newId);
                                }
                                catch
                                {
                                    // The pipe is closed on any upload failure, including a
                                    // rethrown extraction error, before the outer handler reports
                                    // it.
                                    myStream.Close();
                                    throw;
                                }
                            }
                        }
                        catch (DMSSessionLostException)
                        {
                            // A lost session ends the whole operation at once and skips the folder
                            // refreshes below.
                            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Any other copy error is shown with the entry's name.
                            Message.Error(pwin, 9, ex, null, tr._("Der Eintrag '{0}' konnte nicht kopiert werden: {1}", file.name, ex.Unwrap().Message));
                            // The first failure stops the loop, so later entries in fileList are
                            // neither copied nor moved; their locks are released.
                            ReleaseLocksFrom(file);
                            break;
                        }

                        state++;
                    }
                    else if (file.entryLock != null)
                    {
                        // A move needs the lock taken during preparation; a non-copy entry that
                        // has no lock is passed over without a status change.
                        pwin.Progress.Status(state * 100 / max, tr._("{0} wird verschoben...", file.name));
                        try
                        {
                            // The new name is only passed when the user chose a rename in the
                            // clash dialog; null keeps the current name.
                            file.item.Connection.MoveEntry(file.item, newParent, file.isRename ? file.newname : null, opt);
                            movedItems.Add(file.item);
                        }
                        catch (DMSSessionLostException)
                        {
                            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                            return;
                        }
                        catch (Exception ex)
                        {
                            Message.Error(pwin, 10, ex, null, tr._("Der Eintrag '{0}' konnte nicht verschoben werden: {1}", file.name, ex.Unwrap().Message));
                            ReleaseLocksFrom(file);
                            break;
                        }

                        // The lock is released only after the move succeeded; after a failure
                        // ReleaseLocksFrom has already released it together with the remaining
                        // ones.
                        file.entryLock.Release(false);
                        state++;
                    }
                }

                // Target and source folders are refreshed even when the loop stopped early, so
                // entries processed before a failure show up.
                newParent.Connection.UpdateCache(newParent.Id);
                newParent.Connection.UpdateItems(new[] { newParent.Id });
                newParent.Connection.UpdateCache(oldParent.Id);
                newParent.Connection.UpdateItems(new[] { oldParent.Id });
                // Moved entries are also refreshed by id, since their parent has changed.
                newParent.Connection.UpdateItems(movedItems.Select(x => x.Id).ToArray());
            }

            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Builds the work list for MoveCopyItems. Move sources are locked, with one combined lock
        /// per connection where it can be had and one lock per entry otherwise; copies are
        /// appended; then each entry is checked against the target's current children. Entries that
        /// could not be locked and names that already exist lead to dialogs whose answers skip,
        /// rename or cancel. Returns null on cancel or when nothing is left; the finally block
        /// releases every lock not handed out with the result.
        /// </summary>
        private static FileState[] PrepareMoveCopyItems(IProgressParentWindow progress, BaseItem targetItem, List<BaseItem> sourceItems, List<BaseItem> copyItems)
        {
            var result = new List<FileState>();
            // filestates holds every candidate, while result holds only those that pass all the
            // checks below.
            var filestates = new List<FileState>();
            // entryLocks lists every lock the finally block must release; locks of entries
            // returned to the caller are removed from it just before returning.
            var entryLocks = new List<EntryLock>();
            try
            {
                var lockedFolderCount = 0;
                var lockedEntryCount = 0;

                foreach (var child in sourceItems)
                {
                    var fileState = new FileState();
                    // A VersionItem in the move list is not moved but copied, and its name
                    // includes the version so the copy gets a file name that carries it.
                    fileState.isCopy = child is VersionItem;
                    fileState.item = child;
                    fileState.name = child is VersionItem child2 ? child2.FileNameWithVersion : child.Name;
                    filestates.Add(fileState);
                }

                // Move sources are grouped by connection so that several entries on one server can
                // be locked with a single request.
                foreach (var entry in filestates.Where(x => !x.isCopy).GroupBy(x => x.item.Connection))
                {
                    EntryLock conLock = null;
                    // A combined lock is only tried for groups with more than one entry; a single
                    // entry takes the per-entry path.
                    if (entry.Count() > 1)
                    {
                        // A null result from the combined request falls back to locking each entry
                        // on its own in the else branch.
                        conLock = entry.Key.AcquireLock(entry.Select(x => x.item.Id).ToArray(), true, false);
                    }

                    if (conLock != null)
                    {
                        // RefCntEntryLock splits the combined lock into one handle per entry; the
                        // shared lock is released when the last handle is, so three moved files
                        // free it on the third release.
                        var lck = new RefCntEntryLock(conLock);
                        foreach (var fs in entry)
                        {
                            fs.entryLock = lck.Acquire();
                            entryLocks.Add(fs.entryLock);
                        }
                    }
                    else
                    {
                        foreach (var fs in entry)
                        {
                            // The second argument true is the value RenameItem passes as
                            // suppressExceptionIfNoLockAquired; an entry that could not be locked
                            // is recognised here by a null result.
                            fs.entryLock = entry.Key.AcquireLock(fs.item.Id, true);

                            if (fs.entryLock == null)
                            {
                                // Unlocked folders and other entries are counted apart; the two
                                // counts size the "ignore all" checkboxes of the dialogs further
                                // down.
                                if (fs.item is FolderItem)
                                {
                                    lockedFolderCount = lockedFolderCount + 1;
                                }
                                else
                                {
                                    lockedEntryCount = lockedEntryCount + 1;
                                }
                            }
                            else
                            {
                                entryLocks.Add(fs.entryLock);
                            }
                        }
                    }
                }

                // Explicit copy items need no lock and are appended after all move entries, so
                // they are also processed after them.
                foreach (var child in copyItems)
                {
                    var fileState = new FileState();
                    fileState.isCopy = true;
                    fileState.item = child;
                    fileState.name = child is VersionItem child2 ? child2.FileNameWithVersion : child.Name;
                    filestates.Add(fileState);
                }

                var existingItems = new List<BaseItem>();
                var existingNames = new List<string>();
                // The target's children are read with GetItemsNonCached for files, folders and
                // both link kinds; a null result means no names can clash.
                var exisitingItems = targetItem.Connection.GetItemsNonCached(targetItem,
                    new Type[] { typeof(FileItem), typeof(FolderItem), typeof(FileLinkItem), typeof(FolderLinkItem) }, true);
                if (exisitingItems != null)
                {
                    foreach (var child in exisitingItems)
                    {
                        existingItems.Add(child);
                        existingNames.Add(child.Name);
                    }
                }

                // locked keeps an answer that applies to every later name clash once the user
                // ticked a checkbox; unlocked does the same for entries that could not be locked:
                // NotSet asks, Ignore drops the entry, New turns it into a copy.
                var locked = OperationType.NotSet;
                var unlocked = OperationType.NotSet;
                var ignoreAllFolders = false;
                var existingCount = 0;

                // existingCount starts as the number of name clashes across all entries and falls
                // by one as each is handled, so the clash dialog's checkbox counts the ones still
                // to come; with three clashes the first dialog shows 2.
                foreach (var fileState in filestates)
                {
                    foreach (var existing in existingItems)
                    {
                        // Names are compared case-insensitively in the current culture, so
                        // "Report.pdf" clashes with "report.PDF".
                        if (fileState.name.Equals(existing.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            existingCount++;
                        }
                    }
                }

                foreach (var fileState in filestates)
                {
                    var opExists = OperationType.New;
                    var isFileName = (fileState.item is FileItem || fileState.item is VersionItem);
                    // The proposed new name is computed for every entry against all existing
                    // names; "a.txt" becomes "a (2).txt" if that name is free.
                    var newname = GenNewName(fileState.name, isFileName, existingNames);
                    // Only move entries that are lockable but got no lock reach the dialogs below;
                    // copies and locked moves go straight to the clash check.
                    if (!fileState.isCopy && fileState.entryLock == null && fileState.item is ILockableItem)
                    {
                        var lockable = fileState.item as ILockableItem;
                        if (fileState.item is FolderItem)
                        {
                            // Once "ignore all" was ticked for folders, the remaining unlocked
                            // folders are dropped without a dialog.
                            if (ignoreAllFolders)
                            {
                                continue;
                            }

                            // The count is lowered before the dialog so its checkbox names only
                            // the folders still left after this one.
                            lockedFolderCount--;

                            var answer = SimpleTaskResult.Cancel;
                            Action askFolder = delegate
                            {
                                var model = new SimpleTaskDialogModel(tr._("Ordner kann nicht verschoben werden"));
                                // When the folder is locked the label names the lock holder;
                                // otherwise a general text is shown.
                                if (lockable.Locked)
                                {
                                    model.AddControl(new SimpleTaskLabel()
                                    {
                                        Text = tr._("gesperrt von '{0}'", lockable.LockInfo.LockedBy),
                                        Description = tr._("Die folgenden Optionen sind zur Zeit verfügbar:")
                                    });
                                }
                                else
                                {
                                    model.AddControl(new SimpleTaskLabel()
                                    {
                                        Text = tr._("Ordner_kann_nicht_verschoben_werden"),
                                        Description = tr._("Die folgenden Optionen sind zur Zeit verfügbar:")
                                    });
                                }
                                model.AddControl(new SimpleTaskInfoButton()
                                {
                                    Text = tr._("Diesen_Ordner_überspringen"),
                                    Description = tr._("Ordner_wird_ignoriert"),
                                    Infos = Helper.GenButtonInfos(fileState.item),
                                    Result = SimpleTaskResult.Ignore
                                });
                                // The checkbox is offered only while further unlocked folders
                                // remain.
                                if (lockedFolderCount > 0)
                                {
                                    model.CheckBoxText = tr.P_("Alle_ignoriert_Checkbox", "Alle_{0}_ignorieren_Checkbox", lockedFolderCount, lockedFolderCount);
                                    model.CheckBoxVisible = true;
                                }
                                else
                                {
                                    model.CheckBoxVisible = false;
                                }
                                SimpleTaskDialog dlg = new SimpleTaskDialog
                                {
                                    DataContext = model
                                };
                                progress.HostDialog(dlg);
                                answer = model.Result;
                                ignoreAllFolders = model.CheckBoxChecked;
                            };
                            // The dialog has to run on the UI thread, so Invoke runs the delegate
                            // there when this is called from a background job; the captured answer
                            // is read after it returns.
                            if (progress.InvokeRequired)
                                progress.Invoke(askFolder);
                            else
                                askFolder();

                            // Every answer except Cancel drops this folder; the only button
                            // offered is Ignore, so an unlocked folder is never moved.
                            if (answer != SimpleTaskResult.Cancel)
                            {
                                continue;
                            }

                            // Cancel aborts the whole preparation, and the finally block releases
                            // every lock taken so far.
                            return null;
                        }

                        // unlocked decides what happens with an entry that could not be locked:
                        // ask (NotSet), drop (Ignore) or copy (any other value).
                        switch (unlocked)
                        {
                            case OperationType.NotSet:
                                var r_1 = SimpleTaskResult.Cancel;
                                var checkAllLocked = false;

                                // Lowered before the dialog for the same reason as the folder
                                // count: the checkbox counts only the entries after this one.
                                lockedEntryCount--;

                                Action askEntry = delegate
                                {
                                    var model = new SimpleTaskDialogModel(tr._("Eintrag_kann_nicht_verschoben_werden"));
                                    if (lockable.Locked)
                                    {
                                        model.AddControl(new SimpleTaskLabel()
                                        {
                                            Text = tr._("gesperrt_von_0_und_kann_nicht_überschrieben_werden", lockable.LockInfo.LockedBy),
                                            Description = tr._("Die folgenden Optionen sind zur Zeit verfügbar:")
                                        });
                                    }
                                    else
                                    {
                                        model.AddControl(new SimpleTaskLabel()
                                        {
                                            Text = tr._("die_folgenden_Optionen_sind_zur_zeit_verfügbar"),
                                            Description = tr._("Die folgenden Optionen sind zur Zeit verfügbar:")
                                        });
                                    }
                                    model.AddControl(new SimpleTaskInfoButton()
                                    {
                                        Text = tr._("Eintrag_überspringen"),
                                        Description = tr._("Verschieben_wird_ausgelassen"),
                                        Infos = Helper.GenButtonInfos(fileState.item),
                                        Result = SimpleTaskResult.Ignore
                                    });
                                    model.AddControl(new SimpleTaskInfoButton()
                                    {
                                        Text = tr._("Umbenennen"),
                                        Description = tr._("Eintrag_wird_umbenannt"),
                                        Infos = Helper.GenButtonInfos(fileState.item, newname),
                                        Result = SimpleTaskResult.Rename
                                    });
                                    if (lockedEntryCount > 0)
                                    {
                                        model.CheckBoxText = tr.P_("Alle_ignorieren_Checkbox", "Alle_{0}_ignorieren_Checkbox", lockedEntryCount, lockedEntryCount);
                                        model.CheckBoxVisible = true;
                                    }
                                    else
                                    {
                                        model.CheckBoxVisible = false;
                                    }
                                    SimpleTaskDialog dlg = new SimpleTaskDialog
                                    {
                                        DataContext = model
                                    };
                                    progress.HostDialog(dlg);
                                    r_1 = model.Result;
                                    checkAllLocked = model.CheckBoxChecked;
                                };
                                if (progress.InvokeRequired)
                                    progress.Invoke(askEntry);
                                else
                                    askEntry();

                                // Cancel aborts the preparation; all locks taken so far are
                                // released in the finally block.
                                if (r_1 == SimpleTaskResult.Cancel)
                                {
                                    return null;
                                }

                                // Rename turns the move into a copy; the new name is only used if
                                // the clash check below also ends in Rename, otherwise the copy
                                // keeps its name.
                                if (r_1 == SimpleTaskResult.Rename)
                                {
                                    fileState.isCopy = true;
                                    // With the checkbox ticked, later unlocked entries become
                                    // copies without a dialog through the default branch.
                                    if (checkAllLocked)
                                    {
                                        unlocked = OperationType.New;
                                    }
                                }
                                else
                                {
                                    // Skip without the checkbox drops only this entry; with it,
                                    // unlocked becomes Ignore and every later unlocked entry is
                                    // dropped as well.
                                    if (!checkAllLocked)
                                    {
                                        continue;
                                    }

                                    unlocked = OperationType.Ignore;
                                    continue;
                                }

                                if (checkAllLocked)
                                {
                                    // apply globally
                                    locked = OperationType.Rename;
                                }

                                break;
                            case OperationType.Ignore:
                                continue;
                            // Reached once an earlier answer set unlocked to New: the entry
                            // becomes a copy without asking.
                            default:
                                fileState.isCopy = true;
                                break;
                        }
                    }

                    // Each existing child whose name matches leads to its own clash handling for
                    // this entry.
                    foreach (var existing in existingItems)
                    {
                        if (fileState.name.Equals(existing.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            existingCount--;
                            // A stored answer from a ticked checkbox is applied without showing a
                            // dialog.
                            if (locked != OperationType.NotSet)
                            {
                                opExists = locked;
                            }
                            else
                            {
                                // Missing data info is loaded for the existing entry and for the
                                // incoming one, so both carry it when their buttons are built.
                                if (existing is FileItem && ((FileItem)existing).DataInfo == null)
                                {
                                    ((FileItem)existing).UpdateInfo(false);
                                }

                                if (existing is FolderItem && ((FolderItem)existing).DataInfo == null)
                                {
                                    ((FolderItem)existing).UpdateInfo(false);
                                }

                                if (fileState.item is FileItem && ((FileItem)fileState.item).DataInfo == null)
                                {
                                    ((FileItem)fileState.item).UpdateInfo(false);
                                }

                                if (fileState.item is FolderItem && ((FolderItem)fileState.item).DataInfo == null)
                                {
                                    ((FolderItem)fileState.item).UpdateInfo(false);
                                }

                                var r_2 = SimpleTaskResult.Cancel;
                                var checkAllExisting = false;
                                Action askExisting = delegate
                                {
                                    SimpleTaskDialogModel model;
                                    // The dialog title depends on the incoming entry: folder,
                                    // version, an entry being copied, or any other entry.
                                    if (fileState.item is FolderItem)
                                    {
                                        model = new SimpleTaskDialogModel(tr._("Ordner _existiert"));
                                    }
                                    else if (fileState.item is VersionItem)
                                    {
                                        model = new SimpleTaskDialogModel(tr._("Version _existiert"));
                                    }
                                    else if (fileState.isCopy)
                                    {
                                        model = new SimpleTaskDialogModel(tr._("Umbenennen"));
                                    }
                                    else
                                    {
                                        model = new SimpleTaskDialogModel(tr._("Eintrag _existiert"));
                                    }

                                    // Label and button texts differ by whether the existing entry
                                    // is a folder and by the kind of incoming entry, but every
                                    // branch offers the same two buttons, Ignore and Rename.
                                    if (existing is FolderItem)
                                    {
                                        model.AddControl(new SimpleTaskLabel()
                                        {
                                            Text = tr._("Ordner_{0}_existiert_bereits", existing.Name),
                                            Description = tr._("Die folgenden Optionen sind zur Zeit verfügbar:")
                                        });

                                        if (fileState.item is FolderItem)
                                        {
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Diesen_Ordner_Überspringen"),
                                                Description = tr._("Ordner_wird_ignoriert"),
                                                Infos = Helper.GenButtonInfos(existing),
                                                Result = SimpleTaskResult.Ignore
                                            });
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Umbenennen"),
                                                Description = tr._("Ordner_wird_in_{0}_umbenannt", Path.GetFileName(newname)),
                                                Infos = Helper.GenButtonInfos(fileState.item, newname),
                                                Result = SimpleTaskResult.Rename
                                            });
                                        }
                                        else if (fileState.item is VersionItem)
                                        {
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Eintrag_überspringen"),
                                                Description = tr._("Version_wird_ignoriert"),
                                                Infos = Helper.GenButtonInfos(existing),
                                                Result = SimpleTaskResult.Ignore
                                            });
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Umbenennen"),
                                                Description = tr._("{0}_wird_in_aktuelle_Version_umbenannt", Path.GetFileName(newname)),
                                                Infos = Helper.GenButtonInfos(fileState.item, newname),
                                                Result = SimpleTaskResult.Rename
                                            });
                                        }
                                        else if (fileState.isCopy)
                                        {
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Eintrag_überspringen"),
                                                Description = tr._("Kopie_wird_ignoriert"),
                                                Infos = Helper.GenButtonInfos(existing),
                                                Result = SimpleTaskResult.Ignore
                                            });
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Eintrag_umbennen"),
                                                Description = tr._("{0}_umbenennen", Path.GetFileName(newname)),
                                                Infos = Helper.GenButtonInfos(fileState.item, newname),
                                                Result = SimpleTaskResult.Rename
                                            });
                                        }
                                        else
                                        {
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Diesen_Ordner_Überspringen"),
                                                Description = tr._("Eintrag_wird_ignoriert"),
                                                Infos = Helper.GenButtonInfos(existing),
                                                Result = SimpleTaskResult.Ignore
                                            });
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Umbenennen"),
                                                Description = tr._("{0}_umbenennen", Path.GetFileName(newname)),
                                                Infos = Helper.GenButtonInfos(fileState.item, newname),
                                                Result = SimpleTaskResult.Rename
                                            });
                                        }
                                    }
                                    else
                                    {
                                        model.AddControl(new SimpleTaskLabel()
                                        {
                                            Text = tr._("Eintrag_existiert_bereits"),
                                            Description = tr._("Die folgenden Optionen sind zur Zeit verfügbar:")
                                        });

                                        if (fileState.item is FolderItem)
                                        {
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Diesen_Ordner_Überspringen"),
                                                Description = tr._("Ordner_wird_übersprungen"),
                                                Infos = Helper.GenButtonInfos(existing),
                                                Result = SimpleTaskResult.Ignore
                                            });
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Umbenennen"),
                                                Description = tr._("Ordner_wird_in_{0}_umbenannt", Path.GetFileName(newname)),
                                                Infos = Helper.GenButtonInfos(fileState.item, newname),
                                                Result = SimpleTaskResult.Rename
                                            });
                                        }
                                        else if (fileState.item is VersionItem)
                                        {
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Eintrag_überspringen"),
                                                Description = tr._("Version_wird_übersprungen"),
                                                Infos = Helper.GenButtonInfos(existing),
                                                Result = SimpleTaskResult.Ignore
                                            });
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Umbenennen"),
                                                Description = tr._("{0}_wird_in_aktuelle_Version_umbenannt", Path.GetFileName(newname)),
                                                Infos = Helper.GenButtonInfos(fileState.item, newname),
                                                Result = SimpleTaskResult.Rename
                                            });
                                        }
                                        else if (fileState.isCopy)
                                        {
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Eintrag_überspringen"),
                                                Description = tr._("Kopie_wird_übersprungen"),
                                                Infos = Helper.GenButtonInfos(existing),
                                                Result = SimpleTaskResult.Ignore
                                            });
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Eintrag_umbennen"),
                                                Description = tr._("{0}_umbenennen", Path.GetFileName(newname)),
                                                Infos = Helper.GenButtonInfos(fileState.item, newname),
                                                Result = SimpleTaskResult.Rename
                                            });
                                        }
                                        else
                                        {
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Diesen_Ordner_Überspringen"),
                                                Description = tr._("Eintrag_wird_übersprungen"),
                                                Infos = Helper.GenButtonInfos(existing),
                                                Result = SimpleTaskResult.Ignore
                                            });
                                            model.AddControl(new SimpleTaskInfoButton()
                                            {
                                                Text = tr._("Umbenennen"),
                                                Description = tr._("{0}_umbenennen", Path.GetFileName(newname)),
                                                Infos = Helper.GenButtonInfos(fileState.item, newname),
                                                Result = SimpleTaskResult.Rename
                                            });
                                        }
                                    }

                                    // The checkbox appears only while more clashes follow this one
                                    // and carries their number.
                                    if (existingCount > 0)
                                    {
                                        model.CheckBoxText = tr.P_("Alle_übernehmen_Checkbox", "Alle_{0}_übernehmen_Checkbox", existingCount, existingCount);
                                        model.CheckBoxVisible = true;
                                    }
                                    else
                                    {
                                        model.CheckBoxVisible = false;
                                    }
                                    SimpleTaskDialog dlg = new SimpleTaskDialog
                                    {
                                        DataContext = model
                                    };
                                    progress.HostDialog(dlg);
                                    r_2 = model.Result;
                                    checkAllExisting = model.CheckBoxChecked;
                                };
                                if (progress.InvokeRequired)
                                    progress.Invoke(askExisting);
                                else
                                    askExisting();

                                // Cancel aborts the preparation and returns null to MoveCopyItems.
                                if (r_2 == SimpleTaskResult.Cancel)
                                {
                                    return null;
                                }

                                // Any answer other than Rename and Cancel counts as Ignore.
                                opExists = r_2 == SimpleTaskResult.Rename ? OperationType.Rename : OperationType.Ignore;
                                // A ticked checkbox stores the answer in locked, which then
                                // settles every later clash without asking.
                                if (checkAllExisting)
                                {
                                    locked = opExists;
                                }
                            }
                        }
                    }

                    // Ignored entries are left out of the result; a dropped move keeps its lock in
                    // entryLocks, so the finally block releases it.
                    if (opExists != OperationType.Ignore)
                    {
                        if (opExists == OperationType.Rename)
                        {
                            // isRename and newname tell MoveCopyItems which name to use when
                            // moving or uploading.
                            fileState.isRename = true;
                            fileState.newname = newname;
                        }
                        result.Add(fileState);
                    }
                }

                // With every entry dropped there is nothing to do; null makes MoveCopyItems return
                // at once.
                if (result.Count == 0)
                {
                    return null;
                }

                // Locks of returned entries are taken out of entryLocks so the finally block keeps
                // them; MoveCopyItems releases them entry by entry.
                foreach (var file in result)
                {
                    if (file.entryLock != null)
                    {
                        entryLocks.Remove(file.entryLock);
                    }
                }

                return result.ToArray();
            }
            finally
            {
                // Runs on every exit, also on cancel or exception, and releases every lock still
                // listed.
                foreach (var entryLock in entryLocks)
                {
                    entryLock.Release(false);
                }
            }
        }

        /// <summary>
        /// Writes the given items and folder trees below baseDir on the local disk. Every file is
        /// collected first, with local folders created during the walk, and the files are then
        /// extracted one by one. Returns true when the user cancelled and false when all entries
        /// were written; extraction errors are not caught here.
        /// </summary>
        internal static bool DownloadFileTrees(IProgressParentWindow pwin, IEnumerable<BaseItem> items, string baseDir)
        {
            pwin.Progress.Status(-1, tr._("Dateien werden heruntergeladen..."));
            var entries = new List<DownloadEntry>();
            foreach (var item in items)
            {
                // A true result from the collector means the progress was cancelled during the
                // tree walk.
                if (CollectDownloadEntries(pwin, baseDir, item, entries))
                {
                    return true;
                }
            }

            if (pwin.Progress.Cancel)
            {
                return true;
            }

            if (entries.Count > 0)
            {
                for (var i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    // The percentage uses integer division of the entries done, so entry index 3
                    // of 8 shows 37.
                    pwin.Progress.Status(i * 100 / entries.Count, tr._("Dateien werden heruntergeladen..."), tr._("Lade {0} herunter...", entry.Name), true);
                    if (pwin.Progress.Cancel)
                    {
                        return true;
                    }

                    // FileMode.Create overwrites a file that already exists at the local path.
                    using (var f = new FileStream(entry.LocalPath, FileMode.Create))
                    {
                        entry.Item.Connection.ExtractToStream(DummyProgressStatus.Instance, entry.Item, f, false);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Visits one item recursively. A valid folder becomes a local directory below baseDir and
        /// its children are visited; a valid file is queued with its local path. Returns true only
        /// when the progress was cancelled; invalid items and names that would resolve outside
        /// baseDir are skipped with false.
        /// </summary>
        private static bool CollectDownloadEntries(IProgressParentWindow pwin, string baseDir, BaseItem item, IList<DownloadEntry> entries)
        {
            string name;
            DateTime? modified;
            long? size;
            bool valid;
            // GetItemProperties supplies the local name and the valid flag; modified and size are
            // not used here.
            FileSystemDragDrop.GetItemProperties(item, out name, out modified, out size, out valid);
            if (valid)
            {
                if (item is FolderItem)
                {
                    var folderDir = Path.Combine(baseDir, name);
                    // A name containing ".." or a rooted path could resolve outside baseDir; such
                    // a folder is skipped together with its whole subtree.
                    if (!IsInsideFolder(baseDir, folderDir))
                    {
                        return false;
                    }

                    // baseDir is replaced by the new folder so that its children land below it.
                    baseDir = folderDir;
                    Directory.CreateDirectory(baseDir);
                    foreach (var child in item.GetChildItemsLegacy(ViewMode.ContentView))
                    {
                        if (pwin.Progress.Cancel || CollectDownloadEntries(pwin, baseDir, child, entries))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    var localPath = Path.Combine(baseDir, name);
                    if (!IsInsideFolder(baseDir, localPath))
                    {
                        return false;
                    }

                    var entry = new DownloadEntry { Item = item };
                    entry.Name = name;
                    entry.LocalPath = localPath;
                    entries.Add(entry);
                }
            }

            return false;
        }

        /// <summary>
        /// True when path resolves to a location strictly below baseDir. Both paths are made
        /// absolute, and the root gets exactly one trailing separator so that "C:\data2" is not
        /// taken to be inside "C:\data". An empty baseDir stands for the current directory. Case is
        /// ignored. Equal paths fail the length test: baseDir "C:\d" and path "C:\d\" both give
        /// "C:\d\" and the result is false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// One queued download: the item, the local file it is written to, and the name shown in
        /// the status line.
        /// </summary>
        class DownloadEntry
        {
            public BaseItem Item { get; set; }
            public string LocalPath { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// State of one entry in a move or copy. isCopy marks entries uploaded as new files
        /// (versions, copy items and moves turned into copies), isRename with newname a name chosen
        /// to avoid a clash, and entryLock the lock held for a move.
        /// </summary>
        class FileState
        {
            public bool isCopy;
            public bool isRename;
            public BaseItem item = null;
            public string name = string.Empty;
            public string newname = string.Empty;
            public EntryLock entryLock = null;
        }

        /// <summary>
        /// Shares one lock among several holders by counting handed-out handles.
        /// </summary>
        class RefCntEntryLock
        {
            private int count;
            private readonly EntryLock entryLock;

            public RefCntEntryLock(EntryLock entryLock)
            {
                this.entryLock = entryLock;
            }

            /// <summary>
            /// Each call counts one more holder and returns a handle whose release runs ReleaseOne.
            /// </summary>
            public EntryLock Acquire()
            {
                // Counting happens under a monitor on the instance, so handles acquired and
                // released on different threads keep the count consistent.
                lock (this)
                {
                    count++;
                }
                return new EntryLock(new Action(ReleaseOne), Array.Empty<object>());
            }

            private void ReleaseOne()
            {
                lock (this)
                {
                    count--;
                    // The wrapped lock is released when the count returns to zero, that is after
                    // as many releases as acquires.
                    if (count == 0)
                    {
                        entryLock.Release(false);
                    }
                }
            }
        }

        /// <summary>
        /// Describes one source for UploadFiles: a local path or a stream factory, plus name, size,
        /// times and options. Setting FullPath classifies the source as file or directory right
        /// away.
        /// </summary>
        public class UploadFile
        {
            private UploadType uploadType;
            private string path = string.Empty;

            public UploadType UploadType
            {
                get { return this.uploadType; }
                set { this.uploadType = value; }
            }

            public Func<Stream> FileStream { get; set; }

            public string FullPath
            {
                get { return this.path; }
                set
                {
                    // The path is stored before the check so CheckItemType sees it; an exception
                    // from the check is swallowed and leaves UploadType as it was.
                    this.path = value;
                    try
                    {
                        // An empty or null path is stored but not classified.
                        if (!string.IsNullOrEmpty(value))
                        {
                            CheckItemType(this);
                        }
                    }
                    catch
                    {
                        // skipped
                    }
                }
            }
            public long Size = -1;
            public string FileName
            {
                // An explicit FileName wins; otherwise the last segment of FullPath is used, so
                // "C:\in\a.txt" gives "a.txt".
                get { return this.fileName ?? System.IO.Path.GetFileName(this.FullPath); }
                set { this.fileName = value; }
            }

            /// <summary>
            /// Directory part of FullPath without the trailing separator, so "C:\in\a.txt" gives
            /// "C:\in"; empty when the path has no separator. Only the platform's primary separator
            /// is looked for.
            /// </summary>
            public string Path
            {
                get
                {
                    if (this.path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) >= 0)
                    {
                        return this.path.Substring(0, this.path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                    }

                    return string.Empty;
                }
            }
            
            public DateTime? Modified;
            public DateTime? Created;
            public bool IsTempPath;
            public FileSystemEditOptions Options;
            private string fileName;
            private EntryLock entryLock = null;
            public EntryLock EntryLock
            {
                get { return this.entryLock; }
                set { this.entryLock = value; }
            }
        }

        /// <summary>
        /// How an entry is handled in an upload or move. New creates a file under FileName, Update
        /// replaces the content of UpdateItem, Rename creates the file under NewName, Ignore drops
        /// the entry in PrepareMoveCopyItems, and NotSet marks an answer not given yet.
        /// </summary>
        public enum OperationType
        {
            NotSet,
            New,
            Update,
            Rename,
            Ignore,
        }

        /// <summary>
        /// One prepared upload for UploadFilesDirect. When FileStream is set it is read instead of
        /// the file named by FileName and closed after the upload. For updates, a lock passed in
        /// EntryLock is used; otherwise one is acquired.
        /// </summary>
        public class UploadOperation
        {
            public OperationType Type = OperationType.New;
            public string FileName = string.Empty;
            public string NewName = string.Empty;
            public FieldData[] Metadata;
            public Stream FileStream;
            public BaseItem UpdateItem;
            public EntryLock EntryLock;
            public FileSystemEditOptions Options;
        }

        public enum UploadType
        {
            File,
            Directory,
        }

        /// <summary>
        /// Bit flags set by callers and widened by UploadFiles and UploadFilesDirect. CreateVersion
        /// and EnforceCreateVersion start versioning in DoVersionArchiveOCR, Archive adds the
        /// archive dialog after it, and DoOcr runs OCR on the PDFs; EnforceCreateVersion also makes
        /// UploadFilesDirect store new files in a holding folder first.
        /// </summary>
        [Flags]
        public enum UploadFlags
        {
            None = 0,
            CreateVersion = 1,
            Archive = 2,
            WaitForDialog = 4,
            AddDefaultMailMetaDataToDestinationFolder = 8,
            StartedInMainServiceSaveFile = 16,
            EnforceCreateVersion = 32,
            DoOcr = 64,
            VersionWithoutDialog = 128,
            DoOcrNoVersion = 256,
        }

        /// <summary>
        /// Replaces the content of file with a local file under its lock, then runs versioning,
        /// archiving and OCR as flags ask. An error is shown and ends the method before the
        /// versioning step.
        /// </summary>
        public static void UpdateFile(IProgressParentWindow pwin, FileItem file, string filename, UploadFlags flags, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                // OwnLock is passed as AcquireLock's second argument. If the caller already owns
                // the lock, the update goes ahead even without a new lock; otherwise a null lock
                // skips the update without an error, while the versioning step below still runs.
                using (var entryLock = file.Connection.AcquireLock(file.Id, file.OwnLock))
                {
                    if ((entryLock != null) || file.OwnLock)
                    {
                        file.Connection.UpdateFile(pwin.Progress, file.Id, filename, opt);
                    }
                }
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 11, ex, null, tr._("Datei konnte nicht aktualisiert werden: {0}", ex.Unwrap().Message));
                return;
            }
            // Versioning treats the single updated file as the whole batch, with the file's parent
            // as the folder.
            DoVersionArchiveOCR(pwin, file.Parent, new string[] { file.Id }, flags);
            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Same flow as UpdateFile, but the new content is read from a stream instead of a path.
        /// </summary>
        public static void UpdateFileFromStream(IProgressParentWindow pwin, FileItem file, Stream filename, UploadFlags flags, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                using (var entryLock = file.Connection.AcquireLock(file.Id, file.OwnLock))
                {
                    if ((entryLock != null) || file.OwnLock)
                    {
                        file.Connection.UpdateFile(pwin.Progress, file.Id, filename, opt);
                    }
                }
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 12, ex, null, tr._("Datei konnte nicht aktualisiert werden: {0}", ex.Unwrap().Message));
                return;
            }
            DoVersionArchiveOCR(pwin, file.Parent, new string[] { file.Id }, flags);
            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Uploads local files, directories or streams into parent through a CopyBgFSProgress job,
        /// then hands the new ids to versioning, archiving and OCR. Settings of the target folder
        /// can add flags; a directory anywhere in the batch removes versioning, archiving and OCR
        /// and makes the job work with locks. New ids are appended to newItems.
        /// </summary>
        public static void UploadFiles(IProgressParentWindow pwin, BaseItem parent, UploadFile[] items, UploadFlags flags, IList<string> newItems, IFSExtension @extension = null)
        {
            // A folder link as target is replaced by the folder it points to before any folder
            // settings are read.
            if (FolderLinkItem.IsFolderItem(parent))
                parent = FolderLinkItem.AsFolderItem(parent);

            // A target that requires a version on creation forces one without a dialog, and a
            // target with automatic OCR adds DoOcr; these checks only add bits to the caller's
            // flags.
            if (parent is IActionItem actionItemParent)
            {
                if (actionItemParent.CreateVersionCreate)
                    flags |= UploadFlags.EnforceCreateVersion | UploadFlags.VersionWithoutDialog;
            }
            if (parent is IActionItem actionItemParentX)
            {
                if (actionItemParentX.AutomaticOCR)
                    flags |= UploadFlags.DoOcr;
            }

            // Every entry is classified again here, so a path that turned into a directory after
            // FullPath was set is still treated as one.
            foreach (var entry in items)
            {
                CheckItemType(entry);
            }

            var workWithLock = false;
            if (items.Any(a => a.UploadType != UploadType.File))
            {
                // Flags 97 (CreateVersion, EnforceCreateVersion and DoOcr) with a folder in the
                // batch become 0; VersionWithoutDialog and the other bits stay.
                flags &= ~(UploadFlags.EnforceCreateVersion | UploadFlags.CreateVersion | UploadFlags.Archive | UploadFlags.DoOcr);
                workWithLock = true;
            }

            var versionDuplicate = false;
            // The job receives whether EnforceCreateVersion is still set after the directory
            // check.
            if ((flags & UploadFlags.EnforceCreateVersion) != 0)
                versionDuplicate = true;

            var job = new CopyBgFSProgress(pwin, parent, null, items, @extension, versionDuplicate, workWithLock);
            using (parent.Connection.RequestDelayedUpdates())
            {
                if (job.Run())
                {
                    foreach (var item in job.NewItems)
                    {
                        newItems.Add(item);
                    }

                    // TmpItems goes to DoVersionArchiveOCR, which versions these ids instead of
                    // the new ones when only EnforceCreateVersion is set.
                    var tmpItems = job.TmpItems;

                    // Versioning is skipped when the job created nothing.
                    if (job.NewItems.Count>0)
                        DoVersionArchiveOCR(pwin, parent, job.NewItems.ToArray(), flags, tmpItems);
                }
            }

            // The target is refreshed whether or not the job succeeded.
            parent.Connection.UpdateCache(parent.Id);
            parent.Connection.UpdateItems(new [] { parent.Id});
        }

        /// <summary>
        /// A stream source is a file. A path source is a directory only if that directory exists at
        /// the moment of the call, so a path to a missing folder counts as a file.
        /// </summary>
        private static void CheckItemType(UploadFile a)
        {
            if (a.FileStream == null)
            {
                if (Directory.Exists(a.FullPath))
                {
                    a.UploadType = UploadType.Directory;
                    return;
                }
            }
            a.UploadType = UploadType.File;
        }

        /// <summary>
        /// Uploads prepared operations one by one, merging default folder metadata with each
        /// operation's own fields, and stops at the first error. With EnforceCreateVersion every
        /// new file first goes to a holding folder and is versioned through DoVersionArchiveOCR;
        /// ids still held at the end are deleted and removed from newItems. Returns false for no
        /// operations or a lost session and true on cancel; otherwise true if newItems still has
        /// entries, else true only when EnforceCreateVersion is set and versioning returned false.
        /// </summary>
        public static bool UploadFilesDirect(IProgressParentWindow pwin, BaseItem parent, UploadOperation[] uos, UploadFlags flags, IList<string> newItems)
        {
            if ((uos == null) || (uos.Length == 0))
            {
                return false;
            }
            if (parent is IActionItem actionItemParent)
            {
                if (actionItemParent.CreateVersionCreate)
                    flags |= UploadFlags.EnforceCreateVersion | UploadFlags.VersionWithoutDialog;
            }
            if (parent is IActionItem actionItemParentX)
            {
                if (actionItemParentX.AutomaticOCR)
                    flags |= UploadFlags.DoOcr;
            }

            double max = uos.Length;
            double state = 0d;
            var error = false;
            bool versionDuplicate = false;
            Dictionary<string, string> saveToTmpDictionary = null;
            var newFileList = new List<string>();

            FolderInfo parentInfo = Helper.GetFolderInfo(parent);
            // The target's field list is extended before the metadata below is filtered against
            // it, so the added mail fields are kept for these uploads.
            if (flags.HasFlag(UploadFlags.AddDefaultMailMetaDataToDestinationFolder))
            {
                AddDefaultMetadataToFolder(parent.Connection, parentInfo);
            }

            // The holding map records, for each new id, the folder the file belongs in, which is
            // the target's id.
            versionDuplicate = flags.HasFlag(UploadFlags.EnforceCreateVersion);
            if (versionDuplicate)
                saveToTmpDictionary = new Dictionary<string, string>();

            foreach (var uo in uos)
            {
                // Cancel between operations returns true at once; files already uploaded stay, and
                // no versioning or refresh follows.
                if (pwin.Progress.Cancel)
                {
                    return true;
                }

                string name = null;
                // The name serves the progress range and the default metadata: FileName for new
                // files, NewName for renamed ones, the item's current name for updates.
                switch (uo.Type)
                {
                    case OperationType.New:
                        name = uo.FileName;
                        break;
                    case OperationType.Rename:
                        name = uo.NewName;
                        break;
                    case OperationType.Update:
                        name = uo.UpdateItem.Name;
                        break;
                }
                // Default metadata derived from the folder and the name is only added for new and
                // renamed files; an update keeps the stored fields except those given in Metadata.
                var metaData = new Dictionary<string, FieldData>();
                if ((uo.Type == OperationType.New) || (uo.Type == OperationType.Rename))
                {
                    foreach (var fd in DMSConnection.GetDefaultMetadata(parentInfo, name))
                    {
                        metaData[fd.FieldId] = fd;
                    }
                }

                if (uo.Metadata != null)
                {
                    foreach (var fd in uo.Metadata)
                    {
                        // A field supplied by the caller is used only if the target folder defines
                        // its FieldId, and it overrides a default with the same id.
                        if (parentInfo.Fields.Any(c => (c.FieldId == fd.FieldId)))
                                                        metaData[fd.FieldId] = fd;
                    }
                }

                // With EnforceCreateVersion new files go to the holding folder and are moved to
                // the target while their versions are made.
                var folderName = versionDuplicate ? Constants.vs_vs_duplicate : parent.Id;
                FieldData[] md;
                string id = null;
                using (var range = pwin.Progress.GetProgressRange(state * 100 / max, (state + 1) * 100 / max, name))
                {
                    try
                    {
                        // newItems is locked with Monitor around the upload and the Add below, and
                        // is unlocked in finally, on error too.
                        if (newItems != null)
                            Monitor.Enter(newItems);

                        switch (uo.Type)
                        {
                            case OperationType.New:
                                if (uo.FileStream != null)
                                {
                                    md = metaData.Values.ToArray();
                                    id = parent.Connection.UploadNewFile(range, folderName, uo.FileStream, uo.FileName, md, uo.Options);
                                    uo.FileStream.Close();
                                }
                                else
                                {
                                    md = metaData.Values.ToArray();
                                    id = parent.Connection.UploadNewFile(range, folderName, uo.FileName, md, uo.Options);
                                }
                                newFileList.Add(id);
                                // The holding map is null unless EnforceCreateVersion is set, so
                                // the Add only happens in that mode.
                                saveToTmpDictionary?.Add(id, parent.Id);
                                break;
                            case OperationType.Rename:
                                if (uo.FileStream != null)
                                {
                                    md = metaData.Values.ToArray();
                                    id = parent.Connection.UploadNewFile(range, folderName, uo.FileStream, uo.NewName, md, uo.Options);
                                    uo.FileStream.Close();
                                }
                                else
                                {
                                    md = metaData.Values.ToArray();
                                    // Without a stream, the file named by FileName is read and
                                    // stored under NewName.
                                    id = parent.Connection.UploadNewFile(range, folderName, uo.FileName, uo.NewName, md, uo.Options);
                                }
                                newFileList.Add(id);
                                saveToTmpDictionary?.Add(id, parent.Id);
                                break;
                            case OperationType.Update:
                                // An update takes a lock unless the caller supplied one; it is
                                // released after content and fields are written, and in the error
                                // handler.
                                if (uo.EntryLock == null)
                                {
                                    uo.EntryLock = parent.Connection.AcquireLock(uo.UpdateItem.Id, false);
                                }
                                if (uo.FileStream != null)
                                {
                                    parent.Connection.UpdateFile(range, uo.UpdateItem.Id, uo.FileStream, uo.Options);
                                    uo.FileStream.Close();
                                }
                                else
                                {
                                    parent.Connection.UpdateFile(range, uo.UpdateItem.Id, uo.FileName, uo.Options);
                                }
                                // When fields are given, the stored ones are read back and merged,
                                // with the given values winning: stored {A:1, B:2} and given {B:5}
                                // become {A:1, B:5}.
                                if (metaData.Count > 0)
                                {
                                    var di = parent.Connection.GetFile(uo.UpdateItem.Id);
                                    foreach (var fd in di.FieldData)
                                    {
                                        if (!metaData.ContainsKey(fd.FieldId))
                                        {
                                            metaData[fd.FieldId] = fd;
                                        }
                                    }
                                    di.FieldData = metaData.Values.ToArray();
                                    parent.Connection.ModifyFile(di);
                                }
                                uo.EntryLock.Release(false);
                                newFileList.Add(uo.UpdateItem.Id);
                                break;
                        }                        
                        // The last id in newFileList is the one just handled, for new and updated
                        // files alike.
                        if (newItems != null)
                        {
                            newItems.Add(newFileList.Last());
                        }                            
                    }
                    catch (DMSSessionLostException)
                    {
                        pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                        return false;
                    }
                    catch (Exception ex)
                    {
                        // The message names the file by the name of its operation type; an error
                        // sets error and breaks the loop, skipping the remaining operations.
                        switch (uo.Type)
                        {
                            case OperationType.New:
                                Message.Error(pwin, 13, ex, null, tr._("Datei '{0}' konnte nicht hochgeladen werden: {1}", uo.FileName, ex.Unwrap().Message));
                                break;
                            case OperationType.Rename:
                                Message.Error(pwin, 13, ex, null, tr._("Datei '{0}' konnte nicht hochgeladen werden: {1}", uo.NewName, ex.Unwrap().Message));
                                break;
                            case OperationType.Update:
                                uo.EntryLock?.Release(false);
                                Message.Error(pwin, 14, ex, null, tr._("Aktualisierung der Datei '{0}' fehlgeschlagen: {1}", uo.FileName, ex.Unwrap().Message));
                                break;
                        }
                        error = true;
                        break;
                    }
                    finally
                    {
                        if (newItems!=null)
                            Monitor.Exit(newItems);

                        // Each operation's range is closed at 100 percent, also after an error.
                        pwin.Progress.Status(100, tr._("Verarbeitung abgeschlossen"), true);
                    }
                }
                state++;
            }

            // The target is refreshed after the loop, whether it finished or broke off.
            parent.Connection.UpdateCache(parent.Id);
            parent.Connection.UpdateItems(new[] { parent.Id });

            var ret = false;
            // Versioning runs only when every operation succeeded; otherwise ret stays false.
            if (!error)
            {
                ret = DoVersionArchiveOCR(pwin, parent, newFileList.ToArray(), flags, saveToTmpDictionary);
            }

            // Ids still in the holding map were not moved to the target during versioning; they
            // are removed from newItems and deleted from the holding folder.
            if (saveToTmpDictionary != null && saveToTmpDictionary.Any())
            {
                if (newItems != null && newItems.Any() && saveToTmpDictionary != null && saveToTmpDictionary.Any())
                {
                    Monitor.Enter(newItems);
                    foreach (var elem in saveToTmpDictionary.Keys)
                    {
                        if (newItems.Contains(elem))
                            newItems.Remove(elem);
                    }
                    Monitor.Exit(newItems);
                }
                MoveTmpSavesBackToPosition(saveToTmpDictionary, parent.Connection);
            }

            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
            // Without new ids, true is returned only for an enforced version whose versioning
            // returned false.
            if (newItems == null || !newItems.Any())
                return flags.HasFlag(UploadFlags.EnforceCreateVersion) && !ret;
            return true;
        }

        /// <summary>
        /// Appends the connection's default mail fields that the folder lacks, each at the end of
        /// the list, and saves the folder under its lock. A folder that already has them all is not
        /// written. With 3 existing fields and 2 missing ones, the new fields get positions 3 and
        /// 4.
        /// </summary>
        private static void AddDefaultMetadataToFolder(SystemConnection conn, FolderInfo folder)
        {
            var nevFields = new List<FolderField>();
            if (folder.Fields != null)
            {
                nevFields.AddRange(folder.Fields);
            }
                
            // Each default field id is compared with the ids the folder already has, so only
            // missing ones are added.
            var vorh = ((DMSOutlookActionLinkModel.GetDefaultMailMetaData(conn)).Where(c => !nevFields.Any(a => a.FieldId == c))).ToArray();
            if (vorh != null && vorh.Length  != 0)
            {
                foreach (var u in vorh)
                {
                    nevFields.Add( new FolderField { FieldId = u, Flags = FieldFlags.Default, FolderId = folder.Id, Position  = nevFields.Count } );
                }
                folder.Fields = nevFields.ToArray();

                // The folder is written under a lock acquired with true as second argument and
                // released when the block ends.
                using (conn.AcquireLock(folder.Id, true))
                {
                    conn.ModifyFolder(folder);
                }
            }
        }

        /// <summary>
        /// Finds the first free name of the form "base (n)" in existingItems, comparing
        /// case-insensitively. An existing counter is continued, so "a (3).txt" first tries "a
        /// (4).txt"; without one counting starts at 2. For files the extension stays at the end and
        /// a directory part before the last separator is put back in front.
        /// </summary>
        public static string GenNewName(string file, bool isFile, List<string> existingItems)
        {
            // Matches a name that ends in a space and a number in parentheses; group 2 is the part
            // before it, so "Plan (7)" gives "Plan" and 7.
            var extract = new Regex(@"^((.+) \((?<ZaehlIdx>[0-9]+)\))$");
            var oldFilename = String.Empty;
            var newFilename = file;
            var extension = String.Empty;
            if (isFile)
            {
                newFilename = Path.GetFileNameWithoutExtension(file);
                extension = Path.GetExtension(file);
            }

            var path = String.Empty;
            if (file.LastIndexOf(Path.DirectorySeparatorChar) >= 0)
            {
                path = file.Substring(0, file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            }

            var idx = 2;
            var m = extract.Match(newFilename);
            if (m.Success)
            {
                idx = Convert.ToInt32(m.Groups["ZaehlIdx"].Value);
                newFilename = m.Groups[2].Value;
                idx++;
            }

            var idxChanged = 0;
            // Each pass scans all names; a hit raises idx and forces another pass, so the loop
            // ends on the first candidate no pass found. With "x (2).txt" and "x (3).txt"
            // existing, "x.txt" gives "x (4).txt".
            do
            {
                idxChanged = idx;
                oldFilename = newFilename + " (" + idx.ToString() + ")" + extension;
                // With no existing names the first candidate is returned.
                if (existingItems != null)
                {
                    foreach (var existingItem in existingItems)
                    {
                        if (oldFilename.Equals(existingItem, StringComparison.CurrentCultureIgnoreCase))
                        {
                            idx = idx + 1;
                            break;
                        }
                    }
                }
            } while (idxChanged != idx);

            return path + oldFilename;
        }

        /// <summary>
        /// Deletes every entry still listed in the holding map; the map itself is not changed.
        /// </summary>
        private static void MoveTmpSavesBackToPosition(Dictionary<string, string> _dictionary, SystemConnection connection)
        {
            if (_dictionary != null && _dictionary.Any())
                connection.DeleteEntries(_dictionary.Select(x=>x.Key).ToArray());
        }

        /// <summary>
        /// Moves one held entry back to the folder recorded for it; ids not in the map are ignored.
        /// Used just before a version is made.
        /// </summary>
        private static void MoveTmpSavesBackToPosition(string keyElement, Dictionary<string, string> _dictionary, SystemConnection conn)
        {
            string _from;
            if (_dictionary.TryGetValue(keyElement, out _from))
                conn.MoveEntry(keyElement, _from, null, FileSystemEditOptions.None);
        }

        /// <summary>
        /// Removes an id from the holding map, so a later clean-up no longer deletes it. Used after
        /// its version was made.
        /// </summary>
        private static void MoveTmpSavesBackToPosition(SystemConnection connectore, Dictionary<string, string> _dictionary, string keyElement)
        {
            if (_dictionary.ContainsKey(keyElement))
                _dictionary.Remove(keyElement);
        }

        /// <summary>
        /// Runs up to three follow-up steps for a set of file ids in parent: creating versions
        /// through NewVersionModel, with or without its dialog, the archive dialog, and OCR of PDF
        /// files. Versioning locks the files, loads file, folder and latest version data, and for a
        /// single file with group data resolves its dependencies first. Returns false when
        /// preparation fails or versioning ends negatively; OCR runs only after successful
        /// versioning or when none was asked for.
        /// </summary>
        public static bool DoVersionArchiveOCR(IProgressParentWindow pwin, BaseItem parent, string[] items, UploadFlags flags, 
            Dictionary<string, string> tmpItems = null)
        {
            if ((flags & (UploadFlags.CreateVersion | UploadFlags.EnforceCreateVersion)) != 0)
            {
                // With only EnforceCreateVersion and a holding map, the held ids are versioned
                // instead of items; CreateVersion uses items in every case.
                var files = (flags.HasFlag(UploadFlags.CreateVersion) || tmpItems == null) ? items : tmpItems.Keys.ToArray();
                // A null or empty list skips versioning and goes on to OCR.
                if (files?.Any() == true)
                {
                    Func<IParentWindow, bool> work = null;
                    var locks = new Dictionary<String, EntryLock>();
                    FolderInfo info = null;
                    FileDataInfo[] fileInfos = new FileDataInfo[files.Length];
                    EntryLock filesLock = null;
                    var versionInfos = new Dictionary<string, VersionInfo>();
                    // initFunc fills info, fileInfos and versionInfos; it runs once during
                    // preparation and again before the archive dialog to reload the data.
                    Action initFunc = () =>
                    {
                        info = parent.Connection.GetFolder(parent.Id);
                        fileInfos = parent.Connection.GetFiles(files);
                        // Only files that already have a version need their version data. Ids are
                        // sent as "id@version".
                        var ids = fileInfos.Where(x => !new CKVersion(x.MaxVersion).IsZero).Select(x => $@"{x.Id}@{x.MaxVersion}").ToArray();

                        // Nothing is requested when no file has a version yet.
                        if (ids.Length > 0)
                        {
                            var verions = parent.Connection.GetVersions(ids, true);
                            if (verions != null)
                            {
                                foreach (var v in verions)
                                {
                                    // When several versions come back for one file, the highest by
                                    // CKVersion.IsHigher is kept.
                                    if (!versionInfos.ContainsKey(v.Id) || (new CKVersion(v.Version).IsHigher(new CKVersion(versionInfos[v.Id].Version))))
                                    {
                                        versionInfos[v.Id] = v;
                                    }
                                }
                            }
                        }
                    };

                    // Releases the per-file locks and the combined lock; it is called from the
                    // error paths below and at the end of work.
                    Action releaseLocks = () =>
                    {
                        foreach (var l in locks.Values)
                        {
                            l?.Release(true);
                        }
                        filesLock?.Release(true);
                    };

                    try
                    {
                        // A combined lock for all files is tried first; only if it is refused is
                        // each file locked on its own, stored by id for release.
                        filesLock = parent.Connection.AcquireLock(files, true, false);
                        if (filesLock == null)
                        {
                            for (var i = 0; i < files.Length; i++)
                            {
                                locks[files[i]] = parent.Connection.AcquireLock(files[i], false);
                            }
                        }
                        initFunc();
                    }
                    catch (DMSSessionLostException)
                    {
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Message.Error(pwin, 15, ex, null, tr._("Die Versionierung konnte nicht vorbereitet werden: {0}", ex.Unwrap().Message));
                        releaseLocks();
                        return false;
                    }

                    // Files with group data may only be versioned alone; with two or more files
                    // the first such file ends the run with a message.
                    if (fileInfos.Length > 1)
                    {
                        var grouped = fileInfos.FirstOrDefault(x => x.GroupData != null && x.GroupData.Length != 0);
                        if (grouped != null)
                        {
                            Message.ErrorBox(pwin, tr._("Die Datei '{0}' enthält Abhängigkeiten und kann nur einzeln versioniert werden", grouped.Name));
                            releaseLocks();
                            return false;
                        }
                    }

                    var versions = new List<NewVersionModel.VersionData>();
                    // One VersionData per file pairs its data with its latest version, or with
                    // null when it has none, and with the folder info.
                    versions.AddRange(fileInfos.Select((a) =>
                    {
                        VersionInfo v = null;
                        versionInfos.TryGetValue(a.Id, out v);
                        return new NewVersionModel.VersionData(a, v, info);
                    }));

                    var zipDep = false;
                    // Only a single file with group data gets dependency resolution; its parent
                    // components may add more VersionData entries marked IsDepFile.
                    if (fileInfos.Length == 1 && fileInfos[0].GroupData != null && fileInfos[0].GroupData.Length > 0)
                    {
                        var fileInfo = fileInfos[0];
                        var conn = parent.Connection;
                        var folderInfo = new Dictionary<string, FolderInfo>();
                        var errorString = (string)null;
                        folderInfo[info.Id] = info; // cache info since we already have it

                        // Sets errorString and returns at the first problem; group entries are
                        // updated in place on fileInfo.GroupData.
                        Action depResolution = () =>
                        {
                            // A deleted dependency marks the saved dependencies as outdated and
                            // ends the resolution at once.
                            foreach (var group in fileInfo.GroupData.Where(a => a.Deleted.HasValue))
                            {
                                errorString = tr._("Die gespeicherten Abhängigkeiten sind veraltet (Abhängigkeit {0})", group.LastName);
                                return;
                            };

                            // Enumerate attached subjects and try to lock them
                            foreach (var group in fileInfo.GroupData.Where(a => a.Flags.HasFlag(SubfileFlags.Parent)))
                            {
                                // Each parent component of the group must be lockable, otherwise
                                // versioning cannot go on.
                                var parentLock = conn.AcquireLock(group.SubfileId, true);
                                if (parentLock == null)
                                {
                                    // Could not acquire a Lock on the main Group-Component
                                    // Either locked by Another User (So we exit), or it is not available for our use.
                                    FileDataInfo f = null;
                                    try
                                    {
                                        // A failed lookup is swallowed; f stays null and leads to
                                        // the rights message below.
                                        f = conn.GetFiles(new[] { group.SubfileId })[0];
                                    }
                                    catch
                                    {
                                    }
                                    if (f != null)
                                    {
                                        if (f.Lock != null)
                                        {
                                            errorString = tr._("Die Datei '{0}' enthält gültige Abhängigkeiten, kann gerade aber nicht gespeichert werden. Die Datei ist gesperrt von '{1}'", f.Name, f.Lock.LockedBy);
                                            return;
                                        }
                                        errorString = tr._("Die Datei '{0}' enthält gültige Abhängigkeiten, kann gerade aber nicht gespeichert werden", f.Name);
                                        return;
                                    }

                                    errorString = tr._("Die vom System benötigte Datei {0} kann auf Grund unbekannter Rechte weder lesend noch schreibend geöffnet werden. Unbefugten Zugriff melden sie bitte ihrem Administrator!", group.SubfileId);
                                    return;
                                }

                                // The component's lock is stored in locks so releaseLocks frees it
                                // together with the file locks.
                                locks[group.SubfileId] = parentLock;
                                var parentItem = conn.GetItem(group.SubfileId) as FileItem;
                                if (parentItem == null)
                                {
                                    errorString = tr._("Datei-Daten der Datei (ID: {0}). konnten nicht abgerufen werden", group.SubfileId);
                                    return;
                                }

                                parentItem.UpdateInfo(false);

                                // A component on its latest version pins that version in the group
                                // as MaxVersion.ToString(3), keeps its name, and loses the Parent
                                // flag.
                                if (parentItem.OnLastVersion)
                                {
                                    group.LastName = parentItem.Name;
                                    group.SubfileVersion = parentItem.MaxVersion.ToString(3);
                                    group.Flags = group.Flags & (~SubfileFlags.Parent);
                                }
                                else
                                {
                                    // Enforce that we create a new version in the main-group component
                                    if (!parentItem.CanCreateVersion)
                                    {
                                        errorString = tr._("Version kann nicht erstellt werden für '{0}'.", parentItem.Name);
                                        return;
                                    }
                                    group.LastName = parentItem.Name;
                                    group.SubfileVersion = CKVersion.Zero.ToString(3);
                                    FolderInfo info2 = null;
                                    // Folder infos are cached by id, starting with the target
                                    // folder, so several components in one folder need only one
                                    // GetFolder call.
                                    if (folderInfo.ContainsKey(parentItem.ParentId))
                                    {
                                        info2 = folderInfo[parentItem.ParentId];
                                    }
                                    else
                                    {
                                        try
                                        {
                                            info2 = conn.GetFolder(parentItem.ParentId);
                                            folderInfo[parentItem.ParentId] = info2;
                                        }
                                        catch (Exception ex)
                                        {
                                            errorString = tr._("Ordnerdaten von Ordner '{0}' konnten nicht abgerufen werden.", parentItem.Name) + Constants.CrLf + ex.Message;
                                            return;
                                        }
                                    }

                                    versions.Add(new NewVersionModel.VersionData(parentItem.DataInfo, null, info2)
                                    {
                                        IsDepFile = true,
                                    });
                                }
                            }//foreach

                            // Other dependencies refresh their stored name; those flagged
                            // AttachLatest are pinned to the file's current MaxVersion and lose
                            // the flag.
                            foreach (var group in fileInfo.GroupData.Where(a => !a.Flags.HasFlag(SubfileFlags.Parent)))
                            {
                                FileDataInfo subFile = null;
                                try
                                {
                                    subFile = conn.GetFiles(new[] { group.SubfileId })[0];
                                }
                                catch (Exception ex)
                                {
                                    errorString = tr._("Dateidaten der Datei (ID: {0}). konnten nicht abgerufen werden.", group.SubfileId) + Constants.CrLf + ex.Unwrap().Message;
                                    return;
                                }
                                group.LastName = subFile.Name;
                                if (group.Flags.HasFlag(SubfileFlags.AttachLatest))
                                {
                                    group.SubfileVersion = subFile.MaxVersion;
                                    group.Flags = group.Flags & (~SubfileFlags.AttachLatest);
                                }
                            }//foreach
                        };
                        depResolution();

                        // A resolution error is shown, and zipDep makes work return false without
                        // opening the version model.
                        if (!string.IsNullOrEmpty(errorString))
                        {
                            Message.ErrorBox(pwin, errorString);
                            zipDep = true;
                        }
                    }

                    // Builds the NewVersionModel, then either saves it directly
                    // (VersionWithoutDialog and no metadata fields to fill) or shows
                    // NewVersionDialog; next it may reload file data and show the archive dialog.
                    // Returns the overall result and releases the locks at its end.
                    work = (a) =>
                    {
                        var result = true;
                        if (zipDep)
                        {
                            result = false;
                        }
                        else
                        {
                            var model = new NewVersionModel(a, parent.Connection, versions,
                                flags.HasFlag(UploadFlags.StartedInMainServiceSaveFile) ? PDFConversionSource.MainService : PDFConversionSource.Upload, null);
                            // With a holding map, each file is moved back to its real folder just
                            // before its version is made and removed from the map after it, and
                            // cancelling warns the user.
                            if (tmpItems?.Any() == true)
                            {
                                model.BevoreVersionAction = id => MoveTmpSavesBackToPosition(id, tmpItems, parent.Connection);
                                model.AfterVersionAction = id => MoveTmpSavesBackToPosition(parent.Connection, tmpItems, id);
                                model.WarnIfCancel = true;
                            }

                            bool? valid = model.ValidateInitialState();
                            // Saving without a dialog also needs the model to have no metadata
                            // fields; if it has some, the dialog is shown despite the flag.
                            var withoutDialog = flags.HasFlag(UploadFlags.VersionWithoutDialog) && (model.MetaFields == null || !model.MetaFields.Any());
                            if (withoutDialog)
                            {
                                if (valid.GetValueOrDefault())
                                {
                                    model.Save();
                                }
                                else
                                {
                                    Message.ErrorBox(pwin, tr._("Die neue Version konnte nicht ohne Dialog erstellt werden"));
                                    releaseLocks();
                                    return false;
                                }
                            }
                            else if (valid.GetValueOrDefault())
                            {
                                var versionDialog = new NewVersionDialog();
                                versionDialog.DataContext = model;
                                // A dialog closed without a positive result turns valid into
                                // false; otherwise the earlier validation result is kept.
                                var before = valid;
                                var dialogResult = a.HostDialog(versionDialog);
                                valid = dialogResult.GetValueOrDefault() ? before : false;
                            }

                            // Files still in the holding map after the version step, such as ones
                            // whose versioning was cancelled, are deleted.
                            if (tmpItems?.Any() == true)
                            {
                                MoveTmpSavesBackToPosition(tmpItems, parent.Connection);
                            }

                            if (!valid.GetValueOrDefault())
                            {
                                result = false;
                            }

                            // Archiving needs successful versioning; file data is reloaded in a
                            // progress job first, so the archive dialog gets fresh data.
                            if (valid.GetValueOrDefault() && (flags & UploadFlags.Archive) != 0)
                            {
                                try
                                {
                                    ProgressWrapper.RunJob(a, tr._("Dateidaten werden geladen..."), (w) => initFunc(), ProgressWindow.Options.RequestDelayed);
                                }
                                catch (DMSSessionLostException)
                                {
                                    return false;
                                }
                                catch (Exception ex)
                                {
                                    Message.Error(a, 16, ex, null, tr._("Die Versionierung konnte nicht vorbereitet werden: {0}", ex.Unwrap().Message));
                                    releaseLocks();
                                    return false;
                                }

                                var archiveDialog = new ArchiveFile(parent.Connection, fileInfos, false);
                                if (!archiveDialog.ValidateAndShow(a).GetValueOrDefault())
                                {
                                    result = false;
                                }
                            }
                        }

                        releaseLocks();
                        return result;
                    };//Work

                    // cancel holds work's result despite its name: false means stop.
                    var cancel = false;
                    if (pwin.InvokeRequired)
                    {
                        // From another thread, work runs synchronously through Invoke when the
                        // caller needs its result (WaitForDialog, EnforceCreateVersion or DoOcr);
                        // otherwise it is queued with InvokeAsync on the parent window and counted
                        // as success at once.
                        if ((flags & (UploadFlags.WaitForDialog | UploadFlags.EnforceCreateVersion | UploadFlags.DoOcr)) != 0)
                            cancel = pwin.Invoke(() => work(pwin));
                        else
                        {
                            pwin.InvokeAsync(() => work(pwin.Parent));
                            cancel = true;
                        }
                    }
                    else
                    {
                        cancel = work(pwin);
                    }

                    // A false result ends the method here, so OCR is skipped.
                    if (!cancel)
                    {
                        return false;
                    }
                }
            }

            // OCR always uses items, not the held ids chosen for versioning above.
            if ((flags & UploadFlags.DoOcr) != 0)
            {
                var newDoc = new List<BaseItem>();
                foreach (var i in items)
                {
                    var nItem = parent.Connection.GetItem(i);
                    // Only PDFs by extension, compared case-insensitively, are sent to OcrFiles,
                    // silently; DoOcrNoVersion lets OcrFiles skip its latest-version question.
                    if (!(nItem is FileAttachmentItemBase) //Exclude Attachments from OCR
                        && Path.GetExtension(nItem.Name).Equals(".pdf", StringComparison.CurrentCultureIgnoreCase))
                        newDoc.Add(nItem);
                }

                if (newDoc.Any())
                    OcrFiles(pwin, newDoc, true, flags.HasFlag(UploadFlags.DoOcrNoVersion));
            }

            return true;
        }

        /// <summary>
        /// Orders the selection, gets a local file for each of the two items and passes both paths
        /// to OfficeHelper.CompareDocs. Any count other than two stops after sorting. Errors are
        /// shown as a message.
        /// </summary>
        public static void CompareFiles(IProgressParentWindow pwin, List<BaseItem> items)
        {
            pwin.Progress.Status(-1, tr._("Vergleiche Dateien..."));
            // Order: editable before read-only, an item before its own children, versions of one
            // file newest first, so versions 3 and 1 sort as 3, 1. Pairs that match no rule, or
            // where either item is not an IActionItem, compare equal.
            items.Sort((a, b) =>
            {
                if (!(a is IActionItem) || !(b is IActionItem))
                {
                    return 0;
                }

                if (a == b)
                {
                    return 0;
                }

                IActionItem aa = a as IActionItem;
                IActionItem bb = b as IActionItem;
                var aCanEdit = aa.CanEdit;
                var bCanEdit = bb.CanEdit;
                if (aCanEdit && !bCanEdit)
                {
                    return -1;
                }

                if (bCanEdit && !aCanEdit)
                {
                    return 1;
                }

                if (a.Parent == b)
                {
                    return 1;
                }

                if (b.Parent == a)
                {
                    return -1;
                }

                if ((b.Parent == a.Parent) && ((a is VersionItem) && (b is VersionItem)))
                {
                    VersionItem aV = a as VersionItem;
                    return (b as VersionItem).Version.CompareTo(aV.Version);
                }
                return 0;
            });
            // Comparison needs exactly two items; sorting alone has no visible effect then.
            if (items.Count != 2)
            {
                return;
            }

            try
            {
                var opened = false;
                string path;
                string filename;
                var co = items[0] as IActionItem;
                // The first item uses an existing checkout's local file, a read-only temp copy
                // when it cannot be checked out, or a new checkout.
                var checkout = CheckoutManager.FindCheckout(items[0]);
                if (checkout != null)
                {
                    path = checkout?.LocalFile;
                }
                else if (!co.CanCheckout)
                {
                    path = GetItemReadOnly(pwin, items[0], false, out opened, out filename);
                }
                else
                {
                    checkout = CheckoutManager.CreateCheckout(pwin, pwin.Progress, items[0], null, false);
                    path = checkout?.LocalFile;
                }

                if (path == null)
                {
                    return;
                }
                var paths = new List<string> { path };
                var isCheckout = false;
                // The second item is never checked out here: an existing checkout is used,
                // otherwise a read-only copy; isCheckout tells CompareDocs which one it got.
                checkout = CheckoutManager.FindCheckout(items[1]);
                if (checkout != null)
                {
                    path = checkout?.LocalFile;
                    isCheckout = true;
                }
                else
                {
                    path = GetItemReadOnly(pwin, items[1], false, out opened, out filename);
                }
                if (path == null)
                {
                    return;
                }
                paths.Add(path);

                // The paths are passed second item first, then the first item.
                OfficeHelper.CompareDocs(pwin, paths[1], paths[0], isCheckout);
                pwin.Progress.Status(100, tr._("Vorgang abgeschlossen"));
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 96, ex, null, tr._("Dateien konnten nicht verglichen werden"));
            }
        }

        /// <summary>
        /// Converts each item to PDF from its checkout or a downloaded copy, then uploads all
        /// results into the folder of the first item. The first 80 percent of progress is split
        /// evenly over the items and the rest covers the upload. Errors are shown as a message.
        /// </summary>
        public static void ConvertToPdf(IProgressParentWindow pwin, IFileSystemView view, List<BaseItem> items)
        {
            pwin.Progress.Status(-1, tr._("Konvertiere Dateien..."));

            List<UploadFile> files = new List<UploadFile>();
            try
            {
                // With 4 items each gets 20 percent, so the second item spans 20 to 40.
                double s = 80d / items.Count;
                for (var i = 0; i < items.Count; i++)
                {
                    var uRange = pwin.Progress.GetProgressRange(i * s, (i + 1) * s);

                    var actionItem = items[i] as IActionItem;
                    string sourceFile = null;
                    var dRange = pwin.Progress.GetProgressRange(0, 30);
                    var checkout = CheckoutManager.FindCheckout(items[i]);
                    if (checkout != null)
                    {
                        sourceFile = checkout.LocalFile;
                    }
                    else
                    {
                        // The download polls the progress's Cancel flag so it can stop early.
                        sourceFile = DownloadManager.Instance.DownloadFile(uRange, items[i], () => { return pwin.Progress.Cancel; }, false);
                    }

                    if (pwin.Progress.Cancel) return;

                    // An empty path stops the whole conversion; files converted so far are not
                    // uploaded.
                    if (String.IsNullOrEmpty(sourceFile))
                    {
                        string name = items[i]?.DisplayName;
                        if (String.IsNullOrEmpty(name))
                            name = tr._("<unbekannt>");

                        Message.ErrorBox(pwin, tr._("Die Datei '{0}' konnte nicht zur Nutzung geöffnet werden", name));
                        return;
                    }

                    uRange.Status(30, tr._("Konvertiere Datei '{0}'...", items[i].Name));

                    var outFilename = OfficeHelper.ConvertToPdf(pwin, sourceFile);
                    uRange.Status(100, tr._("Bearbeitung abgeschlossen"));
                    // The PDF is named after the item's file name, with the version for a
                    // VersionItem, and its extension replaced, so "letter.docx" gives
                    // "letter.pdf".
                    var entry = new UploadFile
                    {
                        FullPath = outFilename,
                        FileName = Path.GetFileNameWithoutExtension((actionItem is VersionItem) ? ((VersionItem)actionItem).FileNameWithVersion : actionItem.FileName) + ".pdf",
                    };
                    files.Add(entry);
                }
                var myRange = pwin.Progress.GetProgressRange(80, 100);
                if (pwin.Progress.Cancel) return;
                pwin.Progress.Status(80, tr._("Übertrage konvertierte Dateien..."));

                // When the first item's parent is a file, as for a version, that file's parent
                // folder receives the PDFs.
                var item = items[0].Parent;
                if (item is FileItem)
                {
                    item = item.Parent;
                }
                // The upload gets its own progress wrapper over the 80 to 100 range, and new ids
                // go into the view's AutoselectNodes.
                UploadFiles(new ProgressParentWindow(myRange, pwin.Parent), item, files.ToArray(), UploadFlags.None, view.AutoselectNodes);
                pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 96, ex, null, tr._("Dateien konnten nicht konvertiert werden: {0}", ex.Unwrap().Message));
            }
        }

        /// <summary>
        /// Writes data to a new read-only temp file named after name, for viewing only. For .doc,
        /// .docx, .docm and .pdf files the user is asked first unless dontAskDummy is set. Returns
        /// null for empty data, a declined question or a write error.
        /// </summary>
        private static string GetItemReadOnly(IProgressParentWindow progress, byte[] data, string name, bool dontAskDummy, out bool opened, out string filename)
        {
            opened = false;
            filename = null;
            if (data == null || !data.Any())
                return null;

            filename = name;

            var extension = Path.GetExtension(filename);

            string path = null;
            if (extension.Equals(".doc", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".docx", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".docm", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!dontAskDummy)
                {
                    if (Message.Question(progress, tr._("Soll die Datei '{0}' wirklich zur Ansicht geöffnet werden?\r\n\r\nHinweis: Änderungen an der Datei können nicht ins DMS zurückgespeichert werden", filename)) == MessageBoxResult.No)
                        return null;
                    // opened records that the user confirmed viewing; OpenFiles then no longer
                    // falls back to the Open With dialog.
                    opened = true;
                }
            }

            var newTemp = String.Empty;
            var templeOrig = Path.GetFileNameWithoutExtension(filename);
            var versionSegment = String.Empty;
            // A random four-digit hex suffix is added, retrying until the name is unused, so
            // "a.pdf" may become "a_1F3C.pdf".
            do
            {
                newTemp = templeOrig + versionSegment + "_" + string.Format("{0:X4}", new Random().Next(0, UInt16.MaxValue)) + extension;
            } while (File.Exists(Path.GetTempPath() + newTemp));
            path = Path.GetTempPath() + newTemp;
            try
            {
                File.WriteAllBytes(path, data);
            }
            catch (DMSSessionLostException)
            {
                progress.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                return null;
            }
            catch (IOException err)
            {
                Logging.WriteException(err);
                Message.ErrorBox(progress, tr._("Datei '{0}' wurde geöffnet, aber es konnte keine Sperrung eingerichtet werden", filename, err.Unwrap().Message));
                return null;
            }
            catch (Exception ex)
            {
                Message.Error(progress, 17, ex, null, tr._("Datei '{0}' konnte nicht zur Nutzung geöffnet werden: {1}", filename, ex.Unwrap().Message));
                return null;
            }
            // The path is added to Program.TempFiles unless it is already listed.
            if (!Program.TempFiles.Contains(path))
            {
                Program.TempFiles.Add(path);
            }
            try
            {
                // Marking the file read-only is best effort; a failure leaves a writable copy and
                // is ignored.
                var attributes = System.IO.File.GetAttributes(path);
                attributes = attributes | FileAttributes.ReadOnly;

                System.IO.File.SetAttributes(path, attributes);
            }
            catch (Exception)
            {
                // Ignore this exception
            }

            return path;
        }

        /// <summary>
        /// Produces a local path for viewing item: a checkout group's own local file, an extracted
        /// folder when the file has dependencies, or a new read-only temp copy. Returns null when
        /// the item cannot be opened, the user declines, or extraction fails.
        /// </summary>
        private static string GetItemReadOnly(IProgressParentWindow progress, BaseItem item, bool dontAskDummy, out bool opened, out string filename)
        {
            opened = false;
            filename = null;
            var actionItem = item as IActionItem;
            if ((actionItem == null) || !actionItem.CanOpen)
            {
                return null;
            }
            filename = actionItem.FileName;

            var extension = Path.GetExtension(filename);

            string path = null;
            if (extension.Equals(".doc", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".docx", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".docm", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!dontAskDummy)
                {
                    if (Message.Question(progress, tr._("Soll die Datei '{0}' wirklich zur Ansicht geöffnet werden?\r\n\r\nHinweis: Änderungen an der Datei können nicht ins DMS zurückgespeichert werden", filename)) == MessageBoxResult.No)
                        return null;
                    opened = true;
                }
            }

            // A checkout group item that already has a local file is used as it is, without a
            // copy.
            if ((item is CheckoutGroupVersionItem) && !string.IsNullOrEmpty(((CheckoutGroupVersionItem)item).LocalFile))
            {
                path = ((CheckoutGroupVersionItem)item).LocalFile;
            }
            else if (actionItem.HasFileDeps(false))
            {
                // A file with dependencies is refused while any checkout on any connection holds
                // this file id.
                if (CheckoutManager.Connections.Values.SelectMany(x => x.Checkouts).Any(a => a.Value.Id == actionItem.FileId))
                {
                    Message.ErrorBox(progress, tr._("Die Datei '{0}' ist als Versions-Datei zusammengesetzt und enthält gerade gesperrte (ausgecheckte) Abhängigkeiten. Dadurch kann diese Datei nicht reanimiert werden.\n\nBitte checken sie die Abhängigkeiten ein, und fügen sie die Datei abhängigkeitsfrei zu den Versionen hinzu, um danach fortfahren zu können.", filename));
                    return null;
                }
                // Dependencies are extracted into a folder under the checkout path named after the
                // file with dots replaced, so "plan.doc" becomes "plan_doc"; the main file inside
                // it is then returned.
                path = UtilityFunctions.PathFileCombine(CheckoutManager.CheckoutPath, actionItem.FileName.Replace('.', '_'));
                try
                {
                    if (!actionItem.GetDeps(false).ExtractTo(progress, progress.Progress, path, true, true))
                        return null;
                }
                catch (Exception ex)
                {
                    Message.Error(progress, 90, ex, null, tr._("Die Datei '{0}' konnte nicht geöffnet werden: {1}", actionItem.FileName, ex.Unwrap().Message));
                    return null;
                }
                // The extraction folder is registered in Program.TempPaths before the path is
                // narrowed to the main file.
                Program.TempPaths.Add(path);
                path = UtilityFunctions.PathFileCombine(path, actionItem.FileName);
            }
            else
            {
                var newTemp = String.Empty;
                var templeOrig = Path.GetFileNameWithoutExtension(filename);
                var versionSegment = String.Empty;
                // Versions get their displayed version in the temp name with dots turned into
                // underscores, so a version shown as 2.1 adds "_2_1".
                if (actionItem.IsVersion)
                {
                    versionSegment = "_" + actionItem.Version.ToString(1, item.Connection.Configuration.DisplayedVersionFields).Replace(".", "_");
                }
                do
                {
                    newTemp = templeOrig + versionSegment + "_" + string.Format("{0:X4}", new Random().Next(0, UInt16.MaxValue)) + extension;
                } while (File.Exists(Path.GetTempPath() + newTemp));
                path = Path.GetTempPath() + newTemp;
                try
                {
                    using (var f = new FileStream(path, FileMode.Create))
                    {

                        item.Connection.ExtractToStream(progress.Progress, item, f, false);
                    }
                }
                catch (DMSSessionLostException)
                {
                    progress.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                    return null;
                }
                catch (IOException err)
                {
                    Logging.WriteException(err);
                    Message.ErrorBox(progress, tr._("Datei '{0}' wurde geöffnet, aber es konnte keine Sperrung eingerichtet werden", filename, err.Unwrap().Message));
                    return null;
                }
                catch (Exception ex)
                {
                    Message.Error(progress, 17, ex, null, tr._("Datei '{0}' konnte nicht zur Nutzung geöffnet werden: {1}", filename, ex.Unwrap().Message));
                    return null;
                }
                if (!Program.TempFiles.Contains(path))
                {
                    Program.TempFiles.Add(path);
                }
                try
                {
                    var attributes = System.IO.File.GetAttributes(path);
                    attributes = attributes | FileAttributes.ReadOnly;

                    System.IO.File.SetAttributes(path, attributes);
                }
                catch (Exception)
                {
                    // Ignore this exception
                }
            }
            return path;
        }

        /// <summary>
        /// Writes data to a temp file and opens it with the shell; with OpenAs set, the viewing
        /// question is also skipped.
        /// </summary>
        public static bool OpenFilesBinary(IProgressParentWindow pwin, byte[] data, string name, bool OpenAs)
        {
            bool opened;
            string filename;
            var res = GetItemReadOnly(pwin, data, name, OpenAs,  out opened, out filename);
            if (res == null)
                return false;
            return OpenFiles(pwin, OpenAs, res, opened, filename);
        }

        /// <summary>
        /// Starts the shell on path. Without OpenAs the first of the verbs openas, open and edit
        /// offered for the file is used; a file that offers print gets no verb, so its default
        /// action runs. The Open With dialog of shell32 is started instead when OpenAs is set, or
        /// when no verb was found and the file was neither confirmed for viewing nor printable.
        /// </summary>
        private static bool OpenFiles(IProgressParentWindow pwin, bool OpenAs, string path, bool opened, string filename)
        {
            ProcessStartInfo info = null;
            bool isArcive = false;

            if (!OpenAs)
            {
                info = new ProcessStartInfo(path) { UseShellExecute = true };
                var verbs = ShellExecuteVerbs.GetVerbsForFile(path);
                if (verbs.Contains("openas"))
                {
                    info.Verb = "openas";
                }
                else if (verbs.Contains("open"))
                {
                    info.Verb = "open";
                }
                else if (verbs.Contains("edit"))
                {
                    info.Verb = "edit";
                }
                else
                {
                    info.Verb = null;
                }
                // A print verb overrides the choice above and clears the verb.
                if (verbs.Contains(@"print"))
                {
                    isArcive = true;
                    info.Verb = null;
                }
            }

            // With OpenAs, info is still null here, so this branch is taken.
            if (info == null || (string.IsNullOrEmpty(info.Verb) && !opened && !isArcive))
            {
                var system32 = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.System), @"rundll32.exe");
                var openAsArgs = @"shell32.dll,OpenAs_RunDLL """ + path + @"""";
                info = new ProcessStartInfo(system32, openAsArgs);
            }

            Process process = new Process();
            pwin.Progress.Status(-1, tr._("Bearbeitung läuft..."));
            try
            {
                process.StartInfo = info;
                process.Start();
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 18, ex, null, tr._("Datei '{0}' konnte nicht geöffnet werden: {1}", filename, ex.Unwrap().Message));
                return false;
            }
            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
            return true;
        }

        /// <summary>
        /// Opens one item through a temp or checkout path; returns false when any step refuses or
        /// fails.
        /// </summary>
        public static bool OpenFile(IProgressParentWindow pwin, BaseItem item, bool openAs)
        {
            bool opened;
            string filename;
            var res = GetItemReadOnly(pwin, item, openAs,  out opened, out filename);
            if (res == null)
                return false;
            return OpenFiles(pwin, openAs, res, opened, filename);
        }

        /// <summary>
        /// Stops at the first item that fails to open; later items are not opened.
        /// </summary>
        public static void OpenFiles(IProgressParentWindow pwin, List<BaseItem> items, bool OpenAs)
        {
            foreach (var item in items)
            {
                if (!OpenFile(pwin, item, OpenAs))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Loads full info for all items at once, then prints each; the first failure returns
        /// false, and an empty list also returns false.
        /// </summary>
        public static bool PrintFiles(IProgressParentWindow pwin, List<BaseItem> items)
        {
            if (items.Count > 0)
                FileViewModel.UpdateToFullInfo(items[0].Connection, items);
            foreach (var item in items)
            {                
                if (!PrintFile(pwin, item))
                    return false;
            }
            return items.Count > 0;
        }

        /// <summary>
        /// Extracts item to a new temp file and starts the shell's print verb on it. A file without
        /// a print verb is refused before anything is written.
        /// </summary>
        private static bool PrintFile(IProgressParentWindow pwin, BaseItem item)
        {
            var actionItem = item as IActionItem;
            if ((actionItem == null) || !actionItem.CanOpen)
            {
                return false;
            }
            else
            {
                var ext = string.Empty;
                var fname = string.Empty;
                var tempFilePath = string.Empty;
                var origFilename = actionItem.FileName;

                var versionSegment = String.Empty;
                if (actionItem.IsVersion)
                {
                    versionSegment = "_" + actionItem.Version.ToString(1, item.Connection.Configuration.DisplayedVersionFields).Replace(".", "_");
                }

                try
                {
                    ext = Path.GetExtension(origFilename);
                    fname = Path.GetFileNameWithoutExtension(origFilename);
                }
                catch (Exception)
                {
                    // If the name cannot be parsed, a placeholder name with no extension is used
                    // for the temp file.
                    fname = "<undefiniert>";
                }

                do
                {
                    tempFilePath = fname + versionSegment + "_" + string.Format("{0:X4}", new Random().Next(0, UInt16.MaxValue)) + ext;
                } while (File.Exists(Path.GetTempPath() + tempFilePath));
                var path = Path.GetTempPath() + tempFilePath;

                ProcessStartInfo info = null;

                info = new ProcessStartInfo(path) { UseShellExecute = true };
                // The verbs are queried for the temp path before the file is written.
                if (!ShellExecuteVerbs.GetVerbsForFile(path).Contains("print"))
                {
                    Message.ErrorBox(pwin, tr._("Die Datei '{0}' kann auf diesem System nicht gedruckt werden", origFilename));
                    return false;
                }
                else
                {
                    info.Verb = "print";
                }              

                try
                {
                    using (Stream f = new FileStream(path, FileMode.Create))
                    {
                        item.Connection.ExtractToStream(pwin.Progress, item, f, false);
                    }
                }
                catch (DMSSessionLostException)
                {
                    pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                    return false;
                }
                catch (IOException err)
                {
                    Logging.WriteException(err);
                    Message.ErrorBox(pwin, tr._("Datei '{0}' wurde gedruckt aber es konnte keine Sperrung eingerichtet werden", origFilename, err.Unwrap().Message));
                    return false;
                }
                catch (Exception ex)
                {
                    Message.Error(pwin, 19, ex, null, tr._("Datei '{0}' konnte nicht gedruckt werden: {1}", origFilename, ex.Unwrap().Message));
                    return false;
                }

                // The printed copy stays on disk and is added to Program.TempFiles unless already
                // listed.
                if (!Program.TempFiles.Contains(path))
                    Program.TempFiles.Add(path);

                Process process = new Process();
                pwin.Progress.Status(-1, tr._("Bearbeitung läuft..."));
                try
                {
                    process.StartInfo = info;
                    process.Start();
                }
                catch (Exception ex)
                {
                    Message.Error(pwin, 20, ex, null, tr._("Die Datei '{0}' konnte nicht gedruckt werden: {1}", origFilename, ex.Unwrap().Message));
                    return false;
                }
                pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                return true;
            }
        }

        /// <summary>
        /// Writes item's content into the caller's stream; errors are shown as a message, not
        /// thrown.
        /// </summary>
        public static void ExtractToStream(IProgressParentWindow pwin, BaseItem item, Stream stream)
        {
            try
            {
                item.Connection.ExtractToStream(pwin.Progress, item, stream, false);
                pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 94, ex, null, tr._("Die Datei '{0}' konnte nicht extrahiert werden: {1}", item.Name, ex.Unwrap().Message));
            }
        }

        /// <summary>
        /// Extracts item to a temp file for a mail attachment and returns its path. Unlike the open
        /// and print paths, a lost session is rethrown to the caller, and the file is neither
        /// marked read-only nor listed in Program.TempFiles.
        /// </summary>
        private static string GetItemForMail(IParentWindow pwin, IProgressStatus progress, BaseItem item)
        {
            var actionItem = item as IActionItem;
            if ((actionItem == null) || !actionItem.CanOpen)
            {
                return null;
            }

            var ext = string.Empty;
            var fname = string.Empty;
            var tempFilePath = string.Empty;
            var origFilename = actionItem.FileName;

            var versionSegment = String.Empty;
            if (actionItem.IsVersion)
            {
                versionSegment = "_" + actionItem.Version.ToString(1, item.Connection.Configuration.DisplayedVersionFields).Replace(".", "_");
            }

            try
            {
                ext = Path.GetExtension(origFilename);
                fname = Path.GetFileNameWithoutExtension(origFilename);
            }
            catch (Exception)
            {
                fname = "<undefiniert>";
            }

            do
            {
                tempFilePath = fname + versionSegment + "_" + string.Format("{0:X4}", new Random().Next(0, UInt16.MaxValue)) + ext;
            } while (File.Exists(Path.GetTempPath() + tempFilePath));
            var path = Path.GetTempPath() + tempFilePath;

            try
            {
                using (Stream f = new FileStream(path, FileMode.Create))
                {
                    item.Connection.ExtractToStream(progress, item, f, false);
                }
            }
            catch (DMSSessionLostException)
            {
                // Rethrown so MailTo can end the whole mail at once.
                throw;
            }
            catch (IOException err)
            {
                Logging.WriteException(err);
                Message.ErrorBox(pwin, tr._("Datei '{0}' wurde geöffnet, aber es konnte keine Sperrung eingerichtet werden", origFilename, err.Unwrap().Message));
                return null;
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 21, ex, null, tr._("Die Datei '{0}' konnte nicht extrahiert werden: {1}", origFilename, ex.Unwrap().Message));
                return null;
            }
            return path;
        }

        /// <summary>
        /// Attaches all items to one new mail. If any item cannot be opened, the method returns
        /// before any work. A failed extraction skips the mail. Temp files are deleted afterwards,
        /// or added to Program.TempFiles when deleting fails.
        /// </summary>
        public static void MailTo(IProgressParentWindow pwin, List<BaseItem> items)
        {
            // This check returns silently, without status or message, on the first item that
            // cannot be opened.
            foreach (var item in items)
            {
                var actionItem = item as IActionItem;
                if ((actionItem == null) || !actionItem.CanOpen)
                {
                    return;
                }
            }

            double max = items.Count;
            double state = 0d;
            var error = false;

            // cache pairs each temp path with its item, so the attachment name can be rebuilt from
            // the item.
            var cache = new List<KeyValuePair<string, BaseItem>>();

            foreach (var item in items)
            {
                using (var range = pwin.Progress.GetProgressRange(state * 100 / max, (state + 1) * 100 / max))
                {
                    try
                    {
                        string path = GetItemForMail(pwin, range, item);
                        if (String.IsNullOrEmpty(path))
                        {
                            error = true;
                            break;
                        }
                        cache.Add(new KeyValuePair<string, BaseItem>(path, item));
                    }
                    catch (DMSSessionLostException)
                    {
                        range.Status(100, tr._("Bearbeitung abgeschlossen"));
                        return;
                    }
                    catch (Exception e)
                    {
                        Logging.WriteError("Konvertierung zwecks Mailversand fehlgeschlagen", e);
                        error = true;
                        break;
                    }
                }
                state++;
            }
            // The mail is sent only when every item was extracted.
            if (!error)
            {
                var mail = new Mail.MailTo();
                foreach (var path in cache)
                {
                    var ext = string.Empty;
                    var fname = string.Empty;
                    var actionItem = path.Value as IActionItem;
                    var origFilename = actionItem.FileName;

                    var versionSegment = String.Empty;
                    if (actionItem.IsVersion)
                    {
                        versionSegment = "_" + actionItem.Version.ToString(1, path.Value.Connection.Configuration.DisplayedVersionFields).Replace(".", "_");
                    }

                    try
                    {
                        ext = Path.GetExtension(origFilename);
                        fname = Path.GetFileNameWithoutExtension(origFilename);
                    }
                    catch (Exception)
                    {
                        fname = "<undefiniert>";
                    }

                    // The attachment gets the item's name with the version inserted before the
                    // extension, so "a.pdf" at a version shown as 2.1 is attached as "a_2_1.pdf".
                    mail.AddAttachment(path.Key, fname + versionSegment + ext);
                }

                pwin.Progress.Status(-1, tr._("Initialisiere Mailversand"), true);
                // The mail is sent on the UI thread with an empty subject and a line break as
                // body.
                Action a = () => SendMail(pwin, mail, string.Empty, Constants.CrLf, 22);
                if (pwin.InvokeRequired) pwin.Invoke(a);
                else a();
            }
            // Temp files are cleaned up whether or not the mail was sent.
            foreach (var path in cache)
            {
                try
                {
                    File.Delete(path.Key);
                }
                catch
                {
                    if (!Program.TempFiles.Contains(path.Key))
                        Program.TempFiles.Add(path.Key);
                }
            }
            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }
        /// <summary>
        /// Opens a mail whose body is links; an empty or null string does nothing.
        /// </summary>
        public static void MailLinks(IProgressParentWindow pwin, string links)
        {
            if (String.IsNullOrEmpty(links))
                return;

            var mail = new Mail.MailTo();
            pwin.Progress.Status(-1, tr._("Initialisiere Mailversand"), true);
            Action a = () => SendMail(pwin, mail, string.Empty, links, 23);
            if (pwin.InvokeRequired)
                pwin.Invoke(a);
            else
                a();
            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Builds an invitation from a resource template filled with the user's display name, name
        /// and the connection, writes it as a UTF-8 HTML temp file, attaches it and sends it. The
        /// stored mail address attribute, when present, becomes the recipient. A null user does
        /// nothing.
        /// </summary>
        public static void InviteUser(IProgressParentWindow pwin, SystemConnection conn, UserManagementUser user)
        {
            if (user == null)
                return;

            var mail = new Mail.MailTo();
            String temp;
            if (user.EntityAttributes.TryGetValue(Constants.UM_Invite_MailaddressKey, out temp))
            {
                mail.AddRecipient(temp, MailRecipientType.To);
            }

            var vars = new EvaluationVars();
            // The display name falls back to the login name when it is empty.
            vars[Constants.UM_Export_DisplayName] = string.IsNullOrEmpty(user.DisplayName) ? user.Name : user.DisplayName;
            vars[Constants.UM_Export_Name] = user.Name;
            vars[Constants.UM_Export_DMSLink] = conn;
            var content = ExpressionProcessing.Process(Helper.GetContentOfResourceFile(Constants.UMInviteContent, true), vars);
            var newTemp = string.Empty;
            // The temp name gets a random number formatted by TempFileNumberPattern, retried until
            // unused.
            do
            {
                newTemp = Constants.TempInviteFilename + string.Format(Constants.TempFileNumberPattern, new Random().Next(0, UInt16.MaxValue)) + ".html";
            } while (File.Exists(Path.GetTempPath() + newTemp));
            var path = Path.GetTempPath() + newTemp;
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.Write(content);
                }
            }
            mail.AddAttachment(path, null);
            pwin.Progress.Status(-1, tr._("Initialisiere Mailversand"), true);
            Action a = () => SendMail(pwin, mail, tr._("Zum Internet Desktop einladen / Invitation to the Desktop-IP"), null, 23);
            if (pwin.InvokeRequired)
                pwin.Invoke(a);
            else
                a();
            // The temp file is deleted once SendMail has returned.
            File.Delete(path);
            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Sends mail and turns failures into messages. MAPIException gets a message with
        /// errorCode. For COM errors the innermost exception is used. Errors whose formatted
        /// HResult equals the value listed in errorString are logged but not shown.
        /// </summary>
        private static void SendMail(IProgressParentWindow pwin, Mail.MailTo mail, string sub, string body, int errorCode)
        {
            try
            {
                mail.SendMail(sub, body, true);
            }
            catch (MAPIException err)
            {
                Logging.WriteException(err);
                Message.Error(pwin, errorCode, err, null, tr._("Versenden der Nachricht nicht erfolgreich: {0}", err.Unwrap().Message));
            }
            catch (Exception err)
            {
                var ex = err;
                if (err.Is<System.Runtime.InteropServices.COMException>())
                {
                    while (ex?.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                }

                Logging.WriteException(ex);
                string[] errorString = { "0x800004005" };
                var exstring = ex.HResult.ToString("0x800");
                // All other errors show the exception text, or a generic text when it is empty.
                if (!errorString.Contains(exstring))
                {
                    string msg = string.Empty;
                    if (string.IsNullOrWhiteSpace(ex?.Message))
                        msg = tr._("Unbekannter Fehler");
                    else
                        msg = tr._("Outlook meldete folgenden Fehler:\r\n\r\n{0}", ex.Message);
                    Message.ErrorBox(pwin, msg);
                }
            }
        }

        /// <summary>
        /// Recomputes default metadata for each file from parent's folder settings and the
        /// extension's metadata and writes only files whose fields changed. Does nothing when any
        /// item is not a FileItem or the folder info is missing.
        /// </summary>
        public static void UpdateMetadata(IProgressStatus progress, List<BaseItem> items, BaseItem parent, IFSExtension fsExtension = null)
        {
            if (items.Any(x => !(x is FileItem)))
                return;
            var info = Helper.GetFolderInfo(parent);
            if (info == null)
                return;

            progress.Status(-1, string.Empty);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i] as FileItem;
                progress.Status(i * 100d / items.Count, item.Name);
                // fsExtension may add values keyed by the item's parent id; a null result leaves
                // the file untouched.
                var newMetaValues = (DMSConnection.GetDefaultMetadata(info, item.Name, fsExtension?.GetMetadata(item.Parent?.Id)))?.ToDictionary(c => c.FieldId, c => c.Data);

                if (newMetaValues != null)
                {
                    if (item.DataInfo == null)
                        item.UpdateInfo(false);

                    var done = false;
                    // Existing fields get new values where they differ; matched ids are removed,
                    // so the rest are fields the file lacks: defaults {A, B} on a file with {A}
                    // leave B to append.
                    foreach (var field in item.DataInfo.FieldData)
                    {
                        if (newMetaValues.ContainsKey(field.FieldId))
                        {
                            if (field.Data != newMetaValues[field.FieldId])
                            {
                                field.Data = newMetaValues[field.FieldId];
                                done = true;
                            }
                            newMetaValues.Remove(field.FieldId);
                        }
                    }
                    if (newMetaValues.Count > 0)
                    {
                        var extend = new List<FieldData>(item.DataInfo.FieldData);
                        foreach (var fd in newMetaValues)
                        {
                            // Appended fields have no version and no flags.
                            extend.Add(new FieldData() { Data = fd.Value, FieldId = fd.Key, FileId = item.Id, Version = null, Flags = FieldDataFlags.None });
                            done = true;
                        }
                        item.DataInfo.FieldData = extend.ToArray();
                    }

                    // The file is written under its lock only when a value changed or a field was
                    // added.
                    if (done)
                    {
                        using (item.Connection.AcquireLock(item.Id, false))
                        {
                            item.Connection.ModifyFile(item.DataInfo);
                        }
                    }
                }
            }

            progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Adds every file among items to the exporter's list, loading its data info first if
        /// needed. The first failure throws an exception naming the file; items that are not files
        /// are skipped.
        /// </summary>
        public static void DoDatevExport(IProgressParentWindow pw, List<BaseItem> items, DatevExporter exporter)
        {
            foreach (var item in items)
            {
                var file = item as FileItem;
                var ret = true;
                var err = string.Empty;
                if (file != null)
                {
                    try
                    {
                        if (file.DataInfo == null)
                            file.UpdateInfo(false);

                        // Field values are keyed by FieldId for the exporter.
                        var met = file.DataInfo.FieldData.ToDictionary(a => a.FieldId, b => b.Data);
                        ret = exporter.AddLedger(file, met, out err);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        throw new Exception(tr._("Die Datei '{0}' konnte nicht zur Liste hinzugefügt werden: {1}", file.Name, ex.Message));
                    }

                    if (!ret)
                    {
                        throw new Exception(tr._("Die Datei '{0}' konnte nicht zur Liste hinzugefügt werden: {1}", file.Name, err));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the folder configuration job with the given flags and returns true unless it was
        /// cancelled.
        /// </summary>
        public static bool ChangeFolderConfig(IProgressParentWindow pwin, FolderInfo[] folderInfos, ChangeFolderConfigFlag flag, SystemConnection connection)
        {
            var job = new ChangeFolderConfigBgProgress(pwin, folderInfos, flag, connection);
            job.Run();
            return !job.Canceled;
        }
        /// <summary>
        /// Runs the folder metadata job and returns true unless it was cancelled.
        /// </summary>
        public static bool ChangeFolderMetadata(IProgressParentWindow pwin, FolderInfo[] folderInfos, SystemConnection connection)
        {
            var job = new ChangeFolderMetadataBgProgress(pwin, folderInfos, connection);
            job.Run();
            return !job.Canceled;
        }

        /// <summary>
        /// Copies items into newParent with one CopyBgDBProgress job, appends new ids to newItems
        /// and refreshes the target and the first item's parent. An empty list returns at once.
        /// </summary>
        public static void CopyItems(IProgressParentWindow pwin, BaseItem newParent, List<BaseItem> copyItems, IList<string> newItems, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            if (copyItems.Count == 0)
            {
                return;
            }

            pwin.Progress.Status(-1, tr._("Bearbeitung läuft..."));

            var copyList = new List<string>();
            foreach (var childId in copyItems)
                copyList.Add(childId.Id);

            var dontCreateVersion = false;
            // The target's CreateVersionCreate setting is passed to the job as dontCreateVersion.
            if (newParent is IActionItem actionItemParent && actionItemParent.CreateVersionCreate)
                dontCreateVersion = true;

            using (newParent.Connection.RequestDelayedUpdates())
            {
                // All items are copied through the connection of the first one.
                var job = new CopyBgDBProgress(pwin, newParent, copyItems[0].Connection, copyItems, opt, dontCreateVersion);
                if (job.Run())
                {
                    foreach (var item in job.NewItems)
                    {
                        newItems.Add(item);
                    }
                }

                // The source is refreshed only when the first item has a parent; all items are
                // assumed to share it.
                var oldParent = copyItems[0].Parent;
                newParent.Connection.UpdateCache(newParent.Id);
                newParent.Connection.UpdateItems(new[] { newParent.Id });
                if (oldParent != null)
                {
                    newParent.Connection.UpdateCache(oldParent.Id);
                    newParent.Connection.UpdateItems(new[] { oldParent.Id });
                }
            }

            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }

        /// <summary>
        /// Imports data into parent with password through an ImportBgProgress job. A false job
        /// result is reported as a cancel by the user. The parent is refreshed either way; returns
        /// true only on success.
        /// </summary>
        public static bool ImportDMSX(IProgressParentWindow pwin, BaseItem parent, Stream data, String password)
        {
            bool result = false;
            pwin.Progress.Status(-1, tr._("Bereite Datenbankoperationen vor..."));

            var job = new ImportBgProgress(pwin, parent, data, password);
            if (job.Run())
            {
                pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                result = true;
            }
            else
            {
                pwin.Progress.Status(100, tr._("Abbruch auf Benutzeranfrage"));
            }

            parent.Connection.UpdateCache(parent.Id);
            parent.Connection.UpdateItems(new[] { parent.Id });
            return result;
        }

        /// <summary>
        /// Runs OCR on the given files. Files not on their latest version lead to one question: OCR
        /// that version as it is, skip it, or cancel; with Skip they get a new version first and
        /// are OCRed if that succeeds. Errors per file can be skipped or hidden, and a closing
        /// notice follows unless silent or turned off before.
        /// </summary>
        public static void OcrFiles(IProgressParentWindow pwin, List<BaseItem> items, bool silent = false, bool noVersion = false)
        {
            var docItems = new List<FileItem>();
            var versionedItem = new List<FileItem>();
            var error = false;
            var count = 0;

            for (var i = 0; i < items.Count; i++)
            {
                // Items that are not files, directly or through a proxy, are passed over.
                var item = ProxyItem.As<FileItem>(items[i]);
                if (item != null)
                {
                    if (!item.HasInfo)
                    {
                        item.UpdateInfo(false);
                    }

                    // noVersion puts every file on the direct list, so no version question is
                    // asked.
                    if (item.OnLastVersion | noVersion)
                    {
                        versionedItem.Add(item);
                    }
                    else
                    {
                        docItems.Add(item);
                    }
                }
            }

            // The question is asked once for all files not on their latest version; its buttons
            // differ only between one file and several.
            if (docItems.Count > 0)
            {
                SimpleTaskResult r = SimpleTaskResult.Cancel;
                Action askVersion = delegate
                {
                    var model = new SimpleTaskDialogModel(tr._("Letzte_Version_nicht_Aktuell"))
                    {
                        CheckBoxVisible = false,
                    };
                    model.AddControl(new SimpleTaskLabel()
                    {
                        Text = tr._("Dokumentenversion_nicht_Top_Version_neue_Version"),
                        Description = tr._("Ocr_einfügen_oder_Bearbeitung_überspringen")
                    });
                    if (docItems.Count() == 1)
                    {
                        var item = docItems.First();
                        model.AddControl(new SimpleTaskInfoButton()
                        {
                            Text = tr._("Diese_Version_überspringen"),
                            Description = tr._("Diese_Version_wird_übersprungen"),
                            Infos = Helper.GenButtonInfos(item),
                            Result = SimpleTaskResult.Skip
                        });
                        model.AddControl(new SimpleTaskInfoButton()
                        {
                            Text = tr._("Ocr_in_diese_Version"),
                            Description = tr._("Ocr_wird_in_diese_Version_eingefügt"),
                            Infos = Helper.GenButtonInfos(item),
                            Result = SimpleTaskResult.Ok
                        });
                    }
                    else
                    {
                        model.AddControl(new SimpleTaskButton()
                        {
                            Text = tr._("Diese_Version_überspringen"),
                            Description = tr._("Diese_Versionen_werden_übersprungen"),
                            Result = SimpleTaskResult.Skip
                        });
                        model.AddControl(new SimpleTaskButton()
                        {
                            Text = tr._("Ocr_in_diese_Version"),
                            Description = tr._("Ocr_wird_in_diese_Version_eingefügt"),
                            Result = SimpleTaskResult.Ok
                        });
                    }
                    SimpleTaskDialog dlg = new SimpleTaskDialog
                    {
                        DataContext = model
                    };
                    pwin.HostDialog(dlg);
                    r = model.Result;
                };
                if (pwin.InvokeRequired)
                    pwin.Invoke(askVersion);
                else
                    askVersion();

                if (r == SimpleTaskResult.Cancel)
                {
                    return;
                }
                else if (r == SimpleTaskResult.Ok)
                {
                    // Ok OCRs the current versions as they are, without a new version.
                    versionedItem.AddRange(docItems);
                    docItems.Clear();
                }
            }

            if (docItems.Count > 0)
            {
                var docidx = docItems.Select(c => c.Id).ToArray();
                // Versioning waits for its dialog, so OCR starts only after it; a false result
                // ends OcrFiles.
                var saveFlags = UploadFlags.CreateVersion | UploadFlags.WaitForDialog;
                var dontVersion = DoVersionArchiveOCR(pwin, docItems.First().Parent, docidx, saveFlags);
                if (dontVersion)
                {
                    versionedItem.AddRange(docItems);
                    docItems.Clear();
                }
                else
                    return;
            }

            for (var i = 0; i < versionedItem.Count; ++i)
            {
                string errorText = null;

                // Progress counts the current file as done, so file 1 of 4 shows 25 percent before
                // its OCR starts.
                pwin.Progress.Status((i + 1) * 100d / versionedItem.Count, tr._("{0} wird einer OCR-Analyse unterzogen...", versionedItem[i].Name));
                try
                {
                    versionedItem[i].Connection.OcrFile(versionedItem[i]);
                    count++;
                }
                catch (DMSSessionLostException)
                {
                    pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
                    return;
                }
                catch (DMSException ex) when (ex.Type == RequestResultType.Image2PdfException)
                {
                    // Errors of the PDF conversion type get a text by code: negative codes point
                    // to an unreadable or protected file, others to a file already OCRed.
                    Logging.WriteException(ex);
                    // Handle all OCR-Exceptions with care
                    if (ex.Code < 0)
                    {
                        errorText = tr._("OCR war nicht erfolgreich. Vermutlich ist die Datei ist nicht lesbar, geschützt (verschlüsselt) oder enthält keine sichtbaren Zeichen: Angehalten.");
                    }
                    else
                    {
                        errorText = tr._("OCR war nicht erfolgreich. Vermutlich ist die Datei schon OCR gescannt. Angehalten.");
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    errorText = tr._("OCR-Analyse war nicht erfolgreich: {0}", ex.Message);
                }

                // A dialog is shown only while the user has not hidden further errors and the run
                // is not silent; its checkbox is offered only while files remain.
                if (!String.IsNullOrEmpty(errorText) && !(error | silent))
                {
                    var res = SimpleTaskResult.Cancel;
                    Action askError = delegate
                    {
                        var model = new SimpleTaskDialogModel(tr._("Aktuelle_Datei_OCR_defekt"));
                        model.AddControl(new SimpleTaskLabel() { Text = tr._("OCR_Folgender Fehler ist aufgetreten:"), Description = errorText });
                        model.AddControl(new SimpleTaskInfoButton()
                        {
                            Text = tr._("Weitere Dokumente verarbeiten"),
                            Description = tr._("Diese Datei überspringen und mit Den restlichen Dateien fortfahren."),
                            Infos = Helper.GenButtonInfos(versionedItem[i]),
                            Result = SimpleTaskResult.Ignore,
                        });
                        if (i + 1 < versionedItem.Count)
                        {
                            model.CheckBoxText = tr._("Weitere Fehler nicht mehr anzeigen");
                            model.CheckBoxVisible = true;
                        }
                        else
                        {
                            model.CheckBoxVisible = false;
                        }
                        SimpleTaskDialog dlg = new SimpleTaskDialog
                        {
                            DataContext = model
                        };
                        pwin.HostDialog(dlg);
                        res = model.Result;
                        error = model.CheckBoxChecked;
                    };
                    if (pwin.InvokeRequired)
                        pwin.Invoke(askError);
                    else
                        askError();

                    // Cancel stops the run; Ignore goes on with the next file.
                    if (res == SimpleTaskResult.Cancel)
                    {
                        return;
                    }
                }
            }

            // The notice text also serves as the key under which a dismissed notice is remembered.
            var infoString = "Abhängig von der Seitenanzahl der reanimierten Dokumente kann das durchsuchen der Registerkarte 'volltext' nach dem Neustart in einigen Minuten möglich sein.";
            if (count > 0 && !silent && !Helper.IsWarningIgnored(infoString))
            {
                Action showInfo = delegate
                {
                    // Label texts use the singular or plural form by the number of files OCRed.
                    var model = new SimpleTaskDialogModel(tr._("Reanimation abgeschlossen"));
                    model.ButtonText = tr._("Schließen");
                    model.CheckBoxText = tr._("Diese Information nicht mehr einblenden");
                    model.CheckBoxVisible = true;
                    model.AddControl(new SimpleTaskLabel()
                    {
                        Text = tr.P_("Sie haben sich entschieden, alle Artefakte Ihrer Datei zu entfernen. Dieser Vorgang dauerte nur wenige Sekunden.",
                            "Sie haben sich entschieden, alle Artefakte Ihrer Dateien zu entfernen. Dieser Vorgang dauerte nur wenige Sekunden.", count),
                        Description = tr.P_("Die Suchmaschine benötigt allerdings einen Moment, um die Datei in Ihre flexible Struktur zurückzunehmen.",
                            "Die Suchmaschine benötigt allerdings einen Moment, um die Dateien in Ihre flexible Struktur zurückzunehmen.", count)
                    });
                    SimpleTaskDialog dlg = new SimpleTaskDialog
                    {
                        DataContext = model
                    };
                    pwin.HostDialog(dlg);
                    if (model.CheckBoxChecked)
                        Helper.AddWarningToIgnore(infoString);
                };
                if (pwin.InvokeRequired)
                    pwin.Invoke(showInfo);
                else
                    showInfo();
            }
        }

        /// <summary>
        /// Creates a link in parent for each item, named from the item name with a fixed suffix and
        /// numbered through GenNewName when that name already exists. The first failure shows a
        /// message and stops. New link ids go into newItems, and the parent is refreshed at the
        /// end.
        /// </summary>
        public static void LinkItems(IProgressParentWindow pwin, BaseItem parent, List<BaseItem> linkItems, IList<string> newItems)
        {
            if (linkItems.Count == 0)
            {
                return;
            }

            pwin.Progress.Status(-1, tr._("Initialisiere Verknüpfungen..."));

            // Names are read once before the loop with GetItemsNonCached for files, folders and
            // both link kinds.
            var existingItems = parent.Connection.GetItemsNonCached(parent, new Type[] { typeof(FileItem), typeof(FolderItem), typeof(FileLinkItem), typeof(FolderLinkItem) }, true).Select(a => a.Name).ToList();

            foreach (var item in linkItems)
            {
                try
                {
                    var newName = tr._("{0} - Verknüpfung", item.Name);
                    // Numbering starts at 2 unless the name already ends in a counter.
                    if (existingItems.Contains(newName))
                        newName = GenNewName(newName, false, existingItems);
                    newItems.Add(item.Connection.CreateLink(parent.Id, item.Id, newName));
                }
                catch (Exception ex)
                {
                    ex.GetType().ToString();
                    Message.ErrorBox(pwin, tr._("Der Vorgang konnte nicht durchgeführt werden: {0}", ex.Unwrap().Message));
                    break;
                }
            }

            parent.Connection.UpdateCache(parent.Id);
            parent.Connection.UpdateItems(new[] { parent.Id });
            pwin.Progress.Status(100, tr._("Bearbeitung abgeschlossen"));
        }
    }

}
