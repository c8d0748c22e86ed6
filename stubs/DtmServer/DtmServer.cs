/*
 * STAND-IN for the DTM server, which hosts the device DTMs and commands the devices and is not
 * part of this library. It only keeps each session's loaded tags and answers from them, over TCP
 * on 127.0.0.1, one text line per message:
 *   INIT <user>           -> SESSION <session guid> <timeout ms>
 *   JOIN <session guid>      this connection joins that open session
 *   LOAD <tag> <version>  -> LOADED <tag> True|False (False when the tag is loaded already)
 *   RELOAD <tag>          -> RELOADED <tag> True|False (False when the tag is not loaded)
 *   UNLOAD <tag>          -> UNLOADED <tag> True|False (False when the tag is not loaded)
 *   LOG <text>               printed on the server's output
 *   END                      the server closes this connection
 * Every line typed on standard input goes to every client as it is, e.g. UI <tag> <sequence>.
 * At the end of its input the server closes every connection and exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DtmServerStandIn
{
    public class DtmServer
    {
        private TcpListener mListener;
        private TextWriter mOutput;
        private List<StreamWriter> mClients = new List<StreamWriter>();
        private Dictionary<Guid, List<string>> mSessions = new Dictionary<Guid, List<string>>();

        /// <summary>
        /// Starts listening on 127.0.0.1 at the port (0 takes a free one); LOG lines go to output.
        /// </summary>
        public DtmServer(int port, TextWriter output)
        {
            mOutput = output;
            mListener = new TcpListener(IPAddress.Loopback, port);
            mListener.Start();
            Thread acceptor = new Thread(new ThreadStart(Accept));
            acceptor.IsBackground = true;
            acceptor.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)mListener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Sends the line to every connected client.
        /// </summary>
        public void Broadcast(string line)
        {
            lock (mClients)
            {
                foreach (StreamWriter client in mClients)
                {
                    Send(client, line);
                }
            }
        }

        /// <summary>
        /// Stops listening and closes every connection.
        /// </summary>
        public void Stop()
        {
            mListener.Stop();
            lock (mClients)
            {
                foreach (StreamWriter client in mClients)
                {
                    client.BaseStream.Close();
                }
                mClients.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = mListener.AcceptTcpClient();
                    Thread reader = new Thread(new ParameterizedThreadStart(Serve));
                    reader.IsBackground = true;
                    reader.Start(client);
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Serve(object state)
        {
            NetworkStream stream = ((TcpClient)state).GetStream();
            StreamReader reader = new StreamReader(stream);
            StreamWriter writer = new StreamWriter(stream);
            writer.AutoFlush = true;
            lock (mClients)
            {
                mClients.Add(writer);
            }
            List<string> tags = new List<string>();
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null && line != "END")
                {
                    string[] parts = line.Split(new char[] { ' ' }, 2);
                    string argument = parts.Length > 1 ? parts[1] : string.Empty;
                    string tag = argument.Split(' ')[0];
                    lock (mSessions)
                    {
                        switch (parts[0])
                        {
                            case "INIT":
                                Guid sessionId = Guid.NewGuid();
                                mSessions.Add(sessionId, tags);
                                Send(writer, "SESSION " + sessionId + " 60000");
                                break;
                            case "JOIN":
                                tags = mSessions[Guid.Parse(argument)];
                                break;
                            case "LOAD":
                                bool isNew = !tags.Contains(tag);
                                if (isNew)
                                {
                                    tags.Add(tag);
                                }
                                Send(writer, "LOADED " + tag + " " + isNew);
                                break;
                            case "RELOAD":
                                Send(writer, "RELOADED " + tag + " " + tags.Contains(tag));
                                break;
                            case "UNLOAD":
                                Send(writer, "UNLOADED " + tag + " " + tags.Remove(tag));
                                break;
                            case "LOG":
                                mOutput.WriteLine("LOG " + argument);
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the connection was closed, or the client sent what this stand-in doesn't know
            }
            lock (mClients)
            {
                mClients.Remove(writer);
            }
            stream.Close();
        }

        private static void Send(StreamWriter client, string line)
        {
            try
            {
                lock (client)
                {
                    client.WriteLine(line);
                }
            }
            catch (IOException)
            {
                // the client has gone; its reader removes it
            }
        }

        public static void Main(string[] args)
        {
            DtmServer server = new DtmServer(args.Length > 0 ? int.Parse(args[0]) : 0, Console.Out);
            Console.WriteLine("DTM server stand-in listening on 127.0.0.1:" + server.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                server.Broadcast(line);
            }
            server.Stop();
        }
    }
}
