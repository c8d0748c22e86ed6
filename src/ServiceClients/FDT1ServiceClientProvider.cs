using System;

namespace PELDERIX.ServiceClients
{
    /// <summary>
    /// Provider for FDT 1.1x DTMs: its own connection to the remote provider's server, joined to
    /// the remote session, so that these DTMs' answers come on its own DtmLifeCycle.
    /// </summary>
    public class FDT1ServiceClientProvider : ServiceClientProvider
    {
        private Guid mRemoteSessionId;

        public FDT1ServiceClientProvider(Guid remoteSessionId, IServiceClientProvider remoteProvider)
            : base((remoteProvider as ServiceClientProvider).ServerName, (remoteProvider as ServiceClientProvider).Port, false, ServiceClientType.Local)
        {
            mRemoteSessionId = remoteSessionId;
        }

        /// <summary>
        /// Joins the remote session and starts reading the server's lines.
        /// </summary>
        public void Initialize(FAClientAppInfo appInfo)
        {
            Send("JOIN " + mRemoteSessionId);
            StartReading();
        }
    }
}
