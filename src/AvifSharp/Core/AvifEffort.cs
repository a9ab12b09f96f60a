/*
 * Encoder effort levels for AVIF output; the values are not consecutive.
 */
namespace AvifSharp.Core
{
    public enum AvifEffort
    {
        Full = 0,
        Balanced = 3,
        Fast = 5,
        Fastest = 8
    }
}
