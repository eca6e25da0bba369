/*
 * Downloads a file's content from the connection and returns it as a readable stream, along with
 * what is needed to clean it up. Content above MAX_BUFFER_SIZE (33,554,432 bytes) goes through a
 * temporary file that Dispose deletes again; smaller content is held in memory. Callers read
 * Stream and must dispose the helper. With LeaveOpen set, Dispose leaves Stream for the caller to
 * close.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using System;
using System.IO;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class StreamHelper : IDisposable
    {
        public const int MAX_BUFFER_SIZE = 32 * 1024 * 1024; // 32MB as a buffer size

        private bool disposedValue;

        public Stream Stream { get; private set; }

        public string FileName { get; private set; }

        public bool LeaveOpen { get; private set; }

        public static StreamHelper GetStream(FileDataInfo fdi, ClientPlugin.Base.MelveVoConnection conn, bool leaveOpen = false)
        {
            if (fdi.Size > MAX_BUFFER_SIZE) //Files larger than 32MB will be written to disk as temp-files.
            {
                // GetTempFileName already creates an empty file, so the catch below must delete it
                // if the download fails.
                var tempFile = Path.GetTempFileName();

                try
                {
                    // Disposing fs releases the write handle before File.OpenRead reopens the file
                    // or the catch deletes it.
                    using (var fs = File.Create(tempFile))
                        conn.DownloadToStream(fdi, fs);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);

                    try
                    {
                        if (File.Exists(tempFile))
                            File.Delete(tempFile);
                    }

                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }

                    // Rethrows the original exception after cleanup, so the caller still sees the
                    // download failure.
                    throw;
                }

                var res = new StreamHelper();
                res.Stream = File.OpenRead(tempFile);
                res.FileName = tempFile;
                res.LeaveOpen = leaveOpen;

                return res;
            }
            else
            {
                // Presizes the buffer to the expected size; the zero fallback covers sizes that do
                // not fit an int.
                using (var ms = new MemoryStream(fdi.Size >= int.MaxValue ? 0 : (int)fdi.Size))
                {
                    conn.DownloadToStream(fdi, ms);

                    // DownloadToStream closes ms, so its length cannot be read any more; ToArray
                    // still works and gives just the downloaded bytes.
                    var res = new StreamHelper();
                    res.Stream = new MemoryStream(ms.ToArray());
                    res.LeaveOpen = leaveOpen;
                    return res;
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (!LeaveOpen)
                    {
                        Stream?.Dispose();
                        Stream = null;
                    }

                    // Only the temp-file branch sets FileName, so in-memory results skip deletion.
                    // A failed delete is logged, not thrown.
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        try
                        {
                            if (File.Exists(FileName))
                                File.Delete(FileName);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                    }
                }

                // Set whether or not disposing is true, so a second Dispose does nothing.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
