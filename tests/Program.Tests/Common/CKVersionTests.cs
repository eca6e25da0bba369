using System;
using MelnoTec.Common;
using Xunit;

namespace Program.Tests.Common
{
    public class CKVersionTests
    {
        [Fact]
        public void ParsesAndComparesPartByPartNumerically()
        {
            var installed = new CKVersion("1.2.9.99");
            var offered = new CKVersion("1.2.10.3");

            Assert.Equal("1.2.10.3", offered.ToString());
            Assert.True(offered > installed);
            Assert.True(installed < offered);
            Assert.Equal(1, offered.CompareTo(installed));
            Assert.True(new CKVersion("1.2.10.3") == offered);
        }

        [Fact]
        public void ParsingStopsAtTheFirstPartThatIsNoNumber()
        {
            Assert.Equal("2.0.0.0", new CKVersion("2.x.5").ToString());
            Assert.Equal("3.1.0.0", new CKVersion("3.1").ToString());
            Assert.True(new CKVersion("").IsZero);
        }

        [Fact]
        public void FormatsWithWidthAndRefusesToCompareWithNothing()
        {
            Assert.Equal("01.02.03", new CKVersion("1.2.3.4").ToString(2, 3));
            Assert.Throws<ArgumentException>(() => new CKVersion("1").CompareTo(null));
        }
    }
}
