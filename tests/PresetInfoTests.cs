/*
 * Runs raw reply fields through PresetPTZInfo.Parse and PresetHomeInfo.Parse and checks the values
 * the preset screen reads back: the apply flag, both names and positions.
 */
using Selnevel.AdminTool.Preset.Tools;
using Xunit;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.Tests
{
    // The field rules themselves are PresetInfo's and HomeInfo's (PresetParsingTests); these follow
    // the preset screen's own Parse methods.
    public class PresetInfoTests
    {
        [Fact]
        public void ParsesAPresetForThePresetScreen()
        {
            // Positions turn from decimal text into hundredths: "12.34" gives 1234, "-5" gives
            // -500 and "4.5" gives 450.
            PresetPTZInfo info = PresetPTZInfo.Parse(new[] { "1", "Door", "Tor", "1", "12.34", "-5", "4.5" }, Destination.Global);
            Assert.True(info.IsApply);
            Assert.Equal(new[] { "Door", "Tor" }, new[] { info.PresetName, info.PresetNameML });
            Assert.Equal(new[] { 1234, -500, 450 }, new[] { info.Pan, info.Tilt, info.Zoom });
        }

        [Fact]
        public void AHomePositionIsAlwaysApplied()
        {
            // The empty tilt stays int.MinValue. A null reply still parses, with IsApply true.
            PresetHomeInfo home = PresetHomeInfo.Parse(new[] { "-1.5", "", "2" });
            Assert.True(home.IsApply);
            Assert.Equal(new[] { -150, int.MinValue, 200 }, new[] { home.Pan, home.Tilt, home.Zoom });
            Assert.True(PresetHomeInfo.Parse(null).IsApply);
        }
    }
}
