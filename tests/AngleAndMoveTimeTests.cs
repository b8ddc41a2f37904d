using Selnevel.Common.Tools;
using Xunit;
using Type = Selnevel.Common.Tools.AngleTable.CameraType;

namespace Selnevel.Tests
{
    public class AngleAndMoveTimeTests
    {
        // Past the table ends the conversion leaves the table: wider angles take the wide end of the
        // other row, narrower ones are scaled by 4/3 (cut to hundredths) or 3/4 (cut, plus a hundredth).
        [Theory]
        [InlineData(70.0, true, Type.TypeA, 80.0)]
        [InlineData(70.0, true, Type.TypeB, 73.33)]
        [InlineData(2.0, true, Type.TypeA, 2.66)]
        [InlineData(3.0, false, Type.TypeA, 2.26)]
        [InlineData(80.0, false, Type.TypeA, 60.0)]
        public void ConvertsAnglesOutsideOrOnTheTable(double angle, bool from4_3, Type type, double expected)
        {
            Assert.Equal(expected, AngleConversion.ConvertAngle(angle, from4_3, type), 6);
        }

        // The whole zoom range, wide to tele, at the 7-step speed: the sum of the type A time row.
        [Fact]
        public void ZoomTimeAcrossTheWholeRange()
        {
            Assert.Equal(4.29644, PTZMoveTime.CalcZoomMoveTime(true, Type.TypeA, 7, 6000, 300), 6);
        }

        [Theory]
        [InlineData(true, Type.TypeA, 3, 300, 6000, 10.884114)] // the 3-step time row, either direction
        [InlineData(true, Type.TypeB, 7, 9000, 100, 1.342927)]  // type B rows; both ends clamped
        [InlineData(false, Type.TypeA, 7, 400, 300, 0.0)]       // 16:9 row: 4.00 is its tele end
        [InlineData(true, Type.TypeA, 7, 7000, 6500, 0.0)]      // both past the wide end
        [InlineData(true, Type.TypeA, 7, 1234, 1234, 0.0)]
        public void ZoomTimePicksRowsAndClamps(bool is4_3, Type type, int speed, double start, double stop, double expected)
        {
            Assert.Equal(expected, PTZMoveTime.CalcZoomMoveTime(is4_3, type, speed, start, stop), 6);
        }

        [Fact]
        public void PanAndTiltTimeForALongMove()
        {
            Assert.Equal(0.869917, PTZMoveTime.CalcPanMoveTime(2000, 2), 6);
            Assert.Equal(1.0, PTZMoveTime.CalcTiltMoveTime(3000, 2), 6);
        }

        // One row per band and speed branch: below the slow distance, then the slow, normal and fast
        // bands with speed 0 (camera's own), 1 and 2 (1 and 2 part only from the normal band on).
        [Theory]
        [InlineData(true, 100, 1, 0.266353)]
        [InlineData(true, 500, 0, 0.8535)]
        [InlineData(true, 500, 1, 0.663308)]
        [InlineData(true, 1000, 0, 1.3535)]
        [InlineData(true, 1000, 1, 0.773857)]
        [InlineData(true, 1000, 2, 0.764951)]
        [InlineData(true, 2000, 0, 2.3535)]
        [InlineData(true, 2000, 1, 0.916714)]
        [InlineData(false, 300, 1, 0.3655)]
        [InlineData(false, 800, 0, 0.797667)]
        [InlineData(false, 800, 1, 0.771889)]
        [InlineData(false, 1500, 0, 1.031)]
        [InlineData(false, 1500, 1, 0.883)]
        [InlineData(false, 1500, 2, 0.866714)]
        [InlineData(false, 3000, 0, 1.531)]
        [InlineData(false, 3000, 1, 1.083)]
        public void PanAndTiltTimeByBandAndSpeed(bool pan, double distance, int speed, double expected)
        {
            double time = pan ? PTZMoveTime.CalcPanMoveTime(distance, speed) : PTZMoveTime.CalcTiltMoveTime(distance, speed);
            Assert.Equal(expected, time, 6);
        }
    }
}
