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
		/// <summary>
		/// Writes every stream as header, content and footer, one after another, into a single pipe
		/// read by the caller. Each source stream is closed after it is copied.
		/// </summary>
		public static Stream CombineStreams(Stream[] streams)
		{
			return GetPipedStream(delegate(Stream s)
			{
				MultiFileHeader structure = default(MultiFileHeader);
				MultiFileFooter structure2 = default(MultiFileFooter);
				// Fixed marker values for the header and footer structures.
				structure.Id = 1145128264u;
				structure2.Id = 1414483782u;
				byte[] array = new byte[Marshal.SizeOf(structure)];
				byte[] array2 = new byte[Marshal.SizeOf(structure2)];
				// One unmanaged buffer big enough for either structure is reused for each marshal
				// step.
				IntPtr intPtr = Marshal.AllocHGlobal(Math.Max(array2.Length, array.Length));
				try
				{
					// The footer is the same for every file, so it is marshalled once before the
					// loop.
					Marshal.StructureToPtr(structure2, intPtr, fDeleteOld: true);
					Marshal.Copy(intPtr, array2, 0, array2.Length);
					byte[] array3 = new byte[524288];
					int num;
					foreach (Stream stream in streams)
					{
						long length = stream.Length;
						// Length is taken up front, so the source streams must support Length.
						structure.Size = length;
						structure.Name = "";
						Marshal.StructureToPtr(structure, intPtr, fDeleteOld: true);
						Marshal.Copy(intPtr, array, 0, array.Length);
						s.Write(array, 0, array.Length);
						while ((num = stream.Read(array3, 0, array3.Length)) > 0)
						{
							s.Write(array3, 0, num);
						}
						s.Write(array2, 0, array2.Length);
						stream.Close();
					}
				}
				catch (Exception e)
				{
					Logging.WriteException(e);
					s.Close();
				}
				// Freed outside the try so the unmanaged buffer is released after both success and
				// a caught error.
				Marshal.FreeHGlobal(intPtr);
			});
		}

		/// <summary>
		/// Runs the writer on a thread pool thread and returns the pipe at once; the pipe is closed
		/// when the writer finishes or throws.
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
