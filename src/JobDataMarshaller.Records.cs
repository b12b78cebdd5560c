/*
 * Converts job records between managed structs holding .NET strings and sequential-layout structs
 * holding pointers to UTF-16 copies in the unmanaged HGlobal heap. Three private helpers carry
 * every string field: ToNative allocates a copy, FromNative reads one back, and FreeNative
 * releases it and zeroes the field. A marshalling struct's constructor allocates one block per
 * non-null string field, and those blocks stay allocated until released. Because these are
 * structs, a copy shares the same pointers, and FreeNative zeroes only the fields of the instance
 * it is called on. Enums, numbers, Guids and SYSTEMTIME values are copied directly in both
 * directions.
 */
using System;
using System.Runtime.InteropServices;
using Brimeto.TELMELIX.Framework.Data;

// The managed records and their unmanaged forms. Each marshalling struct is built from its record,
// copied back with CopyTo, and its UTF-16 strings are released with Free.
internal static partial class JobDataMarshaller
{
    /// <summary>
    /// Allocates a null-terminated UTF-16 copy of s in the HGlobal heap. A null string yields
    /// IntPtr.Zero and allocates nothing. Every non-zero result stays allocated until it is passed
    /// to FreeNative.
    /// </summary>
    private static IntPtr ToNative(string s)
    {
        return Marshal.StringToHGlobalUni(s);
    }

    /// <summary>
    /// Reads UTF-16 characters up to the terminator. Zero maps to string.Empty rather than null, so
    /// a null field sent through ToNative comes back empty. For example, Description = null
    /// round-trips as "".
    /// </summary>
    private static string FromNative(IntPtr p)
    {
        return (p == IntPtr.Zero) ? string.Empty : Marshal.PtrToStringUni(p);
    }

    /// <summary>
    /// FreeHGlobal does nothing for IntPtr.Zero, so freeing a field that held a null string, or
    /// freeing the same field twice through this method, is harmless.
    /// </summary>
    private static void FreeNative(ref IntPtr p)
    {
        Marshal.FreeHGlobal(p);
        // Zeroing through the ref makes a repeated Free a no-op, and a later FromNative on the
        // field then reads an empty string instead of released memory.
        p = IntPtr.Zero;
    }

    // A point's record.
    public struct ProjectHandle
    {
        /// <summary>
        /// Name and Description cross to native code through PartWrapper as HGlobal UTF-16 copies.
        /// </summary>
        public string Name;
        public string Description;
        public jobDataGroup DataGroup;
        /// <summary>
        /// Travels as a raw tick count through PartWrapper, so only the instant's ticks survive the
        /// round trip.
        /// </summary>
        public DateTime Timestamp;
        public double Easting;
        public double Northing;
        public double Elevation;

        /// <summary>
        /// A single struct assignment copies every field at once. The string fields end up sharing
        /// references, which .NET string immutability makes harmless.
        /// </summary>
        public ProjectHandle(ProjectHandle other)
        {
            this = other;
        }
    }

    // A polyline header.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BlockBuffer
    {
        public uint LineId;
        public double StartStation;
        /// <summary>
        /// BlockAccessor turns this into an unmanaged pointer. After a round trip, a null here
        /// reads back as an empty string.
        /// </summary>
        public string FirstPointName;
        public string Description;
        public jobDataGroup DataGroup;
        /// <summary>
        /// Copied as a whole SYSTEMTIME in both directions with no conversion, unlike
        /// ProjectHandle.Timestamp, which is reduced to ticks.
        /// </summary>
        public SYSTEMTIME CreatedTime;
    }

    // A polyline segment: TypeFlags is 1 line, 2 arc, |16 arc turns left.
    public struct CountBuffer
    {
        public uint LineId;
        /// <summary>
        /// CountAccessor copies the flags unchanged. No code here decodes or checks them, so a
        /// combined value such as 2|16 = 18 passes through as is.
        /// </summary>
        public int TypeFlags;
        public string EndPointName;
        /// <summary>
        /// Y is declared before X here and in CountAccessor. Keep both field orders matched when
        /// editing either struct.
        /// </summary>
        public double RadiusPointY;
        public double RadiusPointX;

        /// <summary>
        /// Copies every field in one assignment. EndPointName becomes a shared reference to the
        /// same immutable string.
        /// </summary>
        public CountBuffer(CountBuffer other)
        {
            this = other;
        }
    }

    /// <summary>
    /// Nothing in this type limits the three fields to clock ranges; each uint accepts any value
    /// from 0 upward.
    /// </summary>
    public struct TimeValue
    {
        public uint Hour;
        public uint Minute;
        public uint Second;
    }

    // PartWrapper, BlockAccessor and CountAccessor are read whole from the callbacks' pointers,
    // so they hold blittable fields only.
    [StructLayout(LayoutKind.Sequential)]
    public struct PartWrapper
    {
        /// <summary>
        /// Pointers returned by ToNative, or IntPtr.Zero when the source string was null.
        /// </summary>
        public IntPtr Name;
        public IntPtr Description;
        /// <summary>
        /// The enum travels as its int value so the struct keeps blittable fields. CopyTo casts it
        /// back, so every enum value that fits in an int round-trips.
        /// </summary>
        public int DataGroup;
        /// <summary>
        /// DateTime is not blittable, so the timestamp crosses as its Ticks count in 100-nanosecond
        /// units.
        /// </summary>
        public long TimestampTicks;
        public double Easting;
        public double Northing;
        public double Elevation;

