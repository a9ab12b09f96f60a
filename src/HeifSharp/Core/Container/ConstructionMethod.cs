/*
 * How an item's bytes are found, numbered as in the HEIF iloc box.
 */
namespace HeifSharp.Core.Container
{
    internal enum ConstructionMethod
    {
        File = 0,
        ItemData = 1,
        Item = 2
    }
}
