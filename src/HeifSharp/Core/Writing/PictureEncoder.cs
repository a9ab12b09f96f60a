/*
 * Encodes one YUV picture as a single HEVC intra slice, wrapped in an IDR NAL unit. Encode runs
 * EncodePass, which codes each tile into a CABAC substream. EncodeTile then visits each CTB: it
 * writes SAO syntax, and EncodeQuadtree picks CU splits and luma modes before coding prediction
 * units and transform trees. As each block is coded, its prediction and residual are written into
 * the shared reconstruction picture, so later blocks predict from decoded samples. Each block's
 * depth and mode also go into the block map, which later split contexts and most-probable-mode
 * lists read. With SAO enabled, a first pass produces the reconstruction from which SAO parameters
 * are chosen, and a second pass writes the final stream.
 */
using System;
using HeifSharp.Core.Hevc;
using HeifSharp.Core.Hevc.Tables;
using HeifSharp.Core.Writing;

namespace HeifSharp.Core.Writing
{
        /// <summary>Encodes one YUV picture to an HEVC IDR picture: one slice NAL unit.</summary>
        internal sealed class PictureEncoder
        {
                private readonly EncoderSettings _settings;
                private readonly SequenceParameterSet _sps;
                private readonly PictureParameterSet _pps;
                private readonly YuvPicture _source;
                /// <summary>
                /// Filled in place: intra prediction is placed here first, then the decoded
                /// residual is added. Later blocks predict from these samples.
                /// </summary>
                private readonly YuvPicture _reconstruction;
                private readonly NeighbourAvailability _availability;
                private readonly IntraPrediction _intra;
                /// <summary>
                /// Records the quadtree depth and luma mode of each coded block, and transform
                /// edges. It is read for split contexts and most-probable modes.
                /// </summary>
                private readonly BlockMap _blocks;
                /// <summary>
                /// Recreated for each tile in EncodeTile, because each tile starts a fresh CABAC
                /// substream with freshly initialised contexts.
                /// </summary>
                private CabacEncoder _cabac;
                private ResidualWriter _residual;

                /// <summary>
                /// Holds luma levels from Quantise until they are written and then reconstructed in
                /// place.
                /// </summary>
                private readonly int[] _coefficients = new int[32 * 32];
                /// <summary>
                /// Work buffers handed to the forward and inverse transforms.
                /// </summary>
                private readonly int[] _scratch = new int[32 * 32];
                private readonly int[] _accumulator = new int[32];
                private readonly int[] _butterfly = new int[32 * 3];
                /// <summary>
                /// Per-component extent of the non-zero levels, set by the last quantisation of
                /// that component and read by its reconstruction. A component's quantise and
                /// reconstruct calls must therefore be paired with no quantise of the same
                /// component between them.
                /// </summary>
                private readonly int[] _nonZeroWidth = new int[3];
                private readonly int[] _nonZeroHeight = new int[3];
                /// <summary>
                /// Chroma coded-block flags per transform-tree depth, so a child can test whether
                /// its parent's flag allows its own flag to be coded.
                /// </summary>
                private readonly bool[] _cbfCb = new bool[8];
                private readonly bool[] _cbfCr = new bool[8];
                /// <summary>
                /// One entry per intra mode 0 - 34, so that each mode is evaluated at most once per
                /// search.
                /// </summary>
                private readonly bool[] _tried = new bool[35];
                /// <summary>
                /// Shared result buffer of MostProbableModes. Each call overwrites it, so callers
                /// copy or finish with it before calling again.
                /// </summary>
                private readonly int[] _candidates = new int[3];
                /// <summary>
                /// Chroma levels for the four slots given by ChromaSlot: Cb and Cr, each with up to
                /// two vertical halves at 4:2:2.
                /// </summary>
                private readonly int[][] _coefficients2 = new int[][] { new int[32 * 32], new int[32 * 32], new int[32 * 32], new int[32 * 32] };
                private readonly bool[] _chromaAny = new bool[4];
                /// <summary>
                /// Copy of a chroma slot's levels for reconstruction. The inverse steps work in
                /// place, and the slot's levels must survive until they are written.
                /// </summary>
                private readonly int[] _reconstructing = new int[32 * 32];

                /// <summary>
                /// Rate weight from the picture QP, used to discount most-probable modes and passed
                /// to the SAO chooser.
                /// </summary>
                private readonly int _lambda;
                /// <summary>
                /// Null during the first pass, or when SAO is off, so that no SAO syntax is
                /// written. Otherwise it holds one parameter set per CTB.
                /// </summary>
                private SaoParameters _sao;

                /// <summary>
                /// The last mode chosen by ChooseSplit for a block that will not split. It lets the
                /// following EncodeCodingUnit call for the same block skip a second search. An X of
                /// -1 means nothing is held.
                /// </summary>
                private int _rememberedX = -1, _rememberedY = -1, _rememberedSize;
                private int _rememberedMode;

                private static int CoarseStep;
                /// <summary>
                /// Copies of the current block's most-probable modes, so Evaluate can test
                /// membership without rebuilding the list.
                /// </summary>
                private int _mostProbable0;
                private int _mostProbable1;
                private int _mostProbable2;
                /// <summary>
                /// Cost deduction given to most-probable modes, which cost fewer bits to signal.
                /// </summary>
                private long _discount;
                private int _best;
                private long _bestCost;
                private long _bestError;
                private long _lastModeError;
                private int _lastMode;

