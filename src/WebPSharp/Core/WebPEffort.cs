/*
 * Encoder effort choices for WebP output, fast or full.
 */
namespace WebPSharp.Core
{
    public enum WebPEffort
    {
        Fast = 0,
        Full = 1
    }
}
