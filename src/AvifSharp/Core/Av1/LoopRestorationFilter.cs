namespace AvifSharp.Core.Av1
{
	using System;

	/// <summary>
	/// Restoration (Wiener or self-guided) applied plane by plane.
	/// <para>
	/// The whole frame is filtered into a second buffer, so that every unit reads
	/// unrestored samples, and the result is copied back once all reads are done.
	/// </para>
	/// </summary>
	internal static class LoopRestorationFilter
	{
		private static int SgrprojRstBits;
		private static int SgrprojPrjBits;
		private static int SgrprojSgrBits;
		private static int SgrprojMtableBits;
		private static int SgrprojRecipBits;
		private static int FilterBits;

		public static void Apply( YuvFrame frame, YuvFrame deblocked, FrameHeader header, Av1FrameState state )
		{
			LoopRestorationParams lr = header.LoopRestoration;
			// Frames that allow intra block copy are never restored, even when the header lists
			// restoration types.
			if ( !lr.UsesLr || header.AllowIntrabc ) return;
			SequenceHeader sequence = header.Sequence;
			// The output starts as a full copy, so planes of type None and units with no filter
			// keep their samples when it is copied back.
			YuvFrame output = Clone( frame );
			for ( int plane = 0; plane < sequence.NumPlanes; plane++ )
			{
				if ( lr.FrameRestorationType[plane] == RestorationType.None ) continue;
				// Luma is never subsampled; only chroma planes take the sequence's subsampling.
				int planeSubX = plane == (int)PlaneType.Y ? 0 : sequence.SubsamplingX;
				int planeSubY = plane == (int)PlaneType.Y ? 0 : sequence.SubsamplingY;
				Context work = new Context()
				{
					Frame = frame,
					Deblocked = deblocked,
					Output = output,
					Header = header,
					State = state,
					Plane = plane,
					SubX = planeSubX,
					SubY = planeSubY,
					BitDepth = sequence.BitDepth,
					PlaneEndX = RoundUpShift( header.UpscaledWidth, planeSubX ) - 1,
					PlaneEndY = RoundUpShift( header.FrameHeight, planeSubY ) - 1
				};

				int size = lr.LoopRestorationSize[plane];
				// Unit counts come from the plane size in samples, rounded up for odd sizes.
				work.UnitRows = LoopRestoration.CountUnits( size, RoundUpShift( header.FrameHeight, planeSubY ) );
				work.UnitColumns = LoopRestoration.CountUnits( size, RoundUpShift( header.UpscaledWidth, planeSubX ) );
				work.UnitSize = size;
				// Each 4x4 mode-info position covers 4 >> SubX by 4 >> SubY samples of this plane,
				// so the loop still visits every sample once.
				for ( int row = 0; row < header.MiRows; row++ )
					for ( int column = 0; column < RoundUpShift( header.UpscaledWidth, 2 ); column++ )
						RestoreBlock( work, row, column );
			}
			// The copy back waits until every plane is done, so no unit ever reads a sample
			// another unit has already restored.
			for ( int i = 0; i < frame.PlaneCount; i++ )
				Array.Copy( output.Planes[i], frame.Planes[i], output.Planes[i].Length );
		}

		/// <summary>
		/// Restores the 4x4 block at the given mode-info position with the
		/// restoration unit that covers it.
		/// </summary>
		private static void RestoreBlock( Context work, int row, int column )
		{
			// Stripes are 64 luma rows shifted up by 8: row 14 (y 56) gives (56 + 8) / 64 = 1, so
			// stripe 1 starts at luma row 56.
			int unitRowNumber = ( row * 4 + 8 ) / 64;
			// The shift binds after the subtraction: stripe 1 in a chroma plane with SubY 1 starts
			// at 56 >> 1 = 28 and ends at 59. Stripe 0 starts at a negative row.
			work.StripeStartY = unitRowNumber * 64 - 8 >> work.SubY;
			work.StripeEndY = work.StripeStartY + ( 64 >> work.SubY ) - 1;

			// Clamping to the last unit lets a leftover strip smaller than a unit share the last
			// unit's parameters.
			int unitRow = Math.Min( work.UnitRows - 1, ( row * 4 + 8 >> work.SubY ) / work.UnitSize );
			int unitColumn = Math.Min( work.UnitColumns - 1, ( column * 4 >> work.SubX ) / work.UnitSize );

			// Top-left and extent of the 4x4 block this restoration block covers. It may
			// poke past the edge of a plane whose size is not a multiple of four, in
			// which case only the part inside the frame is written.
			int x = column * 4 >> work.SubX;
			int y = row * 4 >> work.SubY;
			int w = Math.Min( 4 >> work.SubX, work.PlaneEndX - x + 1 );
			int h = Math.Min( 4 >> work.SubY, work.PlaneEndY - y + 1 );
			// A block that lies wholly past the plane edge has nothing to write.
			if ( w <= 0 || h <= 0 ) return;

			RestorationUnit unit = work.State.GetRestorationUnit( work.Plane, unitRow, unitColumn, work.UnitColumns );
			// Without a unit the block keeps the copy made at the start.
			if ( unit == null ) return;
			if ( unit.Type == RestorationType.Wiener ) Wiener( work, unit, x, y, w, h );
			else if ( unit.Type == RestorationType.SgrProj ) SelfGuided( work, unit, x, y, w, h );
		}

		private static int SourceSample( Context work, int x, int y )
		{
			// Clamping to the plane edges comes first; the stripe limits below then apply to the
			// clamped row.
			if ( x < 0 ) x = 0;
			else if ( x > work.PlaneEndX ) x = work.PlaneEndX;
			if ( y < 0 ) y = 0;
			else if ( y > work.PlaneEndY ) y = work.PlaneEndY;
			// Rows above and below the stripe come from the deblocked plane, at most
			// two rows beyond the stripe.
			if ( y < work.StripeStartY )
			{
				y = Math.Max( work.StripeStartY - 2, y );
				return work.Deblocked.GetSample( work.Plane, x, y );
			}
			if ( y > work.StripeEndY )
			{
				y = Math.Min( work.StripeEndY + 2, y );
				return work.Deblocked.GetSample( work.Plane, x, y );
			}
			return work.Frame.GetSample( work.Plane, x, y );
		}

		/// <summary>Separable 7-tap filter, horizontal pass into an intermediate plane then vertical.</summary>
		private static void Wiener( Context work, RestorationUnit unit, int x, int y, int w, int h )
		{
			int[] vertical = Coefficients( unit.Wiener[0] );
			int[] horizontal = Coefficients( unit.Wiener[1] );
			// Both pairs of shifts total 14, removing the two 128-scaled passes (2^7 * 2^7).
			int horizontalShift = work.BitDepth == 12 ? 5 : 3;
			int verticalShift = work.BitDepth == 12 ? 9 : 11;
			// For 8-bit: backoff = 1 << 11 = 2048 and intermediateMax = 8191, so intermediates are
			// clipped to [-2048, 6143].
			int backoff = 1 << ( work.BitDepth + 7 - horizontalShift - 1 );
			int intermediateMax = ( 1 << ( work.BitDepth + 1 + 7 - horizontalShift ) ) - 1;

			// Three rows above and three below are read by the vertical pass.
			int[] intermediate = new int[( h + 6 ) * w];
			for ( int i = 0; i < h + 6; i++ )
			{
				for ( int j = 0; j < w; j++ )
				{
					int sum = 0;
					for ( int k = 0; k < 7; k++ )
						sum += horizontal[k] * SourceSample( work, x + j + k - 3, y + i - 3 );
					int value = Av1Constants.RoundShift( sum, horizontalShift );
					intermediate[i * w + j] = Av1Constants.Clip3( -backoff, intermediateMax - backoff, value );
				}
			}
			for ( int i = 0; i < h; i++ )
			{
				for ( int j = 0; j < w; j++ )
				{
					int sum = 0;
					for ( int k = 0; k < 7; k++ )
						sum += vertical[k] * intermediate[( i + k ) * w + j];
					int value = Av1Constants.RoundShift( sum, verticalShift );
					work.Output.SetSample( work.Plane, x + j, y + i,
						(ushort)Av1Constants.ClipPixel( value, work.BitDepth ) );
				}
			}
		}

		/// <summary>
		/// Expands the three coded taps of one Wiener direction into the symmetric
		/// seven-tap filter; the centre tap makes the taps sum to 128.
		/// </summary>
		private static int[] Coefficients( int[] coded )
		{
			int[] c = new int[7];
			// Coded taps {3, -7, 15} give a centre of 128 - 2 * 11 = 106, and all seven taps sum
			// to 128.
			c[3] = 1 << 7;
			for ( int i = 0; i < 3; i++ )
			{
				int decoded = coded[i];
				c[i] = decoded;
				c[6 - i] = decoded;
				c[3] -= 2 * decoded;
			}
			return c;
		}

		private static void SelfGuided( Context work, RestorationUnit unit, int x, int y, int w, int h )
		{
			int set = unit.SgrSet;
			int[] xqd = unit.SgrXqd;
			int[] filter0 = BoxFilter( work, x, y, w, h, set, 0 );
			int[] filter1 = BoxFilter( work, x, y, w, h, set, 1 );
			int w0 = xqd[0];
			int w1 = xqd[1];
			// The three weights always sum to 128.
			int w2 = 128 - w0 - w1;
			int r0 = LoopRestoration.SgrParams[set][0];
			int r1 = LoopRestoration.SgrParams[set][2];
			for ( int i = 0; i < h; i++ )
			{
				for ( int j = 0; j < w; j++ )
				{
					int u = work.Frame.GetSample( work.Plane, x + j, y + i ) << 4;
					// A pass with zero radius contributes the unfiltered sample (u) instead of its
					// zero output.
					int sum = ( w1 * u + ( r0 != 0 ? w0 * filter0[i * w + j] : w0 * u ) + ( r1 != 0 ? w2 * filter1[i * w + j] : w2 * u ) );
					work.Output.SetSample( work.Plane, x + j, y + i,
						(ushort)Av1Constants.ClipPixel( Av1Constants.RoundShift( sum, 11 ), work.BitDepth ) );
				}
			}
		}

		/// <summary>The box filter of one self-guided pass, selected by <paramref name="pass"/>; a pass whose radius is zero yields zeros.</summary>
		private static int[] BoxFilter( Context work, int x, int y, int w, int h, int set, int pass )
		{
			int[] output = new int[w * h];
			int r = LoopRestoration.SgrParams[set][pass * 2];
			if ( r == 0 ) return output;
			int e = LoopRestoration.SgrParams[set][pass * 2 + 1];

			// Sample sums and squared sums over a (2r+1)² box around each cell, with
			// one cell of margin on every side.
			int d = ( 2 * r + 1 ) * ( 2 * r + 1 );
			// For r = 1, d = 9 and n = 81 * e; fOut is 2^20 / n rounded to nearest.
			int n = d * d * e;
			int fOut = ( ( 1 << 20 ) + n / 2 ) / n;
			int stride = w + 2;
			int[] aArray = new int[( h + 2 ) * stride];
			int[] bArray = new int[( h + 2 ) * stride];
			// One extra cell on every side, because the second stage reads a 3x3 neighbourhood of
			// these cells.
			for ( int i = -1; i < h + 1; i++ )
			{
				for ( int j = -1; j < w + 1; j++ )
				{
					long a = 0, b = 0;
					for ( int k = -r; k <= r; k++ )
					{
						for ( int l = -r; l <= r; l++ )
						{
							int s = SourceSample( work, x + j + l, y + i + k );
							b += (long)s * s;
							a += s;
						}
					}
					// p and m scale the sums back to 8-bit range, so z is compared against the
					// same thresholds at every bit depth.
					int p = (int)Av1Constants.RoundShift( b, 2 * ( work.BitDepth - 8 ) );
					int m = (int)Av1Constants.RoundShift( a, work.BitDepth - 8 );
					int z = (int)Av1Constants.RoundShift( Math.Max( 0L, (long)p * d - (long)m * m ) * fOut, 20 );
					int fAdaptive;
					// fAdaptive stays within 1..256. For example, z = 3 gives (768 + 1) / 4 = 192.
					if ( z >= 255 ) fAdaptive = 256;
					else if ( z == 0 ) fAdaptive = 1;
					else fAdaptive = ( ( z << 8 ) + z / 2 ) / ( z + 1 );
					// fReciprocal is 4096 / d rounded to nearest, e.g. (4096 + 4) / 9 = 455 for d
					// = 9.
					int fReciprocal = ( ( 1 << 12 ) + d / 2 ) / d;
					long term = (long)( 256 - fAdaptive ) * (int)a * fReciprocal;
					aArray[( i + 1 ) * stride + ( j + 1 )] = fAdaptive;
					bArray[( i + 1 ) * stride + ( j + 1 )] = (int)Av1Constants.RoundShift( term, 12 );
				}
			}

			// Three-by-three filter across neighbouring cells; pass 0 weights only
			// rows of odd index and shifts one bit less on odd output rows.
			for ( int i = 0; i < h; i++ )
			{
				// The shift is 4 more than the total weight's log2. Pass 1 weights sum to 4*3 +
				// 5*4 = 32. In pass 0, an even row takes two odd rows of 5+6+5 (32) and an odd row
				// only its own row (16), hence 4 instead of 5.
				int oddRowExtra = 5;
				if ( pass == 0 && ( ( i & 1 ) != 0 ) ) oddRowExtra = 4;
				for ( int j = 0; j < w; j++ )
				{
					long v = 0, s = 0;
					for ( int k = -1; k <= 1; k++ )
					{
						for ( int l = -1; l <= 1; l++ )
						{
							int weight;
							if ( pass == 0 )
							{
								weight = ( ( i + k ) & 1 ) != 0 ? ( l == 0 ? 6 : 5 ) : 0;
							}
							else
							{
								weight = ( l == 0 || k == 0 ) ? 4 : 3;
							}
							v += (long)weight * aArray[( i + k + 1 ) * stride + ( j + l + 1 )];
							s += (long)weight * bArray[( i + k + 1 ) * stride + ( j + l + 1 )];
						}
					}
					long sample = v * work.Frame.GetSample( work.Plane, x + j, y + i ) + s;
					output[i * w + j] = (int)Av1Constants.RoundShift( sample, 4 + oddRowExtra );
				}
			}
			return output;
		}

		private static int RoundUpShift( int value, int shift )
		{
			// Rounds a division by 2^shift up, e.g. (101 + 1) >> 1 = 51.
			return ( value + ( 1 << shift ) - 1 ) >> shift;
		}

		private static YuvFrame Clone( YuvFrame frame )
		{
			YuvFrame copy = YuvFrame.Create( frame.Width, frame.Height, frame.BitDepth,
				frame.Monochrome, frame.SubsamplingX, frame.SubsamplingY );
			for ( int i = 0; i < frame.PlaneCount; i++ )
				Array.Copy( frame.Planes[i], copy.Planes[i], frame.Planes[i].Length );
			return copy;
		}

		private sealed class Context
		{
			public YuvFrame Frame;
			public YuvFrame Deblocked;
			public YuvFrame Output;
			public FrameHeader Header;
			public Av1FrameState State;
			public int Plane;
			public int SubX;
			public int SubY;
			public int BitDepth;
			public int PlaneEndX;
			public int PlaneEndY;
			public int UnitSize;
			public int UnitRows;
			public int UnitColumns;
			public int StripeStartY;
			public int StripeEndY;
		}
	}
}
