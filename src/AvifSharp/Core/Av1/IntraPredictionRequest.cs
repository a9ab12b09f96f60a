namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Parameters for predicting one intra block of one plane, with neighbour availability, mode
    /// choice and the sample buffer.
    /// </summary>
    internal struct IntraPredictionRequest
    {
        public int Plane;

        public int X;

        public int Y;
        /// <summary>
        /// Block width as a base-2 logarithm, so 3 means 8 samples wide.
        /// </summary>
        public int Log2Width;
        public int Log2Height;

        /// <summary>
        /// These flags record which neighbouring edges have reconstructed samples that can serve as
        /// references.
        /// </summary>
        public bool HaveLeft;
        public bool HaveAbove;
        public bool HaveAboveRight;
        public bool HaveBelowLeft;

        public PredictionMode Mode;
        public int AngleDelta;
        public bool UseFilterIntra;
        public int FilterIntraMode;

        public bool NeighbourIsSmooth;

        public int MaxX;

        public int MaxY;
        public int BitDepth;

        public bool EnableIntraEdgeFilter;

        /// <summary>
        /// Sample buffer of the plane, with its stride, height and largest allowed sample value.
        /// </summary>
        internal ushort[] Samples;
        internal int Stride;
        internal int PlaneHeight;
        internal int MaxSample;
    }
}
