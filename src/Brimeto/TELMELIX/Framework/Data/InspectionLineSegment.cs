using System.Drawing;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Framework.Data
{
    // A virtual pipe segment; isTangentPoint tells that it ends at a vertex of the pipe.
    public class InspectionLineSegment : NLLineSegment
    {
        public InspectionLineSegment(NLLocation v1, NLLocation v2, bool flag, double startStation, double endStation, Color color, bool isTangentPoint)
            : base(v1, v2, flag, startStation, endStation, color)
        {
        }
    }
}
