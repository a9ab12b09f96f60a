/*
 * Reads a sequence header from a bit reader into a mutable object, strictly in bitstream order, so
 * each conditional read must match the flags already read or every later field shifts. Parse
 * handles the profile, then either the reduced still-picture path or the timing, decoder-model and
 * operating-point fields, then frame-size widths, tool flags, colour configuration through
 * ReadColorConfig and the film grain flag. The helpers write into the same header instance Parse
 * is filling. ReadDecoderModelInfo must run before the operating-point loop, because
 * BufferDelayLength sizes fields read there.
 */
namespace AvifSharp.Core.Av1
{
	/// <summary>
	/// Sequence-level properties carried by the sequence header OBU.
	/// </summary>
	internal sealed class SequenceHeader
	{
		public int SeqProfile;
		public bool StillPicture;
		public bool ReducedStillPictureHeader;
		/// <summary>
		/// One operating point by default; the arrays hold 32 entries, the most a five-bit count
		/// plus one can give.
		/// </summary>
		public int OperatingPointsCount = 1;
		public int[] OperatingPointIdc = new int[32];
		public bool TimingInfoPresent;
		public bool DecoderModelInfoPresent;
		public bool EqualPictureInterval;
		public int BufferDelayLength;
		public int FramePresentationTimeLength;
		public int BufferRemovalTimeLength;
		public bool[] DecoderModelPresentForOp = new bool[32];
		public bool InitialDisplayDelayPresent;
		public int FrameWidthBits;
		public int FrameHeightBits;
		public int MaxFrameWidth;
		public int MaxFrameHeight;
		public bool FrameIdNumbersPresent;
		public int DeltaFrameIdLength;
		public int AdditionalFrameIdLength;
		public bool Use128x128Superblock;
		public bool EnableFilterIntra;
		public bool EnableIntraEdgeFilter;
		public bool EnableInterintraCompound;
		public bool EnableMaskedCompound;
		public bool EnableWarpedMotion;
		public bool EnableDualFilter;
		public bool EnableOrderHint;
		public bool EnableJntComp;
		public bool EnableRefFrameMvs;
		public static int SelectScreenContentTools;
		public int ForceScreenContentTools;
		public static int SelectIntegerMv;
		public int ForceIntegerMv;
		public int OrderHintBits;
		public bool EnableSuperres;
		public bool EnableCdef;
		public bool EnableRestoration;
		public int BitDepth = 8;
		public bool Monochrome;
		public int NumPlanes = 3;
		/// <summary>
		/// These three colour codes keep 2 whenever the colour description flag is clear.
		/// </summary>
		public int ColorPrimaries = 2;
		public int TransferCharacteristics = 2;
		public int MatrixCoefficients = 2;
		public bool ColorRangeFull;
		public int SubsamplingX = 1;
		public int SubsamplingY = 1;
		public int ChromaSamplePosition;
		public bool SeparateUvDeltaQ;
		public bool FilmGrainParamsPresent;

		/// <summary>The superblock size in 4x4 mode-info units.</summary>
		public int SuperblockSizeMi { get { return Use128x128Superblock ? 32 : 16; } }

