/*
 * Header fields of one AV1 OBU and the position of its payload.
 */
namespace AvifSharp.Core.Av1
{
    internal struct Obu
    {
        public ObuType Type;
        public int TemporalId;
        public int SpatialId;

        /// <summary>
        /// Byte offset and byte length of the payload.
        /// </summary>
        public int PayloadOffset;

        public int PayloadLength;
    }
}
