using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.DMS.Connection;

namespace TorroNix
{
	/// <summary>
	/// Walks a local directory tree depth first (the counterpart of <see cref="RecursiveDBJob"/> for
	/// the files an upload takes from the disk); subclasses decide which directories to enter and
	/// handle each file.
	/// </summary>
	abstract class RecursiveFSJob : RecursiveJob<BgJobs.UploadFile>
	{
		/// <summary>
		/// Returns false only on cancellation, which stops the whole walk; skipped or unreadable
		/// directories return true so siblings continue.
		/// </summary>
		protected override bool IterateContainer(BgJobs.UploadFile parent)
		{
			if (this.Job.Cancel)
				return false;
			if (!EnterContainer(parent))
				return true;
			Path.Add(parent);
			try
			{
				BgJobs.UploadFile[] items;
				try
				{
					items = Directory.GetFileSystemEntries(parent.FullPath)
						.Select(p => new BgJobs.UploadFile { FullPath = p })
						.ToArray();
				}
				catch (IOException)
				{
					return true;
				}
				catch (System.UnauthorizedAccessException)
				{
					return true;
				}
				ContainerChildren(items);
				// Sub-directories are walked before the files of this directory are handled.
				foreach (var item in items.Where(a => a.UploadType == BgJobs.UploadType.Directory))
				{
					if (this.Job.Cancel)
						return false;
					if (!IterateContainer(item))
						return false;
				}
				foreach (var item in items.Where(a => a.UploadType == BgJobs.UploadType.File))
				{
					if (this.Job.Cancel)
						return false;
					IterateChild(item);
				}
				return true;
			}
			finally
			{
				Path.RemoveAt(Path.Count - 1);
				LeaveContainer(parent);
			}
		}
	}
}
