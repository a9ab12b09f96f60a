using System;
using System.IO;

namespace Evvevia.Lib
{
    public static class ProgramHelper
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Appends the exception, with the time, to error.log in the program's folder under the
        /// local application data folder, and writes it to the trace listeners. Logging never throws.
        /// </summary>
        public static void LogException(Exception ex)
        {
            if (ex == null) return;
            System.Diagnostics.Trace.WriteLine(ex.ToString());
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evvevia");
                Directory.CreateDirectory(folder);
                lock (logLock)
                {
                    File.AppendAllText(Path.Combine(folder, "error.log"), DateTime.Now.ToString("o") + " " + ex + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
