using HeifSharp.Core.Container;

namespace AvifSharp.Core
{
	/// <summary>
	/// <para>helps read items of type 'grid'</para>
	/// <para>A 'grid' item tells a decoder to assemble its output by laying out a series of other 'av01' items in a 2D grid.</para>
	/// </summary>
    internal sealed class GridDescriptor
    {
        /// <summary>
        /// These fields are set only by Parse; the counts are stored minus one, so they run from 1
        /// to 256.
        /// </summary>
        public int Rows;
        public int Columns;
        public int OutputWidth;
        public int OutputHeight;

        /// <summary>
        /// reads the <c>flags</c>, rows, columns and output size of a <c>grid</c> item
        /// </summary>
        /// <param name="payload">the contents of a <c>grid</c> item</param>
        public static GridDescriptor Parse(byte[] payload)
        {
            if (payload == null || payload.Length < 8)
            {
                throw new AvifFormatException("A 'grid' item is too short to describe a layout.");
            }

            byte flags = payload[1];
            GridDescriptor descriptor = new GridDescriptor { Rows = payload[2] + 1, Columns = payload[3] + 1 };

            // When bit 0 of flags is clear the sizes are two big-endian 16-bit fields; when it is
            // set they are two 32-bit fields starting at byte 4.
            if ((flags & 0x01) == 0)
            {
                descriptor.OutputWidth = (payload[4] << 8) | payload[5];
                descriptor.OutputHeight = (payload[6] << 8) | payload[7];
            }
            else
            {
                // Eight bytes pass the first length check, but 32-bit sizes need 12, so a short
                // payload is rejected here instead of reading past the array.
                if (payload.Length < 12)
                {
                    throw new AvifFormatException("A 'grid' item declares 32-bit sizes it does not carry.");
                }
                // The fields are built in long and then cast to int, so a value of 2^31 or more
                // wraps to a negative extent.
                descriptor.OutputWidth = (int)(((long)payload[4] << 24) | ((long)payload[5] << 16) | ((long)payload[6] << 8) | payload[7]);
                descriptor.OutputHeight = (int)(((long)payload[8] << 24) | ((long)payload[9] << 16) | ((long)payload[10] << 8) | payload[11]);
            }

            return descriptor;
        }
    }
}
