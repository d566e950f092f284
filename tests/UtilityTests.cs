using System.Net;
using Utility;
using Xunit;

namespace Tests
{
    public class UtilityTests
    {
        [Fact]
        public void IsInSubnet_sanity()
        {
            Assert.True(true);
        }
    }
}
