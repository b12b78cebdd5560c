/*
 * Models an arc between two job points, taking its centre from the geometry buffer's radius-point
 * coordinates and its turn direction from a flag bit, and measures distance to a location along
 * the arc rather than the straight chord.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Data.JobData;

internal class ArcJobSegment : JobPointSegment, IGCArcSegment
{
	public ArcJobSegment(GCJobPoint point1, GCJobPoint point2, JobDataMarshaller.CountBuffer countBuffer) : base(point1, point2, countBuffer)
	{
		this.segmentType = SegmentType.Arc;
		// Read once, so Radius and DistanceFrom both use this stored location.
		this.radiusPoint = new NLLocation(this.geometry.RadiusPointX, this.geometry.RadiusPointY);
	}

	public double Radius
	{
		get
		{
			return base.Point1.Location.Inverse(this.radiusPoint);
		}
	}

	public bool Left
	{
		get
		{
		    return (this.geometry.TypeFlags & 16) != 0;
		}
	}

	public bool Right
	{
	    get
	    {
	        return false;
	    }
	}
	public NLLocation RadiusPoint
	{
		get
		{
			return this.radiusPoint;
		}
	}

	public override double DistanceFrom(NLLocation loc)
	{
		// Arc direction comes from Left, bit 16 of the stored segment type.
		NLArcSegment nlarcSegment = new NLArcSegment(base.Point1.Location, this.radiusPoint, base.Point2.Location, this.Left, false, 0.0, 0.0);
		return nlarcSegment.DistanceFrom(loc);
	}

	protected NLLocation radiusPoint;
}
