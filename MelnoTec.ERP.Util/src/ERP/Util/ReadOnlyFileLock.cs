/*
 * Opens an existing file read-only with FileShare.None, so no other handle can open it meanwhile.
 */
using System.IO;
namespace MelnoTec.ERP.Util;

public class ReadOnlyFileLock : FileLockBase
{
	public ReadOnlyFileLock()
	{
	}

	protected override FileStream GetActualLock(string filename)
	{
		return new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);
	}
}
