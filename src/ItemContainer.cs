using System.Collections.Generic;
using static JobDataMarshaller;

internal class ItemContainer
{
    public uint Revision;
    public BlockBuffer Header;
    public List<CountBuffer> Items;

    public ItemContainer(uint revision, BlockBuffer header)
    {
        Revision = revision;
        Header = header;
        Items = new List<CountBuffer>();
    }

    public void AddItem(CountBuffer item)
    {
        // Stores a copy, so later edits to the caller's item don't change this list.
        Items.Add(new CountBuffer(item));
    }

}
