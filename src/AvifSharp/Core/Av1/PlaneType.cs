namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// The colour planes in their coded order.
    /// </summary>
    internal enum PlaneType
    {
        Y = 0,
        U = 1,
        V = 2
    }
}
