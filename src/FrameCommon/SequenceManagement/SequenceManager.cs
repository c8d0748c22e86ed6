using System;
using System.Collections.Generic;

namespace PELDERIX.FrameCommon.SequenceManagement
{
    /// <summary>
    /// Creates sequences, keeps the running ones by id and pools the finished ones for reuse.
    /// </summary>
    public abstract class SequenceManager
    {
        private List<Sequence> mPool = new List<Sequence>();
        private Dictionary<Guid, Sequence> mRunningSequences = new Dictionary<Guid, Sequence>();

        public abstract Sequence CreateSequence(Type requestType);

        /// <summary>
        /// Takes a released sequence of exactly the requested type out of the pool.
        /// </summary>
        /// <returns>False when the pool holds none.</returns>
        protected bool GetSequenceFromPool(Type requestType, ref Sequence sequence)
        {
            lock (mPool)
            {
                foreach (Sequence pooled in mPool)
                {
                    if (pooled.GetType() == requestType)
                    {
                        mPool.Remove(pooled);
                        sequence = pooled;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Records the sequence as running under its id.
        /// </summary>
        protected void SaveSequence(Guid sequenceId, Sequence sequence)
        {
            lock (mPool)
            {
                mRunningSequences[sequenceId] = sequence;
            }
        }

        /// <summary>
        /// Takes a finished sequence back: it stops running and goes to the pool.
        /// </summary>
        public void ReleaseSequence(Sequence sequence)
        {
            lock (mPool)
            {
                mRunningSequences.Remove(sequence.SequenceId);
                mPool.Add(sequence);
            }
        }
    }
}
