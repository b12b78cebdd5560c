/*
 * NLLocation holds x, y and a height z, and z is the missing-value marker when only two
 * coordinates are given; distance and equality look at x and y only. NLBoundary is an axis-aligned
 * box that never changes once built, so growing it means building a new box from an old one plus a
 * location.
 */
using System;

namespace Brimeto.Notelib
{
    public class NLLocation
    {
        public double x;
        public double y;
        public double z;

        /// <summary>
        /// Is3d on a location made this way returns false.
        /// </summary>
        public NLLocation(double x, double y) : this(x, y, NLConstants.MissingValue)
        {
        }

        public NLLocation(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        // Horizontal distance.
        public double Inverse(NLLocation other)
        {
            double dx = other.x - x, dy = other.y - y;
            // From (1000, 2000) to (1030, 2040): dx is 30, dy is 40, and the result is 50,
            // whatever the heights.
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public bool IsEqual2d(NLLocation other)
        {
            // Exact comparison, so coordinates that differ only by rounding count as unequal.
            return x == other.x && y == other.y;
        }

        public bool Is3d()
        {
            return z != NLConstants.MissingValue;
        }
    }

    public class NLBoundary
    {
        private readonly double minX, minY, maxX, maxY;

        /// <summary>
        /// Corners may be given in any order; Min and Max sort them on each axis.
        /// </summary>
        public NLBoundary(NLLocation corner1, NLLocation corner2)
        {
            minX = Math.Min(corner1.x, corner2.x);
            minY = Math.Min(corner1.y, corner2.y);
            maxX = Math.Max(corner1.x, corner2.x);
            maxY = Math.Max(corner1.y, corner2.y);
        }

        // The box grown to include the location.
        public NLBoundary(NLBoundary boundary, NLLocation location)
        {
            minX = Math.Min(boundary.minX, location.x);
            minY = Math.Min(boundary.minY, location.y);
            maxX = Math.Max(boundary.maxX, location.x);
            maxY = Math.Max(boundary.maxY, location.y);
        }

        public bool PointWithinBoundary2D(NLLocation location)
        {
            // Points on an edge count as inside.
            return location.x >= minX && location.x <= maxX && location.y >= minY && location.y <= maxY;
        }
    }

    public interface INLPointLocation
    {
    }
}
