namespace PELDERIX
{
    /// <summary>
    /// Outcome of an operation.
    /// </summary>
    public enum OperationStatus
    {
        Successful,
        Failed
    }

    /// <summary>
    /// The status of an operation and its details.
    /// </summary>
    public class FAOperationStatusInfo
    {
        public FAOperationStatusInfo(OperationStatus status, string details)
        {
            Status = status;
            Details = details;
        }

        public OperationStatus Status { get; private set; }

        public string Details { get; private set; }
    }
}
