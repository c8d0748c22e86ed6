/*
 * Extends the standard text-writer trace listener so that every line written through WriteLine
 * starts with the local time. Each constructor only passes its arguments to the matching base
 * constructor.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace PELDERIX
{
    public class TextWriterTraceListenerWithTime : TextWriterTraceListener
    {
        // in every TraceListener instance the time in the trace file is automatically recorded
        public TextWriterTraceListenerWithTime()
        {
        }

        public TextWriterTraceListenerWithTime(Stream stream)
            : base(stream)
        {
        }

        public TextWriterTraceListenerWithTime(string path)
            : base(path)
        {
        }

        public TextWriterTraceListenerWithTime(TextWriter writer)
            : base(writer)
        {
        }

        public TextWriterTraceListenerWithTime(Stream stream, string name)
            : base(stream, name)
        {
        }

        public TextWriterTraceListenerWithTime(string path, string name)
            : base(path, name)
        {
        }

        public TextWriterTraceListenerWithTime(TextWriter writer, string name)
            :
            base(writer, name)
        {
        }

        /// <summary>
        /// Writes DateTime.Now in the current culture's default format, then a space, then the
        /// message with its line end, as three base calls. Plain Write calls get no time prefix.
        /// </summary>
        public override void WriteLine(string message)
        {
            // just override the basic WriteLine functionality with an additional timestring
            base.Write(DateTime.Now.ToString());
            base.Write(" ");
            base.WriteLine(message);
        }
    }
}
