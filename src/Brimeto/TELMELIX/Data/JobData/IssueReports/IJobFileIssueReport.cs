/*
 * Declares the contract for issue reporting on a job file: building a sync point table from a set
 * of points, and querying sync data for design objects and design points.
 */
using System;
using System.Collections.Generic;
using Brimeto.TELMELIX.Framework.Data;

namespace Brimeto.TELMELIX.Data.JobData.IssueReports
{
	public interface IJobFileIssueReport
	{
		void BuildSyncPointTable(IEnumerable<IGCPoint> points);

		IGCInspectionPoint GetInitialLastMeasuredPoint();

		/// <summary>
		/// The boolean chooses whether auto-saved entries are included in the results for each sync
		/// id.
		/// </summary>
		IEnumerable<SyncDataPoint> GetSyncDataPointsForDesignObjectPerSyncId(Guid designObjId, bool bIncludeAutoSaved);

		SyncDataPoint GetLastSyncDataPointForDesignObject(Guid designObjId);

		SyncDataPoint GetLastSyncDataPointForDesignPoint(IGCInspectionPoint designPoint, Guid designObjId);

		bool IsIssueToBeUploaded(IGCPoint point);
	}
}
