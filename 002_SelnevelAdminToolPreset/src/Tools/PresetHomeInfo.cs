/*
 * Builds a preset-screen home position by letting HomeInfo.Parse read the reply fields, copying
 * the result into a new instance and marking it applied through IsApply.
 */
using System;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Preset.Tools
{
    public class PresetHomeInfo : HomeInfo
    {
        /// <summary>
        /// 初期位置情報を取得し、パースして返却
        /// </summary>
        public static PresetHomeInfo Parse(String[] strInfos)
        {
            PresetHomeInfo homeInfo = new PresetHomeInfo();

            homeInfo.Copy(HomeInfo.Parse(strInfos));
            homeInfo.IsApply = true;

            return homeInfo;
        }
    }
}
