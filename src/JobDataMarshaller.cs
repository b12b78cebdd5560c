/*
 * Wraps a native job-data library. Each method converts between a managed record and an interop
 * struct, calls the matching Job-prefixed routine, and returns that routine's bool. Setters build
 * the struct from the caller's record, and most of them call Free on it afterwards. Getters start
 * from a default struct and copy it back into the caller's record. String lookups turn a returned
 * pointer into a UTF-16 string, or into an empty string when the call fails. No state is kept
 * between calls: the session or data-set object is passed straight through on every call.
 */
using System;
using System.Runtime.InteropServices;
using Brimeto.TELMELIX.Framework.Data;

internal static partial class JobDataMarshaller
{
	/// <summary>
	/// Reads the name and value of the data set at index as two strings. On failure both outputs
	/// are empty strings, not null.
	/// </summary>
	public static bool GetDataSetName(DataSession session, int index, out string name, out string value)
	{
		// Both handles start at zero and are filled by reference through the native call. They are
		// only read after it reports success.
		IntPtr nameHandle = IntPtr.Zero;
		IntPtr valueHandle = IntPtr.Zero;
		if (!JobGetDataSetName(session, index, ref nameHandle, ref valueHandle))
		{
			name = string.Empty;
			value = string.Empty;
			return false;
		}
		// PtrToStringUni reads UTF-16 characters up to the first null character. If the call
		// succeeds but leaves a handle at zero, the result is null rather than empty.
		name = Marshal.PtrToStringUni(nameHandle);
		value = Marshal.PtrToStringUni(valueHandle);
		return true;
	}

	public static bool AddDataSetParam(DataSession session, int index, ref LabeledOption record)
	{
		// The constructor packs record into the interop layout, which is passed by reference so
		// the native side reads it in place.
		DataSetParam param = new DataSetParam(record);
		bool result = JobAddDataSetParam(session, index, ref param);
		// Free runs whatever the native call returned, because the outcome is already held in
		// result.
		param.Free();
		return result;
	}

	public static bool GetDataSetParam(DataSession session, int index, int position, ref int count, ref LabeledOption record)
	{
		DataSetParam param = default(DataSetParam);
		// position and count go straight to the native call. count is passed by ref, so it comes
		// back as the native side left it.
		bool result = JobGetDataSetParam(session, index, position, ref count, ref param);
		// The copy runs even when the call fails, so callers should check the returned bool before
		// trusting record.
		param.CopyTo(ref record);
		return result;
	}

	public static bool GetDataSetPointProperties(DataSession session, int index, ref LocatorFileEntry entry)
	{
		DataSetPointProperties properties = default(DataSetPointProperties);
		if (!JobGetDataSetPointProperties(session, index, ref properties))
		{
			// Even when the call fails, the surface flag and colour are still taken from whatever the native
			// call left in the struct, while the three text fields become empty rather than being
			// read from pointers that were never filled.
			entry.IncludeInSurface = Convert.ToBoolean(properties.IncludeInSurfaceFlag);
			entry.Color = properties.Color;
			entry.Category = string.Empty;
			entry.Layer = string.Empty;
			entry.Name = string.Empty;
			return false;
		}
		// Convert.ToBoolean treats any nonzero flag as true, so a flag of 2 gives true, just as 1
		// does.
		entry.IncludeInSurface = Convert.ToBoolean(properties.IncludeInSurfaceFlag);
		entry.Color = properties.Color;
		entry.Category = Marshal.PtrToStringUni(properties.CategoryPtr);
		entry.Layer = Marshal.PtrToStringUni(properties.LayerPtr);
		entry.Name = Marshal.PtrToStringUni(properties.NamePtr);
		return true;
	}

