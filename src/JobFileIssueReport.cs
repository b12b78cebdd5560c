/*
 * Collects a job's inspection points into tables keyed by design object id and then sync id,
 * ordered by GPS time, and turns the newest result in each table into a TAM issue item for upload;
 * it also builds items from general issue markup points. BuildSyncPointTable rebuilds everything
 * and then hands the newest entries to the inspection data manager. AddPendingPoint queues points
 * that BuildIssueItems later merges one by one, taking superseded entries out of the manager.
 * SetInspectionDataManager must be called before either build, because both call the manager when
 * they add points. SaveIssueItem, ReadIssueState and WriteIssuePhoto update or read the issue
 * attributes in the job file point records through the constructor's data session, and the
 * criteria lookups reload the inspection criteria through that same session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Data.JobData;
using Brimeto.TELMELIX.Data.JobData.IssueReports;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Resources;

/// <summary>
/// Job File Issue Report
/// 
/// It is only used to generate issue report TAM file for data synchronization.
/// </summary>
internal class JobFileIssueReport : IJobFileIssueReport
{
    #region Fields

    public const string NewLine = "\n";

    /// <summary>
    /// Receives inspection points from both builds and resolves utility nodes; it must be set
    /// before BuildSyncPointTable or BuildIssueItems adds points, since both call it.
    /// </summary>
    private IInspectionDataManager inspectionDataManager;
    /// <summary>
    /// Job file session used to load, save and unload point records and inspection criteria; it is
    /// given once to the constructor.
    /// </summary>
    private JobDataMarshaller.DataSession dataSession;
    /// <summary>
    /// Measured point with the greatest GpsTime seen by AddInspectedPoint; BuildSyncPointTable does
    /// not reset it, so it keeps the latest value across rebuilds and pending merges.
    /// </summary>
    private IGCInspectionPoint lastMeasuredPointInitial;

    public IInspectionDataManager InspectionDataManager
    {
        get
        {
            return inspectionDataManager;
        }
    }

    /// <summary>
    /// Returns null until a measured point has been added.
    /// </summary>
    public IGCInspectionPoint GetInitialLastMeasuredPoint()
    {
        return lastMeasuredPointInitial;
    }

    /// <summary>
    /// Every inspection point passed to AddInspectedPoint, measured or not; BuildIssueItems scans
    /// it for general issue points and RemovePoint takes points out of it.
    /// </summary>
    private List<IGCInspectionPoint> inspectionPoints = new List<IGCInspectionPoint>();
    /// <summary>
    /// Design object id, then sync id, then sync data points in ascending GpsTime, so the last
    /// entry of each list is the newest result; each list is created with one entry and entries are
    /// never removed from it.
    /// </summary>
    private Dictionary<Guid, Dictionary<Guid, List<SyncDataPoint>>> mapDesignObjIdToSyncIdToInspecPoints = new Dictionary<Guid, Dictionary<Guid, List<SyncDataPoint>>>();
    /// <summary>
    /// Despite its name, keyed by the inspection (linked result) id of a result; the first entry is
    /// the first point added for that id and later entries are the following points of the same
    /// inspection, which linked points and removals look up.
    /// </summary>
    private Dictionary<Guid, List<SyncDataPoint>> mapCurrSyncIdToInspecPoints = new Dictionary<Guid, List<SyncDataPoint>>();
    /// <summary>
    /// Maps an inspection design point id to the inspection id whose list holds its entry, so
    /// AddInspectedSyncDataPoint can find that entry for a design or autosaved point;
    /// BuildSyncPointTable does not clear it.
    /// </summary>
    private Dictionary<Guid, Guid> inspecIdToSyncIdMaps = new Dictionary<Guid, Guid>();
    /// <summary>
    /// Criteria collection records by collection index, filled by LoadInspectionCriteria.
    /// </summary>
    private Dictionary<int, JobDataMarshaller.ObjectReference> criteriaCollectionRecords = new Dictionary<int, JobDataMarshaller.ObjectReference>();
    /// <summary>
    /// Criterion entries keyed by collection index and criterion index.
    /// </summary>
    private Dictionary<ObjectKey, JobDataMarshaller.BlockEntryBuffer> criterionEntries = new Dictionary<ObjectKey, JobDataMarshaller.BlockEntryBuffer>();
    /// <summary>
    /// Result of the last BuildIssueItems call; GetIssueItems returns this same list.
    /// </summary>
    private List<TAMIssueItem> issueItems = new List<TAMIssueItem>();
    /// <summary>
    /// Points queued by AddPendingPoint and merged by the next BuildIssueItems; BuildSyncPointTable
    /// discards them without merging.
    /// </summary>
    private List<IGCInspectionPoint> pendingPoints = new List<IGCInspectionPoint>();

    #endregion
    #region Constructors

    public JobFileIssueReport(JobDataMarshaller.DataSession session)
    {
        // Stores the session only; the manager is supplied separately through
        // SetInspectionDataManager.
        dataSession = session;
    }

    #endregion
    #region Methods

    public void SetInspectionDataManager(IInspectionDataManager dataManager)
    {
        inspectionDataManager = dataManager;
    }

    /// <summary>
    /// Rebuilds the tables from scratch with bInitialBuild set, so the manager is not told about
    /// points one by one. When all points are in, a final pass adds to the manager the newest entry
    /// of each sync id and the other points of its inspection. Pending points are dropped, while
    /// inspecIdToSyncIdMaps and the last measured point are kept.
    /// </summary>
    public void BuildSyncPointTable(IEnumerable<IGCPoint> points)
    {
        if (inspectionPoints.Count > 0)
        {
            inspectionPoints.Clear();
        }

        if (mapDesignObjIdToSyncIdToInspecPoints.Count > 0)
        {
            mapDesignObjIdToSyncIdToInspecPoints.Clear();
        }

        if (mapCurrSyncIdToInspecPoints.Count > 0)
        {
            mapCurrSyncIdToInspecPoints.Clear();
        }

        if (pendingPoints.Count > 0)
        {
            pendingPoints.Clear();
        }

        // first add all non-linked points, then the linked points
        foreach (IGCPoint point in points)
        {
            IGCInspectionPoint inspectionPoint = point as IGCInspectionPoint;
            if (inspectionPoint != null)
            {
                if (!inspectionPoint.IsLinkedInspection)
                {
                    AddInspectedPoint(inspectionPoint, true);
                }
            }
        }

        // Linked points borrow the result group of the first point stored for their inspection in
        // mapCurrSyncIdToInspecPoints, so this pass must follow the non-linked pass; run first,
        // they would find nothing and stay out of the tables.
        foreach (IGCPoint point in points)
        {
            IGCInspectionPoint inspectionPoint = point as IGCInspectionPoint;
            if (inspectionPoint != null)
            {
                if (inspectionPoint.IsLinkedInspection)
                {
                    AddInspectedPoint(inspectionPoint, true);
                }
            }
        }

        // Third pass: design and autosaved points are attached to the entries created above, which
        // needs the inspecIdToSyncIdMaps entries made by the first two passes.
        foreach (IGCPoint point in points)
        {
            IGCInspectionPoint inspectionPoint = point as IGCInspectionPoint;
            if (inspectionPoint != null)
            {
                AddInspectedSyncDataPoint(inspectionPoint, true);
            }
        }

        // GetSyncDataPointsForDesignObjectPerSyncId is lazy, so the tables are read while the
        // manager is being filled; the true flag also yields the other points of each newest
        // entry's inspection.
        foreach (var designObjId in mapDesignObjIdToSyncIdToInspecPoints.Keys)
        {
            foreach (SyncDataPoint inspecPoint in GetSyncDataPointsForDesignObjectPerSyncId(designObjId, true))
            {
                inspectionDataManager.AddInspectionPoint(designObjId, inspecPoint);
            }
        }
    }

    /// <summary>
    /// Only queues the point; the tables and the manager see it on the next BuildIssueItems, and a
    /// point queued twice is merged twice.
    /// </summary>
    public void AddPendingPoint(IGCInspectionPoint point)
    {
        pendingPoints.Add(point);
    }

    /// <summary>
    /// Updates the sync data point that belongs to the inspection id of the given point.
    /// </summary>
    /// <param name="point">The work site point.</param>
    private void AddInspectedSyncDataPoint(IGCInspectionPoint point, bool bInitialBuild)
    {
        // Any point that is neither a design nor an autosaved point returns here unchanged.
        if (!point.IsInspectionDesign && !point.IsInspectionAutoSaved)
        {
            return;
        }

        IShapeAttributeMap attribs = point[new ShapeAttribute[] { PointAttributes.VclDesignRef, PointAttributes.InspectionID }];

        object obj = attribs[PointAttributes.InspectionID];

        if (obj == null)
        {
            return;
        }

        // The point's own inspection id is matched against the design point ids stored by
        // AddInspectedPoint.
        JOB_INSPECTION_ID inspectionID = (JOB_INSPECTION_ID)obj;
        Guid gInspectionID = inspectionID.gInspectionID;

        if (gInspectionID == Guid.Empty)
        {
            return;
        }

        // Without a mapping there is no list to search, and the point is not attached.
        if (!inspecIdToSyncIdMaps.ContainsKey(gInspectionID))
        {
            return;
        }

        Guid syncID = inspecIdToSyncIdMaps[gInspectionID];

        if (!mapCurrSyncIdToInspecPoints.ContainsKey(syncID))
        {
            return;
        }

        List<SyncDataPoint> points = mapCurrSyncIdToInspecPoints[syncID];

        SyncDataPoint syncDataPoint = null;
        // Linear search of the inspection's list for the entry whose JobDesignPointId equals this
        // inspection id; the first match is replaced by a SyncDataPoint built from the old entry
        // and this point, and any later matches stay as they are.
        for (int index = 0; index < points.Count; index++)
        {
            SyncDataPoint syncDataPointExisting = points[index];
            if (syncDataPointExisting.JobDesignPointId == gInspectionID)
            {
                syncDataPoint = new SyncDataPoint(syncDataPointExisting, point);
                points[index] = syncDataPoint;
                break;
            }
        }

        if (syncDataPoint == null)
        {
            return;
        }

        // An entry whose Point is linked stays only in mapCurrSyncIdToInspecPoints; any other
        // entry also goes into the design-object table, where bInitialBuild decides whether the
        // manager is told at once.
        if (!syncDataPoint.Point.IsLinkedInspection)
        {
            AddInspectedPoint(syncDataPoint, bInitialBuild);
        }
    }

    /// <summary>
    /// Add the inspected point to file issue report database.
    /// </summary>
    /// <param name="point">The work site point.</param>
    private void AddInspectedPoint(IGCInspectionPoint point, bool bInitialBuild)
    {
        // Every point is recorded for the general issue scan, even one that is not measured or is
        // rejected further down.
        inspectionPoints.Add(point);

        if (point.IsInspectionMeasured == false)
        {
            return;
        }

        // for last measured point
        if (lastMeasuredPointInitial == null)
        {
            lastMeasuredPointInitial = point;
        }

        // Strictly greater, so when two points share a GpsTime the one added first is kept.
        if (point.GpsTime > lastMeasuredPointInitial.GpsTime)
        {
            lastMeasuredPointInitial = point;
        }

        JOB_VCL_OBJ_REF objRef = default(JOB_VCL_OBJ_REF);
        JOB_INSPECTION_RESULT_GROUP resultGroup = default(JOB_INSPECTION_RESULT_GROUP);
        JOB_LINKED_RESULT_ID resultId = default(JOB_LINKED_RESULT_ID);
        Guid inspectionID = Guid.Empty;
        Guid syncId = Guid.Empty;
        jobInspectionResultType inspectionResult = jobInspectionResultType.UNKNOWN;

        IShapeAttributeMap attribs = point[new ShapeAttribute[]
        {
            PointAttributes.InspectionResultGroup,
            PointAttributes.VclDesignRef,
            PointAttributes.LinkedResultID,
            PointAttributes.InspectionInfo,
            PointAttributes.InspectionID,
            PointAttributes.InspectionResultIssue
        }];

        object resultObj = attribs[PointAttributes.InspectionResultGroup];

        // A point with its own result group takes its sync id and result from the group and its
        // inspection id from InspectionID; without InspectionID it is not stored.
        if (resultObj != null)
        {
            resultGroup = (JOB_INSPECTION_RESULT_GROUP)resultObj;
            syncId = resultGroup.gSyncId;
            inspectionResult = resultGroup.eInspectionResult;

            resultObj = attribs[PointAttributes.InspectionID];
            if (resultObj == null)
            {
                return;
            }

            JOB_INSPECTION_ID inspectionIdStruct = (JOB_INSPECTION_ID)resultObj;
            inspectionID = inspectionIdStruct.gInspectionID;
        }
        else
        {
            // For linked points the result group is taken from the first point of the inspection
            resultObj = attribs[PointAttributes.LinkedResultID];
            // Linked points borrow only the result from the first point stored for their linked
            // result id, so syncId stays empty for them. A point with neither attribute keeps an
            // empty inspection id and is rejected below.
            if (resultObj != null)
            {
                resultId = (JOB_LINKED_RESULT_ID)resultObj;
                inspectionID = resultId.gInspectionID;
                // The short-circuit keeps the [0] index from running on a missing key.
                if (!mapCurrSyncIdToInspecPoints.ContainsKey(inspectionID) ||
                    !TryGetResultGroup(mapCurrSyncIdToInspecPoints[inspectionID][0].Point, out resultGroup))
                {
                    return;
                }
                inspectionResult = resultGroup.eInspectionResult;
            }
        }

        Guid objectId = Guid.Empty;

        resultObj = attribs[PointAttributes.VclDesignRef];
        if (resultObj != null)
        {
            objRef = (JOB_VCL_OBJ_REF)resultObj;
            objectId = objRef.gObject;
        }

        Guid inspectionDesignPointId = Guid.Empty;

        resultObj = attribs[PointAttributes.InspectionInfo];
        if (resultObj != null)
        {
            JOB_INSPECTION_INFO inspecInfo = (JOB_INSPECTION_INFO)resultObj;
            inspectionDesignPointId = inspecInfo.gInspectionDesignPointID;
        }

        Guid issueID = Guid.Empty;

        resultObj = attribs[PointAttributes.InspectionResultIssue];
        if (resultObj != null)
        {
            JOB_INSPECTION_RESULT_ISSUE inspecIssue = (JOB_INSPECTION_RESULT_ISSUE)resultObj;
            issueID = inspecIssue.gIssueId;
        }

        // Entries need both an inspection id and a design object id; if either is empty the method
        // ends here, after the point was already recorded in inspectionPoints and possibly taken
        // as last measured point.
        if (inspectionID == Guid.Empty || objectId == Guid.Empty || objRef.gObject == Guid.Empty)
        {
            return;
        }

        SyncDataPoint newSyncDataPoint = null;
        // First point for this inspection id: it opens a new list and is the only entry that can
        // get a utility node.
        if (!mapCurrSyncIdToInspecPoints.ContainsKey(inspectionID))
        {
            IGCPoint nodePoint = null;
            // The utility node is looked up by design object id; when found it is attached to the
            // entry, otherwise the design point id is mapped so AddInspectedSyncDataPoint can
            // reach this entry later.
            IGCUtilityNodePoint utilityNode = inspectionDataManager.GetUtilityNodeByGuid(objectId);
            if (utilityNode != null)
            {
                nodePoint = utilityNode;
            }
            else
            {
                // Utility point not found, save the inspection id to find it for the following points
                inspecIdToSyncIdMaps[inspectionDesignPointId] = inspectionID;
            }

            newSyncDataPoint = new SyncDataPoint(objectId, inspectionDesignPointId, syncId,
                                             inspectionID,
                                             issueID, point, nodePoint,
                                             inspectionResult);

            // Only an entry whose design point id equals its design object id enters the
            // design-object table here; otherwise the entry lives only in
            // mapCurrSyncIdToInspecPoints.
            if (inspectionDesignPointId == objectId)
            {
                AddInspectedPoint(newSyncDataPoint, bInitialBuild);
            }

            mapCurrSyncIdToInspecPoints[inspectionID] = new List<SyncDataPoint>();
            mapCurrSyncIdToInspecPoints[inspectionID].Add(newSyncDataPoint);
            return;
        }

        // Later points of the same inspection are appended without a utility node and always map
        // their design point id, replacing any earlier mapping for it.
        List<SyncDataPoint> existPoints = mapCurrSyncIdToInspecPoints[inspectionID];
        newSyncDataPoint = new SyncDataPoint(objectId, inspectionDesignPointId, syncId,
                                         inspectionID,
                                         issueID, point, null,
                                         inspectionResult);
        existPoints.Add(newSyncDataPoint);
        inspecIdToSyncIdMaps[inspectionDesignPointId] = inspectionID;
    }

    /// <summary>
    /// Add the sync data point to the table of its design object and sync id, sorted by GPS time.
    /// </summary>
    private void AddInspectedPoint(SyncDataPoint point, bool bInitialBuild)
    {
        Guid designObjId = point.DesignObjId;
        Guid syncId = point.SyncId;

        // Entries without a design object or sync id are not tabled, and the manager is not told
        // about them either.
        if (designObjId == Guid.Empty || syncId == Guid.Empty)
        {
            return;
        }

        // During incremental merges the manager gets the entry at once, whether or not it turns
        // out to be the newest; in the initial build BuildSyncPointTable adds the newest entries
        // afterwards.
        if (!bInitialBuild)
        {
            inspectionDataManager.AddInspectionPoint(designObjId, point);
        }

        // Collects the entries a newer point supersedes; it stays empty when the point is inserted
        // before a later one.
        List<SyncDataPoint> predList = new List<SyncDataPoint>();

        Dictionary<Guid, List<SyncDataPoint>> pointsBySync;
        if (mapDesignObjIdToSyncIdToInspecPoints.ContainsKey(designObjId))
        {
            pointsBySync = mapDesignObjIdToSyncIdToInspecPoints[designObjId];
        }
        else
        {
            pointsBySync = new Dictionary<Guid, List<SyncDataPoint>>();
            mapDesignObjIdToSyncIdToInspecPoints[designObjId] = pointsBySync;
        }

        List<SyncDataPoint> points;
        if (pointsBySync.ContainsKey(syncId))
        {
            points = pointsBySync[syncId];

            int index = 0;
            bool inserted = false;
            // Insertion keeps ascending GpsTime: the point goes before the first entry that is
            // strictly later, so equal times go after existing ones. For times [10, 20], a point
            // at 15 lands at index 1 and supersedes nothing, while a point at 25 is appended and
            // supersedes both.
            foreach (SyncDataPoint added in points)
            {
                if (point.Point.GpsTime < added.Point.GpsTime)
                {
                    points.Insert(index, point);
                    inserted = true;
                    break;
                }
                index++;
            }

            if (!inserted)
            {
                if (points.Count > 0)
                {
                    predList.AddRange(points);
                }
                points.Add(point);
            }
        }
        else
        {
            points = new List<SyncDataPoint>();
            points.Add(point);
            pointsBySync[syncId] = points;
        }

        // Superseded entries are only removed from the manager, never from the tables, so the
        // lists keep their full history and BuildIssueItems can scan it for earlier reinspections
        // and issues.
        if (!bInitialBuild)
        {
            // Remove the points that are replaced by the newer one, including their linked points.
            foreach (var dataPoint in predList)
            {
                inspectionDataManager.RemoveInspectionPoint(dataPoint.Point);

                if (!mapCurrSyncIdToInspecPoints.ContainsKey(dataPoint.ResultId))
                {
                    continue;
                }

                List<SyncDataPoint> listToRemove = mapCurrSyncIdToInspecPoints[dataPoint.ResultId];

                // Starts at 1, so this loop leaves the first point stored for that inspection id
                // and removes only the following points of the inspection.
                for (int i = 1; i < listToRemove.Count; i++)
                {
                    inspectionDataManager.RemoveInspectionPoint(listToRemove[i].Point);
                }
            }
        }
    }

    /// <summary>
    /// A pending point is only dequeued; any other point leaves the general issue list only, while
    /// its entries in the sync tables and in the manager stay.
    /// </summary>
    public void RemovePoint(IGCInspectionPoint point)
    {
        if (pendingPoints.Contains(point))
        {
            pendingPoints.Remove(point);
            return;
        }

        inspectionPoints.Remove(point);
    }

    /// <summary>
    /// Builds the issue items of all pending inspection points and of the general issue points.
    /// </summary>
    public bool BuildIssueItems()
    {
        // Items from the previous call are dropped first, so a failed criteria load returns with
        // an empty list and the pending points still queued.
        issueItems.Clear();

        if (!LoadInspectionCriteria())
        {
            return false;
        }

        // Pending points are merged one by one: each first gets its own entry, then design and
        // autosaved ones are attached, so an attach can see entries made by other pending points.
        // Linked and non-linked points are not separated here, so an inspection's first point must
        // be queued before its linked points for them to find a result group.
        foreach (IGCInspectionPoint point in pendingPoints)
        {
            if (point != null)
            {
                AddInspectedPoint(point, false);
            }
        }

        foreach (IGCInspectionPoint point in pendingPoints)
        {
            if (point != null)
            {
                AddInspectedSyncDataPoint(point, false);
            }
        }

        pendingPoints.Clear();

        // Each list's last entry is the newest result for one design object and sync id, and only
        // that entry can produce an issue.
        foreach (Dictionary<Guid, List<SyncDataPoint>> pointsBySync in mapDesignObjIdToSyncIdToInspecPoints.Values)
        {
            foreach (List<SyncDataPoint> points in pointsBySync.Values)
            {
                if (points.Count > 0)
                {
                    IGCInspectionPoint lastPoint = points[points.Count - 1].Point;

                    object resultObj = lastPoint[PointAttributes.InspectionResultIssue];
                    if (resultObj != null)
                    {
                        JOB_INSPECTION_RESULT_ISSUE issueRes = (JOB_INSPECTION_RESULT_ISSUE)resultObj;
                        if (issueRes.bSentToServer)
                        {
                            // An issue already sent is only reported again if it got new photos
                            bool hasNewPhotos = false;
                            resultObj = lastPoint[PointAttributes.InspectionResultGroup];
                            if (resultObj != null)
                            {
                                JOB_INSPECTION_RESULT_GROUP resultGroup = (JOB_INSPECTION_RESULT_GROUP)resultObj;
                                string photoPaths = resultGroup.wzPhotos;
                                if (!string.IsNullOrEmpty(photoPaths))
                                {
                                    List<string> photoNameList = photoPaths.Split(';').ToList<string>();
                                    // The count assumes each name ends with a ';': "a.jpg;b.jpg;"
                                    // splits into 3 parts, giving 2 photos.
                                    int photoCount = photoNameList.Count - 1;

                                    resultObj = lastPoint[PointAttributes.InspectionResultIssuePhotos];
                                    if (resultObj != null)
                                    {
                                        JOB_INSPECTION_RESULT_ISSUE_PHOTO[] syncedPhotos = (JOB_INSPECTION_RESULT_ISSUE_PHOTO[])resultObj;
                                        // New photos exist when fewer photos are recorded as
                                        // synced than are listed, for example 1 synced of 2
                                        // listed; with no synced photo attribute, any listed photo
                                        // counts as new.
                                        if (syncedPhotos.Length < photoCount)
                                        {
                                            hasNewPhotos = true;
                                        }
                                    }
                                    else if (photoCount > 0)
                                    {
                                        hasNewPhotos = true;
                                    }
                                }
                            }

                            if (!hasNewPhotos)
                            {
                                continue;
                            }
                        }
                    }

                    bool isReinspection = false;
                    // Walks the earlier entries from newest to oldest; the result is a
                    // reinspection if any earlier point is flagged as one or already carries a
                    // non-empty issue id. A list with one entry is never a reinspection, and
                    // IsIssueToBeUploaded repeats the same test.
                    for (int i = points.Count - 2; i >= 0; i--)
                    {
                        if (points[i].Point.IsReinspection)
                        {
                            isReinspection = true;
                            break;
                        }

                        resultObj = points[i].Point[PointAttributes.InspectionResultIssue];
                        if (resultObj != null)
                        {
                            JOB_INSPECTION_RESULT_ISSUE previousIssue = (JOB_INSPECTION_RESULT_ISSUE)resultObj;
                            if (previousIssue.gIssueId != Guid.Empty)
                            {
                                isReinspection = true;
                                break;
                            }
                        }
                    }

                    // BuildIssueItem returns null for a passed first inspection, a missing
                    // position or result group, or an issue already sent that has no unsynced
                    // photos.
                    TAMIssueItem item = BuildIssueItem(lastPoint, isReinspection);
                    if (item != null)
                    {
                        issueItems.Add(item);
                    }
                }
            }
        }

        // General issues come from recorded job points outside the three inspection data groups;
        // each record is loaded only while its item is built and then unloaded, and a point whose
        // record fails to load is skipped.
        foreach (IGCInspectionPoint point in inspectionPoints)
        {
            GCJobPoint jobPoint = point as GCJobPoint;
            if (jobPoint != null
                && jobPoint.DataGroup != jobDataGroup.INSPECTION_DESIGN
                && jobPoint.DataGroup != jobDataGroup.INSPECTION_AUTOSAVED
                && jobPoint.DataGroup != jobDataGroup.INSPECTION_MEASURED)
            {
                JobDataMarshaller.FeatureSession session = default(JobDataMarshaller.FeatureSession);
                if (JobDataMarshaller.JobLoadPointRecord(dataSession, jobPoint.RecordID, ref session))
                {
                    TAMIssueItem item = BuildGeneralIssueItem(jobPoint, session);
                    if (item != null)
                    {
                        issueItems.Add(item);
                    }
                    JobDataMarshaller.JobUnloadPointRecord(dataSession, ref session);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the list itself, which the next BuildIssueItems clears and refills.
    /// </summary>
    public IEnumerable<TAMIssueItem> GetIssueItems()
    {
        return issueItems;
    }

    /// <summary>
    /// Stores the server issue id and time in the point record and marks the issue as sent.
    /// </summary>
    public bool SaveIssueItem(TAMIssueItem item, Guid gid, DateTime updateTime)
    {
        // Marks an issue as sent only once: a record whose issue is already flagged is unloaded
        // untouched and false is returned. A record without an issue attribute gets a default one
        // filled in. The record is saved even if writing the attribute fails, and the return value
        // reflects only that write.
        JobDataMarshaller.FeatureSession session = default(JobDataMarshaller.FeatureSession);
        if (!JobDataMarshaller.JobLoadPointRecord(dataSession, item.PointRecordID, ref session))
        {
            return false;
        }

        JOB_INSPECTION_RESULT_ISSUE issue = default(JOB_INSPECTION_RESULT_ISSUE);
        if (JobDataMarshaller.GetPointInspectionResultIssue(session, ref issue))
        {
            if (issue.bSentToServer)
            {
                JobDataMarshaller.JobUnloadPointRecord(dataSession, ref session);
                return false;
            }
        }

        issue.gIssueId = gid;
        issue.issueDateTime = new SYSTEMTIME(updateTime);
        issue.bSentToServer = true;
        bool result = JobDataMarshaller.SetPointInspectionResultIssue(session, ref issue);
        JobDataMarshaller.JobSavePointRecord(dataSession, session);
        JobDataMarshaller.JobUnloadPointRecord(dataSession, ref session);
        return result;
    }

    /// <summary>
    /// Copies the issue id, time and sent flag of the item's point record into the ref arguments;
    /// on false they keep their incoming values.
    /// </summary>
    public bool ReadIssueState(TAMIssueItem item, ref Guid gid, ref DateTime updateTime, ref bool bSentToServer)
    {
        JobDataMarshaller.FeatureSession session = default(JobDataMarshaller.FeatureSession);
        if (!JobDataMarshaller.JobLoadPointRecord(dataSession, item.PointRecordID, ref session))
        {
            return false;
        }

        JOB_INSPECTION_RESULT_ISSUE issue = default(JOB_INSPECTION_RESULT_ISSUE);
        if (!JobDataMarshaller.GetPointInspectionResultIssue(session, ref issue))
        {
            JobDataMarshaller.JobUnloadPointRecord(dataSession, ref session);
            return false;
        }

        gid = issue.gIssueId;
        updateTime = issue.issueDateTime.DateTime();
        bSentToServer = issue.bSentToServer;
        JobDataMarshaller.JobUnloadPointRecord(dataSession, ref session);
        return true;
    }

    /// <summary>
    /// Appends one photo entry: the stored count goes up by one and the photo is written at the new
    /// last index, so 2 existing photos give count 3 and index 2. A count that cannot be read
    /// counts as zero, and the raised count is saved even when writing the photo fails.
    /// </summary>
    public bool WriteIssuePhoto(TAMIssueItem item, string photoName, Guid photoIssueId, DateTime updateTime)
    {
        JobDataMarshaller.FeatureSession session = default(JobDataMarshaller.FeatureSession);
        if (!JobDataMarshaller.JobLoadPointRecord(dataSession, item.PointRecordID, ref session))
        {
            return false;
        }

        int photoCount = 0;
        int existingCount;
        if (JobDataMarshaller.JobGetPointInspectionResultIssuePhotoCount(session, out existingCount))
        {
            photoCount = existingCount;
        }

        photoCount++;
        if (!JobDataMarshaller.JobSetPointInspectionResultIssuePhotoCount(session, photoCount))
        {
            JobDataMarshaller.JobUnloadPointRecord(dataSession, ref session);
            return false;
        }

        JOB_INSPECTION_RESULT_ISSUE_PHOTO photo = default(JOB_INSPECTION_RESULT_ISSUE_PHOTO);
        photo.wzPhoto = photoName;
        photo.gPhotoIssueId = photoIssueId;
        photo.issueDateTime = new SYSTEMTIME(updateTime);
        bool result = JobDataMarshaller.SetPointInspectionResultIssuePhoto(session, photoCount - 1, ref photo);
        JobDataMarshaller.JobSavePointRecord(dataSession, session);
        JobDataMarshaller.JobUnloadPointRecord(dataSession, ref session);
        return result;
    }

    /// <summary>
    /// Returns the live key collection of the design-object table; adding a design object while it
    /// is being enumerated makes the enumerator throw.
    /// </summary>
    public IEnumerable<Guid> GetDesignObjectIds()
    {
        return mapDesignObjIdToSyncIdToInspecPoints.Keys;
    }

    /// <summary>
    /// On false, result is left as the default value.
    /// </summary>
    private bool TryGetResultGroup(IGCInspectionPoint point, out JOB_INSPECTION_RESULT_GROUP result)
    {
        result = default(JOB_INSPECTION_RESULT_GROUP);

        object resultObj = point[PointAttributes.InspectionResultGroup];

        if (resultObj == null)
        {
            return false;
        }

        result = (JOB_INSPECTION_RESULT_GROUP)resultObj;
        return true;
    }

    /// <summary>
    /// Lazily yields, for each sync id, the newest entry and, when bIncludeAutoSaved is set, the
    /// other entries of the inspection list found through its ResultId. The newest entry is skipped
    /// in that list by reference, so it is yielded once, and an unknown design object yields
    /// nothing. Because it is lazy, it reads the tables as they stand when enumerated.
    /// </summary>
    public IEnumerable<SyncDataPoint> GetSyncDataPointsForDesignObjectPerSyncId(Guid designObjId, bool bIncludeAutoSaved)
    {
        if (!mapDesignObjIdToSyncIdToInspecPoints.ContainsKey(designObjId))
        {
            yield break;
        }

        Dictionary<Guid, List<SyncDataPoint>> pointsBySync = mapDesignObjIdToSyncIdToInspecPoints[designObjId];

        foreach (Guid syncId in pointsBySync.Keys)
        {
            List<SyncDataPoint> points = pointsBySync[syncId];
            // Lists in this table always hold at least one entry, so this index is valid.
            SyncDataPoint lastPoint = points[points.Count - 1];
            yield return lastPoint;

            if (bIncludeAutoSaved && mapCurrSyncIdToInspecPoints.ContainsKey(lastPoint.ResultId))
            {
                foreach (SyncDataPoint point in mapCurrSyncIdToInspecPoints[lastPoint.ResultId])
                {
                    if (point == lastPoint)
                    {
                        continue;
                    }

                    yield return point;
                }
            }
        }
    }

    /// <summary>
    /// Compares the newest entry of each sync id and returns the one with the greatest GpsTime; on
    /// a tie the one met first in dictionary order wins, and an unknown design object gives null.
    /// </summary>
    public SyncDataPoint GetLastSyncDataPointForDesignObject(Guid designObjId)
    {
        if (!mapDesignObjIdToSyncIdToInspecPoints.ContainsKey(designObjId))
        {
            return null;
        }

        Dictionary<Guid, List<SyncDataPoint>> pointsBySync = mapDesignObjIdToSyncIdToInspecPoints[designObjId];
        SyncDataPoint lastPoint = null;

        foreach (Guid syncId in pointsBySync.Keys)
        {
            List<SyncDataPoint> points = pointsBySync[syncId];
            SyncDataPoint candidate = points[points.Count - 1];

            if (lastPoint == null)
            {
                lastPoint = candidate;
            }
            else if (lastPoint.Point.GpsTime < candidate.Point.GpsTime)
            {
                lastPoint = candidate;
            }
        }

        return lastPoint;
    }

    /// <summary>
    /// Returns the first entry, across all sync ids, whose DesignPoint is the given object by
    /// reference, which is not necessarily the newest; null when nothing matches.
    /// </summary>
    public SyncDataPoint GetLastSyncDataPointForDesignPoint(IGCInspectionPoint designPoint, Guid designObjId)
    {
        if (!mapDesignObjIdToSyncIdToInspecPoints.ContainsKey(designObjId))
        {
            return null;
        }

        Dictionary<Guid, List<SyncDataPoint>> pointsBySync = mapDesignObjIdToSyncIdToInspecPoints[designObjId];

        foreach (Guid syncId in pointsBySync.Keys)
        {
            List<SyncDataPoint> points = pointsBySync[syncId];
            foreach (SyncDataPoint dataPoint in points)
            {
                if (dataPoint.DesignPoint != designPoint)
                {
                    continue;
                }

                return dataPoint;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads all inspection criteria collections and their criterions from the job file and caches them.
    /// </summary>
    private bool LoadInspectionCriteria()
    {
        // The caches are cleared first, so a failed load leaves them empty rather than stale.
        criteriaCollectionRecords.Clear();
        criterionEntries.Clear();

        JobDataMarshaller.InspectionCriteriaCollections collections = default(JobDataMarshaller.InspectionCriteriaCollections);
        if (!JobDataMarshaller.JobLoadInspectionCriteriaCollections(dataSession, ref collections))
        {
            return false;
        }

        int collectionCount;
        JobDataMarshaller.JobGetInspectionCriteriaCollectionTotalCount(collections, out collectionCount);

        for (int i = 0; i < collectionCount; ++i)
        {
            JobDataMarshaller.ObjectReference record = default(JobDataMarshaller.ObjectReference);
            JobDataMarshaller.GetInspectionCriteriaCollectionByIndex(collections, i, ref record);
            criteriaCollectionRecords[i] = record;

            JobDataMarshaller.BlockSession block = default(JobDataMarshaller.BlockSession);
            // The criterion block is loaded and unloaded once per collection and queried with that
            // collection's index.
            JobDataMarshaller.JobLoadInspectionCriterions(dataSession, ref block);

            int criterionCount;
            JobDataMarshaller.JobGetInspectionCriterionCount(block, (uint)i, out criterionCount);

            for (int j = 0; j < criterionCount; ++j)
            {
                JobDataMarshaller.BlockEntryBuffer entry = default(JobDataMarshaller.BlockEntryBuffer);
                JobDataMarshaller.GetInspectionCriterion(block, (uint)i, j, ref entry);
                // ObjectKey compares by value, so later lookups with a fresh key object find this
                // entry.
                criterionEntries[new ObjectKey((uint)i, (uint)j)] = entry;
            }

            JobDataMarshaller.JobUnloadInspectionCriterions(dataSession, ref block);
        }

        JobDataMarshaller.JobUnloadInspectionCriteriaCollections(dataSession, ref collections);
        return true;
    }

    /// <summary>
    /// Writes tabCount tab characters, the text and a CRLF; a count of zero or less adds no tabs.
    /// </summary>
    private void AppendNewLine(StringBuilder builder, string text, int tabCount)
    {
        for (int i = 0; i < tabCount; ++i)
        {
            builder.Append('\t');
        }

        builder.Append(text);
        builder.Append("\r\n");
    }

    private void AppendNewLine(StringBuilder builder, string text)
    {
        AppendNewLine(builder, text, 0);
    }

    /// <summary>
    /// Appends the utility network, run, structure and structure type lines, each with an empty
    /// value when the design properties are missing. It then reads the additional data XML, a root
    /// whose Attribute children hold Name and UserValue elements. A surface node entry adds one
    /// more line, and the utility node value comes back through the out parameter, staying null
    /// when absent or when the XML cannot be parsed.
    /// </summary>
    private void GetContentFromPointResultsAttributes(IShapeAttributeMap attributes, StringBuilder content, out string utilityNodeValue)
    {
        utilityNodeValue = null;

        string networkName = "";
        string runName = "";
        string structureName = "";
        string structureType = "";
        string additionalData = "";

        object propsObj = attributes[PointAttributes.VclDesignProps];
        if (propsObj != null)
        {
            JOB_VCL_OBJ_PROPS props = (JOB_VCL_OBJ_PROPS)propsObj;
            networkName = props.wzNetworkName;
            runName = props.wzRunName;
            structureName = props.wzStructureName;
            structureType = props.wzStructureType;
            additionalData = props.wzAdditionalData;
        }

        AppendNewLine(content, SCS900Strings.Lbl_UtilityNetwork.ToString() + SCS900Strings.ValueLabelSeparator + networkName);
        AppendNewLine(content, SCS900Strings.Lbl_UtilityRun.ToString() + SCS900Strings.ValueLabelSeparator + runName);
        AppendNewLine(content, SCS900Strings.Lbl_UtilityStructure.ToString() + SCS900Strings.ValueLabelSeparator + structureName);
        AppendNewLine(content, SCS900Strings.Lbl_UtilityStructureType.ToString() + SCS900Strings.ValueLabelSeparator + structureType);

        if (!string.IsNullOrEmpty(additionalData))
        {
            try
            {
                Dictionary<string, string> keyInfoMap = XElement.Parse(additionalData)
                .Elements("Attribute").ToDictionary(el => el.Element("Name").Value, el => el.Element("UserValue").Value);
                if (keyInfoMap.ContainsKey(JobFileIssueReportHelper.STRING_SURFACE_NODE))
                {
                    AppendNewLine(content, string.Format("{0}:{1}", JobFileReportMiscHelper.stringSurfaceName, keyInfoMap[JobFileIssueReportHelper.STRING_SURFACE_NODE]));
                }

                if (keyInfoMap.ContainsKey(JobFileIssueReportHelper.STRING_UTILITY_NODE))
                {
                    utilityNodeValue = keyInfoMap[JobFileIssueReportHelper.STRING_UTILITY_NODE];
                }
            }
            catch (XmlException)
            {
                // Do nothing for corrupted XML data
            }
        }
    }

    /// <summary>
    /// Builds the issue for the newest result of one design object and sync id. The content is
    /// built in this order: notes, utility lines, station, results label, inspection status and,
    /// when criteria results exist, the utility node value.
    /// </summary>
    private TAMIssueItem BuildIssueItem(IGCInspectionPoint point, bool isReinspection)
    {
        IShapeAttributeMap attributes = point[new ShapeAttribute[]
        {
            PointAttributes.GpsRawData,
            PointAttributes.OperatorInfo,
            PointAttributes.InspectionResultGroup,
            PointAttributes.InspectionCritieraResults,
            PointAttributes.InspectionResultIssue,
            PointAttributes.ControllerInfo,
            PointAttributes.VclDesignRef,
            PointAttributes.VclDesignProps,
            PointAttributes.InspectionResultIssuePhotos,
            PointAttributes.DesignStationOffset,
            PointAttributes.InspectionResultIssuePhotos
        }];

        object resultObj = attributes[PointAttributes.GpsRawData];
        if (resultObj == null)
        {
            return null;
        }

        JOB_GPS_RAW_DATA gpsRawData = (JOB_GPS_RAW_DATA)resultObj;

        double dNorthing = NLFormat.GeodRadToHr(gpsRawData.dLatitude);
        double dEasting = NLFormat.GeodRadToHr(gpsRawData.dLongitude);
        double dHeight = gpsRawData.dHeight;

        // Northing and easting are converted from the raw latitude and longitude, and a missing
        // value ends the build; the height is used as is.
        if (NLConstants.AreAnyMissingValue(new double[] { dNorthing, dEasting }))
        {
            return null;
        }

        TAMIssueItem item = new TAMIssueItem(dNorthing, dEasting, dHeight);
        item.UpdateDateVal = point.GpsTime;
        // The creation date is set below only for a failed first inspection, so reinspections and
        // passed results carry none.
        item.CreationDateVal = null;

        // SaveIssueItem, ReadIssueState and WriteIssuePhoto later load this record id; a point
        // that is not a GCJobPoint keeps the default id.
        if (point is GCJobPoint)
        {
            item.PointRecordID = ((GCJobPoint)point).RecordID;
        }

        // Get controller's info and add to accessor
        resultObj = attributes[PointAttributes.ControllerInfo];
        if (resultObj != null)
        {
            JOB_CONTROLLER_INFO controllerInfo = (JOB_CONTROLLER_INFO)resultObj;
            item.CreatedByDeviceIdVal = controllerInfo.wzControllerDeviceId;
        }

        resultObj = attributes[PointAttributes.InspectionResultGroup];
        if (resultObj == null)
        {
            return null;
        }

        JOB_INSPECTION_RESULT_GROUP resultGroup = (JOB_INSPECTION_RESULT_GROUP)resultObj;

        // Get content
        StringBuilder content = new StringBuilder();
        AppendNewLine(content, SCS900Strings.Lbl_Notes.ToString());
        AppendNewLine(content, resultGroup.wzNote);
        AppendNewLine(content, "");

        string utilityNodeValue;
        GetContentFromPointResultsAttributes(attributes, content, out utilityNodeValue);

        resultObj = attributes[PointAttributes.VclDesignRef];
        if (resultObj != null)
        {
            JOB_VCL_OBJ_REF objRef = (JOB_VCL_OBJ_REF)resultObj;
            item.ProjectID = objRef.gProject;
            item.ObjectID = objRef.gObject;
        }

        resultObj = attributes[PointAttributes.DesignStationOffset];
        if (resultObj != null)
        {
            JOB_STATIONOFFSET stationOffset = (JOB_STATIONOFFSET)resultObj;
            double station = stationOffset.dStation;
            AppendNewLine(content, string.Concat(
                SCS900Strings.Lbl_Station,
                SCS900Strings.ValueLabelSeparator,
                Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Station).ToString(station, false, true)));
        }

        AppendNewLine(content, SCS900Strings.Lbl_Results.ToString() + ":");

        item.SyncID = resultGroup.gSyncId;
        string photoPaths = resultGroup.wzPhotos;
        // Photos are the names in wzPhotos minus the trailing empty part and minus names already
        // synced; List.Remove drops only the first match, so a name listed twice and synced once
        // stays. Photos stays unset when nothing is left.
        if (!string.IsNullOrEmpty(photoPaths))
        {
            List<string> photoNameList = photoPaths.Split(';').ToList<string>();

            // Remove the empty path
            if (photoNameList.Count > 0)
            {
                if (string.IsNullOrEmpty(photoNameList[photoNameList.Count - 1]))
                {
                    photoNameList.RemoveAt(photoNameList.Count - 1);
                }
            }

            // eliminate the already synced photos
            resultObj = attributes[PointAttributes.InspectionResultIssuePhotos];
            if (resultObj != null)
            {
                JOB_INSPECTION_RESULT_ISSUE_PHOTO[] photoAttribs = (JOB_INSPECTION_RESULT_ISSUE_PHOTO[])resultObj;
                for (int i = 0; i < photoAttribs.Length; i++)
                {
                    photoNameList.Remove(photoAttribs[i].wzPhoto);
                }
            }

            if (photoNameList.Count > 0)
            {
                item.Photos = photoNameList.ToArray();
            }
        }

        // Any result other than FAILED is handled as passed.
        if (resultGroup.eInspectionResult == jobInspectionResultType.FAILED)
        {
            item.StatusVal = "OPEN";
            AppendNewLine(content, SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_Inspection, SCS900Strings.Value_Failed).ToString());

            if (!isReinspection)
            {
                item.CreationDateVal = point.GpsTime;
            }
        }
        else
        {
            // No need for an issue for a passed first inspection.
            if (!isReinspection)
            {
                return null;
            }

            item.StatusVal = "CLOSED";
            AppendNewLine(content, SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_ReinspectionStatus, SCS900Strings.Value_Passed).ToString());
        }

        // Last updated user name
        resultObj = attributes[PointAttributes.OperatorInfo];
        // The operator always becomes the updater, but becomes the creator only for a first
        // inspection, so a reinspection carries no creator.
        if (resultObj != null)
        {
            JOB_OPERATOR_INFO operatorInfo = (JOB_OPERATOR_INFO)resultObj;
            if (!string.IsNullOrEmpty(operatorInfo.wzName))
            {
                item.UpdaterVal = operatorInfo.wzName;
                item.CreatorVal = isReinspection ? null : operatorInfo.wzName;
            }
        }

        resultObj = attributes[PointAttributes.InspectionResultIssue];
        if (resultObj != null)
        {
            JOB_INSPECTION_RESULT_ISSUE inspectionResultIssue = (JOB_INSPECTION_RESULT_ISSUE)resultObj;
            // An issue already sent is only resent while unsynced photos remain; for example, two
            // listed and two synced leave none and give null.
            if (inspectionResultIssue.bSentToServer)
            {
                if (item.Photos == null || item.Photos.Length == 0)
                {
                    return null;
                }
            }
            item.IssueID = inspectionResultIssue.gIssueId;
        }

        // The utility node value is written only when criteria results exist, and its extra CRLF
        // leaves a blank line; a null value writes just the line breaks.
        resultObj = attributes[PointAttributes.InspectionCritieraResults];
        if (resultObj != null)
        {
            AppendNewLine(content, utilityNodeValue + "\r\n");
        }

        item.ContentVal = content.ToString();
        // Severity is fixed, and the subject is built from the point name.
        item.SeverityVal = "CRITIC";
        item.SubjectVal = SCS900Strings.ValueLabelWithValueFormat(
            SCS900Strings.Lbl_InspectionIssueSubject,
            NLSmartString.FromFixedText(point.Name)).ToString();

        return item;
    }

    /// <summary>
    /// Builds an issue from a recorded job point that carries the issue markup feature code. It
    /// returns null when GPS data, a valid position or the result group is missing, when the issue
    /// was already sent, or when the feature code cannot be read, is invalid or has another name.
    /// Unlike inspection issues, a sent general issue is never reported again, and each field that
    /// has a value becomes one content line.
    /// </summary>
    private TAMIssueItem BuildGeneralIssueItem(GCJobPoint point, JobDataMarshaller.FeatureSession session)
    {
        IShapeAttributeMap attributes = point[new ShapeAttribute[]
        {
            PointAttributes.GpsRawData,
            PointAttributes.OperatorInfo,
            PointAttributes.InspectionResultGroup,
            PointAttributes.InspectionResultIssue,
            PointAttributes.ControllerInfo
        }];

        object resultObj = attributes[PointAttributes.GpsRawData];
        if (resultObj == null)
        {
            return null;
        }

        JOB_GPS_RAW_DATA gpsRawData = (JOB_GPS_RAW_DATA)resultObj;

        double dNorthing = NLFormat.GeodRadToHr(gpsRawData.dLatitude);
        double dEasting = NLFormat.GeodRadToHr(gpsRawData.dLongitude);
        double dHeight = gpsRawData.dHeight;

        if (NLConstants.AreAnyMissingValue(new double[] { dNorthing, dEasting }))
        {
            return null;
        }

        TAMIssueItem item = new TAMIssueItem(dNorthing, dEasting, dHeight);
        // A general issue always carries its record id, since the point is a GCJobPoint.
        item.PointRecordID = point.RecordID;

        resultObj = attributes[PointAttributes.OperatorInfo];
        if (resultObj != null)
        {
            JOB_OPERATOR_INFO operatorInfoRaw = (JOB_OPERATOR_INFO)resultObj;
            if (!string.IsNullOrEmpty(operatorInfoRaw.wzName))
            {
                item.CreatorVal = operatorInfoRaw.wzName;
                item.UpdaterVal = operatorInfoRaw.wzName;
            }
        }

        // Get controller's info and add to accessor
        resultObj = attributes[PointAttributes.ControllerInfo];
        if (resultObj != null)
        {
            JOB_CONTROLLER_INFO controllerInfo = (JOB_CONTROLLER_INFO)resultObj;
            item.CreatedByDeviceIdVal = controllerInfo.wzControllerDeviceId;
        }

        // Both dates are the point's GPS time.
        item.CreationDateVal = point.GpsTime;
        item.UpdateDateVal = point.GpsTime;

        resultObj = attributes[PointAttributes.InspectionResultGroup];
        if (resultObj == null)
        {
            return null;
        }

        JOB_INSPECTION_RESULT_GROUP resultGroup = (JOB_INSPECTION_RESULT_GROUP)resultObj;
        item.ContentVal = resultGroup.wzNote;
        item.SyncID = resultGroup.gSyncId;

        resultObj = attributes[PointAttributes.InspectionResultIssue];
        if (resultObj != null)
        {
            JOB_INSPECTION_RESULT_ISSUE inspectionResultIssue = (JOB_INSPECTION_RESULT_ISSUE)resultObj;
            if (inspectionResultIssue.bSentToServer)
            {
                return null;
            }
        }

        // The feature code is read from the point record itself; the session argument is only used
        // for the project name below.
        FxlJobFileHandler fxlCodeHandler = new FxlJobFileHandler();
        FxlCodeAttribute fxlCodeItem = fxlCodeHandler.ReadAttributeFromPointRecord(point);

        if (fxlCodeItem == null || !fxlCodeItem.IsDataValid())
        {
            return null;
        }

        // Only issue markup points are reported as general issues
        if (string.Compare(fxlCodeItem.GetCodeName(), FxlFile.IssueMarkupCodeName, true) != 0)
        {
            return null;
        }

        // Get last updated user name
        resultObj = attributes[PointAttributes.OperatorInfo];
        if (resultObj != null)
        {
            JOB_OPERATOR_INFO operatorInfo = (JOB_OPERATOR_INFO)resultObj;
            if (!string.IsNullOrEmpty(operatorInfo.wzName))
            {
                item.UpdaterVal = operatorInfo.wzName;
                item.CreatorVal = operatorInfo.wzName;
            }
        }

        StringBuilder content = new StringBuilder();
        List<string> photoNames = new List<string>();

        // Fields that cannot be read or have an empty value are skipped; each remaining one is
        // formatted by its type and appended as a label and value line ending in CRLF.
        for (int iField = 0; iField < fxlCodeItem.GetAttributeCount(); ++iField)
        {
            FXLAttribute fxlItem;
            if (!fxlCodeItem.GetAttribute(iField, out fxlItem) || fxlItem.IsUserValueEmpty())
            {
                continue;
            }

            string strRes = null;
            switch (fxlItem.Type())
            {
                case FXLAttribute.AttributeType.FXL_TYPE_DOUBLE:
                    {
                        FXLDoubleAttribute doubleItem = (FXLDoubleAttribute)fxlItem;
                        // A double equal to the missing-value marker is skipped, and the rest use
                        // the distance format with the field's own precision; likewise an integer
                        // equal to int.MinValue is skipped.
                        if (!doubleItem.IsUserValueEmpty() && doubleItem.GetUserValue() != NLConstants.MissingValue)
                        {
                            strRes = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance3).ToString(
                                doubleItem.GetUserValue(), doubleItem.m_nPrecision).ToString();
                        }
                        break;
                    }
                case FXLAttribute.AttributeType.FXL_TYPE_INTEGER:
                    {
                        FXLIntegerAttribute intItem = (FXLIntegerAttribute)fxlItem;
                        if (!intItem.IsUserValueEmpty() && intItem.GetUserValue() != int.MinValue)
                        {
                            strRes = intItem.GetUserValue().ToString();
                        }
                        break;
                    }
                case FXLAttribute.AttributeType.FXL_TYPE_STRING:
                    {
                        FXLStringAttribute strItem = (FXLStringAttribute)fxlItem;
                        if (!strItem.IsUserValueEmpty())
                        {
                            strRes = strItem.GetUserValue();
                        }
                        break;
                    }
                case FXLAttribute.AttributeType.FXL_TYPE_LIST:
                    {
                        FXLListAttribute listItem = (FXLListAttribute)fxlItem;
                        strRes = listItem.GetUserValue();
                        break;
                    }
                case FXLAttribute.AttributeType.FXL_TYPE_DATE:
                    {
                        FXLDateAttribute dateItem = (FXLDateAttribute)fxlItem;
                        strRes = Formatters.Instance.GetDateFormatter(DateFormatTypes.MmddyyyySlash).ToString(dateItem.GetUserValue()).ToString();
                        break;
                    }
                case FXLAttribute.AttributeType.FXL_TYPE_TIME:
                    {
                        FXLTimeAttribute timeItem = (FXLTimeAttribute)fxlItem;
                        strRes = Formatters.Instance.GetTimeFormatter(TimeFormatTypes.HhmmssA).ToString(timeItem.GetUserValue()).ToString();
                        break;
                    }
                case FXLAttribute.AttributeType.FXL_TYPE_PHOTO:
                    {
                        // A photo field adds its value both to the photo list and to the content.
                        FXLPhotoAttribute photoItem = (FXLPhotoAttribute)fxlItem;
                        strRes = photoItem.GetUserValue();
                        photoNames.Add(strRes);
                        break;
                    }
                default:
                    // Inside the for loop, continue moves on to the next field, so a field of any
                    // other type writes no line.
                    continue;
            }

            if (strRes != null)
            {
                content.Append(SCS900Strings.ValueLabelWithValueFormat(
                    NLSmartString.FromFixedText(fxlItem.m_sName),
                    NLSmartString.FromFixedText(strRes)).ToString() + "\r\n");
            }
        }

        // Only the project name is taken from the point data, for the subject; ProjectID stays
        // empty.
        JobDataMarshaller.ProjectHandle projectInfo = new JobDataMarshaller.ProjectHandle();
        JobDataMarshaller.GetPointData(session, ref projectInfo);

        item.ProjectID = Guid.Empty;
        // Photos is always an array here, possibly empty, whereas BuildIssueItem leaves it unset
        // when no photo remains.
        item.Photos = photoNames.ToArray();
        item.ContentVal = content.ToString();
        item.SeverityVal = "CRITIC";
        item.StatusVal = "OPEN";
        item.SubjectVal = SCS900Strings.ValueLabelWithValueFormat(
            SCS900Strings.Lbl_GeneralIssueName,
            NLSmartString.FromFixedText(projectInfo.Name)).ToString();

        return item;
    }

    /// <summary>
    /// Each call reloads every criteria collection and criterion from the job file before looking
    /// up the collection index, so repeated lookups repeat the whole load, and a failed load
    /// returns false.
    /// </summary>
    public bool TryGetRecord(int index, out JobDataMarshaller.ObjectReference record)
    {
        record = default(JobDataMarshaller.ObjectReference);

        if (!LoadInspectionCriteria())
        {
            return false;
        }

        if (!criteriaCollectionRecords.ContainsKey(index))
        {
            return false;
        }

        record = criteriaCollectionRecords[index];
        return true;
    }

    /// <summary>
    /// Looks up criterion itemIndex of collection recordIndex after the same full reload; a
    /// negative index wraps to a large uint and is not found.
    /// </summary>
    public bool TryGetItem(int recordIndex, int itemIndex, out JobDataMarshaller.BlockEntryBuffer item)
    {
        item = default(JobDataMarshaller.BlockEntryBuffer);

        ObjectKey key = new ObjectKey((uint)recordIndex, (uint)itemIndex);
        if (!LoadInspectionCriteria())
        {
            return false;
        }

        if (!criterionEntries.ContainsKey(key))
        {
            return false;
        }

        item = criterionEntries[key];
        return true;
    }

    /// <summary>
    /// Tells whether a point's result would be uploaded: a FAILED result always is, without the
    /// sent flag being checked. Any other result needs its design object and sync id in the table,
    /// a newest entry not yet sent, and an earlier entry that is a reinspection or carries an issue
    /// id.
    /// </summary>
    public bool IsIssueToBeUploaded(IGCPoint point)
    {
        IShapeAttributeMap attributeMap = point[new ShapeAttribute[] { PointAttributes.InspectionResultGroup, PointAttributes.VclDesignRef }];
        object resObj = attributeMap[PointAttributes.InspectionResultGroup];

        if (resObj == null)
        {
            return false;
        }

        JOB_INSPECTION_RESULT_GROUP result = (JOB_INSPECTION_RESULT_GROUP)resObj;
        Guid syncId = result.gSyncId;

        if (result.eInspectionResult == jobInspectionResultType.FAILED)
        {
            return true;
        }

        object resultObj = attributeMap[PointAttributes.VclDesignRef];
        if (resultObj == null)
        {
            return false;
        }

        JOB_VCL_OBJ_REF objRef = (JOB_VCL_OBJ_REF)resultObj;
        Guid objectId = objRef.gObject;

        if (!mapDesignObjIdToSyncIdToInspecPoints.ContainsKey(objectId))
        {
            return false;
        }

        Dictionary<Guid, List<SyncDataPoint>> pointsBySync = mapDesignObjIdToSyncIdToInspecPoints[objectId];

        if (!pointsBySync.ContainsKey(syncId))
        {
            return false;
        }

        List<SyncDataPoint> points = pointsBySync[syncId];

        if (points.Count <= 0)
        {
            return false;
        }

        // The latest inspection result must not be sent already
        IGCInspectionPoint lastPoint = points[points.Count - 1].Point;
        var tempIssueObj = lastPoint[PointAttributes.InspectionResultIssue];
        if (tempIssueObj != null)
        {
            JOB_INSPECTION_RESULT_ISSUE issueRes = (JOB_INSPECTION_RESULT_ISSUE)tempIssueObj;
            if (issueRes.bSentToServer)
            {
                return false;
            }
        }

        // Same backward scan as in BuildIssueItems; a list with a single entry gives false.
        for (int i = points.Count - 2; i >= 0; --i)
        {
            if (points[i].Point.IsReinspection)
            {
                return true;
            }

            tempIssueObj = points[i].Point[PointAttributes.InspectionResultIssue];
            if (tempIssueObj != null)
            {
                JOB_INSPECTION_RESULT_ISSUE issueRes = (JOB_INSPECTION_RESULT_ISSUE)tempIssueObj;
                if (issueRes.gIssueId != Guid.Empty)
                {
                    return true;
                }
            }
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Value key for the criterion cache: two keys are equal when both parts match, and the hash is
    /// the XOR of the parts, so (1, 2) and (2, 1) both hash to 3 and are told apart by Equals.
    /// </summary>
    private class ObjectKey
    {
        private uint firstPart;
        private uint secondPart;

        public uint FirstPart
        {
            get
            {
                return firstPart;
            }
            private set
            {
                firstPart = value;
            }
        }

        public uint SecondPart
        {
            get
            {
                return secondPart;
            }
            private set
            {
                secondPart = value;
            }
        }

        public ObjectKey(uint first, uint second)
        {
            FirstPart = first;
            SecondPart = second;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ObjectKey other = obj as ObjectKey;
            if (other == null)
            {
                return false;
            }

            return FirstPart == other.FirstPart && SecondPart == other.SecondPart;
        }

        public override int GetHashCode()
        {
            return (int)(FirstPart ^ SecondPart);
        }
    }
}
