namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Partition types in the AV1 PARTITION_* order, the value of the partition symbol.
    /// </summary>
    internal enum PartitionType
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Split = 3,
        HorizontalA = 4,
        HorizontalB = 5,
        VerticalA = 6,
        VerticalB = 7,
        Horizontal4 = 8,
        Vertical4 = 9
    }
}