	public static bool SetDataSetPointProperties(DataSession session, int index, ref LocatorFileEntry entry)
	{
		// The struct is built from the caller's entry before the native call, and entry itself is
		// not touched until the call succeeds.
		DataSetPointProperties properties = new DataSetPointProperties(entry);
		if (!JobSetDataSetPointProperties(session, index, ref properties))
		{
			// On failure the struct is freed and entry keeps its original values.
			properties.Free();
			return false;
		}
		// CopyTo comes before Free so the values are read back from the struct before it is
		// released. entry then holds whatever the native side left there.
		properties.CopyTo(ref entry);
		properties.Free();
		return true;
	}

	public static bool GetDataSetLineProperties(DataSession session, int index, ref ExtendedFileEntry entry)
	{
		DataSetLineProperties properties = default(DataSetLineProperties);
		bool result = JobGetDataSetLineProperties(session, index, ref properties);
		properties.CopyTo(ref entry);
		return result;
	}

	public static bool SetDataSetLineProperties(DataSession session, int index, ref ExtendedFileEntry entry)
	{
		DataSetLineProperties properties = new DataSetLineProperties(entry);
		// This mirrors the point setter but never copies back, so entry is unchanged on success
		// and on failure.
		bool result = JobSetDataSetLineProperties(session, index, ref properties);
		properties.Free();
		return result;
	}

	public static bool GetOperatorInfo(FeatureSession session, ref JOB_OPERATOR_INFO info)
	{
		OperatorHandle handle = default(OperatorHandle);
		// handle carries a pointer to the operator's name and the operator's level. The level is
		// copied on both paths, but the name is only read on success.
		if (!JobGetOperatorInfo(session, ref handle))
		{
			info.wzName = string.Empty;
			info.eLevel = handle.Level;
			return false;
		}
		info.wzName = Marshal.PtrToStringUni(handle.Handle);
		info.eLevel = handle.Level;
		return true;
	}

	public static bool GetPointData(FeatureSession session, ref ProjectHandle info)
	{
		PartWrapper wrapper = default(PartWrapper);
		// result is kept so wrapper can be copied into info before returning. The copy happens on
		// failure too.
		bool result = JobGetPointData(session, ref wrapper);
		wrapper.CopyTo(ref info);
		return result;
	}

	public static bool SetPointData(FeatureSession session, ref ProjectHandle info)
	{
		// wrapper is built from info and handed to the native call, and the native result is
		// returned at once.
		PartWrapper wrapper = new PartWrapper(info);
		return JobSetPointData(session, ref wrapper);
	}

	public static bool GetPointRecType(FeatureSession session, ref JOB_POINT_RECORD_TYPE recordType)
	{
		PointRecType buffer = default(PointRecType);
		// This follows the common getter pattern: a default buffer, the native call, an
		// unconditional copy into recordType, then the stored result.
		bool result = JobGetPointRecType(session, ref buffer);
		buffer.CopyTo(ref recordType);
		return result;
	}

	public static bool SetPointRecType(FeatureSession session, ref JOB_POINT_RECORD_TYPE recordType)
	{
		// This setter also returns the native result directly after building the buffer from
		// recordType.
		PointRecType buffer = new PointRecType(recordType);
		return JobSetPointRecType(session, ref buffer);
	}

	/// <summary>
	/// This pushes the design point to the library and then frees the buffer; GetDesignPoint
	/// fetches it.
	/// </summary>
	public static bool SetDesignPoint(FeatureSession session, ref JOB_DESIGN_POINT point)
	{
		DesignPoint2 buffer = new DesignPoint2(point);
		bool result = JobSetDesignPoint(session, ref buffer);
		buffer.Free();
		return result;
	}

	public static bool GetDesignPoint(FeatureSession session, ref JOB_DESIGN_POINT point)
	{
		DesignPoint2 buffer = default(DesignPoint2);
		// The buffer is copied into point even when result is false, which overwrites the caller's
		// design point.
		bool result = JobGetDesignPoint(session, ref buffer);
		buffer.CopyTo(ref point);
		return result;
	}