		/// <summary>
		/// Throws Av1FormatException for a profile above 2; a three-bit literal can carry values up
		/// to 7.
		/// </summary>
		public static SequenceHeader Parse( Av1BitReader reader )
		{
			SequenceHeader header = new SequenceHeader
			{
				SeqProfile = (int)reader.ReadLiteral( 3 )
			};
			if ( header.SeqProfile > 2 )
				throw new Av1FormatException( "Unknown AV1 profile " + header.SeqProfile + "." );
			header.StillPicture = reader.ReadBool();
			header.ReducedStillPictureHeader = reader.ReadBool();
			// The reduced path sets one operating point with idc 0 and reads only the level index,
			// so timing, decoder model and initial display delay stay false.
			if ( header.ReducedStillPictureHeader )
			{
				header.OperatingPointsCount = 1;
				header.OperatingPointIdc[0] = 0;
				reader.ReadLiteral( 5 ); // seq_level_idx
			}
			else
			{
				header.TimingInfoPresent = reader.ReadBool();
				if ( header.TimingInfoPresent )
				{
					ReadTimingInfo( reader, header );
					header.DecoderModelInfoPresent = reader.ReadBool();
					if ( header.DecoderModelInfoPresent )
						ReadDecoderModelInfo( reader, header );
				}
				header.InitialDisplayDelayPresent = reader.ReadBool();
				// The count is coded minus one, giving 1 to 32.
				header.OperatingPointsCount = (int)reader.ReadLiteral( 5 ) + 1;
				for ( int i = 0; i < header.OperatingPointsCount; i++ )
				{
					header.OperatingPointIdc[i] = (int)reader.ReadLiteral( 12 );
					// The tier bit is only present when the level index exceeds 7.
					if ( (int)reader.ReadLiteral( 5 ) > 7 ) // seq_level_idx
						reader.ReadLiteral( 1 ); // seq_tier
					if ( header.DecoderModelInfoPresent )
					{
						header.DecoderModelPresentForOp[i] = reader.ReadBool();
						if ( header.DecoderModelPresentForOp[i] )
						{
							// Two fields of BufferDelayLength bits and a one-bit flag are skipped;
							// the length comes from ReadDecoderModelInfo, read earlier in the same
							// header.
							reader.ReadLiteral( header.BufferDelayLength );
							reader.ReadLiteral( header.BufferDelayLength );
							reader.ReadLiteral( 1 );
						}
					}
					if ( header.InitialDisplayDelayPresent )
					{
						if ( reader.ReadBool() )
							reader.ReadLiteral( 4 ); // initial_display_delay_minus_1
					}
				}
			}
			header.FrameWidthBits = (int)reader.ReadLiteral( 4 ) + 1;
			header.FrameHeightBits = (int)reader.ReadLiteral( 4 ) + 1;
			// Sizes are coded minus one: a four-bit value of 11 gives 12 width bits, and a 12-bit
			// literal of 1919 gives MaxFrameWidth 1920.
			header.MaxFrameWidth = (int)reader.ReadLiteral( header.FrameWidthBits ) + 1;
			header.MaxFrameHeight = (int)reader.ReadLiteral( header.FrameHeightBits ) + 1;
			// Short-circuits, so no bit is read under the reduced header.
			header.FrameIdNumbersPresent = !header.ReducedStillPictureHeader && reader.ReadBool();
			if ( header.FrameIdNumbersPresent )
			{
				header.DeltaFrameIdLength = (int)reader.ReadLiteral( 4 ) + 2;
				header.AdditionalFrameIdLength = (int)reader.ReadLiteral( 3 ) + 1;
			}
			header.Use128x128Superblock = reader.ReadBool();
			header.EnableFilterIntra = reader.ReadBool();
			header.EnableIntraEdgeFilter = reader.ReadBool();
			if ( header.ReducedStillPictureHeader )
			{
				// 2 is the select value, leaving the choice to each frame header.
				header.ForceScreenContentTools = 2;
				header.ForceIntegerMv = 2;
				header.OrderHintBits = 0;
			}
			else
			{
				header.EnableInterintraCompound = reader.ReadBool();
				header.EnableMaskedCompound = reader.ReadBool();
				header.EnableWarpedMotion = reader.ReadBool();
				header.EnableDualFilter = reader.ReadBool();
				header.EnableOrderHint = reader.ReadBool();
				if ( header.EnableOrderHint )
				{
					header.EnableJntComp = reader.ReadBool();
					header.EnableRefFrameMvs = reader.ReadBool();
				}
				// A set first bit means select (2); otherwise a second bit gives 0 or 1.
				header.ForceScreenContentTools = reader.ReadBool() ? 2 : (int)reader.ReadLiteral( 1 );
				if ( header.ForceScreenContentTools > 0 )
				{
					header.ForceIntegerMv = reader.ReadBool() ? 2 : (int)reader.ReadLiteral( 1 );
				}
				else
				{
					// With screen content tools forced off, integer motion vectors stay at the
					// select value.
					header.ForceIntegerMv = 2;
				}
				// For example, a three-bit value of 6 gives 7 order hint bits.
				header.OrderHintBits = header.EnableOrderHint ? (int)reader.ReadLiteral( 3 ) + 1 : 0;
			}
			header.EnableSuperres = reader.ReadBool();
			header.EnableCdef = reader.ReadBool();
			header.EnableRestoration = reader.ReadBool();
			ReadColorConfig( reader, header );
			header.FilmGrainParamsPresent = reader.ReadBool();
			return header;
		}

