using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using Xunit;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// The file job's direct import into the DMS (DmsBackupImportTask -> DmsFileUploader.ImportFile,
    /// here a local archive) for a changed file whose document exists: the content updated, then
    /// the next version created. ImportFile's first line reads its CacheSettings, whose static
    /// kinds are hidden strings (the job stops there), so the test takes ImportFile's steps for an
    /// existing document in its order: UpdateExistingFile, then ImportAsNewVersion with no version
    /// label (CKVersion.Zero: the next version is worked out from the document's).
    /// </summary>
    [Collection("DmsSession")]
    public class DmsFileVersionTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "import-robot-" + Guid.NewGuid().ToString("N"));

        public DmsFileVersionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Singleton<DmsSessionManager, DmsSessionManager>.Instance.Logout();
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void ChangedFileIsImportedAsNewVersion()
        {
            Jobs.LoginToNewArchive(dir);
            var session = Singleton<DmsSessionManager, DmsSessionManager>.Instance;
            DMSConnection dms = session.GetDmsConnection();
            string folder = session.ResolveFolderId(true, "Eingang", true);
            string id = dms.CreateFile(Singleton<DummyProgressStatus>.Instance, folder, "vertrag.txt", new MemoryStream(Encoding.UTF8.GetBytes("first")));
            string file = Path.Combine(dir, "vertrag.txt");
            File.WriteAllText(file, "second");
            FileDataInfo document = dms.GetFile(id);
            CKVersion before = new CKVersion(document.MaxVersion);

            var uploader = new DmsFileUploader();
            // As ImportFile leaves them: the target's folder and name, the folder's rights (FindExistingFile).
            Set(uploader, "targetFolder", "Eingang");
            Set(uploader, "targetFileName", "vertrag.txt");
            Set(uploader, "credentials", session.GetFileEntries(folder).Credentials);
            var fields = new FieldData[0];
            Assert.True((bool)Step(uploader, "UpdateExistingFile", document, file, fields, new FileArchiver().GetFileLock()));
            var args = new object[] { document, CKVersion.Zero, fields, null };
            Assert.True((bool)Step(uploader, "ImportAsNewVersion", args));
            ((IDisposable)args[3])?.Dispose();

            CKVersion after = new CKVersion(dms.GetFile(id).MaxVersion);
            Assert.True(after.IsHigher(before), before + " -> " + after);
            Assert.Contains(dms.GetVersions(new[] { id }), v => new CKVersion(v.Version).Equals(after));
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static object Step(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
    }
}
