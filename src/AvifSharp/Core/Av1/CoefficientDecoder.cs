/*
 * Decodes the quantized coefficients of one transform block from the symbol reader into a
 * caller-supplied array, and records a summary of each block in per-plane above and left context
 * arrays for later blocks to read. Read first derives the skip and DC-sign contexts from those
 * arrays and reads the all-zero flag. It then reads the transform type through a callback and the
 * end-of-block count. Levels come in two passes: magnitudes in reverse scan order, whose contexts
 * sum neighbours already decoded, then signs and Golomb remainders in forward order. Each path
 * ends in SetContexts.
 */
namespace AvifSharp.Core.Av1;

using System;

/// <summary>
/// Reads transform coefficients of a single transform block (AV1 spec sections 5.11.39-5.11.43).
/// </summary>
internal static class CoefficientDecoder
{
    private const int SigCoefContexts = 42;

    internal const int NumBaseLevels = 2;
    internal const int CoeffBaseRange = 12;
    internal const int BrCdfSize = 4;

    private const int MaxTxSizeUnit = 16;
    private const int TwoDimensionalContexts = 5;

    /// <summary>Neighbour offsets for each transform class, used to sum neighbour magnitudes.</summary>
    private static readonly int[][][] MagnitudeOffsets =
    {
        new[] { new[] { 0, 1 }, new[] { 1, 0 }, new[] { 1, 1 }, new[] { 0, 2 }, new[] { 2, 0 } },
        new[] { new[] { 0, 1 }, new[] { 1, 0 }, new[] { 0, 2 }, new[] { 0, 3 }, new[] { 0, 4 } },
        new[] { new[] { 0, 1 }, new[] { 1, 0 }, new[] { 2, 0 }, new[] { 3, 0 }, new[] { 4, 0 } },
    };

    /// <summary>Base-level context offset per one-dimensional transform, see <c>get_nz_map_ctx</c>.</summary>
    private static readonly int[] OneDimensionalOffset = { 26, 31, 36, 36, 36 };

    /// <summary>Skip-flag contexts for luma, indexed by the above and left levels clipped to four.</summary>
    private static readonly byte[][] SkipContexts =
    {
        new byte[] { 1, 2, 2, 2, 3 }, new byte[] { 2, 4, 4, 4, 5 }, new byte[] { 2, 4, 4, 4, 5 }, new byte[] { 2, 4, 4, 4, 5 }, new byte[] { 3, 5, 5, 5, 6 },
    };

