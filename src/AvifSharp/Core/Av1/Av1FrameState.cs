/*
 * Holds per-frame grids indexed [miRow, miCol] with one cell per 4x4 mode-info unit, sized from
 * the frame header. Blocks write these grids as they are decoded, and Av1FrameDecoder hands the
 * same instance to the loop filter, CDEF and loop restoration. Block-decoded flags are kept apart
 * in thread-static buffers, so each thread decoding a tile has its own. ClearBlockDecoded must run
 * at the head of each superblock before IsDecoded is queried. Palette colours are stored only when
 * screen content tools are allowed, and restoration units sit in per-plane arrays that grow on
 * demand.
 */
using System;

namespace AvifSharp.Core.Av1 {
    /// <summary>
    /// Everything the decoder must remember from blocks already reconstructed.
    /// </summary>
    internal sealed class Av1FrameState {
        /// <summary>
        /// These two counts bound every grid and set the range checks of the palette and CDEF
        /// accessors.
        /// </summary>
        public readonly int MiRows;
        public readonly int MiCols;

        public readonly BlockSize[,] MiSizes;
        public readonly PredictionMode[,] YModes;
        public readonly PredictionMode[,] UvModes;
        public readonly sbyte[,] SegmentIds;

        /// <summary>
        /// Per 4x4 unit, the &quot;skip_txfm&quot; flag: whether the block it belongs to carries no
        /// transform coding.
        /// </summary>
        public readonly bool[,] Skips;

        /// <summary>Transform size applied to each 4x4 unit.</summary>
        public readonly TxSize[,] TxSizes;
        public readonly TxType[,] TxTypes;
        public readonly sbyte[,] AngleDeltaY;
        public readonly sbyte[,] AngleDeltaUv;
        public readonly bool[,] UseFilterIntra;
        public readonly byte[,] FilterIntraModes;
        public readonly byte[,] PaletteSizeY;
        public readonly byte[,] PaletteSizeUv;
        public readonly sbyte[,] CdefIdx;

        /// <summary>Per plane and 4x4 unit, the transform size the loop filter reads.</summary>
        public readonly byte[][,] LoopFilterTxSizes;
        /// <summary>
        /// Four signed grids, each the size of the mode-info grid.
        /// </summary>
        public readonly sbyte[][,] DeltaLfs;

        /// <summary>
        /// The segment of each 4x4 unit, recorded once the block has been reconstructed.
        /// </summary>
        public readonly int[,] BlockIds;
        /// <summary>
        /// ThreadStatic gives each thread its own flags while tiles decode in parallel. Because the
        /// field is static, every Av1FrameState on a thread shares the same buffers, and the lazy
        /// getter creates them, since a field initializer would run on only one thread.
        /// </summary>
        [ThreadStatic]
        private static bool[][,] _blockDecoded;
        /// <summary>
        /// Stays null unless screen content tools are allowed. Otherwise each plane keeps eight
        /// colour slots per 4x4 unit.
        /// </summary>
        private ushort[][] _paletteColors;
        /// <summary>
        /// One array per plane, indexed by unitRow * unitColumns + unitColumn and created on first
        /// write.
        /// </summary>
        private readonly RestorationUnit[][] _restorationUnits = new RestorationUnit[3][];

        public Av1FrameState(FrameHeader header) {
            MiRows = header.MiRows;
            MiCols = header.MiCols;

            MiSizes = new BlockSize[MiRows, MiCols];
            YModes = new PredictionMode[MiRows, MiCols];
            UvModes = new PredictionMode[MiRows, MiCols];
            SegmentIds = new sbyte[MiRows, MiCols];
            Skips = new bool[MiRows, MiCols];
            TxSizes = new TxSize[MiRows, MiCols];
            TxTypes = new TxType[MiRows, MiCols];
            AngleDeltaY = new sbyte[MiRows, MiCols];
            AngleDeltaUv = new sbyte[MiRows, MiCols];
            UseFilterIntra = new bool[MiRows, MiCols];
            FilterIntraModes = new byte[MiRows, MiCols];
            PaletteSizeY = new byte[MiRows, MiCols];
            PaletteSizeUv = new byte[MiRows, MiCols];
            CdefIdx = new sbyte[MiRows, MiCols];
            BlockIds = new int[MiRows, MiCols];

            DeltaLfs = new sbyte[4][,];
            for (int i = 0; i < 4; i++) {
                DeltaLfs[i] = new sbyte[MiRows, MiCols];
            }

            LoopFilterTxSizes = new byte[3][,];
            for (int plane = 0; plane < 3; plane++) {
                LoopFilterTxSizes[plane] = new byte[MiRows, MiCols];
            }

            if (header.AllowScreenContentTools) {
                _paletteColors = new ushort[3][];
                for (int plane = 0; plane < 3; plane++) {
                    // Eight slots per unit, so a grid of 10 by 12 units reserves 960 entries per
                    // plane.
                    _paletteColors[plane] = new ushort[MiRows * MiCols * 8];
                }
            }
        }

