namespace AvifSharp.Core.Av1
{
    internal sealed partial class BlockDecoder
    {
        /// <summary>
        /// Reads uv_mode. Chroma from luma is allowed for lossless blocks whose chroma residual is
        /// 4x4, and for lossy blocks no larger than 32 on either side.
        /// </summary>
        private PredictionMode ReadUvMode()
        {
            bool cflAllowed = _lossless
                ? PlaneBlockSize(_sequence.SubsamplingX, _sequence.SubsamplingY) == BlockSize.Block4x4
                : System.Math.Max(Av1Constants.BlockWidth(_miSize), Av1Constants.BlockHeight(_miSize)) <= 32;
            return (PredictionMode)_tile.Reader.ReadSymbol(_tile.Cdf.UvMode[cflAllowed ? 1 : 0][(int)_yMode]);
        }
    }
}