    public static int Read(
        TileState tile,
        int plane,
        int startX,
        int startY,
        int leftRow,
        TxSize txSize,
        Func<TxType> readTransformType,
        BlockSize planeBlockSize,
        int[] quantized,
        out int culLevel,
        out int dcCategory,
        out TxType txType)
    {
        // Set before the early return, so an all-zero block still reports DctDct to the caller.
        txType = TxType.DctDct;
        var reader = tile.Reader;
        var cdf = tile.Cdf;

        var x4 = startX >> 2;
        var y4 = leftRow;
        var width = Av1Constants.TxWidth4x4(txSize);
        var height = Av1Constants.TxHeight4x4(txSize);
        // Rounded-up average of the square sizes just below and just above the transform. For
        // example, sizes 0 and 2 give (0 + 2 + 1) >> 1 = 1, which selects the skip and base-level
        // CDFs.
        var actualTxSize = (int)Av1Constants.SquareTxSize(txSize) + (int)Av1Constants.SquareUpTxSize(txSize) + 1 >> 1;
        var planeType = plane > 0 ? 1 : 0;

        culLevel = 0;
        dcCategory = 0;
        // Only the adjusted area, at most 32x32, is cleared, because no position outside it is
        // ever written. The first pass relies on undecoded positions reading as zero.
        Array.Clear(quantized, 0, ClearedExtent(txSize));

        // Neighbour contexts past the plane's mode-info edge are not read.
        var subX = plane > 0 ? tile.Sequence.SubsamplingX : 0;
        var subY = plane > 0 ? tile.Sequence.SubsamplingY : 0;
        // Limits the neighbour scan to the plane's mode-info columns. For example, MiCols 10, no
        // subsampling and x4 8 leave 2 of a width of 4.
        var visibleWidth = Math.Min(width, (tile.Header.MiCols >> subX) - x4);
        var visibleHeight = Math.Min(height, (tile.Header.MiRows >> subY) - (startY >> 2));
        GetBlockContexts(tile, plane, x4, y4, visibleWidth, visibleHeight, txSize, planeBlockSize, out var allZeroContext, out var dcSignContext);

        // A nonzero symbol means every coefficient is zero. The block's full width and height are
        // then marked with level 0 and no DC sign.
        var allZero = reader.ReadSymbol(cdf.TxbSkip[actualTxSize][allZeroContext]);
        if (allZero != 0)
        {
            SetContexts(tile, plane, x4, y4, width, height, 0, 0);
            return 0;
        }

        // The transform type is read only for blocks that carry coefficients, since it picks both
        // the scan order and the context class.
        txType = readTransformType();
        var txClass = GetTxClass(txType);
        var scan = Av1Scan.Get(txSize, txType);
        var endOfBlock = ReadEndOfBlock(reader, cdf, txSize, actualTxSize, planeType, txClass);

        var adjustedTxSize = AdjustedTxSize(txSize);
        var bhl = Av1Geometry.TxSizeHighLog2[(int)adjustedTxSize];
        var adjustedWidth = Av1Constants.TxWidth(adjustedTxSize);
        var adjustedHeight = 1 << bhl;

        // Reverse scan order means the neighbours a context sums, which lie later in the scan, are
        // already decoded. Positions not yet reached still hold zero.
        for (var c = endOfBlock - 1; c >= 0; c--)
        {
            var position = scan[c];
            int level;
            if (c == endOfBlock - 1)
            {
                var context = EndOfBlockLevelContext(c, bhl, adjustedWidth);
                // The last coefficient is known to be nonzero, so the symbol is offset by one:
                // symbol 0 gives level 1.
                level = reader.ReadSymbol(cdf.CoeffBaseEob[actualTxSize][planeType][context]) + 1;
            }
            else
            {
                var context = BaseLevelContext(quantized, position, bhl, adjustedWidth, adjustedHeight, txClass, txSize);
                level = reader.ReadSymbol(cdf.CoeffBase[actualTxSize][planeType][context]);
            }

            if (level > NumBaseLevels)
            {
                // Each range symbol is 0 to 3, and up to 12 / 3 = 4 of them are read, stopping at
                // the first one below 3. For example, base 3 followed by symbols 3, 3, 1 gives 10,
                // and the maximum is 3 + 12 = 15.
                var context = RangeContext(quantized, position, bhl, adjustedWidth, adjustedHeight, txClass);
                // Range CDFs exist only up to the 32x32 context, so larger sizes share it.
                var cdfTx = System.Math.Min(actualTxSize, (int)TxSize.Tx32x32);
                var cdfRow = cdf.CoeffBr[cdfTx][planeType][context];
                for (var index = 0; index < CoeffBaseRange / (BrCdfSize - 1); index++)
                {
                    var coeffBrLevel = reader.ReadSymbol(cdfRow);
                    level += coeffBrLevel;
                    if (coeffBrLevel < BrCdfSize - 1)
                    {
                        break;
                    }
                }
            }

            quantized[position] = level;
        }

        // Signs and Golomb remainders follow in forward scan order, after every magnitude is
        // known.
        for (var c = 0; c < endOfBlock; c++)
        {
            var position = scan[c];
            var level = quantized[position];
            var sign = 0;
            if (level != 0)
            {
                // Scan index 0 takes its sign from a CDF chosen by the neighbours' DC signs. Every
                // other sign is a raw bit.
                sign = c == 0 ? reader.ReadSymbol(cdf.DcSign[planeType][dcSignContext]) : reader.ReadBool();
            }

            // A level of 15 marks saturation of the range symbols, and the Golomb value extends
            // it: Golomb 0 gives 15, Golomb 4 gives 19.
            if (level > NumBaseLevels + CoeffBaseRange)
            {
                level = NumBaseLevels + CoeffBaseRange + reader.ReadGolomb() + 1;
            }

            if (position == 0 && level > 0)
            {
                // Category 1 means a negative DC, 2 a positive one, and 0 a zero one. SetContexts
                // turns these into -1, +1 or 0.
                dcCategory = sign != 0 ? 1 : 2;
            }

            culLevel += level;
            quantized[position] = sign != 0 ? -level : level;
        }

        // The capped sum of magnitudes fits the six bits that GetBlockContexts masks with 63.
        culLevel = System.Math.Min(63, culLevel);
        SetContexts(tile, plane, x4, y4, width, height, culLevel, dcCategory);
        return endOfBlock;
    }

