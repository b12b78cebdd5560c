/*
 * Colours a straight job segment by the inspection results stored on its two points: red when
 * either end did not pass, green when both passed.
 */
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Data.JobData;

internal class InspectionSegment : JobPointSegment, IGCLineSegment
{
	public InspectionSegment(GCJobPoint point1, GCJobPoint point2, JobDataMarshaller.CountBuffer countBuffer) : base(point1, point2, countBuffer)
	{
		object resultGroup1 = point1[PointAttributes.InspectionResultGroup];
		object resultGroup2 = point2[PointAttributes.InspectionResultGroup];
		// If either point has no result group, the colour stays Empty as set by the base
		// constructor.
		if (resultGroup1 != null && resultGroup2 != null)
		{
			if (((JOB_INSPECTION_RESULT_GROUP)resultGroup1).eInspectionResult != jobInspectionResultType.Pass || ((JOB_INSPECTION_RESULT_GROUP)resultGroup2).eInspectionResult != jobInspectionResultType.Pass)
			{
				this.color = System.Drawing.Color.Red;
			}
			else
			{
				this.color = System.Drawing.Color.Green;
			}
		}
		this.segmentType = SegmentType.Line;
	}
}
