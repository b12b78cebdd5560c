// Stand-in for the native job library (job.dll), which cannot be had here: FXL data sets of the job
// and the data-set objects (attribute values) of its points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brimeto.TELMELIX.Framework.Data;

internal static partial class JobDataMarshaller
{
    // What the stand-in keeps in a job besides its points and polylines; saved with the job file.
    internal sealed class StubJobExtras
    {
        public List<StubDataSet> DataSets = new List<StubDataSet>();  // id = index
        public List<RecordBuffer> Layers = new List<RecordBuffer>();
        public List<TableBuffer> LineStyles = new List<TableBuffer>();
        public List<Dictionary<string, JToken>> StationSetups = new List<Dictionary<string, JToken>>();
        public List<List<Dictionary<string, JToken>>> TraverseGroups = new List<List<Dictionary<string, JToken>>>();
        public List<ObjectReference> CriteriaCollections = new List<ObjectReference>();
        public List<KeyValuePair<uint, BlockEntryBuffer>> Criteria = new List<KeyValuePair<uint, BlockEntryBuffer>>();  // by collection id
    }

    internal sealed class StubDataSet
    {
        public string Namespace;
        public string Name;
        public SYSTEMTIME Created;
        public jobDataSetType Type;
        public List<LabeledOption> Params = new List<LabeledOption>();  // id = index
        public LocatorFileEntry? PointProperties;
        public ExtendedFileEntry? LineProperties;
        public List<JOB_DATA_SYMBOL> Symbols = new List<JOB_DATA_SYMBOL>();
    }

    // A point's values for one data set, by parameter name.
    internal sealed class StubDataSetObject
    {
        public int DataSetId;
        public Dictionary<string, JToken> Values = new Dictionary<string, JToken>();
        [JsonIgnore]
        public StubDataSet DataSet;
    }

    private static StubDataSet DataSetOf(DataSession session, int id)
    {
        StubJob job = JobOf(session);
        return (job != null && id >= 0 && id < job.Extras.DataSets.Count) ? job.Extras.DataSets[id] : null;
    }

    // Ids of the job's data sets with the given namespace and name.
    private static List<int> DataSetIds(DataSession session, string nameSpace, string name)
    {
        StubJob job = JobOf(session);
        return (job == null) ? null : Enumerable.Range(0, job.Extras.DataSets.Count)
            .Where(i => job.Extras.DataSets[i].Namespace == nameSpace && job.Extras.DataSets[i].Name == name).ToList();
    }

