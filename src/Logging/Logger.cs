using System.Diagnostics;

namespace PELDERIX.Logging
{
    /// <summary>
    /// Category of an internal log message.
    /// </summary>
    public enum InternalLogCategory
    {
        General,
        Info,
        Error
    }

    /// <summary>
    /// Writes the UI layer's internal log messages through System.Diagnostics.Trace.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Writes one line: the category, the class and method that logged, and the message.
        /// </summary>
        public static void LogInternalMessage(InternalLogCategory category, string message, string className, string methodName)
        {
            Trace.WriteLine(string.Format("{0} {1}.{2}: {3}", category, className, methodName, message));
        }
    }
}
