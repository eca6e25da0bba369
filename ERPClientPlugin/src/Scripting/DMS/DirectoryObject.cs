/*
 * Exposes a DMS folder to ClearScript scripts, with only members marked ScriptMember visible
 * because the class opts out of default script access. Each instance pairs a file-system entry
 * with cached folder metadata fetched from the add-on connection. The metadata getters read that
 * cache and hand dates to the script's moment function. Navigation and creation methods resolve
 * slash- or backslash-separated relative paths one segment at a time and can create missing
 * folders along the way. GetFile, GetDirectory, CreateDirectory, CreateFile and Delete catch
 * failures, log them through the script context and return null or false instead of throwing into
 * the script.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting.DMS
{
    [NoDefaultScriptAccess]
    public class DirectoryObject : FileSystemObject
    {
        /// <summary>
        /// Cached folder metadata; null when the lookup found nothing or after Delete, and then the
        /// metadata getters return null.
        /// </summary>
        private FolderInfo m_fi;

        /// <summary>
        /// Used when the caller already holds the folder metadata, as the listing methods do, so no
        /// extra GetFolders call is made.
        /// </summary>
        internal DirectoryObject( ScriptContext ctx , FileSystemEntry entry , FolderInfo fi )
            : base( ctx , entry )
        {
            this.m_fi = fi;
        }

        /// <summary>
        /// Fetches the metadata for the entry's id itself; if the connection returns none, m_fi
        /// stays null.
        /// </summary>
        internal DirectoryObject( ScriptContext ctx , FileSystemEntry entry )
            : base( ctx , entry )
        {
            this.m_fi = this.ScriptContext.Addon.Connection.GetFolders( new string[] { entry.Id } ).FirstOrDefault();
        }

        [ScriptMember( "type" , ScriptAccess.ReadOnly )]
        public override string Type
        {
            [ScriptMember]
            get
            {
                return FileSystemObjectType.Directory;
            }
        }

        /// <summary>
        /// Refreshes the base state first, then re-reads the folder metadata by the cached folder
        /// id.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            this.m_fi = this.ScriptContext.Addon.Connection.GetFolders( new string[] { this.m_fi.Id } ).FirstOrDefault();
        }

        [ScriptMember( "created" )]
        public object Created
        {
            [ScriptMember]
            get
            {
                if( this.m_fi == null )
                    return null;
                // The UTC tick count is passed to the script's moment function, and whatever that
                // function builds is returned to the script.
                return this.ScriptContext.Invoke("moment", JSModelContext.UTCTicksFromDateTime( this.m_fi.Created ));
            }            
        }

        [ScriptMember( "createdBy" )]
        public string CreatedBy
        {
            [ScriptMember]
            get { return this.m_fi?.CreatedBy; }            
        }

        [ScriptMember( "createdOnBehalfOf" )]
        public string CreatedOnBehalfOf
        {
            [ScriptMember]
            get { return this.m_fi?.CreatedOnBehalfOf; }            
        }

        [ScriptMember( "modified" )]
        public object Modified
        {
            [ScriptMember]
            get
            {
                // The null-conditional makes a missing metadata cache produce null here, which is
                // returned instead of calling into the script.
                var dt = this.m_fi?.Modified;
                if( dt == null )
                    return null;
                return this.ScriptContext.Invoke("moment", JSModelContext.UTCTicksFromDateTime(dt));
            }
        }

        [ScriptMember( "modifiedBy" )]
        public string ModifiedBy
        {
            [ScriptMember]
            get { return this.m_fi?.ModifiedBy; }
        }

        [ScriptMember( "modifiedOnBehalfOf" )]
        public string ModifiedOnBehalfOf
        {
            [ScriptMember]
            get { return this.m_fi?.ModifiedOnBehalfOf; }
        }

        [ScriptMember( "path" )]
        public string Path
        {
            [ScriptMember]
            get { return this.m_fi?.Path; }
        }

        [ScriptMember("getChildren")]
        public JSListWrapper<FileSystemObject> GetChildren()
        {
            // Lists both folders and files, then fetches folder and file metadata in two batch
            // calls keyed by id; ToDictionary throws if the connection returns an id twice.
            var childEntries = this.ScriptContext.Addon.Connection.GetChildEntries( this.Entry.Id,
                FileSystemEntryType.Directory | FileSystemEntryType.File).Entries;

            var fir = this.ScriptContext.Addon.Connection.GetFolders(
                    childEntries.Where( a => a.Type == FileSystemEntryType.Directory ).Select( a => a.Id ).ToArray()
                    ).ToDictionary( a => a.Id );

            var fidsr = this.ScriptContext.Addon.Connection.GetFiles(
                childEntries.Where( a => a.Type == FileSystemEntryType.File ).Select( a => a.Id ).ToArray()
                ).ToDictionary( a => a.Id );

            if( childEntries == null )
                return null;
            // Entries with metadata in neither batch are dropped. An entry found among the folders
            // becomes a DirectoryObject built with its cached metadata, and every other kept entry
            // becomes a FileObject; e.g. children A (folder) and b.txt (file) yield one of each.
            return childEntries.Where( a => fir.ContainsKey( a.Id ) || fidsr.ContainsKey( a.Id ) ).Select( a =>
            {
                if( !fir.ContainsKey( a.Id ) )
                    return new Scripting.DMS.FileObject( this.ScriptContext , a , fidsr[a.Id] ) as DMS.FileSystemObject;
                else
                    return new Scripting.DMS.DirectoryObject( this.ScriptContext, a, fir[a.Id] );

            } ).ToJSList<FileSystemObject>();
        }

        [ScriptMember( "getFiles" )]
        public JSListWrapper<FileObject> GetFiles()
        {
            // Only file entries are requested, and the Type check below filters them again before
            // each is paired with its metadata.
            var childEntries = this.ScriptContext.Addon.Connection.GetChildEntries( this.Entry.Id,
                    FileSystemEntryType.File ).Entries;

            var fidsr = this.ScriptContext.Addon.Connection.GetFiles(
                    childEntries.Select( a => a.Id ).ToArray()
                    ).ToDictionary( a => a.Id );

            if( childEntries == null )
                return null;
            return childEntries.Where( a => a.Type == FileSystemEntryType.File && fidsr.ContainsKey( a.Id ) )
                .Select( a => new Scripting.DMS.FileObject( this.ScriptContext , a , fidsr[a.Id] ) ).ToJSList();
        }

        [ScriptMember( "getDirectories" )]
        public JSListWrapper<DirectoryObject> GetDirectories()
        {
            var childEntries = this.ScriptContext.Addon.Connection.GetChildEntries( this.Entry.Id,
                FileSystemEntryType.Directory ).Entries;

            var fir = this.ScriptContext.Addon.Connection.GetFolders(
                childEntries.Select( a => a.Id ).ToArray()
                ).ToDictionary( a => a.Id );

            if( childEntries == null )
                return null;
            return childEntries.Where( a => a.Type == FileSystemEntryType.Directory && fir.ContainsKey( a.Id ) )
                .Select( a => new DMS.DirectoryObject( this.ScriptContext , a , fir[a.Id] ) ).ToJSList();
        }

        [ScriptMember( "getFile" )]
        public FileObject GetFile( string name )
        {
            try
            {
                // Resolves without creating anything, and includeFiles lets the final segment
                // match a file; "sub/report.txt" walks into sub before matching report.txt. A path
                // that ends on a folder returns null.
                var path = this.GetEntriesFromPath( name , false , true );
                if( path == null )
                    return null;
                if( path.Last().Type != FileSystemEntryType.File )
                    return null;
                
                return new Scripting.DMS.FileObject( this.ScriptContext , path.Last() );
            }
            catch( Exception ex )
            {
                this.ScriptContext.Logging.Error( tr._( "DMS.FileObject cannot be determined [{0}]: {1}" , this.Name , ex.Message ) );
                return null;
            }
        }

        [ScriptMember( "getDirectory" )]
        public DirectoryObject GetDirectory( string name )
        {
            try
            {
                // Only folders are searched at every segment, so a file of the same name is never
                // matched.
                var path = this.GetEntriesFromPath( name , false );
                if( path == null )
                    return null;
                if( path.Last().Type != FileSystemEntryType.Directory )
                    return null;

                return new Scripting.DMS.DirectoryObject( this.ScriptContext , path.Last() );
            }
            catch( Exception ex )
            {
                this.ScriptContext.Logging.Error( tr._( "DMS.DirectoryObject cannot be determined [{0}]: {1}" , this.Name , ex.Message ) );
                return null;
            }
        }

        [ScriptMember( "createDirectory" )]
        public DirectoryObject CreateDirectory( string name )
        {
            try
            {
                // Every missing segment is created as a folder and existing ones are reused, so
                // calling this for a path that already exists returns its last folder unchanged.
                var path = this.GetEntriesFromPath( name, true );
                if( path == null )
                    return null;
                if( path.Last().Type != FileSystemEntryType.Directory )
                    return null;

                return new Scripting.DMS.DirectoryObject( this.ScriptContext , path.Last() );
            }
            catch( Exception ex )
            {
                this.ScriptContext.Logging.Error( tr._( "DMS.DirectoryObject cannot be created [{0}]: {1}" , this.Name , ex.Message ) );
                return null;
            }
        }

        [ScriptMember( "createTextFile" )]
        public FileObject CreateTextFile( string name , string content )
        {
            // Content is encoded as UTF-8, with null becoming an empty file. The stream is rewound
            // so CreateFile reads from the start, and it is disposed once CreateFile returns.
            using( var stream = new MemoryStream() )
            {
                var bytes = Encoding.UTF8.GetBytes( content ?? string.Empty );
                stream.Write( bytes, 0, bytes.Length );
                stream.Seek( 0, SeekOrigin.Begin );
                return this.CreateFile( name , stream );
            }
        }

        [ScriptMember( "createFile" )]
        public FileObject CreateFile( string name , Stream stream )
        {
            try
            {
                if( string.IsNullOrEmpty( name ) )
                    return null;

                // For "out/sub/x.txt", the folders out and sub are resolved or created below this
                // folder and x.txt is created in sub, while a single-segment name is created
                // directly here. A name made only of separators leaves names empty, so
                // names.Last() throws into the catch and null is returned.
                var names = name.Split( new string[] { @"\" , @"/" } , StringSplitOptions.RemoveEmptyEntries );
                
                var parent = this.Entry;
                if( names.Length > 1 )
                {
                    parent = this.GetEntriesFromPath( string.Join( @"\" , names.Take( names.Length - 1 ) ) , true )?.Last(); 
                }

                if( parent is null )
                    throw new Exception( tr._( "Cannot determine DMS target parent directory: {0}" , this.Path + name ) );

                // Only the last segment is sanitised here; the folder segments are sanitised while
                // the path is resolved.
                name = UtilityFunctions.CreateValidFileSystemName( names.Last() );

                var id = this.ScriptContext.Addon.Connection.CreateFile( parent.Id , name , stream );

                // The new entry is read back by the id CreateFile returned, and a missing entry
                // yields null.
                var data = this.ScriptContext.Addon.Connection.GetEntries( new string[] { id } ).FirstOrDefault();
                if( data == null )
                    return null;

                return new Scripting.DMS.FileObject( this.ScriptContext , data );
            }
            catch( Exception ex )
            {
                this.ScriptContext.Logging.Error( tr._( "Cannot create DMS FileObject [{0}]: {1}" , this.Name , ex.Message ) );
                return null;
            }
        }

        [ScriptMember( "delete" )]
        public bool Delete()
        {
            try
            {
                // Without metadata the directory counts as unknown; the throw is caught below and
                // reported as false.
                if( this.m_fi == null )
                    throw new Exception( tr._( "Directory cannot be determined" ) );

                // The lock is held during the removal and released when the using block disposes
                // it. m_fi is cleared so that later metadata reads return null and a second Delete
                // returns false.
                using( var locker = this.ScriptContext.Addon.Connection.AcquireLock( this.Id , false , false ) )
                {
                    this.ScriptContext.Addon.Connection.RemoveFolder( this.Id );
                    this.m_fi = null;
                }
                return true;
            }
            catch( Exception ex )
            {
                this.ScriptContext.Logging.Error( tr._( "Delete DMS Directory [{0}]: {1}" , this.Name , ex.Message ) );

                return false;
            }
        }

        /// <summary>
        /// Walks the segments from this folder, resolving each against the previous result, and
        /// returns one entry per segment, or null as soon as one cannot be found. With
        /// includeFiles, creation is suppressed and file matches are allowed only for the last
        /// segment, so a final file name is never turned into a folder. A name made only of
        /// separators yields an empty array.
        /// </summary>
        private FileSystemEntry[] GetEntriesFromPath( string name, bool createIfNotExists, bool includeFiles = false)
        {
            if( string.IsNullOrEmpty( name ) )
                return null;
            
            var names = name.Split( new string[] { @"\" , @"/" } , StringSplitOptions.RemoveEmptyEntries );

            List<FileSystemEntry> path = new List<FileSystemEntry>();

            var dir = this.Entry;

            for(int i = 0; i < names.Length; i++ )
            {
                bool lastEntry = i + 1 == names.Length;

                dir = this.GetOrCreateDirectoryInternal( dir , names[i] , createIfNotExists && ( !includeFiles || !lastEntry ) , lastEntry && includeFiles  );
                if( dir == null )
                    return null;
                path.Add( dir );
            }

            return path.ToArray();            
        }

        FileSystemEntry GetOrCreateDirectoryInternal( FileSystemEntry parent , string name , bool createIfNotExists , bool includeFile )
        {
            
            name = UtilityFunctions.CreateValidFileSystemName( name );
            // A segment that sanitises to blank resolves to the parent itself, so the parent is
            // added to the path again instead of the walk stepping down.
            if( string.IsNullOrWhiteSpace( name ) )
                return parent;

            // Für abwärtskompatibilität bei Platzhaltern bei denen jeweils nur nach einem Ordner, unabhängig vom Schreibstil, gesucht werden soll //

            var dir = this.ScriptContext.Addon.Connection.GetChildEntries( parent.Id , includeFile ? FileSystemEntryType.Directory | FileSystemEntryType.File : FileSystemEntryType.Directory ).Entries
                .FirstOrDefault( a => a.Name.ToLower() == name.ToLower() );

            // The first matching child wins. When nothing matches and creation is allowed, a
            // folder carrying only the name is created and its entry is read back by the new id;
            // otherwise dir is returned, possibly null.
            if( dir == null && createIfNotExists )
            {                
                var folderInfo = new FolderInfo() { Name = name }; 

                var id = this.ScriptContext.Addon.Connection.CreateFolder( parent.Id , folderInfo );
                return this.ScriptContext.Addon.Connection.GetEntries( new string[] { id } ).FirstOrDefault();
            }
            return dir ;            
        }

    }
}
