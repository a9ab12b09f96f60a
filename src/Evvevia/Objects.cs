using System.Drawing;
using System.Drawing.Imaging;

namespace Evvevia
{
    /// <summary>
    /// SameAsOrignal keeps each image's input format.
    /// </summary>
    public enum OutputFormat { SameAsOrignal, Bitmap, JPEG, Gif, PNG, Tif, Targa };
    /// <summary>
    /// Choices for when an output file already exists.
    /// </summary>
    public enum OverwritePolicy { Askuser, Overwrite, Skip, Rename };
}
