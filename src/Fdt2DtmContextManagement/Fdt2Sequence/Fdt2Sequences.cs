/*
 * The frame UI sequences that an FDT2 DTM's UI requests can start. Each is made for a DTM context
 * by the context's sequence manager.
 */
using PELDERIX.DtmContext;
using PELDERIX.FrameCommon.SequenceManagement;

namespace PELDERIX.Fdt2DtmContextManagement.Fdt2Sequence
{
    /// <summary>
    /// Sequence that shows a progress indicator.
    /// </summary>
    public class ShowProgressSequence : Sequence
    {
        public ShowProgressSequence(IFdt2DtmContext dtmContext, SequenceManager sequenceManager)
        {
        }
    }

    /// <summary>
    /// Sequence that updates the progress indicator.
    /// </summary>
    public class UpdateProgressSequence : Sequence
    {
        public UpdateProgressSequence(IFdt2DtmContext dtmContext, SequenceManager sequenceManager)
        {
        }
    }

    /// <summary>
    /// Sequence that shows a message box.
    /// </summary>
    public class ShowMessageBoxSequence : Sequence
    {
        public ShowMessageBoxSequence(IFdt2DtmContext dtmContext, SequenceManager sequenceManager)
        {
        }
    }

    /// <summary>
    /// Sequence that closes the DTM's UI.
    /// </summary>
    public class CloseDtmUiSequence : Sequence
    {
        public CloseDtmUiSequence(IFdt2DtmContext dtmContext, SequenceManager sequenceManager)
        {
        }
    }

    /// <summary>
    /// Sequence that opens the DTM's UI.
    /// </summary>
    public class OpenDtmUiSequence : Sequence
    {
        public OpenDtmUiSequence(IFdt2DtmContext dtmContext, SequenceManager sequenceManager)
        {
        }
    }

    /// <summary>
    /// Sequence that opens the DTM's UI as a modal dialog.
    /// </summary>
    public class OpenDtmUiModalSequence : Sequence
    {
        public OpenDtmUiModalSequence(IFdt2DtmContext dtmContext, SequenceManager sequenceManager)
        {
        }
    }

    /// <summary>
    /// Sequence that sends messages on the DTM's request.
    /// </summary>
    public class SendMessagesRequestSequence : Sequence
    {
        public SendMessagesRequestSequence(IFdt2DtmContext dtmContext, SequenceManager sequenceManager)
        {
        }
    }
}
