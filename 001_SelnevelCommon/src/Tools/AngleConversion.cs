/*
 * Converts a Tilt/Pan value between its 4:3 and 16:9 forms through per-camera-type tables from
 * AngleTable, where the two tables are paired by index. ConvertAngle does the work; the double
 * overloads only fix the direction, and the int overloads wrap them for values held in hundredths.
 * Results keep two decimal places.
 */
namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Tilt/Pan値固有の換算処理。
    /// </summary>
    public class AngleConversion : AngleTable
    {
        /// <summary>
        /// Tilt/Pan値固有の換算処理。
        /// </summary>
        /// <param name="baseAngle">換算対象元の値</param>
        /// <param name="is4_3To16_9">対象元の値が4:3対応している場合にはtrue、16:9の場合にはfalse</param>
        /// <param name="cameraType">カメラの判定タイプ</param>
        /// <returns>換算結果</returns>
        public static double ConvertAngle(double baseAngle, bool is4_3To16_9, CameraType cameraType)
        {
            double[] lhsAngleList = null;
            double[] rhsAngleList = null;

            // The direction only swaps which table is searched (lhs) and which supplies results
            // (rhs); lhs[0] is treated as the upper bound and the last entry as the lower bound.
            if (is4_3To16_9)
            {
                lhsAngleList = (double[])angleList4_3[(int)cameraType].Clone();
                rhsAngleList = (double[])angleList16_9[(int)cameraType].Clone();

                // Below the smallest entry the value is scaled by 4/3 and truncated to hundredths:
                // 1.0 gives 133.33, then 133, then 1.33.
                if (lhsAngleList[lhsAngleList.Length - 1] > baseAngle)
                    return (int)(baseAngle * 4.0 / 3.0 * 100.0) / 100.0;
            }
            else
            {
                lhsAngleList = (double[])angleList16_9[(int)cameraType].Clone();
                rhsAngleList = (double[])angleList4_3[(int)cameraType].Clone();

                // The reverse scale, 3/4, truncates and then adds 0.01: 1.0 gives 75, then 76,
                // then 0.76.
                if (lhsAngleList[lhsAngleList.Length - 1] > baseAngle)
                    return ((int)(baseAngle * 3.0 / 4 * 100.0) + 1) / 100.0;
            }

            if (lhsAngleList[0] < baseAngle)
            {
                return rhsAngleList[0];
            }
            int arrayIndex = 0;
            // An exact match returns its pair. Otherwise the scan stops at the first smaller
            // entry, which the bounds checks above place at index 1 or later.
            for (int i = 0; i < lhsAngleList.Length; i++)
            {
                if (lhsAngleList[i] == baseAngle)
                {
                    return rhsAngleList[i];
                }
                if (lhsAngleList[i] < baseAngle)
                {
                    arrayIndex = i;
                    break;
                }
            }
            // Interpolates linearly between the two neighbouring pairs, adding 0.01 in the 16:9 to
            // 4:3 direction; for lhs 60, 40, 20 and rhs 50, 30, 15, the value 30 stops at index 2
            // and gives 30 + (-15)(-10)/(-20) = 22.5.
            return ((int)((rhsAngleList[arrayIndex - 1] + ((rhsAngleList[arrayIndex] - rhsAngleList[arrayIndex - 1]) * (baseAngle - lhsAngleList[arrayIndex - 1]) / (lhsAngleList[arrayIndex] - lhsAngleList[arrayIndex - 1]))) * 100) + (is4_3To16_9 ? 0 : 1)) / 100.0;
        }
        /// <summary>
        /// 4:3用で算出された引数を変換する。
        /// </summary>
        /// <param name="angleAt4_3">換算対象の値</param>
        /// <param name="cameraType">カメラの判定タイプ</param>
        /// <returns>換算後の値。失敗した場合には変換前の値</returns>
        public static int ConvertAngle4_3To16_9(int angleAt4_3, CameraType cameraType)
        {
            return (int)System.Math.Round(ConvertAngle4_3To16_9(angleAt4_3 / 100.0, cameraType) * 100.0);
        }
        /// <summary>
        /// 4:3用で算出された引数を変換する。
        /// </summary>
        /// <param name="angleAt4_3">換算対象の値</param>
        /// <param name="cameraType">カメラの判定タイプ</param>
        /// <returns>換算後の値。失敗した場合には変換前の値</returns>
        public static double ConvertAngle4_3To16_9(double angleAt4_3, CameraType cameraType)
        {
            return ConvertAngle(angleAt4_3, true, cameraType);
        }
        /// <summary>
        /// 16:9で算出された引数を変換する。
        /// </summary>
        /// <param name="angleAt16_9">換算対象の値</param>
        /// <param name="cameraType">カメラの判定タイプ</param>
        /// <returns>換算後の値。失敗した場合には変換前の値</returns>
        public static int ConvertAngle16_9To4_3(int angleAt16_9, CameraType cameraType)
        {
            return (int)System.Math.Round(ConvertAngle16_9To4_3(angleAt16_9 / 100.0, cameraType) * 100.0);
        }
        /// <summary>
        /// 16:9で算出された引数を変換する。
        /// </summary>
        /// <param name="angleAt16_9">換算対象の値</param>
        /// <param name="cameraType">カメラの判定タイプ</param>
        /// <returns>換算後の値。失敗した場合には変換前の値</returns>
        public static double ConvertAngle16_9To4_3(double angleAt16_9, CameraType cameraType)
        {
            return ConvertAngle(angleAt16_9, false, cameraType);
        }
    }
}
