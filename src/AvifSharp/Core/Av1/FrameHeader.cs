/*
 * Reads the uncompressed header of one AV1 intra frame from an Av1BitReader into a FrameHeader,
 * using values from an already parsed SequenceHeader. Parse reads the fields in strict bitstream
 * order and hands each section to a private helper. Each helper writes into the sub-parameter
 * objects the constructor creates. Later steps depend on flags that earlier ones set: frame size
 * feeds tile layout, quantization and segmentation feed the lossless flags, and those flags decide
 * whether loop filter, CDEF and loop restoration are read at all. Frames that re-show a stored
 * frame and frames that are not intra throw Av1FormatException, and the bit position where the
 * header ends is kept for the caller.
 */
using System;

namespace AvifSharp.Core.Av1
{
    // The per-image header an AV1 key frame starts with, as far as a still image needs it. Frames that only
    // re-show a stored one and inter frames are rejected, since a still image is a single intra frame.
    internal sealed class FrameHeader
    {
        /// <summary>
        /// Allocates every sub-parameter object up front, so the Read helpers can write into them
        /// without null checks; LosslessArray holds one flag per segment, eight in all.
        /// </summary>
        public FrameHeader()
        {
            Quantization = new QuantizationParams();
            Segmentation = new SegmentationParams();
            LoopFilter = new LoopFilterParams();
            Cdef = new CdefParams();
            LoopRestoration = new LoopRestorationParams();
            FilmGrain = new FilmGrainParams();
            LosslessArray = new bool[8];
        }

        /// <summary>
        /// The primary_ref_frame value meaning that no stored frame's state is loaded; Parse sets
        /// it for every frame it accepts, because all of them are intra.
        /// </summary>
        public static readonly int PrimaryRefNone = 7;

        /// <summary>
        /// The number of reference slots, which is also the bit width of refresh_frame_flags; Parse
        /// builds its all-slots mask from it, giving 255.
        /// </summary>
        public static readonly int NumRefFrames = 8;

        public SequenceHeader Sequence;

        public FrameType Type;

        /// <summary>
        /// Starts true so that the reduced still picture path, which reads no show_frame bit,
        /// already has a shown frame.
        /// </summary>
        public bool ShowFrame = true;

        public bool ShowableFrame;

        public bool ErrorResilientMode;

        public bool DisableCdfUpdate;

        public bool AllowScreenContentTools;

        public bool AllowIntrabc;

        public bool DisableFrameEndUpdateCdf;

        public int PrimaryRefFrame = PrimaryRefNone;

        public int RefreshFrameFlags;

        public int FrameWidth;

        public int FrameHeight;

        public int UpscaledWidth;

        public int RenderWidth;

        public int RenderHeight;

        public int SuperresDenom = 8; // SUPERRES_NUM, meaning no superres

        public bool UseSuperres;

        // Both in 4x4 units.
        public int MiCols;

        public int MiRows;

        public TileInfo Tiles;

        public QuantizationParams Quantization;

        public SegmentationParams Segmentation;

        public bool CodedLossless;

        public bool AllLossless;

        public bool ReducedTxSet;

        public bool SkipModePresent;

        public bool ReferenceSelect;

        public bool DeltaQPresent;

        public int DeltaQRes;

        public bool DeltaLfPresent;

        public int DeltaLfRes;

        public bool DeltaLfMulti;

        public LoopFilterParams LoopFilter;

        public CdefParams Cdef;

        public LoopRestorationParams LoopRestoration;

        public bool[] LosslessArray;

        public TxMode TxMode = TxMode.Select;

        /// <summary>
        /// The reader's bit position just after film grain, the header's last field; Parse sets it
        /// last.
        /// </summary>
        public int HeaderEndBitPosition;

        public FilmGrainParams FilmGrain;

        /// <summary>
        /// Only Key and IntraOnly count as intra; Parse throws for any other type before it reads
        /// past the frame-level flags.
        /// </summary>
        public bool FrameIsIntra =>
            Type == FrameType.Key || Type == FrameType.IntraOnly;

