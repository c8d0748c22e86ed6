using System;

namespace PELDERIX.FrameCommon.SequenceManagement
{
    /// <summary>
    /// A frame UI sequence. Its id is made with the object and kept when the pool hands it out
    /// again.
    /// </summary>
    public abstract class Sequence
    {
        private Guid mSequenceId = Guid.NewGuid();

        public Guid SequenceId
        {
            get { return mSequenceId; }
        }
    }
}
