/*
 * Expands a filename mask of brace tokens into an output name for a processed image, and formats
 * byte counts for display. BuildOuputFilenameFromMask passes a non-blank mask to ReplaceArgs and
 * appends the source extension. ReplaceArgsEx also expands an image count and photo metadata
 * tokens. Both expansions first turn {#} runs into a zero-padded index through ReplaceImageNumber,
 * which splices text with ReplaceFun, and then make plain ordinal String.Replace calls for the
 * path, clock and size tokens. Metadata tokens go through MatchAndReplacePattern, which finds them
 * with a case-insensitive regex and gets each value from the PhotoItem through
 * getFormattedTextForPattern.
 */
using System;
using System.IO;

namespace Evvevia.Imaging.Helpers
{
    public static class FilenameHelper
    {
        /// <summary>
        /// Builds a new filename from a mask. If the FilenameMask is empty, it uses the Original filename instead.
        /// </summary>
        /// <param name="OriginalFileName">Source filename</param>
        /// <param name="FilenameMask">Filename mask</param>
        /// <param name="LowercaseFileExtension">Converts the file extension to lower case</param>
        /// <param name="NewWidth">Width of the output filename</param>
        /// <param name="NewHeight">Height of the output filename</param>
        /// <param name="PercentWidth">% of Width of the output filename</param>
        /// <param name="PercentHeight">% of Height of the output filename</param>
        /// <param name="nIndex">Index of the current image, use '0' for the first one</param>
        /// <returns>The output filename</returns>
        public static String BuildOuputFilenameFromMask(String OriginalFileName, string FilenameMask, bool LowercaseFileExtension, int NewWidth, int NewHeight, int PercentWidth, int PercentHeight, int nIndex)
        {
            String sFileName = Path.GetFileName(OriginalFileName);
            String sFileNameFolder = Path.GetFileName(Path.GetDirectoryName(OriginalFileName));
            String sFileExtension = Path.GetExtension(OriginalFileName);
            // Lowercasing affects only the extension appended after a mask. With a null or blank
            // mask the result is the name from GetFileName, with its extension left as it was.
            if (LowercaseFileExtension) sFileExtension = sFileExtension.ToLower();
            String sTempFilename = FilenameMask;
            // A mask made only of whitespace counts as no mask, so the original name is returned.
            if (FilenameMask != null)
                if (FilenameMask.Trim().Length > 0)
                {
                    // we have a mask!
                    sTempFilename = ReplaceArgs(sTempFilename, OriginalFileName, nIndex, NewWidth, NewHeight, PercentWidth, PercentHeight);
                    // The mask carries no extension of its own. For example, the mask
                    // "{FileNameWithoutExtension}_{W}" with "IMG.JPG", width 800 and lowercasing
                    // on gives "IMG_800" + ".jpg".
                    sFileName = String.Format("{0}{1}", sTempFilename, sFileExtension);
                }
            return sFileName;
        }

