/*
 * Checks VisionTools.Coord through the Location it returns. An X offset turned by a target angle
 * of 90 keeps its length and ends up on Y. The angle results are checked with and without sec. The
 * fourth argument comes off Y before the turn.
 */
using Visions;
using Xunit;

namespace Visions.Tests
{
    public class CoordTests
    {
        [Fact]
        public void OffsetTurnsByTheCorrectedAngleAndKeepsItsLength()
        {
            var l = VisionTools.Coord(10, 0, 0, 0, TargetAngle: 90);

            Assert.Equal(90m, l.Angle);
            Assert.Equal(0, (double)l.X, 6);
            Assert.Equal(10, (double)l.Y, 6);
        }

        [Theory]
        [InlineData(30, false, -30)]
        [InlineData(60, false, 30)]
        [InlineData(30, true, -30)]
        [InlineData(60, true, 30)]
        [InlineData(-60, true, -30)]
        public void AngleCorrectionOpenAndFolded(decimal va, bool sec, decimal angle)
        {
            Assert.Equal(angle, VisionTools.Coord(0, 0, va, 0, sec: sec).Angle);
        }

        [Fact]
        public void DeltaYComesOffBeforeTheTurn()
        {
            // Y 10 minus 4 gives the offset (0, 6); turning it by 90 gives (-6, 0).
            var l = VisionTools.Coord(0, 10, 0, 4, TargetAngle: 90);

            Assert.Equal(-6, (double)l.X, 6);
            Assert.Equal(0, (double)l.Y, 6);
        }
    }
}
