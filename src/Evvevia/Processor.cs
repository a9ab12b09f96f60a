using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Evvevia.Imaging;
using Evvevia.Imaging.Format;
using Evvevia.Imaging.Helpers;
using Evvevia.Lib;
using Evvevia.Windows.Forms.OriginalImageListView;
using HeifSharp.Core;
using WebPSharp.Core;

namespace Evvevia
{
    /// <summary>
    /// Processes one photo of a run: reads it, resizes or crops it by the run's ResizeSettings,
    /// writes it into the destination in the output format, and records the outcome in
    /// LastPhotoOperationResult.
    /// </summary>
    public static class Processor
    {
        public static string OverwriteFormApplyToAllResString = "";
        public static string OverwriteFormMainPromptResString = "";
        public static string OverwriteFormOverwriteActionResString = "";
        public static string OverwriteFormOverwriteExplanationResString = "";
        public static string OverwriteFormRenameActionResString = "";
        public static string OverwriteFormRenameExplanationResString = "";
        public static string OverwriteFormSkipActionResString = "";
        public static string OverwriteFormSkipExplanationResString = "";
        public static string OverwriteFormTitleResString = "";

        /// <summary>The quality HEIF and AVIF photos are written at: that of the JPEG and WebP writers.</summary>
        private const int CodecQuality = 75;

        /// <summary>
        /// What happens when the output file exists. Askuser shows the overwrite dialog; its
        /// "apply to all" answer is stored here for the photos that follow.
        /// </summary>
        public static OverwritePolicy OverwritePolicyToApplyToAll = OverwritePolicy.Askuser;

        public static OperationResult LastPhotoOperationResult;

        /// <summary>
        /// Processes one photo (photoNumber of photoCount, from 1) into the destination of
        /// settings. dimensions and fileSize are what the photo list read; resolution (dots per
        /// inch) converts centimetres and inches to pixels, the photo's own being used when it is
        /// empty. canAskUser false takes Askuser as Skip. Never throws: a failure is recorded in
        /// LastPhotoOperationResult and the result has no output file.
        /// </summary>
        public static ImageResult ApplyProcessing(string fileName, Size dimensions, ProcessSettings settings, SizeF resolution, long fileSize, int photoNumber, int photoCount, ImageListViewItem item, bool canAskUser)
        {
            OperationResult result = new OperationResult
            {
                OriginalFileName = fileName,
                OriginalSize = dimensions,
                OriginalFilesizeVal = fileSize,
                FailStr = ""
            };
            LastPhotoOperationResult = result;
            try
            {
                OutputFormat format = settings.OutputFormat;
                string extension = ExtensionOf(format);
                if (format == OutputFormat.SameAsOrignal)
                {
                    format = FormatFromExtension(Path.GetExtension(fileName));
                    extension = format == OutputFormat.SameAsOrignal ? ExtensionOf(OutputFormat.PNG) : Path.GetExtension(fileName);
                    if (format == OutputFormat.SameAsOrignal) format = OutputFormat.PNG;
                }
                string folder = settings.DestinationFolderSameAsOriginal ? Path.GetDirectoryName(fileName) : settings.DestinationFolder;
                string outputFileName = Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + extension);
                result.NewFileName = outputFileName;

                if (File.Exists(outputFileName))
                {
                    OverwritePolicy policy = OverwritePolicyToApplyToAll;
                    if (policy == OverwritePolicy.Askuser)
                    {
                        policy = canAskUser ? AskUser(outputFileName) : OverwritePolicy.Skip;
                    }
                    if (policy == OverwritePolicy.Skip)
                    {
                        result.IsSkipped = true;
                        result.IsSuccessful = true;
                        return new ImageResult();
                    }
                    if (policy == OverwritePolicy.Rename)
                    {
                        outputFileName = FreeFileName(outputFileName);
                        result.NewFileName = outputFileName;
                    }
                }

                using (Bitmap source = LoadImage(fileName, true))
                {
                    result.OriginalSize = source.Size;
                    SizeF dpi = (resolution.Width > 0 && resolution.Height > 0) ? resolution : new SizeF(source.HorizontalResolution, source.VerticalResolution);
                    using (Bitmap output = Resize(source, settings.ResizeSettings ?? new ResizeSettings(), dpi, format))
                    {
                        Directory.CreateDirectory(folder);
                        using (FileStream stream = new FileStream(outputFileName, FileMode.Create, FileAccess.Write))
                        {
                            SaveImage(output, stream, format);
                        }
                        result.NewSize = output.Size;
                    }
                }
                result.NewFilesizeVal = new FileInfo(outputFileName).Length;
                result.IsSuccessful = true;
                return new ImageResult { OutputFileName = outputFileName, Dimensions = result.NewSize };
            }
            catch (Exception ex)
            {
                ProgramHelper.LogException(ex);
                result.IsSuccessful = false;
                result.NewFileName = "";
                result.FailStr = ex.Message;
                return new ImageResult();
            }
        }

