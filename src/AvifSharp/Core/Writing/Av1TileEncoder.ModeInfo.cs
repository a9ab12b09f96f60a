using AvifSharp.Core.Av1;

namespace AvifSharp.Core.Writing
{
    static partial class Av1TileEncoder
    {
        /// <summary>Writes the intra-frame mode info of one block, the mirror of
        /// BlockDecoder.ReadModeInfo for what the encoder's headers allow: skip (always 0), the
        /// luma mode, its angle delta (always 0), and, when the block carries chroma, the chroma
        /// mode, its angle delta and the chroma-from-luma alphas. Segmentation, delta q and lf,
        /// palettes and filter intra are off in the headers, and the CDEF index has no bits
        /// (cdef_bits 0), so none of them is written.</summary>
        static void WriteModeInfo(SymbolEncoder writer, TileState tile, Av1FrameState state, int miRow, int miCol, BlockSize blockSize, PredictionMode mode, PredictionMode chromaMode, int cflAlphaU, int cflAlphaV)
        {
            var sequence = tile.Sequence;
            bool availableUp = miRow > tile.MiRowStart;
            bool availableLeft = miCol > tile.MiColStart;

            int skipContext = (availableUp && state.Skips[miRow - 1, miCol] ? 1 : 0) + (availableLeft && state.Skips[miRow, miCol - 1] ? 1 : 0);
            writer.WriteSymbol(tile.Cdf.SkipTxfm[skipContext], 0);

            var above = availableUp ? state.YModes[miRow - 1, miCol] : PredictionMode.DcPred;
            var left = availableLeft ? state.YModes[miRow, miCol - 1] : PredictionMode.DcPred;
            writer.WriteSymbol(tile.Cdf.KfYMode[Av1Geometry.IntraModeContext[(int)above]][Av1Geometry.IntraModeContext[(int)left]], (int)mode);
            WriteAngleDelta(writer, tile, blockSize, mode);

            if (!CarriesChroma(sequence, miRow, miCol, blockSize))
            {
                return;
            }

            writer.WriteSymbol(tile.Cdf.UvMode[ChromaFromLumaAllowed(tile, blockSize) ? 1 : 0][(int)mode], (int)chromaMode);
            WriteAngleDelta(writer, tile, blockSize, chromaMode);
            if (chromaMode == PredictionMode.UvCflPred)
            {
                WriteCflAlphas(writer, tile, cflAlphaU, cflAlphaV);
            }
        }

        /// <summary>A directional mode on a block of at least 8x8 codes its angle delta; the
        /// encoder always uses delta 0, symbol 3.</summary>
        static void WriteAngleDelta(SymbolEncoder writer, TileState tile, BlockSize blockSize, PredictionMode mode)
        {
            if (Av1Constants.IsDirectional(mode) && blockSize >= BlockSize.Block8x8)
            {
                writer.WriteSymbol(tile.Cdf.AngleDelta[(int)mode - (int)PredictionMode.VPred], 3);
            }
        }

        /// <summary>As the decoder: with subsampling, of a pair of 4-wide or 4-high blocks only the
        /// odd one carries the chroma.</summary>
        static bool CarriesChroma(SequenceHeader sequence, int miRow, int miCol, BlockSize blockSize)
        {
            if (sequence.NumPlanes == 1)
            {
                return false;
            }
            if (sequence.SubsamplingX != 0 && Av1Constants.BlockWidth4x4(blockSize) == 1 && (miCol & 1) == 0)
            {
                return false;
            }
            return !(sequence.SubsamplingY != 0 && Av1Constants.BlockHeight4x4(blockSize) == 1 && (miRow & 1) == 0);
        }
    }
}
