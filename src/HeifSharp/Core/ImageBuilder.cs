using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HeifSharp.Core.Container;
using HeifSharp.Core.Hevc;

namespace HeifSharp.Core {
    /// <summary>
    /// Turns a located image item into a presentable picture.
    /// <para>
    /// Decoding is recursive because an item may describe pixels instead of holding them:
    /// a grid is assembled from the item's tiles, an overlay is composited from the items
    /// it names, an identity item presents the item it derives from, and each may apply
    /// <see cref="CleanAperture"/>, <see cref="ImageRotation"/> and <see cref="ImageMirror"/>
    /// to the result.
    /// </para>
    /// <para>
    /// Tiles decode in parallel within a grid because tiles are independent.
    /// </para>
    /// </summary>
    internal static class ImageBuilder {
        /// <summary>Builds the item as far as pixels go, then rotates, mirrors and crops it.</summary>
        public static HeifImage Build(HeifFile file, HeifItem item, HeifImageInfo info) {
            // A null item means the caller found no primary image; failing here gives a format
            // error instead of a null dereference further down.
            if (item == null)
                throw new HeifFormatException("There is no image item to decode.");

            if (item.IsOverlay)
                return BuildOverlay(file, item, info);

            // An identity item holds no pixels of its own: it presents its first derivation input
            // with its own transforms applied on top of any that input carries.
            if (item.IsIdentity) {
                IList<HeifItem> inputs = file.FindDerivationInputs(item);
                if (inputs.Count == 0)
                    throw new HeifFormatException("An 'iden' item names no image to present.");
                return ApplyTransforms(Build(file, inputs[0], info), item);
            }

            // The alpha plane is a separate auxiliary item decoded the same way, grid or not, and
            // is matched to the colour picture by row and column in ApplyAlpha.
            YuvPicture picture = DecodeItem(file, item);
            HeifItem alphaItem = file.FindAlphaItem(item);
            YuvPicture alphaPicture = alphaItem == null ? null : DecodeItem(file, alphaItem);

            long started = PerfCounters.Start();
            HeifImage decoded = ToRgb(picture, alphaPicture, info,
                file.IsAlphaPremultiplied(alphaItem));
            PerfCounters.Stop(PerfCounters.ToRgb, started);
            // Transforms run after alpha is merged, so crop, rotation and mirroring move colour
            // and alpha together.
            return ApplyTransforms(decoded, item);
        }

        private static HeifImage BuildOverlay(HeifFile file, HeifItem item, HeifImageInfo info) {
            ImageOverlay overlay = file.GetOverlay(item);
            IList<HeifItem> layers = file.FindDerivationInputs(item);
            if (overlay.OutputWidth <= 0 || overlay.OutputHeight <= 0)
                throw new HeifFormatException("An 'iovl' item declares an empty canvas.");
            // Offsets are indexed by layer position, so each array must hold at least one entry
            // per layer or the loop below would read past its end.
            if (overlay.OffsetsX == null || overlay.OffsetsY == null
                || overlay.OffsetsX.Length < layers.Count || overlay.OffsetsY.Length < layers.Count)
                throw new HeifFormatException("An 'iovl' item names " + layers.Count +
                    " layers but does not give an offset for each.");

            var canvas = new HeifImage(overlay.OutputWidth, overlay.OutputHeight);
            // Fill values are 16-bit; keeping the high byte maps 65535 to 255 and 32768 to 128.
            byte fillRed    = (byte)(overlay.Fill[0] >> 8);
            byte fillGreen  = (byte)(overlay.Fill[1] >> 8);
            byte fillBlue   = (byte)(overlay.Fill[2] >> 8);
            byte fillAlpha  = (byte)(overlay.Fill[3] >> 8);
            // The canvas counts as transparent whenever the fill is not fully opaque, even if no
            // layer carries alpha.
            canvas.HasAlpha = fillAlpha != 255;
            for (int index = 0; index < canvas.Pixels.Length; index += 4) {
                // Pixels are stored blue, green, red, alpha in that byte order.
                canvas.Pixels[index]     = fillBlue;
                canvas.Pixels[index + 1] = fillGreen;
                canvas.Pixels[index + 2] = fillRed;
                canvas.Pixels[index + 3] = fillAlpha;
            }

            // Later layers win: a layer overwrites what lies under it rather than blending.
            for (int index = 0; index < layers.Count; index++) {
                HeifImage layer = Build(file, layers[index], info);
                if (layer.HasAlpha)
                    canvas.HasAlpha = true;
                Blit(layer, canvas, overlay.OffsetsX[index], overlay.OffsetsY[index]);
            }
            return ApplyTransforms(canvas, item);
        }

