using Checker.Utils.WebUtils;
using Xunit;

namespace Checker.Tests
{
    public class ClearLinkTests
    {
        [Fact]
        public void OneArgumentFormStripsSchemeWwwAndLastSlash()
        {
            Assert.Equal("example.com/path", ClearLink.Clear("http://www.Example.com/path/"));
        }
    }
}
