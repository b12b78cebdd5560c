/*
 * Reads a job file through native record callbacks and gathers the records into managed lists and
 * dictionaries. Install wraps this host in a GCHandle, passes it as the context pointer, registers
 * three static handlers and runs the read. Each handler turns the context back into the host,
 * marshals the record into a managed struct and passes it to an instance method. Points are
 * indexed by record id, polylines by their line id, and segments are attached to a polyline that
 * was already collected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal class CallbackHost {
	private JobDataMarshaller.CallbackTable callbacks;

	/// <summary>
	/// Counts every segment callback, including segments that were dropped because their polyline
	/// was not found.
	/// </summary>
	public int SegmentCount;

	public List<JobDataMarshaller.ProjectHandle> Records = new List<JobDataMarshaller.ProjectHandle>();
	/// <summary>
	/// Keyed by the record id the callback reported; Dictionary.Add throws on a repeated id, after
	/// the point has already been appended to Records.
	/// </summary>
	public Dictionary<uint, JobDataMarshaller.ProjectHandle> RecordsById = new Dictionary<uint, JobDataMarshaller.ProjectHandle>();
	/// <summary>
	/// Keyed by the header's LineId rather than its record id, because segments find their polyline
	/// through LineId.
	/// </summary>
	public Dictionary<uint, ItemContainer> ObjectsByKey = new Dictionary<uint, ItemContainer>();
	public List<ItemContainer> Objects = new List<ItemContainer>();
	public CallbackHost() {
		callbacks.OnPointRecord = new JobDataMarshaller.PrimaryCallback(HandlePointRecord);
		callbacks.OnPolylineHeader = new JobDataMarshaller.RecordDataCallback(HandlePolylineHeader);
		callbacks.OnPolylineSegment = new JobDataMarshaller.RecordEndCallback(HandlePolylineSegment);
		callbacks.OnError = null;
		callbacks.OnComplete = null;
	}

	/// <summary>
	/// Returns the result of JobReadFile; the callbacks are removed and the handle freed even if
	/// the read throws.
	/// </summary>
	public bool Install(JobDataMarshaller.DataSession session) {
		JobDataMarshaller.PrimaryCallback pointCallback = default(JobDataMarshaller.PrimaryCallback);
		JobDataMarshaller.RecordDataCallback headerCallback = default(JobDataMarshaller.RecordDataCallback);
		JobDataMarshaller.RecordEndCallback segmentCallback = default(JobDataMarshaller.RecordEndCallback);
		bool result = false;
		// A normal handle keeps this host alive and lets the static handlers recover it from the
		// IntPtr context.
		GCHandle handle = GCHandle.Alloc(this);
		try {
			callbacks.Context = (IntPtr)handle;
			pointCallback = new JobDataMarshaller.PrimaryCallback(HandlePointRecord);
			headerCallback = new JobDataMarshaller.RecordDataCallback(HandlePolylineHeader);
			segmentCallback = new JobDataMarshaller.RecordEndCallback(HandlePolylineSegment);
			JobDataMarshaller.JobAddReadRecordCallbackFunctions(session, pointCallback, headerCallback, segmentCallback, null, null, callbacks.Context);
			result = JobDataMarshaller.JobReadFile(session);
		} finally {
			// Passing the same delegate locals again keeps them reachable until the read has
			// finished.
			JobDataMarshaller.JobRemoveReadRecordCallbackFunctions(session, pointCallback, headerCallback, segmentCallback, null, null, callbacks.Context);
			if (handle.IsAllocated) {
				handle.Free();
			}
		}
		return result;
	}

	/// <summary>
	/// With a zero context no host can be recovered, so the record is ignored.
	/// </summary>
	private static void HandlePointRecord(uint recordId, IntPtr record, IntPtr context) {
		if (context != IntPtr.Zero) {
			CallbackHost host = (CallbackHost)((GCHandle)context).Target;
			// PtrToStructure copies the native record into a managed value, which CopyTo then
			// transfers into a ProjectHandle.
			JobDataMarshaller.PartWrapper wrapper = (JobDataMarshaller.PartWrapper)Marshal.PtrToStructure(record, typeof(JobDataMarshaller.PartWrapper));
			JobDataMarshaller.ProjectHandle point = new JobDataMarshaller.ProjectHandle();
			wrapper.CopyTo(ref point);
			host.AddPoint(recordId, ref point);
		}
	}

	private static void HandlePolylineHeader(uint recordId, IntPtr record, IntPtr context) {
		if (context != IntPtr.Zero) {
			CallbackHost host = (CallbackHost)((GCHandle)context).Target;
			JobDataMarshaller.BlockAccessor accessor = (JobDataMarshaller.BlockAccessor)Marshal.PtrToStructure(record, typeof(JobDataMarshaller.BlockAccessor));
			JobDataMarshaller.BlockBuffer header = default(JobDataMarshaller.BlockBuffer);
			accessor.CopyTo(ref header);
			host.AddPolyline(recordId, ref header);
		}
	}

	private static void HandlePolylineSegment(uint recordId, IntPtr record, IntPtr context) {
		if (context != IntPtr.Zero) {
			CallbackHost host = (CallbackHost)((GCHandle)context).Target;
			JobDataMarshaller.CountAccessor accessor = (JobDataMarshaller.CountAccessor)Marshal.PtrToStructure(record, typeof(JobDataMarshaller.CountAccessor));
			JobDataMarshaller.CountBuffer segment = default(JobDataMarshaller.CountBuffer);
			accessor.CopyTo(ref segment);
			host.AddSegment(recordId, ref segment);
		}
	}

	private void AddPoint(uint recordId, ref JobDataMarshaller.ProjectHandle point) {
		// The list and the dictionary share this newly constructed instance rather than the one
		// passed by reference.
		JobDataMarshaller.ProjectHandle copy = new JobDataMarshaller.ProjectHandle(point);
		Records.Add(copy);
		RecordsById.Add(recordId, copy);
	}

	private void AddPolyline(uint recordId, ref JobDataMarshaller.BlockBuffer header) {
		ItemContainer polyline = new ItemContainer(recordId, header);
		Objects.Add(polyline);
		// A repeated LineId throws here, after the polyline has already been added to Objects.
		ObjectsByKey.Add(header.LineId, polyline);
	}

	private void AddSegment(uint recordId, ref JobDataMarshaller.CountBuffer segment) {
		ItemContainer polyline = null;
		// A segment whose LineId has no header yet is dropped, so headers must be reported before
		// their segments.
		if (ObjectsByKey.ContainsKey(segment.LineId)) {
			polyline = ObjectsByKey[segment.LineId];
		}
		if (polyline != null) {
			polyline.AddSegment(segment);
		}
		SegmentCount++;
	}
}