        /// <summary>
        /// Every read advances the shared reader, so the order of the steps below must match the
        /// bitstream exactly; moving or skipping one read shifts every later field. Values a still
        /// image does not need are read and discarded only to stay in step.
        /// </summary>
        public static FrameHeader Parse(Av1BitReader reader, SequenceHeader sequence)
        {
            FrameHeader header = new FrameHeader { Sequence = sequence };
            // A mask with all eight refresh bits set, (1 << 8) - 1 = 255.
            int allFrames = (1 << NumRefFrames) - 1;

            // A reduced still picture header carries no frame type bits, so a shown,
            // error-resilient key frame is implied and nothing is read.
            if (sequence.ReducedStillPictureHeader)
            {
                header.Type = FrameType.Key;
                header.ShowFrame = true;
                header.ErrorResilientMode = true;
            }
            else
            {
                if (reader.ReadBool()) // show_existing_frame
                {
                    throw new Av1FormatException(
                        "This frame only re-shows a stored one, which a still image cannot do.");
                }

                // The two bits are cast straight to FrameType, so the enum's order has to follow
                // the bitstream's frame type codes.
                header.Type = (FrameType)reader.ReadLiteral(2);
                header.ShowFrame = reader.ReadBool();
                // A presentation time is present only for shown frames with decoder model info and
                // no fixed picture interval; it is read and dropped.
                if (header.ShowFrame && sequence.DecoderModelInfoPresent && !sequence.EqualPictureInterval)
                {
                    reader.ReadLiteral(sequence.FramePresentationTimeLength);
                }

                // A shown key frame is never showable again; a frame that is not shown carries its
                // own showable bit, and other shown frames are showable.
                header.ShowableFrame = header.ShowFrame
                    ? header.Type != FrameType.Key
                    : reader.ReadBool();
                // Switch frames and shown key frames imply error resilience; because of the
                // short-circuit, the bit is read only when neither holds.
                header.ErrorResilientMode = header.Type == FrameType.Switch
                    || (header.Type == FrameType.Key && header.ShowFrame)
                    || reader.ReadBool();
            }

            // The check comes only after the type is read; switch and inter frames get through the
            // steps above and are rejected here.
            if (!header.FrameIsIntra)
            {
                throw new Av1FormatException(
                    "Inter frames need reference frames, which a still image has none of.");
            }

            header.DisableCdfUpdate = reader.ReadBool();
            // A sequence value of 2 means that each frame signals the choice; any other value sets
            // it for the whole sequence.
            header.AllowScreenContentTools = sequence.ForceScreenContentTools == 2
                ? reader.ReadBool()
                : sequence.ForceScreenContentTools != 0;
            if (header.AllowScreenContentTools && sequence.ForceIntegerMv == 2)
            {
                // The per-frame force_integer_mv bit exists only when screen content tools are on
                // and the sequence defers the choice; it is read only to stay aligned.
                reader.ReadLiteral(1);
            }

            if (sequence.FrameIdNumbersPresent)
            {
                // The frame id is read as one literal of the combined length and not kept.
                reader.ReadLiteral(sequence.AdditionalFrameIdLength + sequence.DeltaFrameIdLength);
            }

            // Switch frames imply a size override; reduced still headers carry no such bit, so the
            // frame then takes the sequence's maximum size.
            bool frameSizeOverride = header.Type == FrameType.Switch
                || (!sequence.ReducedStillPictureHeader && reader.ReadBool());
            reader.ReadLiteral(sequence.OrderHintBits); // frame_offset

            // An intra frame never loads state from a reference, so no primary reference frame is
            // read.
            header.PrimaryRefFrame = PrimaryRefNone;

            // The removal-time loop runs only when the sequence has decoder model info and the
            // frame sets its presence bit.
            if (sequence.DecoderModelInfoPresent && reader.ReadBool()) // buffer_removal_time_present
            {
                for (int op = 0; op < sequence.OperatingPointsCount; op++)
                {
                    if (!sequence.DecoderModelPresentForOp[op]) continue;
                    int idc = sequence.OperatingPointIdc[op];
                    // An operating point with idc 0 applies to all layers. Otherwise it only
                    // carries a removal time when its mask holds this frame's temporal layer (low
                    // 8 bits) and spatial layer (bits 8 to 11); only base-layer frames, layer 0 of
                    // each, are parsed. Skipping it keeps the reader in step with the bits
                    // actually written.
                    bool spatialOk = idc == 0 || ((idc & 1) != 0 && ((idc >> 8) & 1) != 0);
                    // Operating points that fail the layer test carry no removal time bits, so
                    // nothing is read for them.
                    if (!spatialOk) continue;
                    reader.ReadLiteral(sequence.BufferRemovalTimeLength);
                }
            }

            // A shown key frame refreshes all eight slots without signalling; any other intra
            // frame reads its own 8-bit mask.
            header.RefreshFrameFlags = (header.Type == FrameType.Switch
                                        || (header.Type == FrameType.Key && header.ShowFrame))
                ? allFrames
                : (int)reader.ReadLiteral(NumRefFrames);

            // Reference order hints follow only when some slot is kept, the frame is error
            // resilient and order hints are on; all eight are read and dropped.
            if (header.RefreshFrameFlags != allFrames
                && header.ErrorResilientMode
                && sequence.EnableOrderHint)
            {
                for (int i = 0; i < NumRefFrames; i++)
                {
                    reader.ReadLiteral(sequence.OrderHintBits); // ref_order_hint
                }
            }

            // Frame size must come before tile info, which derives superblock counts from MiCols
            // and MiRows.
            ReadFrameSize(reader, header, frameSizeOverride);
            ReadRenderSize(reader, header);
            // Intra block copy can be signalled only when superres leaves the coded width equal to
            // the upscaled width.
            if (header.AllowScreenContentTools && header.UpscaledWidth == header.FrameWidth)
            {
                header.AllowIntrabc = reader.ReadBool();
            }

            // The bit is implied for reduced still headers and for frames that already disable CDF
            // updates; the short-circuit then reads nothing.
            header.DisableFrameEndUpdateCdf =
                sequence.ReducedStillPictureHeader || header.DisableCdfUpdate || reader.ReadBool();

            header.Tiles = ReadTileInfo(reader, header);
            ReadQuantizationParams(reader, header);
            ReadSegmentationParams(reader, header);
            ReadDeltaQParams(reader, header);
            ReadDeltaLfParams(reader, header);
            // Needs the quantizer and segmentation data read just above, and must run before the
            // loop filter, CDEF and restoration readers, which test the lossless flags it sets.
            ComputeLossless(header);

            ReadLoopFilterParams(reader, header);
            ReadCdefParams(reader, header);
            ReadLoopRestorationParams(reader, header);
            // Coded lossless frames use 4x4 transforms only and carry no bit; otherwise one bit
            // picks Select (1) or Largest (0).
            header.TxMode = header.CodedLossless ? TxMode.Only4x4
                : reader.ReadBool() ? TxMode.Select : TxMode.Largest;

            header.ReferenceSelect = false; // only inter frames signal it
            header.SkipModePresent = false;
            header.ReducedTxSet = reader.ReadBool();

            ReadFilmGrainParams(reader, header);
            header.HeaderEndBitPosition = reader.BitPosition;
            return header;
        }

