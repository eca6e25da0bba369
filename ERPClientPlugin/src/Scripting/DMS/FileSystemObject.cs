/*
 * Base class for the script-visible file and directory wrappers. It holds the entry record, its id
 * and the script context, and offers rename, parent lookup and moving. After rename and move it
 * calls the virtual Update to re-read the entry, which subclasses extend with their own state.
 * Script conversion and .NET equality both go by id. CreateObject picks the wrapper class from the
 * entry's type, and FileSystemObjectType supplies the strings that Type reports.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using Microsoft.ClearScript;
using System;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting.DMS
{
    using Connection = MelnoTec.DMS.App.Connect.Connection;
    [NoDefaultScriptAccess]
    public abstract class FileSystemObject
    {
        [ScriptMember("type", ScriptAccess.ReadOnly)]
        public abstract string Type { get; }

        internal FileSystemObject(ScriptContext ctx, FileSystemEntry entry)
        {
            Entry = entry;
            // The id is copied out here, so it stays available after Update sets Entry to null;
            // the entry passed in must therefore not be null.
            Id = entry.Id;
            this.ScriptContext = ctx;
        }

        protected FileSystemEntry Entry { get; private set; }

        internal ScriptContext ScriptContext { get; }

        [ScriptMember("id", ScriptAccess.ReadOnly)]
        public string Id { get; }

        [ScriptMember("name")]
        public string Name
        {
            [ScriptMember()]
            get
            {
                // Falls back to "<unknown>" when the entry is gone, so log messages that use Name
                // can still be formatted.
                return Entry?.Name ?? "<unknown>";
            }
            [ScriptMember()]
            set
            {
                if (Entry == null)
                {
                    throw new Exception(tr._("No metadata information about the file or directory available. Object has been removed via fingerCRAWL."));
                }
                // The rename holds the lock; Update then runs after the lock is released and
                // re-reads the entry, so Name reflects what the connection stored.
                using (ScriptContext.Addon.Connection.AcquireLock(Id, false, false))
                {
                    ScriptContext.Addon.Connection.RenameEntry(Id, value);
                }
                Update();
            }
        }

        [ScriptMember("getParent")]
        public object GetParent()
        {
            // A missing entry or an empty parent id gives null; CreateObject also yields null when
            // the parent lookup finds nothing.
            if (string.IsNullOrEmpty(Entry?.Parent))
            {
                return null;
            }
            return CreateObject(ScriptContext, ScriptContext.Addon.Connection.GetEntries(Entry.Parent).FirstOrDefault());
        }

        [ScriptMember("moveTo")]
        public bool MoveTo(DirectoryObject dst)
        {
            try
            {
                if (Entry == null)
                {
                    throw new Exception(tr._("No metadata information about the file or directory available. Object has been removed via fingerCRAWL."));
                }
                // Update afterwards refreshes Entry, so GetParent reflects the new location.
                ScriptContext.Addon.Connection.MoveEntry(Id, null, dst.Id);
                Update();
                return true;
            }
            catch (Exception ex)
            {
                this.ScriptContext.Logging.Error(tr._("Could not move file or directory {0} to {1}: {2}", Name, dst.Path, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// valueOf and toString both return the id, so script comparisons and string concatenation
        /// work on the id.
        /// </summary>
        [ScriptMember("valueOf")]
        public virtual object ValueOf()
        {
            return Id;
        }

        [ScriptMember("toString")]
        public override string ToString()
        {
            return Id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if ((this == null) != (obj == null))
            {
                return false;
            }
            if (obj is FileSystemObject fso)
            {
                // Two wrappers are equal only if they have the same concrete class and the same
                // id; a file and a directory with one id are not equal.
                return GetType().Equals(fso.GetType()) && Id.Equals(fso.Id);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            // Hashes the id alone, in line with Equals.
            return Id?.GetHashCode() ?? 0;
        }

        protected virtual void Update()
        {
            // Entry becomes null when the id is no longer found; Id itself never changes.
            Entry = ScriptContext.Addon.Connection.GetEntries(Id).FirstOrDefault();
        }

        internal static FileSystemObject CreateObject(ScriptContext ctx, FileSystemEntry entry)
        {
            if (entry == null)
            {
                return null;
            }

            // Entry types other than Directory and File produce null.
            switch (entry.Type)
            {
                case FileSystemEntryType.Directory:
                    return new DirectoryObject(ctx, entry);
                case FileSystemEntryType.File:
                    return new FileObject(ctx, entry);
            }
            return null;
        }
    }

    /// <summary>
    /// String constants that the Type property of each wrapper returns.
    /// </summary>
    [NoDefaultScriptAccess]
    public static class FileSystemObjectType
    {
        [ScriptMember(ScriptAccess.ReadOnly)]
        public static string Directory
        {
            [ScriptMember()]
            get
            {
                return "Directory";
            }
        }

        [ScriptMember(ScriptAccess.ReadOnly)]
        public static string File
        {
            [ScriptMember()]
            get
            {
                return "File";
            }
        }
    }
}
