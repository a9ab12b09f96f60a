/*
 * Decodes one transform block's residual coefficients from the CABAC decoder into a caller-owned
 * array in raster order. Read clears the block, reads the optional transform-skip bin and picks
 * the scan through ResidualContexts. It then decodes the last significant position, finds it on
 * the scan, and walks the sub-blocks backwards, reading each coded-sub-block flag and significance
 * map before ReadLevels fills in levels and signs. The scratch arrays are instance fields reused
 * on every call, and greater1 state passes between sub-blocks by reference. TransformSkip and the
 * NonZero extents describe only the most recent Read.
 */
using System;
using HeifSharp.Core.Hevc.Tables;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Residual coding (Section 7.3.8.11): the position of the last significant coefficient,
    /// the per-sub-block significance flags, and the levels and signs.
    /// </summary>
    internal sealed class ResidualCoding
    {
        private readonly CabacDecoder _cabac;
        private readonly SequenceParameterSet _sps;
        private readonly PictureParameterSet _pps;

        /// <summary>
        /// Coded-sub-block flags for the current block, indexed subY * subBlocksPerSide + subX. The
        /// 64 entries fit the 8x8 sub-blocks of a 32x32 block, and only the part in use is cleared
        /// by each Read.
        /// </summary>
        private readonly bool[] _codedSubBlock = new bool[64];
        /// <summary>
        /// Per-sub-block scratch arrays, indexed by position in the 4x4 sub-block scan rather than
        /// by raster position.
        /// </summary>
        private readonly bool[] _significant = new bool[16];
        private readonly bool[] _greater1 = new bool[16];
        private readonly bool[] _greater2 = new bool[16];
        private readonly bool[] _sign = new bool[16];
        private readonly int[] _remaining = new int[16];

        public ResidualCoding(CabacDecoder cabac, SequenceParameterSet sps, PictureParameterSet pps)
        {
            _cabac = cabac;
            _sps = sps;
            _pps = pps;
        }

        /// <summary>
        /// Set by every Read, and true only when the transform_skip bin decodes as 1. IsRdpcm and
        /// SignificanceContext read it while the same block is being decoded.
        /// </summary>
        public bool TransformSkip { get; private set; }

        /// <summary>
        /// One past the furthest coefficient actually read from the bitstream, in each dimension.
        /// Everything outside this region is still zero from the clear at the start of
        /// <see cref="Read"/>.
        /// </summary>
        public int NonZeroWidth { get; private set; }
        public int NonZeroHeight { get; private set; }

        /// <summary>
        /// Decodes a transform block's coefficients, in raster order, into
        /// <paramref name="coefficients"/>.
        /// </summary>
        public void Read(int[] coefficients, int log2Size, int component, bool transquantBypass, int intraPredMode)
        {
            int size = 1 << log2Size;
            // Only the first size*size entries are cleared, so the array may be larger than the
            // block. Positions that are never written stay zero.
            System.Array.Clear(coefficients, 0, size * size);
            NonZeroWidth = 0;
            NonZeroHeight = 0;

            TransformSkip = false;
            // The skip bin uses one context for luma and another for chroma. It is present only
            // for blocks within the PPS size limit that are not in transquant bypass; otherwise
            // TransformSkip stays false.
            if (_pps.TransformSkipEnabled && !transquantBypass && log2Size <= _pps.Log2MaxTransformSkipBlockSize)
            {
                TransformSkip = _cabac.DecodeBin(20 + (component != 0 ? 1 : 0)) != 0;
            }

            int scanIdx = ChooseScan(log2Size, component, intraPredMode);

            int lastX, lastY;
            ReadLastPosition(log2Size, component, scanIdx, out lastX, out lastY);

            // The outer scan orders the sub-blocks of the block and the inner scan the 16
            // positions inside one sub-block, both of the same scan type. For a 16x16 block the
            // outer scan covers a 4x4 grid of sub-blocks.
            int[] scanX = HevcTables.ScanX(scanIdx, 1 << (log2Size - 2));
            int[] scanY = HevcTables.ScanY(scanIdx, 1 << (log2Size - 2));
            int[] subScanX = HevcTables.ScanX(scanIdx, 4);
            int[] subScanY = HevcTables.ScanY(scanIdx, 4);
            int subBlocksPerSide = 1 << (log2Size - 2);

            System.Array.Clear(_codedSubBlock, 0, subBlocksPerSide * subBlocksPerSide);

            // Find the sub-block and the in-sub-block position of the last significant
            // coefficient; coding works backwards from there.
            int lastSubBlock = subBlocksPerSide * subBlocksPerSide - 1;
            // The search starts one past the final position of the final sub-block and steps
            // backwards along the scan until it meets (lastX, lastY). For a 4x4 diagonal block
            // whose last position is (0,0), it stops at sub-block 0, position 0, after sixteen
            // steps.
            int lastScanPosition = 16;
            int subX, subY;
            do
            {
                if (lastScanPosition == 0)
                {
                    lastScanPosition = 16;
                    lastSubBlock--;
                }
                lastScanPosition--;

                subX = scanX[lastSubBlock];
                subY = scanY[lastSubBlock];
                int x = (subX << 2) + subScanX[lastScanPosition];
                int y = (subY << 2) + subScanY[lastScanPosition];
                if (x == lastX && y == lastY) break;
            }
            while (lastSubBlock >= 0);
            if (lastSubBlock < 0)
            {
                throw new HeifSharp.Core.Container.HeifFormatException("The last significant coefficient is not on the scan.");
            }

            // Carries greater1 state from one coded sub-block to the next. Starting at 1 keeps the
            // first sub-block from taking the incremented context set.
            int greater1Ctx = 1;

            for (int s = lastSubBlock; s >= 0; s--)
            {
                subX = scanX[s];
                subY = scanY[s];
                // The sub-block's flag lives at [subY * subBlocksPerSide + subX].
                int subIndex = subY * subBlocksPerSide + subX;
                bool inferSubBlockDcSig = false;

                // Only sub-blocks strictly between the first and the last carry a coded flag. The
                // last holds the last coefficient, and the first (DC) sub-block is always treated
                // as coded.
                if (s < lastSubBlock && s > 0)
                {
                    _codedSubBlock[subIndex] = _cabac.DecodeBin(58 + SubBlockContext(subX, subY, subBlocksPerSide, component)) != 0;
                    // If a coded sub-block shows no significant position above 0, its DC position
                    // is inferred significant instead of read, since a coded sub-block holds at
                    // least one coefficient.
                    inferSubBlockDcSig = true;
                }
                else
                {
                    _codedSubBlock[subIndex] = true;
                }

                if (_codedSubBlock[subIndex])
                {
                    // In the last sub-block, the position of the last coefficient is already known
                    // to be significant, so reading starts just before it.
                    int lastInSubBlock = (s == lastSubBlock) ? lastScanPosition - 1 : 15;

                    System.Array.Clear(_significant, 0, 16);
                    if (s == lastSubBlock)
                    {
                        _significant[lastScanPosition] = true;
                    }

                    for (int n = lastInSubBlock; n >= 0; n--)
                    {
                        if (n == 0 && inferSubBlockDcSig)
                        {
                            _significant[0] = true;
                            break;
                        }

                        int x = (subX << 2) + subScanX[n];
                        int y = (subY << 2) + subScanY[n];
                        _significant[n] = _cabac.DecodeBin(SignificanceContext(x, y, log2Size, component, scanIdx, subX, subY, subBlocksPerSide, transquantBypass)) != 0;
                        if (_significant[n]) inferSubBlockDcSig = false;
                    }

                    ReadLevels(coefficients, s, lastSubBlock, subX, subY, subScanX, subScanY,
                        log2Size, component, transquantBypass, intraPredMode, ref greater1Ctx);
                }
            }
        }

        private void ReadLevels(
            int[] coefficients, int subBlock, int lastSubBlock, int subX, int subY,
            int[] scanX, int[] scanY, int log2Size, int component, bool transquantBypass,
            int intraPredMode, ref int greater1Ctx)
        {
            int size = 1 << log2Size;
            // The context set is 2 for luma sub-blocks other than the first and 0 otherwise. It
            // gains 1 when the previous coded sub-block ended with greater1Ctx at 0.
            int contextSet = (subBlock > 0 && component == 0) ? 2 : 0;
            if (greater1Ctx == 0) contextSet++;
            greater1Ctx = 1;

            System.Array.Clear(_greater1, 0, 16);
            System.Array.Clear(_greater2, 0, 16);
            System.Array.Clear(_sign, 0, 16);
            System.Array.Clear(_remaining, 0, 16);
            int firstGreater1 = -1;
            int numGreater1 = 0;

            int lastGreater1 = -1;
            int lastPosition = 16;
            // Greater1 flags are read for at most eight significant positions, in descending scan
            // order. greater1Ctx rises from 1 to 3 with each flag of 0 and stays at 0 after a flag
            // of 1.
            for (int n = 15; n >= 0; n--)
            {
                if (!_significant[n])
                {
                    continue;
                }
                if (numGreater1 < 8)
                {
                    _greater1[n] = _cabac.DecodeBin(ResidualContexts.Greater1(contextSet, greater1Ctx, component)) != 0;
                    numGreater1++;
                    if (_greater1[n])
                    {
                        greater1Ctx = 0;
                        if (firstGreater1 == -1) firstGreater1 = n;
                    }
                    else if (greater1Ctx > 0 && greater1Ctx < 3)
                    {
                        greater1Ctx++;
                    }
                }
                // By the end of the loop, lastGreater1 holds the highest significant scan position
                // and lastPosition the lowest; the gap between them decides sign hiding.
                if (lastGreater1 == -1) lastGreater1 = n;
                lastPosition = n;
            }

            // Only the first position whose greater1 flag is 1 also gets a greater2 flag.
            if (firstGreater1 != -1)
            {
                _greater2[firstGreater1] = _cabac.DecodeBin(ResidualContexts.Greater2(contextSet, component)) != 0;
            }

            // Sign-data hiding applies when the outermost significant coefficients lie more than
            // three scan positions apart; the sign of the first of them is then not coded.
            bool hideSignData = !transquantBypass && (lastGreater1 - lastPosition) > 3 && !IsRdpcm(component, transquantBypass, intraPredMode);
            for (int n = 15; n >= 0; n--)
            {
                if (_significant[n])
                {
                    if (_pps.SignDataHidingEnabled && hideSignData && n == lastPosition)
                    {
                        continue;
                    }
                    else
                    {
                        _sign[n] = _cabac.DecodeBypass() != 0;
                    }
                }
            }

            // The rice parameter adapts up to 4.
            int numSig = 0;
            int sum = 0;
            int riceParameter = 0;
            for (int n = 15; n >= 0; n--)
            {
                if (!_significant[n])
                {
                    continue;
                }

                // A remainder is read only when the base level reaches the threshold: 3 at
                // firstGreater1, 2 for the other positions among the first eight, and 1 after
                // that, where no flags were read. For example, at numSig 3 a greater1 flag of 1 at
                // a position other than firstGreater1 gives base 2, which meets threshold 2, so
                // the remainder is added.
                int baseLevel = 1 + (_greater1[n] ? 1 : 0) + (_greater2[n] ? 1 : 0);
                int threshold = (numSig < 8) ? ((n == firstGreater1) ? 3 : 2) : 1;

                int level = baseLevel;
                if (baseLevel == threshold)
                {
                    level = ReadRemainingLevel(riceParameter) + baseLevel;
                    // The Rice parameter rises by one, up to 4, when a level exceeds 3 <<
                    // riceParameter. With parameter 0, a level of 4 raises it to 1.
                    if (level > 3 * (1 << riceParameter))
                    {
                        riceParameter = System.Math.Min(riceParameter + 1, 4);
                    }
                }

                int x = (subX << 2) + scanX[n];
                int y = (subY << 2) + scanY[n];
                // lastPosition is processed last, so when its hidden sign is derived, sum already
                // holds every level in the sub-block.
                sum += level;
                bool negative = _sign[n];
                if (_pps.SignDataHidingEnabled && hideSignData && n == lastPosition)
                {
                    // The sign of the last coefficient is the least significant bit of the sum of
                    // all the levels in the sub-block (Section 7.4.9.11).
                    negative = (sum & 1) != 0;
                }
                coefficients[y * size + x] = negative ? -level : level;
                if (x >= NonZeroWidth) NonZeroWidth = x + 1;
                if (y >= NonZeroHeight) NonZeroHeight = y + 1;

                numSig++;
            }
        }

        /// <summary>
        /// The prefix is a run of 1-valued bypass bins, capped at 32. Below 3, the value is the
        /// prefix shifted by the Rice parameter plus that many suffix bits; from 3 on, the suffix
        /// has prefix - 3 + rice bits. Example: with rice 1 and prefix 5, three bits are added to
        /// ((4 + 2) &lt;&lt; 1) = 12, giving 12 to 19.
        /// </summary>
        private int ReadRemainingLevel(int riceParameter)
        {
            int prefix = 0;
            while (prefix < 32 && _cabac.DecodeBypass() != 0)
            {
                prefix++;
            }

            if (prefix < 3)
            {
                return (prefix << riceParameter) + _cabac.DecodeBypassBits(riceParameter);
            }
            int suffixBits = prefix - 3 + riceParameter;
            int suffix = _cabac.DecodeBypassBits(suffixBits);
            int inverse = ((1 << (prefix - 3)) + 3 - 1) << riceParameter;
            return inverse + suffix;
        }

        /// <summary>
        /// Implicit RDPCM needs the SPS flag, a skipped or bypassed transform, and intra mode 10 or
        /// 26, the pure horizontal and vertical modes. When it applies, ReadLevels does not hide
        /// the sign.
        /// </summary>
        private bool IsRdpcm(int component, bool transquantBypass, int intraPredMode)
        {
            if (!_sps.ImplicitRdpcmEnabled)
            {
                return false;
            }
            if (!TransformSkip && !transquantBypass)
            {
                return false;
            }
            return intraPredMode == 10 || intraPredMode == 26;
        }
        private int ChooseScan(int log2Size, int component, int intraPredMode)
        {
            return ResidualContexts.ChooseScan(log2Size, component, intraPredMode, _sps.ChromaFormatIdc);
        }

        private void ReadLastPosition(int log2Size, int component, int scanIdx, out int lastX, out int lastY)
        {
            // Each coordinate prefix has at most 2 * log2Size - 1 bins; for an 8x8 block that is
            // 5, enough to reach position 7.
            int maximum = (log2Size << 1) - 1;
            int contextOffset, shift;
            ResidualContexts.LastPosition(log2Size, component, out contextOffset, out shift);

            int prefixX = ReadLastPrefix(22, maximum, contextOffset, shift);
            int prefixY = ReadLastPrefix(40, maximum, contextOffset, shift);

            lastX = ExpandLastPrefix(prefixX);
            lastY = ExpandLastPrefix(prefixY);

            // With scan 2, the two decoded coordinates are exchanged before the scan search
            // compares them.
            if (scanIdx == 2)
            {
                int swap = lastX;
                lastX = lastY;
                lastY = swap;
            }
        }

        /// <summary>
        /// Reads the truncated-unary prefix of a last-position coordinate. Runs once for each
        /// axis.
        /// </summary>
        private int ReadLastPrefix(int contextBase, int maximum, int contextOffset, int contextShift)
        {
            int prefix = 0;
            for (; prefix < maximum; prefix++)
            {
                // Shifting the prefix lets consecutive bins share one context. The loop stops at
                // the first 0 bin, or at the maximum, where no terminating bin is read.
                int ctxIdx = contextBase + (prefix >> contextShift) + contextOffset;
                if (_cabac.DecodeBin(ctxIdx) == 0)
                {
                    break;
                }
            }
            return prefix;
        }

        /// <summary>
        /// Prefixes above 3 add bypass suffix bits: prefix 5 gives base 6 and one suffix bit, so 6
        /// or 7.
        /// </summary>
        private int ExpandLastPrefix(int prefix)
        {
            int suffixBits;
            int value = ResidualContexts.LastPositionBase(prefix, out suffixBits);
            if (suffixBits > 0)
            {
                return value + _cabac.DecodeBypassBits(suffixBits);
            }
            return value;
        }

        private int SubBlockContext(int subX, int subY, int subBlocksPerSide, int component)
        {
            return ResidualContexts.SubBlock(_codedSubBlock, subX, subY, subBlocksPerSide, component);
        }

        /// <summary>
        /// The significance context for the present position, using the transform-skip contexts
        /// when the SPS enables them for skipped or bypassed blocks.
        /// </summary>
        private int SignificanceContext(
            int x, int y, int log2Size, int component, int scanIdx,
            int subX, int subY, int subBlocksPerSide, bool transquantBypass)
        {
            // The transform-skip contexts apply only when the SPS enables them and the block is
            // skipped or bypassed.
            bool useSkipContexts = _sps.TransformSkipContextEnabled && (TransformSkip || transquantBypass);
            return ResidualContexts.Significance(_codedSubBlock, x, y, log2Size, component,
                scanIdx, subX, subY, subBlocksPerSide, useSkipContexts);
        }
    }
}
