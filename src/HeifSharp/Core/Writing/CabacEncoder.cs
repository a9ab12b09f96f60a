using HeifSharp.Core.Hevc.Tables;

namespace HeifSharp.Core.Writing {
    /// <summary>
    /// HEVC arithmetic encoding, the mirror of <see cref="HeifSharp.Core.Hevc.CabacDecoder"/>.
    /// <para>
    /// Contexts are addressed by the same indices the decoder uses, and a set terminate
    /// bin closes the slice with the final flush.
    /// </para>
    /// </summary>
    internal sealed class CabacEncoder {
        private readonly HevcBitWriter _writer;
        /// <summary>
        /// 136 contexts laid out at the same offsets the decoder uses; each byte packs the state
        /// index shifted left by one with the most probable symbol in bit 0.
        /// </summary>
        private readonly byte[] _contexts = new byte[136];
        private int _low;
        private int _range;
        private int _bitsOutstanding;
        private bool _firstBit;

        public CabacEncoder(HevcBitWriter writer) {
            _writer = writer;
            _low = 0;
            // 510 is the starting range of the nine-bit arithmetic engine; the first PutBit call
            // is dropped to match.
            _range = 510;
            _bitsOutstanding = 0;
            _firstBit = true;
        }

        /// <summary>
        /// Computes every context's starting state from the slice quantiser.
        /// </summary>
        public void InitialiseContexts(int sliceQpY) {
            Initialise(sliceQpY, 0, CabacTables.InitSaoMergeFlag);
            Initialise(sliceQpY, 1, CabacTables.InitSaoTypeIdx);
            Initialise(sliceQpY, 2, CabacTables.InitSplitCuFlag);
            Initialise(sliceQpY, 5,
                CabacTables.InitCuTransquantBypassFlag);
            Initialise(sliceQpY, 6, CabacTables.InitPartMode);
            Initialise(sliceQpY, 7,
                CabacTables.InitPrevIntraLumaPredFlag);
            Initialise(sliceQpY, 8,
                CabacTables.InitIntraChromaPredMode);
            Initialise(sliceQpY, 9,
                CabacTables.InitSplitTransformFlag);
            Initialise(sliceQpY, 12, CabacTables.InitCbfLuma);
            Initialise(sliceQpY, 14, CabacTables.InitCbfChroma);
            Initialise(sliceQpY, 18, CabacTables.InitCuQpDeltaAbs);
            Initialise(sliceQpY, 20,
                CabacTables.InitTransformSkipFlag);
            Initialise(sliceQpY, 22,
                CabacTables.InitLastSigCoeffXPrefix);
            Initialise(sliceQpY, 40,
                CabacTables.InitLastSigCoeffYPrefix);
            Initialise(sliceQpY, 58,
                CabacTables.InitCodedSubBlockFlag);
            Initialise(sliceQpY, 62, CabacTables.InitSigCoeffFlag);
            Initialise(sliceQpY, 104, CabacTables.InitSigCoeffFlagSkip);
            Initialise(sliceQpY, 106,
                CabacTables.InitCoeffAbsLevelGreater1Flag);
            Initialise(sliceQpY, 130,
                CabacTables.InitCoeffAbsLevelGreater2Flag);
        }

        private void Initialise(int sliceQpY, int offset, byte[] initValues) {
            // The quantiser is clamped to 0..51 before the states are derived.
            int qp = sliceQpY < 0 ? 0 : sliceQpY > 51 ? 51 : sliceQpY;
            for (int index = 0; index < initValues.Length; index++) {
                int init = initValues[index];
                // Each init value packs a slope index in the high nibble and an offset index in
                // the low one; 154 gives slope 0 and intercept 64, so state 64 at any quantiser.
                int slope = (init >> 4) * 5 - 45;
                int intercept = ((init & 15) << 3) - 16;
                int preCtxState = ((slope * qp) >> 4) + intercept;
                if (preCtxState < 1)
                    preCtxState = 1;
                else if (preCtxState > 126)
                    preCtxState = 126;
                // States 1..63 favour symbol 0 and 64..126 favour 1; for example preCtxState 64
                // gives pStateIdx 0 with MPS 1.
                int valMps = preCtxState > 63 ? 1 : 0;
                int pStateIdx = valMps == 1 ? preCtxState - 64 : 63 - preCtxState;
                _contexts[offset + index] = (byte)((pStateIdx << 1) | valMps);
            }
        }

