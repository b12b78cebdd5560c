/*
 * Wraps one point record of a job document as a shape object that the map and inspection code can
 * query and edit. The name, description, data group, timestamp and coordinates live in an
 * in-memory copy of the record. Every other attribute is read from or written to the stored record
 * through a session that GetRecord opens for this point's record ID. Reads close the session with
 * UpdateRecord. Writes go through ApplyAttribute and then close with AddRecord followed by
 * UpdateRecord. The data group decides visibility and the inspection predicates, and two small
 * caches hold the record type and the curve flag.
 */
namespace Brimeto.TELMELIX.Data.JobData {
    using System;
    using System.Collections.Generic;
    using Brimeto.Notelib;
    using Brimeto.TELMELIX.Framework.Data;
    using Brimeto.TELMELIX.Framework.WorkflowArgs;
    
    
    /// <summary>
    /// Point feature backed by a JobDataMarshaller record handle. The constructor sets the record
    /// ID, which is the key for every GetRecord call, and a copy of the record, whose coordinates
    /// are also copied into the location field. Changes to Name, Location and the other in-memory
    /// values reach the stored record only through SaveRecord, TrySetAttribute or WriteAttributes.
    /// </summary>
    public class GCJobPoint : GCBaseJobShapeObject, IGCPoint, IGCInspectionPoint, INLPointLocation, IEquatable<IGCShapeObject>, IGCShapeObject, INLFormattableSmartString, IGCJobFeature {
        
        /// <summary>
        /// In-memory copy of the point's core record. Name, Description, DataGroup, Timestamp and
        /// the coordinates are read from here without opening a session, and SetPointData writes
        /// the whole copy back in one call.
        /// </summary>
        private JobDataMarshaller.ProjectHandle pointRecord;
        
        /// <summary>
        /// Cached curve flag. It is meaningful only while curveLoaded is true, and it is filled
        /// either by the first Curve read that manages to open the record or by writing the Curve
        /// attribute.
        /// </summary>
        private bool isCurve;
        
        /// <summary>
        /// Set by a Curve read that opened the record or by a Curve write, and never cleared in
        /// this class. The cached flag therefore stays until the Curve attribute is written again.
        /// </summary>
        private bool curveLoaded;
        
        /// <summary>
        /// Key passed to JobDocument.GetRecord by every read and write. The constructor fixes it,
        /// and only code in this assembly can replace it.
        /// </summary>
        private uint recordId;
        
        /// <summary>
        /// Coordinates kept alongside the record, with x as easting, y as northing and z as
        /// elevation. Location, Boundary and DistanceFrom all read this field rather than the
        /// record.
        /// </summary>
        private NLLocation location;
        
        /// <summary>
        /// Record type read from the stored record on the first RecordType lookup that succeeds.
        /// Until then the field holds its default value, and recordTypeLoaded tells whether it has
        /// been filled.
        /// </summary>
        private JOB_POINT_RECORD_TYPE recordType;
        
        /// <summary>
        /// Cleared by ResetPointRecTypeLoadFlag. It is set only when the marshaller actually
        /// returns a record type, and when ApplyAttribute sees it set, it keeps the cache in step.
        /// </summary>
        private bool recordTypeLoaded;
        
        /// <summary>
        /// Gives assembly code the record copy itself, including any unsaved edits made through
        /// Name or Location.
        /// </summary>
        internal JobDataMarshaller.ProjectHandle Record {
            get {
                return this.pointRecord;
            }
        }
        
        /// <summary>
        /// Group taken from the in-memory record. The inspection properties compare this value and
        /// the IsJob predicates compare the same field, so a group written through the DataGroup
        /// attribute changes all their answers at once.
        /// </summary>
        public jobDataGroup DataGroup {
            get {
                return this.pointRecord.DataGroup;
            }
        }
        
        /// <summary>
        /// Returns the record timestamp, the same value as the CreatedTime attribute. The GPSTime
        /// attribute is different: it opens the record and returns the separate GPS time data.
        /// </summary>
        public DateTime GpsTime {
            get {
                return this.pointRecord.Timestamp;
            }
        }
        
        /// <summary>
        /// Forces the next RecordType lookup to read the stored record again. Call it when the type
        /// may have changed by other means than ApplyAttribute, because ApplyAttribute refreshes
        /// the cache only when it is already loaded.
        /// </summary>
        public void ResetPointRecTypeLoadFlag() {
            this.recordTypeLoaded = false;
        }
        
        /// <summary>
        /// Name and ToString share this value, so the point shows by its record name wherever it is
        /// formatted as text.
        /// </summary>
        public override string ToString() {
            return this.pointRecord.Name;
        }
        
        public string Name {
            get {
                return this.ToString();
            }
            // Changes only the in-memory record. The stored name changes after SaveRecord, or at
            // once when Name is written as an attribute through TrySetAttribute.
            set {
                this.pointRecord.Name = value;
            }
        }
        
        /// <summary>
        /// Formats the same record name as ToString, as fixed text.
        /// </summary>
        public override NLSmartString ToSmartString() {
            return NLSmartString.FromFixedText(this.pointRecord.Name);
        }
        
        /// <summary>
        /// This point type reports itself as neither a control point nor a stakeout point; both
        /// answers are constant.
        /// </summary>
        public bool IsControlPoint() {
            return false;
        }
        
