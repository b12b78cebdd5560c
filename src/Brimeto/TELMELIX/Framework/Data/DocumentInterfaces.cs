/*
 * Declares the contracts that shared job data is reached through. IGCDocument,
 * IGCShapeObjectDocument and IGCInspectionDesignCriterion have no members, and neither does the
 * DesignValue struct. The remaining interfaces mostly return a bool and hand their result back
 * through an out or ref parameter.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.TELMELIX.Framework.Data
{
    public interface IGCDocument
    {
    }

    public interface IGCShapeObjectDocument
    {
    }

    public interface IGCJobDocument
    {
        bool GetCriteriaCollectionGuidById(int iCollectionId, out Guid collectionGuid);
        /// <summary>
        /// The results are passed in as an array, and the criteria come back as a lazily typed
        /// IEnumerable through the out parameter.
        /// </summary>
        bool GetCriteriaCollectionsFromResults(JOB_INSPECTION_RESULT[] results, out IEnumerable<IGCInspectionDesignCriterion> collection);
    }

    public interface IGCInspectionDesignCriterion
    {
    }

    /// <summary>
    /// Having no fields, its default value is the only state it can hold.
    /// </summary>
    public struct DesignValue
    {
    }

    public interface IInspectionDataManager
    {
        void AddInspectionPoint(Guid utilityObjGuid, SyncDataPoint point);
        /// <summary>
        /// Removal hands back a SyncDataPoint, the same type that AddInspectionPoint takes.
        /// </summary>
        SyncDataPoint RemoveInspectionPoint(IGCInspectionPoint point);
        IGCUtilityNodePoint GetUtilityNodeByGuid(Guid guid);
    }

    /// <summary>
    /// The whole public API of GCJobDocument's (private) setup record classes, which callers reach only here.
    /// </summary>
    public interface ITsSetupRecord
    {
        int SetupPointCount { get; }
        string TempTsStationHorizAccuracy { get; }
        string TempTsStationVertAccuracy { get; }
        string TempTsStationModel { get; }
        string TempTsStationSerial { get; }
        string TempTsStationFirmware { get; }
        double TempTsStationPressure { get; }
        double TempTsStationTemperature { get; }
        double TempTsStationPPM { get; }

        void SaveTsSetup();
        void UnloadTsSetup();
        void SaveAttributesToTsSetupRecord(ShapeAttribute attribute, object attributeData);
        void SaveTsStationSetupPoint(ShapeAttribute attribute, int iIndex, object attributeData, int iTotalShots);
        void SaveTsSetupPointTargetInfo(ShapeAttribute attribute, int iIndex, object attributeData);
        void SaveTsSetupRepetitionShot(ShapeAttribute attribute, int iPointIndex, int iShotIndex, object attributeData);
        void SaveTsSetupPointTargetExtraInfo(ShapeAttribute attribute, int iIndex, object attributeData);
        void SaveTsSetupDrTargetOffset(ShapeAttribute attribute, int iPointIndex, object attributeData);
        /// <summary>
        /// With ref, the caller must assign repShotCount before the call, and the method may change
        /// it.
        /// </summary>
        JOB_TS_SETUP_POINT TempTsStationSetupPoint(int index, ref int repShotCount);
        JOB_TS_SETUP_POINT_TARGET_INFO TempTsStationSetupPointTargetInfo(int pointIndex);
        /// <summary>
        /// An overload of the method above that differs only by the out parameter and returns a
        /// bool instead of the record.
        /// </summary>
        bool TempTsStationSetupPointTargetInfo(int pointIndex, out JOB_TS_SETUP_POINT_TARGET_INFO pointInfo);
        bool GetTsStationSetupPointTargetExtraInfo(int pointIndex, out JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO targetExtraInfo);
        JOB_REPETITION_SHOT TempTsStationGetRepetitionShot(int backBearingNdx, int index);
        JOB_TOTAL_STATION_ACCURACY TempTSAccuracy();
        /// <summary>
        /// The ref parameter needs an assigned value from the caller and may be filled or changed
        /// in place.
        /// </summary>
        bool TempTsStationNetworkMeasurementInfo(ref JOB_NETWORK_MEASUREMENT_INFO info);
        bool GetTsOperatorInfo(out JOB_OPERATOR_INFO operatorInfo);
        bool GetTsWorkOrderInfo(out JOB_WORKORDER_INFO workOrderInfo);
        bool GetTsAtmosphereInfo(out JOB_ATMOSPHERE_INFO atmosphereInfo);
        bool GetTsTotalStationInfo(out JOB_TOTAL_STATION_INFO totalStationInfo);
        bool DeactivateTsTraverseSetup();
        bool IsTraverseSetupActive();
        bool SetTsTraverseSetupRecordIndex(int iRecordIndex);
        /// <summary>
        /// Unlike the setter above, which takes the index by value, the getter writes the index
        /// back through ref.
        /// </summary>
        bool GetTsTraverseSetupRecordIndex(ref int iRecordIndex);
    }
}
