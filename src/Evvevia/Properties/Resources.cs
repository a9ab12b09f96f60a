/*
 * Gives typed access to the bitmaps stored in the assembly's Resources resource set. A single
 * ResourceManager is created on first use, and each property looks up its image by name and casts
 * it to Bitmap.
 */
using System.Drawing;
using System.Resources;

namespace Evvevia.Properties
{
    /// <summary>
    /// The images in Resources.resx (simple placeholder glyphs).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first access, and later reads reuse it.
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Evvevia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// A null culture means the current UI culture is used. If no object has that name,
        /// GetObject returns null and the cast passes it through.
        /// </summary>
        internal static Bitmap UpArrow { get { return (Bitmap)ResourceManager.GetObject("UpArrow", null); } }
        internal static Bitmap DownArrow { get { return (Bitmap)ResourceManager.GetObject("DownArrow", null); } }
        internal static Bitmap Error_icon48 { get { return (Bitmap)ResourceManager.GetObject("Error_icon48", null); } }
        internal static Bitmap Success_icon48 { get { return (Bitmap)ResourceManager.GetObject("Success_icon48", null); } }
        internal static Bitmap csv_text { get { return (Bitmap)ResourceManager.GetObject("csv_text", null); } }
    }
}
