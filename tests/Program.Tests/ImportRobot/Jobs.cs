using System;
using System.IO;
using System.Reflection;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.PAC;
using System.Runtime.Serialization;
using Xunit;

namespace Program.Tests.ImportRobot
{
    internal static class Jobs
    {
        /// <summary>
        /// A job as its constructor leaves it, which reads its settings through hidden strings
        /// (Schedule.LoadSettings): the named fields set to what the settings would give.
        /// </summary>
        public static T Made<T>(params (string Field, object Value)[] fields)
        {
            object job = FormatterServices.GetUninitializedObject(typeof(T));
            foreach (var (name, value) in fields)
            {
                var type = typeof(T);
                FieldInfo field = null;
                while (field == null && type != null)
                {
                    field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                    type = type.BaseType;
                }
                field.SetValue(job, value);
            }
            return (T)job;
        }

        /// <summary>A file of a job's source as the source hands it to the job (FileArchiver.EnumerateItems).</summary>
        public static MailAttachmentContext Attachment(IImportSource source, string file)
        {
            var item = new MailAttachmentContext();
            item.SetFile(source);
            item.SetSource(new TestFile());
            item.SetFileName(file);
            item.SetVariables(new EvaluationVars());
            return item;
        }

        /// <summary>The importer logged in to a new local archive in the folder ("file:" address in the job's DMS section).</summary>
        public static void LoginToNewArchive(string dir)
        {
            IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;
            string target = Path.Combine(dir, "target.dmsx");
            // A writable archive cannot be closed here (its Dispose stops at a hidden string):
            // saving it once more elsewhere lets the target file go.
            PACFile created = PACFile.NewPac(progress, "", true);
            created.SaveTo(progress, target);
            created.SaveTo(progress, target + ".bak");
            var dms = new TestConfig { ["uri"] = new Uri(target).AbsoluteUri, ["username"] = "importer", ["password"] = "" };
            Assert.True(Singleton<DmsSessionManager, DmsSessionManager>.Instance.Login(dms, Constants.SYSTEM_VISIBLE_NAME, "test", true));
        }

        internal sealed class TestFile : FileHandle
        {
        }
    }
}
