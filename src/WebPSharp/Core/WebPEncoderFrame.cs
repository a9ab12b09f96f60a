/*
 * Pairs a bitmap with its display duration in milliseconds for one animation frame; the empty
 * constructor leaves Image null and DurationMs zero.
 */
using System.Drawing;

namespace WebPSharp.Core
{
    /// <summary>
    /// A normalized animation frame to encode.
    /// </summary>
    public sealed class WebPEncoderFrame
    {
        public WebPEncoderFrame()
        {
        }

        public WebPEncoderFrame(Bitmap image, int durationMs)
        {
            Image = image;
            DurationMs = durationMs;
        }

        public Bitmap Image { get; set; }
        public int DurationMs { get; set; }
    }
}