	public static bool SetReferenceLineInfo(FeatureSession session, ref JOB_REFERENCE_LINE_INFO line)
	{
		ReferenceLineInfo2 buffer = new ReferenceLineInfo2(line);
		// Building the buffer, calling the native routine and then freeing it is the order every
		// freeing setter here follows.
		bool result = JobSetReferenceLineInfo(session, ref buffer);
		buffer.Free();
		return result;
	}

	public static bool GetReferenceLineInfo(FeatureSession session, ref JOB_REFERENCE_LINE_INFO line)
	{
		ReferenceLineInfo2 buffer = default(ReferenceLineInfo2);
		bool result = JobGetReferenceLineInfo(session, ref buffer);
		buffer.CopyTo(ref line);
		return result;
	}

	public static bool SetGpsReceiverInfo(FeatureSession session, ref JOB_RECEIVER_INFO receiver)
	{
		GpsReceiverInfo buffer = new GpsReceiverInfo(receiver);
		// The receiver record is converted and freed the same way. receiver itself is never
		// written to.
		bool result = JobSetGpsReceiverInfo(session, ref buffer);
		buffer.Free();
		return result;
	}

	public static bool GetGpsReceiverInfo(FeatureSession session, ref JOB_RECEIVER_INFO receiver)
	{
		GpsReceiverInfo buffer = default(GpsReceiverInfo);
		bool result = JobGetGpsReceiverInfo(session, ref buffer);
		buffer.CopyTo(ref receiver);
		return result;
	}

	public static bool SetTotalStationInfo(FeatureSession session, ref JOB_TOTAL_STATION_INFO station)
	{
		StationInfoBuffer buffer = new StationInfoBuffer(station);
		bool result = JobSetTotalStationInfo(session, ref buffer);
		buffer.Free();
		return result;
	}

	public static bool GetTotalStationInfo(FeatureSession session, ref JOB_TOTAL_STATION_INFO station)
	{
		StationInfoBuffer buffer = default(StationInfoBuffer);
		// The station getter copies into station whatever the result, like the other getters.
		bool result = JobGetTotalStationInfo(session, ref buffer);
		buffer.CopyTo(ref station);
		return result;
	}

	/// <summary>
	/// Here the getter comes first and the setter below it, the reverse of the design point,
	/// reference line, receiver, station, surface and locator pairs.
	/// </summary>
	public static bool GetPointControllerInfo(FeatureSession session, ref JOB_CONTROLLER_INFO controller)
	{
		ControllerWrapper buffer = default(ControllerWrapper);
		bool result = JobGetPointControllerInfo(session, ref buffer);
		buffer.CopyTo(ref controller);
		return result;
	}

	public static bool SetPointControllerInfo(FeatureSession session, ref JOB_CONTROLLER_INFO controller)
	{
		// The controller setter builds its wrapper from controller and frees it after the native
		// call, matching the other freeing setters.
		ControllerWrapper buffer = new ControllerWrapper(controller);
		bool result = JobSetPointControllerInfo(session, ref buffer);
		buffer.Free();
		return result;
	}

	public static bool SetDesignSurfaceInfo(FeatureSession session, ref JOB_DESIGN_SURFACE_INFO surface)
	{
		DesignSurfaceInfo2 buffer = new DesignSurfaceInfo2(surface);
		// The surface buffer is passed straight to the native call, and that call's result is
		// returned.
		return JobSetDesignSurfaceInfo(session, ref buffer);
	}

	public static bool GetDesignSurfaceInfo(FeatureSession session, ref JOB_DESIGN_SURFACE_INFO surface)
	{
		DesignSurfaceInfo2 buffer = default(DesignSurfaceInfo2);
		bool result = JobGetDesignSurfaceInfo(session, ref buffer);
		buffer.CopyTo(ref surface);
		return result;
	}

