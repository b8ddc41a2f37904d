/*
 * Holds a camera's pan, tilt and zoom limits, using Int32.MinValue to mark any limit not yet set.
 * The two completeness checks compare each needed field against that marker, and the PTZ check
 * also requires OpticalZoomMin. PresetZoomMin chooses which zoom minimum the preset screen uses.
 */
using System;
using Selnevel.Common.NetWork;

namespace Selnevel.AdminTool.Preset.Tools
{
    public class MovableAreaInfo
    {
        /// <summary>
        /// Every limit starts at Int32.MinValue, the marker that IsFillPTZ and IsFillFix test for,
        /// so any limit the camera reply never set keeps both checks false.
        /// </summary>
        public MovableAreaInfo()
        {
            PanMin = Int32.MinValue;
            PanMax = Int32.MinValue;
            TiltMin = Int32.MinValue;
            TiltMax = Int32.MinValue;
            ZoomMin = Int32.MinValue;
            OpticalZoomMin = Int32.MinValue;
            ZoomMax = Int32.MinValue;
        }

        public Int32 PanMin { get; set; }
        public Int32 PanMax { get; set; }
        public Int32 TiltMin { get; set; }
        public Int32 TiltMax { get; set; }
        public Int32 ZoomMin { get; set; }
        public Int32 OpticalZoomMin { get; set; }
        public Int32 ZoomMax { get; set; }
        /// <summary>
        /// Name : PresetZoomMin
        /// 対応するカメラから取得した値、Optical Zoom Min があれば、Optical Zoom Min を、
        /// なければ Zoom Min を返します。
        /// </summary>
        public Int32 PresetZoomMin
        {
            get
            {
                // Returns OpticalZoomMin unless it equals ZoomMax or is not set, in which case
                // ZoomMin is returned; for example, OpticalZoomMin 10 and ZoomMax 10 give ZoomMin.
                if (this.OpticalZoomMin != this.ZoomMax && this.OpticalZoomMin != Int32.MinValue)
                {
                    return this.OpticalZoomMin;
                }
                else
                {
                    return this.ZoomMin;
                }
            }
        }
        /// <summary>
        /// Name : IsFillPTZ
        /// PTZ型カメラで、必要な情報「ズームリミット」「パンリミット」「チルトリミット」を
        /// カメラから取得できているかを判断します。
        /// </summary>
        public Boolean IsFillPTZ
        {
            get
            {
                return this.PanMin != Int32.MinValue
                    && this.PanMax != Int32.MinValue
                    && this.TiltMin != Int32.MinValue
                    && this.TiltMax != Int32.MinValue
                    && this.ZoomMin != Int32.MinValue
                    && this.OpticalZoomMin != Int32.MinValue
                    && this.ZoomMax != Int32.MinValue;
            }
        }
        /// <summary>
        /// Name : IsFillFix
        /// Fix型カメラで、必要な情報「ズームリミット」「パンリミット」「チルトリミット」を
        /// カメラから取得できているかを判断します。
        /// </summary>
        public Boolean IsFillFix
        {
            get
            {
                // Unlike IsFillPTZ, this check leaves out OpticalZoomMin, so a fixed camera counts
                // as complete without it.
                return this.PanMin != Int32.MinValue
                    && this.PanMax != Int32.MinValue
                    && this.TiltMin != Int32.MinValue
                    && this.TiltMax != Int32.MinValue
                    && this.ZoomMin != Int32.MinValue
                    && this.ZoomMax != Int32.MinValue;
            }
        }
    }
}
