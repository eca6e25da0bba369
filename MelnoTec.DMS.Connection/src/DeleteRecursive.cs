/*
 * Deletes a folder tree bottom-up: files and links are removed as they are visited, and a folder
 * is removed on leaving it only if nothing under it was left behind. m_empty holds one flag per
 * open container; EnterContainer pushes a flag and LeaveContainer pops it. A failed or unhandled
 * child clears every flag, so no ancestor folder is attempted. Each failed removal pauses the job
 * with a not_delete request and then acts on the returned action, skip or retry; cancellation
 * abandons the entry. UpdateProgress reports the attempted entries against totals that are set
 * from outside.
 */
using System;
using System.Collections.Generic;
using MelnoTec.DMS.Connection.Types;
using static MelnoTec.Common.ExceptionExtensions;

namespace MelnoTec.DMS.Connection
{
	internal class DeleteRecursive : RecursiveFileSystemJob
	{
		private int m_numFolders;
		private int m_numFiles;
		private int m_numLinks;
		private int m_totalFolders;
		private int m_totalFiles;
		private int m_totalLinks;

		private string m_basePath = "";

		/// <summary>
		/// Once set, later file and link failures are skipped without pausing, while folder
		/// failures still pause for a decision.
		/// </summary>
		private bool m_doSkip;

		/// <summary>
		/// The first flag stands for the starting folder, so Empty has a top level before any
		/// container is entered.
		/// </summary>
		private List<bool> m_empty = new List<bool>();

		public DeleteRecursive(DMSConnection conn) : base(conn, FileSystemEntryType.FilesystemMask)
		{
			m_empty.Add(true);
		}

		public override bool BeginIteration()
		{
			if (!Parent.Type.HasFlag(FileSystemEntryType.Folder))
				return false;

			UpdateProgress("");

			return base.BeginIteration();
		}

		public string CurrentPath
		{
			get
			{
				var s = "";
				foreach (var item in Path)
				{
					s += @"\" + item.Name;
				}
				return s;
			}
		}

		public bool Empty
		{
			get { return m_empty[m_empty.Count - 1]; }
			set
			{
				// Clearing the top flag clears all levels, because a folder that keeps an entry
				// keeps its parents from being empty too; setting true touches only the top.
				m_empty[m_empty.Count - 1] = value;
				if (!value)
				{
					for (int i = 0; i < m_empty.Count; ++i)
					{
						m_empty[i] = false;
					}
				}
			}
		}

		public override bool EnterContainer(FileSystemEntry entry)
		{
			m_empty.Add(true);
			return true;
		}

		public override void IterateChild(FileSystemEntry entry)
		{
			if (entry.Type.HasFlag(FileSystemEntryType.File))
			{
				Empty &= DeleteFile(entry);
			}
			else if (entry.Type.HasFlag(FileSystemEntryType.FileLink) || entry.Type.HasFlag(FileSystemEntryType.FolderLink))
			{
				Empty &= DeleteLink(entry);
			}
			else
			{
				// Any other entry type is not deleted here, so it marks the current folder and all
				// its ancestors as not empty.
				Empty = false;
			}
		}

		public override void LeaveContainer(FileSystemEntry entry)
		{
			var empty = Empty;
			// Pops this container's flag before deleting the container, so the result of
			// DeleteFolder is combined into the parent's flag.
			m_empty.RemoveAt(m_empty.Count - 1);
			if (empty)
			{
				Empty &= DeleteFolder(entry);
			}
		}

		public bool DeleteFolder(FileSystemEntry item)
		{
			// Counted before the attempt, so failed and skipped folders still count as processed.
			NumFolders++;

			var retry = false;
			do
			{
				UpdateProgress(item.Name);
				// re-read item for lock refresh, should not fail since the parent folder is checked out
				var entries = Connection.GetEntries(new[] { item.Id });
				if (entries == null || entries.Length == 0)
				{
					return false;
				}
				item = entries[0];
				// A folder that still has children or containers is left in place and reported as
				// not removed.
				if (item.NumChildren > 0 || item.NumContainers > 0)
				{
					return false;
				}

				string message = "";
				try
				{

					using (Connection.AcquireLockInternal(new[] { item.Id }, false, false))
					{
						Connection.RemoveFolderInternal(item.Id);
					}

					return true;
				}
				catch (Exception ex)
				{
					Common.Logging.WriteException(ex);

					message = ex.Unwrap().Message;
				}

				var param = new Dictionary<string, string>();
				param["type"] = "not_delete";
				param["entry"] = item.Id;
				param["error"] = message;
				Job.WaitForResume(param, null);

				if (Job.Cancel)
				{
					return false;
				}

				param = Job.Params;
				// Only skip and retry are accepted after resuming; any other or missing action
				// throws out of the iteration.
				if (!param.ContainsKey("action") || (param["action"] != "skip" && param["action"] != "retry"))
				{
					throw new Exception("Invalid parameter.");
				}

				retry = param["action"] == "retry";
			}
			while (retry);
			return false;
		}

