namespace AvifSharp.Core.Av1
{
	using System;

	/// <summary>
	/// Quantiser matrices, which weight the step each coefficient is
	/// dequantised with according to its position in the block.
	/// </summary>
	/// <remarks>
	/// The matrices are fixed tables, one set per weighting level, for the luma
	/// and chroma planes. Transform sizes above 32 share the table of their
	/// adjusted 32-sample size.
	/// </remarks>
	internal static class QuantizerMatrices
	{
		public static int NoMatrix;
		private static int WeightBits;
		private static readonly int[] Offsets = BuildOffsets();
		private static readonly byte[][][] Converted = new byte[15][][];
		private static readonly object Gate = new object();

		/// <summary>Whether the fixed matrix table is present with all fifteen levels.</summary>
		public static bool Available { get { return Av1QuantTables.InverseQuantizerMatrix != null && Av1QuantTables.InverseQuantizerMatrix.Length >= 15; } }

		/// <summary>
		/// Returns the matrix for one level and plane at one transform size, or
		/// null when the level is out of range or the table is missing. Planes are
		/// reported as 0 for luma and 1 for either chroma plane, because the fixed
		/// table has no separate set per chroma plane.
		/// </summary>
		public static byte[] Get( int level, int plane, TxSize txSize )
		{
			// Levels outside 0..14, or a missing table, give null.
			if ( level < 0 || level >= 15 || !Available ) return null;
			TxSize adjusted = CoefficientDecoder.AdjustedTxSize( txSize );
			int planeIndex = plane > 0 ? 1 : 0;
			// Expanded on demand, one level at a time.
			byte[][] cached = Converted[level];
			if ( cached == null )
			{
				// Double-checked creation, so concurrent callers share one array per level.
				lock ( Gate )
				{
					cached = Converted[level];
					if ( cached == null )
					{
						cached = new byte[2 * 19][];
						Converted[level] = cached;
					}
				}
			}
			// There are nineteen sizes per plane; chroma entries sit at 19..37.
			int key = planeIndex * 19 + (int)adjusted;
			byte[] matrix = cached[key];
			if ( matrix == null )
			{
				// Built outside the lock. Build only reads fixed tables, so a concurrent duplicate
				// build gives identical contents.
				matrix = Build( level, planeIndex, adjusted );
				cached[key] = matrix;
			}
			return matrix;
		}

		/// <summary>
		/// Applies the factor a coefficient is weighted by; the factor is
		/// stored scaled by 32 so an unweighted coefficient is left alone.
		/// </summary>
		public static int Weight( int step, int weight )
		{
			// A weight of 32 leaves the step unchanged; step 100 with weight 40 gives 125.
			return Av1Constants.RoundShift( step * weight, 5 );
		}

		private static byte[] Build( int level, int planeIndex, TxSize txSize )
		{
			// Dimensions are capped at 32, the largest size the table stores.
			int width = Math.Min( 32, Av1Constants.TxWidth( txSize ) );
			int height = Math.Min( 32, Av1Constants.TxHeight( txSize ) );
			byte[] data = Av1QuantTables.InverseQuantizerMatrix[level][planeIndex];
			int begin = Offsets[(int)txSize];
			byte[] matrix = new byte[width * height];
			for ( int i = 0; i < height; i++ )
			{
				for ( int j = 0; j < width; j++ )
				{
					matrix[i * width + j] = data[begin + i * width + j];
				}
			}
			return matrix;
		}

		private static int[] BuildOffsets()
		{
			int[] offsets = new int[19];
			int offset = 0;
			for ( int i = 0; i < 19; i++ )
			{
				TxSize txSize = (TxSize)i;
				TxSize adjusted = CoefficientDecoder.AdjustedTxSize( txSize );
				if ( adjusted != txSize )
				{
					// Sizes that adjust to another one share its data and take no space. This
					// relies on the adjusted size having a lower index, so its offset is already
					// set.
					offsets[i] = offsets[(int)adjusted];
				}
				else
				{
					offsets[i] = offset;
					// Offsets accumulate in size order; 4x4, for example, takes 16 entries.
					offset += Math.Min( 32, Av1Constants.TxWidth( txSize ) ) * Math.Min( 32, Av1Constants.TxHeight( txSize ) );
				}
			}
			return offsets;
		}
	}
}
