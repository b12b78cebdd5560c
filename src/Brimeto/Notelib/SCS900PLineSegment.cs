using System;
using System.Drawing;

namespace Brimeto.Notelib
{
    public abstract class SCS900PLineSegment
    {
        protected SCS900PLineSegment(NLLocation v1, double startStation, double endStation, Color color)
        {
            V1 = v1;
            StartStation = startStation;
            EndStation = endStation;
            SegmentColor = color;
            HasStations = startStation != endStation;
        }

        public NLLocation V1 { get; private set; }

        public double Length { get; protected set; }

        public double StartStation { get; internal set; }

        public double EndStation { get; internal set; }

        public Color SegmentColor { get; set; }

        // False when made with equal start and end stations; the polyline then stations it.
        internal bool HasStations { get; private set; }

        public double DistanceFrom(NLLocation loc)
        {
            double dx, dy;
            return PointAt(Math.Max(0, Math.Min(Length, Project(loc))), out dx, out dy).Inverse(loc);
        }

        // The point at a distance along the segment, with the unit direction of travel there.
        internal abstract NLLocation PointAt(double distance, out double dx, out double dy);

        // The distance along the segment of a location's projection (below 0 or past Length off the segment).
        internal abstract double Project(NLLocation loc);
    }

    public class NLLineSegment : SCS900PLineSegment
    {
        private readonly double dirX, dirY;

        public NLLineSegment(NLLocation v1, NLLocation v2, bool flag, double d1, double d2) : this(v1, v2, flag, d1, d2, Color.Empty)
        {
        }

        public NLLineSegment(NLLocation v1, NLLocation v2, bool flag, double d1, double d2, Color color) : base(v1, d1, d2, color)
        {
            Length = v1.Inverse(v2);
            double len = Length > 0 ? Length : 1;
            dirX = (v2.x - v1.x) / len;
            dirY = (v2.y - v1.y) / len;
        }

        internal override NLLocation PointAt(double distance, out double dx, out double dy)
        {
            dx = dirX;
            dy = dirY;
            return new NLLocation(V1.x + dirX * distance, V1.y + dirY * distance);
        }

        internal override double Project(NLLocation loc)
        {
            return (loc.x - V1.x) * dirX + (loc.y - V1.y) * dirY;
        }
    }

    public class NLArcSegment : SCS900PLineSegment
    {
        private const double FullTurn = 2 * Math.PI;
        private readonly NLLocation centre;
        private readonly double radius, startAngle, turn;

        // left: the arc turns counter-clockwise from v1 to v2 around radiusPoint.
        public NLArcSegment(NLLocation v1, NLLocation radiusPoint, NLLocation v2, bool left, bool flag, double d1, double d2) : base(v1, d1, d2, Color.Empty)
        {
            centre = radiusPoint;
            radius = v1.Inverse(radiusPoint);
            turn = left ? 1 : -1;
            startAngle = Angle(v1);
            Length = radius * Sweep(v2);
        }

        private double Angle(NLLocation loc)
        {
            return Math.Atan2(loc.y - centre.y, loc.x - centre.x);
        }

        // The angle turned from V1 to the location in the arc's direction, 0 to 2 pi.
        private double Sweep(NLLocation loc)
        {
            double a = turn * (Angle(loc) - startAngle) % FullTurn;
            return a < 0 ? a + FullTurn : a;
        }

        internal override NLLocation PointAt(double distance, out double dx, out double dy)
        {
            double a = startAngle + turn * distance / radius;
            dx = -turn * Math.Sin(a);
            dy = turn * Math.Cos(a);
            return new NLLocation(centre.x + radius * Math.Cos(a), centre.y + radius * Math.Sin(a));
        }

        internal override double Project(NLLocation loc)
        {
            // Off the arc, the nearer end decides whether it lies before the start or past the end.
            double along = radius * Sweep(loc), circle = radius * FullTurn;
            return along - Length <= circle - along ? along : along - circle;
        }
    }

    public class NLVerticalLineSegment
    {
        private readonly NLLocation v1, v2;
        private readonly double startStation, endStation;

        public NLVerticalLineSegment(NLLocation v1, NLLocation v2, double startStation, double endStation)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.startStation = startStation;
            this.endStation = endStation;
        }
    }
}