                public PictureEncoder(EncoderSettings settings, SequenceParameterSet sps, PictureParameterSet pps, YuvPicture source)
                        : this(settings, sps, pps, source, null, null) { }

                /// <summary>
                /// Tile encoders come through here with the parent's reconstruction and block map,
                /// so all tiles write into the same picture and map.
                /// </summary>
                private PictureEncoder(EncoderSettings settings, SequenceParameterSet sps, PictureParameterSet pps,
                        YuvPicture source, YuvPicture reconstruction, BlockMap blocks)
                {
                        _settings = settings;
                        _sps = sps;
                        _pps = pps;
                        _source = source;
                        _reconstruction = reconstruction ?? new YuvPicture(sps.PicWidthInLumaSamples, sps.PicHeightInLumaSamples,
                                        sps.ChromaFormatIdc, sps.BitDepthY, sps.BitDepthC);
                        _availability = new NeighbourAvailability(sps, pps);
                        _intra = new IntraPrediction(sps, pps, _reconstruction, _availability);
                        _blocks = blocks ?? new BlockMap(sps.PicWidthInLumaSamples, sps.PicHeightInLumaSamples);
                        // Example: InitQp 22 gives 16 * 2^(10/6), about 50.8, truncated to 50;
                        // InitQp 12 gives 16.
                        _lambda = (int)(16 * Math.Pow(2, (pps.InitQp - 12) / 6.0));
                }

                /// <summary>The picture a decoder produces from this bit stream.</summary>
                public YuvPicture Reconstruction { get { return _reconstruction; } }

                /// <summary>
                /// Returns the complete slice NAL unit.
                /// </summary>
                public byte[] Encode()
                {
                        if (!_settings.Sao) return EncodePass();

                        // This first pass only produces the unfiltered reconstruction that
                        // ChooseSao compares with the source; its bytes are discarded. The second
                        // pass codes the same blocks again and writes the chosen SAO parameters.
                        EncodePass();
                        ChooseSao();
                        return EncodePass();
                }