        public void SetRestorationUnit(int plane, int unitRow, int unitColumn, int unitColumns, RestorationUnit unit) {
            RestorationUnit[] map = _restorationUnits[plane];
            int index = unitRow * unitColumns + unitColumn;
            if (map == null || index >= map.Length) {
                // The array grows to at least the index plus one, starting at 64 and doubling
                // after that. For example, index 13 on an empty plane allocates 64 entries, and
                // index 100 then grows it to 128.
                RestorationUnit[] grown = new RestorationUnit[Math.Max(index + 1, map == null ? 64 : map.Length * 2)];
                if (map != null) {
                    Array.Copy(map, grown, map.Length);
                }
                map = grown;
                _restorationUnits[plane] = map;
            }
            map[index] = unit;
        }

        /// <summary>
        /// Returns null when the plane has no units or the index lies outside the array, so callers
        /// must treat null as no unit recorded.
        /// </summary>
        public RestorationUnit GetRestorationUnit(int plane, int unitRow, int unitColumn, int unitColumns) {
            RestorationUnit[] map = _restorationUnits[plane];
            if (map == null) {
                return null;
            }

            int index = unitRow * unitColumns + unitColumn;
            if (index < 0 || index >= map.Length) {
                return null;
            }
            return map[index];
        }

        public bool[][,] BlockDecoded {
            get {
                if (_blockDecoded == null) {
                    // The superblock plus the guard the neighbour reads rely on.
                    int size = 36;
                    _blockDecoded = new bool[3][,];
                    for (int plane = 0; plane < 3; plane++) {
                        _blockDecoded[plane] = new bool[size, size];
                    }
                }
                return _blockDecoded;
            }
        }

        /// <summary>Number of palette entries of a block's plane, 0 outside the frame.</summary>
        public int GetPaletteSize(int plane, int miRow, int miCol) {
            if (miRow < 0 || miCol < 0 || miRow >= MiRows || miCol >= MiCols) {
                return 0;
            }
            // Plane 0 reads the luma grid, and every other plane shares the single chroma grid.
            return plane == 0 ? PaletteSizeY[miRow, miCol] : PaletteSizeUv[miRow, miCol];
        }

        /// <summary>One recorded palette colour, 0 outside the frame.</summary>
        public int GetPaletteColor(int plane, int miRow, int miCol, int index) {
            // Also returns 0 when palette storage was never allocated.
            if (_paletteColors == null || miRow < 0 || miCol < 0 || miRow >= MiRows || miCol >= MiCols) {
                return 0;
            }
            return _paletteColors[plane][(miRow * MiCols + miCol) * 8 + index];
        }

        /// <summary>
        /// Does nothing without palette storage. Otherwise it writes count colours, truncated to
        /// ushort, into the unit's eight-slot run.
        /// </summary>
        public void SetPaletteColors(int plane, int miRow, int miCol, int[] colors, int count) {
            if (_paletteColors == null) {
                return;
            }
            int offset = (miRow * MiCols + miCol) * 8;
            for (int i = 0; i < count; i++) {
                _paletteColors[plane][offset + i] = (ushort)colors[i];
            }
        }

        /// <summary>
        /// Clears the CDEF index at the head of a superblock.
        /// </summary>
        /// <remarks>
        /// &quot;-1&quot; marks the index as not yet read.
        /// </remarks>
        public void ClearCdef(SequenceHeader sequence, int miRow, int miCol) {
            // The index at the superblock's top-left unit is always cleared, and a 64x64
            // superblock has only this one.
            SetCdef(miRow, miCol, -1);
            if (!sequence.Use128x128Superblock) {
                return;
            }
            // A 128x128 superblock holds four CDEF indices, one at each 64x64 corner.
            SetCdef(miRow, miCol + 16, -1);
            // 16 mode-info units is 64 samples, and SetCdef drops any corner that lies outside the
            // frame.
            SetCdef(miRow + 16, miCol, -1);
            SetCdef(miRow + 16, miCol + 16, -1);
        }

