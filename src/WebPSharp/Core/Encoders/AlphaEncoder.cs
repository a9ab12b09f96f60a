using System;

namespace WebPSharp.Core.Encoders
{
    /// <summary>
    /// Encodes the alpha plane of a lossy WebP VP8X frame into the raw ALPH chunk payload.
    /// The ALPH header byte packs the prediction filter in bits 2-3, the pre-processing flag in
    /// bits 4-5, and the compression method in bits 0-1; when compression is chosen the plane is
    /// entropy-coded as a VP8L stream covering exactly the alpha values.
    /// </summary>
    internal static class AlphaEncoder
    {
        // Alpha compression methods.
        private const int MethodNone = 0;
        private const int MethodLossless = 1;

        // Alpha prediction filters.
        private const int FilterNone = 0;
        private const int FilterHorizontal = 1;
        private const int FilterVertical = 2;
        private const int FilterGradient = 3;

        /// <summary>Encodes the top byte of each packed pixel (ARGB, alpha in bits 24-31).</summary>
        public static byte[] Encode(uint[] pixels, int width, int height)
        {
            // The plane holds one byte per pixel, so pixels must hold at least width * height
            // entries.
            var plane = new byte[width * height];
            for (var index = 0; index < plane.Length; index++)
                plane[index] = (byte)(pixels[index] >> 24);

            // Try every filter and keep the smallest result. Graphics routinely carry alpha that
            // is edge-constant, where horizontal prediction zeroes most of the plane.
            byte[] best = null;
            var bestFilter = FilterNone;
            // All four filters are tried, including none, and on equal sizes the earlier filter is
            // kept because only a strictly smaller candidate replaces it.
            for (var filter = 0; filter <= FilterGradient; filter++)
            {
                var candidate = Vp8LEncoder.EncodeAlphaPlane(ApplyFilter(plane, width, height, filter), width, height);
                if (best == null || candidate.Length < best.Length)
                {
                    best = candidate;
                    bestFilter = filter;
                }
            }

            // Fall back to stored bytes whenever compression does not win.
            if (best.Length >= plane.Length)
            {
                // The stored form is the plane behind a zero header byte: method none, no filter,
                // no pre-processing.
                var stored = new byte[plane.Length + 1];
                stored[0] = 0;
                Array.Copy(plane, 0, stored, 1, plane.Length);
                return stored;
            }

            var payload = new byte[best.Length + 1];
            // The filter goes in bits 2-3 beside the method in bits 0-1; pre-processing bits stay
            // zero.
            payload[0] = (byte)(MethodLossless | (bestFilter << 2));
            Array.Copy(best, 0, payload, 1, best.Length);
            return payload;
        }

        private static byte[] ApplyFilter(byte[] alpha, int width, int height, int filter)
        {
            // The unfiltered plane is returned as is, not copied, so callers must not modify the
            // result.
            if (filter == FilterNone)
                return alpha;
            var result = new byte[alpha.Length];
            for (var row = 0; row < height; row++)
            {
                var rowStart = row * width;
                // Negative on row 0, but only read once row > 0.
                var rowAbove = rowStart - width;
                if (row == 0 || filter == FilterHorizontal)
                {
                    // Top row has nothing above it, so it always predicts horizontally (from 0 at x = 0).
                    var previous = row == 0 ? (byte)0 : alpha[rowAbove];
                    for (var x = 0; x < width; x++)
                    {
                        // Differences wrap modulo 256 through the byte cast, so the decoder undoes
                        // them by adding with the same wraparound.
                        result[rowStart + x] = (byte)(alpha[rowStart + x] - previous);
                        previous = alpha[rowStart + x];
                    }
                }
                else if (filter == FilterVertical)
                {
                    for (var x = 0; x < width; x++)
                        result[rowStart + x] = (byte)(alpha[rowStart + x] - alpha[rowAbove + x]);
                }
                else
                {
                    // Gradient predictor: clamp(left + above - topLeft). At x = 0 the decoder
                    // substitutes top for the unavailable left neighbour, and vice versa on row 0,
                    // so topLeft takes the same substitution as a whole to keep the prediction exact.
                    var topLeft = alpha[rowAbove];
                    // At x = 0 left and topLeft are both the pixel above, so the gradient reduces
                    // to that pixel: left + above - topLeft = above.
                    var left = topLeft;
                    for (var x = 0; x < width; x++)
                    {
                        var above = alpha[rowAbove + x];
                        result[rowStart + x] = (byte)(alpha[rowStart + x] - GradientPredictor(left, above, topLeft));
                        left = alpha[rowStart + x];
                        topLeft = above;
                    }
                }
            }
            return result;
        }

        private static int GradientPredictor(byte left, byte top, byte topLeft)
        {
            var raw = left + top - topLeft;
            // Any bit above the low eight means raw fell outside 0..255; for example 250 + 20 - 5
            // = 265 clamps to 255.
            var clamped = raw & ~0xFF;
            if (clamped != 0)
                return raw < 0 ? 0 : 255;
            return raw;
        }
    }
}
