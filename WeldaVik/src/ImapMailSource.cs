/*
 * Reads mail from an IMAP inbox and disposes of it after import. ExecuteCore must run first: it
 * builds the protocol settings, connects, and resolves the inbox plus, in move mode, the success
 * folder and an optional failure folder. GetItems then yields messages from the top of the inbox,
 * skipping UIDs held in a cache. CountMatching moves or deletes processed messages according to
 * the mode and adds messages that stay in the inbox to that cache. Prepare empties the cache and
 * disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// MailKit-Libs
using MailKit;
using MailKit.Net.Imap;

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection.Types;

sealed class ImapMailSource : MailJob
{
    ImapClient imapClient;
    /// <summary>
    /// Folders are resolved in ExecuteCore and used by every later call. The inbox must already be
    /// open read-write before GetItems runs.
    /// </summary>
    IMailFolder inbox;
    IMailFolder okFolder;
    IMailFolder failFolder;

    /// <summary>
    /// Protocol handler built in ExecuteCore and returned unchanged by CreateProtocolHandler.
    /// </summary>
    MailProtocolBase config;

    // Gecachte UIDs: Wird nur verwendet, um üebrzuügige Hits zu vermeiden, wenn der vorherige Job noch läuft/lief
    List<ImapMessageKey> cachedUids = new List<ImapMessageKey>();

    public ImapMailSource() {}

    internal override void ExecuteCore(IConfig config, EvaluationVars evalVars)
    {
        this.config = StateStoreFactory.CreateProtocol(config);
        this.config.Initialize(config, AccountSourceFlags.Imap);
        MailStepSettings settings = new MailStepSettings();
        settings.Start(config, evalVars);
        // The settings object becomes the shared step whose mode CountMatching reads later.
        step = settings;

        imapClient = new ImapClient();

        Connect(imapClient);

        inbox = OpenFolder(settings.GetFromAddress());

        failFolder = null;
        okFolder = null;
        // GetLoginName supplies the success folder path and GetToAddress the optional failure
        // folder. Without a failure folder, failed messages stay in the inbox and are cached.
        if (step.GetMode() == ProcessingMode.MoveToFolders)
        {
            okFolder = OpenFolder(settings.GetLoginName());
            if (!String.IsNullOrEmpty(settings.GetToAddress()))
            {
                failFolder = OpenFolder(settings.GetToAddress());
            }
        }

        // Checked only after all folders are resolved. Anything less than read-write access
        // aborts, because moving, flagging and expunging all change the inbox.
        if (inbox.Open(FolderAccess.ReadWrite) != FolderAccess.ReadWrite)
        {
            throw new Exception(tr._("Mail that has to be handled is not available as Read-Write-Account"));
        }
    }

    protected override MailProtocolBase CreateProtocolHandler()
    {
        return config;
    }

    internal override IEnumerable<MailItemContext> GetItems(int maxCount)
    {
        int jobCount = 0;

        // The window is widened by the cache size so cached messages near the top do not crowd out
        // new ones. Example: with 3 cached UIDs, maxCount 5 and 20 messages, indices 0 to 7 are
        // fetched and at most 5 uncached ones are yielded.
        int maxItems = Math.Min(cachedUids.Count + maxCount, inbox.Count);

        if (maxItems > 0)
        {
            // Only UIDs are fetched for the range. A full message is downloaded separately, and
            // only for an uncached entry.
            var summariesToDownload = inbox.Fetch(0, maxItems - 1, MessageSummaryItems.UniqueId);

            foreach (var summary in summariesToDownload)
            {
                ImapMessageKey uid = new ImapMessageKey();
                uid.SetUniqueId(summary.UniqueId);
                // A linear scan through the cache, using ImapMessageKey.Equals, which compares the
                // UniqueId alone.
                if (cachedUids.Any(u => u.Equals(uid)))
                {
                    continue;
                }

                jobCount++;

                MailItemContext entry = new MailItemContext();
                entry.SetSource(uid);
                entry.SetMessage(inbox.GetMessage(summary.UniqueId));
                entry.SetVariables(new EvaluationVars());

                // Because this is an iterator, each message is downloaded only when the caller
                // asks for the next item.
                yield return entry;

                // The check comes after the yield, so the loop ends right after the maxCount-th
                // new message without downloading another.
                if (jobCount >= maxCount)
                {
                    break;
                }
            }
        }

        // Logged when the inbox is empty or every message in the window was already cached.
        if (jobCount == 0)
        {
            Logging.WriteInfo("Checked mailbox. Amongst other messages or the filter contained out-of-range UIDs, no pac items instantly could be retrieved for exporting. If everything ok, this is not relevant.");
        }
    }

    /// <summary>
    /// Returns the highest non-zero status code among failed entries. It returns 0 when all entries
    /// succeeded or when the mode is neither move nor delete.
    /// </summary>
    internal override int CountMatching(IEnumerable<IImportResult> entries)
    {
        int count = 0;
        int maxResult = 0;

        ProcessingMode mode = step.GetMode();
        switch (mode)
        {
            case ProcessingMode.MoveToFolders:
                foreach (IImportResult entry in entries)
                {
                    try
                    {
                        // Status 0 means success and moves the message to okFolder. Any other code
                        // is logged and the message moves to failFolder, or is cached when there
                        // is none so the next GetItems skips it.
                        if (entry.StatusCode() == 0)
                        {
                            MoveToFolder(entry, okFolder);
                            count++;
                        }
                        else
                        {
                            maxResult = Math.Max(maxResult, entry.StatusCode());
                            if (!string.IsNullOrEmpty(entry.Text()))
                            {
                                if (entry.Error() != null)
                                {
                                    Logging.WriteError(entry.Text(), entry.Error());
                                }
                                else
                                {
                                    Logging.WriteError(entry.Text());
                                }
                            }

                            if (failFolder != null)
                            {
                                MoveToFolder(entry, failFolder);
                            }
                            else
                            {
                                StageEntry(entry);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed move leaves the message in the inbox, so it is cached to keep
                        // it from being read again.
                        StageEntry(entry);
                        Logging.WriteException(e);
                    }
                }

                if (count > 0)
                {
                    // The format string receives the count plus two suffixes that are empty for
                    // exactly one entry.
                    Logging.WriteInfo(string.Format(StringTable.Get(-1086283653)
                        , count
                        , (count == 1 ? String.Empty : "ies")
                        , (count == 1 ? String.Empty : "mail server"))
                    );
                }
                break;

            case ProcessingMode.Delete:
                foreach (IImportResult entry in entries)
                {
                    if (entry.StatusCode() == 0)
                    {
                        try
                        {
                            ImapMessageKey imapUID = entry.GetFile() as ImapMessageKey;
                            if (imapUID != null)
                            {
                                // Flagging as deleted and then expunging just this UID removes the
                                // message immediately. An entry whose handle is not an IMAP key is
                                // still counted.
                                inbox.AddFlags(imapUID.GetUniqueId(), MessageFlags.Deleted, true);
                                inbox.Expunge(new List<UniqueId> { imapUID.GetUniqueId() });
                            }
                            count++;
                        }
                        catch (Exception e)
                        {
                            StageEntry(entry);
                            Logging.WriteException(e);
                        }
                        // Skips the failure handling below, which applies only to non-zero codes.
                        continue;
                    }

                    maxResult = Math.Max(maxResult, entry.StatusCode());
                    // Failed entries stay on the server, so they are cached before logging.
                    StageEntry(entry);
                    if (!string.IsNullOrEmpty(entry.Text()))
                    {
                        if (entry.Error() != null)
                        {
                            Logging.WriteError(entry.Text(), entry.Error());
                        }
                        else
                        {
                            Logging.WriteError(entry.Text());
                        }
                    }
                }

                if (count > 0)
                {
                    Logging.WriteInfo(string.Format(StringTable.Get(-1086283290)
                        , count
                        , (count == 1 ? String.Empty : "ies")
                        , (count == 1 ? String.Empty : "mail server"))
                    );
                }
                break;
        }

        return maxResult;
    }

    internal override void Prepare()
    {
        // Emptying the cache lets messages skipped earlier be read again after the next
        // connection.
        cachedUids.Clear();
        Disconnect();
    }

    /// <summary>
    /// Path segments are resolved downward from the Inbox with empty segments dropped, so an empty
    /// path or "/" returns the Inbox itself. A missing folder is reported by its own name; any
    /// other error is reported with the whole path.
    /// </summary>
    private IMailFolder OpenFolder(string slashSeparatedSubFolders)
    {
        IMailFolder folder = imapClient.Inbox;
        try
        {
            var folderNames = slashSeparatedSubFolders.Split(new char[]{ '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string subfolder in folderNames)
            {
                folder = folder.GetSubfolder(subfolder);
            }
        }
        catch (FolderNotFoundException e)
        {
            throw new Exception(tr._("Couldn't find the folder \"{0}\"", e.FolderName));
        }
        catch
        {
            throw new Exception(tr._("Couldn't open '{0}' as an imap folder", slashSeparatedSubFolders));
        }
        return folder;
    }

    private void MoveToFolder(IImportResult jobEntry, IMailFolder folder)
    {
        if (jobEntry != null)
        {
            // Entries whose handle is not an ImapMessageKey are left where they are.
            ImapMessageKey imapUID = jobEntry.GetFile() as ImapMessageKey;
            if (imapUID != null)
            {
                inbox.MoveTo(imapUID.GetUniqueId(), folder);
            }
        }
    }

    private void StageEntry(IImportResult stepEntry)
    {
        if (stepEntry != null)
        {
            ImapMessageKey imapUID = stepEntry.GetFile() as ImapMessageKey;
            if (imapUID != null)
            {
                // No duplicate check is made, so a UID staged twice appears twice in the cache.
                cachedUids.Add(imapUID);
            }
        }
    }

    /// <summary>
    /// Caching the MailKit's UID does not require carrying anything else but the UID itself.
    /// </summary>
    private sealed class ImapMessageKey : FileHandle
    {
        UniqueId mailUid;

        public ImapMessageKey()
        {
        }

        internal UniqueId GetUniqueId()
        {
            return mailUid;
        }

        internal void SetUniqueId(UniqueId value)
        {
            mailUid = value;
        }

        /// <summary>
        /// Equality and the hash rest on the UniqueId alone, so keys created separately for the
        /// same message match in cache lookups.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ImapMessageKey;
            if (other == null)
            {
                return false;
            }
            return GetUniqueId().Equals(other.GetUniqueId());
        }

        public override int GetHashCode()
        {
            return this.GetUniqueId().GetHashCode();
        }
    }
}
