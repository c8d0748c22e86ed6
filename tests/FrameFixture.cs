using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using DtmServerStandIn;
using PELDERIX;
using PELDERIX.ServiceClients;
using PELDERIX.UIFrameCore;
using PELDERIX.UIFrameCore.DtmContextManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Collects what is written to it from any thread.
    /// </summary>
    public class LineLog : TextWriter
    {
        private StringBuilder mText = new StringBuilder();

        /// <summary>
        /// TextWriter requires an Encoding; it only describes the writer, since the text is kept as
        /// a string.
        /// </summary>
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void Write(char value)
        {
            // Each append is made under the builder's lock, because trace, server and event
            // threads write here concurrently.
            lock (mText) mText.Append(value);
        }

        public override void Write(string value)
        {
            lock (mText) mText.Append(value);
        }

        public string Text
        {
            get { lock (mText) return mText.ToString(); }
        }

        public int Count(string text)
        {
            string all = Text;
            // Counts non-overlapping occurrences by measuring how much text removing them deletes:
            // for the 28-character text "loaded A True\nloaded A True\n", removing the
            // 13-character "loaded A True" leaves 2 characters, so (28 - 2) / 13 = 2.
            return (all.Length - all.Replace(text, string.Empty).Length) / text.Length;
        }

        /// <summary>
        /// Waits up to five seconds for the text to appear the given number of times.
        /// </summary>
        public bool WaitFor(string text, int count = 1)
        {
            // 250 polls 20 ms apart give the five seconds; the count is checked again after the
            // loop, so a match that arrives during the last sleep still counts.
            for (int i = 0; i < 250 && Count(text) < count; i++)
            {
                Thread.Sleep(20);
            }
            return Count(text) >= count;
        }
    }

    /// <summary>
    /// Starts a stand-in server, collects the trace, the server's output and UIFrameCore's events
    /// ("loaded A True", "shutdown"), and initializes UIFrameCore against the server.
    /// </summary>
    public abstract class FrameFixture : IDisposable
    {
        /// <summary>
        /// These fields are protected so that derived test classes can inspect the server and the
        /// three logs directly.
        /// </summary>
        protected DtmServer Server;
        protected LineLog TraceLog = new LineLog();
        protected LineLog ServerLog = new LineLog();
        protected LineLog Events = new LineLog();
        protected FAUserInfo User = new FAUserInfo();
        private TraceListener mListener;
        /// <summary>
        /// The handlers are kept in fields so Dispose can remove the same delegate instances from
        /// the singleton; otherwise they would keep writing into the logs of later fixtures.
        /// </summary>
        private DtmContextFuctionCompletedEventHandler mLoaded, mReloaded, mUnloaded;
        private DTMWorksServiceShutdownEventHandler mShutdown;

        protected FrameFixture()
        {
            // Port 0 takes a free port, read back through Server.Port; the server writes its LOG
            // lines into ServerLog.
            Server = new DtmServer(0, ServerLog);
            mListener = new TextWriterTraceListener(TraceLog);
            Trace.Listeners.Add(mListener);
            // A bool prints as True or False, so these lines match the strings Load and the tests
            // wait for.
            mLoaded = (tag, ok, status) => Events.WriteLine("loaded " + tag + " " + ok);
            mReloaded = (tag, ok, status) => Events.WriteLine("reloaded " + tag + " " + ok);
            mUnloaded = (tag, ok, status) => Events.WriteLine("unloaded " + tag + " " + ok);
            mShutdown = () => Events.WriteLine("shutdown");
            Core.DtmLifeCycleManagement.DtmContextDtmLoadedEvent += mLoaded;
            Core.DtmLifeCycleManagement.DtmContextDtmReLoadedEvent += mReloaded;
            Core.DtmLifeCycleManagement.DtmContextDtmUnloadedEvent += mUnloaded;
            Core.DTMWorksServiceShutdownEvent += mShutdown;
            User.Name = "tester";
            // Called after the handlers are attached, so any event raised from here on is
            // recorded.
            Initialize();
        }

        protected UIFrameCore Core
        {
            get { return UIFrameCore.Instance; }
        }

        protected void Initialize()
        {
            Core.Initialize("127.0.0.1", Server.Port.ToString(), User, new FAClientAppInfo(), new AdditionalInfo(), false);
        }

        /// <summary>
        /// Loads a DTM and waits for the answer.
        /// </summary>
        protected void Load(string tag, FAFdtVersion version, bool expectLoaded)
        {
            FADtmInfo dtmInfo = new FADtmInfo();
            dtmInfo.FdtVersion = version;
            Core.DtmLifeCycleManagement.LoadDtm(tag, tag, new FADevicePathInfo(), new FADeviceTypeInfo(), dtmInfo, new FAInstanceConfig(), new FAInstanceDataInfo(), User);
            // WaitFor defaults to one occurrence, so a second identical load of the same tag
            // passes as soon as the first line is found; tests that need the second one wait for a
            // count of 2 themselves.
            Assert.True(Events.WaitFor("loaded " + tag + " " + expectLoaded));
        }

        public void Dispose()
        {
            // A test may already have uninitialized the frame.
            if (Core.IsInitialized)
            {
                Core.Uninitialize();
            }
            // Some tests stop the server themselves; by then the client list is already empty.
            Server.Stop();
            Trace.Listeners.Remove(mListener);
            Core.DtmLifeCycleManagement.DtmContextDtmLoadedEvent -= mLoaded;
            Core.DtmLifeCycleManagement.DtmContextDtmReLoadedEvent -= mReloaded;
            Core.DtmLifeCycleManagement.DtmContextDtmUnloadedEvent -= mUnloaded;
            Core.DTMWorksServiceShutdownEvent -= mShutdown;
        }
    }
}
