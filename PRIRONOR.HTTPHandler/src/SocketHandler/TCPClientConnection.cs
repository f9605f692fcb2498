/*
 * Wraps a TcpClient, optionally inside an SslStream, as a client connection whose incoming bytes
 * are read by a background task into ReceiveBuffer and whose outgoing bytes pass through a send
 * queue. Connect opens the socket, runs the TLS handshake when the secure flag is set, then starts
 * ReceiveStreamData and chains a continuation that closes the client once that loop ends. Send
 * writes queued data on the caller's thread, while SendAsync starts a sender task only when none
 * is recorded, and that task re-arms itself while data remains. The receive and send loops share
 * the Disconnecting flag and the CancellationToken as their stop signals, and Disconnect sets the
 * flag and then waits for the receive task. Buffer sizes and timeouts set through the properties
 * are remembered and applied again when Connect has to build a new client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRONOR.Util;

namespace PRIRONOR.SocketHandler
{
    public class TCPClientConnection : IDisposable
    {
        /// <summary>
        /// May be null; the Name getter turns null into an empty string, so log and error texts
        /// never print null.
        /// </summary>
        private string _name;
        /// <summary>
        /// Optional. When set, the receive loop adds the byte count of each read to it.
        /// </summary>
        private BandwidthQueue _bandwidth;
        /// <summary>
        /// Length of the array each Read fills, so one read moves at most 32768 bytes into
        /// ReceiveBuffer.
        /// </summary>
        public const int RECEIVE_BUFFER_SIZE = 32768;

        public string Name { get { return _name ?? ""; } set { _name = value; } }
        /// <summary>
        /// Checked by the send loop before each write, by the receive loop after each read, and by
        /// the file replay every 100 bytes.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }
        /// <summary>
        /// Set only by the Connect overloads that take a host and port; the other overloads reuse
        /// the last stored value. It is also the server name given to the TLS handshake.
        /// </summary>
        public string TargetHost { get; private set; }
        public int TargetPort { get; private set; }

        public BandwidthQueue Bandwidth
        {
            get { return _bandwidth; }
            private set { _bandwidth = value; }
        }
        /// <summary>
        /// Filled by the receive task and by the file replay; consumers read it through GetLine or
        /// wait on DataWaitHandle.
        /// </summary>
        public ByteBufferQueue ReceiveBuffer = new ByteBufferQueue(20000);
        /// <summary>
        /// Holds bytes queued by Send and SendAsync until HandleDataSend dequeues them.
        /// </summary>
        private ByteBufferQueue sendBuffer = new ByteBufferQueue(20000);
        /// <summary>
        /// Held across each dequeue and write, so a dequeued chunk is fully written and flushed
        /// before another sender can dequeue the next one.
        /// </summary>
        private readonly object sendLock = new object();

        /// <summary>
        /// Level passed to MTLogging.Level before the full content of each sent chunk is traced.
        /// </summary>
        private int _sendLogLevel = 200;
        public int SendLogLevel
        {
            get { return _sendLogLevel; }
            set { _sendLogLevel = value; }
        }
        /// <summary>
        /// Level for tracing received content; when it is off, level 190 still traces the byte
        /// count alone.
        /// </summary>
        private int _receiveLogLevel = 200;
        public int ReceiveLogLevel
        {
            get { return _receiveLogLevel; }
            set { _receiveLogLevel = value; }
        }

        /// <summary>
        /// Set only by the constructor; when true, both Connect paths wrap the network stream in an
        /// SslStream and authenticate.
        /// </summary>
        private bool _secure = false;
        /// <summary>
        /// Passed as is to AuthenticateAsClient in both Connect paths.
        /// </summary>
        public X509CertificateCollection ClientCertificates = null;
        /// <summary>
        /// None leaves the protocol choice to the operating system during the handshake.
        /// </summary>
        private SslProtocols _sslProtocol = SslProtocols.None;

        /// <summary>
        /// Values remembered by the property setters; zero means unset, and Connect applies only
        /// values above zero to a client it has just created.
        /// </summary>
        private int _receiveBufferSize = 0;
        private int _receiveTimeout = 0;
        private int _sendBufferSize = 0;
        private int _sendTimeout = 0;

        /// <summary>
        /// Set to null by CloseTcpClient, by a timed-out Connect(int), or by a failed handshake
        /// there; Connected treats null as not connected.
        /// </summary>
        TcpClient MainClient = null;
        /// <summary>
        /// Either the NetworkStream or the SslStream wrapping it; every read and write goes through
        /// it, so the loops work the same with or without TLS.
        /// </summary>
        Stream MainStream = null;

        /// <summary>
        /// Creates the IPv4 client at once without connecting it, so buffer sizes and timeouts set
        /// through the properties before Connect reach this client directly.
        /// </summary>
        public TCPClientConnection(CancellationToken newToken = default(CancellationToken), string name = null, BandwidthQueue bandwidthQueue = null, bool Secure = false)
        {
            MainClient = new TcpClient(AddressFamily.InterNetwork);
            CancellationToken = newToken;
            Bandwidth = bandwidthQueue;
            _secure = Secure;
            Name = name;
        }

        /// <summary>
        /// Connects immediately with the blocking Connect, so a failed connect or handshake throws
        /// out of the constructor.
        /// </summary>
        public TCPClientConnection(string targetHost, int port, CancellationToken newToken = default(CancellationToken), string name = null, BandwidthQueue bandwidthQueue = null, bool Secure = false) : this(newToken, name, bandwidthQueue, Secure)
        {
            Connect(targetHost, port);
        }

        /// <summary>
        /// Blocking connect with no timeout of its own. Clearing Disconnecting first lets a
        /// connection that was disconnected run its receive and send loops again.
        /// </summary>
        public void Connect()
        {
            Disconnecting = false;
            if (MainClient == null)
            {
                MainClient = new TcpClient(AddressFamily.InterNetwork);
                if (_receiveBufferSize > 0)
                {
                    MainClient.ReceiveBufferSize = _receiveBufferSize;
                }

                if (_receiveTimeout > 0)
                {
                    MainClient.ReceiveTimeout = _receiveTimeout;
                }

                if (_sendBufferSize > 0)
                {
                    MainClient.SendBufferSize = _sendBufferSize;
                }

                if (_sendTimeout > 0)
                {
                    MainClient.SendTimeout = _sendTimeout;
                }
            }
            // Runs even when the parameterless constructor already made a client, so the buffer
            // sizes and timeouts above are applied only when MainClient was null. A failed TLS
            // handshake closes the client and throws, as a failed connect does.
            MainClient.Connect(TargetHost, TargetPort);
            if (Connected)
            {
                MainStream = MainClient.GetStream();
                if (_secure)
                {
                    // With leaveInnerStreamOpen set to false, closing the SslStream also closes
                    // the network stream beneath it.
                    MainStream = new SslStream(MainStream, false, CertificateAlwaysValidCallback, null);
                    try
                    {
                        (MainStream as SslStream).AuthenticateAsClient(TargetHost, ClientCertificates, SslProtocol, false);
                    }
                    catch (Exception)
                    {
                        CloseTcpClient();
                        throw;
                    }
                }

                // The receive loop runs on its own task so Connect returns as soon as the stream
                // is ready.
                ReceiveTask = Task.Factory.StartNew(ReceiveStreamData)
                    .LogExceptions($"SOCKET({Name}) - RECEIVE");

                // ReceiveTask now refers to the continuation, so Disconnect waits for the loop and
                // the close together. The continuation runs however the loop ended (peer close,
                // error or cancellation), leaving MainClient null afterwards.
                ReceiveTask = ReceiveTask.ContinueWith(ant => CloseTcpClient(), TaskContinuationOptions.ExecuteSynchronously)
                    .LogExceptions($"SOCKET({Name}) - Receive.CLOSE");
            }
        }

        /// <summary>
        /// Accepts the server certificate only when SslPolicyErrors is None, so a name mismatch or
        /// chain error makes AuthenticateAsClient fail.
        /// </summary>
        public static bool CertificateAlwaysValidCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public SslProtocols SslProtocol
        {
            get { return _sslProtocol; }
            set { _sslProtocol = value; }
        }
        /// <summary>
        /// Waits up to Timeout milliseconds for the connect. Unlike Connect(), a timeout or failed
        /// handshake is logged and swallowed rather than thrown, so the caller has to check
        /// Connected afterwards.
        /// </summary>
        public void Connect(int Timeout)
        {
            Disconnecting = false;
            if (MainClient == null)
            {
                MainClient = new TcpClient(AddressFamily.InterNetwork);
                if (_receiveBufferSize > 0)
                {
                    MainClient.ReceiveBufferSize = _receiveBufferSize;
                }

                if (_receiveTimeout > 0)
                {
                    MainClient.ReceiveTimeout = _receiveTimeout;
                }

                if (_sendBufferSize > 0)
                {
                    MainClient.SendBufferSize = _sendBufferSize;
                }

                if (_sendTimeout > 0)
                {
                    MainClient.SendTimeout = _sendTimeout;
                }
            }
            IAsyncResult result = MainClient.BeginConnect(TargetHost, TargetPort, null, null);
            // Blocks the calling thread for the whole wait; BeginConnect itself does not time out.
            if (!result.AsyncWaitHandle.WaitOne(Timeout, true))
            {
                //timeout
                try
                {
                    // Timed out: the client is closed and cleared, so Connected reads false, no
                    // receive task starts, and a later Connect builds a new client.
                    MainClient.Close();
                    MainClient = null;
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                        MTErrorObj.Actions.ShowToUser, null, null, ex, $"SOCKET({Name}) - CLOSE");
                }
            }
            else
            {
                if (Connected)
                {
                    if (_secure)
                    {
                        // Builds the SslStream straight over the network stream, so MainStream is
                        // only assigned the plain stream on the non-secure branch.
                        MainStream = new SslStream(MainClient.GetStream(), false, CertificateAlwaysValidCallback, null);
                        try
                        {
                            (MainStream as SslStream).AuthenticateAsClient(TargetHost, ClientCertificates, SslProtocol, false);
                        }
                        catch (Exception ex)
                        {
                            // The handshake failure is logged, the client is closed and cleared,
                            // and the method returns before any receive task starts.
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                                MTErrorObj.Actions.ShowToUser, null, null, ex, $"SOCKET({Name}) - CLOSE. Reason {ex.Message}");
                            try
                            {
                                MainClient.Close();
                                MainClient = null;
                            }
                            catch (Exception ex1)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                                    MTErrorObj.Actions.ShowToUser, null, null, ex1, $"SOCKET({Name}) - CLOSE");
                            }
                            return;
                        }
                    }
                    else
                        MainStream = MainClient.GetStream();

                    ReceiveTask = Task.Factory.StartNew(ReceiveStreamData)
                        .LogExceptions($"SOCKET({Name}) - RECEIVE");

                    ReceiveTask = ReceiveTask.ContinueWith(ant => CloseTcpClient(), TaskContinuationOptions.ExecuteSynchronously)
                        .LogExceptions($"SOCKET({Name}) - Receive.CLOSE");
                }
            }
        }

        /// <summary>
        /// Stores the target first because the parameterless Connect reads TargetHost and
        /// TargetPort.
        /// </summary>
        public void Connect(string targetHost, int port)
        {
            TargetHost = targetHost;
            TargetPort = port;
            Connect();
        }

        /// <summary>
        /// Same as above, but with the timed connect, which logs failures instead of throwing them.
        /// </summary>
        public void Connect(string targetHost, int port, int timeOut)
        {
            TargetHost = targetHost;
            TargetPort = port;
            Connect(timeOut);
        }

        /// <summary>
        /// Sets the flag the receive loop checks on every pass, then waits for ReceiveTask with
        /// exceptions eaten, so loop errors are logged, not thrown. Immediate skips the wait, but
        /// the loop and its close continuation still finish on their own. Clearing ReceiveTask
        /// makes a second Disconnect return at once.
        /// </summary>
        public void Disconnect(bool Immediate = false)
        {
            Disconnecting = true;
            if (!Immediate)
            {
                GetTaskResult(ReceiveTask, true);
            }
            ReceiveTask = null;
        }

        /// <summary>
        /// The null check makes repeated calls harmless; it runs from the receive continuation and
        /// after a failed handshake in Connect().
        /// </summary>
        private void CloseTcpClient()
        {
            if (MainClient == null) return;
            MainClient.Close();
            MainClient = null;
        }

        /// <summary>
        /// Text is sent as UTF-8 bytes.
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
        /// Synchronous: the bytes from offset 0 to count are queued, then drained on the caller's
        /// thread, so write failures reach the caller.
        /// </summary>
        public void Send(byte[] sendData, int count)
        {
            if (!Connected)
            {
                IOException myIOEx = new IOException(string.Format("TCPClientConnection({0}) - MainSocket not initialized or not connected", Name));
                myIOEx.Source = "TCPClientConnection.Send";
                throw myIOEx;
            }

            sendBuffer.Enqueue(sendData, 0, count);

            HandleDataSend();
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
        /// Returns once the bytes are queued; write failures surface in the sender task and its
        /// exception logging, not to the caller.
        /// </summary>
        public void SendAsync(byte[] sendData, int count)
        {
            if (!Connected)
            {
                IOException myIOEx = new IOException(string.Format("TCPClientConnection({0}) - MainSocket not initialized or not connected", Name));
                myIOEx.Source = "TCPClientConnection.SendAsync";
                throw myIOEx;
            }

            sendBuffer.Enqueue(sendData, 0, count);

            RequestDataSend();
        }

        Task SendTask = null;
        /// <summary>
        /// Returns without starting a task while disconnecting or cancelled, leaving the data
        /// queued. Without ForceStart, a recorded SendTask means a sender is already running and
        /// will pick up the new data.
        /// </summary>
        private void RequestDataSend(bool ForceStart = false)
        {
            if (Disconnecting || CancellationToken.IsCancellationRequested)
                return;
            if (!ForceStart && SendTask != null)
                return;
            SendTask = Task.Factory.StartNew(HandleDataSend)
                            .LogExceptions($"SOCKET({Name}) - SEND");

            // The continuation runs whether the send worked or failed. SendTask is cleared first,
            // so the next SendAsync can start a sender; if data is still queued, one is started.
            SendTask.ContinueWith(ant =>
            {
                SendTask = null;
                if (sendBuffer.Count > 0)
                {
                    RequestDataSend();
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        bool Disconnecting = false;
        /// <summary>
        /// Makes at most 20 dequeue passes per call; anything still queued afterwards waits for the
        /// next Send or for the SendAsync continuation. Disconnecting returns quietly, while
        /// cancellation throws OperationCanceledException.
        /// </summary>
        private void HandleDataSend()
        {
            int loopCount = 0;
            do
            {
                loopCount++;
                if (Disconnecting)
                    return;
                CancellationToken.ThrowIfCancellationRequested();

                if (!Connected || !MainStream.CanWrite)
                {
                    IOException myIOEx = new IOException(string.Format("TCPClientConnection({0}) - MainSocket not initialized or not connected", Name));
                    myIOEx.Source = "TCPClientConnection.Send";
                    throw myIOEx;
                }
                lock (sendLock)
                {
                    byte[] data = sendBuffer.Dequeue();
                    // A zero-length result writes nothing.
                    if (data.Length > 0)
                    {
                        if (MTLogging.Level(SendLogLevel))
                            Trace.WriteLine($"SOCKET ({Name}): {data.Length:D5} SENDING: {UrlHelper.BinToMixedDisplay(data, 0, data.Length)}", "~INF~");

                        MainStream.Write(data, 0, data.Length);
                        // Flushing after each chunk pushes it out before the lock is released.
                        MainStream.Flush();
                    }
                }
            } while (sendBuffer.Count > 0 && loopCount < 20);
        }

        /// <summary>
        /// Reports TcpClient.Connected, which reflects the last socket operation; any exception is
        /// logged when level 100 is on and read as false.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    return MainClient != null && MainClient.Connected;
                }
                catch (Exception ex)
                {
                    var errorString = $"TCPClient ({Name}): Connected General Exception : {MiscUtil.CleanStackTrace(ex)}";

                    if (MTLogging.Level(100))
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, errorString, null, ex, "TCPClient");
                }
                return false;
            }
        }

        /// <summary>
        /// Zero when there is no client.
        /// </summary>
        public int Available => MainClient?.Available ?? 0;

        /// <summary>
        /// The setter does nothing at all while MainClient is null, not even remembering the value,
        /// so it must be used after construction and before the client is closed. The same holds
        /// for the three properties below.
        /// </summary>
        public int ReceiveBufferSize
        {
            get => MainClient?.ReceiveBufferSize ?? 0;
            set
            {
                if (MainClient != null)
                {
                    _receiveBufferSize = value;
                    MainClient.ReceiveBufferSize = value;
                }
            }
        }

        public int ReceiveTimeout
        {
            get => MainClient?.ReceiveTimeout ?? 0;
            set
            {
                if (MainClient != null)
                {
                    _receiveTimeout = value;
                    MainClient.ReceiveTimeout = value;
                }
            }
        }

        public int SendBufferSize
        {
            get => MainClient?.SendBufferSize ?? 0;
            set
            {
                if (MainClient != null)
                {
                    _sendBufferSize = value;
                    MainClient.SendBufferSize = value;
                }
            }
       }

        public int SendTimeout
        {
            get => MainClient?.SendTimeout ?? 0;
            set
            {
                if (MainClient != null)
                {
                    _sendTimeout = value;
                    MainClient.SendTimeout = value;
                }
            }
        }

        /// <summary>
        /// Passing false means any task failure, including cancellation, is rethrown to the caller.
        /// </summary>
        public bool GetTaskResult(Task RequestTask) => GetTaskResult(RequestTask, false);

        /// <summary>
        /// Returns true for a null task or one that finished. With EatExceptions true it returns
        /// false if a non-cancellation exception occurred; for example, an aggregate holding one
        /// cancellation and one IOException logs the IOException and returns false.
        /// </summary>
        public bool GetTaskResult(Task RequestTask, bool EatExceptions)
        {
            bool retVal = true;

            if (RequestTask == null) return true;

            try
            {
                RequestTask.Wait();
                return retVal;
            }
            catch (OperationCanceledException ex)
            {
                return _GetResultHandleException(ex, EatExceptions);
            }
            catch (AggregateException ex)
            {
                return _GetResultHandleException(ex, EatExceptions);
            }
            catch (Exception ex)
            {
                return _GetResultHandleException(ex, EatExceptions);
            }
        }

        /// <summary>
        /// Walks aggregates recursively; cancellations are neither logged nor turn the result
        /// false. With EatExceptions false, the recursive call for the first inner exception
        /// already rethrows it, keeping its stack trace through ExceptionDispatchInfo.
        /// </summary>
        private bool _GetResultHandleException(Exception ex, bool EatExceptions)
        {
            bool retVal = true;
            if (ex is AggregateException)
            {
                foreach (Exception inEx in (ex as AggregateException).InnerExceptions)
                {
                    if (!_GetResultHandleException(inEx, EatExceptions))
                        retVal = false;
                }
            }
            else
            {
                if (ex is OperationCanceledException)
                {
                }
                else
                {
                    string s = $"ERROR: ({Name}) \t{MiscUtil.CleanStackTrace(ex)}";

                    if (MTLogging.Level(10))
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, s, null, ex, "SOCKET");

                    retVal = false;
                }
            }

            if (!EatExceptions)
            {
                if (ex is AggregateException)
                {
                    Exception unwrappedException = (ex as AggregateException).Unwrap();
                    ExceptionDispatchInfo.Capture(unwrappedException).Throw();
                }
                else
                {
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns whatever ReceiveBuffer.GetLine returns, passing false as its second argument.
        /// </summary>
        public bool GetLine(out string buffer)
        {
            buffer = null;
            return ReceiveBuffer.GetLine(out buffer, false);
        }

        /// <summary>
        /// Set by the receive loop after each enqueue; as an AutoResetEvent it releases one waiter
        /// and then resets.
        /// </summary>
        public AutoResetEvent DataWaitHandle => ReceiveBuffer.DataWaitHandle;

        Task ReceiveTask = null;

        /// <summary>
        /// Runs until Disconnecting is set, the peer closes, cancellation is requested or an error
        /// occurs. Errors other than cancellation are logged here rather than thrown, so the task
        /// completes normally and the close continuation still runs.
        /// </summary>
        private void ReceiveStreamData()
        {
            if (!Connected)
            {
                IOException myIOEx = new IOException(string.Format("TCPClientConnection({0}) - MainSocket not initialized or not connected", Name));
                myIOEx.Source = "TCPClientConnection.ReceiveStreamData";
                throw myIOEx;
            }

            // begin receive loop
            try
            {
                int bytesReceived = -2;
                byte[] receiverBuffer = new byte[RECEIVE_BUFFER_SIZE];
                AutoResetEvent SpinWait = new AutoResetEvent(false);
                // Idle sleep in milliseconds; with no data the loop checks about 20 times per
                // second, so Disconnect usually waits about 50 ms plus any read in progress.
                int WaitCountdown = 50;
                while (!Disconnecting)
                {
                    // The read is only done once bytes are waiting or the peer has closed, so the
                    // blocking Read never stalls the check of the Disconnecting flag.
                    if (MainClient.Available == 0 && Connected && !MainClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        Thread.Sleep(WaitCountdown);
                        continue;
                    }

                    // After the poll reports the socket readable, a peer close or a dropped client
                    // ends the loop here.
                    if (!Connected || !MainStream.CanRead)
                    {
                        if (MTLogging.Level(10))
                            Trace.WriteLine($"TCP CLIENT ({Name}) DISCONNECTED", "~INF~");

                        return;
                    }
                    //receives a buffer at most the size of our array, starting at position 0 of our data array
                    bytesReceived = MainStream.Read(receiverBuffer, 0, receiverBuffer.Length);

                    // On cancellation the client is closed and OperationCanceledException is
                    // thrown, caught below, so the data from that last read is discarded.
                    if (CancellationToken.IsCancellationRequested)
                    {
                        MainClient.Close();
                        CancellationToken.ThrowIfCancellationRequested();
                        break;
                    }

                    // A read of 0 bytes means the peer closed the connection.
                    if (bytesReceived == 0)
                    {
                        break;
                    }

                    if (bytesReceived < 0)
                    {
                        continue;
                    }

                    // Save the bytes received to be used in device commands
                    ReceiveBuffer.Enqueue(receiverBuffer, 0, bytesReceived);
                    // Full content is traced only at ReceiveLogLevel; otherwise level 190 traces
                    // just the byte count.
                    if (MTLogging.Level(ReceiveLogLevel))
                    {
                        if (bytesReceived < 0)
                        {
                            Trace.WriteLine($"TCP CLIENT ({Name}): STREAMING IN PROBLEM. BytesRead: {bytesReceived}", "~WRN~");
                        }
                        else
                        {
                            Trace.WriteLine($"TCP CLIENT ({Name}): {bytesReceived:D5} STREAMING IN: {UrlHelper.BinToMixedDisplay(receiverBuffer, 0, bytesReceived)}", "~INF~");
                        }
                    }
                    else if (MTLogging.Level(190))
                    {
                        Trace.WriteLine($"TCP CLIENT ({Name}): {bytesReceived:D5} STREAMING IN:", "~INF~");
                    }

                    // Set only after the bytes are queued, so a released waiter finds them in
                    // ReceiveBuffer.
                    DataWaitHandle.Set();
                    if (_bandwidth != null) _bandwidth.Add(bytesReceived);
                    bytesReceived = -2;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                string s = $"SOCKET({Name}): General Exception: {MiscUtil.CleanStackTrace(ex)}";

                if (MTLogging.Level(10))
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, s, null, ex, "SOCKET");
            }
        }
        /// <summary>
        /// Replays a file's bytes into ReceiveBuffer on a task, as if they had arrived from the
        /// socket; the socket is not touched. A missing file still yields true.
        /// </summary>
        public Task<bool> GETStreamingFromFile(string FileName)
        {
            return Task.Factory.StartNew(() => _GetDataFromFile(FileName));
        }
        private bool _GetDataFromFile(string FileName)
        {
            if (System.IO.File.Exists(FileName))
            {
                int lSize = 0;
                byte[] receiverBuffer = null;
                using (FileStream fsSource = File.OpenRead(FileName))
                {
                    try
                    {
                        // Files longer than int.MaxValue bytes return false without enqueuing
                        // anything.
                        if (fsSource.Length > int.MaxValue)
                            return false;
                        lSize = Convert.ToInt32(fsSource.Length);
                        receiverBuffer = new byte[lSize];
                        fsSource.Read(receiverBuffer, 0, lSize);
                    }
                    finally
                    { fsSource.Close(); }
                }
                // Bytes are enqueued one at a time, with cancellation checked after every 100
                // (after index 99, 199 and so on); cancelling faults the returned task.
                for (var i = 0; i < lSize; i++)
                {
                    this.ReceiveBuffer.Enqueue(receiverBuffer[i]);
                    if (i % 100 == 99)
                    {
                        this.CancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            return true;
        }

        #region Dispose Resources
        /// <summary>
        /// Runs only when Dispose was not called, and closes the socket if it is still connected.
        /// </summary>
        ~TCPClientConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both paths only close a connected client; Disconnecting is not set and MainClient is not
        /// cleared here.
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
                    MainClient.Close();
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                        MTErrorObj.Actions.ShowToUser, null, null, ex, $"SOCKET({Name}) - DISPOSE.CLOSE");
                }
            }
        }
        #endregion
    }
}
