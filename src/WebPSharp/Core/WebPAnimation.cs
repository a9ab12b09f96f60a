/*
 * Decodes WebP files into a list of canvas-sized ARGB frames, compositing animated frames in
 * order. Decode walks the frames one at a time. Each frame starts from an empty canvas or a copy
 * of the running canvas, the decoded frame is drawn into its rectangle, and its non-opaque pixels
 * are blended against what lay beneath. The result is stored, then disposal is applied to the
 * running canvas for the next frame. Only the running canvas and the previous frame's header and
 * key-frame flag carry over between iterations. Non-animated files become a one-frame
 * WebPAnimation, and DecodeFirstFrame renders only frame 0.
 */
using System;
using System.Collections.Generic;
using WebPSharp.Core.Container;
using WebPSharp.Core.Metadata;

namespace WebPSharp.Core
{
    /// <summary>Frame decoded from an animated WebP file.</summary>
    public sealed class WebPAnimationFrame
    {
        /// <summary>
        /// For animated files Decode fills this with canvas-sized ARGB pixels, one uint per pixel,
        /// row by row.
        /// </summary>
        public uint[] Pixels { get; internal set; }
        public int DurationMs { get; internal set; }
        /// <summary>
        /// Running total that includes this frame's own duration, so it marks when the frame ends.
        /// Durations 100 and 50 give timestamps 100 and 150.
        /// </summary>
        public int TimestampMs { get; internal set; }

        // Source geometry from the ANMF chunk, kept alongside the
        // canvas-sized compositing result.
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    /// <summary>
    /// A WebP image read from a file. Frames are fully composited at the canvas size.
    /// </summary>
    public sealed class WebPAnimation
    {
        public int CanvasWidth { get; internal set; }
        public int CanvasHeight { get; internal set; }
        /// <summary>
        /// Zero when the file has no animation header and for single-frame results.
        /// </summary>
        public int LoopCount { get; internal set; }
        public uint BackgroundColor { get; internal set; }
        public IList<WebPAnimationFrame> Frames { get; internal set; }
        public bool IsAnimated { get; internal set; }
        public WebPMetadata Metadata { get; internal set; }

        /// <summary>
        /// Sum of every frame's duration; an empty frame list gives 0.
        /// </summary>
        public int TotalDurationMs
        {
            get
            {
                var total = 0;
                foreach (var frame in this.Frames)
                    total += frame.DurationMs;
                return total;
            }
        }

        /// <summary>
        /// The pixels are copied into a new array, so changes to the returned image do not reach
        /// the stored frame. frameIndex is not range-checked here, so the list indexer decides what
        /// happens on a bad index.
        /// </summary>
        public WebPImage ToImage(int frameIndex)
        {
            var frame = this.Frames[frameIndex];
            var pixels = new uint[frame.Pixels.Length];
            Array.Copy(frame.Pixels, pixels, pixels.Length);
            return new WebPImage(this.CanvasWidth, this.CanvasHeight, pixels, false);
        }
    }

