using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows;
using ComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace MelnoTec.Common
{
    /// <summary>
    /// A file dropped or pasted without a place on disk (a mail or an attachment dragged from a mail program): its
    /// descriptor, and the data object and position its content is read from.
    /// </summary>
    public class OutlookDataFile
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FileExtension { get; set; }
        public ulong Size { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }

        internal OutlookDataObjectWpf Owner { get; set; }
        internal int Index { get; set; }

        /// <summary>
        /// Writes the file's content to path: a copy of FilePath where the file has one, else its "FileContents".
        /// </summary>
        public void WriteFile(string path)
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                File.Copy(FilePath, path, true);
                return;
            }

            using (var content = Owner?.GetData(OutlookDataObjectWpf.PropertyMapiDirectFileName, Index, this) ?? throw new FileNotFoundException(FileName))
            using (var file = File.Create(path))
            {
                content.CopyTo(file);
            }
        }
    }

    /// <summary>
    /// Reads files dropped or pasted as virtual files (WPF data object): the file group descriptor ("FileGroupDescriptorW",
    /// "FileGroupDescriptor") as OutlookDataFile[], and each file's content ("FileContents" at the file's index) as a
    /// stream; a plain file drop is read from its path.
    /// </summary>
    public class OutlookDataObjectWpf
    {
        /// <summary>
        /// The format under which a file's content is read (GetData(format, index, file)).
        /// </summary>
        public const string PropertyMapiDirectFileName = "FileContents";

        private const uint FD_FILESIZE = 0x40;
        private readonly System.Windows.IDataObject m_data;

        public OutlookDataObjectWpf(System.Windows.IDataObject data)
        {
            m_data = data;
        }

        /// <summary>
        /// The file descriptors for "FileGroupDescriptorW", "FileGroupDescriptor" and "FileContents" (from whichever
        /// descriptor the data holds), any other format as the data object gives it.
        /// </summary>
        public object GetData(string format)
        {
            if (format == "FileContents")
            {
                format = m_data.GetDataPresent("FileGroupDescriptorW") ? "FileGroupDescriptorW" : "FileGroupDescriptor";
            }

            if (format != "FileGroupDescriptorW" && format != "FileGroupDescriptor")
            {
                return m_data.GetData(format);
            }

            var stream = m_data.GetData(format) as Stream;
            if (stream == null)
            {
                return null;
            }

            bool unicode = format == "FileGroupDescriptorW";
            var reader = new BinaryReader(stream);
            int count = reader.ReadInt32();
            var files = new OutlookDataFile[count];
            for (int i = 0; i < count; i++)
            {
                // FILEDESCRIPTOR: flags, clsid, sizel, pointl, attributes, three FILETIMEs, size (high, low), name
                uint flags = reader.ReadUInt32();
                reader.ReadBytes(16 + 8 + 8 + 4);
                var file = new OutlookDataFile { Owner = this, Index = i };
                file.CreationTime = DateTime.FromFileTime(reader.ReadInt64());
                file.LastAccessTime = DateTime.FromFileTime(reader.ReadInt64());
                file.LastWriteTime = DateTime.FromFileTime(reader.ReadInt64());
                ulong high = reader.ReadUInt32();
                ulong low = reader.ReadUInt32();
                file.Size = (flags & FD_FILESIZE) != 0 ? high << 32 | low : 0;
                byte[] name = reader.ReadBytes(unicode ? 520 : 260);
                file.FileName = (unicode ? Encoding.Unicode.GetString(name) : Encoding.Default.GetString(name)).Split('\0')[0];
                files[i] = file;
            }

            return files;
        }

        /// <summary>
        /// The content of the file at index: the data object's format (a COM stream, memory or storage) at that index,
        /// or, for a plain file drop, the file at that position of the dropped paths.
        /// </summary>
        public Stream GetData(string format, int index, OutlookDataFile file)
        {
            if (!m_data.GetDataPresent(format) && m_data.GetData(DataFormats.FileDrop) is string[] paths && index < paths.Length)
            {
                return File.OpenRead(paths[index]);
            }

            var formatEtc = new FORMATETC
            {
                cfFormat = (short)DataFormats.GetDataFormat(format).Id,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_HGLOBAL | TYMED.TYMED_ISTORAGE
            };
            ((ComDataObject)m_data).GetData(ref formatEtc, out STGMEDIUM medium);
            try
            {
                switch (medium.tymed)
                {
                    case TYMED.TYMED_ISTREAM:
                        return ReadStream((IStream)Marshal.GetObjectForIUnknown(medium.unionmember));
                    case TYMED.TYMED_HGLOBAL:
                        var size = (int)GlobalSize(medium.unionmember);
                        var bytes = new byte[size];
                        Marshal.Copy(GlobalLock(medium.unionmember), bytes, 0, size);
                        GlobalUnlock(medium.unionmember);
                        return new MemoryStream(bytes);
                    case TYMED.TYMED_ISTORAGE:
                        // a mail as a compound file: copied into a storage in memory and read as one stream
                        var storage = (IStorage)Marshal.GetObjectForIUnknown(medium.unionmember);
                        Marshal.ThrowExceptionForHR(CreateILockBytesOnHGlobal(IntPtr.Zero, true, out ILockBytes lockBytes));
                        Marshal.ThrowExceptionForHR(StgCreateDocfileOnILockBytes(lockBytes, 0x1012, 0, out IStorage copy));
                        storage.CopyTo(0, null, IntPtr.Zero, copy);
                        copy.Commit(0);
                        lockBytes.Stat(out STATSTG stat, 1);
                        var content = new byte[stat.cbSize];
                        lockBytes.ReadAt(0, content, content.Length, IntPtr.Zero);
                        Marshal.ReleaseComObject(copy);
                        Marshal.ReleaseComObject(lockBytes);
                        Marshal.ReleaseComObject(storage);
                        return new MemoryStream(content);
                    default:
                        return null;
                }
            }
            finally
            {
                ReleaseStgMedium(ref medium);
            }
        }

        private static Stream ReadStream(IStream source)
        {
            var result = new MemoryStream();
            var buffer = new byte[81920];
            IntPtr read = Marshal.AllocCoTaskMem(sizeof(int));
            try
            {
                while (true)
                {
                    source.Read(buffer, buffer.Length, read);
                    int count = Marshal.ReadInt32(read);
                    if (count <= 0)
                    {
                        break;
                    }
                    result.Write(buffer, 0, count);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(read);
                Marshal.ReleaseComObject(source);
            }
            result.Position = 0;
            return result;
        }

        [ComImport, Guid("0000000A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ILockBytes
        {
            void ReadAt(long offset, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, int count, IntPtr read);
            void WriteAt(long offset, IntPtr buffer, int count, IntPtr written);
            void Flush();
            void SetSize(long size);
            void LockRegion(long offset, long count, int lockType);
            void UnlockRegion(long offset, long count, int lockType);
            void Stat(out STATSTG stat, int flag);
        }

        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStorage
        {
            void CreateStream(string name, int mode, int reserved1, int reserved2, out IStream stream);
            void OpenStream(string name, IntPtr reserved1, int mode, int reserved2, out IStream stream);
            void CreateStorage(string name, int mode, int reserved1, int reserved2, out IStorage storage);
            void OpenStorage(string name, IStorage priority, int mode, IntPtr exclude, int reserved, out IStorage storage);
            void CopyTo(int excludeCount, [MarshalAs(UnmanagedType.LPArray)] Guid[] exclude, IntPtr excludeNames, IStorage destination);
            void MoveElementTo(string name, IStorage destination, string newName, int flags);
            void Commit(int flags);
        }

        [DllImport("ole32.dll")]
        private static extern int CreateILockBytesOnHGlobal(IntPtr global, bool deleteOnRelease, out ILockBytes lockBytes);

        [DllImport("ole32.dll")]
        private static extern int StgCreateDocfileOnILockBytes(ILockBytes lockBytes, int mode, int reserved, out IStorage storage);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM medium);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr memory);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr memory);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr memory);
    }
}
