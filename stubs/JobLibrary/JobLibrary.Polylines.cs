// Stands in for the native job library (job.dll), which cannot be had here: polyline headers,
// keyed by their line id, and their segments.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brimeto.TELMELIX.Framework.Data;

internal static partial class JobDataMarshaller
{
    internal sealed class StubPolyline
    {
        public BlockBuffer? Header;             // null while only segments have been added
        public string ExtendedHeader;           // the feature code text
        public List<CountBuffer> Segments = new List<CountBuffer>();
    }

    // The working copy of a polyline header that JobLoadPolylineHeaderRecord hands out.
    internal sealed class StubPolylineCopy : StubCopy
    {
        public BlockBuffer Header;
        public string ExtendedHeader;
    }

    private static StubPolyline PolylineOf(StubJob job, uint lineId)
    {
        StubPolyline line;
        if (!job.Polylines.TryGetValue(lineId, out line))
        {
            job.Polylines[lineId] = line = new StubPolyline();
        }
        return line;
    }

    public static uint JobAddPolylineHeader(DataSession session, ref BlockAccessor header)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return 0;
        }
        BlockBuffer record = Unwrap<BlockBuffer>(header.CopyTo);
        PolylineOf(job, record.LineId).Header = record;
        return record.LineId;
    }

    // Appends the segment to the polyline its LineId names and returns its position there.
    public static uint JobAddPolylineSegment(DataSession session, ref CountAccessor segment)
    {
        StubJob job = JobOf(session);
        if (job == null)
        {
            return 0;
        }
        CountBuffer record = Unwrap<CountBuffer>(segment.CopyTo);
        List<CountBuffer> segments = PolylineOf(job, record.LineId).Segments;
        segments.Add(record);
        return (uint)segments.Count;
    }

    public static bool JobDeletePolyline(DataSession session, uint lineId)
    {
        StubJob job = JobOf(session);
        return job != null && job.Polylines.Remove(lineId);
    }

    public static bool JobLoadPolylineHeaderRecord(DataSession session, uint lineId, ref IntRecordD polyline)
    {
        StubJob job = JobOf(session);
        StubPolyline line;
        if (job == null || !job.Polylines.TryGetValue(lineId, out line) || line.Header == null)
        {
            return false;
        }
        polyline.Value = NewHandle(new StubPolylineCopy { Job = job, Id = lineId, Header = line.Header.Value, ExtendedHeader = line.ExtendedHeader });
        return true;
    }

    public static bool JobSavePolylineHeaderRecord(DataSession session, IntRecordD polyline)
    {
        StubPolylineCopy copy = HandleTarget<StubPolylineCopy>(polyline.Value);
        StubPolyline line;
        if (copy == null || copy.Job != JobOf(session) || !copy.Job.Polylines.TryGetValue(copy.Id, out line))
        {
            return false;
        }
        line.Header = copy.Header;
        line.ExtendedHeader = copy.ExtendedHeader;
        return true;
    }

    public static bool JobUnloadPolylineHeaderRecord(DataSession session, ref IntRecordD polyline)
    {
        return Unload<StubPolylineCopy>(session, ref polyline.Value);
    }

    public static bool JobGetPolylineHeaderData(IntRecordD polyline, ref BlockAccessor header)
    {
        StubPolylineCopy copy = HandleTarget<StubPolylineCopy>(polyline.Value);
        return copy != null && Lend(polyline.Value, header = new BlockAccessor(copy.Header));
    }

    public static bool JobSetPolylineHeaderData(IntRecordD polyline, ref BlockBuffer header)
    {
        StubPolylineCopy copy = HandleTarget<StubPolylineCopy>(polyline.Value);
        if (copy == null)
        {
            return false;
        }
        copy.Header = header;
        return true;
    }

    public static bool JobGetPolylineExtendedHeaderData(IntRecordD polyline, ref HandleHolder text)
    {
        StubPolylineCopy copy = HandleTarget<StubPolylineCopy>(polyline.Value);
        return copy != null && copy.ExtendedHeader != null && Lend(polyline.Value, text = new HandleHolder { Handle = Marshal.StringToHGlobalUni(copy.ExtendedHeader) });
    }

    public static bool JobSetPolylineExtendedHeaderData(IntRecordD polyline, ref NameBuffer text)
    {
        StubPolylineCopy copy = HandleTarget<StubPolylineCopy>(polyline.Value);
        if (copy == null)
        {
            return false;
        }
        copy.ExtendedHeader = text.LineCode;
        return true;
    }
}
