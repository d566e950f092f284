using Utility;
using Xunit;

namespace Tests
{
    public class UtilityTests
    {
        [Theory]
        [InlineData("127.0.0.5", true)]     // loopback's own subnet, 127.0.0.0/8
        [InlineData("203.0.113.7", false)]  // no interface here is on TEST-NET-3
        [InlineData("nasapi.example", false)]
        [InlineData("::1", false)]          // an IPv6 address is on no IPv4 subnet
        public void IsInSubnet_tells_a_local_address(string ip, bool expected)
        {
            Assert.Equal(expected, IPAddressExtensions.IsInSubnet(ip));
        }

        [Theory]
        [InlineData("zh-CN", "简体中文")]
        [InlineData("zh-TW", "繁體中文")]
        [InlineData("fr-FR", "Français")]   // native name, title-cased, region cut off
        public void LanguageData_display_names(string name, string expected)
        {
            var data = new LanguageData(name);
            // The cut before "(" leaves the space in front of it.
            Assert.Equal(expected, data.DisplayName.TrimEnd());
            Assert.Equal(name, data.Name);
        }
    }
}
