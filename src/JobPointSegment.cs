/*
 * Base segment joining two job points, keeping the marshalled geometry buffer for subclasses that
 * read arc data and leaving type and colour for subclasses to set; distance is taken to the
 * straight line between the points.
 */
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Data.JobData;
using Brimeto.Notelib;
using System.Drawing;
using Brimeto.TELMELIX.Resources.Strings;

internal class JobPointSegment : IGCSegment
{
	public JobPointSegment(GCJobPoint point1, GCJobPoint point2, JobDataMarshaller.CountBuffer countBuffer)
	{
        this.color = System.Drawing.Color.Empty;
        this.startPoint = point1;
		this.geometry = countBuffer;
		this.endPoint = point2;
	}
	public SegmentType Type
	{
		get
		{
			return this.segmentType;
		}
	}
	public double StartStation
	{
		get
		{
			// Stations are not tracked per segment: both getters return 0 and both setters discard
			// the value.
			return 0.0;
		}
		set
		{
		}
	}
	public double EndStation
	{
		get
		{
			return 0.0;
		}
		set
		{
		}
	}
	public IGCPoint Point1
	{
		get
		{
			return this.startPoint;
		}
	}
	public IGCPoint Point2
	{
		get
		{
			return this.endPoint;
		}
	}
	public virtual double DistanceFrom(NLLocation loc)
	{
		// ArcJobSegment overrides this to measure along the arc instead.
		NLLineSegment nllineSegment = new NLLineSegment(this.startPoint.Location, this.endPoint.Location, false, 0.0, 0.0);
		return nllineSegment.DistanceFrom(loc);
	}
	public Color SegmentColor
	{
		get
		{
			return this.color;
		}
	}
	protected JobDataMarshaller.CountBuffer geometry;
	protected SegmentType segmentType;
	protected Color color;
	private readonly GCJobPoint startPoint;
	private readonly GCJobPoint endPoint;
}
