/*
 * Holds the plain data that the inspection and issue flow passes around: an immutable record of an
 * inspection point with its ids, an issue record for upload whose coordinates are fixed and whose
 * other fields are set later, a progress callback type, shared static state, and pipe status
 * colours. The second SyncDataPoint constructor is the only place a value is derived, taking
 * everything from another record except the design point.
 */
using System;
using System.Drawing;

namespace Brimeto.TELMELIX.Framework.Data
{
    /// <summary>
    /// One inspection point with the design object, sync, result and issue ids it was recorded against.
    /// </summary>
    public class SyncDataPoint
    {
        /// <summary>
        /// Every property is get-only, so a point's ids and result are fixed once it is built.
        /// </summary>
        public SyncDataPoint(Guid designObjId, Guid jobDesignPointId, Guid syncId, Guid resultId, Guid issueId,
                             IGCInspectionPoint point, IGCPoint designPoint, jobInspectionResultType inspectionResultType)
        {
            DesignObjId = designObjId;
            JobDesignPointId = jobDesignPointId;
            SyncId = syncId;
            ResultId = resultId;
            IssueId = issueId;
            Point = point;
            DesignPoint = designPoint;
            InspectionResultType = inspectionResultType;
        }

        /// <summary>
        /// Copies other, linked to the design point it was measured for (the point whose
        /// inspection id is other's JobDesignPointId).
        /// </summary>
        public SyncDataPoint(SyncDataPoint other, IGCInspectionPoint designPoint)
            : this(other.DesignObjId, other.JobDesignPointId, other.SyncId, other.ResultId, other.IssueId,
                   other.Point, designPoint, other.InspectionResultType)
        {
        }

        public IGCInspectionPoint Point { get; }
        /// <summary>
        /// Typed as IGCPoint; the copying constructor passes an IGCInspectionPoint, which is one.
        /// </summary>
        public IGCPoint DesignPoint { get; }
        public Guid DesignObjId { get; }
        public Guid JobDesignPointId { get; }
        public Guid SyncId { get; }
        public Guid ResultId { get; }
        public Guid IssueId { get; }
        public jobInspectionResultType InspectionResultType { get; }
    }

    /// <summary>
    /// An issue to send to the issue server.
    /// </summary>
    public class TAMIssueItem
    {
        /// <summary>
        /// Coordinates are fixed at construction; every other field is set afterwards.
        /// </summary>
        public TAMIssueItem(double northing, double easting, double height)
        {
            Northing = northing;
            Easting = easting;
            Height = height;
        }

        public double Northing { get; }
        public double Easting { get; }
        public double Height { get; }

        /// <summary>
        /// Nullable, so an unset id stays apart from Guid.Empty.
        /// </summary>
        public Guid? IssueID { get; set; }
        public Guid? SyncID { get; set; }
        public string[] Photos { get; set; }
        public DateTime UpdateDateVal { get; set; }
        public DateTime? CreationDateVal { get; set; }
        public uint PointRecordID { get; set; }
        public string CreatedByDeviceIdVal { get; set; }
        public Guid ProjectID { get; set; }
        public Guid ObjectID { get; set; }
        public string StatusVal { get; set; }
        public string UpdaterVal { get; set; }
        public string CreatorVal { get; set; }
        public string ContentVal { get; set; }
        public string SeverityVal { get; set; }
        public string SubjectVal { get; set; }
    }

    /// <summary>
    /// Takes the number of issues done and the total, for example 3 and 10.
    /// </summary>
    public delegate void OnUploadingIssueHandler(int completedIssues, int totalIssues);

    public static class GlobalData
    {
        /// <summary>
        /// Plain static fields: every reader and writer in the process shares one value, with no
        /// locking.
        /// </summary>
        public static bool bIsReinspection;
        public static IGCPoint designPtOnLine;
    }

    public static class PipeInspectionColors
    {
        /// <summary>
        /// Colours for each inspection state of a pipe.
        /// </summary>
        public static readonly Color NOT_INSPECTED_COLOR = Color.Gray;
        public static readonly Color RE_INSPECTION_COLOR = Color.Orange;
        public static readonly Color FAILED_COLOR = Color.Red;
        public static readonly Color ALL_PASSED_COLOR = Color.Green;
        public static readonly Color IN_PROGRESS_COLOR = Color.Yellow;
    }
}
