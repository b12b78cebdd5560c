/*
 * Checks that feature-code library definitions and code attribute values are written into a job
 * and survive a reopen. Each test writes the embedded JSON library into the job's folder through
 * Open and builds code attribute sets from it. It stores those sets on points or a polyline header
 * through FxlJobFileHandler, then reopens the job and reloads its shapes, so the assertions read
 * stored data rather than the objects still in memory. The helpers keep no state, and each test
 * owns one TestJob for the length of its using block.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Xunit;

namespace Brimeto.TELMELIX.Data.JobData.Tests
{
    public class FxlJobTests
    {
        // A feature library: a layer, a line style, two point codes (TREE in the surface, POLE not) and a line code.
        private const string Library = @"{
  ""LayerDefinitions"": [ { ""sName"": ""Trees"", ""sLineStyleName"": ""Solid"", ""dwColor"": 65280 } ],
  ""LineStyleDefinitions"": [ { ""sName"": ""Solid"", ""sDescription"": ""Solid line"", ""sUnitReference"": ""m"",
      ""sUnitLength"": ""1"", ""sPatternType"": ""Continuous"", ""sColorXML"": ""<Color/>"", ""sPatternXML"": ""<Pattern/>"" } ],
  ""Codes"": [
    { ""Name"": ""TREE"", ""Feature"": ""Point"",
      ""Property"": { ""sName"": ""TREE"", ""bIncludeInSurface"": true, ""sLayer"": ""Trees"", ""sCategory"": ""Vegetation"", ""dwColor"": 65280 },
      ""Attributes"": [ { ""Type"": ""FxlString"", ""Name"": ""Species"" }, { ""Type"": ""FxlDouble"", ""Name"": ""Height"", ""Precision"": 2 } ] },
    { ""Name"": ""POLE"", ""Feature"": ""Point"",
      ""Property"": { ""sName"": ""POLE"", ""sLayer"": ""Utilities"", ""sCategory"": ""Power"" },
      ""Attributes"": [ { ""Type"": ""FxlInteger"", ""Name"": ""Number"" } ] },
    { ""Name"": ""FENCE"", ""Feature"": ""Line"", ""Property"": { ""sName"": ""FENCE"", ""sLayer"": ""Trees"", ""sLineStyleName"": ""Solid"" } }
  ]
}";

        /// <summary>
        /// Writes the Library text to library.fxl inside this job's folder and opens it, so each
        /// test gets its own copy of the library next to its own job.
        /// </summary>
        private static FxlFile Open(TestJob job)
        {
            string fileName = Path.Combine(job.Folder, "library.fxl");
            File.WriteAllText(fileName, Library);
            return new FxlFile(fileName);
        }

        /// <summary>
        /// Builds a TREE attribute set filled with the given species and height. The casts depend
        /// on the library declaring Species as FxlString and Height as FxlDouble. Height's
        /// precision is set to 2, the same as the library's definition.
        /// </summary>
        private static FxlCodeAttribute Tree(FxlFile fxl, string species, double height)
        {
            FxlCode code;
            // If TREE were missing from the library, the test would stop here instead of failing
            // later on a null code.
            Assert.True(fxl.FindCode("TREE", out code));
            FxlCodeAttribute tree = new FxlCodeAttribute(code);
            FXLAttribute attribute;
            tree.GetAttribute("Species", out attribute);
            ((FXLStringAttribute)attribute).SetUserValue(species);
            tree.GetAttribute("Height", out attribute);
            ((FXLDoubleAttribute)attribute).SetUserValue(height);
            ((FXLDoubleAttribute)attribute).m_nPrecision = 2;
            return tree;
        }

        // A named point with a description and data group, holding the code's attribute values.
        private static GCJobPoint CodedPoint(TestJob job, string name, jobDataGroup group, FxlCodeAttribute code)
        {
            // The coordinates (1, 2, 3) do not matter to these tests, because points are found
            // again by name only.
            GCJobPoint point = job.AddPoint(name, 1, 2, 3);
            // Setting the Description to the code name and then the data group comes before
            // storing the attribute values. Each write is asserted, so a failure is reported at
            // the step that caused it.
            Assert.True(job.Doc.SetAttributeValue(point, PointAttributes.Description, code.GetCodeName()));
            Assert.True(job.Doc.SetAttributeValue(point, PointAttributes.DataGroup, group));
            Assert.True(new FxlJobFileHandler().AddFxlCodeToPointRecord(point, code));
            return point;
        }

        /// <summary>
        /// Reopens the job so the values come from what was stored, then loads every shape into a
        /// fresh ListStore and finds the point by name. Callers replace their old reference with
        /// the result, as the tests do.
        /// </summary>
        private static GCJobPoint Reload(TestJob job, string name)
        {
            job.Reopen();
            ListStore store = new ListStore();
            Assert.True(job.Doc.LoadShapeObjects(store, null));
            return (GCJobPoint)Caller.Find(store.Points, name);
        }

        /// <summary>
        /// Reads a user value by testing the type, first string, then double, then integer. Any
        /// other attribute type would fail the last cast. The value is boxed so that Assert.Equal
        /// can compare it with literals such as "Elm", 12.5 or 7.
        /// </summary>
        private static object Value(FxlCodeAttribute code, string name)
        {
            FXLAttribute attribute;
            Assert.True(code.GetAttribute(name, out attribute));
            return attribute is FXLStringAttribute ? ((FXLStringAttribute)attribute).GetUserValue()
                : attribute is FXLDoubleAttribute ? ((FXLDoubleAttribute)attribute).GetUserValue()
                : (object)((FXLIntegerAttribute)attribute).GetUserValue();
        }

        [Fact]
        public void LayerAndLineStyleDefinitionsAreCopiedIntoTheJob()
        {
            using (TestJob job = new TestJob())
            {
                FxlFile fxl = Open(job);
                // Copies the library's layer and line style into the job, then reopens it. The
                // handler below therefore loads the definitions the job stored, not the ones still
                // in memory.
                Assert.True(new FxlJobFileHandler().TransferFxlDefinitions(job.Doc.GetInternalObject(), fxl));
                job.Reopen();

                FxlJobFileHandler handler = new FxlJobFileHandler();
                JobDataMarshaller.DataSession session = (JobDataMarshaller.DataSession)job.Doc.GetInternalObject();
                FxlCodeLayerDefinition layer;
                FxlCodeLineStyleDefinition lineStyle;
                fxl.GetLayerDefinition(0, out layer);
                fxl.GetLineStyleDefinition(0, out lineStyle);
                // Once the job's layers are loaded, adding the library's own Trees layer returns
                // false because the same layer is already there. A Trees layer with colour 255
                // instead of 65280 is accepted, so a match depends on more than the name.
                Assert.True(handler.LoadLayerDefinitions(session));
                Assert.False(handler.AddFxlLayerDefinition(layer));
                Assert.True(handler.AddFxlLayerDefinition(new FxlCodeLayerDefinition { sName = "Trees", sLineStyleName = "Solid", dwColor = 255 }));
                // Each Load call is closed by its matching End call after the adds, first for
                // layers and then for line styles.
                Assert.True(handler.EndAddingFxlLayerDefinition());
                Assert.True(handler.LoadLineStyleDefinitions(session));
                // The transferred Solid line style is refused in the same way as the identical
                // layer.
                Assert.False(handler.AddFxlLineStyleDefinition(lineStyle));
                Assert.True(handler.EndAddingFxlLineStyleDefinition());
            }
        }

        [Fact]
        public void AnFxlCodeIsPutOnAPointChangedAndRemoved()
        {
            using (TestJob job = new TestJob())
            {
                FxlFile fxl = Open(job);
                FxlJobFileHandler handler = new FxlJobFileHandler();
                FxlCodeAttribute tree = Tree(fxl, "Oak", 12.5);
                GCJobPoint point = CodedPoint(job, "T1", jobDataGroup.gFeature, tree);
                // The value is true here because CodedPoint has just stored TREE's attributes on
                // the point.
                Assert.True(handler.HasJobFileAttributeDataSet(point));
                FXLAttribute species;
                // This edits the same tree object that was stored. Only the Species value changes,
                // from Oak to Elm, before it is written back with the flag set to true.
                tree.GetAttribute("Species", out species);
                ((FXLStringAttribute)species).SetUserValue("Elm");
                Assert.True(handler.EditFxlAttributeToPointRecord(point, tree, true));

                point = Reload(job, "T1");
                // The one-argument read returns the stored set. Reading Elm after the reload shows
                // the edit was saved, not only held in memory.
                Assert.Equal("Elm", Value(handler.ReadAttributeFromPointRecord(point), "Species"));
                Assert.True(handler.RemoveFxlAttributeDataFromPointRecord(point));
                point = Reload(job, "T1");
                // After removal and another reload, the point reports no attribute data and the
                // read returns null instead of an empty set.
                Assert.False(handler.HasJobFileAttributeDataSet(point));
                Assert.Null(handler.ReadAttributeFromPointRecord(point));
            }
        }

        [Fact]
        public void APointsCodeAttributesAreReadBack()
        {
            using (TestJob job = new TestJob())
            {
                FxlFile fxl = Open(job);
                CodedPoint(job, "T1", jobDataGroup.gFeature, Tree(fxl, "Oak", 12.5));
                GCJobPoint point = Reload(job, "T1");
                FxlJobFileHandler handler = new FxlJobFileHandler();

                bool isCurrent = false;
                // This overload resolves the stored code against the given library. isCurrent
                // starts false and comes back true for a point coded from this same library.
                FxlCodeAttribute current = handler.ReadAttributeFromPointRecord(point, ref isCurrent, fxl);
                Assert.True(isCurrent);
                Assert.Equal("TREE", current.GetCodeName());
                Assert.Equal("Oak", Value(current, "Species"));
                Assert.Equal(12.5, Value(current, "Height"));
                // The stored set holds exactly the two attributes TREE defines. Height reads back
                // as 12.5 after being saved with precision 2.
                FxlCodeAttribute stored = handler.ReadAttributeFromPointRecord(point);
                Assert.Equal(2, stored.GetAttributeCount());
                Assert.Equal(12.5, Value(stored, "Height"));
            }
        }

        [Fact]
        public void ALineCodeIsKeptOnAPolylineHeader()
        {
            using (TestJob job = new TestJob())
            {
                // Builds a two-point line from F1 (0,0,0) to F2 (10,0,0) and saves it. The code is
                // then put on the header of the saved polyline by name alone, with no attribute
                // set.
                GCJobPolyline line = (GCJobPolyline)job.Doc.CreatePolyline();
                job.Doc.SetAttributeValue(line, PolylineAttributes.Description, "Fence 1");
                job.Doc.SetAttributeValue(line, PolylineAttributes.FirstPointName, "F1");
                line.AddSegment(job.Doc.CreateLineSegment(line, job.AddPoint("F1", 0, 0, 0), job.AddPoint("F2", 10, 0, 0), false));
                Assert.True(job.Doc.SavePolyline(line, false));
                Assert.True(new FxlJobFileHandler().AddFxlCodeToPolyHeaderRecord(line, "FENCE"));
                job.Reopen();
                ListStore store = new ListStore();
                Assert.True(job.Doc.LoadShapeObjects(store, null));

                // Single also checks that the job holds exactly one polyline after the reload.
                Assert.Equal("FENCE", new FxlJobFileHandler().ReadCodeNameFromPolyHeaderRecord((GCJobPolyline)store.Polylines.Single()));
            }
        }

        [Fact]
        public void EditingTheCodeChangesDescriptionAttributesAndSurveyDataGroup()
        {
            using (TestJob job = new TestJob())
            {
                FxlFile fxl = Open(job);
                FxlCode poleCode;
                Assert.True(fxl.FindCode("POLE", out poleCode));
                // A POLE attribute set with Number 7 is used to recode two TREE points.
                FxlCodeAttribute pole = new FxlCodeAttribute(poleCode);
                FXLAttribute number;
                pole.GetAttribute("Number", out number);
                ((FXLIntegerAttribute)number).SetUserValue(7);
                FxlJobFileHandler handler = new FxlJobFileHandler();
                // S1 starts in the Topo group and F1 in gFeature, and both are coded TREE, so the
                // two edits show how the data group affects recoding.
                Assert.True(handler.EditFxlCodeToPointRecord(CodedPoint(job, "S1", jobDataGroup.Topo, Tree(fxl, "Oak", 12.5)), pole));
                Assert.True(handler.EditFxlCodeToPointRecord(CodedPoint(job, "F1", jobDataGroup.gFeature, Tree(fxl, "Ash", 8)), pole));
                GCJobPoint uncoded = job.AddPoint("U1", 5, 5, 5);
                // Removing attribute data from a point that never had any returns false.
                Assert.False(handler.RemoveFxlAttributeDataFromPointRecord(uncoded));

                GCJobPoint survey = Reload(job, "S1");
                // The Topo point takes the new description, its data group becomes KnownPoint, and
                // its attributes are replaced by POLE's Number 7.
                Assert.Equal("POLE", survey[PointAttributes.Description]);
                Assert.Equal(jobDataGroup.KnownPoint, survey.DataGroup);
                Assert.Equal(7, Value(handler.ReadAttributeFromPointRecord(survey), "Number"));
                // The job was already reopened by Reload, so a second load is enough to get F1. F1
                // gets the new description but stays in gFeature.
                ListStore store = new ListStore();
                Assert.True(job.Doc.LoadShapeObjects(store, null));
                GCJobPoint feature = (GCJobPoint)Caller.Find(store.Points, "F1");
                Assert.Equal("POLE", feature[PointAttributes.Description]);
                Assert.Equal(jobDataGroup.gFeature, feature.DataGroup);
            }
        }
    }
}
