namespace HeifSharp.Core.Hevc
{
    /// <summary>SaoTypeIdx values (Section 7.4.9.3.2).</summary>
    internal static class SaoType
    {
        /// <summary>
        /// With 0, sample adaptive offset is off for that component.
        /// </summary>
        public const byte None = 0;
        public const byte BandOffset = 1;
        public const byte EdgeOffset = 2;
    }
}