	public static bool SetUtilityLocatorData(FeatureSession session, ref JOB_UTILITY_LOCATOR_DATA locatorData)
	{
		LocatorDataBuffer buffer = new LocatorDataBuffer(locatorData);
		// The locator buffer is freed only after its result has been stored.
		bool result = JobSetUtilityLocatorData(session, ref buffer);
		buffer.Free();
		return result;
	}

	public static bool GetUtilityLocatorData(FeatureSession session, ref JOB_UTILITY_LOCATOR_DATA locatorData)
	{
		LocatorDataBuffer buffer = default(LocatorDataBuffer);
		bool result = JobGetUtilityLocatorData(session, ref buffer);
		buffer.CopyTo(ref locatorData);
		return result;
	}

	public static bool GetDataStringValueByID(DataSetObject dataSet, int id, ref string value)
	{
		IntPtr handle = IntPtr.Zero;
		// The lookup is tried up to three times, and the first success returns at once. If
		// attempts 0 and 1 fail and attempt 2 succeeds, three native calls are made. handle is not
		// reset between attempts.
		for (int attempt = 0; attempt < 3; attempt++)
		{
			if (JobGetDataStringValueByID(dataSet, id, ref handle))
			{
				value = Marshal.PtrToStringUni(handle);
				return true;
			}
		}
		// This is reached only after all three attempts fail.
		value = string.Empty;
		return false;
	}

	public static bool GetDataListValueByID(DataSetObject dataSet, int id, ref string value)
	{
		IntPtr handle = IntPtr.Zero;
		// Unlike the string lookup, this one makes a single native call with no retry.
		if (!JobGetDataListValueByID(dataSet, id, ref handle))
		{
			value = string.Empty;
			return false;
		}
		value = Marshal.PtrToStringUni(handle);
		return true;
	}

	public static bool GetDataFileValueByID(DataSetObject dataSet, int id, ref string value)
	{
		IntPtr handle = IntPtr.Zero;
		// Same single-call pattern, keyed by an int id, with an empty string on failure.
		if (!JobGetDataFileValueByID(dataSet, id, ref handle))
		{
			value = string.Empty;
			return false;
		}
		value = Marshal.PtrToStringUni(handle);
		return true;
	}

	public static bool GetDataPhotoValueByID(DataSetObject dataSet, int id, ref string value)
	{
		IntPtr handle = IntPtr.Zero;
		// The photo value is read the same way: a single call, then a UTF-16 read of the handle on
		// success.
		if (!JobGetDataPhotoValueByID(dataSet, id, ref handle))
		{
			value = string.Empty;
			return false;
		}
		value = Marshal.PtrToStringUni(handle);
		return true;
	}

	/// <summary>
	/// This takes an int id and returns through an out parameter, unlike the ByName lookups below,
	/// which take a string key and use ref.
	/// </summary>
	public static bool GetDataStringValueByName(DataSetObject dataSet, int id, out string value)
	{
		IntPtr handle = IntPtr.Zero;
		if (!JobGetDataStringValueByName(dataSet, id, ref handle))
		{
			value = string.Empty;
			return false;
		}
		value = Marshal.PtrToStringUni(handle);
		return true;
	}

	public static bool GetDataListValueByName(DataSetObject dataSet, string key, ref string value)
	{
		IntPtr handle = IntPtr.Zero;
		// key is handed to the native call as given. value is overwritten on both paths.
		if (!JobGetDataListValueByName(dataSet, key, ref handle))
		{
			value = string.Empty;
			return false;
		}
		value = Marshal.PtrToStringUni(handle);
		return true;
	}

	public static bool GetDataFileValueByName(DataSetObject dataSet, string key, ref string value)
	{
		IntPtr handle = IntPtr.Zero;
		// The file lookup by key follows the same shape: an empty string on failure, the decoded
		// pointer on success.
		if (!JobGetDataFileValueByName(dataSet, key, ref handle))
		{
			value = string.Empty;
			return false;
		}
		value = Marshal.PtrToStringUni(handle);
		return true;
	}
}
