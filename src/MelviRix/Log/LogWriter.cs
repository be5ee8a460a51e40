/*
 * Writes log lines to the standard error stream through one shared instance: local time to
 * milliseconds, the entry type's name, then the message, separated by spaces.
 */
using System;

namespace MelviRix.Log
{
    public enum EventLogEntryType
    {
        Error
    }

    public class LogWriter
    {
        #region definition
        public static readonly LogWriter Instance = new LogWriter();
        #endregion

        #region public method
        public void WriteToLog(EventLogEntryType type, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, type, message);
        }
        #endregion
    }
}