        public bool IsStakeoutPoint() {
            return false;
        }
        
        /// <summary>
        /// Hides the point by its data group and the map options, checked in order. Example: a
        /// gStakeout point is hidden only when ShowStakeoutPts and ShowStakeoutFlags are both off.
        /// With either one on it falls through, and since it is neither computed stakeout nor
        /// measured inspection, it is shown. Points in gStakeoutComputed or gInspectionMeasured are
        /// hidden under every option setting, and gUnknown points are shown under every setting.
        /// </summary>
        public override bool IsVisible() {
            if (!MapOptionArgs.ShowMeasuredFeature.BoolValue) {
                if (this.IsJobSurveyData()) {
                    return false;
                }
            }
            if (!MapOptionArgs.ShowMeasuredSurface.BoolValue) {
                if (this.IsJobSurfaceData()) {
                    return false;
                }
            }
            // Stakeout design points and catch points share one pair of switches. Turning on
            // either the point display or the flag display keeps both groups visible.
            if (!(MapOptionArgs.ShowStakeoutPts.BoolValue || MapOptionArgs.ShowStakeoutFlags.BoolValue)) {
                if (this.IsJobStakedDesignData()) {
                    return false;
                }
            }
            if (!(MapOptionArgs.ShowStakeoutPts.BoolValue || MapOptionArgs.ShowStakeoutFlags.BoolValue)) {
                if (this.IsJobCatchPointDesignData()) {
                    return false;
                }
            }
            // The last two groups are hidden whatever the map options say.
            if (this.IsJobStakedData()) {
                return false;
            }
            if (this.IsJobInspectionData()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A point has no extent, so its boundary is a zero-size box with both corners at the
        /// cached location.
        /// </summary>
        public override NLBoundary Boundary {
            get {
                return new NLBoundary(this.Location, this.Location);
            }
        }
        
        /// <summary>
        /// The setter updates the cached location and the easting, northing and elevation of the
        /// record copy together, so SaveRecord writes the new position. The stored record does not
        /// change until then.
        /// </summary>
        public NLLocation Location {
            get {
                return this.location;
            }
            set {
                this.location = value;
                this.pointRecord.Easting = this.location.x;
                this.pointRecord.Elevation = this.location.z;
                this.pointRecord.Northing = this.location.y;
            }
        }
        
        /// <summary>
        /// Measured from the cached location, so a move made through Location counts here before it
        /// is saved.
        /// </summary>
        public override double DistanceFrom(NLLocation loc) {
            return this.Location.Inverse(loc);
        }
        
        public uint RecordID {
            get {
                return this.recordId;
            }
            internal set {
                this.recordId = value;
            }
        }
        
        /// <summary>
        /// Returns true for the design, measured and auto-saved inspection groups. For any other
        /// group the final IsLinkedInspection call also returns false, because that call requires
        /// the measured group. Example: a gFeature point fails all three group tests,
        /// IsLinkedInspection finds it is not measured, and the result is false.
        /// </summary>
        public bool IsInspectionPoint {
            get {
                if (this.IsInspectionDesign) {
                }
                else {
                    if (this.IsInspectionMeasured) {
                    }
                    else {
                        if (this.IsInspectionAutoSaved) {
                            return true;
                        }
                        return this.IsLinkedInspection;
                    }
                }
                return true;
            }
        }
        
        /// <summary>
        /// Like the IsJob predicates at the end, these group checks compare the group of the record
        /// copy and open no session. IsInspectionMeasured gives the same answer as
        /// IsJobInspectionData.
        /// </summary>
        public bool IsInspectionMeasured {
            get {
                return (this.DataGroup == jobDataGroup.gInspectionMeasured);
            }
        }
        
        /// <summary>
        /// A measured inspection point counts as linked when no result group can be read. The
        /// indexer returns null both when the record cannot be opened and when it holds no result
        /// group. Each call opens a record session.
        /// </summary>
        public bool IsLinkedInspection {
            get {
                if (this.IsInspectionMeasured) {
                    return (this[PointAttributes.InspectionResultGroup] == null);
                }
                return false;
            }
        }
        
        public bool IsInspectionDesign {
            get {
                return (this.DataGroup == jobDataGroup.gInspectionDesign);
            }
        }
        
        public bool IsInspectionAutoSaved {
            get {
                return (this.DataGroup == jobDataGroup.gInspectionAutoSaved);
            }
        }
        
        /// <summary>
        /// Constant answers: this point type reports no reinspection, no overridden inspection and
        /// no criteria collection. The two GUID properties among them are always Guid.Empty.
        /// </summary>
        public bool IsReinspection {
            get {
                return false;
            }
        }
        
        public Guid OverriddenInspectionGuid {
            get {
                return Guid.Empty;
            }
        }
        
        /// <summary>
        /// Returns Guid.Empty for points outside the inspection groups without opening the record.
        /// For the others it reads the InspectionID attribute, which opens a session, and yields
        /// Guid.Empty when that read returns null.
        /// </summary>
        public Guid InspectionGuid {
            get {
                if (!(this.IsInspectionPoint)) {
                    return Guid.Empty;
                }
                Guid result = Guid.Empty;
                object idValue = this[PointAttributes.InspectionID];
                if (idValue != null) {
                    result = ((JOB_INSPECTION_ID)(idValue)).gInspectionID;
                }
                return result;
            }
        }
        
        /// <summary>
        /// Checks the group first, as InspectionGuid does, so points outside the inspection groups
        /// never open the record.
        /// </summary>
        public Guid DesignGuid {
            get {
                if (!(this.IsInspectionPoint)) {
                    return Guid.Empty;
                }
                JOB_VCL_OBJ_REF dRef = new JOB_VCL_OBJ_REF();
                // As for InspectionGuid, a record without a design reference gives Guid.Empty.
                object refValue = this[PointAttributes.VclDesignRef];
                if (refValue != null) {
                    dRef = ((JOB_VCL_OBJ_REF)(refValue));
                }
                return dRef.gObject;
            }
        }
        
        public Guid CriteriaCollectionGuid {
            get {
                return Guid.Empty;
            }
        }
        
        /// <summary>
        /// The location is built from the record's easting, northing and elevation, so the cache
        /// and the record copy agree from the start.
        /// </summary>
        internal GCJobPoint(GCJobDocument doc, uint recordId, JobDataMarshaller.ProjectHandle record) : 
                base(doc) {
            this.recordId = recordId;
            this.location = new NLLocation(record.Easting, record.Northing, record.Elevation);
            this.pointRecord = record;
        }
        
        /// <summary>
        /// Writes the in-memory record copy to the stored record. A null or empty name makes it
        /// return false without opening a session, and so does a record ID that GetRecord cannot
        /// open. Unlike the indexer reads, it calls AddRecord before UpdateRecord, the same closing
        /// order that TrySetAttribute and WriteAttributes use.
        /// </summary>
        internal bool SaveRecord() {
            if (string.IsNullOrEmpty(this.pointRecord.Name)) {
                return false;
            }
            JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
            if (!(JobDocument.GetRecord(this.RecordID, ref msg))) {
                return false;
            }
            // The record copy is passed by reference, so anything the marshaller writes into it
            // ends up in this point's field.
            JobDataMarshaller.SetPointData(msg, ref this.pointRecord);
            JobDocument.AddRecord(msg);
            JobDocument.UpdateRecord(msg);
            return true;
        }
        
        /// <summary>
        /// Reads one attribute. Name, Description, DataGroup and CreatedTime come from the record
        /// copy. RecordType and Curve are cached after their first load, and every other recognised
        /// attribute opens a fresh session on each call. The result is null when the attribute has
        /// no branch here, when GetRecord fails, or when the marshaller getter reports no data, so
        /// callers must test for null before casting. ThicknessInfo, WorkOrderInfo and
        /// TsReptitionShotList can be written by ApplyAttribute but read back as null.
        /// </summary>
        public override object this[ShapeAttribute attribute] {
            get {
                System.Text.StringBuilder sb;
                int fieldIndex;
                uint len;
                // Stays null in every branch whose record open or getter fails, and for attributes
                // with no branch.
                object result = null;
                if ((attribute == PointAttributes.Name)) {
                    return this.pointRecord.Name;
                }
                if ((attribute == PointAttributes.Description)) {
                    return this.pointRecord.Description;
                }
                if ((attribute == PointAttributes.DataGroup)) {
                    return this.pointRecord.DataGroup;
                }
                if ((attribute == PointAttributes.CreatedTime)) {
                    return this.pointRecord.Timestamp;
                }
                if ((attribute == PointAttributes.RecordType)) {
                    // When the cache is empty, the record is opened and read into a candidate
                    // preset to a standard type. The cache is filled only if GetPointRecType
                    // succeeds. If the open or the read fails, the field is returned as it stood,
                    // and the next lookup tries the record again.
                    if ((this.recordTypeLoaded == false)) {
                        JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                        if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                            JOB_POINT_RECORD_TYPE recType = new JOB_POINT_RECORD_TYPE(jobPointRecType.gRoadsoftPointRec, jobPointSubType.gSubTypeStandard, jobPrecisionType.gPrecisionStandard);
                            if (JobDataMarshaller.GetPointRecType(msg, ref recType)) {
                                this.recordType = recType;
                                this.recordTypeLoaded = true;
                            }
                            // The session is closed whether or not the type could be read, but
                            // only after GetRecord has opened it. Every branch below uses the same
                            // order.
                            JobDocument.UpdateRecord(msg);
                        }
                    }
                    return this.recordType;
                }
                // Each remaining branch follows one pattern: open the record, fill a new item
                // through the matching marshaller getter, keep the item only if the getter returns
                // true, then close with UpdateRecord. Callers cast the returned object back to the
                // JOB_ type that the branch uses.
                if ((attribute == PointAttributes.ReceiverInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_RECEIVER_INFO item = new JOB_RECEIVER_INFO();
                        if (JobDataMarshaller.GetGpsReceiverInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.GpsRawData)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_GPS_RAW_DATA gps = new JOB_GPS_RAW_DATA();
                        if (JobDataMarshaller.JobGetPointGPSRawData(msg, ref gps)) {
                            result = gps;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.GpsRawDopData)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_GPS_RAW_DOP_DATA dop = new JOB_GPS_RAW_DOP_DATA();
                        if (JobDataMarshaller.JobGetPointGPSRawDopData(msg, ref dop)) {
                            result = dop;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.GPSTime)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_GPS_TIME_DATA item = new JOB_GPS_TIME_DATA();
                        if (JobDataMarshaller.JobGetPointGPSTimeData(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.TiltData)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_TILT_DATA item = new JOB_TILT_DATA();
                        if (JobDataMarshaller.JobGetPointTiltData(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.InsData)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_INS_DATA item = new JOB_INS_DATA();
                        if (JobDataMarshaller.JobGetPointInsData(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.TsRawData)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_TS_RAW_DATA item = new JOB_TS_RAW_DATA();
                        if (JobDataMarshaller.JobGetPointTSRawData(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.ControllerInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_CONTROLLER_INFO item = new JOB_CONTROLLER_INFO();
                        if (JobDataMarshaller.GetPointControllerInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.TSInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_TOTAL_STATION_INFO item = new JOB_TOTAL_STATION_INFO();
                        if (JobDataMarshaller.GetTotalStationInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.DesignPoint)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_DESIGN_POINT item = new JOB_DESIGN_POINT();
                        if (JobDataMarshaller.GetDesignPoint(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.Curve)) {
                    // The curve flag is loaded once per point. After a successful open the flag is
                    // fixed until the Curve attribute is written, so later reads do not touch the
                    // record. A failed open returns null and leaves the cache unloaded, so the
                    // next read tries again.
                    if ((this.curveLoaded == false)) {
                        JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                        if (!(JobDocument.GetRecord(this.RecordID, ref msg))) {
                            return result;
                        }
                        // Starts at 0, so the point caches as not a curve when the property gives
                        // nothing. Any nonzero value counts as a curve.
                        int curve = 0;
                        JobDataMarshaller.JobGetPointCurveProperty(msg, ref curve);
                        JobDocument.UpdateRecord(msg);
                        this.isCurve = (curve != 0);
                        this.curveLoaded = true;
                    }
                    result = this.isCurve;
                    return result;
                }
                if ((attribute == PointAttributes.ReferenceLineInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_REFERENCE_LINE_INFO item = new JOB_REFERENCE_LINE_INFO();
                        if (JobDataMarshaller.GetReferenceLineInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.MeasuredStationOffset)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_STATIONOFFSET item = new JOB_STATIONOFFSET();
                        if (JobDataMarshaller.JobGetMeasuredStationOffset(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.DesignStationOffset)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_STATIONOFFSET item = new JOB_STATIONOFFSET();
                        if (JobDataMarshaller.JobGetDesignStationOffset(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.OffsetInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_OFFSET_INFO item = new JOB_OFFSET_INFO();
                        if (JobDataMarshaller.JobGetOffsetInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.DesignSurfaceInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_DESIGN_SURFACE_INFO item = new JOB_DESIGN_SURFACE_INFO();
                        if (JobDataMarshaller.GetDesignSurfaceInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.TopOfStakeElv)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_TOPOFSTAKE_ELV item = new JOB_TOPOFSTAKE_ELV();
                        if (JobDataMarshaller.JobGetTopOfStakeElevation(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.HingePoint)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_STAKEOUT_HINGEPT item = new JOB_STAKEOUT_HINGEPT();
                        if (JobDataMarshaller.JobGetStakeoutHingePt(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.StakeRefPoint)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_STAKEOUT_REFPT item = new JOB_STAKEOUT_REFPT();
                        if (JobDataMarshaller.GetStakeoutRefPt(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.CutFill)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_CUTFILL item = new JOB_CUTFILL();
                        if (JobDataMarshaller.JobGetPointCutFill(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.CutFillTolerances)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_CUTFILL_TOLERANCE item = new JOB_CUTFILL_TOLERANCE();
                        if (JobDataMarshaller.JobGetPointCutFillTolerance(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.RoadFeature)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_ROADWAY_FEATURE item = new JOB_ROADWAY_FEATURE();
                        if (JobDataMarshaller.GetRoadwayFeature(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.OperatorInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_OPERATOR_INFO item = new JOB_OPERATOR_INFO();
                        if (JobDataMarshaller.GetOperatorInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.VclDesignRef)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_VCL_OBJ_REF item = new JOB_VCL_OBJ_REF();
                        if (JobDataMarshaller.GetDesignVclReference(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.VclDesignProps)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_VCL_OBJ_PROPS item = new JOB_VCL_OBJ_PROPS();
                        if (JobDataMarshaller.GetDesignVclProperties(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                // Reads the result count, allocates that many entries and fills them by index,
                // stopping at the first index the marshaller rejects. The array is still returned
                // at its full length. Example: a count of 3 with index 1 failing gives three
                // entries, of which only index 0 was read in full. A failed count read gives null.
                if ((attribute == PointAttributes.InspectionCritieraResults)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        int count;
                        // The count comes back through an out parameter and sets the array size
                        // directly.
                        if (JobDataMarshaller.JobGetPointInspectionResultCount(msg, out count)) {
                            JOB_INSPECTION_RESULT[] results = new JOB_INSPECTION_RESULT[count];
                            for (int i = 0; (i < count); i = (i + 1)) {
                                if (!(JobDataMarshaller.GetPointInspectionResult(msg, i, ref results[i]))) {
                                    break;
                                }
                            }
                            result = results;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                // Issue photos use the same count-then-index loop as the criteria results, with
                // the same early stop at the first rejected index.
                if ((attribute == PointAttributes.InspectionResultIssuePhotos)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        int count;
                        if (JobDataMarshaller.JobGetPointInspectionResultIssuePhotoCount(msg, out count)) {
                            JOB_INSPECTION_RESULT_ISSUE_PHOTO[] issuePhotos = new JOB_INSPECTION_RESULT_ISSUE_PHOTO[count];
                            for (int i = 0; (i < count); i = (i + 1)) {
                                if (!(JobDataMarshaller.GetPointInspectionResultIssuePhoto(msg, i, ref issuePhotos[i]))) {
                                    break;
                                }
                            }
                            result = issuePhotos;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.InspectionResultGroup)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_INSPECTION_RESULT_GROUP group = new JOB_INSPECTION_RESULT_GROUP();
                        if (JobDataMarshaller.GetPointInspectionResultGroup(msg, ref group)) {
                            result = group;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.InspectionResultIssue)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_INSPECTION_RESULT_ISSUE issue = new JOB_INSPECTION_RESULT_ISSUE();
                        if (JobDataMarshaller.GetPointInspectionResultIssue(msg, ref issue)) {
                            result = issue;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.LinkedResultID)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_LINKED_RESULT_ID item = new JOB_LINKED_RESULT_ID();
                        if (JobDataMarshaller.GetPointLinkedResultIDProperty(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.InspectionID)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_INSPECTION_ID item = new JOB_INSPECTION_ID();
                        if (JobDataMarshaller.JobGetInspectionID(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.InspectionInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_INSPECTION_INFO item = new JOB_INSPECTION_INFO();
                        if (JobDataMarshaller.JobGetInspectionInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.TsDRTargetOffset)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_DRTARGET_OFFSET item = new JOB_DRTARGET_OFFSET();
                        if (JobDataMarshaller.JobGetTsDRTargetOffset(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.BenchMyRoverOffset)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_BENCHMYROVER_OFFSET item = new JOB_BENCHMYROVER_OFFSET();
                        if (JobDataMarshaller.JobGetBenchMyRoverOffset(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.TSTargetInfo)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_POINT_TARGET_INFO item = new JOB_POINT_TARGET_INFO();
                        if (JobDataMarshaller.JobGetTsTargetInfo(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.UtilityLocatorData)) {
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        JOB_UTILITY_LOCATOR_DATA item = new JOB_UTILITY_LOCATOR_DATA();
                        if (JobDataMarshaller.GetUtilityLocatorData(msg, ref item)) {
                            result = item;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                if ((attribute == PointAttributes.CustomFields)) {
                    // Each custom field is read in two calls. The first, with a null buffer and
                    // zero size, returns the length needed, and the second fills the shared
                    // StringBuilder up to that length. A reported length of 0 or 1 skips the
                    // second call and stores string.Empty. Example: for fields reporting lengths 6
                    // and 1, the first is read into the builder and the second becomes empty.
                    JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
                    if (JobDocument.GetRecord(this.RecordID, ref msg)) {
                        int count;
                        if (JobDataMarshaller.JobGetCustomFieldCount(msg, out count)) {
                            string[] fieldValues = new string[count];
                            sb = new System.Text.StringBuilder();
                            for (fieldIndex = 0; (fieldIndex < count); fieldIndex = (fieldIndex + 1)) {
                                len = JobDataMarshaller.JobGetCustomFieldEx(msg, fieldIndex, null, 0u);
                                if ((len > 1)) {
                                    // Capacity is raised to the reported length before the fill
                                    // call. The builder is reused for every field in the loop.
                                    sb.EnsureCapacity(((int)(len)));
                                    JobDataMarshaller.JobGetCustomFieldEx(msg, fieldIndex, sb, len);
                                    fieldValues[fieldIndex] = sb.ToString();
                                }
                                else {
                                    fieldValues[fieldIndex] = string.Empty;
                                }
                            }
                            result = fieldValues;
                        }
                        JobDocument.UpdateRecord(msg);
                    }
                    return result;
                }
                // Attributes not matched above end here as null, including those that only
                // ApplyAttribute handles.
                return result;
            }
        }
        
        /// <summary>
        /// Applies one attribute value to a session the caller has opened and will close. It
        /// returns true for a recognised attribute and false otherwise, in which case the session
        /// is left untouched. The value is cast straight to the type the attribute expects, so a
        /// value of another type throws InvalidCastException. The first four attributes change the
        /// record copy and then rewrite it with SetPointData; the rest go to their own marshaller
        /// setter.
        /// </summary>
        private bool ApplyAttribute(JobDataMarshaller.FeatureSession msg, ShapeAttribute attribute, object val) {
            if ((attribute == PointAttributes.Name)) {
                this.pointRecord.Name = ((string)(val));
                JobDataMarshaller.SetPointData(msg, ref this.pointRecord);
                return true;
            }
            if ((attribute == PointAttributes.Description)) {
                this.pointRecord.Description = ((string)(val));
                JobDataMarshaller.SetPointData(msg, ref this.pointRecord);
                return true;
            }
            if ((attribute == PointAttributes.DataGroup)) {
                this.pointRecord.DataGroup = ((jobDataGroup)(val));
                JobDataMarshaller.SetPointData(msg, ref this.pointRecord);
                return true;
            }
            // A null value here throws on unboxing to DateTime.
            if ((attribute == PointAttributes.CreatedTime)) {
                this.pointRecord.Timestamp = ((DateTime)(val));
                JobDataMarshaller.SetPointData(msg, ref this.pointRecord);
                return true;
            }
            // The cached type is refreshed only when it is already loaded. Otherwise the next
            // RecordType read fetches it from the stored record, which this session writes.
            if ((attribute == PointAttributes.RecordType)) {
                JOB_POINT_RECORD_TYPE recType = ((JOB_POINT_RECORD_TYPE)(val));
                JobDataMarshaller.SetPointRecType(msg, ref recType);
                if (this.recordTypeLoaded) {
                    this.recordType = recType;
                }
                return true;
            }
            if ((attribute == PointAttributes.GpsRawData)) {
                JOB_GPS_RAW_DATA gps = ((JOB_GPS_RAW_DATA)(val));
                JobDataMarshaller.JobSetPointGPSRawData(msg, ref gps);
                return true;
            }
            if ((attribute == PointAttributes.GpsRawDopData)) {
                JOB_GPS_RAW_DOP_DATA dop = ((JOB_GPS_RAW_DOP_DATA)(val));
                JobDataMarshaller.JobSetPointGPSRawDopData(msg, ref dop);
                return true;
            }
            if ((attribute == PointAttributes.ReceiverInfo)) {
                JOB_RECEIVER_INFO info = ((JOB_RECEIVER_INFO)(val));
                JobDataMarshaller.SetGpsReceiverInfo(msg, ref info);
                return true;
            }
            if ((attribute == PointAttributes.TSInfo)) {
                JOB_TOTAL_STATION_INFO info = ((JOB_TOTAL_STATION_INFO)(val));
                JobDataMarshaller.SetTotalStationInfo(msg, ref info);
                return true;
            }
            if ((attribute == PointAttributes.OperatorInfo)) {
                JOB_OPERATOR_INFO info = ((JOB_OPERATOR_INFO)(val));
                JobDataMarshaller.JobSetOperatorInfo(msg, ref info);
                return true;
            }
            if ((attribute == PointAttributes.CutFill)) {
                JOB_CUTFILL cutFill = ((JOB_CUTFILL)(val));
                JobDataMarshaller.JobSetPointCutFill(msg, ref cutFill);
                return true;
            }
            if ((attribute == PointAttributes.CutFillTolerances)) {
                JOB_CUTFILL_TOLERANCE cutFillTolerance = ((JOB_CUTFILL_TOLERANCE)(val));
                JobDataMarshaller.JobSetPointCutFillTolerance(msg, ref cutFillTolerance);
                return true;
            }
            if ((attribute == PointAttributes.DesignPoint)) {
                JOB_DESIGN_POINT point = ((JOB_DESIGN_POINT)(val));
                JobDataMarshaller.SetDesignPoint(msg, ref point);
                return true;
            }
            if ((attribute == PointAttributes.DesignSurfaceInfo)) {
                JOB_DESIGN_SURFACE_INFO info = ((JOB_DESIGN_SURFACE_INFO)(val));
                JobDataMarshaller.SetDesignSurfaceInfo(msg, ref info);
                return true;
            }
            // Thickness is handed over as a plain double rather than by reference, and a null
            // value throws on unboxing.
            if ((attribute == PointAttributes.ThicknessInfo)) {
                double thickness = ((double)(val));
                JobDataMarshaller.JobSetPointThicknessProperty(msg, thickness);
                return true;
            }
            if ((attribute == PointAttributes.OffsetInfo)) {
                JOB_OFFSET_INFO info = ((JOB_OFFSET_INFO)(val));
                JobDataMarshaller.JobSetOffsetInfo(msg, ref info);
                return true;
            }
            if ((attribute == PointAttributes.WorkOrderInfo)) {
                JOB_WORKORDER_INFO info = ((JOB_WORKORDER_INFO)(val));
                JobDataMarshaller.JobSetWorkOrderInfo(msg, ref info);
                return true;
            }
            if ((attribute == PointAttributes.TsRawData)) {
                JOB_TS_RAW_DATA data = ((JOB_TS_RAW_DATA)(val));
                JobDataMarshaller.JobSetPointTSRawData(msg, ref data);
                return true;
            }
            if ((attribute == PointAttributes.ControllerInfo)) {
                JOB_CONTROLLER_INFO info = ((JOB_CONTROLLER_INFO)(val));
                JobDataMarshaller.SetPointControllerInfo(msg, ref info);
                return true;
            }
            if ((attribute == PointAttributes.TopOfStakeElv)) {
                JOB_TOPOFSTAKE_ELV elv = ((JOB_TOPOFSTAKE_ELV)(val));
                JobDataMarshaller.JobSetTopOfStakeElevation(msg, ref elv);
                return true;
            }
            if ((attribute == PointAttributes.DesignStationOffset)) {
                JOB_STATIONOFFSET staOff = ((JOB_STATIONOFFSET)(val));
                JobDataMarshaller.JobSetDesignStationOffset(msg, ref staOff);
                return true;
            }
            if ((attribute == PointAttributes.MeasuredStationOffset)) {
                JOB_STATIONOFFSET staOff = ((JOB_STATIONOFFSET)(val));
                JobDataMarshaller.JobSetMeasuredStationOffset(msg, ref staOff);
                return true;
            }
            if ((attribute == PointAttributes.ReferenceLineInfo)) {
                JOB_REFERENCE_LINE_INFO info = ((JOB_REFERENCE_LINE_INFO)(val));
                JobDataMarshaller.SetReferenceLineInfo(msg, ref info);
                return true;
            }
            // Writes the count first and then each shot by index. A null list throws at Count, and
            // an empty list writes a count of 0 and no shots.
            if ((attribute == PointAttributes.TsReptitionShotList)) {
                List<JOB_REPETITION_SHOT> shotList = ((List<JOB_REPETITION_SHOT>)(val));
                JobDataMarshaller.JobSetRepetitionShotCount(msg, shotList.Count);
                for (int i = 0; (i < shotList.Count); i = (i + 1)) {
                    JOB_REPETITION_SHOT shot = shotList[i];
                    JobDataMarshaller.JobSetRepetitionShot(msg, i, ref shot);
                }
                return true;
            }
            // Writes 1 for true and 0 for false and marks the cache loaded, so later Curve reads
            // return this value without opening the record.
            if ((attribute == PointAttributes.Curve)) {
                this.isCurve = ((bool)(val));
                int curve = ((this.isCurve == false) 
                            ? 0 : 1);
                JobDataMarshaller.JobSetPointCurveProperty(msg, curve);
                this.curveLoaded = true;
                return true;
            }
            if ((attribute == PointAttributes.HingePoint)) {
                JOB_STAKEOUT_HINGEPT item = ((JOB_STAKEOUT_HINGEPT)(val));
                JobDataMarshaller.JobSetStakeoutHingePt(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.StakeRefPoint)) {
                JOB_STAKEOUT_REFPT item = ((JOB_STAKEOUT_REFPT)(val));
                JobDataMarshaller.SetStakeoutRefPt(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.RoadFeature)) {
                JOB_ROADWAY_FEATURE item = ((JOB_ROADWAY_FEATURE)(val));
                JobDataMarshaller.SetRoadwayFeature(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.VclDesignRef)) {
                JOB_VCL_OBJ_REF item = ((JOB_VCL_OBJ_REF)(val));
                JobDataMarshaller.SetDesignVclReference(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.VclDesignProps)) {
                JOB_VCL_OBJ_PROPS item = ((JOB_VCL_OBJ_PROPS)(val));
                JobDataMarshaller.SetDesignVclProperties(msg, ref item);
                return true;
            }
            // Uses the same count-then-entries order as the shot list, and a null array throws at
            // Length.
            if ((attribute == PointAttributes.InspectionCritieraResults)) {
                JOB_INSPECTION_RESULT[] results = ((JOB_INSPECTION_RESULT[])(val));
                int i = default(int);
                JobDataMarshaller.JobSetPointInspectionResultCount(msg, results.Length);
                for (i = 0; (i < results.Length); i = (i + 1)) {
                    JOB_INSPECTION_RESULT inspectionResult = default(JOB_INSPECTION_RESULT);
                    inspectionResult = results[i];
                    JobDataMarshaller.SetPointInspectionResult(msg, i, ref inspectionResult);
                }
                return true;
            }
            if ((attribute == PointAttributes.InspectionResultGroup)) {
                JOB_INSPECTION_RESULT_GROUP item = ((JOB_INSPECTION_RESULT_GROUP)(val));
                JobDataMarshaller.SetPointInspectionResultGroup(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.InspectionResultIssue)) {
                JOB_INSPECTION_RESULT_ISSUE item = ((JOB_INSPECTION_RESULT_ISSUE)(val));
                JobDataMarshaller.SetPointInspectionResultIssue(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.LinkedResultID)) {
                JOB_LINKED_RESULT_ID item = ((JOB_LINKED_RESULT_ID)(val));
                JobDataMarshaller.JobSetLinkedResultID(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.InspectionID)) {
                JOB_INSPECTION_ID item = ((JOB_INSPECTION_ID)(val));
                JobDataMarshaller.JobSetInspectionID(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.InspectionInfo)) {
                JOB_INSPECTION_INFO item = ((JOB_INSPECTION_INFO)(val));
                JobDataMarshaller.JobSetInspectionInfo(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.TsDRTargetOffset)) {
                JOB_DRTARGET_OFFSET item = ((JOB_DRTARGET_OFFSET)(val));
                JobDataMarshaller.JobSetTsDRTargetOffset(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.BenchMyRoverOffset)) {
                JOB_BENCHMYROVER_OFFSET item = ((JOB_BENCHMYROVER_OFFSET)(val));
                JobDataMarshaller.JobSetBenchMyRoverOffset(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.TSTargetInfo)) {
                JOB_POINT_TARGET_INFO item = ((JOB_POINT_TARGET_INFO)(val));
                JobDataMarshaller.JobSetTsTargetInfo(msg, ref item);
                return true;
            }
            // A null array is accepted and clears the fields by writing a count of 0. Otherwise
            // the count is written and then each value by index, with entries passed exactly as
            // given.
            if ((attribute == PointAttributes.CustomFields)) {
                string[] fieldValues = ((string[])(val));
                int i = default(int);
                if ((fieldValues == null)) {
                    JobDataMarshaller.JobSetCustomFieldCount(msg, 0);
                    return true;
                }
                JobDataMarshaller.JobSetCustomFieldCount(msg, fieldValues.Length);
                for (i = 0; (i < fieldValues.Length); i = (i + 1)) {
                    JobDataMarshaller.JobSetCustomField(msg, i, fieldValues[i]);
                }
                return true;
            }
            if ((attribute == PointAttributes.GPSTime)) {
                JOB_GPS_TIME_DATA item = ((JOB_GPS_TIME_DATA)(val));
                JobDataMarshaller.JobSetPointGPSTimeData(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.TiltData)) {
                JOB_TILT_DATA item = ((JOB_TILT_DATA)(val));
                JobDataMarshaller.JobSetPointTiltData(msg, ref item);
                return true;
            }
            if ((attribute == PointAttributes.UtilityLocatorData)) {
                JOB_UTILITY_LOCATOR_DATA item = ((JOB_UTILITY_LOCATOR_DATA)(val));
                JobDataMarshaller.SetUtilityLocatorData(msg, ref item);
                return true;
            }
            // Unrecognised attribute: nothing is written, and the caller sees false.
            return false;
        }
        
        /// <summary>
        /// Writes one attribute in its own session. If GetRecord fails it returns false before
        /// ApplyAttribute runs. Otherwise AddRecord and UpdateRecord are called even for an
        /// unrecognised attribute, so the result only tells whether a value was applied.
        /// </summary>
        internal bool TrySetAttribute(ShapeAttribute attribute, object val) {
            JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
            if ((JobDocument.GetRecord(this.RecordID, ref msg) == false)) {
                return false;
            }
            bool result = this.ApplyAttribute(msg, attribute, val);
            JobDocument.AddRecord(msg);
            JobDocument.UpdateRecord(msg);
            return result;
        }
        
        /// <summary>
        /// Applies a whole map of attributes in one session, so the record is opened and closed
        /// once however many entries there are. An unrecognised attribute makes the result false
        /// but does not stop the loop: the other entries are still applied and the session is still
        /// closed with AddRecord and UpdateRecord. An empty map opens and closes the record and
        /// returns true.
        /// </summary>
        internal bool WriteAttributes(IShapeAttributeMap attributeList) {
            JobDataMarshaller.FeatureSession msg = new JobDataMarshaller.FeatureSession();
            if ((JobDocument.GetRecord(this.RecordID, ref msg) == false)) {
                return false;
            }
            bool success = true;
            // Entries are visited in the map's enumeration order, and each value is fetched from
            // the map by its attribute key.
            System.Collections.Generic.IEnumerator<ShapeAttribute> enumerator = attributeList.GetAttributes();
            while (enumerator.MoveNext()) {
                ShapeAttribute attribute = enumerator.Current;
                object val = attributeList[attribute];
                bool okay = this.ApplyAttribute(msg, attribute, val);
                if ((okay == false)) {
                    success = false;
                }
            }
            JobDocument.AddRecord(msg);
            JobDocument.UpdateRecord(msg);
            return success;
        }
        
        /// <summary>
        /// Each of these group tests compares the data group of the record copy with fixed groups
        /// and opens no session. IsVisible uses six of them.
        /// </summary>
        public bool IsJobUnknownGroupData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gUnknown);
        }
        
        public bool IsJobSurfaceData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gSurface);
        }
        
        /// <summary>
        /// Survey data here means the gFeature group, which the ShowMeasuredFeature option controls
        /// in IsVisible.
        /// </summary>
        public bool IsJobSurveyData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gFeature);
        }
        
        public bool IsJobBreaklinesData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gBreakline);
        }
        
        public bool IsJobBoundaryOuterData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gBoundaryOuter);
        }
        
        public bool IsJobBoundaryInnerData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gBoundaryInner);
        }
        
        /// <summary>
        /// Computed stakeout points; IsVisible hides this group under every option setting.
        /// </summary>
        public bool IsJobStakedData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gStakeoutComputed);
        }
        
        public bool IsJobStakedDesignData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gStakeout);
        }

        public bool IsJobCatchPointDesignData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gCatchpoints);
        }
        
        public bool IsJobInspectionData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gInspectionMeasured);
        }
        
        /// <summary>
        /// Covers two groups, so an auto-saved inspection point counts as design data here and also
        /// matches IsJobInspectionAutoSavedData.
        /// </summary>
        public bool IsJobInspectionDesignData() {
            return ((this.pointRecord.DataGroup == jobDataGroup.gInspectionDesign) 
                        || (this.pointRecord.DataGroup == jobDataGroup.gInspectionAutoSaved));
        }
        
        public bool IsJobInspectionAutoSavedData() {
            return (this.pointRecord.DataGroup == jobDataGroup.gInspectionAutoSaved);
        }
    }
}
