namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// The conversion between raster and tile scan addresses of the coding tree blocks, and the
    /// tile each lies in (Section 6.5.1).
    /// </summary>
    internal sealed class TileScan
    {
        private readonly int[] _rasterToScan;
        private readonly int[] _scanToRaster;
        private readonly int[] _tileOfRaster;

        public TileScan(SequenceParameterSet sps, PictureParameterSet pps)
        {
            int[] columns, rows;
            pps.BuildTileGrid(sps, out columns, out rows);
            int width = sps.PicWidthInCtbsY;
            Count = sps.PicSizeInCtbsY;
            _rasterToScan = new int[Count];
            _scanToRaster = new int[Count];
            _tileOfRaster = new int[Count];
            int scan = 0;
            int tile = 0;
            // Tiles in raster order, and the CTBs of each tile in raster order within it.
            for (int tileRow = 0; tileRow < rows.Length - 1; tileRow++)
            {
                for (int tileColumn = 0; tileColumn < columns.Length - 1; tileColumn++, tile++)
                {
                    for (int y = rows[tileRow]; y < rows[tileRow + 1]; y++)
                    {
                        for (int x = columns[tileColumn]; x < columns[tileColumn + 1]; x++)
                        {
                            int raster = y * width + x;
                            _rasterToScan[raster] = scan;
                            _scanToRaster[scan++] = raster;
                            _tileOfRaster[raster] = tile;
                        }
                    }
                }
            }
        }

        /// <summary>PicSizeInCtbsY.</summary>
        public int Count { get; private set; }

        /// <summary>CtbAddrRsToTs.</summary>
        public int ToScan(int raster)
        {
            return _rasterToScan[raster];
        }

        /// <summary>CtbAddrTsToRs.</summary>
        public int ToRaster(int scan)
        {
            return _scanToRaster[scan];
        }

        /// <summary>The tile of the CTB at a raster address.</summary>
        public int TileOf(int raster)
        {
            return _tileOfRaster[raster];
        }
    }
}
