using System;
using System.IO;
using Xunit;

namespace Program.Tests.Preview
{
    /// <summary>
    /// The file actions of a previewed file (TempPreviewFile, the preview model's FileActionProvider): what copy and
    /// drag hand on. Open, open with and save as need the shell or a dialog.
    /// </summary>
    public class TempPreviewFileTests
    {
        [Fact]
        public void ThePreviewedFileIsHandedOnUnderItsShownNameWhileTheViewerHoldsItOpen()
        {
            string path = Path.Combine(Path.GetTempPath(), "preview-" + Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(path, "hello preview");
            try
            {
                var file = new TempPreviewFile(path, "Report.txt");
                file.UpdateFilename("Report 2026.txt");

                Assert.Equal("Report 2026.txt", file.GetFileInfo().Filename);
                Assert.Equal(13L, file.GetFileInfo().Length);
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(file.OpenStream()))
                {
                    Assert.Equal("hello preview", reader.ReadToEnd());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
