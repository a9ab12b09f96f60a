using System;

namespace AvifSharp.Core.Av1 {
    /// <summary>The scan orders the coefficient decoder reads in.</summary>
    /// <remarks>
    /// The orders come from <c>Av1ScanOrders.ScanOrders</c>, one set per transform size, and are
    /// copied once per transform size on first use.
    /// </remarks>
    internal static class Av1Scan {
        /// <summary>
        /// One slot per transform size; a null slot means it has not been built yet.
        /// </summary>
        private static readonly short[][][] Converted = new short[19][][];
        private static readonly object Gate = new object();

        /// <summary>The scan order of one transform size and type.</summary>
        public static short[] Get(TxSize txSize, TxType txType) {
            // Filled once per transform size, under the lock.
            short[][] table = Converted[(int)txSize];
            // Double-checked: the unlocked read skips the lock once a size is filled, and the
            // second read stops two threads building the same table.
            if (table == null) {
                lock (Gate) {
                    table = Converted[(int)txSize];
                    if (table == null) {
                        table = Build(txSize);
                        Converted[(int)txSize] = table;
                    }
                }
            }
            return table[(int)txType];
        }

        private static short[][] Build(TxSize txSize) {
            // Copying means a caller that changes a returned order never alters the shared source
            // table.
            short[][] source = Av1ScanOrders.ScanOrders[(int)txSize];

            // Each order is copied so no two entries share an array with the source table.
            short[][] result = new short[source.Length][];
            for (int i = 0; i < source.Length; i++) {
                short[] order = source[i];
                short[] indices = new short[order.Length];
                Array.Copy(order, indices, order.Length);
                result[i] = indices;
            }
            return result;
        }
    }
}
