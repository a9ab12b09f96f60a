/*
 * Decodes binary symbols from one slice's byte range by arithmetic decoding. A 9-bit range and an
 * offset are narrowed per symbol, using a table of 136 adaptive contexts for regular bins and an
 * even split for bypass bins. InitialiseContexts fills the contexts from the slice QP and must run
 * before the first DecodeBin. The constructor and Reset start the interval by pulling nine bits.
 * Bits come through ReadBits, which refills a 32-bit cache a byte at a time and supplies zeros
 * past the end. SaveContexts, RestoreContexts and CopyContextsFrom move whole context tables
 * without touching the range, offset or read position.
 */
using System;
using HeifSharp.Core.Container;
using HeifSharp.Core.Hevc.Tables;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Context adaptive binary arithmetic decoder, as described in clause 9.3 of the standard. Each context
    /// variable is stored as a probability state index in the upper bits and the most probable symbol in
    /// the lowest bit.
    ///
    /// Bytes are read a byte at a time into a 32 bit cache.
    /// </summary>
    internal sealed class CabacDecoder
    {
        // Indexed by the range; gives the left shift that brings it back to at least 256.
        private static readonly byte[] RenormalisationShift = BuildRenormalisationShift();

        private readonly byte[] _data;
        private readonly int _end;
        /// <summary>
        /// Runs of contexts start at the offsets passed to Initialise in InitialiseContexts;
        /// DecodeBin takes an absolute index into this array.
        /// </summary>
        private readonly byte[] _contexts = new byte[136];
        private readonly byte[] _rangeLps = CabacTables.RangeLps;
        private readonly byte[] _transitionMps = CabacTables.TransitionMps;
        /// <summary>
        /// Both transition tables give the next probability state for the current one, after a most
        /// probable or a least probable symbol respectively.
        /// </summary>
        private readonly byte[] _transitionLps = CabacTables.TransitionLps;
        private readonly byte[] _renormalisationShift = RenormalisationShift;

        private int _position;
        private int _range;
        private int _offset;
        /// <summary>
        /// Bytes already taken from _data; only the low _cacheBits bits are still unconsumed.
        /// </summary>
        private uint _cache;
        private int _cacheBits;

        public CabacDecoder(byte[] data, int start, int end)
        {
            _data = data;
            _end = end;
            _position = start;
            _range = 510;
            _offset = (int)ReadBits(9);
        }

        /// <summary>Next byte that will be read, not counting bits already pulled into the cache.</summary>
        public int Position { get { return _position - (_cacheBits >> 3); } }

        /// <summary>
        /// _position already counts bytes waiting in the cache, and it keeps advancing past _end,
        /// so this turns negative once decoding has read beyond the slice.
        /// </summary>
        public int BytesRemaining { get { return _end - _position; } }

        public void InitialiseContexts(int sliceQpY)
        {
            Initialise(sliceQpY, 0, CabacTables.InitSaoMergeFlag);
            Initialise(sliceQpY, 1, CabacTables.InitSaoTypeIdx);
            Initialise(sliceQpY, 2, CabacTables.InitSplitCuFlag);
            Initialise(sliceQpY, 5, CabacTables.InitCuTransquantBypassFlag);
            Initialise(sliceQpY, 6, CabacTables.InitPartMode);
            Initialise(sliceQpY, 7, CabacTables.InitPrevIntraLumaPredFlag);
            Initialise(sliceQpY, 8, CabacTables.InitIntraChromaPredMode);
            Initialise(sliceQpY, 9, CabacTables.InitSplitTransformFlag);
            Initialise(sliceQpY, 12, CabacTables.InitCbfLuma);
            Initialise(sliceQpY, 14, CabacTables.InitCbfChroma);
            Initialise(sliceQpY, 18, CabacTables.InitCuQpDeltaAbs);
            Initialise(sliceQpY, 20, CabacTables.InitTransformSkipFlag);
            Initialise(sliceQpY, 22, CabacTables.InitLastSigCoeffXPrefix);
            Initialise(sliceQpY, 40, CabacTables.InitLastSigCoeffYPrefix);
            Initialise(sliceQpY, 58, CabacTables.InitCodedSubBlockFlag);
            Initialise(sliceQpY, 62, CabacTables.InitSigCoeffFlag);
            Initialise(sliceQpY, 104, CabacTables.InitSigCoeffFlagSkip);
            Initialise(sliceQpY, 106, CabacTables.InitCoeffAbsLevelGreater1Flag);
            Initialise(sliceQpY, 130, CabacTables.InitCoeffAbsLevelGreater2Flag);
        }

        /// <summary>
        /// Derives the initial state of a run of contexts from the two 8 bit init values
        /// (equations 9-4 to 9-6).
        /// </summary>
        private void Initialise(int sliceQpY, int offset, byte[] initValues)
        {
            // The QP is clipped to 0..51 before use, so out-of-range slice QPs behave like the
            // nearest limit.
            int qp = sliceQpY < 0 ? 0 : (sliceQpY > 51 ? 51 : sliceQpY);
            for (int context = 0; context < initValues.Length; context++)
            {
                byte initValue = initValues[context];
                // The high nibble gives a slope and the low nibble an intercept. For init value
                // 139 at QP 26: slope = 8 * 5 - 45 = -5, intercept = 11 * 8 - 16 = 72, and
                // preState = (-130 >> 4) + 72 = -9 + 72 = 63.
                int slope = (initValue >> 4) * 5 - 45;
                int intercept = ((initValue & 15) << 3) - 16;
                int preState = ((slope * qp) >> 4) + intercept;
                // Clamping to 1..126 keeps the derived state within 0..62 on either side of 64.
                if (preState < 1)
                {
                    preState = 1;
                }
                else if (preState > 126)
                {
                    preState = 126;
                }

                int mps = preState > 63 ? 1 : 0;
                // preState 63 gives MPS 0 and state 0, while 100 gives MPS 1 and state 36; the
                // state is stored shifted left with the MPS in bit 0.
                int state = mps == 1 ? preState - 64 : 63 - preState;
                _contexts[offset + context] = (byte)((state << 1) | mps);
            }
        }

        public void CopyContextsFrom(CabacDecoder other)
        {
            // Copies the probability states only; the range, offset and read position of both
            // decoders stay as they were.
            Array.Copy(other._contexts, _contexts, _contexts.Length);
        }

        public byte[] SaveContexts()
        {
            // The clone is independent, so decoding afterwards does not alter the snapshot handed
            // to the caller.
            return (byte[])_contexts.Clone();
        }

        public void RestoreContexts(byte[] saved)
        {
            Array.Copy(saved, _contexts, _contexts.Length);
        }

        public int DecodeBin(int contextIndex)
        {
            byte ctx = _contexts[contextIndex];
            int pStateIdx = ctx >> 1;
            int mps = ctx & 1;

            int range = _range;
            // The LPS range table holds four entries per state; bits 6 and 7 of a range in
            // 256..510 choose which quarter of the range it falls in.
            int lps = _rangeLps[(pStateIdx << 2) | ((range >> 6) & 3)];
            range -= lps;

            int bin;
            // An offset in the upper LPS part of the interval yields the least probable symbol;
            // the offset is rebased and the range shrinks to the LPS width.
            if (_offset >= range)
            {
                bin = 1 - mps;
                _offset -= range;
                range = lps;
                // At state 0 an LPS swaps which symbol is most probable, before the state moves
                // on.
                if (pStateIdx == 0)
                {
                    mps = 1 - mps;
                }
                _contexts[contextIndex] = (byte)((_transitionLps[pStateIdx] << 1) | mps);
            }
            else
            {
                bin = mps;
                _contexts[contextIndex] = (byte)((_transitionMps[pStateIdx] << 1) | mps);
                // A range still at least 256 is already normalised, so no bits are read.
                if (range >= 256)
                {
                    // The range was already normalised, so no renormalisation is needed.
                    _range = range;
                    return bin;
                }
            }

            // Example: a range of 200 gives shift 1, so the range becomes 400 and one new bit
            // enters the offset.
            int shift = _renormalisationShift[range];
            _range = range << shift;
            _offset = (_offset << shift) | (int)ReadBits(shift);
            return bin;
        }

        public int DecodeBypass()
        {
            // Bypass bins double the offset instead of halving the range; the range is left
            // unchanged.
            _offset = (_offset << 1) | (int)ReadBits(1);
            if (_offset >= _range)
            {
                _offset -= _range;
                return 1;
            }
            return 0;
        }

        public int DecodeBypassBits(int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 1) | DecodeBypass();
            }
            return value;
        }

        public int DecodeTerminate()
        {
            // A result of 1 returns without renormalising, leaving the decoder at the end of the
            // interval.
            _range -= 2;
            if (_offset >= _range)
            {
                return 1;
            }
            Renormalise();
            return 0;
        }

        /// <summary>
        /// Entry 0 stays 0; for other ranges it is the count of doublings to reach 256, e.g. range
        /// 100 becomes 200 and then 400, so its shift is 2.
        /// </summary>
        private static byte[] BuildRenormalisationShift()
        {
            var table = new byte[512];
            for (int range = 1; range < 512; range++)
            {
                int shift = 0;
                int value = range;
                while (value < 256)
                {
                    value <<= 1;
                    shift++;
                }
                table[range] = (byte)shift;
            }
            return table;
        }

        private void Renormalise()
        {
            // A shift of 0 means the range is already at least 256.
            int shift = RenormalisationShift[_range];
            if (shift == 0)
            {
                return;
            }
            _range <<= shift;
            _offset = (_offset << shift) | (int)ReadBits(shift);
        }

        private uint ReadBits(int count)
        {
            while (_cacheBits < count)
            {
                // Past _end a zero byte is shifted in, but _position still advances.
                _cache = (_cache << 8) | (_position < _end ? _data[_position] : 0u);
                _position++;
                _cacheBits += 8;
            }

            _cacheBits -= count;
            // Example: a cache holding 16 bits with a request for 9 leaves 7 bits; the result is
            // bits 7 to 15 of the cache.
            return (_cache >> _cacheBits) & ((1u << count) - 1u);
        }

        /// <summary>
        /// Positions the decoder at an entry point (the start of a WPP row or a tile) and reinitialises the
        /// arithmetic state. Context variables are left alone.
        /// </summary>
        public void Reset(int position)
        {
            // A position equal to _end is accepted; reads from there return zero bits.
            if (position < 0 || position > _end)
            {
                throw new HeifFormatException("An entry point lies outside the slice data.");
            }
            _position = position;
            _cache = 0;
            _cacheBits = 0;
            _range = 510;
            _offset = (int)ReadBits(9);
        }
    }
}
