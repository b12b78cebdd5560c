using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal class CallbackHost {
	private JobDataMarshaller.CallbackTable callbacks;

	public int ChangeCount;

	public List<JobDataMarshaller.ProjectHandle> Records = new List<JobDataMarshaller.ProjectHandle>();
	public Dictionary<uint, JobDataMarshaller.ProjectHandle> RecordsById = new Dictionary<uint, JobDataMarshaller.ProjectHandle>();
	public Dictionary<uint, ItemContainer> ObjectsByKey = new Dictionary<uint, ItemContainer>();
	public List<ItemContainer> Objects = new List<ItemContainer>();
	public CallbackHost() {
		callbacks.OnProgress = new JobDataMarshaller.PrimaryCallback(HandlePrimaryRecord);
		callbacks.OnStart = new JobDataMarshaller.RecordDataCallback(HandleRecordData);
		callbacks.OnStop = new JobDataMarshaller.RecordEndCallback(HandleRecordEnd);
		callbacks.OnError = null;
		callbacks.OnComplete = null;
	}

	public bool Install(JobDataMarshaller.DataSession VarInterface) {
		JobDataMarshaller.PrimaryCallback varHandlePersonnel = default(JobDataMarshaller.PrimaryCallback);
		JobDataMarshaller.RecordDataCallback varSmartStatus = default(JobDataMarshaller.RecordDataCallback);
		JobDataMarshaller.RecordEndCallback varSurveyConfigWdg = default(JobDataMarshaller.RecordEndCallback);
		bool result = false;
		GCHandle handle = GCHandle.Alloc(this);
		try {
			callbacks.Context = (IntPtr)handle;
			varHandlePersonnel = new JobDataMarshaller.PrimaryCallback(HandlePrimaryRecord);
			varSmartStatus = new JobDataMarshaller.RecordDataCallback(HandleRecordData);
			varSurveyConfigWdg = new JobDataMarshaller.RecordEndCallback(HandleRecordEnd);
			JobDataMarshaller.JobAddReadRecordCallbackFunctions(VarInterface, varHandlePersonnel, varSmartStatus, varSurveyConfigWdg, null, null, callbacks.Context);
			result = JobDataMarshaller.JobReadFile(VarInterface);
		} finally {
			JobDataMarshaller.JobRemoveReadRecordCallbackFunctions(VarInterface, varHandlePersonnel, varSmartStatus, varSurveyConfigWdg, null, null, callbacks.Context);
			if (handle.IsAllocated) {
				handle.Free();
			}
		}
		return result;
	}

	private static void HandlePrimaryRecord(uint VarIDPersonnel, IntPtr VarPersonnelStruct, IntPtr AdditionalMetaData) {
		CallbackHost hh = default(CallbackHost);
		JobDataMarshaller.PartWrapper axmd = default(JobDataMarshaller.PartWrapper);
		JobDataMarshaller.ProjectHandle ethmd = default(JobDataMarshaller.ProjectHandle);
		if (AdditionalMetaData != IntPtr.Zero) {
			hh = (CallbackHost)((GCHandle)AdditionalMetaData).Target;
			axmd = (JobDataMarshaller.PartWrapper)Marshal.PtrToStructure(VarPersonnelStruct, typeof(JobDataMarshaller.PartWrapper));
			ethmd = new JobDataMarshaller.ProjectHandle();
			axmd.CopyTo(ref ethmd);
			hh.AddRecord(VarIDPersonnel, ref ethmd);
		}
	}

	private static void HandleRecordData(uint VarIDPersonnel, IntPtr VarPersonnelStruct, IntPtr AdditionalMetaData) {
		CallbackHost hh = default(CallbackHost);
		JobDataMarshaller.BlockAccessor axmd = default(JobDataMarshaller.BlockAccessor);
		JobDataMarshaller.BlockBuffer axsi = default(JobDataMarshaller.BlockBuffer);
		if (AdditionalMetaData != IntPtr.Zero) {
			hh = (CallbackHost)((GCHandle)AdditionalMetaData).Target;
			axmd = (JobDataMarshaller.BlockAccessor)Marshal.PtrToStructure(VarPersonnelStruct, typeof(JobDataMarshaller.BlockAccessor));
			axsi = default(JobDataMarshaller.BlockBuffer);
			axmd.CopyTo(ref axsi);
			hh.AddObject(VarIDPersonnel, ref axsi);
		}
	}

	private static void HandleRecordEnd(uint VarIDPersonnel, IntPtr VarPersonnelStruct, IntPtr AdditionalMetaData) {
		CallbackHost hh = default(CallbackHost);
		JobDataMarshaller.CountAccessor axmd = default(JobDataMarshaller.CountAccessor);
		JobDataMarshaller.CountBuffer axsi = default(JobDataMarshaller.CountBuffer);
		if (AdditionalMetaData != IntPtr.Zero) {
			hh = (CallbackHost)((GCHandle)AdditionalMetaData).Target;
			axmd = (JobDataMarshaller.CountAccessor)Marshal.PtrToStructure(VarPersonnelStruct, typeof(JobDataMarshaller.CountAccessor));
			axsi = default(JobDataMarshaller.CountBuffer);
			axmd.CopyTo(ref axsi);
			hh.AddItemToObject(VarIDPersonnel, ref axsi);
		}
	}

	private void AddRecord(uint VarIDPersonnel, ref JobDataMarshaller.ProjectHandle ethmd) {
		JobDataMarshaller.ProjectHandle ethmd2 = new JobDataMarshaller.ProjectHandle(ethmd);
		Records.Add(ethmd2);
		RecordsById.Add(VarIDPersonnel, ethmd2);
	}

	private void AddObject(uint VarIDPersonnel, ref JobDataMarshaller.BlockBuffer axsi) {
		ItemContainer ethmd = new ItemContainer(VarIDPersonnel, axsi);
		Objects.Add(ethmd);
		ObjectsByKey.Add(axsi.ady, ethmd);
	}

	private void AddItemToObject(uint VarIDPersonnel, ref JobDataMarshaller.CountBuffer axsi) {
		ItemContainer item = null;
		if (ObjectsByKey.ContainsKey(axsi.aex)) {
			item = ObjectsByKey[axsi.aex];
		}
		if (item != null) {
			item.AddItem(axsi);
		}
		ChangeCount++;
	}
}
