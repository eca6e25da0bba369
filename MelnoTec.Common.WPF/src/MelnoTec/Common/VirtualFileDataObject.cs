using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows;
using DataFormats = System.Windows.Forms.DataFormats;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace MelnoTec.Common
{
    /// <summary>
    /// Data object for the clipboard and for drag and drop with files that are not on disk: the target gets a file
    /// descriptor for each file ("FileGroupDescriptorW") and asks for each file's content ("FileContents") when it
    /// pastes or drops, beside the other formats set here. With IsAsynchronous the target may pull the contents on a
    /// thread of its own after the paste or drop has returned; the start and end actions tell when it does.
    /// </summary>
    public sealed class VirtualFileDataObject : IDataObject, IAsyncOperation
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int DV_E_FORMATETC = unchecked((int)0x80040064);
        private const int DV_E_TYMED = unchecked((int)0x80040069);
        private const int DATA_S_SAMEFORMATETC = 0x00040130;
        private const int OLE_E_ADVISENOTSUPPORTED = unchecked((int)0x80040003);
        private const int DRAGDROP_S_DROP = 0x00040100;
        private const int DRAGDROP_S_CANCEL = 0x00040101;
        private const int DRAGDROP_S_USEDEFAULTCURSORS = 0x00040102;
        /// <summary>
        /// These flags tell the target which fields of a FILEDESCRIPTORW hold values.
        /// </summary>
        private const uint FD_WRITESTIME = 0x20;
        private const uint FD_FILESIZE = 0x40;
        private const uint FD_PROGRESSUI = 0x4000;
        private const uint FD_UNICODE = 0x80000000;

        private readonly Action<VirtualFileDataObject> m_startAction;
        private readonly Action<VirtualFileDataObject> m_endAction;
        private readonly List<DataEntry> m_entries = new List<DataEntry>();
        /// <summary>
        /// This is true between StartOperation and EndOperation, and InOperation reports it.
        /// </summary>
        private bool m_inOperation;

        /// <param name="startAction">called when the target starts to pull the data (asynchronous mode)</param>
        /// <param name="endAction">called when it has finished or given up</param>
        public VirtualFileDataObject(Action<VirtualFileDataObject> startAction, Action<VirtualFileDataObject> endAction)
        {
            m_startAction = startAction;
            m_endAction = endAction;
        }

        /// <summary>
        /// A file of the data object: its name, size and change time, and how its content is had - written into a
        /// stream (CopyToStream) or read from a COM stream (GetIStream).
        /// </summary>
        public sealed class FileDescriptor
        {
            public string Name { get; set; }
            public long? Length { get; set; }
            public DateTime? ChangeTimeUtc { get; set; }
            public Action<Stream> CopyToStream { get; set; }
            public Func<IStream> GetIStream { get; set; }
        }

        /// <summary>
        /// The target may also set this through SetAsyncMode.
        /// </summary>
        public bool IsAsynchronous { get; set; }

        /// <summary>
        /// The effect a paste should have (copy or move), as the shell's "Preferred DropEffect".
        /// </summary>
        public DragDropEffects? PreferredDropEffect
        {
            // The shell reads a 4-byte effect value. Null removes the format.
            set { SetData((short)DataFormats.GetFormat("Preferred DropEffect").Id, value.HasValue ? BitConverter.GetBytes((int)value.Value) : null); }
        }

        /// <summary>
        /// Sets the data of a clipboard format; null removes it.
        /// </summary>
        public void SetData(short dataFormat, byte[] data)
        {
            // Setting a format replaces any earlier data of that format.
            m_entries.RemoveAll(e => e.Format == dataFormat);
            if (data != null)
            {
                // Index -1 answers any lindex. The array is captured, not copied, so later changes
                // to it reach the target.
                m_entries.Add(new DataEntry(dataFormat, -1, TYMED.TYMED_HGLOBAL, () => data));
            }
        }

        /// <summary>
        /// Sets the files: their descriptors and, for each, its content.
        /// </summary>
        public void SetData(IEnumerable<FileDescriptor> fileDescriptors)
        {
            // The files are taken once, so the descriptors and the content indices come from the
            // same list. Index i is the lindex the target asks with.
            FileDescriptor[] files = fileDescriptors.ToArray();
            short descriptorFormat = (short)DataFormats.GetFormat("FileGroupDescriptorW").Id;
            short contentsFormat = (short)DataFormats.GetFormat("FileContents").Id;
            // An earlier file set is removed entirely, so no stale contents entries remain.
            m_entries.RemoveAll(e => e.Format == descriptorFormat || e.Format == contentsFormat);
            byte[] descriptors = GetFileGroupDescriptor(files);
            m_entries.Add(new DataEntry(descriptorFormat, -1, TYMED.TYMED_HGLOBAL, () => descriptors));
            for (int i = 0; i < files.Length; i++)
            {
                FileDescriptor file = files[i];
                if (file.GetIStream != null)
                {
                    // GetIStream wins when both ways are set.
                    m_entries.Add(new DataEntry(contentsFormat, i, TYMED.TYMED_ISTREAM, () => file.GetIStream()));
                }
                else
                {
                    // The content is built in memory each time the target asks. Without
                    // CopyToStream the file is empty.
                    m_entries.Add(new DataEntry(contentsFormat, i, TYMED.TYMED_HGLOBAL, () =>
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            file.CopyToStream?.Invoke(stream);
                            return stream.ToArray();
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Drags the data object; from dragSource (which then gets WPF's drag events) or, without one, straight
        /// through OLE. Returns the effect of the drop.
        /// </summary>
        public static DragDropEffects DoDragDrop(VirtualFileDataObject dataObject, DragDropEffects allowedEffects, DependencyObject dragSource)
        {
            if (dragSource != null)
            {
                // The casts rely on the WinForms and WPF effect flags having the same values.
                return (DragDropEffects)System.Windows.DragDrop.DoDragDrop(dragSource, dataObject, (System.Windows.DragDropEffects)allowedEffects);
            }
            int hr = OleDoDragDrop(dataObject, new DropSource(), (int)allowedEffects, out int effect);
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            // Failures throw. Any success other than a drop, such as a cancel, gives None.
            return hr == DRAGDROP_S_DROP ? (DragDropEffects)effect : DragDropEffects.None;
        }

        /// <summary>
        /// FILEGROUPDESCRIPTORW: the count, then a FILEDESCRIPTORW (592 bytes) for each file.
        /// </summary>
        private static byte[] GetFileGroupDescriptor(FileDescriptor[] files)
        {
            // Two files give 4 + 2 × 592 = 1188 bytes.
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(files.Length);
                foreach (FileDescriptor file in files)
                {
                    writer.Write(FD_UNICODE | FD_PROGRESSUI | (file.Length.HasValue ? FD_FILESIZE : 0) | (file.ChangeTimeUtc.HasValue ? FD_WRITESTIME : 0));
                    // These fields are zero because their flags are never set.
                    writer.Write(new byte[16 + 8 + 8 + 4 + 8 + 8]); // clsid, sizel, pointl, attributes, creation and access time
                    writer.Write(file.ChangeTimeUtc.HasValue ? file.ChangeTimeUtc.Value.ToFileTimeUtc() : 0L);
                    long length = file.Length ?? 0;
                    // nFileSizeHigh comes before nFileSizeLow. For example, 0x140000000 bytes give
                    // high 1 and low 0x40000000.
                    writer.Write((uint)(length >> 32));
                    writer.Write((uint)length);
                    // The last of the 260 chars always stays zero, so the name is terminated.
                    // Longer names are cut to 259 chars.
                    char[] name = new char[260];
                    string fileName = file.Name ?? string.Empty;
                    fileName.CopyTo(0, name, 0, Math.Min(fileName.Length, name.Length - 1));
                    // UTF-16 gives 520 bytes, which completes the 592-byte entry.
                    writer.Write(Encoding.Unicode.GetBytes(name));
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        private DataEntry Find(ref FORMATETC format, out int result)
        {
            int cf = format.cfFormat;
            int index = format.lindex;
            TYMED tymed = format.tymed;
            // An entry with index -1 matches every lindex. Contents entries match only their own
            // file.
            DataEntry[] entries = m_entries.Where(e => e.Format == cf && (e.Index == -1 || e.Index == index)).ToArray();
            DataEntry entry = entries.FirstOrDefault(e => (tymed & e.Tymed) != 0);
            // DV_E_TYMED means the format exists, but not in a medium the caller accepts.
            // DV_E_FORMATETC means the format is absent.
            result = entry != null ? S_OK : entries.Length > 0 ? DV_E_TYMED : DV_E_FORMATETC;
            return entry;
        }

        #region IDataObject

        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            medium = new STGMEDIUM();
            DataEntry entry = Find(ref format, out int result);
            if (entry == null)
            {
                Marshal.ThrowExceptionForHR(result);
            }
            // The data is produced on every call, so file contents run CopyToStream or GetIStream
            // again each time.
            object data = entry.GetData();
            if (entry.Tymed == TYMED.TYMED_ISTREAM)
            {
                medium.tymed = TYMED.TYMED_ISTREAM;
                // pUnkForRelease stays null, so the receiver owns and releases the interface
                // pointer or HGLOBAL.
                medium.unionmember = Marshal.GetComInterfaceForObject(data, typeof(IStream));
            }
            else
            {
                byte[] bytes = (byte[])data;
                medium.tymed = TYMED.TYMED_HGLOBAL;
                medium.unionmember = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, medium.unionmember, bytes.Length);
            }
        }

        public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium)
        {
            throw new NotImplementedException();
        }

        public int QueryGetData(ref FORMATETC format)
        {
            Find(ref format, out int result);
            return result;
        }

        public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut)
        {
            formatOut = formatIn;
            formatOut.ptd = IntPtr.Zero;
            // This tells the caller to use the FORMATETC it passed.
            return DATA_S_SAMEFORMATETC;
        }

        /// <summary>
        /// The target's answers (such as the effect performed) are taken and let go.
        /// </summary>
        public void SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release)
        {
            // The medium belongs to this object only when release is set; otherwise the caller
            // keeps it.
            if (release)
            {
                ReleaseStgMedium(ref medium);
            }
        }

        public IEnumFORMATETC EnumFormatEtc(DATADIR direction)
        {
            if (direction != DATADIR.DATADIR_GET)
            {
                throw new NotImplementedException();
            }
            // There is one entry per format, with all its mediums combined. lindex is -1 even for
            // the per-file contents.
            FORMATETC[] formats = m_entries.GroupBy(e => e.Format).Select(g => new FORMATETC
            {
                cfFormat = g.Key,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = -1,
                tymed = g.Aggregate(TYMED.TYMED_NULL, (t, e) => t | e.Tymed)
            }).ToArray();
            return new FormatEnumerator(formats, 0);
        }

        public int DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection)
        {
            connection = 0;
            return OLE_E_ADVISENOTSUPPORTED;
        }

        public void DUnadvise(int connection)
        {
            Marshal.ThrowExceptionForHR(OLE_E_ADVISENOTSUPPORTED);
        }

        public int EnumDAdvise(out IEnumSTATDATA enumAdvise)
        {
            enumAdvise = null;
            return OLE_E_ADVISENOTSUPPORTED;
        }

        #endregion

        #region IAsyncOperation

        void IAsyncOperation.SetAsyncMode(int fDoOpAsync)
        {
            // The target calls this to ask for asynchronous pulling.
            IsAsynchronous = fDoOpAsync != 0;
        }

        void IAsyncOperation.GetAsyncMode(out int pfIsOpAsync)
        {
            pfIsOpAsync = IsAsynchronous ? 1 : 0;
        }

        void IAsyncOperation.StartOperation(IBindCtx pbcReserved)
        {
            m_inOperation = true;
            m_startAction?.Invoke(this);
        }

        void IAsyncOperation.InOperation(out int pfInAsyncOp)
        {
            pfInAsyncOp = m_inOperation ? 1 : 0;
        }

        void IAsyncOperation.EndOperation(int hResult, IBindCtx pbcReserved, uint dwEffects)
        {
            // This runs on success and on failure alike. hResult and dwEffects are not passed to
            // the end action.
            m_inOperation = false;
            m_endAction?.Invoke(this);
        }

        #endregion

        private sealed class DataEntry
        {
            public DataEntry(short format, int index, TYMED tymed, Func<object> getData)
            {
                Format = format;
                Index = index;
                Tymed = tymed;
                GetData = getData;
            }

            public short Format { get; }
            public int Index { get; }
            public TYMED Tymed { get; }
            public Func<object> GetData { get; }
        }

        private sealed class FormatEnumerator : IEnumFORMATETC
        {
            private readonly FORMATETC[] m_formats;
            private int m_index;

            public FormatEnumerator(FORMATETC[] formats, int index)
            {
                m_formats = formats;
                m_index = index;
            }

            public int Next(int celt, FORMATETC[] rgelt, int[] pceltFetched)
            {
                int fetched = 0;
                while (fetched < celt && m_index < m_formats.Length)
                {
                    rgelt[fetched++] = m_formats[m_index++];
                }
                if (pceltFetched != null && pceltFetched.Length > 0)
                {
                    pceltFetched[0] = fetched;
                }
                // S_FALSE for fewer than requested tells the caller the enumeration has ended.
                return fetched == celt ? S_OK : S_FALSE;
            }

            public int Skip(int celt)
            {
                m_index += celt;
                // Skipping past the end returns S_FALSE and leaves Next with nothing to return
                // until Reset.
                return m_index <= m_formats.Length ? S_OK : S_FALSE;
            }

            public int Reset()
            {
                m_index = 0;
                return S_OK;
            }

            public void Clone(out IEnumFORMATETC newEnum)
            {
                // The clone shares the format array and starts at the current position.
                newEnum = new FormatEnumerator(m_formats, m_index);
            }
        }

        [ComImport]
        [Guid("00000121-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IDropSource
        {
            [PreserveSig]
            int QueryContinueDrag(int fEscapePressed, int grfKeyState);

            [PreserveSig]
            int GiveFeedback(int dwEffect);
        }

        /// <summary>
        /// Ends the drag with a drop when the left button is let go, or cancels it on Escape.
        /// </summary>
        private sealed class DropSource : IDropSource
        {
            private const int MK_LBUTTON = 0x1;

            public int QueryContinueDrag(int fEscapePressed, int grfKeyState)
            {
                if (fEscapePressed != 0)
                {
                    return DRAGDROP_S_CANCEL;
                }
                // The drag drops as soon as the left button is up.
                return (grfKeyState & MK_LBUTTON) == 0 ? DRAGDROP_S_DROP : S_OK;
            }

            public int GiveFeedback(int dwEffect)
            {
                // The system shows its standard drag cursors.
                return DRAGDROP_S_USEDEFAULTCURSORS;
            }
        }

        [DllImport("ole32.dll", EntryPoint = "DoDragDrop")]
        private static extern int OleDoDragDrop(IDataObject pDataObj, IDropSource pDropSource, int dwOKEffects, out int pdwEffect);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);
    }
}
