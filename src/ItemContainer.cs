using System.Collections.Generic;
using static JobDataMarshaller;

internal class ItemContainer
{
    public uint RecordId;
    public BlockBuffer Header;
    public List<CountBuffer> Segments;

    public ItemContainer(uint recordId, BlockBuffer header)
    {
        RecordId = recordId;
        Header = header;
        Segments = new List<CountBuffer>();
    }

    public void AddSegment(CountBuffer segment)
    {
        // Stores a copy, so later edits to the caller's segment don't change this list.
        Segments.Add(new CountBuffer(segment));
    }

}