		/// <summary>
		/// Only the equal-interval flag is kept; the other timing values are read and discarded.
		/// </summary>
		private static void ReadTimingInfo( Av1BitReader reader, SequenceHeader header )
		{
			reader.ReadLiteral( 32 ); // num_units_in_display_tick
			reader.ReadLiteral( 32 ); // time_scale
			header.EqualPictureInterval = reader.ReadBool();
			if ( header.EqualPictureInterval )
				reader.ReadUvlc(); // num_ticks_per_picture_minus_1
		}

		private static void ReadDecoderModelInfo( Av1BitReader reader, SequenceHeader header )
		{
			// Both lengths are stored as the coded five-bit value plus one, 1 to 32; the 32-bit
			// field between them is skipped.
			header.BufferDelayLength = (int)reader.ReadLiteral( 5 ) + 1;
			reader.ReadLiteral( 32 );
			header.BufferRemovalTimeLength = (int)reader.ReadLiteral( 5 ) + 1;
			header.FramePresentationTimeLength = (int)reader.ReadLiteral( 5 ) + 1;
		}

		/// <summary>
		/// Reads color_config(). Chroma sub-sampling for the common 4:2:0 AVIF
		/// case (monochrome off, sub_x/sub_y = 1/1) lands on SubsamplingX/Y.
		/// </summary>
		private static void ReadColorConfig( Av1BitReader reader, SequenceHeader header )
		{
			// Profile 2 with the high bit depth flag reads one more bit choosing 12 over 10; every
			// other case gives 10 or 8.
			bool highBitDepth = reader.ReadBool();
			if ( header.SeqProfile == 2 && highBitDepth )
				header.BitDepth = reader.ReadBool() ? 12 : 10;
			else
				header.BitDepth = highBitDepth ? 10 : 8;
			// Profile 1 is never monochrome and reads no bit here.
			header.Monochrome = header.SeqProfile != 1 && reader.ReadBool();
			header.NumPlanes = header.Monochrome ? 1 : 3;
			if ( reader.ReadBool() ) // color_description_present_flag
			{
				header.ColorPrimaries = (int)reader.ReadLiteral( 8 );
				header.TransferCharacteristics = (int)reader.ReadLiteral( 8 );
				header.MatrixCoefficients = (int)reader.ReadLiteral( 8 );
			}
			if ( header.Monochrome )
			{
				header.ColorRangeFull = reader.ReadBool();
				// The early return reads no chroma sample position or separate delta-q bit, so
				// SeparateUvDeltaQ stays false for monochrome.
				header.SubsamplingX = header.SubsamplingY = 1;
				return;
			}
			// No range bit is read in this branch; range and subsampling are fixed.
			if ( header.ColorPrimaries == 1 && header.TransferCharacteristics == 13 && header.MatrixCoefficients == 0 )
			{
				// sRGB-like colorimetry implies full range and 4:4:4 semantics (no chroma subsampling).
				header.ColorRangeFull = true;
				header.SubsamplingX = header.SubsamplingY = 0;
			}
			else
			{
				header.ColorRangeFull = reader.ReadBool();
				if ( header.SeqProfile == 0 )
				{
					header.SubsamplingX = header.SubsamplingY = 1;
				}
				else if ( header.SeqProfile == 1 )
				{
					header.SubsamplingX = header.SubsamplingY = 0;
				}
				else
				{
					// In profile 2 only 12-bit streams code subsampling, and a zero X forces Y to
					// 0; lower depths get X 1 and Y 0.
					if ( header.BitDepth == 12 )
					{
						header.SubsamplingX = (int)reader.ReadLiteral( 1 );
						header.SubsamplingY = header.SubsamplingX == 1 ? (int)reader.ReadLiteral( 1 ) : 0;
					}
					else
					{
						header.SubsamplingX = 1;
						header.SubsamplingY = 0;
					}
				}
				// The chroma sample position is only coded when both directions are subsampled.
				if ( header.SubsamplingX == 1 && header.SubsamplingY == 1 )
					header.ChromaSamplePosition = (int)reader.ReadLiteral( 2 );
			}
			header.SeparateUvDeltaQ = reader.ReadBool();
		}
	}
}
