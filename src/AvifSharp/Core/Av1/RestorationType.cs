/*
 * AV1 loop restoration filter types; Switchable lets each restoration unit choose its own.
 */
namespace AvifSharp.Core.Av1
{
    internal enum RestorationType
    {
        None = 0,
        Wiener = 1,
        SgrProj = 2,
        Switchable = 3
    }
}
