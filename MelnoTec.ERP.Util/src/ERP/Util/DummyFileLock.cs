/*
 * Two IFileLock implementations. One opens nothing and returns an empty stream. The other opens
 * the file for exclusive read and write access.
 */
using System.IO;
using MelnoTec.Common;

namespace MelnoTec.ERP.Util
{
	public class DummyFileLock : IFileLock
	{
		public DummyFileLock() { }

		public Stream OpenFile(string filename)
		{
			return Stream.Null;
		}

		public void ReleaseFile(string filename)
		{
			// NOOP
		}

		public void Dispose()
		{
			// dummy
		}
	}
	public class FileLock : FileLockBase
	{
		public FileLock() { }
		protected override FileStream GetActualLock(string filename)
		{
			// FileShare.None makes other attempts to open the file fail while this stream stays
			// open.
			return new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
		}
	}
}
