/*
 * Encodes one transform unit's quantized coefficients as CABAC bins. `Write` chooses a scan, finds
 * the last nonzero coefficient and codes its position, then walks the 4x4 sub blocks from that one
 * back to the first. For each sub block it writes a coded flag where one is needed, the
 * significance flags, and then calls `WriteLevels` for the magnitudes and signs. `WriteLevels`
 * reads the `_levels` and `_significant` scratch arrays that `Write` has just refilled, and a
 * greater-than-one context state is carried from one sub block's call to the next.
 */
using System;

using HeifSharp.Core.Hevc;
using HeifSharp.Core.Hevc.Tables;

namespace HeifSharp.Core.Writing
{
    /// <summary>
    /// Writes the quantized coefficients of a transform unit in the order a decoder expects. Four by four
    /// sub blocks are visited from the one holding the last significant coefficient back towards the top
    /// left one, and the position of that last coefficient is coded first through two context coded
    /// prefixes.
    /// </summary>
    internal sealed class ResidualWriter
    {
        private readonly CabacEncoder _cabac;
        private readonly SequenceParameterSet _sps;
        /// <summary>
        /// Sized for eight sub blocks per side, which covers transform sizes up to 32 by 32.
        /// </summary>
        private readonly Boolean[] _codedSubBlock = new Boolean[8 * 8];
        /// <summary>
        /// Scratch state for the sub block being coded. `Write` refills it before each
        /// `WriteLevels` call.
        /// </summary>
        private readonly Boolean[] _significant = new Boolean[16];
        private readonly Int32[] _levels = new Int32[16];

        public ResidualWriter(CabacEncoder cabac, SequenceParameterSet sps)
        {
            _cabac = cabac;
            _sps = sps;
        }

