using System;
using HeifSharp.Core.Container;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Decodes an HEVC picture from its slice segments.
    ///
    /// A picture decoder is created once a sequence parameter set is known and holds the whole
    /// picture while slices are fed into it, because the in-loop filters cannot begin until every
    /// block has been reconstructed - filtering across an edge reads blocks that have not been
    /// decoded until the whole picture is. The decoder then runs the filters once.
    /// </summary>
    internal sealed class PictureDecoder
    {
        private readonly SequenceParameterSet _sps;
        private readonly PictureParameterSet _pps;
        private readonly YuvPicture _picture;
        private readonly NeighbourAvailability _availability;
        private readonly SaoParameters _sao;
        private readonly CtuDecoder _ctu;

        private int _slicesDecoded;
        /// <summary>
        /// The slice header of each CTB by raster address. The loop filters read each CTB's tc/beta
        /// offsets, filter switches and how far it lets edges extend from it. Filtering runs once at
        /// the end, when every block has been reconstructed - which it must be, because it filters
        /// across block boundaries.
        /// </summary>
        private readonly SliceHeader[] _slices;

        /// <summary>
        /// Needs the SPS and PPS the slices will refer to; each slice is checked against these same
        /// instances by reference.
        /// </summary>
        public PictureDecoder(SequenceParameterSet sps, PictureParameterSet pps)
        {
            _sps = sps;
            _pps = pps;
            _picture = new YuvPicture(
                sps.PicWidthInLumaSamples, sps.PicHeightInLumaSamples,
                sps.ChromaFormatIdc, sps.BitDepthY, sps.BitDepthC);
            // The filters read positions that no slice may cover, so the samples start cleared.
            _picture.Clear();
            _availability = new NeighbourAvailability(sps, pps);
            _sao = new SaoParameters(sps.PicSizeInCtbsY);
            _slices = new SliceHeader[sps.PicSizeInCtbsY];
            _ctu = new CtuDecoder(sps, pps, _picture, _availability, _sao);
        }

        /// <summary>
        /// True when the latest slice segment ended before the last CTB of the picture. What has been
        /// decoded is kept - a partial image is more useful than none - but it is flagged.
        /// </summary>
        public bool Incomplete { get; private set; }

        /// <summary>
        /// The picture is decoded per slice segment: each segment carries its own data, and
        /// it is the spatial availability check (Section 6.4.1) that confines a prediction to
        /// the segments already decoded, as a real decoder behaves.
        /// </summary>
        public void DecodeSlice(NalUnit nal, SliceHeader header)
        {
            // Parameter sets are compared by reference, so an equal but separately parsed set is
            // still rejected.
            if (header.Sps != _sps || header.Pps != _pps)
            {
                throw new HeifFormatException("The slices of one picture use different parameter sets.");
            }

            // Each slice gets a fresh arithmetic decoder starting at the byte after its header and
            // running to the end of the RBSP.
            CabacDecoder decoder = new CabacDecoder(nal.Rbsp, header.DataOffset, nal.Rbsp.Length);
            decoder.InitialiseContexts(header.SliceQpY);
            _ctu.BeginSlice(header, decoder);

            // The substreams' offsets are relative to the byte after the slice header. RBSP
            // positions are used from here on because the arithmetic decoder works on them.
            int[] starts = FindSubstreams(nal, header);
            if (DecodeTrace.Enabled)
            {
                DecodeTrace.Add("entry points: " + header.EntryPointOffsets.Length
                    + ", data starts at " + header.DataOffset
                    + ", substreams " + string.Join(",", Array.ConvertAll(starts, delegate(int v) { return v.ToString(); })));
            }
            // Index into starts; substream 0 begins at the slice data itself, so the first CTU
            // never triggers a reset.
            int currentSubstream = 0;

            // Contexts carried across a wavefront row, and the point in each row from which they
            // are taken (Section 9.3.2.4 and 9.3.2.5).
            byte[] twoAhead = null;

            TileScan scan = _availability.Scan;
            int widthInCtbs = _sps.PicWidthInCtbsY;

            // The segment address is a raster address; it is converted to a scan index so the loop
            // walks tiles in coded order.
            int firstCtb = scan.ToScan(header.SegmentAddress);
            // The scan is used rather than the picture raster: the two are the same when tiles are
            // off, and only then do the substreams bear any relation to the CTUs decoded.
            int ctbIndex = firstCtb;
            for (; ctbIndex < scan.Count; ctbIndex++)
            {
                int rasterAddress = scan.ToRaster(ctbIndex);
                int ctbX = rasterAddress % widthInCtbs;
                int ctbY = rasterAddress / widthInCtbs;

                // The first CTU of the slice is already positioned by the decoder set up above, so
                // it never counts as a new substream.
                if (ctbIndex != firstCtb && StartsNewSubstream(scan, ctbIndex, ctbX))
                {
                    currentSubstream++;
                    // A slice whose CTUs span more substreams than it signals entry points is
                    // rejected rather than read past the end of starts.
                    if (currentSubstream >= starts.Length)
                    {
                        throw new HeifFormatException("The slice has fewer entry points than it has substreams.");
                    }
                    if (DecodeTrace.Enabled)
                    {
                        int expected = starts[currentSubstream];
                        int actual = decoder.Position;
                        DecodeTrace.Add("  substream " + (currentSubstream - 1) + " ended at " + actual
                            + ", next starts at " + expected + " ("
                            + (Math.Abs(actual - expected) <= 2 ? "in step" : "OUT OF STEP") + ")");
                    }
                    // Each substream is byte-aligned and starts with a fresh arithmetic decoder
                    // state at its own offset.
                    decoder.Reset(starts[currentSubstream]);

                    // Under wavefronts a row inherits the contexts saved after the second CTU of
                    // the row above, but only when that CTU is available. It is not available when
                    // it lies in another slice, for example. Otherwise the contexts start afresh
                    // from the slice QP.
                    if (_pps.EntropyCodingSyncEnabled && ctbX == 0 && twoAhead != null
                        && _availability.IsAvailable(0,
                            ctbY << _sps.Log2CtbSizeY,
                            1 << _sps.Log2CtbSizeY,
                            (ctbY - 1) << _sps.Log2CtbSizeY))
                    {
                        decoder.RestoreContexts(twoAhead);
                    }
                    else
                    {
                        decoder.InitialiseContexts(header.SliceQpY);
                    }
                    // The QP predictor restarts at every substream boundary, whichever way the
                    // contexts were set.
                    _ctu.ResetQuantiserPrediction();
                }

                // The CTU's slice is recorded before it is decoded, so availability checks inside
                // it already see it as part of this slice.
                _availability.SetSlice(rasterAddress, header.SegmentAddress);
                _slices[rasterAddress] = header;
                _ctu.DecodeCtu(rasterAddress);

                // After the CTU two along in the row above is recorded, the contexts are taken
                // from it for reuse by the next row down.
                if (_pps.EntropyCodingSyncEnabled && ctbX == Math.Min(1, widthInCtbs - 1))
                {
                    twoAhead = decoder.SaveContexts();
                }

                // A terminating bin of 1 ends the slice. This CTU's own reconstruction is already
                // decoded - the bin follows it - so nothing is lost by stopping here.
                if (decoder.DecodeTerminate() != 0)
                {
                    break;
                }
            }

            // The loop is paced by the arithmetic decoder rather than by the scan, so a slice that
            // stops before the last CTB of the picture leaves the picture flagged until a later
            // slice reaches it.
            Incomplete = ctbIndex < scan.Count - 1;

            if (DecodeTrace.Enabled)
            {
                DecodeTrace.Add("pps: sign_hiding=" + (_pps.SignDataHidingEnabled ? 1 : 0)
                    + " transform_skip=" + (_pps.TransformSkipEnabled ? 1 : 0)
                    + " cu_qp_delta=" + (_pps.CuQpDeltaEnabled ? 1 : 0) + "/" + _pps.DiffCuQpDeltaDepth
                    + " transquant_bypass=" + (_pps.TransquantBypassEnabled ? 1 : 0)
                    + " tiles=" + (_pps.TilesEnabled ? 1 : 0)
                    + " wpp=" + (_pps.EntropyCodingSyncEnabled ? 1 : 0)
                    + " sao=" + (header.SaoLuma ? 1 : 0) + (header.SaoChroma ? 1 : 0)
                    + " scaling_list=" + (_sps.ScalingListEnabled ? 1 : 0));
                // Inclusive count, since ctbIndex still points at the CTU whose terminate bin
                // ended the loop.
                int ctbsDecoded = ctbIndex - firstCtb + 1;
                DecodeTrace.Add("slice qp=" + header.SliceQpY + " ctbs=" + ctbsDecoded
                    + " consumed=" + (decoder.Position - header.DataOffset)
                    + " of " + (nal.Rbsp.Length - header.DataOffset)
                    + " bytes (" + (Math.Abs(decoder.Position - nal.Rbsp.Length) <= 2 ? "in step" : "OUT OF STEP") + ")");
            }

            _slicesDecoded++;
        }

        /// <summary>
        /// Locates each substream's start, as RBSP offsets.
        ///
        /// The entry point offsets count bytes of the raw stream, emulation prevention bytes
        /// included, so the start is worked out in the raw stream and only the results are
        /// converted back to RBSP positions.
        /// </summary>
        private static int[] FindSubstreams(NalUnit nal, SliceHeader header)
        {
            // One start per entry point plus the first, which is the slice data itself. No entry
            // points gives a single substream.
            int[] starts = new int[header.EntryPointOffsets.Length + 1];
            starts[0] = header.DataOffset;

            int raw = nal.RbspToRaw(header.DataOffset);
            for (int i = 0; i < header.EntryPointOffsets.Length; i++)
            {
                // Offsets accumulate: each one is relative to the start of the previous substream.
                // For example, offsets {100, 80} put the starts 100 and 180 raw bytes after the
                // data start.
                raw += header.EntryPointOffsets[i];
                starts[i + 1] = nal.RawToRbsp(raw);
            }
            return starts;
        }

        /// <summary>
        /// Whether the CTU at <paramref name="index"/> begins a new substream - the start of a
        /// tile, or the start of a row under wavefront handling. (Section 7.4.4.1, substreamCtuFlag.)
        /// </summary>
        private bool StartsNewSubstream(TileScan scan, int index, int x)
        {
            if (_pps.EntropyCodingSyncEnabled && x == 0)
            {
                return true;
            }
            // Compares the tile of this CTU with the one before it in scan order, so only the
            // first CTU of each tile starts a substream.
            return _pps.TilesEnabled
                && scan.TileOf(scan.ToRaster(index)) != scan.TileOf(scan.ToRaster(index - 1));
        }

        /// <summary>
        /// Completes the in-loop filtering and crops the result to the signalled area.
        ///
        /// The filters are given the whole picture because a filtered block reads the blocks beside
        /// it (Section 8.7), some of which lie below and to the right.
        /// </summary>
        public YuvPicture Finish()
        {
            if (_slicesDecoded == 0)
            {
                throw new HeifFormatException("The picture carries no decodable slice.");
            }

            // Setting this environment variable to any value, even an empty one, skips deblocking
            // and SAO entirely.
            if (Environment.GetEnvironmentVariable("HEIF_SKIP_LOOP_FILTERS") == null)
            {
                long t0 = PerfCounters.Start();
                new LoopFilters(_sps, _pps, _picture, _ctu.Blocks, _sao, _slices).Apply();
                PerfCounters.Stop(4, t0);
            }

            return Crop(_picture);
        }

        /// <summary>
        /// Cuts the decoded picture down to the conformance cropping window, so that no caller
        /// has to re-implement it.
        /// </summary>
        private YuvPicture Crop(YuvPicture source)
        {
            // Conformance window offsets are in chroma units, so they are scaled by the
            // subsampling factor. For example, with 4:2:0 a left offset of 4 crops 8 luma columns.
            int left = _sps.ConfWinLeftOffset * _sps.SubWidthC;
            int top = _sps.ConfWinTopOffset * _sps.SubHeightC;
            int width = _sps.CroppedWidth;
            int height = _sps.CroppedHeight;

            // An uncropped picture is returned as the same instance, not a copy.
            if (left == 0 && top == 0 && width == source.Width && height == source.Height)
            {
                return source;
            }

            YuvPicture cropped = new YuvPicture(width, height, source.ChromaFormatIdc, source.BitDepthY, source.BitDepthC);

            // The crop offsets are in luma samples; chroma is offset by its own subsampling factor.
            CopyRegion(source.Y, source.StrideY, left, top,
                cropped.Y, cropped.StrideY, width, height);

            if (source.Cb != null && cropped.Cb != null)
            {
                // Dividing back by the subsampling factor gives chroma sample positions. In the
                // example above, 8 luma columns become 4 chroma columns.
                int chromaLeft = left / source.SubWidthC;
                int chromaTop = top / source.SubHeightC;
                CopyRegion(source.Cb, source.StrideC, chromaLeft, chromaTop,
                    cropped.Cb, cropped.StrideC, cropped.ChromaWidth, cropped.ChromaHeight);
                CopyRegion(source.Cr, source.StrideC, chromaLeft, chromaTop,
                    cropped.Cr, cropped.StrideC, cropped.ChromaWidth, cropped.ChromaHeight);
            }

            return cropped;
        }

        private static void CopyRegion(
            ushort[] source, int sourceStride, int x, int y,
            ushort[] target, int targetStride, int width, int height)
        {
            for (int row = 0; row < height; row++)
            {
                // Rows are copied one at a time because the source and target strides differ.
                Array.Copy(source, (y + row) * sourceStride + x, target, row * targetStride, width);
            }
        }
    }
}
