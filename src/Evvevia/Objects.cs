using System.Drawing;
using System.Drawing.Imaging;

namespace Evvevia
{
    /// <summary>
    /// SameAsOrignal keeps each image's input format; the formats after Targa are reached only
    /// that way.
    /// </summary>
    public enum OutputFormat { SameAsOrignal, Bitmap, JPEG, Gif, PNG, Tif, Targa, WebP, Heif, Avif };
    /// <summary>
    /// Choices for when an output file already exists.
    /// </summary>
    public enum OverwritePolicy { Askuser, Overwrite, Skip, Rename };
}
