/*
 * Gives each test its own job file in a fresh temporary folder, opened through the document API
 * and deleted with the folder on Dispose. Reopen lets tests force values to be read back from
 * disk, and ListStore collects what LoadShapeObjects hands out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.TELMELIX.Data.JobData.Tests
{
    // A job file in a temp folder, opened the way a caller opens it.
    public sealed class TestJob : IDisposable
    {
        public readonly string Folder;
        public readonly string FileName;
        public GCJobDocument Doc;

        public TestJob()
        {
            // A random folder name per job keeps files of different tests apart.
            Folder = Path.Combine(Path.GetTempPath(), "jobtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            FileName = Path.Combine(Folder, "test.spj");
            // Called for every new TestJob, and the assert expects it to succeed each time.
            Assert.True(GCJobDocument.IntializeLibrary());
            Doc = new GCJobDocument();
            Assert.True(Doc.OpenDocument(FileName, false));
        }

        /// <summary>
        /// Doc is replaced by a new instance, so points obtained before belong to the closed
        /// document.
        /// </summary>
        public void Reopen()
        {
            Assert.True(Doc.CloseDocument());
            Doc = new GCJobDocument();
            Assert.True(Doc.OpenDocument(FileName, false));
        }

        public GCJobPoint AddPoint(string name, double x, double y, double z)
        {
            IGCPoint point = Doc.CreatePoint(new NLLocation(x, y, z));
            Assert.True(Doc.SetAttributeValue(point, PointAttributes.Name, name));
            Assert.True(Doc.SavePoint(point));
            return (GCJobPoint)point;
        }

        public void Dispose()
        {
            // The guard lets Dispose run after a failed open or an explicit close; the folder,
            // with any photos a test wrote, is removed recursively either way.
            if (Doc != null && Doc.IsFileOpen)
                Doc.CloseDocument();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Appends points and polylines in the order they are handed over.
    /// </summary>
    public sealed class ListStore : IShapeObjectStore
    {
        public readonly List<IGCPoint> Points = new List<IGCPoint>();
        public readonly List<IGCPolyline> Polylines = new List<IGCPolyline>();

        public void AddPoint(IGCPoint point) { Points.Add(point); }

        public void AddPolyline(IGCPolyline polyline) { Polylines.Add(polyline); }
    }
}
