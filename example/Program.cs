/*
 * Library calls that report success as a bool go through Check, so the first false becomes an
 * exception that the catch prints before Main returns 1. The job library is initialized before any
 * document object exists. The first document builds and saves the data and is closed before a
 * second document object reopens the same path and loads it into a ListStore. The finally block
 * removes the temporary folder whether Main returns 0 or 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Data.JobData;
using Brimeto.TELMELIX.Framework.Data;

// Writes a small job file with two points and a line between them, then reads it back.
static class Program
{
    // The caller's store that LoadShapeObjects fills.
    sealed class ListStore : IShapeObjectStore
    {
        /// <summary>
        /// Filled in call order by AddPoint and AddPolyline; Main reads them only after
        /// LoadShapeObjects has returned true.
        /// </summary>
        public readonly List<IGCPoint> Points = new List<IGCPoint>();
        public readonly List<IGCPolyline> Polylines = new List<IGCPolyline>();
        public void AddPoint(IGCPoint point) { Points.Add(point); }
        public void AddPolyline(IGCPolyline polyline) { Polylines.Add(polyline); }
    }

    /// <summary>
    /// A false result becomes an InvalidOperationException whose message names the call, so Main
    /// prints, for example, "error: SavePolyline failed" and returns 1.
    /// </summary>
    static void Check(bool ok, string call)
    {
        if (!ok)
            throw new InvalidOperationException(call + " failed");
    }

    static int Main()
    {
        // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder and
        // the recursive delete in finally touches only what this run wrote.
        string folder = Path.Combine(Path.GetTempPath(), "jobexample-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            string file = Path.Combine(folder, "example.spj");
            Check(GCJobDocument.IntializeLibrary(), "IntializeLibrary");

            GCJobDocument doc = new GCJobDocument();
            Check(doc.OpenDocument(file, false), "OpenDocument");
            IGCPoint a = doc.CreatePoint(new NLLocation(1000.0, 2000.0, 100.0));
            IGCPoint b = doc.CreatePoint(new NLLocation(1030.0, 2040.0, 101.5));
            Check(doc.SetAttributeValue(a, PointAttributes.Name, "MH1"), "SetAttributeValue(Name)");
            Check(doc.SetAttributeValue(b, PointAttributes.Name, "MH2"), "SetAttributeValue(Name)");
            // The cast gives access to AddSegment and SegmentCount; any other IGCPolyline type
            // throws InvalidCastException, which the catch reports.
            GCJobPolyline line = (GCJobPolyline)doc.CreatePolyline();
            Check(doc.SetAttributeValue(line, PolylineAttributes.Description, "Sewer"), "SetAttributeValue(Description)");
            // Matches the name given to point a, the point passed first to CreateLineSegment
            // below.
            Check(doc.SetAttributeValue(line, PolylineAttributes.FirstPointName, "MH1"), "SetAttributeValue(FirstPointName)");
            line.AddSegment(doc.CreateLineSegment(line, a, b, false));
            Check(doc.SavePolyline(line, false), "SavePolyline");
            Check(doc.CloseDocument(), "CloseDocument");

            // A fresh document object reopens the same path after the first was closed.
            doc = new GCJobDocument();
            Check(doc.OpenDocument(file, false), "OpenDocument");
            ListStore store = new ListStore();
            Check(doc.LoadShapeObjects(store, null), "LoadShapeObjects");
            foreach (IGCPoint p in store.Points)
                Console.WriteLine("point {0}: {1} {2} {3}", p.Name, p.Location.x, p.Location.y, p.Location.z);
            // The loop variable's type casts each stored polyline, throwing InvalidCastException
            // for anything that is not a GCJobPolyline.
            foreach (GCJobPolyline p in store.Polylines)
                Console.WriteLine("polyline {0}: {1} segment(s)", p, p.SegmentCount);
            Check(doc.CloseDocument(), "CloseDocument");
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
            return 1;
        }
        finally
        {
            // Runs after either return and after an exception, removing the folder together with
            // the job file inside it.
            Directory.Delete(folder, true);
        }
    }
}
