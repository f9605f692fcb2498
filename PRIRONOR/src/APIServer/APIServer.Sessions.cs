/*
 * Handles websocket session lifecycle and client requests that start or stop quote streamers and
 * trading-account streamers. Each request handler validates its JSON parameters and finds the
 * caller's APIServerSession. It replies by queuing a CommQueueItem on APICommQueue.OutMessage
 * instead of writing to the socket. A session records the streamers it started in ActiveStreamers,
 * with a parallel StreamerSubscribeID list, and its trading accounts in TradingStreamers keyed by
 * account key; these are changed while holding a lock on the session. Opening a connection
 * registers a session and queues CONNECTED, incoming text is classified as JSON or XML and queued
 * on APICommQueue.InMessage, and closing unhooks every handler and subscription before the session
 * is removed, for both the SuperWebSocket callbacks and the nested WebSocketSharp behavior.
 */
using DynamicExpresso;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using static PRIRONOR.Shared.JSONUtil;

namespace PRIRONOR.APIServer
{
	using Streamer = PRIRONOR.Streamer.Streamer;

	public partial class APIServer : APIBaseServer
	{
		/// <summary>
		/// The nested SharpCalls behavior holds no APIServer reference of its own, so OnOpen passes
		/// this static as the owner of each new session.
		/// </summary>
		public static APIServer CurrentServer = null;										// assign to API server from different sessions (one streaming session per API server)
		static Dictionary<string, ScanResultRec> StoredScanResults = new Dictionary<string, ScanResultRec>();       // scan saved/resumed results
		public static PRIRONOR.Threaded.TDictionary<string, JObject> StartedScans = new PRIRONOR.Threaded.TDictionary<string, JObject>();		// Track opened user sessions for non premium accounts

		/// <summary>
		/// Characters trimmed from both ends of every incoming text message, so input such as
		/// "\r\n{...}\n" still starts with '{' when the format is detected.
		/// </summary>
		static char[] blanks = new char[4] { ' ', '\r', '\n', '\t' };

