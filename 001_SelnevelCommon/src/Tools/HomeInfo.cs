/*
 * Builds a HomeInfo from the device's home position fields, read at fixed indexes 0 to 10. Each
 * group of settings is read only when the array is long enough to hold it. A shorter reply fills
 * the leading groups and leaves the rest at the PTZInfo defaults, and a null array gives an
 * all-default object. Format gives any PTZInfo back as the fields in the same layout.
 */
using System;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.Tools
{
    public class HomeInfo : PTZInfo
    {
        public static HomeInfo Parse(string[] strInfos)
        {
            HomeInfo homeInfo = new HomeInfo();
            if (strInfos != null)
            {
                if (strInfos.Length >= 3)
                {
                    if (!String.IsNullOrEmpty(strInfos[0]))
                    {
                        // The position is stored in hundredths, so "12.34" becomes 1234. An empty
                        // field keeps int.MinValue.
                        homeInfo.Pan = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[0]) * 100);
                    }
                    if (!String.IsNullOrEmpty(strInfos[1]))
                    {
                        homeInfo.Tilt = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[1]) * 100);
                    }
                    if (!String.IsNullOrEmpty(strInfos[2]))
                    {
                        homeInfo.Zoom = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[2]) * 100);
                    }
                }
                if (strInfos.Length >= 5)
                {
                    // Index 3 picks the mode and index 4 gives the level. A 0 gives Off; a 1 takes
                    // the level, so "1" and "3" give LV3; any other value gives Auto. int.Parse
                    // throws on a non-numeric field.
                    int shadeCollectionAuto = int.Parse(strInfos[3]);
                    if (shadeCollectionAuto == 0)
                    {
                        homeInfo.ShadeCorrection = ShadeCorrectionMode.Off;
                    }
                    else if (shadeCollectionAuto == 1)
                    {
                        homeInfo.ShadeCorrection = (ShadeCorrectionMode)int.Parse(strInfos[4]);
                    }
                    else
                    {
                        homeInfo.ShadeCorrection = ShadeCorrectionMode.Auto;
                    }
                }
                if (strInfos.Length >= 8)
                {
                    // A code of "2" casts to Manual because the enum skips 1.
                    homeInfo.WhiteBalance = (WhiteBalanceMode)(int.Parse(strInfos[5]));
                    homeInfo.WhiteBalanceRGain = int.Parse(strInfos[6]);
                    homeInfo.WhiteBalanceBGain = int.Parse(strInfos[7]);
                }
                if (strInfos.Length >= 9)
                {
                    homeInfo.Brightness = int.Parse(strInfos[8]);
                }
                if (strInfos.Length >= 11)
                {
                    homeInfo.Focus = (FocusMode)(int.Parse(strInfos[9]));
                    homeInfo.FocusValue = int.Parse(strInfos[10]);
                }
            }
            return homeInfo;
        }

        /// <summary>
        /// The fields Parse reads, in its order, from any PTZInfo: an unset position gives an empty
        /// field and a set one the camera's decimal text of its hundredths (1234 gives "12.34"). The
        /// shade mode is 0 for Off, 1 with the level for LV1 to LV7 and 2 for Auto.
        /// </summary>
        public static string[] Format(PTZInfo info)
        {
            bool isShadeLevel = info.ShadeCorrection != ShadeCorrectionMode.Off && info.ShadeCorrection != ShadeCorrectionMode.Auto;
            return new string[]
            {
                FormatPosition(info.Pan),
                FormatPosition(info.Tilt),
                FormatPosition(info.Zoom),
                (info.ShadeCorrection == ShadeCorrectionMode.Off) ? "0" : (isShadeLevel ? "1" : "2"),
                isShadeLevel ? ((int)info.ShadeCorrection).ToString() : "0",
                ((int)info.WhiteBalance).ToString(),
                info.WhiteBalanceRGain.ToString(),
                info.WhiteBalanceBGain.ToString(),
                info.Brightness.ToString(),
                ((int)info.Focus).ToString(),
                info.FocusValue.ToString(),
            };
        }

        /// <summary>
        /// 位置（1/100度）をカメラの文字列にする（未設定は空）
        /// </summary>
        private static string FormatPosition(int value)
        {
            return (value == int.MinValue) ? string.Empty : DoubleForVBAdminTools.ConvertString(value / 100d);
        }
    }
}