        /// <summary>
        /// Copies <paramref name="source"/> onto <paramref name="target"/> at the given
        /// offset, clipping to the target - a layer may declare an offset that leaves part
        /// of it outside the canvas.
        /// </summary>
        private static void Blit(HeifImage source, HeifImage target, int left, int top) {
            // A negative offset skips the first source columns or rows; for example left = -10
            // starts copying at source column 10 into canvas column 0.
            int sourceLeft = Math.Max(0, -left);
            int sourceTop = Math.Max(0, -top);
            // right and bottom are exclusive source limits; a layer lying wholly off the canvas
            // leaves byteCount at zero or below, and nothing is copied.
            int right = Math.Min(source.Width, target.Width - left);
            int bottom = Math.Min(source.Height, target.Height - top);
            for (int row = sourceTop; row < bottom; row++) {
                int sourceOffset = row * source.Stride + sourceLeft * 4;
                int destinationOffset = (top + row) * target.Stride + (left + sourceLeft) * 4;
                // byteCount is the same for every row and could be worked out once; it is tested
                // so a layer entirely left or right of the canvas copies nothing.
                int byteCount = (right - sourceLeft) * 4;
                if (byteCount > 0)
                    Array.Copy(source.Pixels, sourceOffset, target.Pixels, destinationOffset,
                        byteCount);
            }
        }

        /// <summary>
        /// Applies the presentation properties of an item - clean aperture, rotation and
        /// mirroring - in the order the item lists them. Anything else is ignored.
        /// </summary>
        internal static HeifImage ApplyTransforms(HeifImage image, HeifItem item) {
            // The order matters: cropping before rotating gives a different rectangle than
            // rotating first, so properties are applied exactly as listed.
            foreach (ItemProperty property in item.Properties) {
                CleanAperture aperture = property as CleanAperture;
                if (aperture != null) {
                    int left, top, width, height;
                    // The rectangle is worked out against the current size, which earlier
                    // rotations may already have swapped; a rectangle that cannot be resolved
                    // leaves the image uncropped.
                    if (aperture.TryGetRectangle(image.Width, image.Height, out left,
                            out top, out width, out height))
                        image = Crop(image, left, top, width, height);
                    continue;
                }
                ImageRotation rotation = property as ImageRotation;
                if (rotation != null) {
                    if (rotation.Degrees != 0)
                        image = Rotate(image, rotation.Degrees);
                    continue;
                }
                ImageMirror mirror = property as ImageMirror;
                if (mirror != null)
                    image = Mirror(image, mirror.Axis);
            }
            return image;
        }

        private static HeifImage Crop(HeifImage source, int left, int top, int width, int height) {
            // Cropping to the full size returns the same instance instead of a copy.
            if (left == 0 && top == 0 && width == source.Width && height == source.Height)
                return source;

            var cropped = new HeifImage(width, height) { HasAlpha = source.HasAlpha };
            for (int row = 0; row < height; row++)
                Array.Copy(source.Pixels, (top + row) * source.Stride + left * 4,
                    cropped.Pixels, row * cropped.Stride, width * 4);
            return cropped;
        }

        /// <summary>Decodes only the colour planes of an item, without converting them to RGB.</summary>
        internal static YuvPicture BuildPlanes(HeifFile file, HeifItem item) {
            return DecodeItem(file, item);
        }

