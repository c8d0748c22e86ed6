using System.Linq;

using PELDERIX.DtmContext;
using PELDERIX.Logging;

using LoggingLegacy = PELDERIX.CommonUtil.Logger;

namespace PELDERIX.UIFrameCore
{
    /// <summary>
    /// Facilitates sending trace logging from UI to UiFrame layer
    /// </summary>
    public class DtmLogger
    {
        private IFdt2DtmContext mDtmContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="DtmLogger"/> class.
        /// </summary>
        /// <param name="fdt2DtmContext">The FDT2 DTM context.</param>
        public DtmLogger(IFdt2DtmContext fdt2DtmContext)
        {
            mDtmContext = fdt2DtmContext;
        }

        /// <summary>
        /// Processes the UI trace log.
        /// </summary>
        /// <param name="traceLoggerInfo">The trace logger info.</param>
        public void ProcessUiTraceLog(TraceLoggerInfo traceLoggerInfo)
        {
            mDtmContext.SendTraceInfoToUiManager(traceLoggerInfo); // Forwards message to the logger in the DTM context
            LoggingLegacy.LogTraceMessage(traceLoggerInfo); // Forwards message to the local logger

            try
            {
                UIFrameCore.Instance.ServiceClientProvider.FrameLogger.WriteUiTraceLog(traceLoggerInfo); // Forwards message to the UIFrame logger
            }
            catch (FAServerNotFoundException)
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("DTMWorks Server has been shutdown."), "UIFrameCore.DtmLogger", "ProcessUiTraceLog()");
            }
        }
        
        /// <summary>
        /// Processes the UI audit trail log.
        /// </summary>
        /// <param name="auditTrailLoggerInfo">The Audit Trail logger info.</param>
        public void ProcessUiAuditTrailLog(AuditTrailLoggerInfo auditTrailLoggerInfo)
        {
            mDtmContext.SendAuditTrailInfoToUiManager(auditTrailLoggerInfo); // Forwards message to the logger in the DTM context
            LoggingLegacy.LogAuditMessage(auditTrailLoggerInfo); // Forwards message to the local logger
        }
    }
}
