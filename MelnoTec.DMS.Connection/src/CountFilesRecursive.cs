/*
 * Counts the folders, files and file or folder links below a starting folder, and sums the file
 * sizes, reporting running totals as progress. BeginIteration resolves the starting folder's path
 * and then hands off to the base iteration. That iteration calls EnterContainer for each container
 * it reaches, and each call adds that folder's direct files and links to the counters.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
	internal class CountFilesRecursive : RecursiveFileSystemJob
	{
		private long m_sumSize;
		private int m_numFolders;
		private int m_numFiles;
		private int m_numLinks;

		private string m_basePath = "";

		public CountFilesRecursive(DMSConnection conn) : base(conn, FileSystemEntryType.Folder)
		{
		}

		public override bool BeginIteration()
		{
			// Only a folder can be counted; any other parent type, or a folder id the lookup does
			// not return, stops the job before iteration starts.
			if (Parent.Type.HasFlag(FileSystemEntryType.Folder))
			{
				var folder = Connection.GetFoldersInternal(new[] { Parent.Id }).FirstOrDefault();
				if (folder == null)
				{
					return false;
				}
				m_basePath = folder.Path;
			}
			else
			{
				return false;
			}

			Job.NotifyProgress(-1, 0, "count", ProgressInfo);

			return base.BeginIteration();
		}

		public Dictionary<string, string> ProgressInfo
		{
			get
			{
				return new Dictionary<string, string>() {
					{ "path", CurrentPath },
					{ "num_files", NumFiles.ToString() },
					{ "num_folders", NumFolders.ToString() },
					{ "size", Size.ToString() }
				};
			}
		}

		public string CurrentPath
		{
			get
			{
				var s = m_basePath;
				foreach (var item in Path)
				{
					// For example, base path \Root with Path entries A and B gives \Root\A\B.
					s += @"\" + item.Name;
				}
				return s;
			}
		}

		public override bool EnterContainer(FileSystemEntry entry)
		{
			++m_numFolders;

			var result = Connection.GetChildEntriesInternal(entry.Id, FileSystemEntryType.File | FileSystemEntryType.FileLink | FileSystemEntryType.FolderLink);
			if(result == null)
			{
				return false;
			}

			// should never be the case since this normally raises an access denied error
			if (result.PermissionDenied)
			{
				// A folder whose children cannot be listed still counts as a folder but adds no
				// files or links.
				return true;
			}

			if(result.Entries.Where(e => e.Type == FileSystemEntryType.File).Count() > 0)
			{
				var info = Connection.GetFilesInternal(result.Entries.Where(e => e.Type == FileSystemEntryType.File).Select(e => e.Id).ToArray(), GetFilesFlag.None);
				// Counts the records returned by the batch lookup rather than the ids requested,
				// and sums their sizes into a long.
				m_numFiles += info.Length;
				m_sumSize += info.Sum(e => e.Size);
			}

			// Links are counted but not followed, so their targets add nothing to the file count
			// or size.
			m_numLinks += result.Entries.Where(e => e.Type == FileSystemEntryType.FileLink || e.Type == FileSystemEntryType.FolderLink).Count();

			Job.NotifyProgress(-1, 0, "count", ProgressInfo);

			return true;
		}

		public long Size
		{
			get { return m_sumSize; }
			set { m_sumSize = value; }
		}

		public int NumFolders
		{
			get { return m_numFolders; }
			set { m_numFolders = value; }
		}

		public int NumFiles
		{
			get { return m_numFiles; }
			set { m_numFiles = value; }
		}

		public int NumLinks
		{
			get { return m_numLinks; }
			set { m_numLinks = value; }
		}
	}
}
