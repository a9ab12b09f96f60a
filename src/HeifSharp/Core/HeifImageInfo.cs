namespace HeifSharp.Core
{
    /*
     * What a file says it is, with none of its pixels decoded: the dimensions,
     * the coding and the colour, and which extras it carries.
     */
    public sealed class HeifImageInfo
    {
        public string MajorBrand { get; internal set; }

        public int ItemCount { get; internal set; }

        /*
         * Of the presentable image: the coded size when no 'ispe' names one,
         * a grid's declared extents, and what the cleaning crop left of them.
         */
        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public bool IsGrid { get; internal set; }

        public int GridRows { get; internal set; }

        public int GridColumns { get; internal set; }

        /*
         * The coding when composed of many images: what every one of them
         * shares, since a grid is written from one encoder's output.
         */
        public int TileWidth { get; internal set; }

        public int TileHeight { get; internal set; }

        public int BitDepth { get; internal set; }

        public int ChromaFormat { get; internal set; }

        public bool Monochrome
        {
            get { return ChromaFormat == 0; }
        }

        public bool HasAlpha { get; internal set; }

        public bool AlphaPremultiplied { get; internal set; }

        public bool HasThumbnail { get; internal set; }

        public bool HasGainMap { get; internal set; }

        public int Rotation { get; internal set; }

        /// <summary>-1: none; otherwise the axis the 'imir' property names.</summary>
        public int MirrorAxis { get; internal set; }

        public bool HasIccProfile { get; internal set; }

        public bool HasExif { get; internal set; }

        public bool HasXmp { get; internal set; }

        public int ColourPrimaries { get; internal set; }

        public int TransferCharacteristics { get; internal set; }

        public int MatrixCoefficients { get; internal set; }

        public bool FullRange { get; internal set; }

        public int ProfileIdc { get; internal set; }

        public int LevelIdc { get; internal set; }

        /*
         * The level index is thirty times the level number: 93 reads as 3.1.
         */
        public string Level
        {
            // The minor digit is the remainder divided by 3: 93 gives 3 and 3 / 3 = 1, so it reads
            // as 3.1.
            get { return (LevelIdc / level).ToString() + "." + (LevelIdc % level / 3).ToString(); }
        }

        private const int level = 30;

        public int CtbSize { get; internal set; }

        public int MinCbSize { get; internal set; }

        public int MaxTransformSize { get; internal set; }

        public int MinTransformSize { get; internal set; }

        public bool UsesSao { get; internal set; }

        public bool UsesAmp { get; internal set; }

        public bool UsesPcm { get; internal set; }

        public bool UsesScalingList { get; internal set; }

        public bool UsesStrongIntraSmoothing { get; internal set; }

        public bool UsesTransformSkip { get; internal set; }

        public bool UsesTiles { get; internal set; }

        public int TileColumns { get; internal set; }

        public int TileRows { get; internal set; }

        public int InitialQp { get; internal set; }

        public string ChromaFormatName
        {
            get
            {
                switch (ChromaFormat)
                {
                    case 0:
                        return "monochrome";

                    case 1:
                        return "4:2:0";

                    case 2:
                        return "4:2:2";

                    case 3:
                        return "4:4:4";

                    default:
                        return "unknown";
                }
            }
        }
    }
}
