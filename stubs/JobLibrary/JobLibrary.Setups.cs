// Stand-in for the native job library (job.dll), which cannot be had here: total station setups
// and traverse setup groups.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Brimeto.TELMELIX.Framework.Data;

internal static partial class JobDataMarshaller
{
    // A loaded setup: Set calls change Parts, Save puts them into Records[Index].
    internal sealed class StubSetupCopy : StubCopy
    {
        public List<Dictionary<string, JToken>> Records;
        public int Index;
        public Dictionary<string, JToken> Parts;
    }

    private static bool WritePart(Dictionary<string, JToken> parts, string key, object value)
    {
        if (parts == null)
        {
            return false;
        }
        parts[key] = (value == null) ? JValue.CreateNull() : JToken.FromObject(value);
        return true;
    }

    private static bool ReadPart<T>(Dictionary<string, JToken> parts, string key, ref T value)
    {
        JToken token;
        if (parts == null || !parts.TryGetValue(key, out token))
        {
            return false;
        }
        value = token.ToObject<T>();
        return true;
    }

    private static Dictionary<string, JToken> SetupParts(IntRecordH setup)
    {
        StubSetupCopy copy = HandleTarget<StubSetupCopy>(setup.Value);
        return (copy == null) ? null : copy.Parts;
    }

    private static bool Put(IntRecordH setup, string key, object value) { return WritePart(SetupParts(setup), key, value); }
    private static bool Take<T>(IntRecordH setup, string key, ref T value) { return ReadPart(SetupParts(setup), key, ref value); }

    // The station setups (group null) or the setups of a traverse group; null when unknown.
    private static List<Dictionary<string, JToken>> Setups(DataSession session, int? group)
    {
        StubJob job = JobOf(session);
        if (job == null || group == null)
        {
            return (job == null) ? null : job.Extras.StationSetups;
        }
        return (group >= 0 && group < job.Extras.TraverseGroups.Count) ? job.Extras.TraverseGroups[group.Value] : null;
    }

    private static bool LoadSetup(DataSession session, int? group, int index, ref IntRecordH setup)
    {
        List<Dictionary<string, JToken>> records = Setups(session, group);
        if (records == null || index < 0 || index >= records.Count)
        {
            return false;
        }
        setup.Value = NewHandle(new StubSetupCopy { Job = JobOf(session), Records = records, Index = index, Parts = new Dictionary<string, JToken>(records[index]) });
        return true;
    }

    private static bool AddSetup(DataSession session, int? group, ref IntRecordH setup)
    {
        List<Dictionary<string, JToken>> records = Setups(session, group);
        if (records == null)
        {
            return false;
        }
        records.Add(new Dictionary<string, JToken>());
        return LoadSetup(session, group, records.Count - 1, ref setup);
    }

    private static bool CountOf<T>(List<T> items, ref int count)
    {
        if (items == null)
        {
            return false;
        }
        count = items.Count;
        return true;
    }

    private static bool SaveSetup(DataSession session, IntRecordH setup)
    {
        StubSetupCopy copy = HandleTarget<StubSetupCopy>(setup.Value);
        if (copy == null || JobOf(session) == null)
        {
            return false;
        }
        copy.Records[copy.Index] = new Dictionary<string, JToken>(copy.Parts);
        return true;
    }

    public static bool JobAddNewTsStationSetup(DataSession session, ref IntRecordH setup) { return AddSetup(session, null, ref setup); }
    public static bool JobGetTsStationSetupTotalCount(DataSession session, ref int count) { return CountOf(Setups(session, null), ref count); }
    public static bool JobLoadTsStationSetupByIndex(DataSession session, int index, ref IntRecordH setup) { return LoadSetup(session, null, index, ref setup); }
    public static bool JobSaveTsStationSetup(DataSession session, IntRecordH setup) { return SaveSetup(session, setup); }
    public static bool JobUnloadTsStationSetup(DataSession session, ref IntRecordH setup) { return Unload<StubSetupCopy>(session, ref setup.Value); }

