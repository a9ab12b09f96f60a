using System;

using AvifSharp.Core.Av1;

namespace AvifSharp.Core.Writing
{
    /// <summary>
    /// Writes the coefficients of one transform block: the mirror of CoefficientDecoder.Read, with
    /// the same contexts, built from the same helpers and from levels filled in the order the
    /// decoder fills them.
    /// </summary>
    internal static class CoefficientEncoder
    {
        /// <summary>
        /// <paramref name="coefficients"/> holds the quantised levels in the decoder's column-major
        /// layout; <paramref name="levels"/> is scratch of at least the same size. The transform
        /// type is written for luma when <paramref name="writeTxType"/> is set and its set offers a
        /// choice. Returns the end-of-block count.
        /// </summary>
        public static int Write(TileState tile, SymbolEncoder w, int plane, int startX, int blockRow, TxSize txSize, TxType txType, BlockSize planeSize, int[] coefficients, int[] levels, bool writeTxType, PredictionMode mode)
        {
            var cdf = tile.Cdf;
            int x4 = startX >> 2;
            int y4 = blockRow;
            int width = Av1Constants.TxWidth4x4(txSize);
            int height = Av1Constants.TxHeight4x4(txSize);
            int actualTxSize = (int)Av1Constants.SquareTxSize(txSize) + (int)Av1Constants.SquareUpTxSize(txSize) + 1 >> 1;
            int planeType = plane > 0 ? 1 : 0;

            // As the decoder, neighbour contexts past the plane's right edge are not read. The
            // encoder's blocks never reach past the bottom edge: a block whose lower half starts
            // outside the frame is always split, and every block left unsplit lies inside.
            int subX = plane > 0 ? tile.Sequence.SubsamplingX : 0;
            int visibleWidth = Math.Min(width, (tile.Header.MiCols >> subX) - x4);
            int allZeroContext, dcSignContext;
            CoefficientDecoder.GetBlockContexts(tile, plane, x4, y4, visibleWidth, height, txSize, planeSize, out allZeroContext, out dcSignContext);

            short[] scan = Av1Scan.Get(txSize, txType);
            int endOfBlock = 0;
            for (int c = scan.Length - 1; c >= 0; c--)
            {
                if (coefficients[scan[c]] != 0)
                {
                    endOfBlock = c + 1;
                    break;
                }
            }

            w.WriteSymbol(cdf.TxbSkip[actualTxSize][allZeroContext], endOfBlock == 0 ? 1 : 0);
            if (endOfBlock == 0)
            {
                CoefficientDecoder.SetContexts(tile, plane, x4, y4, width, height, 0, 0);
                return 0;
            }

            if (writeTxType)
            {
                WriteTransformType(w, tile, txSize, txType, mode);
            }

            TxClass txClass = CoefficientDecoder.GetTxClass(txType);
            WriteEndOfBlock(w, cdf, txSize, actualTxSize, planeType, txClass, endOfBlock);

            TxSize adjustedTxSize = CoefficientDecoder.AdjustedTxSize(txSize);
            int bhl = Av1Geometry.TxSizeHighLog2[(int)adjustedTxSize];
            int adjustedWidth = Av1Constants.TxWidth(adjustedTxSize);
            int adjustedHeight = 1 << bhl;
            Array.Clear(levels, 0, adjustedWidth * adjustedHeight);

            // Levels from the last scan position back to the first, each context built from the
            // levels already written, as the decoder builds it from those already read.
            for (int c = endOfBlock - 1; c >= 0; c--)
            {
                int position = scan[c];
                int level = Math.Min(Math.Abs(coefficients[position]), CoefficientDecoder.NumBaseLevels + CoefficientDecoder.CoeffBaseRange + 1);
                if (c == endOfBlock - 1)
                {
                    int context = CoefficientDecoder.EndOfBlockLevelContext(c, bhl, adjustedWidth);
                    w.WriteSymbol(cdf.CoeffBaseEob[actualTxSize][planeType][context], Math.Min(level, 3) - 1);
                }
                else
                {
                    int context = CoefficientDecoder.BaseLevelContext(levels, position, bhl, adjustedWidth, adjustedHeight, txClass, txSize);
                    w.WriteSymbol(cdf.CoeffBase[actualTxSize][planeType][context], Math.Min(level, 3));
                }

                if (level > CoefficientDecoder.NumBaseLevels)
                {
                    int context = CoefficientDecoder.RangeContext(levels, position, bhl, adjustedWidth, adjustedHeight, txClass);
                    ushort[] cdfRow = cdf.CoeffBr[Math.Min(actualTxSize, (int)TxSize.Tx32x32)][planeType][context];
                    int remaining = level - (CoefficientDecoder.NumBaseLevels + 1);
                    for (int index = 0; index < CoefficientDecoder.CoeffBaseRange / (CoefficientDecoder.BrCdfSize - 1); index++)
                    {
                        int part = Math.Min(remaining, CoefficientDecoder.BrCdfSize - 1);
                        w.WriteSymbol(cdfRow, part);
                        remaining -= part;
                        if (part < CoefficientDecoder.BrCdfSize - 1)
                        {
                            break;
                        }
                    }
                }

                levels[position] = level;
            }

            // Signs and Golomb remainders in a second, forward pass.
            int culLevel = 0;
            int dcCategory = 0;
            for (int c = 0; c < endOfBlock; c++)
            {
                int position = scan[c];
                int value = coefficients[position];
                int level = Math.Abs(value);
                if (level != 0)
                {
                    int sign = value < 0 ? 1 : 0;
                    if (c == 0)
                    {
                        w.WriteSymbol(cdf.DcSign[planeType][dcSignContext], sign);
                    }
                    else
                    {
                        w.WriteBool(sign);
                    }
                }

                if (level > CoefficientDecoder.NumBaseLevels + CoefficientDecoder.CoeffBaseRange)
                {
                    w.WriteGolomb(level - (CoefficientDecoder.NumBaseLevels + CoefficientDecoder.CoeffBaseRange + 1));
                }

                if (position == 0 && level > 0)
                {
                    dcCategory = value < 0 ? 1 : 2;
                }

                culLevel += level;
            }

            CoefficientDecoder.SetContexts(tile, plane, x4, y4, width, height, Math.Min(63, culLevel), dcCategory);
            return endOfBlock;
        }

