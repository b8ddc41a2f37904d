/*
 * Checks AngleConversion between 4:3 and 16:9 angles for camera type TypeA. It tests a round trip
 * that may drift a few hundredths, and that the int overloads, which work in hundredths, agree
 * with the double ones.
 */
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    public class AngleConversionTests
    {
        [Fact]
        public void ConvertsAnAngleTo16_9AndBack()
        {
            int angle16_9 = AngleConversion.ConvertAngle4_3To16_9(3000, AngleConversion.CameraType.TypeA);
            // An angle of 3000 in 4:3 is expected to land near 4000 in 16:9.
            Assert.InRange(angle16_9, 3990, 4010);
            Assert.InRange(AngleConversion.ConvertAngle16_9To4_3(angle16_9, AngleConversion.CameraType.TypeA), 2995, 3005);
        }

        // The int overloads give the double result in hundredths, not 0.01 below it.
        [Fact]
        public void IntOverloadsMatchTheDoubleResult()
        {
            Assert.Equal(2.26, AngleConversion.ConvertAngle16_9To4_3(3.0, AngleConversion.CameraType.TypeA));
            Assert.Equal(226, AngleConversion.ConvertAngle16_9To4_3(300, AngleConversion.CameraType.TypeA));
        }
    }
}
