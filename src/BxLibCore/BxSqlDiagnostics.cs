using System.Diagnostics;

namespace BxLibCore
{
    /// <summary>
    /// Times one statement and writes it to the debug output.
    /// </summary>
    public class BxSqlDiagnostics
    {
        private Stopwatch myStopwatch = new Stopwatch();

        public void Start()
        {
            myStopwatch.Restart();
        }

        public void Stop()
        {
            myStopwatch.Stop();
        }

        /// <summary>
        /// An error is written whether or not useDebugWriteLine is set.
        /// </summary>
        public void Log(bool useDebugWriteLine, bool error, string statement)
        {
            if (useDebugWriteLine || error)
                BxCoreUtility.DebugWriteLine((error ? "ERROR " : "") + myStopwatch.ElapsedMilliseconds.ToString() + " ms: " + statement);
        }
    }
}
