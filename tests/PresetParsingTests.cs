/*
 * Covers PresetInfo.Parse and HomeInfo.Parse on full, China-layout and short replies, and the
 * DoubleForVBAdminTools helpers they use. Positions arrive as decimal text and are kept as
 * hundredths. An empty field leaves int.MinValue, and mode fields arrive as numbers that map to
 * the PTZInfo enums. A field group the reply does not fully reach keeps its defaults.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    public class PresetParsingTests
    {
        /// <summary>
        /// A full preset reply has fifteen fields. After apply, name, multilingual name and camera
        /// come pan, tilt and zoom. Then come the shade switch and level, the white balance mode
        /// with its R and B gains, brightness, and the focus mode with its value.
        /// </summary>
        [Fact]
        public void ParsesAFullPresetReply()
        {
            // Shade switch 1 takes level 5 as LV5, white balance 2 is Manual, focus 3 is Manual,
            // and "-5.5" becomes -550.
            var p = PresetInfo.Parse(new[] { "1", "Door", "DoorML", "3", "12.34", "-5.5", "40", "1", "5", "2", "300", "400", "7", "3", "250" },
                ConnectionData.Destination.Global);
            Assert.True(p.IsApply);
            Assert.Equal(new object[] { "Door", "DoorML", 3, 1234, -550, 4000 }, new object[] { p.PresetName, p.PresetNameML, p.CameraNum, p.Pan, p.Tilt, p.Zoom });
            Assert.Equal(PTZInfo.ShadeCorrectionMode.LV5, p.ShadeCorrection);
            Assert.Equal(PTZInfo.WhiteBalanceMode.Manual, p.WhiteBalance);
            Assert.Equal(new[] { 300, 400, 7, 250 }, new[] { p.WhiteBalanceRGain, p.WhiteBalanceBGain, p.Brightness, p.FocusValue });
            Assert.Equal(PTZInfo.FocusMode.Manual, p.Focus);
        }

        // China models have no multilingual name, so every later field sits one place earlier.
        [Fact]
        public void ParsesAChinaPresetReplyWithoutTheMultilingualName()
        {
            // The text "true" does not count as applied. Shade switch 2 gives Auto whatever its
            // level (4). White balance 3 is FluorescentL, focus 1 is Infinity, and "1.5" zoom
            // becomes 150.
            var p = PresetInfo.Parse(new[] { "true", "Gate", "2", "", "", "1.5", "2", "4", "3", "10", "20", "6", "1", "9" },
                ConnectionData.Destination.China);
            Assert.False(p.IsApply);
            Assert.Equal(new object[] { "Gate", "", 2, int.MinValue, int.MinValue, 150 }, new object[] { p.PresetName, p.PresetNameML, p.CameraNum, p.Pan, p.Tilt, p.Zoom });
            Assert.Equal(PTZInfo.ShadeCorrectionMode.Auto, p.ShadeCorrection);
            Assert.Equal(PTZInfo.WhiteBalanceMode.FluorescentL, p.WhiteBalance);
            Assert.Equal(new[] { 10, 20, 6, 9 }, new[] { p.WhiteBalanceRGain, p.WhiteBalanceBGain, p.Brightness, p.FocusValue });
            Assert.Equal(PTZInfo.FocusMode.Infinity, p.Focus);
        }

        // A reply long enough only for position and shade correction leaves the rest at the defaults.
        [Fact]
        public void AShortPresetReplyFillsOnlyTheLeadingGroups()
        {
            // The eleven fields reach the shade pair: switch 0 gives Off despite level 7. They
            // stop before the blue gain, so both gains stay 255 and brightness stays 0. A null
            // reply leaves pan at int.MinValue.
            var p = PresetInfo.Parse(new[] { "1", "A", "", "1", "1", "2", "3", "0", "7", "2", "300" }, ConnectionData.Destination.Global);
            Assert.Equal(new[] { 100, 200, 300 }, new[] { p.Pan, p.Tilt, p.Zoom });
            Assert.Equal(PTZInfo.ShadeCorrectionMode.Off, p.ShadeCorrection);
            Assert.Equal(new[] { 255, 255, 0 }, new[] { p.WhiteBalanceRGain, p.WhiteBalanceBGain, p.Brightness });
            Assert.Equal(int.MinValue, PresetInfo.Parse(null, ConnectionData.Destination.Global).Pan);
        }

        /// <summary>
        /// A home reply has no apply flag, names or camera number, so it starts at pan and has
        /// eleven fields.
        /// </summary>
        [Fact]
        public void ParsesAFullHomeReply()
        {
            // The empty zoom stays int.MinValue. Shade pair 1, 3 gives LV3, and focus 1 is
            // Infinity with value 0.
            var h = HomeInfo.Parse(new[] { "12.34", "-5", "", "1", "3", "2", "300", "400", "7", "1", "0" });
            Assert.Equal(new[] { 1234, -500, int.MinValue }, new[] { h.Pan, h.Tilt, h.Zoom });
            Assert.Equal(PTZInfo.ShadeCorrectionMode.LV3, h.ShadeCorrection);
            Assert.Equal(PTZInfo.WhiteBalanceMode.Manual, h.WhiteBalance);
            Assert.Equal(new[] { 300, 400, 7, 0 }, new[] { h.WhiteBalanceRGain, h.WhiteBalanceBGain, h.Brightness, h.FocusValue });
            Assert.Equal(PTZInfo.FocusMode.Infinity, h.Focus);
        }

        // Each group is read only when the reply reaches its last field (3, 5, 8, 9, 11 fields).
        [Theory]
        [InlineData(4, 100, PTZInfo.ShadeCorrectionMode.Off, 255, 0)]
        [InlineData(8, 100, PTZInfo.ShadeCorrectionMode.Auto, 30, 0)]
        [InlineData(9, 100, PTZInfo.ShadeCorrectionMode.Auto, 30, 5)]
        public void AShortHomeReplyFillsOnlyTheLeadingGroups(int length, int pan, PTZInfo.ShadeCorrectionMode shade, int rGain, int brightness)
        {
            // Trace for length 8: pan is 100, shade pair 2, 4 gives Auto, and gains 30 and 40 are
            // read. Brightness, the ninth field, is not. Focus needs all eleven fields, so it
            // keeps Auto in every row.
            var fields = new[] { "1", "2", "3", "2", "4", "0", "30", "40", "5", "3", "6" };
            var h = HomeInfo.Parse(fields.Take(length).ToArray());
            Assert.Equal(new[] { pan, rGain, brightness }, new[] { h.Pan, h.WhiteBalanceRGain, h.Brightness });
            Assert.Equal(shade, h.ShadeCorrection);
            Assert.Equal(PTZInfo.FocusMode.Auto, h.Focus);
        }

        [Theory]
        [InlineData("0", PTZInfo.ShadeCorrectionMode.Off)]
        [InlineData("1", PTZInfo.ShadeCorrectionMode.LV6)]
        [InlineData("9", PTZInfo.ShadeCorrectionMode.Auto)]
        public void HomeShadeCorrectionTakesTheLevelOnlyWhenSwitchedOn(string mode, PTZInfo.ShadeCorrectionMode expected)
        {
            // Switch 1 takes level 6 as LV6, switch 0 gives Off, and any other switch value, here
            // 9, gives Auto.
            Assert.Equal(expected, HomeInfo.Parse(new[] { "", "", "", mode, "6" }).ShadeCorrection);
        }

        // The camera writes numbers with a dot; parsing and formatting must not follow the user's culture.
        [Fact]
        public void DoubleParsingAndFormattingIgnoreTheUserCulture()
        {
            // de-DE writes a comma as its decimal separator, so parsing that followed the culture
            // would misread "12.34". The old culture is restored in finally so a failed assertion
            // cannot leave de-DE on the thread for later tests.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(12.34, DoubleForVBAdminTools.Parse("12.34"));
                Assert.True(DoubleForVBAdminTools.TryParse("-1.5", out double d));
                Assert.Equal(-1.5, d);
                // A trailing character makes TryParse fail rather than take the leading number.
                Assert.False(DoubleForVBAdminTools.TryParse("1.5x", out d));
                Assert.Equal("12.50", DoubleForVBAdminTools.ConvertString(12.5, true));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // Two decimals: padded, cut (not rounded), or added; without the format the value is as is.
        [Theory]
        [InlineData(7.0, true, "7.00")]
        [InlineData(-0.5, true, "-0.50")]
        [InlineData(12.345, true, "12.34")]
        [InlineData(12.34, true, "12.34")]
        [InlineData(12.345, false, "12.345")]
        public void ConvertStringFormatsToTwoDecimals(double value, bool format, string expected)
        {
            // 7.0 gains two zeros, and 12.345 loses its third decimal whether it would round up or
            // not.
            Assert.Equal(expected, DoubleForVBAdminTools.ConvertString(value, format));
        }
    }
}
