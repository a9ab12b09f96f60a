/*
 * Provides static helpers that map AV1 enumeration values to sizes, transform kinds and sub-block
 * sizes by looking them up in Av1Geometry tables, indexed by each enum's integer value. It also
 * provides the integer arithmetic the decoder repeats: clamping, clamping to a bit depth, rounded
 * right shifts and an integer base-two logarithm. Subsize chains two lookups: SquareIndex picks
 * the column, and the partition type picks the row.
 */
using System;

namespace AvifSharp.Core.Av1 {
    /// <summary>Fixed data of the AV1 decoder and the small conversions between enumerations.</summary>
    internal static class Av1Constants {
        public static int BlockSizesAll;
        public static int TxSizesAll;
        public static int TxSizes;
        public static int IntraModes;
        public static int UvIntraModes;
        public static int TxTypes;
        public static int MaxSegments;
        public static int MaxTxDepth;
        public static int MaxTxSize;
        public static int MinTxSize;
        public static int MaxMibSize;
        public static int MaxSbSize;
        public static int MaxUpsampleSize;
        public static int AngleStep;
        public static int MaxAngleDelta;
        public static int PaletteColorsMin;
        public static int PaletteColorsMax;
        public static int CoeffBaseRange;
        public static int NumBaseLevels;
        public static int BrCdfSize;
        public static int SigCoefContexts;
        public static int SigCoefContextsEob;
        public static int LevelContexts;

        public static int MaxTxSizeUnit;
        public static int TxTypeCount;

        /// <summary>Nominal prediction angle of every directional mode (libaom &quot;mode_to_angle_map&quot;), degrees.</summary>
        public static readonly int[] ModeToAngle = new int[] { 0, 90, 180, 45, 135, 113, 157, 203, 67, 0, 0, 0, 0 };

        /// <summary>Whether a prediction mode is directional, that is, angular proper.</summary>
        public static bool IsDirectional(AvifSharp.Core.Av1.PredictionMode mode) {
            // The test relies on enum order, so every PredictionMode declared from VPred through
            // D67Pred counts as directional, and reordering the enum changes the result.
            return mode >= AvifSharp.Core.Av1.PredictionMode.VPred && mode <= AvifSharp.Core.Av1.PredictionMode.D67Pred;
        }

        /// <summary>
        /// True for exactly these three smooth modes and false for every other mode.
        /// </summary>
        public static bool IsSmooth(AvifSharp.Core.Av1.PredictionMode mode) {
            return mode == AvifSharp.Core.Av1.PredictionMode.SmoothPred || mode == AvifSharp.Core.Av1.PredictionMode.SmoothVPred || mode == AvifSharp.Core.Av1.PredictionMode.SmoothHPred;
        }

        /// <summary>Width of a block in pixels.</summary>
        public static int BlockWidth(AvifSharp.Core.Av1.BlockSize size) {
            // The enum's integer value is the table index, so the BlockSize order must match the
            // table layout, and a value past the table's end throws IndexOutOfRangeException.
            return AvifSharp.Core.Av1.Av1Geometry.BlockSizeWide[(int)size];
        }

        public static int BlockHeight(AvifSharp.Core.Av1.BlockSize size) {
            return AvifSharp.Core.Av1.Av1Geometry.BlockSizeHigh[(int)size];
        }

        /// <summary>Width of a block in mode-info (4x4 unit) cells.</summary>
        public static int BlockWidth4x4(AvifSharp.Core.Av1.BlockSize size) {
            return AvifSharp.Core.Av1.Av1Geometry.MiSizeWide[(int)size];
        }

        public static int BlockHeight4x4(AvifSharp.Core.Av1.BlockSize size) {
            return AvifSharp.Core.Av1.Av1Geometry.MiSizeHigh[(int)size];
        }

        public static int TxWidth(AvifSharp.Core.Av1.TxSize size) {
            return AvifSharp.Core.Av1.Av1Geometry.TxSizeWide[(int)size];
        }

        public static int TxHeight(AvifSharp.Core.Av1.TxSize size) {
            return AvifSharp.Core.Av1.Av1Geometry.TxSizeHigh[(int)size];
        }

        /// <summary>Width of a transform in mode-info units, <c>tx_size_wide_unit</c>.</summary>
        public static int TxWidth4x4(AvifSharp.Core.Av1.TxSize size) {
            return AvifSharp.Core.Av1.Av1Geometry.TxSizeWideUnit[(int)size];
        }

        public static int TxHeight4x4(AvifSharp.Core.Av1.TxSize size) {
            return AvifSharp.Core.Av1.Av1Geometry.TxSizeHighUnit[(int)size];
        }

