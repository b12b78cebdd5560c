/*
 * Supplies minimal utility design objects (pipe, node, run) and a wrapper that reports a point as
 * reinspected. The Caller helpers write measured inspection points and pass loaded points and a
 * design to the inspection data manager. TestDesign puts one pipe along x, a node at its end and a
 * run over both. Caller.Init reopens the job, wraps the points named as reinspected and registers
 * any design before calling InitRunObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Xunit;

namespace Brimeto.TELMELIX.Data.JobData.Tests
{
    // The caller's side of the inspection jobs: utility design objects and the way a caller records
    // inspection points and hands them to the library.

    // A pipe of the utility design, laid along a polyline.
    public sealed class TestPipe : IGCUtilityLinePolyline, IGCShapeObject
    {
        private readonly string name;
        private readonly GCJobPolyline line;
        /// <summary>
        /// Pairs of criteria collection guid and name, exposed unchanged as
        /// AllInspectionCollections; an empty array when none are passed.
        /// </summary>
        private readonly KeyValuePair<Guid, NLSmartString>[] collections;

        public TestPipe(string name, GCJobPolyline line, double unitLength, double xyTolerance, bool reversed,
                        params KeyValuePair<Guid, NLSmartString>[] collections)
        {
            this.name = name;
            this.line = line;
            this.collections = collections;
            UnitLength = unitLength;
            XYTolerance = xyTolerance;
            IsReversed = reversed;
            // Stations are computed once: EndStation is the last station and Length its distance
            // from the station origin, so a line from x 0 to 100 starting at station 0 gives
            // length 100.
            SCS900Polyline poly = line.ConvertToPolySeg();
            EndStation = poly.EndStation;
            Length = poly.EndStation - poly.StationOrigin;
        }

        public Guid ObjectGuid { get; } = Guid.NewGuid();
        public double UnitLength { get; }
        public double? XYTolerance { get; }
        public double Length { get; }
        public double EndStation { get; }
        public bool IsReversed { get; }
        public IEnumerable<KeyValuePair<Guid, NLSmartString>> AllInspectionCollections { get { return collections; } }

        /// <summary>
        /// Projects the location onto the polyline and returns only the station, discarding offset,
        /// projected point and segment; the polyline is converted again on each call.
        /// </summary>
        public double Station(NLLocation location)
        {
            double station, offset;
            NLLocation on;
            SCS900PLineSegment segment;
            line.ConvertToPolySeg().StationOffsetOfPoint(location, out station, out offset, out on, out segment);
            return station;
        }

        public SCS900Polyline ConvertToPolySeg() { return line.ConvertToPolySeg(); }

        /// <summary>
        /// Attribute lookups give null and an empty map, so design objects carry no attributes of
        /// their own.
        /// </summary>
        public object this[ShapeAttribute attribute] { get { return null; } }

        public IShapeAttributeMap this[params ShapeAttribute[] attributes] { get { return new ShapeAttributeMap(); } }

        public override string ToString() { return name; }
    }

    // A node (manhole, valve...) of the utility design.
    public sealed class TestNode : IGCUtilityNodePoint
    {
        public TestNode(string name, NLLocation location)
        {
            Name = name;
            Location = location;
        }

        public Guid ObjectGuid { get; } = Guid.NewGuid();
        public NLLocation Location { get; }
        public string Name { get; }

        public object this[ShapeAttribute attribute] { get { return null; } }

        public IShapeAttributeMap this[params ShapeAttribute[] attributes] { get { return new ShapeAttributeMap(); } }

        public override string ToString() { return Name; }
    }

    // A run: the pipes and nodes of one utility line in order.
    public sealed class TestRun : IGCUtilityRunPolyline
    {
        private readonly string name;
        private readonly List<IGCShapeObject> objects;

        public TestRun(string name, bool reversed, params IGCShapeObject[] objects)
        {
            this.name = name;
            this.objects = objects.ToList();
            IsReversed = reversed;
        }

        public bool IsReversed { get; }

        /// <summary>
        /// An empty run gives null.
        /// </summary>
        public IGCShapeObject GetFirstObject() { return objects.FirstOrDefault(); }

        /// <summary>
        /// Follows list order whatever IsReversed says. In a run of Pipe-1 and MH-1, the pipe's
        /// next is the node, while the node, or any object not in the run, gives false and a null
        /// next.
        /// </summary>
        public bool GetNextObject(IGCShapeObject current, out IGCShapeObject next)
        {
            int index = objects.IndexOf(current);
            next = index >= 0 && index + 1 < objects.Count ? objects[index + 1] : null;
            return next != null;
        }

        public bool ContainsObject(IGCShapeObject obj) { return objects.Contains(obj); }

        public IGCShapeObject GetLineObjectByObjectId(Guid objectId)
        {
            // Only line objects match, so a node's guid gives null.
            return objects.FirstOrDefault(o => o is IGCUtilityLinePolyline && ((IGCUtilityLinePolyline)o).ObjectGuid == objectId);
        }

        public override string ToString() { return name; }
    }

    // A job point the caller is reinspecting.
    public sealed class ReinspectedPoint : IGCInspectionPoint
    {
        /// <summary>
        /// The wrapped point, to which every member but IsReinspection forwards.
        /// </summary>
        public readonly GCJobPoint Point;

        public ReinspectedPoint(GCJobPoint point) { Point = point; }

        public bool IsLinkedInspection { get { return Point.IsLinkedInspection; } }
        public bool IsInspectionDesign { get { return Point.IsInspectionDesign; } }
        public bool IsInspectionAutoSaved { get { return Point.IsInspectionAutoSaved; } }
        public bool IsInspectionMeasured { get { return Point.IsInspectionMeasured; } }
        /// <summary>
        /// Always true, which is the only way the wrapper differs from the wrapped point.
        /// </summary>
        public bool IsReinspection { get { return true; } }
        public DateTime GpsTime { get { return Point.GpsTime; } }
        public Guid CriteriaCollectionGuid { get { return Point.CriteriaCollectionGuid; } }
        public NLLocation Location { get { return Point.Location; } }
        public string Name { get { return Point.Name; } }
        public object this[ShapeAttribute attribute] { get { return Point[attribute]; } }
        public IShapeAttributeMap this[params ShapeAttribute[] attributes] { get { return Point[attributes]; } }
    }

    // A straight pipe along x from 0 to length, a node at its end and one run over both.
    public sealed class TestDesign
    {
        public readonly TestPipe Pipe;
        public readonly TestNode Node;
        public readonly TestRun Run;

        public TestDesign(GCJobDocument doc, double length, double unitLength, bool reversed = false,
                          params KeyValuePair<Guid, NLSmartString>[] collections)
        {
            // The pipe runs from the origin along x with a fixed xy tolerance of 0.5, and the
            // reversed flag applies to both pipe and run.
            Pipe = new TestPipe("Pipe-1", Caller.Line(doc, new NLLocation(0, 0, 0), new NLLocation(length, 0, 0)),
                                unitLength, 0.5, reversed, collections);
            Node = new TestNode("MH-1", new NLLocation(length, 0, 0));
            Run = new TestRun("Run-1", reversed, Pipe, Node);
        }
    }

    public static class Caller
    {
        /// <summary>
        /// Base for CreatedTime: Measure adds its minute argument, so minute 2 gives Start plus two
        /// minutes, which tests compare creation dates against.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2024, 5, 1, 8, 0, 0);
        /// <summary>
        /// One random project id per test run, written into every design reference.
        /// </summary>
        public static readonly Guid Project = Guid.NewGuid();

        // An unsaved polyline through job points named V0, V1...
        public static GCJobPolyline Line(GCJobDocument doc, params NLLocation[] vertices)
        {
            GCJobPolyline line = (GCJobPolyline)doc.CreatePolyline();
            IGCPoint[] points = new IGCPoint[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                points[i] = doc.CreatePoint(vertices[i]);
                Assert.True(doc.SetAttributeValue((IGCShapeObject)points[i], PointAttributes.Name, "V" + i));
                // The first vertex has no predecessor, so n vertices give n-1 segments, each from
                // the previous vertex to the current one.
                if (i > 0)
                {
                    line.AddSegment(doc.CreateLineSegment(line, points[i - 1], points[i], false));
                }
            }
            return line;
        }

        // A measured inspection point of a design object (pipe or node), taken at Start + minute.
        public static GCJobPoint Measure(TestJob job, string name, double x, double y, Guid designObject, Guid syncId,
                                         jobInspectionResultType result, int minute, string photos = null,
                                         Guid designPoint = default(Guid))
        {
            GCJobPoint point = job.AddPoint(name, x, y, 0);
            ShapeAttributeMap map = new ShapeAttributeMap();
            map[PointAttributes.DataGroup] = jobDataGroup.gInspectionMeasured;
            map[PointAttributes.CreatedTime] = Start.AddMinutes(minute);
            map[PointAttributes.GpsRawData] = new JOB_GPS_RAW_DATA { dLatitude = 0.7, dLongitude = -1.4, dHeight = 210 };
            map[PointAttributes.InspectionResultGroup] = new JOB_INSPECTION_RESULT_GROUP
            {
                eInspectionResult = result, gSyncId = syncId, wzPhotos = photos, wzNote = "Checked"
            };
            // Each measured point gets a fresh inspection id.
            map[PointAttributes.InspectionID] = new JOB_INSPECTION_ID { gInspectionID = Guid.NewGuid() };
            map[PointAttributes.VclDesignRef] = new JOB_VCL_OBJ_REF { gObject = designObject, gProject = Project };
            // The design point id falls back to the design object id, so callers pass one only
            // when the two must differ.
            map[PointAttributes.InspectionInfo] = new JOB_INSPECTION_INFO
            {
                gInspectionDesignPointID = designPoint == Guid.Empty ? designObject : designPoint
            };
            // All inspection attributes go in one call on the point AddPoint has already saved.
            Assert.True(job.Doc.SetAttributeValues(point, map));
            return point;
        }

        public static JobInspectionDataManager Manager(TestJob job)
        {
            // The cast reaches the concrete manager's registration and run-initialisation methods.
            return (JobInspectionDataManager)job.Doc.InspectionDataManager;
        }

        // Opens the job again, loads its points and hands them with the design to the inspection
        // data manager; the named points are handed in as being reinspected.
        public static List<IGCPoint> Init(TestJob job, TestDesign design, params string[] reinspected)
        {
            // Reopening first means the loaded points reflect what was saved.
            job.Reopen();
            ListStore store = new ListStore();
            Assert.True(job.Doc.LoadShapeObjects(store, null));
            // Only points whose names are listed are wrapped, so the list mixes wrapped and plain
            // points; Find still works on both, since each exposes Name.
            List<IGCPoint> points = store.Points
                .Select(p => reinspected.Contains(p.Name) ? new ReinspectedPoint((GCJobPoint)p) : p).ToList();
            JobInspectionDataManager manager = Manager(job);
            // The run, then the pipe, then the node are registered, all before InitRunObjects.
            if (design != null)
            {
                manager.AddRunPolyline(design.Run);
                manager.AddUtilityPolyline(design.Pipe);
                manager.AddUtilityNode(design.Node);
            }
            manager.InitRunObjects(points);
            return points;
        }

        public static IGCPoint Find(IEnumerable<IGCPoint> points, string name)
        {
            // The first point with the name wins, and First throws when none matches.
            return points.First(p => p.Name == name);
        }
    }
}
