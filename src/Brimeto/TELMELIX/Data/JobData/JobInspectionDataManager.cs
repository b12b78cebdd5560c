/*
 * Keeps the per-job inspection state for utility runs, lines and nodes. Lines and nodes are stored
 * by object guid, each line gets a PolylineInspectionTracker, and measured SyncDataPoints are
 * filed under a line's tracker or under a node's point list. Callers add runs, lines and nodes
 * first, then call InitRunObjects, which builds the trackers and the issue report's sync table and
 * picks the active run and object from the last measured point. AddInspectionPoint and
 * RemoveInspectionPoint then update that state, and the completion, recheck and report-type
 * queries read the active object, the trackers and the issue report. Reset empties everything so
 * the sequence can start again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Data.JobData.IssueReports;
using Brimeto.TELMELIX.Resources.Strings;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Data.JobData
{
    /// <summary>
    /// Implements IInspectionDataManager over in-memory collections; most queries either act on the
    /// active line's tracker or delegate to the issue report and the job document.
    /// </summary>
    public class JobInspectionDataManager : IInspectionDataManager
    {
        /// <summary>
        /// Runs in the order they were added; GetLineObjectFromObjectId,
        /// GetRunWithLastMeasuredPoint and GetUtilityRunPolylineByName search them in this order,
        /// so the earliest matching run wins.
        /// </summary>
        private List<IGCUtilityRunPolyline> _runPolylines;

        /// <summary>
        /// Keyed by each line's ObjectGuid, so adding a second line with the same guid replaces the
        /// first.
        /// </summary>
        private Dictionary<Guid, IGCUtilityLinePolyline> _UtilityPolylines;
        private Dictionary<Guid, IGCUtilityNodePoint> _UtilityNodes;
        /// <summary>
        /// Keyed by the line object itself and filled only by InitRunObjects; every indexer lookup
        /// here assumes the line was present in _UtilityPolylines when InitRunObjects last ran.
        /// </summary>
        private Dictionary<IGCUtilityLinePolyline, PolylineInspectionTracker> _pipeInspectionInfo;

        /// <summary>
        /// A node gets its list when its first point arrives, so a node without an entry has never
        /// been measured.
        /// </summary>
        private Dictionary<IGCUtilityNodePoint, List<SyncDataPoint>> _nodePointListDictionary;
        /// <summary>
        /// Collects guids from AddInspectionPoint that match neither a known line nor a known node,
        /// each guid at most once.
        /// </summary>
        private List<Guid> _guidProcessed;

        private IJobFileIssueReport m_issueReport;
        private IGCJobDocument m_GcJobDoc;


        public IEnumerable<IGCUtilityRunPolyline> RunPolylines
        {
            get { return _runPolylines; }
        }
        public IEnumerable<IGCUtilityLinePolyline> UtilityPolylines
        {
            get { return _UtilityPolylines.Values; }
        }
        public IEnumerable<IGCUtilityNodePoint> UtilityNodes
        {
            get { return _UtilityNodes.Values; }
        }

        private IGCUtilityRunPolyline _activeRunPolyline;
        /// <summary>
        /// Setting a run clears ActiveObject, so an object from the previous run never stays
        /// active; anything that sets both must set the run first.
        /// </summary>
        public IGCUtilityRunPolyline ActiveRunPolyline
        {
            get { return _activeRunPolyline; }
            set
            {
                _activeRunPolyline = value;
                // Reset ActiveObject to null.
                ActiveObject = null;
            }
        }

        private IGCUtilityObject _activeObject;
        public IGCUtilityObject ActiveObject
        {
            get { return _activeObject; }
            set
            {
                _activeObject = value;
            }
        }

        /// <summary>
        /// Returns the active line's tracker result polyline, or null when the active object is a
        /// node, another kind of object or nothing.
        /// </summary>
        public SCS900Polyline ActivePolyline
        {
            get
            {
                IGCUtilityLinePolyline pl = _activeObject as IGCUtilityLinePolyline;
                if (pl == null)
                    return null;
                else
                    return _pipeInspectionInfo[pl].ResultPolyline;
            }
        }

        /// <summary>
        /// Same lookup as ActivePolyline, but returns the tracker; the methods below use a null
        /// result to mean that no line is active.
        /// </summary>
        private PolylineInspectionTracker ActivePipeMgr
        {
            get
            {
                IGCUtilityLinePolyline pl = _activeObject as IGCUtilityLinePolyline;
                if (pl == null)
                    return null;
                else
                    return _pipeInspectionInfo[pl];
            }
        }

        public IEnumerable<SCS900Polyline> GetRunInspectionPipes(IGCUtilityRunPolyline run)
        {
            return null;
        }
        /// <summary>
        /// Yields lazily from every tracker, whatever run is passed, so changing the trackers while
        /// a caller is still enumerating makes the dictionary enumerator throw.
        /// </summary>
        public IEnumerable<SCS900Polyline> GetRunInspectionSegmentPolylines(IGCUtilityRunPolyline run)
        {
            foreach (PolylineInspectionTracker info in _pipeInspectionInfo.Values)
            {
                yield return info.ResultPolyline;
            }
        }

        /// <summary>
        /// Flattens the points of all trackers: tracker by tracker in dictionary order, then in
        /// each tracker's SyncPoints order; GetNextRecheckPoint and FindSyncDataPoint depend on
        /// this order.
        /// </summary>
        public IEnumerable<SyncDataPoint> GetRunInspectionPipePoints(IGCUtilityRunPolyline run)
        {
            foreach (PolylineInspectionTracker info in _pipeInspectionInfo.Values)
            {
                foreach (SyncDataPoint point in info.SyncPoints)
                {
                    yield return point;
                }
            }
        }

        /// <summary>
        /// Yields the node points per node in the order they were stored; a replaced point sits at
        /// the end of its node's list.
        /// </summary>
        public IEnumerable<SyncDataPoint> GetRunInspectionNodePoints(IGCUtilityRunPolyline run)
        {
            foreach (List<SyncDataPoint> list in _nodePointListDictionary.Values)
            {
                foreach (SyncDataPoint point in list)
                {
                    yield return point;
                }
            }
        }

        /// <summary>
        /// All collections start empty and nothing is active, so ActivePolyline and ActivePipeMgr
        /// return null until an object is chosen.
        /// </summary>
        public JobInspectionDataManager(IGCJobDocument jobDoc, IJobFileIssueReport issueReport)
        {
            _runPolylines = new List<IGCUtilityRunPolyline>();
            _pipeInspectionInfo = new Dictionary<IGCUtilityLinePolyline, PolylineInspectionTracker>();
            _UtilityPolylines = new Dictionary<Guid, IGCUtilityLinePolyline>();
            _UtilityNodes = new Dictionary<Guid, IGCUtilityNodePoint>();
            _nodePointListDictionary = new Dictionary<IGCUtilityNodePoint, List<SyncDataPoint>>();
            _guidProcessed = new List<Guid>();
            _activeRunPolyline = null;
            m_issueReport = issueReport;
            _activeObject = null;
            m_GcJobDoc = jobDoc;
        }

        public void AddRunPolyline(IGCUtilityRunPolyline runPolyline)
        {
            // A run added twice is kept twice and will be searched twice.
            _runPolylines.Add(runPolyline);
        }

        public void AddUtilityPolyline(IGCUtilityLinePolyline polyline)
        {
            _UtilityPolylines[polyline.ObjectGuid] = polyline;
        }

        public void AddUtilityNode(IGCUtilityNodePoint node)
        {
            _UtilityNodes[node.ObjectGuid] = node;
        }

        /// <summary>
        /// Clears the trackers along with the design objects, so after new objects are added
        /// InitRunObjects must run again before points are added or queried.
        /// </summary>
        public void Reset()
        {
            _runPolylines.Clear();
            _nodePointListDictionary.Clear();
            _UtilityPolylines.Clear();
            _guidProcessed.Clear();
            _UtilityNodes.Clear();
            _pipeInspectionInfo.Clear();
            _activeRunPolyline = null;
            _activeObject = null;
        }

        /// <summary>
        /// Builds a fresh tracker for every stored line, replacing any existing tracker and the
        /// sync points it held, then lets the issue report index the given points.
        /// </summary>
        public void InitRunObjects(IEnumerable<IGCPoint> points)
        {
            foreach (IGCUtilityLinePolyline pline in _UtilityPolylines.Values)
            {
                SCS900Polyline plinePlus = pline.ConvertToPolySeg();
                PolylineInspectionTracker info = new PolylineInspectionTracker(pline, plinePlus);
                _pipeInspectionInfo[pline] = info;
            }

            m_issueReport.BuildSyncPointTable(points);
            IGCUtilityRunPolyline activeRun;
            IGCUtilityObject activeObj;
            // If no last measured point can be matched to a run object, the active run and object
            // are left as they were.
            if (GetRunWithLastMeasuredPoint(out activeRun, out activeObj))
            {
                // The run is assigned before the object because the ActiveRunPolyline setter
                // resets ActiveObject to null.
                ActiveRunPolyline = activeRun;
                ActiveObject = activeObj;
            }
        }

        /// <summary>
        /// Lines are checked before nodes; a point for a line goes straight to its tracker, which
        /// must already exist from InitRunObjects.
        /// </summary>
        public void AddInspectionPoint(Guid utilityObjGuid, SyncDataPoint point)
        {
            if (_UtilityPolylines.ContainsKey(utilityObjGuid))
            {
                _pipeInspectionInfo[_UtilityPolylines[utilityObjGuid]].AddSyncPoint(point);
                return;
            }
            if (_UtilityNodes.ContainsKey(utilityObjGuid))
            {
                IGCUtilityNodePoint nodePoint = _UtilityNodes[utilityObjGuid];
                // Only the first entry with the same SyncId is removed and the new point is
                // appended, so a replaced point moves to the end: with [A(s1), B(s2)], adding
                // C(s1) gives [B, C].
                if (_nodePointListDictionary.ContainsKey(nodePoint))
                {
                    List<SyncDataPoint> list = _nodePointListDictionary[nodePoint];
                    // if the to be saved point is already there it is replaced
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].SyncId == point.SyncId)
                        {
                            list.RemoveAt(i);
                            break;
                        }
                    }
                    list.Add(point);
                }
                else
                {
                    _nodePointListDictionary[nodePoint] = new List<SyncDataPoint>();
                    _nodePointListDictionary[nodePoint].Add(point);
                }
                return;
            }
            // A guid that belongs to no current line or node keeps no point; only the guid is
            // remembered.
            if (!_guidProcessed.Contains(utilityObjGuid))
            {
                _guidProcessed.Add(utilityObjGuid);
            }
        }

        /// <summary>
        /// When a line is active its tracker removes the point and supplies the return value; when
        /// a node is active the first entry holding that same point object is removed and null is
        /// returned in every case.
        /// </summary>
        public SyncDataPoint RemoveInspectionPoint(IGCInspectionPoint point)
        {
            if (ActivePipeMgr != null)
            {
                return ActivePipeMgr.RemoveSyncPoint(point);
            }
            IGCUtilityNodePoint nodePoint = ActiveObject as IGCUtilityNodePoint;
            if (nodePoint != null)
            {
                // A node that never received a point has nothing to remove.
                if (!_nodePointListDictionary.ContainsKey(nodePoint))
                    return null;
                List<SyncDataPoint> list = _nodePointListDictionary[nodePoint];
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Point == point)
                    {
                        list.RemoveAt(i);
                        break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Nodes are looked up by their own guid; any other point must carry a design reference
        /// whose guid resolves to a line before the issue report is asked, otherwise null is
        /// returned.
        /// </summary>
        public SyncDataPoint GetLastCheckedPointForDesign(IGCPoint designPoint)
        {
            SyncDataPoint checkedPoint = null;
            // we have a node point
            IGCUtilityNodePoint node = designPoint as IGCUtilityNodePoint;
            if (node == null)
            {
                Guid objGuid = GetUtilityLineObjectGuid(designPoint);
                if (Guid.Empty != objGuid)
                {
                    IGCUtilityObject obj = GetLineObjectFromObjectId(objGuid);
                    if (obj != null)
                    {
                        // The cast holds because GetUtilityLineObjectGuid returns a non-empty guid
                        // only for an IGCInspectionPoint.
                        checkedPoint = m_issueReport.GetLastSyncDataPointForDesignPoint((IGCInspectionPoint)designPoint, objGuid);
                    }
                }
            }
            else
            {
                checkedPoint = m_issueReport.GetLastSyncDataPointForDesignObject(node.ObjectGuid);
            }

            return checkedPoint;
        }
       

        /// <summary>
        /// All outs start as Guid.Empty or null and are filled only when a sync point is found; the
        /// return value tells whether the design point was ever checked.
        /// </summary>
        public bool GetLastCheckedPointForDesign(IGCPoint designPoint, Guid designObjGuid,
                                                 out Guid syncId,
                                                 out Guid issueId,
                                                 out Guid resultId,
                                                 out IGCPoint lastMeasuredPoint)
        {
            IGCUtilityLinePolyline pipe = null;
            Guid emptyId = Guid.Empty;
            syncId = emptyId;
            issueId = emptyId;
            resultId = emptyId;
            lastMeasuredPoint = null;


            // The designObjGuid is:
            // a) the node if the point has been placed on a node
            // b) The object GUID if the Point has been placed on a line object, if the
            //    the design object is a empty PipeRunPointShape then we need to determine the object which is connect to this 
            //    design object connector. 

            // Is the object on which the point resides a node
            pipe = GetLineObjectFromObjectId(designObjGuid);

            SyncDataPoint checkedPoint;
            // A guid that does not resolve to a line is treated as a node or other design object
            // and looked up by object; a line guid is looked up per design point.
            if (pipe == null)
            {
                checkedPoint = m_issueReport.GetLastSyncDataPointForDesignObject(designObjGuid);
            }
            else
            {
                checkedPoint = m_issueReport.GetLastSyncDataPointForDesignPoint(designPoint as IGCInspectionPoint, designObjGuid);
            }

            if (checkedPoint == null)
            {
                // the point has never been checked
                return false;
            }

            // We found a syncpoint referring to the Design object.
            lastMeasuredPoint = checkedPoint.Point;

            syncId = checkedPoint.SyncId;
            issueId = checkedPoint.IssueId;
            resultId = checkedPoint.ResultId;

            return true;
        }

        /// <summary>
        /// Asks each run in order for the object; the stored lines are used as a fallback only when
        /// no runs exist, so with one run that lacks the guid the result is null even if
        /// _UtilityPolylines holds it.
        /// </summary>
        public IGCUtilityLinePolyline GetLineObjectFromObjectId(Guid objectId)
        {
            IGCUtilityLinePolyline line = null;

            for (int i = 0; i < _runPolylines.Count; i++)
            {
                line = (IGCUtilityLinePolyline)_runPolylines[i].GetLineObjectByObjectId(objectId);
                if (line != null)
                {
                    return line;
                }
            }
            if (_runPolylines.Count == 0 && _UtilityPolylines.ContainsKey(objectId))
                return _UtilityPolylines[objectId];
            return null;
        }

        /// <summary>
        /// Returns the object guid from the point's VclDesignRef attribute, or Guid.Empty when the
        /// point is not an IGCInspectionPoint or has no such attribute.
        /// </summary>
        private Guid GetUtilityLineObjectGuid(IGCPoint point)
        {
            IGCInspectionPoint inspectPoint = point as IGCInspectionPoint;
            if (inspectPoint == null)
                return Guid.Empty;

            JOB_VCL_OBJ_REF vclObjRef = new JOB_VCL_OBJ_REF();
            object vdr = inspectPoint[PointAttributes.VclDesignRef];
            if (vdr == null)
                return Guid.Empty;
            vclObjRef = (JOB_VCL_OBJ_REF)vdr;

            return vclObjRef.gObject;
        }

        /// <summary>
        /// Returns true only when the design point references an object, that object resolves to a
        /// line and the point has been checked; utilityLine may still be set when false is
        /// returned.
        /// </summary>
        public bool GetDesignPointInfo(IGCPoint designPoint,
                                                out IGCUtilityLinePolyline utilityLine,
                                                out IGCPoint measuredPoint,
                                                out Guid syncId,
                                                out Guid issueId,
                                                out KeyValuePair<Guid, NLSmartString> checkReportType
            )
        {
            utilityLine = null;
            Guid objGuid = GetUtilityLineObjectGuid(designPoint);
            syncId = Guid.Empty;
            issueId = Guid.Empty;
            measuredPoint = null;
            // A default pair is returned whenever no report type is found.
            checkReportType = new KeyValuePair<Guid,NLSmartString>();
            if (Guid.Empty == objGuid)
                return false;
            Guid resultId;
            Guid critCollGuid = Guid.Empty;
            utilityLine = GetLineObjectFromObjectId(objGuid);
            bool rc =  GetLastCheckedPointForDesign(designPoint, objGuid, 
                                                    out syncId, 
                                                    out issueId, 
                                                    out resultId, 
                                                    out measuredPoint);
            if (rc && utilityLine != null)
            {
                if (GetCritCollGuidFromScs900Point(designPoint, measuredPoint, out critCollGuid))
                {
                    // If the line has no collection with that guid, FirstOrDefault yields the
                    // default pair, and true is still returned.
                    checkReportType =
                        utilityLine.AllInspectionCollections.FirstOrDefault(val => val.Key == critCollGuid);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever the point carries a design reference, even when it was never
        /// checked; resultId then stays Guid.Empty.
        /// </summary>
        public bool GetDesignPointResultId(IGCPoint designPoint,
                                            out Guid resultId)
        {
            resultId = Guid.Empty;
            Guid objGuid = GetUtilityLineObjectGuid(designPoint);
            if (objGuid == Guid.Empty)
            {
                return false;
            }

            IGCPoint measuredPoint;
            Guid syncId;
            Guid issueId;
            GetLastCheckedPointForDesign(designPoint, objGuid, out syncId, out issueId, out resultId, out measuredPoint);

            return true;
        }


        /// <summary>
        /// Only node points are handled; a node that was never checked still returns true with
        /// syncID left as Guid.Empty.
        /// </summary>
        public bool GetDesignPointSyncId(IGCPoint designPoint, out Guid syncID)
        {
            syncID = Guid.Empty;
            IGCUtilityNodePoint node = designPoint as IGCUtilityNodePoint;
            if (null != node)
            {
                Guid issueId;
                Guid resultId;
                IGCPoint measuredPoint;
                GetLastCheckedPointForDesign(designPoint, node.ObjectGuid, out syncID, out issueId, out resultId, out measuredPoint);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the criteria collection guid from the measured point.
        /// </summary>
        /// <param name="designPoint"></param>
        /// <param name="measuredPoint"></param>
        /// <param name="critCollGuid"></param>
        /// <returns></returns>
        private bool GetCritCollGuidFromScs900Point(IGCPoint designPoint, IGCPoint measuredPoint, out Guid critCollGuid)
        {
            critCollGuid = Guid.Empty;

            IGCInspectionPoint  inspectPoint = measuredPoint as IGCInspectionPoint;
            if (inspectPoint == null)
            {
                // the design point has never been checked so we cannot find the crit coll guid
                return false;
            }
            // A non-empty guid on the measured point takes priority, so the design reference and
            // the results are not read in that case.
            if (inspectPoint.CriteriaCollectionGuid != Guid.Empty)
            {
                critCollGuid = inspectPoint.CriteriaCollectionGuid;
                return true;
            }

            // Only whether the guid is empty matters here; its value is not used.
            Guid objGuid = GetUtilityLineObjectGuid(designPoint);
            if (objGuid == Guid.Empty)
            {
                return false;
            }


            JOB_INSPECTION_RESULT[] measuredPointResults = measuredPoint[PointAttributes.InspectionCritieraResults] as JOB_INSPECTION_RESULT[];
            if (measuredPointResults == null)
                return false;
            // Only element 0 is read, so the result array must hold at least one entry.
            uint id = measuredPointResults[0].iCollectionId;
            m_GcJobDoc.GetCriteriaCollectionGuidById((int)id, out critCollGuid);
            return true;
        }

        /// <summary>
        /// Use this method when the active object has not yet been initialized.
        /// Finds the run and the object referenced by the last measured point.
        /// </summary>
        bool GetRunWithLastMeasuredPoint(out IGCUtilityRunPolyline runPolyline, out IGCUtilityObject activeObj)
        {
            runPolyline = null;
            activeObj = null;
            IGCInspectionPoint lastMeasuredPoint = m_issueReport.GetInitialLastMeasuredPoint();
            if (lastMeasuredPoint == null)
            {
                return false;
            }

            JOB_VCL_OBJ_REF vclObjRef = new JOB_VCL_OBJ_REF();
            object vdr = lastMeasuredPoint[PointAttributes.VclDesignRef];
            if (vdr == null)
                return false;
            vclObjRef = (JOB_VCL_OBJ_REF)vdr;
            foreach (IGCUtilityRunPolyline polyRun in _runPolylines)
            {
                IGCShapeObject obj = polyRun.GetFirstObject();
                while (obj != null)
                {
                    // Objects that are not utility objects are skipped but still used to step to
                    // the next object.
                    activeObj = obj as IGCUtilityObject;
                    if (activeObj != null)
                    {
                        if(activeObj.ObjectGuid == vclObjRef.gObject)
                        {
                            runPolyline = polyRun;
                            return true;
                        }
                    }
                    IGCShapeObject nextObj;
                    if (!polyRun.GetNextObject(obj, out nextObj))
                    {
                        break;
                    }
                    obj = nextObj;
                }
            }
            // Cleared because the loop leaves the last examined object in activeObj when nothing
            // matches.
            activeObj = null;
            return false;
        }

        /// <summary>
        /// Compares ToString case-insensitively and returns the first match in dictionary order;
        /// with duplicate names only one node is found.
        /// </summary>
        public IGCUtilityNodePoint GetUtilityNodeByName(string sName)
        {
            foreach (IGCUtilityNodePoint utilityNode in _UtilityNodes.Values)
            {
                if (string.Compare(utilityNode.ToString(), sName, true) == 0)
                    return utilityNode;
            }
            return null;
        }

        public IGCUtilityNodePoint GetUtilityNodeByGuid(Guid guid)
        {
            if (!_UtilityNodes.ContainsKey(guid))
                return null;
            return _UtilityNodes[guid];
        }


        /// <summary>
        /// Same case-insensitive ToString match as for nodes, over the stored lines.
        /// </summary>
        public IGCUtilityLinePolyline GetUtilityLinePolylineByName(string sName)
        {
            foreach (IGCUtilityLinePolyline utilityLine in _UtilityPolylines.Values)
            {
                if (string.Compare(utilityLine.ToString(), sName, true) == 0)
                    return utilityLine;
            }
            return null;
        }

        public IGCUtilityLinePolyline GetUtilityLineByGuid(Guid guid)
        {
            if (!_UtilityPolylines.ContainsKey(guid))
                return null;
            return _UtilityPolylines[guid];
        }

        /// <summary>
        /// Case-insensitive ToString match over the runs in the order they were added.
        /// </summary>
        public IGCUtilityRunPolyline GetUtilityRunPolylineByName(string sName)
        {
            for (int i = 0; i < _runPolylines.Count; i++)
            {
                if (string.Compare(_runPolylines[i].ToString(), sName, true) == 0)
                {
                    return _runPolylines[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the newest point on the active line together with its companion point; if the
        /// companion carries its own results, its report type is loaded instead of the latest
        /// point's.
        /// </summary>
        public bool GetReportTypeOfLastMeasuredPoint(
            out KeyValuePair<Guid, NLSmartString> checkReportType,
            out bool bIsAutoSavedPoint)
        {
            checkReportType = new KeyValuePair<Guid, NLSmartString>();
            IGCInspectionPoint pointOnline;
            IGCInspectionPoint lastMeasuredPoint = GetLastMeasuredPointOnActivePipe(out pointOnline);
            // Nothing below assigns this flag, so it is returned as false.
            bIsAutoSavedPoint = false;
            if (lastMeasuredPoint == null)
                return false;
            // Only GCJobPoint instances are read, so other IGCInspectionPoint types yield false.
            GCJobPoint inspectPoint = lastMeasuredPoint as GCJobPoint;
            if (inspectPoint == null)
                return false;
            JOB_INSPECTION_RESULT[] results = inspectPoint[PointAttributes.InspectionCritieraResults] as JOB_INSPECTION_RESULT[];
            if (results == null)
            {
                return false;
            }
            GCJobPoint fromPointOnLine = pointOnline as GCJobPoint;
            
            // test if the placed point has an additional result info 
            // Test the point on blue line for critiera reference
            if (fromPointOnLine != null)
            {
                JOB_INSPECTION_RESULT[] resultslinePoint = fromPointOnLine[PointAttributes.InspectionCritieraResults] as JOB_INSPECTION_RESULT[];
                if (resultslinePoint != null)
                {
                    results = resultslinePoint;
                    inspectPoint = fromPointOnLine;
                }
            }


            // load the report type by criteria collection guid or criteria guid from the point
            return LoadReportType(inspectPoint, out checkReportType);
        }

        private IGCInspectionPoint GetPointFromLine(IGCInspectionPoint point)
        {
            return point;
        }

        /// <summary>
        /// Needs results and a design reference that resolves to a line, then maps the first
        /// result's collection id to a guid through the job document and searches that line's
        /// collections; true is returned even when no collection matches.
        /// </summary>
        private bool LoadReportType(IGCInspectionPoint point, out KeyValuePair<Guid, NLSmartString> checkReportType)
        {
            uint critieraId;
            Guid critieraCollGuid;
            JOB_VCL_OBJ_REF vclObjRef;
            checkReportType = new KeyValuePair<Guid, NLSmartString>();
            JOB_INSPECTION_RESULT[] results = point[PointAttributes.InspectionCritieraResults] as JOB_INSPECTION_RESULT[];
            if (results == null)
                return false;
            object vdr = point[PointAttributes.VclDesignRef];
            if (vdr == null)
                return false;
            vclObjRef = (JOB_VCL_OBJ_REF)vdr;

            IGCUtilityLinePolyline line = GetLineObjectFromObjectId(vclObjRef.gObject);
            if (line == null)
                return false;
            critieraId = results[0].iCollectionId;
            m_GcJobDoc.GetCriteriaCollectionGuidById((int)critieraId, out critieraCollGuid);
            checkReportType =
                line.AllInspectionCollections.FirstOrDefault(val => val.Key == critieraCollGuid);

            return true;
        }

        /// <summary>
        /// Returns what the active line's tracker reports as its first inspection point, or null
        /// when no line is active.
        /// </summary>
        public IGCPoint GetOriginClosestMeasuredPointOnActivePipe()
        {
            PolylineInspectionTracker pipeMgr = ActivePipeMgr;
            if (pipeMgr == null)
                return null;
            return pipeMgr.FirstInspectionPoint();
        }

        /// <summary>
        /// Returns what the active line's tracker reports as its last inspection point, or null
        /// when no line is active.
        /// </summary>
        public IGCPoint GetEndClosestMeasuredPointOnActivePipe()
        {
            PolylineInspectionTracker pipeMgr = ActivePipeMgr;
            if (pipeMgr == null)
                return null;
            return pipeMgr.LastInspectionPoint();
        }

        /// <summary>
        /// Fails when no line is active or when any segment of the active result polyline still has
        /// the in-progress colour.
        /// </summary>
        public bool VerifyInspectionInterval()
        {
            PolylineInspectionTracker pipeMgr = ActivePipeMgr;
            if (pipeMgr == null)
                return false;

            foreach (SCS900PLineSegment seg in pipeMgr.ResultPolyline.GetSegments())
            {
                if(seg.SegmentColor == PipeInspectionColors.IN_PROGRESS_COLOR)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Complete means every segment is coloured either all-passed or failed; a result polyline
        /// with no segments therefore counts as complete.
        /// </summary>
        public bool IsPipeInspectionComplete(IGCUtilityLinePolyline utilityLine)
        {
            if (utilityLine == null)
                return false;
            PolylineInspectionTracker pipeMgr = _pipeInspectionInfo[utilityLine];
            if (pipeMgr == null)
                return false;
            foreach (SCS900PLineSegment seg in pipeMgr.ResultPolyline.GetSegments())
            {
                if(seg.SegmentColor != PipeInspectionColors.ALL_PASSED_COLOR && 
                   seg.SegmentColor != PipeInspectionColors.FAILED_COLOR)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Delegates to the line's tracker, which decides whether the shot location is contiguous
        /// with what has already been inspected.
        /// </summary>
        public bool IsPipeInspectionToBecomeComplete(IGCUtilityLinePolyline utilityLine, NLLocation shotLocation)
        {
            if (utilityLine == null)
                return false;
            PolylineInspectionTracker pipeMgr = _pipeInspectionInfo[utilityLine];
            if (pipeMgr == null)
                return false;
            return pipeMgr.IsLocationContiguous(shotLocation);
        }

        /// <summary>
        /// Both outs come from the active line's tracker; with no active line both are null.
        /// </summary>
        public IGCInspectionPoint GetLastMeasuredPointOnActivePipe(
            out IGCInspectionPoint lastMeasuredPointWithResultGroup)
        {
            PolylineInspectionTracker pipeMgr = ActivePipeMgr;
            if (pipeMgr == null)
            {
                lastMeasuredPointWithResultGroup = null;
                return null;
            }
            return pipeMgr.GetLatestInspectionPoint(out lastMeasuredPointWithResultGroup);
        }

        /// <summary>
        /// An object shared by several runs returns all of them, in the order the runs were added.
        /// </summary>
        public List<IGCUtilityRunPolyline> GetRunsOfSelectedObject(IGCUtilityObject selectedObj)
        {
            List<IGCUtilityRunPolyline> runPolylines = new List<IGCUtilityRunPolyline>();
            for (int i = 0; i < _runPolylines.Count; i++)
            {
                if (_runPolylines[i].ContainsObject((IGCShapeObject)selectedObj))
                {
                    runPolylines.Add(_runPolylines[i]);
                }
            }
            return runPolylines;
        }

        /// <summary>
        /// Walks the run from its first object and returns the first one not yet inspected; with
        /// [n1 done, p1 done, n2 open] it returns n2.
        /// </summary>
        public IGCShapeObject GetNextUncheckedObject(IGCUtilityRunPolyline runPolyline)
        {
            IGCShapeObject firstobj = runPolyline.GetFirstObject();
            if (!IsObjectInspected(firstobj))
            {
                return firstobj;
            }
            IGCShapeObject prev = firstobj, nextObj;
            while (runPolyline.GetNextObject(prev, out nextObj))
            {
                // When GetNextObject reports success but gives no object, the last object reached
                // is returned even though it is already inspected.
                if (nextObj == null)
                {
                    return prev;
                }
                if (!IsObjectInspected(nextObj))
                {
                    return nextObj;
                }
                prev = nextObj;
            }
            // Null means GetNextObject reported no further object and every object reached was
            // inspected.
            return null;
        }

        /// <summary>
        /// Nodes count as inspected once they hold at least one point and lines once all their
        /// segments have a final colour; any other object counts as not inspected.
        /// </summary>
        public bool IsObjectInspected(IGCShapeObject obj)
        {
            bool ret = false;
            IGCUtilityNodePoint node = obj as IGCUtilityNodePoint;
            if (null != node)
            {
                ret = IsNodeInspectionComplete(obj as IGCUtilityNodePoint);
            }
            else if (obj is IGCUtilityLinePolyline)
            {
                ret = IsPipeInspectionComplete(obj as IGCUtilityLinePolyline);
            }
            return ret;
        }

        /// <summary>
        /// A node with an empty list, for example one whose only point was removed, counts as not
        /// inspected.
        /// </summary>
        protected bool IsNodeInspectionComplete(IGCUtilityNodePoint node)
        {
            if (!_nodePointListDictionary.ContainsKey(node)) 
                return false;

            List<SyncDataPoint> list = _nodePointListDictionary[node];
            if (list.Count > 0)
            {
                return true;
            }
            return false;
        }

        public bool IsIssueToBeUploaded(IGCPoint point)
        {
            return m_issueReport.IsIssueToBeUploaded(point);
        }

        /// <summary>
        /// True only when the shot lies at the end of the line and the tracker accepts the end
        /// bucket; a shot elsewhere on the line always gives false.
        /// </summary>
        public bool DoesMeasurementCompleteLastSegmentOfPipe(IGCUtilityLinePolyline utilityLine, NLLocation shotLocation)
        {
            if (utilityLine == null)
                return false;
            PolylineInspectionTracker mgr = _pipeInspectionInfo[utilityLine];
            if (mgr == null)
                return false;
            bool isAtPipeEnd = mgr.IsAtPolylineEnd(shotLocation);
            if (isAtPipeEnd == false)
            {
                // the shot is not at the end of the pipe so test is invalid
                return false;
            }


            if (mgr.IsEndBucketAcceptable())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks nodes, then lines; runs are not considered.
        /// </summary>
        public bool IsDesignGuidInCurrentDesign(Guid guid)
        {
            if (_UtilityNodes.ContainsKey(guid))
            {
                return true;
            }
            else if (_UtilityPolylines.ContainsKey(guid))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs an active run; walks the flattened line points forwards, or backwards when the run
        /// is reversed, and after finding currentObj by reference returns the next point marked for
        /// reinspection. With [a, b*, c*] going forwards from a it gives b; reversed from c it also
        /// gives b.
        /// </summary>
        public bool GetNextRecheckPoint(SyncDataPoint currentObj, out SyncDataPoint nextObj)
        {
            bool currentFound = false;
            nextObj = null;
            bool isReversed = _activeRunPolyline.IsReversed;
            List<SyncDataPoint> runPoints = GetRunInspectionPipePoints(_activeRunPolyline).ToList();
            if (isReversed)
            {
                for (int i = runPoints.Count - 1; i >= 0; i--)
                {
                    SyncDataPoint point = runPoints[i];
                    if (point == currentObj)
                    {
                        currentFound = true;
                        continue;
                    }
                    if (point.Point.IsReinspection && currentFound)
                    {
                        nextObj = point;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < runPoints.Count; i++)
                {
                    SyncDataPoint point = runPoints[i];
                    if (point == currentObj)
                    {
                        currentFound = true;
                        continue;
                    }
                    if (point.Point.IsReinspection && currentFound)
                    {
                        nextObj = point;
                        break;
                    }
                }
            }
            // The return value is true in every case; a null nextObj means currentObj was not
            // found or no later recheck point exists.
            return true;
        }

        /// <summary>
        /// Matches by object reference against the line points of the active run only, so node
        /// points are never found.
        /// </summary>
        public SyncDataPoint FindSyncDataPoint(IGCShapeObject currentObj)
        {
            foreach (SyncDataPoint point in GetRunInspectionPipePoints(_activeRunPolyline))
            {
                if (point.Point == currentObj)
                {
                    return point;
                }
            }
            return null;
        }

        /// <summary>
        /// Always returns true; nextObj is null when the object has no line sync point or there is
        /// no later point marked for reinspection.
        /// </summary>
        public bool GetNextRecheckObject(IGCShapeObject currentObj, out SyncDataPoint nextObj)
        {
            SyncDataPoint syncObj = this.FindSyncDataPoint(currentObj);
            SyncDataPoint result = null;
            if (syncObj != null)
            {
                SyncDataPoint nextPoint;
                if (this.GetNextRecheckPoint(syncObj, out nextPoint))
                {
                    if (nextPoint != null)
                    {
                        result = nextPoint;
                    }
                }
            }
            nextObj = result;
            return true;
        }

        /// <summary>
        /// The job document resolves the criteria for the results, and the enumerable it returns is
        /// copied into a new list.
        /// </summary>
        public List<IGCInspectionDesignCriterion> GetCriteriaCollectionFromResults(JOB_INSPECTION_RESULT[] results)
        {
            IEnumerable<IGCInspectionDesignCriterion> criteria;
            m_GcJobDoc.GetCriteriaCollectionsFromResults(results, out criteria);
            return criteria.ToList();
        }
    }
}
