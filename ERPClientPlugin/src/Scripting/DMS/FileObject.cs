/*
 * Exposes one stored file to scripts by pairing the directory entry held by the base class with a
 * file metadata record fetched from the connection. The metadata getters read that record, hand
 * dates to the script engine's own Date constructor, and fall back to null, 0 or false when no
 * record exists. Copy, delete, destroy and content updates each hold a lock on the entry id only
 * for the connection call. Failures are written to the script context log and returned as null or
 * false rather than thrown into the script. Delete and Destroy clear the record, so a later copy,
 * delete or destroy on the same object fails its metadata check and is logged.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using Microsoft.ClearScript;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting.DMS
{
    using Connection = MelnoTec.DMS.App.Connect.Connection;

    /// <summary>
    /// With NoDefaultScriptAccess, ClearScript shows scripts only the members marked with
    /// ScriptMember; the rest of the class stays host-only.
    /// </summary>
    [NoDefaultScriptAccess]
    public class FileObject : FileSystemObject
    {
        /// <summary>
        /// File metadata record; null when the connection returned no record for the id, or after a
        /// successful delete or destroy.
        /// </summary>
        private FileDataInfo m_fdi;

        /// <summary>
        /// Used when the caller already holds the metadata, which saves the GetFiles round trip the
        /// other constructor makes.
        /// </summary>
        internal FileObject(ScriptContext ctx, FileSystemEntry entry, FileDataInfo fdi) : base(ctx, entry)
        {
            m_fdi = fdi;
        }

        internal FileObject(ScriptContext ctx, FileSystemEntry entry) : base(ctx, entry)
        {
            // Takes the first record returned for the entry id, or null if there is none.
            m_fdi = ScriptContext.Addon.Connection.GetFiles(entry.Id).FirstOrDefault();
        }

        [ScriptMember("type", ScriptAccess.ReadOnly)]
        public override string Type
        {
            [ScriptMember()]
            get
            {
                return FileSystemObjectType.File;
            }
        }

        /// <summary>
        /// The base refreshes the directory entry first; the metadata is then re-read by the id of
        /// the current record.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            m_fdi = ScriptContext.Addon.Connection.GetFiles(m_fdi.Id).FirstOrDefault();
        }

        [ScriptMember("created")]
        public object Created
        {
            [ScriptMember()]
            get
            {
                // The DateTime is turned into UTC ticks and passed to the script-side Date
                // constructor through Invoke, so scripts get a native Date object.
                return m_fdi != null ? ScriptContext.Invoke("Date", JSModelContext.UTCTicksFromDateTime(m_fdi.Created)) : null;
            }
        }

        [ScriptMember("createdBy")]
        public string CreatedBy
        {
            [ScriptMember()]
            get
            {
                return m_fdi?.CreatedBy;
            }
        }

        [ScriptMember("createdOnBehalfOf")]
        public string CreatedOnBehalfOf
        {
            [ScriptMember()]
            get
            {
                return m_fdi?.CreatedOnBehalfOf;
            }
        }

        [ScriptMember("modified")]
        public object Modified
        {
            [ScriptMember()]
            get
            {
                // The null-conditional read yields null both when there is no record and when the
                // record has no modification date, and both cases return null.
                DateTime? modified = m_fdi?.Modified;
                return modified.HasValue ? ScriptContext.Invoke("Date", JSModelContext.UTCTicksFromDateTime(modified)) : null;
            }
        }

        [ScriptMember("modifiedBy")]
        public string ModifiedBy
        {
            [ScriptMember()]
            get
            {
                return m_fdi?.ModifiedBy;
            }
        }

        [ScriptMember("modifiedOnBehalfOf")]
        public string ModifiedOnBehalfOf
        {
            [ScriptMember()]
            get
            {
                return m_fdi?.ModifiedOnBehalfOf;
            }
        }

        [ScriptMember("archived")]
        public object Archived
        {
            [ScriptMember()]
            get
            {
                DateTime? modified = m_fdi?.Modified;
                return modified.HasValue ? ScriptContext.Invoke("Date", JSModelContext.UTCTicksFromDateTime(modified)) : null;
            }
        }

        [ScriptMember("archivedBy")]
        public string ArchivedBy
        {
            [ScriptMember()]
            get
            {
                return m_fdi?.CreatedBy;
            }
        }

        [ScriptMember("archivedOnBehalfOf")]
        public string ArchivedOnBehalfOf
        {
            [ScriptMember()]
            get
            {
                return m_fdi?.CreatedOnBehalfOf;
            }
        }

        [ScriptMember("expirationDate")]
        public object ExpirationDate
        {
            [ScriptMember()]
            get
            {
                DateTime? expirationDate = m_fdi?.ExpirationDate;
                // Same conversion as for Created; a file without an expiration date gives null.
                return expirationDate.HasValue ? ScriptContext.Invoke("Date", JSModelContext.UTCTicksFromDateTime(expirationDate)) : null;
            }
        }

        [ScriptMember("size")]
        public long Size
        {
            [ScriptMember()]
            get
            {
                // A missing record reports 0, so the size limit in ReadTextFile does not stop such
                // a file.
                return m_fdi?.Size ?? 0;
            }
        }

        [ScriptMember("hash")]
        public string Hash
        {
            [ScriptMember()]
            get
            {
                return m_fdi?.Hash;
            }
        }

        [ScriptMember("path")]
        public string Path
        {
            [ScriptMember()]
            get
            {
                return m_fdi?.Path;
            }
        }

        [ScriptMember("onLastVersion")]
        public bool OnLastVersion
        {
            [ScriptMember()]
            get
            {
                // Reports false when no metadata is loaded.
                return m_fdi?.OnLastVersion ?? false;
            }
        }

        /// <summary>
        /// Copies the file into dst, keeping the current file name unless destinationName is given.
        /// Null comes back when the copy yields no id, the new entry cannot be found, or anything
        /// throws.
        /// </summary>
        [ScriptMember("copyTo")]
        public FileObject CopyTo(DirectoryObject dst, string destinationName = null)
        {
            try
            {
                if (m_fdi == null)
                {
                    throw new Exception("No metadata information about the file available. Object has been removed via fingerCRAWL.");
                }
                string newId = null;
                // The lock is on the source id and is released as soon as CopyEntry returns,
                // before the new entry is looked up.
                using (ScriptContext.Addon.Connection.AcquireLock(Id, false, false))
                {
                    newId = ScriptContext.Addon.Connection.CopyEntry(Id, dst.Id, destinationName ?? m_fdi.Name);
                }
                if (newId == null)
                {
                    return null;
                }
                FileSystemEntry entry = ScriptContext.Addon.Connection.GetEntries(newId).FirstOrDefault();
                if (entry == null)
                {
                    return null;
                }
                // This constructor loads the copy's own metadata, so the returned object does not
                // share the source's record.
                return new FileObject(ScriptContext, entry);
            }
            catch (Exception ex)
            {
                this.ScriptContext.Logging.Error(tr._("Could not copy file {0} (destination {1}): {2}", Name, dst.Path, ex.Message));
                return null;
            }
        }

        [ScriptMember("delete")]
        public bool Delete()
        {
            try
            {
                if (m_fdi == null)
                {
                    throw new Exception(tr._("No metadata information about the file available. Object has been removed via fingerCRAWL."));
                }
                // The record is cleared inside the lock and only after RemoveFile returns, so a
                // failed removal leaves the object usable.
                using (ScriptContext.Addon.Connection.AcquireLock(Id, false, false))
                {
                    ScriptContext.Addon.Connection.RemoveFile(Id, true);
                    m_fdi = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ScriptContext.Logging.Error(tr._("Could not delete file {0}: {1}", Name, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Two overloads share the script name "destroy"; a script call without an argument reaches
        /// the one that passes a null comment.
        /// </summary>
        [ScriptMember("destroy")]
        public bool Destroy()
        {
            return Destroy(null);
        }

        [ScriptMember("destroy")]
        public bool Destroy(string comment)
        {
            try
            {
                if (m_fdi == null)
                {
                    throw new Exception(tr._("No metadata information about the file available. Object has been removed via fingerCRAWL."));
                }
                using (ScriptContext.Addon.Connection.AcquireLock(Id, false, false))
                {
                    ScriptContext.Addon.Connection.DestroyFile(Id, true, comment);
                    m_fdi = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ScriptContext.Logging.Error(tr._("Could not destroy file {0}: {1}", Name, ex.Message));
                return false;
            }
        }

        [ScriptMember("updateFileText")]
        public bool UpdateTextFile(string content)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // A null content writes an empty file. Encoding.GetBytes adds no byte order
                    // mark, and a character such as "ä" becomes two bytes.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content ?? String.Empty);
                    stream.Write(bytes, 0, bytes.Length);
                    // Write leaves the position at the end, so the stream is rewound for a reader
                    // that starts at the current position.
                    stream.Seek(0, SeekOrigin.Begin);
                    using (ScriptContext.Addon.Connection.AcquireLock(Id, false, false))
                    {
                        ScriptContext.Addon.Connection.UpdateFile(Id, stream);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ScriptContext.Logging.Error(tr._("Could not update content of file {0}: {1}", Name, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// The script-supplied stream is passed through as it is, at its current position, and this
        /// method does not dispose it.
        /// </summary>
        [ScriptMember("updateFile")]
        public bool UpdateFile(Stream stream)
        {
            try
            {
                using (ScriptContext.Addon.Connection.AcquireLock(Id, false, false))
                {
                    ScriptContext.Addon.Connection.UpdateFile(Id, stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ScriptContext.Logging.Error(tr._("Could not update content of file {0}: {1}", Name, ex.Message));
                return false;
            }
        }

        [ScriptMember("readFileText")]
        public string ReadTextFile()
        {
            // 16777216 is 16 × 1024 × 1024 bytes, checked against the metadata size before any
            // download starts.
            if (Size > 16777216)
            {
                // Maximum is 16 MB, otherwise things would be silly.
                this.ScriptContext.Logging.Error(tr._("File {0} is larger than 16 MB. You cannot read it via readFileText method.", Name));
                return null;
            }
            Stream stream = ReadFile();
            if (stream == null)
            {
                return null;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // CopyTo blocks until the download task finishes the pipe; an error handed to the
                // pipe is thrown here and is not caught in this method.
                stream.CopyTo(ms);
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        [ScriptMember("readFile")]
        public Stream ReadFile()
        {
            // The download runs on a worker task and the stream is returned at once; a download
            // error ends the pipe and is thrown to the reader once the data before it is read.
            var pipeStream = new MelnoTec.DMS.Connection.PipeStreamEx();
            Task.Run(() =>
            {
                try
                {
                    // The download runs on a thread-pool thread and reads m_fdi at the moment it
                    // starts.
                    ScriptContext.Addon.Connection.DownloadToStream(m_fdi, pipeStream);
                }
                catch (Exception ex)
                {
                    // Handing the exception to the pipe is what lets the reader see the failure;
                    // the general log then records it, since it happened off the caller's thread.
                    pipeStream.ThrowException(ex);
                    Logging.WriteException(ex);
                }
            });
            return pipeStream;
        }
    }
}