        /// <summary>
        /// The coefficients are row major with a stride equal to the block size. At least one must
        /// be nonzero, since `lastSubBlock` and `lastScanPosition` are used as indices straight
        /// after the search.
        /// </summary>
        public void Write(Int32[] coefficients, Int32 log2Size, Int32 component, Int32 intraPredMode)
        {
            var size = 1 << log2Size;
            var scan = ResidualContexts.ChooseScan(log2Size, component, intraPredMode, _sps.ChromaFormatIdc);
            // Sub blocks per side, not in total. For example, log2Size 4 gives a 16 by 16 block, 4
            // sub blocks per side and 16 sub blocks.
            var subBlockCount = 1 << (log2Size - 2);
            var subBlockX = HevcTables.ScanX(scan, subBlockCount);
            var subBlockY = HevcTables.ScanY(scan, subBlockCount);
            var coefficientX = HevcTables.ScanX(scan, 4);
            var coefficientY = HevcTables.ScanY(scan, 4);

            // Flags of sub blocks after the last one stay false, so the neighbour contexts
            // computed below see them as empty.
            Array.Clear(_codedSubBlock, 0, subBlockCount * subBlockCount);

            // The last significant position in scan order, found by walking the scan backwards.
            var lastSubBlock = -1;
            var lastScanPosition = -1;
            for (var subBlock = subBlockCount * subBlockCount - 1; subBlock >= 0; subBlock--)
            {
                var x = subBlockX[subBlock];
                var y = subBlockY[subBlock];
                for (var position = 15; position >= 0; position--)
                {
                    var px = (x << 2) + coefficientX[position];
                    var py = (y << 2) + coefficientY[position];
                    // The first nonzero value met while walking backwards is the last one in scan
                    // order, so the inner loop stops there and the outer one stops once something
                    // is found.
                    if (coefficients[py * size + px] != 0)
                    {
                        if (subBlock > lastSubBlock || (subBlock == lastSubBlock && position > lastScanPosition))
                        {
                            lastSubBlock = subBlock;
                            lastScanPosition = position;
                        }

                        break;
                    }
                }

                if (lastSubBlock >= 0)
                {
                    break;
                }
            }

            var lastX = (subBlockX[lastSubBlock] << 2) + coefficientX[lastScanPosition];
            var lastY = (subBlockY[lastSubBlock] << 2) + coefficientY[lastScanPosition];
            WriteLastPosition(log2Size, component, scan, lastX, lastY);

            // Which sub blocks carry any coefficient at all, which the decoder needs to know.
            for (var subBlock = 0; subBlock <= lastSubBlock; subBlock++)
            {
                var x = subBlockX[subBlock];
                var y = subBlockY[subBlock];
                var coded = false;
                for (var position = 0; position < 16 && !coded; position++)
                {
                    var px = (x << 2) + coefficientX[position];
                    var py = (y << 2) + coefficientY[position];
                    coded = coefficients[py * size + px] != 0;
                }

                _codedSubBlock[y * subBlockCount + x] = coded;
            }

            // These two flags are never written, because the condition at the write excludes the
            // last and the first sub block. They are set anyway so the significance loop codes
            // them and the contexts of their neighbours see them as coded.
            _codedSubBlock[subBlockY[lastSubBlock] * subBlockCount + subBlockX[lastSubBlock]] = true;
            _codedSubBlock[0] = true;

            var greater1Ctx = 1;
            for (var subBlock = lastSubBlock; subBlock >= 0; subBlock--)
            {
                var x = subBlockX[subBlock];
                var y = subBlockY[subBlock];
                var position = y * subBlockCount + x;
                var subBlockFlagCoded = false;

                if (subBlock < lastSubBlock && subBlock > 0)
                {
                    // The context offset 58 plus a selection that depends on neighbouring coded
                    // flags, which is why every flag after this one in the walk must already be
                    // filled in.
                    _cabac.EncodeBin(58 + ResidualContexts.SubBlock(_codedSubBlock, x, y, subBlockCount, component), _codedSubBlock[position] ? 1 : 0);
                    subBlockFlagCoded = true;
                }

                if (_codedSubBlock[position])
                {
                    // The last coefficient's significance follows from its coded position, so
                    // coding starts one step before it. When it sits at position 0 the loop below
                    // writes nothing.
                    var lastPosition = subBlock == lastSubBlock ? lastScanPosition - 1 : 15;

                    for (var n = 0; n < 16; n++)
                    {
                        var px = (x << 2) + coefficientX[n];
                        var py = (y << 2) + coefficientY[n];
                        _levels[n] = coefficients[py * size + px];
                        _significant[n] = _levels[n] != 0;
                    }

                    var significantBeyondFirst = false;
                    for (var n = 1; n <= lastPosition; n++)
                    {
                        if (_significant[n])
                        {
                            significantBeyondFirst = true;
                            break;
                        }
                    }

                    for (var n = lastPosition; n >= 0; n--)
                    {
                        // When the flag said this sub block is coded and no later position is
                        // significant, the first coefficient must be nonzero, so its flag is left
                        // for the decoder to infer.
                        if (n == 0 & subBlockFlagCoded && !significantBeyondFirst)
                        {
                            break;
                        }

                        var px = (x << 2) + coefficientX[n];
                        var py = (y << 2) + coefficientY[n];
                        _cabac.EncodeBin(ResidualContexts.Significance(_codedSubBlock, px, py, log2Size, component, scan, x, y, subBlockCount, false), _significant[n] ? 1 : 0);
                    }

                    // The `ref` argument carries the context state that the previous coded sub
                    // block ended with.
                    WriteLevels(subBlock, lastSubBlock, lastScanPosition, component, ref greater1Ctx);
                }
            }
        }

