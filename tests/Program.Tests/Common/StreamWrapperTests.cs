/*
 * Checks the wrapper's Seek: the new position is written through the pointer, and a null pointer
 * skips that write. Also checks that finalizing a wrapper whose constructor threw does not throw.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using MelnoTec.Common;
using Xunit;

namespace Program.Tests.Common
{
    public class StreamWrapperTests
    {
        [Fact]
        public void SeekWritesTheWhole64BitPositionAndSkipsANullPointer()
        {
            var wrapper = new StreamWrapper(new MemoryStream(new byte[16]));
            IntPtr position = Marshal.AllocHGlobal(8);
            try
            {
                // Filling all eight bytes with -1 means a 32-bit write of 5 would leave the upper
                // bytes set and fail the check.
                Marshal.WriteInt64(position, -1);
                wrapper.Seek(5, 0, position);
                Assert.Equal(5, Marshal.ReadInt64(position));
                // Origin 1 moves from the current position: 5 + 2 = 7. The seek still happens with
                // IntPtr.Zero, and the next call reads 7.
                wrapper.Seek(2, 1, IntPtr.Zero);
                wrapper.Seek(0, 1, position);
                Assert.Equal(7, Marshal.ReadInt64(position));
            }
            finally
            {
                Marshal.FreeHGlobal(position);
            }
        }

        [Fact]
        public void AWrapperRefusedForANullStreamIsFinalizedQuietly()
        {
            Assert.Throws<ArgumentNullException>(() => new StreamWrapper(null));

            // The finalizer of the wrapper left behind, run here rather than by the collector (which ends the process on an exception).
            var refused = (StreamWrapper)FormatterServices.GetUninitializedObject(typeof(StreamWrapper));
            // The object is finalized once by the call below, so the collector is kept from doing
            // it again.
            GC.SuppressFinalize(refused);
            typeof(StreamWrapper).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(refused, null);
        }
    }
}