        /// <summary>
        /// Decodes an item to a <see cref="YuvPicture"/>: a coded image directly, or a grid
        /// by decoding its tiles - in parallel when the machine has the cores for it - and
        /// stitching them onto one canvas cut back to the declared size.
        /// </summary>
        private static YuvPicture DecodeItem(HeifFile file, HeifItem item) {
            if (!item.IsGrid)
                return DecodeCodedItem(file, item);

            ImageGrid grid = file.GetGrid(item);
            IList<HeifItem> tiles = file.FindDerivationInputs(item);
            // Extra inputs beyond TileCount are ignored; fewer would leave canvas cells without a
            // tile.
            if (tiles.Count < grid.TileCount)
                throw new HeifFormatException("A 'grid' item declares " + grid.TileCount +
                    " tiles but names " + tiles.Count + ".");

            // Every tile is decoded with the first tile's configuration, so all tiles are assumed
            // to share one set of parameter sets.
            HevcCodecConfiguration configuration = tiles[0].FindProperty<HevcCodecConfiguration>();
            if (configuration == null)
                throw new HeifFormatException("Item #" + tiles[0].Id +
                    " has no 'hvcC' configuration.");

            byte[][] tileData = new byte[grid.TileCount][];
            for (int index = 0; index < grid.TileCount; index++)
                tileData[index] = file.GetItemData(tiles[index]);

            // A peeked sequence parameter set gives the canvas geometry without the cost of
            // decoding a tile just to learn its size.
            SequenceParameterSet sps = ParameterSetStore.FromConfiguration(configuration).FirstSps;
            // firstDecoded tells the tile loop whether tile 0 still needs decoding, or was already
            // decoded here to learn the tile size.
            int firstDecoded;
            int tileWidth;
            int tileHeight;
            YuvPicture canvas;
            if (sps != null) {
                tileWidth = sps.CroppedWidth;
                tileHeight = sps.CroppedHeight;
                firstDecoded = 0;
                // The canvas takes the declared output size, which may be smaller than columns
                // times tile size; BlitTo is left to cut off tiles that overhang the edge.
                canvas = new YuvPicture(grid.OutputWidth, grid.OutputHeight, sps.ChromaFormatIdc,
                    sps.BitDepthY, sps.BitDepthC);
            } else {
                YuvPicture first = DecodeTile(tileData[0], configuration);
                tileWidth = first.Width;
                tileHeight = first.Height;
                firstDecoded = 1;
                canvas = new YuvPicture(grid.OutputWidth, grid.OutputHeight, first.ChromaFormatIdc,
                    first.BitDepthY, first.BitDepthC);
                first.BlitTo(canvas, 0, 0);
            }

            Action<int> decodeTile = index => {
                YuvPicture tile = DecodeTile(tileData[index], configuration);
                // Tiles go in row-major order; with 3 columns and 512-pixel tiles, tile 4 lands at
                // x = 512, y = 512.
                tile.BlitTo(canvas, (index % grid.Columns) * tileWidth,
                    (index / grid.Columns) * tileHeight);
            };

            // HEIF_THREADS caps the number of tiles decoded at once.
            if (grid.TileCount > 1
                && Environment.ProcessorCount > 1 && !DecodeTrace.Enabled) {
                var options = new Evvevia.ParallelOptions();
                string threads = Environment.GetEnvironmentVariable("HEIF_THREADS");
                if (threads != null)
                    options.MaxDegreeOfParallelism = int.Parse(threads);
                Evvevia.Parallel.For(firstDecoded, grid.TileCount, options,
                    index => decodeTile(index));
            } else
                for (int index = firstDecoded; index < grid.TileCount; index++)
                    decodeTile(index);
            return canvas;
        }

        private static YuvPicture DecodeTile(byte[] data, HevcCodecConfiguration configuration) {
            ParameterSetStore parameterSets = ParameterSetStore.FromConfiguration(configuration);
            return HevcImageDecoder.Decode(data, configuration, parameterSets);
        }