        /// <summary>
        /// Writes the greater than one and greater than two flags, the signs, and the amounts that do
        /// not fit them. Greater than one flags belong to the first eight significant coefficients of a
        /// sub block, which is what limits how many contexts the selection can reach.
        /// </summary>
        private void WriteLevels(Int32 subBlock, Int32 lastSubBlock, Int32 lastScanPosition, Int32 component, ref Int32 greater1Ctx)
        {
            // Luma sub blocks other than the first use context sets 2 and 3, and everything else
            // uses 0 and 1. The set goes up by one when the previous coded sub block ended with
            // its state at 0, meaning a level above one was seen there.
            var contextSet = subBlock > 0 && component == 0 ? 2 : 0;
            if (greater1Ctx == 0)
            {
                contextSet++;
            }

            greater1Ctx = 1;

            var numGreater1 = 0;
            var firstGreater1Position = -1;
            var lastGreater1Position = -1;
            // Entries past the first eight significant coefficients stay false, so their base
            // level below counts as 1.
            var levelGreater1 = new Boolean[16];

            for (var n = 15; n >= 0; n--)
            {
                if (_significant[n])
                {
                    var absLevel = _levels[n] < 0 ? -_levels[n] : _levels[n];
                    if (numGreater1 < 8)
                    {
                        levelGreater1[n] = absLevel > 1;
                        _cabac.EncodeBin(ResidualContexts.Greater1(contextSet, greater1Ctx, component), levelGreater1[n] ? 1 : 0);
                        numGreater1++;

                        if (levelGreater1[n])
                        {
                            greater1Ctx = 0;
                            if (firstGreater1Position == -1)
                            {
                                firstGreater1Position = n;
                            }
                        }
                        else if (greater1Ctx > 0 && greater1Ctx < 3)
                        {
                            // The state climbs 1, 2, 3 while flags are zero and drops to 0 for
                            // good after a one. For example, flags 0, 0, 1 use contexts 1, 2 and
                            // 3, and every flag after them uses context 0.
                            greater1Ctx++;
                        }
                    }

                    if (lastGreater1Position == -1)
                    {
                        lastGreater1Position = n;
                    }
                }
            }

            // Only the first coefficient above one gets a greater-than-two flag.
            var numGreater2 = false;
            if (firstGreater1Position != -1)
            {
                var absLevel = _levels[firstGreater1Position] < 0 ? -_levels[firstGreater1Position] : _levels[firstGreater1Position];
                numGreater2 = absLevel > 2;
                _cabac.EncodeBin(ResidualContexts.Greater2(contextSet, component), numGreater2 ? 1 : 0);
            }

            for (var n = 15; n >= 0; n--)
            {
                if (_significant[n])
                {
                    // Every sign is written as a bypass bin, in the same backward order as the
                    // flags.
                    _cabac.EncodeBypass(_levels[n] < 0 ? 1 : 0);
                }
            }

            var ricePrecision = 0;
            var greater2Seen = 0;
            for (var n = 15; n >= 0; n--)
            {
                if (!_significant[n])
                {
                    continue;
                }

                var absLevel = _levels[n] < 0 ? -_levels[n] : _levels[n];
                // The base level counts what the flags already said. For example, a magnitude of 5
                // at the first greater-than-one position with the greater-than-two flag set has
                // base 3, threshold 3, and a remainder of 2 to write.
                var baseLevel = 1 + (levelGreater1[n] ? 1 : 0) + ((n == firstGreater1Position && numGreater2) ? 1 : 0);
                // `greater2Seen` counts the significant coefficients handled so far. Past eight of
                // them no flags were written, so the threshold is 1 and every magnitude sends its
                // full remainder above 1.
                var threshold = greater2Seen < 8 ? (n == firstGreater1Position ? 3 : 2) : 1;

                // This value does not have a context coded flag of its own, so its residue is coded with
                // bypass bins on the precision the decoder will have derived from the same neighbours.
                if (baseLevel == threshold)
                {
                    WriteRemainingLevel(absLevel - baseLevel, ricePrecision);
                    // The precision rises by one, capped at 4, after a magnitude above 3 times 2
                    // to its power. For example, at precision 0 a magnitude of 4 moves it to 1.
                    if (absLevel > 3 * (1 << ricePrecision))
                    {
                        ricePrecision = ricePrecision < 4 ? ricePrecision + 1 : 4;
                    }
                }

                greater2Seen++;
            }
        }

