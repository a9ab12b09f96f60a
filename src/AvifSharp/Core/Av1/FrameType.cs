/*
 * AV1 frame types, numbered as the frame_type field in an AV1 frame header.
 */
namespace AvifSharp.Core.Av1
{
    internal enum FrameType
    {
        Key = 0,
        Inter = 1,
        IntraOnly = 2,
        Switch = 3
    }
}
