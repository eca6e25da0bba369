// Stand-in for NetOffice: what the stand-in Office programs share for an open document - its path
// and name, and writing a copy of it (the document's content is the file it was opened from).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace NetOffice
{
    internal sealed class HostFile : IPersistFile
    {
        /// <param name="path">The file opened, or a bare name such as "Document1" for a new, unsaved one.</param>
        internal HostFile(string path)
        {
            FullName = path;
        }

        internal string FullName { get; private set; }

        internal string Name { get { return Path.GetFileName(FullName); } }

        /// <summary>Writes the document to target; a new document that was never saved has no content yet.</summary>
        internal void CopyTo(string target)
        {
            if (File.Exists(FullName))
                File.Copy(FullName, target, true);
            else
                File.WriteAllBytes(target, new byte[0]);
        }

        void IPersistFile.Save(string pszFileName, bool fRemember)
        {
            CopyTo(pszFileName);
            if (fRemember)
                FullName = pszFileName;
        }

        void IPersistFile.GetClassID(out Guid pClassID) { pClassID = Guid.Empty; }

        int IPersistFile.IsDirty() { return 1; }

        void IPersistFile.Load(string pszFileName, int dwMode) { FullName = pszFileName; }

        void IPersistFile.SaveCompleted(string pszFileName) { }

        void IPersistFile.GetCurFile(out string ppszFileName) { ppszFileName = FullName; }

        internal static COMException NoneOpen(string what)
        {
            // The error Office gives for a property of the active item when none is open.
            return new COMException("No " + what + " is open.", unchecked((int)0x800A1098));
        }
    }
}