        #region Formats

        /// <summary>
        /// Reads a photo. This is the one place a reader for a format plugs in, known by the
        /// file's first bytes: the codecs read WebP, AVIF and HEIF, System.Drawing reads BMP, JPEG,
        /// GIF, PNG and TIFF. Anything else, and a file of these formats that System.Drawing cannot
        /// decode, throws InvalidDataException. With applyOrientation the photo is turned as its
        /// orientation says, so it stands as it is shown.
        /// </summary>
        internal static Bitmap LoadImage(string fileName, bool applyOrientation)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (HasSignature(data, 0, "RIFF") && HasSignature(data, 8, "WEBP"))
            {
                return WebPBitmap.Load(fileName, applyOrientation);
            }
            if (AVIFFormat.IsAvif(data))
            {
                return (Bitmap)AVIFFormat.Load(data, applyOrientation);
            }
            if (HeifDecoder.IsHeif(data))
            {
                return HeifBitmap.Load(fileName, applyOrientation);
            }
            // Only data with a signature of its formats goes to System.Drawing: libgdiplus (Mono)
            // misreads some data that is no image at all.
            if (IsSystemDrawingFormat(data))
            {
                try
                {
                    // The stream stays with the bitmap, which reads from it while it lives.
                    Bitmap bitmap = new Bitmap(new MemoryStream(data));
                    if (bitmap.Width > 0 && bitmap.Height > 0)
                    {
                        if (applyOrientation) WebPBitmap.ApplyOrientation(bitmap, ExifOrientation(data));
                        return bitmap;
                    }
                }
                catch (ArgumentException)
                {
                }
            }
            throw new InvalidDataException(String.Format("{0} is not an image that can be read.", Path.GetFileName(fileName)));
        }

        private static bool HasSignature(byte[] d, int offset, string signature)
        {
            if (d.Length < offset + signature.Length) return false;
            for (int i = 0; i < signature.Length; i++)
            {
                if (d[offset + i] != signature[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// The EXIF orientation of a JPEG (its "Exif" APP1 segment) or a TIFF (the file itself), 1
        /// when there is none, read from the bytes: libgdiplus (Mono) gives no EXIF tags on a
        /// bitmap read from a stream.
        /// </summary>
        private static int ExifOrientation(byte[] d)
        {
            byte[] exif = d[0] == 0xFF ? XmpData.ReadJpegApp1(new MemoryStream(d), new byte[] { (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 }) : d;
            return new WebPSharp.Core.Metadata.WebPMetadata { ExifTags = WebPSharp.Core.Metadata.ExifReader.Read(exif, 0, exif.Length) }.Orientation;
        }

        private static bool IsSystemDrawingFormat(byte[] d)
        {
            return d.Length >= 8
                && ((d[0] == 'B' && d[1] == 'M')
                || (d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF)
                || (d[0] == 'G' && d[1] == 'I' && d[2] == 'F' && d[3] == '8')
                || (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                || (d[0] == 'I' && d[1] == 'I' && d[2] == 42 && d[3] == 0)
                || (d[0] == 'M' && d[1] == 'M' && d[2] == 0 && d[3] == 42));
        }

        /// <summary>
        /// Writes an image. This is the one place a writer for a format plugs in: System.Drawing
        /// for BMP, JPEG, GIF, PNG and TIFF, TargaFormat for Targa, WebPEncoder for WebP, HeifEncoder for HEIF, AVIFFormat for AVIF.
        /// </summary>
        internal static void SaveImage(Bitmap image, Stream stream, OutputFormat format)
        {
            switch (format)
            {
                case OutputFormat.Bitmap: image.Save(stream, ImageFormat.Bmp); break;
                case OutputFormat.JPEG: image.Save(stream, ImageFormat.Jpeg); break;
                case OutputFormat.Gif: image.Save(stream, ImageFormat.Gif); break;
                case OutputFormat.Tif: image.Save(stream, ImageFormat.Tiff); break;
                case OutputFormat.Targa: TargaFormat.Save(stream, image); break;
                case OutputFormat.WebP: Write(stream, WebPEncoder.Encode(image)); break;
                case OutputFormat.Heif: Write(stream, HeifEncoder.Encode(ToHeifImage(image), CodecQuality)); break;
                case OutputFormat.Avif: AVIFFormat.Save(stream, image, BitDepth.Bits8, CodecQuality); break;
                default: image.Save(stream, ImageFormat.Png); break;
            }
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private static HeifImage ToHeifImage(Bitmap image)
        {
            HeifImage heif = new HeifImage(image.Width, image.Height) { HasAlpha = Image.IsAlphaPixelFormat(image.PixelFormat) };
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < image.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, heif.Pixels, y * heif.Stride, heif.Stride);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
            return heif;
        }

        /// <summary>
        /// The output format that keeps a file's format, from its extension; SameAsOrignal when
        /// there is no writer for it.
        /// </summary>
        private static OutputFormat FormatFromExtension(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".bmp": case ".dib": return OutputFormat.Bitmap;
                case ".jpg": case ".jpeg": case ".jpe": case ".jfif": return OutputFormat.JPEG;
                case ".gif": return OutputFormat.Gif;
                case ".png": return OutputFormat.PNG;
                case ".tif": case ".tiff": return OutputFormat.Tif;
                case ".tga": return OutputFormat.Targa;
                case ".webp": return OutputFormat.WebP;
                case ".heic": case ".heif": return OutputFormat.Heif;
                case ".avif": return OutputFormat.Avif;
                default: return OutputFormat.SameAsOrignal;
            }
        }

        private static string ExtensionOf(OutputFormat format)
        {
            switch (format)
            {
                case OutputFormat.Bitmap: return ".bmp";
                case OutputFormat.JPEG: return ".jpg";
                case OutputFormat.Gif: return ".gif";
                case OutputFormat.Tif: return ".tif";
                case OutputFormat.Targa: return ".tga";
                case OutputFormat.WebP: return ".webp";
                case OutputFormat.Heif: return ".heic";
                case OutputFormat.Avif: return ".avif";
                default: return ".png";
            }
        }

        #endregion

        #region Overwrite

        /// <summary>
        /// "name (2).ext", "name (3).ext", ...: the first that does not exist.
        /// </summary>
        private static string FreeFileName(string fileName)
        {
            string folder = Path.GetDirectoryName(fileName);
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            for (int n = 2; ; n++)
            {
                string candidate = Path.Combine(folder, String.Format("{0} ({1}){2}", name, n, extension));
                if (!File.Exists(candidate)) return candidate;
            }
        }

        /// <summary>
        /// Shows the overwrite dialog on the thread of the program's open window (this runs on the
        /// background worker) and returns the choice; closing the dialog skips the file.
        /// </summary>
        private static OverwritePolicy AskUser(string outputFileName)
        {
            Form owner = null;
            foreach (Form open in Application.OpenForms)
            {
                if (open.Visible) owner = open;
            }
            Func<OverwritePolicy> ask = delegate
            {
                using (frmOverwrite frm = new frmOverwrite())
                {
                    frm.SetTexts(OverwriteFormTitleResString, String.Format(OverwriteFormMainPromptResString, outputFileName),
                        OverwriteFormOverwriteActionResString, OverwriteFormOverwriteExplanationResString,
                        OverwriteFormSkipActionResString, OverwriteFormSkipExplanationResString,
                        OverwriteFormRenameActionResString, OverwriteFormRenameExplanationResString,
                        OverwriteFormApplyToAllResString);
                    if (frm.ShowDialog(owner) != DialogResult.OK) return OverwritePolicy.Skip;
                    if (frm.ApplyToAll) OverwritePolicyToApplyToAll = frm.Choice;
                    return frm.Choice;
                }
            };
            if (owner != null && owner.InvokeRequired) return (OverwritePolicy)owner.Invoke(ask);
            return ask();
        }

        #endregion

        #region Resize

        /// <summary>
        /// How a photo becomes its output: a canvas of Size (cleared to Background when it is not
        /// null), onto which the part Source of the photo is drawn at Destination.
        /// </summary>
        internal class ResizePlan
        {
            public Size Size;
            public RectangleF Source;
            public Rectangle Destination;
            public Color? Background;
        }

        /// <summary>
        /// The photo resized by settings. A maximum file size is met by the largest scale whose
        /// encoding in format fits it (at most the original size). The quarter turns of
        /// ResizeOption come after the resize.
        /// </summary>
        internal static Bitmap Resize(Bitmap source, ResizeSettings settings, SizeF dpi, OutputFormat format)
        {
            Bitmap output;
            long maxBytes = MaxFileSize(settings);
            if (maxBytes > 0)
            {
                output = Draw(source, Scaled(source.Size, 1.0), dpi);
                if (EncodedLength(output, format) > maxBytes)
                {
                    double low = 0, high = 1;
                    for (int i = 0; i < 12; i++)
                    {
                        double mid = (low + high) / 2;
                        using (Bitmap trial = Draw(source, Scaled(source.Size, mid), dpi))
                        {
                            if (EncodedLength(trial, format) <= maxBytes) low = mid; else high = mid;
                        }
                    }
                    output.Dispose();
                    output = Draw(source, Scaled(source.Size, low), dpi);
                }
            }
            else
            {
                output = Draw(source, Plan(source.Size, settings, dpi), dpi);
            }

            if (settings.ResizeOption == ResizeOptionType.Rotate90) output.RotateFlip(RotateFlipType.Rotate90FlipNone);
            else if (settings.ResizeOption == ResizeOptionType.Rotate90Left) output.RotateFlip(RotateFlipType.Rotate270FlipNone);
            return output;
        }

        /// <summary>
        /// The limit in bytes when the settings ask for a maximum file size (the custom width, or
        /// the side value for a side resize, in bytes or kilobytes), else 0.
        /// </summary>
        private static long MaxFileSize(ResizeSettings settings)
        {
            bool side = ModeOf(settings) == ResizeMode.SideSize;
            if (!side && settings.PresetType != PresetOptionType.Small) return 0;
            ResizeMeasurement unit = side ? settings.SideMeasurementType : settings.MeasurementType;
            decimal value = side ? settings.CustomSide : settings.Width;
            if (unit == ResizeMeasurement.MaxImageSizeBytes) return Math.Max(1, (long)value);
            if (unit == ResizeMeasurement.MaxImageSizeKilobytes) return Math.Max(1, (long)(value * 1024));
            return 0;
        }

        private static long EncodedLength(Bitmap image, OutputFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                SaveImage(image, ms, format);
                return ms.Length;
            }
        }

        private static Bitmap Draw(Bitmap source, ResizePlan plan, SizeF dpi)
        {
            Bitmap output = new Bitmap(plan.Size.Width, plan.Size.Height, PixelFormat.Format32bppArgb);
            if (dpi.Width > 0 && dpi.Height > 0) output.SetResolution(dpi.Width, dpi.Height);
            using (Graphics g = Graphics.FromImage(output))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                if (plan.Background.HasValue) g.Clear(plan.Background.Value);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Keeps the edge pixels from blending with the transparent outside of the photo.
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                g.DrawImage(source, plan.Destination, plan.Source.X, plan.Source.Y, plan.Source.Width, plan.Source.Height, GraphicsUnit.Pixel, attributes);
            }
            return output;
        }

        /// <summary>
        /// The older mode names as the mode the panel offers that does the same.
        /// </summary>
        private static ResizeMode ModeOf(ResizeSettings settings)
        {
            switch (settings.ResizeMode)
            {
                case ResizeMode.Fit: case ResizeMode.Stretch: return ResizeMode.Factor;
                case ResizeMode.Crop: return ResizeMode.CropFull;
                case ResizeMode.Side: return ResizeMode.SideSize;
                case ResizeMode.Pad: return ResizeMode.FitExact;
                default: return settings.ResizeMode;
            }
        }

        /// <summary>
        /// The plan for a photo of photoSize (dpi: its resolution in dots per inch) under
        /// settings, for every unit but a maximum file size.
        /// A side resize scales the photo so the chosen side gets the side value. The other modes
        /// take a target box: PresetType Small (no preset) means the custom width and height in
        /// their unit; a preset gives its pixel box, the screen's size, a number of megapixels at
        /// the photo's aspect ratio, or an aspect ratio (Square, 4:3, ...) whose box is the
        /// largest of that ratio inside the photo (the smallest around it for FitExact), and with
        /// which Factor crops like CropFull; the headings keep the photo's size. With
        /// ReverseWidthAndHeightForOrientation the box is turned to the photo's orientation.
        /// Then Factor fits the photo inside the box (or stretches it to the box when the aspect
        /// ratio is not kept), FitExact fits it inside a canvas of the box padded with
        /// PaddingBackColor at FitAtPosition, CropFull scales it to cover the box and cuts it at
        /// CropXYPosition or, when UseCustomCropXYCoordinates, from CustomCropXYCoordinates, and
        /// CropSize keeps it at its size and cuts the box from its middle. DoNotEnlargeIfSmaller
        /// limits every scale to 1, so crops and boxes never exceed the photo.
        /// </summary>
        internal static ResizePlan Plan(Size photoSize, ResizeSettings settings, SizeF dpi)
        {
            int w = photoSize.Width, h = photoSize.Height;
            ResizeMode mode = ModeOf(settings);
            if (dpi.Width <= 0 || dpi.Height <= 0) dpi = new SizeF(96, 96);

            if (mode == ResizeMode.SideSize)
            {
                double scale;
                if (settings.SideMeasurementType == ResizeMeasurement.Percentage)
                {
                    scale = settings.PercentSide / 100.0;
                }
                else
                {
                    bool horizontal = settings.SideType == ResizeBySideType.Width
                        || (settings.SideType == ResizeBySideType.LargestSide && w >= h)
                        || (settings.SideType == ResizeBySideType.SmallestSide && w < h);
                    double side = DimensionsHelper.ConvertMeasurementValueToPixels(settings.CustomSide, (int)Math.Round(horizontal ? dpi.Width : dpi.Height), settings.SideMeasurementType);
                    scale = side / (horizontal ? w : h);
                }
                return Scaled(photoSize, Limit(scale, settings));
            }

            bool aspectPreset = false;
            SizeF box;
            PresetOptionType preset = settings.PresetType;
            if (preset == PresetOptionType.Small)
            {
                if (settings.MeasurementType == ResizeMeasurement.Percentage)
                {
                    box = new SizeF(w * settings.PercentWidth / 100f, h * settings.PercentHeight / 100f);
                }
                else
                {
                    box = new SizeF(DimensionsHelper.ConvertMeasurementValueToPixels(settings.Width, (int)Math.Round(dpi.Width), settings.MeasurementType), DimensionsHelper.ConvertMeasurementValueToPixels(settings.Height, (int)Math.Round(dpi.Height), settings.MeasurementType));
                }
            }
            else
            {
                SizeF ratio;
                double megapixels;
                if (PresetRatio(preset, out ratio))
                {
                    aspectPreset = true;
                    double fit = mode == ResizeMode.FitExact ? Math.Max(w / ratio.Width, h / ratio.Height) : Math.Min(w / ratio.Width, h / ratio.Height);
                    box = new SizeF((float)(ratio.Width * fit), (float)(ratio.Height * fit));
                }
                else if (PresetMegapixels(preset, out megapixels))
                {
                    double k = Math.Sqrt(megapixels * 1000000.0 / ((double)w * h));
                    box = new SizeF((float)(w * k), (float)(h * k));
                }
                else if (preset == PresetOptionType.ScreenSize)
                {
                    box = SystemInformation.PrimaryMonitorSize;
                }
                else
                {
                    Size pixels;
                    box = PresetPixels(preset, out pixels) ? pixels : (SizeF)photoSize;
                }
            }

            if (settings.ReverseWidthAndHeightForOrientation && w != h && box.Width != box.Height && (w > h) != (box.Width > box.Height))
            {
                box = new SizeF(box.Height, box.Width);
            }
            int bw = Math.Max(1, (int)Math.Round(box.Width));
            int bh = Math.Max(1, (int)Math.Round(box.Height));

            if (mode == ResizeMode.Factor && aspectPreset) mode = ResizeMode.CropFull;
            switch (mode)
            {
                case ResizeMode.FitExact:
                {
                    double scale = Limit(Math.Min((double)bw / w, (double)bh / h), settings);
                    int sw = Math.Max(1, (int)Math.Round(w * scale));
                    int sh = Math.Max(1, (int)Math.Round(h * scale));
                    Point at = Anchor(settings.FitAtPosition, bw - sw, bh - sh);
                    return new ResizePlan
                    {
                        Size = new Size(bw, bh),
                        Source = new RectangleF(0, 0, w, h),
                        Destination = new Rectangle(at.X, at.Y, sw, sh),
                        Background = settings.PaddingBackColor
                    };
                }
                case ResizeMode.CropFull:
                case ResizeMode.CropSize:
                {
                    double scale = mode == ResizeMode.CropSize ? 1.0 : Limit(Math.Max((double)bw / w, (double)bh / h), settings);
                    int sw = Math.Max(1, (int)Math.Round(w * scale));
                    int sh = Math.Max(1, (int)Math.Round(h * scale));
                    int cw = Math.Min(bw, sw), ch = Math.Min(bh, sh);
                    Point at = mode == ResizeMode.CropFull && settings.UseCustomCropXYCoordinates
                        ? new Point(Math.Max(0, Math.Min(settings.CustomCropXYCoordinates.X, sw - cw)), Math.Max(0, Math.Min(settings.CustomCropXYCoordinates.Y, sh - ch)))
                        : Anchor(mode == ResizeMode.CropFull ? settings.CropXYPosition : AnchorPosition.Center, sw - cw, sh - ch);
                    return new ResizePlan
                    {
                        Size = new Size(cw, ch),
                        Source = new RectangleF((float)(at.X / scale), (float)(at.Y / scale), (float)(cw / scale), (float)(ch / scale)),
                        Destination = new Rectangle(0, 0, cw, ch)
                    };
                }
                default:
                {
                    if (!settings.MaintainAspectRatio)
                    {
                        if (settings.DoNotEnlargeIfSmaller)
                        {
                            bw = Math.Min(bw, w);
                            bh = Math.Min(bh, h);
                        }
                        return new ResizePlan { Size = new Size(bw, bh), Source = new RectangleF(0, 0, w, h), Destination = new Rectangle(0, 0, bw, bh) };
                    }
                    return Scaled(photoSize, Limit(Math.Min(box.Width / w, box.Height / h), settings));
                }
            }
        }

        private static ResizePlan Scaled(Size photoSize, double scale)
        {
            Size size = new Size(Math.Max(1, (int)Math.Round(photoSize.Width * scale)), Math.Max(1, (int)Math.Round(photoSize.Height * scale)));
            return new ResizePlan { Size = size, Source = new RectangleF(0, 0, photoSize.Width, photoSize.Height), Destination = new Rectangle(Point.Empty, size) };
        }

        private static double Limit(double scale, ResizeSettings settings)
        {
            return settings.DoNotEnlargeIfSmaller ? Math.Min(scale, 1.0) : scale;
        }

        /// <summary>
        /// Where a part of free extra pixels goes (a padded photo inside its canvas, or a crop
        /// inside the scaled photo): none, half or all of them, by column and row.
        /// </summary>
        private static Point Anchor(AnchorPosition position, int freeX, int freeY)
        {
            int column = (int)position % 3, row = (int)position / 3;
            return new Point(freeX * column / 2, freeY * row / 2);
        }

        private static bool PresetPixels(PresetOptionType preset, out Size size)
        {
            switch (preset)
            {
                case PresetOptionType.P1600x1200: size = new Size(1600, 1200); return true;
                case PresetOptionType.P1280x1024: size = new Size(1280, 1024); return true;
                case PresetOptionType.P1280x960: size = new Size(1280, 960); return true;
                case PresetOptionType.P1024x768: size = new Size(1024, 768); return true;
                case PresetOptionType.P1024x640: size = new Size(1024, 640); return true;
                case PresetOptionType.P800x600: size = new Size(800, 600); return true;
                case PresetOptionType.P800x480: size = new Size(800, 480); return true;
                case PresetOptionType.P512x384: size = new Size(512, 384); return true;
                case PresetOptionType.P512x342: size = new Size(512, 342); return true;
                case PresetOptionType.P480x300: size = new Size(480, 300); return true;
                case PresetOptionType.P320x240: size = new Size(320, 240); return true;
                case PresetOptionType.P320x200: size = new Size(320, 200); return true;
                case PresetOptionType.P288x240: size = new Size(288, 240); return true;
                case PresetOptionType.P240x400: size = new Size(240, 400); return true;
                case PresetOptionType.P240x320Palm: size = new Size(240, 320); return true;
                case PresetOptionType.P160x96: size = new Size(160, 96); return true;
                case PresetOptionType.P176x144: size = new Size(176, 144); return true;
                case PresetOptionType.P160x120: size = new Size(160, 120); return true;
                case PresetOptionType.P128x96: size = new Size(128, 96); return true;
                case PresetOptionType.P128x64: size = new Size(128, 64); return true;
                case PresetOptionType.P240x320Motorola: size = new Size(240, 320); return true;
                case PresetOptionType.P176x220: size = new Size(176, 220); return true;
                case PresetOptionType.P120x130Nokia3410: size = new Size(120, 130); return true;
                case PresetOptionType.P120x130Nokia8310: size = new Size(120, 130); return true;
                case PresetOptionType.P89x76: size = new Size(89, 76); return true;
                case PresetOptionType.P101x80: size = new Size(101, 80); return true;
                case PresetOptionType.P120x68: size = new Size(120, 68); return true;
                case PresetOptionType.HD720: size = new Size(1280, 720); return true;
                case PresetOptionType.HD1080: size = new Size(1920, 1080); return true;
                default: size = Size.Empty; return false;
            }
        }

        private static bool PresetRatio(PresetOptionType preset, out SizeF ratio)
        {
            switch (preset)
            {
                case PresetOptionType.Square: ratio = new SizeF(1, 1); return true;
                case PresetOptionType.R4x3: ratio = new SizeF(4, 3); return true;
                case PresetOptionType.R3x3: ratio = new SizeF(3, 3); return true;
                case PresetOptionType.R7x3: ratio = new SizeF(7, 3); return true;
                case PresetOptionType.R5x3: ratio = new SizeF(5, 3); return true;
                case PresetOptionType.R5x4: ratio = new SizeF(5, 4); return true;
                case PresetOptionType.R5x5: ratio = new SizeF(5, 5); return true;
                case PresetOptionType.R7x5: ratio = new SizeF(7, 5); return true;
                case PresetOptionType.R3x2: ratio = new SizeF(3, 2); return true;
                case PresetOptionType.R8x5: ratio = new SizeF(8, 5); return true;
                case PresetOptionType.R9x5: ratio = new SizeF(9, 5); return true;
                case PresetOptionType.R16x9: ratio = new SizeF(16, 9); return true;
                case PresetOptionType.R16x10: ratio = new SizeF(16, 10); return true;
                case PresetOptionType.R16x15: ratio = new SizeF(16, 15); return true;
                case PresetOptionType.R21x9: ratio = new SizeF(21, 9); return true;
                default: ratio = SizeF.Empty; return false;
            }
        }

        private static bool PresetMegapixels(PresetOptionType preset, out double megapixels)
        {
            switch (preset)
            {
                case PresetOptionType.MP0_2Landscape: megapixels = 0.2; return true;
                case PresetOptionType.MP0_3: megapixels = 0.3; return true;
                case PresetOptionType.MP0_5Yahoo: case PresetOptionType.MP0_5: megapixels = 0.5; return true;
                case PresetOptionType.MP0_8: megapixels = 0.8; return true;
                case PresetOptionType.MP1: case PresetOptionType.MP1Yahoo: megapixels = 1; return true;
                case PresetOptionType.MP1_2: megapixels = 1.2; return true;
                case PresetOptionType.MP1_3: megapixels = 1.3; return true;
                case PresetOptionType.MP1_4: megapixels = 1.4; return true;
                case PresetOptionType.MP1_8: megapixels = 1.8; return true;
                case PresetOptionType.MP2: megapixels = 2; return true;
                case PresetOptionType.MP3: megapixels = 3; return true;
                case PresetOptionType.MP3_1: megapixels = 3.1; return true;
                case PresetOptionType.MP4: megapixels = 4; return true;
                case PresetOptionType.MP5: megapixels = 5; return true;
                case PresetOptionType.MP6: megapixels = 6; return true;
                case PresetOptionType.MP7: megapixels = 7; return true;
                case PresetOptionType.MP8: megapixels = 8; return true;
                case PresetOptionType.MP10: megapixels = 10; return true;
                case PresetOptionType.MP12: megapixels = 12; return true;
                default: megapixels = 0; return false;
            }
        }

        #endregion
    }
}
