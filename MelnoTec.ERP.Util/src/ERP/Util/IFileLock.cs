using System;
using System.IO;
namespace MelnoTec.ERP.Util;

/// <summary>
/// Hands out a file's content while the file is held for the caller; ReleaseFile lets it go again.
/// </summary>
public interface IFileLock : IDisposable
{
	Stream OpenFile(string filename);

	void ReleaseFile(string filename);
}
