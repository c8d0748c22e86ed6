/*
 * Talks to a DTM server over TCP, one text line per message. Initialize opens a session; from then
 * one background reader turns the server's lines into DtmLifeCycle and UI-request events. When the
 * connection drops without Uninitialize, the shutdown notice is raised once and every later
 * request throws FAServerNotFoundException.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using PELDERIX.Logging;

namespace PELDERIX.ServiceClients
{
    /// <summary>
    /// The constructor connects, Initialize opens the session and starts the reader, Send writes
    /// requests, and Uninitialize ends the session. Both events and all DtmLifeCycle answers are
    /// raised on the reader thread.
    /// </summary>
    public class ServiceClientProvider : IServiceClientProvider
    {
        /// <summary>
        /// Port of the local server, taken when no port is given.
        /// </summary>
        public const int DefaultLocalPort = 50100;

        private string mServerName;
        /// <summary>
        /// Kept as given: null or empty selects DefaultLocalPort, and FDT1ServiceClientProvider
        /// reads it to reach the same server.
        /// </summary>
        private string mPort;
        private TcpClient mClient;
        private StreamReader mReader;
        private StreamWriter mWriter;
        /// <summary>
        /// Volatile because the reader thread sets it when the stream ends, while caller threads
        /// read it in Send.
        /// </summary>
        private volatile bool mIsClosed;
        /// <summary>
        /// Tells a requested close from a dropped connection, so that Uninitialize raises no
        /// shutdown notice.
        /// </summary>
        private volatile bool mIsUninitialized;
        private DtmLifeCycle mDtmLifeCycle;
        private FrameLogger mFrameLogger;

        public event DTMWorksServiceShutdownEventHandler DTMWorksServiceShutdownEvent;

        public event UiRequestEventHandler UiRequestEvent;

        /// <summary>
        /// Connects to the server; throws FAServerNotFoundException when none answers.
        /// </summary>
        public ServiceClientProvider(string serverName, string port, bool hasUi, ServiceClientType clientType)
        {
            mServerName = serverName;
            mPort = port;
            // These are built before connecting, so the properties never return null once
            // construction succeeds.
            mDtmLifeCycle = new DtmLifeCycle(this);
            mFrameLogger = new FrameLogger(this);
            try
            {
                // An empty port connects to 50100, and only a SocketException is turned into
                // FAServerNotFoundException.
                mClient = new TcpClient(serverName, string.IsNullOrEmpty(port) ? DefaultLocalPort : int.Parse(port));
            }
            catch (SocketException x)
            {
                throw new FAServerNotFoundException(string.Format("No DTM server answers at {0}:{1}.", serverName, port), x);
            }
            mReader = new StreamReader(mClient.GetStream());
            mWriter = new StreamWriter(mClient.GetStream());
            // AutoFlush sends each line to the server as soon as it is written.
            mWriter.AutoFlush = true;
        }

        public DtmLifeCycle DtmLifeCycle
        {
            get { return mDtmLifeCycle; }
        }

        public FrameLogger FrameLogger
        {
            get { return mFrameLogger; }
        }

        internal string ServerName
        {
            get { return mServerName; }
        }

        internal string Port
        {
            get { return mPort; }
        }

        /// <summary>
        /// Opens a session for the user and starts reading the server's lines.
        /// </summary>
        /// <returns>The session id.</returns>
        public Guid Initialize(FAUserInfo userInfo, FAClientAppInfo appInfo, AdditionalInfo additionalInfo, out int timeout)
        {
            // Lines are read here on the caller's thread up to SESSION, skipping any others, and
            // the reader starts only afterwards so it cannot take the SESSION line.
            Send("INIT " + userInfo.Name);
            string answer;
            do
            {
                answer = ReadLine();
            }
            while (answer != null && !answer.StartsWith("SESSION "));
            if (answer == null)
            {
                throw new FAServerNotFoundException("The DTM server closed the connection.", null);
            }
            // The answer is SESSION, then the session id, then the timeout, so a third part of 30
            // sets timeout to 30.
            string[] parts = answer.Split(' ');
            timeout = int.Parse(parts[2]);
            StartReading();
            return Guid.Parse(parts[1]);
        }

        /// <summary>
        /// Ends the session and closes the connection, with no shutdown notice.
        /// </summary>
        public void Uninitialize()
        {
            // Set first, so that the reader, which ends when the socket closes, sees it and skips
            // the shutdown notice.
            mIsUninitialized = true;
            try
            {
                Send("END");
            }
            finally
            {
                // Runs even when END cannot be sent, so the connection is closed either way and
                // later sends throw.
                mIsClosed = true;
                mClient.Close();
            }
        }

        internal void Send(string line)
        {
            // After either kind of close, every request fails here.
            if (mIsClosed)
            {
                throw new FAServerNotFoundException("The DTM server connection is closed.", null);
            }
            try
            {
                // Caller threads and handlers on the reader thread may send at the same time, and
                // the lock keeps their lines whole.
                lock (mWriter)
                {
                    mWriter.WriteLine(line);
                }
            }
            catch (IOException x)
            {
                // A write failure on a dropped connection is reported as the server being gone.
                throw new FAServerNotFoundException("The DTM server connection is lost.", x);
            }
        }

        protected void StartReading()
        {
            Thread reader = new Thread(new ThreadStart(ReadLines));
            // A background thread, so an open connection does not keep the process alive.
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Read errors and a disposed stream count as end of input, so ReadLines handles a drop and
        /// a close alike.
        /// </summary>
        private string ReadLine()
        {
            try
            {
                return mReader.ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        private void ReadLines()
        {
            string line;
            while ((line = ReadLine()) != null)
            {
                try
                {
                    // Only three-word lines are used: "UI dev1 OpenDtmUiSequence" raises a UI
                    // request and "LOADED dev1 True" a successful answer. "true" or "False" count
                    // as failure, and lines of any other length are skipped.
                    string[] parts = line.Split(' ');
                    if (parts.Length == 3 && parts[0] == "UI")
                    {
                        if (UiRequestEvent != null)
                        {
                            UiRequestEvent(parts[1], parts[2]);
                        }
                    }
                    else if (parts.Length == 3)
                    {
                        mDtmLifeCycle.OnAnswer(parts[0], parts[1], parts[2] == "True");
                    }
                }
                catch (Exception x)
                {
                    // A handler's exception is logged, and the loop goes on with the next line.
                    Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} -- {1}", x.GetType().Name, x.Message), "ServiceClients.ServiceClientProvider", "ReadLines()");
                }
            }

            // Reached once the stream ends, and from then on every Send throws.
            mIsClosed = true;
            // Raised at most once, and only for a drop not caused by Uninitialize.
            if (!mIsUninitialized && DTMWorksServiceShutdownEvent != null)
            {
                DTMWorksServiceShutdownEvent();
            }
        }
    }
}
