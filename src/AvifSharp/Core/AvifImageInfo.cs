/*
 * Holds the width, height, colour, alpha, transform, grid, tiling, coding and container properties
 * of one image, which only code within the AvifSharp assembly can set. Describe turns them into a
 * one-line text summary. The constructor sets the defaults that Describe uses to leave out the
 * mirror and grid parts.
 */
namespace AvifSharp.Core
{
    /// <summary>
    /// Everything AvifSharp learned about an image's w/h and general image properties.
    /// </summary>
    public sealed class AvifImageInfo
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int CodedWidth { get; internal set; }
        public int CodedHeight { get; internal set; }
        public int BitDepth { get; internal set; }

        // Colour.
        public bool Monochrome { get; internal set; }
        public int SubsamplingX { get; internal set; }
        public int SubsamplingY { get; internal set; }
        public int ChromaSamplePosition { get; internal set; }
        public bool FullRange { get; internal set; }
        public int ColourPrimaries { get; internal set; }
        public int TransferCharacteristics { get; internal set; }
        public int MatrixCoefficients { get; internal set; }

        // Alpha.
        public bool HasAlpha { get; internal set; }
        public bool AlphaPremultiplied { get; internal set; }

        // Transformations.
        public int Rotation { get; internal set; }
        public int MirrorAxis { get; internal set; }    // -1 = none

        // Grid.
        public bool IsGrid { get; internal set; }
        public int GridRows { get; internal set; }
        public int GridColumns { get; internal set; }

        // Tiling and coding.
        public int TileColumns { get; internal set; }
        public int TileRows { get; internal set; }
        public int BaseQIdx { get; internal set; }
        public bool Lossless { get; internal set; }
        public bool AllowScreenContentTools { get; internal set; }
        public bool AllowIntrabc { get; internal set; }
        public bool HasFilmGrain { get; internal set; }
        public bool UsesSuperres { get; internal set; }

        // Sequence / container level.
        public int SeqProfile { get; internal set; }
        public bool Use128x128Superblock { get; internal set; }
        public string MajorBrand { get; internal set; }
        public int ItemCount { get; internal set; }

        public bool HasExif { get; internal set; }
        public bool HasXmp { get; internal set; }
        public bool HasIccProfile { get; internal set; }

        /// <summary>
        /// A MirrorAxis of -1 means no mirror, because Describe only prints axes of 0 or more. The
        /// 1x1 grid is the layout for an image that is not a grid.
        /// </summary>
        public AvifImageInfo()
        {
            MirrorAxis = -1;
            GridRows = 1;
            GridColumns = 1;
        }

        public string Describe()
        {
            // Monochrome is checked first, so its subsampling values are ignored. Both factors
            // non-zero gives 4:2:0 and only X non-zero gives 4:2:2. Any other case gives 4:4:4,
            // including only Y non-zero.
            string chroma = Monochrome ? "mono" :
                (SubsamplingX != 0 && SubsamplingY != 0 ? "4:2:0" :
                (SubsamplingX != 0 ? "4:2:2" : "4:4:4"));

            // For example, a 1920x1080 10-bit 4:2:0 image with FullRange false starts as
            // "1920x1080 10-bit 4:2:0 limited".
            string s = Width + "x" + Height + " " + BitDepth + "-bit " + chroma +
                       (FullRange ? " full" : " limited");

            // AlphaPremultiplied is shown only when HasAlpha is true.
            if (HasAlpha) s += AlphaPremultiplied ? " +alpha(premul)" : " +alpha";
            // The grid is printed as columns then rows, so 3 columns and 2 rows gives " grid 3x2".
            if (IsGrid) s += " grid " + GridColumns + "x" + GridRows;
            // A single 1x1 tile gives a product of 1, so it is skipped. Unset counts of 0 are
            // skipped too.
            if (TileColumns * TileRows > 1) s += " tiles " + TileColumns + "x" + TileRows;
            if (Rotation != 0) s += " rot" + Rotation;
            // An axis of 0 is printed as " mirror0". Only -1 hides the mirror part.
            if (MirrorAxis >= 0) s += " mirror" + MirrorAxis;
            if (Lossless) s += " lossless";
            if (AllowScreenContentTools) s += " +screen";
            if (AllowIntrabc) s += " +intrabc";
            if (HasFilmGrain) s += " +grain";
            if (UsesSuperres) s += " +superres";
            if (HasExif) s += " +exif";
            if (HasXmp) s += " +xmp";
            if (HasIccProfile) s += " +icc";

            return s;
        }
    }
}
