/*
 * VP8L lossless transform kinds, numbered as coded in the bitstream.
 */
namespace WebPSharp.Core.Lossless
{
    internal enum TransformType
    {
        Predictor = 0,
        CrossColor = 1,
        SubtractGreen = 2,
        ColorIndexing = 3
    }
}
