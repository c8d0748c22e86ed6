/*
 * Forwards a DTM UI's trace message to the DTM server as one LOG line over the provider's
 * connection, so it throws as Send does once closed.
 */
using PELDERIX.Logging;

namespace PELDERIX.ServiceClients
{
    /// <summary>
    /// The server's frame logger.
    /// </summary>
    public class FrameLogger
    {
        private ServiceClientProvider mProvider;

        internal FrameLogger(ServiceClientProvider provider)
        {
            mProvider = provider;
        }

        public void WriteUiTraceLog(TraceLoggerInfo traceLoggerInfo)
        {
            mProvider.Send("LOG " + traceLoggerInfo.Message);
        }
    }
}
