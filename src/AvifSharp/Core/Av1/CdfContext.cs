/*
 * Holds one mutable copy of every default CDF table used for entropy coding, so per-tile
 * adaptation can update probabilities without touching the shared tables in Av1DefaultCdfs. The
 * constructor picks a quantizer band from the base quantizer index, then deep-copies each default
 * table through the Clone helpers. The coefficient-related tables are copied from that band's
 * slice of the defaults, while every other table has a single default set. The helpers copy one
 * nesting level each, so Clone4 works by calling Clone3, which calls Clone2, which calls Clone1.
 */
namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Per-tile adaptive CDF state for AV1 syntax elements.
    /// </summary>
    internal sealed class CdfContext
    {
        /// <summary>
        /// Each field is a deep copy made in the constructor, so writes to it change only this
        /// context, and the depth of each jagged array matches the shape of its default table.
        /// </summary>
        public ushort[][][] KfYMode;
        public ushort[][][] UvMode;
        public ushort[][] AngleDelta;
        public ushort[][] FilterIntra;
        public ushort[] FilterIntraMode;
        public ushort[] CflSign;
        public ushort[][] CflAlpha;
        public ushort[][] Partition;
        public ushort[][] SkipTxfm;
        public ushort[][][] TxSize;
        public ushort[][] TxfmPartition;
        public ushort[][][][] IntraExtTx;
        public ushort[][] PaletteYSize;
        public ushort[][] PaletteUvSize;
        public ushort[][][] PaletteYMode;
        public ushort[][] PaletteUvMode;
        public ushort[][][] PaletteYColorIndex;
        public ushort[][][] PaletteUvColorIndex;
        public ushort[][] SegmentPred;
        public ushort[][] SpatialPredSegTree;
        public ushort[] DeltaQ;
        public ushort[] DeltaLf;
        public ushort[][] DeltaLfMulti;
        public ushort[] SwitchableRestore;
        public ushort[] WienerRestore;
        public ushort[] SgrprojRestore;
        public ushort[] Intrabc;
        /// <summary>
        /// From here on, each field is filled from a band-indexed default table, so its starting
        /// probabilities depend on baseQIdx.
        /// </summary>
        public ushort[][][] TxbSkip;
        public ushort[][][] DcSign;
        public ushort[][][][] EobExtra;
        public ushort[][][] EobPt16;
        public ushort[][][] EobPt32;
        public ushort[][][] EobPt64;
        public ushort[][][] EobPt128;
        public ushort[][][] EobPt256;
        public ushort[][][] EobPt512;
        public ushort[][][] EobPt1024;
        public ushort[][][][] CoeffBase;
        public ushort[][][][] CoeffBaseEob;
        public ushort[][][][] CoeffBr;

        /// <summary>
        /// baseQIdx is used only to choose which band of coefficient defaults to copy and is not
        /// stored.
        /// </summary>
        public CdfContext(int baseQIdx)
        {
            // Example: baseQIdx 100 gives band 2, so each coefficient table below is cloned from
            // index 2 of its default table.
            int band = QuantizerBand(baseQIdx);

            KfYMode = Clone3(Av1DefaultCdfs.KfYMode);
            UvMode = Clone3(Av1DefaultCdfs.UvMode);
            AngleDelta = Clone2(Av1DefaultCdfs.AngleDelta);
            FilterIntra = Clone2(Av1DefaultCdfs.FilterIntra);
            FilterIntraMode = Clone1(Av1DefaultCdfs.FilterIntraMode);
            CflSign = Clone1(Av1DefaultCdfs.CflSign);
            CflAlpha = Clone2(Av1DefaultCdfs.CflAlpha);
            Partition = Clone2(Av1DefaultCdfs.Partition);
            SkipTxfm = Clone2(Av1DefaultCdfs.SkipTxfm);
            TxSize = Clone3(Av1DefaultCdfs.TxSize);
            TxfmPartition = Clone2(Av1DefaultCdfs.TxfmPartition);
            IntraExtTx = Clone4(Av1DefaultCdfs.IntraExtTx);
            PaletteYSize = Clone2(Av1DefaultCdfs.PaletteYSize);
            PaletteUvSize = Clone2(Av1DefaultCdfs.PaletteUvSize);
            PaletteYMode = Clone3(Av1DefaultCdfs.PaletteYMode);
            PaletteUvMode = Clone2(Av1DefaultCdfs.PaletteUvMode);
            PaletteYColorIndex = Clone3(Av1DefaultCdfs.PaletteYColorIndex);
            PaletteUvColorIndex = Clone3(Av1DefaultCdfs.PaletteUvColorIndex);
            SegmentPred = Clone2(Av1DefaultCdfs.SegmentPred);
            SpatialPredSegTree = Clone2(Av1DefaultCdfs.SpatialPredSegTree);
            DeltaQ = Clone1(Av1DefaultCdfs.DeltaQ);
            DeltaLf = Clone1(Av1DefaultCdfs.DeltaLf);
            DeltaLfMulti = Clone2(Av1DefaultCdfs.DeltaLfMulti);
            SwitchableRestore = Clone1(Av1DefaultCdfs.SwitchableRestore);
            WienerRestore = Clone1(Av1DefaultCdfs.WienerRestore);
            SgrprojRestore = Clone1(Av1DefaultCdfs.SgrprojRestore);
            Intrabc = Clone1(Av1DefaultCdfs.Intrabc);
            TxbSkip = Clone3(Av1DefaultCdfs.TxbSkip[band]);
            DcSign = Clone3(Av1DefaultCdfs.DcSign[band]);
            EobExtra = Clone4(Av1DefaultCdfs.EobExtra[band]);
            // The EobPt fields are named differently from their sources: each one is cloned from
            // the EobMulti table with the same number.
            EobPt16 = Clone3(Av1DefaultCdfs.EobMulti16[band]);
            EobPt32 = Clone3(Av1DefaultCdfs.EobMulti32[band]);
            EobPt64 = Clone3(Av1DefaultCdfs.EobMulti64[band]);
            EobPt128 = Clone3(Av1DefaultCdfs.EobMulti128[band]);
            EobPt256 = Clone3(Av1DefaultCdfs.EobMulti256[band]);
            EobPt512 = Clone3(Av1DefaultCdfs.EobMulti512[band]);
            EobPt1024 = Clone3(Av1DefaultCdfs.EobMulti1024[band]);
            CoeffBase = Clone4(Av1DefaultCdfs.CoeffBaseMulti[band]);
            CoeffBaseEob = Clone4(Av1DefaultCdfs.CoeffBaseEobMulti[band]);
            CoeffBr = Clone4(Av1DefaultCdfs.CoeffLpsMulti[band]);
        }

        /// <summary>
        /// Applies the AV1 QCAT quantizer-band selection.
        /// </summary>
        public static int QuantizerBand(int baseQIdx)
        {
            // Bounds are inclusive, so 20 maps to band 0 and 21 to band 1. Negative values also
            // fall into band 0, and anything above 120 falls into band 3, so the result is always
            // between 0 and 3.
            if (baseQIdx <= 20) return 0;
            if (baseQIdx <= 60) return 1;
            if (baseQIdx <= 120) return 2;
            return 3;
        }

        /// <summary>
        /// Array.Clone makes a new array, and because ushort is a value type the copy shares no
        /// storage with the source. A null source would throw here, which is why the deeper helpers
        /// check each entry before calling this.
        /// </summary>
        private static ushort[] Clone1(ushort[] source)
        {
            return (ushort[])source.Clone();
        }

        private static ushort[][] Clone2(ushort[][] source)
        {
            ushort[][] result = new ushort[source.Length][];
            for (int i = 0; i < source.Length; i++)
                result[i] = source[i] == null ? null : Clone1(source[i]);

            return result;
        }

        private static ushort[][][] Clone3(ushort[][][] source)
        {
            ushort[][][] result = new ushort[source.Length][][];
            for (int i = 0; i < source.Length; i++)
                result[i] = source[i] == null ? null : Clone2(source[i]);

            return result;
        }

        private static ushort[][][][] Clone4(ushort[][][][] source)
        {
            ushort[][][][] result = new ushort[source.Length][][][];
            for (int i = 0; i < source.Length; i++)
                result[i] = source[i] == null ? null : Clone3(source[i]);

            return result;
        }

        private static ushort[][][][][] Clone5(ushort[][][][][] source)
        {
            ushort[][][][][] result = new ushort[source.Length][][][][];
            for (int i = 0; i < source.Length; i++)
                result[i] = source[i] == null ? null : Clone4(source[i]);

            return result;
        }
    }
}
