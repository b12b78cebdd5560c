/*
 * Declares the interop shapes JobDataMarshaller exchanges with native job data. These include
 * single-int wrapper structs, enums whose extra members are aliases of other values, sequential
 * Unicode structs whose strings cross as pointers to null-terminated UTF-16 text, and a table of
 * function-pointer callbacks. LocatorDataBuffer.CopyTo is the only method, and it moves a locator
 * buffer's values into a JOB_UTILITY_LOCATOR_DATA that the caller passes by ref and that is filled
 * in place.
 */
using System;
using System.Runtime.InteropServices;
using Brimeto.TELMELIX.Framework.Data;
internal static partial class JobDataMarshaller
{
    internal partial struct LocatorDataBuffer
    {
        /// <summary>
        /// Copies each numeric field one-to-one. Only the raw radio data needs conversion from a
        /// pointer to a string.
        /// </summary>
        public void CopyTo(ref JOB_UTILITY_LOCATOR_DATA data)
        {
            // A zero pointer yields string.Empty rather than null. Otherwise the pointer is read
            // as null-terminated UTF-16, so that memory must stay valid until this line runs.
            data.sRawRadioData = (RawRadioDataPointer == IntPtr.Zero) ? string.Empty : Marshal.PtrToStringUni(RawRadioDataPointer);
            data.dDepth = Depth;
            data.dFaultFindSignal = FaultFindSignal;
            data.dLocateCurrent = LocateCurrent;
            data.dPhase = Phase;
            data.dSignalStrength = SignalStrength;
            data.dGain = Gain;
            data.dFrequencyInHz = FrequencyInHz;
            data.iCurrentDirection = CurrentDirection;
            data.iMode = Mode;
            data.iFileIndex = FileIndex;
            data.bAdjustedElevation = AdjustedElevation;
        }
    }
    /// <summary>
    /// Each wrapper holds one int, giving int values of different roles distinct types so one
    /// cannot be passed where another is expected.
    /// </summary>
    public struct DataSession
    {
        public int Value;
    }
    public struct DataSetObject
    {
        public int Value;
    }
    public struct FeatureSession
    {
        public int Value;
    }
    public struct IntRecordD
    {
        public int Value;
    }
    public struct IntRecordE
    {
        public int Value;
    }
    public struct IntRecordF
    {
        public int Value;
    }
    public struct IntRecordG
    {
        public int Value;
    }
    public struct IntRecordH
    {
        public int Value;
    }
    public struct IntRecordI
    {
        public int Value;
    }
    public struct InspectionCriteriaCollections
    {
        public int Value;
    }
    public struct BlockSession
    {
        public int Value;
    }
    public struct IntRecordL
    {
        public int Value;
    }
    /// <summary>
    /// Backed by short, so it takes two bytes. Unspecified (-1) is the only negative member, and 0
    /// through 2 have no name.
    /// </summary>
    internal enum ResultCode : short
    {
        Unspecified = -1,
        First = 3,
        Second = 4,
        Third = 5,
        Fourth = 6,
    }
    /// <summary>
    /// The data-kind names are aliases of Level values; for example, String and Level3 are both 3,
    /// so formatting 3 may print either name. Level0, Level9 and Level10 have no alias.
    /// </summary>
    public enum LevelOption
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9,
        Level10 = 10,
        Double = Level1,
        Integer = Level2,
        String = Level3,
        File = Level4,
        Photo = Level5,
        List = Level6,
        Date = Level7,
        Time = Level8,
    }
    /// <summary>
    /// INTL_FOOT equals Alternate (1) and METER equals Tertiary (2). Normal (0) is the default
    /// value.
    /// </summary>
    public enum ModeKind
    {
        Normal = 0,
        Alternate = 1,
        Tertiary = 2,
        INTL_FOOT = Alternate,
        METER = Tertiary,
    }
    public enum ToggleState
    {
        Disabled = 0,
        Enabled = 1,
        GONS = Enabled,
    }
    public enum PriorityLevel
    {
        Low = 0,
        Medium = 1,
        High = 2,
        STATION_DECIMAL = Medium,
        STATION_FEET_1000 = High,
    }
    /// <summary>
    /// Numbering starts at 1, so a zeroed field of this type, such as in a default JobFileInfo,
    /// holds 0, which matches no member.
    /// </summary>
    public enum SourceKind
    {
        Primary = 1,
        Secondary = 2,
        Tertiary = 3,
        Quaternary = 4,
        US_OH_NORTH = Primary,
        US_OH_SOUTH = Secondary,
        US_LL = Tertiary,
        INTL = Quaternary,
    }
    /// <summary>
    /// Sequential layout keeps declaration order. Each LPWStr string crosses as a UTF-16 pointer,
    /// and the plain bool uses default struct marshaling as a 4-byte Win32 BOOL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LocatorFileEntry
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Category;
        public bool IncludeInSurface;
        public uint Color;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Layer;
    }
    /// <summary>
    /// The first five fields repeat LocatorFileEntry's fields in the same order, so the two layouts
    /// agree up to Layer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ExtendedFileEntry
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Category;
        public bool IncludeInSurface;
        public uint Color;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Layer;
        public bool ReverseDirection;
        public bool IsBreakline;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FieldLineStyle;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LineStyleName;
        public double LineStyleScale;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct JobFileInfo
    {
        /// <summary>
        /// SYSTEMTIME is embedded by value at the start of the struct.
        /// </summary>
        public SYSTEMTIME Timestamp;
        public int Index;
        public int AzimuthFormat;
        public int Phase;
        public int CoordinateOrder;
        public double Strength;
        /// <summary>
        /// These four int-backed enum fields each marshal as a 32-bit integer.
        /// </summary>
        public ModeKind DistanceUnits;
        public ToggleState AngleUnits;
        public PriorityLevel StationFormat;
        public SourceKind GridCoordinate;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HandleHolder
    {
        public IntPtr Handle;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NameBuffer
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LineCode;
    }
    public struct LabeledOption
    {
        public string Label;
        public string Description;
        public LevelOption Option;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OperatorHandle
    {
        public IntPtr Handle;
        /// <summary>
        /// Carries the handle together with its operator level in one marshaled record.
        /// </summary>
        public jobOperatorLevels Level;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RecordBuffer
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LineStyleName;
        public uint Color;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TableBuffer
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Description;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string UnitReference;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string UnitLength;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string PatternType;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ColorXml;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string PatternXml;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ObjectReference
    {
        /// <summary>
        /// The object reference is embedded by value rather than through a pointer.
        /// </summary>
        public JOB_VCL_OBJ_REF Object;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Description;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BlockEntryBuffer
    {
        public uint CollectionId;
        /// <summary>
        /// The Guid is stored inline as 16 bytes between the id and the strings.
        /// </summary>
        public Guid CriterionGuid;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Text;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Path;
    }
    /// <summary>
    /// All five delegates share the (uint, nint, nint) signature but are distinct types, so each
    /// CallbackTable slot accepts only its own type.
    /// </summary>
    public delegate void PrimaryCallback(uint code, nint arg1, nint arg2);
    public delegate void RecordDataCallback(uint code, nint arg1, nint arg2);
    public delegate void RecordEndCallback(uint code, nint arg1, nint arg2);
    public delegate void QuaternaryCallback(uint code, nint arg1, nint arg2);
    public delegate void QuinaryCallback(uint code, nint arg1, nint arg2);
    /// <summary>
    /// Each delegate field marshals as an unmanaged function pointer. The delegates must stay
    /// referenced on the managed side for as long as native code may call them, or the garbage
    /// collector can reclaim them behind the pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CallbackTable
    {
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public PrimaryCallback OnPointRecord;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public RecordDataCallback OnPolylineHeader;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public RecordEndCallback OnPolylineSegment;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public QuaternaryCallback OnError;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public QuinaryCallback OnComplete;
        /// <summary>
        /// Context is an opaque pointer carried alongside the callbacks.
        /// </summary>
        public IntPtr Context;
    }
}
