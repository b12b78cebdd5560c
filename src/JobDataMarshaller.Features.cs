/*
 * Wraps native job-data functions in managed methods that move values between caller-side structs
 * and their native counterparts. Add and set methods build a native struct from the caller's
 * value, pass it by reference to the matching Job* function, and usually call Free on it before
 * returning the native result. Get methods start from a default native struct, let the Job*
 * function fill it, and copy it back with CopyTo. Some getters copy unconditionally and others
 * only on success. String results are read as UTF-16 with Marshal.PtrToStringUni and become
 * string.Empty on failure.
 */
using System;
using System.Runtime.InteropServices;
using Brimeto.TELMELIX.Framework.Data;

internal static partial class JobDataMarshaller
{
    /// <summary>
    /// On failure value is set to string.Empty rather than left as the caller passed it, so callers
    /// can read value without checking the result first.
    /// </summary>
    public static bool GetDataPhotoValueByName(DataSetObject dataSet, string name, ref string value)
    {
        var nativeAddress = IntPtr.Zero;

        var status = JobGetDataPhotoValueByName(dataSet, name, ref nativeAddress);

        if (status)
        {
            // PtrToStringUni reads UTF-16 up to the first null character. A zero address yields
            // null, so a successful call that leaves nativeAddress at zero sets value to null, not
            // empty.
            value = Marshal.PtrToStringUni(nativeAddress);
            return true;
        }

        value = string.Empty;
        return false;
    }

    /// <summary>
    /// Returns the native call's int result unchanged. The native copy is freed whether or not the
    /// add succeeded.
    /// </summary>
    public static int AddLayerDefinition(IntRecordI records, ref RecordBuffer record)
    {
        var native = new LayerDefinition(record);

        var result = JobAddLayerDefinition(records, ref native);

        // Free comes only after the native call has returned, so whatever the LayerDefinition
        // constructor prepared from record stays valid for the whole call and is released before
        // this method exits.
        native.Free();

        return result;
    }

    /// <summary>
    /// id is written directly by the native call, while record is filled afterwards through CopyTo.
    /// </summary>
    public static bool GetLayerDefinitionByIndex(IntRecordI records, int index, ref int id, ref RecordBuffer record)
    {
        var native = default(LayerDefinition);

        var status = JobGetLayerDefinitionByIndex(records, index, ref id, ref native);

        // CopyTo runs even when status is false. On failure record is overwritten with whatever
        // the native struct holds, starting from its default value, instead of keeping the
        // caller's contents.
        native.CopyTo(ref record);

        return status;
    }

    public static bool SetLayerDefinition(IntRecordI records, int index, ref RecordBuffer record)
    {
        var native = new LayerDefinition(record);

        var status = JobSetLayerDefinition(records, index, ref native);

        native.Free();

        return status;
    }

    /// <summary>
    /// Same build, call and free sequence as AddLayerDefinition, applied to a line style table. The
    /// int result is passed back as is.
    /// </summary>
    public static int AddLineStyleDefinition(IntRecordL records, ref TableBuffer table)
    {
        var native = new LineStyleDefinition(table);

        var result = JobAddLineStyleDefinition(records, ref native);

        native.Free();

        return result;
    }

    public static bool GetLineStyleDefinitionByIndex(IntRecordL records, int index, ref int id, ref TableBuffer table)
    {
        var native = default(LineStyleDefinition);

        var status = JobGetLineStyleDefinitionByIndex(records, index, ref id, ref native);

        // As in GetLayerDefinitionByIndex, table is overwritten regardless of status.
        native.CopyTo(ref table);

        return status;
    }

    public static bool SetLineStyleDefinition(IntRecordL records, int index, ref TableBuffer table)
    {
        var native = new LineStyleDefinition(table);

        var status = JobSetLineStyleDefinition(records, index, ref native);

        native.Free();

        return status;
    }

    /// <summary>
    /// index is passed straight through, and the returned bool is the native call's status after
    /// the symbol copy is freed.
    /// </summary>
    public static bool AddDataSetSymbol(DataSession session, int index, ref JOB_DATA_SYMBOL symbol)
    {
        var native = new DataSetSymbol(symbol);

        var status = JobAddDataSetSymbol(session, index, ref native);

        native.Free();

        return status;
    }

