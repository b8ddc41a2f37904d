/*
 * Checks that TourMember's setters bring speeds and pause times into range, setting IsRound
 * whenever they had to change a value.
 */
using Selnevel.AdminTool.Preset.Tools;
using Xunit;

namespace Selnevel.Tests
{
    public class TourMemberTests
    {
        [Theory]
        [InlineData(1, 1, false)]
        [InlineData(5, 2, true)]
        [InlineData(-1, 0, true)]
        public void ClampsThePanTiltSpeed(int value, int stored, bool isRound)
        {
            // 1 is kept without the flag, while 5 is lowered to 2 and -1 raised to 0, both
            // flagged.
            TourMember member = new TourMember { RealPanTiltSpeed = value };
            Assert.Equal(new object[] { stored, isRound }, new object[] { member.PanTiltSpeed, member.IsRound });
        }

        [Theory]
        [InlineData(7, 7, 1, false)]
        [InlineData(5, 3, 0, false)]
        [InlineData(9, 7, 1, true)]
        [InlineData(0, 3, 0, true)]
        public void KeepsTheZoomSpeedsInStep(int real, int storedReal, int zoom, bool isRound)
        {
            // 7 is kept with zoom speed 1, and 5 becomes 3 with zoom speed 0 but without the flag.
            // 9 becomes 7 and 0 becomes 3, both flagged.
            TourMember member = new TourMember { RealZoomSpeed = real };
            Assert.Equal(new object[] { storedReal, zoom, isRound }, new object[] { member.RealZoomSpeed, member.ZoomSpeed, member.IsRound });
        }

        [Fact]
        public void ClampsTheUsersZoomSpeedWithoutTheFlag()
        {
            // Setting ZoomSpeed directly clamps 4 to 1 and moves RealZoomSpeed to 7 with no flag.
            TourMember member = new TourMember { ZoomSpeed = 4 };
            Assert.Equal(new object[] { 1, 7, false }, new object[] { member.ZoomSpeed, member.RealZoomSpeed, member.IsRound });
        }

        [Theory]
        [InlineData(47, 45, false, 47, false)]
        [InlineData(123, 120, true, 1, true)]
        [InlineData(0, 0, false, 1, true)]
        public void ClampsThePauseTimes(int value, int ptz, bool ptzRound, int fix, bool fixRound)
        {
            // For PTZ, 47 becomes 45 and 0 is kept, both without the flag, while 123 becomes 120
            // with the flag. For Fix, 47 is kept, but 123 and 0 both become 1 with the flag.
            TourMember ptzMember = new TourMember { PauseTimePTZ = value };
            TourMember fixMember = new TourMember { PauseTimeFix = value };
            Assert.Equal(new object[] { ptz, ptzRound, fix, fixRound }, new object[] { ptzMember.PauseTimePTZ, ptzMember.IsRound, fixMember.PauseTimeFix, fixMember.IsRound });
        }

        [Fact]
        public void KeepsTheMoveSpeedAtZero()
        {
            // Any move speed here is reset to 0, and IsRound records the change.
            TourMember member = new TourMember { MoveSpeed = 2 };
            Assert.Equal(0, member.MoveSpeed);
            Assert.True(member.IsRound);
        }
    }
}
