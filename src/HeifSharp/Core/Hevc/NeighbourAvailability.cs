namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Whether a neighbouring block may be used for prediction (Section 6.4.1): it must lie inside
    /// the picture, precede the current block in decoding order, and share its slice and tile.
    /// </summary>
    internal sealed class NeighbourAvailability
    {
        private readonly int _log2CtbSize;
        private readonly int _log2MinTbSize;
        private readonly int _widthInCtbs;
        private readonly int _width;
        private readonly int _height;
        // The slice address of each CTB by raster address; -1 until the CTB is reached.
        private readonly int[] _sliceOf;
        // The slice of the CTB being coded: the last one recorded. The wavefront check asks about
        // a CTB before it is recorded, and it belongs to the slice of the one before it.
        private int _currentSlice = -1;

        public NeighbourAvailability(SequenceParameterSet sps, PictureParameterSet pps)
        {
            Scan = new TileScan(sps, pps);
            _log2CtbSize = sps.Log2CtbSizeY;
            _log2MinTbSize = sps.Log2MinTrafoSize;
            _widthInCtbs = sps.PicWidthInCtbsY;
            _width = sps.PicWidthInLumaSamples;
            _height = sps.PicHeightInLumaSamples;
            _sliceOf = new int[sps.PicSizeInCtbsY];
            for (int i = 0; i < _sliceOf.Length; i++)
            {
                _sliceOf[i] = -1;
            }
        }

        public TileScan Scan { get; private set; }

        /// <summary>Records the slice a CTB belongs to, before it is coded.</summary>
        public void SetSlice(int ctbAddrRs, int sliceAddrRs)
        {
            _sliceOf[ctbAddrRs] = sliceAddrRs;
            _currentSlice = sliceAddrRs;
        }

        /// <summary>Both positions are luma sample positions.</summary>
        public bool IsAvailable(int xCurr, int yCurr, int xNbY, int yNbY)
        {
            if (xNbY < 0 || yNbY < 0 || xNbY >= _width || yNbY >= _height)
            {
                return false;
            }
            int current = (yCurr >> _log2CtbSize) * _widthInCtbs + (xCurr >> _log2CtbSize);
            int neighbour = (yNbY >> _log2CtbSize) * _widthInCtbs + (xNbY >> _log2CtbSize);
            if (current == neighbour)
            {
                // Inside one CTB the z-scan order of the minimum transform blocks decides
                // (MinTbAddrZs, equation 6-10).
                return ZOrder(xNbY, yNbY) <= ZOrder(xCurr, yCurr);
            }
            if (Scan.ToScan(neighbour) > Scan.ToScan(current))
            {
                return false;
            }
            return _sliceOf[neighbour] != -1 && _sliceOf[neighbour] == _currentSlice
                && Scan.TileOf(neighbour) == Scan.TileOf(current);
        }

        private int ZOrder(int x, int y)
        {
            int mask = (1 << _log2CtbSize) - 1;
            int tx = (x & mask) >> _log2MinTbSize;
            int ty = (y & mask) >> _log2MinTbSize;
            int order = 0;
            for (int bit = 0; bit < _log2CtbSize - _log2MinTbSize; bit++)
            {
                order |= ((tx >> bit) & 1) << (2 * bit);
                order |= ((ty >> bit) & 1) << (2 * bit + 1);
            }
            return order;
        }
    }
}