        /// <summary>
        /// Sets coded, upscaled and MI sizes. For example, a sequence maximum of 1920x1080 with
        /// superres code 3 gives SuperresDenom 12, FrameWidth (1920*8 + 6) / 12 = 1280, MiCols 2 *
        /// ((1280 + 7) &gt;&gt; 3) = 320 and MiRows 2 * ((1080 + 7) &gt;&gt; 3) = 270.
        /// </summary>
        private static void ReadFrameSize(Av1BitReader reader, FrameHeader header, bool sizeOverride)
        {
            SequenceHeader sequence = header.Sequence;

            if (sizeOverride)
            {
                // Sizes are coded minus one, so an all-zero field means a width or height of 1.
                header.FrameWidth = (int)reader.ReadLiteral(sequence.FrameWidthBits) + 1;
                header.FrameHeight = (int)reader.ReadLiteral(sequence.FrameHeightBits) + 1;
            }
            else
            {
                header.FrameWidth = sequence.MaxFrameWidth;
                header.FrameHeight = sequence.MaxFrameHeight;
            }

            header.UseSuperres = sequence.EnableSuperres && reader.ReadBool();
            // A signalled denominator lies in 9 to 16; without superres it is 8, which makes the
            // scaling below give back the same width.
            header.SuperresDenom = header.UseSuperres ? (int)reader.ReadLiteral(3) + 9 : 8;

            header.UpscaledWidth = header.FrameWidth;
            // UpscaledWidth keeps the signalled width, and FrameWidth becomes the coded width,
            // rounded to nearest: width * 8 / denom.
            header.FrameWidth = (header.UpscaledWidth * 8 + header.SuperresDenom / 2) / header.SuperresDenom;

            // Each dimension is rounded up to a multiple of 8 pixels, then counted in 4x4 units,
            // so MiCols and MiRows are always even.
            header.MiCols = 2 * ((header.FrameWidth + 7) >> 3);
            header.MiRows = 2 * ((header.FrameHeight + 7) >> 3);
        }

        private static void ReadRenderSize(Av1BitReader reader, FrameHeader header)
        {
            if (reader.ReadBool()) // render_and_frame_size_different
            {
                // Render sizes are 16-bit fields coded minus one, giving 1 to 65536.
                header.RenderWidth = (int)reader.ReadLiteral(16) + 1;
                header.RenderHeight = (int)reader.ReadLiteral(16) + 1;
            }
            else
            {
                // Without an explicit render size, the upscaled width and the frame height are
                // used.
                header.RenderWidth = header.UpscaledWidth;
                header.RenderHeight = header.FrameHeight;
            }
        }

        /// <summary>
        /// Returns the smallest k for which blockSize &lt;&lt; k reaches target, or 0 when
        /// blockSize already covers it; TileLog2(1, 5) is 3, because 1 &lt;&lt; 3 = 8 is the first
        /// value of at least 5.
        /// </summary>
        private static int TileLog2(int blockSize, int target)
        {
            int k = 0;
            while ((blockSize << k) < target)
            {
                k++;
            }
            return k;
        }

