/*
 * Reads a camera's patrol tour reply, a seven-field array, into a TourInfo: the auto-tour flag, a
 * comma-separated schedule of stops, whether tour times are set, and the start and stop hour and
 * minute. The constructor takes the camera type from the running WPF App. Parse uses that type to
 * choose between the fixed and PTZ schedule formats. Each schedule entry becomes a TourMember,
 * whose setters clamp the values and flag any rounding. Format gives the seven fields back.
 */
using System;
using System.Windows;
using Selnevel.AdminTool.Preset;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.AdminTool.Preset.Tools {
    public class TourInfo {
        /// <summary>
        /// Stays at the enum's default when no Application is running, and IsFixCamera then tests
        /// that default.
        /// </summary>
        private CameraType cameraType;

        public Int32 AutoTour { get; set; }

        public TourMember[] TourSchedule { get; set; }

        public Boolean IsSetupTourTimes { get; set; }

        public Int32 StartHour { get; set; }

        public Int32 StartMinute { get; set; }

        public Int32 StopHour { get; set; }

        public Int32 StopMinute { get; set; }

        private Boolean IsFixCamera {
            get {
                // A camera counts as fixed when the PTZ flag bit is missing from cameraType; other
                // flags do not matter.
                return (this.cameraType & CameraType.SupportPTZ) == CameraType.None;
            }
        }

        public TourInfo() {
            if (Application.Current != null) {
                this.cameraType = ((App)Application.Current).CameraType;
            }
        }

        public static TourInfo Parse(String[] informations) {
            TourInfo tourInfo = new TourInfo();
            // An array of any other length gives a TourInfo with default values and a null
            // TourSchedule. An empty field keeps its default, and a non-numeric field makes
            // Int32.Parse throw a FormatException.
            if (informations != null && informations.Length == 7) {
                // Auto Tour(0/1)
                if (!String.IsNullOrEmpty(informations[0])) {
                    tourInfo.AutoTour = Int32.Parse(informations[0]);
                }

                // Tour Schedule(Preset#:panTiltSpeed+zoomSpeed:PauseTime,Preset#:panTiltSpeed+zoomSpeed:PauseTime,)
                if (!String.IsNullOrEmpty(informations[1])) {
                    // RemoveEmptyEntries drops the empty piece left by a trailing comma, so
                    // "1:35:10,2:35:10," yields two entries.
                    String[] tourScheduleInfo = informations[1].Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tourScheduleInfo != null && tourScheduleInfo.Length > 0) {
                        if (tourInfo.IsFixCamera) {
                            tourInfo.TourSchedule = ParseFix(tourScheduleInfo);
                        }
                        else {
                            tourInfo.TourSchedule = ParsePTZ(tourScheduleInfo);
                        }
                    }
                }

                // Set TourTimes(1:active/0:deactive)
                if (!String.IsNullOrEmpty(informations[2])) {
                    // Any value other than "1", such as "0" or "2", gives false.
                    tourInfo.IsSetupTourTimes = informations[2] == "1";
                }

                // Tour time start hour(0~23)
                if (!String.IsNullOrEmpty(informations[3])) {
                    // ユーザ設定
                    tourInfo.StartHour = Int32.Parse(informations[3]);
                }

                // Tour time start minute(0~59)
                if (!String.IsNullOrEmpty(informations[4])) {
                    // ユーザ設定
                    tourInfo.StartMinute = Int32.Parse(informations[4]);
                }

                // Tour time stop hour(0~23)
                if (!String.IsNullOrEmpty(informations[5])) {
                    // ユーザ設定
                    tourInfo.StopHour = Int32.Parse(informations[5]);
                }

                // Tour time stop minute(0~59)
                if (!String.IsNullOrEmpty(informations[6])) {
                    // ユーザ設定
                    tourInfo.StopMinute = Int32.Parse(informations[6]);
                }
            }
            return tourInfo;
        }

        /// <summary>
        /// The seven fields Parse reads, in its order. Each schedule entry is followed by a comma,
        /// and its middle part is the speed byte of the PTZ layout (pan/tilt speed in the high four
        /// bits, the camera's zoom speed in the low four) or the move speed of the fixed layout.
        /// </summary>
        public String[] Format() {
            String tourSchedule = String.Empty;
            if (this.TourSchedule != null) {
                foreach (TourMember member in this.TourSchedule) {
                    if (this.IsFixCamera) {
                        tourSchedule += member.PresetNumber + ":" + member.MoveSpeed + ":" + member.PauseTimeFix + ",";
                    }
                    else {
                        tourSchedule += member.PresetNumber + ":" + ((member.RealPanTiltSpeed << 4) | member.RealZoomSpeed) + ":" + member.PauseTimePTZ + ",";
                    }
                }
            }
            return new String[] {
                this.AutoTour.ToString(),
                tourSchedule,
                this.IsSetupTourTimes ? "1" : "0",
                this.StartHour.ToString(),
                this.StartMinute.ToString(),
                this.StopHour.ToString(),
                this.StopMinute.ToString(),
            };
        }

        /// <summary>
        /// Each entry has the form "preset:speed:pause". An entry that does not split into exactly
        /// three parts stays a default TourMember, so the array length always matches the entry
        /// count.
        /// </summary>
        private static TourMember[] ParsePTZ(String[] tourScheduleInfo) {
            TourMember[] tourSchedule = new TourMember[tourScheduleInfo.Length];
            for (int i = 0; i < tourScheduleInfo.Length; ++i) {
                tourSchedule[i] = new TourMember();
                // Preset#+PanTiltSpeed+ZoomSpeed+PauseTime
                String[] tourMemberInfo = tourScheduleInfo[i].Split(new Char[] { ':' });
                if (tourMemberInfo != null) {
                    // Preset#
                    if (tourMemberInfo.Length == 3) {
                        tourSchedule[i].PresetNumber = Int32.Parse(tourMemberInfo[0]);

                        // PanTiltSpeed + ZoomSpeed
                        Byte speedSetting = Byte.Parse(tourMemberInfo[1]);
                        // The speed byte packs the pan/tilt speed into the high four bits and the
                        // zoom speed into the low four bits; for example, "35" is 0x23, which
                        // gives pan/tilt 2 and zoom 3. Values above 255 make Byte.Parse throw.
                        speedSetting = (Byte)(speedSetting >> 4);
                        tourSchedule[i].RealPanTiltSpeed = speedSetting;
                        speedSetting = Byte.Parse(tourMemberInfo[1]);
                        // Shifting left by four and casting back to Byte discards the high four
                        // bits, and the right shift then moves the low four bits back into place.
                        speedSetting = (Byte)(speedSetting << 4);
                        speedSetting = (Byte)(speedSetting >> 4);
                        tourSchedule[i].RealZoomSpeed = speedSetting;

                        // PauseTime
                        tourSchedule[i].PauseTimePTZ = Int32.Parse(tourMemberInfo[2]);
                    }
                }
            }
            return tourSchedule;
        }

        /// <summary>
        /// Uses the same three-part layout, but the middle field is a single move speed and the
        /// pause goes through PauseTimeFix, which has its own lower limit and no rounding to
        /// multiples of five.
        /// </summary>
        private static TourMember[] ParseFix(String[] tourScheduleInfo) {
            TourMember[] tourSchedule = new TourMember[tourScheduleInfo.Length];
            for (int i = 0; i < tourScheduleInfo.Length; ++i) {
                tourSchedule[i] = new TourMember();
                // Preset#+Speed+PauseTime
                String[] tourMemberInfo = tourScheduleInfo[i].Split(new Char[] { ':' });
                if (tourMemberInfo != null) {
                    // Preset#
                    if (tourMemberInfo.Length == 3) {
                        tourSchedule[i].PresetNumber = Int32.Parse(tourMemberInfo[0]);

                        // MoveSpeed
                        tourSchedule[i].MoveSpeed = Byte.Parse(tourMemberInfo[1]);

                        // PauseTime
                        tourSchedule[i].PauseTimeFix = Int32.Parse(tourMemberInfo[2]);
                    }
                }
            }
            return tourSchedule;
        }
    }
}
