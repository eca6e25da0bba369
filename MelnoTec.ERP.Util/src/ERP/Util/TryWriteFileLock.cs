/*
 * Opens an existing file with no sharing, read-write if the user may write, otherwise read-only
 * after a debug warning. Only UnauthorizedAccessException triggers the fallback; other open errors
 * propagate.
 */
using MelnoTec.Common;
using System;
using System.IO;

namespace MelnoTec.ERP.Util
{
    public class TryWriteFileLock : FileLockBase
    {
        public TryWriteFileLock() : base()
        {

        }

        protected override FileStream GetActualLock(string filename)
        {
            try
            {
                return new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (UnauthorizedAccessException)
            {
                Logging.WriteDebug("Warnung! Benutzer darf auf diese Datei nicht schreiben (schreibgeschützt). Benutze nachfolgende Datei zum Einlesen: {0}", filename);
            }

            return new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);
        }
    }
}