    /// <summary>
    /// Returns the count of coded coefficients in scan order. It is at least 1, since the symbol
    /// read is offset by one.
    /// </summary>
    private static int ReadEndOfBlock(SymbolDecoder reader, CdfContext cdf, TxSize txSize, int txSizeCtx, int planeType, TxClass txClass)
    {
        // Picks the CDF set by log2 of the coefficient count minus 4, from 16 coefficients up to
        // 1024.
        var log2 = Av1Geometry.TxsizeLog2Minus4[(int)txSize];
        var eobPt = log2 switch
        {
            0 => cdf.EobPt16,
            1 => cdf.EobPt32,
            2 => cdf.EobPt64,
            3 => cdf.EobPt128,
            4 => cdf.EobPt256,
            5 => cdf.EobPt512,
            _ => cdf.EobPt1024,
        };
        var tx2dContext = txClass == TxClass.Vertical || txClass == TxClass.Horizontal ? 1 : 0;
        var symbol = reader.ReadSymbol(eobPt[planeType][tx2dContext]) + 1;

        // The symbol picks a range: 1 and 2 are exact, and s >= 3 starts at 2^(s-2) + 1 with s - 2
        // refinement bits. For example, symbol 5 starts at 9, a context-coded bit may add 4, and
        // raw bits may add 2 and 1, so it covers 9 to 16.
        var eob = symbol < 2 ? symbol : (1 << symbol - 2) + 1;
        var bits = symbol - 3;
        if (bits >= 0)
        {
            // Only the most significant refinement bit is context-coded. The rest are raw bits
            // taken from high to low.
            var symbolBit = reader.ReadSymbol(cdf.EobExtra[txSizeCtx][planeType][symbol - 3]);
            if (symbolBit != 0)
            {
                eob += 1 << bits;
            }

            for (var index = 1; index < symbol - 2; index++)
            {
                bits = symbol - 2 - 1 - index;
                if (reader.ReadBool() != 0)
                {
                    eob += 1 << bits;
                }
            }
        }

        return eob;
    }

    /// <summary>get_eob_pos_token: bucket of an end-of-block position.</summary>
    internal static int EndOfBlockLevelContext(int scanIndex, int bhl, int width)
    {
        // Buckets the last position by its share of the block. For example, with 256 coefficients,
        // index 0 gives 0, up to 32 gives 1, up to 64 gives 2, and beyond that 3.
        if (scanIndex == 0)
        {
            return 0;
        }

        if (scanIndex <= (width << bhl) / 8)
        {
            return 1;
        }

        if (scanIndex <= (width << bhl) / 4)
        {
            return 2;
        }

        return 3;
    }

    /// <summary>get_nz_map_ctx: context for a low (base) coefficient level.</summary>
    internal static int BaseLevelContext(int[] quantized, int pos, int bhl, int width, int height, TxClass txClass, TxSize txSize)
    {
        var row = pos >> bhl;
        var column = pos - (row << bhl);

        if (txClass == TxClass.TwoDimensional && pos == 0)
        {
            return 0;
        }

        // Each neighbour is capped at 3 before summing, and the sum is halved with rounding up and
        // capped at 4. For example, neighbours 3, 1, 0, 0, 0 give (4 + 1) >> 1 = 2.
        var magnitude = System.Math.Min(Magnitude(quantized, column, row, bhl, width, height, txClass, NumBaseLevels + 1) + 1 >> 1, 4);

        switch (txClass)
        {
            case TxClass.Vertical:
                var vpos = column;

                // One-dimensional classes use contexts 26 to 40, offset by the position along the
                // coded dimension clipped to 4.
                return magnitude + OneDimensionalOffset[System.Math.Min(vpos, 4)];
            case TxClass.TwoDimensional:
                // The shape is that of the transform itself: 64x32 takes the wide offsets even
                // though its coefficients stop at 32x32.
                if (Av1Constants.TxWidth(txSize) < Av1Constants.TxHeight(txSize))
                {
                    if (column < 2)
                    {
                        // Tall shapes near the first low index use contexts 11 to 15.
                        return TwoDimensionalContexts + 6 + magnitude;
                    }
                }
                else if (Av1Constants.TxWidth(txSize) > Av1Constants.TxHeight(txSize))
                {
                    if (row < 2)
                    {
                        // Wide shapes near the first high index use contexts 16 to 20.
                        return TwoDimensionalContexts + 11 + magnitude;
                    }
                }

                if (column + row < 2)
                {
                    // Two-dimensional contexts are 1 to 5 next to DC, 6 to 10 when the index sum
                    // is below 4, and 21 to 25 elsewhere. Context 0 is kept for DC.
                    return magnitude + 1;
                }

                if (column + row < 4)
                {
                    return TwoDimensionalContexts + magnitude + 1;
                }

                return TwoDimensionalContexts + 16 + magnitude;
            default:
                var hpos = row;

                return magnitude + OneDimensionalOffset[System.Math.Min(hpos, 4)];
        }
    }

