/*
 * A context binds itself to one tag by storing it and subscribing to its provider's DtmLifeCycle
 * before sending the load. The answer then arrives on the provider's reader thread. That lifecycle
 * reports answers for every tag, so each handler first filters on the stored tag. The load handler
 * fires once, and unsubscribing goes through the virtual Uninitialize, so derived contexts drop
 * their own subscriptions at the same moments.
 */
using PELDERIX.ServiceClients;

namespace PELDERIX.DtmContext
{
    /// <summary>
    /// The load handling that every context shares: Initialize asks the provider to load the DTM
    /// and the server's answer for that tag raises DtmContextCreatedEvent. A context whose DTM
    /// did not load, or has been unloaded, stops listening to the provider.
    /// </summary>
    public abstract class DtmContextBase : IDtmContext
    {
        private DtmLifeCycle mDtmLifeCycle;
        /// <summary>
        /// Set by Initialize and compared with each answer's tag, since the shared DtmLifeCycle
        /// reports the answers of every device.
        /// </summary>
        protected string mUniqueDeviceTag;

        public event DtmContextCreatedEventHandler DtmContextCreatedEvent;

        protected DtmContextBase(IServiceClientProvider serviceClientProvider)
        {
            mDtmLifeCycle = serviceClientProvider.DtmLifeCycle;
        }

        public DtmLifeCycle DtmLifeCycle
        {
            get { return mDtmLifeCycle; }
        }

        public virtual void Initialize(string uniqueDeviceTag, string deviceDisplayLabel, FADevicePathInfo devicePathInfo, FADeviceTypeInfo typeInfo, FADtmInfo dtmInfo, FAInstanceConfig instanceConfig, FAInstanceDataInfo instanceDataInfo, FAUserInfo userInfo)
        {
            mUniqueDeviceTag = uniqueDeviceTag;
            // The handlers are subscribed before Load because the answer comes on the reader
            // thread and could otherwise arrive before a handler exists.
            mDtmLifeCycle.DtmLoadedEvent += new FunctionCompletedHandler(OnDtmLoaded);
            mDtmLifeCycle.DtmUnLoadedEvent += new FunctionCompletedHandler(OnDtmUnLoaded);
            mDtmLifeCycle.Load(uniqueDeviceTag, dtmInfo);
        }

        public virtual void Uninitialize()
        {
            // Removing with new delegates works because delegates with the same target and method
            // compare equal, and removing one that is not attached does nothing.
            mDtmLifeCycle.DtmLoadedEvent -= new FunctionCompletedHandler(OnDtmLoaded);
            mDtmLifeCycle.DtmUnLoadedEvent -= new FunctionCompletedHandler(OnDtmUnLoaded);
        }

        private void OnDtmLoaded(string uniqueDeviceTag, bool isSuccessful, FAOperationStatusInfo operationStatusInfo)
        {
            if (uniqueDeviceTag != mUniqueDeviceTag)
            {
                return;
            }
            // The loaded handler is one-shot: a later LOADED answer for the same tag no longer
            // raises DtmContextCreatedEvent.
            mDtmLifeCycle.DtmLoadedEvent -= new FunctionCompletedHandler(OnDtmLoaded);
            // A failed load also drops the unload handler, yet the event below still reports the
            // failure to its subscribers.
            if (!isSuccessful)
            {
                Uninitialize();
            }
            if (DtmContextCreatedEvent != null)
            {
                DtmContextCreatedEvent(uniqueDeviceTag, this, isSuccessful, operationStatusInfo);
            }
        }

        private void OnDtmUnLoaded(string uniqueDeviceTag, bool isSuccessful, FAOperationStatusInfo operationStatusInfo)
        {
            // After a failed unload the context keeps listening.
            if (uniqueDeviceTag == mUniqueDeviceTag && isSuccessful)
            {
                Uninitialize();
            }
        }
    }
}
