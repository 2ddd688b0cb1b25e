/*
 * Checks VersionNumber's greater-than on versions with different numbers of parts. Parts compare
 * as numbers, so 1.10.0 beats 1.9.5, and a nonzero extra part makes a version newer. Trailing zero
 * parts make no difference.
 */
using SytaRen;
using Xunit;

namespace SytaRen.Tests.Web
{
    public class VersionNumberTests
    {
        [Theory]
        [InlineData("1.10.0", "1.9.5")]
        [InlineData("2.0.0.1", "2.0")]
        [InlineData("1.4.3", "1.4.2.118")]
        public void NewerVersionIsGreater(string newer, string older)
        {
            Assert.True(new VersionNumber(newer) > new VersionNumber(older));
            Assert.False(new VersionNumber(older) > new VersionNumber(newer));
        }

        [Fact]
        public void SameVersionWrittenDifferentlyIsNotNewer()
        {
            Assert.False(new VersionNumber("2.0") > new VersionNumber("2.0.0"));
            Assert.False(new VersionNumber("2.0.0") > new VersionNumber("2.0"));
        }
    }
}
