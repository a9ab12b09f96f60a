using HeifSharp.Core;

namespace HeifSharp.Core.Container
{
	/// <summary>
	/// <para>helps read items of type 'grid'</para>
	/// <para>A 'grid' item tells a decoder to assemble its output by laying out a series of other 'hvc1' items in a 2D grid.</para>
	/// </summary>
	public sealed class ImageGrid
	{
		/// <summary>the number of tile rows in the assembled image</summary>
		public int Rows { get; internal set; }

		/// <summary>the number of tile columns in the assembled image</summary>
		public int Columns { get; internal set; }

		/// <summary>the full width of the assembled output image, in pixels</summary>
		public int OutputWidth { get; internal set; }

		/// <summary>the full height of the assembled output image, in pixels</summary>
		public int OutputHeight { get; internal set; }

		/// <summary>the total number of tile items the grid expects (rows x columns)</summary>
		public int TileCount { get { return this.Rows * this.Columns; } }

		/// <summary>
		/// <para>the data is laid out as
		/// <br>byte 0: version
		/// <br>byte 1: bit 0 = the output size is 32-bit, bits 1-7 reserved and shall be zero
		/// <br>byte 2: rows_minus_one
		/// <br>byte 3: columns_minus_one
		/// <br>then either two 2-byte fields (output width, output height) or two 4-byte fields
		/// <br>when a 32-bit field is absent the size is 16-bit.</para>
		/// </summary>
		/// <param name="data">the raw payload of the 'grid' item</param>
		internal static ImageGrid Parse(byte[] data)
		{
			if (data == null || data.Length < 8)
			{
				throw new HeifFormatException("A 'grid' item needs at least 8 bytes.");
			}

			// Bit 0 of the flags byte picks the field width; the reserved bits 1 to 7 are ignored
			// rather than checked.
			bool use32BitSizes = (data[1] & 0x01) != 0;

			// Both counts are stored minus one, so a stored 0 means one row and a stored 255 means
			// 256, and the tile count runs from 1 to 65536.
			ImageGrid grid = new ImageGrid()
			{
				Rows = data[2] + 1,
				Columns = data[3] + 1
			};

			if (use32BitSizes)
			{
				if (data.Length < 12)
				{
					throw new HeifFormatException("A 'grid' item with 32-bit extents needs 12 bytes.");
				}

				// Shifting a byte left by 24 in int arithmetic makes any width of 2^31 or more
				// come out negative, so a caller must not assume the extent is positive.
				grid.OutputWidth = (data[4] << 24) | (data[5] << 16) | (data[6] << 8) | data[7];
				grid.OutputHeight = (data[8] << 24) | (data[9] << 16) | (data[10] << 8) | data[11];
			}
			else
			{
				// Big-endian 16-bit fields, so bytes 0x01 0x00 give a width of 256 and the largest
				// extent is 65535.
				grid.OutputWidth = (data[4] << 8) | data[5];
				grid.OutputHeight = (data[6] << 8) | data[7];
			}

			return grid;
		}
	}
}
