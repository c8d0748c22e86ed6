using System.Diagnostics;
using PELDERIX.Logging;

namespace PELDERIX.CommonUtil
{
    /// <summary>
    /// The local logger: writes the UI's trace and audit trail messages through
    /// System.Diagnostics.Trace, each marked with its kind.
    /// </summary>
    public static class Logger
    {
        public static void LogTraceMessage(TraceLoggerInfo traceLoggerInfo)
        {
            Trace.WriteLine("Trace: " + traceLoggerInfo.Message);
        }

        public static void LogAuditMessage(AuditTrailLoggerInfo auditTrailLoggerInfo)
        {
            Trace.WriteLine("Audit: " + auditTrailLoggerInfo.Message);
        }
    }
}
