/*
 * Per-thread trace log: Start creates the calling thread's list when tracing is on, Add appends to
 * it, and Entries returns a copy.
 */
using System.Collections.Generic;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Collects a decode step by step log, one per thread.
    /// </summary>
    internal static class DecodeTrace
    {
        /// <summary>
        /// Each thread sees its own list, while Enabled is shared by all threads.
        /// </summary>
        [System.ThreadStatic]
        private static List<string> _entries;

        public static bool Enabled { get; set; }

        public static void Start()
        {
            _entries = Enabled ? new List<string>() : null;
        }

        public static void Add(string entry)
        {
            if (_entries != null)
            {
                _entries.Add(entry);
            }
        }

        public static string[] Entries
        {
            get { return _entries != null ? _entries.ToArray() : new string[0]; }
        }
    }
}
