/*
 * Exception naming the file that could not be locked; the file-and-inner constructor passes an
 * empty message.
 */
using System;
namespace MelnoTec.ERP.Util;

public class FileLockedException : Exception
{
	private readonly string file;

	public string File => file;

	public FileLockedException()
	{
	}

	public FileLockedException(string fileName)
		: this()
	{
		file = fileName;
	}

	public FileLockedException(string fileName, Exception inner)
		: base(string.Empty, inner)
	{
		file = fileName;
	}

	public FileLockedException(string fileName, string message, Exception inner)
		: base(message, inner)
	{
		file = fileName;
	}
}
