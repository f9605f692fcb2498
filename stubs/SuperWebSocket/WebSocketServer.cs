// Stand-in for SuperWebSocket, which no registry here serves; it hands on to WebSocketSharp's server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SuperWebSocket
{
    public delegate void SessionHandler<TSession>(TSession session);
    public delegate void SessionHandler<TSession, TParam>(TSession session, TParam value);

    /// <summary>A connected client: its id and origin, and sending to it.</summary>
    public class WebSocketSession
    {
        readonly Behavior behavior;

        internal WebSocketSession(Behavior behavior) { this.behavior = behavior; }

        public string SessionID => behavior.ID;
        public string Origin => behavior.Context?.Origin;

        public void Send(string message) => behavior.SendText(message);
    }

    /// <summary>WebSocketSharp's per-connection behavior, raising the owning server's events.</summary>
    internal class Behavior : WebSocketBehavior
    {
        readonly WebSocketServer owner;
        internal WebSocketSession Session;

        public Behavior(WebSocketServer owner) { this.owner = owner; Session = new WebSocketSession(this); }

        internal void SendText(string s) => Send(s);

        protected override void OnOpen()
        {
            // Both the connection limit and the connection filters are checked here, after
            // WebSocketSharp has completed the WebSocket handshake, and a refused client is closed
            // with PolicyViolation. SuperSocket instead applies them when it accepts the TCP
            // connection, so a refused client there never gets a handshake or a close frame.
            if (!owner.Allows(Context.UserEndPoint))
            {
                Sessions.CloseSession(ID, CloseStatusCode.PolicyViolation, "Not allowed");
                return;
            }
            owner.Opened(this);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText) owner.RaiseMessage(Session, e.Data);
            else if (e.IsBinary) owner.RaiseData(Session, e.RawData);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            CloseReason reason = e.Code == (ushort)CloseStatusCode.Normal || e.Code == (ushort)CloseStatusCode.Away ? CloseReason.ClientClosing
                : e.Code == (ushort)CloseStatusCode.ProtocolError ? CloseReason.ProtocolError : CloseReason.Unknown;
            owner.Closed(this, reason);
        }

        protected override void OnError(ErrorEventArgs e) => owner.Closed(this, CloseReason.SocketError);
    }

    /// <summary>
    /// The WebSocket server: Setup keeps the listening config and connection filters, Start listens
    /// (through WebSocketSharp) on the config's address and port and raises NewSessionConnected,
    /// NewMessageReceived, NewDataReceived and SessionClosed for each client.
    /// </summary>
    public class WebSocketServer : IAppServer
    {
        ServerConfig config;
        List<IConnectionFilter> filters = new List<IConnectionFilter>();
        WebSocketSharp.Server.WebSocketServer server;
        readonly Dictionary<string, Behavior> open = new Dictionary<string, Behavior>();

        public string Name => config?.Name ?? "";

        public event SessionHandler<WebSocketSession> NewSessionConnected;
        public event SessionHandler<WebSocketSession, string> NewMessageReceived;
        public event SessionHandler<WebSocketSession, byte[]> NewDataReceived;
        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        public bool Setup(RootConfig rootConfig, ServerConfig config, IEnumerable<IConnectionFilter> connectionFilters = null)
        {
            if (config == null || config.Port <= 0 || config.Port > 65535) return false;
            this.config = config;
            filters = (connectionFilters ?? Enumerable.Empty<IConnectionFilter>()).ToList();
            foreach (IConnectionFilter f in filters)
                if (!f.Initialize(f.Name, this)) return false;
            return true;
        }

        public bool Start()
        {
            if (config == null) return false;
            if (server != null) return true;
            IPAddress address = string.IsNullOrEmpty(config.Ip) || config.Ip.Equals("Any", StringComparison.OrdinalIgnoreCase) ? IPAddress.Any
                : config.Ip.Equals("IPv6Any", StringComparison.OrdinalIgnoreCase) ? IPAddress.IPv6Any : IPAddress.Parse(config.Ip);
            var s = new WebSocketSharp.Server.WebSocketServer(address, config.Port);
            s.AddWebSocketService<Behavior>("/", () => new Behavior(this));
            try { s.Start(); }
            catch (Exception) { return false; }
            if (!s.IsListening) return false;
            server = s;
            return true;
        }

        public void Stop()
        {
            var s = server;
            server = null;
            s?.Stop();
        }

        internal bool Allows(IPEndPoint remote)
        {
            lock (open)
                if (config != null && open.Count >= config.MaxConnectionNumber) return false;
            return remote == null || filters.All(f => f.AllowConnect(remote));
        }

        internal void Opened(Behavior b)
        {
            lock (open) open[b.ID] = b;
            NewSessionConnected?.Invoke(b.Session);
        }

        internal void Closed(Behavior b, CloseReason reason)
        {
            bool was;
            lock (open) was = open.Remove(b.ID);
            if (was) SessionClosed?.Invoke(b.Session, reason);
        }

        internal void RaiseMessage(WebSocketSession s, string message) => NewMessageReceived?.Invoke(s, message);
        internal void RaiseData(WebSocketSession s, byte[] data) => NewDataReceived?.Invoke(s, data);
    }
}