        /// <summary>
        /// Builds tile column and row starts in MI units. Example with 64x64 superblocks at
        /// 1920x1080: MiCols 480 and MiRows 270 give sbCols 30 and sbRows 17. The minimum column
        /// log2 and minLog2Tiles are then 0, and the maximum column and row log2 are both 5.
        /// </summary>
        private static TileInfo ReadTileInfo(Av1BitReader reader, FrameHeader header)
        {
            SequenceHeader sequence = header.Sequence;
            TileInfo tiles = new TileInfo();

            // A superblock spans 16 MI units (64 pixels) or 32 MI units (128 pixels); sbSize is
            // its log2 size in pixels, 6 or 7.
            int sbShift = sequence.Use128x128Superblock ? 5 : 4;
            int sbSize = sbShift + 2;
            int sbCols = (header.MiCols + (1 << sbShift) - 1) >> sbShift;
            int sbRows = (header.MiRows + (1 << sbShift) - 1) >> sbShift;

            const int maxTileWidth = 4096;
            // The tile limits in pixels are a width of 4096 and an area of 4096 * 2304; the shift
            // turns the area into superblocks, giving 2304 for 64x64 superblocks.
            const int maxTileArea = 4096 * 2304;

            int maxTileAreaSb = maxTileArea >> (2 * sbSize);
            int minLog2TileCols = TileLog2(maxTileWidth >> sbSize, sbCols);
            int maxLog2TileCols = TileLog2(1, Math.Min(sbCols, 64));
            int maxLog2TileRows = TileLog2(1, Math.Min(sbRows, 64));
            int minLog2Tiles = Math.Max(minLog2TileCols, TileLog2(maxTileAreaSb, sbRows * sbCols));
            // Room for at most 64 starts plus the closing MiCols or MiRows entry.
            var colStarts = new int[64 + 1];
            var rowStarts = new int[64 + 1];

            if (reader.ReadBool()) // uniform_tile_spacing_flag
            {
                tiles.TileColsLog2 = minLog2TileCols;
                // Each 1 bit raises the column log2 by one, until a 0 bit or the maximum; at the
                // maximum no further bit is read.
                while (tiles.TileColsLog2 < maxLog2TileCols && reader.ReadBool())
                {
                    tiles.TileColsLog2++;
                }

                // Tile width in superblocks is sbCols / 2^log2 rounded up, so fewer tiles than
                // 2^log2 can result: sbCols 5 with log2 2 gives width 2 and starts 0, 2 and 4, so
                // three columns.
                int tileWidthSb = (sbCols + (1 << tiles.TileColsLog2) - 1) >> tiles.TileColsLog2;
                int i = 0;
                for (int start = 0; start < sbCols; start += tileWidthSb)
                {
                    colStarts[i++] = start << sbShift;
                }

                colStarts[i] = header.MiCols;
                tiles.TileCols = i;

                // Rows must supply whatever part of the minimum total tile count the columns did
                // not.
                int minLog2TileRows = Math.Max(minLog2Tiles - tiles.TileColsLog2, 0);
                tiles.TileRowsLog2 = minLog2TileRows;
                while (tiles.TileRowsLog2 < maxLog2TileRows && reader.ReadBool())
                {
                    tiles.TileRowsLog2++;
                }

                int tileHeightSb = (sbRows + (1 << tiles.TileRowsLog2) - 1) >> tiles.TileRowsLog2;
                i = 0;
                for (int start = 0; start < sbRows; start += tileHeightSb)
                {
                    rowStarts[i++] = start << sbShift;
                }

                rowStarts[i] = header.MiRows;
                tiles.TileRows = i;
            }
            else
            {
                int maxTileWidthSb = 0;
                int start = 0;
                int i = 0;
                while (start < sbCols)
                {
                    // Caps the count at 64 so that colStarts, with its closing entry, stays within
                    // its 65 slots.
                    if (i >= 64)
                    {
                        throw new Av1FormatException("The frame signals more than 64 tile columns.");
                    }

                    colStarts[i] = start << sbShift;
                    // Each width is coded non-symmetrically in 1 to maxWidth, limited by the
                    // superblocks left and by 4096 pixels of width.
                    int maxWidth = Math.Min(sbCols - start, maxTileWidth >> sbSize);
                    int width = (int)reader.ReadNonSymmetric((uint)maxWidth) + 1;
                    maxTileWidthSb = Math.Max(width, maxTileWidthSb);
                    start += width;
                    i++;
                }

                colStarts[i] = header.MiCols;
                tiles.TileCols = i;
                // The log2 is derived from the actual count, rounded up, and sets the bit width of
                // context_update_tile_id below.
                tiles.TileColsLog2 = TileLog2(1, tiles.TileCols);

                // Row heights are bounded so that tile area stays within the budget; C# multiplies
                // before shifting, so this is (sbRows * sbCols) >> (minLog2Tiles + 1).
                int maxTileHeightSb = minLog2Tiles > 0
                    ? sbRows * sbCols >> (minLog2Tiles + 1)
                    : sbRows * sbCols;

                start = 0;
                i = 0;
                while (start < sbRows)
                {
                    if (i >= 64)
                    {
                        throw new Av1FormatException("The frame signals more than 64 tile rows.");
                    }

                    rowStarts[i] = start << sbShift;
                    // The area budget divided by the widest column gives the tallest allowed row,
                    // never less than one superblock.
                    int maxHeight = Math.Min(sbRows - start, Math.Max(maxTileHeightSb / maxTileWidthSb, 1));
                    int height = (int)reader.ReadNonSymmetric((uint)maxHeight) + 1;
                    start += height;
                    i++;
                }

                rowStarts[i] = header.MiRows;
                tiles.TileRows = i;
                tiles.TileRowsLog2 = TileLog2(1, tiles.TileRows);
            }

            // The stored arrays keep the start of each tile plus one closing entry equal to the
            // frame's MI size.
            tiles.MiColStarts = Trim(colStarts, tiles.TileCols + 1);
            tiles.MiRowStarts = Trim(rowStarts, tiles.TileRows + 1);

            // With a single tile, neither the context tile id nor the tile size width is
            // signalled, and both fields keep their initial values.
            if (tiles.TileColsLog2 > 0 || tiles.TileRowsLog2 > 0)
            {
                tiles.ContextUpdateTileId = (int)reader.ReadLiteral(tiles.TileRowsLog2 + tiles.TileColsLog2);
                // Tile sizes are stored in 1 to 4 bytes, coded minus one.
                tiles.TileSizeBytes = (int)reader.ReadLiteral(2) + 1;
            }

            return tiles;
        }