    /// <summary>
    /// Decodes and composites WebP animation.
    ///
    /// Each ANMF frame is decoded as a still image, blended onto the canvas (unless the
    /// frame is marked as a key frame), and then disposed per its dispose flag. The
    /// composited canvas for every frame is retained so callers can render any point in
    /// the timeline without re-running the pipeline.
    /// </summary>
    internal static class WebPAnimationDecoder
    {
        public static WebPAnimation Decode(WebPFile file)
        {
            if (!file.IsAnimated)
                return SingleFrame(file);

            // Every frame is composited at this size, so a zero or negative canvas is rejected
            // before any buffer is sized.
            var canvasWidth = file.CanvasWidth;
            var canvasHeight = file.CanvasHeight;
            if (canvasWidth <= 0 || canvasHeight <= 0)
                throw new InvalidOperationException("Animated WebP has no valid canvas size.");
            var pixelCount = CanvasPixelCount(canvasWidth, canvasHeight);

            var result = new WebPAnimation
            {
                CanvasWidth = canvasWidth,
                CanvasHeight = canvasHeight,
                IsAnimated = true,
                LoopCount = file.Animation != null ? file.Animation.LoopCount : 0,
                BackgroundColor = file.Animation != null ? ToArgb(file.Animation.BackgroundColor) : 0u,
                Frames = new List<WebPAnimationFrame>(),
            };

            // The running canvas: the scene after the last frame and its disposal, which the next
            // frame is drawn over.
            var canvas = new uint[pixelCount]; // ARGB, fully transparent black
            WebPFrameData previous = null;
            var previousWasKeyFrame = false;
            var timestamp = 0;

            for (var i = 0; i < file.Frames.Count; i++)
            {
                var frame = file.Frames[i];
                // The rectangle must lie inside the canvas before decoding, because DrawFrame,
                // BlendRect and ClearRect index the canvas without bounds checks of their own.
                ValidateFrame(frame, canvasWidth, canvasHeight, i);

                var decoded = WebPDecoder.DecodeStill(file, frame);
                // DrawFrame copies decoded.Width pixels per row, but ValidateFrame only checked
                // the ANMF size, so a mismatch could write outside the checked rectangle.
                if (decoded.Width != frame.Width || decoded.Height != frame.Height)
                {
                    throw new InvalidOperationException(
                        "Animation frame " + i + " is " + decoded.Width + "x" + decoded.Height +
                        " but its ANMF header declares " + frame.Width + "x" + frame.Height + ".");
                }

                // A key frame needs nothing from earlier frames. It starts from an all-zero buffer
                // and skips blending.
                var keyFrame = IsKeyFrame(frame, decoded, previous, previousWasKeyFrame, canvasWidth, canvasHeight);

                // Each frame gets its own buffer because every composited canvas is kept in the
                // result.
                var pixels = new uint[pixelCount];
                if (!keyFrame)
                    Array.Copy(canvas, pixels, pixels.Length);

                DrawFrame(pixels, canvasWidth, decoded, frame.X, frame.Y);
                // BlendAgainstPrevious gets the new pixels and the running canvas, which still
                // holds the scene beneath this frame.
                if (!keyFrame && frame.Blend && previous != null)
                    BlendAgainstPrevious(pixels, canvas, canvasWidth, frame, previous);

                timestamp += frame.DurationMs;
                result.Frames.Add(new WebPAnimationFrame
                {
                    Pixels = pixels,
                    DurationMs = frame.DurationMs,
                    TimestampMs = timestamp,
                    X = frame.X,
                    Y = frame.Y,
                    Width = frame.Width,
                    Height = frame.Height,
                });

                // A fresh copy keeps disposal from changing the pixels just stored for this frame.
                canvas = new uint[pixelCount];
                Array.Copy(pixels, canvas, pixels.Length);
                // Disposal clears the frame's rectangle to 0, which is transparent black, in the
                // running canvas only.
                if (frame.DisposeToBackground)
                    ClearRect(canvas, canvasWidth, frame.X, frame.Y, frame.Width, frame.Height);

                previous = frame;
                previousWasKeyFrame = keyFrame;
            }

            return result;
        }

        /// <summary>The first frame of an animated WebP, for callers that want a still image.</summary>
        public static WebPImage DecodeFirstFrame(WebPFile file)
        {
            // A file without animation is decoded directly from its own image data.
            if (!file.IsAnimated)
                return WebPDecoder.DecodeStill(file, file);
            if (file.Frames.Count == 0)
                throw new InvalidOperationException("Animated WebP contains no frames.");

            var canvasWidth = file.CanvasWidth;
            var canvasHeight = file.CanvasHeight;
            if (canvasWidth <= 0 || canvasHeight <= 0)
                throw new InvalidOperationException("Animated WebP has no valid canvas size.");

            var pixelCount = CanvasPixelCount(canvasWidth, canvasHeight);
            var frame = file.Frames[0];
            ValidateFrame(frame, canvasWidth, canvasHeight, 0);
            // This matches the first frame Decode produces, since Decode always treats frame 0 as
            // a key frame and never blends it.
            var decoded = WebPDecoder.DecodeStill(file, frame);

            var pixels = new uint[pixelCount];
            DrawFrame(pixels, canvasWidth, decoded, frame.X, frame.Y);
            return new WebPImage(canvasWidth, canvasHeight, pixels, false);
        }

