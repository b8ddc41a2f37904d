/*
 * Holds one camera position together with its picture settings, and serves as the shared base for
 * home and preset data that the parsers fill from device text fields. Pan, tilt and zoom start at
 * int.MinValue, and the two white balance gains start at DEFAULT_GAIN_LEVEL. A field the device
 * did not supply therefore keeps a recognisable default. Copy moves every value from one instance
 * to another.
 */
namespace Selnevel.Common.Tools
{
    public class PTZInfo
    {
        /// <summary>
        /// Values run from 0 to 3. The parsers cast device integers straight to this enum, so the
        /// member order must match the device codes.
        /// </summary>
        public enum FocusMode:int
        {
            Auto = 0,                               // 自動
            Infinity,                               // 無限遠  
            Dome,                                   // ドーム
            Manual                                  // マニュアル
        }

        /// <summary>
        /// Off is 0, LV1 to LV7 are 1 to 7, and Auto is 8. A parser casts the device level number
        /// directly, so level 3 becomes LV3.
        /// </summary>
        public enum ShadeCorrectionMode : int
        {
            Off = 0,    // OFF
            LV1,        // レベル１ 
            LV2,        // レベル２ 
            LV3,        // レベル３ 
            LV4,        // レベル４ 
            LV5,        // レベル５ 
            LV6,        // レベル６ 
            LV7,        // レベル７ 
            Auto        // 自動
        }

        /// <summary>
        /// Value 1 is skipped. Manual is 2 and the following members count on from it, so
        /// FluorescentL is 3 and Mercury is 8. A device code of 1 casts to an unnamed value.
        /// </summary>
        public enum WhiteBalanceMode : int
        {
            Auto = 0,       // 自動
            Manual = 2,     // マニュアル 
            FluorescentL,   // 蛍光灯（低色温度・AWCを行わない） 
            FluorescentH,   // 蛍光灯（高色温度・AWCを行わない） 
            FluorescentW,   // 蛍光灯（広範囲な色温度・AWCを行わない） 
            Sodium,         // ナトリウム灯 （AWCを行わない） 
            Halogen,        // ハロゲン灯   （AWCを行わない） 
            Mercury,        // 水銀灯   （AWCを行わない） 
        }

        //default value
        public static int DEFAULT_GAIN_LEVEL = 255;   

        private bool isApply;
        public bool IsApply
        {
            get { return isApply; }
            set { isApply = value; }
        }

        private string presetName;
        public string PresetName
        {
            get { return presetName; }
            set { presetName = value; }
        }

        private string presetNameML;
        public string PresetNameML
        {
            get { return presetNameML; }
            set { presetNameML = value; }
        }

        private int cameraNum;
        public int CameraNum
        {
            get { return cameraNum; }
            set { cameraNum = value; }
        }

        /// <summary>
        /// int.MinValue marks a position the device did not report. The parsers only overwrite it
        /// when the field is non-empty, and they store the reading in hundredths.
        /// </summary>
        private int pan = int.MinValue;
        public int Pan
        {
            get { return pan; }
            set { pan = value; }
        }

        private int tilt = int.MinValue;
        public int Tilt
        {
            get { return tilt; }
            set { tilt = value; }
        }

        private int zoom = int.MinValue;
        public int Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }

        private int brightness;
        public int Brightness
        {
            get { return brightness; }
            set { brightness = value; }
        }

        private FocusMode focus;
        public FocusMode Focus
        {
            get { return focus; }
            set { focus = value; }
        }

        private int focusValue;
        public int FocusValue
        {
            get { return focusValue; }
            set { focusValue = value; }
        }

        private ShadeCorrectionMode shadeCorrection;
        public ShadeCorrectionMode ShadeCorrection
        {
            get { return shadeCorrection; }
            set { shadeCorrection = value; }
        }


        private WhiteBalanceMode whiteBalance;
        public WhiteBalanceMode WhiteBalance
        {
            get { return whiteBalance; }
            set { whiteBalance = value; }
        }

        /// <summary>
        /// The gains take DEFAULT_GAIN_LEVEL when the object is built. That field is a writable
        /// static, so changing it affects only instances created afterwards.
        /// </summary>
        private int whiteBalanceRGain = DEFAULT_GAIN_LEVEL;
        public int WhiteBalanceRGain
        {
            get { return whiteBalanceRGain; }
            set { whiteBalanceRGain = value; }
        }

        private int whiteBalanceBGain = DEFAULT_GAIN_LEVEL;
        public int WhiteBalanceBGain
        {
            get { return whiteBalanceBGain; }
            set { whiteBalanceBGain = value; }
        }

        /// <summary>
        /// Copies all fourteen properties one by one. A null baseInfo leaves this instance
        /// unchanged.
        /// </summary>
        public void Copy(PTZInfo baseInfo)
        {
            if (baseInfo != null)
            {
                this.IsApply = baseInfo.IsApply;
                this.PresetName = baseInfo.PresetName;
                this.PresetNameML = baseInfo.PresetNameML;
                this.CameraNum = baseInfo.CameraNum;
                this.Pan = baseInfo.Pan;
                this.Tilt = baseInfo.Tilt;
                this.Zoom = baseInfo.Zoom;
                this.Brightness = baseInfo.Brightness;
                this.Focus = baseInfo.Focus;
                this.FocusValue = baseInfo.FocusValue;
                this.ShadeCorrection = baseInfo.ShadeCorrection;
                this.WhiteBalance = baseInfo.WhiteBalance;
                this.WhiteBalanceRGain = baseInfo.WhiteBalanceRGain;
                this.WhiteBalanceBGain = baseInfo.WhiteBalanceBGain;
            }
        }
    }
}
