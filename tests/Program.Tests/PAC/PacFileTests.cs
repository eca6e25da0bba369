/*
 * Runs PACFile's archive operations end to end against real files in a temporary directory per
 * test. Most tests build a password-protected archive through NewArchive, change it through the
 * archive API, and check the result either on the open object or after SaveTo and a read-only Open
 * of the saved file. Read extracts content and checks the hash that extraction returns against an
 * MD5 of the same bytes, so every content assertion also checks that hash. xUnit makes a new
 * instance for each test, so the constructor and Dispose give each test its own directory and
 * remove it afterwards. Two tests reach internal types by reflection, because their behaviour is
 * not reachable through PACFile's public calls here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS.PAC;
using Xunit;

namespace Program.Tests.PAC
{
    /// <summary>
    /// The archive's jobs through PACFile, as 017 (new archive, properties), 019 (PACConnection,
    /// RepositoryExport) and 021/026 (NewPac, SaveTo, Open) use it. Writable archives are not
    /// disposed: PACFile.Dispose of a writable archive stops at a hidden string.
    /// </summary>
    public class PacFileTests : IDisposable
    {
        /// <summary>
        /// Ids the tests use as the archive's root folder and root field group. Entries created
        /// under them are top level, so GetEntries(RootFolder, ...) lists them.
        /// </summary>
        const string RootFolder = "00000000-0000-4000-a000-000000000000";
        const string RootFieldGroup = "00000000-0000-4000-a000-000000000001";

        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) makes the directory unique per test
        /// instance, so tests that all write a.pac never share a file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pactest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One progress object is passed to every call that takes an IProgressStatus;
        /// ReadsTheInfoWithoutAProgress passes null instead.
        /// </summary>
        readonly IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;

        public PacFileTests()
        {
            // Created before any test writes into it, because SaveTo and File.WriteAllText expect
            // the directory to exist.
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Recursive, so the archives, their copies and any other test files go with the
            // directory.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Every file name a test uses resolves inside dir, e.g. PathOf("a.pac") is dir plus
        /// "a.pac".
        /// </summary>
        string PathOf(string name)
        {
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// A new archive as the desktop client makes it: empty password first, then the password
        /// of the properties dialog, then saved to a file.
        /// </summary>
        PACFile NewArchive(string file, string password)
        {
            // The archive starts with an empty password, which is why ChangePassword below passes
            // string.Empty as the old one.
            PACFile pac = PACFile.NewPac(progress, "", true);
            // Project and Description are read back after reopening (CreatesAnArchive) and without
            // opening (GetPACInfo).
            pac.ModifyConfiguration(new PacConfiguration { Project = "Akten", Description = "Ablage 2024" });
            // ChangePassword reports a wrong old password by returning false rather than throwing,
            // so its result is asserted.
            Assert.True(pac.ChangePassword(string.Empty, password));
            // The returned object stays open and writable. Later changes reach a file only through
            // another SaveTo.
            pac.SaveTo(progress, PathOf(file));
            return pac;
        }

        /// <summary>
        /// The stream starts at position 0, so CreateFile and UpdateFile read the whole text.
        /// </summary>
        static MemoryStream Text(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// A null version reads the current content; a version name such as "1.0" reads that frozen
        /// state.
        /// </summary>
        string Read(PACFile pac, string id, string version = null)
        {
            var target = new MemoryStream();
            byte[] hash;
            pac.ExtractToStream(progress, id, version, target, out hash);
            string text = Encoding.UTF8.GetString(target.ToArray());
            // The out hash is the MD5 of the extracted bytes, so this check holds for every read
            // in the file.
            Assert.Equal(MD5.Create().ComputeHash(target.ToArray()), hash);
            return text;
        }

        [Fact]
        public void CreatesAnArchiveWithPasswordAndReopensIt()
        {
            PACFile pac = NewArchive("a.pac", "geheim");

            // Same password, opened read-only: Id, configuration and Filename must come back from
            // the saved file.
            using (PACFile reopened = PACFile.Open(progress, PathOf("a.pac"), "geheim", PACFile.OpenType.ReadOnly)) {
                Assert.Equal(pac.Id, reopened.Id);
                Assert.Equal("Akten", reopened.Project);
                Assert.Equal("Ablage 2024", reopened.Description);
                Assert.True(reopened.ReadOnly);
                Assert.Equal(PathOf("a.pac"), reopened.Filename);
            }
        }

        [Fact]
        public void RefusesAWrongPassword()
        {
            NewArchive("a.pac", "geheim");

            // A wrong password is an exception with type InvalidPassword, not a null result.
            var ex = Assert.Throws<PacException>(() => PACFile.Open(progress, PathOf("a.pac"), "falsch", PACFile.OpenType.ReadOnly));
            Assert.Equal(PacErrorType.InvalidPassword, ex.Type);
        }

        [Fact]
        public void CreatesFoldersAndMetadataFields()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            // CreateFieldGroup and CreateField return the new ids, which later calls take as
            // parents and references.
            string group = pac.CreateFieldGroup(RootFieldGroup, "Kunde");
            string number = pac.CreateField(group, "Nummer", "line", "");

            // The folder gets one field reference and an empty key-value list.
            string invoices = pac.CreateFolder(RootFolder, "Rechnungen", new[] { new PacFolderField { FieldId = number } }, new PacStringKeyValue[0]);
            string year = pac.CreateFolder(invoices, "2024");

            Assert.Equal(new[] { "Rechnungen" }, pac.GetEntries(RootFolder, PacFSEntryType.Folder).Select(e => e.Name));
            Assert.Equal("line", pac.GetField(number).Type);
            // The subfolder was created without fields, yet it reports the parent's field, so
            // folder fields pass down to subfolders.
            Assert.Equal(number, pac.GetFolder(year).Fields.Single().FieldId);
            // Filtered to invoices because FoldersWithField may also list folders that take the
            // field from a parent.
            Assert.Equal(new[] { invoices }, pac.FoldersWithField(number).Where(f => f.Id == invoices).Select(f => f.Id));
            // A null parent with type Field lists fields across the archive, each with its group
            // as Parent.
            Assert.Contains(pac.GetEntries(null, PacFSEntryType.Field), e => e.Id == number && e.Parent == group && e.Name == "Nummer");
        }

        [Fact]
        public void AddsAFileReadsItBackVersionsRevertsAndRemoves()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string folder = pac.CreateFolder(RootFolder, "Briefe");

            string id = pac.CreateFile(progress, folder, "brief.txt", Text("erste Fassung"));
            Assert.Equal("erste Fassung", Read(pac, id));

            // The version freezes the current content as "1.0"; UpdateFile then changes only the
            // current content.
            pac.CreateVersion(id, "1.0", new PacFieldData[0]);
            pac.UpdateFile(progress, id, Text("zweite Fassung"));
            Assert.Equal("zweite Fassung", Read(pac, id));
            Assert.Equal("erste Fassung", Read(pac, id, "1.0"));

            // Reverting restores the content and marks the file as being on its last version.
            pac.RevertToVersion(id, "1.0");
            Assert.Equal("erste Fassung", Read(pac, id));
            Assert.True(pac.GetFile(id).OnLastVersion);

            // Written into the zip content and read back from the file.
            string other = pac.CreateFile(progress, folder, "notiz.txt", Text("Notiz"));
            // Saving to a second file checks that both the current content and the version are
            // stored and read back.
            pac.SaveTo(progress, PathOf("b.pac"));
            using (PACFile reopened = PACFile.Open(progress, PathOf("b.pac"), "pw", PACFile.OpenType.ReadOnly)) {
                Assert.Equal("erste Fassung", Read(reopened, id));
                Assert.Equal("erste Fassung", Read(reopened, id, "1.0"));
                Assert.Equal("Notiz", Read(reopened, other));
            }

            // The file has no version, so RemoveFile succeeds here; a versioned file is refused
            // with FileIsVersioned. Afterwards both lookups return null.
            pac.RemoveFile(other, false);
            Assert.Null(pac.GetFile(other));
            Assert.Null(pac.GetEntry(other));
        }

        [Fact]
        public void RevertsAFileWithAnAttachmentToAVersion()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string mail = pac.CreateFile(progress, RootFolder, "mail.eml", Text("mail"));
            // A file id as parent makes the new file a subfile of the mail.
            string attachment = pac.CreateFile(progress, mail, "anlage.pdf", Text("%PDF"));
            pac.CreateVersion(mail, "1.0", new PacFieldData[0]);
            // A null parent keeps the entry where it is and only renames it; the journal test
            // records such a call as Rename.
            pac.MoveEntry(attachment, null, "neu.pdf");

            // Reverting the mail also restores its subfile's name, so a version covers the file's
            // subfiles.
            pac.RevertToVersion(mail, "1.0");

            Assert.Equal("anlage.pdf", pac.GetEntry(attachment).Name);
        }

        [Fact]
        public void LinksAnEntry()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string source = pac.CreateFolder(RootFolder, "Quelle");
            string target = pac.CreateFolder(RootFolder, "Ziel");
            string file = pac.CreateFile(progress, source, "vertrag.pdf", Text("%PDF"));

            // The link is a new entry under target that points to the file, with its own id that
            // RemoveLink takes.
            string link = pac.CreateLink(target, file, "vertrag.pdf");

            PacFSEntry entry = pac.GetEntry(link);
            Assert.Equal(file, entry.LinkTo);
            Assert.Equal(PacFSEntryType.FileLink, entry.Type.Enum);
            pac.RemoveLink(link);
            Assert.Null(pac.GetEntry(link));
        }

        [Fact]
        public void LinksASubfileAsAFileAndJournalsTheRemovedLinkAsADeletion()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string mail = pac.CreateFile(progress, RootFolder, "mail.eml", Text("mail"));
            string attachment = pac.CreateFile(progress, mail, "anlage.pdf", Text("%PDF"));

            // A link to a subfile still gets the type FileLink.
            string link = pac.CreateLink(RootFolder, attachment, "anlage.pdf");
            Assert.Equal(PacFSEntryType.FileLink, pac.GetEntry(link).Type.Enum);

            pac.RemoveLink(link);
            // Removing a link is journaled with the action Delete.
            Assert.Equal("Delete", pac.GetJournalEntries().Last().Action);
        }

        [Fact]
        public void SearchesByNameAndStopsAtTheHiddenFieldNamesWhenSearchingByField()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string folder = pac.CreateFolder(RootFolder, "Post");
            string invoice = pac.CreateFile(progress, folder, "Rechnung 4711.pdf", Text("1"));
            pac.CreateFile(progress, folder, "Angebot.pdf", Text("2"));
            string field = pac.CreateField(RootFieldGroup, "Kunde", "line", "");
            pac.ModifyFile(invoice, "Rechnung 4711.pdf", new[] { new PacFieldData { FieldId = field, Data = "Meier" } });

            // The match ignores case: "rechnung*" finds "Rechnung 4711.pdf" and not "Angebot.pdf".
            Assert.Equal(new[] { invoice }, pac.PerformFilenameSearch(new List<string> { "rechnung*" }));
            // A term without wildcards still finds a name that contains it after other text.
            Assert.Equal(new[] { invoice }, pac.PerformFilenameSearch(new List<string> { "4711" }));

            // The field search first looks the field up among the names AppConfig resolves
            // through StringResolver; the job stops there.
            Assert.ThrowsAny<Exception>(() => pac.PerformSearch(field, new List<string> { "meier" }, "=").ToList());
        }

        [Fact]
        public void KeywordsOfAFieldValueEndingInADigitKeepTheFirstWord()
        {
            // The tokenizer of the keyword search (PACFile's change detection; its search path
            // stops at the hidden field names here).
            var tokenize = typeof(PACFile).Assembly.GetType("SearchKeywordTokenizer").GetMethod("Tokenize");

            // "Meier 4711" gives the lower-case word and the number as separate keywords.
            var keywords = (string[])tokenize.Invoke(null, new object[] { "Meier 4711" });

            // Sorted because the order of the keywords is not part of the check; ordinal sorting
            // puts "4711" before "meier".
            Assert.Equal(new[] { "4711", "meier" }, keywords.OrderBy(k => k));
        }

        [Fact]
        public void SavesAQueryAndAFavourite()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string folder = pac.CreateFolder(RootFolder, "Wichtig");

            // A saved query and a favourite are both kept by the archive and survive SaveTo and
            // Open.
            pac.SaveQuery(new PacSavedQuery { QueryID = "q1", Name = "Offene Rechnungen", Query = "status:offen" });
            pac.AddFavorite(folder);

            Assert.Equal("status:offen", pac.GetSavedQueries().Single().Query);
            Assert.Equal(new[] { folder }, pac.GetFavorites(PacFSEntryType.Folder).Select(e => e.Id));

            pac.SaveTo(progress, PathOf("b.pac"));
            using (PACFile reopened = PACFile.Open(progress, PathOf("b.pac"), "pw", PACFile.OpenType.ReadOnly)) {
                Assert.Equal("Offene Rechnungen", reopened.GetSavedQueries().Single().Name);
                Assert.Equal(new[] { folder }, reopened.GetFavorites(PacFSEntryType.Folder).Select(e => e.Id));
            }
        }

        [Fact]
        public void LocksAndUnlocks()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string file = pac.CreateFile(progress, RootFolder, "plan.xlsx", Text("x"));
            var added = new List<PACEntryEventArgs>();
            // Collects the event arguments, so the test can check what LockAdded delivers in
            // Params[0].
            pac.LockAdded += (s, a) => added.Add(a);

            // The lock keeps the given id and takes the archive's FileUserId as its user.
            pac.AcquireLock(file, "arbeitsplatz-1");

            Assert.Equal("arbeitsplatz-1", pac.GetEntry(file).Lock.Id);
            Assert.Equal(pac.FileUserId, pac.GetEntry(file).Lock.UserId);
            Assert.Equal(new[] { file }, pac.GetLockedEntries(PacFSEntryType.File).Select(e => e.Id));
            Assert.Equal("arbeitsplatz-1", ((PacLockInfo)added.Single().Params[0]).Id);
            // A locked file cannot be removed: the call fails with LockError.
            Assert.Equal(PacErrorType.LockError, Assert.Throws<PacException>(() => pac.RemoveFile(file, false)).Type);

            // Releasing clears the entry's Lock and removes the file from the locked list.
            pac.ReleaseLock(file, false);
            Assert.Null(pac.GetEntry(file).Lock);
            Assert.Empty(pac.GetLockedEntries(PacFSEntryType.File));
        }

        [Fact]
        public void WritesAndReadsTheJournal()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string folder = pac.CreateFolder(RootFolder, "Akten");
            string file = pac.CreateFile(progress, folder, "a.txt", Text("a"));
            pac.MoveEntry(file, null, "b.txt");

            PacJournalEntry[] journal = pac.GetJournalEntries().ToArray();

            Assert.True(pac.HasJournalEntries);
            // Configuration and password changes made in NewArchive add no entries: ids start at 1
            // with the folder's Create, then the file's Create and the Rename.
            Assert.Equal(new[] { "Create", "Create", "Rename" }, journal.Select(e => e.Action));
            Assert.Equal(new uint[] { 1, 2, 3 }, journal.Select(e => e.Id));
            // Path is the parent folder with backslash separators; Name holds the new name and the
            // OldName parameter the old one.
            Assert.Equal(@"\Akten", journal[2].Path);
            Assert.Equal("b.txt", journal[2].Name);
            Assert.Contains(journal[2].Parameter, p => p.Key == "OldName" && p.Value == "a.txt");
            Assert.Equal(PACFile.CurrentUser, journal[0].UserDisplayName);
        }

        [Fact]
        public void ChangesThePassword()
        {
            PACFile pac = NewArchive("a.pac", "alt");

            // A wrong old password returns false and leaves the password unchanged, so the right
            // one still works next.
            Assert.False(pac.ChangePassword("falsch", "neu"));
            Assert.True(pac.ChangePassword("alt", "neu"));
            pac.SaveTo(progress, PathOf("b.pac"));

            // Opening with the new password must succeed; the empty block disposes the archive at
            // once.
            using (PACFile.Open(progress, PathOf("b.pac"), "neu", PACFile.OpenType.ReadOnly)) {
            }
            Assert.Equal(PacErrorType.InvalidPassword, Assert.Throws<PacException>(() => PACFile.Open(progress, PathOf("b.pac"), "alt", PACFile.OpenType.ReadOnly)).Type);
        }

        [Fact]
        public void KeepsAFileUntilItsRetentionDate()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string file = pac.CreateFile(progress, RootFolder, "bilanz.pdf", Text("2023"));
            pac.CreateVersion(file, "1.0", new PacFieldData[0]);
            DateTime until = DateTime.Now.AddYears(10);

            // ArchiveFile stores the given date exactly as ExpirationDate and sets Archived.
            pac.ArchiveFile(file, until);

            Assert.Equal(until, pac.GetFile(file).ExpirationDate);
            Assert.NotNull(pac.GetFile(file).Archived);
            // Before that date the file can be neither removed (ExpieredFile) nor updated
            // (FileIsArchived), and its content stays "2023".
            Assert.Equal(PacErrorType.ExpieredFile, Assert.Throws<PacException>(() => pac.RemoveFile(file, false)).Type);
            Assert.Equal(PacErrorType.FileIsArchived, Assert.Throws<PacException>(() => pac.UpdateFile(progress, file, Text("2024"))).Type);
            Assert.Equal("2023", Read(pac, file));
        }

        [Fact]
        public void ReadsTheInfoWithoutOpening()
        {
            PACFile pac = NewArchive("a.pac", "pw");

            // GetPACInfo needs no password and returns Id, Project and Description from the file.
            PacInfo info = PACFile.GetPACInfo(progress, PathOf("a.pac"));

            Assert.Equal(pac.Id, info.Id);
            Assert.Equal("Akten", info.Project);
            Assert.Equal("Ablage 2024", info.Description);
        }

        [Fact]
        public void ReadsTheInfoWithoutAProgress()
        {
            PACFile pac = NewArchive("a.pac", "pw");

            Assert.Equal(pac.Id, PACFile.GetPACInfo(null, PathOf("a.pac")).Id);
        }

        [Fact]
        public void OpensAnUnclosedArchiveOnlyToRecoverOrIgnoreItsLastSession()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            // Nothing is pending right after saving.
            File.Copy(PathOf("a.pac"), PathOf("saved.pac"));
            // A copy taken right after SaveTo opens writable with the default open type.
            Assert.False(PACFile.Open(progress, PathOf("saved.pac"), "pw").ReadOnly);
            // Not in the file yet, only in the working directory's snapshot.
            pac.CreateFolder(RootFolder, "Nachher");
            // The original file is still open in pac, so a second Open fails with AlreadyOpen.
            Assert.Equal(PacErrorType.AlreadyOpen, Assert.Throws<PacException>(() => PACFile.Open(progress, PathOf("a.pac"), "pw")).Type);
            // The file as a session that ended without closing it leaves it.
            File.Copy(PathOf("a.pac"), PathOf("b.pac"));

            // Without an open type, the unclosed copy is refused with NotClosedRecoverable instead
            // of being opened.
            Assert.Equal(PacErrorType.NotClosedRecoverable, Assert.Throws<PacException>(() => PACFile.Open(progress, PathOf("b.pac"), "pw")).Type);

            PACFile ignored = PACFile.Open(progress, PathOf("b.pac"), "pw", PACFile.OpenType.IgnoreRecovery);
            // IgnoreRecovery opens the file's saved state, so the folder created after saving is
            // absent.
            Assert.Empty(ignored.GetEntries(RootFolder, PacFSEntryType.Folder));

            // A fresh copy, c.pac, gives DoRecovery the same unclosed state rather than b.pac,
            // which IgnoreRecovery has already opened.
            File.Copy(PathOf("a.pac"), PathOf("c.pac"));
            PACFile recovered = PACFile.Open(progress, PathOf("c.pac"), "pw", PACFile.OpenType.DoRecovery);
            // DoRecovery brings back the folder from the unfinished session and leaves the archive
            // writable.
            Assert.Equal(new[] { "Nachher" }, recovered.GetEntries(RootFolder, PacFSEntryType.Folder).Select(e => e.Name));
            Assert.False(recovered.ReadOnly);
        }

        [Fact]
        public void RefusesInvalidChangesAndRollsThemBack()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string folder = pac.CreateFolder(RootFolder, "Akten");
            string file = pac.CreateFile(progress, folder, "a.txt", Text("a"));
            int journal = pac.GetJournalEntries().Count();

            // Names compare without case: "AKTEN" clashes with "Akten" and "A.txt" with "a.txt".
            Assert.Equal(PacErrorType.FolderExists, Assert.Throws<PacException>(() => pac.CreateFolder(RootFolder, "AKTEN")).Type);
            Assert.Equal(PacErrorType.FileExists, Assert.Throws<PacException>(() => pac.CreateFile(progress, folder, "A.txt", Text("b"))).Type);
            Assert.Equal(PacErrorType.NotEmpty, Assert.Throws<PacException>(() => pac.RemoveFolder(folder)).Type);
            // An unknown field id is refused with FieldNotExists; the key-value argument here is
            // null.
            Assert.Equal(PacErrorType.FieldNotExists, Assert.Throws<PacException>(() => pac.CreateFolder(RootFolder, "Neu", new[] { new PacFolderField { FieldId = "unbekannt" } }, null)).Type);

            pac.CreateVersion(file, "1.0", new PacFieldData[0]);
            // A version must be new and higher: the same "1.0" and a lower "0.9" both fail with
            // InvalidVersion.
            Assert.Equal(PacErrorType.InvalidVersion, Assert.Throws<PacException>(() => pac.CreateVersion(file, "1.0", new PacFieldData[0])).Type);
            Assert.Equal(PacErrorType.InvalidVersion, Assert.Throws<PacException>(() => pac.CreateVersion(file, "0.9", new PacFieldData[0])).Type);
            Assert.Equal(PacErrorType.FileIsVersioned, Assert.Throws<PacException>(() => pac.RemoveFile(file, false)).Type);

            pac.AcquireLock(file, "eins");
            // A second lock under another id fails while the first is held.
            Assert.Equal(PacErrorType.AlreadyLocked, Assert.Throws<PacException>(() => pac.AcquireLock(file, "zwei")).Type);

            // No refused call left an entry behind. Together, the successful CreateVersion and
            // AcquireLock add exactly one journal entry.
            Assert.Equal(new[] { "Akten" }, pac.GetEntries(RootFolder, PacFSEntryType.Folder).Select(e => e.Name));
            Assert.Single(pac.GetEntries(folder, PacFSEntryType.File));
            Assert.Equal(journal + 1, pac.GetJournalEntries().Count());
        }

        [Fact]
        public void MatchesFileNamesOnlyByItsWildcards()
        {
            PACFile pac = NewArchive("a.pac", "pw");
            string dotted = pac.CreateFile(progress, RootFolder, "a.b.txt", Text("1"));
            string other = pac.CreateFile(progress, RootFolder, "axb.txt", Text("2"));

            // The dot is literal: "a.b" finds "a.b.txt" but not "axb.txt".
            Assert.Equal(new[] { dotted }, pac.PerformFilenameSearch(new List<string> { "a.b" }));
            // "?" stands for one character, so "a?b" finds both names.
            Assert.Equal(new[] { dotted, other }.OrderBy(p => p), pac.PerformFilenameSearch(new List<string> { "a?b" }).OrderBy(p => p));
            // Both files match "*.txt" and neither contains "c", so an empty result shows that
            // every term must match.
            Assert.Empty(pac.PerformFilenameSearch(new List<string> { "*.txt", "c" }));
        }

        [Fact]
        public void RefusesChangesToAReadOnlyArchiveAndFilesThatAreNoArchive()
        {
            NewArchive("a.pac", "pw");
            File.WriteAllText(PathOf("text.pac"), "kein Archiv");

            using (PACFile readOnly = PACFile.Open(progress, PathOf("a.pac"), "pw", PACFile.OpenType.ReadOnly))
                Assert.Equal(PacErrorType.ReadOnly, Assert.Throws<PacException>(() => readOnly.CreateFolder(RootFolder, "Neu")).Type);
            // A text file is refused as InvalidFile, and a missing path as FileNotExists.
            Assert.Equal(PacErrorType.InvalidFile, Assert.Throws<PacException>(() => PACFile.Open(progress, PathOf("text.pac"), "pw")).Type);
            Assert.Equal(PacErrorType.FileNotExists, Assert.Throws<PacException>(() => PACFile.Open(progress, PathOf("fehlt.pac"), "pw")).Type);
        }

        [Fact]
        public void TheArchivesBoundedStreamSeeksBackFromItsEndAsStreamsDo()
        {
            // The stream that ReadZip hands the zip reader: the bytes after the header, up to a limit.
            var type = typeof(PACFile).Assembly.GetType("BoundedStream", true);
            // The base stream sits at 4, past "head", with a limit of 5, so the bounded stream
            // sees "abcde".
            var stream = (Stream)Activator.CreateInstance(type, new MemoryStream(Encoding.ASCII.GetBytes("headabcdef")) { Position = 4 }, 5L);
            // Seeking from the end uses the bound: 5 - 2 gives position 3.
            stream.Seek(-2, SeekOrigin.End);
            var buffer = new byte[4];

            Assert.Equal(3, stream.Position);
            // The read asks for 4 bytes but gets only "de", because the limit stops before the
            // base stream's "f".
            Assert.Equal("de", Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, 4)));
        }
    }
}