        private static WebPAnimation SingleFrame(WebPFile file)
        {
            // Duration and timestamp are 0, and the single frame spans the whole image.
            var image = WebPDecoder.DecodeStill(file, file);
            return new WebPAnimation
            {
                CanvasWidth = image.Width,
                CanvasHeight = image.Height,
                IsAnimated = false,
                LoopCount = 0,
                BackgroundColor = 0,
                Frames = new List<WebPAnimationFrame>
                {
                    new WebPAnimationFrame
                    {
                        Pixels = image.Pixels,
                        DurationMs = 0,
                        TimestampMs = 0,
                        X = 0,
                        Y = 0,
                        Width = image.Width,
                        Height = image.Height,
                    }
                }
            };
        }

        private static int CanvasPixelCount(int canvasWidth, int canvasHeight)
        {
            // Multiplying as long catches products past int.MaxValue. For example, 50000x50000
            // gives 2,500,000,000, which throws instead of wrapping.
            var count = (long)canvasWidth * canvasHeight;
            if (count > int.MaxValue)
                throw new InvalidOperationException(
                    "Animated WebP canvas " + canvasWidth + "x" + canvasHeight + " is too large.");
            return (int)count;
        }

        private static void ValidateFrame(WebPFrameData frame, int canvasWidth, int canvasHeight, int index)
        {
            if (frame.X < 0 || frame.Y < 0 ||
                frame.Width <= 0 || frame.Height <= 0 ||
                frame.X + frame.Width > canvasWidth || frame.Y + frame.Height > canvasHeight)
            {
                throw new InvalidOperationException(
                    "Animation frame " + index + " lies outside the " + canvasWidth + "x" + canvasHeight + " canvas.");
            }
        }

        /// <summary>
        /// Returns true when drawing onto an empty canvas gives the same result as compositing over
        /// earlier frames.
        /// </summary>
        private static bool IsKeyFrame(
            WebPFrameData frame,
            WebPImage decoded,
            WebPFrameData previous,
            bool previousWasKeyFrame,
            int canvasWidth,
            int canvasHeight)
        {
            // The first frame has nothing beneath it.
            if (previous == null)
                return true;
            // A frame that covers the whole canvas and either replaces pixels or is fully opaque
            // hides everything under it.
            if (frame.Width == canvasWidth && frame.Height == canvasHeight &&
                (!frame.Blend || !HasTransparency(decoded.Pixels)))
            {
                return true;
            }
            // If the previous frame was disposed and was itself a key frame or covered the whole
            // canvas, the canvas beneath is all zero again.
            return previous.DisposeToBackground &&
                   (previousWasKeyFrame ||
                     previous.Width == canvasWidth && previous.Height == canvasHeight);
        }

        private static bool HasTransparency(uint[] pixels)
        {
            // An empty array has no transparent pixel and returns false.
            for (var i = 0; i < pixels.Length; i++)
            {
                if ((pixels[i] >> 24) != 0xFF)
                    return true;
            }
            return false;
        }

        private static void BlendAgainstPrevious(
            uint[] canvas,
            uint[] beneath,
            int canvasWidth,
            WebPFrameData frame,
            WebPFrameData previous)
        {
            // With no disposal, the whole frame rectangle is blended against the running canvas.
            if (!previous.DisposeToBackground)
            {
                BlendRect(canvas, beneath, canvasWidth, frame.X, frame.Y, frame.Width, frame.Height);
                return;
            }

            // When the previous frame was disposed, its rectangle in beneath was cleared to zero.
            // Pixels inside it are left as drawn; only pixels outside it are blended. Example:
            // frame X=0, width 10 over previous X=4, width 3 blends columns 0 to 3 and 7 to 9 on
            // rows the two share.
            var previousRight = previous.X + previous.Width;
            var previousBottom = previous.Y + previous.Height;
            var frameRight = frame.X + frame.Width;

            for (var y = 0; y < frame.Height; y++)
            {
                var sceneY = frame.Y + y;
                // Rows the previous rectangle does not reach, or a frame with no horizontal
                // overlap, are blended across the full width.
                if (sceneY < previous.Y || sceneY >= previousBottom || frame.X >= previousRight || frameRight <= previous.X)
                {
                    BlendRect(canvas, beneath, canvasWidth, frame.X, sceneY, frame.Width, 1);
                    continue;
                }
                if (frame.X < previous.X)
                    BlendRect(canvas, beneath, canvasWidth, frame.X, sceneY, previous.X - frame.X, 1);
                if (frameRight > previousRight)
                    BlendRect(canvas, beneath, canvasWidth, previousRight, sceneY, frameRight - previousRight, 1);
            }
        }

