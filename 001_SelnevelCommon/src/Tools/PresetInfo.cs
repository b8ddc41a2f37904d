/*
 * Builds a PresetInfo from one preset's device fields, whose layout depends on the model
 * destination. For China models the multilingual name field is absent, so every later field sits
 * one index earlier. Groups are read in order through a running index i, each only when the array
 * reaches that group's required length. A short reply fills the leading groups and leaves the rest
 * at the PTZInfo defaults. Format gives any PTZInfo back as the fields in the same layout.
 */
using System;
using System.Collections.Generic;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.Tools
{
    public class PresetInfo : PTZInfo
    {
        public static PresetInfo Parse(string[] strInfos, ConnectionData.Destination modelDestination)
        {
            PresetInfo preset = new PresetInfo();

            if (strInfos != null)
            {
                int i = 0;
                int dataLen = 0;
                // Each required length is one past the last index its group reads. The full layout
                // is 15 fields for other destinations and 14 for China.
                if (modelDestination != ConnectionData.Destination.China)
                {
                    dataLen = 7;
                }
                else
                {
                    dataLen = 6;
                }

                if (strInfos.Length >= dataLen)
                {
                    // Only the exact text "1" marks the preset as applied. Anything else,
                    // including "true", gives false.
                    preset.IsApply = strInfos[i++] == "1";
                    preset.PresetName = strInfos[i++];
                    if (modelDestination != ConnectionData.Destination.China)
                    {
                        preset.PresetNameML = strInfos[i++];
                    }
                    else
                    {
                        preset.PresetNameML = string.Empty;
                    }
                    preset.CameraNum = int.Parse(strInfos[i++]);
                    // The field is consumed by i++ inside the test, so i - 1 names it in the body.
                    // For example, on a non-China model pan comes from index 4 and "12.34" is
                    // stored as 1234, while an empty field keeps int.MinValue.
                    if (!String.IsNullOrEmpty(strInfos[i++]))
                    {
                        preset.Pan = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[i - 1]) * 100);
                    }
                    if (!String.IsNullOrEmpty(strInfos[i++]))
                    {
                        preset.Tilt = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[i - 1]) * 100);
                    }
                    if (!String.IsNullOrEmpty(strInfos[i++]))
                    {
                        preset.Zoom = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[i - 1]) * 100);
                    }
                }
                dataLen = 0;
                if (modelDestination != ConnectionData.Destination.China)
                {
                    dataLen = 9;
                }
                else
                {
                    dataLen = 8;
                }
                // The thresholds only grow, so a group is read only after all earlier groups have
                // advanced i. A reply too short for the first group leaves i at 0 and fails every
                // later test too.
                if (strInfos.Length >= dataLen)
                {
                    // The auto flag and the level take two fields. The level is read only for flag
                    // 1, so flag 1 with level "5" gives LV5. The i++ after the if steps past the
                    // level field whatever the flag is.
                    int shadeCollectionAuto = int.Parse(strInfos[i++]);
                    if (shadeCollectionAuto == 0)
                    {
                        preset.ShadeCorrection = ShadeCorrectionMode.Off;
                    }
                    else if (shadeCollectionAuto == 1)
                    {
                        preset.ShadeCorrection = (ShadeCorrectionMode)int.Parse(strInfos[i]);
                    }
                    else
                    {
                        preset.ShadeCorrection = ShadeCorrectionMode.Auto;
                    }
                    i++;
                }
                dataLen = 0;
                if (modelDestination != ConnectionData.Destination.China)
                {
                    dataLen = 12;
                }
                else
                {
                    dataLen = 11;
                }
                if (strInfos.Length >= dataLen)
                {
                    // Codes cast straight to the enum, so "2" becomes Manual because 1 is skipped.
                    // int.Parse throws on a non-numeric field.
                    preset.WhiteBalance = (WhiteBalanceMode)(int.Parse(strInfos[i++]));
                    preset.WhiteBalanceRGain = int.Parse(strInfos[i++]);
                    preset.WhiteBalanceBGain = int.Parse(strInfos[i++]);
                }
                dataLen = 0;
                if (modelDestination != ConnectionData.Destination.China)
                {
                    dataLen = 13;
                }
                else
                {
                    dataLen = 12;
                }
                if (strInfos.Length >= dataLen)
                {
                    preset.Brightness = int.Parse(strInfos[i++]);
                }
                dataLen = 0;
                if (modelDestination != ConnectionData.Destination.China)
                {
                    dataLen = 15;
                }
                else
                {
                    dataLen = 14;
                }
                if (strInfos.Length >= dataLen)
                {
                    preset.Focus = (FocusMode)(int.Parse(strInfos[i++]));
                    preset.FocusValue = int.Parse(strInfos[i++]);
                }
            }

            return preset;
        }

        /// <summary>
        /// The fields Parse reads, in its order, from any PTZInfo: "1" or "0" for the applied flag,
        /// the name, the multilingual name (left out for China), the camera number and then the
        /// fields of HomeInfo.Format, which follow in the same order.
        /// </summary>
        public static string[] Format(PTZInfo info, ConnectionData.Destination modelDestination)
        {
            List<string> strInfos = new List<string>();
            strInfos.Add(info.IsApply ? "1" : "0");
            strInfos.Add(info.PresetName ?? string.Empty);
            if (modelDestination != ConnectionData.Destination.China)
            {
                strInfos.Add(info.PresetNameML ?? string.Empty);
            }
            strInfos.Add(info.CameraNum.ToString());
            strInfos.AddRange(HomeInfo.Format(info));
            return strInfos.ToArray();
        }
    }
}
