using Selnevel.AdminTool.Preset.Tools;
using Selnevel.Common.Tools;
using Xunit;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.Tests
{
    public class PresetInfoTests
    {
        [Fact]
        public void ParsesAGlobalPreset()
        {
            PresetPTZInfo info = PresetPTZInfo.Parse(new[] { "1", "Door", "Tor", "1", "12.34", "-5", "4.5", "1", "3", "2", "100", "120", "2", "3", "40" }, Destination.Global);
            Assert.True(info.IsApply);
            Assert.Equal(new[] { "Door", "Tor" }, new[] { info.PresetName, info.PresetNameML });
            Assert.Equal(new[] { 1234, -500, 450, 100, 120, 2, 40 }, new[] { info.Pan, info.Tilt, info.Zoom, info.WhiteBalanceRGain, info.WhiteBalanceBGain, info.Brightness, info.FocusValue });
            Assert.Equal(PTZInfo.ShadeCorrectionMode.LV3, info.ShadeCorrection);
            Assert.Equal(PTZInfo.WhiteBalanceMode.Manual, info.WhiteBalance);
            Assert.Equal(PTZInfo.FocusMode.Manual, info.Focus);
        }

        [Fact]
        public void AChinaPresetHasNoMultilingualNameAndAShortReplyKeepsTheRest()
        {
            PresetPTZInfo info = PresetPTZInfo.Parse(new[] { "0", "A", "2", "", "1", "", "2", "0" }, Destination.China);
            Assert.False(info.IsApply);
            Assert.Equal(string.Empty, info.PresetNameML);
            Assert.Equal(new[] { 2, int.MinValue, 100, int.MinValue }, new[] { info.CameraNum, info.Pan, info.Tilt, info.Zoom });
            Assert.Equal(PTZInfo.ShadeCorrectionMode.Auto, info.ShadeCorrection);
            Assert.Equal(PTZInfo.DEFAULT_GAIN_LEVEL, info.WhiteBalanceRGain);

            info = PresetPTZInfo.Parse(new[] { "1", "A", "B", "1", "1", "1" }, Destination.Global);
            Assert.False(info.IsApply);
            Assert.Equal(int.MinValue, info.Pan);
        }

        [Fact]
        public void ParsesAHomePositionAsApplied()
        {
            PresetHomeInfo home = PresetHomeInfo.Parse(new[] { "-1.5", "", "2", "0", "5", "4", "10", "20", "1", "1", "0" });
            Assert.True(home.IsApply);
            Assert.Equal(new[] { -150, int.MinValue, 200, 10, 20, 1 }, new[] { home.Pan, home.Tilt, home.Zoom, home.WhiteBalanceRGain, home.WhiteBalanceBGain, home.Brightness });
            Assert.Equal(PTZInfo.ShadeCorrectionMode.Off, home.ShadeCorrection);
            Assert.Equal(PTZInfo.WhiteBalanceMode.FluorescentH, home.WhiteBalance);
            Assert.Equal(PTZInfo.FocusMode.Infinity, home.Focus);

            home = PresetHomeInfo.Parse(null);
            Assert.True(home.IsApply);
            Assert.Equal(int.MinValue, home.Pan);
        }
    }
}
