using System.Diagnostics;
using System.Threading;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Time spent per coding stage, in stopwatch ticks, summed over all threads. The stages are
    /// 0 residual parse, 1 intra prediction, 2 dequantise and transform, 3 add residual, 4 loop
    /// filters, 5 conversion to RGB, 6 mode search, 7 quantise, 8 residual write, 9 reconstruct.
    /// </summary>
    internal static class PerfCounters
    {
        public const int ToRgb = 5;

        public static readonly long[] Ticks = new long[10];

        public static long Start()
        {
            return Stopwatch.GetTimestamp();
        }

        public static void Stop(int counter, long started)
        {
            Interlocked.Add(ref Ticks[counter], Stopwatch.GetTimestamp() - started);
        }
    }
}
