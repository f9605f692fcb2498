/*
 * Wraps a WebSocket4Net client. Connect builds a socket from the headers, cookies, proxy, ping and
 * buffer settings stored on the instance, then opens it. Incoming text and binary frames go into
 * one of three receive stores, chosen by DoReceiveStringQueue and DoReceiveBinaryQueue, and
 * readers drain them through GetLine, GetBinary or PeekBytes, waking on DataWaitHandle. Outgoing
 * data is queued in sendBuffer and drained by FlushSend, either on the caller's thread (Send) or
 * on one background task at a time (SendAsync). MainSocket and DisconnectingSocket tell the event
 * handlers whether an event comes from the current socket and whether a close was requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRONOR.Util;
using SuperSocket.ClientEngine;
using SuperSocket.ClientEngine.Proxy;
using WebSocket4Net;

namespace PRIRONOR.SocketHandler
{
    public class WebSocketConnection : IDisposable
    {
        /// <summary>
        /// The current socket, or null before Connect and after Disconnect or a remote close. Most
        /// event handlers compare the sender against this field and ignore other sockets.
        /// </summary>
        WebSocket MainSocket = null;
        #region Public Statics

        public const int RECEIVE_BUFFER_SIZE = 0x8000;

        // used to override the default proxy defined by IE settings
        public static string ProxyAddress = null;
        /// <summary>
        /// Static, so it is shared by every connection. When ProxyAddress is blank, this port is
        /// replaced by the port of the system proxy.
        /// </summary>
        public static int ProxyPort = 0;

        #endregion

        /// <summary>
        /// DataQueued is raised only when a text message goes into the string or binary queue, with
        /// that queue's new count; byte-stream messages and binary frames do not raise it.
        /// </summary>
        public delegate void DataQueuedEvent(object sender, DataQueuedEventArgs e);
        public event DataQueuedEvent DataQueued;

        /// <summary>
        /// Connect casts these values straight to WebSocket4Net.WebSocketVersion, so each number
        /// carries over as it is.
        /// </summary>
        public enum WebSocketVersion
        {
            None = -1,
            DraftHybi00 = 0,    // Websocket draft version hybi-00 (Google Chrome 14+, Safari 5.0.0+)
            DraftHybi10 = 8,    // Websocket draft version hybi-10 (Firefox 7+, Google Chrome 16+)
            Rfc6455 = 13,       // WebSocket protocol RFC 6455
        }

       public WebSocket GetPrivateSocket() { return MainSocket; }
        public bool IsConnected { get; private set; }
        /// <summary>
        /// True whenever a socket object exists, even one that has not opened yet; Connected also
        /// requires the Opened event.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (MainSocket != null);
            }
        }

        string _name;
        public string Name
        {
            get { return _name ?? ""; }
            set
            {
                _name = value;
            }
        }
        private WebSocketVersion _socketVersion = WebSocketVersion.Rfc6455;
        public CancellationToken CancellationToken { get; set; }

        public string TargetHost { get; set; }
        /// <summary>
        /// Connect does not modify this list. When Cookies is set, Connect adds the Cookie header
        /// to a copy.
        /// </summary>
        public List<KeyValuePair<string, string>> Headers { get; set; }
        /// <summary>
        /// Same as setting Cookies. The value is used only when Connect builds a new socket.
        /// </summary>
        public void SetCookies(string value)
        {
            Cookies = value;
        }

        public string Cookies { get; set; }
        public string SubProtocol { get; set; }
        public string Origin { get; set; }
        public string UserAgent { get; set; }
        public WebSocketVersion SocketVersion
        {
            get { return _socketVersion; }
            set { _socketVersion = value; }
        }

        /// <summary>
        /// The string queue takes precedence: when both flags are true, text messages, Clear and
        /// ReceiveQueueCount use the string queue.
        /// </summary>
        public bool DoReceiveStringQueue = false;
        public bool DoReceiveBinaryQueue = false;
        public BufferQueue<string> ReceiveStringBuffer = new BufferQueue<string>(500, true);
        public BufferQueue<byte[]> ReceiveBinaryBuffer = new BufferQueue<byte[]>(500, true);
        /// <summary>
        /// Byte-stream store used when neither queue flag is set. It also owns DataWaitHandle,
        /// which every receive path signals.
        /// </summary>
        public ByteBufferQueue ReceiveBuffer = new ByteBufferQueue(20000);
        public bool LogHeaders = false;

        /// <summary>
        /// Empties only the store selected by the flags, so data left in the other stores remains.
        /// </summary>
        public void Clear()
        {
            if (DoReceiveStringQueue)
                ReceiveStringBuffer.Clear();
            else if (DoReceiveBinaryQueue)
                ReceiveBinaryBuffer.Clear();
            else
                ReceiveBuffer.Clear();
        }
        public int ReceiveQueueCount
        {
            get
            {
                if (DoReceiveStringQueue)
                    return ReceiveStringBuffer.Count;
                else if (DoReceiveBinaryQueue)
                    return ReceiveBinaryBuffer.Count;
                return ReceiveBuffer.Count;
            }
        }
        /// <summary>
        /// Optional. Text messages add their character count in the queue paths and their UTF-8
        /// byte count in the byte-stream path. For example, "é" adds 1 in the first case and 2 in
        /// the second.
        /// </summary>
        public BandwidthQueue Bandwidth { get; private set; }

        /// <summary>
        /// Appends '\n' after each text message in the byte-stream path, and takes precedence over
        /// AddBytesToMessages.
        /// </summary>
        public bool AddLineFeedToMessages { get; set; } = false;
        public byte[] _addBytesToMessages = new byte[0];
        /// <summary>
        /// When true, each binary frame is preceded in ReceiveBuffer by its length as 4
        /// BitConverter bytes. The prefix goes to ReceiveBuffer even when the frame itself goes to
        /// the binary queue.
        /// </summary>
        public bool AddMessageLength { get; set; } = false;

        private int _sendLogLevel = 200;
        private int _receiveLogLevel = 200;
        /// <summary>
        /// Caps how many characters of a text message, or bytes of a binary frame, are written to
        /// the log.
        /// </summary>
        private int _receiveLogMaxMsgLength = 5000;
        public int SendLogLevel
        {
            get { return _sendLogLevel; }
            set { _sendLogLevel = value; }

        }
        public int ReceiveLogLevel
        {
            get { return _receiveLogLevel; }
            set { _receiveLogLevel = value; }
        }
        public int ReceiveLogMaxMsgLength
        {
            get { return _receiveLogMaxMsgLength; }
            set { _receiveLogMaxMsgLength = value; }

        }
        /// <summary>
        /// If this returns true for a message, or for the display text of a binary frame, that
        /// message is not logged; the data is still queued.
        /// </summary>
        public Func<string, bool> ReceiveLogIgnore = null;

        /// <summary>
        /// Stores settings only. No socket exists until Connect is called.
        /// </summary>
        public WebSocketConnection(CancellationToken newToken = default(CancellationToken), string name = null, BandwidthQueue bandwidthQueue = null)
        {
            MainSocket = null;

            CancellationToken = newToken;
            Name = name;
            Bandwidth = bandwidthQueue;
        }

        /// <summary>
        /// Connects at once, so settings assigned after this constructor (Headers, Cookies,
        /// SubProtocol, AutoSendPing) do not reach the first socket.
        /// </summary>
        public WebSocketConnection(string targetHost, CancellationToken newToken = default(CancellationToken), string name = null, BandwidthQueue bandwidthQueue = null) : this(newToken, name, bandwidthQueue)
        {
            Connect(targetHost);
        }

        #region Websocket support
        /// <summary>
        /// Only the current socket's Opened event sets IsConnected, which Connected and every send
        /// path require.
        /// </summary>
        private void websocket_Opened(object sender, EventArgs e)
        {
            if (sender == MainSocket)
            {
                IsConnected = true;
                OnOpened();
            }
        }

        /// <summary>
        /// A close requested through Disconnect sets DisconnectingSocket, and MainSocket is already
        /// null by then, so only the marker is cleared. Any other close is treated as remote, and
        /// MainSocket is dropped so the next Connect builds a new socket. Once Connect has built a
        /// new MainSocket, a close from an older socket only clears the marker.
        /// </summary>
        private void websocket_Closed(object sender, EventArgs e)
        {
            if (MainSocket != null && sender != MainSocket)
            {
                if (sender == DisconnectingSocket)
                    DisconnectingSocket = null;
                return;
            }
            IsConnected = false;
            if (DisconnectingSocket != null)
                DisconnectingSocket = null;
            else
            {
                MainSocket = null;
                DisconnectingSocket = null;
            }
            // Close events are logged at the send log level.
            if (MTLogging.Level(SendLogLevel))
                System.Diagnostics.Trace.WriteLine("WEBSOCKET (" + Name + "): CLOSED", "~INF~");

            // Closed is raised for both requested and remote closes of the current socket. It is
            // not raised for an old socket after a newer one exists.
            OnClosed();
        }

        /// <summary>
        /// An error on the current socket goes through Disconnect. The socket is therefore marked
        /// as disconnecting, and its later Closed event counts as requested. Error is raised last,
        /// so subscribers already see Connected as false.
        /// </summary>
        private void websocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            if (sender == MainSocket)
            {
                // The receive and send loops are no longer valid since the socket
                // is closed after an error.
                System.Diagnostics.Trace.WriteLine($"WEBSOCKET ({Name}) ERROR: { e.Exception}", "~ERR~");
                IsConnected = false;
                CloseSocket();
                OnError(new System.IO.ErrorEventArgs(e.Exception));
            }
        }
        /// <summary>
        /// Null or empty maps to an empty array, which the getter reports as null. For example,
        /// "\r\n" is stored as the bytes 0D 0A and appended after each byte-stream text message.
        /// </summary>
        public string AddStringToMessages
        {
            get
            {
                if (_addBytesToMessages.Length == 0)
                    return null;
                return Encoding.UTF8.GetString(_addBytesToMessages);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    _addBytesToMessages = new byte[0];
                else
                    _addBytesToMessages = Encoding.UTF8.GetBytes(value);
            }
        }
        /// <summary>
        /// Sets the raw suffix bytes directly, with no encoding.
        /// </summary>
        public byte[] AddBytesToMessages
        {
            get
            {
                return _addBytesToMessages;
            }
            set
            {
                _addBytesToMessages = value;
            }
        }
        /// <summary>
        /// Handles text frames from the current socket and drops empty messages. Any exception
        /// while queuing logs the message, disconnects and raises Error.
        /// </summary>
        private void websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (sender == MainSocket)
            {
                if (!string.IsNullOrEmpty(e.Message))
                {
                    try
                    {
                        if (DoReceiveStringQueue)
                        {
                            if (MTLogging.Level(ReceiveLogLevel) && (ReceiveLogIgnore == null || ReceiveLogIgnore(e.Message) == false))
                                System.Diagnostics.Trace.WriteLine($"WEBSOCKET ({ Name}): {e.Message.Length:D5} STREAMING IN: {e.Message.SubstringBefore(ReceiveLogMaxMsgLength)}", "~INF~");
                            ReceiveStringBuffer.Enqueue(e.Message);
                            DataQueuedEvent handler = DataQueued;
                            handler?.Invoke(this, new DataQueuedEventArgs(ReceiveStringBuffer.Count));
                            if (Bandwidth != null) Bandwidth.Add(e.Message.Length);

                        }
                        else if (DoReceiveBinaryQueue)
                        {
                            if (MTLogging.Level(ReceiveLogLevel) && (ReceiveLogIgnore == null || ReceiveLogIgnore(e.Message) == false))
                                System.Diagnostics.Trace.WriteLine($"WEBSOCKET ({ Name}): {e.Message.Length:D5} STREAMING IN: {e.Message.SubstringBefore(ReceiveLogMaxMsgLength)}", "~INF~");
                            // The binary queue receives the UTF-8 bytes of the text, not the text
                            // itself.
                            var b = Encoding.UTF8.GetBytes(e.Message);
                            ReceiveBinaryBuffer.Enqueue(b);
                            DataQueuedEvent handler = DataQueued;
                            handler?.Invoke(this, new DataQueuedEventArgs(ReceiveBinaryBuffer.Count));
                            if (Bandwidth != null) Bandwidth.Add(e.Message.Length);

                        }
                        else
                        {
                            // Encodes the message first, so the log shows the byte count that goes
                            // into the stream.
                            byte[] buffer = Encoding.UTF8.GetBytes(e.Message);
                            if (MTLogging.Level(ReceiveLogLevel) && (ReceiveLogIgnore == null || ReceiveLogIgnore(e.Message) == false))
                                System.Diagnostics.Trace.WriteLine($"WEBSOCKET ({ Name}): {buffer.Length:D5} STREAMING IN: {e.Message.SubstringBefore(ReceiveLogMaxMsgLength)}", "~INF~");
                            ReceiveBuffer.Enqueue(buffer);
                            // The delimiter lets GetLine split consecutive messages. For example,
                            // "abc" with AddStringToMessages set to "\r\n" enqueues 61 62 63 0D
                            // 0A.
                            if (AddLineFeedToMessages)
                                ReceiveBuffer.Enqueue((byte)'\n');
                            else if (_addBytesToMessages != null)
                                ReceiveBuffer.Enqueue(_addBytesToMessages);
                            if (Bandwidth != null) Bandwidth.Add(buffer.Length);


                        }
                        // Signaled for all three stores, so a waiter on DataWaitHandle wakes
                        // whichever store received the data.
                        DataWaitHandle.Set();
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "WEBSOCKET (" + Name + "): websocket_MessageReceived ERROR STREAMING IN: " + e.Message.SubstringBefore(ReceiveLogMaxMsgLength));
                        IsConnected = false;
                        CloseSocket();
                        OnError(new System.IO.ErrorEventArgs(ex));
                    }
                }
            }
        }
        /// <summary>
        /// Handles binary frames from the current socket. They go to the binary queue only when
        /// DoReceiveBinaryQueue is set; DoReceiveStringQueue has no effect here.
        /// </summary>
        private void websocket_DataReceived(object sender, DataReceivedEventArgs e)
        {
            if (sender == MainSocket)
            {
                int len = e.Data.Length;
                if ((e.Data != null) && (len > 0))
                {
                    if (AddMessageLength)
                    {
                        // A length of 300 gives 2C 01 00 00 on a little-endian machine.
                        byte[] arr = BitConverter.GetBytes(len);
                        ReceiveBuffer.Enqueue(arr);
                    }
                    if (MTLogging.Level(ReceiveLogLevel))
                    {
                        // Only the first ReceiveLogMaxMsgLength bytes are converted for display.
                        // The ignore predicate is tested against that display text.
                        int maxlen = Math.Min(len, ReceiveLogMaxMsgLength);
                        string s = UrlHelper.BinToMixedDisplay(e.Data, 0, maxlen);
                        if (ReceiveLogIgnore == null || ReceiveLogIgnore(s) == false)
                        {

                            System.Diagnostics.Trace.WriteLine($"WEBSOCKET ({ Name}): {len:D5} STREAMING IN: {s}", "~INF~");
                        }
                    }
                    if (DoReceiveBinaryQueue)
                    {
                        ReceiveBinaryBuffer.Enqueue(e.Data);

                    }
                    else
                        ReceiveBuffer.Enqueue(e.Data);
                    DataWaitHandle.Set();
                    if (Bandwidth != null) Bandwidth.Add(len);

                }
            }
        }
        /// <summary>
        /// Zero disables automatic pings.
        /// </summary>
        private int _autopinginterval = 0;
        /// <summary>
        /// Applies at once to an existing socket and is also stored for the next socket that
        /// Connect builds.
        /// </summary>
        public int AutoSendPing
        {
            get { return _autopinginterval; }
            set
            {
                _autopinginterval = value;
                if (MainSocket != null)
                {
                    if (_autopinginterval == 0)
                    {
                        MainSocket.EnableAutoSendPing = false;

                    }
                    else
                    {
                        MainSocket.AutoSendPingInterval = _autopinginterval;
                        MainSocket.EnableAutoSendPing = true;
                    }
                }
            }
        }
        /// <summary>
        /// Holds the socket that Disconnect is closing, until its Closed event clears it.
        /// </summary>
        private WebSocket DisconnectingSocket = null;
        // Will connect to websocket based on already specified member variables
        public void Connect()
        {
            // A new socket is built only when none exists. Otherwise the existing socket is
            // reopened as it is, without re-reading TargetHost, headers or proxy settings.
            if (MainSocket == null)
            {
                if (MTLogging.Level(SendLogLevel))
                    System.Diagnostics.Trace.WriteLine($"WEBSOCKET ({Name}): CONNECTING", "~INF~");

                // Always null here; any proxy is attached afterwards by SetProxyOnSocket.
                EndPoint proxyEndPoint = null;
                // Adds the Cookie header to a copy, so the caller's Headers list does not gain
                // another Cookie entry on every Connect.
                var origHeaders = Headers;
                if (Cookies != null)
                {
                    if (origHeaders == null)
                        origHeaders = new List<KeyValuePair<string, string>>();
                    else
                        origHeaders = new List<KeyValuePair<string, string>>(origHeaders);
                    origHeaders.Add(new KeyValuePair<string, string>("Cookie", Cookies));
                }
                if (LogHeaders && origHeaders != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var header in origHeaders)
                    {
                        // Cookie and Authorization values are masked in the log, whatever their
                        // letter case.
                        bool hidden = string.Equals(header.Key, "Cookie", StringComparison.OrdinalIgnoreCase) || string.Equals(header.Key, "Authorization", StringComparison.OrdinalIgnoreCase);
                        sb.AppendLine($"\t{header.Key}: {(hidden ? "***" : header.Value)}");
                    }
                    System.Diagnostics.Trace.WriteLine($"WEBSOCKET ({Name}): CONNECT HEADERS:\r\n{sb}", "~INF~");
                }

                // TLS 1.2 is fixed for secure connections.
                MainSocket = new WebSocket(TargetHost, SubProtocol, null, origHeaders, UserAgent, Origin, (WebSocket4Net.WebSocketVersion)SocketVersion, proxyEndPoint, SslProtocols.Tls12);
                // When ProxyAddress is blank and a system proxy exists, TargetHost is parsed as an
                // absolute Uri, and the Uri constructor throws if it is not one.
                SetProxyOnSocket(MainSocket);
                if (_autopinginterval == 0)
                {
                    MainSocket.EnableAutoSendPing = false;

                }
                else
                {
                    MainSocket.AutoSendPingInterval = _autopinginterval;
                    MainSocket.EnableAutoSendPing = true;
                }
                // _receiveBufferSize is set only while a socket exists, so this carries an earlier
                // socket's buffer size over to the new one.
                if (_receiveBufferSize > 0)
                {
                    MainSocket.ReceiveBufferSize = _receiveBufferSize;
                }

                // Each handler compares sender with MainSocket, because a replaced socket can
                // still raise events.
                MainSocket.Opened += new EventHandler(websocket_Opened);
                MainSocket.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(websocket_Error);
                MainSocket.Closed += new EventHandler(websocket_Closed);
                MainSocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(websocket_MessageReceived);
                MainSocket.DataReceived += new EventHandler<DataReceivedEventArgs>(websocket_DataReceived);

            }
            // Called on every Connect, whether the socket is new or reused.
            MainSocket.Open();
        }
        /// <summary>
        /// When true, queued bytes are decoded as UTF-8 and sent as a text frame; Encoding.UTF8
        /// replaces invalid sequences with U+FFFD. When false, the bytes are sent as a binary
        /// frame.
        /// </summary>
        public bool SendAsText = true;

        // Websocket Events
        protected virtual void OnOpened() { this.Opened?.Invoke(this, EventArgs.Empty); }
        /// <summary>
        /// Virtual so subclasses can react; the Error path uses the private OnError.
        /// </summary>
        protected virtual void OnClosed() { this.Closed?.Invoke(this, EventArgs.Empty); }
        private void OnError(System.IO.ErrorEventArgs e) { this.Error?.Invoke(this, e); }
        public event EventHandler<System.IO.ErrorEventArgs> Error;
        public event EventHandler Opened;
        public event EventHandler Closed;

        #endregion

        #region Proxy

        // Setup proxy stuff 
        public IPEndPoint ProxyEndPoint { get; set; }

        /// <summary>
        /// Resolves the proxy the same way SetProxyOnSocket does, but returns the endpoint instead.
        /// It returns null when no proxy applies or the proxy host cannot be resolved.
        /// </summary>
        public EndPoint GetProxyEndPoint(string targetHost)
        {
            EndPoint proxyEndPoint = null;

            string proxyServerAddress = ProxyAddress;
            int proxyPort = ProxyPort;
            if (string.IsNullOrWhiteSpace(proxyServerAddress))
            {
                var proxy = WebRequest.GetSystemWebProxy();
                if (proxy != null)
                {
                    var destinationUri = new Uri(targetHost);
                    Uri proxyUri = proxy.GetProxy(destinationUri);
                    // GetProxy returns the destination itself when the system settings bypass the
                    // proxy, so a matching host and port means a direct connection.
                    if ((destinationUri.Host != proxyUri.Host) || (destinationUri.Port != proxyUri.Port))
                    {
                        proxyServerAddress = proxyUri.Host;
                        proxyPort = proxyUri.Port;
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(proxyServerAddress))
            {
                IPAddress ipAddress;
                try
                {
                    // A literal IP address is used as it is. Otherwise the parse exception sends
                    // the name to WinAPI.GetHostAddresses, and the first address returned is used.
                    ipAddress = IPAddress.Parse(proxyServerAddress);
                }
                catch (Exception e)
                {
                    var addr = WinAPI.GetHostAddresses(proxyServerAddress, false);
                    if (addr == null || addr.Length == 0)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, $"SOCKET({proxyServerAddress}) - couldnt find IP for proxy");
                        return null;
                    }
                    ipAddress = addr[0];
                }

                if (MTLogging.Level(SendLogLevel))
                {
                    // The label depends only on whether the address came from the static
                    // ProxyAddress.
                    var src = proxyServerAddress == ProxyAddress ? "User Specified" : "Windows Settings";
                    System.Diagnostics.Trace.WriteLine(String.Format("WEBSOCKET ({0}): USING {1} PROXY {2} ({3}) PORT: {4} for {5}", Name, src, proxyServerAddress, ipAddress, proxyPort, TargetHost), "~INF~");
                }
                proxyEndPoint = new IPEndPoint(ipAddress, proxyPort);
            }

            return proxyEndPoint;
        }
        /// <summary>
        /// Attaches an HTTP CONNECT proxy to the socket when one applies. If the proxy host cannot
        /// be resolved, the error is logged and the socket is left without a proxy, so it connects
        /// directly.
        /// </summary>
        public void SetProxyOnSocket(WebSocket sock)
        {
            string proxyServerAddress = ProxyAddress;
            int proxyPort = ProxyPort;
            if (string.IsNullOrWhiteSpace(proxyServerAddress))
            {
                var proxy = WebRequest.GetSystemWebProxy();
                if (proxy != null)
                {
                    var destinationUri = new Uri(TargetHost);
                    Uri proxyUri = proxy.GetProxy(destinationUri);
                    if ((destinationUri.Host != proxyUri.Host) || (destinationUri.Port != proxyUri.Port))
                    {
                        proxyServerAddress = proxyUri.Host;
                        proxyPort = proxyUri.Port;
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(proxyServerAddress))
            {
                IPAddress ipAddress;
                try
                {
                    ipAddress = IPAddress.Parse(proxyServerAddress);
                }
                catch (Exception e)
                {
                    var addr = WinAPI.GetHostAddresses(proxyServerAddress, false);
                    if (addr == null || addr.Length == 0)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, $"SOCKET({proxyServerAddress}) - couldnt find IP for proxy");
                        return;
                    }
                    ipAddress = addr[0];
                }

                if (MTLogging.Level(SendLogLevel))
                {
                    var src = proxyServerAddress == ProxyAddress ? "User Specified" : "Windows Settings";
                    System.Diagnostics.Trace.WriteLine(String.Format("WEBSOCKET ({0}): USING {1} PROXY {2} ({3}) PORT: {4} for {5}", Name, src, proxyServerAddress, ipAddress, proxyPort, TargetHost), "~INF~");
                }

                HttpConnectProxy p = new HttpConnectProxy(new IPEndPoint(ipAddress, proxyPort));
                p.Completed += Proxy_Completed;
                sock.Proxy = p;

            }

        }

        /// <summary>
        /// Only logs failures; it neither closes the socket nor raises Error.
        /// </summary>
        private void Proxy_Completed(object sender, ProxyEventArgs e)
        {
            if (e.Exception != null)
            {
                HttpConnectProxy proxy = sender as HttpConnectProxy;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e.Exception, $"WEBSOCKET ({Name}): PROXY ERROR: proxyEndpoint={proxy?.ProxyEndPoint} proxy.TargetHostHame={proxy?.TargetHostHame} for {TargetHost} connected={e.Connected}");
            }
         }

        #endregion
        /// <summary>
        /// Stores the host. If a socket already exists, Connect reopens it and the new host is not
        /// used until a socket is rebuilt.
        /// </summary>
        public void Connect(string targetHost)
        {
            TargetHost = targetHost;
            Connect();
        }

        /// <summary>
        /// MainSocket moves to DisconnectingSocket and is nulled before Close, so the Closed
        /// handler sees the close as requested, and sends already fail as not connected. Exceptions
        /// are logged, not thrown.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (MainSocket != null)
                {
                    if (MTLogging.Level(SendLogLevel))
                        System.Diagnostics.Trace.WriteLine("WEBSOCKET (" + Name + "): DISCONNECTING", "~INF~");
                    DisconnectingSocket = MainSocket;
                    MainSocket = null;
                    IsConnected = false;
                    DisconnectingSocket?.Close("requested");
                }

            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, "WEBSOCKET (" + Name + "): DISCONNECT");
            }
        }
        private void CloseSocket()
        {
            Disconnect();
        }
        /// <summary>
        /// With SendAsText true, these bytes are decoded back to the same string before sending.
        /// </summary>
        public void Send(string sendData)
        {
            Send(Encoding.UTF8.GetBytes(sendData));
        }
        public void Send(byte[] sendData)
        {
            Send(sendData, sendData.Length);
        }
        /// <summary>
        /// Flushes on the caller's thread and throws IOException when not Connected. Only the first
        /// count bytes of sendData are queued.
        /// </summary>
        public void Send(byte[] sendData, int count)
        {
            if (!Connected)
            {
                var ioe = new IOException($"WebSocketConnection({Name}) - MainSocket not initialized or not connected");
                ioe.Source = "WebSocketConnection.Send";
                throw (ioe);
            }
            // Queued behind any data still waiting from earlier calls, so the order of sends is
            // kept.
            sendBuffer.Enqueue(sendData, 0, count);
            FlushSend();
        }
        public void SendAsync(string sendData)
        {
            SendAsync(Encoding.UTF8.GetBytes(sendData));
        }
        public void SendAsync(byte[] sendData)
        {
            SendAsync(sendData, sendData.Length);
        }
        /// <summary>
        /// Returns once the data is queued. Errors in the background flush are passed to
        /// LogExceptions instead of reaching the caller.
        /// </summary>
        public void SendAsync(byte[] sendData, int count)
        {
            if (!Connected)
            {
                var ioe = new IOException($"WebSocketConnection({Name}) - MainSocket not initialized or not connected");
                ioe.Source = "WebSocketConnection.SendAsync";
                throw (ioe);
            }
            sendBuffer.Enqueue(sendData, 0, count);
            RequestDataSend();
        }

        /// <summary>
        /// Shared by Send and SendAsync. sendLock keeps each Dequeue and the socket send that
        /// follows it together when several FlushSend calls run at once.
        /// </summary>
        private ByteBufferQueue sendBuffer = new ByteBufferQueue(20000);
        private readonly object sendLock = new object();

        private Task SendTask = null;
        /// <summary>
        /// At most one send task runs at a time. The continuation clears SendTask, then restarts
        /// the task when data remains after a pass.
        /// </summary>
        private void RequestDataSend(bool ForceStart = false)
        {
            if (MainSocket == null)
                return;
            if (CancellationToken.IsCancellationRequested)
                return;
            if (ForceStart == false && SendTask != null)
            {
                return;
            }
            SendTask = Task.Factory.StartNew(FlushSend)
                .LogExceptions($"SOCKET({Name}) - SEND", false);

            // The continuation clears SendTask and restarts the task when data is left: data
            // queued after FlushSend's last check, or left by its 20-pass limit.
            // ExecuteSynchronously runs it on the thread that finished the flush.
            SendTask.ContinueWith(ant =>
            {
                SendTask = null;
                if (sendBuffer.Count > 0)
                {
                    RequestDataSend();
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Makes at most 20 Dequeue passes per call, so a Send can return with data still queued,
        /// which waits for the next flush. It returns quietly when no socket exists, throws
        /// IOException when the socket is not open, and throws OperationCanceledException when
        /// cancellation is requested.
        /// </summary>
        public void FlushSend()
        {
            int loopCount = 0;
            do
            {
                if (MainSocket == null)
                    return;
                loopCount++;
                CancellationToken.ThrowIfCancellationRequested();
                if (!Connected)
                {
                    var ioe = new IOException($"WebSocketConnection({Name}) - MainSocket not initialized or not connected");
                    ioe.Source = "WebSocketConnection.Send";
                    throw (ioe);
                }
                lock (sendLock)
                {
                    var arr = sendBuffer.Dequeue();
                    // An empty dequeue is skipped rather than sent as an empty frame.
                    if (arr.Length > 0)
                    {
                        if (MTLogging.Level(SendLogLevel))
                        {
                            System.Diagnostics.Trace.WriteLine($"WEBSOCKET ({ Name}): {arr.Length:D5} SENDING: { UrlHelper.BinToMixedDisplay(arr, 0, arr.Length)}", "~INF~");
                        }
                        if (SendAsText)
                            MainSocket?.Send(Encoding.UTF8.GetString(arr, 0, arr.Length));
                        else
                            MainSocket?.Send(arr, 0, arr.Length);
                    }
                }
            } while (sendBuffer.Count > 0 && loopCount < 20);
        }

        /// <summary>
        /// Requires both a socket and a received Opened event; Disconnect and errors clear
        /// IsConnected first.
        /// </summary>
        public bool Connected
        {
            get
            {
                return MainSocket != null && IsConnected;
            }
        }


        /// <summary>
        /// Zero keeps the library's default receive buffer size.
        /// </summary>
        private int _receiveBufferSize = 0;
        /// <summary>
        /// The setter has no effect without a socket, so it must be set after Connect. Once set,
        /// the value is also applied to sockets that later Connect calls build.
        /// </summary>
        public int ReceiveBufferSize
        {
            get
            {
                return MainSocket == null ? 0 : MainSocket.ReceiveBufferSize;
            }
            set
            {
                if (MainSocket != null)
                {
                    _receiveBufferSize = value;
                    MainSocket.ReceiveBufferSize = value;
                }
            }
        }

        /// <summary>
        /// In string-queue mode this returns one whole message. Otherwise it reads a line from the
        /// byte stream, including in binary-queue mode.
        /// </summary>
        public string GetLine()
        {
            if (DoReceiveStringQueue)
                return ReceiveStringBuffer.DequeueOne();
            else
            {
                string str = null;
                ReceiveBuffer.GetLine(out str, false);
                return str;
            }
        }
        /// <summary>
        /// Returns null unless binary-queue mode is on.
        /// </summary>
        public byte[] GetBinary()
        {
            if (DoReceiveBinaryQueue)
                return ReceiveBinaryBuffer.DequeueOne();
            else return null;
        }
        /// <summary>
        /// Copies without removing. Returns null when fewer than size bytes are buffered; for
        /// example, PeekBytes(4) with 3 bytes buffered returns null.
        /// </summary>
        public byte[] PeekBytes(int size)
        {
            if (ReceiveBuffer.Count < size)
                return null;
            byte[] buf = new byte[size];
            ReceiveBuffer.Peek(buf);
            return buf;
        }


        /// <summary>
        /// Returns the next message without removing it, in string-queue mode only.
        /// </summary>
        public string PeekLine()
        {
            if (DoReceiveStringQueue)
                return ReceiveStringBuffer.PeekOne();
            else return null;
        }

        /// <summary>
        /// An AutoResetEvent: each Set releases one waiter and then resets.
        /// </summary>
        public AutoResetEvent DataWaitHandle
        {
            get { return ReceiveBuffer.DataWaitHandle; }
        }

        /// <summary>
        /// Replays a file into the receive stores as if it had arrived from the socket, running on
        /// the thread pool.
        /// </summary>
        public Task<bool> GETStreamingFromFile(string FileName)
        {
            return Task.Factory.StartNew<bool>(() => _GetDataFromFile(FileName));
        }
        private bool _GetDataFromFile(string FileName)
        {
            if (File.Exists(FileName))
            {
                if (DoReceiveStringQueue)
                {
                    // In string-queue mode, each line of the file becomes one message.
                    var lines = File.ReadAllLines(FileName);

                    foreach (var line in lines)
                    {
                        ReceiveStringBuffer.Enqueue(line);
                    }
                }
                else
                {
                    // Otherwise the bytes go into ReceiveBuffer one at a time, even in
                    // binary-queue mode. Files longer than Int32.MaxValue return false.
                    int iSize = 0;
                    byte[] contents = null;
                    using (FileStream fs = File.OpenRead(FileName))
                    {
                        try
                        {
                            if (fs.Length > Int32.MaxValue)
                                return false;
                            iSize = Convert.ToInt32(fs.Length);
                            contents = new byte[iSize];
                            fs.Read(contents, 0, iSize);
                        }
                        finally
                        {
                            fs.Close();
                        }
                    }
                    for (int i = 0; i < iSize; i++)
                    {
                        ReceiveBuffer.Enqueue(contents[i]);
                        // Checks cancellation after every 100 bytes, at i = 99, 199 and so on.
                        if ((i % 100) == 99)
                        {
                            CancellationToken.ThrowIfCancellationRequested();
                        }
                    }

                }
            }
            return true;
        }
        #region Desructor and IDisposible

        /// <summary>
        /// The finalizer can still close the socket, because Dispose closes it whatever the value
        /// of disposing.
        /// </summary>
        ~WebSocketConnection()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls Close on the socket directly rather than through Disconnect, so the Closed handler
        /// treats it as a remote close: it nulls MainSocket and raises Closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
            if (Connected)
            {
                try
                {
                    MainSocket.Close();
                }
                catch (Exception e)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, $"SOCKET({Name}) - DISPOSE.CLOSE");

                }
            }
        }
        #endregion
    }
}
