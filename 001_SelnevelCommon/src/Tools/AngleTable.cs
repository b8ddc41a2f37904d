/*
 * The view angle tables that AngleConversion and PTZMoveTime read: for each camera type, one row
 * of horizontal view angles in degrees, one entry per zoom step from the wide end down to the
 * tele end. The rows stand in for a lens's measured angles: the 4:3 row falls evenly on a log
 * scale from the wide to the tele angle, and the 16:9 row is the 4:3 row times 4/3, cut to
 * hundredths as AngleConversion converts past the tele end. A row is no longer than
 * PTZMoveTime's zoom time rows of the same type.
 */
using System;
using System.Linq;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 画角テーブル
    /// </summary>
    public class AngleTable
    {
        /// <summary>
        /// カメラの判定タイプ (each value is a row index of the tables)
        /// </summary>
        public enum CameraType
        {
            TypeA = 0,
            TypeB = 1,
        }

        /// <summary>
        /// 4:3の画角リスト
        /// </summary>
        protected static double[][] angleList4_3 = new double[][]
        {
            AngleRow(60.0, 3.0, 201),
            AngleRow(55.0, 2.5, 76),
        };

        /// <summary>
        /// 16:9の画角リスト
        /// </summary>
        protected static double[][] angleList16_9 = angleList4_3
            .Select(row => row.Select(angle => (int)(angle * 4.0 / 3.0 * 100.0) / 100.0).ToArray())
            .ToArray();

        private static double[] AngleRow(double wide, double tele, int steps)
        {
            return Enumerable.Range(0, steps)
                .Select(i => Math.Round(wide * Math.Pow(tele / wide, (double)i / (steps - 1)), 2))
                .ToArray();
        }
    }
}
