/*
 * Wraps one polyline record from a job document. Attribute values live in the marshalled block
 * buffer given by SetRecord, while geometry is a list of point segments added in order through
 * AddSegment. AddSegment grows a 2D boundary as segments arrive, and RemoveSegmentAt rebuilds the
 * list and the boundary by replaying AddSegment. Points are derived from segments, so n segments
 * give n + 1 points. ConvertToPolySeg turns the segments into a stationed SCS900Polyline, and
 * IsVisible filters by data group against the map options.
 */
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using System;
using System.Collections;
using System.Collections.Generic;
namespace Brimeto.TELMELIX.Data.JobData
{
	public class GCJobPolyline : GCBaseJobShapeObject, IGCReadonlyPolyline, IGCPolyline, IEquatable<IGCShapeObject>, IGCShapeObject, INLFormattableSmartString, IGCJobFeature
	{
        public GCJobPolyline(GCJobDocument ownerDocument, uint dwLineID, uint dwRecordID) : base(ownerDocument)
        {
            // Segments are the only geometry store; point access, counts, closure and ends are all
            // derived from this list.
            this.segments = new List<JobPointSegment>();
            this.boundary = null;
            this.lineId = dwLineID;
            this.recordId = dwRecordID;
        }
		public bool IsReversed
		{
			get
			{
				return false;
			}
		}

		public PolylineType Type
		{
			get
			{
				return PolylineType.None;
			}
		}

		public SourceFileType FileType
		{
			get
			{
                return SourceFileType.DeviceJob;
			}
		}

		public int VerticalSegCount
		{
			get
			{
				return 0;
			}
		}

		public IGCSegment GetVSegment(int index)
		{
			return null;
		}

		public double StationOrigin
		{
			get
			{
				// Stationing starts from the record's stored start station, which ConvertToPolySeg
				// also uses.
				return this.record.StartStation;
			}
		}

		public double EndStation
		{
			get
			{
				// With no segments the index is -1 and List throws; otherwise the value is
				// whatever the last segment reports as its EndStation.
				JobPointSegment lastSegment = this.segments[this.segments.Count - 1];
				return lastSegment.EndStation;
			}
		}
        public bool IsSameObjectForSelection(IGCPolyline other)
        {
            return this.Equals(other);
        }

		public void RemoveSegmentAt(int at)
		{
			this.segments.RemoveAt(at);
			// The boundary is built again from the segments that are left, as AddSegment builds it.
			List<JobPointSegment> remaining = new List<JobPointSegment>(this.segments);
			// RemoveAllSegments clears the list and nulls the boundary, so the first re-added
			// segment starts a fresh boundary.
			this.RemoveAllSegments();
			foreach (JobPointSegment segment in remaining)
				this.AddSegment(segment);
		}

		public NLLocation PointOfBeginning
		{
			get
			{
				// GetSegment returns null on an empty list, so an empty polyline has no point of
				// beginning.
				IGCSegment firstSegment = this.GetSegment(0);
				if (firstSegment != null)
				{
					return firstSegment.Point1.Location;
				}
				return null;
			}
		}

		internal uint RecordId
		{
			get
			{
				return this.recordId;
			}
			set
			{
				this.recordId = value;
			}
		}

		internal uint LineId
		{
			get
			{
				return this.lineId;
			}
			set
			{
				this.lineId = value;
			}
		}

		internal void SetRecord(JobDataMarshaller.BlockBuffer blockBuffer)
		{
			// Every attribute getter, TrySetAttribute and the data group tests read this record,
			// so it must be set before them.
			this.record = blockBuffer;
		}

		public void RemoveAllSegments()
		{
			this.boundary = null;
			this.segments.Clear();
		}

		public void AddSegment(IGCSegment segment)
		{
			this.segments.Add(segment as JobPointSegment);
			if (this.boundary == null)
			{
				// The first segment seeds the boundary with both of its endpoints.
				this.boundary = new NLBoundary(segment.Point1.Location, segment.Point2.Location);
				return;
			}
			// Later segments extend the box only by their Point2, and only when it falls outside,
			// so the boundary covers the first start point and every end point.
			if (!this.boundary.PointWithinBoundary2D(segment.Point2.Location))
			{
				this.boundary = new NLBoundary(this.boundary, segment.Point2.Location);
			}
		}

