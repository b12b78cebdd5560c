/*
 * Members without explicit values number from 0 in declaration order, so inserting one shifts
 * every later value. Aliases reuse earlier values: Enum.ToString on an aliased value may return
 * either name, and a switch cannot list both names of one value.
 */
namespace Brimeto.TELMELIX.Framework.Data
{
    // The second block of members are other names for the same groups.
    public enum jobDataGroup
    {
        gUnknown,
        gSurface,
        gFeature,
        gBreakline,
        gBoundaryOuter,
        gBoundaryInner,
        gStakeout,
        gStakeoutComputed,
        gCatchpoints,
        gInspectionDesign,
        gInspectionMeasured,
        gInspectionAutoSaved,
        devSpecific,
        annotation,
        Topo,
        KnownPoint,
        BackSight,
        ForeSight,
        ThreeDLine,

        /// <summary>
        /// gUnknown is 0, gSurface 1 and gFeature 2, so Survey == jobDataGroup.gFeature is true.
        /// </summary>
        Unknown = gUnknown,
        Surface = gSurface,
        Survey = gFeature,
        Breaklines = gBreakline,
        BoundaryOuter = gBoundaryOuter,
        BoundaryInner = gBoundaryInner,
        StakedDesignData = gStakeout,
        StakedData = gStakeoutComputed,
        CatchPointDesignData = gCatchpoints,
        INSPECTION_DESIGN = gInspectionDesign,
        INSPECTION_MEASURED = gInspectionMeasured,
        INSPECTION_AUTOSAVED = gInspectionAutoSaved
    }

    public enum jobInspectionResultType
    {
        UNKNOWN,
        Pass,
        Failed,

        /// <summary>
        /// Passed is 1 and FAILED is 2, the same values as Pass and Failed.
        /// </summary>
        Passed = Pass,
        FAILED = Failed
    }

    /// <summary>
    /// With no members, only the default 0 or a cast produces a value of this type.
    /// </summary>
    public enum jobOperatorLevels
    {
    }

    public enum jobPointRecType
    {
        gRoadsoftPointRec,
        setupPoint,
        BackSightObservation,
        ForeSightObservation,
        Topo,
        /// <summary>
        /// Here ThreeDLine is 5, while jobDataGroup.ThreeDLine is 18; the two are separate types
        /// and need a cast to compare.
        /// </summary>
        ThreeDLine
    }

    public enum jobPointSubType
    {
        gSubTypeStandard,
        ageIndependent,
        backsight,
        foresight,
        PointFeature,
        GridPointFeature,
        CorrectionPointFeature,
        SideShotPointFeature,
        LinePointFeature,
        ArcPointFeature
    }

    public enum jobPrecisionType
    {
        gPrecisionStandard,
        rotation,
        observation
    }

    public enum jobPrismType
    {
        reflectorless
    }

    public enum jobTSFaceType
    {
        faceLeft,
        faceRight
    }

    public enum jobDataSetType
    {
        Associated,
        Surface
    }

    public enum LoggingLevels
    {
        STATE
    }

    public enum SegmentType
    {
        Line,
        Arc
    }

    public enum PolylineType
    {
        None
    }

    public enum SourceFileType
    {
        DeviceJob
    }

    public enum GCDocumentType
    {
        Job
    }

    public enum DesignValueSubTypes
    {
    }
}