        /// <summary>
        /// The Rice and Exp-Golomb binarization of a level that does not fit its group of contexts.
        /// </summary>
        private void WriteRemainingLevel(Int32 value, Int32 riceParameter)
        {
            // For example, with parameter 1 and value 5 the prefix is 2, which writes 1, 1, 0 and
            // then the low bit 1.
            var prefix = value >> riceParameter;
            if (prefix < 3)
            {
                for (var n = 0; n < prefix; n++)
                {
                    _cabac.EncodeBypass(1);
                }

                _cabac.EncodeBypass(0);
                if (riceParameter > 0)
                {
                    _cabac.EncodeBypassBits(value & ((1 << riceParameter) - 1), riceParameter);
                }
            }
            else
            {
                var length = 0;
                // Escape lengths cover bands of values. With parameter 0, value 3 has length 0 and
                // a zero-bit suffix, values 4 and 5 have length 1 and suffix 0 or 1, and value 6
                // has length 2 and suffix 0.
                while (value >= ((1 << (length + 1)) + 2) << riceParameter)
                {
                    length++;
                }

                for (var n = 0; n < 3 + length; n++)
                {
                    _cabac.EncodeBypass(1);
                }

                _cabac.EncodeBypass(0);
                var suffix = value - (((1 << length) + 2) << riceParameter);
                _cabac.EncodeBypassBits(suffix, length + riceParameter);
            }
        }

        /// <summary>
        /// The position of the last significant coefficient, as a truncated unary prefix context coded
        /// and a suffix coded with bypass bins once the prefix reaches the limit.
        /// </summary>
        private void WriteLastPosition(Int32 log2Size, Int32 component, Int32 scanIdx, Int32 lastX, Int32 lastY)
        {
            // For scan index 2 the two coordinates are coded in swapped roles.
            if (scanIdx == 2)
            {
                var swap = lastX;
                lastX = lastY;
                lastY = swap;
            }

            // The longest prefix for the block. For example, 5 for an 8 by 8 block, where a prefix
            // that reaches it has no terminating zero bin.
            var maximum = (log2Size << 1) - 1;

            Int32 prefixOffset;
            Int32 shift;
            ResidualContexts.LastPosition(log2Size, component, out prefixOffset, out shift);

            var prefixX = ResidualContexts.LastPositionPrefix(lastX);
            var prefixY = ResidualContexts.LastPositionPrefix(lastY);

            // X prefixes use contexts from 22 and Y prefixes from 40. Both prefixes come before
            // both suffixes, which is the order the bins are read back in.
            WritePrefix(22, prefixX, maximum, prefixOffset, shift);
            WritePrefix(40, prefixY, maximum, prefixOffset, shift);

            WriteSuffix(prefixX, lastX);
            WriteSuffix(prefixY, lastY);
        }

        private void WritePrefix(Int32 contextBase, Int32 prefix, Int32 maximum, Int32 contextOffset, Int32 contextShift)
        {
            for (var bin = 0; bin < prefix; bin++)
            {
                _cabac.EncodeBin(contextBase + (bin >> contextShift) + contextOffset, 1);
            }

            if (prefix < maximum)
            {
                _cabac.EncodeBin(contextBase + (prefix >> contextShift) + contextOffset, 0);
            }
        }

        private void WriteSuffix(Int32 prefix, Int32 position)
        {
            Int32 suffixBits;
            var suffixOffset = ResidualContexts.LastPositionBase(prefix, out suffixBits);
            // Small prefixes pin the position exactly and write no suffix bits.
            if (suffixBits > 0)
            {
                _cabac.EncodeBypassBits(position - suffixOffset, suffixBits);
            }
        }
    }
}