        /// <summary>Encodes one context-coded bin, adapting that context.</summary>
        public void EncodeBin(int contextIndex, int bin) {
            int state = _contexts[contextIndex] >> 1;
            int mps = _contexts[contextIndex] & 1;
            // The LPS range comes from the state and two bits of the current range, (range >> 6) &
            // 3, which picks one of four columns.
            int rLps = CabacTables.RangeLps[(state << 2) | ((_range >> 6) & 3)];

            _range -= rLps;
            if (bin != mps) {
                _low += _range;
                _range = rLps;
                // The most probable symbol flips only when a least probable one arrives
                // in state zero.
                if (state == 0)
                    mps = 1 - mps;
                _contexts[contextIndex] = (byte)((CabacTables.TransitionLps[state] << 1) | mps);
            } else {
                _contexts[contextIndex] = (byte)((CabacTables.TransitionMps[state] << 1) | mps);
            }
            Renormalise();
        }

        /// <summary>
        /// Encodes a bin bypassing the context model - a sign, or a run of escape-coded
        /// Exp-Golomb bits where probability adaptation would be wasted.
        /// </summary>
        public void EncodeBypass(int bin) {
            _low <<= 1;
            if (bin != 0)
                _low += _range;

            // Low lives in ten bits here; a carry out or a settled top bit is emitted now, and a
            // value in the middle quarter is deferred as an outstanding bit.
            if (_low >= 1024) {
                PutBit(1);
                _low -= 1024;
            } else if (_low < 512) {
                PutBit(0);
            } else {
                _low -= 512;
                _bitsOutstanding++;
            }
        }

        /// <summary>Encodes the low <paramref name="count"/> bits of <paramref name="value"/>, most significant first.</summary>
        public void EncodeBypassBits(int value, int count) {
            for (int bit = count - 1; bit >= 0; bit--)
                EncodeBypass((value >> bit) & 1);
        }

        /// <summary>
        /// Encodes a terminating bin; a set bin flushes the engine.
        /// </summary>
        public void EncodeTerminate(int bin) {
            // A terminate bin takes a fixed two from the range; the unset case renormalises like
            // any other bin.
            _range -= 2;
            if (bin != 0) {
                _low += _range;
                Flush();
            } else {
                Renormalise();
            }
        }

        private void Flush() {
            _range = 2;
            Renormalise();
            // The flush writes the remaining low bits with a final 1, which closes the arithmetic
            // code so the decoder can stop cleanly.
            PutBit((_low >> 9) & 1);
            _writer.WriteBits(((_low >> 7) & 3) | 1, 2);
        }

        /// <summary>Renormalises the range, emitting the bits that become certain.</summary>
        private void Renormalise() {
            while (_range < 256) {
                if (_low < 256) {
                    PutBit(0);
                } else if (_low >= 512) {
                    _low -= 512;
                    PutBit(1);
                } else {
                    _low -= 256;
                    _bitsOutstanding++;
                }
                _range <<= 1;
                _low <<= 1;
            }
        }

        /// <summary>
        /// Emits one engine bit and any outstanding bits it resolves. The first bit is
        /// withheld: it is never a real output.
        /// </summary>
        private void PutBit(int bit) {
            if (_firstBit)
                _firstBit = false;
            else
                _writer.WriteBit(bit);
            // Deferred middle-quarter bits resolve to the opposite of the bit that settles them.
            while (_bitsOutstanding > 0) {
                _writer.WriteBit(1 - bit);
                _bitsOutstanding--;
            }
        }
    }
}
