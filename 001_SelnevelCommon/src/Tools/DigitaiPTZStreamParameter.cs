/*
 * Works out how many digital PTZ streams to use from the camera's last reported information and
 * fills that count into parameter name templates. The count lives in a static field shared by all
 * callers; until a call has read "w.count", DptzStreamNum reports the maximum of 4.
 */
using System;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Tools
{
    public class DigitaiPTZStreamParameter
    {
        private const int MAX_DPTZ_NUM = 4;

        /// <summary>
        /// int.MinValue means no count has been read yet.
        /// </summary>
        private static int dptzStreamNum = int.MinValue;

        public static int DptzStreamNum
        {
            get
            {
                if (dptzStreamNum != int.MinValue) return dptzStreamNum;

                return MAX_DPTZ_NUM;
            }
        }

        public static string[] GetCameraInfoParameterList(
            CameraInformation cameraInfo,
            string[] cameraInfoParameterList)
        {
            if ((cameraInfo == null) ||
                (cameraInfoParameterList == null))
            {
                return null;
            }

            CameraInformation.CameraOperator cameraOperator;

            var ret = cameraInfo.GetLastCameraInformation(
                        "w.count", typeof(int), out cameraOperator);

            if (ret != null)
            {
                int videoStreamNum = (int)ret;
                // The count starts at the stream count capped at 4, but the first stream whose
                // "w.N.crop" value contains "on" replaces it with N; six streams with crop on
                // stream 2 give 2, and none on gives 4.
                dptzStreamNum = Math.Min(MAX_DPTZ_NUM, videoStreamNum);

                // がっつり判定
                for (int i = 1; i <= videoStreamNum; ++i)
                {
                    ret = cameraInfo.GetLastCameraInformation(
                                string.Format("w.{0}.crop", i), typeof(string), out cameraOperator);

                    if (ret != null && ((string)ret).Contains("on"))
                    {
                        dptzStreamNum = i;
                        break;
                    }
                }
            }

            var paramList = new string[cameraInfoParameterList.Length];

            for (int i = 0; i < cameraInfoParameterList.Length; ++i)
            {
                // Each template receives the count as {0}, so "a{0}" becomes "a4".
                paramList[i] = string.Format(cameraInfoParameterList[i], DptzStreamNum);
            }

            return paramList;
        }
    }
}