		public bool DeleteFile(FileSystemEntry item)
		{
			NumFiles++;

			bool retry = false;
			do
			{
				UpdateProgress(item.Name);

				DMSException de = null;
				string message = "";
				try
				{
					using (Connection.AcquireLockInternal(new string[] { item.Id }, false, false))
					{
						Connection.RemoveFileInternal(item.Id, false);
					}

					return true;
				}
				catch (Exception ex)
				{
					Common.Logging.WriteException(ex);
					var iex = ex.Unwrap();
					message = iex.Message;
					// Kept as the typed error, or null, and passed along with the pause request.
					de = iex as DMSException;
				}

				if (m_doSkip)
				{
					break;
				}

				var param = new Dictionary<string, string>();
				param["type"] = "not_delete";
				param["entry"] = item.Id;
				param["error"] = message;
				Job.WaitForResume(param, de);

				if (Job.Cancel)
				{
					return false;
				}

				param = Job.Params;
				if (!param.ContainsKey("action") || (param["action"] != "skip" && param["action"] != "retry"))
				{
					throw new Exception("Invalid parameter.");
				}

				retry = param["action"] == "retry";
				// A skip that carries make_default turns on automatic skipping for every later
				// file and link failure in this job.
				if (!retry && param.ContainsKey("make_default"))
				{
					m_doSkip = true;
				}
			}
			while (retry);
			return false;
		}

		public bool DeleteLink(FileSystemEntry item)
		{
			NumLinks++;

			bool retry = false;
			do
			{
				UpdateProgress(item.Name);

				DMSException de = null;
				string message = "";
				try
				{

					using (Connection.AcquireLockInternal(new[] { item.Id }, false, false))
					{
						Connection.RemoveLinkInternal(item.Id);
					}

					return true;
				}
				catch (Exception ex)
				{
					Common.Logging.WriteException(ex);
					var iex = ex.Unwrap();
					message = iex.Message;
					de = iex as DMSException;
				}

				if (m_doSkip)
				{
					break;
				}

				var param = new Dictionary<string, string>();
				param["type"] = "not_delete";
				param["entry"] = item.Id;
				param["error"] = message;
				Job.WaitForResume(param, de);

				if (Job.Cancel)
				{
					return false;
				}

				param = Job.Params;
				if (!param.ContainsKey("action") || (param["action"] != "skip" && param["action"] != "retry"))
				{
					throw new Exception("Invalid parameter.");
				}

				retry = param["action"] == "retry";
				if(!retry && param.ContainsKey("make_default"))
				{
					m_doSkip = true;
				}
			}
			while (retry);
			return false;
		}

		public void UpdateProgress(string currentElement)
		{

			var param = new Dictionary<string, string>();
			param["path"] = CurrentPath;
			param["element"] = currentElement;
			param["base_path"] = BasePath;
			param["num_files"] = NumFiles.ToString();
			param["num_folders"] = NumFolders.ToString();
			param["num_links"] = NumLinks.ToString();
			// The totals are only read here; they stay zero unless they are set through the
			// properties.
			param["total_files"] = TotalFiles.ToString();
			param["total_folders"] = TotalFolders.ToString();
			param["total_links"] = TotalLinks.ToString();

			// For example, 2 folders, 5 files and 1 link handled out of totals of 4, 10 and 2
			// report 8 of 16.
			long processed = NumFolders + NumFiles + NumLinks;
			long total = TotalFolders + TotalFiles + TotalLinks;

			Job.NotifyProgress(processed, total, "delete", param);
		}

		/// <summary>
		/// Sent with each progress update but not used to build CurrentPath, which holds only the
		/// names in Path below the starting folder.
		/// </summary>
		public string BasePath
		{
			get { return m_basePath; }
			set { m_basePath = value; }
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

		public int TotalFolders
		{
			get { return m_totalFolders; }
			set { m_totalFolders = value; }
		}

		public int TotalFiles
		{
			get { return m_totalFiles; }
			set { m_totalFiles = value; }
		}

		public int TotalLinks
		{
			get { return m_totalLinks; }
			set { m_totalLinks = value; }
		}
	}
}