        public void SetCdef(int miRow, int miCol, int value) {
            if (miRow < 0 || miCol < 0 || miRow >= MiRows || miCol >= MiCols) {
                return;
            }
            // The value is narrowed to sbyte, and writes outside the frame are dropped.
            CdefIdx[miRow, miCol] = (sbyte)value;
        }

        public int GetCdef(int miRow, int miCol) {
            if (miRow < 0 || miCol < 0 || miRow >= MiRows || miCol >= MiCols) {
                // Outside the frame this returns -1, the same as an index not yet read.
                return -1;
            }
            return CdefIdx[miRow, miCol];
        }

        /// <summary>
        /// At each superblock: clears every block-decoded flag and marks the row above and the
        /// column to the left that are already decoded.
        /// </summary>
        public void ClearBlockDecoded(SequenceHeader sequence, int miRow, int miCol, int superblockMi, int miRowEnd, int miColEnd) {
            for (int plane = 0; plane < sequence.NumPlanes; plane++) {
                // Only the chroma planes are subsampled, and plane 0 always uses the full grid.
                int subsamplingX = plane > 0 ? sequence.SubsamplingX : 0;
                int subsamplingY = plane > 0 ? sequence.SubsamplingY : 0;
                bool[,] flags = BlockDecoded[plane];
                System.Array.Clear(flags, 0, flags.Length);

                // These are the units of this superblock that lie inside the tile. With miColEnd -
                // miCol = 10 and subsamplingX 1, sbMiCols is 5, and with superblockMi 16,
                // widthUnit is 8.
                int sbMiCols = (miColEnd - miCol) >> subsamplingX;
                int sbMiRows = (miRowEnd - miRow) >> subsamplingY;
                int widthUnit = superblockMi >> subsamplingX;
                int heightUnit = superblockMi >> subsamplingY;

                // Writes outside the buffer are dropped by SetDecodedFlag.
                for (int i = -1; i <= heightUnit; i++) {
                    for (int j = -1; j <= widthUnit; j++) {
                        // Row -1 above is marked decoded for columns -1 up to sbMiCols - 1,
                        // including the top-left corner. Column -1 on the left is marked for rows
                        // 0 up to the smaller of heightUnit and sbMiRows, minus one. Every other
                        // guard cell is false.
                        bool decoded = (i < 0 && j < sbMiCols) || (j < 0 && i < Math.Min(heightUnit, sbMiRows));
                        SetDecodedFlag(plane, i, j, decoded);
                    }
                }
                // The cell just past the superblock's bottom-right corner is forced undecoded.
                SetDecodedFlag(plane, heightUnit, widthUnit, false);
            }
        }

        /// <summary>
        /// Uses the same +1 offset as IsDecoded, and coordinates that fall outside the buffer are
        /// ignored.
        /// </summary>
        private void SetDecodedFlag(int plane, int row, int column, bool value) {
            bool[,] flags = BlockDecoded[plane];
            int r = row + 1;
            int c = column + 1;
            if (r < 0 || c < 0 || r >= flags.GetLength(0) || c >= flags.GetLength(1)) {
                return;
            }
            flags[r, c] = value;
        }

        /// <summary>
        /// Clones every plane's flags so RestoreDecoded can roll them back. The snapshot must come
        /// from the same thread, because the buffers are per thread.
        /// </summary>
        public bool[][,] SaveDecoded() {
            bool[][,] saved = new bool[3][,];
            for (int plane = 0; plane < 3; plane++) {
                saved[plane] = (bool[,])BlockDecoded[plane].Clone();
            }
            return saved;
        }

        public void RestoreDecoded(bool[][,] saved) {
            for (int plane = 0; plane < 3; plane++) {
                System.Array.Copy(saved[plane], BlockDecoded[plane], saved[plane].Length);
            }
        }

        public bool IsDecoded(int plane, int row, int column) {
            bool[,] flags = BlockDecoded[plane];
            int r = row + 1;
            int c = column + 1;
            // Cells outside the buffer read as not decoded.
            if (r < 0 || c < 0 || r >= flags.GetLength(0) || c >= flags.GetLength(1)) {
                return false;
            }
            return flags[r, c];
        }

        public void SetDecoded(int plane, int row, int column) {
            bool[,] flags = BlockDecoded[plane];
            int r = row + 1;
            int c = column + 1;
            if (r < 0 || c < 0 || r >= flags.GetLength(0) || c >= flags.GetLength(1)) {
                return;
            }
            flags[r, c] = true;
        }
    }
}
