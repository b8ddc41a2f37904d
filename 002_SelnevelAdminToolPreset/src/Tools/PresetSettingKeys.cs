/*
 * The one list of the camera settings the preset screens read and write, and the code that turns
 * them into the field arrays the Parse methods read and back. Every field has a key of its own, so
 * no value needs a separator: preset N (1 to p.count) is p.N.<field> in PresetInfo.Parse's order,
 * the home position h.<field> in HomeInfo.Parse's order, the preset tour tour.<field> in
 * TourInfo.Parse's order. The view restriction is the camera's c.1.view.restriction (on/off, as
 * control.cgi names it) with its limits in hundredths below it, and video.series names one of
 * ImageSizeForVBAdminTools.VideoSeriesType. Values are read from a finished info.cgi reply and
 * written as admin/-set- items with URL-encoded values. Nothing here touches WPF.
 */
using System;
using System.Linq;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.AdminTool.Preset.Tools
{
    /// <summary>
    /// プリセット設定のカメラ設定項目
    /// </summary>
    public static class PresetSettingKeys
    {
        #region 定数

        /// <summary> プリセット数 </summary>
        public const String PRESET_COUNT = "p.count";
        /// <summary> プリセットの項目（p.N.項目） </summary>
        private static readonly String[] PRESET_FIELDS = { "apply", "name", "name.ml", "camera", "pan", "tilt", "zoom", "shade.auto", "shade.param", "wb", "wb.rgain", "wb.bgain", "brightness", "focus", "focus.value" };
        /// <summary> 多言語のプリセット名（中国仕向けにはない） </summary>
        private const String PRESET_NAME_ML = "name.ml";
        /// <summary> ホームポジションの項目（h.項目）：プリセットのpan以降と同じ並び </summary>
        private static readonly String[] HOME_FIELDS = PRESET_FIELDS.Skip(4).ToArray();
        /// <summary> プリセットツアーの項目（tour.項目） </summary>
        private static readonly String[] TOUR_FIELDS = { "auto", "schedule", "times", "start.hour", "start.minute", "stop.hour", "stop.minute" };
        /// <summary> ビュー制限（on/off） </summary>
        public const String VIEW_RESTRICTION = "c.1.view.restriction";
        /// <summary> 映像の種類 </summary>
        public const String VIDEO_SERIES = "video.series";

        #endregion 定数

        #region 読み込み

        /// <summary>
        /// プリセット数（なければ0）
        /// </summary>
        public static Int32 GetPresetCount(CameraInformation cameraInfo)
        {
            Object value = GetValue(cameraInfo, PRESET_COUNT, typeof(Int32));
            return (value == null) ? 0 : (Int32)value;
        }

        /// <summary>
        /// プリセットN（1から）の項目をPresetInfo.Parseの並びで返す
        /// </summary>
        public static String[] GetPresetStrings(CameraInformation cameraInfo, Int32 number, Destination modelDestination)
        {
            return ReadStrings(cameraInfo, GetPresetKeys(number, modelDestination));
        }

        /// <summary>
        /// ホームポジションの項目をHomeInfo.Parseの並びで返す
        /// </summary>
        public static String[] GetHomeStrings(CameraInformation cameraInfo)
        {
            return ReadStrings(cameraInfo, GetKeys("h.", HOME_FIELDS));
        }

        /// <summary>
        /// プリセットツアーの項目をTourInfo.Parseの並びで返す
        /// </summary>
        public static String[] GetTourStrings(CameraInformation cameraInfo)
        {
            return ReadStrings(cameraInfo, GetKeys("tour.", TOUR_FIELDS));
        }

        /// <summary>
        /// ビュー制限範囲情報
        /// </summary>
        public static VisibleAreaInfo GetVisibleAreaInfo(CameraInformation cameraInfo)
        {
            // "on" applies the restriction; a limit the camera does not report stays Int32.MinValue,
            // which the preset screen does not check.
            VisibleAreaInfo visibleAreaInfo = new VisibleAreaInfo();
            visibleAreaInfo.IsApply = true.Equals(GetValue(cameraInfo, VIEW_RESTRICTION, typeof(Boolean)));
            visibleAreaInfo.Top = GetLimit(cameraInfo, "top");
            visibleAreaInfo.Bottom = GetLimit(cameraInfo, "bottom");
            visibleAreaInfo.Left = GetLimit(cameraInfo, "left");
            visibleAreaInfo.Right = GetLimit(cameraInfo, "right");
            visibleAreaInfo.Tele = GetLimit(cameraInfo, "tele");
            visibleAreaInfo.Wide = GetLimit(cameraInfo, "wide");
            return visibleAreaInfo;
        }

        /// <summary>
        /// 映像の種類（なければ、または不明な名前なら先頭のFullHD）
        /// </summary>
        public static ImageSizeForVBAdminTools.VideoSeriesType GetVideoSeries(CameraInformation cameraInfo)
        {
            ImageSizeForVBAdminTools.VideoSeriesType videoSeries;
            Enum.TryParse(GetValue(cameraInfo, VIDEO_SERIES, typeof(String)) as String, out videoSeries);
            return videoSeries;
        }

        #endregion 読み込み

        #region 書き込み

        /// <summary>
        /// プリセットN（1から）の書き込み項目（PresetInfo.Formatの並びの値から）
        /// </summary>
        public static String[] GetPresetSettings(Int32 number, String[] strInfos, Destination modelDestination)
        {
            return GetSettings(GetPresetKeys(number, modelDestination), strInfos);
        }

        /// <summary>
        /// ホームポジションの書き込み項目（HomeInfo.Formatの並びの値から）
        /// </summary>
        public static String[] GetHomeSettings(String[] strInfos)
        {
            return GetSettings(GetKeys("h.", HOME_FIELDS), strInfos);
        }

        /// <summary>
        /// プリセットツアーの書き込み項目（TourInfo.Formatの並びの値から）
        /// </summary>
        public static String[] GetTourSettings(String[] strInfos)
        {
            return GetSettings(GetKeys("tour.", TOUR_FIELDS), strInfos);
        }

        #endregion 書き込み

        #region 非公開メソッド

        /// <summary>
        /// Preset N's keys; China models have no multilingual name, as in PresetInfo.Parse.
        /// </summary>
        private static String[] GetPresetKeys(Int32 number, Destination modelDestination)
        {
            return GetKeys("p." + number + ".", PRESET_FIELDS.Where(field => modelDestination != Destination.China || field != PRESET_NAME_ML).ToArray());
        }

        private static String[] GetKeys(String prefix, String[] fields)
        {
            return fields.Select(field => prefix + field).ToArray();
        }

        /// <summary>
        /// The values up to the first key the camera does not report: the Parse methods read a short
        /// array as far as it goes and leave the rest at their defaults.
        /// </summary>
        private static String[] ReadStrings(CameraInformation cameraInfo, String[] keys)
        {
            return keys.Select(key => GetValue(cameraInfo, key, typeof(String)) as String).TakeWhile(value => value != null).ToArray();
        }

        /// <summary>
        /// "key=value" items, the value URL-encoded so that '&amp;', '=' and spaces survive.
        /// </summary>
        private static String[] GetSettings(String[] keys, String[] strInfos)
        {
            return keys.Zip(strInfos, (key, value) => key + "=" + Uri.EscapeDataString(value)).ToArray();
        }

        private static Int32 GetLimit(CameraInformation cameraInfo, String side)
        {
            Object value = GetValue(cameraInfo, VIEW_RESTRICTION + "." + side, typeof(Int32));
            return (value == null) ? Int32.MinValue : (Int32)value;
        }

        private static Object GetValue(CameraInformation cameraInfo, String key, Type type)
        {
            CameraInformation.CameraOperator cameraOperator;
            return cameraInfo.GetLastCameraInformation(key, type, out cameraOperator);
        }

        #endregion 非公開メソッド
    }
}