    public static bool GetDataSetSymbol(DataSession session, int index, int symbolIndex, ref JOB_DATA_SYMBOL symbol)
    {
        var native = default(DataSetSymbol);

        var status = JobGetDataSetSymbol(session, index, symbolIndex, ref native);

        // Copies into symbol even on failure, so a false result leaves symbol holding default or
        // partial native values.
        native.CopyTo(ref symbol);

        return status;
    }

    public static bool GetPolylineHeaderData(IntRecordD polyline, ref BlockBuffer header)
    {
        var native = default(BlockAccessor);

        var status = JobGetPolylineHeaderData(polyline, ref native);

        // header is overwritten from the native accessor whether or not the read succeeded.
        native.CopyTo(ref header);

        return status;
    }

    /// <summary>
    /// Reads only the extended header's line code. On failure, LineCode is set to empty.
    /// </summary>
    public static bool GetPolylineExtendedHeaderData(IntRecordD polyline, ref NameBuffer header)
    {
        // Only the holder's Handle is read below, as a UTF-16 string pointer.
        var native = default(HandleHolder);

        var status = JobGetPolylineExtendedHeaderData(polyline, ref native);

        if (status)
        {
            header.LineCode = Marshal.PtrToStringUni(native.Handle);
            return true;
        }

        header.LineCode = string.Empty;
        return false;
    }

    /// <summary>
    /// Converts the point and returns the native uint result as is. The polyline header and segment
    /// adds below follow the same shape.
    /// </summary>
    public static uint AddPoint(DataSession session, ref ProjectHandle point)
    {
        var native = new PartWrapper(point);
        return JobAddPoint(session, ref native);
    }

    public static uint AddPolylineHeader(DataSession session, ref BlockBuffer header)
    {
        var native = new BlockAccessor(header);
        return JobAddPolylineHeader(session, ref native);
    }

    public static uint AddPolylineSegment(DataSession session, ref CountBuffer segment)
    {
        var native = new CountAccessor(segment);
        return JobAddPolylineSegment(session, ref native);
    }

    /// <summary>
    /// pointRole is forwarded unchanged. Only the setup point is converted and freed around the
    /// call.
    /// </summary>
    public static bool SetTsStationSetupPoint(IntRecordH station, int index, ref JOB_TS_SETUP_POINT tsSetupPoint, int pointRole)
    {
        var native = new SetupPointAccessor(tsSetupPoint);

        var status = JobSetTsStationSetupPoint(station, index, ref native, pointRole);

        native.Free();

        return status;
    }

    /// <summary>
    /// pointId is written by the native call. tsSetupPoint is overwritten through CopyTo even when
    /// status is false.
    /// </summary>
    public static bool GetTsStationSetupPoint(IntRecordH station, int index, ref JOB_TS_SETUP_POINT tsSetupPoint, ref int pointId)
    {
        var native = default(SetupPointAccessor);

        var status = JobGetTsStationSetupPoint(station, index, ref native, ref pointId);

        native.CopyTo(ref tsSetupPoint);

        return status;
    }

    public static bool GetTsStationOperatorInfo(IntRecordH station, ref JOB_OPERATOR_INFO jobInfo)
    {
        var native = default(OperatorHandle);

        var status = JobGetTsStationOperatorInfo(station, ref native);

        if (status)
        {
            // The operator name is read from the native handle as UTF-16. The level is taken from
            // the native struct field.
            jobInfo.wzName = Marshal.PtrToStringUni(native.Handle);
            jobInfo.eLevel = native.Level;
            return true;
        }

        // On failure the name is forced to empty.
        jobInfo.wzName = string.Empty;
        // Level is copied in both branches. On failure it carries whatever the native call left in
        // the struct, which is the default value if nothing was written.
        jobInfo.eLevel = native.Level;
        return false;
    }

    public static bool GetTsStationTotalStationInfo(IntRecordH station, ref JOB_TOTAL_STATION_INFO jobInfo)
    {
        var native = default(StationInfoBuffer);

        var status = JobGetTsStationTotalStationInfo(station, ref native);

        // Unconditional copy, so jobInfo reflects the native struct even on failure.
        native.CopyTo(ref jobInfo);

        return status;
    }

    public static bool GetTsWorkOrderInfo(IntRecordH station, ref JOB_WORKORDER_INFO workOrderInfo)
    {
        var native = default(TsWorkOrderInfo);

        var status = JobGetTsWorkOrderInfo(station, ref native);

        // Unconditional copy, as in the other station getters.
        native.CopyTo(ref workOrderInfo);

        return status;
    }

