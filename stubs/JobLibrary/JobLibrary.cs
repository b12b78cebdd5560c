// Stands in for the native job library (job.dll), which cannot be had here: the library itself,
// its handle table, job files (kept as JSON in the stand-in's own format) and reading a job
// through the record callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Brimeto.TELMELIX.Framework.Data;

internal static partial class JobDataMarshaller
{
    internal sealed class StubJob
    {
        [JsonProperty(Required = Required.Always)]
        public JobFileInfo Header;
        public uint NextPointId = 1;
        public SortedDictionary<uint, StubPoint> Points = new SortedDictionary<uint, StubPoint>();
        public SortedDictionary<uint, StubPolyline> Polylines = new SortedDictionary<uint, StubPolyline>();
        public int QueuedInspectionIssues;
        public StubJobExtras Extras = new StubJobExtras();
    }

    // An open job, what a DataSession handle stands for.
    private sealed class StubJobSession
    {
        public StubJob Job;
        public string FileName;
        public bool ReadOnly;
        public CallbackTable Callbacks;
    }

    // A loaded record, and the unmanaged memory lent out of it until it is unloaded.
    internal abstract class StubCopy
    {
        public StubJob Job;
        public uint Id;
        public List<object> Lent = new List<object>();
    }

    private delegate void Copier<T>(ref T record);

    private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
    private static readonly Dictionary<int, object> Handles = new Dictionary<int, object>();
    private static int lastHandle;
    private static bool initialized;
    private static string languageCulture;

    // The library's own display texts (its data-group names) and their translations.
    private static readonly string[] Texts =
    {
        "Unknown", "Surface", "Survey", "Breaklines", "Outer Boundary", "Inner Boundary", "Staked Points",
        "Stakeout Design", "Catch Points", "Inspection Design", "Inspection Measured", "Inspection Auto-Saved",
        "Device Specific", "Annotation", "Topo", "Known Point", "Backsight", "Foresight", "3D Line"
    };
    private static readonly string[] Translations = new string[Texts.Length];

    static int NewHandle(object target)
    {
        Handles[++lastHandle] = target;
        return lastHandle;
    }

    static T HandleTarget<T>(int handle) where T : class
    {
        object target;
        return Handles.TryGetValue(handle, out target) ? target as T : null;
    }

    static void ReleaseHandle(int handle)
    {
        Handles.Remove(handle);
    }

    static StubJob JobOf(DataSession session)
    {
        StubJobSession open = HandleTarget<StubJobSession>(session.Value);
        return open == null ? null : open.Job;
    }

    private static T Unwrap<T>(Copier<T> copyTo)
    {
        T record = default(T);
        copyTo(ref record);
        return record;
    }

    private static bool Lend(int handle, object lent)
    {
        HandleTarget<StubCopy>(handle).Lent.Add(lent);
        return true;
    }

    // Frees the unmanaged strings of a marshalling struct lent to a caller (its IntPtr fields).
    private static void Release(object lent)
    {
        foreach (FieldInfo field in lent.GetType().GetFields())
        {
            if (field.FieldType == typeof(IntPtr))
            {
                Marshal.FreeHGlobal((IntPtr)field.GetValue(lent));
            }
        }
    }

    private static bool Unload<T>(DataSession session, ref int handle) where T : StubCopy
    {
        T copy = HandleTarget<T>(handle);
        if (copy == null || copy.Job != JobOf(session))
        {
            return false;
        }
        copy.Lent.ForEach(Release);
        ReleaseHandle(handle);
        handle = 0;
        return true;
    }

    public static bool JobInitializeDLL()
    {
        initialized = true;
        return true;
    }

    public static void JobDestroyDLL()
    {
        initialized = false;
    }

    public static bool JobSetLanguageCulture(string cultureName)
    {
        if (string.IsNullOrEmpty(cultureName))
        {
            return false;
        }
        if (cultureName != languageCulture)
        {
            Array.Clear(Translations, 0, Translations.Length);
        }
        languageCulture = cultureName;
        return true;
    }

    public static uint JobGetStringIdsCount()
    {
        return (uint)Texts.Length;
    }

    public static bool JobGetStringId(uint id, StringBuilder text, int size)
    {
        if (id >= Texts.Length || Texts[id].Length >= size)
        {
            return false;
        }
        text.Clear().Append(Texts[id]);
        return true;
    }

    public static bool JobSetTranslatedString(uint id, string text)
    {
        if (id >= Texts.Length)
        {
            return false;
        }
        Translations[id] = text;
        return true;
    }

    public static bool JobCreate(string fileName, ref DataSession session)
    {
        if (!initialized)
        {
            return false;
        }
        StubJob job = new StubJob();
        if (!WriteJob(job, fileName))
        {
            return false;
        }
        session.Value = NewHandle(new StubJobSession { Job = job, FileName = fileName });
        return true;
    }

