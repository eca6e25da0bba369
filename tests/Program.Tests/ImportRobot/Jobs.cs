using System.Reflection;
using MelnoTec.Common.Expression;
using System.Runtime.Serialization;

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

        sealed class TestFile : FileHandle
        {
        }
    }
}
