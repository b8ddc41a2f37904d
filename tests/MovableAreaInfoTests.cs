/*
 * Checks that MovableAreaInfo reports itself complete only once its limits are set, and that its
 * preset zoom minimum is derived from the limits given.
 */
using Selnevel.AdminTool.Preset.Tools;
using Xunit;

namespace Selnevel.Tests
{
    public class MovableAreaInfoTests
    {
        [Fact]
        public void IsFilledOnlyOnceEveryNeededLimitIsSet()
        {
            // ZoomMax is left out here, so IsFillFix stays false until it is set; IsFillPTZ also
            // waits for OpticalZoomMin.
            MovableAreaInfo area = new MovableAreaInfo { PanMin = -17000, PanMax = 17000, TiltMin = -9000, TiltMax = 0, ZoomMin = 100 };
            Assert.False(area.IsFillFix);
            area.ZoomMax = 6000;
            Assert.True(area.IsFillFix);
            Assert.False(area.IsFillPTZ);
            area.OpticalZoomMin = 300;
            Assert.True(area.IsFillPTZ);
        }

        [Theory]
        [InlineData(300, 6000, 300)]
        [InlineData(6000, 6000, 100)]
        [InlineData(int.MinValue, int.MinValue, 100)]
        [InlineData(int.MinValue, 6000, 100)]
        public void PresetZoomMinPrefersTheOpticalMinimum(int opticalZoomMin, int zoomMax, int expected)
        {
            // Only the first row returns the optical minimum (300 below ZoomMax 6000). An optical
            // minimum equal to ZoomMax, or int.MinValue, falls back to ZoomMin, 100.
            MovableAreaInfo area = new MovableAreaInfo { ZoomMin = 100, OpticalZoomMin = opticalZoomMin, ZoomMax = zoomMax };
            Assert.Equal(expected, area.PresetZoomMin);
        }
    }
}
