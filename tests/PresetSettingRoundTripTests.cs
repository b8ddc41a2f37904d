/*
 * Writes preset, home and tour settings to the camera behind Conn() with AdminSet, reads them back
 * with CameraInformation, and compares what parses out with what went in. PresetSettingKeys turns
 * Format output into key=value settings for one slot, home or tour, and pulls the matching strings
 * back out of the reply. Each test goes through WriteAndRead, so a failed write stops the test
 * before anything is read.
 */
using System.Reflection;
using System.Runtime.Serialization;
using Selnevel.AdminTool.Preset.Tools;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    // What the Preset program saves goes to the stand-in through admin/-set- and comes back
    // through info.cgi in the layout its Parse methods read.
    public class PresetSettingRoundTripTests : CameraTestBase
    {
        /// <summary>
        /// The write is synchronous and asserted. The read is asynchronous: Get from CameraTestBase
        /// is handed a start function that wires CameraInformationCompleted to its done callback
        /// before the request starts, so the completion cannot arrive unobserved.
        /// </summary>
        CameraInformation WriteAndRead(string[] settings)
        {
            Assert.True(new AdminSet(Conn()).DoAdminSetSync(new AdminSetParameter { Settings = settings }, Settings()));
            var info = new CameraInformation(Conn());
            return Get<CameraInformation>(info, done =>
            {
                info.CameraInformationCompleted = done.Invoke;
                return info.StartCameraInformation(null, null, CameraInformation.CameraInformationType.None, -1, Settings());
            });
        }

        /// <summary>
        /// Putting every compared property into one array lets a single Assert.Equal report the
        /// whole preset at once.
        /// </summary>
        static object[] Fields(PTZInfo p) => new object[] { p.IsApply, p.PresetName, p.PresetNameML, p.CameraNum, p.Pan, p.Tilt, p.Zoom,
            p.ShadeCorrection, p.WhiteBalance, p.WhiteBalanceRGain, p.WhiteBalanceBGain, p.Brightness, p.Focus, p.FocusValue };

        /// <summary>
        /// The name holds '&amp;', '=' and a non-ASCII letter, which the key=value settings must
        /// carry through unchanged.
        /// </summary>
        static PresetPTZInfo Preset() => new PresetPTZInfo { IsApply = true, PresetName = "Door & Gate=1 ü", PresetNameML = "Tür", CameraNum = 1,
            Pan = 1234, Tilt = -550, Zoom = 4000, ShadeCorrection = PTZInfo.ShadeCorrectionMode.LV5, WhiteBalance = PTZInfo.WhiteBalanceMode.Manual,
            WhiteBalanceRGain = 300, WhiteBalanceBGain = 400, Brightness = 2, Focus = PTZInfo.FocusMode.Manual, FocusValue = 250 };

        [Theory]
        [InlineData(ConnectionData.Destination.Global)]
        [InlineData(ConnectionData.Destination.China)]
        public void APresetComesBackAsSaved(ConnectionData.Destination destination)
        {
            var saved = Preset();
            // Slot 3 is written and read in the layout of the given destination.
            var read = WriteAndRead(PresetSettingKeys.GetPresetSettings(3, PresetInfo.Format(saved, destination), destination));
            var back = PresetPTZInfo.Parse(PresetSettingKeys.GetPresetStrings(read, 3, destination), destination);
            // China models keep no multilingual name.
            if (destination == ConnectionData.Destination.China) saved.PresetNameML = "";
            Assert.Equal(Fields(saved), Fields(back));
        }

        [Fact]
        public void TheHomePositionComesBackAsSaved()
        {
            // The home position has no names or camera number, so those stay at their defaults on
            // both sides.
            var saved = new PresetPTZInfo { Pan = -17000, Tilt = 1, ShadeCorrection = PTZInfo.ShadeCorrectionMode.Auto,
                WhiteBalance = PTZInfo.WhiteBalanceMode.Sodium, Brightness = 1, Focus = PTZInfo.FocusMode.Infinity, FocusValue = 9 };
            var read = WriteAndRead(PresetSettingKeys.GetHomeSettings(HomeInfo.Format(saved)));
            var back = PresetHomeInfo.Parse(PresetSettingKeys.GetHomeStrings(read));
            // A parsed home position is always applied, so the expected value is set to match
            // after saving.
            saved.IsApply = true;
            Assert.Equal(Fields(saved), Fields(back));
        }

        // TourInfo's constructor reads WPF's Application.Current, which Mono lacks, so TourInfo.Parse
        // cannot run here: the tour is built without its constructor and its fields are compared.
        [Theory]
        [InlineData(ConnectionData.CameraType.SupportPTZ, "2:35:5,5:39:120,")]
        [InlineData(ConnectionData.CameraType.None, "2:0:5,5:0:120,")]
        public void TheTourComesBackAsSaved(ConnectionData.CameraType cameraType, string schedule)
        {
            // GetUninitializedObject runs no constructor at all, so cameraType is set by
            // reflection. If the private field is renamed, GetField returns null and SetValue
            // throws.
            var tour = (TourInfo)FormatterServices.GetUninitializedObject(typeof(TourInfo));
            typeof(TourInfo).GetField("cameraType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tour, cameraType);
            tour.AutoTour = 1;
            tour.IsSetupTourTimes = true;
            tour.StartHour = 8;
            tour.StartMinute = 30;
            tour.StopHour = 17;
            tour.TourSchedule = new[]
            {
                new TourMember { PresetNumber = 2, PanTiltSpeed = 2, ZoomSpeed = 0, PauseTimePTZ = 5 },
                new TourMember { PresetNumber = 5, PanTiltSpeed = 2, ZoomSpeed = 1, PauseTimePTZ = 120 },
            };
            var read = WriteAndRead(PresetSettingKeys.GetTourSettings(tour.Format()));
            // Each tour member comes back as preset:value:pause. A PTZ camera gives 35 and 39 for
            // the two speed pairs, and CameraType.None gives 0 for both.
            Assert.Equal(new[] { "1", schedule, "1", "8", "30", "17", "0" }, PresetSettingKeys.GetTourStrings(read));
        }

        // A slot the camera reports only in part reads up to the first missing key, which Parse takes
        // as an empty slot instead of failing on it.
        [Fact]
        public void ASlotWithMissingKeysParsesAsEmpty()
        {
            // Only apply and name are written. The expected value is a default PresetPTZInfo, so
            // even apply=1 reads back as not applied.
            var read = WriteAndRead(new[] { "p.9.apply=1", "p.9.name=X" });
            var back = PresetPTZInfo.Parse(PresetSettingKeys.GetPresetStrings(read, 9, ConnectionData.Destination.Global), ConnectionData.Destination.Global);
            Assert.Equal(Fields(new PresetPTZInfo()), Fields(back));
        }

        [Fact]
        public void ReadsTheViewRestrictionAndTheVideoSeries()
        {
            // These values go straight into the camera, not through admin set. The empty bottom
            // reads back as int.MinValue, while Top 1000 and Tele 100 are not set by this test.
            Cam["c.1.view.restriction"] = "on";
            Cam["c.1.view.restriction.bottom"] = "";
            var read = WriteAndRead(new[] { "video.series=HD720" });
            var area = PresetSettingKeys.GetVisibleAreaInfo(read);
            Assert.Equal(new object[] { true, 1000, int.MinValue, 100 }, new object[] { area.IsApply, area.Top, area.Bottom, area.Tele });
            Assert.Equal(ImageSizeForVBAdminTools.VideoSeriesType.HD720, PresetSettingKeys.GetVideoSeries(read));
        }
    }
}
