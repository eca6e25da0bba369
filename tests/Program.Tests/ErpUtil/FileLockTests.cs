using System;
using System.IO;
using System.Text;
using MelnoTec.ERP.Util;
using Xunit;

namespace Program.Tests.ErpUtil
{
    /// <summary>
    /// The locks 021's FileArchiver hands to its importers (FileLock, TryWriteFileLock,
    /// ReadOnlyFileLock): a file stays held from OpenFile to
    /// ReleaseFile or Dispose.
    /// </summary>
    public class FileLockTests : IDisposable
    {
        /// <summary>
        /// A new name per test instance, so every test gets its own file and no two tests share a
        /// lock.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), "erputil-lock-" + Guid.NewGuid().ToString("N") + ".txt");

        public FileLockTests()
        {
            File.WriteAllText(file, "Inhalt");
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// The probe asks for read with full sharing, so it fails only while the lock's own handle
        /// refuses to share; an IOException here means the file is still held.
        /// </summary>
        bool OthersCanRead()
        {
            try
            {
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        [Theory]
        [InlineData(typeof(FileLock))]
        [InlineData(typeof(TryWriteFileLock))]
        [InlineData(typeof(ReadOnlyFileLock))]
        public void File_is_held_from_open_to_release_and_closing_the_stream_keeps_it(Type kind)
        {
            using (var fileLock = (IFileLock)Activator.CreateInstance(kind))
            {
                using (var stream = fileLock.OpenFile(file))
                {
                    Assert.Equal("Inhalt", new StreamReader(stream, Encoding.UTF8).ReadToEnd());
                }
                // Disposing the stream that OpenFile handed out does not release the file; only
                // ReleaseFile or Dispose of the lock does.
                Assert.False(OthersCanRead());

                // The importer opens the file again: the same handle, from the start.
                using (var stream = fileLock.OpenFile(file))
                {
                    Assert.Equal('I', (char)stream.ReadByte());
                }

                fileLock.ReleaseFile(file);
                Assert.True(OthersCanRead());

                fileLock.OpenFile(file);
                Assert.False(OthersCanRead());
            }
            // Dispose also releases a file that was opened again after ReleaseFile.
            Assert.True(OthersCanRead());
        }
    }
}
