/*
 * Wraps one IPv4 TCP socket, optionally routed through a proxy set by the static fields, and gives
 * it a dedicated receive thread. The Connect overloads set the target, rebuild the socket if it
 * was released, apply the proxy bypass list, connect, and on success start MainThreadHandler. That
 * thread loops issuing BeginReceive into a 32 KB buffer, moving each chunk into ReceiveBuffer,
 * signalling DataWaitHandle, and calling FlushSend on every pass. Send drains sendBuffer on the
 * caller's thread, while SendAsync only queues and wakes the loop through MainWaitHandle. The loop
 * ends on a zero-byte read, Disconnect, cancellation or an error, and always closes the socket as
 * it leaves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using PRIRONOR.Util;

namespace PRIRONOR.SocketHandler
{
    public class SocketConnection : IDisposable
    {
        /// <summary>
        /// Proxy settings shared by every instance; SetProxyOnSocket reads them only when a socket
        /// is created, so a change applies to sockets created afterwards, not to ones that already
        /// exist.
        /// </summary>
        public static string SocksProxyAddress = null;
        public static int SocksProxyPort = 1080;
        public static ProxyTypes SocksProxyType = ProxyTypes.None;
        public static string SocksProxyLoginName = null;
        public static string SocksProxyLoginPassword = null;
        /// <summary>
        /// Entries are split on spaces, commas, semicolons and line breaks. Only entries that parse
        /// as IP literals are compared with TargetHost; a host name entry never matches.
        /// </summary>
        public static string SocksProxyIgnoreAddresses = "127.0.0.1";

        private string _name;

        /// <summary>
        /// RECEIVE_BUFFER_SIZE is the 32kb size for inbound data. This isnt necessarily the max message size, but its close.
        /// </summary>
        public const int RECEIVE_BUFFER_SIZE = 32 * 1024;

        /// <summary>
        /// Reads never return null, so the thread name and the log messages can always embed it.
        /// </summary>
        public string Name { get { return _name == null ? "" : _name; } set { _name = value; } }
        /// <summary>
        /// Checked by FlushSend, the receive loop and the file replay; the default token is never
        /// cancelled.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }
        public IPAddress TargetHost { get; private set; }
        public int TargetPort { get; private set; }
        /// <summary>
        /// Rebuilt from TargetHost and TargetPort at the start of each Connect.
        /// </summary>
        public IPEndPoint TargetEndpoint { get; private set; }

        /// <summary>
        /// Optional; when set, the receive loop adds the byte count of each received chunk.
        /// </summary>
        public BandwidthQueue Bandwidth { get; private set; }

        public ByteBufferQueue ReceiveBuffer = new ByteBufferQueue(20 * 1000);

        /// <summary>
        /// Threshold passed to MTLogging.Level before each send is traced with its full bytes;
        /// ReceiveLogLevel plays the same role for received chunks.
        /// </summary>
        private int _sendLogLevel = 200;
        public int SendLogLevel { get { return _sendLogLevel; } set { _sendLogLevel = value; } }
        private int _receiveLogLevel = 200;
        public int ReceiveLogLevel { get { return _receiveLogLevel; } set { _receiveLogLevel = value; } }

        /// <summary>
        /// Socket options remembered by the setters further down; zero means leave the socket
        /// default. Connect reapplies the nonzero ones when it must build a new socket, because
        /// CloseSocket and a timed-out connect both set MainSocket to null.
        /// </summary>
        private int _receiveBufferSize = 0;
        private int _receiveTimeout = 0;
        private int _sendBufferSize = 0;
        private int _sendTimeout = 0;

        /// <summary>
        /// Null means no socket. CloseSocket, a timed-out Connect(int) and a disposed socket during
        /// a send all set it to null, and Connected then reads false.
        /// </summary>
        private ProxySocket MainSocket = null;
        /// <summary>
        /// Set by the receive completion callback and by SendAsync; the receive loop waits on it
        /// with a timeout, so either event wakes the loop early.
        /// </summary>
        private AutoResetEvent MainWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Filled by Send and SendAsync, drained only by FlushSend.
        /// </summary>
        private ByteBufferQueue sendBuffer = new ByteBufferQueue(20 * 1000);
        /// <summary>
        /// Serialises the dequeue-and-send step between a caller running Send and the receive
        /// thread running FlushSend, so each dequeued chunk goes out whole before the next one is
        /// taken.
        /// </summary>
        private readonly object sendLock = new object();
        private Thread ReceiveThread = null;

        /// <summary>
        /// Builds the socket right away with the proxy settings current at this moment, but does
        /// not connect.
        /// </summary>
        public SocketConnection(CancellationToken newToken = default(CancellationToken), string name = null, BandwidthQueue bandwidthQueue = null)
        {
            MainSocket = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SetProxyOnSocket(MainSocket);

            this.CancellationToken = newToken;
            this.Bandwidth = bandwidthQueue;
            this.Name = name;
        }

        /// <summary>
        /// Connects synchronously with no timeout; a connect failure propagates out of the
        /// constructor.
        /// </summary>
        public SocketConnection(IPAddress targetHost, int port, CancellationToken newToken = default(CancellationToken), String name = null, BandwidthQueue bandwidthQueue = null)
            : this(newToken: newToken, name: name, bandwidthQueue: bandwidthQueue)
        {
            this.Connect(targetHost, port);
        }

        /// <summary>
        /// Only IP literal strings lead to a connect. A host name is not resolved here and leaves
        /// the object unconnected, unlike Connect(string, int, int).
        /// </summary>
        public SocketConnection(string targetHost, int port, CancellationToken newToken = default(CancellationToken), String name = null, BandwidthQueue bandwidthQueue = null)
            : this(newToken: newToken, name: name, bandwidthQueue: bandwidthQueue)
        {
            IPAddress tIP;
            if (IPAddress.TryParse(targetHost, out tIP))
            {
                this.Connect(tIP, port);
            }
        }

        /// <summary>
        /// Applies the static proxy settings to a socket. A proxy is used only when both an address
        /// and a proxy type other than None are set. If the address is not an IP literal it is
        /// resolved, and the first IPv4 result (else the first result) is used. If nothing
        /// resolves, the socket falls back to a direct connection and a warning is logged.
        /// </summary>
        public void SetProxyOnSocket(ProxySocket sock)
        {
            if (!string.IsNullOrWhiteSpace(SocketConnection.SocksProxyAddress) && SocketConnection.SocksProxyType != ProxyTypes.None)
            {
                sock.ProxyType = SocketConnection.SocksProxyType;

                IPAddress proxyAddr;
                // IPAddress.Parse throws for a host name, which sends the address down the name
                // lookup path in the catch block.
                try { proxyAddr = IPAddress.Parse(SocketConnection.SocksProxyAddress); }
                catch (Exception ex)
                {
                    var possibleHosts = PRIRONOR.Util.WinAPI.GetHostAddresses(SocketConnection.SocksProxyAddress, false);
                    if (possibleHosts == null || possibleHosts.Length == 0)
                    {
                        // Falls back to a direct connection; the logged exception is the parse
                        // failure.
                        sock.ProxyType = ProxyTypes.None;
                        PRIRONOR.Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                            string.Format("SOCKET({0}) - couldnt find IP for proxy", SocketConnection.SocksProxyAddress));
                        return;
                    }
                    // IPv4 is preferred because the socket is created for
                    // AddressFamily.InterNetwork.
                    proxyAddr = Array.Find(possibleHosts, a => a.AddressFamily == AddressFamily.InterNetwork) ?? possibleHosts[0];
                }

                // The proxy endpoint always uses SocksProxyPort, whichever way the address was
                // obtained.
                sock.ProxyEndPoint = new IPEndPoint(proxyAddr, SocketConnection.SocksProxyPort);
                sock.ProxyUser = SocketConnection.SocksProxyLoginName;
                sock.ProxyPass = SocketConnection.SocksProxyLoginPassword;
            }
            else
            {
                sock.ProxyType = ProxyTypes.None;
            }
        }

        /// <summary>
        /// Requires TargetHost and TargetPort to have been set, as the Connect(host, port)
        /// overloads do.
        /// </summary>
        public void Connect()
        {
            Disconnecting = false;
            this.TargetEndpoint = new IPEndPoint(this.TargetHost, this.TargetPort);

            // A live socket is reused as it is; only a released one is rebuilt, with fresh proxy
            // settings and the remembered options.
            if (MainSocket == null)
            {
                MainSocket = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                SetProxyOnSocket(MainSocket);
                if (_receiveBufferSize > 0) MainSocket.ReceiveBufferSize = _receiveBufferSize;
                if (_receiveTimeout > 0) MainSocket.ReceiveTimeout = _receiveTimeout;
                if (_sendBufferSize > 0) MainSocket.SendBufferSize = _sendBufferSize;
                if (_sendTimeout > 0) MainSocket.SendTimeout = _sendTimeout;
            }

            if (!string.IsNullOrWhiteSpace(SocketConnection.SocksProxyIgnoreAddresses))
            {
                bool doProxy = false;
                var arrHostNames = SocketConnection.SocksProxyIgnoreAddresses.Split(new char[] { ' ', ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var hostName in arrHostNames)
                {
                    // Once a match is found, the remaining entries are skipped.
                    if (doProxy) continue;
                    if (hostName == null) continue;

                    IPAddress tempIP = null;
                    if (IPAddress.TryParse(hostName, out tempIP))
                    {
                        if (tempIP.Equals(this.TargetHost)) doProxy = true;
                    }
                }
                if (doProxy) MainSocket.ProxyType = ProxyTypes.None;
            }

            // Blocking connect; a failure throws to the caller, and no receive thread is started.
            MainSocket.Connect(TargetEndpoint);

            // Each successful Connect starts a new receive thread, which owns the read side until
            // it exits.
            if (this.Connected)
            {
                Thread t = new Thread(MainThreadHandler);
                t.Name = "SOCKET(" + this.Name + ") - RECEIVE";
                t.Start();
            }
        }

        /// <summary>
        /// Left empty; Connect(int) observes completion through AsyncWaitHandle instead of this
        /// callback.
        /// </summary>
        static void _asyncConnectCallback(IAsyncResult ar)
        {
        }

        /// <summary>
        /// Timeout is in milliseconds and bounds only the wait for the connect to complete.
        /// </summary>
        public void Connect(int Timeout)
        {
            Disconnecting = false;
            this.TargetEndpoint = new IPEndPoint(this.TargetHost, this.TargetPort);

            if (MainSocket == null)
            {
                MainSocket = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                SetProxyOnSocket(MainSocket);
                if (_receiveBufferSize > 0) MainSocket.ReceiveBufferSize = _receiveBufferSize;
                if (_receiveTimeout > 0) MainSocket.ReceiveTimeout = _receiveTimeout;
                if (_sendBufferSize > 0) MainSocket.SendBufferSize = _sendBufferSize;
                if (_sendTimeout > 0) MainSocket.SendTimeout = _sendTimeout;
            }

            // The same proxy bypass list as in Connect().
            if (!string.IsNullOrWhiteSpace(SocketConnection.SocksProxyIgnoreAddresses) && Array.Exists(SocketConnection.SocksProxyIgnoreAddresses.Split(new char[] { ' ', ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                hostName => IPAddress.TryParse(hostName, out IPAddress tempIP) && tempIP.Equals(this.TargetHost)))
                MainSocket.ProxyType = ProxyTypes.None;

            // Starts the connect asynchronously so the wait below can give up after Timeout.
            var conRes = MainSocket.BeginConnect(TargetEndpoint, _asyncConnectCallback, null);
            // Example: with Timeout 5000 and no completion within 5 s, success is false and the
            // socket is closed and released. No exception reaches the caller; the outcome shows
            // through Connected.
            bool success = conRes.AsyncWaitHandle.WaitOne(Timeout, true);
            if (!success)
            {
                try
                {
                    MainSocket.Close();
                    MainSocket = null;
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, string.Format("SOCKET({0}) - CLOSE", Name));
                }
            }
            else if (this.Connected)
            {
                Thread t = new Thread(MainThreadHandler);
                t.Name = "SOCKET(" + this.Name + ") - RECEIVE";
                t.Start();
            }
        }
        /// <summary>
        /// Stores the target and connects with no timeout.
        /// </summary>
        public void Connect(IPAddress targetHost, int port)
        {
            this.TargetHost = targetHost;
            this.TargetPort = port;
            this.Connect();
        }

        /// <summary>
        /// Accepts only IP literal strings; any other text does nothing.
        /// </summary>
        public void Connect(string targetHost, int port)
        {
            IPAddress tIP;
            if (IPAddress.TryParse(targetHost, out tIP))
            {
                this.Connect(tIP, port);
            }
        }

        /// <summary>
        /// Stores the target and connects with a bounded wait, in milliseconds.
        /// </summary>
        public void Connect(IPAddress targetHost, int port, int Timeout)
        {
            this.TargetHost = targetHost;
            this.TargetPort = port;
            this.Connect(Timeout);
        }

        public void Connect(string targetHost, int port, int Timeout)
        {
            IPAddress tIP;
            if (IPAddress.TryParse(targetHost, out tIP))
            {
                this.Connect(tIP, port, Timeout);
            }
            else if (!string.IsNullOrWhiteSpace(targetHost))
            {
                // A name that is not an IP literal is resolved through DNS, and only the first
                // IPv4 address (the socket is IPv4) is tried, or the first address if none is
                // IPv4. An empty or whitespace name does nothing.
                var ipList = Dns.GetHostAddresses(targetHost);
                this.Connect(Array.Find(ipList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? ipList[0], port, Timeout);
            }
        }

        /// <summary>
        /// Read by the receive loop and by FlushSend; each Connect resets it to false.
        /// </summary>
        Boolean Disconnecting = false;
        /// <summary>
        /// Only raises the flag. The receive loop sees it after its current wait of at most 60 ms,
        /// or after a read completes, and then closes the socket in its finally block. FlushSend
        /// sends nothing from that point on.
        /// </summary>
        public void Disconnect()
        {
            Disconnecting = true;
        }

        /// <summary>
        /// Shuts down both directions and disconnects only while the socket is connected.
        /// MainSocket is cleared before Dispose so that Connected already reads false. Errors are
        /// logged at low severity and not rethrown.
        /// </summary>
        private void CloseSocket()
        {
            if (MainSocket == null) return;
            var mySock = MainSocket;
            try
            {
                if (mySock.Connected)
                {
                    mySock.Shutdown(SocketShutdown.Both);
                    mySock.Disconnect(false);
                }
                MainSocket = null;
                mySock.Dispose();
            }
            catch (Exception ex)
            {
                MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Low, PRIRONOR.Util.MTErrorObj.Actions.Log,
                    null, null, ex, "SOCKET(" + this.Name + "): CloseSocket: MainSocket is " + (MainSocket == null ? "NULL" : "not null"));
            }
        }

        #region Sending Data
        /// <summary>
        /// synchronous send data to the socket
        /// does a full FlushSend()
        /// </summary>
        /// <param name="sendData">string to send</param>
        public void Send(string sendData) { Send(Encoding.UTF8.GetBytes(sendData)); }

        /// <summary>
        /// synchronous send data to the socket
        /// does a full FlushSend()
        /// </summary>
        /// <param name="sendData">byte array to send</param>
        public void Send(byte[] sendData) { Send(sendData, sendData.Length); }

        /// <summary>
        /// synchronous send data to the socket
        /// does a full FlushSend()
        /// </summary>
        /// <param name="sendData">byte array to send</param>
        public void Send(byte[] sendData, int count)
        {
            // Rejects the call before queuing, so nothing is left behind in sendBuffer when there
            // is no connection.
            if (!this.Connected)
            {
                var ex = new System.IO.IOException(string.Format("SocketConnection({0}) - MainSocket not initialized or not connected", Name));
                ex.Source = "SocketConnection.Send";
                throw ex;
            }

            // The bytes join anything SendAsync queued earlier, and FlushSend sends them in queue
            // order.
            sendBuffer.Enqueue(sendData, 0, count);

            // Runs on the caller's thread and can overlap the receive thread's own FlushSend;
            // sendLock keeps each chunk whole.
            FlushSend();
        }

        /// <summary>
        /// Sends the asynchronous message.
        /// </summary>
        /// <param name="sendData">string to send.</param>
        public void SendAsync(string sendData) { SendAsync(Encoding.UTF8.GetBytes(sendData)); }

        /// <summary>
        /// sends the asynchronous message.
        /// </summary>
        /// <param name="sendData">byte array to send.</param>
        public void SendAsync(byte[] sendData) { SendAsync(sendData, sendData.Length); }

        /// <summary>
        /// sends the asynchronous message.
        /// </summary>
        /// <param name="sendData">byte array to send.</param>
        public void SendAsync(byte[] sendData, int count)
        {
            if (!this.Connected)
            {
                var ex = new System.IO.IOException(string.Format("SocketConnection({0}) - MainSocket not initialized or not connected", Name));
                ex.Source = "SocketConnection.SendAsync";
                throw ex;
            }

            sendBuffer.Enqueue(sendData, 0, count);
            // Wakes the receive loop so it reaches FlushSend without waiting for incoming data or
            // for its timeout.
            MainWaitHandle.Set();
        }

        /// <summary>
        /// Makes at most 20 dequeue-and-send passes per call. Whatever is still queued after that
        /// waits for the next call, and the receive loop makes one on every pass.
        /// </summary>
        public void FlushSend()
        {
            int maxLoops = 0;
            do
            {
                // An empty queue or a pending Disconnect ends the call without error.
                if (sendBuffer.Count == 0 || Disconnecting) return;

                maxLoops++;

                // Throws OperationCanceledException; in the receive loop this ends the thread
                // through its cancel handler.
                CancellationToken.ThrowIfCancellationRequested();

                if (!this.Connected)
                {
                    var ex = new System.IO.IOException(string.Format("SocketConnection({0}) - MainSocket not initialized or not connected", Name));
                    ex.Source = "SocketConnection.Send";
                    throw ex;
                }

                byte[] fullSendBuffer = null;
                try
                {
                    int tBytesSent = 0;
                    lock (sendLock)
                    {
                        // Dequeued inside the lock so two threads never take and send chunks out
                        // of order.
                        fullSendBuffer = sendBuffer.Dequeue();
                        if (fullSendBuffer.Length > 0)
                        {
                            if (MTLogging.Level(this.SendLogLevel))
                            {
                                System.Diagnostics.Trace.WriteLine(string.Format("SOCKET ({0}): {1:D5} SENDING: {2}",
                                    Name, fullSendBuffer.Length, PRIRONOR.Util.UrlHelper.BinToMixedDisplay(fullSendBuffer, 0, fullSendBuffer.Length)), "~INF~");
                            }
                            tBytesSent = MainSocket.Send(fullSendBuffer, fullSendBuffer.Length, SocketFlags.None);
                        }
                    }
                }
                catch (System.ObjectDisposedException ex)
                {
                    // The socket is released and the error is logged but not rethrown. If data
                    // remains, the next pass fails the Connected check and throws IOException.
                    MainSocket = null;
                    string msg = "SOCKET(" + this.Name + "): MainSocket Displosed";
                    MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Medium, PRIRONOR.Util.MTErrorObj.Actions.Log,
                        msg, null, ex, "SOCKET");
                }
                catch (System.Exception ex)
                {
                    MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Low, PRIRONOR.Util.MTErrorObj.Actions.Log,
                        null, null, ex, "SOCKET(" + this.Name + "): HandleDataSend: MainSocket is " + (MainSocket == null ? "NULL" : "not null") + " fullSendBuffer is " + (fullSendBuffer == null ? "NULL" : "not null"));
                    // Any other error is logged and then rethrown with its original stack trace
                    // preserved.
                    ExceptionDispatchInfo exDispatch = ExceptionDispatchInfo.Capture(ex);
                    exDispatch.Throw();
                }
            }
            while (sendBuffer.Count > 0 && maxLoops < 20);
        }
        #endregion

        #region Per-Socket Information Updates
        /// <summary>
        /// Every send path and the receive loop test this before touching the socket.
        /// </summary>
        public Boolean Connected { get { return MainSocket != null && MainSocket.Connected; } }
        public int Available { get { return MainSocket == null ? 0 : MainSocket.Available; } }

        /// <summary>
        /// The setters apply only while a socket exists, and only then is the value remembered for
        /// a rebuilt socket; with no socket the getters return 0.
        /// </summary>
        public int ReceiveBufferSize { get { return MainSocket == null ? 0 : MainSocket.ReceiveBufferSize; } set { if (MainSocket != null) { _receiveBufferSize = value; MainSocket.ReceiveBufferSize = value; } } }
        public int ReceiveTimeout { get { return MainSocket == null ? 0 : MainSocket.ReceiveTimeout; } set { if (MainSocket != null) { _receiveTimeout = value; MainSocket.ReceiveTimeout = value; } } }

        public int SendBufferSize { get { return MainSocket == null ? 0 : MainSocket.SendBufferSize; } set { if (MainSocket != null) { _sendBufferSize = value; MainSocket.SendBufferSize = value; } } }
        public int SendTimeout { get { return MainSocket == null ? 0 : MainSocket.SendTimeout; } set { if (MainSocket != null) { _sendTimeout = value; MainSocket.SendTimeout = value; } } }
        #endregion

        #region Reading Helpers
        /// <summary>
        /// Walks an AggregateException recursively. OperationCanceledException counts as fine; any
        /// other exception is logged when MTLogging.Level(10) allows and makes the result false.
        /// Example with EatExceptions true: inner exceptions [OperationCanceledException,
        /// IOException] give true, then false, so the method returns false. When EatExceptions is
        /// false the method always ends by throwing, keeping the original stack trace.
        /// </summary>
        private bool _GetResultHandleException(Exception ex, bool EatExceptions)
        {
            bool allIsWell = true;
            if (ex is AggregateException)
            {
                foreach (var innerEx in (ex as AggregateException).InnerExceptions)
                {
                    if (!_GetResultHandleException(innerEx, EatExceptions)) allIsWell = false;
                }
            }
            else if (ex is OperationCanceledException)
            {
                // eat this one, its the one that happens normally when we cancel out of a block
            }
            else
            {
                var msg = string.Format("ERROR: ({0}) \t{1}", Name, MiscUtil.CleanStackTrace(ex));
                if (MTLogging.Level(10)) MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Medium, PRIRONOR.Util.MTErrorObj.Actions.Log,
                        msg, null, ex, "SOCKET");

                allIsWell = false;
            }

            if (!EatExceptions)
            {
                // without cracking the exception, its really hard to read the stack trace.
                // e.g. if the source exception is at the bottom of a long and windy recursive exception stack trace
                // the outermost exception stack trace will be unreadable (at least in Trace and Exception.ToString())

                // firstly, unwrap it from an AggregateException if its an aggregate, the user is most likely interested in the inner exception
                if (ex is AggregateException)
                {
                    Exception outerEx = (ex as AggregateException).Unwrap();

                    var oExd = ExceptionDispatchInfo.Capture(outerEx);
                    oExd.Throw();
                }
                else
                {
                    // second, crack that sucker open
                    ExceptionDispatchInfo exDispatch = ExceptionDispatchInfo.Capture(ex);
                    exDispatch.Throw();
                }
            }

            return allIsWell;
        }
        #endregion

        /// <summary>
        /// Returns the bool result from ReceiveBuffer.GetLine and passes the line out through
        /// buffer.
        /// </summary>
        public Boolean GetLine(out String buffer)
        {
            buffer = null;
            return ReceiveBuffer.GetLine(out buffer, false);
        }

        /// <summary>
        /// The receive loop sets this after each chunk is queued; consumers can wait on it and then
        /// call GetLine.
        /// </summary>
        public AutoResetEvent DataWaitHandle { get { return ReceiveBuffer.DataWaitHandle; } }

        // a singleton thread to handle stream reading from the socket
        // as opposed to Beginreceive (async calls that get created for each read opp)
        private void MainThreadHandler()
        {
            try
            {
                // Leaves through the general catch block, so the finally block still releases the
                // socket.
                if (!this.Connected)
                {
                    var ex = new System.IO.IOException(string.Format("SocketConnection({0}) - MainSocket not initialized or not connected", Name));
                    ex.Source = "SocketConnection.ReceiveStreamData";
                    throw ex;
                }

                // Read state: -2 means a new read must be issued, -1 means a read is pending, 0
                // means the peer closed or the socket is gone, and a positive value is the size of
                // a chunk waiting in _StrBuffer.
                Int32 _bytesRead = -2;
                Byte[] _StrBuffer = new byte[SocketConnection.RECEIVE_BUFFER_SIZE];
                var InRead = false;
                var CancelRequested = false;

                // Waits 60 ms per pass, so queued sends and the Disconnect flag are checked at
                // least that often; after a cancel this drops to 1 ms.
                var timeLimit = 60;
                Exception ReadError = null;

                while (!Disconnecting)
                {
                    if (_bytesRead == -2)
                    {
                        _bytesRead = -1;
                        if (!CancelRequested)
                        {
                            InRead = true;
                            // The callback runs on an I/O thread. It hands its result back only
                            // through _bytesRead, ReadError and InRead, then sets MainWaitHandle
                            // to wake this loop.
                            MainSocket.BeginReceive(_StrBuffer, 0, _StrBuffer.Length, SocketFlags.None, (IAsyncResult result) =>
                            {
                                if (!CancelRequested)
                                {
                                    try
                                    {
                                        // A socket released elsewhere is treated like a closed
                                        // connection, which ends the loop.
                                        if (MainSocket == null)
                                        {
                                            _bytesRead = 0;
                                        }
                                        else
                                        {
                                            Int32 t_bytesRead;
                                            t_bytesRead = MainSocket.EndReceive(result);
                                            if (MTLogging.Level(ReceiveLogLevel))
                                            {
                                                if (t_bytesRead < 0)
                                                {
                                                    System.Diagnostics.Trace.WriteLine(string.Format("SOCKET ({0}): STREAMING IN PROBLEM. BytesRead: {1}",
                                                            Name, t_bytesRead), "~WRN~");
                                                }
                                                else
                                                {
                                                    System.Diagnostics.Trace.WriteLine(string.Format("SOCKET ({0}): {1:D5} STREAMING IN: {2}",
                                                        Name, t_bytesRead, UrlHelper.BinToMixedDisplay(_StrBuffer, 0, t_bytesRead)), "~INF~");
                                                }
                                            }
                                            else if (MTLogging.Level(190))
                                            {
                                                System.Diagnostics.Trace.WriteLine(string.Format("SOCKET ({0}): {1:D5} STREAMING IN:",
                                                    Name, t_bytesRead), "~INF~");
                                            }
                                            _bytesRead = t_bytesRead;
                                        }
                                    }
                                    catch (Exception rEx)
                                    {
                                        // The error is only stored here; the loop thread rethrows
                                        // it on its next pass, so the catch blocks and the finally
                                        // block below deal with it.
                                        ReadError = rEx;
                                        var msg = string.Format("SOCKET ({0}) exception: {1}", Name, rEx.Message);
                                        if (MTLogging.Level(10)) MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Medium, PRIRONOR.Util.MTErrorObj.Actions.Log,
                                                msg, null, rEx, "SOCKET");
                                    }
                                }
                                InRead = false;
                                MainWaitHandle.Set();
                            }, new object());
                        }
                    }

                    // The return value is not used; every outcome is read from the shared fields
                    // afterwards.
                    MainWaitHandle.WaitOne(timeLimit);

                    if (ReadError != null)
                    {
                        // Sends the callback's error into the general catch block, which logs it
                        // before the finally block closes the socket.
                        throw ReadError;
                    }

                    if (CancellationToken.IsCancellationRequested)
                    {
                        // CancelRequested stops any new read from being issued and makes a
                        // completing callback skip EndReceive. The socket is closed so a pending
                        // read does not hold the thread.
                        CancelRequested = true;
                        InRead = false;
                        timeLimit = 1;
                        MainSocket.Close();

                        if (!InRead)    // make sure there let the read buffer complete
                        {
                            if (MTLogging.Level(100)) System.Diagnostics.Trace.WriteLine(string.Format("SOCKET ({0}).ReceiveStreamData - CANCEL REQUESTED IN StreamRead 3", Name), "~WRN~");
                            // InRead was cleared just above, so this pass throws
                            // OperationCanceledException; the handler below absorbs it and the
                            // finally block cleans up.
                            CancellationToken.ThrowIfCancellationRequested();
                        }
                    }

                    // EndReceive returns 0 when the peer shuts down its side, so the loop stops
                    // here and the finally block closes the socket.
                    if (_bytesRead == 0)
                    {
                        break;
                    }
                    else if (_bytesRead > 0)
                    {
                        // Example: a read of 1500 bytes queues bytes 0 to 1499 of _StrBuffer,
                        // signals readers and adds 1500 to Bandwidth. Resetting to -2 makes the
                        // next pass issue a fresh read into the same buffer, which happens only
                        // after this Enqueue returns.
                        ReceiveBuffer.Enqueue(_StrBuffer, 0, _bytesRead);
                        this.DataWaitHandle.Set();

                        if (this.Bandwidth != null) this.Bandwidth.Add(_bytesRead);

                        _bytesRead = -2;
                    }

                    // Flushes queued sends on every pass; an exception from it leaves the loop
                    // through the catch blocks.
                    FlushSend();
                }
                return;
            }
            catch (OperationCanceledException)
            {
                // eat this one; its our lifespan ending
            }
            catch (AggregateException aEx)
            {
                // With EatExceptions false the exception is rethrown out of the thread, after the
                // finally block has run.
                _GetResultHandleException(aEx, false);
            }
            catch (Exception ex)
            {
                var msg = string.Format("SOCKET({0}): General Exception: {1}", Name,
                                    MiscUtil.CleanStackTrace(ex));
                if (MTLogging.Level(10)) MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Medium, PRIRONOR.Util.MTErrorObj.Actions.Log,
                        msg, null, ex, "SOCKET");
            }
            finally
            {
                // Runs on every exit, so any later Connect has to build a new socket and reapply
                // the remembered options.
                CloseSocket();
                ReceiveThread = null;
            }
        }


        /// <summary>
        /// This method is asynchronous (the file gets read while the rest of this method returns).
        /// However, that read will still put its data into the same receivebuffer that the socket uses,
        /// so you will be likely to get a mix-up between this data and any other streaming in data (simultaneous
        /// async reading from other sockets is not recommended as ordering may arise!).
        /// </summary>
        public Task<bool> GETStreamingFromFile(string FileName)
        {
            // Runs the replay on a task and returns at once; the task result is that of
            // _GetDataFromFile.
            return Task.Factory.StartNew<bool>(() => _GetDataFromFile(FileName));
        }

        private bool _GetDataFromFile(string FileName)
        {
            if (System.IO.File.Exists(FileName))
            {
                Int32 fileLen = 0;
                Byte[] bytes = null;
                using (FileStream fileStream = System.IO.File.OpenRead(FileName))
                {
                    try
                    {
                        // A file longer than Int32.MaxValue bytes cannot fit in one array, so the
                        // method reports false and queues nothing.
                        if (fileStream.Length > Int32.MaxValue) return false;   // too big to read;
                        fileLen = Convert.ToInt32(fileStream.Length);
                        bytes = new Byte[fileLen];
                        fileStream.Read(bytes, 0, fileLen);
                    }
                    finally { fileStream.Close(); }
                }

                // Writes the file's bytes to the socketconnection directly into the input queue
                // just like it was "streamed in" from the internet. This can be useful to replay
                // bits of saved data or test response times dealing with large data streams that
                // are stored on disk.
                for (int idx = 0; idx < fileLen; idx++)
                {
                    // Bytes are queued one at a time, and cancellation is checked after every
                    // hundredth byte: at indexes 99, 199 and so on, so a 250-byte file is checked
                    // twice.
                    this.ReceiveBuffer.Enqueue(bytes[idx]);

                    if (idx % 100 == 99)
                    {
                        this.CancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            // Also returns true when the file does not exist, in which case nothing is queued.
            return true;
        }

        // Use C# destructor syntax for finalization code.
        ~SocketConnection()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
        /// <summary>
        /// Unlike Disconnect, this does not wait for the receive loop; it closes the socket
        /// directly through Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer.
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not consulted, so the finalizer path and the explicit path
            // both do the same thing: close the socket only while it is connected, logging any
            // error from the close.
            if (this.Connected)
            {
                try
                {
                    MainSocket.Close();
                }
                catch (Exception ex)
                {
                    MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Medium, PRIRONOR.Util.MTErrorObj.Actions.Log,
                        null, null, ex, string.Format("SOCKET({0}) - DISPOSE.CLOSE", Name));
                }
            }
        }
    }
}
