using PELDERIX.Logging;
using PELDERIX.ServiceClients;

namespace PELDERIX.DtmContext
{
    /// <summary>
    /// Reports whether the server loaded the DTM of a new context.
    /// </summary>
    public delegate void DtmContextCreatedEventHandler(string uniqueDeviceTag, IDtmContext dtmContext, bool isDtmLoaded, FAOperationStatusInfo operationStatusInfo);

    /// <summary>
    /// The frame's side of one device's DTM.
    /// </summary>
    public interface IDtmContext
    {
        event DtmContextCreatedEventHandler DtmContextCreatedEvent;

        DtmLifeCycle DtmLifeCycle { get; }

        void Initialize(string uniqueDeviceTag, string deviceDisplayLabel, FADevicePathInfo devicePathInfo, FADeviceTypeInfo typeInfo, FADtmInfo dtmInfo, FAInstanceConfig instanceConfig, FAInstanceDataInfo instanceDataInfo, FAUserInfo userInfo);

        void Uninitialize();
    }

    /// <summary>
    /// The context of an FDT2 DTM, which also takes its UI's logs.
    /// </summary>
    public interface IFdt2DtmContext : IDtmContext
    {
        void SendTraceInfoToUiManager(TraceLoggerInfo traceLoggerInfo);

        void SendAuditTrailInfoToUiManager(AuditTrailLoggerInfo auditTrailLoggerInfo);
    }
}
