namespace PELDERIX.ServiceClients
{
    /// <summary>
    /// Reports the end of a load, reload or unload of the DTM with the given tag.
    /// </summary>
    public delegate void FunctionCompletedHandler(string uniqueDeviceTag, bool isSuccessful, FAOperationStatusInfo operationStatusInfo);

    /// <summary>
    /// Reports that the DTM server has gone down.
    /// </summary>
    public delegate void DTMWorksServiceShutdownEventHandler();

    /// <summary>
    /// Reports that the DTM with the given tag asks the frame to run a UI sequence.
    /// </summary>
    public delegate void UiRequestEventHandler(string uniqueDeviceTag, string sequenceName);

    /// <summary>
    /// Whether a provider talks to the remote (FDT2) server or to the local one.
    /// </summary>
    public enum ServiceClientType
    {
        Remote,
        Local
    }

    /// <summary>
    /// A connection to a DTM server and the services it offers the frame.
    /// </summary>
    public interface IServiceClientProvider
    {
        DtmLifeCycle DtmLifeCycle { get; }

        FrameLogger FrameLogger { get; }

        event DTMWorksServiceShutdownEventHandler DTMWorksServiceShutdownEvent;

        event UiRequestEventHandler UiRequestEvent;
    }
}