        /// <summary>intra_tx_type: the type's index in the set the transform size allows, unless
        /// that set holds DCT only.</summary>
        private static void WriteTransformType(SymbolEncoder w, TileState tile, TxSize txSize, TxType txType, PredictionMode mode)
        {
            if (Av1Constants.SquareUpTxSize(txSize) >= TxSize.Tx32x32)
            {
                return;
            }

            TxSize square = Av1Constants.SquareTxSize(txSize);
            bool reduced = tile.Header.ReducedTxSet || square == TxSize.Tx16x16;
            TxType[] set = reduced ? Av1TileEncoder.IntraSet2 : Av1TileEncoder.IntraSet1;
            w.WriteSymbol(tile.Cdf.IntraExtTx[reduced ? 2 : 1][(int)square][(int)mode], Array.IndexOf(set, txType));
        }

        /// <summary>eob_pt, then the offset inside its band: the top bit as a symbol, the rest as
        /// plain bits.</summary>
        private static void WriteEndOfBlock(SymbolEncoder w, CdfContext cdf, TxSize txSize, int txSizeCtx, int planeType, TxClass txClass, int endOfBlock)
        {
            int log2 = Av1Geometry.TxsizeLog2Minus4[(int)txSize];
            ushort[][][] eobPt = log2 == 0 ? cdf.EobPt16 : log2 == 1 ? cdf.EobPt32 : log2 == 2 ? cdf.EobPt64
                : log2 == 3 ? cdf.EobPt128 : log2 == 4 ? cdf.EobPt256 : log2 == 5 ? cdf.EobPt512 : cdf.EobPt1024;
            int tx2dContext = txClass == TxClass.Vertical || txClass == TxClass.Horizontal ? 1 : 0;

            // Band 1 is eob 1, band 2 eob 2, and band b above that covers 2^(b-2)+1 to 2^(b-1).
            int symbol = endOfBlock;
            if (endOfBlock > 2)
            {
                symbol = 2;
                while ((1 << (symbol - 1)) < endOfBlock)
                {
                    symbol++;
                }
            }
            w.WriteSymbol(eobPt[planeType][tx2dContext], symbol - 1);

            int bits = symbol - 3;
            if (bits >= 0)
            {
                int offset = endOfBlock - ((1 << (symbol - 2)) + 1);
                w.WriteSymbol(cdf.EobExtra[txSizeCtx][planeType][symbol - 3], (offset >> bits) & 1);
                for (int bit = bits - 1; bit >= 0; bit--)
                {
                    w.WriteBool((offset >> bit) & 1);
                }
            }
        }
    }
}
