// Stands in for the native job library (job.dll), which cannot be had here: point records and
// their sub-records.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brimeto.TELMELIX.Framework.Data;

internal static partial class JobDataMarshaller
{
    internal sealed class StubPoint
    {
        public ProjectHandle Record;
        public Dictionary<string, JToken> Parts = new Dictionary<string, JToken>();
        public List<StubDataSetObject> DataSetObjects = new List<StubDataSetObject>();

        public StubPoint Clone()
        {
            return JsonConvert.DeserializeObject<StubPoint>(JsonConvert.SerializeObject(this, JsonSettings), JsonSettings);
        }
    }

    // The working copy of a point that JobLoadPointRecord hands out; JobSavePointRecord commits it.
    internal sealed class StubPointCopy : StubCopy
    {
        public StubPoint Point;
    }

    static StubPointCopy PointOf(FeatureSession session)
    {
        return HandleTarget<StubPointCopy>(session.Value);
    }

    public static uint JobAddPoint(DataSession session, ref PartWrapper point)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return 0;
        }
        job.Points[job.NextPointId] = new StubPoint { Record = Unwrap<ProjectHandle>(point.CopyTo) };
        return job.NextPointId++;
    }

    public static bool JobDeletePoint(DataSession session, uint id)
    {
        StubJob job = JobOf(session);
        return job != null && job.Points.Remove(id);
    }

    public static bool JobLoadPointRecord(DataSession session, uint id, ref FeatureSession point)
    {
        StubJob job = JobOf(session);
        StubPoint stored;
        if (job == null || !job.Points.TryGetValue(id, out stored))
        {
            return false;
        }
        point.Value = NewHandle(new StubPointCopy { Job = job, Id = id, Point = stored.Clone() });
        return true;
    }

    public static bool JobSavePointRecord(DataSession session, FeatureSession point)
    {
        StubPointCopy copy = PointOf(point);
        if (copy == null || copy.Job != JobOf(session) || !copy.Job.Points.ContainsKey(copy.Id))
        {
            return false;
        }
        copy.Job.Points[copy.Id] = copy.Point.Clone();
        return true;
    }

    public static bool JobUnloadPointRecord(DataSession session, ref FeatureSession point)
    {
        return Unload<StubPointCopy>(session, ref point.Value);
    }

    // Sub-records are kept by name as JSON; a Get finds nothing where the point holds no such data.
    private static bool SetPart<T>(FeatureSession point, string name, T record)
    {
        StubPointCopy copy = PointOf(point);
        if (copy == null)
        {
            return false;
        }
        copy.Point.Parts[name] = record == null ? JValue.CreateNull() : JToken.FromObject(record);
        return true;
    }

    private static bool GetPart<T>(FeatureSession point, string name, out T record)
    {
        StubPointCopy copy = PointOf(point);
        JToken stored = null;
        bool found = copy != null && copy.Point.Parts.TryGetValue(name, out stored) && stored.Type != JTokenType.Null;
        record = found ? stored.ToObject<T>() : default(T);
        return found;
    }

    private static bool SetFrom<T>(FeatureSession point, string name, Copier<T> copyTo)
    {
        return SetPart(point, name, Unwrap(copyTo));
    }

    // Lists (results, photos, shots, custom fields): the count is set first, then each entry.
    private static bool SetCount(FeatureSession point, string name, int count)
    {
        JArray list;
        if (!GetPart(point, name, out list))
        {
            list = new JArray();
        }
        while (list.Count > count)
        {
            list.RemoveAt(list.Count - 1);
        }
        while (list.Count < count)
        {
            list.Add(JValue.CreateNull());
        }
        return count >= 0 && SetPart(point, name, list);
    }

    private static bool GetCount(FeatureSession point, string name, out int count)
    {
        JArray list;
        bool found = GetPart(point, name, out list);
        count = found ? list.Count : 0;
        return found;
    }

    private static bool SetAt<T>(FeatureSession point, string name, int index, T record)
    {
        JArray list;
        if (!GetPart(point, name, out list) || index < 0 || index >= list.Count)
        {
            return false;
        }
        list[index] = record == null ? JValue.CreateNull() : JToken.FromObject(record);
        return SetPart(point, name, list);
    }

    private static bool GetAt<T>(FeatureSession point, string name, int index, out T record)
    {
        JArray list;
        bool found = GetPart(point, name, out list) && index >= 0 && index < list.Count && list[index].Type != JTokenType.Null;
        record = found ? list[index].ToObject<T>() : default(T);
        return found;
    }

    public static bool JobGetPointData(FeatureSession point, ref PartWrapper data)
    {
        StubPointCopy copy = PointOf(point);
        return copy != null && Lend(point.Value, data = new PartWrapper(copy.Point.Record));
    }

    public static bool JobSetPointData(FeatureSession point, ref PartWrapper data)
    {
        StubPointCopy copy = PointOf(point);
        if (copy == null)
        {
            return false;
        }
        data.CopyTo(ref copy.Point.Record);
        return true;
    }

    public static bool JobGetPointRecType(FeatureSession point, ref PointRecType data) { return GetPart(point, "RecordType", out JOB_POINT_RECORD_TYPE r) && Lend(point.Value, data = new PointRecType(r)); }
    public static bool JobSetPointRecType(FeatureSession point, ref PointRecType data) { return SetFrom<JOB_POINT_RECORD_TYPE>(point, "RecordType", data.CopyTo); }
    public static bool JobGetGpsReceiverInfo(FeatureSession point, ref GpsReceiverInfo data) { return GetPart(point, "Receiver", out JOB_RECEIVER_INFO r) && Lend(point.Value, data = new GpsReceiverInfo(r)); }
    public static bool JobSetGpsReceiverInfo(FeatureSession point, ref GpsReceiverInfo data) { return SetFrom<JOB_RECEIVER_INFO>(point, "Receiver", data.CopyTo); }
    public static bool JobGetPointControllerInfo(FeatureSession point, ref ControllerWrapper data) { return GetPart(point, "Controller", out JOB_CONTROLLER_INFO r) && Lend(point.Value, data = new ControllerWrapper(r)); }
    public static bool JobSetPointControllerInfo(FeatureSession point, ref ControllerWrapper data) { return SetFrom<JOB_CONTROLLER_INFO>(point, "Controller", data.CopyTo); }
    public static bool JobGetTotalStationInfo(FeatureSession point, ref StationInfoBuffer data) { return GetPart(point, "TotalStation", out JOB_TOTAL_STATION_INFO r) && Lend(point.Value, data = new StationInfoBuffer(r)); }
    public static bool JobSetTotalStationInfo(FeatureSession point, ref StationInfoBuffer data) { return SetFrom<JOB_TOTAL_STATION_INFO>(point, "TotalStation", data.CopyTo); }
    public static bool JobGetDesignPoint(FeatureSession point, ref DesignPoint2 data) { return GetPart(point, "DesignPoint", out JOB_DESIGN_POINT r) && Lend(point.Value, data = new DesignPoint2(r)); }
    public static bool JobSetDesignPoint(FeatureSession point, ref DesignPoint2 data) { return SetFrom<JOB_DESIGN_POINT>(point, "DesignPoint", data.CopyTo); }
    public static bool JobGetDesignSurfaceInfo(FeatureSession point, ref DesignSurfaceInfo2 data) { return GetPart(point, "DesignSurface", out JOB_DESIGN_SURFACE_INFO r) && Lend(point.Value, data = new DesignSurfaceInfo2(r)); }
    public static bool JobSetDesignSurfaceInfo(FeatureSession point, ref DesignSurfaceInfo2 data) { return SetFrom<JOB_DESIGN_SURFACE_INFO>(point, "DesignSurface", data.CopyTo); }
    public static bool JobGetReferenceLineInfo(FeatureSession point, ref ReferenceLineInfo2 data) { return GetPart(point, "ReferenceLine", out JOB_REFERENCE_LINE_INFO r) && Lend(point.Value, data = new ReferenceLineInfo2(r)); }
    public static bool JobSetReferenceLineInfo(FeatureSession point, ref ReferenceLineInfo2 data) { return SetFrom<JOB_REFERENCE_LINE_INFO>(point, "ReferenceLine", data.CopyTo); }
    public static bool JobGetUtilityLocatorData(FeatureSession point, ref LocatorDataBuffer data) { return GetPart(point, "LocatorData", out JOB_UTILITY_LOCATOR_DATA r) && Lend(point.Value, data = new LocatorDataBuffer(r)); }
    public static bool JobSetUtilityLocatorData(FeatureSession point, ref LocatorDataBuffer data) { return SetFrom<JOB_UTILITY_LOCATOR_DATA>(point, "LocatorData", data.CopyTo); }
    public static bool JobGetStakeoutRefPt(FeatureSession point, ref StakeoutRefPoint data) { return GetPart(point, "StakeRefPoint", out JOB_STAKEOUT_REFPT r) && Lend(point.Value, data = new StakeoutRefPoint(r)); }
    public static bool JobSetStakeoutRefPt(FeatureSession point, ref StakeoutRefPoint data) { return SetFrom<JOB_STAKEOUT_REFPT>(point, "StakeRefPoint", data.CopyTo); }
    public static bool JobGetRoadwayFeature(FeatureSession point, ref RoadwayFeature data) { return GetPart(point, "RoadwayFeature", out JOB_ROADWAY_FEATURE r) && Lend(point.Value, data = new RoadwayFeature(r)); }
    public static bool JobSetRoadwayFeature(FeatureSession point, ref RoadwayFeature data) { return SetFrom<JOB_ROADWAY_FEATURE>(point, "RoadwayFeature", data.CopyTo); }
    public static bool JobGetDesignVclReference(FeatureSession point, ref DesignVclReference data) { return GetPart(point, "VclReference", out JOB_VCL_OBJ_REF r) && Lend(point.Value, data = new DesignVclReference(r)); }
    public static bool JobSetDesignVclReference(FeatureSession point, ref DesignVclReference data) { return SetFrom<JOB_VCL_OBJ_REF>(point, "VclReference", data.CopyTo); }
    public static bool JobGetDesignVclProperties(FeatureSession point, ref DesignVclProperties data) { return GetPart(point, "VclProperties", out JOB_VCL_OBJ_PROPS r) && Lend(point.Value, data = new DesignVclProperties(r)); }
    public static bool JobSetDesignVclProperties(FeatureSession point, ref DesignVclProperties data) { return SetFrom<JOB_VCL_OBJ_PROPS>(point, "VclProperties", data.CopyTo); }
    public static bool JobGetPointInspectionResultGroup(FeatureSession point, ref InspectionGroupBuffer data) { return GetPart(point, "ResultGroup", out JOB_INSPECTION_RESULT_GROUP r) && Lend(point.Value, data = new InspectionGroupBuffer(r)); }
    public static bool JobSetPointInspectionResultGroup(FeatureSession point, ref InspectionGroupBuffer data) { return SetFrom<JOB_INSPECTION_RESULT_GROUP>(point, "ResultGroup", data.CopyTo); }
    public static bool JobGetPointInspectionResultIssue(FeatureSession point, ref InspectionIssueBuffer data) { return GetPart(point, "Issue", out JOB_INSPECTION_RESULT_ISSUE r) && Lend(point.Value, data = new InspectionIssueBuffer(r)); }
    public static bool JobSetPointInspectionResultIssue(FeatureSession point, ref InspectionIssueBuffer data) { return SetFrom<JOB_INSPECTION_RESULT_ISSUE>(point, "Issue", data.CopyTo); }
    public static bool JobGetPointLinkedResultIDProperty(FeatureSession point, ref LinkedResultId data) { return GetPart(point, "LinkedResultId", out JOB_LINKED_RESULT_ID r) && Lend(point.Value, data = new LinkedResultId(r)); }
    public static bool JobSetLinkedResultID(FeatureSession point, ref JOB_LINKED_RESULT_ID data) { return SetPart(point, "LinkedResultId", data); }
    public static bool JobGetOperatorInfo(FeatureSession point, ref OperatorHandle data) { return GetPart(point, "Operator", out JOB_OPERATOR_INFO r) && Lend(point.Value, data = new OperatorHandle { Handle = Marshal.StringToHGlobalUni(r.wzName), Level = r.eLevel }); }
    public static bool JobSetOperatorInfo(FeatureSession point, ref JOB_OPERATOR_INFO data) { return SetPart(point, "Operator", data); }

    public static bool JobGetPointGPSRawData(FeatureSession point, ref JOB_GPS_RAW_DATA data) { return GetPart(point, "GpsRaw", out data); }
    public static bool JobSetPointGPSRawData(FeatureSession point, ref JOB_GPS_RAW_DATA data) { return SetPart(point, "GpsRaw", data); }
    public static bool JobGetPointGPSRawDopData(FeatureSession point, ref JOB_GPS_RAW_DOP_DATA data) { return GetPart(point, "GpsDop", out data); }
    public static bool JobSetPointGPSRawDopData(FeatureSession point, ref JOB_GPS_RAW_DOP_DATA data) { return SetPart(point, "GpsDop", data); }
    public static bool JobGetPointGPSTimeData(FeatureSession point, ref JOB_GPS_TIME_DATA data) { return GetPart(point, "GpsTime", out data); }
    public static bool JobSetPointGPSTimeData(FeatureSession point, ref JOB_GPS_TIME_DATA data) { return SetPart(point, "GpsTime", data); }
    public static bool JobGetPointTiltData(FeatureSession point, ref JOB_TILT_DATA data) { return GetPart(point, "Tilt", out data); }
    public static bool JobSetPointTiltData(FeatureSession point, ref JOB_TILT_DATA data) { return SetPart(point, "Tilt", data); }
    public static bool JobGetPointInsData(FeatureSession point, ref JOB_INS_DATA data) { return GetPart(point, "Ins", out data); }
    public static bool JobGetPointTSRawData(FeatureSession point, ref JOB_TS_RAW_DATA data) { return GetPart(point, "TsRaw", out data); }
    public static bool JobSetPointTSRawData(FeatureSession point, ref JOB_TS_RAW_DATA data) { return SetPart(point, "TsRaw", data); }
    public static bool JobGetMeasuredStationOffset(FeatureSession point, ref JOB_STATIONOFFSET data) { return GetPart(point, "MeasuredStationOffset", out data); }
    public static bool JobSetMeasuredStationOffset(FeatureSession point, ref JOB_STATIONOFFSET data) { return SetPart(point, "MeasuredStationOffset", data); }
    public static bool JobGetDesignStationOffset(FeatureSession point, ref JOB_STATIONOFFSET data) { return GetPart(point, "DesignStationOffset", out data); }
    public static bool JobSetDesignStationOffset(FeatureSession point, ref JOB_STATIONOFFSET data) { return SetPart(point, "DesignStationOffset", data); }
    public static bool JobGetOffsetInfo(FeatureSession point, ref JOB_OFFSET_INFO data) { return GetPart(point, "OffsetInfo", out data); }
    public static bool JobSetOffsetInfo(FeatureSession point, ref JOB_OFFSET_INFO data) { return SetPart(point, "OffsetInfo", data); }
    public static bool JobGetTopOfStakeElevation(FeatureSession point, ref JOB_TOPOFSTAKE_ELV data) { return GetPart(point, "TopOfStake", out data); }
    public static bool JobSetTopOfStakeElevation(FeatureSession point, ref JOB_TOPOFSTAKE_ELV data) { return SetPart(point, "TopOfStake", data); }
    public static bool JobGetStakeoutHingePt(FeatureSession point, ref JOB_STAKEOUT_HINGEPT data) { return GetPart(point, "HingePoint", out data); }
    public static bool JobSetStakeoutHingePt(FeatureSession point, ref JOB_STAKEOUT_HINGEPT data) { return SetPart(point, "HingePoint", data); }
    public static bool JobGetPointCutFill(FeatureSession point, ref JOB_CUTFILL data) { return GetPart(point, "CutFill", out data); }
    public static bool JobSetPointCutFill(FeatureSession point, ref JOB_CUTFILL data) { return SetPart(point, "CutFill", data); }
    public static bool JobGetPointCutFillTolerance(FeatureSession point, ref JOB_CUTFILL_TOLERANCE data) { return GetPart(point, "CutFillTolerance", out data); }
    public static bool JobSetPointCutFillTolerance(FeatureSession point, ref JOB_CUTFILL_TOLERANCE data) { return SetPart(point, "CutFillTolerance", data); }
    public static bool JobGetInspectionID(FeatureSession point, ref JOB_INSPECTION_ID data) { return GetPart(point, "InspectionId", out data); }
    public static bool JobSetInspectionID(FeatureSession point, ref JOB_INSPECTION_ID data) { return SetPart(point, "InspectionId", data); }
    public static bool JobGetInspectionInfo(FeatureSession point, ref JOB_INSPECTION_INFO data) { return GetPart(point, "InspectionInfo", out data); }
    public static bool JobSetInspectionInfo(FeatureSession point, ref JOB_INSPECTION_INFO data) { return SetPart(point, "InspectionInfo", data); }
    public static bool JobGetTsDRTargetOffset(FeatureSession point, ref JOB_DRTARGET_OFFSET data) { return GetPart(point, "DrTargetOffset", out data); }
    public static bool JobSetTsDRTargetOffset(FeatureSession point, ref JOB_DRTARGET_OFFSET data) { return SetPart(point, "DrTargetOffset", data); }
    public static bool JobGetBenchMyRoverOffset(FeatureSession point, ref JOB_BENCHMYROVER_OFFSET data) { return GetPart(point, "BenchRoverOffset", out data); }
    public static bool JobSetBenchMyRoverOffset(FeatureSession point, ref JOB_BENCHMYROVER_OFFSET data) { return SetPart(point, "BenchRoverOffset", data); }
    public static bool JobGetTsTargetInfo(FeatureSession point, ref JOB_POINT_TARGET_INFO data) { return GetPart(point, "TargetInfo", out data); }
    public static bool JobSetTsTargetInfo(FeatureSession point, ref JOB_POINT_TARGET_INFO data) { return SetPart(point, "TargetInfo", data); }
    public static bool JobSetWorkOrderInfo(FeatureSession point, ref JOB_WORKORDER_INFO data) { return SetPart(point, "WorkOrder", data); }
    public static bool JobGetPointCurveProperty(FeatureSession point, ref int curve) { return GetPart(point, "Curve", out curve); }
    public static bool JobSetPointCurveProperty(FeatureSession point, int curve) { return SetPart(point, "Curve", curve); }
    public static bool JobSetPointThicknessProperty(FeatureSession point, double thickness) { return SetPart(point, "Thickness", thickness); }

    public static bool JobGetPointInspectionResultCount(FeatureSession point, out int count) { return GetCount(point, "Results", out count); }
    public static bool JobSetPointInspectionResultCount(FeatureSession point, int count) { return SetCount(point, "Results", count); }
    public static bool JobGetPointInspectionResult(FeatureSession point, int index, ref InspectionResult data) { return GetAt(point, "Results", index, out JOB_INSPECTION_RESULT r) && Lend(point.Value, data = new InspectionResult(r)); }
    public static bool JobSetPointInspectionResult(FeatureSession point, int index, ref InspectionResult data) { return SetAt(point, "Results", index, Unwrap<JOB_INSPECTION_RESULT>(data.CopyTo)); }
    public static bool JobGetPointInspectionResultIssuePhotoCount(FeatureSession point, out int count) { return GetCount(point, "IssuePhotos", out count); }
    public static bool JobSetPointInspectionResultIssuePhotoCount(FeatureSession point, int count) { return SetCount(point, "IssuePhotos", count); }
    public static bool JobGetPointInspectionResultIssuePhoto(FeatureSession point, int index, ref InspectionResultPhoto data) { return GetAt(point, "IssuePhotos", index, out JOB_INSPECTION_RESULT_ISSUE_PHOTO r) && Lend(point.Value, data = new InspectionResultPhoto(r)); }
    public static bool JobSetPointInspectionResultIssuePhoto(FeatureSession point, int index, ref InspectionResultPhoto data) { return SetAt(point, "IssuePhotos", index, Unwrap<JOB_INSPECTION_RESULT_ISSUE_PHOTO>(data.CopyTo)); }
    public static bool JobSetRepetitionShotCount(FeatureSession point, int count) { return SetCount(point, "RepetitionShots", count); }
    public static bool JobSetRepetitionShot(FeatureSession point, int index, ref JOB_REPETITION_SHOT data) { return SetAt(point, "RepetitionShots", index, data); }
    public static bool JobGetCustomFieldCount(FeatureSession point, out int count) { return GetCount(point, "CustomFields", out count); }
    public static bool JobSetCustomFieldCount(FeatureSession point, int count) { return SetCount(point, "CustomFields", count); }
    public static bool JobSetCustomField(FeatureSession point, int index, string text) { return SetAt(point, "CustomFields", index, text); }

    // Returns the length the field needs, terminator included; fills the buffer when there is one.
    public static uint JobGetCustomFieldEx(FeatureSession point, int index, StringBuilder text, uint size)
    {
        string field;
        if (!GetAt(point, "CustomFields", index, out field))
        {
            return 0;
        }
        text?.Clear().Append(field, 0, Math.Min(field.Length, (int)Math.Max(size, 1) - 1));
        return (uint)field.Length + 1;
    }
}
