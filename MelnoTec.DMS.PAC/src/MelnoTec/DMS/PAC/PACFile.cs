/*
 * Opens a PAC archive from disk and manages its lifetime, its configuration, its
 * password-protected data key and queries and moves of its filesystem-like entries. Open picks the
 * file access from the OpenType, turns sharing and access failures into PacException values, and
 * hands the stream to the constructor. Each mutator first rejects read-only archives, then makes
 * its change inside a PACTransaction and commits it; MoveEntry also writes a journal entry and
 * raises its events only after the transaction is disposed. Query methods lock the instance and
 * return clones, so callers never hold live entries. Dispose on a writable archive commits pending
 * changes and clears the lock record in the header before it closes the stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using MelnoTec.Common;
using Ionic.Zip;

namespace MelnoTec.DMS.PAC
{
	public partial class PACFile : IDisposable, IPacArchive
	{
		/// <summary>
		/// Only OpenType.ReadOnly and its alias Load get read-only file access; every other value
		/// opens for writing. FileShare.Read lets other clients read the file while this one holds
		/// it.
		/// </summary>
		public static PACFile Open( IProgressStatus progress, string filename, string password, OpenType openType = OpenType.Default )
		{
			if (String.IsNullOrEmpty( filename ))
				throw new PacException( -1, PacErrorType.InvalidFileName );

			if (!File.Exists( filename ))
				throw new PacException( -2, PacErrorType.FileNotExists, filename );

			progress.Status( -1, tr._( "PAC_OPENING_ARCHIVE" ), tr._( "PAC_OPENING_FILE", filename ) );

			try {
				var fs = new FileStream( filename, FileMode.Open, (openType == OpenType.ReadOnly) ? FileAccess.Read : FileAccess.ReadWrite, FileShare.Read );
				return new PACFile( progress, fs, password, openType );
			}
			catch (IOException e) {
				// A sharing failure with this HRESULT means another client holds the file. The
				// header is then read through a second, fully shared stream to describe that
				// holder, and AlreadyOpen is thrown with that description, or with null if reading
				// fails.
				if (unchecked(
					(int)0x80070020 ==
					Marshal.GetHRForException( e ) )) {
					PacRecord applock = null;
					try {
						using (var stream = new System.IO.FileStream( filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite, 512 )) {
							ushort nextSector;
							applock = HeaderCodec.ReadHeader( stream, out nextSector );
							if (applock == null)
								throw;
						}
					}
					catch {
						// ignore any exception here
					}
					throw new PacException( -79, PacErrorType.AlreadyOpen, applock?.GetDescription() );
				}
				throw;
			}
			catch (UnauthorizedAccessException e)
			{
				// found is true once the shared stream is open. If the header holds a locked
				// record, the stream is rewound and handed to a new PACFile, and found goes back
				// to false so a failing constructor disposes the stream and rethrows. If the
				// header can't be read or isn't locked, UnauthorizedAccess is thrown. If not even
				// the shared stream opens, the original exception is rethrown.
				var found = false;
				FileStream fs = null;
				try {
					fs = new FileStream( filename, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 512 );
					found = true;
					ushort nextSector;
					var applock = HeaderCodec.ReadHeader( fs, out nextSector );
					if (null != applock && applock.IsLocked()) {
						found = false;
						fs.Seek(0, SeekOrigin.Begin);
						return new PACFile(progress, fs, password, openType);
					}
				}
				catch {
					// Errors while probing the header are ignored; if opening the locked archive
					// fails, the stream is disposed and the error rethrown.
					if (fs != null && !found) {
						fs.Dispose();
						throw;
					}
				}
				if (fs != null)
					fs.Dispose();
				if (found)
					throw new PacException(-155, PacErrorType.UnauthorizedAccess, e.Message);
				throw;
			}
		}

		~PACFile()
		{
			// Dispose(false) does no work, so finalization never commits changes or touches the
			// file.
			Dispose( false );
		}

		#region public methods

		public void Dispose()
		{
			Dispose( true );

			// Tell the GC that the Finalize process no longer needs
			// to be run for this object.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Cleanup needs this order: commit changes, clear the lock record in the header, dispose
		/// the zip, write the journal if readOnlyLatched is set, flush to disk, close the stream.
		/// The temp directory is deleted last because its path is taken from the guard name before
		/// that name is cleared.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if (disposing) {
				string tempDir = null;
				if (!ReadOnly) {
					closing = true;
					Logging.WriteInfo( StringResolver.Lookup( 1067621724 ) + filePath );
					// closing is set before the commit, so the commit can tell it runs during
					// shutdown.
					CommitChanges( writeContext, false );

					Logging.WriteInfo( "Releasing PAC lock on "+filePath );
					tempDir = Guard.GetName();
					Guard.SetName( String.Empty );
					Guard.SetDescription( String.Empty );
					Guard.SetPrimary( false );
					// The empty name, empty description and non-primary flag written here mark the
					// archive as no longer held by this client.
					HeaderCodec.WriteHeader(fileStream, Guard);
				}
				zipFile.Dispose();
				if (fileStream != null) {
					if (readOnlyLatched)
						WriteJournal( true );
					var diskStream = fileStream as FileStream;
					// Flush(true) also flushes the operating system buffers, so the header and
					// journal reach the disk before Close.
					if (diskStream != null)
						diskStream.Flush( true );
					fileStream.Close();
					fileStream = null;
				}
				try {
					if (!String.IsNullOrEmpty( tempDir ) && Directory.Exists( tempDir )) {
						Directory.Delete( tempDir, true );
					}
				}
				catch {
					// ignore errors here, it's only in Temp
				}

				// Disposed is raised only on explicit disposal, never from the finalizer.
				Disposed.Raise( this );
			}
		}


		public bool AutoSave {
			get {
				// A read-only archive always reports false, whatever the stored flag holds.
				return !ReadOnly && autoSaveEnabled;
			}
			set {
				// Setting false only records the flag; the timer is started only when enabling on
				// a writable archive.
				autoSaveEnabled = value;
				if (autoSaveEnabled && !ReadOnly)
					autoSaveTimer.Start();
			}
		}


		public string Filename {
			get {
				return filePath;
			}
		}


		public bool ReadOnly {
			get {
				return readOnlyFlag;
			}
		}
		public bool HasJournalEntries {
			get {
				return Journal.Count > 0;
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Gives the type label, the display description and an estimated size for a zip entry.
		/// Null entries and directories yield empty strings and size 0.
		/// </summary>
		private void ResolveEntryInfo(ZipEntry e, out string type, out string description, out long size)
		{
			if ((e == null) || e.IsDirectory) {
				type = String.Empty;
				description = String.Empty;
				size = 0;
				return;
			}

			// calculate contents, type, etc
			if (e.FileName.Contains( "_@" )) {
				type = StringResolver.Lookup( 1067621870 );
				var shortFileName = Path.GetFileNameWithoutExtension( e.FileName );
				CKVersion version = CKVersion.Zero;
				string guid;
				if (shortFileName.Contains( '_' )) {
					guid = shortFileName.Substring( 0, shortFileName.IndexOf( '_' ) );
					version = new CKVersion( shortFileName.Substring( shortFileName.IndexOf( '_' ) + 1 ).Replace( '_', '.' ) );
				}
				else {
					guid = shortFileName;
				}

				// Size fallback order: the uncompressed size, then the matching version's size or
				// the file's size, then 524288 when all of them are zero or negative.
				size = e.UncompressedSize;
				if (Files.ContainsKey( guid )) {
					description = Entries[guid].Name;
					if (version != CKVersion.Zero) {
						description = description + " [v. " + version.ToString() + "]";
						if (size <= 0) {
							// get the size from the file version
							var vi = Files[guid].Versions.FirstOrDefault( v => new CKVersion( v.Version ) == version );
							if (vi != null)
								size = vi.Size;
						}
					}
					else {
						if (size <= 0) {
							size = Files[guid].Size;
						}
					}
				}
				else {
					description = shortFileName;
				}
				if (size <= 0)
					size = 524288;
			}
			else {
				// Any other entry gets one type label, a description picked by exact name match
				// (empty if none matches), and a fixed size estimate of 65536.
				type = StringResolver.Lookup( 1067621832 );

				var name = e.FileName;
				if (name == StringResolver.Lookup( 1067619032 ))
					description = StringResolver.Lookup( 1067621848 );
				else if (name == StringResolver.Lookup( 1067618985 ))
					description = StringResolver.Lookup( 1067621796 );
				else if (name == StringResolver.Lookup( 1067619003 ))
					description = StringResolver.Lookup( 1067621819 );
				else if (name == StringResolver.Lookup( 1067618955 ))
					description = StringResolver.Lookup( 1067621769 );
				else if (name == StringResolver.Lookup( 1067618965 ))
					description = StringResolver.Lookup( 1067621781 );
				else if (name == StringResolver.Lookup( 1067621734 ))
					description = StringResolver.Lookup( 1067621482 );
				else if (name == StringResolver.Lookup( 1067621746 ))
					description = StringResolver.Lookup( 1067621498 );
				else
					description = String.Empty;
				size = 65536;
			}
		}

		#endregion

		public string Project {
			get {
				return Configuration.Project;
			}
			set {
				if (ReadOnly)
					throw new PacException( -93, PacErrorType.ReadOnly );

				// Setting an unchanged value returns early, so no transaction is opened and
				// nothing is committed.
				if (Configuration.Project == value)
					return;

				using (var trans = new PACTransaction( this )) {
					Configuration.Project = value;
					trans.CommitTransaction();
				}
			}
		}


		public int DisplayedVersionFields {
			get {
				return Configuration.DisplayedVersionFields;
			}
		}


		public PacArchiveTimespan[] ArchiveTimespans {
			get {
				// Each timespan is cloned so callers can't change the stored configuration through
				// the returned array.
				return Configuration.ArchiveTimespans.Select( p => p.Clone() ).ToArray();
			}
		}


		public string DefaultVersionIncrement {
			get {
				return Configuration.DefaultVersionIncrement;
			}
		}


		public string Description {
			get {
				return Configuration.Description;
			}
			set {
				if (ReadOnly)
					throw new PacException( -167, PacErrorType.ReadOnly );

				if (Configuration.Description == value)
					return;

				using (var trans = new PACTransaction( this )) {
					Configuration.Description = value;
					trans.CommitTransaction();
				}
			}
		}


		public string Id {
			get {
				return Configuration.Id;
			}
		}


		/// <summary>
		/// Copies every setting from conf in one transaction. DisplayedVersionFields is copied only
		/// while the archive holds no files and is otherwise silently kept.
		/// </summary>
		public void ModifyConfiguration( PacConfiguration conf )
		{
			if (ReadOnly)
				throw new PacException( -95, PacErrorType.ReadOnly );

			using (var trans = new PACTransaction( this )) {
				Configuration.DefaultVersionIncrement = conf.DefaultVersionIncrement;
				if (Files.Count == 0)
					Configuration.DisplayedVersionFields = conf.DisplayedVersionFields;
				Configuration.Project = conf.Project;
				Configuration.ArchiveTimespans = conf.ArchiveTimespans.Select( p => p.Clone() ).ToArray();
				Configuration.Description = conf.Description;
				trans.CommitTransaction();
			}
		}


		#region password handling

		private byte[] ComputeSha512( String password )
		{
			var sha512Managed = new SHA512Managed();
			sha512Managed.Initialize();
			return sha512Managed.ComputeHash( System.Text.Encoding.UTF8.GetBytes( password ) );
		}


		/// <summary>
		/// Unwraps the data password from dataKey. A null or empty key means no password is needed:
		/// the method returns true and leaves dataPassword null. A null password is treated as
		/// empty.
		/// </summary>
		internal static bool TryDecryptPayload( string password, byte[] dataKey, out string dataPassword )
		{
			if (null == password)
				password = String.Empty;
			dataPassword = null;
			if (dataKey == null || dataKey.Length == 0) {
				// no password required
				return true;
			}

			// The 256-bit key and then the IV (block size / 8 bytes) are taken in sequence from
			// the same PBKDF2 stream over password and saltBytes. TryEncryptPayload derives them
			// the same way, so the two methods are each other's inverse.
			Rfc2898DeriveBytes key = new Rfc2898DeriveBytes( password, saltBytes );

			byte[] decryptedKey = new byte[0];
			byte[] verifyHash = new byte[0];

			RijndaelManaged decAlg = null;
			try {
				decAlg = new RijndaelManaged();
				decAlg.Mode = CipherMode.CFB;
				decAlg.KeySize = 256;
				decAlg.Key = key.GetBytes( decAlg.KeySize / 8 );
				decAlg.IV = key.GetBytes( decAlg.BlockSize / 8 );
				ICryptoTransform decryptor = decAlg.CreateDecryptor( decAlg.Key, decAlg.IV );
				using (MemoryStream to = new MemoryStream()) {
					using (CryptoStream writer = new CryptoStream( to, decryptor, CryptoStreamMode.Write )) {
						writer.Write( dataKey, 0, dataKey.Length );
						writer.FlushFinalBlock();
					}
					decryptedKey = to.ToArray();
				}

				SHA512Managed sha512Managed = new SHA512Managed();
				sha512Managed.Initialize();
				int hashSize = sha512Managed.HashSize / 8;

				// The plaintext is laid out as a 64-byte SHA-512 hash followed by the UTF-8 data
				// password. It must be longer than the hash, and the hash must match the rest;
				// with a wrong password it doesn't, and false is returned.
				if (decryptedKey.Length <= hashSize)
					return false;

				verifyHash = sha512Managed.ComputeHash( decryptedKey, hashSize, decryptedKey.Length - hashSize );
				for (int n = 0; n < verifyHash.Length; ++n)
					if (verifyHash[n] != decryptedKey[n])
						return false;

				dataPassword = System.Text.Encoding.UTF8.GetString( decryptedKey, hashSize, decryptedKey.Length - hashSize );

			}
			catch (Exception ex) {
				// Errors are logged only when a non-empty password was given, so tries with an
				// empty password fail without a log entry.
				if (!String.IsNullOrEmpty( password ))
					Logging.WriteException( ex );
				return false;
			}
			finally {
				if (decAlg != null)
					decAlg.Clear();
			}
			// return true on success
			return true;
		}


		/// <summary>
		/// Wraps dataPassword under password as SHA-512(seed) followed by the seed, encrypted with
		/// AES-256 in CFB mode. An empty or null dataPassword returns false with dataKey null.
		/// </summary>
		private static bool TryEncryptPayload( string password, string dataPassword, out byte[] dataKey )
		{
			if (null == password)
				password = String.Empty;

			dataKey = null;
			if (string.IsNullOrEmpty(dataPassword))
				return false;

			var sha512Managed = new SHA512Managed();
			sha512Managed.Initialize();
			int hashSize = sha512Managed.HashSize / 8;

			byte[] seed = System.Text.Encoding.UTF8.GetBytes( dataPassword );
			byte[] dataKeySeed = sha512Managed.ComputeHash( seed ).Concat( seed ).ToArray();

			var key = new Rfc2898DeriveBytes( password, saltBytes );

			RijndaelManaged encAlg = null;
			try {
				encAlg = new RijndaelManaged();
				encAlg.Mode = CipherMode.CFB;
				encAlg.KeySize = 256;
				encAlg.Key = key.GetBytes( encAlg.KeySize / 8 );
				encAlg.IV = key.GetBytes( encAlg.BlockSize / 8 );
				ICryptoTransform encryptor = encAlg.CreateEncryptor( encAlg.Key, encAlg.IV );
				using (MemoryStream to = new MemoryStream()) {
					using (CryptoStream writer = new CryptoStream( to, encryptor, CryptoStreamMode.Write )) {
						writer.Write( dataKeySeed, 0, dataKeySeed.Length );
						writer.FlushFinalBlock();
					}
					dataKey = to.ToArray();
				}

			}
			catch (Exception ex) {
				Logging.WriteException( ex );
				return false;
			}
			finally {
				if (encAlg != null)
					encAlg.Clear();
			}

			return true;
		}

		public bool Modified {
			get {
				return modified;
			}
		}

		private void SetModified(bool value)
		{
			modified = value;
			ModifiedChanged.Raise( this );
		}

		/// <summary>
		/// Re-encrypts the existing data password under newPasswd, so the data itself is untouched.
		/// A wrong currPasswd returns false. When there is no data key, the decrypted data password
		/// is null, so encryption fails and this method also returns false.
		/// </summary>
		public bool ChangePassword( string currPasswd, string newPasswd )
		{
			if (ReadOnly)
				throw new PacException( -96, PacErrorType.ReadOnly );

			using (var trans = new PACTransaction( this )) {
				if (Configuration == null)
					return false;
				string dataPassword;
				if (!TryDecryptPayload( currPasswd, Configuration.DataKey, out dataPassword ))
					return false;

				// The new key is written straight into Configuration.DataKey; the transaction is
				// committed only when encryption succeeds.
				bool result = TryEncryptPayload( newPasswd, dataPassword, out Configuration.DataKey );
				if (result) {
					trans.CommitTransaction();
					SetModified(result);
				}
				return result;
			}
		}

		#endregion

		public IEnumerable<PacFSEntry> GetEntries( string parent, PacFSEntryType types )
		{
			PacFSEntry[] all;
			lock (this) {
				// The Subfile bit is always added to the type mask. With a parent given, subfiles
				// and fields are left out and only direct children of that parent count; with
				// parent null, every entry matching the mask counts, whatever its parent.
				all = Entries.Values
					.Where( p => ((p.Type & (PacFSEntryType.Subfile | types)) != 0) &&
								(parent == null ||
								 (p.Type != PacFSEntryType.Subfile && p.Type != PacFSEntryType.Field && p.Parent == parent)) )
					.Select( p => p.Clone() )
					.ToArray();
			}
		return all;
		}

		public IEnumerable<PacFSEntry> GetLockedEntries( PacFSEntryType types )
		{
			PacFSEntry[] all;
			lock (this) {
				// The filter object carries both the type mask and this archive, so only entries
				// matching the types and locked by this instance are returned.
				all = Entries.Values.Where( new LockedEntryFilter { typeMask = types, Owner = this }.MatchesTypeAndLockOwner ).Select( p => p.Clone() ).ToArray();
			}
			return all;
		}


		/// <summary>
		/// Count entries in folder.
		/// </summary>
		/// <param name="parent"> parent folder<br />
		///   Set to null for all entries
		/// </param>
		/// <param name="types">  entry type</param>
		public uint NumEntries( string parent, PacFSEntryType types )
		{
		uint count;
		lock (this) {
			if (parent!=null) {
				// Uses the same filters as GetEntries, so the counts match what GetEntries returns
				// for the same arguments.
				count = (uint) Entries.Values
					.Where( p => ((p.Type & (PacFSEntryType.Subfile | types)) != 0) && (p.Type != PacFSEntryType.Subfile && p.Type != PacFSEntryType.Field && p.Parent==parent) )
					.Count();
			} else {
				count = (uint) Entries.Values
					.Where( p => ((p.Type & (PacFSEntryType.Subfile | types)) != 0) )
					.Count();
			}
		}
		return count;
		}


		public PacFSEntry GetEntry( string id )
		{
			lock (this) {
				PacFSEntry e = null;
				// Regular entries are looked up before link entries, so an id present in both
				// resolves to the regular entry.
				if (Entries.ContainsKey( id ))
					e = Entries[id];
				else if (linkEntries.ContainsKey( id ))
					e = linkEntries[id];
				else
					return null;

				var entry = e.Clone();
				// The root entry's clone is renamed to the current project name.
				if (id == "__pac__")
					entry.Name = Configuration.Project;
				return entry;
			}
		}

		public PacFileInfo GetFile( string id, PacGetFilesFlag flag = PacGetFilesFlag.None )
		{
			lock (this) {
				if (!Files.ContainsKey( id ))
					return null;
				var file = Files[id].Clone();
				// Without WithExportInfo, the field with id PacFile.ExportDocument is removed from
				// the clone; the filter runs only when some field is marked Export.
				if (!flag.HasFlag( PacGetFilesFlag.WithExportInfo )) {
					// remove export info
					if (file.FieldData.Any( p => p.Export )) {
						file.FieldData = file.FieldData.Where( p => p.FieldId != "PacFile.ExportDocument" ).ToArray();
					}
				}
				return file;
			}
		}

		public PacFileInfo[] GetAllFiles()
		{
			lock (this) {
				return Files.Values.Select( p => p.Clone() ).ToArray();
			}
		}


		public PacFolderInfo GetFolder( string id )
		{
			lock (this) {
				if (!Folders.ContainsKey( id ))
					return null;
				return Folders[id].Clone();              
			}
		}

		public PacMetaField GetField( string id )
		{
			lock (this) {
				// Current meta fields take precedence over legacy fields with the same id.
				if (MetaFields.ContainsKey( id ))
					return MetaFields[id].Clone();
				else if (legacyFields.ContainsKey( id ))
					return legacyFields[id].Clone();
				else
					return null;
			}
		}
		/// <summary>
		/// A null newParent means a rename in place, which needs a non-empty newName. A non-null
		/// newParent moves the entry and also renames it when newName isn't empty. Subfiles can be
		/// renamed but never moved.
		/// </summary>
		public void MoveEntry( string id, string newParent, string newName )
		{
			if (ReadOnly)
				throw new PacException( -97, PacErrorType.ReadOnly );
			PACEntryEventArgs[] events = new PACEntryEventArgs[2];
			using (var trans = new PACTransaction( this )) {
				if (!Entries.ContainsKey( id ))
					throw new PacException( -16, PacErrorType.InvalidId );
				if (null == newParent && String.IsNullOrEmpty( newName ))
					throw new PacException( -26, PacErrorType.InvalidName );

				var entry = Entries[id];
				var oldName = entry.Name;
				// The old path is read before anything changes, for the journal's OldPath
				// parameter.
				var oldPath = GetPath( entry.Parent );
				if (newParent != null) {
					if (!Entries.ContainsKey( newParent ))
						throw new PacException( -27, PacErrorType.InvalidParent );
					if (0 != (entry.Type & (PacFSEntryType.Subfile)) )
						throw new PacException( -145, PacErrorType.InvalidId );
					FilesystemValidateNewEntry( newParent, String.IsNullOrEmpty( newName ) ? entry.Name : newName );
					var oldParent = entry.Parent;
					entry.Parent = newParent;
					if (!String.IsNullOrEmpty( newName ))
						entry.Name = newName;
					events[0] = new PACEntryEventArgs( entry.Id, oldParent );
					events[1] = new PACEntryEventArgs( entry.Id, entry.Parent );
				}
				else {
					// Subfiles of a file that has an expiration date count as archived and can't
					// be renamed.
					if (0 != (entry.Type & PacFSEntryType.Subfile) && Files[entry.Parent].ExpirationDate.HasValue)
						throw new PacException( -166, PacErrorType.FileIsArchived);
					// A rename that changes only letter case skips validation, which would
					// otherwise find the entry itself as a duplicate.
					if (!entry.Name.Equals( newName, StringComparison.InvariantCultureIgnoreCase ))
						FilesystemValidateNewEntry( entry.Parent, newName );
					entry.Name = newName;
					events[0] = new PACEntryEventArgs( entry.Id, entry.Parent );
				}

				List<JournalParameter> initParam = new List<JournalParameter>();
				// OldName is journaled only when a name was given and it differs from the old one.
				// Moves also record OldPath and are journaled as Move; renames are journaled as
				// Rename.
				if (null!=newName && oldName!=newName)
					initParam.Add( new JournalParameter {ParameterName = PacJournalParameterName.OldName, ParameterValue = oldName} );
				if (null!=newParent) {
					initParam.Add( new JournalParameter { ParameterName = PacJournalParameterName.OldPath, ParameterValue = oldPath } );
					AppendJournalEntry( id, PacJournalAction.Move, initParam.ToArray() );
				} 
				else {
					AppendJournalEntry( id, PacJournalAction.Rename, initParam.ToArray() );
				}

				// store changes
				trans.CommitTransaction();
			}

			// Events are raised after the transaction is disposed. A filled second slot means a
			// move, which raises the old-location event first and the new-location event second.
			if (events[1] != null) {
				EntryOldLocationChanged.Raise( this, events[0] );
				EntryNewLocationChanged.Raise( this, events[1] );
			}
			else {
				EntryRenamed.Raise( this, events[0] );
			}

			SetModified( true );
		}

		/// <summary>
		/// Makes sure <paramref name="parentId" /> is a valid parent Id for the given <paramref name="name" />
		/// </summary>
		/// <param name="parentId"> </param>
		/// <param name="name"> </param>
		/// <exception cref="PacException"> the parent id is not valid for the given new name. The exception message describes the required format.</exception>
		public void FilesystemValidateNewEntry( string parentId, string name )
		{
			// A null parent is always accepted and no name checks are made.
			if (null == parentId)
				return;   // link to root is okay

			if (!Entries.ContainsKey( parentId ))
				throw new PacException( -17, PacErrorType.InvalidParent );
			var parent = Entries[parentId];
			if (0 == (parent.Type & (PacFSEntryType.Folder | PacFSEntryType.File | PacFSEntryType.FieldGroup)))
				throw new PacException( -18, PacErrorType.InvalidParent );
			// Filesystem name rules apply only to parents in FilesystemMask. Blank names and names
			// with a backslash are rejected for every parent.
			if (0 != (parent.Type & PacFSEntryType.FilesystemMask) && !UtilityFunctions.ValidFileSystemName( name ))
				throw new PacException( -19, PacErrorType.InvalidName );
			if (String.IsNullOrEmpty( name.Trim() ) || name.IndexOfAny( new char[] { '\\' } ) >= 0)
				throw new PacException( -20, PacErrorType.InvalidName );

			PacFSEntry entry;
			// Field groups compare names with UtilityFunctions.StringEquals and reject
			// parentheses. Other parents compare names case-insensitively, so "Doc" clashes with
			// "doc".
			if (0 != (parent.Type & PacFSEntryType.FieldGroup)) {
				// field names can have all characters accepted by ValidFileSystemName, but no ( or ) 
				entry = Entries.Values.FirstOrDefault( p => p.Parent == parentId && UtilityFunctions.StringEquals( p.Name, name ) );
				if (name.IndexOfAny( new char[] { '(', ')' } ) >= 0)
					throw new PacException( -20, PacErrorType.InvalidName );
			} 
			else  {
				entry = Entries.Values.FirstOrDefault( p => p.Parent == parentId && String.Equals( p.Name, name, StringComparison.OrdinalIgnoreCase ) );
			}

			// On a name clash, the exception reports the first type flag that matches, checked in
			// the order shown.
			if (entry != null) {
				PacFSEntryType type = (PacFSEntryType) entry.Type;
				if (0!=(type & PacFSEntryType.Folder))
					throw new PacException( -21, PacErrorType.FolderExists );
				if (0 != (type & PacFSEntryType.File))
					throw new PacException( -22, PacErrorType.FileExists );
				if (0 != (type & PacFSEntryType.FolderLink))
					throw new PacException( -21, PacErrorType.LinkExists );
				if (0 != (type & PacFSEntryType.FileLink))
					throw new PacException( -22, PacErrorType.LinkExists );
				if (0 != (type & PacFSEntryType.FieldGroup))
					throw new PacException( -23, PacErrorType.FieldGroupExists );
				if (0 != (type & PacFSEntryType.Field))
					throw new PacException( -24, PacErrorType.FieldExists );
				if (0 != (type & (PacFSEntryType.FileLink | PacFSEntryType.FolderLink)))
					throw new PacException( -156, PacErrorType.LinkExists );
				throw new PacException( -25, PacErrorType.InternalError );
			}
		}
	}
}
