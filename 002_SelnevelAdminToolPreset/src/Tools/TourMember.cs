/*
 * Holds one tour stop and keeps its speeds and pause time within the ranges the preset screen
 * allows. Setters clamp out-of-range input and set IsRound, which nothing here clears, so callers
 * can tell that a camera value was altered. Zoom speed is stored twice, as the user choice 0 or 1
 * and as the camera value 3 or 7, and both setters keep the pair in step. One pauseTime field
 * backs both the PTZ and the fixed pause properties.
 */
using System;
using System.Linq;

namespace Selnevel.AdminTool.Preset.Tools
{
    public class TourMember
    {
        private const Int32 PAUSE_TIME_MIN_PTZ = 0;
        private const Int32 PAUSE_TIME_MIN_FIX = 1;
        private const Int32 PAUSE_TIME_MAX = 120;

        private enum ZoomSpeedList
        {
            Slow = 0, Fast = 1,
        }
        private enum PanTiltSpeedList
        {
            Slow = 0, Normal = 1, Fast = 2
        }

        private enum RealPanTiltSpeedList
        {
            Slow = 0, Normal = 1, Fast = 2,
        }

        private enum RealZoomSpeedList
        {
            Slow = 3, Fast = 7
        }

        // Preset面で扱うPanTiltスピードは「0：低速、1：標準、2：高速」のみなので、利用者のPan/Tiltスピードをセットした時は、これらに丸める。
        private int panTiltSpeed;
        // 設定値「０」はユーザの選択肢で「低速」、「１」は「高速」です。これを、カメラに送信するときや、カメラから受け取った時に、
        // 内部的には「Zoomスピード切替」値「3:低速」「7:高速」と互いに変換する必要があります。
        private int zoomSpeed;
        /// <summary>
        /// Starts at 3 so that a member created without any zoom setter call matches zoomSpeed 0,
        /// which is slow.
        /// </summary>
        private int realZoomSpeed = (Int32)RealZoomSpeedList.Slow;

        private byte moveSpeed;

        // PTZカメラの時は、出力する前に、丸める時に５の倍数にしてしまってください。
        private int pauseTime;

        /// <summary>
        /// Null許可。
        /// </summary>
        public String PresetName { get; set; }
        public Int32 PresetNumber { get; set; }

        public Boolean IsRound { get; protected set; }

        public String PanTiltSpeedString { get; set; }
        public int PanTiltSpeed
        {
            get { return this.panTiltSpeed; }
            set
            {
                // PanTiltスピード（数値）は３以上や0未満が送られてくるから、
                // 代入された時に、丸め込めば良いと思います。
                if (value < (Int32)PanTiltSpeedList.Slow ||
                   (Int32)PanTiltSpeedList.Fast < value)
                    this.IsRound = true;

                // For example, 5 sets IsRound and stores 2, while -1 sets IsRound and stores 0.
                value = Math.Min(value, (Int32)PanTiltSpeedList.Fast);
                value = Math.Max(value, (Int32)PanTiltSpeedList.Slow);
                this.panTiltSpeed = value;
            }
        }

        public int RealPanTiltSpeed
        {
            // Passes straight through to PanTiltSpeed, so the camera value and the user value are
            // the same 0 to 2 scale.
            get { return this.PanTiltSpeed; }
            set
            {
                this.PanTiltSpeed = value;
            }
        }

        public String ZoomSpeedString { get; set; }
        public int ZoomSpeed
        {
            get { return this.zoomSpeed; }
            set
            {
                // Clamps without setting IsRound; for example, 4 becomes 1, and realZoomSpeed
                // becomes 7.
                value = Math.Min(value, (Int32)ZoomSpeedList.Fast);
                value = Math.Max(value, (Int32)ZoomSpeedList.Slow);

                // Zoomスピードは、ユーザーの設定値が0:低速 or 1:高速で、カメラに送る時が3:低速 or 7:高速なので、変換
                this.zoomSpeed = value;
                this.realZoomSpeed = (value == (Int32)ZoomSpeedList.Fast) ? (Int32)RealZoomSpeedList.Fast : (Int32)RealZoomSpeedList.Slow;
            }
        }

        public Int32 RealZoomSpeed
        {
            get { return this.realZoomSpeed; }
            set
            {
                if (value < (Int32)RealZoomSpeedList.Slow ||
                    (Int32)RealZoomSpeedList.Fast < value)
                    this.IsRound = true;

                // Only values from 3 to 7 avoid the flag, and after clamping anything other than 7
                // counts as slow. For example, 5 stores 3 and 0 without the flag, while 9 sets the
                // flag and stores 7 and 1.
                value = Math.Min(value, (Int32)RealZoomSpeedList.Fast);
                value = Math.Max(value, (Int32)RealZoomSpeedList.Slow);
                // Zoomスピードは、ユーザーの設定値が0:低速 or 1:高速で、カメラに送る時が3:低速 or 7:高速なので、変換
                if (value == (Int32)RealZoomSpeedList.Fast)
                {
                    this.realZoomSpeed = (Int32)RealZoomSpeedList.Fast;
                    this.zoomSpeed = (Int32)ZoomSpeedList.Fast;
                }
                else
                {
                    this.realZoomSpeed = (Int32)RealZoomSpeedList.Slow;
                    this.zoomSpeed = (Int32)ZoomSpeedList.Slow;
                }
            }
        }

        public byte MoveSpeed
        {
            get { return this.moveSpeed; }
            set
            {
                // Always stores 0, and any other input, for example 2, sets IsRound.
                if (value != (Byte)ZoomSpeedList.Slow)
                    this.IsRound = true;

                this.moveSpeed = (Byte)ZoomSpeedList.Slow;
            }
        }

        public Int32 PauseTimePTZ
        {
            get { return this.pauseTime; }
            set
            {
                if (value < PAUSE_TIME_MIN_PTZ ||
                    PAUSE_TIME_MAX < value)
                    this.IsRound = true;

                value = Math.Min(value, PAUSE_TIME_MAX);
                value = Math.Max(value, PAUSE_TIME_MIN_PTZ);
                // Clamps to the range 0 to 120 and then rounds down to a multiple of five; for
                // example, 47 gives 45 without the flag, and 123 gives 120 with it.
                this.pauseTime = (value / 5) * 5;
            }
        }

        public Int32 PauseTimeFix
        {
            get { return this.pauseTime; }
            set
            {
                // A value outside 1 to 120 is reset to 1 rather than clamped, so 200 becomes 1.
                // Values in range are stored without rounding.
                if (value < PAUSE_TIME_MIN_FIX ||
                    PAUSE_TIME_MAX < value)
                {
                    this.IsRound = true;

                    this.pauseTime = PAUSE_TIME_MIN_FIX;

                    return;
                }

                this.pauseTime = value;
            }
        }
    }
}
