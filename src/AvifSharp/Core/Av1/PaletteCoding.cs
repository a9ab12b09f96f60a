namespace AvifSharp.Core.Av1
{
	using System;

	/// <summary>
	/// Reads the per-block colour index map a palette tool selects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Colour indices are coded along anti-diagonals, starting at the top-left
	/// corner and sweeping towards the bottom-right one diagonal at a time. The
	/// context of each symbol is hashed from the indices to the left, above and
	/// above-left, and the palette is reordered by how often each occurs there.
	/// </para>
	/// <para>
	/// Only the onscreen part is decoded; the rest of the block is filled by
	/// repeating the last onscreen row down and the last onscreen column right.
	/// </para>
	/// </remarks>
	internal static class PaletteCoding
	{
		public static int MaxColors;
		private static readonly int[] HashMultipliers = { 1, 2, 2 };
		private static int NeighbourCount;

		// Maps the hashed neighbour score to a context, with -1 where the score
		// cannot occur.
		private static readonly int[] ColorContexts = { -1, -1, 0, -1, -1, 4, 3, 2, 1 };

		/// <summary>
		/// Merges the colours of the palettes above and to the left into an
		/// ascending cache without repeats, and returns how many it holds.
		/// </summary>
		public static int GetCache( Av1FrameState state, int plane, int miRow, int miCol, bool availableLeft, int[] cache )
		{
			// The above palette is ignored on the first mode-info row of every 64-row band,
			// including row 0.
			int above = miRow * 4 % 64 != 0 ? state.GetPaletteSize( plane, miRow - 1, miCol ) : 0;
			int left = availableLeft ? state.GetPaletteSize( plane, miRow, miCol - 1 ) : 0;
			int aboveIndex = 0, leftIndex = 0, count = 0;
			while ( aboveIndex < above && leftIndex < left )
			{
				int aboveColor = state.GetPaletteColor( plane, miRow - 1, miCol, aboveIndex );
				int leftColor = state.GetPaletteColor( plane, miRow, miCol - 1, leftIndex );
				// This merges two ascending lists. Equal colours advance both sides so the value
				// is stored once.
				if ( leftColor < aboveColor )
				{
					// Checking only the last entry removes repeats because the neighbours'
					// palettes are in ascending order.
					if ( count == 0 || leftColor != cache[count - 1] ) cache[count++] = leftColor;
					leftIndex++;
				}
				else
				{
					if ( count == 0 || aboveColor != cache[count - 1] ) cache[count++] = aboveColor;
					aboveIndex++;
					if ( leftColor == aboveColor ) leftIndex++;
				}
			}
			// Whichever neighbour still has colours left is drained on its own.
			while ( aboveIndex < above )
			{
				int color = state.GetPaletteColor( plane, miRow - 1, miCol, aboveIndex++ );
				if ( count == 0 || color != cache[count - 1] ) cache[count++] = color;
			}
			while ( leftIndex < left )
			{
				int color = state.GetPaletteColor( plane, miRow, miCol - 1, leftIndex++ );
				if ( count == 0 || color != cache[count - 1] ) cache[count++] = color;
			}
			return count;
		}

		/// <summary>
		/// Reads one plane's colours: cache entries flagged for reuse first, then a
		/// literal colour and the remainder as deltas from the previous colour. The
		/// result is sorted.
		/// </summary>
		public static void ReadColors( SymbolDecoder reader, int[] cache, int cacheCount, int[] colors, int size, int bitDepth, bool luma )
		{
			int taken = 0;
			// Flags stop once the palette is full; the remaining cache entries take no bits.
			for ( int i = 0; i < cacheCount && taken < size; i++ )
			{
				if ( reader.ReadBool() != 0 ) colors[taken++] = cache[i];
			}
			if ( taken < size )
			{
				colors[taken++] = (int)reader.ReadLiteral( bitDepth );
			}
			// Deltas share one precision, narrowed as the remaining range shrinks.
			int deltaBits = 0;
			if ( taken < size )
			{
				// For 8-bit with a coded 1, deltas start at 6 bits.
				deltaBits = bitDepth - 3 + (int)reader.ReadLiteral( 2 );
			}
			int maxColor = ( 1 << bitDepth ) - 1;
			for ( ; taken < size; taken++ )
			{
				int delta = (int)reader.ReadLiteral( deltaBits );
				// Luma deltas are at least one, so luma colours only stay equal where the clamp to
				// maxColor applies; chroma deltas may be zero.
				if ( luma ) delta++;
				colors[taken] = Math.Min( maxColor, colors[taken - 1] + delta );
				int range = ( 1 << bitDepth ) - colors[taken] - ( luma ? 1 : 0 );
				// For an 8-bit luma colour of 200, range = 55 and CeilLog2 gives 6, so later
				// deltas cannot exceed the remaining room.
				deltaBits = Math.Min( deltaBits, CeilLog2( range ) );
			}
			// Reused cache entries are placed first, so sorting restores ascending order.
			Array.Sort( colors, 0, size );
		}

		/// <summary>The V plane is sent either literally or as deltas with sign, and is not required to be sorted.</summary>
		public static void ReadColorsV( SymbolDecoder reader, int[] colors, int size, int bitDepth )
		{
			int modulus = 1 << bitDepth;
			if ( reader.ReadBool() == 0 )
			{
				for ( int i = 0; i < size; i++ )
				{
					colors[i] = (int)reader.ReadLiteral( bitDepth );
				}
				return;
			}
			int deltaBits = bitDepth - 4 + (int)reader.ReadLiteral( 2 );
			colors[0] = (int)reader.ReadLiteral( bitDepth );
			for ( int i = 1; i < size; i++ )
			{
				int delta = (int)reader.ReadLiteral( deltaBits );
				// The sign bit is only present for a nonzero delta.
				if ( delta != 0 && reader.ReadBool() != 0 ) delta = -delta;
				int value = colors[i - 1] + delta;
				// Values wrap modulo 2^bitDepth: for 8-bit, 10 - 20 becomes 246.
				if ( value < 0 ) value += modulus;
				if ( value >= modulus ) value -= modulus;
				colors[i] = Math.Min( modulus - 1, Math.Max( 0, value ) );
			}
		}

		/// <summary>
		/// Ranks the colours around a cell by their weight within the three-cell
		/// neighbourhood, reordering the caller's palette indices to match, and
		/// hashes the top three scores into the context the next symbol is coded
		/// with.
		/// </summary>
		public static int GetColorContext( byte[,] map, int row, int column, int size, int[] colorOrder )
		{
			int[] scores = new int[8];
			// Scores are indexed by colour: left and above weigh 2, above-left 1. The array covers
			// palettes of up to eight colours.
			if ( column > 0 ) scores[map[row, column - 1]] += 2;
			if ( row > 0 && column > 0 ) scores[map[row - 1, column - 1]] += 1;
			if ( row > 0 ) scores[map[row - 1, column]] += 2;

			for ( int i = 0; i < size; i++ ) colorOrder[i] = i;
			// This is a partial selection sort of the top three. Only a strictly greater score
			// moves, so ties keep the lower index first.
			for ( int i = 0; i < 3 && i < size; i++ )
			{
				int maxScore = scores[i];
				int maxIdx = i;
				for ( int j = i + 1; j < size; j++ )
				{
					if ( scores[j] > maxScore )
					{
						maxScore = scores[j];
						maxIdx = j;
					}
				}
				if ( maxIdx != i )
				{
					int order = colorOrder[maxIdx];
					for ( int j = maxIdx; j > i; j-- )
					{
						scores[j] = scores[j - 1];
						colorOrder[j] = colorOrder[j - 1];
					}
					scores[i] = maxScore;
					colorOrder[i] = order;
				}
			}
			int sum = 0;
			for ( int i = 0; i < 3; i++ )
			{
				sum += scores[i] * HashMultipliers[i];
			}
			// All three neighbours equal: sum 5, context 4. Left and above equal: 6, context 3.
			// Above-left matching one of them: 7, context 2. All different: 8, context 1. A single
			// neighbour on row or column 0: 2, context 0.
			return ColorContexts[sum];
		}

		/// <summary>
		/// Decodes one block's worth of per-pixel palette indices into
		/// <paramref name="map"/>, filling the rounded-up margin afterwards by
		/// straight replication of the last onscreen row and column.
		/// </summary>
		public static void ReadColorMap( TileState tile, byte[,] map, int size, int blockWidth, int blockHeight,
			int onscreenWidth, int onscreenHeight, bool isChroma )
		{
			int[] order = new int[8];
			// The first index has no neighbours and is read uniformly over the palette size.
			map[0, 0] = (byte)tile.Reader.ReadNonSymmetric( (uint)size );
			// Walk the block along each anti-diagonal; restricting both ends to the
			// onscreen extent stops a diagonal poking past however much of the area
			// either dimension carries.
			for ( int diag = 1; diag < onscreenHeight + onscreenWidth - 1; diag++ )
			{
				// Within a diagonal, rows increase, and every neighbour used for context lies on
				// an earlier diagonal.
				for ( int column = Math.Min( diag, onscreenWidth - 1 ); column >= Math.Max( 0, diag - onscreenHeight + 1 ); column-- )
				{
					int row = diag - column;
					int context = GetColorContext( map, row, column, size, order );
					ushort[] cdf = isChroma
						? tile.Cdf.PaletteUvColorIndex[size - 2][context]
						: tile.Cdf.PaletteYColorIndex[size - 2][context];
					// The symbol is a rank in the reordered list, mapped back to a palette index.
					map[row, column] = (byte)order[tile.Reader.ReadSymbol( cdf )];
				}
			}
			for ( int i = 0; i < onscreenHeight; i++ )
			{
				for ( int j = onscreenWidth; j < blockWidth; j++ ) map[i, j] = map[i, onscreenWidth - 1];
			}
			// Right-hand padding is done first, so the copied bottom rows include the padded
			// columns.
			for ( int i = onscreenHeight; i < blockHeight; i++ )
			{
				for ( int j = 0; j < blockWidth; j++ ) map[i, j] = map[onscreenHeight - 1, j];
			}
		}

		private static int CeilLog2( int value )
		{
			// Examples: 55 and 64 give 6, 65 gives 7; values below 2 give 0.
			if ( value < 2 ) return 0;
			int bits = 0;
			for ( int v = value - 1; v != 0; v >>= 1 ) bits++;
			return bits;
		}
	}
}
