namespace AvifSharp.Core.Av1;

/// <summary>
/// Tile information inventory (AV1 spec section 5.9.15).
/// </summary>
internal sealed class TileInfo
{
    /// <summary>
    /// Counts of tile columns and rows; the log2 fields hold their signalled exponents.
    /// </summary>
    public int TileCols;
    public int TileRows;
    public int TileColsLog2;
    public int TileRowsLog2;
    /// <summary>
    /// Start positions in mode-info units, one per tile edge in each direction.
    /// </summary>
    public int[] MiColStarts;
    public int[] MiRowStarts;
    public int ContextUpdateTileId;
    /// <summary>
    /// Starts at 1 so a header without explicit size bytes still reads one-byte sizes.
    /// </summary>
    public int TileSizeBytes = 1;

    public int TileCount => TileCols * TileRows;
}

/// <summary>
/// Quantization parameter inventory (AV1 spec section 5.9.12).
/// </summary>
internal sealed class QuantizationParams
{
    public int BaseQIdx;
    public int DeltaQYDc;
    public int DeltaQUDc;
    public int DeltaQUAc;
    public int DeltaQVDc;
    public int DeltaQVAc;
    public bool UsingQMatrix;
    public int QmY;
    public int QmU;
    public int QmV;
}

/// <summary>
/// Segmentation parameter inventory (AV1 spec section 5.9.14).
/// </summary>
internal sealed class SegmentationParams
{
    public bool Enabled;
    public bool UpdateMap;
    public bool TemporalUpdate;
    public bool UpdateData;
    public int LastActiveSegId;
    public bool SegIdPreSkip;
    /// <summary>
    /// Indexed by segment id then feature, eight of each.
    /// </summary>
    public bool[,] FeatureEnabled = new bool[8, 8];
    public int[,] FeatureData = new int[8, 8];

    /// <summary>
    /// Per feature: bit width, whether signed, and clamp bound; the last two features carry no
    /// data.
    /// </summary>
    public static readonly int[] FeatureBits = { 8, 6, 6, 6, 6, 3, 0, 0 };
    public static readonly bool[] FeatureSigned = { true, true, true, true, true, false, false, false };
    public static readonly int[] FeatureMax = { 255, 63, 63, 63, 63, 7, 0, 0 };

    /// <summary>
    /// These static fields are shared by all instances and hold the segmentation constants.
    /// </summary>
    public static int MaxSegments = 8;
    public static int FeatureCount = 8;
    public static int LevelAltQ = 0;
    public static int LevelAltLfYVertical = 1;
    public static int LevelRefFrame = 5;
    public static int LevelSkip = 6;
    public static int LevelGlobalMv = 7;

    /// <summary>
    /// A feature counts only while segmentation itself is enabled.
    /// </summary>
    public bool IsFeatureActive(int segmentId, int feature) => Enabled && FeatureEnabled[segmentId, feature];
}

/// <summary>
/// Loop filter parameter inventory (AV1 spec section 5.9.10).
/// </summary>
internal sealed class LoopFilterParams
{
    /// <summary>
    /// Four filter levels, each kept as a plain integer.
    /// </summary>
    public int[] Level = new int[4];
    public int Sharpness;
    public bool DeltaEnabled;
    /// <summary>
    /// Default deltas per reference frame, eight entries.
    /// </summary>
    public int[] RefDeltas = { 1, 0, 0, 0, -1, 0, -1, -1 };
    public int[] ModeDeltas = new int[2];
}

/// <summary>
/// Cdef parameter inventory (AV1 spec section 5.9.19).
/// </summary>
internal sealed class CdefParams
{
    public int Bits;
    /// <summary>
    /// Damping starts at 3 here.
    /// </summary>
    public int Damping = 3;
    public int[] YPriStrength = new int[8];
    public int[] YSecStrength = new int[8];
    public int[] UvPriStrength = new int[8];
    public int[] UvSecStrength = new int[8];
}

/// <summary>
/// Loop restoration parameter inventory (AV1 spec section 5.9.20).
/// </summary>
internal sealed class LoopRestorationParams
{
    public bool UsesLr;
    public RestorationType[] FrameRestorationType = new RestorationType[3];
    public int[] LoopRestorationSize = new int[3];
}

/// <summary>
/// Film grain parameter inventory (AV1 spec section 5.9.30).
/// </summary>
internal sealed class FilmGrainParams
{
    public bool ApplyGrain;
    /// <summary>
    /// Defaults to true, so parameters are read fresh unless a header clears it.
    /// </summary>
    public bool UpdateGrain = true;
    public int GrainSeed;
    public int NumYPoints;
    /// <summary>
    /// Luma holds up to 14 scaling points and each chroma plane up to 10; the Num fields say how
    /// many are valid.
    /// </summary>
    public int[] PointYValue = new int[14];
    public int[] PointYScaling = new int[14];
    public bool ChromaScalingFromLuma;
    public int NumCbPoints;
    public int[] PointCbValue = new int[10];
    public int[] PointCbScaling = new int[10];
    public int NumCrPoints;
    public int[] PointCrValue = new int[10];
    public int[] PointCrScaling = new int[10];
    public int GrainScalingMinus8;
    public int ArCoeffLag;
    /// <summary>
    /// Luma has 24 autoregressive coefficients and each chroma plane 25, one more than luma.
    /// </summary>
    public int[] ArCoeffsY = new int[24];
    public int[] ArCoeffsCb = new int[25];
    public int[] ArCoeffsCr = new int[25];
    public int ArCoeffShiftMinus6;
    public int GrainScaleShift;
    public int CbMult;
    public int CbLumaMult;
    public int CbOffset;
    public int CrMult;
    public int CrLumaMult;
    public int CrOffset;
    public bool OverlapFlag;
    public bool ClipToRestrictedRange;
}
