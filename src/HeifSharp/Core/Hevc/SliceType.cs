namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Fields start at zero until assigned, so all three are equal unless set.
    /// </summary>
    internal static class SliceType
    {
        public static int B;
        public static int P;
        public static int I;
    }
}