        /// <summary>
        /// Copies the first count entries into a new array of exactly that length.
        /// </summary>
        private static int[] Trim(int[] values, int count)
        {
            var result = new int[count];
            Array.Copy(values, result, count);
            return result;
        }

        private static void ReadQuantizationParams(Av1BitReader reader, FrameHeader header)
        {
            SequenceHeader sequence = header.Sequence;
            QuantizationParams quantization = header.Quantization;

            // base_q_idx is a plain 8-bit value, 0 to 255.
            quantization.BaseQIdx = (int)reader.ReadLiteral(8);
            quantization.DeltaQYDc = reader.ReadDeltaQ();

            // Monochrome streams carry no chroma deltas, so the U and V fields are not touched.
            if (sequence.NumPlanes > 1)
            {
                // Separate V deltas can be signalled only when the sequence allows it; otherwise V
                // copies U.
                bool diffUvDelta = sequence.SeparateUvDeltaQ && reader.ReadBool();
                quantization.DeltaQUDc = reader.ReadDeltaQ();
                quantization.DeltaQUAc = reader.ReadDeltaQ();
                if (diffUvDelta)
                {
                    quantization.DeltaQVDc = reader.ReadDeltaQ();
                    quantization.DeltaQVAc = reader.ReadDeltaQ();
                }
                else
                {
                    quantization.DeltaQVDc = quantization.DeltaQUDc;
                    quantization.DeltaQVAc = quantization.DeltaQUAc;
                }
            }

            quantization.UsingQMatrix = reader.ReadBool();
            if (quantization.UsingQMatrix)
            {
                quantization.QmY = (int)reader.ReadLiteral(4);
                quantization.QmU = (int)reader.ReadLiteral(4);
                // V gets its own quantizer matrix level only with separate UV deltas; otherwise it
                // reuses U's.
                quantization.QmV = sequence.SeparateUvDeltaQ
                    ? (int)reader.ReadLiteral(4)
                    : quantization.QmU;
            }
        }

        /// <summary>
        /// Reads the per-segment feature table, then derives the highest active segment and the
        /// pre-skip flag from it.
        /// </summary>
        private static void ReadSegmentationParams(Av1BitReader reader, FrameHeader header)
        {
            SegmentationParams segmentation = header.Segmentation;

            segmentation.Enabled = reader.ReadBool();
            if (segmentation.Enabled)
            {
                // An intra frame has no previous map to update from, so a fresh map and fresh data
                // are implied rather than read.
                segmentation.UpdateMap = true;
                segmentation.TemporalUpdate = false;
                segmentation.UpdateData = true;

                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        int value = 0;
                        bool enabled = reader.ReadBool();
                        segmentation.FeatureEnabled[i, j] = enabled;
                        if (enabled)
                        {
                            int bits = SegmentationParams.FeatureBits[j];
                            int max = SegmentationParams.FeatureMax[j];
                            // Signed features are read with one extra sign bit and clamped to plus
                            // or minus their maximum, unsigned ones to 0 through their maximum; a
                            // disabled feature stores 0.
                            if (SegmentationParams.FeatureSigned[j])
                            {
                                value = Clip(reader.ReadSigned(1 + bits), -max, max);
                            }
                            else
                            {
                                value = Clip((int)reader.ReadLiteral(bits), 0, max);
                            }
                        }
                        segmentation.FeatureData[i, j] = value;
                    }
                }
            }

