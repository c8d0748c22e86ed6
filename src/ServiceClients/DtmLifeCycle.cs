namespace PELDERIX.ServiceClients
{
    /// <summary>
    /// Loads, reloads and unloads DTMs on the server. The server's answers come back as events,
    /// raised on the provider's reader thread.
    /// </summary>
    public class DtmLifeCycle
    {
        private ServiceClientProvider mProvider;

        public event FunctionCompletedHandler DtmLoadedEvent;
        public event FunctionCompletedHandler DtmReLoadedEvent;
        public event FunctionCompletedHandler DtmUnLoadedEvent;

        internal DtmLifeCycle(ServiceClientProvider provider)
        {
            mProvider = provider;
        }

        public void Load(string uniqueDeviceTag, FADtmInfo dtmInfo)
        {
            mProvider.Send("LOAD " + uniqueDeviceTag + " " + dtmInfo.FdtVersion);
        }

        public void Reload(string uniqueDeviceTag, FAInstanceDataInfo instanceDataInfo, FADtmInfo dtmInfo)
        {
            mProvider.Send("RELOAD " + uniqueDeviceTag);
        }

        public void Unload(string uniqueDeviceTag)
        {
            mProvider.Send("UNLOAD " + uniqueDeviceTag);
        }

        /// <summary>
        /// Raises the event that belongs to the server's answer: LOADED, RELOADED or UNLOADED.
        /// </summary>
        internal void OnAnswer(string answer, string uniqueDeviceTag, bool isSuccessful)
        {
            FunctionCompletedHandler handler = null;
            if (answer == "LOADED")
            {
                handler = DtmLoadedEvent;
            }
            else if (answer == "RELOADED")
            {
                handler = DtmReLoadedEvent;
            }
            else if (answer == "UNLOADED")
            {
                handler = DtmUnLoadedEvent;
            }

            if (handler != null)
            {
                handler(uniqueDeviceTag, isSuccessful, new FAOperationStatusInfo(isSuccessful ? OperationStatus.Successful : OperationStatus.Failed, null));
            }
        }
    }
}
