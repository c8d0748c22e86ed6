/*
 * Builds UI sequences for the FDT2 context it was last given, and reuses a pooled sequence of the
 * requested type when the base SequenceManager supplies one. Initialize must be called before
 * CreateSequence for newly built sequences to receive a context. Every sequence returned, pooled
 * or new, is first registered under its SequenceId.
 */
using PELDERIX.DtmContext;
using PELDERIX.Fdt2DtmContextManagement.Fdt2Sequence;
using PELDERIX.FrameCommon.SequenceManagement;

namespace PELDERIX.UIFrameCore.SequenceManagement
{
    /// <summary>
    /// Manages UI sequences on FrameUiLayer
    /// </summary>
    internal class FrameUiSequenceManager : SequenceManager
    {
        /// <summary>
        /// Set only by Initialize and read each time a new sequence is constructed, so a sequence
        /// keeps the context that was current when it was built.
        /// </summary>
        private IFdt2DtmContext mDtmContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameUiSequenceManager"/> class.
        /// </summary>
        public FrameUiSequenceManager()
        {
        }

        /// <summary>
        /// Initializes the specified DTM context.
        /// </summary>
        /// <param name="dtmContext">The DTM context.</param>
        public void Initialize(IFdt2DtmContext dtmContext)
        {
            mDtmContext = dtmContext;
        }

        /// <summary>
        /// Creates the sequence.
        /// </summary>
        /// <param name="requestType">The type of request.</param>
        /// <returns></returns>
        public override Sequence CreateSequence(System.Type requestType)
        {
            //try to get it from pool
            Sequence sqnc = null;
            // The pool fills sqnc through the ref argument and reports whether it found one; only
            // on a miss is a new sequence built.
            if (!GetSequenceFromPool(requestType, ref sqnc))
            {
                // The seven type checks are independent, and at most one can match because the
                // types differ. When the pool misses, requestType must be one of these seven,
                // since sqnc.SequenceId is read right after.
                if (requestType == typeof(ShowProgressSequence))
                {
                    sqnc = new ShowProgressSequence(mDtmContext, this);
                }

                if (requestType == typeof(UpdateProgressSequence))
                {
                    sqnc = new UpdateProgressSequence(mDtmContext, this);
                }

                if (requestType == typeof(ShowMessageBoxSequence))
                {
                    sqnc = new ShowMessageBoxSequence(mDtmContext, this);
                }

                if (requestType == typeof(CloseDtmUiSequence))
                {
                    sqnc = new CloseDtmUiSequence(mDtmContext, this);
                }

                if (requestType == typeof(OpenDtmUiSequence))
                {
                    sqnc = new OpenDtmUiSequence(mDtmContext, this);
                }
                if (requestType == typeof(OpenDtmUiModalSequence))
                {
                    sqnc = new OpenDtmUiModalSequence(mDtmContext, this);
                }
                if (requestType == typeof(SendMessagesRequestSequence))
                {
                    sqnc = new SendMessagesRequestSequence(mDtmContext, this);
                }
            }

            // Registration by id happens for pooled sequences as well as newly built ones.
            SaveSequence(sqnc.SequenceId, sqnc);

            return sqnc;
        }
    }
}
