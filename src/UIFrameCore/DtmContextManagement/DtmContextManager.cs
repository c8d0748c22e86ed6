/*
 * Tracks one DTM context per unique device tag, turns load, unload and reload requests into calls
 * on those contexts, and reports each outcome through its own three events. Loading builds an FDT1
 * or FDT2 context from the DTM's FDT version. It then waits for that context's created event and
 * only then stores the context in the shared dictionary. Unload and reload results arrive through
 * the FDT1 and FDT2 service providers' life-cycle events instead, which Initialize subscribes to
 * and Uninitialize detaches, so Initialize must run first for those outcomes to reach subscribers.
 * Lookups, adds and removals lock the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDERIX.CommonUtil.Utility;
using PELDERIX.DtmContext;
using PELDERIX.Fdt1DtmContextManagement;
using PELDERIX.Fdt2DtmContextManagement;
using PELDERIX.Logging;
using PELDERIX.ServiceClients;
using PELDERIX.UIFrameCore.SequenceManagement;

namespace PELDERIX.UIFrameCore.DtmContextManagement
{
    internal class DtmContextManager : IDtmLifeCycleManagement
    {
        #region IDtmLifeCycleManagement Members

        /// <summary>
        /// Raised from the created callback of a context built by LoadDtm, whether or not the load
        /// succeeded; the boolean argument carries the result.
        /// </summary>
        public event DtmContextFuctionCompletedEventHandler DtmContextDtmLoadedEvent;

        public event DtmContextFuctionCompletedEventHandler DtmContextDtmReLoadedEvent;

        /// <summary>
        /// Raised either by the provider unload callback or directly by UnloadDtm when the tag has
        /// no stored context, in which case it reports success.
        /// </summary>
        public event DtmContextFuctionCompletedEventHandler DtmContextDtmUnloadedEvent;
        #endregion

        /// <summary>
        /// Maps a device tag to its loaded context. Entries are added only from a successful load
        /// callback, removed through RemoveDtmContext (which a successful unload callback calls),
        /// and cleared by Uninitialize. The dictionary is also the lock object for lookup, add and
        /// remove.
        /// </summary>
        private Dictionary<string, IDtmContext> mDtmContextDictionary;
        private readonly string CLASS_NAME = typeof(DtmContextManager).FullName;

        private FrameUiSequenceManager mFrameUiSequenceManager = null;
        /// <summary>
        /// Created on first access and then shared by every FDT2 context this manager builds; each
        /// FDT2 context created here is passed to its Initialize, replacing the one it held before.
        /// </summary>
        internal FrameUiSequenceManager FrameUiSequenceManager
        {
            get
            {
                if (mFrameUiSequenceManager == null)
                {
                    mFrameUiSequenceManager = new FrameUiSequenceManager();
                }
                return mFrameUiSequenceManager;
            }
        }

        public DtmContextManager()
        {
            mDtmContextDictionary = new Dictionary<string, IDtmContext>();
        }

        public void Initialize()
        {
            try
            {
                // Hooks both providers, FDT2 first, to the same two handlers, so unload and reload
                // results from either FDT version land in one place. If a provider lookup throws
                // FAServerNotFoundException, the subscriptions after it are skipped and only an
                // info message is logged.
                UIFrameCore.Instance.GetServiceClientProvider("FDT2").DtmLifeCycle.DtmReLoadedEvent += new FunctionCompletedHandler(DtmLifeCycle_DtmReLoadedEvent);
                UIFrameCore.Instance.GetServiceClientProvider("FDT2").DtmLifeCycle.DtmUnLoadedEvent += new FunctionCompletedHandler(DtmLifeCycle_DtmUnLoadedEvent);
                UIFrameCore.Instance.GetServiceClientProvider("FDT1").DtmLifeCycle.DtmReLoadedEvent += new FunctionCompletedHandler(DtmLifeCycle_DtmReLoadedEvent);
                UIFrameCore.Instance.GetServiceClientProvider("FDT1").DtmLifeCycle.DtmUnLoadedEvent += new FunctionCompletedHandler(DtmLifeCycle_DtmUnLoadedEvent);
            }
            catch (FAServerNotFoundException)
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("DTMWorks Server has been shutdown."), "DtmContextManagement.DtmContextManager", "Initialize()");
            }
        }

        public void Uninitialize()
        {
            if (mDtmContextDictionary != null)
            {
                // Each context is uninitialized on its own and its exceptions are swallowed, so
                // one failing context does not stop the rest or the clear below.
                foreach (KeyValuePair<string, IDtmContext> kv in mDtmContextDictionary)
                {
                    try
                    {
                        kv.Value.Uninitialize();
                    }
                    catch
                    {

                    }
                }
                mDtmContextDictionary.Clear();
            }
            try
            {
                // Detaching with new delegate instances works because delegates compare equal when
                // they wrap the same method on the same target.
                UIFrameCore.Instance.GetServiceClientProvider("FDT2").DtmLifeCycle.DtmReLoadedEvent -= new FunctionCompletedHandler(DtmLifeCycle_DtmReLoadedEvent);
                UIFrameCore.Instance.GetServiceClientProvider("FDT2").DtmLifeCycle.DtmUnLoadedEvent -= new FunctionCompletedHandler(DtmLifeCycle_DtmUnLoadedEvent);
                UIFrameCore.Instance.GetServiceClientProvider("FDT1").DtmLifeCycle.DtmReLoadedEvent -= new FunctionCompletedHandler(DtmLifeCycle_DtmReLoadedEvent);
                UIFrameCore.Instance.GetServiceClientProvider("FDT1").DtmLifeCycle.DtmUnLoadedEvent -= new FunctionCompletedHandler(DtmLifeCycle_DtmUnLoadedEvent);
            }
            catch (FAServerNotFoundException)
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("DTMWorks Server has been shutdown."), "DtmContextManagement.DtmContextManager", "Uninitialize()");
            }
        }

        public void LoadDtm(string uniqueDeviceTag, string deviceDisplayLabel, FADevicePathInfo devicePathInfo, FADeviceTypeInfo typeInfo, FADtmInfo dtmInfo, FAInstanceConfig instanceConfig, FAInstanceDataInfo instanceDataInfo, FAUserInfo userInfo)
        {
            try
            {
                // Only FAServerNotFoundException is absorbed here; any other error, which
                // CreateDtmContext logs and rethrows, reaches the caller. Returning normally means
                // the context was asked to initialize; the load result itself is reported through
                // DtmLifeCycle_DtmLoadedEvent.
                CreateDtmContext(uniqueDeviceTag, deviceDisplayLabel, devicePathInfo, typeInfo, dtmInfo, instanceConfig, instanceDataInfo, userInfo);
            }
            catch (FAServerNotFoundException)
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("DTMWorks Server has been shutdown."), "DtmContextManagement.DtmContextManager", "LoadDtm()");
            }
        }

        private void DtmLifeCycle_DtmLoadedEvent(string uniqueDeviceTag, IDtmContext dtmContext, bool isDtmLoaded, FAOperationStatusInfo operationStatusInfo)
        {
            // Detaches first so this context's created notification is handled only once here; the
            // tag comes with the event rather than being read from the context.
            dtmContext.DtmContextCreatedEvent -= new DtmContextCreatedEventHandler(DtmLifeCycle_DtmLoadedEvent);
            try
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started"), CLASS_NAME, "DtmLifeCycle_DtmLoadedEvent");
                // A failed load is not stored, but subscribers are still notified below with the
                // failure flag and status.
                if (isDtmLoaded)
                {
                    AddDtmContext(uniqueDeviceTag, dtmContext);
                }

                // Exceptions thrown by subscribers are caught below and logged, so they do not
                // propagate back into the context that raised the notification.
                if (DtmContextDtmLoadedEvent != null)
                {
                    DtmContextDtmLoadedEvent(uniqueDeviceTag, isDtmLoaded, operationStatusInfo);
                }
            }
            catch (Exception x)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", x.GetType().Name, x.Source, x.TargetSite, x.Message), CLASS_NAME, "DtmLifeCycle_DtmLoadedEvent");

            }
            finally
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "DtmLifeCycle_DtmLoadedEvent");
            }
        }

        public void UnloadDtm(string uniqueDeviceTag)
        {
            // With a stored context the unload is only requested; the dictionary entry stays until
            // the provider's unloaded event reports success.
            IDtmContext dtmContext = GetDtmContext(uniqueDeviceTag);
            if (dtmContext != null)
            {
                try
                {
                    dtmContext.DtmLifeCycle.Unload(uniqueDeviceTag);
                }
                catch (FAServerNotFoundException)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("DTMWorks Server has been shutdown."), "DtmContextManagement.DtmContextManager", "UnloadDtm()");
                }
            }
            else
            {
                // An unknown tag counts as already unloaded: subscribers get a successful result
                // at once with no server call.
                if (DtmContextDtmUnloadedEvent != null)
                {
                    DtmContextDtmUnloadedEvent(uniqueDeviceTag, true, new FAOperationStatusInfo(OperationStatus.Successful, null));
                }
            }
        }

        /// <summary>
        /// Serves the unload events of both FDT providers, so it handles results for contexts of
        /// either version.
        /// </summary>
        private void DtmLifeCycle_DtmUnLoadedEvent(string uniqueDeviceTag, bool isSuccessful, FAOperationStatusInfo operationStatusInfo)
        {
            try
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started"), CLASS_NAME, "DtmLifeCycle_DtmUnLoadedEvent");
                // On failure the context stays registered, so UnloadDtm can still find it for
                // another attempt.
                if (isSuccessful)
                {
                    RemoveDtmContext(uniqueDeviceTag);
                }

                if (DtmContextDtmUnloadedEvent != null)
                {
                    DtmContextDtmUnloadedEvent(uniqueDeviceTag, isSuccessful, operationStatusInfo);
                }
            }
            catch (Exception x)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", x.GetType().Name, x.Source, x.TargetSite, x.Message), CLASS_NAME, "DtmLifeCycle_DtmUnLoadedEvent");

            }
            finally
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "DtmLifeCycle_DtmUnLoadedEvent");
            }
        }

        public void ReloadDtm(string uniqueDeviceTag, FAInstanceDataInfo instanceDataInfo, FADtmInfo dtmInfo)
        {
            IDtmContext dtmContext = GetDtmContext(uniqueDeviceTag);
            // A tag with no stored context is ignored: no reload is requested and
            // DtmContextDtmReLoadedEvent is not raised for it.
            if (dtmContext != null)
            {
                try
                {
                    dtmContext.DtmLifeCycle.Reload(uniqueDeviceTag, instanceDataInfo, dtmInfo);
                }
                catch(FAServerNotFoundException)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("DTMWorks Server has been shutdown."), "DtmContextManagement.DtmContextManager", "UnloadDtm()");
                }
            }
        }

        private void DtmLifeCycle_DtmReLoadedEvent(string uniqueDeviceTag, bool isSuccessful, FAOperationStatusInfo operationStatusInfo)
        {
            try
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started"), CLASS_NAME, "DtmLifeCycle_DtmReLoadedEvent");

                // Reload results are only forwarded; the stored context is kept whatever the
                // outcome.
                if (DtmContextDtmReLoadedEvent != null)
                {
                    DtmContextDtmReLoadedEvent(uniqueDeviceTag, isSuccessful, operationStatusInfo);
                }
            }
            catch (Exception x)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", x.GetType().Name, x.Source, x.TargetSite, x.Message), CLASS_NAME, "DtmLifeCycle_DtmReLoadedEvent");

            }
            finally
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "DtmLifeCycle_DtmReLoadedEvent");
            }
        }

        public IDtmContext GetDtmContext(string deviceTag)
        {
            IDtmContext dtmContext = null;

            try
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Getting DTMContext with deviceTag = {0}", deviceTag), CLASS_NAME, "GetDtmContext");
                // Locks the same dictionary as add and remove, so a lookup does not see it
                // mid-change. Returns null for an unknown tag, and also, after logging the error,
                // when anything inside throws.
                lock (mDtmContextDictionary)
                {
                    if (mDtmContextDictionary.Keys.Contains(deviceTag))
                    {
                        mDtmContextDictionary.TryGetValue(deviceTag, out dtmContext);
                    }
                }
            }
            catch(Exception x)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", x.GetType().Name, x.Source, x.TargetSite, x.Message), CLASS_NAME, "GetDtmContext");

            }
            finally
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "GetDtmContext");
            }
            return dtmContext;
        }

        public void RemoveDtmContext(string deviceTag)
        {
            try
            {
                // Removing an absent tag is a no-op, and any exception is swallowed without
                // logging.
                lock (mDtmContextDictionary)
                {
                    if (mDtmContextDictionary.Keys.Contains(deviceTag))
                    {
                        mDtmContextDictionary.Remove(deviceTag);
                    }
                }
            }
            catch
            {

            }
        }

        private void CreateDtmContext(string uniqueDeviceTag, string deviceDisplayLabel, FADevicePathInfo devicePathInfo, FADeviceTypeInfo typeInfo, FADtmInfo dtmInfo, FAInstanceConfig instanceConfig, FAInstanceDataInfo instanceDataInfo, FAUserInfo userInfo)
        {
            try
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Creating DTM Context"), CLASS_NAME, "CreateDtmContext");
                IDtmContext dtmContext = null;

                // Fdt11x builds an FDT1 context that gets both providers, picking the UI variant
                // when DotNetRuntimeUtility.CheckCLR2 returns true; Fdt12x and every other version
                // value produce an FDT2 context.
                switch (dtmInfo.FdtVersion)
                {
                    case FAFdtVersion.Fdt11x:
                        if (DotNetRuntimeUtility.CheckCLR2())
                        {
                            dtmContext = new Fdt1DtmUiContext(UIFrameCore.Instance.GetServiceClientProvider("FDT1"),
                                                              UIFrameCore.Instance.GetServiceClientProvider("FDT2"));
                        }
                        else
                        {
                            dtmContext = new Fdt1DtmContext(UIFrameCore.Instance.GetServiceClientProvider("FDT1"),
                                                            UIFrameCore.Instance.GetServiceClientProvider("FDT2"));
                        }
                        break;
                    case FAFdtVersion.Fdt12x:
                        dtmContext = new Fdt2DtmContext(UIFrameCore.Instance.GetServiceClientProvider("FDT2"), FrameUiSequenceManager);
                        // Points the shared sequence manager at this new context, replacing
                        // whichever FDT2 context it held before.
                        FrameUiSequenceManager.Initialize(dtmContext as IFdt2DtmContext);
                        break;
                    default:
                        dtmContext = new Fdt2DtmContext(UIFrameCore.Instance.GetServiceClientProvider("FDT2"), FrameUiSequenceManager);
                        FrameUiSequenceManager.Initialize(dtmContext as IFdt2DtmContext);
                        break;
                }

                // Subscribed before Initialize below, so a created notification raised during
                // initialization is still caught; this is the only path by which a context reaches
                // AddDtmContext.
                dtmContext.DtmContextCreatedEvent += new DtmContextCreatedEventHandler(DtmLifeCycle_DtmLoadedEvent);

                // The user is set on the instance config before initialization, so the context
                // receives it both there and as the separate userInfo argument.
                instanceConfig.UserInfo = userInfo;
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("userInfo.Name:{0} userInfo.Role:{1}", instanceConfig.UserInfo.Name, instanceConfig.UserInfo.Role), CLASS_NAME, "CreateDtmContext");

                dtmContext.Initialize(uniqueDeviceTag, deviceDisplayLabel, devicePathInfo, typeInfo, dtmInfo, instanceConfig, instanceDataInfo, userInfo);
            }
            catch (Exception x)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", x.GetType().Name, x.Source, x.TargetSite, x.Message), CLASS_NAME, "CreateDtmContext");
                throw x;
            }
            finally
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "CreateDtmContext");
            }
        }

        private void AddDtmContext(string deviceTag, IDtmContext dtmContext)
        {
            try
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Adding DTMContext with deviceTag = {0}", deviceTag), CLASS_NAME, "AddDtmContext");
                lock (mDtmContextDictionary)
                {
                    // A tag already present keeps its existing context and the new one is dropped
                    // without notice; the finally block still logs the end, and the loaded event
                    // is still raised by the caller.
                    if (mDtmContextDictionary.Keys.Contains(deviceTag))
                    {
                        return;
                    }
                    mDtmContextDictionary.Add(deviceTag, dtmContext);
                }
            }
            catch (Exception x)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", x.GetType().Name, x.Source, x.TargetSite, x.Message), CLASS_NAME, "AddDtmContext");

            }
            finally
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "AddDtmContext");
            }
        }
    }
}
