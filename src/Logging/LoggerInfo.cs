namespace PELDERIX.Logging
{
    /// <summary>
    /// A trace message that a DTM's UI sends to the frame.
    /// </summary>
    public class TraceLoggerInfo
    {
        public TraceLoggerInfo(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// An audit trail message that a DTM's UI sends to the frame.
    /// </summary>
    public class AuditTrailLoggerInfo
    {
        public AuditTrailLoggerInfo(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
