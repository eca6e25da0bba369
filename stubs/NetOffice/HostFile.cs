// Stand-in for NetOffice: what the stand-in Office programs share - an open document's path and name
// and writing a copy of it (the document's content is the file it was opened from), and the
// collections of open documents and windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

    /// <summary>A collection of the host (documents, windows), 1-based as Office's are, with the active item.</summary>
    public abstract class HostCollection<T> : COMObject, IEnumerable<T> where T : class
    {
        readonly List<T> m_items = new List<T>();

        public int Count { get { return m_items.Count; } }

        public T this[int index] { get { return m_items[index - 1]; } }

        internal T Active { get; set; }

        /// <summary>The item that matches, else a new one; either becomes the active one.</summary>
        internal T Activate(Func<T, bool> match, Func<T> create)
        {
            var item = m_items.FirstOrDefault(match);
            if (item == null)
                m_items.Add(item = create());
            Active = item;
            return item;
        }

        internal void Remove(T item)
        {
            m_items.Remove(item);
            if (Active == item)
                Active = m_items.LastOrDefault();
        }

        public IEnumerator<T> GetEnumerator() { return m_items.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
