/*
 * Splits a pipeline polyline into fixed-length inspection sections and tracks the inspection
 * points recorded against each section. The constructor walks the visible pipeline from its origin
 * and builds a parallel virtual polyline, cutting segments at section boundaries and tangent
 * stations, with one StationBucket holding each section's segments. AddSyncPoint projects each
 * point to a station and files it in its section, and in a neighbouring section when it lies
 * within the XY tolerance of their shared boundary. Each bucket recolours its segments after every
 * change, and the end, contiguity and latest-point queries read those colours and the stored
 * points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.Notelib;
using System.Linq;

internal class PolylineInspectionTracker
{
    /// <summary>
    /// Section buckets in ascending station order; a bucket's position in this list is the section
    /// index that AddSyncPoint computes from the station.
    /// </summary>
    private List<StationBucket> m_SegmentReinspectionMappings = new List<StationBucket>();

    /// <summary>
    /// Polyline made of the per-section segments built in the constructor; bucket colour updates
    /// change its segments in place.
    /// </summary>
    private SCS900Polyline m_VirtualPipeline = null;

    private SCS900Polyline m_VisiblePipeline = null;

    private IGCUtilityLinePolyline m_utilityLine;

    /// <summary>
    /// Maps each point to every bucket index it was added to, so RemoveSyncPoint can take it out of
    /// both sections when it was filed on a boundary.
    /// </summary>
    private Dictionary<IGCPoint, List<int>> m_InspectionPoints = new Dictionary<IGCPoint, List<int>>();

    /// <summary>
    /// Section length in stations; the index arithmetic in AddSyncPoint and IsAtPolylineEnd divides
    /// by it.
    /// </summary>
    private double m_utilityLength = 0;

    /// <summary>
    /// If this is null, both tolerance comparisons in AddSyncPoint are false, so a point is filed
    /// only in its own section.
    /// </summary>
    private double? m_xyTol = null;

    public SCS900Polyline ResultPolyline
    {
        get
        {
            return m_VirtualPipeline;
        }
    }

    /// <summary>
    /// A point filed in two neighbouring buckets is yielded twice, once per bucket.
    /// </summary>
    public IEnumerable<SyncDataPoint> SyncPoints
    {
        get
        {
            foreach (StationBucket segment in m_SegmentReinspectionMappings)
            {
                foreach (SyncDataPoint point in segment.GetSyncPoints())
                {
                    yield return point;
                }
            }
        }
    }

    public PolylineInspectionTracker(IGCUtilityLinePolyline utilityLine, SCS900Polyline visiblePipeline)
    {
        m_utilityLine = utilityLine;

        m_utilityLength = utilityLine.UnitLength;
        m_xyTol = utilityLine.XYTolerance;

        double sectionLength = m_utilityLength;

        // With no positive unit length the whole usable line becomes a single section, taking the
        // pipeline span when the line has a length and the line's end station otherwise.
        if (sectionLength <= 0)
        {
            if (utilityLine.Length > 0)
            {
                m_utilityLength = Math.Min(Math.Abs(visiblePipeline.EndStation - visiblePipeline.StationOrigin), utilityLine.Length);
            }
            else
            {
                m_utilityLength = m_utilityLine.EndStation;
            }
        }

        // No section may be longer than the utility line.
        if (m_utilityLength > utilityLine.Length)
        {
            m_utilityLength = utilityLine.Length;
        }

        m_VisiblePipeline = visiblePipeline;

        m_VirtualPipeline = new SCS900Polyline();

        m_VirtualPipeline.SetStationOrigin(visiblePipeline.StationOrigin);
        NLLocation virtualV1 = visiblePipeline.FirstSegment.V1;

        // The end station is appended so the tangent walk below always has a final stop at the
        // pipeline's end.
        var tangentStations = visiblePipeline.TangentStations().ToList();
        tangentStations.Add(visiblePipeline.EndStation);

        // Starts at 1, so the list's first entry is never used as a cut point; ind is never
        // advanced past the last entry.
        int ind = 1;

        double virtualStationOrigin = visiblePipeline.StationOrigin;
        // Sections stop at whichever comes first, the pipeline end or the origin plus the utility
        // line length.
        double virtualEndStation = Math.Min(visiblePipeline.EndStation, visiblePipeline.StationOrigin + utilityLine.Length);

        double startRearStation = visiblePipeline.StationOrigin + m_utilityLength;

        // Example with origin 0, end 120, line length 200, section length 50 and tangent stations
        // [0, 70] plus end 120: the buckets get segments 0–50, then 50–70 and 70–100, then
        // 100–120, the last shortened to the end station.
        while (startRearStation <= virtualEndStation)
        {
            StationBucket bucket = new StationBucket();
            bool isTangentPt = false;

            // Emits segments until the section's rear station is reached; each tangent station met
            // on the way ends a segment early and is marked as a tangent point.
            while (true)
            {
                double stationRear;
                if (tangentStations[ind] <= startRearStation)
                {
                    stationRear = tangentStations[ind];

                    if (ind + 1 < tangentStations.Count())
                        ind++;

                    isTangentPt = true;
                }
                else
                {
                    stationRear = startRearStation;
                    isTangentPt = false;
                }

                visiblePipeline.GetStationAndOffsetLocations(stationRear, 0.0, 0.0, false, out NLLocation v2, out NLLocation rear, out double rearAbsLeft, out double rearAbsRight);

                var nlLineSegment = new InspectionLineSegment(virtualV1, v2, false, virtualStationOrigin, stationRear, PipeInspectionColors.NOT_INSPECTED_COLOR, isTangentPt);

                m_VirtualPipeline.AddSegment(nlLineSegment);

                bucket.AddSegment(nlLineSegment);


                // The next segment starts where this one ended, so the virtual polyline stays
                // continuous.
                virtualV1 = v2;
                virtualStationOrigin = stationRear;

                if (stationRear >= startRearStation)
                {
                    break;
                }
            }

            m_SegmentReinspectionMappings.Add(bucket);

            // Exact equality works here because startRearStation is set to virtualEndStation
            // itself below, which ends the loop after the last, possibly short, section.
            if (startRearStation == virtualEndStation)
            {
                break;
            }

            startRearStation = startRearStation + m_utilityLength;
            if (startRearStation > virtualEndStation)
            {
                startRearStation = virtualEndStation;
            }
        }
    }


    /// <summary>
    /// Scans sections in station order and returns the first point the bucket reports, skipping
    /// buckets that report none.
    /// </summary>
    public IGCPoint FirstInspectionPoint()
    {
        foreach (StationBucket segment in m_SegmentReinspectionMappings)
        {
            if (segment.GetFirstMatchingPoint() != null)
            {
                return segment.GetFirstMatchingPoint();
            }
        }

        return null;
    }

    /// <summary>
    /// Scans sections from the last one backwards and returns the point at the highest station of
    /// the first bucket that has any.
    /// </summary>
    public IGCPoint LastInspectionPoint()
    {
        for (int i = m_SegmentReinspectionMappings.Count - 1; i >= 0; i--)
        {
            IGCPoint inspPoint = m_SegmentReinspectionMappings[i].GetLastPoint();
            if (inspPoint != null)
            {
                return m_SegmentReinspectionMappings[i].GetLastPoint();
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the point with the greatest GpsTime over all buckets, and through latestSynced the
    /// greatest among points whose SyncId is not Guid.Empty; ties keep the earlier-visited point
    /// because the comparisons are strict.
    /// </summary>
    public IGCInspectionPoint GetLatestInspectionPoint(out IGCInspectionPoint latestSynced)
    {
        IGCInspectionPoint latest = null;
        latestSynced = null;

        foreach (StationBucket segment in m_SegmentReinspectionMappings)
        {
            foreach (SyncDataPoint spt in segment.GetSyncPoints())
            {
                if (latest == null)
                {
                    latest = spt.Point;
                }
                else
                {
                    if (spt.Point.GpsTime > latest.GpsTime)
                    {
                        latest = spt.Point;
                    }
                }

                if (spt.SyncId == Guid.Empty)
                {
                    continue;
                }

                if (latestSynced == null)
                {
                    latestSynced = spt.Point;
                    continue;
                }

                if (spt.Point.GpsTime > latestSynced.GpsTime)
                {
                    latestSynced = spt.Point;
                }
            }
        }

        return latest;
    }


    /// <summary>
    /// Drops the pipelines and the utility line as well as the points, so ResultPolyline returns
    /// null afterwards.
    /// </summary>
    public void Reset()
    {
        m_SegmentReinspectionMappings.Clear();
        m_VisiblePipeline = null;
        m_utilityLine = null;
        m_InspectionPoints.Clear();
        m_VirtualPipeline = null;
    }



    public void AddSyncPoint(SyncDataPoint syncDataPoint)
    {
        IGCInspectionPoint inspectionPoint = syncDataPoint.Point;

        NLLocation virtualLocation;
        double station = GetJobStationForLocation(inspectionPoint.Location, out virtualLocation);

        // A point exactly one section length from the origin is forced into bucket 0, so with
        // origin 0 and length 50 a point at station 50 lands in the first section rather than the
        // second. A point at the end station lands in the last section.
        int index = Math.Min((int)((station - m_VisiblePipeline.StationOrigin) / m_utilityLength), m_SegmentReinspectionMappings.Count - 1);
        if (station - m_VisiblePipeline.StationOrigin == m_utilityLength)
        {
            index = 0;
        }

        double segmentStartStation = index * m_utilityLength + m_VisiblePipeline.StationOrigin;
        double segmentEndStation = (index + 1) * m_utilityLength + m_VisiblePipeline.StationOrigin;

        // Continuing the example above with a tolerance of 0.1, a point at station 50 gets index
        // 0; it is 0 from segmentEndStation 50, so it is also filed in bucket 1, and at 50.05 it
        // gets index 1 and is also filed in bucket 0.
        if (Math.Abs(station - segmentStartStation) < m_xyTol)
        {
            if (index - 1 >= 0)
            {
                AddPointAtStation(station, virtualLocation, syncDataPoint, index - 1);
            }
        }
        else if (Math.Abs(station - segmentEndStation) < m_xyTol)
        {
            if (index + 1 < m_SegmentReinspectionMappings.Count)
            {
                AddPointAtStation(station, virtualLocation, syncDataPoint, index + 1);
            }
        }

        // The point always goes into its own section, whether or not it was also filed in a
        // neighbour.
        AddPointAtStation(station, virtualLocation, syncDataPoint, index);
    }

    /// <summary>
    /// Removes the point from every bucket it was filed in; when there were two, the returned value
    /// is the one from the later-listed index.
    /// </summary>
    public SyncDataPoint RemoveSyncPoint(IGCInspectionPoint inspectionPoint)
    {
        if (m_InspectionPoints.ContainsKey(inspectionPoint) == false)
        {
            return null;
        }

        SyncDataPoint removed = null;
        List<int> indices = m_InspectionPoints[inspectionPoint];
        foreach (int index in indices)
        {
            removed = m_SegmentReinspectionMappings[index].RemovePoint(inspectionPoint);
        }

        m_InspectionPoints.Remove(inspectionPoint);

        return removed;
    }

    /// <summary>
    /// Records the bucket index alongside the insert so RemoveSyncPoint can find every copy of the
    /// point.
    /// </summary>
    private void AddPointAtStation(double station, NLLocation virtualLocation, SyncDataPoint syncDataPoint, int index)
    {
        StationBucket srm = m_SegmentReinspectionMappings[index];
        srm.AddSyncPoint(station, virtualLocation, syncDataPoint);
        if (m_InspectionPoints.ContainsKey(syncDataPoint.Point) == false)
        {
            m_InspectionPoints[syncDataPoint.Point] = new List<int>();
        }

        m_InspectionPoints[syncDataPoint.Point].Add(index);
    }

    public bool IsAtPolylineEnd(NLLocation location)
    {
        NLLocation proj;
        double station = GetJobStationForLocation(location, out proj);

        // Same section arithmetic as AddSyncPoint but without the boundary adjustment, so a point
        // exactly on a boundary maps to the later section; the end station stays in the last one.
        int index = Math.Min((int)((station - m_VisiblePipeline.StationOrigin) / m_utilityLength), m_SegmentReinspectionMappings.Count - 1);

        // Which end counts depends on direction: the last section for a forward line, the first
        // for a reversed one.
        if (m_utilityLine.IsReversed == false && index == m_SegmentReinspectionMappings.Count - 1)
        {
            return true;
        }

        if (m_utilityLine.IsReversed && index == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same direction rule as IsAtPolylineEnd: the final section is the first bucket when the line
    /// is reversed.
    /// </summary>
    public bool IsEndBucketAcceptable()
    {
        int finalIndex;
        
        if (m_utilityLine.IsReversed)
        {
            finalIndex = 0;
        }
        else
        {
            finalIndex = m_SegmentReinspectionMappings.Count - 1;
        }

        return m_SegmentReinspectionMappings[finalIndex].IsAcceptable();
    }


    /// <summary>
    /// True when every section is acceptable (all passed or failed), or when exactly one is not and
    /// that one is in progress and its segments contain the location's station; if the remaining
    /// section is not inspected or marked for reinspection, the result is false.
    /// </summary>
    public bool IsLocationContiguous(NLLocation location)
    {
        int acceptableCount = 0;
        bool contiguous = false;

        foreach (StationBucket segment in m_SegmentReinspectionMappings)
        {
            if (segment.IsAcceptable())
            {
                acceptableCount++;
                continue;
            }

            if (segment.IsInProgress() == false)
            {
                continue;
            }

            NLLocation virtualLocation;
            double station = GetJobStationForLocation(location, out virtualLocation);

            contiguous = segment.ContainsStation(station);
        }

        if (acceptableCount == m_SegmentReinspectionMappings.Count)
        {
            return true;
        }

        if (acceptableCount + 1 == m_SegmentReinspectionMappings.Count)
        {
            return contiguous;
        }

        return false;
    }

    /// <summary>
    /// Tries, in order, a projection onto the pipeline, then the pipeline's past-the-ends lookup,
    /// then the utility line's own station. An accepted utility line station is returned as is,
    /// while other results are clamped to the pipeline's station range with virtualLocation moved
    /// onto the centreline.
    /// </summary>
    private double GetJobStationForLocation(NLLocation point,
        out NLLocation virtualLocation)
    {
        double station;
        double offset;
        SCS900PLineSegment segment;
        bool belongsToPipe =
            m_VisiblePipeline.StationOffsetOfPoint(point, out station, out offset, out virtualLocation, out segment);
        if (belongsToPipe)
        {
            return station;
        }

        bool handled =
            m_VisiblePipeline.SeekStationOffsetOfPointPastEnds(
                point, out station, out offset, out virtualLocation);

        if (!handled)
        {
            station = m_utilityLine.Station(point);

            // A utility line station is only accepted when it is not NLConstants.MissingValue;
            // otherwise the clamp below works on whatever station the lookups left.
            if (station != NLConstants.MissingValue)
            {
                offset = 0;
                m_VisiblePipeline.GetStationAndOffsetLocations(
                    station, offset, 0.0, false, out virtualLocation, out NLLocation rear, out double rearAbsLeft, out double rearAbsRight);
                return station;
            }
        }

        if (station < m_VisiblePipeline.StationOrigin)
        {
            station = m_VisiblePipeline.StationOrigin;
            offset = 0;
            m_VisiblePipeline.GetStationAndOffsetLocations(
                station, offset, 0.0, false, out virtualLocation, out NLLocation rear, out double rearAbsLeft, out double rearAbsRight);
        }
        else if (station > m_VisiblePipeline.EndStation)
        {
            station = m_VisiblePipeline.EndStation;
            offset = 0;
            m_VisiblePipeline.GetStationAndOffsetLocations(
                station, offset, 0.0, false, out virtualLocation, out NLLocation rear, out double rearAbsLeft, out double rearAbsRight);
        }

        return station;
    }


    /// <summary>
    /// Holds one section's virtual segments and its points keyed by station. Within a station,
    /// points are kept in ascending GpsTime order, and every add or remove recolours all of the
    /// section's segments with one shared colour.
    /// </summary>
    private class StationBucket
    {
        private List<NLLineSegment> m_VirtualSegments;

        private SortedList<double, List<SyncDataPoint>> m_PointsByStation;

        public StationBucket()
        {
            m_VirtualSegments = new List<NLLineSegment>();
            m_PointsByStation = new SortedList<double, List<SyncDataPoint>>();
        }

        /// <summary>
        /// Walks stations in ascending order and returns the latest point at the first station that
        /// qualifies. During reinspection (GlobalData.bIsReinspection), stations whose latest point
        /// has the same design point name as GlobalData.designPtOnLine are skipped.
        /// </summary>
        public IGCPoint GetFirstMatchingPoint()
        {
            if (m_PointsByStation.Count == 0)
            {
                return null;
            }

            foreach (List<SyncDataPoint> syncDataPoints in m_PointsByStation.Values)
            {
                if (syncDataPoints.Count == 0)
                {
                    return null;
                }

                if (GlobalData.bIsReinspection == false || syncDataPoints[syncDataPoints.Count - 1].DesignPoint.Name != GlobalData.designPtOnLine.Name)
                {
                    return syncDataPoints[syncDataPoints.Count - 1].Point;
                }
            }

            return null;
        }

        public IGCPoint GetLastPoint()
        {
            if (m_PointsByStation.Count == 0)
            {
                return null;
            }

            // SortedList keeps stations ascending, so the last value is the highest station and
            // its last entry is the point with the latest GpsTime there.
            List<SyncDataPoint> syncDataPoints = this.m_PointsByStation.Values[this.m_PointsByStation.Count - 1];
            if (syncDataPoints.Count == 0)
            {
                return null;
            }

            return syncDataPoints[syncDataPoints.Count - 1].Point;
        }

        public void AddSegment(NLLineSegment segment)
        {
            m_VirtualSegments.Add(segment);
        }


        public void AddSyncPoint(double station, NLLocation virtualLocation, SyncDataPoint syncDataPoint)
        {
            if (m_PointsByStation.ContainsKey(station) == false)
            {
                this.m_PointsByStation[station] = new List<SyncDataPoint>();
            }

            List<SyncDataPoint> syncDataPoints = this.m_PointsByStation[station];

            // Insertion by GpsTime: with times [10, 30], a point at 20 goes between them, and one
            // at 30 goes after the existing 30 because the comparison is strict.
            bool inserted = false;
            for (int index = 0; index < syncDataPoints.Count; index++)
            {
                if (syncDataPoint.Point.GpsTime < syncDataPoints[index].Point.GpsTime)
                {
                    syncDataPoints.Insert(index, syncDataPoint);
                    inserted = true;
                    break;
                }
            }

            if (inserted == false)
            {
                syncDataPoints.Add(syncDataPoint);
            }

            UpdateInspectionSegmentColors();
        }


        public SyncDataPoint RemovePoint(IGCInspectionPoint inspectionPoint)
        {
            for (int index = 0; index < this.m_PointsByStation.Count; index++)
            {
                List<SyncDataPoint> syncDataPoints = this.m_PointsByStation.Values[index];
                for (int i = 0; i < syncDataPoints.Count; i++)
                {
                    // IGCInspectionPoint is an interface type, so this is a reference comparison.
                    if (syncDataPoints[i].Point == inspectionPoint)
                    {
                        SyncDataPoint removed = syncDataPoints[i];
                        syncDataPoints.RemoveAt(i);

                        // An emptied station is removed from the list, so later reads do not meet
                        // an empty list at that station.
                        if (syncDataPoints.Count() == 0)
                        {
                            this.m_PointsByStation.RemoveAt(index);
                        }

                        UpdateInspectionSegmentColors();

                        return removed;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Priority is reinspection, then failed, then the count of passed points: none leaves not
        /// inspected, one means in progress, two or more means all passed. A reinspection point at
        /// any station wins over a failed one, in whichever order they come.
        /// </summary>
        private void UpdateInspectionSegmentColors()
        {
            Color segmentColor = PipeInspectionColors.NOT_INSPECTED_COLOR;
            int passedCount = 0;

            foreach (List<SyncDataPoint> syncDataPoints in m_PointsByStation.Values)
            {
                foreach (SyncDataPoint syncDataPoint in syncDataPoints)
                {
                    jobInspectionResultType inspectionResultType = syncDataPoint.InspectionResultType;
                    if (syncDataPoint.Point.IsReinspection)
                    {
                        segmentColor = PipeInspectionColors.RE_INSPECTION_COLOR;
                        break;
                    }
                    if (inspectionResultType == jobInspectionResultType.Failed &&
                        segmentColor != PipeInspectionColors.RE_INSPECTION_COLOR)
                    {
                        segmentColor = PipeInspectionColors.FAILED_COLOR;
                    }
                    if (inspectionResultType == jobInspectionResultType.Passed)
                    {
                        passedCount++;
                    }
                }
            }

            if (segmentColor != PipeInspectionColors.FAILED_COLOR &&
                segmentColor != PipeInspectionColors.RE_INSPECTION_COLOR)
            {
                switch (passedCount)
                {
                    default:
                        segmentColor = PipeInspectionColors.ALL_PASSED_COLOR;
                        break;

                    case 0:
                        break;

                    case 1:
                        segmentColor = PipeInspectionColors.IN_PROGRESS_COLOR;
                        break;
                }
            }

            // Every segment of the section gets the same colour, which is why IsAcceptable and
            // IsInProgress can read only the first segment.
            foreach (NLLineSegment segment in m_VirtualSegments)
            {
                ((SCS900PLineSegment)segment).SegmentColor = segmentColor;
            }
        }


        public IEnumerable<SyncDataPoint> GetSyncPoints()
        {
            foreach (List<SyncDataPoint> list in this.m_PointsByStation.Values)
            {
                foreach (SyncDataPoint point in list)
                {
                    yield return point;
                }
            }
        }

        /// <summary>
        /// The constructor adds at least one segment before closing each bucket, so index 0 exists
        /// for buckets it creates.
        /// </summary>
        public bool IsAcceptable()
        {
            Color segmentColor = ((SCS900PLineSegment)m_VirtualSegments[0]).SegmentColor;
            return segmentColor == PipeInspectionColors.ALL_PASSED_COLOR ||
                   segmentColor == PipeInspectionColors.FAILED_COLOR;
        }

        public bool IsInProgress()
        {
            return ((SCS900PLineSegment)m_VirtualSegments[0]).SegmentColor == PipeInspectionColors.IN_PROGRESS_COLOR;
        }

        /// <summary>
        /// Bounds are inclusive, so a station on a boundary between two segments matches either of
        /// them.
        /// </summary>
        public bool ContainsStation(double station)
        {
            foreach (NLLineSegment segment in m_VirtualSegments)
            {
                SCS900PLineSegment lineSegment = (SCS900PLineSegment)segment;
                if (station >= lineSegment.StartStation && station <= lineSegment.EndStation)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
