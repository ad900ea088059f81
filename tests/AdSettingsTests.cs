/*
 * Checks how CommonUtil.GetAdSettingsInfo turns the ad server's G- response headers into one
 * settings object. Size and close-button style come from the G-Style JSON, the ids and debug flag
 * come from G-NetworkKeys, and the platform comes from G-AdType combined with G-NetworkType.
 */
using System.Net;
using MelteRa;
using Xunit;

namespace Tests
{
    public class AdSettingsTests
    {
        [Fact]
        public void HeadersGiveSizeCloseButtonKeysAndPlatform()
        {
            var headers = new WebHeaderCollection();
            headers["G-AdType"] = "1";
            headers["G-NetworkType"] = "107";
            // The keys are split on the token |;| into app id, unit id and debug flag, so this
            // value gives app7, unit9 and true.
            headers["G-NetworkKeys"] = "app7|;|unit9|;|true";
            headers["G-Style"] = "{\"size\":{\"width\":320,\"height\":50},\"cbtn\":2}";

            var info = CommonUtil.GetAdSettingsInfo(headers);

            Assert.Equal(320, info.Width);
            Assert.Equal(50, info.Height);
            Assert.Equal("2", info.ClostBtnStyle);
            Assert.Equal("app7", info.AppId);
            Assert.Equal("unit9", info.UnitId);
            Assert.True(info.IsDebugMode);
            Assert.Equal(AdType.AirAd, info.PlatformAdType);
        }

        /// <summary>
        /// Without G-Style the settings are expected to fall back to 480 by 80 with close style
        /// "0". AdType 0 gives Html whatever the network, network 94 gives SmartAd, and network 55
        /// gives None.
        /// </summary>
        [Theory]
        [InlineData("0", null, AdType.Html)]
        [InlineData("1", "94", AdType.SmartAd)]
        [InlineData("1", "55", AdType.None)]
        public void PlatformFollowsAdTypeAndNetwork(string adType, string network, AdType expected)
        {
            var headers = new WebHeaderCollection();
            headers["G-AdType"] = adType;
            if (network != null)
            {
                headers["G-NetworkType"] = network;
            }

            var info = CommonUtil.GetAdSettingsInfo(headers);

            Assert.Equal(expected, info.PlatformAdType);
            Assert.Equal(480, info.Width);
            Assert.Equal(80, info.Height);
            Assert.Equal("0", info.ClostBtnStyle);
        }
    }
}
