/*
 * Reads mail from a POP3 server, connecting anew inside GetItems and again inside CountMatching,
 * and disconnecting in a finally block each time. Messages are identified by server UIDs. Those
 * left on the server after a failure are cached so later enumerations skip them. Only Delete mode
 * removes anything: successes are matched by UID against the current listing and deleted together.
 * ExecuteCore must run first to build the protocol handler and the mode step, and Prepare empties
 * the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

// MailKit-Libs
using MailKit.Net.Pop3;
using MailKit;

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection.Types;

sealed class Pop3MailSource : MailJob
{
    MailProtocolBase config;

    // Gecachte UIDs: Wird nur verwendet, um üebrzuügige Hits zu vermeiden, wenn der vorherige Job noch läuft/lief
    // UIDs sind allerdings jewils pro Datei eindeutig.
    List<Pop3MessageKey> cachedUids = new List<Pop3MessageKey>();

    public Pop3MailSource() {}

    internal override IEnumerable<MailItemContext> GetItems(int maxCount)
    {
        try
        {
            // The connection lives only for this enumeration. The finally block also runs when the
            // caller stops iterating early, because disposing the iterator executes it.
            Pop3Client pop3 = new Pop3Client();
            Connect(pop3);

            // Without UIDs a message cannot be recognized across connections, so enumeration stops
            // with an exception.
            if (!pop3.SupportsUids)
            {
                throw new Exception(tr._("Server supports no UIDs"));
            }

            int jobCount = 0;

            // The lock is held across every yield, so it stays taken while the caller processes
            // each message.
            lock (pop3.SyncRoot)
            {
                // Die Anzahl der Buchstaben der UID ist beliebig. Sie soll nur eindeutig sein.

                int maxItems = Math.Min(cachedUids.Count + maxCount, pop3.Count);

                // Scanning starts at index 0. Only uncached messages count toward maxItems, which
                // includes the cache size. Example: with 2 cached UIDs, maxCount 3 and 10
                // messages, up to 5 new messages can be yielded.
                for (int i = 0; i < pop3.Count && jobCount < maxItems; i++)
                {
                    string uidS = pop3.GetMessageUid(i);
                    Pop3MessageKey uid = new Pop3MessageKey();
                    uid.SetUid(uidS);

                    // Cache membership compares UID strings through Pop3MessageKey.Equals.
                    if (cachedUids.Any(u => u.Equals(uid)))
                    {
                        continue;
                    }

                    jobCount++;

                    MailItemContext entry = new MailItemContext();
                    entry.SetSource(uid);
                    entry.SetMessage(pop3.GetMessage(i));
                    entry.SetVariables(new EvaluationVars());

                    yield return entry;
                }
            }

            if (jobCount == 0)
            {
                Logging.WriteInfo("There are no mails awaiting processing. Are you sure you are using UIDs on POP3?");
            }

            pop3 = null;
        }
        finally
        {
            Disconnect();
        }
    }

    /// <summary>
    /// No connection is opened here. The step only supplies the mode that CountMatching checks.
    /// </summary>
    internal override void ExecuteCore(IConfig config, EvaluationVars evalVars)
    {
        this.config = StateStoreFactory.CreateProtocol(config);
        this.config.Initialize(config, AccountSourceFlags.Pop3);
        step = new ModeValidationStep();
        step.Start(config, evalVars);
    }

    protected override MailProtocolBase CreateProtocolHandler()
    {
        return config;
    }

    /// <summary>
    /// Only Delete mode touches the server. Returns the highest non-zero Result among failed
    /// entries in Delete mode (as ImapMailSource does), otherwise 0.
    /// </summary>
    internal override int CountMatching(IEnumerable<IImportResult> entries)
    {
        int maxResult = 0;
        // Was im letzten Lauf als erledigt gesetzt wurde, wird nun auch serverseitig gelöscht

        if (step.GetMode() == ProcessingMode.Delete)
        {
            // del by uid

            IImportResult[] del = entries.Where(e => e.StatusCode() == 0).ToArray();
            IImportResult[] errs = entries.Where(e => e.StatusCode() != 0).ToArray();
            // Failures are logged, folded into the result and cached before any connection is
            // made, so they stay cached even if deletion later throws.
            if (errs.Length != 0)
            {
                foreach (var item in errs)
                {
                    maxResult = Math.Max(maxResult, item.StatusCode());
                    if (!string.IsNullOrEmpty(item.Text()))
                    {
                        if (item.Error() != null)
                        {
                            Logging.WriteError(item.Text(), item.Error());
                        }
                        else
                        {
                            Logging.WriteError(item.Text());
                        }
                    }
                    StageEntry(item);
                }
            }

            if (del.Length != 0)
            {
                try
                {
                    // A new connection is needed because the one from GetItems is closed once
                    // enumeration finishes.
                    Pop3Client pop3 = new Pop3Client();
                    Connect(pop3);

                    List<int> pops = new List<int>();
                    List<IImportResult> jobEntries = del.ToList();

                    lock (pop3.SyncRoot)
                    {
                        // Erst alle markieren
                        for (int i = 0; i < pop3.Count && jobEntries.Count > 0; i++)
                        {
                            // Each server index is matched against the remaining successes by
                            // handle equality. Matched entries are removed from the list, so the
                            // scan ends once all of them are found.
                            Pop3MessageKey uidh = new Pop3MessageKey();
                            uidh.SetUid(pop3.GetMessageUid(i));
                            var jobEntry = jobEntries.FirstOrDefault(jobe => jobe.GetFile().Equals(uidh));
                            if (jobEntry != null)
                            {
                                jobEntries.Remove(jobEntry);
                                pops.Add(i);
                            }
                        }

                        // nun löschen
                        if (pops.Count > 0)
                        {
                            // All matched indices are deleted in a single call.
                            pop3.DeleteMessages(pops);
                        }

                        // und den Rest in den Cache, der schon weg ist oder wo es schief gegangen ist
                        foreach (IImportResult jobEntry in jobEntries)
                        {
                            // Successes no longer found on the server are cached so they are not
                            // read again.
                            StageEntry(jobEntry);
                        }
                    }

                    int deletedCount = pops.Count;

                    if (deletedCount > 0)
                    {
                        // With 3 deletions the text reads "Deleted 3 entries from the mail
                        // server!".
                        Logging.WriteInfo(string.Format("Deleted {0} entr{1} from the {2}!"
                            , deletedCount
                            , (deletedCount == 1 ? String.Empty : "ies")
                            , (deletedCount == 1 ? String.Empty : "mail server"))
                        );
                    }
                }
                catch (Exception)
                {
                    // On any failure every success is cached, because it is unknown which
                    // deletions went through, and the exception is then rethrown.
                    foreach (IImportResult jobEntry in del)
                    {
                        StageEntry(jobEntry);
                    }

                    throw;
                }
                finally
                {
                    Disconnect();
                }
            }
        }

        return maxResult;
    }

    internal override void Prepare()
    {
        // Emptying the cache lets messages skipped earlier be read again.
        cachedUids.Clear();
        Disconnect();
    }

    private void StageEntry(IImportResult stepEntry)
    {
        if (stepEntry != null)
        {
            Pop3MessageKey uidH = stepEntry.GetFile() as Pop3MessageKey;
            if (uidH != null)
            {
                cachedUids.Add(uidH);
            }
        }
    }

    /// <summary>
    /// Caching an UID does not require carrying anything else but the UID itself.
    /// </summary>
    private sealed class Pop3MessageKey : FileHandle
    {
        string mailUid;

        public Pop3MessageKey()
        {
        }

        internal string GetUid()
        {
            return mailUid;
        }

        internal void SetUid(string value)
        {
            mailUid = value;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Pop3MessageKey;
            if (other == null)
            {
                return false;
            }
            // Equality and the hash use only the UID string, compared case-sensitively.
            return GetUid().Equals(other.GetUid());
        }

        public override int GetHashCode()
        {
            return this.GetUid().GetHashCode();
        }
    }
}
