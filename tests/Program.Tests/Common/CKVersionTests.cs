using System;
using System.Linq;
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
        public void SortsFormatsAndGuardsTheSharedZero()
        {
            var sorted = new[] { "10.0", "2.5.1", "2.5" }.Select(v => new CKVersion(v)).OrderBy(v => v).Select(v => v.ToString());
            Assert.Equal(new[] { "2.5.0.0", "2.5.1.0", "10.0.0.0" }, sorted);

            Assert.Equal("01.02.03", new CKVersion("1.2.3.4").ToString(2, 3));
            Assert.Throws<NotSupportedException>(() => CKVersion.Zero.Major = 1);
            Assert.Throws<ArgumentException>(() => new CKVersion("1").CompareTo(null));
        }
    }
}