        /// <summary>
        /// Expands the non-metadata tokens. Text without tokens comes back unchanged, and any brace
        /// token not listed here stays as written.
        /// </summary>
        public static string ReplaceArgs(string Text, string OriginalFilename, int nIndex, int NewWidth, int NewHeight, int PercentWidth, int PercentHeight)
        {
            String sFileNameWithoutExtension = Path.GetFileNameWithoutExtension(OriginalFilename);
            String sFileName = Path.GetFileName(OriginalFilename);
            String sFileNamePath = Path.GetDirectoryName(OriginalFilename);
            // Strips the root from the directory and forces backslash separators, e.g.
            // "C:\Photos\Trip\img.jpg" on Windows gives "Photos\Trip". OriginalFilename needs a
            // directory part: if GetDirectoryName returns null, this line throws.
            String sRelDir = sFileNamePath.Substring(Path.GetPathRoot(sFileNamePath).Length).Replace(Path.DirectorySeparatorChar, '\\');
            String sFileNameFolder = Path.GetFileName(Path.GetDirectoryName(OriginalFilename));
            // {#} runs are expanded before any other token and are numbered from nIndex itself,
            // because StartNumberingAt keeps its default of 1.
            Text = ReplaceImageNumber(Text, nIndex);

            // String.Replace is ordinal and case-sensitive, so {h} (hour) and {H} (height) stay
            // distinct. {W} cannot hit {WP}, because the closing brace must follow the W.
            Text = Text.Replace("{FileName}", sFileName);
            Text = Text.Replace("{RelDir}", sRelDir);
            Text = Text.Replace("{FileNameFolder}", sFileNameFolder);
            Text = Text.Replace("{FileNameWithoutExtension}", sFileNameWithoutExtension);
            // Clock tokens use the local time at the moment of the call: two-digit day, month and
            // year, and the hour on a 24-hour clock.
            Text = Text.Replace("{D}", DateTime.Now.ToString("dd"));
            Text = Text.Replace("{M}", DateTime.Now.ToString("MM"));
            Text = Text.Replace("{Y}", DateTime.Now.ToString("yy"));
            Text = Text.Replace("{h}", DateTime.Now.ToString("HH"));
            // Sizes and percentages print as plain integers, e.g. 800 for {W} and 50 for {WP}.
            Text = Text.Replace("{W}", NewWidth.ToString());
            Text = Text.Replace("{H}", NewHeight.ToString());
            Text = Text.Replace("{WP}", PercentWidth.ToString());
            Text = Text.Replace("{HP}", PercentHeight.ToString());

            return Text;
        }

