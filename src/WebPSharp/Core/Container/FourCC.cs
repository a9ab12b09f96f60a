/*
 * Chunk identifiers of the RIFF-based WebP container: the RIFF header and form type, VP8 and VP8L
 * bitstreams, VP8X extended header, alpha, animation frames, and ICC, Exif and XMP metadata.
 */
namespace WebPSharp.Core.Container
{
    internal static class FourCC
    {
        public static string Riff;

        public static string WebP;

        public static string Vp8;

        public static string Vp8L;

        public static string Vp8X;

        public static string Alph;

        public static string Anim;

        public static string Anmf;

        public static string Iccp;

        public static string Exif;

        public static string Xmp;

        /// <summary>
        /// A second XMP identifier beside Xmp.
        /// </summary>
        public static string XmpNulPadded;
    }
}