                private void ChooseSao()
                {
                        // Filters a copy, so the reconstruction used for intra prediction in the
                        // next pass stays unfiltered.
                        var filtered = _reconstruction.Clone();
                        var header = new SliceHeader { SliceQpY = _pps.InitQp, DeblockingFilterDisabled = !_settings.Deblocking, SaoLuma = false, SaoChroma = false };
                        var absent = new SaoParameters(_sps.PicSizeInCtbsY);
                        // The picture is one slice: every CTB has this header.
                        var slices = new SliceHeader[_sps.PicSizeInCtbsY];
                        for (int i = 0; i < slices.Length; i++) slices[i] = header;
                        // Applies the loop filters with SAO parameters for every CTB, but both SAO
                        // flags off. SAO is then chosen on the deblocked picture, or on the
                        // unfiltered one when deblocking is disabled.
                        new LoopFilters(_sps, _pps, filtered, _blocks, absent, slices).Apply();

                        var chooser = new SaoChooser(_source, filtered, _lambda);
                        var sao = new SaoParameters(_sps.PicSizeInCtbsY);
                        var parameters = new SaoCtbParameters();
                        // CTB addresses are in raster order. Example: with 10 CTBs per row and
                        // 64-sample CTBs, address 23 is column 3, row 2, at sample (192, 128).
                        int ctbSize = 1 << _sps.Log2CtbSizeY;
                        for (int address = 0; address < _sps.PicSizeInCtbsY; address++)
                        {
                                int x = (address % _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;
                                int y = (address / _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;
                                chooser.Choose(parameters, x, y, ctbSize);
                                sao.Set(address, parameters);
                        }
                        _sao = sao;
                }

                private byte[] EncodePass()
                {
                        // The column and row arrays hold CTB boundaries, one more entry than there
                        // are tiles in that direction.
                        _pps.BuildTileGrid(_sps, out int[] columns, out int[] rows);
                        int across = columns.Length - 1;
                        int down = rows.Length - 1;
                        // One entry point per tile after the first, so a single tile gives an
                        // empty array.
                        int[] entryPointOffsets = new int[across * down - 1];

                        byte[][] substreams = new byte[across * down][];
                        if (substreams.Length == 1)
                        {
                                // A single tile covers the whole picture in CTB units and always
                                // ends the slice.
                                substreams[0] = EncodeTile(0, _sps.PicWidthInCtbsY, 0, _sps.PicHeightInCtbsY, true);
                        }
                        else
                        {
                                // Each tile gets its own encoder so the tiles can be coded concurrently.
                                var encoders = new PictureEncoder[substreams.Length];
                                for (int i = 0; i < encoders.Length; i++)
                                {
                                        // Each encoder has its own CABAC state, mode-search
                                        // scratch and availability object, but shares the
                                        // reconstruction, block map and settings.
                                        encoders[i] = new PictureEncoder(_settings, _sps, _pps, _source, _reconstruction, _blocks);
                                        encoders[i]._sao = _sao;
                                }
                                // Tile i lies at column i % across and row i / across. Only the
                                // last one ends the slice, because the tile substreams are
                                // appended in that order.
                                Evvevia.Parallel.For(0, substreams.Length, delegate(int i) {
                                        int column = i % across, row = i / across;
                                        substreams[i] = encoders[i].EncodeTile(columns[column], columns[column + 1],
                                                rows[row], rows[row + 1], i == substreams.Length - 1);
                                });
                        }

                        // Offsets count the bytes each substream will occupy after
                        // emulation-prevention escaping, since that is how they appear in the NAL
                        // unit.
                        for (int i = 0; i < entryPointOffsets.Length; i++) entryPointOffsets[i] = HevcBitWriter.EscapedLength(substreams[i]);
                        var header = new HevcBitWriter();
                        ParameterSetWriter.WriteSliceHeader(header, _settings, entryPointOffsets);
                        foreach (byte[] substream in substreams) header.WriteBytes(substream);

                        // nal_unit_type 19, IDR_W_RADL.
                        return HevcBitWriter.ToNalUnit(19, header.ToArray());
                }

                /// <summary>
                /// Writes one CTB's SAO syntax from the parameters chosen in ChooseSao.
                /// </summary>
                private void WriteSao(int address)
                {
                        SaoCtbParameters parameters = _sao[address];
                        int ctb = 1 << _sps.Log2CtbSizeY, x = (address % _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY,
                                        y = (address / _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;
                        // Merge flags are coded only towards an available left or upper CTB. They
                        // are always 0, so every CTB sends its own parameters.
                        bool left = x > 0 && _availability.IsAvailable(x, y, x - ctb, y);
                        bool up = y > 0 && _availability.IsAvailable(x, y, x, y - ctb);
                        if (left) _cabac.EncodeBin(0, 0);
                        if (up) _cabac.EncodeBin(0, 0);

                        // Monochrome pictures have only the luma channel.
                        int components = _sps.IsMonochrome ? 1 : 3;
                        // The offset magnitude is capped; example: at 8-bit depth the cap is (1 <<
                        // 3) - 1 = 7, and at 10-bit or more it is 31.
                        int maxOffsetValue = (1 << Math.Min(_sps.BitDepthY, 10) - 5) - 1;
                        for (int channel = 0; channel < components; channel++)
                        {
                                int type = parameters.Type[channel];
                                // Cr has no type or class of its own; only its offsets are
                                // written, under the type stored for it.
                                if (channel < 2)
                                {
                                        _cabac.EncodeBin(1, type != 0 ? 1 : 0);
                                        // A non-zero type is binarised as one context bin for
                                        // "non-zero", then one bypass bin: 0 for type 1, 1 for
                                        // type 2.
                                        if (type != 0) _cabac.EncodeBypass(type != 1 ? 1 : 0);
                                }
                                if (type != 0)
                                {
                                        int[] offsets = parameters.Offsets[channel];
                                        // Each magnitude is unary: for example, 3 gives 1110. The
                                        // closing 0 is dropped when the magnitude equals the cap.
                                        for (int i = 0; i < 4; i++)
                                        {
                                                int magnitude = offsets[i] < 0 ? -offsets[i] : offsets[i];
                                                for (int b = 0; b < magnitude; b++) _cabac.EncodeBypass(1);
                                                if (magnitude < maxOffsetValue) _cabac.EncodeBypass(0);
                                        }
                                        // Two bits, coded for luma and Cb only.
                                        if (channel < 2) _cabac.EncodeBypassBits(parameters.EdgeClass[channel], 2);
                                }
                        }
                }

                /// <summary>
                /// Codes the CTBs of one tile in raster order into its own substream. The column
                /// and row bounds are in CTBs, and the upper bounds are exclusive.
                /// </summary>
                private byte[] EncodeTile(int firstColumn, int lastColumn, int firstRow, int lastRow, bool endsSlice)
                {
                        var writer = new HevcBitWriter();
                        // A fresh writer and contexts for each call, so every tile substream
                        // decodes on its own.
                        _cabac = new CabacEncoder(writer);
                        _cabac.InitialiseContexts(_pps.InitQp);
                        _residual = new ResidualWriter(_cabac, _sps);
                        int lastY = lastRow - 1, lastX = lastColumn - 1;
                        for (int ctbY = firstRow; ctbY < lastRow; ctbY++)
                        {
                                for (int ctbX = firstColumn; ctbX < lastColumn; ctbX++)
                                {
                                        int scanIndex = ctbY * _sps.PicWidthInCtbsY + ctbX;
                                        // Marks the CTB as part of slice 0 before its neighbour
                                        // checks, so the picture behaves as one slice.
                                        _availability.SetSlice(scanIndex, 0);
                                        if (_sao != null) WriteSao(scanIndex);
                                        EncodeQuadtree(ctbX << _sps.Log2CtbSizeY, ctbY << _sps.Log2CtbSizeY, _sps.Log2CtbSizeY, 0);
                                        bool last = ctbY == lastY && ctbX == lastX;
                                        // The end-of-slice bin is 1 only after the final CTB of
                                        // the tile that ends the slice.
                                        _cabac.EncodeTerminate(endsSlice && last ? 1 : 0);
                                        // A tile that does not end the slice closes with a
                                        // terminating 1 and zero padding to a byte boundary, so
                                        // the next tile's substream starts byte-aligned.
                                        if (last && !endsSlice)
                                        {
                                                _cabac.EncodeTerminate(1);
                                                writer.ByteAlignWithZeros();
                                        }
                                }
                        }
                        return writer.ToArray();
                }

                /// <summary>
                /// Codes the coding quadtree for a square block, recursing through four quadrants.
                /// Quadrants that start outside the picture are skipped.
                /// </summary>
                private void EncodeQuadtree(int x, int y, int log2Size, int depth)
                {
                        bool insidePicture = x + (1 << log2Size) <= _sps.PicWidthInLumaSamples && y + (1 << log2Size) <= _sps.PicHeightInLumaSamples;
                        bool canSplit = log2Size > _sps.Log2MinCbSizeY;
                        bool split = ChooseSplit(x, y, log2Size, insidePicture, canSplit);

                        // Outside the picture or at the minimum CB size the split flag is not
                        // coded: the decoder infers a split in the first case and no split in the
                        // second.
                        if (insidePicture && canSplit)
                                _cabac.EncodeBin(2 + SplitContext(x, y, depth), split ? 1 : 0);

                        if (!split)
                        {
                                EncodeCodingUnit(x, y, log2Size, depth);
                                return;
                        }
                        int half = 1 << (log2Size - 1);
                        EncodeQuadtree(x, y, log2Size - 1, depth + 1);
                        // Right and lower quadrants are coded only if their top-left corner lies
                        // inside the picture, in z-order.
                        if (x + half < _sps.PicWidthInLumaSamples)
                                EncodeQuadtree(x + half, y, log2Size - 1, depth + 1);
                        if (y + half < _sps.PicHeightInLumaSamples)
                                EncodeQuadtree(x, y + half, log2Size - 1, depth + 1);
                        if (x + half < _sps.PicWidthInLumaSamples && y + half < _sps.PicHeightInLumaSamples)
                                EncodeQuadtree(x + half, y + half, log2Size - 1, depth + 1);
                }

                /// <summary>
                /// Decides the split for a block. Blocks that cross the picture edge must split.
                /// The settings' size range forces a split above its maximum and stops one at or
                /// below its minimum.
                /// </summary>
                private bool ChooseSplit(int x, int y, int log2Size, bool insidePicture, bool canSplit)
                {
                        if (!canSplit) return false;
                        if (!insidePicture) return true;

                        if (log2Size > _settings.Log2MaxCodingBlockUsed) return true;
                        if (log2Size <= _settings.Log2MinCodingBlockUsed) return false;

                        // Between those bounds the decision comes from a real mode search at this
                        // size, so it reads reconstructed neighbours just as the CU coding that
                        // follows will.
                        int size = 1 << log2Size;
                        ChooseLumaMode(x, y, size);
                        // Splits when the best mode's mean squared error per sample exceeds the
                        // threshold. Example: QP 22 gives a threshold of 396, so an 8x8 block with
                        // error 30000 (about 469 per sample) splits.
                        bool split = _lastModeError / (size * size) > SplitThreshold;

                        // Kept only when the block will be coded at this size next, so
                        // EncodeCodingUnit reuses the mode.
                        if (!split) Remember(x, y, size);
                        return split;
                }

                private void Remember(int x, int y, int size)
                {
                        _rememberedX = x; _rememberedY = y; _rememberedSize = size; _rememberedMode = _lastMode;
                }

                /// <summary>
                /// Example: QP 22 gives 2^3 = 8, so 8 * 8 * 6 + 12 = 396; QP 28 gives 16, so 1548.
                /// </summary>
                private int SplitThreshold { get { double qp = Math.Pow(2, (_pps.InitQp - 4) / 6.0); return (int)(qp * qp * 6) + 12; } }

                // The number of available neighbours, left and above, coded deeper than this one: 0 - 2.
                private int SplitContext(int x, int y, int depth)
                {
                        int context = 0;
                        if (_availability.IsAvailable(x, y, x - 1, y) && _blocks.DepthAt(x - 1, y) > depth) context++;
                        if (_availability.IsAvailable(x, y, x, y - 1) && _blocks.DepthAt(x, y - 1) > depth) context++;
                        return context;
                }

                /// <summary>
                /// Codes one intra coding unit: partition, luma mode, chroma mode and transform
                /// tree.
                /// </summary>
                private void EncodeCodingUnit(int x, int y, int log2Size, int depth)
                {
                        int size = 1 << log2Size;
                        // At the minimum CB size the partition mode is coded. The 1 selects a
                        // single 2Nx2N partition.
                        if (log2Size == _sps.Log2MinCbSizeY) _cabac.EncodeBin(6, 1);

                        // Depth is recorded before coding, so later blocks see it in SplitContext.
                        _blocks.SetDepth(x, y, size, depth);
                        int lumaMode = ChooseLumaMode(x, y, size);
                        EncodeLumaMode(x, y, lumaMode);
                        _blocks.SetMode(x, y, size, lumaMode);
                        // A single 0 bin makes chroma derive its mode from luma, which
                        // EncodeTransformTree applies through IntraMode.ForChromaFormat.
                        if (!_sps.IsMonochrome) _cabac.EncodeBin(8, 0);

                        EncodeTransformTree(x, y, x, y, log2Size, 0, 0, lumaMode);
                }

                /// <summary>
                /// Returns the remembered mode once and clears it. Otherwise it runs a full search.
                /// </summary>
                private int ChooseLumaMode(int x, int y, int size)
                {
                        if (x == _rememberedX && y == _rememberedY && size == _rememberedSize)
                        {
                                _rememberedX = -1;
                                return _rememberedMode;
                        }
                        long start = PerfCounters.Start();
                        int mode = SearchLumaMode(x, y, size);
                        PerfCounters.Stop(6, start);
                        return mode;
                }

                /// <summary>
                /// Picks a luma mode by squared prediction error. It tries planar and DC, then
                /// every fourth angular mode from 2 to 34, then up to two modes either side of a
                /// best angular mode, then the three most-probable modes.
                /// </summary>
                private int SearchLumaMode(int x, int y, int size)
                {
                        var mostProbable = MostProbableModes(x, y);
                        _mostProbable0 = mostProbable[0]; _mostProbable1 = mostProbable[1]; _mostProbable2 = mostProbable[2];
                        // Example: lambda 50 and an 8x8 block give 4 * 50 * 64 / 256 = 50.
                        _discount = 4L * _lambda * size * size / 256;
                        _best = 1;
                        _bestCost = long.MaxValue;
                        _bestError = long.MaxValue;
                        for (int i = 0; i < _tried.Length; i++) _tried[i] = false;

                        // Reference samples are prepared once per block and shared by all the mode
                        // evaluations.
                        _intra.PrepareReferences(0, x, y, size);

                        Evaluate(x, y, size, 0);
                        Evaluate(x, y, size, 1);
                        for (int i = 2; i <= 34; i += 4) Evaluate(x, y, size, i);

                        // Refinement happens only when an angular mode won the first pass; planar
                        // and DC have no neighbours to refine.
                        if (_best >= 2)
                        {
                                int anchor = _best;
                                for (int delta = -2; delta <= 2; delta++)
                                {
                                        int mode = anchor + delta;
                                        if (mode >= 2 && mode <= 34) Evaluate(x, y, size, mode);
                                }
                        }
                        Evaluate(x, y, size, _mostProbable0);
                        Evaluate(x, y, size, _mostProbable1);
                        Evaluate(x, y, size, _mostProbable2);

                        _lastModeError = _bestError;
                        _lastMode = _best;
                        return _best;
                }

                /// <summary>
                /// Tests one mode against the best so far. A most-probable mode is judged by its
                /// error minus the discount.
                /// </summary>
                private void Evaluate(int x, int y, int size, int mode)
                {
                        if (_tried[mode]) return;
                        _tried[mode] = true;
                        _intra.PredictPrepared(0, x, y, size, mode);
                        bool mostProbable = mode == _mostProbable0 || mode == _mostProbable1 || mode == _mostProbable2;
                        // The first mode evaluated has no limit and so is always accepted. Later
                        // modes must beat the best cost; a most-probable mode may exceed it by up
                        // to the discount.
                        long limit = _bestCost == long.MaxValue ? long.MaxValue : _bestCost + (mostProbable ? _discount : 0);
                        long error = PredictionError(x, y, size, limit);
                        // Once the partial sum reaches the limit, the mode is rejected without
                        // finishing the error.
                        if (error >= limit) return;
                        _bestCost = mostProbable ? error - _discount : error;
                        _bestError = error;
                        _best = mode;
                }

                /// <summary>
                /// Sums squared luma differences between the source and the reconstruction plane,
                /// which by now holds the candidate prediction.
                /// </summary>
                private long PredictionError(int x, int y, int size, long limit)
                {
                        ushort[] source = _source.Y, reconstruction = _reconstruction.Y;
                        int stride = _reconstruction.StrideY;
                        long sum = 0;
                        for (int row = 0; row < size; row++)
                        {
                                int offset = (y + row) * stride + x;
                                for (int column = 0; column < size; column++)
                                {
                                        int difference = source[offset + column] - reconstruction[offset + column];
                                        sum += (long)difference * difference;
                                }
                                // Checked once per row: once the sum reaches the limit, the rest
                                // is skipped, and the partial sum is enough for the caller to
                                // reject.
                                if (sum >= limit) return sum;
                        }
                        return sum;
                }

                /// <summary>
                /// Codes the luma mode either as an index into the most-probable list or as a 5-bit
                /// remainder.
                /// </summary>
                private void EncodeLumaMode(int x, int y, int mode)
                {
                        int[] candidates = MostProbableModes(x, y);
                        int index = -1;
                        for (int i = 0; i < 3; i++)
                        {
                                if (candidates[i] == mode)
                                {
                                        index = i;
                                        break;
                                }
                        }
                        if (index >= 0)
                        {
                                _cabac.EncodeBin(7, 1);
                                // Index 0 is one bypass bin 0. Index 1 is 10, and index 2 is 11.
                                _cabac.EncodeBypass(index != 0 ? 1 : 0);
                                if (index != 0) _cabac.EncodeBypass(index == 2 ? 1 : 0);
                                return;
                        }
                        // Removing the three candidates leaves 32 modes, which fit the 5-bit code.
                        _cabac.EncodeBin(7, 0);
                        int[] sorted = new int[3];
                        Array.Copy(candidates, sorted, 3);
                        Array.Sort(sorted);
                        // Each candidate below the mode lowers it by one, taken from the largest
                        // candidate down. Example: candidates 0, 1, 26 and mode 10 give 8; a
                        // decoder stepping 8 up past 0 and 1 gets 10 again.
                        int remaining = mode;
                        for (int i = 2; i >= 0; i--)
                        {
                                if (remaining > sorted[i]) remaining--;
                        }
                        _cabac.EncodeBypassBits(remaining, 5);
                }

                /// <summary>
                /// Builds three distinct most-probable modes from the left and upper neighbours'
                /// modes.
                /// </summary>
                private int[] MostProbableModes(int x, int y)
                {
                        int left = NeighbourMode(x, y, x - 1, y, false);
                        int above = NeighbourMode(x, y, x, y - 1, true);
                        if (left == above)
                        {
                                // Both neighbours planar or DC: planar, DC and mode 26.
                                if (left < 2)
                                {
                                        _candidates[0] = 0;
                                        _candidates[1] = 1;
                                        _candidates[2] = 26;
                                }
                                else
                                {
                                        // A shared angular mode brings its two adjacent angles,
                                        // wrapping within 2 - 34. Example: 10 gives 10, 9, 11; 2
                                        // gives 2, 33, 3.
                                        _candidates[0] = left;
                                        _candidates[1] = 2 + (left + 29) % 32;
                                        _candidates[2] = 2 + (left - 2 + 1) % 32;
                                }
                        }
                        else
                        {
                                _candidates[0] = left;
                                _candidates[1] = above;
                                // The third candidate is the first of planar, DC or 26 that
                                // neither neighbour already uses.
                                if (left != 0 && above != 0) _candidates[2] = 0;
                                else if (left != 1 && above != 1) _candidates[2] = 1;
                                else _candidates[2] = 26;
                        }
                        return _candidates;
                }

                /// <summary>
                /// Returns DC (1) for a neighbour that is unavailable, or one that lies above the
                /// current CTB row; otherwise it returns the mode stored in the block map.
                /// </summary>
                private int NeighbourMode(int x, int y, int neighbourX, int neighbourY, bool above)
                {
                        if (!_availability.IsAvailable(x, y, neighbourX, neighbourY)) return 1;
                        // Limits the upper neighbour to the current CTB row, so mode derivation
                        // doesn't reach into the row above.
                        if (above && neighbourY < (y >> _sps.Log2CtbSizeY) << _sps.Log2CtbSizeY) return 1;
                        return _blocks.ModeAt(neighbourX, neighbourY);
                }

                /// <summary>
                /// Maps a chroma component (1 or 2) and half (0 or 1) to slots 0 - 3: Cb top, Cb
                /// bottom, Cr top, Cr bottom.
                /// </summary>
                private static int ChromaSlot(int component, int half)
                {
                        return (component - 1) * 2 + half;
                }

                /// <summary>
                /// At 4:2:2 a square luma block pairs with two square chroma blocks stacked
                /// vertically; other formats use one.
                /// </summary>
                private int ChromaBlocks
                {
                        get { return _sps.ChromaFormatIdc != 2 ? 1 : 2; }
                }

                /// <summary>
                /// True where the residual scan depends on the intra mode: all 4x4 blocks, and 8x8
                /// blocks for luma or at 4:4:4. Elsewhere -1 is passed to ResidualWriter.
                /// </summary>
                private bool ScanMode(int component, int log2Size)
                {
                        return log2Size == 2 || (log2Size == 3 && (component == 0 || _sps.ChromaFormatIdc == 3));
                }

                /// <summary>
                /// Predicts, quantises and reconstructs every chroma block of a transform node,
                /// leaving levels and non-zero flags in their slots for later writing.
                /// </summary>
                private void PrepareChroma(int chromaX, int chromaY, int chromaLog2, int chromaMode)
                {
                        int blocks = ChromaBlocks;
                        for (int component = 1; component <= 2; component++)
                        {
                                for (int half = 0; half < blocks; half++)
                                {
                                        int slot = ChromaSlot(component, half);
                                        int y = chromaY + (half << chromaLog2);
                                        // The lower 4:2:2 half is predicted after the upper half
                                        // is reconstructed, so it can predict from those samples.
                                        _intra.Predict(component, chromaX, y, 1 << chromaLog2, chromaMode);
                                        _chromaAny[slot] = QuantiseInto(_coefficients2[slot], component, chromaX, y, chromaLog2, false);
                                        // A block with no non-zero levels keeps the prediction as
                                        // its reconstruction.
                                        if (_chromaAny[slot]) { Buffer.BlockCopy(_coefficients2[slot], 0, _reconstructing, 0, (1 << (2 * chromaLog2)) * sizeof(int)); ReconstructFrom(_reconstructing, component, chromaX, y, chromaLog2, false); }
                                }
                        }
                }

                private bool Quantise(int component, int x, int y, int log2Size, bool useDst)
                {
                        return QuantiseInto(_coefficients, component, x, y, log2Size, useDst);
                }

                /// <summary>
                /// Turns the source-minus-prediction residual of one block into quantised levels in
                /// the target. It returns whether any level is non-zero, which becomes the
                /// coded-block flag.
                /// </summary>
                private bool QuantiseInto(int[] target, int component, int x, int y, int log2Size, bool useDst)
                {
                        long start = PerfCounters.Start();
                        bool any = QuantiseIntoCore(target, component, x, y, log2Size, useDst);
                        PerfCounters.Stop(7, start);
                        return any;
                }

                private bool QuantiseIntoCore(int[] target, int component, int x, int y, int log2Size, bool useDst)
                {
                        int size = 1 << log2Size;
                        // The reconstruction plane holds the prediction here, so the differences
                        // are the residual to code.
                        ushort[] source = _source.GetPlane(component), reconstruction = _reconstruction.GetPlane(component);
                        int stride = _reconstruction.GetStride(component);
                        for (int row = 0; row < size; row++)
                        {
                                int offset = (y + row) * stride + x;
                                for (int column = 0; column < size; column++) target[row * size + column]
                                                = source[offset + column] - reconstruction[offset + column];
                        }
                        int bitDepth = _reconstruction.GetBitDepth(component);
                        ForwardTransform.Transform(target, size, bitDepth, useDst, _scratch, _butterfly);
                        // Also stores the non-zero extent for this component, which the matching
                        // reconstruction reads.
                        return ForwardTransform.Quantise(target, size, bitDepth, QuantiserFor(component), out _nonZeroWidth[component], out _nonZeroHeight[component]);
                }

                private void Reconstruct(int component, int x, int y, int log2Size, bool useDst)
                {
                        ReconstructFrom(_coefficients, component, x, y, log2Size, useDst);
                }

                private void ReconstructChroma(int component, int x, int y, int log2Size)
                {
                        ReconstructFrom(_coefficients2[component - 1], component, x, y, log2Size, false);
                }

                /// <summary>
                /// Dequantises and inverse-transforms the levels in place, then adds the result to
                /// the prediction in the reconstruction plane. The levels array is consumed.
                /// </summary>
                private void ReconstructFrom(int[] levels, int component, int x, int y, int log2Size, bool useDst)
                {
                        long start = PerfCounters.Start();
                        ReconstructFromCore(levels, component, x, y, log2Size, useDst);
                        PerfCounters.Stop(9, start);
                }

                private void ReconstructFromCore(int[] levels, int component, int x, int y, int log2Size, bool useDst)
                {
                        int size = 1 << log2Size, bitDepth = _reconstruction.GetBitDepth(component);
                        int nzw = _nonZeroWidth[component], nzh = _nonZeroHeight[component];
                        // Dequantises with the same QP that quantisation used, via QuantiserFor.
                        InverseTransform.Dequantise(levels, size, bitDepth,
                                        QuantiserFor(component), _sps.ScalingList, false, log2Size - 2, component, false, nzw, nzh);
                        InverseTransform.Transform(levels, size, bitDepth, useDst, _scratch, _accumulator, false, nzw, nzh);

                        ushort[] plane = _reconstruction.GetPlane(component);
                        // Sums are clipped to the sample range; example: 8-bit gives max 255, so a
                        // sum of 260 stores 255 and -3 stores 0.
                        int stride = _reconstruction.GetStride(component), max = (1 << bitDepth) - 1;
                        for (int row = 0; row < size; row++)
                        {
                                int offset = (y + row) * stride + x;
                                for (int column = 0; column < size; column++)
                                {
                                        int value = plane[offset + column] + levels[row * size + column];
                                        plane[offset + column] = (ushort)(value < 0 ? 0 : value > max ? max : value);
                                }
                        }
                }

                /// <summary>
                /// Luma uses the picture QP. Chroma adds its PPS offset, clamps to 0 - 57, and maps
                /// through the chroma QP table for the format.
                /// </summary>
                private int QuantiserFor(int component)
                {
                        if (component == 0) return _pps.InitQp;
                        int offset = component == 1 ? _pps.CbQpOffset : _pps.CrQpOffset;
                        int qp = _pps.InitQp + offset;
                        if (qp < 0) qp = 0; else if (qp > 57) qp = 57;
                        return HevcTables.ChromaQp(qp, _sps.ChromaFormatIdc);
                }

                /// <summary>
                /// Codes a transform tree node. The tree splits only where the node exceeds the
                /// maximum transform size. Leaves predict, quantise and write luma; chroma is
                /// prepared at the node that carries it.
                /// </summary>
                private void EncodeTransformTree(int x, int y, int baseX, int baseY, int log2Size, int depth, int blockIndex, int lumaMode)
                {
                        bool mustSplit = log2Size > _sps.Log2MaxTrafoSize;
                        bool mayCoin = log2Size <= _sps.Log2MaxTrafoSize && log2Size > _sps.Log2MinTrafoSize
                                        && depth < _sps.MaxTransformHierarchyDepthIntra;
                        bool split = mustSplit;

                        // A node that may choose a split never has to split, so this flag is
                        // always written as 0.
                        if (mayCoin)
                        {
                                _cabac.EncodeBin(14 - log2Size, split ? 1 : 0);
                        }
                        // A node carries chroma flags if the picture has chroma and the node is
                        // larger than 4x4, or the format is 4:4:4.
                        bool carries = !_sps.IsMonochrome &&
                                (log2Size > 2 || _sps.ChromaFormatIdc == 3);
                        if (carries)
                        {
                                // Splitting at 4:2:2 is refused by throwing, so such settings fail
                                // rather than produce a stream.
                                if (_sps.ChromaFormatIdc == 2 && split) throw new NotSupportedException("A split transform tree at 4:2:2 is not something this encoder writes.");
                                int chromaMode = IntraMode.ForChromaFormat(lumaMode, _sps.ChromaFormatIdc);
                                // Chroma block size: half the luma size except at 4:4:4, never
                                // below 4x4. Example: a 16x16 luma node at 4:2:0 gives 8x8.
                                int chromaLog2 = Math.Max(2, log2Size - (_sps.ChromaFormatIdc == 3 ? 0 : 1));
                                // A split node whose children carry their own chroma codes cbf 1,
                                // so each child codes and reconstructs its own chroma residual.
                                if (split && (log2Size > 3 || _sps.ChromaFormatIdc == 3))
                                        for (int slot = 0; slot < _chromaAny.Length; slot++) _chromaAny[slot] = true;
                                else
                                        PrepareChroma(x / _reconstruction.SubWidthC, y / _reconstruction.SubHeightC, chromaLog2, chromaMode);
                                // A chroma flag is coded only at the root or under a parent whose
                                // flag for that component was 1; otherwise it is 0 with nothing
                                // coded.
                                int halves = ChromaBlocks;
                                for (int component = 1; component <= 2; component++)
                                {
                                        bool parentCrossed = depth == 0 || (component == 1 ? _cbfCb[depth - 1] : _cbfCr[depth - 1]);
                                        for (int half = 0; half < halves; half++)
                                        {
                                                int slot = ChromaSlot(component, half);
                                                if (parentCrossed)
                                                _cabac.EncodeBin(14 + depth, _chromaAny[slot] ? 1 : 0);
                                        else
                                                _chromaAny[slot] = false;
                                        }
                                        // Only the first half's flag is kept as the parent value
                                        // for children.
                                        if (component == 1) _cbfCb[depth] = _chromaAny[ChromaSlot(1, 0)];
                                        else _cbfCr[depth] = _chromaAny[ChromaSlot(2, 0)];
                                }
                        }
                        else if (log2Size == 2 && depth > 0)
                        {
                                // 4x4 nodes below the chroma level inherit their parent's flags,
                                // since chroma for them was prepared at the parent.
                                _cbfCb[depth] = _cbfCb[depth - 1];
                                _cbfCr[depth] = _cbfCr[depth - 1];
                        }
                        // Children reuse this node's position as their base, and the block index
                        // tells the fourth child, which writes the shared chroma.
                        if (mustSplit)
                        {
                                int half = 1 << (log2Size - 1);
                                EncodeTransformTree(x, y, x, y, log2Size - 1, depth + 1, 0, lumaMode);
                                EncodeTransformTree(x + half, y, x, y, log2Size - 1, depth + 1, 1, lumaMode);
                                EncodeTransformTree(x, y + half, x, y, log2Size - 1, depth + 1, 2, lumaMode);
                                EncodeTransformTree(x + half, y + half, x, y, log2Size - 1, depth + 1, 3, lumaMode);
                                return;
                        }
                        // Luma is predicted and coded at the transform size, not the CU size.
                        _blocks.MarkTransformEdges(x, y, 1 << log2Size);
                        _intra.Predict(0, x, y, 1 << log2Size, lumaMode);
                        // 4x4 luma blocks use the DST, the others the DCT.
                        bool dst = log2Size == 2;
                        bool any = Quantise(0, x, y, log2Size, dst);
                        // The luma flag's context depends on whether this is the tree root.
                        _cabac.EncodeBin(12 + (depth == 0 ? 1 : 0), any ? 1 : 0);
                        if (any)
                        {
                                long residualStart = PerfCounters.Start();
                                _residual.Write(_coefficients, log2Size, 0, ScanMode(0, log2Size) ? lumaMode : -1);
                                PerfCounters.Stop(8, residualStart);
                                Reconstruct(0, x, y, log2Size, dst);
                        }
                        // Chroma was already reconstructed in PrepareChroma. Here its levels are
                        // only written after luma, as the syntax orders them.
                        if (_sps.IsMonochrome) return;
                        // With 4x4 luma below 4:4:4, the chroma prepared by the parent is written
                        // once, after the fourth child.
                        if (!(log2Size > 2 || _sps.ChromaFormatIdc == 3) && blockIndex != 3) return;

                        int level = Math.Max(2, log2Size - (_sps.ChromaFormatIdc == 3 ? 0 : 1));
                        int mode = IntraMode.ForChromaFormat(lumaMode, _sps.ChromaFormatIdc);
                        int components = ChromaBlocks;
                        // Writes each slot flagged non-zero, using the slot's own levels and the
                        // chroma mode for its scan.
                        for (int component = 1; component <= 2; component++)
                        {
                                for (int half = 0; half < components; half++)
                                {
                                        int sizeX = ChromaSlot(component, half);
                                        if (_chromaAny[sizeX])
                                        {
                                                long residualStart = PerfCounters.Start();
                                                _residual.Write(_coefficients2[sizeX], level, component, ScanMode(component, level) ? mode : -1);
                                                PerfCounters.Stop(8, residualStart);
                                        }
                                }
                        }
                }
        }
}
