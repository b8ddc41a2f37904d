/*
 * Adds a crop area size to PTZInfo and builds instances from camera reply fields through
 * PresetInfo.Parse, which also takes the model destination.
 */
using System;
using Selnevel.Common.NetWork.Constants;
using Selnevel.Common.Tools;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.AdminTool.Preset.Tools
{
    public class PresetPTZInfo : PTZInfo
    {
        public CropSize CropAreaSize = new CropSize() { x = 0, y = 0 };

        /// <summary>
        /// Copies the crop size and then the base fields; a null argument leaves this instance
        /// unchanged.
        /// </summary>
        public void Copy(PresetPTZInfo baseInfo)
        {

            if (baseInfo != null)
            {
                this.CropAreaSize.x = baseInfo.CropAreaSize.x;
                this.CropAreaSize.y = baseInfo.CropAreaSize.y;
                base.Copy(baseInfo);
            }
        }
        public static PresetPTZInfo Parse(String[] strInfos, Destination modelDestination)
        {
            PresetPTZInfo presetPTZInfo = new PresetPTZInfo();
            PTZInfo info = PresetInfo.Parse(strInfos, modelDestination);
            // Because info is typed PTZInfo, this call binds to the inherited Copy rather than the
            // overload above, so CropAreaSize keeps its initial 0,0.
            presetPTZInfo.Copy(info);

            return presetPTZInfo;
        }
    }
}
