/*
 * Folds one entry into a single Trace line; a null sqlStatement or exception leaves its part out,
 * as in "Error: Save failed SQL: SELECT 1".
 */
using System.Diagnostics;

namespace BxLibCore
{
    /// <summary>
    /// Writes the application's log entries to System.Diagnostics.Trace.
    /// </summary>
    public class BxLogger
    {
        public void Log(EventLogEntryType entryType, string message, string userName, string computerName,
            string application, string module, string form, string objectType, string objectKey, string details,
            string sqlStatement, System.Exception exception)
        {
            // The entry type prints by its enum name, such as Warning or Error.
            Trace.WriteLine(entryType.ToString() + ": " + message
                + (sqlStatement == null ? "" : " SQL: " + sqlStatement)
                + (exception == null ? "" : " " + exception.ToString()));
        }
    }
}
