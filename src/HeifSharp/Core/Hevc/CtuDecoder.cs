/*
 * Parses one coding tree block at a time from an arithmetic decoder and reconstructs its intra
 * predicted samples into the shared picture. BeginSlice must run before DecodeCtu, so that the
 * slice header, arithmetic decoder and residual reader exist and the QP values start from the
 * slice QP. Each CTB first reads its SAO parameters, then walks the coding quadtree down to coding
 * units, reads their intra modes, and walks the transform tree to transform units. At each
 * transform unit the block is predicted, its residual is read, scaled and inverse transformed, and
 * the result is added. The BlockMap records depth, mode, QP and lossless flag per area, and later
 * blocks read it back for contexts, most probable modes and QP prediction, so decoding order
 * matters.
 */
using System;
using HeifSharp.Core.Hevc.Tables;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Decodes the syntax of a single coding tree unit and reconstructs its samples.
    /// </summary>
    internal sealed class CtuDecoder
    {
        private readonly SequenceParameterSet _sps;
        private readonly PictureParameterSet _pps;
        private readonly YuvPicture _picture;
        private readonly NeighbourAvailability _availability;
        private readonly IntraPrediction _intra;
        /// <summary>
        /// Set by BeginSlice and null until then, so DecodeCtu must not run first.
        /// </summary>
        private CabacDecoder _cabac;
        private ResidualCoding _residual;
        private SliceHeader _slice;
        // Scratch buffers reused for every transform block: the levels and residual of a block,
        // the intermediate matrix between the two transform passes, and one row of sums.
        private readonly int[] _coefficients = new int[1024];
        private readonly int[] _scratch = new int[1024];
        private readonly int[] _accumulator = new int[32];
        /// <summary>
        /// Holds depth, intra mode, QP and lossless flag for the whole picture. Neighbour lookups
        /// read it back, and it is exposed through Blocks.
        /// </summary>
        private readonly BlockMap _blocks;
        /// <summary>
        /// Reused for every CTB: reset, filled by ReadSao, then passed to Sao.Set.
        /// </summary>
        private readonly SaoCtbParameters _saoScratch = new SaoCtbParameters();
        /// <summary>
        /// Holds the four SAO offsets of one component, first as magnitudes and then signed, before
        /// scaling.
        /// </summary>
        private readonly int[] _saoOffsets = new int[4];
        /// <summary>
        /// Holds the prev_intra_luma_pred flags at index jy*2+jx. Without an intra split only index
        /// 0 is used.
        /// </summary>
        private readonly bool[] _previousIntraFlags = new bool[4];
        /// <summary>
        /// Holds the chroma modes at the same indices. Only 4:4:4 with an intra split fills more
        /// than index 0.
        /// </summary>
        private readonly int[] _chromaModes = new int[4];
        /// <summary>
        /// Holds the three most probable luma modes. Each ReadLumaMode call rebuilds this array and
        /// sorts it in place.
        /// </summary>
        private readonly int[] _modeCandidates = new int[3];
        /// <summary>
        /// Marks a lossless coding unit, whose residual levels are added without scaling or
        /// transform.
        /// </summary>
        private bool _cuTransquantBypass;
        /// <summary>
        /// True for a minimum size coding unit split into four prediction blocks. It also forces
        /// the first transform split.
        /// </summary>
        private bool _intraSplit;
        private int _maxTrafoDepth;
        private int _cuQpDelta;
        /// <summary>
        /// Cleared at each quantisation group start and set once cu_qp_delta is read, so the delta
        /// is read at most once per group.
        /// </summary>
        private bool _cuQpDeltaCoded;
        private int _currentQpY;
        /// <summary>
        /// Holds the QP of the most recent coding unit in decode order. It is the fallback
        /// predictor for neighbours outside the CTB.
        /// </summary>
        private int _previousQpY;
        /// <summary>
        /// The rounded average of the neighbour QPs, computed when the quantisation group starts.
        /// </summary>
        private int _predictedQpY;
        /// <summary>
        /// Stores the origin and size of the current coding unit, so a QP delta read inside its
        /// transform tree can restamp the whole unit.
        /// </summary>
        private int _cuX;
        private int _cuY;
        private int _cuSize;
        private int _traceBlocks;

        /// <summary>
        /// IntraPrediction gets the same picture and availability objects, so predictions read the
        /// samples this class reconstructs.
        /// </summary>
        public CtuDecoder(
            SequenceParameterSet sps, 
            PictureParameterSet pps, 
            YuvPicture picture, 
            NeighbourAvailability availability, 
            SaoParameters sao)
        {
            _sps = sps;
            _pps = pps;
            _picture = picture;
            _availability = availability;
            Sao = sao;
            _intra = new IntraPrediction(sps, pps, picture, availability);
            // Sized in luma samples for the whole picture, so its state carries across CTB and
            // slice boundaries.
            _blocks = new BlockMap(sps.PicWidthInLumaSamples, sps.PicHeightInLumaSamples);
        }

        public BlockMap Blocks
        {
            get { return _blocks; }
        }

        public SaoParameters Sao { get; private set; }

        /// <summary>
        /// Must run before any DecodeCtu of the slice. It binds the arithmetic decoder, builds a
        /// residual reader over it, and seeds all three QP values with the slice QP.
        /// </summary>
        public void BeginSlice(SliceHeader slice, CabacDecoder cabac)
        {
            _slice = slice;
            _cabac = cabac;
            _residual = new ResidualCoding(cabac, _sps, _pps);
            _previousQpY = slice.SliceQpY;
            _currentQpY = slice.SliceQpY;
            _predictedQpY = slice.SliceQpY;
        }

        /// <summary>
        /// Restarts the quantisation parameter prediction from the slice value.
        /// </summary>
        public void ResetQuantiserPrediction()
        {
            // Seeds the QP values as BeginSlice does, but leaves the decoder and residual reader
            // bound.
            _previousQpY = _slice.SliceQpY;
            _currentQpY = _slice.SliceQpY;
            _predictedQpY = _slice.SliceQpY;
        }

        public void DecodeCtu(int ctbAddress)
        {
            // Converts a raster address to a luma sample origin. With 10 CTBs per row and 64x64
            // CTBs, address 23 is column 3, row 2, so x = 192 and y = 128.
            int x = (ctbAddress % _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;
            int y = (ctbAddress / _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;

            if (_slice.SaoLuma || _slice.SaoChroma)
            {
                // Passes CTB column and row rather than sample coordinates, because the merge
                // tests check the first column and first row.
                ReadSao(ctbAddress, x >> _sps.Log2CtbSizeY, y >> _sps.Log2CtbSizeY);
            }

            if (DecodeTrace.Enabled)
            {
                SaoCtbParameters s = Sao[ctbAddress];
                DecodeTrace.Add(string.Format(
                    "  ctb {0} at {1},{2} sao=({3},{4},{5}) after-sao-byte={6}",
                    ctbAddress, x, y, s.Type[0], s.Type[1], s.Type[2], _cabac.Position));
            }
            // The whole CTB is the root of the coding quadtree, at depth 0.
            DecodeQuadtree(x, y, _sps.Log2CtbSizeY, 0);
        }

        /// <summary>
        /// Reads the left merge flag first, and the up merge flag only when left is not merged. A
        /// merge copies every component from that neighbour and reads nothing more.
        /// </summary>
        private void ReadSao(int ctbAddress, int rx, int ry)
        {
            SaoCtbParameters parameters = _saoScratch;
            // Cleared so that components skipped below keep their reset values.
            parameters.Reset();
            bool merge = false;
            bool mergeUp = false;
            // A merge candidate must lie in the picture and in the same slice and tile; otherwise
            // no flag is coded and merging stays off.
            if (rx > 0 && SameSliceAndTile(ctbAddress, ctbAddress - 1))
            {
                merge = _cabac.DecodeBin(0) != 0;
            }
            if (!merge && ry > 0 && SameSliceAndTile(ctbAddress, ctbAddress - _sps.PicWidthInCtbsY))
            {
                mergeUp = _cabac.DecodeBin(0) != 0;
            }
            if (merge)
            {
                Sao.CopyFrom(ctbAddress, ctbAddress - 1);
                return;
            }
            if (mergeUp)
            {
                Sao.CopyFrom(ctbAddress, ctbAddress - _sps.PicWidthInCtbsY);
                return;
            }

            // Monochrome pictures loop over luma only.
            int component = _sps.IsMonochrome ? 1 : 3;
            // Sets the cap for the truncated unary offset magnitudes. At 8 bits the cap is (1 <<
            // 3) - 1 = 7, and depths of 10 or more give 31.
            int offsetMax = (1 << (Math.Min(_sps.BitDepthY, 10) - 5)) - 1;
            for (int c = 0; c < component; c++)
            {
                // Skips a component whose SAO the slice disabled, leaving its type at the reset
                // value.
                if (c == 0 && !_slice.SaoLuma || c > 0 && !_slice.SaoChroma)
                {
                    continue;
                }
                int saoType;
                // Luma and Cb read their own type; Cr reuses the Cb type.
                if (c < 2)
                {
                    // The first bin is context coded, and 0 means off. Otherwise a bypass bin
                    // picks 1 (band offset) or 2 (edge offset).
                    saoType = _cabac.DecodeBin(1) == 0
                        ? 0 : (_cabac.DecodeBypass() == 0 ? 1 : 2);
                }
                else
                {
                    saoType = parameters.Type[1];
                }
                parameters.Type[c] = (byte)saoType;
                if (saoType == 0)
                {
                    continue;
                }
                int[] offset = _saoOffsets;
                for (int i = 0; i < 4; i++)
                {
                    int v = 0;
                    // Counts one bins up to offsetMax; reaching the cap ends the code with no
                    // terminating zero. With cap 7, the bins 1110 give 3.
                    while (v < offsetMax && _cabac.DecodeBypass() != 0)
                    {
                        v++;
                    }
                    offset[i] = v;
                }
                // Band offset reads a sign bin only for each nonzero magnitude, then a 5-bit
                // starting band.
                if (saoType == 1)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (offset[i] != 0 && _cabac.DecodeBypass() != 0)
                        {
                            offset[i] = -offset[i];
                        }
                    }
                    parameters.BandPosition[c] = (byte)_cabac.DecodeBypassBits(5);
                }
                else
                {
                    // Edge offset signs are fixed: the first two categories are positive and the
                    // last two negative.
                    offset[2] = -offset[2];
                    offset[3] = -offset[3];
                    if (c < 2)
                    {
                        // Luma and Cb each read a 2-bit edge class, and Cr copies the Cb class.
                        parameters.EdgeClass[c] = (byte)_cabac.DecodeBypassBits(2);
                    }
                    else
                    {
                        parameters.EdgeClass[2] = parameters.EdgeClass[1];
                    }
                }
                // Scales by the PPS shift; a magnitude of 3 with shift 1 becomes 6.
                int shift = c == 0 ? _pps.Log2SaoOffsetScaleLuma : _pps.Log2SaoOffsetScaleChroma;
                for (int i = 0; i < 4; i++)
                {
                    parameters.Offsets[c][i] = offset[i] << shift;
                }
            }
            Sao.Set(ctbAddress, parameters);
        }

        /// <summary>
        /// Converts both CTB addresses to their luma sample origins and asks the availability map
        /// whether b may be referenced from a.
        /// </summary>
        private bool SameSliceAndTile(int a, int b)
        {
            int ax = (a % _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;
            int ay = (a / _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;
            int bx = (b % _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;
            int by = (b / _sps.PicWidthInCtbsY) << _sps.Log2CtbSizeY;
            return _availability.IsAvailable(ax, ay, bx, by);
        }

        /// <summary>
        /// Recurses in z-order (top left, top right, bottom left, bottom right), which is the order
        /// the bitstream codes the quarters.
        /// </summary>
        private void DecodeQuadtree(int x, int y, int log2Size, int depth)
        {
            bool split;
            // split_cu_flag is coded only when the block lies wholly inside the picture and can
            // still shrink.
            if (x + (1 << log2Size) <= _sps.PicWidthInLumaSamples
                && y + (1 << log2Size) <= _sps.PicHeightInLumaSamples
                && log2Size > _sps.Log2MinCbSizeY)
            {
                // The context is 2 plus a count of 0 to 2, adding one for each usable neighbour
                // with greater depth.
                split = _cabac.DecodeBin(2 + SplitContext(x, y, depth)) != 0;
            }
            else
            {
                // The split is inferred here. A block crossing the picture edge keeps splitting
                // down to the minimum size, and a minimum size block never splits.
                split = log2Size > _sps.Log2MinCbSizeY;
            }

            // A node at least as large as the quantisation group opens a new group. With 64x64
            // CTBs and DiffCuQpDeltaDepth 1, every node of 32x32 or larger starts one.
            if (_pps.CuQpDeltaEnabled && log2Size >= _sps.Log2CtbSizeY - _pps.DiffCuQpDeltaDepth)
            {
                // Runs before the children are decoded, so every coding unit smaller than the
                // group shares one predictor.
                BeginQuantisationGroup(x, y);
            }

            if (!split)
            {
                DecodeCodingUnit(x, y, log2Size, depth);
                return;
            }
            int half = 1 << (log2Size - 1);
            int x1 = x + half;
            int y1 = y + half;
            DecodeQuadtree(x, y, log2Size - 1, depth + 1);
            // Only quarters whose top left corner lies inside the picture are decoded; the others
            // are not coded at all.
            if (x1 < _sps.PicWidthInLumaSamples)
            {
                DecodeQuadtree(x1, y, log2Size - 1, depth + 1);
            }
            if (y1 < _sps.PicHeightInLumaSamples)
            {
                DecodeQuadtree(x, y1, log2Size - 1, depth + 1);
            }
            if (x1 < _sps.PicWidthInLumaSamples && y1 < _sps.PicHeightInLumaSamples)
            {
                DecodeQuadtree(x1, y1, log2Size - 1, depth + 1);
            }
        }

        /// <summary>The split is more likely for blocks whose neighbours were themselves split.</summary>
        private int SplitContext(int x, int y, int depth)
        {
            int context = 0;
            // A neighbour counts only when availability allows referencing it and its stored depth
            // exceeds this node's depth.
            if (_availability.IsAvailable(x, y, x - 1, y) && DepthAt(x - 1, y) > depth)
            {
                context++;
            }
            if (_availability.IsAvailable(x, y, x, y - 1) && DepthAt(x, y - 1) > depth)
            {
                context++;
            }
            return context;
        }

        /// <summary>
        /// The block map is stamped with depth and lossless flag before the modes are read, so
        /// later neighbour lookups see this unit.
        /// </summary>
        private void DecodeCodingUnit(int x, int y, int log2Size, int depth)
        {
            int size = 1 << log2Size;
            // cu_transquant_bypass_flag is coded only when the PPS enables it; otherwise it is
            // false.
            _cuTransquantBypass = _pps.TransquantBypassEnabled
                && _cabac.DecodeBin(5) != 0;
            _intraSplit = false;
            if (log2Size == _sps.Log2MinCbSizeY)
            {
                // part_mode is coded only at the minimum size, and a bin value of 0 selects four
                // NxN prediction blocks.
                _intraSplit = _cabac.DecodeBin(6) == 0;
            }
            SetDepth(x, y, size, depth);
            SetTransquantBypass(x, y, size, _cuTransquantBypass);

            _cuX = x;
            _cuY = y;
            _cuSize = size;
            // Stamps the unit with the predictor plus any delta already read in this group. A
            // delta read later inside this unit restamps it.
            ApplyQp(x, y, size);

            // pcm_flag is a terminate bin, read only when PCM is enabled, the partition is 2Nx2N
            // and the size lies in the PCM range.
            if (_sps.PcmEnabled && !_intraSplit
                && log2Size >= _sps.Log2MinPcmCbSizeY && log2Size <= _sps.Log2MaxPcmCbSizeY
                && _cabac.DecodeTerminate() != 0)
            {
                // PCM units raise HeifFormatException, which ends the decode.
                ReadPcmSamples(x, y, log2Size);
                return;
            }

            // The coding unit is one prediction block, or four quarters when intra_split_flag is
            // set. All the flags come first, then the mode of each block.
            int subSize = _intraSplit ? 2 : 1;
            // Gives the side of each prediction block; an 8x8 unit with an intra split has four
            // 4x4 blocks.
            int unit = size / subSize;
            var flags = _previousIntraFlags;
            for (int jy = 0; jy < subSize; jy++)
            {
                for (int jx = 0; jx < subSize; jx++)
                {
                    // Flags are stored at jy*2+jx, so the split case fills indices 0 to 3 in
                    // z-order.
                    flags[jy * 2 + jx] = _cabac.DecodeBin(7) != 0;
                }
            }
            for (int jy = 0; jy < subSize; jy++)
            {
                for (int jx = 0; jx < subSize; jx++)
                {
                    int sx = x + jx * unit;
                    int sy = y + jy * unit;
                    int luma = ReadLumaMode(
                        sx, sy, flags[jy * 2 + jx]);
                    // Each mode is stored before the next quarter is read, so that quarter sees
                    // this one as its left or upper neighbour.
                    SetIntraMode(sx, sy, unit, luma);
                }
            }

            int chromaMode = 0;

            // Only 4:4:4 codes a chroma mode per quarter. Other formats code one mode for the
            // unit, derived from the first quarter's luma mode.
            int chromaCount = _sps.ChromaFormatIdc == 3 ? subSize : 1;
            if (!_sps.IsMonochrome)
            {
                for (int jy = 0; jy < chromaCount; jy++)
                {
                    for (int jx = 0; jx < chromaCount; jx++)
                    {
                        int sx = x + jx * unit;
                        int sy = y + jy * unit;
                        int luma = ModeAt(sx, sy);
                        int m = ReadChromaMode(luma);
                        _chromaModes[jy * 2 + jx] = m;
                        if (jx == 0 && jy == 0)
                        {
                            // The transform tree uses this first chroma mode, unless the 4:4:4
                            // split path supplies a mode per quarter.
                            chromaMode = m;
                        }
                    }
                }
            }
            if (DecodeTrace.Enabled)
            {
                DecodeTrace.Add(string.Format(
                    "    cu {0},{1} size={2} nxn={3} luma={4} chroma={5} qp={6} pred={7} delta={8} byte={9}",
                    x, y, size, _intraSplit ? 1 : 0, ModeAt(x, y), chromaMode,
                    _currentQpY, _predictedQpY, _cuQpDelta, _cabac.Position));
            }
            // An intra split forces the first transform split, so one extra level is allowed.
            _maxTrafoDepth = _sps.MaxTransformHierarchyDepthIntra + (_intraSplit ? 1 : 0);
            // The tree root covers the whole unit at depth 0, with all chroma flags clear and the
            // base coordinates equal to the unit origin.
            DecodeTransformTree(x, y, x, y, log2Size, 0, 0, chromaMode, default(ChromaFlags));
        }

        /// <summary>
        /// Resolves the bypass coded remainder of a luma prediction mode.
        /// <para>
        /// The three most probable modes are taken from the likely-mode list. When one of them is
        /// correct only a short code is needed, which is nearly always the case because neighbours
        /// tend to agree.
        /// </para>
        /// </summary>
        private int ReadLumaMode(int x, int y, bool useMostProbable)
        {
            // The left neighbour gives candidate A and the above neighbour gives candidate B.
            int modeA = NeighbourMode(x, y, x - 1, y, false);
            int modeB = NeighbourMode(x, y, x, y - 1, true);

            var candidates = _modeCandidates;
            // When the neighbours agree, a planar or DC pair uses the fixed list. An angular mode
            // gives itself and its two adjacent angles, wrapping within 2 to 34.
            if (modeA == modeB)
            {
                if (modeA < 2)
                {
                    // Planar, DC and one fixed angle direction.
                    candidates[0] = 0;
                    candidates[1] = 1;
                    candidates[2] = 26; // vertical
                }
                else
                {
                    candidates[0] = modeA;
                    // For modeA 26 this gives 2 + (55 % 32) = 25 and 2 + (25 % 32) = 27. For modeA
                    // 2 it gives 33 and 3.
                    candidates[1] = 2 + ((modeA + 29) % 32);
                    candidates[2] = 2 + ((modeA - 2 + 1) % 32);
                }
            }
            else
            {
                candidates[0] = modeA;
                candidates[1] = modeB;
                // The third candidate is the first of planar, DC and vertical not already taken by
                // A or B.
                if (modeA != 0 && modeB != 0)
                {
                    candidates[2] = 0;
                }
                else if (modeA != 1 && modeB != 1)
                {
                    candidates[2] = 1;
                }
                else
                {
                    candidates[2] = 26;
                }
            }

            int mode;
            if (useMostProbable)
            {
                // mpm_idx is truncated unary in bypass bins: 0 selects index 0, 10 selects index 1
                // and 11 selects index 2.
                int index = _cabac.DecodeBypass() == 0 ? 0 : (_cabac.DecodeBypass() == 0 ? 1 : 2);
                return candidates[index];
            }

            // rem_intra_luma_pred_mode takes five bypass bits, a value from 0 to 31.
            mode = _cabac.DecodeBypassBits(5);
            // The remainder counts the directions that are not in the likely list, in order, so
            // stepping past each one that is reached recovers the full mode number.
            System.Array.Sort(candidates);
            // The candidates must be in ascending order so that each increment can cross the later
            // ones. With candidates 0, 1, 26 and remainder 24, the mode steps to 25, then 26, then
            // 27.
            for (int i = 0; i < 3; i++)
            {
                if (mode >= candidates[i])
                {
                    mode++;
                }
            }
            return mode;
        }

        /// <summary>
        /// Taken from a block that has already been decoded, or defaulted to DC when there is no
        /// such block, which is the rule the standard gives for a block outside the picture, in a
        /// different slice, or above the current coding tree block.
        /// </summary>
        private int NeighbourMode(int x, int y, int neighbourX, int neighbourY, bool above)
        {
            // An unavailable neighbour counts as DC, mode 1.
            if (!_availability.IsAvailable(x, y, neighbourX, neighbourY))
            {
                return 1;
            }
            // An above neighbour in the previous CTB row also counts as DC, so modes from that row
            // are never read.
            if (above && neighbourY < (y >> _sps.Log2CtbSizeY) << _sps.Log2CtbSizeY)
            {
                return 1;
            }
            return ModeAt(neighbourX, neighbourY);
        }

        /// <summary>
        /// Returns the mode unchanged except for 4:2:2, where IntraMode.ForChromaFormat maps it
        /// through its table.
        /// </summary>
        private int Remap422(int mode)
        {
            return IntraMode.ForChromaFormat(mode, _sps.ChromaFormatIdc);
        }

        private int ReadChromaMode(int lumaMode)
        {
            // For intra_chroma_pred_mode, a 0 context bin selects the derived mode, which is the
            // luma mode itself.
            if (_cabac.DecodeBin(8) == 0)
            {
                return Remap422(lumaMode);
            }
            int code = _cabac.DecodeBypassBits(2);
            // Two bypass bits choose planar, vertical, horizontal or DC. A choice equal to the
            // luma mode becomes mode 34, so luma 26 with code 1 gives 34.
            int m = code == 0 ? 0 : (code == 1 ? 26 : (code == 2 ? 10 : 1));
            // The collision test compares unmapped mode numbers; the 4:2:2 remap is applied
            // afterwards.
            return Remap422(m == lumaMode ? 34 : m);
        }

        private void ReadPcmSamples(int x, int y, int log2Size)
        {
            throw new Container.HeifFormatException("PCM coded blocks are not supported.");
        }

        /// <summary>
        /// x and y locate this node, and baseX and baseY give the parent origin, where 4x4 leaves
        /// outside 4:4:4 place their shared chroma block. blockIndex is the quarter number, 0 to 3.
        /// </summary>
        private void DecodeTransformTree(int x, int y, int baseX, int baseY,
            int log2Size, int depth, int blockIndex, int chromaMode, ChromaFlags chroma)
        {
            bool split;
            // split_transform_flag is coded only within the size range and below the depth limit,
            // and not at the level an intra split already forces.
            if (log2Size <= _sps.Log2MaxTrafoSize && log2Size > _sps.Log2MinTrafoSize
                && depth < _maxTrafoDepth && !(_intraSplit && depth == 0))
            {
                // The context depends on size: a 32x32 node uses 9 and an 8x8 node uses 11.
                split = _cabac.DecodeBin(14 - log2Size) != 0;
            }
            else
            {
                // The split is inferred here: too-large blocks split, as does the first level of
                // an intra split, and nothing else does.
                split = log2Size > _sps.Log2MaxTrafoSize
                    || (_intraSplit && depth == 0);
            }

            bool interTransform = _sps.ChromaFormatIdc == 3;
            // 4:2:2 codes a second flag per component for the lower square block. This happens at
            // leaves and at 8x8 nodes, whose 4x4 children share one chroma block.
            bool chromaCbfOffset = _sps.ChromaFormatIdc == 2 && (!split || log2Size == 3);
            // 4x4 nodes outside 4:4:4 code no chroma flags and keep the ones inherited from the
            // parent.
            if ((log2Size > 2 || interTransform) && !_sps.IsMonochrome)
            {
                // A flag is coded at the root or when the parent's flag was set, so a clear parent
                // flag keeps the child clear. chroma is a struct passed by value, so each child
                // changes only its own copy.
                if (depth == 0 || chroma.Cb0)
                {
                    chroma.Cb0 = _cabac.DecodeBin(14 + depth) != 0;
                    if (chromaCbfOffset)
                    {
                        chroma.Cb1 = _cabac.DecodeBin(14 + depth) != 0;
                    }
                }
                if (depth == 0 || chroma.Cr0)
                {
                    chroma.Cr0 = _cabac.DecodeBin(14 + depth) != 0;
                    if (chromaCbfOffset)
                    {
                        chroma.Cr1 = _cabac.DecodeBin(14 + depth) != 0;
                    }
                }
            }

            if (split)
            {
                int half = 1 << (log2Size - 1);
                // Only 4:4:4 with an intra split gives each first-level child its own chroma mode.
                bool interSplit = _sps.ChromaFormatIdc == 3 && _intraSplit && depth == 0;
                DecodeTransformTree(x, y, x, y, log2Size - 1, depth + 1, 0,
                    interSplit ? _chromaModes[0] : chromaMode, chroma);
                DecodeTransformTree(x + half, y, x, y, log2Size - 1, depth + 1, 1,
                    interSplit ? _chromaModes[1] : chromaMode, chroma);
                DecodeTransformTree(x, y + half, x, y, log2Size - 1, depth + 1, 2,
                    interSplit ? _chromaModes[2] : chromaMode, chroma);
                DecodeTransformTree(x + half, y + half, x, y, log2Size - 1, depth + 1, 3,
                    interSplit ? _chromaModes[3] : chromaMode, chroma);
            }
            else
            {
                // cbf_luma uses context 13 at depth 0 and 12 deeper, and is read at every leaf.
                bool cbfLuma = _cabac.DecodeBin(12 + (depth == 0 ? 1 : 0)) != 0;
                if (DecodeTrace.Enabled)
                {
                    DecodeTrace.Add(string.Format(
                        "      tu {0},{1} size={2} depth={3} cbf={4}{5}{6} byte={7}",
                        x, y, 1 << log2Size, depth,
                        cbfLuma ? 1 : 0, chroma.Cb0 ? 1 : 0, chroma.Cr0 ? 1 : 0, _cabac.Position));
                }
                DecodeTransformUnit(x, y, baseX, baseY, log2Size, depth, blockIndex, chromaMode,
                    cbfLuma, chroma);
            }
        }

        private void DecodeTransformUnit(int x, int y, int baseX, int baseY,
            int log2Size, int depth, int blockIndex, int chromaMode, bool cbfLuma, ChromaFlags chroma)
        {
            // Outside 4:4:4, 4x4 luma leaves have no chroma block of their own.
            bool ownChroma = log2Size > 2 || _sps.ChromaFormatIdc == 3;
            bool chromaResidual = !_sps.IsMonochrome && chroma.Any;

            // The QP delta is read once per quantisation group, before the first residual of the
            // coding unit that needs it.
            if ((cbfLuma || chromaResidual) && _pps.CuQpDeltaEnabled && !_cuQpDeltaCoded)
            {
                // ReadQpDelta sets _cuQpDeltaCoded, so later units in the same group skip this
                // block.
                ReadQpDelta();
                // Recomputes the QP and restamps the whole coding unit, so QP lookups read the new
                // value.
                ApplyQp(_cuX, _cuY, _cuSize);
                if (DecodeTrace.Enabled)
                {
                    DecodeTrace.Add(string.Format(
                        "      qg {0},{1} pred={2} delta={3} qp={4}",
                        _cuX, _cuY, _predictedQpY, _cuQpDelta, _currentQpY));
                }
            }

            // Each leaf predicts with the mode stored at its own position, which under an intra
            // split is its quarter's mode.
            int lumaMode = ModeAt(x, y);
            PredictAndReconstruct(0, x, y, log2Size, lumaMode, cbfLuma);

            if (_sps.IsMonochrome)
            {
                return;
            }

            // The chroma transform block is half the luma size on each side, except for 4:4:4.
            // Four 4x4 luma blocks share one 4x4 chroma block, coded with the last of them.
            int chromaLog2 = Math.Max(2, log2Size - (_sps.ChromaFormatIdc == 3 ? 0 : 1));
            // In 4:2:0, a 16x16 luma leaf at (16, 32) gives an 8x8 chroma block at (8, 16).
            if (ownChroma)
            {
                DecodeChroma(x / _picture.SubWidthC, y / _picture.SubHeightC,
                    chromaLog2, chromaMode, chroma);
            }
            else if (blockIndex == 3)
            {
                // The fourth 4x4 leaf codes the chroma at the parent origin, after all four luma
                // blocks. Its flags come from the parent, because 4x4 nodes code none.
                DecodeChroma(baseX / _picture.SubWidthC, baseY / _picture.SubHeightC,
                    chromaLog2, chromaMode, chroma);
            }
        }

        /// <summary>
        /// With YCbCr 4:2:2 each chroma component has two square blocks, one above the other.
        /// </summary>
        private void DecodeChroma(int chromaX, int chromaY, int log2Size, int mode, ChromaFlags chroma)
        {
            // The order is Cb top, Cb bottom, Cr top, Cr bottom, so the lower block is predicted
            // after the upper one is reconstructed.
            bool is422 = _sps.ChromaFormatIdc == 2;
            // The lower square starts one block height down; an 8x8 block at chroma row 16 has its
            // lower half at row 24.
            int lowerY = chromaY + (1 << log2Size);
            PredictAndReconstruct(1, chromaX, chromaY, log2Size, mode, chroma.Cb0);
            if (is422) PredictAndReconstruct(1, chromaX, lowerY, log2Size, mode, chroma.Cb1);
            PredictAndReconstruct(2, chromaX, chromaY, log2Size, mode, chroma.Cr0);
            if (is422) PredictAndReconstruct(2, chromaX, lowerY, log2Size, mode, chroma.Cr1);
        }

        /// <summary>
        /// Prediction writes the block into the picture plane first. A coded residual is then added
        /// in place.
        /// </summary>
        private void PredictAndReconstruct(int component, int x, int y,
            int log2Size, int mode, bool hasResidual)
        {
            int size = 1 << log2Size;
            if (component == 0)
            {
                // Transform edges are recorded for luma only, in luma coordinates.
                _blocks.MarkTransformEdges(x, y, size);
            }
            // The predictor is told whether the block is lossless before it predicts.
            _intra.CurrentBlockIsLossless = _cuTransquantBypass;
            long p1 = PerfCounters.Start();
            _intra.Predict(component, x, y, size, mode);
            PerfCounters.Stop(1, p1);
            if (!hasResidual)
            {
                return;
            }

            long p0 = PerfCounters.Start();
            // The mode is passed only for blocks that use a mode-dependent scan; other blocks get
            // -1. The levels land in _coefficients, which the later steps turn into the residual
            // in place.
            _residual.Read(_coefficients, log2Size, component, _cuTransquantBypass,
                ShouldUseModeForScan(component, log2Size) ? mode : -1);
            PerfCounters.Stop(0, p0);
            int bitDepth = _picture.GetBitDepth(component);
            if (_cuTransquantBypass)
            {
                // The levels are the exact residual, so there is nothing to scale or transform.
                AddResidual(component, x, y, size);
                return;
            }

            // Tracing covers only the block at the IntraPrediction probe position.
            if (DecodeTrace.Enabled && x == IntraPrediction.ProbeX && y == IntraPrediction.ProbeY)
            {
                var s = new System.Text.StringBuilder("probe levels c=" + component + ":");
                for (int i = 0; i < size * size; i++) s.Append(' ').Append(_coefficients[i]);
                DecodeTrace.Add(s.ToString());
            }
            // This QP already includes the bit depth offset.
            int qp = QuantiserFor(component);
            // Ranges from 0 for 4x4 up to 3 for 32x32.
            int log2Transform = log2Size - 2;
            // The component index (0, 1 and 2) doubles as `cIdx` for the scaling lists.
            int cIdx = component;
            p0 = PerfCounters.Start();
            // Scaling runs before either inverse path, and the UseScalingList result decides
            // whether the list is applied.
            InverseTransform.Dequantise(_coefficients, size, bitDepth, qp,
                ActiveScalingList(), UseScalingList(log2Size), log2Transform, cIdx,
                _sps.ExtendedPrecisionProcessing, _residual.NonZeroWidth, _residual.NonZeroHeight);
            // A transform_skip block gets the skip rescale in place of the inverse transform.
            if (_residual.TransformSkip)
            {
                InverseTransform.SkipTransform(_coefficients, size, bitDepth,
                    _sps.ExtendedPrecisionProcessing);
            }
            else
            {
                // Only 4x4 luma blocks use the DST; chroma always uses the DCT.
                bool is4x4Luma = component == 0 && log2Size == 2;
                // Uses the shared scratch buffers and leaves the residual in _coefficients for
                // AddResidual.
                InverseTransform.Transform(_coefficients, size, bitDepth, is4x4Luma,
                    _scratch, _accumulator,
                    _sps.ExtendedPrecisionProcessing,
                    _residual.NonZeroWidth, _residual.NonZeroHeight);
            }
            PerfCounters.Stop(2, p0);
            if (DecodeTrace.Enabled && x == IntraPrediction.ProbeX && y == IntraPrediction.ProbeY)
            {
                DecodeTrace.Add(string.Format(
                    "        resid c={0} at {1},{2} size={3} mode={4} qp={5} skip={6} r=[{7},{8},{9},{10}]",
                    component, x, y, size, mode, qp, _residual.TransformSkip ? 1 : 0,
                    _coefficients[0], _coefficients[1], _coefficients[size], _coefficients[size + 1]));
            }
            p1 = PerfCounters.Start();
            AddResidual(component, x, y, size);
            PerfCounters.Stop(3, p1);
        }

        /// <summary>
        /// 4x4 blocks, and 8x8 luma blocks (8x8 chroma blocks too with 4:4:4), are scanned along
        /// their prediction direction; all others keep the diagonal order.
        /// </summary>
        private bool ShouldUseModeForScan(int component, int log2Size)
        {
            // A 4x4 chroma block uses its mode. An 8x8 chroma block in 4:2:0 does not, and no
            // block of 16x16 or larger does.
            if (log2Size == 2)
            {
                return true;
            }
            return log2Size == 3 && (component == 0 || _sps.ChromaFormatIdc == 3);
        }

        private ScalingListData ActiveScalingList()
        {
            // A PPS scaling list replaces the SPS one when present.
            return _pps.ScalingList ?? _sps.ScalingList;
        }

        private bool UseScalingList(int log2Size)
        {
            if (!_sps.ScalingListEnabled)
            {
                return false;
            }
            // A transform skipped block larger than 4x4 is not scaled by the list.
            return !_residual.TransformSkip || log2Size <= 2;
        }

        private void AddResidual(int component, int x, int y, int size)
        {
            ushort[] plane = _picture.GetPlane(component);
            int stride = _picture.GetStride(component);
            int planeWidth = _picture.GetWidth(component);
            int planeHeight = _picture.GetHeight(component);
            // Each sum is clipped to 0 to 2^bitDepth - 1. At 8 bits, 250 + 10 becomes 255 and 3 -
            // 7 becomes 0.
            int maxValue = (1 << _picture.GetBitDepth(component)) - 1;

            // A transform block reaching past the right or bottom edge of the picture is cut back
            // down to it. The part that would land there is still read and discarded, because the
            // arithmetic decoder has to stay in step with the encoder.
            int rows = Math.Min(size, planeHeight - y);
            int columns = Math.Min(size, planeWidth - x);
            for (int j = 0; j < rows; j++)
            {
                // Residual rows advance by size, while the plane uses its own stride.
                int row = (y + j) * stride + x;
                int residualRow = j * size;
                for (int i = 0; i < columns; i++)
                {
                    int sample = plane[row + i] + _coefficients[residualRow + i];
                    plane[row + i] = (ushort)(sample < 0 ? 0 : (sample > maxValue ? maxValue : sample));
                }
            }
        }

        // cu_qp_delta_abs: a truncated unary prefix of up to five context coded bins, the first
        // with its own context, then a bypass coded Exp-Golomb suffix and sign.
        private void ReadQpDelta()
        {
            int prefix = 0;
            while (prefix < 5 && _cabac.DecodeBin(18 + (prefix != 0 ? 1 : 0)) != 0)
            {
                prefix++;
            }
            // Five prefix ones, then suffix bins 110 and bits 11, give k = 2, so the magnitude is
            // 5 + 3 + 3 = 11.
            if (prefix == 5)
            {
                int suffixPrefix = 0;
                while (_cabac.DecodeBypass() != 0)
                {
                    suffixPrefix++;
                }
                prefix += (1 << suffixPrefix) - 1 + _cabac.DecodeBypassBits(suffixPrefix);
            }
            _cuQpDelta = prefix;
            // A sign bin follows only a nonzero magnitude, and 1 means negative.
            if (prefix > 0 && _cabac.DecodeBypass() != 0)
            {
                _cuQpDelta = -prefix;
            }
            _cuQpDeltaCoded = true;
        }

        private void BeginQuantisationGroup(int x, int y)
        {
            _cuQpDeltaCoded = false;
            _cuQpDelta = 0;
            // The predictor is the average of the left and above block's QP, both defaulting to
            // the previous QP when the neighbour lies outside the current coding tree block.
            int qpLeft = _previousQpY;
            int qpAbove = _previousQpY;
            if (_availability.IsAvailable(x, y, x - 1, y) && SameCodingTreeBlock(x, y, x - 1, y))
            {
                qpLeft = QpAt(x - 1, y);
            }
            if (_availability.IsAvailable(x, y, x, y - 1) && SameCodingTreeBlock(x, y, x, y - 1))
            {
                qpAbove = QpAt(x, y - 1);
            }
            // The average rounds up: left 30 and above 33 give (63 + 1) >> 1 = 32.
            _predictedQpY = (qpLeft + qpAbove + 1) >> 1;
        }

        private bool SameCodingTreeBlock(int x, int y, int neighbourX, int neighbourY)
        {
            // Compares the CTB column and row of both positions.
            return x >> _sps.Log2CtbSizeY == neighbourX >> _sps.Log2CtbSizeY
                && y >> _sps.Log2CtbSizeY == neighbourY >> _sps.Log2CtbSizeY;
        }

        private void ApplyQp(int x, int y, int size)
        {
            // The modulus wraps the sum back into -QpBdOffsetY to 51 (equation 8-283).
            int offset = _sps.QpBdOffsetY;
            // At 8 bits (offset 0), predicted 30 with delta -5 gives 77 % 52 = 25. Predicted 50
            // with delta 5 wraps to 107 % 52 = 3.
            _currentQpY = ((_predictedQpY + _cuQpDelta + 52 + 2 * offset) % (52 + offset)) - offset;
            SetQp(x, y, size, _currentQpY);
            // This value becomes the fallback predictor for the next quantisation group.
            _previousQpY = _currentQpY;
        }

        /// <summary>
        /// Luma is scaled at its own bit depth. The two chroma components share one difference:
        /// the slice level offset is added to the PPS level one rather than taking its place.
        /// </summary>
        private int QuantiserFor(int component)
        {
            if (component == 0)
            {
                // QpY 30 with the 10-bit offset of 12 gives 42.
                return _currentQpY + _sps.QpBdOffsetY;
            }
            int offset = component == 1
                ? _pps.CbQpOffset + _slice.CbQpOffset
                : _pps.CrQpOffset + _slice.CrQpOffset;
            int qp = _currentQpY + offset;
            // Clamps to the range -QpBdOffsetC to 57 before the table maps it to the chroma QP for
            // the format.
            if (qp < -_sps.QpBdOffsetC)
            {
                qp = -_sps.QpBdOffsetC;
            }
            else if (qp > 57)
            {
                qp = 57;
            }
            return HevcTables.ChromaQp(qp, _sps.ChromaFormatIdc) + _sps.QpBdOffsetC;
        }

        /// <summary>
        /// These wrappers read and write the block map, all in luma sample coordinates.
        /// </summary>
        private int ModeAt(int x, int y)
        {
            return _blocks.ModeAt(x, y);
        }

        private int DepthAt(int x, int y)
        {
            return _blocks.DepthAt(x, y);
        }

        private int QpAt(int x, int y)
        {
            return _blocks.QpAt(x, y);
        }

        private void SetIntraMode(int x, int y, int size, int mode)
        {
            _blocks.SetMode(x, y, size, mode);
        }

        private void SetDepth(int x, int y, int size, int depth)
        {
            _blocks.SetDepth(x, y, size, depth);
        }

        private void SetQp(int x, int y, int size, int qp)
        {
            _blocks.SetQp(x, y, size, qp);
        }

        private void SetTransquantBypass(int x, int y, int size, bool bypass)
        {
            _blocks.SetLossless(x, y, size, bypass);
        }

        /// <summary>The per transform block coded block flags of the current transform tree node.</summary>
        private struct ChromaFlags
        {
            /// <summary>
            /// Cb0 and Cr0 cover the upper or only chroma block, and Cb1 and Cr1 cover the lower
            /// 4:2:2 block.
            /// </summary>
            public bool Cb0;
            public bool Cb1;
            public bool Cr0;
            public bool Cr1;

            public bool Any
            {
                // True when any chroma residual is coded; this decides whether the QP delta must
                // be read.
                get { return Cb0 || Cb1 || Cr0 || Cr1; }
            }
        }
    }
}