    public static bool JobOpen(string fileName, ref DataSession session, bool readOnly)
    {
        StubJob job;
        if (!initialized)
        {
            return false;
        }
        try
        {
            job = JsonConvert.DeserializeObject<StubJob>(File.ReadAllText(fileName), JsonSettings);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
        {
            return false;
        }
        if (job == null)
        {
            return false;
        }
        session.Value = NewHandle(new StubJobSession { Job = job, FileName = fileName, ReadOnly = readOnly });
        return true;
    }

    private static bool WriteJob(StubJob job, string fileName)
    {
        try
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(job, Formatting.Indented, JsonSettings));
            return true;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
        {
            return false;
        }
    }

    public static bool JobClose(ref DataSession session)
    {
        StubJobSession open = HandleTarget<StubJobSession>(session.Value);
        if (open == null)
        {
            return false;
        }
        ReleaseHandle(session.Value);
        session.Value = 0;
        return open.ReadOnly || WriteJob(open.Job, open.FileName);
    }

    // The caller deletes the target first and passes true; false refuses to replace an existing file.
    public static bool JobSaveRecordsToFile(DataSession session, string fileName, bool overwrite)
    {
        StubJob job = JobOf(session);
        return job != null && (overwrite || !File.Exists(fileName)) && WriteJob(job, fileName);
    }

    public static bool JobGetFileInfo(DataSession session, ref JobFileInfo info)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return false;
        }
        info = job.Header;
        return true;
    }

    public static bool JobSetFileInfo(DataSession session, ref JobFileInfo info)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return false;
        }
        job.Header = info;
        return true;
    }

    public static int JobGetNumberOfQueuedInspectionIssues(DataSession session)
    {
        StubJob job = JobOf(session);
        return job == null ? -1 : job.QueuedInspectionIssues;
    }

    public static bool JobSetNumberOfQueuedInspectionIssues(DataSession session, int count)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return false;
        }
        job.QueuedInspectionIssues = count;
        return true;
    }

    public static bool JobAddReadRecordCallbackFunctions(DataSession session, PrimaryCallback point, RecordDataCallback header, RecordEndCallback segment, QuaternaryCallback fourth, QuinaryCallback fifth, IntPtr context)
    {
        StubJobSession open = HandleTarget<StubJobSession>(session.Value);
        if (open == null)
        {
            return false;
        }
        open.Callbacks = new CallbackTable { OnPointRecord = point, OnPolylineHeader = header, OnPolylineSegment = segment, OnError = fourth, OnComplete = fifth, Context = context };
        return true;
    }

    public static bool JobRemoveReadRecordCallbackFunctions(DataSession session, PrimaryCallback point, RecordDataCallback header, RecordEndCallback segment, QuaternaryCallback fourth, QuinaryCallback fifth, IntPtr context)
    {
        StubJobSession open = HandleTarget<StubJobSession>(session.Value);
        if (open == null || open.Callbacks.Context != context)
        {
            return false;
        }
        open.Callbacks = default(CallbackTable);
        return true;
    }

    // Calls the installed callbacks: each point, then each polyline header followed by its segments.
    public static bool JobReadFile(DataSession session)
    {
        StubJobSession open = HandleTarget<StubJobSession>(session.Value);
        if (open == null)
        {
            return false;
        }
        CallbackTable calls = open.Callbacks;
        foreach (KeyValuePair<uint, StubPoint> point in open.Job.Points)
        {
            Emit(new PartWrapper(point.Value.Record), record => calls.OnPointRecord?.Invoke(point.Key, record, calls.Context));
        }
        foreach (KeyValuePair<uint, StubPolyline> line in open.Job.Polylines)
        {
            if (line.Value.Header == null)
            {
                continue;
            }
            Emit(new BlockAccessor(line.Value.Header.Value), record => calls.OnPolylineHeader?.Invoke(line.Key, record, calls.Context));
            for (int i = 0; i < line.Value.Segments.Count; i++)
            {
                uint id = (uint)i + 1;
                Emit(new CountAccessor(line.Value.Segments[i]), record => calls.OnPolylineSegment?.Invoke(id, record, calls.Context));
            }
        }
        return true;
    }

    // Hands a record's marshalling struct to a callback in unmanaged memory, freed after the call.
    private static void Emit<T>(T record, Action<IntPtr> callback) where T : struct
    {
        IntPtr memory = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
        Marshal.StructureToPtr(record, memory, false);
        callback(memory);
        Marshal.DestroyStructure<T>(memory);
        Marshal.FreeHGlobal(memory);
        Release(record);
    }
}