            // Computed whether or not segmentation is enabled.
            segmentation.LastActiveSegId = 0;
            segmentation.SegIdPreSkip = false;
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (segmentation.FeatureEnabled[i, j])
                    {
                        segmentation.LastActiveSegId = i;
                        // An enabled feature with index 5 or above sets SegIdPreSkip, which in AV1
                        // puts the segment id before the skip flag in each block.
                        if (j >= 5)
                        {
                            segmentation.SegIdPreSkip = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// delta_q_present is signalled only when base_q_idx is above 0; with 0 the field keeps its
        /// prior value, and delta_q_res then stays unread too.
        /// </summary>
        private static void ReadDeltaQParams(Av1BitReader reader, FrameHeader header)
        {
            if (header.Quantization.BaseQIdx > 0)
            {
                header.DeltaQPresent = reader.ReadBool();
            }

            if (header.DeltaQPresent)
            {
                // The resolution is kept as the raw 2-bit code, 0 to 3.
                header.DeltaQRes = (int)reader.ReadLiteral(2);
            }
        }

        /// <summary>
        /// Loop filter deltas depend on delta Q being present, and they are not signalled at all
        /// when intra block copy is allowed.
        /// </summary>
        private static void ReadDeltaLfParams(Av1BitReader reader, FrameHeader header)
        {
            if (!header.DeltaQPresent)
            {
                return;
            }

            if (!header.AllowIntrabc)
            {
                header.DeltaLfPresent = reader.ReadBool();
            }

            if (header.DeltaLfPresent)
            {
                header.DeltaLfRes = (int)reader.ReadLiteral(2);
                header.DeltaLfMulti = reader.ReadBool();
            }
        }

        /// <summary>
        /// A segment is lossless only when its quantizer index is 0 and all five DC/AC deltas are
        /// 0. If segments 0 to 6 give index 0 but segment 7 gives 5, LosslessArray[7] is false, and
        /// so is CodedLossless.
        /// </summary>
        private static void ComputeLossless(FrameHeader header)
        {
            QuantizationParams quantization = header.Quantization;
            bool noDelta = quantization.DeltaQYDc == 0
                && quantization.DeltaQUAc == 0
                && quantization.DeltaQUDc == 0
                && quantization.DeltaQVAc == 0
                && quantization.DeltaQVDc == 0;

            header.CodedLossless = true;
            for (int i = 0; i < 8; i++)
            {
                int qIdx = Quantizer.GetQIndex(header, i, quantization.BaseQIdx);
                header.LosslessArray[i] = qIdx == 0 && noDelta;
                if (!header.LosslessArray[i])
                {
                    header.CodedLossless = false;
                }
            }

            // AllLossless also requires no superres, since an upscaled frame is not a lossless
            // copy.
            header.AllLossless = header.CodedLossless && header.FrameWidth == header.UpscaledWidth;
        }

        private static void ReadLoopFilterParams(Av1BitReader reader, FrameHeader header)
        {
            LoopFilterParams filter = header.LoopFilter;

            // Lossless and intra block copy frames switch the loop filter off without reading
            // anything; Sharpness, chroma levels and deltas keep their earlier values.
            if (header.CodedLossless || header.AllowIntrabc)
            {
                filter.Level[0] = 0;
                filter.Level[1] = 0;
                return;
            }

            filter.Level[0] = (int)reader.ReadLiteral(6);
            filter.Level[1] = (int)reader.ReadLiteral(6);
            // Chroma levels follow only for colour streams where at least one luma level is
            // nonzero.
            if (header.Sequence.NumPlanes > 1 && (filter.Level[0] != 0 || filter.Level[1] != 0))
            {
                filter.Level[2] = (int)reader.ReadLiteral(6);
                filter.Level[3] = (int)reader.ReadLiteral(6);
            }

            filter.Sharpness = (int)reader.ReadLiteral(3);
            filter.DeltaEnabled = reader.ReadBool();
            // The update bit exists only when deltas are enabled; then each of the 8 reference and
            // 2 mode deltas has its own update bit, and a signed 7-bit value follows only when
            // that bit is set.
            if (filter.DeltaEnabled && reader.ReadBool()) // delta_update
            {
                for (int i = 0; i < 8; i++)
                {
                    if (reader.ReadBool()) // update_ref_delta
                    {
                        filter.RefDeltas[i] = reader.ReadSigned(7);
                    }
                }

                for (int i = 0; i < 2; i++)
                {
                    if (reader.ReadBool()) // update_mode_delta
                    {
                        filter.ModeDeltas[i] = reader.ReadSigned(7);
                    }
                }
            }
        }

        private static void ReadCdefParams(Av1BitReader reader, FrameHeader header)
        {
            CdefParams cdef = header.Cdef;

            // With CDEF off, a single all-zero strength entry and damping 3 are set, so later
            // filtering can index entry 0 without a special case.
            if (header.CodedLossless || header.AllowIntrabc || !header.Sequence.EnableCdef)
            {
                cdef.Bits = 0;
                cdef.YPriStrength[0] = 0;
                cdef.YSecStrength[0] = 0;
                cdef.UvPriStrength[0] = 0;
                cdef.UvSecStrength[0] = 0;
                cdef.Damping = 3;
                return;
            }

            // Damping is coded minus 3, giving 3 to 6; Bits selects 1 << Bits strength sets, from
            // 1 to 8.
            cdef.Damping = (int)reader.ReadLiteral(2) + 3;
            cdef.Bits = (int)reader.ReadLiteral(2);
            for (int i = 0; i < (1 << cdef.Bits); i++)
            {
                cdef.YPriStrength[i] = (int)reader.ReadLiteral(4);
                cdef.YSecStrength[i] = (int)reader.ReadLiteral(2);
                // The 2-bit secondary strength code 3 stands for 4, so the possible values are 0,
                // 1, 2 and 4.
                if (cdef.YSecStrength[i] == 3)
                {
                    cdef.YSecStrength[i]++;
                }

                if (header.Sequence.NumPlanes > 1)
                {
                    cdef.UvPriStrength[i] = (int)reader.ReadLiteral(4);
                    cdef.UvSecStrength[i] = (int)reader.ReadLiteral(2);
                    if (cdef.UvSecStrength[i] == 3)
                    {
                        cdef.UvSecStrength[i]++;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the 2-bit lr_type code to a restoration type: 0 None, 1 Switchable, 2 Wiener, 3
        /// SgrProj; a 2-bit read cannot index past it.
        /// </summary>
        private static readonly RestorationType[] RemapLrType =
        {
            RestorationType.None,
            RestorationType.Switchable,
            RestorationType.Wiener,
            RestorationType.SgrProj,
        };

        private static void ReadLoopRestorationParams(Av1BitReader reader, FrameHeader header)
        {
            LoopRestorationParams restoration = header.LoopRestoration;
            SequenceHeader sequence = header.Sequence;

            // Gated on AllLossless rather than CodedLossless, so a lossless frame with superres
            // can still signal restoration.
            if (header.AllLossless || header.AllowIntrabc || !sequence.EnableRestoration)
            {
                for (int i = 0; i < 3; i++)
                {
                    restoration.FrameRestorationType[i] = RestorationType.None;
                }

                restoration.UsesLr = false;
                return;
            }

            bool usesChromaLr = false;
            // Only existing planes are read; for a monochrome stream the chroma entries keep their
            // earlier values.
            for (int i = 0; i < sequence.NumPlanes; i++)
            {
                RestorationType type = RemapLrType[(int)reader.ReadLiteral(2)];
                restoration.FrameRestorationType[i] = type;
                if (type != RestorationType.None)
                {
                    restoration.UsesLr = true;
                    if (i > 0)
                    {
                        usesChromaLr = true;
                    }
                }
            }

            // When no plane uses restoration, no unit size bits follow and LoopRestorationSize is
            // left untouched.
            if (!restoration.UsesLr)
            {
                return;
            }

            int lrUnitShift;
            // With 128x128 superblocks the shift is 1 or 2; otherwise a second bit follows only
            // after a 1, giving 0, 1 or 2.
            if (sequence.Use128x128Superblock)
            {
                lrUnitShift = (int)reader.ReadLiteral(1) + 1;
            }
            else
            {
                lrUnitShift = (int)reader.ReadLiteral(1);
                if (lrUnitShift != 0)
                {
                    lrUnitShift += (int)reader.ReadLiteral(1);
                }
            }

            // The luma unit size is 64, 128 or 256 samples for shifts 0, 1 and 2.
            restoration.LoopRestorationSize[0] = 256 >> (2 - lrUnitShift);
            // Only 4:2:0 streams whose chroma uses restoration read a bit to halve the chroma
            // unit; shift 2 with this bit set gives 256 luma and 128 chroma.
            int lrUvShift = sequence.SubsamplingX != 0 && sequence.SubsamplingY != 0 && usesChromaLr
                ? (int)reader.ReadLiteral(1)
                : 0;
            restoration.LoopRestorationSize[1] = restoration.LoopRestorationSize[0] >> lrUvShift;
            restoration.LoopRestorationSize[2] = restoration.LoopRestorationSize[0] >> lrUvShift;
        }

        private static void ReadFilmGrainParams(Av1BitReader reader, FrameHeader header)
        {
            FilmGrainParams grain = header.FilmGrain;
            SequenceHeader sequence = header.Sequence;

            // Grain parameters exist only when the sequence enables them and the frame is shown or
            // showable; otherwise every grain field keeps its value.
            if (!sequence.FilmGrainParamsPresent || (!header.ShowFrame && !header.ShowableFrame))
            {
                return;
            }

            grain.ApplyGrain = reader.ReadBool();
            if (!grain.ApplyGrain)
            {
                return;
            }

            grain.GrainSeed = (int)reader.ReadLiteral(16);

            // This is a still: no earlier frame exists for them to update, and there are no inter frames for it
            // to be referred to, so update_grain is forced and the reference index is never signalled.
            grain.UpdateGrain = true;

            grain.NumYPoints = (int)reader.ReadLiteral(4);
            // The bounds checks keep the point loops inside the limits AV1 sets: 14 luma points
            // and 10 points per chroma plane.
            if (grain.NumYPoints > 14)
            {
                throw new Av1FormatException("Film grain signals more than 14 luma scaling points.");
            }

            for (int i = 0; i < grain.NumYPoints; i++)
            {
                grain.PointYValue[i] = (int)reader.ReadLiteral(8);
                grain.PointYScaling[i] = (int)reader.ReadLiteral(8);
            }

            // Monochrome streams never read chroma_scaling_from_luma.
            grain.ChromaScalingFromLuma = !sequence.Monochrome && reader.ReadBool();
            // Chroma point counts are not signalled for monochrome, for chroma-from-luma scaling,
            // or for 4:2:0 with no luma points; the counts then keep their current values.
            bool numPtsIsZero =
                sequence.Monochrome
                || grain.ChromaScalingFromLuma
                || (sequence.SubsamplingX == 1 && sequence.SubsamplingY == 1 && grain.NumYPoints == 0);
            if (!numPtsIsZero)
            {
                grain.NumCbPoints = (int)reader.ReadLiteral(4);
                if (grain.NumCbPoints > 10)
                {
                    throw new Av1FormatException("Film grain signals more than 10 Cb scaling points.");
                }

                for (int i = 0; i < grain.NumCbPoints; i++)
                {
                    grain.PointCbValue[i] = (int)reader.ReadLiteral(8);
                    grain.PointCbScaling[i] = (int)reader.ReadLiteral(8);
                }

                grain.NumCrPoints = (int)reader.ReadLiteral(4);
                if (grain.NumCrPoints > 10)
                {
                    throw new Av1FormatException("Film grain signals more than 10 Cr scaling points.");
                }

                for (int i = 0; i < grain.NumCrPoints; i++)
                {
                    grain.PointCrValue[i] = (int)reader.ReadLiteral(8);
                    grain.PointCrScaling[i] = (int)reader.ReadLiteral(8);
                }
            }

            grain.GrainScalingMinus8 = (int)reader.ReadLiteral(2);
            grain.ArCoeffLag = (int)reader.ReadLiteral(2);
            // Lag 0 to 3 gives 0, 4, 12 or 24 luma coefficients; chroma gets one more, for the
            // luma term, only when luma points exist.
            int numPosLuma = 2 * grain.ArCoeffLag * (grain.ArCoeffLag + 1);
            int numPosChroma = numPosLuma;
            if (grain.NumYPoints > 0)
            {
                numPosChroma = numPosLuma + 1;
                for (int i = 0; i < numPosLuma; i++)
                {
                    // Coefficients are stored offset by 128, so each becomes -128 to 127.
                    grain.ArCoeffsY[i] = (int)reader.ReadLiteral(8) - 128;
                }
            }

            // A chroma plane reads coefficients when it scales from luma or has its own points.
            if (grain.ChromaScalingFromLuma || grain.NumCbPoints > 0)
            {
                for (int i = 0; i < numPosChroma; i++)
                {
                    grain.ArCoeffsCb[i] = (int)reader.ReadLiteral(8) - 128;
                }
            }

            if (grain.ChromaScalingFromLuma || grain.NumCrPoints > 0)
            {
                for (int i = 0; i < numPosChroma; i++)
                {
                    grain.ArCoeffsCr[i] = (int)reader.ReadLiteral(8) - 128;
                }
            }

            grain.ArCoeffShiftMinus6 = (int)reader.ReadLiteral(2);
            grain.GrainScaleShift = (int)reader.ReadLiteral(2);
            // Each chroma plane with points reads an 8-bit multiplier, an 8-bit luma multiplier
            // and a 9-bit offset.
            if (grain.NumCbPoints > 0)
            {
                grain.CbMult = (int)reader.ReadLiteral(8);
                grain.CbLumaMult = (int)reader.ReadLiteral(8);
                grain.CbOffset = (int)reader.ReadLiteral(9);
            }

            if (grain.NumCrPoints > 0)
            {
                grain.CrMult = (int)reader.ReadLiteral(8);
                grain.CrLumaMult = (int)reader.ReadLiteral(8);
                grain.CrOffset = (int)reader.ReadLiteral(9);
            }

            grain.OverlapFlag = reader.ReadBool();
            grain.ClipToRestrictedRange = reader.ReadBool();
        }

        /// <summary>
        /// Clamps to the inclusive range low to high; low is tested first, so if low exceeds high
        /// the result is low.
        /// </summary>
        private static int Clip(int value, int low, int high)
        {
            if (value < low)
            {
                return low;
            }

            return value > high ? high : value;
        }
    }
}