		// ***********************************************
		// Stop trading streamer
		// ***********************************************
		void ProcessStopTradingAccount(string cmd, string reqID, CommQueueItem item, JObject JSON)
		{
			// If GetServerSession returns false, this handler returns at once and queues no reply
			// of its own.
			APIServerSession session = null;
			if (!GetServerSession("ProcessStopTradingAccount", item.SessionID, JSON, out session))
				return;

			string sReply;
			// HasParameters returns null when the required parameter is present; otherwise its
			// text becomes the BadRequest message.
			if ((sReply=HasParameters("accountKey", JSON))!=null)
			{
				APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.BadRequest, sReply, reqID: reqID), false));
				return;
			}

			JObject AccountKey = new JObject();

			string sAccountKey = JSONUtil.GetJPropertyString(JSON, "accountKey", null);
			// A null result means there is no streamer for this account key, and the request ends
			// with NotFound before the session is locked.
			PRIRONOR.Shared.IBaseStreamer tradeStreamer = PRIRONOR.Trading.MTTradeManager.Current.GetTradeStreamer(sAccountKey, false, false);

			if (tradeStreamer==null)
			{
				APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.NotFound, "invalid accountKey " + sAccountKey, reqID: reqID), false));
				return;
			}

			// Locking the session serialises this teardown with session close and with other
			// handlers that change the session's trading dictionaries.
			lock (session)
			{
				// Must be one of the streamers with which this App was initially started
				if (!session.TradingStreamers.ContainsKey(sAccountKey))
				{
					{
						APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.Unauthorized, "account " + sAccountKey + " has not been started", reqID: reqID), false));
						return;
					}
				}

				// The OK reply is queued before the handlers are unhooked and the account is
				// stopped, so the client hears "stopping" ahead of the actual stop.
				APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, "Trading account " + sAccountKey + " stopping", reqID: reqID), false));

				// Unhook API Server event handlers from trading account streamer
				((Streamer)tradeStreamer).StateChanged -= session.StreamerStateChanged; 
				((Streamer)tradeStreamer).StatusChanged -= session.StreamerStatusChanged;

				// The transactions, balances and positions collections may each be missing for the
				// account, so each is checked for null before its handler is removed.
				MTTradeTransactions txs = MTTradeManager.Current.GetTransactions(sAccountKey);
				if (txs!=null)
					txs.ItemsChanged -= session.TransactionsChanged;

				MTTradeBalances balances = MTTradeManager.Current.GetBalances(sAccountKey);
				if (balances != null)
					balances.ItemsChanged -= session.BalancesChanged;

				MTTradePositions pos = MTTradeManager.Current.GetPositions(sAccountKey);
				if (pos!=null)
					pos.ItemsChangedDetailed -= session.PositionsChanged;

				// Remove one shot notification that was received when executed command completed
				if (session.TradingStreamers.Count==1)
					MTTradeManager.Current.CommandCompleted -= session.Current_CommandCompleted;

				// The CommandCompleted check just above runs while this account is still in
				// TradingStreamers, so Count==1 means it is the session's last trading account and
				// the shared handler can go.
				session.ClearTransactionHashes(sAccountKey);
				MTTradeManager.Current.TradeAccountStop(sAccountKey);
				// The account is dropped from all three per-session dictionaries, so a later stop
				// for the same key fails with Unauthorized until the account is started again.
				session.TradingStreamers.Remove(sAccountKey);
				session.TradingPositionsSubbed.Remove(sAccountKey);
				session.TradingTransactionsSubbed.Remove(sAccountKey);
			}
		}

		// ***********************************************
		// Start streamer
		//
		//  streamerID - mandatory
		//  
		// Start existing streamer. If streamer is not already open, it will open it first an then start the streamer
		// ***********************************************
		void ProcessStartDataStreamer(string cmd, string reqID, CommQueueItem item, JObject JSON)
		{
			string sReply;
			// streamerID is the only required parameter; refresh is optional and defaults to 10,
			// the period passed to Subscribe.
			if ((sReply = HasParameters("streamerID", JSON))!=null)
			{
				APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.BadRequest, sReply, reqID: reqID), false));
				return;
			}

			// Determine parameters of streamer to start
			string StreamerID = JSONUtil.GetJPropertyString(JSON, "streamerID", null); // e.g. YAHOO, DEMO, etc.
			int refreshperiod = JSONUtil.GetJPropertyInt(JSON, "refresh", 10);			// Used to be 1, but was too fast

			List<SiteSettingsGeneric> sites = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.Quotes);
			// The ID must match a site configured for quotes; an unknown ID is rejected before any
			// session lookup or streamer creation.
			if (sites.FindIndex(a => a.ID == StreamerID) == -1)
			{
				APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.NotFound, "Streamer " + StreamerID + " does not exist.", reqID: reqID), false));
				return;
			}

			// Working with session specific vars
			APIServerSession session = null;
			if (!GetServerSession("ProcessStartDataStreamer", item.SessionID, JSON, out session))
				return;

			// Getting streamer settings from communication tab
			SiteSettingsUser userSettings;
			// If the user has no stored settings for this site, userSettings stays null and
			// GetStreamer receives null.
			MTSettings.Sites.TryGetValue(StreamerID, out userSettings);

			// The rest of the work runs inside an action handed to MTDelayedAction with a zero
			// delay and a name, so every reply below is queued from inside that action.
			MTDelayedAction.DelayedAction(0, () =>
			{
				// Locking to avoid race conditions of two requests to Start the same streamer
				Streamer s;
				// Only the find-or-create step is locked; the status check and Start/Resume below
				// run after the lock is released.
				lock (session)
				{
					// Check if streamer already exists 
					s = session.ActiveStreamers.Find(a => a.StreamerID == StreamerID);
					if (s == null)
					{
						// If not obtain instance of the streamer 
						s = GetStreamer(StreamerID, userSettings);

						if (s != null)
						{
							// Permission is checked before any handler or subscription is
							// attached, so a forbidden streamer leaves no trace in the session.
							if (!s.IsAPIPermitted(StreamerSymbolSubType.Quotes))
							{
								APICommQueue.OutMessage.Add(
									new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.Forbidden, "API access is not permitted for " + s.StreamerIDDisplay, reqID: reqID), false));
								return;
							}

							// If success, register streamer events and subscribe to streamer instance with the subscribe token of this server
							s.StateChanged += session.StreamerStateChanged;
							s.StatusChanged += session.StreamerStatusChanged;
							// ActiveStreamers and StreamerSubscribeID are appended together, so
							// index i in one matches index i in the other; stop and close depend
							// on this pairing.
							session.ActiveStreamers.Add(s);
							session.StreamerSubscribeID.Add(s.Subscribe(refreshperiod));
						}
						else
						{
							APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.InternalServerError, "Streamer " + StreamerID + " activation failed.", reqID: reqID), false));
							return;
						}
					}
				}
				// If streamer is in "Idle" state (not running), we start it
				if (s.Status == StreamerStatus.Idle)    // check existing streamer
				{
					JObject jac = new JObject();
					APICommQueue.OutMessage.Add(
						new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, "Streamer " + StreamerID + " starting.", reqID: reqID), false));

					// Start streamer
					s.Start();
				}
				// If in 'Paused' state, let it resume
				else if (s.Status == StreamerStatus.Paused)
				{
					APICommQueue.OutMessage.Add(
						new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, "Streamer " + StreamerID + " resuming.", reqID: reqID), false));

					// A paused streamer is resumed instead of restarted; the state-change events
					// then reach the client through the session handlers.
					s.Resume();
				}
				// If streamer is already Started
				else if (s.Status == StreamerStatus.Running)
				{
					APICommQueue.OutMessage.Add(
						new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, "Streamer " + StreamerID + " is already running.", reqID: reqID), false));

					// For a streamer that is already running, the current status and state are
					// replayed to the session handlers with equal old and new values and a true
					// flag, so the client still gets the current state.
					session.StreamerStatusChanged(s, new Streamer.StatusChangedEventArgs(s.Status, s.Status,true));
					session.StreamerStateChanged(s, new Streamer.StateChangedEventArgs(s.State, s.State,true));
				}
				else
				{
					// Any status other than Idle, Paused or Running ends here with an
					// InternalServerError reply.
					APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "failed", System.Net.HttpStatusCode.InternalServerError, "Streamer " + StreamerID + " cannot be started.", reqID: reqID), false));
				}
			}, "ProcessStartDataStreamer");
		}

		// ***********************************************
		// Stop streamer
		// ***********************************************
		void ProcessStopDataStreamer(string cmd, string reqID, CommQueueItem item, JObject JSON)
		{
			string sReply;
			// Stopping applies the same checks as starting: a streamerID parameter, then a
			// matching quote site, then a server session.
			if ((sReply = HasParameters("streamerID", JSON))!=null)
			{
				APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.BadRequest, sReply, reqID: reqID), false));
				return;
			}

			// Determine parameters of streamer to stop
			string StreamerID = JSONUtil.GetJPropertyString(JSON, "streamerID", null); // e.g. YAHOO, DEMO, etc.

			List<SiteSettingsGeneric> sites = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.Quotes);
			if (sites.FindIndex(a => a.ID == StreamerID) == -1)
			{
				APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.NotFound, "Streamer " + StreamerID + " does not exist.", reqID: reqID), false));
				return;
			}

			APIServerSession session = null;
			if (!GetServerSession("ProcessStopDataStreamer", item.SessionID, JSON, out session))
				return;

			lock (session)
			{
				// -1 is kept when the streamer is not in this session, which leads to the "is not
				// active" reply.
				int i = -1;
				// Remove all subscriptions that were created with this streamer
				session.RemoveAllSubs(StreamerID);
				// Subscriptions made through this streamer are removed whether or not the streamer
				// is in ActiveStreamers.
				if ((i=session.ActiveStreamers.FindIndex(a => a.StreamerID == StreamerID))>-1)
				{
					Streamer s = session.ActiveStreamers[i];
					// The subscribe token sits at the same index as the streamer, because both
					// lists are appended and removed together.
					s.Unsubscribe(session.StreamerSubscribeID[i]);
					s.StateChanged -= session.StreamerStateChanged;
					s.StatusChanged -= session.StreamerStatusChanged;

					// Both lists lose index i, which keeps them paired for later lookups.
					session.ActiveStreamers.RemoveAt(i);
					session.StreamerSubscribeID.RemoveAt(i);
					APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, "Streamer " + StreamerID + " stopped.", reqID: reqID), false));
				}
				else
				{
					// A streamer that is not active still gets an OK reply, so a repeated stop
					// request is not treated as an error.
					APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, "Streamer " + StreamerID + " is not active.", reqID: reqID), false));
				}
			}
		}
		/// <summary>
		/// Tears down a SuperWebSocket session: lookup errors are logged with High severity and a
		/// missing session with Critical severity, and in both cases nothing else is done.
		/// </summary>
		protected override void SessionClosed(WebSocketSession websession, SuperSocket.SocketBase.CloseReason value)
		{
			Trace.WriteLine($"Session closed: {websession.SessionID} Reason: {value}", LOG_CATEGORY);

			APIServerSession session = null;
			try
			{ 
				session = APISessions.GetMainServerSession(websession.SessionID);
			}
			catch (Exception ex)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, "Exception " + ex.Message + " in SessionClosed. Stopping session session id " + websession.SessionID + " from " + websession.Origin + " not found", null, ex);
				MTError.AddError(err);
				return;
			}

			if (session==null)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, "Stopping session NOT FOUND: session id " + websession.SessionID + " from " + websession.Origin, null, null, LOG_CATEGORY);
				MTError.AddError(err);

				return;
			}
			else
			{
				// All unhooking happens under the session lock, so no handler can change the
				// session's streamer lists while they are being emptied.
				lock (session)
				{
					// Unhook alerts inserted for this session
					MTSettings.Alerts.AlertTriggered -= session.Alerts_AlertTriggered;
					// The alert, alert-list and backfill handlers are global events, so they are
					// removed first to stop callbacks into a closing session.
					MTSettings.Alerts.Items.ValueChanged -= session.Alerts_Changed;
					ActiveBackfillManager.Current.BackfillActive -= session.BackfillStartedEnded;

					// Unhook streamers hooked for this session
					for (int i = session.ActiveStreamers.Count - 1; i >= 0; i--)
					{
						// The loop runs from the last index down, so RemoveAt(i) never shifts an
						// entry still to be visited, and the same i addresses the matching
						// subscribe token.
						Streamer s = session.ActiveStreamers[i];
						session.RemoveAllSubs(s.StreamerID);
						s.StateChanged -= session.StreamerStateChanged;
						s.StatusChanged -= session.StreamerStatusChanged;
						s.Unsubscribe(session.StreamerSubscribeID[i]);
						session.ActiveStreamers.RemoveAt(i);
						session.StreamerSubscribeID.RemoveAt(i);
					}

					// Unhook news events
					MTSettings.CurrentApp.SNEWS.Unsubscribe("*ALL*", session.NewNews);
					
					// Trading related
					MTTradeManager.Current.CommandCompleted -= session.Current_CommandCompleted;

					// Unhook trade streamers if any
					foreach (string sAccountKey in session.TradingStreamers.Keys.ToList())
					{
						// The account keys are copied with ToList before the loop, so entries can
						// be removed from TradingStreamers inside it.
						Streamer tradeStreamer = session.TradingStreamers[sAccountKey] as Streamer;
						tradeStreamer.StateChanged -= session.StreamerStateChanged;
						tradeStreamer.StatusChanged -= session.StreamerStatusChanged;
						
						MTTradeTransactions txs = MTTradeManager.Current.GetTransactions(sAccountKey);
						if (txs != null)
							txs.ItemsChanged -= session.TransactionsChanged;

						MTTradeBalances balances = MTTradeManager.Current.GetBalances(sAccountKey);
						if (balances != null)
							balances.ItemsChanged -= session.BalancesChanged;

						MTTradePositions pos = MTTradeManager.Current.GetPositions(sAccountKey);
						if (pos != null)
							pos.ItemsChangedDetailed -= session.PositionsChanged;

						// All three per-session dictionaries are cleared for each account; the
						// trading accounts themselves are not stopped here.
						session.TradingStreamers.Remove(sAccountKey);
						session.TradingPositionsSubbed.Remove(sAccountKey);
						session.TradingTransactionsSubbed.Remove(sAccountKey);
					}
				}
				// Finally remove session information itself
				APISessions.Remove(websession.SessionID);
			}
		}

		/// <summary>
		/// Registers the new connection with its SuperWebSocket session and null for the
		/// WebSocketSharp behavior, then queues a plain CONNECTED message that is not wrapped in a
		/// JSON response.
		/// </summary>
		protected override void SessionStarted(WebSocketSession session)
		{
			//Continue after connection is accepted
			APIServerSession apiSession = APISessions.AddWebSocketSession(session.SessionID, new APIServerSession(this, session.SessionID, session, null));
			APICommQueue.OutMessage.Add(new CommQueueItem(false, session.SessionID, "CONNECTED", false));
		}

		//Handles incoming data from web client
		protected override void MessageReceived(WebSocketSession session, string message)
		{
			// Bandwidth is counted before any check, so messages later dropped for a missing
			// session still count.
			BandwidthReceived(message);

			APIServerSession apiSession = null;
			try
			{
				apiSession = APISessions.GetMainServerSession(session.SessionID);
			}
			catch (Exception ex)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, "Incoming message: session id " + session.SessionID + " from " + session.Origin + " not found. Message: " + message, null, ex);
				MTError.AddError(err);
				return;
			}

			if (apiSession == null)
			{
				// A message from an unknown session gets no reply; it is only logged, with the
				// current password filtered out.
				string obscured = MTSettings.AppAccount.FilterCurrentPassword(message);
				Trace.WriteLine( String.Format("RECEIVING FAILED 2 (MISSING SESSION {0}): {1:D5}: {2}", session.SessionID, message.Length, obscured), LOG_CATEGORY);
				// do not respond to non-established requests
				return;
			}

			if (!string.IsNullOrEmpty(message))
			{
				// An input of blanks only trims to an empty string and is ignored without a reply.
				message = message.Trim(blanks);
				if (message.Length == 0)
					return;
				if (MTLogging.Level(ReceiveLogLevel))	// if debug logging set to print out received messages
				{
					// Until the session has connected, logged messages pass through the password
					// filter; after that they are logged as received.
					if (!apiSession.WasConnected)
					{
						string obscured = MTSettings.AppAccount.FilterCurrentPassword(message);
						Trace.WriteLine( String.Format("RECEIVING ({0}): {1:D5}: {2}", session.SessionID.SubstringBefore(10), message.Length, obscured), LOG_CATEGORY);
					}
					else
						Trace.WriteLine( String.Format("RECEIVING ({0}): {1:D5}: {2}", session.SessionID.SubstringBefore(10), message.Length, message), LOG_CATEGORY);
				}

				// Figure out XML or JSON
				if (message[0] == '{' && (apiSession.XMLFormat==null || !(bool)apiSession.XMLFormat))
				{
					// The first accepted message fixes the session's format: once XMLFormat is
					// false, a later message starting with '<' falls into the error branch, and
					// once it is true, a later '{' message does too.
					apiSession.XMLFormat = false;
					APICommQueue.InMessage.Add(new CommQueueItem((bool)apiSession.XMLFormat, session.SessionID, message));
				}
				else
				if (message[0] == '<' && (apiSession.XMLFormat==null || (bool)apiSession.XMLFormat))
				{
					apiSession.XMLFormat = true;
					APICommQueue.InMessage.Add(new CommQueueItem((bool)apiSession.XMLFormat, session.SessionID, message));
				}
				else	// error
					{
					// The error text follows the current format: no format yet gives "Input has to
					// be XML or JSON", otherwise "bad XML input format" or "bad JSON input
					// format".
					if (apiSession.XMLFormat==null)
						APICommQueue.OutMessage.Add(new CommQueueItem(false, session.SessionID, JSONResponse(false, "none", "fail", System.Net.HttpStatusCode.BadRequest, "Input has to be XML or JSON")));
					else
					if ((bool)apiSession.XMLFormat)
						APICommQueue.OutMessage.Add(new CommQueueItem(false, session.SessionID, JSONResponse(true, "none", "fail", System.Net.HttpStatusCode.BadRequest, "bad XML input format")));
					else
						APICommQueue.OutMessage.Add(new CommQueueItem(false, session.SessionID, JSONResponse(false, "none", "fail", System.Net.HttpStatusCode.BadRequest, "bad JSON input format")));
				}
			}
		}

		/// <summary>
		/// Binary frames are only counted for bandwidth and are not queued for processing.
		/// </summary>
		protected override void NewDataReceived(WebSocketSession session, byte[] value)
		{
			BandwidthReceived(value.Length);
		}
		/// <summary>
		/// Creates a streamer outside any API session and starts it directly, with no event
		/// handlers or subscription attached.
		/// </summary>
		void TestStreamer()
		{
			SiteSettingsUser UserSettings = new SiteSettingsUser();
			UserSettings.Username = "<USERNAME>";
			UserSettings.Password = "<PASSWORD>";
			UserSettings.NodeID = "WEBULL";

			Streamer demo = GetStreamer(UserSettings.NodeID, UserSettings);

			demo.Start();
		}
		/// <summary>
		/// Wraps the stream system's GetStreamer: an empty or blank reqSource becomes "API Server",
		/// and null is passed for the third argument.
		/// </summary>
		Streamer GetStreamer(string streamerID, SiteSettingsUser userSettings=null, bool OnlyInitialized=false, string reqSource = null, bool NoLog=false)
		{
			if (string.IsNullOrWhiteSpace(reqSource))
				reqSource = "API Server";
			Streamer s = MTSettings.CurrentApp.StreamSys.GetStreamer(streamerID, userSettings, null, OnlyInitialized, reqSource:reqSource, NoLog:NoLog);
			return s;
		}
		private partial class SharpCalls: WebSocketSharp.Server.WebSocketBehavior
		{
			/// <summary>
			/// Gives the enclosing server access to the behavior's protected Send.
			/// </summary>
			public void SendStr(string msg)
			{
				Send(msg);
			}

			/// <summary>
			/// Mirrors SessionClosed for the WebSocketSharp transport, using the behavior's ID as
			/// the session key; the base handler runs first.
			/// </summary>
			protected override void OnClose(WebSocketSharp.CloseEventArgs e)
			{
				base.OnClose(e);

				Trace.WriteLine("Session closed: " + ID + " Reason: " + e.Reason, LOG_CATEGORY);

				APIServerSession session = null;
				try
				{
					session = APISessions.GetMainServerSession(ID);
				}
				catch (Exception ex)
				{
					// If the lookup throws, the error is logged and the close ends without
					// removing anything.
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, "Exception " + ex.Message + " in SessionClosed. Stopping session session id " + ID + "not found", null, ex);
					MTError.AddError(err);
					return;
				}

				if (session==null)
				{
					// A missing session is logged as Critical and the method then skips the
					// teardown.
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, "Stopping session NOT FOUND: session id " + ID, null, null, LOG_CATEGORY);
					MTError.AddError(err);
				}
				else
				{
					lock (session)
					{
						// Unhook alerts inserted for this session
						MTSettings.Alerts.AlertTriggered -= session.Alerts_AlertTriggered;
						ActiveBackfillManager.Current.BackfillActive -= session.BackfillStartedEnded;
		
						// Unhook streamers hooked for this session
						for (int i = session.ActiveStreamers.Count - 1; i >= 0; i--)
						{
							// The reverse loop keeps index i valid for both ActiveStreamers and
							// StreamerSubscribeID while entries are removed.
							Streamer s = session.ActiveStreamers[i];
							s.StateChanged -= session.StreamerStateChanged;
							s.StatusChanged -= session.StreamerStatusChanged;
							s.Unsubscribe(session.StreamerSubscribeID[i]);
							session.ActiveStreamers.RemoveAt(i);
							session.StreamerSubscribeID.RemoveAt(i);
						}

						// Unhook news events
						MTSettings.CurrentApp.SNEWS.Unsubscribe("*ALL*", session.NewNews);
						
						// Trading related
						MTTradeManager.Current.CommandCompleted -= session.Current_CommandCompleted;

						// Unhook trade streamers if any
						foreach (string sAccountKey in session.TradingStreamers.Keys.ToList())
						{
							// The key list was copied before the loop, so removing entries from
							// TradingStreamers here does not break the enumeration.
							Streamer tradeStreamer = session.TradingStreamers[sAccountKey] as Streamer;
							tradeStreamer.StateChanged -= session.StreamerStateChanged;
							tradeStreamer.StatusChanged -= session.StreamerStatusChanged;
							MTTradeTransactions txs = MTTradeManager.Current.GetTransactions(sAccountKey);
							if (txs != null)
								txs.ItemsChanged -= session.TransactionsChanged;

							MTTradeBalances balances = MTTradeManager.Current.GetBalances(sAccountKey);
							if (balances != null)
								balances.ItemsChanged -= session.BalancesChanged;

							MTTradePositions pos = MTTradeManager.Current.GetPositions(sAccountKey);
							if (pos != null)
								pos.ItemsChangedDetailed -= session.PositionsChanged;

							session.TradingStreamers.Remove(sAccountKey);
							session.TradingPositionsSubbed.Remove(sAccountKey);
							session.TradingTransactionsSubbed.Remove(sAccountKey);
						}
					}
					// Finally remove session information itself
					APISessions.Remove(ID);
				}
			}

			/// <summary>
			/// Registers the connection with CurrentServer as owner, null for the SuperWebSocket
			/// session and this behavior as the transport, then queues CONNECTED.
			/// </summary>
			protected override void OnOpen()
			{
				WebSocketSharp.Net.WebSockets.WebSocketContext context = this.Context;
				// Logs the new connection with its session ID and context before the base handler
				// runs.
				Trace.WriteLine(string.Format("CONNECTED: Session ID: {0} | Context: {1}", this.ID, this.Context), LOG_CATEGORY);

				base.OnOpen();
				//Continue after connection is accepted
				APIServerSession apiSession = APISessions.AddWebSocketSession(this.ID, new APIServerSession(CurrentServer, this.ID, null, this));
				APICommQueue.OutMessage.Add(new CommQueueItem(false, this.ID, "CONNECTED", false));
			}
		}
	}
}
