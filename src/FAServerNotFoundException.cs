using System;

namespace PELDERIX
{
    /// <summary>
    /// Thrown when the DTM server cannot be reached, or its connection has been lost.
    /// </summary>
    public class FAServerNotFoundException : Exception
    {
        public FAServerNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