        private static void DrawFrame(uint[] canvas, int canvasWidth, WebPImage frame, int x, int y)
        {
            // Copies one row at a time because the frame is narrower than the canvas. Row r of the
            // frame starts at canvas index (y + r) * canvasWidth + x.
            for (var row = 0; row < frame.Height; row++)
                Array.Copy(frame.Pixels, row * frame.Width, canvas, (y + row) * canvasWidth + x, frame.Width);
        }

        private static void ClearRect(uint[] canvas, int canvasWidth, int x, int y, int width, int height)
        {
            for (var row = 0; row < height; row++)
                Array.Clear(canvas, (y + row) * canvasWidth + x, width);
        }

        /// <summary>
        /// canvas already holds the newly drawn frame. Fully opaque source pixels stay as they are;
        /// the rest are combined with the pixel at the same index in beneath.
        /// </summary>
        private static void BlendRect(uint[] canvas, uint[] beneath, int canvasWidth, int x, int y, int width, int height)
        {
            for (var row = 0; row < height; row++)
            {
                var offset = (y + row) * canvasWidth + x;
                for (var col = 0; col < width; col++)
                {
                    var src = canvas[offset];
                    if ((src >> 24) != 0xFF)
                        canvas[offset] = BlendPixel(src, beneath[offset]);
                    offset++;
                }
            }
        }

        /// <summary>Porter-Duff source-over with integer alpha arithmetic.</summary>
        private static uint BlendPixel(uint src, uint dst)
        {
            var srcAlpha = (int)(src >> 24);
            // A fully transparent source leaves the destination unchanged.
            if (srcAlpha == 0)
                return dst;
            var dstAlpha = (int)(dst >> 24);
            // Destination alpha is scaled by the share the source leaves uncovered. Source alpha
            // 128 over destination alpha 255 gives 255 * 128 >> 8 = 127, so outAlpha is 255.
            var dstFactorAlpha = (dstAlpha * (256 - srcAlpha)) >> 8;
            var outAlpha = srcAlpha + dstFactorAlpha;
            if (outAlpha == 0)
                return 0;

            // A 24-bit fixed-point reciprocal of outAlpha lets each channel be divided by a
            // multiply and shift. For outAlpha 255 the scale is 65793.
            var scale = 0x01000000L / outAlpha;
            var red = BlendChannel(src, srcAlpha, dst, dstFactorAlpha, scale, 16);
            var green = BlendChannel(src, srcAlpha, dst, dstFactorAlpha, scale, 8);
            var blue = BlendChannel(src, srcAlpha, dst, dstFactorAlpha, scale, 0);
            return ((uint)outAlpha << 24) | (red << 16) | (green << 8) | blue;
        }

        private static uint BlendChannel(uint src, int srcAlpha, uint dst, int dstFactorAlpha, long scale, int shift)
        {
            // Each channel is weighted by its alpha, and the sum is divided by outAlpha through
            // scale. Red 200 at alpha 128 over red 0 gives 25600 * 65793 >> 24 = 100. Since s + d
            // is at most 255 * outAlpha, the result stays within 0 to 255.
            var s = ((src >> shift) & 0xFF) * srcAlpha;
            var d = ((dst >> shift) & 0xFF) * dstFactorAlpha;
            return (uint)(((s + d) * scale) >> 24);
        }

        /// <summary>The animation header stores the background color as BGRA bytes; canvases use ARGB.</summary>
        private static uint ToArgb(uint bgra)
        {
            // Blue is read from the low byte and alpha from the high byte, and each is written
            // back at the same bit position in the result.
            var blue = bgra & 0xFF;
            var green = (bgra >> 8) & 0xFF;
            var red = (bgra >> 16) & 0xFF;
            var alpha = (bgra >> 24) & 0xFF;
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }
    }
}
