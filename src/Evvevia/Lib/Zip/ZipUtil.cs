using System.IO;
using System.IO.Compression;

namespace Evvevia.Lib.Zip
{
    public partial class ZipUtil
    {
        /// <summary>
        /// Writes every file under sourceFolder into outputFolder\zipFileName, replacing an
        /// existing file of that name. Returns false if the zip could not be written.
        /// </summary>
        public bool CreateZipFromFolder(string sourceFolder, string outputFolder, string zipFileName)
        {
            try
            {
                string zipPath = Path.Combine(outputFolder, zipFileName);
                if (File.Exists(zipPath)) File.Delete(zipPath);
                ZipFile.CreateFromDirectory(sourceFolder, zipPath);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