    // Returns the index of the new group.
    public static int JobAddNumberOfTsTraverseSetupGroups(DataSession session)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return -1;
        }
        job.Extras.TraverseGroups.Add(new List<Dictionary<string, JToken>>());
        return job.Extras.TraverseGroups.Count - 1;
    }

    public static int JobGetNumberOfTsTraverseSetupGroups(DataSession session)
    {
        StubJob job = JobOf(session);
        return (job == null) ? 0 : job.Extras.TraverseGroups.Count;
    }

    public static bool JobAddNewTsTraverseSetup(DataSession session, ref IntRecordH setup, int group) { return AddSetup(session, group, ref setup); }
    public static bool JobGetTsTraverseSetupTotalCount(DataSession session, int group, ref int count) { return CountOf(Setups(session, group), ref count); }
    public static bool JobLoadTsTraverseSetupByIndex(DataSession session, int group, int index, ref IntRecordH setup) { return LoadSetup(session, group, index, ref setup); }
    public static bool JobSaveTsTraverseSetup(DataSession session, IntRecordH setup) { return SaveSetup(session, setup); }
    public static bool JobUnloadTsTraverseSetup(DataSession session, ref IntRecordH setup) { return Unload<StubSetupCopy>(session, ref setup.Value); }

    public static bool JobDeactivateTsTraverseSetup(IntRecordH setup) { return Put(setup, "Inactive", true); }
    public static bool JobIsTsTraverseSetupActive(IntRecordH setup) { return SetupParts(setup) != null && !SetupParts(setup).ContainsKey("Inactive"); }
    public static bool JobSetTsTraverseSetupLinkedIndex(IntRecordH setup, int index) { return Put(setup, "LinkedIndex", index); }
    public static bool JobGetTsTraverseSetupLinkedIndex(IntRecordH setup, ref int index) { return Take(setup, "LinkedIndex", ref index); }

    public static bool JobSetTsStationSetupPointCount(IntRecordH setup, int count) { return Put(setup, "PointCount", count); }
    public static bool JobGetTsStationSetupPointCount(IntRecordH setup, ref int count) { return Take(setup, "PointCount", ref count); }

    // The last argument is the number of repetition shots of the point.
    public static bool JobSetTsStationSetupPoint(IntRecordH setup, int index, ref SetupPointAccessor point, int shotCount) { return Put(setup, "Point" + index, Unwrap<JOB_TS_SETUP_POINT>(point.CopyTo)) && Put(setup, "ShotCount" + index, shotCount); }

    public static bool JobGetTsStationSetupPoint(IntRecordH setup, int index, ref SetupPointAccessor point, ref int shotCount)
    {
        JOB_TS_SETUP_POINT record = default(JOB_TS_SETUP_POINT);
        if (!Take(setup, "Point" + index, ref record) || !Take(setup, "ShotCount" + index, ref shotCount))
        {
            return false;
        }
        point = new SetupPointAccessor(record);
        return true;
    }

    public static bool JobSetTsStationSetupPointTargetInfo(IntRecordH setup, int index, ref JOB_TS_SETUP_POINT_TARGET_INFO info) { return Put(setup, "Target" + index, info); }

    public static bool JobGetTsStationSetupPointTargetInfo(IntRecordH setup, int index, ref SetupTargetBuffer info)
    {
        JOB_TS_SETUP_POINT_TARGET_INFO record = default(JOB_TS_SETUP_POINT_TARGET_INFO);
        if (!Take(setup, "Target" + index, ref record))
        {
            return false;
        }
        info = new SetupTargetBuffer(record);
        return true;
    }

    public static bool JobSetTsStationSetupPointTargetExtraInfo(IntRecordH setup, int index, ref JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO info) { return Put(setup, "TargetExtra" + index, info); }
    public static bool JobGetTsStationSetupPointTargetExtraInfo(IntRecordH setup, int index, ref JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO info) { return Take(setup, "TargetExtra" + index, ref info); }
    public static bool JobSetTsStationSetupRepetitionShot(IntRecordH setup, int point, int shot, ref JOB_REPETITION_SHOT info) { return Put(setup, "Shot" + point + "." + shot, info); }
    public static bool JobGetTsStationSetupRepetitionShot(IntRecordH setup, int point, int shot, ref JOB_REPETITION_SHOT info) { return Take(setup, "Shot" + point + "." + shot, ref info); }
    public static bool JobSetTsStationSetupDRTargetOffset(IntRecordH setup, int index, ref JOB_TS_SETUP_POINT_DRTARGET_OFFSET offset) { return Put(setup, "DrTargetOffset" + index, offset); }
    public static bool JobSetTsStationTotalStationAccuracy(IntRecordH setup, ref JOB_TOTAL_STATION_ACCURACY info) { return Put(setup, "Accuracy", info); }
    public static bool JobGetTsStationTotalStationAccuracy(IntRecordH setup, ref JOB_TOTAL_STATION_ACCURACY info) { return Take(setup, "Accuracy", ref info); }
    public static bool JobSetTsAtmosphereInfo(IntRecordH setup, ref JOB_ATMOSPHERE_INFO info) { return Put(setup, "Atmosphere", info); }
    public static bool JobGetTsAtmosphereInfo(IntRecordH setup, ref JOB_ATMOSPHERE_INFO info) { return Take(setup, "Atmosphere", ref info); }
    public static bool JobSetTsStationNetworkMeasurementInfo(IntRecordH setup, ref JOB_NETWORK_MEASUREMENT_INFO info) { return Put(setup, "Network", info); }
    public static bool JobGetTsStationNetworkMeasurementInfo(IntRecordH setup, ref JOB_NETWORK_MEASUREMENT_INFO info) { return Take(setup, "Network", ref info); }
    public static bool JobSetTsStationTotalStationInfo(IntRecordH setup, ref JOB_TOTAL_STATION_INFO info) { return Put(setup, "StationInfo", info); }

    public static bool JobGetTsStationTotalStationInfo(IntRecordH setup, ref StationInfoBuffer info)
    {
        JOB_TOTAL_STATION_INFO record = default(JOB_TOTAL_STATION_INFO);
        if (!Take(setup, "StationInfo", ref record))
        {
            return false;
        }
        info = new StationInfoBuffer(record);
        return true;
    }

    public static bool JobSetTsWorkOrderInfo(IntRecordH setup, ref JOB_WORKORDER_INFO info) { return Put(setup, "WorkOrder", info); }

    // The work order record has no fields, so only its presence is told.
    public static bool JobGetTsWorkOrderInfo(IntRecordH setup, ref TsWorkOrderInfo info)
    {
        JOB_WORKORDER_INFO record = default(JOB_WORKORDER_INFO);
        return Take(setup, "WorkOrder", ref record);
    }

    public static bool JobSetTsStationOperatorInfo(IntRecordH setup, ref JOB_OPERATOR_INFO info) { return Put(setup, "Operator", info); }

    public static bool JobGetTsStationOperatorInfo(IntRecordH setup, ref OperatorHandle info)
    {
        JOB_OPERATOR_INFO record = default(JOB_OPERATOR_INFO);
        if (!Take(setup, "Operator", ref record))
        {
            return false;
        }
        info.Handle = Marshal.StringToHGlobalUni(record.wzName);
        info.Level = record.eLevel;
        return true;
    }
}