    /// <summary>get_hv_mag: accumulate weighted neighbour magnitudes.</summary>
    private static int Magnitude(int[] quantized, int row, int column, int bhl, int width, int height, TxClass txClass, int cap)
    {
        // Sums the five neighbours listed for the class, each capped.
        var offsets = MagnitudeOffsets[(int)txClass];
        var magnitude = 0;
        foreach (var offset in offsets)
        {
            magnitude += System.Math.Min(Sample(quantized, row + offset[0], column + offset[1], bhl, width, height), cap);
        }

        return magnitude;
    }

    private static int Sample(int[] quantized, int row, int column, int bhl, int width, int height)
    {
        // Neighbours outside the adjusted block count as zero.
        if (row < 0 || column < 0 || row >= height || column >= width)
        {
            return 0;
        }

        return System.Math.Abs(quantized[(column << bhl) + row]);
    }

    /// <summary>get_br_ctx: context for a high-range (base range) coefficient.</summary>
    internal static int RangeContext(int[] quantized, int pos, int bhl, int width, int height, TxClass txClass)
    {
        const int maxBaseBr = 6;

        var row = pos >> bhl;
        var column = pos - (row << bhl);
        var magnitude = 0;

        // Sums three neighbours chosen by class, halves the sum with rounding up, and caps it at
        // 6. For example, 4, 3, 2 give (9 + 1) >> 1 = 5.
        magnitude += Sample(quantized, column, row + 1, bhl, width, height);
        if (txClass == TxClass.TwoDimensional)
        {
            magnitude += Sample(quantized, column + 1, row + 1, bhl, width, height);
        }
        else if (txClass == TxClass.Horizontal)
        {
            magnitude += Sample(quantized, column, row + 2, bhl, width, height);
        }
        else
        {
            magnitude += Sample(quantized, column + 2, row, bhl, width, height);
        }

        magnitude += Sample(quantized, column + 1, row, bhl, width, height);
        magnitude = System.Math.Min(magnitude + 1 >> 1, maxBaseBr);

        // DC uses contexts 0 to 6, positions near the origin use 7 to 13, and the rest use 14 to
        // 20.
        if (pos == 0)
        {
            return magnitude;
        }

        if (txClass == TxClass.TwoDimensional)
        {
            if (row < 2 && column < 2)
            {
                return magnitude + 7;
            }
        }
        else if (txClass == TxClass.Horizontal)
        {
            if (row == 0)
            {
                return magnitude + 7;
            }
        }
        else if (column == 0)
        {
            return magnitude + 7;
        }

        return magnitude + 14;
    }