        public static AvifSharp.Core.Av1.TxSize SquareTxSize(AvifSharp.Core.Av1.TxSize size) {
            // The map holds TxSize values as numbers, so the result is cast back to the enum.
            return (AvifSharp.Core.Av1.TxSize)AvifSharp.Core.Av1.Av1Geometry.TxsizeSqrMap[(int)size];
        }

        public static AvifSharp.Core.Av1.TxSize SquareUpTxSize(AvifSharp.Core.Av1.TxSize size) {
            return (AvifSharp.Core.Av1.TxSize)AvifSharp.Core.Av1.Av1Geometry.TxsizeSqrUpMap[(int)size];
        }

        public static AvifSharp.Core.Av1.BlockSize Subsize(AvifSharp.Core.Av1.PartitionType partition, AvifSharp.Core.Av1.BlockSize size) {
            // Each partition type has one row, with one entry per square block size in ascending
            // order.
            byte[] row = AvifSharp.Core.Av1.Av1Geometry.Subsize[(int)partition];
            int index = SquareIndex(size);
            // Non-square sizes get -1 from SquareIndex and yield Invalid, as does a row too short
            // for the index.
            if (index < 0 || index >= row.Length) {
                return AvifSharp.Core.Av1.BlockSize.Invalid;
            }

            return (AvifSharp.Core.Av1.BlockSize)row[index];
        }

        /// <summary>
        /// Gives the position of a square size from 4x4 up to 128x128, so Block32x32 gives 3; every
        /// other size gives -1.
        /// </summary>
        public static int SquareIndex(AvifSharp.Core.Av1.BlockSize size) {
            switch (size) {
                case AvifSharp.Core.Av1.BlockSize.Block4x4: return 0;
                case AvifSharp.Core.Av1.BlockSize.Block8x8: return 1;
                case AvifSharp.Core.Av1.BlockSize.Block16x16: return 2;
                case AvifSharp.Core.Av1.BlockSize.Block32x32: return 3;
                case AvifSharp.Core.Av1.BlockSize.Block64x64: return 4;
                case AvifSharp.Core.Av1.BlockSize.Block128x128: return 5;
                default: return -1;
            }
        }

        /// <summary>1-D transform of a column pass, <c>vtx_tab</c>.</summary>
        public static AvifSharp.Core.Av1.Tx1dType VerticalTx(AvifSharp.Core.Av1.TxType type) {
            // Looks up the 1-D kind for the vertical pass by the TxType's integer value and casts
            // it to Tx1dType.
            return (AvifSharp.Core.Av1.Tx1dType)AvifSharp.Core.Av1.Av1Geometry.Vtx[(int)type];
        }

        public static AvifSharp.Core.Av1.Tx1dType HorizontalTx(AvifSharp.Core.Av1.TxType type) {
            return (AvifSharp.Core.Av1.Tx1dType)AvifSharp.Core.Av1.Av1Geometry.Htx[(int)type];
        }

        /// <summary>Confine a value to the inclusive range.</summary>
        public static int Clip3(int low, int high, int value) {
            // The low bound is tested first, so with low 0 and high 255, -5 gives 0, 300 gives 255
            // and 17 stays 17.
            if (value < low) {
                return low;
            }
            if (value > high) {
                return high;
            }
            return value;
        }

        /// <summary>Confine a reconstructed sample to the range of its bit depth.</summary>
        public static int ClipPixel(int value, int bitDepth) {
            // For bitDepth 10, max is 1023, so 1100 becomes 1023 and -4 becomes 0.
            int max = (1 << bitDepth) - 1;
            if (value < 0) {
                return 0;
            }
            if (value > max) {
                return max;
            }
            return value;
        }

        /// <summary>Rounded right shift, as libaom's <c>ROUND_POWER_OF_TWO</c>.</summary>
        public static int RoundShift(int value, int bits) {
            // Zero bits is handled apart because 1 << (0 - 1) has its shift count masked to 31,
            // which would add int.MinValue. With bits 2, 13 gives (13 + 2) >> 2 = 3, and -13 gives
            // -11 >> 2 = -3.
            if (bits == 0) {
                return value;
            }
            return (value + (1 << (bits - 1))) >> bits;
        }

        public static long RoundShift(long value, int bits) {
            if (bits == 0) {
                return value;
            }
            // 1L keeps the rounding offset in 64 bits, so shifts of 32 bits or more do not wrap
            // the way an int offset would.
            return (value + (1L << (bits - 1))) >> bits;
        }

        /// <summary>Index of the highest set bit: for a positive value, the floor of its logarithm base two.</summary>
        public static int FloorLog2(int value) {
            // Each halving adds one, so 40 halves through 20, 10, 5, 2 and 1 and gives 5. Zero,
            // one and negative values skip the loop and give 0.
            int result = 0;
            while (value > 1) {
                value >>= 1;
                result++;
            }
            return result;
        }
    }
}