    public static bool GetTsStationSetupPointTargetInfo(IntRecordH station, int index, ref JOB_TS_SETUP_POINT_TARGET_INFO tsPointTargetInfo)
    {
        var native = default(SetupTargetBuffer);

        var status = JobGetTsStationSetupPointTargetInfo(station, index, ref native);

        // index selects the setup point whose target info is read. The copy happens regardless of
        // status.
        native.CopyTo(ref tsPointTargetInfo);

        return status;
    }

    public static bool SetStakeoutRefPt(FeatureSession feature, ref JOB_STAKEOUT_REFPT reference)
    {
        var native = new StakeoutRefPoint(reference);

        var status = JobSetStakeoutRefPt(feature, ref native);

        native.Free();

        return status;
    }

    public static bool GetStakeoutRefPt(FeatureSession feature, ref JOB_STAKEOUT_REFPT reference)
    {
        var native = default(StakeoutRefPoint);

        var status = JobGetStakeoutRefPt(feature, ref native);

        // reference is overwritten even when the read fails.
        native.CopyTo(ref reference);

        return status;
    }

    public static bool SetRoadwayFeature(FeatureSession feature, ref JOB_ROADWAY_FEATURE jobFeature)
    {
        var native = new RoadwayFeature(jobFeature);

        var status = JobSetRoadwayFeature(feature, ref native);

        native.Free();

        return status;
    }

    public static bool GetRoadwayFeature(FeatureSession feature, ref JOB_ROADWAY_FEATURE jobFeature)
    {
        var native = default(RoadwayFeature);

        var status = JobGetRoadwayFeature(feature, ref native);

        // jobFeature is overwritten even when the read fails.
        native.CopyTo(ref jobFeature);

        return status;
    }

    public static bool GetDesignVclReference(FeatureSession feature, ref JOB_VCL_OBJ_REF jobVCLRef)
    {
        var native = default(DesignVclReference);

        var status = JobGetDesignVclReference(feature, ref native);

        // Unlike the station, stakeout and roadway getters, this one copies only on success.
        // jobVCLRef keeps its prior contents when the native call fails.
        if (status)
        {
            native.CopyTo(ref jobVCLRef);
        }

        return status;
    }

    public static bool SetDesignVclReference(FeatureSession feature, ref JOB_VCL_OBJ_REF jobVCLObjRef)
    {
        var native = new DesignVclReference(jobVCLObjRef);

        var status = JobSetDesignVclReference(feature, ref native);

        // Freed after the call, so the native reference built from jobVCLObjRef is released
        // whatever the status.
        native.Free();

        return status;
    }

    public static bool SetDesignVclProperties(FeatureSession feature, ref JOB_VCL_OBJ_PROPS jobVCLProps)
    {
        var native = new DesignVclProperties(jobVCLProps);

        var status = JobSetDesignVclProperties(feature, ref native);

        native.Free();

        return status;
    }

    public static bool GetDesignVclProperties(FeatureSession feature, ref JOB_VCL_OBJ_PROPS jobVCLProps)
    {
        var native = default(DesignVclProperties);

        var status = JobGetDesignVclProperties(feature, ref native);

        // Copies only on success, leaving jobVCLProps untouched on failure.
        if (status)
        {
            native.CopyTo(ref jobVCLProps);
        }

        return status;
    }

    /// <summary>
    /// Returns the native call's int result. The converted collection is freed before returning.
    /// </summary>
    public static int AddInspectionCriteriaCollection(InspectionCriteriaCollections collections, ref ObjectReference collection)
    {
        var native = new InspectionCriteriaCollection(collection);

        var result = JobAddInspectionCriteriaCollection(collections, ref native);

        native.Free();

        return result;
    }

    public static bool GetInspectionCriteriaCollectionByIndex(InspectionCriteriaCollections collections, int index, ref ObjectReference collection)
    {
        var native = default(InspectionCriteriaCollection);

        var status = JobGetInspectionCriteriaCollectionByIndex(collections, index, ref native);

        // collection is filled only when status is true. On failure the caller's value is
        // unchanged.
        if (status)
        {
            native.CopyTo(ref collection);
        }

        return status;
    }

    /// <summary>
    /// collectionId chooses the target collection. The int result comes straight from the native
    /// call after the criterion copy is freed.
    /// </summary>
    public static int AddInspectionCriterion(BlockSession session, uint collectionId, ref BlockEntryBuffer criterion)
    {
        var native = new BlockEntryAccessor(criterion);

        var result = JobAddInspectionCriterion(session, collectionId, ref native);

        native.Free();

        return result;
    }

