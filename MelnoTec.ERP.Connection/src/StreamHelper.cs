/*
 * Joins several streams into one readable stream. A thread-pool worker writes into a PipeStream
 * while the caller reads the returned end. Each source is framed by a marshaled header carrying
 * its length and a fixed footer, then closed after copying. Errors are logged and the pipe is
 * closed so the reader sees the end.
 */
using MelnoTec.Common;
using static MelnoTec.DMS.Globals;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace MelnoTec.ERP.Connection
{
	internal class StreamHelper
	{
		public static Stream CombineStreams(Stream[] streams)
		{
			return GetPipedStream(delegate(Stream s)
			{
				MultiFileHeader header = default(MultiFileHeader);
				MultiFileFooter footer = default(MultiFileFooter);
				header.Id = MultiFileHeaderId;
				footer.Id = MultiFileFooterId;
				// One unmanaged buffer, sized to the larger struct, is reused to serialize both
				// header and footer.
				byte[] headerBytes = new byte[Marshal.SizeOf(header)];
				byte[] footerBytes = new byte[Marshal.SizeOf(footer)];
				IntPtr marshalBuffer = Marshal.AllocHGlobal(Math.Max(footerBytes.Length, headerBytes.Length));
				try
				{
					// The footer never changes, so it is serialized once before the loop.
					Marshal.StructureToPtr(footer, marshalBuffer, fDeleteOld: true);
					Marshal.Copy(marshalBuffer, footerBytes, 0, footerBytes.Length);
					// 524288 bytes is 512 KiB per read.
					byte[] copyBuffer = new byte[524288];
					int bytesRead;
					foreach (Stream stream in streams)
					{
						// Reading Length requires sources whose length is known, and the header
						// records this length before any data is copied.
						long length = stream.Length;
						header.Size = length;
						header.Name = "";
						Marshal.StructureToPtr(header, marshalBuffer, fDeleteOld: true);
						Marshal.Copy(marshalBuffer, headerBytes, 0, headerBytes.Length);
						s.Write(headerBytes, 0, headerBytes.Length);
						while ((bytesRead = stream.Read(copyBuffer, 0, copyBuffer.Length)) > 0)
						{
							s.Write(copyBuffer, 0, bytesRead);
						}
						s.Write(footerBytes, 0, footerBytes.Length);
						stream.Close();
					}
				}
				catch (Exception e)
				{
					Logging.WriteException(e);
					// Closing on failure ends the stream for the reader instead of leaving it
					// waiting for data.
					s.Close();
				}
				Marshal.FreeHGlobal(marshalBuffer);
			});
		}

		/// <summary>
		/// Returns at once; writeAction runs on a pool thread. The pipe is closed afterwards
		/// whether writeAction completes or throws, and an exception from closing is swallowed.
		/// </summary>
		private static Stream GetPipedStream(Action<Stream> writeAction)
		{
			PipeStream ps = new PipeStream();
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					writeAction(ps);
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
				}
				try
				{
					ps.Close();
				}
				catch
				{
				}
			});
			return ps;
		}
	}
}