        private static YuvPicture DecodeCodedItem(HeifFile file, HeifItem item) {
            HevcCodecConfiguration configuration = item.FindProperty<HevcCodecConfiguration>();
            if (configuration == null)
                throw new HeifFormatException("Item #" + item.Id + " has no 'hvcC' configuration.");
            ParameterSetStore parameterSets = ParameterSetStore.FromConfiguration(configuration);
            return HevcImageDecoder.Decode(file.GetItemData(item), configuration, parameterSets);
        }

        /// <summary>
        /// Converts the luma/chroma planes of a decoded picture into an RGB <see cref="HeifImage"/>,
        /// using the matrix from <see cref="YuvToRgbCoefficients"/> with nearest-sample chroma
        /// upsampling. The auxiliary picture, when given, supplies the alpha channel - only
        /// its luma is read.
        /// <para>
        /// Each row is independent, so tall images convert in parallel bands.
        /// </para>
        /// </summary>
        private static HeifImage ToRgb(YuvPicture picture, YuvPicture alpha,
                HeifImageInfo info, bool premultiplied) {
            var image = new HeifImage(picture.Width, picture.Height);
            image.HasAlpha = alpha != null;
            // Alpha is scaled by the colour picture's luma bit depth; alphaMaximum is 255 for 8
            // bits and 1023 for 10.
            int alphaMaximum = (1 << picture.BitDepthY) - 1;

            YuvToRgbCoefficients coefficients = YuvToRgbCoefficients.For(info);

            // Parallel bands only pay off for tall images; fewer than 64 rows convert on the
            // calling thread.
            if (picture.Height >= 64 && Environment.ProcessorCount > 1)
                Evvevia.Parallel.For(0, picture.Height,
                    y => ConvertRow(picture, image, coefficients, y));
            else
                for (int y = 0; y < picture.Height; y++)
                    ConvertRow(picture, image, coefficients, y);

            if (alpha != null)
                ApplyAlpha(image, alpha, premultiplied, alphaMaximum);
            return image;
        }

        private static void ConvertRow(YuvPicture picture, HeifImage image,
                YuvToRgbCoefficients coefficients, int y) {
            byte[] pixels = image.Pixels;
            ushort[] yPlane = picture.Y;
            // Coefficient output stays at the coded bit depth; Clamp8 shifts it down, so 10-bit
            // values lose their two low bits.
            int yShift = picture.BitDepthY - 8;
            int width = picture.Width;
            int destination = y * image.Stride;
            int lumaRow = y * picture.StrideY;

            if (picture.IsMonochrome) {
                for (int x = 0; x < width; x++) {
                    byte luma = Clamp8(coefficients.ApplyLumaOnly(yPlane[lumaRow + x]), yShift);
                    pixels[destination]     = luma;
                    pixels[destination + 1] = luma;
                    pixels[destination + 2] = luma;
                    pixels[destination + 3] = 255;
                    destination += 4;
                }
                return;
            }

            ushort[] cb = picture.Cb;
            ushort[] cr = picture.Cr;
            // Nearest-sample chroma: for 4:2:0 both luma rows 2 and 3 read chroma row 1, and x /
            // SubWidthC picks the column the same way.
            int chromaRow = (y / picture.SubHeightC) * picture.StrideC;
            int subWidth = picture.SubWidthC;
            for (int x = 0; x < width; x++) {
                int chroma = chromaRow + x / subWidth;
                int red, green, blue;
                coefficients.Apply(yPlane[lumaRow + x], cb[chroma], cr[chroma],
                    out red, out green, out blue);
                pixels[destination]     = Clamp8(blue, yShift);
                pixels[destination + 1] = Clamp8(green, yShift);
                pixels[destination + 2] = Clamp8(red, yShift);
                pixels[destination + 3] = 255;
                destination += 4;
            }
        }

