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
    }
}
