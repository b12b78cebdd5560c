/*
 * Declares the job library's record structs, most carrying only a few fields and several carrying
 * none, together with a SYSTEMTIME struct in Win32 layout that converts to and from DateTime.
 * Structs marked Sequential with CharSet.Unicode keep their fields in declared order and marshal
 * their strings as UTF-16; the rest use the default struct layout. Several records reuse
 * SYSTEMTIME for their times, so a zeroed time in any of them reads back as DateTime.MinValue.
 */
using System;
using System.Runtime.InteropServices;

namespace Brimeto.TELMELIX.Framework.Data
{
    // The job library's records. Records that reach the library through a marshalling struct of
    // JobDataMarshaller carry the fields that struct copies; the rest are handed over as they are.

    /// <summary>Win32 SYSTEMTIME layout.</summary>
    public struct SYSTEMTIME
    {
        /// <summary>
        /// Field order follows the Win32 layout and must stay as it is: year, month, day of week,
        /// day, hour, minute, second, milliseconds.
        /// </summary>
        public short Year;
        public short Month;
        public short DayOfWeek;
        public short Day;
        public short Hour;
        public short Minute;
        public short Second;
        public short Milliseconds;

        /// <summary>
        /// Every component fits a short, since DateTime years run from 1 to 9999; DayOfWeek counts
        /// from Sunday = 0, so a Wednesday stores 3, as Win32 does. The DateTime's Kind is not
        /// kept.
        /// </summary>
        public SYSTEMTIME(DateTime dateTime)
        {
            Year = (short)dateTime.Year;
            Month = (short)dateTime.Month;
            DayOfWeek = (short)dateTime.DayOfWeek;
            Day = (short)dateTime.Day;
            Hour = (short)dateTime.Hour;
            Minute = (short)dateTime.Minute;
            Second = (short)dateTime.Second;
            Milliseconds = (short)dateTime.Millisecond;
        }

        /// <summary>
        /// DayOfWeek is ignored here, because DateTime works it out from the date.
        /// </summary>
        public DateTime DateTime()
        {
            // An unset (zeroed) time has no valid date.
            if (Year == 0 || Month == 0 || Day == 0)
            {
                // An all-zero struct gives DateTime.MinValue instead of throwing.
                return System.DateTime.MinValue;
            }
            // Other invalid components, such as month 13 or hour 24, make the DateTime constructor
            // throw ArgumentOutOfRangeException.
            return new System.DateTime(Year, Month, Day, Hour, Minute, Second, Milliseconds);
        }
    }

    public struct JOB_ATMOSPHERE_INFO
    {
        public double dPressure;
        public double dTemperature;
        public double dPPM;
    }

    public struct JOB_BENCHMYROVER_OFFSET
    {
    }

    public struct JOB_CONTROLLER_INFO
    {
        public string wzControllerDeviceId;
    }

    public struct JOB_CUTFILL
    {
    }

    public struct JOB_CUTFILL_TOLERANCE
    {
    }

    /// <summary>
    /// Holds the same values as FxlCodeSymbol under wz names; each of rotation, scale and the three
    /// dimensions has a fixed flag, a value and a parameter name.
    /// </summary>
    public struct JOB_DATA_SYMBOL
    {
        public string wzName;
        public string wzDescription;
        public string wzSymbolName;
        public string wzDimensioning;
        public uint dwColor;
        public bool bRotationValueFixed;
        public double dRotationValue;
        public string wzRotationValueParamName;
        public bool bScaleValueFixed;
        public double dScaleValue;
        public string wzScaleValueParamName;
        public bool bDimensionOneValueFixed;
        public double dDimensionOneValue;
        public string wzDimensionOneValueParamName;
        public bool bDimensionTwoValueFixed;
        public double dDimensionTwoValue;
        public string wzDimensionTwoValueParamName;
        public bool bDimensionThreeValueFixed;
        public double dDimensionThreeValue;
        public string wzDimensionThreeValueParamName;
    }

    public struct JOB_DESIGN_POINT
    {
    }

    public struct JOB_DESIGN_SURFACE_INFO
    {
    }

    public struct JOB_DRTARGET_OFFSET
    {
    }

    public struct JOB_GPS_RAW_DATA
    {
        public double dLatitude;
        public double dLongitude;
        public double dHeight;
    }

    public struct JOB_GPS_RAW_DOP_DATA
    {
    }

    public struct JOB_GPS_TIME_DATA
    {
    }

    public struct JOB_INS_DATA
    {
    }

    public struct JOB_INSPECTION_ID
    {
        public Guid gInspectionID;
    }

    public struct JOB_INSPECTION_INFO
    {
        public Guid gInspectionDesignPointID;
    }

    public struct JOB_INSPECTION_RESULT
    {
        public uint iCollectionId;
        public uint iCriterionId;
    }

    public struct JOB_INSPECTION_RESULT_GROUP
    {
        /// <summary>
        /// Uses the same result enum as SyncDataPoint.InspectionResultType.
        /// </summary>
        public jobInspectionResultType eInspectionResult;
        public Guid gSyncId;
        public string wzPhotos;
        public string wzNote;
    }

