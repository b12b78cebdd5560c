/*
 * Tests pipe-inspection data in a job: inspection criteria that are stored and read back, and how
 * JobInspectionDataManager and PolylineInspectionTracker place measured points along a design
 * pipe, colour its sections and report progress. Most tests build a TestDesign made of a run, a
 * pipe and a node. They record measured points with Caller.Measure, then call Caller.Init before
 * taking the manager from Caller.Manager. Points measured before Init are already tracked by the
 * manager, and points created afterwards are handed to AddInspectionPoint. Section colours are
 * compared as arrays with one colour per section, in order along the pipe.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Xunit;

namespace Brimeto.TELMELIX.Data.JobData.Tests
{
    public class InspectionJobTests
    {
        /// <summary>
        /// Short names for the results and colours the assertions compare against.
        /// </summary>
        private const jobInspectionResultType Pass = jobInspectionResultType.Pass;
        private const jobInspectionResultType Fail = jobInspectionResultType.Failed;

        private static readonly Color None = PipeInspectionColors.NOT_INSPECTED_COLOR;
        private static readonly Color InProgress = PipeInspectionColors.IN_PROGRESS_COLOR;
        private static readonly Color AllPassed = PipeInspectionColors.ALL_PASSED_COLOR;

        /// <summary>
        /// Returns one colour per segment of the polyline, in segment order, so a whole pipe's
        /// state can be compared in one assertion.
        /// </summary>
        private static Color[] Colors(SCS900Polyline polyline)
        {
            return polyline.GetSegments().Select(s => s.SegmentColor).ToArray();
        }

        [Fact]
        public void CriteriaCollectionsAndTheirCriteriaAreKeptInTheJob()
        {
            using (TestJob job = new TestJob())
            {
                Guid collectionGuid = Guid.NewGuid(), criterionGuid = Guid.NewGuid();
                // The collection is added with an object reference, a name and "Sewer". It returns
                // an int id that the criterion calls and the result lookups below use.
                int collection = job.Doc.AddInspectionCriteriaCollection(
                    new JOB_VCL_OBJ_REF { gObject = collectionGuid, gProject = Caller.Project }, "Pipe", "Sewer");
                int criterion = job.Doc.AddInspectionCriterion(collection, criterionGuid, "Joints sealed");
                job.Doc.AddInspectionCriterion(collection, Guid.NewGuid(), "No cracks");
                // The counts and lookups after this reopen read what the job stored.
                job.Reopen();

                Assert.Equal(1, job.Doc.GetInspectionCriteriaCollectionCount());
                Assert.Equal(2, job.Doc.GetInspectionCriterionCount(collection));
                Guid found;
                Assert.True(job.Doc.GetCriteriaCollectionGuidById(collection, out found));
                Assert.Equal(collectionGuid, found);
                IEnumerable<IGCInspectionDesignCriterion> criteria;
                // A single result holding the collection and criterion ids resolves to exactly one
                // criterion, whose Guid and question text match what was added.
                Assert.True(job.Doc.GetCriteriaCollectionsFromResults(new[]
                {
                    new JOB_INSPECTION_RESULT { iCollectionId = (uint)collection, iCriterionId = (uint)criterion }
                }, out criteria));
                JobInspectionCriteria single = (JobInspectionCriteria)criteria.Single();
                Assert.Equal(criterionGuid, single.CriteriaGuid);
                Assert.Equal("Joints sealed", single.CriteriaQuestion.ToString());
            }
        }

        [Fact]
        public void InspectionPointsAreTrackedAlongPipesAndAtNodes()
        {
            using (TestJob job = new TestJob())
            {
                // A pipe 120 long with sections of 50 gives the sections 0–50, 50–100 and 100–120.
                TestDesign design = new TestDesign(job.Doc, 120, 50);
                // N1 is measured against the node's Guid and M1 against the pipe's Guid. This Guid
                // decides whether Init files the point as a node point or a pipe point.
                Caller.Measure(job, "N1", 120, 0, design.Node.ObjectGuid, Guid.NewGuid(), Pass, 1);
                Caller.Measure(job, "M1", 20, 0, design.Pipe.ObjectGuid, Guid.NewGuid(), Pass, 2);
                Caller.Init(job, design);
                JobInspectionDataManager manager = Caller.Manager(job);

                SyncDataPoint onPipe = manager.GetRunInspectionPipePoints(design.Run).Single();
                Assert.Equal("M1", onPipe.Point.Name);
                Assert.Equal("N1", manager.GetRunInspectionNodePoints(design.Run).Single().Point.Name);
                Assert.Same(manager.GetRunInspectionSegmentPolylines(design.Run).Single(), manager.ActivePolyline);
                // M1 at station 20 lies in the first section, 0–50, so only that section is in
                // progress and the other two are not inspected.
                Assert.Equal(new[] { InProgress, None, None }, Colors(manager.ActivePolyline));

                // Removing the point returns the same SyncDataPoint object the manager held.
                // Adding it back under the pipe's Guid restores it.
                Assert.Same(onPipe, manager.RemoveInspectionPoint(onPipe.Point));
                Assert.Empty(manager.GetRunInspectionPipePoints(design.Run));
                manager.AddInspectionPoint(design.Pipe.ObjectGuid, onPipe);
                Assert.Single(manager.GetRunInspectionPipePoints(design.Run));

                // Reset clears the run's polylines and node points and leaves no active polyline.
                manager.Reset();
                Assert.Empty(manager.GetRunInspectionSegmentPolylines(design.Run));
                Assert.Empty(manager.GetRunInspectionNodePoints(design.Run));
                Assert.Null(manager.ActivePolyline);
            }
        }

        // A pipe of two whole sections, measured at its end station.
        [Fact]
        public void PointAtTheEndOfAPipeOfWholeSectionsLandsInTheLastSection()
        {
            using (TestJob job = new TestJob())
            {
                // Length 100 with sections of 50 gives exactly the sections 0–50 and 50–100, with
                // no short last section.
                TestDesign design = new TestDesign(job.Doc, 100, 50);
                Guid pipe = design.Pipe.ObjectGuid;
                Caller.Measure(job, "M1", 70, 0, pipe, Guid.NewGuid(), Pass, 1);
                Caller.Init(job, design);
                JobInspectionDataManager manager = Caller.Manager(job);

                // M2 is measured at station 100, the very end of the pipe, after Init, so it has
                // to be given to the manager directly.
                GCJobPoint end = Caller.Measure(job, "M2", 100, 0, pipe, Guid.NewGuid(), Pass, 2);
                manager.AddInspectionPoint(pipe, new SyncDataPoint(pipe, pipe, Guid.NewGuid(), Guid.NewGuid(), Guid.Empty, end, null, Pass));
                // M1 at 70 and M2 at 100 both count for the second section, 50–100, which is all
                // passed. The end station is not treated as the start of a further section, and
                // the first section stays not inspected.
                Assert.Equal(new[] { None, AllPassed }, Colors(manager.ActivePolyline));
                Assert.True(manager.DoesMeasurementCompleteLastSegmentOfPipe(design.Pipe, new NLLocation(100, 0)));

                // A fresh Init builds the tracking again from the job and gives the same colours.
                // The stored end point is placed the same way as the one added live.
                Caller.Init(job, design);
                Assert.Equal(new[] { None, AllPassed }, Colors(Caller.Manager(job).ActivePolyline));
            }
        }

        [Fact]
        public void InspectionProgressOfAPipeAndItsRun()
        {
            using (TestJob job = new TestJob())
            {
                // A length of 120 with sections of 60 gives the sections 0–60 and 60–120. M1 at
                // 10, M2 at 40 and M3 at 70 fall in both sections, but nothing lies beyond 70.
                TestDesign design = new TestDesign(job.Doc, 120, 60);
                Guid pipe = design.Pipe.ObjectGuid;
                Caller.Measure(job, "M1", 10, 0, pipe, Guid.NewGuid(), Pass, 1);
                Caller.Measure(job, "M2", 40, 0, pipe, Guid.NewGuid(), Pass, 2);
                Caller.Measure(job, "M3", 70, 0, pipe, Guid.NewGuid(), Pass, 3);
                Caller.Init(job, design);
                JobInspectionDataManager manager = Caller.Manager(job);

                Assert.False(manager.VerifyInspectionInterval());
                Assert.False(manager.IsPipeInspectionComplete(design.Pipe));
                // While the pipe is not yet complete, a measurement at 100 is reported as one that
                // would complete it. A measurement at 110 is not reported as completing the last
                // segment until M4 exists.
                Assert.True(manager.IsPipeInspectionToBecomeComplete(design.Pipe, new NLLocation(100, 0)));
                Assert.False(manager.DoesMeasurementCompleteLastSegmentOfPipe(design.Pipe, new NLLocation(110, 0)));
                Assert.Same(design.Pipe, manager.GetNextUncheckedObject(design.Run));
                // The measured point closest to the origin is M1 at 10, and the one closest to the
                // end, and also the last measured, is M3 at 70.
                Assert.Equal("M1", manager.GetOriginClosestMeasuredPointOnActivePipe().Name);
                Assert.Equal("M3", manager.GetEndClosestMeasuredPointOnActivePipe().Name);
                IGCInspectionPoint lastSynced;
                Assert.Equal("M3", manager.GetLastMeasuredPointOnActivePipe(out lastSynced).Name);
                Assert.Equal("M3", lastSynced.Name);

                // M4 is a plain job point at station 100 that is added to the manager directly.
                // After it, the interval check passes, the pipe counts as inspected and 110
                // completes the last segment.
                GCJobPoint last = job.AddPoint("M4", 100, 0, 0);
                manager.AddInspectionPoint(pipe, new SyncDataPoint(pipe, pipe, Guid.NewGuid(), Guid.NewGuid(), Guid.Empty, last, null, Pass));
                Assert.True(manager.VerifyInspectionInterval());
                Assert.True(manager.IsObjectInspected(design.Pipe));
                Assert.True(manager.DoesMeasurementCompleteLastSegmentOfPipe(design.Pipe, new NLLocation(110, 0)));
                // The node has no measurement, so it is still unchecked and becomes the run's next
                // unchecked object once the pipe is done.
                Assert.False(manager.IsObjectInspected(design.Node));
                Assert.Same(design.Node, manager.GetNextUncheckedObject(design.Run));
            }
        }

        [Fact]
        public void DesignObjectsAreFoundByNameGuidAndRun()
        {
            using (TestJob job = new TestJob())
            {
                TestDesign design = new TestDesign(job.Doc, 120, 50);
                // No Init is called here. The manager is filled only through the three Add calls,
                // and that is enough for every lookup below.
                JobInspectionDataManager manager = Caller.Manager(job);
                manager.AddRunPolyline(design.Run);
                manager.AddUtilityPolyline(design.Pipe);
                manager.AddUtilityNode(design.Node);

                // The names "mh-1", "PIPE-1" and "run-1" are the ones TestDesign gives its node,
                // pipe and run.
                Assert.Same(design.Node, manager.GetUtilityNodeByName("mh-1"));
                Assert.Same(design.Node, manager.GetUtilityNodeByGuid(design.Node.ObjectGuid));
                Assert.Same(design.Pipe, manager.GetUtilityLinePolylineByName("PIPE-1"));
                Assert.Same(design.Pipe, manager.GetUtilityLineByGuid(design.Pipe.ObjectGuid));
                Assert.Same(design.Run, manager.GetUtilityRunPolylineByName("run-1"));
                Assert.Same(design.Pipe, manager.GetLineObjectFromObjectId(design.Pipe.ObjectGuid));
                // Selecting the node returns exactly the one run it belongs to.
                Assert.Same(design.Run, manager.GetRunsOfSelectedObject(design.Node).Single());
                Assert.True(manager.IsDesignGuidInCurrentDesign(design.Pipe.ObjectGuid));
                // A Guid that no added object uses is reported as not part of the current design.
                Assert.False(manager.IsDesignGuidInCurrentDesign(Guid.NewGuid()));
            }
        }

        // A point measured for a design point on the pipe, and one at the node.
        [Fact]
        public void ResultsOfDesignPointsAreReadBack()
        {
            using (TestJob job = new TestJob())
            {
                Guid collectionGuid = Guid.NewGuid(), criterionGuid = Guid.NewGuid();
                // The collection Guid here is also the key of the sewer report type the design is
                // built with, so the report type read back can be checked against it.
                int collection = job.Doc.AddInspectionCriteriaCollection(new JOB_VCL_OBJ_REF { gObject = collectionGuid }, "Pipe", "");
                int criterion = job.Doc.AddInspectionCriterion(collection, criterionGuid, "Joints sealed");
                KeyValuePair<Guid, NLSmartString> sewer = new KeyValuePair<Guid, NLSmartString>(collectionGuid, NLSmartString.FromFixedText("Sewer"));
                // The fourth argument is false, as for a design that is not reversed. The sewer
                // pair is passed in as the design's report type.
                TestDesign design = new TestDesign(job.Doc, 120, 50, false, sewer);
                Guid pipe = design.Pipe.ObjectGuid, designPointId = Guid.NewGuid(), sync = Guid.NewGuid(), nodeSync = Guid.NewGuid();

                // D1 at station 30 becomes a design point. It gets the gInspectionDesign group,
                // its own inspection id and a reference to the pipe in this project.
                GCJobPoint designPoint = job.AddPoint("D1", 30, 0, 0);
                ShapeAttributeMap map = new ShapeAttributeMap();
                map[PointAttributes.DataGroup] = jobDataGroup.gInspectionDesign;
                map[PointAttributes.InspectionID] = new JOB_INSPECTION_ID { gInspectionID = designPointId };
                map[PointAttributes.VclDesignRef] = new JOB_VCL_OBJ_REF { gObject = pipe, gProject = Caller.Project };
                Assert.True(job.Doc.SetAttributeValues(designPoint, map));
                Caller.Measure(job, "MN", 120, 0, design.Node.ObjectGuid, nodeSync, Pass, 1);
                JOB_INSPECTION_RESULT[] results = { new JOB_INSPECTION_RESULT { iCollectionId = (uint)collection, iCriterionId = (uint)criterion } };
                // M is measured 0.2 along and 0.3 off the line from D1 and passes D1's inspection
                // id, which ties the measurement to D1. It then gets the single criterion result.
                GCJobPoint measured = Caller.Measure(job, "M", 30.2, 0.3, pipe, sync, Pass, 2, null, designPointId);
                Assert.True(job.Doc.SetAttributeValue(measured, PointAttributes.InspectionCritieraResults, results));
                // The design point is looked up in the list Init returns, not taken from the
                // earlier designPoint variable.
                List<IGCPoint> points = Caller.Init(job, design);
                JobInspectionDataManager manager = Caller.Manager(job);
                IGCPoint loadedDesignPoint = Caller.Find(points, "D1");

                IGCUtilityLinePolyline line;
                IGCPoint lastMeasured;
                Guid foundSync, issue, resultId;
                KeyValuePair<Guid, NLSmartString> reportType;
                // Starting from D1, the manager finds the pipe it references, the last measurement
                // M, M's sync Guid and the collection Guid as the report type's key.
                Assert.True(manager.GetDesignPointInfo(loadedDesignPoint, out line, out lastMeasured, out foundSync, out issue, out reportType));
                Assert.Same(design.Pipe, line);
                Assert.Equal("M", lastMeasured.Name);
                Assert.Equal(sync, foundSync);
                Assert.Equal(collectionGuid, reportType.Key);
                Assert.True(manager.GetDesignPointResultId(loadedDesignPoint, out resultId));
                // The result id of the design point is the measured point's InspectionGuid.
                Assert.Equal(((GCJobPoint)lastMeasured).InspectionGuid, resultId);
                Assert.Equal("M", manager.GetLastCheckedPointForDesign(loadedDesignPoint).Point.Name);

                // The node overload finds MN, the point measured against the node, and the node's
                // sync id is the nodeSync Guid MN was measured with.
                Assert.True(manager.GetLastCheckedPointForDesign(design.Node, design.Node.ObjectGuid, out foundSync, out issue, out resultId, out lastMeasured));
                Assert.Equal("MN", lastMeasured.Name);
                Assert.True(manager.GetDesignPointSyncId(design.Node, out foundSync));
                Assert.Equal(nodeSync, foundSync);

                bool autoSaved;
                // The last measured point is M, so its report type is the design's "Sewer". The
                // stored results resolve to the criterion added above.
                Assert.True(manager.GetReportTypeOfLastMeasuredPoint(out reportType, out autoSaved));
                Assert.Equal("Sewer", reportType.Value.ToString());
                Assert.Equal(criterionGuid, ((JobInspectionCriteria)manager.GetCriteriaCollectionFromResults(results).Single()).CriteriaGuid);
            }
        }

        [Fact]
        public void ReinspectionPointsAreSteppedThroughAlongTheRun()
        {
            using (TestJob job = new TestJob())
            {
                TestDesign design = new TestDesign(job.Doc, 120, 50);
                string[] names = { "M1", "R2", "M3", "R4" };
                // The stations run 10, 35, 60 and 85, which is 10 plus 25 times the index, so the
                // points follow the pipe in name order.
                for (int i = 0; i < names.Length; i++)
                {
                    Caller.Measure(job, names[i], 10 + 25 * i, 0, design.Pipe.ObjectGuid, Guid.NewGuid(), Pass, i);
                }
                // R2 and R4 are the names passed to Init, and they are the ones the recheck
                // stepping returns.
                List<IGCPoint> points = Caller.Init(job, design, "R2", "R4");
                JobInspectionDataManager manager = Caller.Manager(job);

                IGCPoint m3 = Caller.Find(points, "M3");
                // Looking up the loaded M3 returns sync data that holds that same object.
                Assert.Same(m3, manager.FindSyncDataPoint((IGCShapeObject)m3).Point);
                SyncDataPoint next;
                Assert.True(manager.GetNextRecheckObject((IGCShapeObject)Caller.Find(points, "M1"), out next));
                Assert.Same(Caller.Find(points, "R2"), next.Point);
                Assert.True(manager.GetNextRecheckPoint(next, out next));
                Assert.Same(Caller.Find(points, "R4"), next.Point);
                // Stepping past R4 still returns true, but next is null. The end of the rechecks
                // is shown by the null point, not by a false return.
                Assert.True(manager.GetNextRecheckPoint(next, out next));
                Assert.Null(next);
            }
        }

        [Fact]
        public void TrackerSectionsBoundariesAndColours()
        {
            using (TestJob job = new TestJob())
            {
                TestDesign design = new TestDesign(job.Doc, 120, 50);
                // The tracker is built straight from the pipe and its segments, without a manager,
                // so each added point can be checked on the section colours.
                PolylineInspectionTracker tracker = new PolylineInspectionTracker(design.Pipe, design.Pipe.ConvertToPolySeg());
                // Adds a job point at the given station on the x axis, wrapped as a
                // ReinspectedPoint when asked. It feeds the point to the tracker and returns it.
                Func<string, double, jobInspectionResultType, bool, SyncDataPoint> add = (name, station, result, reinspected) =>
                {
                    GCJobPoint point = job.AddPoint(name, station, 0, 0);
                    SyncDataPoint sdp = new SyncDataPoint(design.Pipe.ObjectGuid, design.Pipe.ObjectGuid, Guid.NewGuid(), Guid.NewGuid(),
                        Guid.Empty, reinspected ? (IGCInspectionPoint)new ReinspectedPoint(point) : point, null, result);
                    tracker.AddSyncPoint(sdp);
                    return sdp;
                };

                // A length of 120 with sections of 50 gives the starts 0, 50 and 100 and the ends
                // 50, 100 and 120, so the last section is 20 long.
                Assert.Equal(new[] { 0.0, 50, 100 }, tracker.ResultPolyline.GetSegments().Select(s => s.StartStation));
                Assert.Equal(new[] { 50.0, 100, 120 }, tracker.ResultPolyline.GetSegments().Select(s => s.EndStation));
                Assert.Equal(new[] { None, None, None }, Colors(tracker.ResultPolyline));

                add("A", 20, Pass, false);
                Assert.Equal(new[] { InProgress, None, None }, Colors(tracker.ResultPolyline));
                // After A at 20 and B at 30, the first section turns from in progress to all
                // passed.
                add("B", 30, Pass, false);
                Assert.Equal(new[] { AllPassed, None, None }, Colors(tracker.ResultPolyline));
                // C at 50.2 lies just past the 50 boundary and is held twice in SyncPoints. The
                // second section starts in progress while the first stays all passed.
                SyncDataPoint boundary = add("C", 50.2, Pass, false);
                Assert.Equal(2, tracker.SyncPoints.Count(p => p == boundary));
                Assert.Equal(new[] { AllPassed, InProgress, None }, Colors(tracker.ResultPolyline));
                // D fails at 70, which colours the second section as failed. E at 110 puts the
                // third section in progress.
                add("D", 70, Fail, false);
                add("E", 110, Pass, false);
                Assert.Equal(new[] { AllPassed, PipeInspectionColors.FAILED_COLOR, InProgress }, Colors(tracker.ResultPolyline));
                // Given the points so far, station 115 is contiguous and station 40 is not.
                Assert.True(tracker.IsLocationContiguous(new NLLocation(115, 0)));
                Assert.False(tracker.IsLocationContiguous(new NLLocation(40, 0)));
                // The reinspected point F at 105 changes the third section's colour to
                // re-inspection.
                add("F", 105, Pass, true);
                Assert.Equal(PipeInspectionColors.RE_INSPECTION_COLOR, Colors(tracker.ResultPolyline)[2]);

                // On the normal pipe, station 110 counts as its end and station 10 does not.
                // Building the same design reversed swaps the two results.
                Assert.True(tracker.IsAtPolylineEnd(new NLLocation(110, 0)));
                Assert.False(tracker.IsAtPolylineEnd(new NLLocation(10, 0)));
                TestDesign reversed = new TestDesign(job.Doc, 120, 50, true);
                PolylineInspectionTracker reversedTracker = new PolylineInspectionTracker(reversed.Pipe, reversed.Pipe.ConvertToPolySeg());
                Assert.True(reversedTracker.IsAtPolylineEnd(new NLLocation(10, 0)));
                Assert.False(reversedTracker.IsAtPolylineEnd(new NLLocation(110, 0)));

                // A point one section length from a start station of 100 falls in that only section.
                GCJobPolyline shortLine = Caller.Line(job.Doc, new NLLocation(0, 0, 0), new NLLocation(50, 0, 0));
                Assert.True(job.Doc.SetAttributeValue(shortLine, PolylineAttributes.StartStation, 100.0));
                TestPipe shortPipe = new TestPipe("Pipe-2", shortLine, 50, 0.5, false);
                PolylineInspectionTracker shortTracker = new PolylineInspectionTracker(shortPipe, shortPipe.ConvertToPolySeg());
                // G lies at the line's far end, 50 from its start, and the single section it lands
                // in shows in progress.
                shortTracker.AddSyncPoint(new SyncDataPoint(shortPipe.ObjectGuid, shortPipe.ObjectGuid, Guid.NewGuid(), Guid.NewGuid(),
                    Guid.Empty, job.AddPoint("G", 50, 0, 0), null, Pass));
                Assert.Equal(new[] { InProgress }, Colors(shortTracker.ResultPolyline));
            }
        }
    }
}
