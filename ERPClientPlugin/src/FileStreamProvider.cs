/*
 * Keeps a file path given at construction and opens a new read-only stream over it each time one
 * is requested.
 */
using System.IO;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class FileStreamProvider : IStreamProvider
    {
        private readonly string filename;

        public FileStreamProvider(string filename)
        {
            this.filename = filename;
        }

        public string Filename => filename;

        public Stream GetStream()
        {
            return File.OpenRead(Filename);
        }
    }
}
