// Stand-in for the native job library (job.dll), which cannot be had here: layer and line-style
// definitions and inspection criteria collections and criteria of the job.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.TELMELIX.Framework.Data;

internal static partial class JobDataMarshaller
{
    // A loaded list of the job: calls change Items, Save puts them into Target (the job's list).
    internal sealed class StubListCopy<T> : StubCopy
    {
        public List<T> Target;
        public List<T> Items;
    }

    private static int LoadList<T>(DataSession session, Func<StubJobExtras, List<T>> pick)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return 0;
        }
        List<T> target = pick(job.Extras);
        return NewHandle(new StubListCopy<T> { Job = job, Target = target, Items = new List<T>(target) });
    }

    private static bool SaveList<T>(DataSession session, int handle)
    {
        StubListCopy<T> copy = HandleTarget<StubListCopy<T>>(handle);
        if (copy == null || JobOf(session) == null)
        {
            return false;
        }
        copy.Target.Clear();
        copy.Target.AddRange(copy.Items);
        return true;
    }

    private static List<T> ItemsOf<T>(int handle)
    {
        StubListCopy<T> copy = HandleTarget<StubListCopy<T>>(handle);
        return (copy == null) ? null : copy.Items;
    }

    // The item at index, in its marshalling struct.
    private static bool GetItem<T, TOut>(int handle, int index, Func<T, TOut> wrap, ref TOut item)
    {
        List<T> items = ItemsOf<T>(handle);
        if (items == null || index < 0 || index >= items.Count)
        {
            return false;
        }
        item = wrap(items[index]);
        return true;
    }

    private static bool SetItem<T>(int handle, int index, T item)
    {
        List<T> items = ItemsOf<T>(handle);
        if (items == null || index < 0 || index >= items.Count)
        {
            return false;
        }
        items[index] = item;
        return true;
    }

    // Returns the new item's id (its index), -1 when the handle is unknown.
    private static int AddItem<T>(int handle, T item)
    {
        List<T> items = ItemsOf<T>(handle);
        if (items == null)
        {
            return -1;
        }
        items.Add(item);
        return items.Count - 1;
    }

    // Non-zero when loaded.
    public static int JobLoadLayerDefinition(DataSession session, ref IntRecordI layers)
    {
        layers.Value = LoadList(session, e => e.Layers);
        return (layers.Value != 0) ? 1 : 0;
    }

    public static bool JobGetLayerDefinitionTotalCount(IntRecordI layers, ref int count) { return CountOf(ItemsOf<RecordBuffer>(layers.Value), ref count); }
    public static bool JobSaveLayerDefinition(DataSession session, IntRecordI layers) { return SaveList<RecordBuffer>(session, layers.Value); }
    public static bool JobUnloadLayerDefinition(DataSession session, ref IntRecordI layers) { return Unload<StubListCopy<RecordBuffer>>(session, ref layers.Value); }

    // The id of a definition is its index.
    public static bool JobGetLayerDefinitionByIndex(IntRecordI layers, int index, ref int id, ref LayerDefinition definition)
    {
        if (!GetItem<RecordBuffer, LayerDefinition>(layers.Value, index, r => new LayerDefinition(r), ref definition))
        {
            return false;
        }
        id = index;
        return true;
    }

    public static bool JobSetLayerDefinition(IntRecordI layers, int id, ref LayerDefinition definition) { return SetItem(layers.Value, id, Unwrap<RecordBuffer>(definition.CopyTo)); }
    public static int JobAddLayerDefinition(IntRecordI layers, ref LayerDefinition definition) { return AddItem(layers.Value, Unwrap<RecordBuffer>(definition.CopyTo)); }

    public static int JobLoadLineStyleDefinition(DataSession session, ref IntRecordL lineStyles)
    {
        lineStyles.Value = LoadList(session, e => e.LineStyles);
        return (lineStyles.Value != 0) ? 1 : 0;
    }

    public static bool JobGetLineStyleDefinitionTotalCount(IntRecordL lineStyles, ref int count) { return CountOf(ItemsOf<TableBuffer>(lineStyles.Value), ref count); }
    public static bool JobSaveLineStyleDefinition(DataSession session, IntRecordL lineStyles) { return SaveList<TableBuffer>(session, lineStyles.Value); }
    public static bool JobUnloadLineStyleDefinition(DataSession session, ref IntRecordL lineStyles) { return Unload<StubListCopy<TableBuffer>>(session, ref lineStyles.Value); }

    public static bool JobGetLineStyleDefinitionByIndex(IntRecordL lineStyles, int index, ref int id, ref LineStyleDefinition definition)
    {
        if (!GetItem<TableBuffer, LineStyleDefinition>(lineStyles.Value, index, r => new LineStyleDefinition(r), ref definition))
        {
            return false;
        }
        id = index;
        return true;
    }

    public static bool JobSetLineStyleDefinition(IntRecordL lineStyles, int id, ref LineStyleDefinition definition) { return SetItem(lineStyles.Value, id, Unwrap<TableBuffer>(definition.CopyTo)); }
    public static int JobAddLineStyleDefinition(IntRecordL lineStyles, ref LineStyleDefinition definition) { return AddItem(lineStyles.Value, Unwrap<TableBuffer>(definition.CopyTo)); }

    // Collection ids are their indexes.
    public static bool JobLoadInspectionCriteriaCollections(DataSession session, ref InspectionCriteriaCollections collections)
    {
        collections.Value = LoadList(session, e => e.CriteriaCollections);
        return collections.Value != 0;
    }

    public static bool JobSaveInspectionCriteriaCollections(DataSession session, InspectionCriteriaCollections collections) { return SaveList<ObjectReference>(session, collections.Value); }
    public static bool JobUnloadInspectionCriteriaCollections(DataSession session, ref InspectionCriteriaCollections collections) { return Unload<StubListCopy<ObjectReference>>(session, ref collections.Value); }

    public static bool JobGetInspectionCriteriaCollectionTotalCount(InspectionCriteriaCollections collections, out int count)
    {
        count = 0;
        return CountOf(ItemsOf<ObjectReference>(collections.Value), ref count);
    }

    public static bool JobGetInspectionCriteriaCollectionByIndex(InspectionCriteriaCollections collections, int index, ref InspectionCriteriaCollection collection) { return GetItem<ObjectReference, InspectionCriteriaCollection>(collections.Value, index, r => new InspectionCriteriaCollection(r), ref collection); }
    public static int JobAddInspectionCriteriaCollection(InspectionCriteriaCollections collections, ref InspectionCriteriaCollection collection) { return AddItem(collections.Value, Unwrap<ObjectReference>(collection.CopyTo)); }

    // All criteria of the job, each with its collection id; a criterion's id is its index within its collection.
    public static bool JobLoadInspectionCriterions(DataSession session, ref BlockSession criteria)
    {
        criteria.Value = LoadList(session, e => e.Criteria);
        return criteria.Value != 0;
    }

    public static bool JobSaveInspectionCriterions(DataSession session, BlockSession criteria) { return SaveList<KeyValuePair<uint, BlockEntryBuffer>>(session, criteria.Value); }
    public static bool JobUnloadInspectionCriterions(DataSession session, ref BlockSession criteria) { return Unload<StubListCopy<KeyValuePair<uint, BlockEntryBuffer>>>(session, ref criteria.Value); }

    private static List<BlockEntryBuffer> CriteriaOf(BlockSession criteria, uint collectionId)
    {
        List<KeyValuePair<uint, BlockEntryBuffer>> items = ItemsOf<KeyValuePair<uint, BlockEntryBuffer>>(criteria.Value);
        return (items == null) ? null : items.Where(e => e.Key == collectionId).Select(e => e.Value).ToList();
    }

    public static bool JobGetInspectionCriterionCount(BlockSession criteria, uint collectionId, out int count)
    {
        List<BlockEntryBuffer> found = CriteriaOf(criteria, collectionId);
        count = (found == null) ? 0 : found.Count;
        return found != null;
    }

    public static bool JobGetInspectionCriterion(BlockSession criteria, uint collectionId, int index, ref BlockEntryAccessor criterion)
    {
        List<BlockEntryBuffer> found = CriteriaOf(criteria, collectionId);
        if (found == null || index < 0 || index >= found.Count)
        {
            return false;
        }
        criterion = new BlockEntryAccessor(found[index]);
        return true;
    }

    public static int JobAddInspectionCriterion(BlockSession criteria, uint collectionId, ref BlockEntryAccessor criterion)
    {
        List<BlockEntryBuffer> found = CriteriaOf(criteria, collectionId);
        if (found == null)
        {
            return -1;
        }
        // A criterion's text keeps at most 128 characters.
        BlockEntryBuffer entry = Unwrap<BlockEntryBuffer>(criterion.CopyTo);
        entry.Text = (entry.Text.Length > 128) ? entry.Text.Substring(0, 128) : entry.Text;
        AddItem(criteria.Value, new KeyValuePair<uint, BlockEntryBuffer>(collectionId, entry));
        return found.Count;
    }
}
