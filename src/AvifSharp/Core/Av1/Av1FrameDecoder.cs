using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AvifSharp.Core.Av1 {
    /// <summary>
    /// Rebuilds one AV1 frame from the OBUs of an intra-only frame.
    /// </summary>
    internal static class Av1FrameDecoder {
        /// <summary>
        /// Receives the filtered frame before it is cropped to the frame size. Used, like
        /// <see cref="Av1ImageDecoder.FrameProbe"/>, only for diagnostics.
        /// </summary>
        internal static Action<YuvFrame> CodedFrameProbe;

        /// <summary>
        /// Timings of the last Decode, in Stopwatch ticks; they are static, so concurrent decodes
        /// overwrite each other.
        /// </summary>
        internal static long TilesTicks;
        internal static long DeblockTicks;
        internal static long CdefTicks;
        internal static long RestorationTicks;

        /// <summary>Decodes the coded frame carried by <paramref name="data"/>.</summary>
        public static YuvFrame Decode(byte[] data, SequenceHeader sequence) {
            FrameHeader header = null;
            List<TileData> tiles = new List<TileData>();

            foreach (Obu obu in ObuReader.Split(data)) {
                // Only OBUs that apply to the base layer are used; all other OBU types are ignored.
                if (!ObuReader.AppliesToBaseLayer(obu)) {
                    continue;
                }

                switch (obu.Type) {
                    case ObuType.SequenceHeader:
                        // A sequence header inside the item replaces the one passed in for all
                        // later headers.
                        sequence = SequenceHeader.Parse(new Av1BitReader(data, obu.PayloadOffset, obu.PayloadLength));
                        break;
                    case ObuType.FrameHeader:
                        header = FrameHeader.Parse(new Av1BitReader(data, obu.PayloadOffset, obu.PayloadLength), sequence);
                        break;
                    case ObuType.Frame: {
                        Av1BitReader reader = new Av1BitReader(data, obu.PayloadOffset, obu.PayloadLength);
                        header = FrameHeader.Parse(reader, sequence);
                        // Tile group data begins on a byte boundary after the frame header.
                        reader.ByteAlign();
                        // Offset of the tile group relative to the payload, so the group extent is
                        // what remains of the OBU.
                        int tileGroupOffset = reader.BytePosition - obu.PayloadOffset;
                        ReadTileGroup(data, reader, header, obu.PayloadOffset + tileGroupOffset, obu.PayloadLength - tileGroupOffset, tiles);
                        break;
                    }
                    case ObuType.TileGroup: {
                        if (header == null) {
                            throw new Av1FormatException("A tile group arrived before any frame header.");
                        }
                        // The parse starts at the payload and runs to its end.
                        Av1BitReader reader = new Av1BitReader(data, obu.PayloadOffset, obu.PayloadLength);
                        ReadTileGroup(data, reader, header, obu.PayloadOffset, obu.PayloadLength, tiles);
                        break;
                    }
                }
            }

            if (header == null) {
                throw new Av1FormatException("The stream carries no frame header.");
            }
            if (tiles.Count == 0) {
                throw new Av1FormatException("The stream carries no tile data.");
            }

            return Reconstruct(data, header, tiles);
        }

        /// <summary>Reads the tile group header and records where each tile's data lies.</summary>
        /// <remarks>
        /// <paramref name="groupLength"/> is the extent of this tile group's tiles only. The last tile
        /// of the group has no size field and runs to the end of that extent.
        /// </remarks>
        private static void ReadTileGroup(byte[] data, Av1BitReader reader, FrameHeader header, int groupOffset, int groupLength, List<TileData> tiles) {
            TileInfo info = header.Tiles;
            int tileCount = info.TileCount;

            int startTile = 0;
            int endTile = tileCount - 1;
            // With a single tile there is no start/end field, and a zero flag means the group
            // holds every tile.
            if (tileCount > 1 && reader.ReadBool()) {
                int bits = info.TileColsLog2 + info.TileRowsLog2;
                startTile = (int)reader.ReadLiteral(bits);
                endTile = (int)reader.ReadLiteral(bits);
            }
            // Guards the loop below against reading tile positions outside MiRowStarts and
            // MiColStarts.
            if (startTile < 0 || endTile >= tileCount || startTile > endTile) {
                throw new Av1FormatException("A tile group names tiles outside the frame's tile grid.");
            }
            reader.ByteAlign();

            // BytePosition is absolute in data, matching groupOffset, so offset and end share one
            // origin.
            int offset = reader.BytePosition;
            int end = groupOffset + groupLength;

            for (int tile = startTile; tile <= endTile; tile++) {
                int length;
                if (tile == endTile) {
                    length = end - offset;
                }
                else {
                    // A negative offset or too few bytes for the size field would read outside the
                    // group.
                    if (offset < 0 || info.TileSizeBytes > end - offset) {
                        throw new Av1FormatException("A tile size field runs past the end of the group.");
                    }
                    int size = 0;
                    for (int i = 0; i < info.TileSizeBytes; i++) {
                        // Tile sizes are little-endian, TileSizeBytes bytes long.
                        size |= data[offset + i] << (i * 8);
                    }
                    offset += info.TileSizeBytes;
                    // The coded value is one less than the size, so a stored 0 means one byte.
                    length = size + 1;
                }

                // Rejects a negative length, which the last tile gets if earlier sizes overran the
                // group.
                if (length < 0 || length > end - offset) {
                    throw new Av1FormatException("A tile declares more data than the group holds.");
                }

                tiles.Add(new TileData {
                    TileRow = tile / info.TileCols,
                    TileCol = tile % info.TileCols,
                    Offset = offset,
                    Length = length,
                });
                offset += length;
            }
        }

        /// <summary>Reconstructs every tile into a frame already laid out on the superblock grid.</summary>
        private static YuvFrame Reconstruct(byte[] data, FrameHeader header, IList<TileData> tiles) {
            SequenceHeader sequence = header.Sequence;
            // The coded frame covers whole 4x4 mode-info units, so it may be larger than
            // FrameWidth by FrameHeight until cropped. It is rounded up to whole 64-sample units
            // because transform blocks run past the mode-info grid and chroma from luma reads the
            // luma they reconstruct there.
            int codedWidth = (header.MiCols * 4 + 63) & ~63;
            int codedHeight = (header.MiRows * 4 + 63) & ~63;

            YuvFrame frame = YuvFrame.Create(codedWidth, codedHeight, sequence.BitDepth, sequence.Monochrome, sequence.SubsamplingX, sequence.SubsamplingY);
            Av1FrameState state = new Av1FrameState(header);
            TileInfo info = header.Tiles;

            // Tiles are independent of one another. With a decode trace requested the order is kept,
            // since the trace is a single serial record.
            bool serial = BlockDecoder.Trace != null || tiles.Count < 2 || Environment.ProcessorCount < 2;
            long mark = Stopwatch.GetTimestamp();
            if (serial) {
                foreach (TileData tile in tiles) {
                    DecodeOneTile(data, header, info, frame, state, tile);
                }
            }
            else {
                // Tiles share frame and state, so each tile must write only inside its own
                // mode-info range.
                Evvevia.Parallel.For(0, tiles.Count, i => DecodeOneTile(data, header, info, frame, state, tiles[i]));
            }
            // Each Elapsed call measures from the previous mark and moves it, so each stage is
            // timed on its own.
            TilesTicks = Elapsed(ref mark);

            // The output filters run in order, each one seeing the result of the one before it.
            if (!SkipFilter("AVIF_NO_DEBLOCK")) {
                LoopFilter.Apply(frame, header, state);
            }
            DeblockTicks = Elapsed(ref mark);

            // Loop restoration works from a copy of the deblocked frame taken before CDEF runs.
            YuvFrame restorationSource = header.LoopRestoration.UsesLr && !SkipFilter("AVIF_NO_LR") ? CopyOf(frame) : null;

            if (!SkipFilter("AVIF_NO_CDEF")) {
                CdefFilter.Apply(frame, header, state);
            }
            CdefTicks = Elapsed(ref mark);
            if (restorationSource != null) {
                LoopRestorationFilter.Apply(frame, restorationSource, header, state);
            }
            RestorationTicks = Elapsed(ref mark);

            // A probe sees the filtered frame before it is cropped.
            if (CodedFrameProbe != null) {
                CodedFrameProbe(frame);
            }
            // Crop cuts away the padding added by rounding to whole mode-info units.
            return frame.Crop(header.FrameWidth, header.FrameHeight);
        }

        private static void DecodeOneTile(byte[] data, FrameHeader header, TileInfo info, YuvFrame frame, Av1FrameState state, TileData tile) {
            // Every tile gets its own symbol decoder and fresh CDFs from the base quantizer, so no
            // adaptation is shared between tiles.
            SymbolDecoder symbols = new SymbolDecoder(data, tile.Offset, tile.Length, header.DisableCdfUpdate);
            CdfContext cdfs = new CdfContext(header.Quantization.BaseQIdx);
            TileState tileState = new TileState(header, frame, symbols, cdfs) {
                MiRowStart = info.MiRowStarts[tile.TileRow],
                MiRowEnd = info.MiRowStarts[tile.TileRow + 1],
                MiColStart = info.MiColStarts[tile.TileCol],
                MiColEnd = info.MiColStarts[tile.TileCol + 1],
            };
            new BlockDecoder(tileState, state).DecodeTile();
            if (BlockDecoder.Trace != null) {
                // The reader may read up to two bytes less than the tile holds and still count as
                // in step.
                BlockDecoder.Trace.WriteLine("tile done: consumed " + symbols.BytesRead + " of " + symbols.TotalBytes + " bytes" + (symbols.BytesRead >= symbols.TotalBytes - 2 ? "  (in step)" : "  (SHORT - lost synchronisation)"));
            }
        }

        /// <summary>
        /// A diagnostic switch over one output filter: the stage is skipped when the environment
        /// variable is set to &quot;1&quot;.
        /// </summary>
        private static bool SkipFilter(string name) {
            return Environment.GetEnvironmentVariable(name) == "1";
        }

        private static YuvFrame CopyOf(YuvFrame frame) {
            YuvFrame copy = YuvFrame.Create(frame.Width, frame.Height, frame.BitDepth, frame.Monochrome, frame.SubsamplingX, frame.SubsamplingY);
            for (int plane = 0; plane < frame.PlaneCount; plane++) {
                // Copies every sample, so CDEF changes to frame leave the restoration source as
                // deblocked.
                System.Array.Copy(frame.Planes[plane], copy.Planes[plane], frame.Planes[plane].Length);
            }
            return copy;
        }

        private static long Elapsed(ref long mark) {
            long now = Stopwatch.GetTimestamp();
            long elapsed = now - mark;
            mark = now;
            return elapsed;
        }
    }
}