    /// <summary>get_dc_sign_ctx and get_txb_ctx: derive the skip and DC-sign contexts from the neighbours.</summary>
    internal static void GetBlockContexts(TileState tile, int plane, int x4, int y4, int w4, int h4, TxSize txSize, BlockSize planeBlockSize, out int skipContext, out int dcSignContext)
    {
        var above = tile.AboveLevelContext[plane];
        var left = tile.LeftLevelContext[plane];
        var aboveDcContext = tile.AboveDcContext[plane];
        var leftDcContext = tile.LeftDcContext[plane];

        var dcSign = 0;
        // Adds -1, 0 or +1 for each visible neighbour. A negative total selects context 1, a
        // positive total 2, and a balanced or empty total 0.
        for (var i = 0; i < w4; i++)
        {
            dcSign += Sign(aboveDcContext, x4 + i);
        }

        for (var i = 0; i < h4; i++)
        {
            dcSign += Sign(leftDcContext, y4 + i);
        }

        dcSignContext = dcSign < 0 ? 1 : dcSign > 0 ? 2 : 0;

        if (plane == 0)
        {
            // A luma block whose size equals its transform size always uses skip context 0.
            if ((int)planeBlockSize == (int)Av1Geometry.TxsizeToBsize[(int)txSize])
            {
                skipContext = 0;
            }
            else
            {
                var top = 0;
                var side = 0;
                for (var i = 0; i < w4; i++)
                {
                    top |= Read(above, x4 + i);
                }

                for (var i = 0; i < h4; i++)
                {
                    side |= Read(left, y4 + i);
                }

                // Levels are ORed, masked to six bits, and clipped to 4 to index the table. For
                // example, top 5 and side 0 give SkipContexts[4][0] = 3.
                top = System.Math.Min(top & 63, 4);
                side = System.Math.Min(side & 63, 4);
                skipContext = SkipContexts[top][side];
            }
        }
        else
        {
            var aboveContext = 0;
            var leftContext = 0;
            for (var i = 0; i < w4; i++)
            {
                aboveContext |= Read(above, x4 + i) | System.Math.Abs(Read(aboveDcContext, x4 + i));
            }

            for (var i = 0; i < h4; i++)
            {
                leftContext |= Read(left, y4 + i) | System.Math.Abs(Read(leftDcContext, y4 + i));
            }

            // Chroma contexts start at 7, or at 10 when the block is larger than the transform.
            // One is added for each side with any nonzero level or DC sign.
            var txBlockLog2 = Av1Geometry.NumPelsLog2[(int)planeBlockSize] > Av1Geometry.NumPelsLog2[(int)Av1Geometry.TxsizeToBsize[(int)txSize]] ? 10 : 7;
            skipContext = (aboveContext != 0 ? 1 : 0) + (leftContext != 0 ? 1 : 0) + txBlockLog2;
        }
    }

    /// <summary>
    /// These readers return 0 for indices outside the array, so neighbours past either edge add
    /// nothing.
    /// </summary>
    private static int Sign(sbyte[] context, int index) => index < 0 || index >= context.Length ? 0 : context[index];

    private static int Read(byte[] context, int index) => index >= 0 && index < context.Length ? context[index] : 0;

    private static int Read(sbyte[] context, int index) => index >= 0 && index < context.Length ? context[index] : 0;

    /// <summary>
    /// Writes the level and DC sign over the full transform width and height, stopping at the end
    /// of each array.
    /// </summary>
    internal static void SetContexts(TileState tile, int plane, int x4, int y4, int w4, int h4, int culLevel, int dcCategory)
    {
        var above = tile.AboveLevelContext[plane];
        var left = tile.LeftLevelContext[plane];
        var aboveDcContext = tile.AboveDcContext[plane];
        var leftDcContext = tile.LeftDcContext[plane];
        sbyte dcCategorySign = dcCategory == 1 ? (sbyte)-1 : dcCategory == 2 ? (sbyte)1 : (sbyte)0;

        for (var i = 0; i < w4; i++)
        {
            if (x4 + i >= above.Length)
            {
                break;
            }

            above[x4 + i] = (byte)culLevel;
            aboveDcContext[x4 + i] = dcCategorySign;
        }

        for (var i = 0; i < h4; i++)
        {
            if (y4 + i >= left.Length)
            {
                break;
            }

            left[y4 + i] = (byte)culLevel;
            leftDcContext[y4 + i] = dcCategorySign;
        }
    }

    /// <summary>
    /// Coefficient count of the adjusted size, for example 32 x 32 = 1024 for a 64x64 transform.
    /// </summary>
    private static int ClearedExtent(TxSize txSize)
    {
        var adjusted = AdjustedTxSize(txSize);
        return Av1Constants.TxWidth(adjusted) * Av1Constants.TxHeight(adjusted);
    }

    /// <summary>
    /// Any 64-sample dimension is reduced to 32, since only that region carries coded coefficients.
    /// </summary>
    public static TxSize AdjustedTxSize(TxSize txSize) => txSize switch
    {
        TxSize.Tx64x64 or TxSize.Tx32x64 or TxSize.Tx64x32 => TxSize.Tx32x32,
        TxSize.Tx16x64 => TxSize.Tx16x32,
        TxSize.Tx64x16 => TxSize.Tx32x16,
        _ => txSize,
    };

    /// <summary>
    /// The V and H families are the one-dimensional classes, and every other type is
    /// two-dimensional.
    /// </summary>
    public static TxClass GetTxClass(TxType txType) => txType switch
    {
        TxType.VDct or TxType.VAdst or TxType.VFlipadst => TxClass.Vertical,
        TxType.HDct or TxType.HAdst or TxType.HFlipadst => TxClass.Horizontal,
        _ => TxClass.TwoDimensional,
    };
}
