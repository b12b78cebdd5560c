using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.TELMELIX.Framework.Data;

namespace Brimeto.Notelib
{
    public class SCS900Polyline
    {
        private readonly List<SCS900PLineSegment> segments = new List<SCS900PLineSegment>();
        private readonly List<NLVerticalLineSegment> verticalSegments = new List<NLVerticalLineSegment>();
        private string name;

        public double StationOrigin { get; private set; }

        public double EndStation
        {
            get
            {
                return segments.Count == 0 ? StationOrigin : segments[segments.Count - 1].EndStation;
            }
        }

        public SCS900PLineSegment FirstSegment
        {
            get
            {
                return segments.FirstOrDefault();
            }
        }

        public IGCPolyline OriginalPolyline { get; set; }

        public void AddSegment(SCS900PLineSegment segment)
        {
            segments.Add(segment);
            Restation();
        }

        public void AddVerticalSegment(NLVerticalLineSegment segment)
        {
            verticalSegments.Add(segment);
        }

        public void SetStationOrigin(double station)
        {
            StationOrigin = station;
            Restation();
        }

        public void SetName(string name)
        {
            this.name = name;
        }

        public int GetHSegmentCount()
        {
            return segments.Count;
        }

        public IEnumerable<SCS900PLineSegment> GetSegments()
        {
            return segments;
        }

        // The start station and the station of each vertex between segments.
        public IEnumerable<double> TangentStations()
        {
            return segments.Select(s => s.StartStation).ToList();
        }

        // Segments made without stations follow on from the origin or the segment before them.
        private void Restation()
        {
            double station = StationOrigin;
            foreach (SCS900PLineSegment segment in segments)
            {
                if (!segment.HasStations)
                {
                    segment.StartStation = station;
                    segment.EndStation = station + segment.Length;
                }
                station = segment.EndStation;
            }
        }

        /// <summary>
        /// location: the point at the station and offset (positive right); rear: the point on the line at
        /// the station; rearAbsLeft/rearAbsRight: the size of the offset to the left/right. Stations off
        /// the ends are held to the ends, or with flag extended along the end directions.
        /// </summary>
        public void GetStationAndOffsetLocations(double station, double offset, double elevation, bool flag, out NLLocation location, out NLLocation rear, out double rearAbsLeft, out double rearAbsRight)
        {
            SCS900PLineSegment segment = segments.FirstOrDefault(s => station <= s.EndStation) ?? segments[segments.Count - 1];
            double dx, dy, along = station - segment.StartStation;
            double held = Math.Max(0, Math.Min(segment.Length, along));
            NLLocation point = segment.PointAt(held, out dx, out dy);
            double extra = flag ? along - held : 0;
            rear = new NLLocation(point.x + dx * extra, point.y + dy * extra, elevation);
            location = new NLLocation(rear.x + dy * offset, rear.y - dx * offset, elevation);
            rearAbsLeft = Math.Max(0, -offset);
            rearAbsRight = Math.Max(0, offset);
        }

        // Station and offset of the nearest point of the polyline; false when that is an end and the
        // projection lies past it.
        public bool StationOffsetOfPoint(NLLocation point, out double station, out double offset, out NLLocation location, out SCS900PLineSegment segment)
        {
            station = offset = 0;
            location = null;
            segment = null;
            bool onLine = false;
            double nearest = double.MaxValue;
            for (int i = 0; i < segments.Count; i++)
            {
                SCS900PLineSegment s = segments[i];
                double dx, dy, along = s.Project(point);
                double held = Math.Max(0, Math.Min(s.Length, along));
                NLLocation foot = s.PointAt(held, out dx, out dy);
                if (foot.Inverse(point) < nearest)
                {
                    nearest = foot.Inverse(point);
                    station = s.StartStation + held;
                    offset = SignedOffset(point, foot, dx, dy);
                    location = foot;
                    segment = s;
                    onLine = (i > 0 || along >= 0) && (i < segments.Count - 1 || along <= s.Length);
                }
            }
            return onLine;
        }

        // Station and offset along the extension of the start or end direction, for a location beyond that end.
        public bool SeekStationOffsetOfPointPastEnds(NLLocation point, out double station, out double offset, out NLLocation location)
        {
            station = offset = 0;
            location = null;
            bool found = false;
            for (int end = 0; end < 2; end++)
            {
                SCS900PLineSegment s = end == 0 ? segments[0] : segments[segments.Count - 1];
                double dx, dy;
                NLLocation vertex = s.PointAt(end == 0 ? 0 : s.Length, out dx, out dy);
                double along = (point.x - vertex.x) * dx + (point.y - vertex.y) * dy;
                if (end == 0 ? along >= 0 : along <= 0)
                {
                    continue;
                }
                NLLocation foot = new NLLocation(vertex.x + dx * along, vertex.y + dy * along);
                double off = SignedOffset(point, foot, dx, dy);
                if (!found || Math.Abs(off) < Math.Abs(offset))
                {
                    found = true;
                    station = (end == 0 ? s.StartStation : s.EndStation) + along;
                    offset = off;
                    location = foot;
                }
            }
            return found;
        }

        // The distance from foot to point, negative when the point lies left of the direction (dx, dy).
        private static double SignedOffset(NLLocation point, NLLocation foot, double dx, double dy)
        {
            double right = (point.x - foot.x) * dy - (point.y - foot.y) * dx;
            return right < 0 ? -foot.Inverse(point) : foot.Inverse(point);
        }
    }
}
