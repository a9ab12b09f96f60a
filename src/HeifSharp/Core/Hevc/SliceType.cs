namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Slice type values as coded in the HEVC slice header.
    /// </summary>
    internal static class SliceType
    {
        public static int B = 0;
        public static int P = 1;
        public static int I = 2;
    }
}
