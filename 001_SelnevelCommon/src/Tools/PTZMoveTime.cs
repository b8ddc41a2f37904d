/*
 * Estimates how long a camera's pan, tilt and zoom moves take, using only static methods and
 * constant tables. Pan and tilt times are piecewise-linear in the move distance, with three
 * breakpoints per axis. Speed 0 keeps the slow-rate line beyond the first breakpoint. Any other
 * speed interpolates toward the middle time. Past the middle breakpoint, 1 follows the normal rate
 * and larger values interpolate toward, then extend at, the fast rate. Zoom time clamps both zoom
 * percentages into the angle table inherited from AngleTable, turns each into a cumulative sum of
 * per-step entries, and scales the difference by 1000.
 */
using System;
using System.Linq;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// PTZ移動時間を計算するロジック
    /// </summary>
    public class PTZMoveTime : AngleTable
    {
        // パン移動時間最小
        private const double PAN_TIME_SLOW = 0.566;
        // パン速度低になる最小角度(deg)
        private const double PAN_MOVE_SLOW = 212.5;
        // パン最低速度(deg/sec)
        private const double PAN_SPEED_SLOW = 1000;

        // パン移動時間中
        private const double PAN_TIME_NORMAL = 0.731;
        // パン速度中になる最小角度(deg)
        private const double PAN_MOVE_NORMAL = 700;
        // パン最低速度(deg/sec)
        private const double PAN_SPEED_NORMAL = 7000;

        // パン移動時間最大
        private const double PAN_TIME_FAST = 0.847;
        // パン速度高になる最小角度(deg)
        private const double PAN_MOVE_FAST = 1025.0 + PAN_MOVE_NORMAL;
        /// <summary>
        /// パン最高速度(deg/sec)
        /// </summary>
        private const double PAN_SPEED_FAST = 12000;

        /// <summary>
        /// チルト移動時間最小
        /// </summary>
        private const double TILT_TIME_SLOW = 0.731;
        // チルト速度低になる最小角度(deg)
        private const double TILT_MOVE_SLOW = 600;
        /// <summary>
        /// チルト最低速度(deg/sec)
        /// </summary>
        private const double TILT_SPEED_SLOW = 3000;

        /// <summary>
        /// チルト移動時間中
        /// </summary>
        private const double TILT_TIME_NORMAL = 0.823;
        // チルト速度中になる最小角度(deg)
        private const double TILT_MOVE_NORMAL = 1050;
        /// <summary>
        /// チルト最低速度(deg/sec)
        /// </summary>
        private const double TILT_SPEED_NORMAL = 7500.0;

        /// <summary>
        /// チルト移動時間最大
        /// </summary>
        private const double TILT_TIME_FAST = 0.925;
        // チルト速度高になる最小角度(deg)
        private const double TILT_MOVE_FAST = 1050.0 + TILT_MOVE_NORMAL;
        /// <summary>
        /// チルト最高速度(deg/sec)
        /// </summary>
        private const double TILT_SPEED_FAST = 12000;

        /// <summary>
        /// ズーム移動時間倍率(7段階ズーム)
        /// </summary>
        private static double[][] zoomTimeSpeed7List = new double[][]{
            new double[]{ 
            //0～15・・・この間の操作は角度計算では効かない
            25.831,25.831,25.831,25.831,25.831,25.831,25.831,25.831,25.831,25.831,25.831,25.831,25.831,25.831,25.831,
            25.063,24.338,23.655,23.008,22.396,21.816,21.265,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            21.053,21.053,21.053,21.053,21.053,21.053,21.053,21.053,
            0},
         //ワイド⇔テレ端時間
            new double[]{ 
                66.667,
	            60,60,
	            53.333,
	            46.667,46.667,46.667,
	            40,
	            38.372,36.734,35.156,33.635,32.172,30.764,29.411,28.111,26.864,
	            25.669,24.523,23.427,22.379,21.377,20.421,19.510,18.642,17.816,
	            17.032,16.288,15.582,14.915,14.284,13.689,13.128,12.600,12.105,
	            11.641,11.206,10.801,10.423,10.071,9.745,9.444,9.165,8.909,
	            8.673,8.457,8.260,8.080,7.917,7.769,7.635,7.515,7.406,
	            7.308,7.219,7.139,7.067,7,
	            6.939,6.882,6.828,6.775,6.723,6.671,6.617,6.56,6.5,
	            6.434,6.362,6.283,6.195,6.099,5.991,5.872,5.739,
                0
            }
        };


        /// <summary>
        /// ズーム移動時間倍率(3段階ズーム)
        /// </summary>
        private static double[][] zoomTimeSpeed3List = new double[][]{
            new double[]{ 
            //0～15・・・この間の操作は角度計算では効かない
	        65.44,65.44,65.44,65.44,65.44,65.44,65.44,65.44,65.44,65.44,65.44,65.44,65.44,65.44,65.44,
            63.492,61.657,59.925,58.288,56.738,55.268,53.872,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            53.333,53.333,53.333,53.333,53.333,53.333,53.333,53.333,
            0
            },
            //ワイド⇔テレ端時間
            new double[]{ 
                166.667,
	            150,150,
                133.333,
	            116.667,116.667,116.667,
                100,
                95.931,91.836,87.89,84.088,80.429,76.91,73.527,70.279,67.161,
                64.172,61.308,58.567,55.946,53.442,51.053,48.775,46.605,44.541,
                42.58,40.719,38.956,37.287,35.71,34.222,32.82,31.501,30.262,
                29.101,28.015,27.001,26.057,25.178,24.363,23.609,22.913,22.271,
                21.682,21.143,20.65,20.201,19.793,19.423,19.089,18.787,18.515,
                18.269,18.048,17.848,17.667,17.501,17.348,17.205,17.07,16.938,
                16.809,16.678,16.542,16.4,16.249,16.085,15.905,15.707,15.489,
                15.246,14.977,14.679,14.348,0
             }
        };


        /// <summary>
        /// 角度からパンの移動時間を算出します。
        /// </summary>
        /// <param name="dp">移動するパンの角度(deg)</param>
        /// <param name="realPanSpeed">パンの速度</param>
        /// <returns>移動にかかる時間</returns>
        public static double CalcPanMoveTime(double dp, int realPanSpeed)
        {
            // 現象工程の算出方法
            // 移動時間 + 移動距離×移動速度α

            double ret = 0.0;

            // There are four distance bands: below 212.5, from 212.5 to 700, from 700 to 1725
            // (PAN_MOVE_FAST is 1025 + 700), and from 1725 up. The first band is a line through
            // zero, so 100 gives 100 × 0.566 / 212.5 ≈ 0.266. The distance is used as given, so a
            // negative value lands here and gives a negative time. Each later branch starts from
            // the end time of an earlier band, so the curve has no jumps: at 212.5 every speed
            // gives 0.566, and at 700 every nonzero speed gives 0.731.
            if (dp < PAN_MOVE_SLOW)
            {
                // 低速で動いている時間になる場合
                // ０(deg)から低速の時間になる時間までは比例式で計算
                // f(x)=ax より、
                // f(PAN_MOVE_SLOW)=a*PAN_MOVE_SLOW
                // 　　　　　　　　=PAN_TIME_SLOW より、
                // a=PAN_TIME_SLOW/PAN_MOVE_SLOW
                ret = dp * PAN_TIME_SLOW / PAN_MOVE_SLOW;
            }
            else if ((PAN_MOVE_SLOW <= dp) &&
                     (dp < PAN_MOVE_NORMAL))
            {
                // 中速になる時間になる場合
                if (0 == realPanSpeed)
                {
                    // パンチルの操作速度考慮が無い カメラの最大速度での移動

                    // 低速の時間終わりから中速になる時間までは比例式で計算
                    // f(x)=ax+b より、
                    // f(PAN_MOVE_SLOW)=a*PAN_MOVE_SLOW+b
                    //                 =PAN_TIME_SLOW
                    // f(PAN_MOVE_NORMAL)=a*PAN_MOVE_NORMAL+b
                    //　　　　　　　　　 =PAN_TIME_NORMAL
                    // 以上より、
                    // a=(PAN_TIME_NORMAL-PAN_TIME_SLOW)/
                    //                 (PAN_MOVE_NORMAL-PAN_MOVE_SLOW)
                    // b=PAN_TIME_SLOW - (PAN_TIME_NORMAL - PAN_TIME_SLOW) /
                    //               (PAN_MOVE_NORMAL - PAN_MOVE_SLOW) * PAN_MOVE_SLOW
                    ret = PAN_TIME_SLOW + ((dp - PAN_MOVE_SLOW) / PAN_SPEED_SLOW);
                }
                else
                {
                    // パンチルの操作速度考慮済み

                    // 低速の時間終わりから中速になる時間までは比例式で計算
                    // f(x)=ax+b より、
                    // f(PAN_MOVE_SLOW)=a*PAN_MOVE_SLOW+b
                    //                 =PAN_TIME_SLOW
                    // f(PAN_MOVE_NORMAL)=a*PAN_MOVE_NORMAL+b
                    //　　　　　　　　　 =PAN_TIME_NORMAL
                    // 以上より、
                    // a=(PAN_TIME_NORMAL-PAN_TIME_SLOW)/
                    //                 (PAN_MOVE_NORMAL-PAN_MOVE_SLOW)
                    // b=PAN_TIME_SLOW - (PAN_TIME_NORMAL - PAN_TIME_SLOW) /
                    //               (PAN_MOVE_NORMAL - PAN_MOVE_SLOW) * PAN_MOVE_SLOW
                    ret = PAN_TIME_SLOW + ((dp - PAN_MOVE_SLOW) * (PAN_TIME_NORMAL-PAN_TIME_SLOW)/(PAN_MOVE_NORMAL-PAN_MOVE_SLOW));
                }
            }
            else if ((PAN_MOVE_NORMAL <= dp) &&
                     (dp < PAN_MOVE_FAST))
            {
                // 高速になる時間になる場合
                if (0 == realPanSpeed)
                {
                    // パンチルの操作速度考慮が無い カメラの最大速度での移動

                    // 低速の時間終わりから中速になる時間までは比例式で計算
                    ret = PAN_TIME_SLOW + ((dp - PAN_MOVE_SLOW) / PAN_SPEED_SLOW);
                }
                else if (1 == realPanSpeed)
                {
                    // パンチルの操作速度考慮済み 速度中
                    ret = PAN_TIME_NORMAL + ((dp - PAN_MOVE_NORMAL) / PAN_SPEED_NORMAL);
                }
                else
                {
                    // パンチルの操作速度考慮済み 速度速

                    // 中速になる時間になる場合
                    // 中速の時間終わりから高速になる時間までは比例式で計算
                    // f(x)=ax+b より、
                    // f(PAN_MOVE_NORMAL)=a*PAN_MOVE_NORMAL+b
                    //                   =PAN_TIME_NORMAL
                    // f(PAN_MOVE_FAST)=a*PAN_MOVE_FAST+b
                    //　　　　　　　　　=PAN_TIME_FAST
                    // 以上より、
                    // a=(PAN_TIME_FAST-PAN_TIME_NORMAL)/
                    //                   (PAN_MOVE_FAST-PAN_MOVE_NORMAL
                    // b=PAN_TIME_NORMAL - (PAN_TIME_FAST - PAN_TIME_NORMAL) /
                    //               (PAN_MOVE_FAST - PAN_MOVE_NORMAL) * PAN_MOVE_NORMAL
                    ret = PAN_TIME_NORMAL + (dp - PAN_MOVE_NORMAL) * (PAN_TIME_FAST-PAN_TIME_NORMAL)/((PAN_MOVE_FAST-PAN_MOVE_NORMAL));
                }
            }
            else
            {
                // 最高速になる時間になる場合
                if (0 == realPanSpeed)
                {
                    // パンチル操作速度考慮が無い カメラの最大速度での移動

                    // 低速の時間終わりから中速になる時間までは比例式で計算
                    ret = PAN_TIME_SLOW + ((dp - PAN_MOVE_SLOW) / PAN_SPEED_SLOW);
                }
                else if (1 == realPanSpeed)
                {
                    // パンチルの操作速度考慮済み 速度中
                    ret = PAN_TIME_NORMAL + ((dp - PAN_MOVE_NORMAL) / PAN_SPEED_NORMAL);
                }
                else
                {
                    // パンチルの操作速度考慮済み 速度速

                    // 中速の移動で終了 速度速で移動が続く
                    ret = PAN_TIME_FAST + ((dp - PAN_MOVE_FAST) / PAN_SPEED_FAST);
                }
            }

            // Worked values: for 500, speed 0 gives 0.566 + 287.5/1000 = 0.8535, and any other
            // speed gives 0.566 + 287.5 × 0.165/487.5 ≈ 0.6633. For 1000, speed 0 gives 1.3535,
            // speed 1 gives 0.731 + 300/7000 ≈ 0.7739, and speed 2 gives 0.731 + 300 × 0.116/1025
            // ≈ 0.7650. Past 1725, speed 2 adds 1/12000 per degree, so 3000 gives 0.847 +
            // 1275/12000 ≈ 0.9533.
            return ret;
        }

        /// <summary>
        /// 角度からチルトの移動時間を算出します。
        /// </summary>
        /// <param name="dt">移動するチルトの角度(deg)</param>
        /// <param name="realTiltSpeed">チルトの速度</param>
        /// <returns>移動にかかる時間</returns>
        public static double CalcTiltMoveTime(double dt, int realTiltSpeed)
        {
            // 現象工程の算出方法
            // 移動時間 + 移動距離×移動速度α

            double ret = 0.0;

            // The tilt curve has the same four-band shape as the pan curve, using the tilt
            // constants: below 600, from 600 to 1050, from 1050 to 2100 (TILT_MOVE_FAST is 1050 +
            // 1050), and from 2100 up. A move of 300 gives 300 × 0.731 / 600 = 0.3655. In the
            // third band the fast-speed slope divides by TILT_MOVE_NORMAL, which with these
            // constants equals the band width 2100 − 1050, so the value reaches 0.925 at 2100 and
            // joins the last band.
            if (dt < TILT_MOVE_SLOW)
            {
                // 低速で動いている時間になる場合
                // ０(deg)から低速の時間になる時間までは比例式で計算
                // f(x)=ax より、
                // f(TILT_MOVE_SLOW)=a*TILT_MOVE_SLOW
                // 　　　　　　　　=TILT_TIME_SLOW より、
                //a=TIME_TIME_SLOW/TILT_MOVE_SLOW
                ret = dt * TILT_TIME_SLOW / TILT_MOVE_SLOW;
            }
            else if ((TILT_MOVE_SLOW <= dt) &&
                     (dt < TILT_MOVE_NORMAL))
            {
                // 中速になる時間になる場合
                if (0 == realTiltSpeed)
                {
                    // パンチルの操作速度考慮が無い カメラの最大速度での移動

                    // 低速の時間終わりから中速になる時間までは比例式で計算
                    // f(x)=ax+b より、
                    // f(TILT_MOVE_SLOW)=a*TILT_MOVE_SLOW+b
                    //                 =TILT_TIME_SLOW
                    // f(TILT_MOVE_NORMAL)=a*TILT_MOVE_NORMAL + b
                    //　　　　　　　　　 =TILT_TIME_NORMAL
                    // 以上より、
                    // a=(TILT_TIME_TIME_NORMAL - TILT_TIME_SLOW) /
                    //                 (TILT_MOVE_NORMAL- TILT_MOVE_SLOW)
                    // b=TILT_TIME_SLOW - (TILT_TIME_NORMAL - TILT_TIME_SLOW) /
                    //               (TILT_MOVE_NORMAL - TILT_MOVE_SLOW) * TILT_MOVE_SLOW
                    ret = TILT_TIME_SLOW + ((dt - TILT_MOVE_SLOW) /
                                            TILT_SPEED_SLOW);
                }
                else
                {
                    // パンチルの操作速度考慮済み

                    // 低速の時間終わりから中速になる時間までは比例式で計算
                    // f(x)=ax+b
                    // f(TILT_MOVE_SLOW)=a*TILT_MOVE_SLOW+b
                    //                 =TILT_TIME_SLOW
                    // f(TILT_MOVE_NORMAL)=a*TILT_MOVE_NORMAL+b
                    //　　　　　　　　　 =TILT_TIME_NORMAL
                    // 以上より、
                    // a=(TILT_TIME_TIME_NORMAL - TILT_TIME_SLOW) /
                    //                 (TILT_MOVE_NORMAL- TILT_MOVE_SLOW)
                    // b=TILT_TIME_SLOW - (TILT_TIME_NORMAL - TILT_TIME_SLOW) /
                    //               (TILT_MOVE_NORMAL - TILT_MOVE_SLOW) * TILT_MOVE_SLOW
                    ret = TILT_TIME_SLOW + (dt - TILT_MOVE_SLOW) *
                                          (TILT_TIME_NORMAL - TILT_TIME_SLOW) /
                                          (TILT_MOVE_NORMAL - TILT_MOVE_SLOW);
                }
            }
            else if ((TILT_MOVE_NORMAL <= dt) &&
                     (dt < TILT_MOVE_FAST))
            {
                // 高速になる時間になる場合
                if (0 == realTiltSpeed)
                {
                    // パンチルの操作速度考慮が無い カメラの最大速度での移動

                    // 低速の時間終わりから中速になる時間までは比例式で計算
                    ret = TILT_TIME_SLOW + ((dt - TILT_MOVE_SLOW) /
                                            TILT_SPEED_SLOW);
                }
                else if (1 == realTiltSpeed)
                {
                    // パンチルの操作速度考慮済み 速度中
                    ret = TILT_TIME_NORMAL + ((dt - TILT_MOVE_NORMAL) /
                                              TILT_SPEED_NORMAL);
                }
                else
                {
                    // パンチルの操作速度考慮済み 速度速

                    // 中速になる時間になる場合
                    // 中速の時間終わりから高速になる時間までは比例式で計算
                    // f(x)=ax+b より、
                    // f(TILT_MOVE_NORMAL)=a*TILT_MOVE_NORMAL+b
                    //                   =TILT_TIME_NORMAL
                    // f(TILT_MOVE_FAST)=a*TILT_MOVE_FAST+b
                    //　　　　　　　　　=TILT_TIME_FAST
                    // 以上より、
                    // a=(TILT_TIME_FAST-TILT_TIME_NORMAL)/
                    //                   (TILT_MOVE_FAST-TILT_MOVE_NORMAL)
                    // b=TILT_TIME_NORMAL - (TILT_TIME_FAST - TILT_TIME_NORMAL) /
                    //               (TILT_MOVE_FAST - TILT_MOVE_NORMAL) * TILT_MOVE_NORMAL
                    ret = TILT_TIME_NORMAL + (dt - TILT_MOVE_NORMAL) *
                                             (TILT_TIME_FAST -
                                              TILT_TIME_NORMAL)/
                                             (TILT_MOVE_NORMAL);
                }
            }
            else
            {
                // 最高速になる時間になる場合
                if (0 == realTiltSpeed)
                {
                    // パンチルの操作速度考慮が無い カメラの最大速度での移動

                    // 低速の時間終わりから中速になる時間までは比例式で計算
                    ret = TILT_TIME_SLOW + ((dt - TILT_MOVE_SLOW) /
                                            TILT_SPEED_SLOW);
                }
                else if (1 == realTiltSpeed)
                {
                    // パンチルの操作速度考慮済み 速度中
                    ret = TILT_TIME_NORMAL + ((dt - TILT_MOVE_NORMAL) /
                                              TILT_SPEED_NORMAL);
                }
                else
                {
                    // パンチルの操作速度考慮済み 速度速

                    // 中速の移動で終了 速度速で移動が続く
                    ret = TILT_TIME_FAST + ((dt - TILT_MOVE_FAST) /
                                            TILT_SPEED_FAST);
                }
            }

            // Worked values: for 900, speed 0 gives 0.731 + 300/3000 = 0.831, and any other speed
            // gives 0.731 + 300 × 0.092/450 ≈ 0.7923. For 1500, speed 1 gives 0.823 + 450/7500 =
            // 0.883, and speed 2 gives 0.823 + 450 × 0.102/1050 ≈ 0.8667. Speed 0 stays on the
            // 1/3000-per-degree line everywhere past 600.
            return ret;
        }

        /// <summary>
        /// 画素情報からズーム要求の移動時間を算出します。
        /// </summary>
        /// <param name="is4_3">アスペクト比フラグ</param>
        /// <param name="cameraType">カメラ機種</param>
        /// <param name="realZoomSpeed">ズームの速度</param>
        /// <param name="startZoom">変更前のズーム(画面容量の何%か?)</param>
        /// <param name="stopZoom">変更後のズーム(画面容量の何%か?)</param>
        /// <returns>ズーム移動にかかる時間</returns>
        public static double CalcZoomMoveTime(bool is4_3, CameraType cameraType, int realZoomSpeed, double startZoom, double stopZoom)
        {
            // 0のケース
            if (startZoom == stopZoom)
            {
                // Identical raw percentages skip all table work. Different inputs can still return
                // 0 after clamping below.
                return 0;
            }

            double[] angleList = null;
            double[] zoomTimeSpeedList = null;

            // is4_3 picks the 4:3 or the 16:9 angle table from AngleTable. The angle tables and
            // the zoom-time tables are all indexed by (int)cameraType, and the zoom-time tables
            // have two rows, so cameraType must cast to 0 or 1 here. Clone gives this call its own
            // arrays, and nothing below writes to them.
            if (is4_3)
            {
                angleList = (double[])angleList4_3[(int)cameraType].Clone();
            }
            else
            {
                angleList = (double[])angleList16_9[(int)cameraType].Clone();
            }

            // Only a speed of exactly 7 selects the 7-step table. Every other value, including 0,
            // uses the 3-step table.
            if (realZoomSpeed == 7)
            {
                zoomTimeSpeedList = (double[])zoomTimeSpeed7List[(int)cameraType].Clone();
            }
            else
            {
                zoomTimeSpeedList = (double[])zoomTimeSpeed3List[(int)cameraType].Clone();
            }

            //指定する画角最小から最大まで
            double a_baseAngle = Math.Min(Math.Max(startZoom / 100.0, angleList[angleList.Length - 1]), angleList[0]);
            // Each percentage is divided by 100 and clamped between the last and the first angle
            // entries. Using angleList[0] as the upper bound and the last entry as the lower bound
            // means the list is expected in descending order, and the search in TotalZoomMoveTime
            // relies on that too. For example, 250 becomes 2.5 and is cut down to angleList[0]
            // when that entry is smaller.
            double b_baseAngle = Math.Min(Math.Max(stopZoom / 100.0, angleList[angleList.Length - 1]), angleList[0]);

            // 同じ画角の場合はゼロ
            if (a_baseAngle == b_baseAngle)
            {
                // Two different inputs beyond the same end of the table clamp to the same angle
                // and give 0 here.
                return 0;
            }

            // Each call returns the table sum from its angle to the end of the list, so the
            // difference covers only the steps between the two angles. Math.Abs makes zooming in
            // and zooming out give the same time.
            double time_a = TotalZoomMoveTime(angleList, zoomTimeSpeedList, a_baseAngle);
            double time_b = TotalZoomMoveTime(angleList, zoomTimeSpeedList, b_baseAngle);
            double time = Math.Abs(time_a - time_b);
            
            // PAN_SPEED_SLOW serves here only as the divisor 1000, so a difference of 300 table
            // units returns 0.3.
            return time / PAN_SPEED_SLOW;
        }

        /// <summary>
        /// 指定する画角からの移動時間を求める(倍率は考慮していない)
        /// </summary>
        /// <param name="angleList">画角リスト</param>
        /// <param name="zoomTimeSpeedList">ズーム移動時間リスト</param>
        /// <param name="baseAngle">基準となる画角</param>
        /// <returns>移動時間</returns>
        private static double TotalZoomMoveTime(double[] angleList, double[] zoomTimeSpeedList, double baseAngle)
        {
            // The result would stay 0 if baseAngle were below every entry, because neither loop
            // would add anything. The clamp in CalcZoomMoveTime prevents that case.
            double time = 0;
            // i is declared outside the loops so that the second loop resumes at the index where
            // the search stopped.
            int i;
            // The search runs from the widest angle down, looking for an exact match or the first
            // entry smaller than baseAngle. Equality is an exact double comparison.
            for (i = 0; i < angleList.Length; i++)
            {
                // On an exact match nothing is interpolated, and the sum below starts at this
                // entry.
                if (angleList[i] == baseAngle)
                {
                    break;
                }
                // The clamp keeps baseAngle at or below angleList[0], so this branch never runs at
                // i = 0 and i − 1 stays in range.
                if (angleList[i] < baseAngle)
                {
                    // Interpolates linearly between entries i − 1 and i according to where
                    // baseAngle lies between their angles. With angles {1.0, 0.6, 0.2}, entries
                    // {10, 6, 0} and baseAngle 0.8, this gives 10 + (6 − 10)(0.8 − 1.0)/(0.6 −
                    // 1.0) = 8. The loop below then adds entries 1 and 2, for a total of 14.
                    time = zoomTimeSpeedList[i - 1] + (zoomTimeSpeedList[i] - zoomTimeSpeedList[i - 1]) * (baseAngle - angleList[i - 1]) / (angleList[i] - angleList[i - 1]);
                    break;
                }
            }

            // Adds every entry from i through the last index of angleList, so zoomTimeSpeedList
            // must be at least as long as angleList. Each row of both zoom-time tables ends in 0.
            for (; i < angleList.Length; i++)
            {
                time += zoomTimeSpeedList[i];
            }
            return time;
        }

    }
}
