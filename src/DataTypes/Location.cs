/*
 * Holds a position and an angle as decimals; Distance goes through double for Math.Sqrt, so its
 * result has only double precision.
 */
using System;

namespace DataTypes
{
    /// <summary>
    /// 坐标与角度
    /// </summary>
    public class Location
    {
        public decimal X { get; set; }

        public decimal Y { get; set; }

        public decimal Angle { get; set; }

        public Location()
        {
        }

        public Location(decimal x, decimal y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// 到原点的距离
        /// </summary>
        public decimal Distance() => (decimal)Math.Sqrt((double)(X * X + Y * Y));
    }
}
