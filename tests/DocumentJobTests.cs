/*
 * Runs GCJobDocument against job files held by a TestJob, which supplies the document, its file
 * name, its folder and a Reopen step. Most tests write through the document, reopen it, read
 * everything back through Load into a ListStore and compare. The helpers build unsaved polylines
 * from named points, arcs from raw CountBuffer records, and total-station setup points whose shot
 * values are derived from their index. Library start-up and the language strings are static and
 * shared by the whole process. So is the MapOptionArgs display option, which one test changes and
 * then restores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Newtonsoft.Json;
using Xunit;

namespace Brimeto.TELMELIX.Data.JobData.Tests
{
    // Opening, saving and exporting jobs, their points, polylines and setups, and the rules of the document's file and shape calls.
    public class DocumentJobTests
    {
        /// <summary>
        /// Written into all three design coordinates of a setup point that is given no design
        /// location; the traverse export test expects such a point (FS) to be left out of the
        /// control points.
        /// </summary>
        const double Missing = -9.99E+27;

        /// <summary>
        /// Loads every shape of the open job into a fresh ListStore and fails the test if
        /// LoadShapeObjects returns false; the second argument is null in every test.
        /// </summary>
        static ListStore Load(GCJobDocument doc)
        {
            ListStore store = new ListStore();
            Assert.True(doc.LoadShapeObjects(store, null));
            return store;
        }

        /// <summary>
        /// Builds an unsaved polyline whose first point name comes from points[0] and whose
        /// straight segments join each pair of neighbours, so n points give n - 1 segments; it
        /// needs at least one point, and the caller saves it.
        /// </summary>
        static GCJobPolyline MakePolyline(GCJobDocument doc, string description, double startStation, params GCJobPoint[] points)
        {
            GCJobPolyline line = (GCJobPolyline)doc.CreatePolyline();
            Assert.True(doc.SetAttributeValue(line, PolylineAttributes.Description, description));
            Assert.True(doc.SetAttributeValue(line, PolylineAttributes.FirstPointName, points[0].Name));
            Assert.True(doc.SetAttributeValue(line, PolylineAttributes.StartStation, startStation));
            for (int i = 1; i < points.Length; i++)
                line.AddSegment(doc.CreateLineSegment(line, points[i - 1], points[i], false));
            return line;
        }

        /// <summary>
        /// Builds an arc segment from a raw record rather than through the document; TypeFlags is
        /// 2, or 18 (2 | 16) when left is set, which the left-turn test expects to read back as
        /// Left. Arc(b, c, 30, 20) with b at (30, 0) is expected to give radius 20, the distance
        /// from the radius point to b.
        /// </summary>
        static IGCSegment Arc(GCJobPoint from, GCJobPoint to, double radiusX, double radiusY, bool left = false)
        {
            JobDataMarshaller.CountBuffer rec = new JobDataMarshaller.CountBuffer();
            rec.TypeFlags = left ? 2 | 16 : 2;
            rec.EndPointName = to.Name;
            rec.RadiusPointX = radiusX;
            rec.RadiusPointY = radiusY;
            return new ArcJobSegment(from, to, rec);
        }

        /// <summary>
        /// Saves one setup point at index and then its shots; the height goes to the instrument
        /// height only for an ageIndependent point and to the target height otherwise, and a null
        /// design writes Missing into E, N and elevation.
        /// </summary>
        static void AddSetupPoint(ITsSetupRecord rec, int index, jobPointSubType type, string name, NLLocation design, double height, int shots)
        {
            JOB_TS_SETUP_POINT p = new JOB_TS_SETUP_POINT();
            p.ePointRecType = jobPointRecType.setupPoint;
            p.ePointRecSubType = type;
            p.wzPointName = name;
            p.dDesignE = design == null ? Missing : design.x;
            p.dDesignN = design == null ? Missing : design.y;
            p.dDesignElv = design == null ? Missing : design.z;
            if (type == jobPointSubType.ageIndependent)
                p.dInstrumentHeight = height;
            else
                p.dTargetHeight = height;
            rec.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, index, p, shots);
            // Each shot is derived from index and shot number: dHA = 0.5 + index + i/4, dVA = 1.5
            // + i/8, dSD = 40.25 + 10 * index + i. Index 0, shot 0 gives dSD 40.25, which the
            // station setup test reads back; index 1, shot 1 gives dHA 1.75 and dSD 51.25.
            for (int i = 0; i < shots; i++)
            {
                JOB_REPETITION_SHOT shot = new JOB_REPETITION_SHOT();
                shot.dHA = 0.5 + index + i / 4.0;
                shot.dVA = 1.5 + i / 8.0;
                shot.dSD = 40.25 + index * 10 + i;
                rec.SaveTsSetupRepetitionShot(TsSetupDataAttributes.TsReptitionShot, index, i, shot);
            }
        }

        // One traverse setup: the instrument on STN, a backsight to BS and a foresight to FS (no design).
        static void AddTraverseSetup(GCJobDocument doc, int group)
        {
            // The point count is saved before the points, and the record is saved and then
            // unloaded; every setup built in these tests keeps that order.
            ITsSetupRecord rec = doc.CreateTsTraverseSetupRecord(group);
            rec.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsSetupPointCount, 3);
            AddSetupPoint(rec, 0, jobPointSubType.ageIndependent, "STN", new NLLocation(100, 200, 10), 1.5, 0);
            // Design locations are x = E, y = N, z = elevation, so BS is exported as N 260, E 150,
            // Z 11.
            AddSetupPoint(rec, 1, jobPointSubType.backsight, "BS", new NLLocation(150, 260, 11), 1.75, 2);
            // FS gets no design, so its coordinates hold Missing, and a target height of 2.25.
            AddSetupPoint(rec, 2, jobPointSubType.foresight, "FS", null, 2.25, 2);
            rec.SaveTsSetup();
            rec.UnloadTsSetup();
        }

        [Fact]
        public void LibraryStartsStopsAndTranslatesItsStrings()
        {
            // Collects each string the library hands to the matcher, which answers with that
            // string wrapped in brackets.
            List<string> asked = new List<string>();
            Assert.True(GCJobDocument.IntializeLibrary());
            Assert.True(GCJobDocument.UpdateLanguageStrings("de-DE", s => { asked.Add(s); return "[" + s + "]"; }));
            Assert.NotEmpty(asked);
            Assert.DoesNotContain(asked, string.IsNullOrEmpty);
            // Destroying and then initializing again must succeed, so the library can be restarted
            // within one process.
            GCJobDocument.DestroyLibrary();
            Assert.True(GCJobDocument.IntializeLibrary());
        }

        [Fact]
        public void NewJobIsCreatedWithDefaultSettingsAndClosingSavesIt()
        {
            using (TestJob t = new TestJob())
            {
                Assert.True(t.Doc.IsFileOpen);
                Assert.Equal(t.FileName, t.Doc.FileName);
                // After closing, the file must exist, and a fresh document opening it must find
                // the default units of a new job.
                Assert.True(t.Doc.CloseDocument());
                Assert.False(t.Doc.IsFileOpen);
                Assert.True(File.Exists(t.FileName));

                t.Doc = new GCJobDocument();
                Assert.True(t.Doc.OpenDocument(t.FileName, true));
                Assert.Equal(Units.SurveyUnits.USSurveyFeet, t.Doc.SurveyUnits);
                Assert.Equal(Units.AngleUnits.AngleDms, t.Doc.AngleUnits);
                Assert.Equal(Units.StationFormats.StationPlus2d, t.Doc.StationFormats);
                Assert.Equal(Units.CoordinateOrders.NE, t.Doc.CoordinateOrders);
                Assert.Equal(Units.AzimuthFormats.Azimuth, t.Doc.AzimuthFormats);
            }
        }

        // Also the rule: a job file's header is read back after SaveFileHeader and reopening.
        [Fact]
        public void SavedHeaderIsReadBackOnReopen()
        {
            using (TestJob t = new TestJob())
            {
                // Every value differs from the new-job defaults checked in the previous test, so
                // reading them back shows that they came from the file.
                Assert.True(t.Doc.SaveFileHeader(Units.SurveyUnits.Meter, Units.AngleUnits.Gons, Units.StationFormats.StationPlus2dFt,
                    Units.CoordinateOrders.EN, Units.AzimuthFormats.Bearing, Units.GridCoordinate.USOHN83Ft));
                t.Reopen();
                Assert.Equal(Units.SurveyUnits.Meter, t.Doc.SurveyUnits);
                Assert.Equal(Units.AngleUnits.Gons, t.Doc.AngleUnits);
                Assert.Equal(Units.StationFormats.StationPlus2dFt, t.Doc.StationFormats);
                Assert.Equal(Units.CoordinateOrders.EN, t.Doc.CoordinateOrders);
                Assert.Equal(Units.AzimuthFormats.Bearing, t.Doc.AzimuthFormats);
            }
        }

        [Fact]
        public void ExportedFileHoldsTheJobsRecords()
        {
            using (TestJob t = new TestJob())
            {
                t.AddPoint("A", 1, 2, 3);
                // The copy goes into the job's folder and is opened in a second document while
                // t.Doc stays open.
                string copy = Path.Combine(t.Folder, "copy.spj");
                Assert.True(t.Doc.SaveRecordsToFile(copy));

                GCJobDocument doc = new GCJobDocument();
                Assert.True(doc.OpenDocument(copy, false));
                IGCPoint p = Assert.Single(Load(doc).Points);
                doc.CloseDocument();
                Assert.Equal("A", p.Name);
                // z = 3 shows that the elevation survives the export, not just the name.
                Assert.Equal(3, p.Location.z);
            }
        }

        [Fact]
        public void PointsAreCreatedSavedAndDeleted()
        {
            using (TestJob t = new TestJob())
            {
                GCJobPoint a = t.AddPoint("A", 10, 20, 5);
                GCJobPoint b = t.AddPoint("B", 30, 40, 6);
                // A's new location is only in memory until SavePoint writes it; the reload must
                // see 11, 21, 7 rather than 10, 20, 5.
                a.Location = new NLLocation(11, 21, 7);
                Assert.True(t.Doc.SavePoint(a));
                Assert.True(t.Doc.DeletePoint(b));
                // Deleting the same point a second time must fail.
                Assert.False(t.Doc.DeletePoint(b));
                t.Reopen();

                IGCPoint p = Assert.Single(Load(t.Doc).Points);
                Assert.Equal("A", p.Name);
                Assert.Equal(new[] { 11.0, 21, 7 }, new[] { p.Location.x, p.Location.y, p.Location.z });
            }
        }

        [Fact]
        public void PointAttributesAreWrittenAndReadBack()
        {
            using (TestJob t = new TestJob())
            {
                GCJobPoint a = t.AddPoint("A", 1, 2, 3);
                Assert.True(t.Doc.SetAttributeValue(a, PointAttributes.Description, "manhole"));
                // The remaining attributes go in through one map and a single SetAttributeValues
                // call, after Description was set on its own.
                ShapeAttributeMap map = (ShapeAttributeMap)t.Doc.CreateAttributeMap(a);
                JOB_OPERATOR_INFO op = new JOB_OPERATOR_INFO();
                op.wzName = "Ann";
                map[PointAttributes.OperatorInfo] = op;
                JOB_INSPECTION_RESULT r1 = new JOB_INSPECTION_RESULT(), r2 = new JOB_INSPECTION_RESULT();
                r1.iCollectionId = 4; r1.iCriterionId = 7;
                r2.iCollectionId = 5; r2.iCriterionId = 8;
                map[PointAttributes.InspectionCritieraResults] = new[] { r1, r2 };
                // The empty middle field must come back as an empty string in its place, so the
                // list keeps its length of three.
                map[PointAttributes.CustomFields] = new[] { "x", "", "z" };
                // Repetition shots and the Curve flag are written, but only Curve is read back,
                // through the many-attribute indexer below.
                map[PointAttributes.TsReptitionShotList] = new List<JOB_REPETITION_SHOT> { new JOB_REPETITION_SHOT() };
                map[PointAttributes.Curve] = true;
                Assert.True(t.Doc.SetAttributeValues(a, map));
                t.Reopen();

                IGCPoint p = Assert.Single(Load(t.Doc).Points);
                Assert.Equal("manhole", p[PointAttributes.Description]);
                Assert.Equal("Ann", ((JOB_OPERATOR_INFO)p[PointAttributes.OperatorInfo]).wzName);
                JOB_INSPECTION_RESULT[] results = (JOB_INSPECTION_RESULT[])p[PointAttributes.InspectionCritieraResults];
                // Each read id is cast to uint to match the expected arrays: collections 4 and 5,
                // criteria 7 and 8.
                Assert.Equal(new uint[] { 4, 5 }, results.Select(r => (uint)r.iCollectionId));
                Assert.Equal(new uint[] { 7, 8 }, results.Select(r => (uint)r.iCriterionId));
                Assert.Equal(new[] { "x", "", "z" }, (string[])p[PointAttributes.CustomFields]);

                // The many-attribute indexer leaves out what the point does not hold.
                IShapeAttributeMap both = p[PointAttributes.Curve, PointAttributes.GpsRawData];
                IEnumerator<ShapeAttribute> keys = both.GetAttributes();
                // GpsRawData was never set, so Curve must be the only key, and the enumerator ends
                // after it.
                Assert.True(keys.MoveNext());
                Assert.Same(PointAttributes.Curve, keys.Current);
                Assert.True((bool)both[PointAttributes.Curve]);
                Assert.False(keys.MoveNext());
            }
        }

        [Fact]
        public void PointGroupsDecideInspectionStateAndVisibility()
        {
            using (TestJob t = new TestJob())
            {
                // Fresh GUIDs, so the inspection and design links read back can only have come
                // from this job.
                Guid inspection = Guid.NewGuid(), design = Guid.NewGuid();
                GCJobPoint f = t.AddPoint("F", 0, 0, 0);
                Assert.True(t.Doc.SetAttributeValue(f, PointAttributes.DataGroup, jobDataGroup.gFeature));
                GCJobPoint m = t.AddPoint("M", 1, 1, 1);
                Assert.True(t.Doc.SetAttributeValue(m, PointAttributes.DataGroup, jobDataGroup.gInspectionMeasured));
                // Before any design reference is set, the design GUID is empty.
                Assert.Equal(Guid.Empty, m.DesignGuid);
                JOB_INSPECTION_ID id = new JOB_INSPECTION_ID();
                id.gInspectionID = inspection;
                JOB_VCL_OBJ_REF vcl = new JOB_VCL_OBJ_REF();
                vcl.gObject = design;
                // DataGroup is set again in the map, next to the inspection id and the design
                // reference.
                ShapeAttributeMap map = (ShapeAttributeMap)t.Doc.CreateAttributeMap(m);
                map[PointAttributes.DataGroup] = jobDataGroup.gInspectionMeasured;
                map[PointAttributes.InspectionID] = id;
                map[PointAttributes.VclDesignRef] = vcl;
                Assert.True(t.Doc.SetAttributeValues(m, map));
                t.Reopen();

                List<IGCPoint> points = Load(t.Doc).Points;
                GCJobPoint feature = (GCJobPoint)points.Single(p => p.Name == "F");
                GCJobPoint measured = (GCJobPoint)points.Single(p => p.Name == "M");
                // The feature group counts as survey data and not as inspection; the measured
                // point counts as inspection data, measured and linked, and carries both GUIDs.
                Assert.True(feature.IsJobSurveyData());
                Assert.False(feature.IsInspectionPoint);
                Assert.True(measured.IsJobInspectionData());
                Assert.True(measured.IsInspectionMeasured);
                Assert.True(measured.IsLinkedInspection);
                Assert.Equal(inspection, measured.InspectionGuid);
                Assert.Equal(design, measured.DesignGuid);
                // The measured point is expected to be hidden before the option is changed.
                Assert.False(measured.IsVisible());

                // ShowMeasuredFeature is a static option shared by the process, so its value is
                // saved and restored in finally, even when an assertion throws.
                bool shown = MapOptionArgs.ShowMeasuredFeature.BoolValue;
                try
                {
                    MapOptionArgs.ShowMeasuredFeature.BoolValue = true;
                    // The feature point's visibility follows the option: shown when it is true,
                    // hidden when it is false.
                    Assert.True(feature.IsVisible());
                    MapOptionArgs.ShowMeasuredFeature.BoolValue = false;
                    Assert.False(feature.IsVisible());
                }
                finally
                {
                    MapOptionArgs.ShowMeasuredFeature.BoolValue = shown;
                }
            }
        }

        [Fact]
        public void PolylinesAreSavedChangedAndDeleted()
        {
            using (TestJob t = new TestJob())
            {
                // A–B becomes a straight segment through MakePolyline, and B–C an arc around (20,
                // 0): 10 from B (10, 0) and from C (20, 10).
                GCJobPoint a = t.AddPoint("A", 0, 0, 0), b = t.AddPoint("B", 10, 0, 0), c = t.AddPoint("C", 20, 10, 0);
                GCJobPolyline line = MakePolyline(t.Doc, "kerb", 100.0, a, b);
                line.AddSegment(Arc(b, c, 20, 0));
                // The first save passes false; the later save of the loaded, changed line passes
                // true.
                Assert.True(t.Doc.SavePolyline(line, false));
                t.Reopen();

                GCJobPolyline loaded = (GCJobPolyline)Assert.Single(Load(t.Doc).Polylines);
                Assert.Equal("kerb", loaded[PolylineAttributes.Description]);
                Assert.Equal(100.0, loaded[PolylineAttributes.StartStation]);
                Assert.Equal(new[] { SegmentType.Line, SegmentType.Arc }, new[] { loaded.GetSegment(0).Type, loaded.GetSegment(1).Type });
                // Three points for two segments, so index 2 is the arc's end point C.
                Assert.Equal("C", loaded.GetPoint(2).Name);
                Assert.True(t.Doc.SetAttributeValue(loaded, PolylineAttributes.Description, "edge"));
                Assert.True(t.Doc.SavePolyline(loaded, true));
                t.Reopen();

                loaded = (GCJobPolyline)Assert.Single(Load(t.Doc).Polylines);
                // ToString gives the description, so the change to edge was saved, while the start
                // station and both segments were kept.
                Assert.Equal("edge", loaded.ToString());
                Assert.Equal(100.0, loaded[PolylineAttributes.StartStation]);
                Assert.Equal(2, loaded.SegmentCount);
                Assert.True(t.Doc.DeletePolyline(loaded));
                t.Reopen();
                // After deleting and reopening, no polyline may load.
                Assert.Empty(Load(t.Doc).Polylines);
            }
        }

        [Fact]
        public void LoadedLineSegmentsAreColouredByInspectionResults()
        {
            using (TestJob t = new TestJob())
            {
                GCJobPoint[] points = { t.AddPoint("A", 0, 0, 0), t.AddPoint("B", 5, 0, 0), t.AddPoint("C", 9, 0, 0), t.AddPoint("D", 12, 0, 0) };
                // A and B pass, C fails and D has none, and each segment takes its end point's
                // colour: A–B green (B passes), B–C red (C failed), C–D empty (D has no result).
                jobInspectionResultType[] results = { jobInspectionResultType.Pass, jobInspectionResultType.Pass, jobInspectionResultType.Failed };
                for (int i = 0; i < 3; i++)
                {
                    JOB_INSPECTION_RESULT_GROUP group = new JOB_INSPECTION_RESULT_GROUP();
                    group.eInspectionResult = results[i];
                    Assert.True(t.Doc.SetAttributeValue(points[i], PointAttributes.InspectionResultGroup, group));
                }
                // One polyline through all four points, so three segments.
                Assert.True(t.Doc.SavePolyline(MakePolyline(t.Doc, "pipe", 0, points), false));
                t.Reopen();

                ListStore store = Load(t.Doc);
                // All four points load, D included, although it has no result.
                Assert.Equal(new[] { "A", "B", "C", "D" }, store.Points.Select(p => p.Name).OrderBy(n => n));
                GCJobPolyline line = (GCJobPolyline)Assert.Single(store.Polylines);
                Assert.Equal(System.Drawing.Color.Green, ((JobPointSegment)line.GetSegment(0)).SegmentColor);
                Assert.Equal(System.Drawing.Color.Red, ((JobPointSegment)line.GetSegment(1)).SegmentColor);
                // An end point without a result leaves the segment uncoloured.
                Assert.Equal(System.Drawing.Color.Empty, ((JobPointSegment)line.GetSegment(2)).SegmentColor);
            }
        }

        [Fact]
        public void PolylineGeometry()
        {
            using (TestJob t = new TestJob())
            {
                // A (0, 0), B (30, 0) and C (30, 40) form a 30-40-50 right triangle, and ending at
                // A again closes it.
                GCJobPoint a = t.AddPoint("A", 0, 0, 0), b = t.AddPoint("B", 30, 0, 0), c = t.AddPoint("C", 30, 40, 0);
                GCJobPolyline line = MakePolyline(t.Doc, "lot", 100.0, a, b, c, a);
                // Closed because the last point is the first; four points make three segments, so
                // index 3 has no segment.
                Assert.True(line.Closed);
                Assert.Equal(4, line.PointCount);
                Assert.Equal("B", line.GetPoint(1).Name);
                Assert.Null(line.GetSegment(3));
                // (15, -5) lies 5 below the middle of A–B, its nearest segment.
                Assert.Equal(5.0, line.DistanceFrom(new NLLocation(15, -5)), 9);
                Assert.True(line.Boundary.PointWithinBoundary2D(new NLLocation(29, 39)));
                Assert.False(line.Boundary.PointWithinBoundary2D(new NLLocation(31, 39)));

                // Stations run from the start station 100 along 30 + 40 + 50 = 120 of length,
                // which gives 220, over three horizontal segments.
                SCS900Polyline seg = line.ConvertToPolySeg();
                Assert.Equal(100.0, seg.StationOrigin, 9);
                Assert.Equal(220.0, seg.EndStation, 9);
                Assert.Equal(3, seg.GetHSegmentCount());

                // The radius is the distance from the radius point (30, 20) to B (30, 0), which is
                // 20.
                ArcJobSegment arc = (ArcJobSegment)Arc(b, c, 30, 20);
                Assert.Equal(20.0, arc.Radius, 9);
            }
        }

        [Fact]
        public void LeftTurningArcKeepsItsDirectionThroughLoadAndResave()
        {
            using (TestJob t = new TestJob())
            {
                // The arc runs from B (10, 0) to C (20, 10) around (10, 10) with radius 10 and is
                // flagged left; heading east along A–B, it turns counterclockwise.
                GCJobPoint a = t.AddPoint("A", 0, 0, 0), b = t.AddPoint("B", 10, 0, 0), c = t.AddPoint("C", 20, 10, 0);
                GCJobPolyline line = MakePolyline(t.Doc, "kerb", 50.0, a, b);
                line.AddSegment(Arc(b, c, 10, 10, true));
                Assert.True(t.Doc.SavePolyline(line, false));
                // Two passes of reopen, load, check and save again, so the direction must survive
                // being written back from a loaded arc, not only from the first save.
                for (int save = 0; save < 2; save++)
                {
                    t.Reopen();
                    line = (GCJobPolyline)Assert.Single(Load(t.Doc).Polylines);
                    Assert.True(((ArcJobSegment)line.GetSegment(1)).Left);
                    // End station: 50 at the start, plus 10 for A–B, plus a quarter circle of
                    // radius 10, which is 5π.
                    Assert.Equal(60 + 5 * Math.PI, line.ConvertToPolySeg().EndStation, 9);
                    // The test point lies 11 from the centre, halfway between B and C at 45°, so
                    // its distance to the arc is 11 - 10 = 1; A–B is about 8 away.
                    Assert.Equal(1.0, line.DistanceFrom(new NLLocation(10 + 11 * Math.Sqrt(0.5), 10 - 11 * Math.Sqrt(0.5))), 9);
                    Assert.True(t.Doc.SavePolyline(line, false));
                }
            }
        }

        [Fact]
        public void StationSetupIsSavedAndReadBack()
        {
            using (TestJob t = new TestJob())
            {
                // A station setup with operator, instrument and atmosphere info and one backsight
                // point that has one shot and target details; all of it is read back after
                // reopening.
                ITsSetupRecord rec = t.Doc.CreateTsStationSetupRecord();
                JOB_OPERATOR_INFO op = new JOB_OPERATOR_INFO();
                op.wzName = "Ann";
                rec.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.OperatorInfo, op);
                JOB_TOTAL_STATION_INFO ts = new JOB_TOTAL_STATION_INFO();
                ts.wzModel = "S7";
                rec.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TSInfo, ts);
                JOB_ATMOSPHERE_INFO air = new JOB_ATMOSPHERE_INFO();
                air.dPressure = 1013.25;
                rec.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsAtmosphereInfo, air);
                rec.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsSetupPointCount, 1);
                AddSetupPoint(rec, 0, jobPointSubType.backsight, "BS", new NLLocation(1, 2, 3), 1.8, 1);
                JOB_TS_SETUP_POINT_TARGET_INFO target = new JOB_TS_SETUP_POINT_TARGET_INFO();
                target.wzCustomPrismName = "P1";
                rec.SaveTsSetupPointTargetInfo(TsSetupDataAttributes.TsSetupPointTargetInfo, 0, target);
                rec.SaveTsSetupPointTargetExtraInfo(TsSetupDataAttributes.TsSetupPointTargetExtraInfo, 0, new JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO());
                rec.SaveTsSetupDrTargetOffset(TsSetupDataAttributes.TsDRTargetOffset, 0, new JOB_TS_SETUP_POINT_DRTARGET_OFFSET());
                rec.SaveTsSetup();
                rec.UnloadTsSetup();
                t.Reopen();

                Assert.Equal(1, t.Doc.StationSetupTotalCount);
                // The single saved setup is loaded again by index 0.
                rec = t.Doc.LoadTsStationSetupRecord(0);
                Assert.Equal(1, rec.SetupPointCount);
                Assert.Equal("S7", rec.TempTsStationModel);
                Assert.Equal(1013.25, rec.TempTsStationPressure);
                Assert.True(rec.GetTsOperatorInfo(out op));
                Assert.Equal("Ann", op.wzName);
                int shots = 0;
                JOB_TS_SETUP_POINT p = rec.TempTsStationSetupPoint(0, ref shots);
                Assert.Equal("BS", p.wzPointName);
                // A backsight's height was stored as the target height by AddSetupPoint.
                Assert.Equal(1.8, p.dTargetHeight);
                Assert.Equal(1, shots);
                // 40.25 is the first shot's dSD for index 0 (40.25 + 0 + 0).
                Assert.Equal(40.25, rec.TempTsStationGetRepetitionShot(0, 0).dSD);
                Assert.True(rec.TempTsStationSetupPointTargetInfo(0, out target));
                Assert.Equal("P1", target.wzCustomPrismName);
                JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO extra;
                // The extra target info was saved empty, so only its presence is checked.
                Assert.True(rec.GetTsStationSetupPointTargetExtraInfo(0, out extra));
                rec.UnloadTsSetup();
            }
        }

        [Fact]
        public void TraverseGroupsKeepActiveSetupsInTheirIndexOrder()
        {
            using (TestJob t = new TestJob())
            {
                int group = t.Doc.AddTraverseSetupGroup();
                // The job's first traverse group gets index 0.
                Assert.Equal(0, group);
                string[] names = { "A", "B", "C" };
                // Setups saved in the order A, B, C get indexes 1, 0, 2, and C is deactivated,
                // which leaves B at 0 and A at 1.
                int[] order = { 1, 0, 2 };
                for (int i = 0; i < 3; i++)
                {
                    ITsSetupRecord rec = t.Doc.CreateTsTraverseSetupRecord(group);
                    rec.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsSetupPointCount, 1);
                    AddSetupPoint(rec, 0, jobPointSubType.ageIndependent, names[i], null, 1.5, 0);
                    Assert.True(rec.SetTsTraverseSetupRecordIndex(order[i]));
                    // Index 5 is expected to be refused, leaving the index just set in place.
                    Assert.False(rec.SetTsTraverseSetupRecordIndex(5));
                    if (i == 2)
                        Assert.True(rec.DeactivateTsTraverseSetup());
                    rec.SaveTsSetup();
                    rec.UnloadTsSetup();
                }
                t.Reopen();

                Assert.Equal(1, t.Doc.NumberOfTsTraverseSetupGroups);
                // Only active setups are returned, in index order rather than in the order they
                // were saved.
                List<ITsSetupRecord> active = t.Doc.LoadActiveTraverseSetupRecords(group).ToList();
                Assert.Equal(2, active.Count);
                for (int i = 0; i < 2; i++)
                {
                    int shots = 0, index = -1;
                    Assert.True(active[i].IsTraverseSetupActive());
                    Assert.True(active[i].GetTsTraverseSetupRecordIndex(ref index));
                    Assert.Equal(i, index);
                    Assert.Equal(i == 0 ? "B" : "A", active[i].TempTsStationSetupPoint(0, ref shots).wzPointName);
                    // Each loaded record is unloaded once it is checked.
                    active[i].UnloadTsSetup();
                }
            }
        }

        [Fact]
        public void LastTraverseGroupIsExportedToJsonAndSchema()
        {
            using (TestJob t = new TestJob())
            {
                // One group with one setup of STN, BS and FS, built by AddTraverseSetup.
                AddTraverseSetup(t.Doc, t.Doc.AddTraverseSetupGroup());
                string data = Path.Combine(t.Folder, "traverse.json"), schema = Path.Combine(t.Folder, "traverse.schema.json");
                Assert.True(t.Doc.ExtractTraverseDataToJsonFiles(data, schema));

                GCJobDocument.Json_TraverseSetupGroup json = JsonConvert.DeserializeObject<GCJobDocument.Json_TraverseSetupGroup>(File.ReadAllText(data));
                // FS was saved without a design, so only STN and BS are control points.
                Assert.Equal(new[] { "STN", "BS" }, json.ControlPoints.Select(p => p.Name));
                // Read as N, E, Z: BS was saved with x = 150 (E) and y = 260 (N).
                Assert.Equal(new[] { 260.0, 150, 11 }, new[] { json.ControlPoints[1].N, json.ControlPoints[1].E, json.ControlPoints[1].Z });
                GCJobDocument.Json_TraverseSetup setup = Assert.Single(json.TraverseSetups);
                Assert.Equal("STN", setup.InstrumentPointName);
                Assert.Equal("BS", setup.BacksightPoint.BacksightName);
                Assert.Equal("FS", setup.ForesightPoint.ForesightName);
                // Both shots of each target are exported, and SD is written as a string.
                Assert.Equal(2, setup.ForesightPoint.ForesightRepetitionShots.Count);
                Assert.False(string.IsNullOrEmpty(setup.BacksightPoint.BacksightRepetitionShots[1].SD));
                // The schema is checked only for the Control Points name.
                Assert.Contains("\"Control Points\"", File.ReadAllText(schema));
            }
        }

        // Also the rule: the JSON that ExtractTraverseDataToJsonFiles writes gives, through
        // GenerateTraverseSpjFileFromJsonFile, a job with the same setup points and shots.
        [Fact]
        public void TraverseJobIsBuiltFromExportedJson()
        {
            using (TestJob t = new TestJob())
            {
                AddTraverseSetup(t.Doc, t.Doc.AddTraverseSetupGroup());
                // Reopening first makes the export read the setup from the saved job.
                t.Reopen();
                string data = Path.Combine(t.Folder, "traverse.json"), newJob = Path.Combine(t.Folder, "new.spj");
                Assert.True(t.Doc.ExtractTraverseDataToJsonFiles(data, Path.Combine(t.Folder, "schema.json")));
                // The job is built with the source job as reference, then with null as reference,
                // then into a folder that does not exist; only the last must fail.
                Assert.True(new GCJobDocument().GenerateTraverseSpjFileFromJsonFile(data, t.FileName, newJob));
                Assert.True(new GCJobDocument().GenerateTraverseSpjFileFromJsonFile(data, null, Path.Combine(t.Folder, "noref.spj")));
                Assert.False(new GCJobDocument().GenerateTraverseSpjFileFromJsonFile(data, null, Path.Combine(t.Folder, "no-folder", "new.spj")));

                GCJobDocument doc = new GCJobDocument();
                Assert.True(doc.OpenDocument(newJob, false));
                // Group 0 of the built job holds one active setup, which is compared point by
                // point with the source.
                ITsSetupRecord made = Assert.Single(doc.LoadActiveTraverseSetupRecords(0));
                ITsSetupRecord source = Assert.Single(t.Doc.LoadActiveTraverseSetupRecords(0));
                Assert.Equal(3, made.SetupPointCount);
                for (int i = 0; i < 3; i++)
                {
                    int sourceShots = 0, madeShots = 0;
                    JOB_TS_SETUP_POINT s = source.TempTsStationSetupPoint(i, ref sourceShots);
                    JOB_TS_SETUP_POINT m = made.TempTsStationSetupPoint(i, ref madeShots);
                    Assert.Equal(s.wzPointName, m.wzPointName);
                    Assert.Equal(s.ePointRecSubType, m.ePointRecSubType);
                    Assert.Equal(new[] { s.dDesignN, s.dDesignE, s.dDesignElv }, new[] { m.dDesignN, m.dDesignE, m.dDesignElv });
                    // Heights are compared by role: the instrument height for index 0 (STN) and
                    // the target height for BS and FS, to 3 decimals; angles are compared to 4
                    // decimals and distances to 3.
                    Assert.Equal(i == 0 ? s.dInstrumentHeight : s.dTargetHeight, i == 0 ? m.dInstrumentHeight : m.dTargetHeight, 3);
                    Assert.Equal(sourceShots, madeShots);
                    for (int k = 0; k < sourceShots; k++)
                    {
                        JOB_REPETITION_SHOT a = source.TempTsStationGetRepetitionShot(i, k), b = made.TempTsStationGetRepetitionShot(i, k);
                        Assert.Equal(a.dHA, b.dHA, 4);
                        Assert.Equal(a.dVA, b.dVA, 4);
                        Assert.Equal(a.dSD, b.dSD, 3);
                    }
                }
                made.UnloadTsSetup();
                source.UnloadTsSetup();
                doc.CloseDocument();
            }
        }

        [Fact]
        public void OpenDocumentFailsOnAFileThatIsNotAJob()
        {
            using (TestJob t = new TestJob())
            {
                // A plain text file in the job's folder; opening it must fail and leave the
                // document closed.
                string other = Path.Combine(t.Folder, "notes.txt");
                File.WriteAllText(other, "not a job file");
                GCJobDocument doc = new GCJobDocument();
                Assert.False(doc.OpenDocument(other, false));
                Assert.False(doc.IsFileOpen);
            }
        }

        [Fact]
        public void SavePointRefusesAPointWithoutAName()
        {
            using (TestJob t = new TestJob())
            {
                // The point is created without a name, so saving it is refused.
                IGCPoint p = t.Doc.CreatePoint(new NLLocation(1, 2, 3));
                Assert.False(t.Doc.SavePoint(p));
            }
        }

        [Fact]
        public void LoadShapeObjectsLeavesOutUnnamedPointsSkippedGroupsAndUndescribedPolylines()
        {
            using (TestJob t = new TestJob())
            {
                // Five points are made, but only A and B should load: one has no name, DEV is
                // device-specific and NOTE is an annotation.
                GCJobPoint a = t.AddPoint("A", 0, 0, 0), b = t.AddPoint("B", 1, 0, 0);
                t.Doc.CreatePoint(new NLLocation(2, 0, 0));
                Assert.True(t.Doc.SetAttributeValue(t.AddPoint("DEV", 3, 0, 0), PointAttributes.DataGroup, jobDataGroup.devSpecific));
                Assert.True(t.Doc.SetAttributeValue(t.AddPoint("NOTE", 4, 0, 0), PointAttributes.DataGroup, jobDataGroup.annotation));
                Assert.True(t.Doc.SavePolyline(MakePolyline(t.Doc, "fence", 0, a, b), false));
                // A polyline with an empty description still saves, but Load leaves it out.
                GCJobPolyline undescribed = MakePolyline(t.Doc, "", 0, a, b);
                Assert.True(t.Doc.SavePolyline(undescribed, false));
                t.Reopen();

                ListStore store = Load(t.Doc);
                Assert.Equal(new[] { "A", "B" }, store.Points.Select(p => p.Name).OrderBy(n => n));
                Assert.Equal("fence", Assert.Single(store.Polylines).ToString());
                // A skipped polyline's id is still taken, so a new polyline does not overwrite it.
                Assert.True(((GCJobPolyline)t.Doc.CreatePolyline()).LineId > undescribed.LineId);
            }
        }

        [Fact]
        public void UpdateLanguageStringsFailsWhenTheMatcherGivesNull()
        {
            // The library is initialized first, since its static state depends on which tests ran
            // before.
            Assert.True(GCJobDocument.IntializeLibrary());
            // A matcher that gives null for every string makes the update fail.
            Assert.False(GCJobDocument.UpdateLanguageStrings("fr-FR", s => null));
        }
    }
}