        /// <summary>
        /// Fills the alpha channel of an image from the luma plane of an auxiliary picture.
        /// When the item declares premultiplied alpha, the colour channels are divided by
        /// alpha to give back the straight colour.
        /// </summary>
        private static void ApplyAlpha(HeifImage image, YuvPicture alpha, bool premultiplied,
                int maxValue) {
            int shift = alpha.BitDepthY - 8;
            byte[] pixels = image.Pixels;
            for (int row = 0; row < image.Height; row++) {
                if (row >= alpha.Height)
                    break;
                int destination = row * image.Stride;
                int sourceRow = row * alpha.StrideY;
                for (int column = 0; column < image.Width; column++) {
                    if (column >= alpha.Width)
                        break;
                    // Alpha is narrowed to 8 bits by shifting; levels above 255 are clamped in
                    // case the alpha picture's depth is below 8 and the shift goes negative.
                    int level = alpha.Y[sourceRow + column] >> shift;
                    if (level > 255)
                        level = 255;
                    int pixel = destination + column * 4;
                    pixels[pixel + 3] = (byte)level;
                    // A level of zero is skipped to avoid dividing by zero; fully transparent
                    // pixels keep their colour as stored.
                    if (premultiplied && level != 0) {
                        for (int channel = 0; channel < 3; channel++) {
                            // Undoing premultiplication: a stored 64 at alpha 128 becomes 64 * 255
                            // / 128 = 127.
                            int straight = pixels[pixel + channel] * 255 / level;
                            pixels[pixel + channel] = (byte)(straight > 255 ? 255 : straight);
                        }
                    }
                }
            }
        }

        private static byte Clamp8(int value, int shift) {
            value >>= shift;
            // Coefficient results can fall below zero or exceed the 8-bit range, so both ends are
            // clamped after the shift.
            if (value <= 0)
                return 0;
            return value > 255 ? (byte)255 : (byte)value;
        }

        private static HeifImage Rotate(HeifImage source, int degrees) {
            // HEIF rotations are anti-clockwise.
            bool swap = degrees == 90 || degrees == 270;
            int width = swap ? source.Height : source.Width;
            int height = swap ? source.Width : source.Height;
            var rotated = new HeifImage(width, height) { HasAlpha = source.HasAlpha };
            for (int row = 0; row < source.Height; row++) {
                for (int column = 0; column < source.Width; column++) {
                    int destinationX, destinationY;
                    switch (degrees) {
                    case 90:  destinationX = row; destinationY = source.Width - 1 - column; break;
                    case 180: destinationX = source.Width - 1 - column;
                              destinationY = source.Height - 1 - row; break;
                    // The default branch handles 270 degrees; Rotate is never called for 0, and
                    // other values fall into this branch too.
                    default:  destinationX = source.Height - 1 - row; destinationY = column; break;
                    }
                    Array.Copy(source.Pixels, row * source.Stride + column * 4,
                        rotated.Pixels, destinationY * rotated.Stride + destinationX * 4, 4);
                }
            }
            return rotated;
        }

        private static HeifImage Mirror(HeifImage source, int axis) {
            // Axis 0 mirrors about the vertical axis, swapping left and right; axis 1
            // swaps top and bottom.
            var mirrored = new HeifImage(source.Width, source.Height) { HasAlpha = source.HasAlpha };
            for (int row = 0; row < source.Height; row++) {
                // Axis 0 keeps the row and reverses the columns; any other axis value reverses the
                // rows and keeps the columns.
                int sourceRow = (axis == 0 ? row : source.Height - 1 - row) * source.Stride;
                int destinationRow = row * mirrored.Stride;
                for (int column = 0; column < source.Width; column++) {
                    int sourceColumn = axis == 0 ? source.Width - 1 - column : column;
                    Array.Copy(source.Pixels, sourceRow + sourceColumn * 4,
                        mirrored.Pixels, destinationRow + column * 4, 4);
                }
            }
            return mirrored;
        }
    }

