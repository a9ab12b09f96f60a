/*
 * Exif directory groups that a metadata tag can belong to.
 */
namespace HeifSharp.Core.Metadata
{
    public enum ExifDirectory
    {
        Image,
        Photo,
        Gps,
        Interoperability,
        Thumbnail
    }
}
