/*
 * One extent of an item's data as a byte offset and length.
 */
namespace AvifSharp.Core.Container
{
    internal struct ItemExtent
    {
        public long Offset;
        public long Length;
    }
}