		public override double DistanceFrom(NLLocation loc)
		{
			double minDistance = double.MaxValue;
			foreach (JobPointSegment segment in this.segments)
			{
				minDistance = Math.Min(minDistance, segment.DistanceFrom(loc));
			}
			return minDistance;
		}

		internal bool TrySetAttribute(ShapeAttribute attribute, object value)
		{
            // Unrecognised attributes are ignored, yet the method still returns true; values must
            // have the exact type of each unboxing cast, so a boxed int for StartStation throws
            // InvalidCastException.
            if (attribute == PolylineAttributes.Description)
            {
                this.record.Description = value.ToString();
            }
            else if (attribute == PolylineAttributes.StartStation)
            {
                this.record.StartStation = (double)value;
            }
            else if (attribute == PolylineAttributes.DataGroup)
            {
                this.record.DataGroup = (jobDataGroup)value;
            }
            else if (attribute == PolylineAttributes.CreatedTime)
            {
                this.record.CreatedTime = new SYSTEMTIME((DateTime)value);
            }
            else if (attribute == PolylineAttributes.FirstPointName)
            {
                this.record.FirstPointName = value.ToString();
            }
            return true;
		}

		internal bool CopyAttributesFrom(IShapeAttributeMap map)
		{
			IEnumerator<ShapeAttribute> attributes = map.GetAttributes();
			// Each attribute in the map is applied in enumeration order; unsupported ones are
			// skipped by TrySetAttribute.
			while (attributes.MoveNext())
			{
				ShapeAttribute shapeAttribute = attributes.Current;
				this.TrySetAttribute(shapeAttribute, map[shapeAttribute]);
			}
			return true;
		}

		public override object this[ShapeAttribute attribute]
		{
			get
			{
                if (attribute == PolylineAttributes.Description)
                {
                    return this.record.Description;
                }
                if (attribute == PolylineAttributes.StartStation)
                {
                    return this.record.StartStation;
                }
                if (attribute == PolylineAttributes.DataGroup)
                {
                    return this.record.DataGroup;
                }
                if (attribute == PolylineAttributes.CreatedTime)
                {
                    return this.record.CreatedTime;
                }
                if (attribute == PolylineAttributes.FirstPointName)
                {
                    return this.record.FirstPointName;
                }
                return null;
			}
		}

		public bool IsJobUnknownGroupData()
		{
			return this.record.DataGroup == jobDataGroup.Unknown;
		}

		public bool IsJobSurfaceData()
		{
			return this.record.DataGroup == jobDataGroup.Surface;
		}

		public bool IsJobSurveyData()
		{
			return this.record.DataGroup == jobDataGroup.Survey;
		}

		public bool IsJobBreaklinesData()
		{
			return this.record.DataGroup == jobDataGroup.Breaklines;
		}

		public bool IsJobBoundaryOuterData()
		{
			return this.record.DataGroup == jobDataGroup.BoundaryOuter;
		}

		public bool IsJobBoundaryInnerData()
		{
			return this.record.DataGroup == jobDataGroup.BoundaryInner;
		}

		public bool IsJobStakedData()
		{
			return this.record.DataGroup == jobDataGroup.StakedData;
		}

		public bool IsJobStakedDesignData()
		{
			return this.record.DataGroup == jobDataGroup.StakedDesignData;
		}

		public bool IsJobCatchPointDesignData()
		{
			return this.record.DataGroup == jobDataGroup.CatchPointDesignData;
		}

		public override NLSmartString ToSmartString()
		{
			return NLSmartString.FromFixedText(this.record.Description);
		}

		public override bool IsVisible()
		{
            // Survey data is shown only when measured features are enabled; every other data group
            // is shown only when measured surfaces are enabled.
            if (!MapOptionArgs.ShowMeasuredFeature.BoolValue && this.IsJobSurveyData())
			{
                return false;
			}
            if (!MapOptionArgs.ShowMeasuredSurface.BoolValue && !this.IsJobSurveyData())
			{
                return false;
			}
            return true;
		}

