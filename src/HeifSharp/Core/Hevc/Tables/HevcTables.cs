namespace HeifSharp.Core.Hevc.Tables
{
    /// <summary>
    /// The coefficient scan orders (Sections 6.5.3 to 6.5.5), the 4x4 significance context map
    /// (Section 9.3.4.2.5) and the chroma QP mapping (Table 8-10).
    /// </summary>
    internal static class HevcTables
    {
        /// <summary>ctxIdxMap, indexed (y &lt;&lt; 2) + x.</summary>
        public static readonly byte[] SigCoeffContextMap4x4 = { 0, 1, 4, 5, 2, 3, 4, 5, 6, 6, 8, 8, 7, 7, 8, 8 };

        // QpC for qPi from 30 to 43; below 30 QpC equals qPi and above 43 it is qPi - 6.
        private static readonly byte[] ChromaQpFrom30 = { 29, 30, 31, 32, 33, 33, 34, 34, 35, 35, 36, 36, 37, 37 };

        // Indexed [scanIdx][log2 of the block size], blocks of 1, 2, 4 and 8.
        private static readonly int[][][] ScanXs = new int[3][][];
        private static readonly int[][][] ScanYs = new int[3][][];

        static HevcTables()
        {
            for (int scanIdx = 0; scanIdx < 3; scanIdx++)
            {
                ScanXs[scanIdx] = new int[4][];
                ScanYs[scanIdx] = new int[4][];
                for (int log2 = 0; log2 < 4; log2++)
                {
                    int size = 1 << log2;
                    int[] xs = new int[size * size];
                    int[] ys = new int[size * size];
                    if (scanIdx == 0)
                    {
                        byte[] bx = new byte[size * size];
                        byte[] by = new byte[size * size];
                        ScalingListData.BuildDiagonalScan(size, bx, by);
                        for (int i = 0; i < xs.Length; i++)
                        {
                            xs[i] = bx[i];
                            ys[i] = by[i];
                        }
                    }
                    else
                    {
                        // Horizontal runs along rows, vertical down columns.
                        for (int i = 0; i < xs.Length; i++)
                        {
                            xs[i] = scanIdx == 1 ? i % size : i / size;
                            ys[i] = scanIdx == 1 ? i / size : i % size;
                        }
                    }
                    ScanXs[scanIdx][log2] = xs;
                    ScanYs[scanIdx][log2] = ys;
                }
            }
        }

        /// <summary>The x positions of a scan over a square of 1, 2, 4 or 8; 0 is up-right diagonal, 1 horizontal, 2 vertical.</summary>
        public static int[] ScanX(int scanIdx, int blockSize)
        {
            return ScanXs[scanIdx][Log2(blockSize)];
        }

        public static int[] ScanY(int scanIdx, int blockSize)
        {
            return ScanYs[scanIdx][Log2(blockSize)];
        }

        /// <summary>QpC for a chroma QP index from -QpBdOffsetC to 57; only 4:2:0 uses the table, the other formats cap at 51.</summary>
        public static int ChromaQp(int qPi, int chromaFormatIdc)
        {
            if (chromaFormatIdc != 1)
            {
                return qPi < 51 ? qPi : 51;
            }
            if (qPi < 30)
            {
                return qPi;
            }
            return qPi > 43 ? qPi - 6 : ChromaQpFrom30[qPi - 30];
        }

        private static int Log2(int size)
        {
            return size == 1 ? 0 : (size == 2 ? 1 : (size == 4 ? 2 : 3));
        }
    }
}