    /// <summary>
    /// Converts Y'CbCr to RGB in integer fixed point, with the luma constants the
    /// picture's matrix coefficients select - BT.709, FCC, BT.2020, otherwise BT.601.
    /// <para>
    /// The matrix depends only on the bit depth, the range and those constants, so it is
    /// worked out once per image and applied per pixel. Limited-range content maps its
    /// nominal span onto the whole output range; full-range content passes straight through.
    /// </para>
    /// </summary>
    internal sealed class YuvToRgbCoefficients {
        /// <summary>Builds the conversion for the matrix, bit depth and range of an image.</summary>
        public static YuvToRgbCoefficients For(HeifImageInfo info) {
            double kr, kb;
            switch (info.MatrixCoefficients) {
            // Matrix coefficients 1 is BT.709, 4 is FCC, 9 and 10 are BT.2020; every other value,
            // including 5 and 6, uses BT.601.
            case 1:  kr = 0.2126; kb = 0.0722; break;
            case 4:  kr = 0.30; kb = 0.11; break;
            case 9: case 10: kr = 0.2627; kb = 0.0593; break;
            default:         kr = 0.299; kb = 0.114; break;
            }
            // A bit depth of 0 means the image info left it unset, and 8 is assumed.
            return new YuvToRgbCoefficients(info.BitDepth == 0 ? 8 : info.BitDepth,
                info.FullRange, kr, kb);
        }

        public void Apply(int luma, int cb, int cr, out int red, out int green, out int blue) {
            int centredLuma = Luma(luma);
            int centredCb = cb - _chromaOffset;
            int centredCr = cr - _chromaOffset;
            // The coefficients are scaled by 256, so adding 128 before the shift rounds to nearest
            // instead of toward negative infinity.
            red   = centredLuma + ((_crToR * centredCr   + 128) >> 8);
            blue  = centredLuma + ((_cbToB * centredCb   + 128) >> 8);
            green = centredLuma + ((_cbToG * centredCb + _crToG * centredCr + 128) >> 8);
        }

        public int ApplyLumaOnly(int luma) {
            return Luma(luma);
        }

        // Full-range content passes through unchanged; limited-range content maps its
        // coded span onto the whole output range, clamped to it.
        private int Luma(int luma) {
            if (_fullRange)
                return luma;
            // Limited-range 8-bit luma 16 maps to 0 and 235 to 255; the scale is round(255 / 219 *
            // 256) = 298.
            int scaled = ((luma - _lumaOffset) * _lumaScale + 128) >> 8;
            return scaled < 0 ? 0 : (scaled > _maximum ? _maximum : scaled);
        }

        private readonly int _crToR;
        private readonly int _cbToG;
        private readonly int _crToG;
        private readonly int _cbToB;
        private readonly int _lumaScale;
        private readonly int _lumaOffset;
        private readonly int _chromaOffset;
        private readonly bool _fullRange;
        private readonly int _maximum;

        private YuvToRgbCoefficients(int bitDepth, bool fullRange, double kr, double kb) {
            double kg = 1 - kr - kb;
            _fullRange = fullRange;
            // Chroma is centred on half the range: 128 at 8 bits, 512 at 10.
            _chromaOffset = 1 << (bitDepth - 1);
            _maximum = (1 << bitDepth) - 1;

            double ys, cs;
            if (fullRange) {
                ys = cs = 1;
            } else {
                // Limited-range luma spans 219 steps at 8 bits and chroma 224, each shifted up by
                // bitDepth - 8 for deeper content.
                ys = (double)_maximum / (219 << bitDepth - 8);
                cs = (double)_maximum / (224 << bitDepth - 8);
            }
            _lumaScale = (int)Math.Round(ys * 256);
            _lumaOffset = fullRange ? 0 : 16 << bitDepth - 8;

            int scale = 256;
            _crToR = (int)Math.Round(2 * (1 - kr) * cs * scale);
            _cbToB = (int)Math.Round(2 * (1 - kb) * cs * scale);
            // Green takes the blue and red differences with a negative sign; for BT.601 full range
            // these work out to about -88 and -183 out of 256.
            _cbToG = -(int)Math.Round(2 * kb * (1 - kb) / kg * cs * scale);
            _crToG = -(int)Math.Round(2 * kr * (1 - kr) / kg * cs * scale);
        }
    }
}
