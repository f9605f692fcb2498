// Stand-in for the broker's server (com.prideren.rapi's peer): listeners, sessions, request dispatch, pushes.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RApiServer
{
    /// <summary>
    /// The listeners by connect point name ("md", "ts", "pnl", "ih") and the settings given.
    /// </summary>
    public class Server
    {
        private readonly Dictionary<string, Listener> PRI_oListeners = new Dictionary<string, Listener>();

        public IDictionary<string, string> Settings { get; private set; }

        public Server(IDictionary<string, string> oSettings)
        {
            Settings = oSettings;
        }

        public Listener Add(string sName, int iPort)
        {
            Listener oListener = new Listener(this, sName, iPort);
            PRI_oListeners[sName] = oListener;
            return oListener;
        }

        /// <summary>The listener of that name; null when it was not configured.</summary>
        public Listener Listener(string sName)
        {
            Listener oListener;
            return PRI_oListeners.TryGetValue(sName, out oListener) ? oListener : null;
        }

        public void Start()
        {
            foreach (Listener oListener in PRI_oListeners.Values) oListener.Start();
        }

        public void Stop()
        {
            foreach (Listener oListener in PRI_oListeners.Values) oListener.Stop();
        }
    }

    /// <summary>
    /// One TCP listener on 127.0.0.1; each connection is a session whose requests go to the
    /// handler registered for their name (field 0).
    /// </summary>
    public class Listener
    {
        private readonly Dictionary<string, Action<Session, Nm>> PRI_oHandlers = new Dictionary<string, Action<Session, Nm>>();
        private readonly List<Session> PRI_oSessions = new List<Session>();
        private TcpListener PRI_oTcp;

        public Server Server { get; private set; }
        public string Name { get; private set; }
        public int Port { get; private set; }

        public Listener(Server oServer, string sName, int iPort)
        {
            Server = oServer;
            Name = sName;
            Port = iPort;
        }

        public void On(string sRqName, Action<Session, Nm> oHandler)
        {
            PRI_oHandlers[sRqName] = oHandler;
        }

        public IEnumerable<Session> Sessions
        {
            get { lock (PRI_oSessions) return new List<Session>(PRI_oSessions); }
        }

        /// <summary>Sends the NM to every session holding an updates registration it matches.</summary>
        public void Push(Nm oNm)
        {
            foreach (Session oSession in Sessions) oSession.Push(oNm);
        }

        public void Start()
        {
            PRI_oTcp = new TcpListener(IPAddress.Loopback, Port);
            PRI_oTcp.Start();
            Thread oAccept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient oClient;
                    try { oClient = PRI_oTcp.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    oClient.NoDelay = true;
                    Session oSession = new Session(this, oClient);
                    lock (PRI_oSessions) PRI_oSessions.Add(oSession);
                    oSession.Start();
                }
            });
            oAccept.IsBackground = true;
            oAccept.Name = Name + " accept";
            oAccept.Start();
        }

        public void Stop()
        {
            if (PRI_oTcp != null) PRI_oTcp.Stop();
            foreach (Session oSession in Sessions) oSession.Close();
        }

        internal void Ended(Session oSession)
        {
            lock (PRI_oSessions) PRI_oSessions.Remove(oSession);
        }

        internal void Dispatch(Session oSession, Nm oRq)
        {
            Action<Session, Nm> oHandler;
            lock (PRI_oHandlers) PRI_oHandlers.TryGetValue(oRq.Name ?? "", out oHandler);
            if (oHandler == null)
            {
                oSession.Final(oRq, 6);
                return;
            }
            try
            {
                oHandler(oSession, oRq);
            }
            catch (Exception oE)
            {
                Console.Error.WriteLine(Name + " " + oRq.Name + ": " + oE.Message);
                oSession.Final(oRq, 1009);
            }
        }
    }

    /// <summary>
    /// One client connection: heartbeats are echoed, updates registrations kept, every other
    /// request dispatched in the order read.
    /// </summary>
    public class Session
    {
        private readonly TcpClient PRI_oClient;
        private readonly NetworkStream PRI_oStream;
        private readonly object PRI_oWrite = new object();
        private readonly List<KeyValuePair<string, Nm>> PRI_oUpdates = new List<KeyValuePair<string, Nm>>();

        public Listener Listener { get; private set; }
        public string User { get; set; }
        public IDictionary<string, object> Bag { get; private set; }

        public Session(Listener oListener, TcpClient oClient)
        {
            Listener = oListener;
            PRI_oClient = oClient;
            PRI_oStream = oClient.GetStream();
            Bag = new Dictionary<string, object>();
        }

        internal void Start()
        {
            Thread oReader = new Thread(Run);
            oReader.IsBackground = true;
            oReader.Name = Listener.Name + " session";
            oReader.Start();
        }

        private void Run()
        {
            try
            {
                Nm oNm;
                while ((oNm = Nm.Read(PRI_oStream)) != null)
                {
                    switch (oNm.Name)
                    {
                        case "are_you_there": Heartbeat(oNm); break;
                        case "updates": lock (PRI_oUpdates) PRI_oUpdates.Add(new KeyValuePair<string, Nm>(oNm.Get(32765), oNm)); break;
                        case "cancel_updates": lock (PRI_oUpdates) PRI_oUpdates.RemoveAll(u => u.Key == oNm.Get(32765)); break;
                        default: Listener.Dispatch(this, oNm); break;
                    }
                }
            }
            catch (Exception) { }
            Close();
        }

        private void Heartbeat(Nm oRq)
        {
            long lMillis = (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
            Send(new Nm().Add(32767, oRq.Name)
                .Add(32752, (lMillis / 1000).ToString())
                .Add(32752, ((lMillis % 1000) * 1000).ToString())
                .Add(50100, oRq.Get(32752, 0))
                .Add(50101, oRq.Get(32752, 1)));
        }

        public void Send(Nm oNm)
        {
            byte[] ab = oNm.ToBytes();
            try
            {
                lock (PRI_oWrite) PRI_oStream.Write(ab, 0, ab.Length);
            }
            catch (Exception) { Close(); }
        }

        /// <summary>An item reply: the data with the request's id echoed (32767) and its code (32764).</summary>
        public void Item(Nm oRq, Nm oData, int iCode = 0)
        {
            Nm oNm = new Nm().Add(32767, oRq.Get(32765)).Add(32764, iCode.ToString());
            foreach (KeyValuePair<int, string> f in oData.Fields)
                if (f.Key != 0 && (f.Key < 32752 || f.Key > 32767)) oNm.Add(f.Key, f.Value);
            Send(oNm);
        }

        /// <summary>The final reply of the request, with its overall code (32766).</summary>
        public void Final(Nm oRq, int iCode = 0)
        {
            Send(new Nm().Add(32767, oRq.Get(32765)).Add(32766, iCode.ToString()));
        }

        /// <summary>
        /// True when an updates registration matches: each key with data must be present with that
        /// value ("" = any value), keys without data match anything.
        /// </summary>
        public bool Matches(Nm oPush)
        {
            lock (PRI_oUpdates)
            {
                foreach (KeyValuePair<string, Nm> u in PRI_oUpdates)
                {
                    bool bOk = true;
                    foreach (KeyValuePair<int, string> f in u.Value.Fields)
                    {
                        if (f.Key == 0 || f.Key == 32765 || f.Value == null) continue;
                        if (oPush.Count(f.Key) == 0 || (f.Value.Length > 0 && f.Value != oPush.Get(f.Key))) { bOk = false; break; }
                    }
                    if (bOk) return true;
                }
            }
            return false;
        }

        public void Push(Nm oNm)
        {
            if (Matches(oNm)) Send(oNm);
        }

        public void Close()
        {
            try { PRI_oClient.Close(); } catch (Exception) { }
            Listener.Ended(this);
        }
    }
}
