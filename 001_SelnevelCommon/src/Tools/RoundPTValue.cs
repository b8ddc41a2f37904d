/*
 * Brings pan and tilt values (hundredths of a degree) that the camera reports past half a turn
 * back into -180..180 degrees. For tilt, where a value lands exactly on the half turn, it goes to
 * the side whose limit reaches further from zero.
 */
namespace Selnevel.Common.Tools
{
    public static class RoundPTValue
    {
        private const int HALF_TURN = 18000;

        public static int RoundPan(int pan)
        {
            return Wrap(pan, false);
        }

        /// <param name="minAbsSmallerThanMaxAbs">true when the tilt minimum's magnitude is smaller than the maximum's</param>
        public static int RoundTilt(int tilt, bool minAbsSmallerThanMaxAbs)
        {
            return Wrap(tilt, minAbsSmallerThanMaxAbs);
        }

        /// <summary>
        /// Wraps into -18000..17999, or -17999..18000 when toPlusSide is set.
        /// </summary>
        private static int Wrap(int value, bool toPlusSide)
        {
            int offset = toPlusSide ? HALF_TURN - 1 : HALF_TURN;
            int turns = 2 * HALF_TURN;
            return (((value + offset) % turns) + turns) % turns - offset;
        }
    }
}
