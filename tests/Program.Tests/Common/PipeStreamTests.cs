using System;
using System.IO;
using MelnoTec.Common;
using Xunit;

namespace Program.Tests.Common
{
    public class PipeStreamTests
    {
        [Fact]
        public void AWriteAfterTheReaderClosedEndsTheWriter_AndTheReaderStillGetsWhatCameBefore()
        {
            // The pipe is internal to MelnoTec.Common; the copy jobs use it as a plain Stream.
            var pipe = (Stream)Activator.CreateInstance(typeof(StreamWrapper).Assembly.GetType("MelnoTec.Common.PipeStream"), 16);
            pipe.Write(new byte[4], 0, 4);
            pipe.Close();

            Assert.Throws<EndOfStreamException>(() => pipe.Write(new byte[4], 0, 4));
            Assert.Equal(4, pipe.Read(new byte[16], 0, 16));
            Assert.Equal(0, pipe.Read(new byte[16], 0, 16));
        }
    }
}
