/*
 * Keeps one process-wide instance that owns a remote service client, a local service client built
 * only on demand, and a DTM context manager. Initialize must run first: it builds the remote
 * provider, opens a session whose id it keeps, subscribes to the provider's shutdown notice and
 * starts the context manager. If the server cannot be found it logs and returns with IsInitialized
 * still false. GetServiceClientProvider routes callers by protocol version, and shutdown notices
 * from either provider are re-raised through one public event.
 */
using System;
using PELDERIX.ServiceClients;
using PELDERIX.CommonUtil.Utility;


namespace PELDERIX.UIFrameCore
{
    public class UIFrameCore
    {
        #region Fields
        /// <summary>
        /// Created on the first read of Instance and not replaced afterwards, so every caller
        /// shares the same providers and context manager.
        /// </summary>
        private static UIFrameCore mInstance;
        private PELDERIX.UIFrameCore.DtmContextManagement.DtmContextManager mDtmContextManager;
        /// <summary>
        /// Session id returned by the remote provider's Initialize. The FDT1 provider is built from
        /// it, so Initialize must have succeeded before the first FDT1 request.
        /// </summary>
        private Guid remoteSessionId;

        /// <summary>
        /// These are captured by Initialize and reused when the local provider is created later, so
        /// they hold whatever the last Initialize call passed.
        /// </summary>
        private FAUserInfo userInfo;
        private FAClientAppInfo appInfo;
        private bool hasUi;
        private AdditionalInfo additionalInfo;

        private IServiceClientProvider localServiceClientProvider;
        private IServiceClientProvider remoteServiceClientProvider;
        #endregion


        #region Properties
        /// <summary>
        /// Creates the local provider on first access. If creation ended in a logged
        /// server-not-found failure, the field can still be null, and the second check throws
        /// rather than returning null.
        /// </summary>
        private IServiceClientProvider LocalServiceClientProvider
        {
            get
            {
                if (localServiceClientProvider == null)
                {
                	InitializeLocalServiceClient();
                }
                if (localServiceClientProvider == null)
                {
                    throw new NullReferenceException("Service Client was not initialized!");
                }

                return localServiceClientProvider;
            }
        }

        /// <summary>
        /// Raised by OnDTMWorksServiceShutdown when either provider reports that its server went
        /// down.
        /// </summary>
        public event DTMWorksServiceShutdownEventHandler DTMWorksServiceShutdownEvent;

        public static UIFrameCore Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new UIFrameCore();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Returns only the remote provider. It throws until Initialize has created the provider,
        /// and again after Uninitialize clears it.
        /// </summary>
        public IServiceClientProvider ServiceClientProvider
        {
            get
            {
                if (remoteServiceClientProvider == null)
                {
                    throw new NullReferenceException("Service Client Provider was not initialized!");
                }

                return remoteServiceClientProvider;
            }
        }

        /// <summary>
        /// The manager is created in the constructor, so this returns it even before Initialize has
        /// run.
        /// </summary>
        public PELDERIX.UIFrameCore.DtmContextManagement.IDtmLifeCycleManagement DtmLifeCycleManagement
        {
            get
            {
                if (mDtmContextManager == null)
                {
                    throw new NullReferenceException("DTM Context Manager was not initialized!");
                }

                return mDtmContextManager;
            }
        }