		public override string ToString()
		{
			return this.record.Description;
		}

		public override NLBoundary Boundary
		{
			get
			{
				return this.boundary;
			}
		}

		public int PointCount
		{
			get
			{
				// Segments share end points, so n segments give n + 1 points; an empty list still
				// reports 1.
				return this.segments.Count + 1;
			}
		}

		public int SegmentCount
		{
			get
			{
				return this.segments.Count;
			}
		}

		public bool Closed
		{
			get
			{
				// Fewer than three segments never count as closed, even if the ends meet;
				// otherwise the first start and the last end must coincide in 2D.
				if (this.segments.Count < 3)
				{
					return false;
				}
				JobPointSegment firstSegment = this.segments[0];
				JobPointSegment lastSegment = this.segments[this.segments.Count - 1];
				return firstSegment.Point1.Location.IsEqual2d(lastSegment.Point2.Location);
			}
		}

		public IGCSegment GetSegment(int index)
		{
            // Returns null rather than throwing for any index outside 0 to SegmentCount - 1.
            if (index <= -1)
            {
		        return null;
		    }
            if (index > this.SegmentCount - 1)
            {
		        return null;
		    }
            return this.segments[index];
		}

		public IGCPoint GetPoint(int index)
		{
			if (index < 0)
			{
				return null;
			}
			if (index > this.PointCount - 1)
			{
				return null;
			}
            // Checked after the range test because PointCount is 1 when empty, which would
            // otherwise let index 0 reach an empty list.
            if (this.SegmentCount == 0)
                return null;
            // Points 0 to n - 1 are segment start points and point n is the last segment's end;
            // with 3 segments, index 2 gives segments[2].Point1 and index 3 gives
            // segments[2].Point2.
            if (index <= this.SegmentCount - 1)
            {
                return this.segments[index].Point1;
            }
            return this.segments[index-1].Point2;
		}

		public SCS900Polyline ConvertToPolySeg()
		{
			SCS900Polyline polyline = new SCS900Polyline();
			double station = this.record.StartStation;

			foreach (JobPointSegment segment in this.segments)
			{
				if (segment is IGCLineSegment)
				{
					NLLineSegment nllineSegment = new NLLineSegment(segment.Point1.Location, segment.Point2.Location, false, 0.0, 0.0, segment.SegmentColor);
					polyline.AddSegment(nllineSegment);
					// With StartStation 100 and a 30 m line followed by a 20 m arc, the vertical
					// segments span 100 to 130 and 130 to 150.
					NLVerticalLineSegment verticalSegment = new NLVerticalLineSegment(segment.Point1.Location, segment.Point2.Location, station, station + nllineSegment.Length);
					polyline.AddVerticalSegment(verticalSegment);
					station += nllineSegment.Length;
				}
				else
				{
					// Segments that are neither lines nor arcs are skipped and add no station
					// length.
					if (!(segment is IGCArcSegment))
					{
						continue;
					}
					IGCArcSegment arcSegment = (IGCArcSegment)segment;
					NLArcSegment nlarcSegment = new NLArcSegment(segment.Point1.Location, arcSegment.RadiusPoint, segment.Point2.Location, arcSegment.Left, false, 0.0, 0.0);
					polyline.AddSegment(nlarcSegment);
					NLVerticalLineSegment verticalSegment = new NLVerticalLineSegment(segment.Point1.Location, segment.Point2.Location, station, station + nlarcSegment.Length);
					polyline.AddVerticalSegment(verticalSegment);
					station += nlarcSegment.Length;
				}
			}
			polyline.SetStationOrigin(this.record.StartStation);
			polyline.SetName(this.record.Description);
			polyline.OriginalPolyline = this;
			// A polyline with no line or arc segments converts to null.
			if (polyline.GetHSegmentCount() <= 0)
			{
				return null;
			}
			return polyline;
		}

		public void UpdateStationOrigin()
		{
		}

		private JobDataMarshaller.BlockBuffer record;

		private List<JobPointSegment> segments;

		private uint lineId;

		private uint recordId;

		private NLBoundary boundary;
	}
}