    /// <summary>
    /// Pairs an issue id with a sent flag and a SYSTEMTIME that reads back as DateTime.MinValue
    /// when zeroed.
    /// </summary>
    public struct JOB_INSPECTION_RESULT_ISSUE
    {
        public Guid gIssueId;
        public bool bSentToServer;
        public SYSTEMTIME issueDateTime;
    }

    /// <summary>
    /// Links one photo file name to the issue id it was uploaded under.
    /// </summary>
    public struct JOB_INSPECTION_RESULT_ISSUE_PHOTO
    {
        public string wzPhoto;
        public Guid gPhotoIssueId;
        public SYSTEMTIME issueDateTime;
    }

    public struct JOB_LINKED_RESULT_ID
    {
        public Guid gInspectionID;
    }

    public struct JOB_NETWORK_MEASUREMENT_INFO
    {
        public ushort iNumRounds;
        public ushort iFaceOrder;
    }

    public struct JOB_OFFSET_INFO
    {
    }

    /// <summary>
    /// Sequential layout with Unicode strings, so wzName marshals as UTF-16 ahead of eLevel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct JOB_OPERATOR_INFO
    {
        public string wzName;
        public jobOperatorLevels eLevel;
    }

    public struct JOB_POINT_RECORD_TYPE
    {
        public jobPointRecType ePointRecType;
        public jobPointSubType ePointRecSubType;
        public jobPrecisionType ePointPrecisionType;

        /// <summary>
        /// Sets all three type fields at once.
        /// </summary>
        public JOB_POINT_RECORD_TYPE(jobPointRecType recType, jobPointSubType subType, jobPrecisionType precisionType)
        {
            ePointRecType = recType;
            ePointRecSubType = subType;
            ePointPrecisionType = precisionType;
        }
    }

    public struct JOB_POINT_TARGET_INFO
    {
    }

    public struct JOB_RECEIVER_INFO
    {
    }

    public struct JOB_REFERENCE_LINE_INFO
    {
    }

    public struct JOB_REPETITION_SHOT
    {
        public double dHA;
        public double dVA;
        public double dSD;
        public double dHAError;
        public double dVAError;
        public double dSDError;
        public jobTSFaceType eFaceType;
        /// <summary>
        /// A SYSTEMTIME, with the same zeroed-time rule as the other records.
        /// </summary>
        public SYSTEMTIME gpsTime;
    }

    public struct JOB_ROADWAY_FEATURE
    {
    }

    public struct JOB_STAKEOUT_HINGEPT
    {
    }

    public struct JOB_STAKEOUT_REFPT
    {
    }

    public struct JOB_STATIONOFFSET
    {
        public double dStation;
    }

    public struct JOB_TILT_DATA
    {
    }

    public struct JOB_TOPOFSTAKE_ELV
    {
    }

    public struct JOB_TOTAL_STATION_ACCURACY
    {
    }

    /// <summary>
    /// Every field is a string, marshalled as UTF-16 in declared order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct JOB_TOTAL_STATION_INFO
    {
        public string wzHorzAngleAccuracy;
        public string wzVertAngleAccuracy;
        public string wzModel;
        public string wzSerialNumber;
        public string wzFirmwareVersion;
    }

    public struct JOB_TS_RAW_DATA
    {
    }

    /// <summary>
    /// Starts with the same three type fields as JOB_POINT_RECORD_TYPE, then holds design and
    /// measured coordinates side by side.
    /// </summary>
    public struct JOB_TS_SETUP_POINT
    {
        public jobPointRecType ePointRecType;
        public jobPointSubType ePointRecSubType;
        public jobPrecisionType ePointPrecisionType;
        public string wzPointName;
        public string wzPointDescription;
        public double dDesignN;
        public double dDesignE;
        public double dDesignElv;
        public double dMeasuredN;
        public double dMeasuredE;
        public double dMeasuredElv;
        public double dHA;
        public double dVA;
        public double dSD;
        public double dTargetHeight;
        public double dInstrumentHeight;
        public SYSTEMTIME gpsTime;
    }

    public struct JOB_TS_SETUP_POINT_DRTARGET_OFFSET
    {
    }

    public struct JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO
    {
    }

    /// <summary>
    /// Sequential Unicode layout: the numeric fields come before the UTF-16 prism name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct JOB_TS_SETUP_POINT_TARGET_INFO
    {
        public jobPrismType ePrismType;
        public double dPrismConstant;
        public double dPrismOffset;
        public double dTargetHeight;
        public string wzCustomPrismName;
    }

    public struct JOB_UTILITY_LOCATOR_DATA
    {
        public string sRawRadioData;
        public double dDepth;
        public double dFaultFindSignal;
        public double dLocateCurrent;
        public double dPhase;
        public double dSignalStrength;
        public double dGain;
        public double dFrequencyInHz;
        public int iCurrentDirection;
        public int iMode;
        public int iFileIndex;
        public bool bAdjustedElevation;
    }

    public struct JOB_VCL_OBJ_PROPS
    {
        public string wzNetworkName;
        public string wzRunName;
        public string wzStructureName;
        public string wzStructureType;
        public string wzAdditionalData;
    }

    /// <summary>
    /// Two ids: an object id and a project id.
    /// </summary>
    public struct JOB_VCL_OBJ_REF
    {
        public Guid gObject;
        public Guid gProject;
    }

    public struct JOB_WORKORDER_INFO
    {
    }
}