        public bool IsInitialized
        {
            get;
            private set;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Private, so instances come only from Instance. The manager is created here but is
        /// started only by Initialize.
        /// </summary>
        private UIFrameCore()
        {
            mDtmContextManager = new PELDERIX.UIFrameCore.DtmContextManagement.DtmContextManager();

            this.IsInitialized = false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Order matters: the provider must exist before its session starts, and the shutdown
        /// handler and context manager are set up only after the session succeeds. An early return
        /// therefore leaves them untouched.
        /// </summary>
        public void Initialize(string serverName, string port, FAUserInfo userInfo, FAClientAppInfo appInfo, AdditionalInfo additionalInfo, bool hasUi)
        {
            this.userInfo = userInfo;
            this.appInfo = appInfo;
            this.hasUi = hasUi;
            this.additionalInfo = additionalInfo;
            
            //Initialize service client and session with FDT2.0 server (remote server) if even remote provider is not connected,
            //Local service client provider will be initialized on demand later.
            try
            {
                // A server-not-found failure here or during session setup is logged and swallowed,
                // returning with IsInitialized false. Any other session error is rethrown.
                remoteServiceClientProvider = new ServiceClientProvider(serverName, port, hasUi, ServiceClientType.Remote);
            }
            catch (FAServerNotFoundException ex)
            {
                PELDERIX.Logging.Logger.LogInternalMessage(PELDERIX.Logging.InternalLogCategory.General, String.Format("DTMWorks Server has been shutdown."), "UIFrameCore.UIFrameCore", "Initialize()");
                return;
            }
            int timeout = 60000;
            try
            {
                // The cast relies on the remote provider being the concrete ServiceClientProvider
                // built just above.
                remoteSessionId = (remoteServiceClientProvider as ServiceClientProvider).Initialize(userInfo, appInfo, additionalInfo, out timeout);
            }
            catch (FAServerNotFoundException ex)
            {
                PELDERIX.Logging.Logger.LogInternalMessage(PELDERIX.Logging.InternalLogCategory.General, String.Format("DTMWorks Server has been shutdown."), "UIFrameCore.UIFrameCore", "Initialize()");
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Subscribed only after the session is open, so a failed start leaves no handler
            // attached.
            remoteServiceClientProvider.DTMWorksServiceShutdownEvent += new DTMWorksServiceShutdownEventHandler(OnDTMWorksServiceShutdown);

            //Initialize DTM context manager.
            mDtmContextManager.Initialize();

            this.IsInitialized = true;
        }

        /// <summary>
        /// Stops the context manager first, then ends each provider's session. Every provider
        /// failure is logged rather than rethrown, so teardown always reaches the end.
        /// </summary>
        public void Uninitialize()
        {
            if (mDtmContextManager != null)
            {
                mDtmContextManager.Uninitialize();
            }

            if (remoteServiceClientProvider != null)
            {
                try
                {
                    (remoteServiceClientProvider as ServiceClientProvider).Uninitialize();
                }
                catch (FAServerNotFoundException ex)
                {
                    PELDERIX.Logging.Logger.LogInternalMessage(PELDERIX.Logging.InternalLogCategory.General, String.Format("DTMWorks Server has been shutdown."), "UIFrameCore.UIFrameCore", "Uninitialize()");
                }
                catch (Exception ex) 
                {
                    PELDERIX.Logging.Logger.LogInternalMessage(PELDERIX.Logging.InternalLogCategory.General, String.Format("DTMWorks Server has been shutdown."), "UIFrameCore.UIFrameCore", "Uninitialize()");
                }
            }
            if (localServiceClientProvider != null)
            {
                try
                {
                    (localServiceClientProvider as ServiceClientProvider).Uninitialize();
                }
                catch (FAServerNotFoundException ex)
                {
                    PELDERIX.Logging.Logger.LogInternalMessage(PELDERIX.Logging.InternalLogCategory.General, String.Format("DTMWorks Server has been shutdown."), "UIFrameCore.UIFrameCore", "Uninitialize()");
                }
                catch (Exception ex)
                {
                    PELDERIX.Logging.Logger.LogInternalMessage(PELDERIX.Logging.InternalLogCategory.General, String.Format("DTMWorks Server has been shutdown."), "UIFrameCore.UIFrameCore", "Uninitialize()");
                }

            }


            // After this, ServiceClientProvider throws until Initialize runs again.
            this.IsInitialized = false;
            remoteServiceClientProvider = null;
            localServiceClientProvider = null;
        }

        public PELDERIX.DtmContext.IDtmContext GetDtmContext(string uniqueDeviceTag)
        {
            return mDtmContextManager.GetDtmContext(uniqueDeviceTag);
        }

        /// <summary>
        /// Forwards a provider's shutdown notice to this class's subscribers. The null check skips
        /// raising the event when nobody has subscribed.
        /// </summary>
        internal void OnDTMWorksServiceShutdown()
        {
            if (DTMWorksServiceShutdownEvent != null)
            {
                DTMWorksServiceShutdownEvent();
            }
        }

        /// <summary>
        /// The version is trimmed and upper-cased, so " fdt1 " selects the local provider. FDT2 and
        /// every other value get the remote provider, which is null before Initialize. A null
        /// argument throws on Trim.
        /// </summary>
        public IServiceClientProvider GetServiceClientProvider(string fdtversion)
        {
            switch (fdtversion.Trim().ToUpper())
            {
                case "FDT1":
                    return LocalServiceClientProvider;                    
                case "FDT2":
                    return remoteServiceClientProvider;                    
                default:
                    return remoteServiceClientProvider;                    
            }
        }

        /// <summary>
        /// When CheckCLR2 is true, this opens a separate localhost session and forwards its
        /// shutdown notice. Otherwise it wraps the remote provider and its session id.
        /// Server-not-found is logged; other errors are rethrown.
        /// </summary>
        private void InitializeLocalServiceClient()
        {
            int timeout = 60000;

            try
            {
                if (DotNetRuntimeUtility.CheckCLR2())
                {
                    // we have FDT1.2 CommDTMs
                    localServiceClientProvider = new PELDERIX.ServiceClients.ServiceClientProvider("localhost", string.Empty, hasUi, PELDERIX.ServiceClients.ServiceClientType.Local);
                    (localServiceClientProvider as ServiceClientProvider).Initialize(userInfo, appInfo, additionalInfo, out timeout);
                    localServiceClientProvider.DTMWorksServiceShutdownEvent += new DTMWorksServiceShutdownEventHandler(OnDTMWorksServiceShutdown);
                }
                else
                {
                    // we have FDT 1.1 CommDTMs
                    localServiceClientProvider = new PELDERIX.ServiceClients.FDT1ServiceClientProvider(remoteSessionId, remoteServiceClientProvider);
                    (localServiceClientProvider as PELDERIX.ServiceClients.FDT1ServiceClientProvider).Initialize(appInfo);
                }

            }
            catch (FAServerNotFoundException ex)
            {
                PELDERIX.Logging.Logger.LogInternalMessage(PELDERIX.Logging.InternalLogCategory.General, String.Format("DTMWorks Server has been shutdown."), "UIFrameCore.UIFrameCore", "Initialize()");
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
