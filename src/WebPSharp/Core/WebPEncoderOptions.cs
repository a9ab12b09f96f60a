using System.Drawing;
using WebPSharp.Core.Metadata;

namespace WebPSharp.Core
{
    /// <summary>
    /// Options controlling WebP encoding.
    /// </summary>
    public sealed class WebPEncoderOptions
    {
        public WebPEncoderOptions()
        {
            Lossless = false;
            // Quality is on a 0 to 100 scale. The default of 75 applies only when Lossless is
            // false.
            Quality = 75;
            Effort = WebPEffort.Full;
            PreserveAlpha = true;
            // Background is transparent by default, and PreserveAlpha is on by default.
            Background = Color.Transparent;
            PreserveExif = true;
            // A LoopCount of 0 means the animation loops forever, not that it plays zero times.
            LoopCount = 0; // infinite
        }

        /// <summary>True for VP8L lossless, false for VP8 lossy.</summary>
        public bool Lossless { get; set; }

        /// <summary>Quality 0..100, higher is better. Only used for lossy encoding.</summary>
        public int Quality { get; set; }

        /// <summary>Encoder effort.</summary>
        public WebPEffort Effort { get; set; }

        public bool PreserveAlpha { get; set; }
        public Color Background { get; set; }

        /// <summary>Whether to preserve EXIF metadata.</summary>
        public bool PreserveExif { get; set; }

        /// <summary>Explicit EXIF to write.</summary>
        public byte[] ExifBytes { get; set; }

        /// <summary>Explicit XMP to write.</summary>
        public byte[] Xmp { get; set; }

        /// <summary>Explicit ICC profile to write.</summary>
        public byte[] IccProfile { get; set; }

        public int LoopCount { get; set; }

        /// <summary>Default options with lossless encoding turned on.</summary>
        public static WebPEncoderOptions LosslessDefault()
        {
            // Every other option keeps its constructor default.
            return new WebPEncoderOptions
            {
                Lossless = true
            };
        }
    }
}
