/*
 * Two background threads connect the listener to the rest of the program through the static queues
 * APICommQueue.InMessage and APICommQueue.OutMessage, which derived classes and other code also
 * use. The listener's session handlers are expected to put incoming messages on InMessage.
 * CommandLoop takes them one at a time, so commands run one after another on one thread, and every
 * reply goes onto OutMessage. SendLoop looks each reply's session up again before sending. Both
 * loops share one CancellationTokenSource: Start creates a new one each time, and Stop cancels it
 * and empties both queues. Only one of the two server kinds is live at a time, chosen by
 * UseSharpServer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperWebSocket;

namespace PRIRONOR.APIServer
{
    /// <summary>
    /// The WebSocket API server's frame: the listener (a SuperWebSocket server on Port, on this
    /// machine only unless AllowLocalNetConnections), the command thread that takes the sessions'
    /// messages from APICommQueue.InMessage, reads them (JSON, or XML turned into the same JSON),
    /// signs the session in and hands each command to DispatchCommand, and the send thread that
    /// sends APICommQueue.OutMessage to the sessions. A session must first send
    /// {"cmd":"connect","pwd":"(the application password)"}; the account's plan must allow the
    /// WebSocket API.
    /// </summary>
    public abstract class APIBaseServer
    {
        public const string LOG_CATEGORY = "API_WS";

        private WebSocketServer _server = null;
        private WebSocketSharp.Server.WebSocketServer _sharpServer = null;
        private CancellationTokenSource _stop = null;
        private Thread _commandThread = null;
        private Thread _sendThread = null;
        private long _bytesReceived = 0;
        private long _bytesSent = 0;

        /// <summary>The port the server listens on.</summary>
        public int Port { get; set; } = 16400;

        /// <summary>Also take connections from the local network, not only from this machine.</summary>
        public bool AllowLocalNetConnections { get; set; } = false;

        /// <summary>The logging level from which received messages are logged.</summary>
        public int ReceiveLogLevel { get; set; } = 10;

        /// <summary>The logging level from which sent messages are logged.</summary>
        public int SendLogLevel { get; set; } = 20;

        /// <summary>
        /// Interlocked.Read keeps the 64-bit counter read whole even on a 32-bit process, where the
        /// send thread may be adding to it at the same moment.
        /// </summary>
        public long BytesReceived => Interlocked.Read(ref _bytesReceived);
        public long BytesSent => Interlocked.Read(ref _bytesSent);

        /// <summary>
        /// True as soon as either server field is set, which happens only after listening succeeds.
        /// </summary>
        public bool IsRunning => _server != null || _sharpServer != null;

        /// <summary>Listen through WebSocketSharp's own server (see AddSharpService) instead of SuperWebSocket's.</summary>
        protected virtual bool UseSharpServer => false;

        /// <summary>Adds the session behaviour to WebSocketSharp's server.</summary>
        protected abstract void AddSharpService(WebSocketSharp.Server.WebSocketServer server);

        /// <summary>Sends a message to a session of WebSocketSharp's server.</summary>
        protected abstract void SendSharp(WebSocketSharp.Server.WebSocketBehavior session, string message);

        #region Listener
        /// <summary>Starts listening and the command and send threads; false when the port cannot be opened.</summary>
        public bool Start()
        {
            // A second Start while running is a no-op that reports success, so no second set of
            // threads is made.
            if (IsRunning) return true;
            try
            {
                // "Any" binds every interface; otherwise only loopback connections can reach the
                // port. Past 100 connections, new sessions are refused by the server.
                ServerConfig config = new ServerConfig()
                {
                    Ip = AllowLocalNetConnections ? "Any" : "127.0.0.1",
                    Port = Port,
                    MaxConnectionNumber = 100,
                    Name = "APIServer"
                };
                if (UseSharpServer)
                    return StartSharp(config);
                WebSocketServer server = new WebSocketServer();
                // A setup failure returns before any thread or cancellation source is created, so
                // nothing needs undoing.
                if (!server.Setup(new RootConfig(), config, connectionFilters: GetConnectionFilters()))
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "API WS SERVER - setup failed on port " + Port, null, null, LOG_CATEGORY);
                    return false;
                }
                server.NewSessionConnected += SessionStarted;
                server.NewMessageReceived += MessageReceived;
                server.NewDataReceived += NewDataReceived;
                server.SessionClosed += SessionClosed;

                // The threads start before the server listens, so the queue consumers are already
                // running when the first session's messages arrive.
                _stop = new CancellationTokenSource();
                _commandThread = new Thread(CommandLoop) { IsBackground = true, Name = "API WS commands" };
                _sendThread = new Thread(SendLoop) { IsBackground = true, Name = "API WS send" };
                _commandThread.Start();
                _sendThread.Start();

                if (!server.Start())
                {
                    // Cancelling here stops the two threads just started; _server stays null, so
                    // IsRunning stays false and a later Start may try again.
                    _stop.Cancel();
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "API WS SERVER - could not listen on port " + Port, null, null, LOG_CATEGORY);
                    return false;
                }
                // Assigned only after listening succeeded; this is what makes IsRunning true.
                _server = server;
                Trace.WriteLine($"API WS SERVER - started on {config.Ip}:{Port}", LOG_CATEGORY);
                return true;
            }
            catch (Exception ex)
            {
                // _stop may be null if the exception came before it was created, hence the null
                // check.
                _stop?.Cancel();
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "API WS SERVER - start on port " + Port + ": " + ex.Message, null, ex, LOG_CATEGORY);
                return false;
            }
        }

        private bool StartSharp(ServerConfig config)
        {
            WebSocketSharp.Server.WebSocketServer server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(config.Ip == "Any" ? "0.0.0.0" : config.Ip), config.Port);
            AddSharpService(server);
            _stop = new CancellationTokenSource();
            _commandThread = new Thread(CommandLoop) { IsBackground = true, Name = "API WS commands" };
            _sendThread = new Thread(SendLoop) { IsBackground = true, Name = "API WS send" };
            _commandThread.Start();
            _sendThread.Start();
            server.Start();
            // Success is judged by IsListening after Start, so a port that could not be opened is
            // caught here. Any exception from Start reaches the catch in the public Start method.
            if (!server.IsListening)
            {
                _stop.Cancel();
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "API WS SERVER - could not listen on port " + Port, null, null, LOG_CATEGORY);
                return false;
            }
            _sharpServer = server;
            Trace.WriteLine($"API WS SERVER (WebSocketSharp) - started on {config.Ip}:{Port}", LOG_CATEGORY);
            return true;
        }

        /// <summary>Stops listening (closing every session) and the threads.</summary>
        public void Stop(string reason)
        {
            Trace.WriteLine("API WS SERVER - stopping: " + reason, LOG_CATEGORY);
            // The fields are copied and cleared first, so IsRunning reads false at once and a
            // second Stop finds nothing to stop.
            WebSocketServer server = _server;
            WebSocketSharp.Server.WebSocketServer sharpServer = _sharpServer;
            _server = null;
            _sharpServer = null;
            try
            {
                // A failure while stopping a server is only logged; cancelling the threads and
                // clearing the queues below still happen.
                server?.Stop();
                sharpServer?.Stop();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "API WS SERVER - stop: " + ex.Message, null, ex, LOG_CATEGORY);
            }
            _stop?.Cancel();
            // Clearing the shared queues discards every pending command and reply, so nothing from
            // the old sessions is handled after a restart.
            APICommQueue.InMessage.Clear();
            APICommQueue.OutMessage.Clear();
        }

        /// <summary>The filters that decide which remote addresses may connect.</summary>
        protected abstract IEnumerable<IConnectionFilter> GetConnectionFilters();

        protected abstract void SessionStarted(WebSocketSession session);
        protected abstract void MessageReceived(WebSocketSession session, string message);
        protected abstract void NewDataReceived(WebSocketSession session, byte[] value);
        protected abstract void SessionClosed(WebSocketSession websession, CloseReason value);
        #endregion

        #region Commands
        /// <summary>Runs one command; false when the command is unknown.</summary>
        protected abstract bool DispatchCommand(string cmd, string reqID, CommQueueItem item, JObject JSON);

        private void CommandLoop()
        {
            CancellationToken token = _stop.Token;
            while (!token.IsCancellationRequested)
            {
                // The loop ends when TryTake reports no item or the token is cancelled, which is
                // how Stop ends this thread.
                if (!APICommQueue.InMessage.TryTake(out CommQueueItem item, token)) break;
                try
                {
                    ProcessIncoming(item);
                }
                catch (Exception ex)
                {
                    // A thrown command is logged and the session is sent a plain "Exception ..."
                    // text. The loop carries on with the next item, so one bad command does not
                    // stop the thread.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "API WS SERVER - command: " + ex.Message, null, ex, LOG_CATEGORY);
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, "Exception " + ex.Message, false));
                }
            }
        }

        private void ProcessIncoming(CommQueueItem item)
        {
            JObject JSON;
            try
            {
                // XML input is turned into the same JObject form as JSON, so everything after this
                // line treats both formats alike.
                JSON = item.IsXML ? XmlToJSON(item.Message) : JSONUtil.JObjectParse(item.Message);
            }
            catch (Exception ex)
            {
                // An unreadable message gets a 400 reply with cmd "none", because no command name
                // could be read.
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, "none", "fail", HttpStatusCode.BadRequest,
                    (item.IsXML ? "bad XML input format: " : "bad JSON input format: ") + ex.Message)));
                return;
            }
            string cmd = JSONUtil.GetJPropertyString(JSON, "cmd", "");
            string reqID = JSONUtil.GetJPropertyString(JSON, "reqID", null);
            if (string.IsNullOrWhiteSpace(cmd))
            {
                // This reply is queued before the session is looked up; for an unknown session
                // SendLoop later finds no session and drops it.
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, "none", "fail", HttpStatusCode.BadRequest, "missing parameter(s): cmd", reqID)));
                return;
            }

            APIServerSession session = APISessions.GetMainServerSession(item.SessionID);
            // Messages from a session that is no longer registered are dropped without a reply.
            if (session == null) return;

            // "connect" and "login" are matched case-insensitively and are the only commands
            // allowed before sign-in.
            if (cmd.Equals("connect", StringComparison.OrdinalIgnoreCase) || cmd.Equals("login", StringComparison.OrdinalIgnoreCase))
            {
                Connect(session, cmd, reqID, item, JSON);
                return;
            }
            // Every other command is refused with 401 until a connect has succeeded on this
            // session.
            if (!session.WasConnected)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Not connected: send the connect command with the application password first", reqID)));
                return;
            }
            // DispatchCommand returning false is treated as an unknown command and gets a 501
            // reply; the derived class sends its own replies for commands it handles.
            if (!DispatchCommand(cmd, reqID, item, JSON))
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.NotImplemented, "Unknown command " + cmd, reqID)));
        }

        /// <summary>
        /// Signs a session in: the plan must allow the WebSocket API and "pwd" must be the
        /// application password.
        /// </summary>
        private void Connect(APIServerSession session, string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            // The plan check comes before the password, so a plan without the WebSocket API is
            // refused even with the right password.
            if (!MTSettings.APIPermittedWS)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Forbidden, "The account's plan does not include the WebSocket API", reqID)));
                return;
            }
            // The keys are tried in the order pwd, Pwd, password, and the first one present is
            // used.
            string pwd = JSONUtil.GetJPropertyString(JSON, "pwd", null) ?? JSONUtil.GetJPropertyString(JSON, "Pwd", null) ?? JSONUtil.GetJPropertyString(JSON, "password", null);
            if (!MTSettings.AppAccount.ValidateCurrentPassword(pwd))
            {
                Trace.WriteLine($"API WS SERVER - connect refused for session {item.SessionID} (wrong password)", LOG_CATEGORY);
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Wrong password", reqID)));
                return;
            }
            // Set only on success; a later failed connect does not clear a sign-in the session
            // already has.
            session.WasConnected = true;
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, "Connected", reqID)));
        }

        private static JObject XmlToJSON(string xml)
        {
            // With omitRootObject set to true, the root element's children become top-level
            // properties. For example, <req><cmd>connect</cmd><pwd>x</pwd></req> becomes
            // {"cmd":"connect","pwd":"x"}.
            XDocument doc = XDocument.Parse(xml);
            string json = JsonConvert.SerializeXNode(doc, Formatting.None, true);
            return JSONUtil.JObjectParse(json);
        }
        #endregion

        #region Sending
        private void SendLoop()
        {
            CancellationToken token = _stop.Token;
            while (!token.IsCancellationRequested)
            {
                if (!APICommQueue.OutMessage.TryTake(out CommQueueItem item, token)) break;
                try
                {
                    // The session is looked up at send time, so a reply for a session closed after
                    // its command was taken is skipped.
                    APIServerSession session = APISessions.GetMainServerSession(item.SessionID);
                    WebSocketSession ws = session?.session;
                    if (ws != null)
                        ws.Send(item.Message);
                    else if (session?.SharpSession != null)
                        SendSharp(session.SharpSession, item.Message);
                    else
                        continue;
                    // Only messages that were handed to a session are counted; the count is the
                    // message's string length.
                    Interlocked.Add(ref _bytesSent, item.Message?.Length ?? 0);
                    if (MTLogging.Level(SendLogLevel))
                        Trace.WriteLine(string.Format("SENDING ({0}): {1:D5}: {2}", item.SessionID.SubstringBefore(10), item.Message?.Length ?? 0, item.Message), LOG_CATEGORY);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "API WS SERVER - send to " + item.SessionID + ": " + ex.Message, null, ex, LOG_CATEGORY);
                }
            }
        }

        /// <summary>
        /// The string overload counts a null message as zero.
        /// </summary>
        public void BandwidthReceived(string message)
        {
            BandwidthReceived(message?.Length ?? 0);
        }

        public void BandwidthReceived(int bytes)
        {
            Interlocked.Add(ref _bytesReceived, bytes);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A reply or push: {"cmd": cmd, "reqID": reqID, "status": "OK"/"fail", "code": 200,
        /// "payload": ...} (a text payload as "message"), plus any extra named values; in XML the
        /// same under a "response" element.
        /// </summary>
        public static string JSONResponse(bool? isXML, string cmd, string status, HttpStatusCode code, object payload = null, string reqID = null,
            string[] extraNames = null, object[] extraValues = null)
        {
            JObject response = new JObject();
            response["cmd"] = cmd;
            // reqID is included only when not empty, so a client's request ID is echoed back only
            // when it sent one.
            if (!string.IsNullOrEmpty(reqID)) response["reqID"] = reqID;
            response["status"] = status;
            response["code"] = (int)code;
            // A string payload goes under "message"; a JToken or any other object goes under
            // "payload"; a null payload adds neither key. For example, JSONResponse(false,
            // "connect", "OK", HttpStatusCode.OK, "Connected", "r1") gives
            // {"cmd":"connect","reqID":"r1","status":"OK","code":200,"message":"Connected"}.
            if (payload is string text) response["message"] = text;
            else if (payload is JToken token) response["payload"] = token;
            else if (payload != null) response["payload"] = JToken.FromObject(payload);
            if (extraNames != null && extraValues != null)
            {
                // Names and values are paired by index, and the shorter array sets the count. An
                // extra name equal to a standard key, such as "status", overwrites that key.
                for (int i = 0; i < extraNames.Length && i < extraValues.Length; i++)
                    response[extraNames[i]] = extraValues[i] == null ? JValue.CreateNull() : JToken.FromObject(extraValues[i]);
            }
            // Only true gives XML; null and false both give JSON.
            if (isXML == true)
                return JsonConvert.DeserializeXNode(response.ToString(Formatting.None), "response").ToString(SaveOptions.DisableFormatting);
            return response.ToString(Formatting.None);
        }

        /// <summary>Null when the JSON has every named parameter (comma separated), else the message naming the missing ones.</summary>
        public static string HasParameters(string names, JObject JSON)
        {
            List<string> missing = new List<string>();
            // Names are split on commas and trimmed, and empty entries are skipped, so " symbol,
            // ,qty " checks "symbol" and "qty". An empty or null list returns null.
            foreach (string name in (names ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(X => X.Trim()))
            {
                JToken t = JSON?[name];
                // A parameter counts as missing when it is absent, JSON null, or a blank string.
                // For example, {"symbol":"X","qty":""} checked for "symbol,qty" gives "missing
                // parameter(s): qty". A null JSON object makes every name missing.
                if (t == null || t.Type == JTokenType.Null || (t.Type == JTokenType.String && string.IsNullOrWhiteSpace((string)t)))
                    missing.Add(name);
            }
            return missing.Count == 0 ? null : "missing parameter(s): " + string.Join(",", missing);
        }

        /// <summary>The portfolio of the front portfolio window.</summary>
        protected string GetCURRENTPortID()
        {
            // This is the first PortfolioWindow the window manager returns; the result is null
            // when no portfolio window is open.
            var wnd = MTSettings.CurrentApp.RWinManager.FirstOrDefault(typeof(PortfolioWindow));
            return wnd?.Symbol;
        }
        #endregion
    }
}
