using System;

namespace AvifSharp.Core.Av1
{
	/// <summary>
	/// A decoded planar image: 8 or 10 bits per sample, monochrome or 4:2:0/4:2:2/4:4:4. Chroma planes are
	/// stored at their subsampled resolution; converting to RGB, including chroma sample positions, is done elsewhere.
	/// </summary>
	internal sealed class YuvFrame
	{
		public int Width;
		public int Height;
		public int BitDepth = 8;
		public bool Monochrome;
		public int SubsamplingX = 1;
		public int SubsamplingY = 1;

		/// <summary>
		/// Plane geography: [0] is luma at full size; [1] and [2] are Cb and Cr, reduced by the subsampling
		/// factors; for a monochrome stream the chroma entries are left unallocated.
		/// </summary>
		public ushort[][] Planes;
		public int[] PlaneWidth;
		public int[] PlaneHeight;

		/// <summary>The number of color planes backed by data: 1 or 3.</summary>
		public int PlaneCount
		{
			get { return Monochrome ? 1 : 3; }
		}

		public static YuvFrame Create (int width, int height, int bitDepth, bool monochrome, int subsamplingX, int subsamplingY)
		{
			// All three plane slots exist, but Allocate fills only PlaneCount of them, so
			// monochrome chroma planes stay null.
			var frame = new YuvFrame { Width = width, Height = height, BitDepth = bitDepth, Monochrome = monochrome, SubsamplingX = subsamplingX, SubsamplingY = subsamplingY, Planes = new ushort[3][], PlaneWidth = new int[3], PlaneHeight = new int[3] };
			frame.Allocate ();
			return frame;
		}

		/// <summary>A frame of the given size with another's pixel format.</summary>
		public static YuvFrame Like (YuvFrame model, int width, int height)
		{
			return Create (width, height, model.BitDepth, model.Monochrome, model.SubsamplingX, model.SubsamplingY);
		}

		private void Allocate ()
		{
			int planeCount = PlaneCount;
			for (int plane = 0; plane < planeCount; plane++)
			{
				PlaneWidth[plane] = PlaneSize (Width, plane == 0 ? 0 : SubsamplingX);
				PlaneHeight[plane] = PlaneSize (Height, plane == 0 ? 0 : SubsamplingY);
				Planes[plane] = new ushort[PlaneWidth[plane] * PlaneHeight[plane]];
			}
		}

		private static int PlaneSize (int lumaSize, int subsampling)
		{
			// Subsampled sizes round up, so an odd width of 5 gives 3 chroma columns.
			return subsampling == 0 ? lumaSize : (lumaSize + 1) >> 1;
		}

		/// <summary>Reads a sample, extending the plane with its edge pixel so prediction can read past the frame.</summary>
		public ushort GetSample (int plane, int x, int y)
		{
			int width = PlaneWidth[plane];
			int height = PlaneHeight[plane];
			// Out-of-range coordinates are clamped, so reads beyond the plane repeat its edge
			// samples.
			if (x < 0)
				x = 0;
			else if (x >= width)
				x = width - 1;
			if (y < 0)
				y = 0;
			else if (y >= height)
				y = height - 1;
			return Planes[plane][y * width + x];
		}

		/// <summary>Writes a sample, ignoring anything outside the plane.</summary>
		public void SetSample (int plane, int x, int y, ushort value)
		{
			if (x < 0 || y < 0 || x >= PlaneWidth[plane] || y >= PlaneHeight[plane])
				return;
			Planes[plane][y * PlaneWidth[plane] + x] = value;
		}

		/// <summary>Copies a tile frame in at a luma offset; the tile must share this frame's pixel format.</summary>
		public void Blit (YuvFrame source, int x, int y)
		{
			// Tiles must match in bit depth, monochrome and subsampling because samples are copied
			// raw with no conversion.
			if (source.BitDepth != BitDepth || source.Monochrome != Monochrome || source.SubsamplingX != SubsamplingX || source.SubsamplingY != SubsamplingY)
				throw new Av1FormatException ("Grid tiles do not all share one pixel format.");
			for (int plane = 0; plane < PlaneCount; plane++)
			{
				int subX = plane == 0 ? 0 : SubsamplingX;
				int subY = plane == 0 ? 0 : SubsamplingY;
				// The offset is given in luma units and shifted per plane, so chroma lands at the
				// subsampled position.
				int dstX = x >> subX;
				int dstY = y >> subY;
				// The copy is clipped at the right and bottom; a negative column count becomes
				// zero rather than throwing.
				int rows = Math.Min (source.PlaneHeight[plane], PlaneHeight[plane] - dstY);
				int columns = Math.Min (source.PlaneWidth[plane], PlaneWidth[plane] - dstX);
				for (int row = 0; row < rows; row++)
					Array.Copy (source.Planes[plane], row * source.PlaneWidth[plane], Planes[plane], (dstY + row) * PlaneWidth[plane] + dstX, Math.Max (columns, 0));
			}
		}

		/// <summary>Returns this frame cropped to at most the given dimensions.</summary>
		public YuvFrame Crop (int width, int height)
		{
			// The same instance comes back unchanged when no crop is needed, so callers may get a
			// shared frame.
			if (width >= Width && height >= Height)
				return this;
			var cropped = Like (this, Math.Min (width, Width), Math.Min (height, Height));
			for (int plane = 0; plane < PlaneCount; plane++)
			{
				int rows = Math.Min (cropped.PlaneHeight[plane], PlaneHeight[plane]);
				int columns = Math.Min (cropped.PlaneWidth[plane], PlaneWidth[plane]);
				for (int row = 0; row < rows; row++)
					Array.Copy (Planes[plane], row * PlaneWidth[plane], cropped.Planes[plane], row * cropped.PlaneWidth[plane], columns);
			}
			return cropped;
		}
	}
}