    public static bool GetInspectionCriterion(BlockSession session, uint collectionId, int index, ref BlockEntryBuffer criterion)
    {
        var native = default(BlockEntryAccessor);

        var status = JobGetInspectionCriterion(session, collectionId, index, ref native);

        // Copies only on success, so a failed lookup at this collectionId and index leaves
        // criterion as it was.
        if (status)
        {
            native.CopyTo(ref criterion);
        }

        return status;
    }

    public static bool GetPointInspectionResultGroup(FeatureSession feature, ref JOB_INSPECTION_RESULT_GROUP resultGroup)
    {
        var native = default(InspectionGroupBuffer);

        var status = JobGetPointInspectionResultGroup(feature, ref native);

        // Success-only copy, matching the other inspection getters.
        if (status)
        {
            native.CopyTo(ref resultGroup);
        }

        return status;
    }

    public static bool SetPointInspectionResultGroup(FeatureSession feature, ref JOB_INSPECTION_RESULT_GROUP resultGroup)
    {
        // Converted, sent, then freed regardless of status, like the other setters.
        var native = new InspectionGroupBuffer(resultGroup);

        var status = JobSetPointInspectionResultGroup(feature, ref native);

        native.Free();

        return status;
    }

    public static bool GetPointInspectionResultIssue(FeatureSession feature, ref JOB_INSPECTION_RESULT_ISSUE issues)
    {
        var native = default(InspectionIssueBuffer);

        var status = JobGetPointInspectionResultIssue(feature, ref native);

        if (status)
        {
            // Success-only copy, so issues is untouched on failure.
            native.CopyTo(ref issues);
        }

        return status;
    }

    public static bool SetPointInspectionResultIssue(FeatureSession feature, ref JOB_INSPECTION_RESULT_ISSUE issues)
    {
        var native = new InspectionIssueBuffer(issues);

        var status = JobSetPointInspectionResultIssue(feature, ref native);

        native.Free();

        return status;
    }

    /// <summary>
    /// resultId selects which inspection result on the feature is read. result changes only when
    /// the native call succeeds.
    /// </summary>
    public static bool GetPointInspectionResult(FeatureSession feature, int resultId, ref JOB_INSPECTION_RESULT result)
    {
        var native = default(InspectionResult);

        var status = JobGetPointInspectionResult(feature, resultId, ref native);

        if (status)
        {
            native.CopyTo(ref result);
        }

        return status;
    }

    /// <summary>
    /// resultId selects which inspection result is written. The native copy is freed after the call
    /// whatever its outcome.
    /// </summary>
    public static bool SetPointInspectionResult(FeatureSession feature, int resultId, ref JOB_INSPECTION_RESULT result)
    {
        var native = new InspectionResult(result);

        var status = JobSetPointInspectionResult(feature, resultId, ref native);

        native.Free();

        return status;
    }

    /// <summary>
    /// Reads the photo for the result chosen by resultId. photo is only overwritten on success.
    /// </summary>
    public static bool GetPointInspectionResultIssuePhoto(FeatureSession feature, int resultId, ref JOB_INSPECTION_RESULT_ISSUE_PHOTO photo)
    {
        var native = default(InspectionResultPhoto);

        var status = JobGetPointInspectionResultIssuePhoto(feature, resultId, ref native);

        if (status)
        {
            native.CopyTo(ref photo);
        }

        return status;
    }

    /// <summary>
    /// Same convert, call and free sequence as SetPointInspectionResult, for the issue photo of
    /// resultId.
    /// </summary>
    public static bool SetPointInspectionResultIssuePhoto(FeatureSession feature, int resultId, ref JOB_INSPECTION_RESULT_ISSUE_PHOTO photo)
    {
        var native = new InspectionResultPhoto(photo);

        var status = JobSetPointInspectionResultIssuePhoto(feature, resultId, ref native);

        native.Free();

        return status;
    }

    /// <summary>
    /// linkResultId is filled only when the native call reports success.
    /// </summary>
    public static bool GetPointLinkedResultIDProperty(FeatureSession feature, ref JOB_LINKED_RESULT_ID linkResultId)
    {
        var native = default(LinkedResultId);

        var status = JobGetPointLinkedResultIDProperty(feature, ref native);

        if (status)
        {
            native.CopyTo(ref linkResultId);
        }

        return status;
    }
}
