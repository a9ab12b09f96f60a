/*
 * Reads per-unit loop restoration parameters from a tile's symbol stream as superblocks decode.
 * ReadForSuperblock maps a superblock to the restoration units whose top-left corner lies inside
 * it. ReadUnit decodes each unit's type and its Wiener taps or self-guided parameters, then stores
 * the unit in the frame state. Coefficients are coded against the previous unit's values held in
 * the tile, so units must be read in tile order, and each read updates those references.
 */
using System;

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Holds one unit's decoded parameters: three Wiener taps for each of two passes, an index into
    /// SgrParams, and one projection weight per pass.
    /// </summary>
    internal sealed class RestorationUnit
    {
        public RestorationType Type;
        public readonly int[][] Wiener = { new int[3], new int[3] };
        public int SgrSet;
        public readonly int[] SgrXqd = new int[2];
    }

    internal static class LoopRestoration
    {
        /// <summary>
        /// Number of taps coded per Wiener pass; the per-tap tables below give each tap's inclusive
        /// range and subexponential parameter.
        /// </summary>
        public static int WienerCoefficients = 3;
        private static int SgrProjParamBits = 4;
        private static int SgrProjPrjSubexpK = 4;
        private static int SgrProjPrjBits = 7;
        private static readonly int[] WienerTapsMin = { -5, -23, -17 };
        private static readonly int[] WienerTapsMax = { 10, 8, 46 };
        private static readonly int[] WienerTapsK = { 1, 2, 3 };
        private static readonly int[] SgrProjXqdMin = { -96, -32 };
        private static readonly int[] SgrProjXqdMax = { 31, 95 };

        /// <summary>
        /// Sixteen sets addressed by the 4-bit SgrSet. A zero in entry 0 or entry 2 disables pass 0
        /// or pass 1, and that pass's weight is then derived instead of read.
        /// </summary>
        public static readonly int[][] SgrParams = new[]
        {
            new[] { 2, 12, 1, 4 }, new[] { 2, 15, 1, 6 }, new[] { 2, 18, 1, 8 },
            new[] { 2, 21, 1, 9 }, new[] { 2, 24, 1, 10 }, new[] { 2, 29, 1, 11 },
            new[] { 2, 36, 1, 12 }, new[] { 2, 45, 1, 13 }, new[] { 2, 56, 1, 14 },
            new[] { 2, 68, 1, 15 }, new[] { 0, 0, 1, 5 }, new[] { 0, 0, 1, 8 },
            new[] { 0, 0, 1, 11 }, new[] { 0, 0, 1, 14 }, new[] { 2, 30, 0, 0 },
            new[] { 2, 75, 0, 0 }
        };

        /// <summary>
        /// Rounds to the nearest unit count with a minimum of one, so a trailing partial unit under
        /// half size merges into the previous one. With size 64: 100 gives 2, 90 gives 1, 20 gives
        /// 1.
        /// </summary>
        public static int CountUnits(int unitSize, int frameSize)
        {
            return Math.Max(1, (frameSize + (unitSize >> 1)) / unitSize);
        }

        public static void ReadForSuperblock(TileState tile, FrameHeader header,
          Av1FrameState state, int miRow, int miCol, int superblockMi)
        {
            LoopRestorationParams loopRestoration = header.LoopRestoration;
            // Nothing is coded when no plane uses restoration or when intra block copy is allowed.
            if (!loopRestoration.UsesLr || header.AllowIntrabc)
                return;
            SequenceHeader sequence = header.Sequence;
            int planeIndex;
            for (planeIndex = 0; planeIndex < sequence.NumPlanes; planeIndex++)
            {
                if (loopRestoration.FrameRestorationType[planeIndex] == RestorationType.None)
                    continue;
                int subX = planeIndex == 0 ? 0 : sequence.SubsamplingX;
                int subY = planeIndex == 0 ? 0 : sequence.SubsamplingY;
                int size = loopRestoration.LoopRestorationSize[planeIndex];
                int rows = CountUnits(size, RoundUpShift(header.FrameHeight, subY));
                int columns = CountUnits(size, RoundUpShift(header.UpscaledWidth, subX));
                // Ceiling division assigns each unit to the superblock holding its first row and
                // column. The end is capped at rows because the last unit absorbs the remainder.
                int rowStart = (miRow * (Av1Geometry.MiSize >> subY) + size - 1) / size;
                int rowEnd = Math.Min(rows,
                  ((miRow + superblockMi) * (Av1Geometry.MiSize >> subY) + size - 1) / size);
                // Units span the upscaled width, so with superres a column position is scaled by
                // SuperresDenom / 8 (8 without superres).
                int columnNumerator = (Av1Geometry.MiSize >> subX) * header.SuperresDenom;
                int columnDenominator = size * 8;
                int columnStart = (miCol * columnNumerator + columnDenominator - 1) / columnDenominator;
                int columnEnd = Math.Min(columns,
                  ((miCol + superblockMi) * columnNumerator + columnDenominator - 1) / columnDenominator);
                int unitRow;
                for (unitRow = rowStart; unitRow < rowEnd; unitRow++)
                {
                    int unitColumn;
                    for (unitColumn = columnStart; unitColumn < columnEnd; unitColumn++)
                        ReadUnit(tile, header, state, planeIndex, unitRow, unitColumn, columns);
                }
            }
        }

        private static void ReadUnit(TileState tile, FrameHeader header, Av1FrameState state,
          int plane, int unitRow, int unitColumn, int unitColumns)
        {
            LoopRestorationParams loopRestoration = header.LoopRestoration;
            SymbolDecoder reader = tile.Reader;
            RestorationType type;
            switch (loopRestoration.FrameRestorationType[plane])
            {
                case RestorationType.Wiener:
                    // A fixed Wiener or SgrProj type reads one bool symbol choosing between it and
                    // None. The switchable type reads the type directly, so the RestorationType
                    // values must match the coded symbol order.
                    type = reader.ReadSymbol(tile.Cdf.WienerRestore) == 0 ?
                      RestorationType.None : RestorationType.Wiener;
                    break;
                case RestorationType.SgrProj:
                    type = reader.ReadSymbol(tile.Cdf.SgrprojRestore) != 0 ?
                      RestorationType.SgrProj : RestorationType.None;
                    break;
                default:
                    type = (RestorationType)reader.ReadSymbol(tile.Cdf.SwitchableRestore);
                    break;
            }
            RestorationUnit unit = new RestorationUnit { Type = type };
            if (type == RestorationType.Wiener)
            {
                int pass;
                for (pass = 0; pass < 2; pass++)
                {
                    bool chromaPass = plane > 0;
                    // Chroma codes only two taps per pass; its outer tap is fixed at 0.
                    if (plane > 0)
                        unit.Wiener[pass][0] = 0;
                    int start = chromaPass ? 1 : 0;
                    int tap;
                    for (tap = start; tap < WienerCoefficients; tap++)
                    {
                        // Max + 1 turns the inclusive range into the exclusive bound the decoder
                        // takes. The reference is updated at once so the next unit in this tile
                        // codes against this value.
                        int value = DecodeSignedSubexpWithReference(reader, WienerTapsMin[tap],
                          WienerTapsMax[tap] + 1, WienerTapsK[tap],
                          tile.ReferenceWiener[plane][pass][tap]);
                        unit.Wiener[pass][tap] = value;
                        tile.ReferenceWiener[plane][pass][tap] = value;
                    }
                }
            }
            else if (type == RestorationType.SgrProj)
            {
                int set = (int)reader.ReadLiteral(SgrProjParamBits);
                unit.SgrSet = set;
                int pass;
                for (pass = 0; pass < 2; pass++)
                {
                    int value;
                    if (SgrParams[set][pass * 2] != 0)
                    {
                        value = DecodeSignedSubexpWithReference(reader, SgrProjXqdMin[pass],
                          SgrProjXqdMax[pass] + 1, SgrProjPrjSubexpK,
                          tile.ReferenceSgrXqd[plane][pass]);
                    }
                    else
                    {
                        // A disabled pass 0 has weight 0.
                        value = 0;
                        if (pass == 1)
                        {
                            // A disabled pass 1 derives its weight from pass 0, which this unit's
                            // first iteration has already stored as the reference. A pass 0 weight
                            // of 40 gives 128 - 40 = 88, clipped to -32..95.
                            value = Av1Constants.Clip3(SgrProjXqdMin[pass],
                              SgrProjXqdMax[pass], (1 << SgrProjPrjBits) -
                              tile.ReferenceSgrXqd[plane][0]);
                        }
                    }
                    unit.SgrXqd[pass] = value;
                    tile.ReferenceSgrXqd[plane][pass] = value;
                }
            }
            state.SetRestorationUnit(plane, unitRow, unitColumn, unitColumns, unit);
            // Tracing is optional; when a writer is set, each unit logs its plane, position and
            // type.
            var trace = BlockDecoder.Trace;
            if (trace != null)
            {
                trace.WriteLine("  lr p=" + plane + " u=" + unitRow + "," + unitColumn + " " + type);
            }
        }

        /// <summary>
        /// Shifts [low, high) to start at 0, decodes, and shifts back. Wiener tap 0 uses low -5 and
        /// high 11, so 16 symbols.
        /// </summary>
        private static int DecodeSignedSubexpWithReference(SymbolDecoder reader, int low,
          int high, int k, int reference)
        {
            return DecodeUnsignedSubexpWithReference(reader, high - low, k, reference - low) + low;
        }

        private static int DecodeUnsignedSubexpWithReference(SymbolDecoder reader, int mx, int k,
          int reference)
        {
            int value = DecodeSubexp(reader, mx, k);
            // A reference in the lower half is recentred directly. Otherwise the range is
            // mirrored, recentred, and mirrored back so the result stays in [0, mx).
            if (reference << 1 <= mx)
                return InverseRecenter(reference, value);
            return mx - 1 - InverseRecenter(mx - 1 - reference, value);
        }

        /// <summary>
        /// Reads a first bucket of k bits, then buckets of k, k+1, ... bits, each guarded by a bool
        /// that is 0 when the value lies in it. Once the remaining span fits in three buckets, it
        /// is read with one non-symmetric code. For numSyms 16 and k 1, the buckets are [0,2) and
        /// [2,4), and 4..15 come from ReadNonSymmetric(12) + 4.
        /// </summary>
        private static int DecodeSubexp(SymbolDecoder reader, int numSyms, int k)
        {
            int i = 0;
            int mk = 0;
            while (true)
            {
                int bits = i != 0 ? k + i - 1 : k;
                int range = 1 << bits;
                if (numSyms <= mk + 3 * range)
                    return (int)reader.ReadNonSymmetric((uint)(numSyms - mk)) + mk;
                if (reader.ReadBool() == 0)
                    return (int)reader.ReadLiteral(bits) + mk;
                i++;
                mk += range;
            }
        }

        private static int InverseRecenter(int r, int v)
        {
            if (v > r << 1)
                return v;
            // Values above 2r stand for themselves; otherwise odd v lands below r and even v
            // above. With r = 3: v 0 gives 3, 1 gives 2, 2 gives 4, 7 gives 7.
            return (v & 1) != 0 ? r - (v + 1 >> 1) : r + (v >> 1);
        }

        private static int RoundUpShift(int value, int shift)
        {
            // A zero shift returns the value unchanged; any other shift halves it rounding up, so
            // 101 gives 51.
            return shift == 0 ? value : value + 1 >> 1;
        }
    }
}
