/*
 * Keeps one open, exclusively locked stream per full file path, so a file stays locked across
 * repeated opens until ReleaseFile or Dispose closes it. A new lock comes from the subclass's
 * GetActualLock, retried on IOException. The wrapper's Close leaves the file open, so callers that
 * dispose the returned stream keep the lock. One lock object guards the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelnoTec.Common;
namespace MelnoTec.ERP.Util;

public abstract class FileLockBase : IFileLock, IDisposable
{
	/// <summary>
	/// Passes every stream call to the wrapped FileStream but overrides Close, so disposing it does
	/// not free the handle.
	/// </summary>
	private sealed class ReleasableStream : Stream
	{
		private readonly FileStream internalStream;

		/// <summary>
		/// Set only by Close on a non-seekable stream; GetLockedFileStream then closes and reopens
		/// the file.
		/// </summary>
		private bool closed;

		public override bool CanRead => internalStream.CanRead;

		public override bool CanSeek => internalStream.CanSeek;

		public override bool CanWrite => internalStream.CanWrite;

		public override long Length => internalStream.Length;

		public override long Position
		{
			get
			{
				return internalStream.Position;
			}
			set
			{
				internalStream.Position = value;
			}
		}

		public ReleasableStream(FileStream stream)
		{
			internalStream = stream;
		}

		public override void Flush()
		{
			internalStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return internalStream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return internalStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			internalStream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			internalStream.Write(buffer, offset, count);
		}

		public bool IsReleased()
		{
			return closed;
		}

		private void SetClosed(bool value)
		{
			closed = value;
		}

		public void ReleaseLock()
		{
			internalStream.Close();
		}

		public override void Close()
		{
			// A seekable stream stays open for reuse; a non-seekable one cannot be rewound, so it
			// is only flagged.
			if (!internalStream.CanSeek && !IsReleased())
			{
				SetClosed(value: true);
			}
		}
	}

	private readonly object lockObject = new object();

	private readonly Dictionary<string, ReleasableStream> fileLockCache;

	private bool disposed;

	protected FileLockBase()
	{
		fileLockCache = new Dictionary<string, ReleasableStream>();
	}

	public Stream OpenFile(string filename)
	{
		return GetLockedFileStream(filename);
	}

	public void ReleaseFile(string filename)
	{
		lock (lockObject)
		{
			// Full paths let different spellings share one entry; unknown paths are ignored.
			string fullPath = Path.GetFullPath(filename);
			if (fileLockCache.ContainsKey(fullPath))
			{
				ReleasableStream cachedStream = fileLockCache[fullPath];
				cachedStream?.ReleaseLock();
				fileLockCache.Remove(fullPath);
			}
		}
	}

	private Stream GetLockedFileStream(string path)
	{
		lock (lockObject)
		{
			string fullPath = Path.GetFullPath(path);
			if (fileLockCache.ContainsKey(fullPath))
			{
				ReleasableStream cachedStream = fileLockCache[fullPath];
				if (cachedStream?.IsReleased() == false)
				{
					// Rewinding lets each caller of a reused stream read from the start.
					if (cachedStream.CanSeek)
					{
						cachedStream.Seek(0L, SeekOrigin.Begin);
					}
					return cachedStream;
				}
				if (cachedStream?.IsReleased() == true)
				{
					cachedStream.ReleaseLock();
				}
			}
			try
			{
				ReleasableStream releasableStream = new ReleasableStream(GetLockedFileStreamInternal(fullPath));
				fileLockCache[fullPath] = releasableStream;
				return releasableStream;
			}
			catch (Exception ex)
			{
				// Any failure, including the final retried IOException, is logged and wrapped with
				// the full path.
				Logging.WriteError(StringDecryptor.Decode(-301588474) + fullPath + StringDecryptor.Decode(-301588464), ex);
				throw new FileLockedException(fullPath, ex);
			}
		}
	}

	private FileStream GetLockedFileStreamInternal(string path)
	{
		for (int i = 0; i < 5; i++)
		{
			try
			{
				return GetActualLock(path);
			}
			catch (IOException ex)
			{
				// Attempts one to four sleep 500, 1000, 1500 and 2000 ms, about five seconds in
				// all; the fifth IOException is rethrown, and other exceptions are never retried.
				if (i < 4)
				{
					Logging.WriteError(string.Format(StringDecryptor.Decode(-301588274), path, i + 1, 5), ex);
					Thread.Sleep(500 * (i + 1));
					continue;
				}
				throw;
			}
		}
		throw new Exception(StringDecryptor.Decode(-301588342));
	}

	protected abstract FileStream GetActualLock(string filename);

	protected virtual void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				lock (lockObject)
				{
					// Failures are only logged, so one bad handle does not keep the rest locked.
					foreach (ReleasableStream stream in fileLockCache.Values)
					{
						try
						{
							stream?.ReleaseLock();
						}
						catch (Exception e)
						{
							Logging.WriteException(e);
						}
					}
					fileLockCache.Clear();
				}
			}
			disposed = true;
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
