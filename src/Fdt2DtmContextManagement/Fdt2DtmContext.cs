/*
 * An FDT2 context adds two things to the shared load handling: listening for the provider's UI
 * requests, and writing UI logs to the trace with the device tag in front. A UI request for its
 * own tag names a sequence class. That name is resolved to a type in the sequences' namespace, the
 * sequence manager makes the sequence, its id is traced, and it is handed straight back to the
 * manager. Failures are logged, never rethrown.
 */
using System;
using System.Diagnostics;
using PELDERIX.DtmContext;
using PELDERIX.Fdt2DtmContextManagement.Fdt2Sequence;
using PELDERIX.FrameCommon.SequenceManagement;
using PELDERIX.Logging;
using PELDERIX.ServiceClients;

namespace PELDERIX.Fdt2DtmContextManagement
{
    /// <summary>
    /// The context of an FDT2 DTM. Its UI manager in this library is the trace: the UI's logs and
    /// the DTM's UI requests are written there under the DTM's tag.
    /// </summary>
    public class Fdt2DtmContext : DtmContextBase, IFdt2DtmContext
    {
        private IServiceClientProvider mServiceClientProvider;
        /// <summary>
        /// Makes the sequences for UI requests and takes them back.
        /// </summary>
        private SequenceManager mSequenceManager;

        public Fdt2DtmContext(IServiceClientProvider serviceClientProvider, SequenceManager sequenceManager)
            : base(serviceClientProvider)
        {
            mServiceClientProvider = serviceClientProvider;
            mSequenceManager = sequenceManager;
        }

        public override void Initialize(string uniqueDeviceTag, string deviceDisplayLabel, FADevicePathInfo devicePathInfo, FADeviceTypeInfo typeInfo, FADtmInfo dtmInfo, FAInstanceConfig instanceConfig, FAInstanceDataInfo instanceDataInfo, FAUserInfo userInfo)
        {
            // This subscribes before base.Initialize sends the load, so requests that arrive
            // before the LOADED answer are handled too.
            mServiceClientProvider.UiRequestEvent += new UiRequestEventHandler(OnUiRequest);
            base.Initialize(uniqueDeviceTag, deviceDisplayLabel, devicePathInfo, typeInfo, dtmInfo, instanceConfig, instanceDataInfo, userInfo);
        }

        /// <summary>
        /// The base class also calls this when a load fails or the DTM unloads, so UI requests stop
        /// being handled then as well.
        /// </summary>
        public override void Uninitialize()
        {
            mServiceClientProvider.UiRequestEvent -= new UiRequestEventHandler(OnUiRequest);
            base.Uninitialize();
        }

        public void SendTraceInfoToUiManager(TraceLoggerInfo traceLoggerInfo)
        {
            Trace.WriteLine(string.Format("{0}: UI trace: {1}", mUniqueDeviceTag, traceLoggerInfo.Message));
        }

        public void SendAuditTrailInfoToUiManager(AuditTrailLoggerInfo auditTrailLoggerInfo)
        {
            Trace.WriteLine(string.Format("{0}: UI audit trail: {1}", mUniqueDeviceTag, auditTrailLoggerInfo.Message));
        }

        /// <summary>
        /// Runs a UI request of this context's DTM as a sequence of the requested class.
        /// </summary>
        private void OnUiRequest(string uniqueDeviceTag, string sequenceName)
        {
            // The provider raises requests for every tag, so those for other tags are ignored.
            if (uniqueDeviceTag != mUniqueDeviceTag)
            {
                return;
            }
            try
            {
                // Example: OpenDtmUiSequence becomes
                // PELDERIX.Fdt2DtmContextManagement.Fdt2Sequence.OpenDtmUiSequence, and a name
                // matching no class gives a null type.
                Type requestType = Type.GetType(typeof(ShowProgressSequence).Namespace + "." + sequenceName);
                Sequence sequence = mSequenceManager.CreateSequence(requestType);
                Trace.WriteLine(string.Format("{0}: UI request {1}, sequence {2}", mUniqueDeviceTag, sequenceName, sequence.SequenceId));
                // Releasing the sequence at once removes it from the running ones and puts it in
                // the manager's pool.
                mSequenceManager.ReleaseSequence(sequence);
            }
            catch (Exception x)
            {
                // Any failure is logged as an Error line naming the exception type and the
                // request, and it is not rethrown.
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on UI request {1} -- {2}", x.GetType().Name, sequenceName, x.Message), typeof(Fdt2DtmContext).FullName, "OnUiRequest");
            }
        }
    }
}
