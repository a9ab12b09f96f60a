using System;
using System.Drawing;
using System.Globalization;

namespace Evvevia
{
    /// <summary>
    /// The outcome of one photo of a run, as the details list and the CSV export show it.
    /// </summary>
    public class OperationResult
    {
        public string OriginalFileName { get; set; }
        public string NewFileName { get; set; }
        public Size OriginalSize { get; set; }
        public Size NewSize { get; set; }
        public long OriginalFilesizeVal { get; set; }
        public long NewFilesizeVal { get; set; }
        public bool IsSuccessful { get; set; }
        public bool IsSkipped { get; set; }
        public string SuccessfulStr { get; set; }
        public string FailStr { get; set; }

        /// <summary>
        /// One CSV row in the order of frmRestore's header: original name, new name, original width
        /// and height, new width and height, original and new file size in bytes, result. Fields
        /// holding a comma, quote or line break are quoted.
        /// </summary>
        public override string ToString()
        {
            string result = (IsSuccessful && !IsSkipped) ? SuccessfulStr : FailStr;
            return String.Join(",", new[]
            {
                Csv(OriginalFileName), Csv(NewFileName),
                OriginalSize.Width.ToString(CultureInfo.InvariantCulture), OriginalSize.Height.ToString(CultureInfo.InvariantCulture),
                NewSize.Width.ToString(CultureInfo.InvariantCulture), NewSize.Height.ToString(CultureInfo.InvariantCulture),
                OriginalFilesizeVal.ToString(CultureInfo.InvariantCulture), NewFilesizeVal.ToString(CultureInfo.InvariantCulture),
                Csv(result)
            });
        }

        private static string Csv(string s)
        {
            if (s == null) return "";
            if (s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return s;
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>
    /// What Processor.ApplyProcessing wrote: the file and its dimensions (null when nothing was written).
    /// </summary>
    public class ImageResult
    {
        public string OutputFileName { get; set; }
        public Size Dimensions { get; set; }
    }
}
