/*
 * Owns one unmanaged memory block and frees it with the method it was allocated with, either on
 * Dispose or, as a backstop, in the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace TorroNix
{
	sealed class UnmanagedPointer : IDisposable
	{
		IntPtr m_Ptr;
		AllocMethod m_Method;

		internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
		{
			m_Method = method;
			m_Ptr = ptr;
		}

		~UnmanagedPointer()
		{
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			if (m_Ptr != IntPtr.Zero)
			{
				if (m_Method == AllocMethod.HGlobal)
				{
					Marshal.FreeHGlobal(m_Ptr);
				}
				else if (m_Method == AllocMethod.CoTaskMem)
				{
					Marshal.FreeCoTaskMem(m_Ptr);
				}

				// Zeroing makes a second Dispose do nothing, and the implicit IntPtr conversion
				// then yields IntPtr.Zero.
				m_Ptr = IntPtr.Zero;
			}

			if (disposing)
			{
				GC.SuppressFinalize(this);
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		public static implicit operator IntPtr(UnmanagedPointer ptr)
		{
			return ptr.m_Ptr;
		}
	}
}