        /// <summary>
        /// Allocates up to two HGlobal blocks, one for each non-null string. Whoever holds this
        /// struct's pointers owns those blocks.
        /// </summary>
        public PartWrapper(ProjectHandle source)
        {
            Name = ToNative(source.Name);
            Description = ToNative(source.Description);
            DataGroup = (int)source.DataGroup;
            TimestampTicks = source.Timestamp.Ticks;
            Easting = source.Easting;
            Northing = source.Northing;
            Elevation = source.Elevation;
        }

        /// <summary>
        /// Rebuilds the record from the pointers without freeing them, so it can run more than once
        /// on the same instance with the same result.
        /// </summary>
        public void CopyTo(ref ProjectHandle target)
        {
            target.Name = FromNative(Name);
            target.Description = FromNative(Description);
            target.DataGroup = (jobDataGroup)DataGroup;
            // new DateTime(long) gives DateTimeKind.Unspecified, so a UTC or Local timestamp keeps
            // its ticks but not its Kind.
            target.Timestamp = new DateTime(TimestampTicks);
            target.Easting = Easting;
            target.Northing = Northing;
            target.Elevation = Elevation;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BlockAccessor
    {
        public uint LineId;
        public double StartStation;
        public IntPtr FirstPointName;
        public IntPtr Description;
        public int DataGroup;
        /// <summary>
        /// SYSTEMTIME is embedded by value, so the time needs no allocation and no conversion.
        /// </summary>
        public SYSTEMTIME CreatedTime;

        /// <summary>
        /// Follows PartWrapper's pattern, except the creation time is copied as a SYSTEMTIME rather
        /// than reduced to ticks. Only the two string fields allocate.
        /// </summary>
        public BlockAccessor(BlockBuffer source)
        {
            LineId = source.LineId;
            StartStation = source.StartStation;
            FirstPointName = ToNative(source.FirstPointName);
            Description = ToNative(source.Description);
            DataGroup = (int)source.DataGroup;
            CreatedTime = source.CreatedTime;
        }

        /// <summary>
        /// Reads both string pointers without releasing them. A zero pointer yields an empty
        /// string, never null.
        /// </summary>
        public void CopyTo(ref BlockBuffer target)
        {
            target.LineId = LineId;
            target.StartStation = StartStation;
            target.FirstPointName = FromNative(FirstPointName);
            target.Description = FromNative(Description);
            target.DataGroup = (jobDataGroup)DataGroup;
            target.CreatedTime = CreatedTime;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CountAccessor
    {
        public uint LineId;
        public int TypeFlags;
        public IntPtr EndPointName;
        public double RadiusPointY;
        public double RadiusPointX;

        /// <summary>
        /// Allocates one HGlobal block for EndPointName unless it is null. The flags and both
        /// radius coordinates are copied directly.
        /// </summary>
        public CountAccessor(CountBuffer source)
        {
            LineId = source.LineId;
            TypeFlags = source.TypeFlags;
            EndPointName = ToNative(source.EndPointName);
            RadiusPointY = source.RadiusPointY;
            RadiusPointX = source.RadiusPointX;
        }

        /// <summary>
        /// Leaves EndPointName allocated, so the native copy stays valid after this call.
        /// </summary>
        public void CopyTo(ref CountBuffer target)
        {
            target.LineId = LineId;
            target.TypeFlags = TypeFlags;
            target.EndPointName = FromNative(EndPointName);
            target.RadiusPointY = RadiusPointY;
            target.RadiusPointX = RadiusPointX;
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DataSetParam
    {
        public IntPtr Label;
        public IntPtr Description;
        public LevelOption Option;

        /// <summary>
        /// Allocates Label and Description. Pair each construction with one Free on an instance
        /// that still holds the pointers, since a copied struct shares them and Free zeroes only
        /// its own fields.
        /// </summary>
        public DataSetParam(LabeledOption source)
        {
            Label = ToNative(source.Label);
            Description = ToNative(source.Description);
            Option = source.Option;
        }

        /// <summary>
        /// Reading does not consume the pointers. After Free, both fields are zero, and CopyTo then
        /// yields an empty Label and Description.
        /// </summary>
        public void CopyTo(ref LabeledOption target)
        {
            target.Label = FromNative(Label);
            target.Description = FromNative(Description);
            target.Option = Option;
        }

        /// <summary>
        /// Releases both blocks and zeroes the fields, so a second call does nothing.
        /// </summary>
        public void Free()
        {
            FreeNative(ref Label);
            FreeNative(ref Description);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DataSetPointProperties
    {
        /// <summary>
        /// The bool crosses as an int, 1 for true and 0 for false. CopyTo treats any non-zero value
        /// as true, so a native 2 also reads back as true.
        /// </summary>
        public int IncludeInSurfaceFlag;
        public uint Color;
        public IntPtr CategoryPtr;
        public IntPtr LayerPtr;
        public IntPtr NamePtr;

        /// <summary>
        /// Allocates up to three blocks, for Category, Layer and Name. The surface flag and Color
        /// need no allocation.
        /// </summary>
        public DataSetPointProperties(LocatorFileEntry source)
        {
            IncludeInSurfaceFlag = source.IncludeInSurface ? 1 : 0;
            Color = source.Color;
            CategoryPtr = ToNative(source.Category);
            LayerPtr = ToNative(source.Layer);
            NamePtr = ToNative(source.Name);
        }

        /// <summary>
        /// Turns the int flag back into a bool and reads the three strings without freeing them.
        /// </summary>
        public void CopyTo(ref LocatorFileEntry target)
        {
            target.IncludeInSurface = IncludeInSurfaceFlag != 0;
            target.Color = Color;
            target.Category = FromNative(CategoryPtr);
            target.Layer = FromNative(LayerPtr);
            target.Name = FromNative(NamePtr);
        }

        /// <summary>
        /// Frees the same three pointers the constructor set, and zeroes each one.
        /// </summary>
        public void Free()
        {
            FreeNative(ref CategoryPtr);
            FreeNative(ref LayerPtr);
            FreeNative(ref NamePtr);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DataSetLineProperties
    {
        public IntPtr Name;
        public IntPtr Category;
        public bool IncludeInSurface;
        public uint Color;
        public IntPtr Layer;
        public bool ReverseDirection;
        public bool IsBreakline;
        public IntPtr FieldLineStyle;
        public IntPtr LineStyleName;
        public double LineStyleScale;

        /// <summary>
        /// Allocates up to five HGlobal blocks: Name, Category, Layer, FieldLineStyle and
        /// LineStyleName. The three bools, Color and LineStyleScale are copied directly.
        /// </summary>
        public DataSetLineProperties(ExtendedFileEntry source)
        {
            Name = ToNative(source.Name);
            Category = ToNative(source.Category);
            IncludeInSurface = source.IncludeInSurface;
            Color = source.Color;
            Layer = ToNative(source.Layer);
            ReverseDirection = source.ReverseDirection;
            IsBreakline = source.IsBreakline;
            FieldLineStyle = ToNative(source.FieldLineStyle);
            LineStyleName = ToNative(source.LineStyleName);
            LineStyleScale = source.LineStyleScale;
        }

        /// <summary>
        /// Reads the five string pointers back without releasing them. A pointer that is zero
        /// because it was already freed or was null becomes an empty string.
        /// </summary>
        public void CopyTo(ref ExtendedFileEntry target)
        {
            target.Name = FromNative(Name);
            target.Category = FromNative(Category);
            target.IncludeInSurface = IncludeInSurface;
            target.Color = Color;
            target.Layer = FromNative(Layer);
            target.ReverseDirection = ReverseDirection;
            target.IsBreakline = IsBreakline;
            target.FieldLineStyle = FromNative(FieldLineStyle);
            target.LineStyleName = FromNative(LineStyleName);
            target.LineStyleScale = LineStyleScale;
        }

        /// <summary>
        /// Releases exactly the five pointers the constructor allocated. A string field added to
        /// this struct needs a matching line here, or its block is never released.
        /// </summary>
        public void Free()
        {
            FreeNative(ref Name);
            FreeNative(ref Category);
            FreeNative(ref Layer);
            FreeNative(ref FieldLineStyle);
            FreeNative(ref LineStyleName);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DataSetSymbol
    {
        /// <summary>
        /// Every wz field is an HGlobal UTF-16 pointer. Rotation, scale and the three dimensions
        /// each travel as a bool, a double and a name pointer, and each part is copied
        /// independently of the others.
        /// </summary>
        public IntPtr wzName;
        public IntPtr wzDescription;
        public IntPtr wzSymbolName;
        public IntPtr wzDimensioning;
        public uint dwColor;
        public bool bRotationValueFixed;
        public double dRotationValue;
        public IntPtr wzRotationValueParamName;
        public bool bScaleValueFixed;
        public double dScaleValue;
        public IntPtr wzScaleValueParamName;
        public bool bDimensionOneValueFixed;
        public double dDimensionOneValue;
        public IntPtr wzDimensionOneValueParamName;
        public bool bDimensionTwoValueFixed;
        public double dDimensionTwoValue;
        public IntPtr wzDimensionTwoValueParamName;
        public bool bDimensionThreeValueFixed;
        public double dDimensionThreeValue;
        public IntPtr wzDimensionThreeValueParamName;

        /// <summary>
        /// Allocates up to nine blocks, one for each wz field. Color, the five bools and the five
        /// doubles are copied directly.
        /// </summary>
        public DataSetSymbol(JOB_DATA_SYMBOL source)
        {
            wzName = ToNative(source.wzName);
            wzDescription = ToNative(source.wzDescription);
            wzSymbolName = ToNative(source.wzSymbolName);
            wzDimensioning = ToNative(source.wzDimensioning);
            dwColor = source.dwColor;
            bRotationValueFixed = source.bRotationValueFixed;
            dRotationValue = source.dRotationValue;
            wzRotationValueParamName = ToNative(source.wzRotationValueParamName);
            bScaleValueFixed = source.bScaleValueFixed;
            dScaleValue = source.dScaleValue;
            wzScaleValueParamName = ToNative(source.wzScaleValueParamName);
            bDimensionOneValueFixed = source.bDimensionOneValueFixed;
            dDimensionOneValue = source.dDimensionOneValue;
            wzDimensionOneValueParamName = ToNative(source.wzDimensionOneValueParamName);
            bDimensionTwoValueFixed = source.bDimensionTwoValueFixed;
            dDimensionTwoValue = source.dDimensionTwoValue;
            wzDimensionTwoValueParamName = ToNative(source.wzDimensionTwoValueParamName);
            bDimensionThreeValueFixed = source.bDimensionThreeValueFixed;
            dDimensionThreeValue = source.dDimensionThreeValue;
            wzDimensionThreeValueParamName = ToNative(source.wzDimensionThreeValueParamName);
        }

        /// <summary>
        /// Reads all nine strings back without freeing them, so the native copies stay valid.
        /// </summary>
        public void CopyTo(ref JOB_DATA_SYMBOL target)
        {
            target.wzName = FromNative(wzName);
            target.wzDescription = FromNative(wzDescription);
            target.wzSymbolName = FromNative(wzSymbolName);
            target.wzDimensioning = FromNative(wzDimensioning);
            target.dwColor = dwColor;
            target.bRotationValueFixed = bRotationValueFixed;
            target.dRotationValue = dRotationValue;
            target.wzRotationValueParamName = FromNative(wzRotationValueParamName);
            target.bScaleValueFixed = bScaleValueFixed;
            target.dScaleValue = dScaleValue;
            target.wzScaleValueParamName = FromNative(wzScaleValueParamName);
            target.bDimensionOneValueFixed = bDimensionOneValueFixed;
            target.dDimensionOneValue = dDimensionOneValue;
            target.wzDimensionOneValueParamName = FromNative(wzDimensionOneValueParamName);
            target.bDimensionTwoValueFixed = bDimensionTwoValueFixed;
            target.dDimensionTwoValue = dDimensionTwoValue;
            target.wzDimensionTwoValueParamName = FromNative(wzDimensionTwoValueParamName);
            target.bDimensionThreeValueFixed = bDimensionThreeValueFixed;
            target.dDimensionThreeValue = dDimensionThreeValue;
            target.wzDimensionThreeValueParamName = FromNative(wzDimensionThreeValueParamName);
        }

        /// <summary>
        /// Frees the same nine pointers the constructor set. Adding a string field means adding it
        /// to the constructor, CopyTo and this method together, or its block is never released.
        /// </summary>
        public void Free()
        {
            FreeNative(ref wzName);
            FreeNative(ref wzDescription);
            FreeNative(ref wzSymbolName);
            FreeNative(ref wzDimensioning);
            FreeNative(ref wzRotationValueParamName);
            FreeNative(ref wzScaleValueParamName);
            FreeNative(ref wzDimensionOneValueParamName);
            FreeNative(ref wzDimensionTwoValueParamName);
            FreeNative(ref wzDimensionThreeValueParamName);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LayerDefinition
    {
        public IntPtr Name;
        public IntPtr LineStyleName;
        public uint Color;

        /// <summary>
        /// Allocates Name and LineStyleName. Color is copied as a plain uint.
        /// </summary>
        public LayerDefinition(RecordBuffer source)
        {
            Name = ToNative(source.Name);
            LineStyleName = ToNative(source.LineStyleName);
            Color = source.Color;
        }

        /// <summary>
        /// Reads both strings without releasing them.
        /// </summary>
        public void CopyTo(ref RecordBuffer target)
        {
            target.Name = FromNative(Name);
            target.LineStyleName = FromNative(LineStyleName);
            target.Color = Color;
        }

        /// <summary>
        /// Releases both blocks and zeroes them, so repeating the call is harmless.
        /// </summary>
        public void Free()
        {
            FreeNative(ref Name);
            FreeNative(ref LineStyleName);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LineStyleDefinition
    {
        public IntPtr Name;
        public IntPtr Description;
        public IntPtr UnitReference;
        public IntPtr UnitLength;
        public IntPtr PatternType;
        public IntPtr ColorXml;
        public IntPtr PatternXml;

        /// <summary>
        /// All seven fields are strings, including UnitLength, so one construction can allocate up
        /// to seven blocks.
        /// </summary>
        public LineStyleDefinition(TableBuffer source)
        {
            Name = ToNative(source.Name);
            Description = ToNative(source.Description);
            UnitReference = ToNative(source.UnitReference);
            UnitLength = ToNative(source.UnitLength);
            PatternType = ToNative(source.PatternType);
            ColorXml = ToNative(source.ColorXml);
            PatternXml = ToNative(source.PatternXml);
        }

        /// <summary>
        /// Reads the seven strings back. Any pointer zeroed by Free or left zero by a null source
        /// yields an empty string.
        /// </summary>
        public void CopyTo(ref TableBuffer target)
        {
            target.Name = FromNative(Name);
            target.Description = FromNative(Description);
            target.UnitReference = FromNative(UnitReference);
            target.UnitLength = FromNative(UnitLength);
            target.PatternType = FromNative(PatternType);
            target.ColorXml = FromNative(ColorXml);
            target.PatternXml = FromNative(PatternXml);
        }

        /// <summary>
        /// Frees all seven pointers in declaration order and zeroes each one.
        /// </summary>
        public void Free()
        {
            FreeNative(ref Name);
            FreeNative(ref Description);
            FreeNative(ref UnitReference);
            FreeNative(ref UnitLength);
            FreeNative(ref PatternType);
            FreeNative(ref ColorXml);
            FreeNative(ref PatternXml);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PointRecType
    {
        public jobPointRecType ePointRecType;
        public jobPointSubType ePointRecSubType;
        public jobPrecisionType ePointPrecisionType;

        /// <summary>
        /// Holds only enums, so construction allocates nothing and the struct has no Free to call.
        /// </summary>
        public PointRecType(JOB_POINT_RECORD_TYPE source)
        {
            ePointRecType = source.ePointRecType;
            ePointRecSubType = source.ePointRecSubType;
            ePointPrecisionType = source.ePointPrecisionType;
        }

        /// <summary>
        /// Writes the three enum values straight back with no conversion.
        /// </summary>
        public void CopyTo(ref JOB_POINT_RECORD_TYPE target)
        {
            target.ePointRecType = ePointRecType;
            target.ePointRecSubType = ePointRecSubType;
            target.ePointPrecisionType = ePointPrecisionType;
        }
    }

    // JOB_DESIGN_POINT has no fields, so nothing is copied or released.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DesignPoint2
    {
        public DesignPoint2(JOB_DESIGN_POINT source)
        {
        }

        public void CopyTo(ref JOB_DESIGN_POINT target)
        {
        }

        public void Free()
        {
        }
    }

    // JOB_REFERENCE_LINE_INFO has no fields, so nothing is copied or released.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ReferenceLineInfo2
    {
        public ReferenceLineInfo2(JOB_REFERENCE_LINE_INFO source)
        {
        }

        public void CopyTo(ref JOB_REFERENCE_LINE_INFO target)
        {
        }

        public void Free()
        {
        }
    }

    // JOB_RECEIVER_INFO has no fields, so nothing is copied or released.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GpsReceiverInfo
    {
        public GpsReceiverInfo(JOB_RECEIVER_INFO source)
        {
        }

        public void CopyTo(ref JOB_RECEIVER_INFO target)
        {
        }

        public void Free()
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct StationInfoBuffer
    {
        public IntPtr wzHorzAngleAccuracy;
        public IntPtr wzVertAngleAccuracy;
        public IntPtr wzModel;
        public IntPtr wzSerialNumber;
        public IntPtr wzFirmwareVersion;

        /// <summary>
        /// Five string fields, all converted, so the accuracies and firmware version also travel as
        /// text and can allocate up to five blocks.
        /// </summary>
        public StationInfoBuffer(JOB_TOTAL_STATION_INFO source)
        {
            wzHorzAngleAccuracy = ToNative(source.wzHorzAngleAccuracy);
            wzVertAngleAccuracy = ToNative(source.wzVertAngleAccuracy);
            wzModel = ToNative(source.wzModel);
            wzSerialNumber = ToNative(source.wzSerialNumber);
            wzFirmwareVersion = ToNative(source.wzFirmwareVersion);
        }

        /// <summary>
        /// Reads the five strings back without freeing them.
        /// </summary>
        public void CopyTo(ref JOB_TOTAL_STATION_INFO target)
        {
            target.wzHorzAngleAccuracy = FromNative(wzHorzAngleAccuracy);
            target.wzVertAngleAccuracy = FromNative(wzVertAngleAccuracy);
            target.wzModel = FromNative(wzModel);
            target.wzSerialNumber = FromNative(wzSerialNumber);
            target.wzFirmwareVersion = FromNative(wzFirmwareVersion);
        }

        /// <summary>
        /// Releases the five blocks and zeroes each pointer.
        /// </summary>
        public void Free()
        {
            FreeNative(ref wzHorzAngleAccuracy);
            FreeNative(ref wzVertAngleAccuracy);
            FreeNative(ref wzModel);
            FreeNative(ref wzSerialNumber);
            FreeNative(ref wzFirmwareVersion);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ControllerWrapper
    {
        public IntPtr wzControllerDeviceId;

        /// <summary>
        /// Allocates one block for the device id unless it is null.
        /// </summary>
        public ControllerWrapper(JOB_CONTROLLER_INFO source)
        {
            wzControllerDeviceId = ToNative(source.wzControllerDeviceId);
        }

        public void CopyTo(ref JOB_CONTROLLER_INFO target)
        {
            // A zero pointer here reads back as an empty id, not null.
            target.wzControllerDeviceId = FromNative(wzControllerDeviceId);
        }

        /// <summary>
        /// Frees the single block and zeroes the field.
        /// </summary>
        public void Free()
        {
            FreeNative(ref wzControllerDeviceId);
        }
    }

    // JOB_DESIGN_SURFACE_INFO has no fields, so nothing is copied or released.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DesignSurfaceInfo2
    {
        public DesignSurfaceInfo2(JOB_DESIGN_SURFACE_INFO source)
        {
        }

        public void CopyTo(ref JOB_DESIGN_SURFACE_INFO target)
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal partial struct LocatorDataBuffer
    {
        /// <summary>
        /// A UTF-16 copy of sRawRadioData made by ToNative, so the raw radio data crosses as text.
        /// </summary>
        public IntPtr RawRadioDataPointer;
        public double Depth;
        public double FaultFindSignal;
        public double LocateCurrent;
        public double Phase;
        public double SignalStrength;
        public double Gain;
        public double FrequencyInHz;
        public int CurrentDirection;
        public int Mode;
        public int FileIndex;
        public bool AdjustedElevation;

        /// <summary>
        /// Only RawRadioDataPointer allocates. The numeric readings, the three ints and the bool
        /// are copied directly.
        /// </summary>
        public LocatorDataBuffer(JOB_UTILITY_LOCATOR_DATA source)
        {
            RawRadioDataPointer = ToNative(source.sRawRadioData);
            Depth = source.dDepth;
            FaultFindSignal = source.dFaultFindSignal;
            LocateCurrent = source.dLocateCurrent;
            Phase = source.dPhase;
            SignalStrength = source.dSignalStrength;
            Gain = source.dGain;
            FrequencyInHz = source.dFrequencyInHz;
            CurrentDirection = source.iCurrentDirection;
            Mode = source.iMode;
            FileIndex = source.iFileIndex;
            AdjustedElevation = source.bAdjustedElevation;
        }

        /// <summary>
        /// Releases the one allocated field and zeroes it, so a repeated call does nothing.
        /// </summary>
        public void Free()
        {
            FreeNative(ref RawRadioDataPointer);
        }
    }

    // JOB_STAKEOUT_REFPT has no fields, so nothing is copied or released.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct StakeoutRefPoint
    {
        public StakeoutRefPoint(JOB_STAKEOUT_REFPT source)
        {
        }

        public void CopyTo(ref JOB_STAKEOUT_REFPT target)
        {
        }

        public void Free()
        {
        }
    }

    // JOB_ROADWAY_FEATURE has no fields, so nothing is copied or released.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RoadwayFeature
    {
        public RoadwayFeature(JOB_ROADWAY_FEATURE source)
        {
        }

        public void CopyTo(ref JOB_ROADWAY_FEATURE target)
        {
        }

        public void Free()
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DesignVclReference
    {
        /// <summary>
        /// Guid is a value type, so both identifiers copy by value and construction allocates
        /// nothing.
        /// </summary>
        public Guid gObject;
        public Guid gProject;

        public DesignVclReference(JOB_VCL_OBJ_REF source)
        {
            gObject = source.gObject;
            gProject = source.gProject;
        }

        public void CopyTo(ref JOB_VCL_OBJ_REF target)
        {
            target.gObject = gObject;
            target.gProject = gProject;
        }

        public void Free()
        {
            // No strings: nothing unmanaged to release.
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DesignVclProperties
    {
        public IntPtr wzNetworkName;
        public IntPtr wzRunName;
        public IntPtr wzStructureName;
        public IntPtr wzStructureType;
        public IntPtr wzAdditionalData;

        /// <summary>
        /// Allocates up to five blocks: network, run, structure name, structure type and additional
        /// data.
        /// </summary>
        public DesignVclProperties(JOB_VCL_OBJ_PROPS source)
        {
            wzNetworkName = ToNative(source.wzNetworkName);
            wzRunName = ToNative(source.wzRunName);
            wzStructureName = ToNative(source.wzStructureName);
            wzStructureType = ToNative(source.wzStructureType);
            wzAdditionalData = ToNative(source.wzAdditionalData);
        }

        /// <summary>
        /// Reads the five strings without releasing them.
        /// </summary>
        public void CopyTo(ref JOB_VCL_OBJ_PROPS target)
        {
            target.wzNetworkName = FromNative(wzNetworkName);
            target.wzRunName = FromNative(wzRunName);
            target.wzStructureName = FromNative(wzStructureName);
            target.wzStructureType = FromNative(wzStructureType);
            target.wzAdditionalData = FromNative(wzAdditionalData);
        }

        /// <summary>
        /// Frees the same five pointers the constructor set, and zeroes each one.
        /// </summary>
        public void Free()
        {
            FreeNative(ref wzNetworkName);
            FreeNative(ref wzRunName);
            FreeNative(ref wzStructureName);
            FreeNative(ref wzStructureType);
            FreeNative(ref wzAdditionalData);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct InspectionCriteriaCollection
    {
        /// <summary>
        /// Holds the managed JOB_VCL_OBJ_REF itself rather than a DesignVclReference, and assigns
        /// it directly in both directions.
        /// </summary>
        public JOB_VCL_OBJ_REF Object;
        public IntPtr Name;
        public IntPtr Description;

        /// <summary>
        /// Allocates only Name and Description. The object reference needs no allocation.
        /// </summary>
        public InspectionCriteriaCollection(ObjectReference source)
        {
            Object = source.Object;
            Name = ToNative(source.Name);
            Description = ToNative(source.Description);
        }

        /// <summary>
        /// Reads back the object reference by assignment and the two strings through FromNative.
        /// </summary>
        public void CopyTo(ref ObjectReference target)
        {
            target.Object = Object;
            target.Name = FromNative(Name);
            target.Description = FromNative(Description);
        }

        /// <summary>
        /// Releases the two string blocks. The embedded object reference owns no unmanaged memory.
        /// </summary>
        public void Free()
        {
            FreeNative(ref Name);
            FreeNative(ref Description);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BlockEntryAccessor
    {
        public uint CollectionId;
        public Guid CriterionGuid;
        public IntPtr Text;
        public IntPtr Path;

        /// <summary>
        /// The collection id and criterion Guid copy directly. Text and Path each allocate one
        /// block unless null.
        /// </summary>
        public BlockEntryAccessor(BlockEntryBuffer source)
        {
            CollectionId = source.CollectionId;
            CriterionGuid = source.CriterionGuid;
            Text = ToNative(source.Text);
            Path = ToNative(source.Path);
        }

        /// <summary>
        /// Reads Text and Path back without freeing them.
        /// </summary>
        public void CopyTo(ref BlockEntryBuffer target)
        {
            target.CollectionId = CollectionId;
            target.CriterionGuid = CriterionGuid;
            target.Text = FromNative(Text);
            target.Path = FromNative(Path);
        }

        /// <summary>
        /// Frees Text and Path and zeroes both, so a second call does nothing.
        /// </summary>
        public void Free()
        {
            FreeNative(ref Text);
            FreeNative(ref Path);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct InspectionGroupBuffer
    {
        public jobInspectionResultType eInspectionResult;
        public Guid gSyncId;
        /// <summary>
        /// A single string pointer like wzNote, converted with the same helpers.
        /// </summary>
        public IntPtr wzPhotos;
        public IntPtr wzNote;

        /// <summary>
        /// Allocates up to two blocks, for wzPhotos and wzNote. The result enum and sync Guid are
        /// copied directly.
        /// </summary>
        public InspectionGroupBuffer(JOB_INSPECTION_RESULT_GROUP source)
        {
            eInspectionResult = source.eInspectionResult;
            gSyncId = source.gSyncId;
            wzPhotos = ToNative(source.wzPhotos);
            wzNote = ToNative(source.wzNote);
        }

        /// <summary>
        /// Reads back the enum and Guid directly and the two strings through FromNative, leaving
        /// the blocks allocated.
        /// </summary>
        public void CopyTo(ref JOB_INSPECTION_RESULT_GROUP target)
        {
            target.eInspectionResult = eInspectionResult;
            target.gSyncId = gSyncId;
            target.wzPhotos = FromNative(wzPhotos);
            target.wzNote = FromNative(wzNote);
        }

        /// <summary>
        /// Releases wzPhotos and wzNote and zeroes both fields.
        /// </summary>
        public void Free()
        {
            FreeNative(ref wzPhotos);
            FreeNative(ref wzNote);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct InspectionIssueBuffer
    {
        public Guid gIssueId;
        public bool bSentToServer;
        public SYSTEMTIME issueDateTime;

        /// <summary>
        /// Guid, bool and SYSTEMTIME are all copied by value, so construction allocates nothing for
        /// Free to release.
        /// </summary>
        public InspectionIssueBuffer(JOB_INSPECTION_RESULT_ISSUE source)
        {
            gIssueId = source.gIssueId;
            bSentToServer = source.bSentToServer;
            issueDateTime = source.issueDateTime;
        }

        public void CopyTo(ref JOB_INSPECTION_RESULT_ISSUE target)
        {
            target.gIssueId = gIssueId;
            target.bSentToServer = bSentToServer;
            target.issueDateTime = issueDateTime;
        }

        public void Free()
        {
            // No strings: nothing unmanaged to release.
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct InspectionResult
    {
        public uint iCollectionId;
        public uint iCriterionId;

        /// <summary>
        /// Two uint ids copied directly. There is no unmanaged memory involved.
        /// </summary>
        public InspectionResult(JOB_INSPECTION_RESULT source)
        {
            iCollectionId = source.iCollectionId;
            iCriterionId = source.iCriterionId;
        }

        public void CopyTo(ref JOB_INSPECTION_RESULT target)
        {
            target.iCollectionId = iCollectionId;
            target.iCriterionId = iCriterionId;
        }

        public void Free()
        {
            // No strings: nothing unmanaged to release.
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct InspectionResultPhoto
    {
        public IntPtr wzPhoto;
        public Guid gPhotoIssueId;
        public SYSTEMTIME issueDateTime;

        /// <summary>
        /// Allocates one block for wzPhoto. The issue Guid and time are copied directly.
        /// </summary>
        public InspectionResultPhoto(JOB_INSPECTION_RESULT_ISSUE_PHOTO source)
        {
            wzPhoto = ToNative(source.wzPhoto);
            gPhotoIssueId = source.gPhotoIssueId;
            issueDateTime = source.issueDateTime;
        }

        /// <summary>
        /// Reads wzPhoto back without freeing it.
        /// </summary>
        public void CopyTo(ref JOB_INSPECTION_RESULT_ISSUE_PHOTO target)
        {
            target.wzPhoto = FromNative(wzPhoto);
            target.gPhotoIssueId = gPhotoIssueId;
            target.issueDateTime = issueDateTime;
        }

        /// <summary>
        /// Releases the single photo string and zeroes it.
        /// </summary>
        public void Free()
        {
            FreeNative(ref wzPhoto);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LinkedResultId
    {
        public Guid gInspectionID;

        /// <summary>
        /// One Guid copied by value, so this struct has nothing to free.
        /// </summary>
        public LinkedResultId(JOB_LINKED_RESULT_ID source)
        {
            gInspectionID = source.gInspectionID;
        }

        public void CopyTo(ref JOB_LINKED_RESULT_ID target)
        {
            target.gInspectionID = gInspectionID;
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SetupPointAccessor
    {
        /// <summary>
        /// The same three record-type enums that PointRecType carries, laid out inline here.
        /// </summary>
        public jobPointRecType ePointRecType;
        public jobPointSubType ePointRecSubType;
        public jobPrecisionType ePointPrecisionType;
        /// <summary>
        /// wzPointName and wzPointDescription are the only allocated fields in this struct.
        /// </summary>
        public IntPtr wzPointName;
        public IntPtr wzPointDescription;
        public double dDesignN;
        public double dDesignE;
        public double dDesignElv;
        public double dMeasuredN;
        public double dMeasuredE;
        public double dMeasuredElv;
        /// <summary>
        /// Angles and the slope distance pass through unchanged, with no unit conversion in either
        /// direction.
        /// </summary>
        public double dHA;
        public double dVA;
        public double dSD;
        public double dTargetHeight;
        public double dInstrumentHeight;
        public SYSTEMTIME gpsTime;

        /// <summary>
        /// Allocates up to two blocks, for the point name and description. The enums, all
        /// measurement doubles and gpsTime are copied directly.
        /// </summary>
        public SetupPointAccessor(JOB_TS_SETUP_POINT source)
        {
            ePointRecType = source.ePointRecType;
            ePointRecSubType = source.ePointRecSubType;
            ePointPrecisionType = source.ePointPrecisionType;
            wzPointName = ToNative(source.wzPointName);
            wzPointDescription = ToNative(source.wzPointDescription);
            dDesignN = source.dDesignN;
            dDesignE = source.dDesignE;
            dDesignElv = source.dDesignElv;
            dMeasuredN = source.dMeasuredN;
            dMeasuredE = source.dMeasuredE;
            dMeasuredElv = source.dMeasuredElv;
            dHA = source.dHA;
            dVA = source.dVA;
            dSD = source.dSD;
            dTargetHeight = source.dTargetHeight;
            dInstrumentHeight = source.dInstrumentHeight;
            gpsTime = source.gpsTime;
        }

        /// <summary>
        /// Restores every field, reading the two strings through FromNative without freeing them.
        /// </summary>
        public void CopyTo(ref JOB_TS_SETUP_POINT target)
        {
            target.ePointRecType = ePointRecType;
            target.ePointRecSubType = ePointRecSubType;
            target.ePointPrecisionType = ePointPrecisionType;
            target.wzPointName = FromNative(wzPointName);
            target.wzPointDescription = FromNative(wzPointDescription);
            target.dDesignN = dDesignN;
            target.dDesignE = dDesignE;
            target.dDesignElv = dDesignElv;
            target.dMeasuredN = dMeasuredN;
            target.dMeasuredE = dMeasuredE;
            target.dMeasuredElv = dMeasuredElv;
            target.dHA = dHA;
            target.dVA = dVA;
            target.dSD = dSD;
            target.dTargetHeight = dTargetHeight;
            target.dInstrumentHeight = dInstrumentHeight;
            target.gpsTime = gpsTime;
        }

        /// <summary>
        /// Frees the name and description blocks and zeroes both.
        /// </summary>
        public void Free()
        {
            FreeNative(ref wzPointName);
            FreeNative(ref wzPointDescription);
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SetupTargetBuffer
    {
        public jobPrismType ePrismType;
        public double dPrismConstant;
        public double dPrismOffset;
        public double dTargetHeight;
        public IntPtr wzCustomPrismName;

        /// <summary>
        /// Allocates one block for wzCustomPrismName when it is non-null. The prism type, constant,
        /// offset and target height are copied directly.
        /// </summary>
        public SetupTargetBuffer(JOB_TS_SETUP_POINT_TARGET_INFO source)
        {
            ePrismType = source.ePrismType;
            dPrismConstant = source.dPrismConstant;
            dPrismOffset = source.dPrismOffset;
            dTargetHeight = source.dTargetHeight;
            wzCustomPrismName = ToNative(source.wzCustomPrismName);
        }

        /// <summary>
        /// Reads the custom prism name back without releasing it. A null source name returns as an
        /// empty string.
        /// </summary>
        public void CopyTo(ref JOB_TS_SETUP_POINT_TARGET_INFO target)
        {
            target.ePrismType = ePrismType;
            target.dPrismConstant = dPrismConstant;
            target.dPrismOffset = dPrismOffset;
            target.dTargetHeight = dTargetHeight;
            target.wzCustomPrismName = FromNative(wzCustomPrismName);
        }
    }

    // JOB_WORKORDER_INFO has no fields, so nothing is copied or released.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TsWorkOrderInfo
    {
        public void CopyTo(ref JOB_WORKORDER_INFO target)
        {
        }
    }
}
