/*
 * Builds the OBUs of a single-frame still AV1 stream: a sequence header, a standalone frame
 * header, or a frame OBU that carries the same header followed by tile data. Each public method
 * writes syntax fields in bitstream order into a fresh Av1BitWriter and hands the bytes to
 * WrapObu, which adds the type byte and a LEB128 size. Every field comes from one Settings object,
 * so the sequence header and the frame must be built from the same Settings for plane count, size
 * and tile layout to agree. TileLimitsFor exposes the superblock grid and tile bounds that the
 * tile-info syntax clamps against.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;

namespace AvifSharp.Core.Writing {
	/// <summary>
	/// Writes the sequence header, frame header and frame OBUs of a
	/// single-frame, still-picture AV1 stream.
	/// </summary>
	internal static class Av1HeaderWriter {
		private static int ObuSequenceHeader;
		private static int ObuFrameHeader;
		private static int ObuTileGroup;
		private static int ObuFrame;

		public static byte[] WriteSequenceHeader(Settings settings) {
			Av1BitWriter writer = new Av1BitWriter();
			// Profile field: 0 for 4:2:0 or monochrome, 1 for full-resolution chroma;
			// WriteColorConfig repeats the same test to decide whether the mono flag is present.
			writer.WriteLiteral(settings.Subsampled || settings.Monochrome ? 0u : 1u, 3);
			writer.WriteBool(true);   // still_picture
			writer.WriteBool(true);   // reduced_still_picture_header
			// With the reduced still-picture header only a 5-bit level index follows; it is
			// written as 0.
			writer.WriteLiteral(0, 5);

			// BitsNeeded gives the smallest field width that holds the value: for Width 640, 639
			// needs 10 bits, so 9 goes into the 4-bit field and 639 into the 10-bit one.
			int widthBits = BitsNeeded(settings.Width - 1);
			int heightBits = BitsNeeded(settings.Height - 1);
			writer.WriteLiteral((uint)(widthBits - 1), 4);
			writer.WriteLiteral((uint)(heightBits - 1), 4);
			writer.WriteLiteral((uint)(settings.Width - 1), widthBits);
			writer.WriteLiteral((uint)(settings.Height - 1), heightBits);

			writer.WriteBool(false); // use_128x128_superblock
			writer.WriteBool(false); // enable_filter_intra
			writer.WriteBool(true);  // enable_intra_edge_filter
			writer.WriteBool(false); // enable_superres
			writer.WriteBool(true);  // enable_cdef
			writer.WriteBool(false); // enable_restoration

			WriteColorConfig(writer, settings);
			writer.WriteBool(false); // film_grain_params_present
			writer.WriteTrailingBits();

			// Type 1 is the sequence header OBU.
			return WrapObu(1, writer.ToArray());
		}

		private static void WriteColorConfig(Av1BitWriter writer, Settings settings) {
			writer.WriteBool(settings.BitDepth > 8);
			// The mono flag exists only in profile 0, matching the profile test in
			// WriteSequenceHeader.
			if(settings.Subsampled || settings.Monochrome) {
				writer.WriteBool(settings.Monochrome);
			}
			// Monochrome ends here with no color description and full range; no
			// separate_uv_delta_q bit follows.
			if(settings.Monochrome) {
				writer.WriteBool(false); // color description present
				writer.WriteBool(true);  // color range
				return;
			}
			writer.WriteBool(true); // color description present
			writer.WriteLiteral(1u, 8);  // color_primaries
			writer.WriteLiteral(13u, 8); // transfer_characteristics
			if(settings.Subsampled) {
				writer.WriteLiteral(6u, 8); // matrix_coefficients for 4:2:0
				writer.WriteBool(true);     // color range
				writer.WriteLiteral(0, 2);  // chroma samples are co-located
			} else {
				// With matrix 0 after primaries 1 and transfer 13 the standard implies full range
				// and 4:4:4, so no range or sample-position bits are written.
				writer.WriteLiteral(0u, 8); // matrix_coefficients for 4:4:4
			}
			writer.WriteBool(false); // separate_uv_delta_q
		}

		public static byte[] WriteFrameHeaderOnly(Settings settings) {
			Av1BitWriter writer = new Av1BitWriter();
			WriteUncompressedHeader(writer, settings);
			writer.WriteTrailingBits();
			// Type 3 is a standalone frame header OBU.
			return WrapObu(3, writer.ToArray());
		}

		public static byte[] WriteFrame(Settings settings, byte[][] tiles) {
			Av1BitWriter header = new Av1BitWriter();
			WriteUncompressedHeader(header, settings);
			// In a frame OBU the header is byte-aligned before the tile group; the start/end flag
			// exists only when there is more than one tile.
			header.ByteAlign();
			// tiles.Length must equal the tile count implied by the clamped TileColsLog2 and
			// TileRowsLog2, since the header's layout comes from Settings, not from this array.
			if(tiles.Length > 1) {
				header.WriteBool(false); // tile_start_and_end_present_flag
				header.ByteAlign();
			}

			MemoryStream combined = new MemoryStream();
			byte[] headerBytes = header.ToArray();
			combined.Write(headerBytes, 0, headerBytes.Length);
			for(int index = 0; index < tiles.Length; index++) {
				// Every tile but the last is preceded by its length minus one as 4 little-endian
				// bytes, matching tile_size_bytes - 1 = 3 in WriteTileInfo: a 1000-byte tile gets
				// E7 03 00 00.
				if(index < tiles.Length - 1) {
					int size = tiles[index].Length - 1;
					for(int shift = 0; shift < 4; shift++) {
						combined.WriteByte((byte)(size >> (8 * shift)));
					}
				}
				combined.Write(tiles[index], 0, tiles[index].Length);
			}
			// Type 6 is a frame OBU, header and tile group together.
			return WrapObu(6, combined.ToArray());
		}

		private static void WriteUncompressedHeader(Av1BitWriter writer, Settings settings) {
			writer.WriteBool(false);  // show_existing_frame
			writer.WriteBool(false);  // disable_cdf_update
			writer.WriteBool(false);  // allow_screen_content_tools
			WriteTileInfo(writer, settings);
			WriteQuantizationParams(writer, settings);
			writer.WriteBool(false);  // segmentation_enabled

			// Only a non-zero base index leads to delta_q_present and the loop filter and CDEF
			// parameters: with index 0 and every delta 0 the frame is coded lossless.
			if(settings.BaseQIndex > 0) {
				writer.WriteBool(false); // delta_q_present
				// Loop filter levels are 6-bit fields, holding 0..63.
				uint level = (uint)settings.LoopFilterLevel;
				writer.WriteLiteral(level, 6); // loop_filter_level[0]
				writer.WriteLiteral(level, 6); // loop_filter_level[1]
				// Chroma levels appear only when the luma level is non-zero and chroma planes
				// exist; they are half the luma level, so 20 gives 10.
				if(level != 0 && !settings.Monochrome) {
					uint uvLevel = level / 2;
					writer.WriteLiteral(uvLevel, 6); // loop_filter_level[2]
					writer.WriteLiteral(uvLevel, 6); // loop_filter_level[3]
				}
				writer.WriteLiteral(0, 3);  // sharpness
				writer.WriteBool(false);    // mode_ref_delta_enabled
				WriteCdefParams(writer, settings);
				// In the standard's order this bit, present only for non-lossless frames, is
				// tx_mode_select, left at 0.
				writer.WriteBool(false);
			}
			// Written in both branches: reduced_tx_set, cleared.
			writer.WriteBool(false);
		}

		private static void WriteCdefParams(Av1BitWriter writer, Settings settings) {
			// Damping 3 and zero cdef_bits give a single CDEF strength set, so one luma and one
			// chroma pair follow.
			writer.WriteLiteral(0, 2);  // cdef_damping - 3
			writer.WriteLiteral(0, 2);  // cdef_bits
			writer.WriteLiteral((uint)settings.CdefYPrimary, 4);
			writer.WriteLiteral(EncodeSecondary(settings.CdefYSecondary), 2);
			if(settings.Monochrome) {
				return;
			}
			writer.WriteLiteral((uint)settings.CdefUvPrimary, 4);
			writer.WriteLiteral(EncodeSecondary(settings.CdefUvSecondary), 2);
		}

		private static uint EncodeSecondary(int strength) {
			// Secondary strengths 0, 1, 2 and 4 are coded as 0..3, so 4 becomes 3; other values
			// pass through unchanged.
			return strength == 4 ? 3u : (uint)strength;
		}

		private static void WriteTileInfo(Av1BitWriter writer, Settings settings) {
			writer.WriteBool(true); // uniform_tile_spacing
			TileLimits limits = TileLimitsFor(settings);
			// The requested column log2 is clamped to [MinLog2Columns, MaxLog2Columns] and sent as
			// unary increments from the minimum: with min 0, max 3 and request 2 the bits are 1,
			// 1, 0; a request of 5 clamps to 3 and writes 1, 1, 1 with no terminating 0.
			int columnsLog2 = Math.Max(limits.MinLog2Columns, Math.Min(settings.TileColsLog2, limits.MaxLog2Columns));
			for(int index = limits.MinLog2Columns; index < columnsLog2; index++) {
				writer.WriteBit(1);
			}
			if(columnsLog2 < limits.MaxLog2Columns) {
				writer.WriteBit(0);
			}

			// The row minimum depends on the chosen columns so that the total tile count still
			// meets MinLog2Tiles.
			int minRowsLog2 = Math.Max(limits.MinLog2Tiles - columnsLog2, 0);
			int rowsLog2 = Math.Max(minRowsLog2, Math.Min(settings.TileRowsLog2, limits.MaxLog2Rows));
			for(int index = minRowsLog2; index < rowsLog2; index++) {
				writer.WriteBit(1);
			}
			if(rowsLog2 < limits.MaxLog2Rows) {
				writer.WriteBit(0);
			}

			// With a single tile neither field is present; otherwise tile 0 is the context tile
			// and tile sizes take 4 bytes, which WriteFrame relies on.
			if(columnsLog2 > 0 || rowsLog2 > 0) {
				writer.WriteLiteral(0, rowsLog2 + columnsLog2); // context_update_tile_id
				writer.WriteLiteral(3, 2);                      // tile_size_bytes - 1
			}
		}

		internal struct TileLimits {
			public int MinLog2Columns;
			public int MaxLog2Columns;
			public int MaxLog2Rows;
			public int MinLog2Tiles;
			public int SuperblockColumns;
			public int SuperblockRows;
		}

		internal static TileLimits TileLimitsFor(Settings settings) {
			// Size in 4-pixel mode-info units rounded up to 8 pixels; a 64-pixel superblock is 16
			// units. For 640x480: 160 and 120 units, 10 by 8 superblocks, max log2 columns 4, max
			// log2 rows 3, both minimums 0.
			int alignedWidth = 2 * ((settings.Width + 7) >> 3);
			int alignedHeight = 2 * ((settings.Height + 7) >> 3);
			TileLimits limits = new TileLimits();
			limits.SuperblockColumns = (alignedWidth + 15) >> 4;
			limits.SuperblockRows = (alignedHeight + 15) >> 4;
			limits.MaxLog2Columns = TileLog2(1, Math.Min(limits.SuperblockColumns,64));
			limits.MaxLog2Rows = TileLog2(1, Math.Min(limits.SuperblockRows, 64));
			// 64 superblocks is the widest tile and 2304 superblocks the largest tile area, so
			// larger frames force a minimum number of tiles.
			limits.MinLog2Columns = TileLog2(64, limits.SuperblockColumns);
			int minLog2Tiles = TileLog2(2304, limits.SuperblockRows * limits.SuperblockColumns);
			limits.MinLog2Tiles = Math.Max(limits.MinLog2Columns, minLog2Tiles);
			return limits;
		}

		private static void WriteQuantizationParams(Av1BitWriter writer, Settings settings) {
			writer.WriteLiteral((uint)settings.BaseQIndex, 8);
			writer.WriteDeltaQ(0); // DeltaQYDc
			if(!settings.Monochrome) {
				writer.WriteDeltaQ(0); // DeltaQU  (DC and AC deltas share a value)
				writer.WriteDeltaQ(0); // DeltaQV
			}
			writer.WriteBool(false); // using QMatrix
		}

		private static byte[] WrapObu(int type, byte[] payload) {
			List<byte> obu = new List<byte>();
			// Type in bits 3..6 plus the has-size flag, e.g. 0x32 for a frame OBU; the payload
			// length follows as LEB128.
			obu.Add((byte)((type << 3) | 0x02)); // has_size_field
			obu.AddRange(Av1BitWriter.Leb128((ulong)payload.Length));
			obu.AddRange(payload);
			return obu.ToArray();
		}

		/// <summary>
		/// Smallest k with blockSize &lt;&lt; k reaching target; 0 when target is at most
		/// blockSize.
		/// </summary>
		private static int TileLog2(int blockSize, int target) {
			int result = 0;
			while((blockSize << result) < target) {
				result++;
			}
			return result;
		}

		/// <summary>
		/// Starts at 1, so a Width of 1 (value 0) still gets a 1-bit field.
		/// </summary>
		private static int BitsNeeded(int value) {
			int result = 1;
			while((1 << result) <= value) {
				result++;
			}
			return result;
		}

		/// <summary>Parameters that drive the sequence header, frame header and tile data.</summary>
		internal sealed class Settings {
			public int Width;
			public int Height;
			/// <summary>
			/// Only sets the high-bitdepth flag, when above 8.
			/// </summary>
			public int BitDepth = 8;
			public bool Subsampled;
			public bool Monochrome = false;
			public int BaseQIndex = 0;
			public int LoopFilterLevel = 0;
			public int CdefYPrimary = 0;
			public int CdefYSecondary = 0;
			public int CdefUvPrimary = 0;
			public int CdefUvSecondary = 0;
			/// <summary>
			/// Requested tile log2 counts; WriteTileInfo clamps them to the bounds from
			/// TileLimitsFor.
			/// </summary>
			public int TileColsLog2 = 0;
			public int TileRowsLog2 = 0;
		}
	}
}