    public static int JobAddDataSet(DataSession session, string nameSpace, string name, ref SYSTEMTIME created, jobDataSetType type)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return -1;
        }
        job.Extras.DataSets.Add(new StubDataSet { Namespace = nameSpace, Name = name, Created = created, Type = type });
        return job.Extras.DataSets.Count - 1;
    }

    public static bool JobGetDataSetCount(DataSession session, string nameSpace, string name, ref int count) { return CountOf(DataSetIds(session, nameSpace, name), ref count); }

    public static bool JobGetDataSet(DataSession session, string nameSpace, string name, int index, ref int id, ref SYSTEMTIME created, ref jobDataSetType type)
    {
        List<int> ids = DataSetIds(session, nameSpace, name);
        if (ids == null || index < 0 || index >= ids.Count)
        {
            return false;
        }
        StubDataSet dataSet = DataSetOf(session, ids[index]);
        id = ids[index];
        created = dataSet.Created;
        type = dataSet.Type;
        return true;
    }

    public static bool JobGetDataSetName(DataSession session, int id, ref IntPtr nameSpace, ref IntPtr name)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null)
        {
            return false;
        }
        nameSpace = Marshal.StringToHGlobalUni(dataSet.Namespace);
        name = Marshal.StringToHGlobalUni(dataSet.Name);
        return true;
    }

    public static bool JobAddDataSetParam(DataSession session, int id, ref DataSetParam param)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null)
        {
            return false;
        }
        dataSet.Params.Add(Unwrap<LabeledOption>(param.CopyTo));
        return true;
    }

    public static bool JobGetDataSetParam(DataSession session, int id, int index, ref int paramId, ref DataSetParam param)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null || index < 0 || index >= dataSet.Params.Count)
        {
            return false;
        }
        paramId = index;
        param = new DataSetParam(dataSet.Params[index]);
        return true;
    }

    public static bool JobGetDataSetParamCount(DataSession session, int id, ref int count) { return CountOf(DataSetOf(session, id)?.Params, ref count); }

    public static bool JobSetDataSetPointProperties(DataSession session, int id, ref DataSetPointProperties properties)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null)
        {
            return false;
        }
        dataSet.PointProperties = Unwrap<LocatorFileEntry>(properties.CopyTo);
        return true;
    }

    public static bool JobGetDataSetPointProperties(DataSession session, int id, ref DataSetPointProperties properties)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null || dataSet.PointProperties == null)
        {
            return false;
        }
        properties = new DataSetPointProperties(dataSet.PointProperties.Value);
        return true;
    }

    public static bool JobSetDataSetLineProperties(DataSession session, int id, ref DataSetLineProperties properties)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null)
        {
            return false;
        }
        dataSet.LineProperties = Unwrap<ExtendedFileEntry>(properties.CopyTo);
        return true;
    }

    public static bool JobGetDataSetLineProperties(DataSession session, int id, ref DataSetLineProperties properties)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null || dataSet.LineProperties == null)
        {
            return false;
        }
        properties = new DataSetLineProperties(dataSet.LineProperties.Value);
        return true;
    }

    public static bool JobAddDataSetSymbol(DataSession session, int id, ref DataSetSymbol symbol)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null)
        {
            return false;
        }
        dataSet.Symbols.Add(Unwrap<JOB_DATA_SYMBOL>(symbol.CopyTo));
        return true;
    }

    public static bool JobGetDataSetSymbol(DataSession session, int id, int index, ref DataSetSymbol symbol)
    {
        StubDataSet dataSet = DataSetOf(session, id);
        if (dataSet == null || index < 0 || index >= dataSet.Symbols.Count)
        {
            return false;
        }
        symbol = new DataSetSymbol(dataSet.Symbols[index]);
        return true;
    }

    public static bool JobGetDataSetSymbolCount(DataSession session, int id, ref int count) { return CountOf(DataSetOf(session, id)?.Symbols, ref count); }

    // A handle to a copy of the point's object for the data set (an empty one when it has none);
    // JobSetPointDataSetObject puts it on the point.
    public static bool JobGetPointDataSetObject(FeatureSession session, int id, ref DataSetObject dataSetObject)
    {
        StubPointCopy point = PointOf(session);
        if (point == null || id < 0 || id >= point.Job.Extras.DataSets.Count)
        {
            return false;
        }
        StubDataSetObject found = point.Point.DataSetObjects.Find(o => o.DataSetId == id);
        dataSetObject.Value = NewHandle(new StubDataSetObject
        {
            DataSetId = id,
            Values = (found == null) ? new Dictionary<string, JToken>() : new Dictionary<string, JToken>(found.Values),
            DataSet = point.Job.Extras.DataSets[id]
        });
        return true;
    }

    public static bool JobSetPointDataSetObject(FeatureSession session, DataSetObject dataSetObject)
    {
        StubPointCopy point = PointOf(session);
        StubDataSetObject target = HandleTarget<StubDataSetObject>(dataSetObject.Value);
        if (point == null || target == null)
        {
            return false;
        }
        point.Point.DataSetObjects.RemoveAll(o => o.DataSetId == target.DataSetId);
        point.Point.DataSetObjects.Add(target);
        return true;
    }

    public static bool JobRemovePointDataSetObject(FeatureSession session, int id)
    {
        StubPointCopy point = PointOf(session);
        return point != null && point.Point.DataSetObjects.RemoveAll(o => o.DataSetId == id) > 0;
    }

    public static bool JobHasPointDataSetObjectByName(FeatureSession session, string nameSpace, string name, ref int id)
    {
        StubPointCopy point = PointOf(session);
        if (point == null)
        {
            return false;
        }
        List<StubDataSet> dataSets = point.Job.Extras.DataSets;
        StubDataSetObject found = point.Point.DataSetObjects.Find(
            o => dataSets[o.DataSetId].Namespace == nameSpace && dataSets[o.DataSetId].Name == name);
        if (found == null)
        {
            return false;
        }
        id = found.DataSetId;
        return true;
    }

    // Value of a parameter, by name, or by id when name is null.
    private static bool ReadValue<T>(DataSetObject dataSetObject, int id, string name, ref T value)
    {
        StubDataSetObject target = HandleTarget<StubDataSetObject>(dataSetObject.Value);
        if (target == null || (name == null && (id < 0 || id >= target.DataSet.Params.Count)))
        {
            return false;
        }
        return ReadPart(target.Values, name ?? target.DataSet.Params[id].Label, ref value);
    }

    private static bool ReadText(DataSetObject dataSetObject, int id, string name, ref IntPtr text)
    {
        string value = null;
        if (!ReadValue(dataSetObject, id, name, ref value))
        {
            return false;
        }
        text = Marshal.StringToHGlobalUni(value);
        return true;
    }

    private static bool WriteValue(DataSetObject dataSetObject, string name, object value)
    {
        StubDataSetObject target = HandleTarget<StubDataSetObject>(dataSetObject.Value);
        return WritePart(target == null ? null : target.Values, name, value);
    }

    public static bool JobSetDataDoubleValueByName(DataSetObject dataSetObject, string name, double value, int precision) { return WriteValue(dataSetObject, name, new KeyValuePair<double, int>(value, precision)); }

    public static bool JobGetDataDoubleValueByID(DataSetObject dataSetObject, int id, ref double value, ref int precision)
    {
        KeyValuePair<double, int> stored = default(KeyValuePair<double, int>);
        if (!ReadValue(dataSetObject, id, null, ref stored))
        {
            return false;
        }
        value = stored.Key;
        precision = stored.Value;
        return true;
    }

    public static bool JobSetDataInt32ValueByName(DataSetObject dataSetObject, string name, int value) { return WriteValue(dataSetObject, name, value); }
    public static bool JobGetDataInt32ValueByID(DataSetObject dataSetObject, int id, ref int value) { return ReadValue(dataSetObject, id, null, ref value); }
    public static bool JobSetDataDateValueByName(DataSetObject dataSetObject, string name, ref SYSTEMTIME value) { return WriteValue(dataSetObject, name, value); }
    public static bool JobGetDataDateValueByID(DataSetObject dataSetObject, int id, ref SYSTEMTIME value) { return ReadValue(dataSetObject, id, null, ref value); }
    public static bool JobSetDataTimeValueByName(DataSetObject dataSetObject, string name, ref TimeValue value) { return WriteValue(dataSetObject, name, value); }
    public static bool JobGetDataTimeValueByID(DataSetObject dataSetObject, int id, ref TimeValue value) { return ReadValue(dataSetObject, id, null, ref value); }
    public static bool JobSetDataStringValueByName(DataSetObject dataSetObject, string name, string value) { return WriteValue(dataSetObject, name, value); }
    public static bool JobGetDataStringValueByID(DataSetObject dataSetObject, int id, ref IntPtr value) { return ReadText(dataSetObject, id, null, ref value); }
    // Called with the parameter id, as its wrapper passes it.
    public static bool JobGetDataStringValueByName(DataSetObject dataSetObject, int id, ref IntPtr value) { return ReadText(dataSetObject, id, null, ref value); }
    public static bool JobSetDataFileValueByName(DataSetObject dataSetObject, string name, string value) { return WriteValue(dataSetObject, name, value); }
    public static bool JobGetDataFileValueByID(DataSetObject dataSetObject, int id, ref IntPtr value) { return ReadText(dataSetObject, id, null, ref value); }
    public static bool JobGetDataFileValueByName(DataSetObject dataSetObject, string name, ref IntPtr value) { return ReadText(dataSetObject, -1, name, ref value); }
    public static bool JobSetDataPhotoValueByName(DataSetObject dataSetObject, string name, string value) { return WriteValue(dataSetObject, name, value); }
    public static bool JobGetDataPhotoValueByID(DataSetObject dataSetObject, int id, ref IntPtr value) { return ReadText(dataSetObject, id, null, ref value); }
    public static bool JobGetDataPhotoValueByName(DataSetObject dataSetObject, string name, ref IntPtr value) { return ReadText(dataSetObject, -1, name, ref value); }
    public static bool JobSetDataListValueByName(DataSetObject dataSetObject, string name, string value) { return WriteValue(dataSetObject, name, value); }
    public static bool JobGetDataListValueByID(DataSetObject dataSetObject, int id, ref IntPtr value) { return ReadText(dataSetObject, id, null, ref value); }
    public static bool JobGetDataListValueByName(DataSetObject dataSetObject, string name, ref IntPtr value) { return ReadText(dataSetObject, -1, name, ref value); }
}