        /// <summary>
        /// Same expansion as ReplaceArgs, plus {IC} and the photo metadata tokens. Each metadata
        /// token is the token name followed by an optional ":format" made of word characters, in
        /// braces, e.g. {CAMERAMAKE} or {DATETAKEN:yyyyMMdd}.
        /// </summary>
        public static string ReplaceArgsEx(string Text, string OriginalFilename, int nIndex, int NewWidth, int NewHeight,
                                           int PercentWidth, int PercentHeight, int ImageCount, PhotoItem photo)
        {

            // The path pieces and {#} handling are the same as in ReplaceArgs, so the same
            // precondition on OriginalFilename applies.
            String sFileNameWithoutExtension = Path.GetFileNameWithoutExtension(OriginalFilename);
            String sFileName = Path.GetFileName(OriginalFilename);
            String sFileNamePath = Path.GetDirectoryName(OriginalFilename);
            String sRelDir = sFileNamePath.Substring(Path.GetPathRoot(sFileNamePath).Length).Replace(Path.DirectorySeparatorChar, '\\');
            String sFileNameFolder = Path.GetFileName(Path.GetDirectoryName(OriginalFilename));
            Text = ReplaceImageNumber(Text, nIndex);


            // Each call inserts the constant into the regex without escaping and wraps the result
            // in braces. The format accepts only word characters, so a date token with ":yyyyMMdd"
            // expands, but one with ":yyyy-MM-dd" does not match and stays in the name literally.
            Text = MatchAndReplacePattern(Text, String.Format(@"({0}(:((\w)*))?)", photoItem.DATETAKEN), photo);
            Text = MatchAndReplacePattern(Text, String.Format(@"({0}(:((\w)*))?)", photoItem.CREATIONDATE), photo);
            Text = MatchAndReplacePattern(Text, String.Format(@"({0}(:((\w)*))?)", photoItem.DATEMODIFIED), photo);

            Text = Text.Replace("{FileName}", sFileName);
            Text = Text.Replace("{RelDir}", sRelDir);
            Text = Text.Replace("{FileNameFolder}", sFileNameFolder);
            Text = Text.Replace("{FileNameWithoutExtension}", sFileNameWithoutExtension);
            Text = Text.Replace("{D}", DateTime.Now.ToString("dd"));
            Text = Text.Replace("{M}", DateTime.Now.ToString("MM"));
            Text = Text.Replace("{Y}", DateTime.Now.ToString("yy"));
            Text = Text.Replace("{h}", DateTime.Now.ToString("HH"));
            Text = Text.Replace("{W}", NewWidth.ToString());
            Text = Text.Replace("{H}", NewHeight.ToString());
            Text = Text.Replace("{WP}", PercentWidth.ToString());
            Text = Text.Replace("{HP}", PercentHeight.ToString());
            //{IC} for Image Count
            Text = Text.Replace("{IC}", ImageCount.ToString());

            // These tokens take no format. Any ":format" after one of them is still matched and
            // dropped along with the token, and the token becomes the bare property value.
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.CAMERAMODEL), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.CAMERAMAKE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.TITLE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.KEYWORDS), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.COMMENTS), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.AUTHOR), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.SUBJECTDISTANCE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.SUBJECT), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.ARTIST), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.COPYRIGHT), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.APERTURE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.FNUMBER), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.EXPOSURETIME), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.ISOSPEED), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.FOCALLENGTH), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.IMAGEDESCRIPTION), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.METERINGMODE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.LENSMAKE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.LENSMODEl), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.CONTRAST), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.BRIGHTNESS), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.LIGHTSOURCE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.SHUTTERSPEED), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.Sharpness), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.Saturation), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.Software), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.DIGIZOOM), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.FLASHMODE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.FLASHENERGY), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.EXPOSUREBIAS), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.EXIFVERSION), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.EXPOSUREPROGRAM), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.FLASHMAKE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.FLASHMODEL), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.MAXAPERATURE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.WHITEBALANCE), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.CAMERASERIAL), photo);
            Text = MatchAndReplacePattern(Text, string.Format(@"({0}(:((\w)*))?)", photoItem.PHOTOMETRIC_INTERPRETATION), photo);
            return Text;
        }

        /// <summary>
        /// An empty format falls back to the date and the time to the minute, with no separator such
        /// as ':' or '/' that a file name cannot hold.
        /// </summary>
        private static string getDateFormat(string inputDateFormat)
        {
            // Null is treated like an empty format. Any other text goes straight to
            // DateTime.ToString as a custom format.
            if (String.IsNullOrEmpty(inputDateFormat))
            {
                inputDateFormat = "yyyy-MM-dd HH-mm";
            }
            return inputDateFormat;
        }
        /// <summary>
        /// Maps a lowercased token name to its PhotoItem value. A case matches only when the
        /// photoItem constant equals that lowercase text. Unknown names give an empty string, and
        /// dateFormatter is used only by the three date cases.
        /// </summary>
        private static string getFormattedTextForPattern(string patternItem, PhotoItem photo, string dateFormatter = "")
        {
            //lower case for switch statement
            switch (patternItem.ToLower())
            {
                // String properties are returned as they are. If one is null, String.Replace in
                // MatchAndReplacePattern removes the token instead of filling it.
                case photoItem.TITLE:
                    return photo.Title;
                case photoItem.KEYWORDS:
                    return photo.Keywords;
                case photoItem.COMMENTS:
                    return photo.Comments;
                case photoItem.AUTHOR:
                    return photo.Authors;
                case photoItem.SUBJECT:
                    return photo.Subject;
                case photoItem.ARTIST:
                    return photo.Artist;
                case photoItem.DATETAKEN:
                    // DateTime.MinValue marks a date that is not set. When the taken date is
                    // unset, the creation date stands in for it, and with both unset the token
                    // expands to nothing.
                    if (!photo.Datetaken.Equals(DateTime.MinValue))
                        return photo.Datetaken.ToString(getDateFormat(dateFormatter));
                    if (!photo.CreationDate.Equals(DateTime.MinValue))
                        return photo.CreationDate.ToString(getDateFormat(dateFormatter));
                    return string.Empty;
                case photoItem.COPYRIGHT:
                    return photo.Copyright;
                case photoItem.APERTURE:
                    return photo.Aperature;
                case photoItem.CAMERAMAKE:
                    return photo.CameraMake;
                case photoItem.CAMERAMODEL:
                    return photo.CameraModel;
                case photoItem.CREATIONDATE:
                    if (!photo.CreationDate.Equals(DateTime.MinValue))
                        return photo.CreationDate.ToString(getDateFormat(dateFormatter));
                    return string.Empty;
                case photoItem.DATEMODIFIED:
                    if (!photo.ModifiedDate.Equals(DateTime.MinValue))
                        return photo.ModifiedDate.ToString(getDateFormat(dateFormatter));
                    return string.Empty;
                case photoItem.FNUMBER:
                    return photo.FNumber;
                case photoItem.EXPOSURETIME:
                    return photo.ExposureTime;
                case photoItem.ISOSPEED:
                    return photo.ISOSpeed;
                case photoItem.FOCALLENGTH:
                    return photo.FocalLength;
                case photoItem.IMAGEDESCRIPTION:
                    return photo.ImageDescription;
                case photoItem.METERINGMODE:
                    return photo.MeteringMode;
                case photoItem.LENSMAKE:
                    return photo.LensMake;
                case photoItem.LENSMODEl:
                    return photo.LensModel;
                case photoItem.CONTRAST:
                    return photo.Contrast;
                case photoItem.BRIGHTNESS:
                    return photo.Brightness;
                case photoItem.LIGHTSOURCE:
                    return photo.LightSource;
                case photoItem.SHUTTERSPEED:
                    return photo.ShutterSpeed;
                case photoItem.Sharpness:
                    return photo.Sharpness;
                case photoItem.Saturation:
                    return photo.Saturation;
                case photoItem.Software:
                    return photo.Software;
                case photoItem.DIGIZOOM:
                    return photo.DigitalZoom;
                case photoItem.SUBJECTDISTANCE:
                    return photo.SubjectDistance;
                case photoItem.FLASHMODE:
                    return photo.FlashMode;
                case photoItem.FLASHENERGY:
                    return photo.FlashEnergy;
                case photoItem.EXPOSUREBIAS:
                    return photo.ExposureBias;
                case photoItem.EXIFVERSION:
                    return photo.ExifVersion;
                case photoItem.EXPOSUREPROGRAM:
                    return photo.ExposureProgram;
                case photoItem.FLASHMAKE:
                    return photo.FlashMake;
                case photoItem.FLASHMODEL:
                    return photo.FlashModel;
                case photoItem.MAXAPERATURE:
                    return photo.MaxAperature;
                case photoItem.WHITEBALANCE:
                    return photo.WhiteBalance;
                case photoItem.CAMERASERIAL:
                    return photo.CameraSerialNumber;
                case photoItem.PHOTOMETRIC_INTERPRETATION:
                    return photo.Photometricinterpretation;
            }
            return string.Empty;
        }
        /// <summary>
        /// Finds every occurrence of one token in the text, with or without a format, and replaces
        /// each with its value from photo.
        /// </summary>
        private static String MatchAndReplacePattern(String inputText, string pattern, PhotoItem photo)
        {
            //Match for Token pattern AND Optional Formatting, in braces like every other mask token
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(inputText, @"\{" + pattern + @"\}", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                // The match collection was built from the text as passed in, so reassigning
                // inputText inside the loop does not change what is iterated. Replace swaps every
                // copy of the matched text at once, so a repeated token is filled on its first
                // hit, and later hits find nothing left to replace.
                if (m.Success)
                {
                    // Group 1 is the token with its ":format", group 2 the ":format", group 3 the format.
                    var patternToken = m.Groups[1].Value.Substring(0, m.Groups[1].Length - m.Groups[2].Length).ToLower();
                    //if token is a date, look for formatting rule
                    if (patternToken == photoItem.CREATIONDATE ||
                        patternToken == photoItem.DATEMODIFIED ||
                        patternToken == photoItem.DATETAKEN)
                    {
                        // Taking group 2 off group 1 leaves the bare name, e.g.
                        // "DateTaken:yyyyMMdd" minus ":yyyyMMdd" gives "datetaken" after ToLower.
                        // Group 3 is "yyyyMMdd", or empty when no format was given, and
                        // getDateFormat turns empty into its default.
                        var dateFormatString = m.Groups[3].Value;
                        inputText = inputText.Replace(m.Value, getFormattedTextForPattern(patternToken, photo, dateFormatString));
                    }
                    else
                    {
                        inputText = inputText.Replace(m.Value, getFormattedTextForPattern(patternToken, photo, ""));
                    }
                }
            }
            return inputText;
        }
        /// <summary>
        /// Turns each "{#}", plus any '#' characters right after it, into the index padded with
        /// zeros. The width is two digits plus one per trailing '#': with index 7, "{#}" gives "07"
        /// and "{#}##" gives "0007". Longer numbers are not cut, so 123 in "{#}" stays "123".
        /// </summary>
        public static string ReplaceImageNumber(string SourceText, int nIndex, int StartNumberingAt = 1)
        {
            // Values of zero or below become 0, so the printed number is nIndex + StartNumberingAt
            // - 1. With the default of 1 it is nIndex itself, and with 0 it is nIndex - 1.
            if (StartNumberingAt <= 0) StartNumberingAt = 0;
            // A null SourceText throws here, outside the try. Empty text returns "" at once.
            if (SourceText.Length > 0)
            {
                try
                {
                    int iOldLen = "{#}".Length, iFromPos = 0;
                    while (iFromPos < SourceText.Length)
                    {
                        var startPos = SourceText.IndexOf("{#}", iFromPos);
                        if (startPos >= 0)
                        {
                            iOldLen = 3;
                            var endPos = startPos + 3;
                            // The scan for extra '#' runs only if text follows the token. At the
                            // end of the text, iOldLen stays 3.
                            if (endPos < SourceText.Length)
                            {
                                while (endPos < SourceText.Length)
                                {
                                    if (SourceText.Substring(endPos, 1) != "#") break;
                                    endPos = endPos + 1;
                                }
                                iOldLen = endPos - startPos;
                            }

                            // A format made of "0" characters pads with zeros to at least that
                            // many digits, e.g. iOldLen 5 gives "0000".
                            var sHashes = new string('0', iOldLen - 1);
                            var rightNoIndex = (nIndex + (StartNumberingAt - 1));
                            var sRightNo = rightNoIndex.ToString(sHashes);


                            // ReplaceFun splices the number over the token's iOldLen characters.
                            SourceText = ReplaceFun(SourceText, startPos, iOldLen, sRightNo);

                            iFromPos = startPos + iOldLen; //-- move position		
                        }
                        else
                        {
                            // Reached only when no "{#}" remains at or after iFromPos, so stepping
                            // on one character just runs the loop to its end.
                            iFromPos += 1;
                        }
                    }
                    return SourceText;
                }
                catch (Exception)
                {
                    // Any exception returns the text with the replacements made so far, because
                    // SourceText has been updated as the loop goes.
                    return SourceText;
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Divides by 1024 while the value is strictly above 1024, moving one suffix per division.
        /// For example, 1536 gives "1.5 KB", with the decimal mark of the current culture, while
        /// exactly 1024 stays "1024 Bytes".
        /// </summary>
        public static String FormatFileSize(Int64 size)
        {
            const Int64 C_BYTES_IN_KB = 1024;
            Double Applier = C_BYTES_IN_KB;
            // Works on the magnitude and adds the sign at the end. long.MinValue has no positive
            // counterpart, so Math.Abs throws OverflowException for it.
            Double fileSize = (Double)Math.Abs(size);
            bool bNegative = (size < 0);

            string[] suffixes = new string[] { "Bytes", "KB", "MB", "GB", "TB", "PB" };
            int i = 0;
            while (fileSize > Applier)
            {
                fileSize = fileSize / Applier;
                i = i + 1;
            }
            // The minus sign is appended after the suffix, so -1536 gives "1.5 KB-". Math.Round
            // keeps at most two decimals.
            return String.Format("{0} {1}{2}", Math.Round(fileSize, 2), suffixes[i], (bNegative ? "-" : ""));
        }

        /// <summary>
        /// Rebuilds Source with the Length characters starting at FromPos replaced by
        /// StringTBReplaced. FromPos + Length must not pass the end of Source, or Substring throws.
        /// </summary>
        private static String ReplaceFun(String Source, int FromPos, int Length, String StringTBReplaced)
        {
            String sFirstPart = Source.Substring(0, FromPos);
            sFirstPart = String.Format("{0}{1}", sFirstPart, StringTBReplaced);

            // This simplifies to FromPos + Length. For example, "a{#}b" with FromPos 1, Length 3
            // and "07" gives "a" + "07" + "b" = "a07b".
            int iStrPos = Source.Length - (Source.Length - FromPos - Length);
            sFirstPart = String.Format("{0}{1}", sFirstPart, Source.Substring(iStrPos, Source.Length - FromPos - Length));
            return sFirstPart;
        }
    }
}
