/*
 * Drives the streamer's connection state from notifications sent by its script, and holds the
 * streamer's state, status, events and script-derived properties. ScriptNotify maps each
 * notification to a new State, and for a needed login it either shows a login dialog on the UI
 * thread or tries a silent OAuth token refresh. Those login steps snapshot State and the
 * credentials before taking _refreshOAuthTokenLock and compare them again inside it, so a change
 * made meanwhile counts as a finished login instead of prompting twice. SetState is the single
 * place where a state change takes effect: it clears login errors, stamps connection-loss times,
 * marks validated streamers, and for trading streamers flushes pending trade commands and reports
 * them as failed. StateChanged is raised synchronously, StatusChanged on a separate task, and
 * small per-streamer data files are read from and written to the application data folder.
 */
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PRIRONOR.Streamer
{
    public partial class Streamer : IStreamer, IWebLoginStreamer
    {
        /// <summary>
        /// Called by the streamer script to inform the streamer of login and connection events.
        /// </summary>
        public void ScriptNotify(StreamerNotify eventType)
        {
            // Logs at verbose level 10, including the kill flag, so a notification dropped by the
            // next line can still be traced.
            if (MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr}: {nameof(ScriptNotify)}: {eventType}, {nameof(_killit)}={_killit}", "~INF~");
            // After the streamer is killed or the app starts shutting down, every notification is
            // ignored: no state change, no dialog and no error record.
            if (_killit || MTSettings.CurrentApp.InShutdown) return;
            switch (eventType)
            {
                // LoginNeeded ends in LoginUp either way; only the value of result decides whether
                // the streamer resumes or is marked as an aborted login.
                case StreamerNotify.LoginNeeded:
                    {
                        HasConnected = false;
                        // An error record is added only when the script supplied a message, but
                        // ErrorMsg is always set so the login dialog below can show it.
                        if (!string.IsNullOrEmpty(StreamerScript.ErrorMessage)) MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, $"Failed to log in: StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr} msg: {StreamerScript.ErrorMessage}", code: "STREAMER"));
                        ErrorMsg = $"Failed login: {StreamerScript.ErrorMessage}";
                        if (MTSettings.CurrentApp.InShutdown) return;
                        // result starts as Cancel, so every path that never sets OK (temporary
                        // streamer, layout reload, unsigned EULA, Token and the other empty cases)
                        // ends in the aborted branch.
                        DialogResult result = DialogResult.Cancel;
                        SiteLoginType type = SiteConfig.GetLoginType(ForTrading);
                        switch (type)
                        {
                            case SiteLoginType.User:
                            case SiteLoginType.Code:
                                // A temporary streamer never prompts; result stays Cancel and the
                                // login is treated as aborted.
                                if (IsTemp) break;
                                // Credential and state snapshots are taken outside the lock and
                                // rechecked inside it; if another thread changed either in
                                // between, the login counts as done (OK) and no second dialog
                                // opens.
                                string sd = UserSiteInfo.Username + UserSiteInfo.Password + UserSiteInfo.ExtraField;
                                StreamerStates stateseed = State;
                                bool okstate = false, notsame=false;
                                lock (_refreshOAuthTokenLock)
                                {
                                    okstate = stateseed == State;
                                    notsame = sd != UserSiteInfo.Username + UserSiteInfo.Password + UserSiteInfo.ExtraField;
                                    // With InAppLogin set, no dialog is shown and the else branch
                                    // reports OK, which later moves the streamer to LoginUp
                                    // without resuming it.
                                    if (okstate && !notsame && !InAppLogin)
                                    {
                                        // The dialog opens only when no layout reload is running
                                        // and the EULA is signed; during a reload the streamer
                                        // system is told this login was skipped and result stays
                                        // Cancel.
                                        if (!MTSettings.CurrentApp.InLayoutReload && MTSettings.EULASigned)
                                        {
                                            // The dialog runs inside the UISend callback and
                                            // writes result through the closure; the value is read
                                            // after UISend returns.
                                            Program.UISend(a =>
                                            {
                                                // Rechecked because the kill flag or shutdown may
                                                // have been set while waiting for the UI thread.
                                                if (_killit || MTSettings.CurrentApp.InShutdown) return;
                                                Monitor.Enter(MTManagedWindow.WinStartupLock);
                                                using (SiteLogin lr = new(this, UserSiteInfo))
                                                {
                                                    lr.Error = ErrorMsg;
                                                    result = lr.ShowDialog();
                                                    if (MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr}: SiteLogin exited with {result}", "~INF~");
                                                    // Validated passwords are updated only when the user
                                                    // confirmed the dialog.
                                                    if (result == DialogResult.OK) UpdateValidatedPasswords();
                                                }
                                            }, null);
                                        }
                                        else if (MTSettings.CurrentApp.InLayoutReload) MTSettings.CurrentApp.StreamSys.StreamerSkippedLogin(InstanceID);
                                    }
                                    else result = DialogResult.OK;  //they changed the settings or the streamer changed state already
                                }
                                // Copies the dialog-edited, or concurrently changed, credentials
                                // into the streamer's own properties.
                                if (result == DialogResult.OK)
                                {
                                    Username = UserSiteInfo.Username;
                                    Password = UserSiteInfo.Password;
                                    ExtraField = UserSiteInfo.ExtraField;
                                }
                                break;
                            case SiteLoginType.OAuth:
                            case SiteLoginType.OAuthRefresh:
                                // Only OAuthRefresh with CK, CS and AS all non-blank, and AS not
                                // the literal "NONE", tries a silent exchange; plain OAuth always
                                // goes straight to the dialog below.
                                if(type == SiteLoginType.OAuthRefresh && !string.IsNullOrWhiteSpace(UserSiteInfo.CK) && !string.IsNullOrWhiteSpace(UserSiteInfo.CS) && !string.IsNullOrWhiteSpace(UserSiteInfo.AS) && UserSiteInfo.AS != "NONE") //otherwise, we skip over as though we have no refresh token to angle from
                                {
                                    IOAuthStreamerScript co = StreamerScript as IOAuthStreamerScript;
                                    // Snapshot of AT plus AS, rechecked under the lock in the same
                                    // way as the user credentials above.
                                    string sw = UserSiteInfo.AT + UserSiteInfo.AS;
                                    StreamerStates stateseed2 = State;
                                    okstate = false; notsame = false;
                                    if (MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr}: REFRESH TOKEN ", "~INF~");
                                    lock (_refreshOAuthTokenLock)
                                    {
                                        okstate = stateseed2 == State;
                                        notsame = sw != UserSiteInfo.AT + UserSiteInfo.AS;
                                        if (okstate && !notsame)
                                        {
                                            // The exchange runs under the lock; any non-blank
                                            // return is treated as success here, while a blank
                                            // return leaves result as Cancel and falls through to
                                            // the dialog.
                                            string err = co.ExchangeRefreshTokenForAccessToken(co.OAuthSession, UserSiteInfo.AS);
                                            if (!string.IsNullOrWhiteSpace(err))
                                            {
                                                if(MTLogging.Level(10) && MTSettings.IsDeveloper && MTSettings.IsDevEnvironment) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr}: {eventType}: OAUTH REFRESH TOKEN received 1: AccessToken={(co.OAuthSession?.AccessToken?.Token is null ? "null" : "***")} AccessSecret (Refresh Token)={(co.OAuthSession?.AccessToken?.TokenSecret is null ? "null" : "***")}", "~INF~");
                                                // The new token pair is copied into UserSiteInfo and
                                                // saved only when the session has an access token;
                                                // result becomes OK even when it does not.
                                                if (co.OAuthSession?.AccessToken is { } tp)
                                                {
                                                    UserSiteInfo.AT = tp.Token;
                                                    UserSiteInfo.AS = tp.TokenSecret;
                                                    UpdateValidatedPasswords();
                                                }
                                                result = DialogResult.OK;
                                            }
                                        }
                                        else result = DialogResult.OK;  //they changed the settings or the streamer changed state already
                                    }
                                }
                                // Reached for plain OAuth, for OAuthRefresh without usable data,
                                // and after a blank exchange result; fresh snapshots are taken
                                // because the refresh above may have changed AT and AS.
                                if (result != DialogResult.OK) //otherwise, they wanted the UI, bring it up!
                                {
                                    string sw = UserSiteInfo.AT + UserSiteInfo.AS;
                                    StreamerStates stateseed2 = State;
                                    okstate = false; notsame = false;
                                    lock (_refreshOAuthTokenLock)
                                    {
                                        okstate = stateseed2 == State;
                                        notsame = sw != UserSiteInfo.AT + UserSiteInfo.AS;
                                        if (okstate && !notsame)
                                        {
                                            if (!MTSettings.CurrentApp.InLayoutReload && MTSettings.EULASigned)
                                            {
                                                Program.UISend((a) =>
                                                {
                                                    if (MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr}: SHOWING OAUTH LOGIN", "~INF~");
                                                    Monitor.Enter(MTManagedWindow.WinStartupLock);
                                                    using SiteOathLogin lr = new(SiteConfig, ForTrading, UserSiteInfo, StreamerScript as IOAuthStreamerScript);
                                                    (StreamerScript as IOAuthStreamerScript)!.PreOAUTHLoginProcess();
                                                    result = lr.ShowDialog();
                                                    if (result == DialogResult.OK) UpdateValidatedPasswords();
                                                }, null);
                                            }
                                            else if (MTSettings.CurrentApp.InLayoutReload) MTSettings.CurrentApp.StreamSys.StreamerSkippedLogin(InstanceID);
                                        }
                                        else result = DialogResult.OK;  //they changed the settings or the streamer changed state already
                                    }
                                    // Unlike the user and code branch, only Username and Password
                                    // are copied here; ExtraField is left unchanged.
                                    if (result == DialogResult.OK)
                                    {
                                        Username = UserSiteInfo.Username;
                                        Password = UserSiteInfo.Password;
                                        if (MTLogging.Level(10) && MTSettings.IsDeveloper && MTSettings.IsDevEnvironment) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr}: {eventType}: OAUTH REFRESH TOKEN received 2: AccessToken={((StreamerScript as IOAuthStreamerScript).OAuthSession?.AccessToken?.Token is null ? "null" : "***")} AccessSecret (Refresh Token)={((StreamerScript as IOAuthStreamerScript).OAuthSession?.AccessToken?.TokenSecret is null ? "null" : "***")}", "~INF~");
                                    }
                                }
                                break;
                            // Token, Unsupported, Unknown, TokenHashCheck and any other type do
                            // nothing, so result stays Cancel and the login ends as aborted.
                            case SiteLoginType.Token:
                                break;
                            case SiteLoginType.Unsupported:
                                break;
                            case SiteLoginType.Unknown:
                                break;
                            case SiteLoginType.TokenHashCheck:
                                break;
                            default:
                                break;
                        }
                        // On success the streamer is paused, moved to LoginUp without raising
                        // StateChanged, and resumed unless the login happens inside the app.
                        if (result == DialogResult.OK)
                        {
                            Pause();
                            SetState(StreamerStates.LoginUp, false);
                            if(!InAppLogin) Resume();
                        }
                        else
                        {
                            // ErrorMsg and the prior state are captured first because the SetState
                            // call below overwrites both.
                            string failMsg = ErrorMsg;
                            StreamerStates oldState = State;
                            Pause();
                            // Set after the state change, which clears them on any state but
                            // InLogin, and before StateChanged is raised.
                            SetState(StreamerStates.LoginUp, false);
                            ErrorMsg = failMsg;
                            LoginAborted = true;
                            OnStateChanged(new StateChangedEventArgs(oldState, StreamerStates.LoginUp));
                        }
                        break;
                    }
                // A connect failure pauses the streamer and then moves it to ConnectionLost, which
                // also stamps _lastFailedRetryTime in SetState if the state actually changed.
                case StreamerNotify.LoginFailed:
                    {
                        if (!string.IsNullOrEmpty(StreamerScript.ErrorMessage)) MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, $"Failed to connect: StreamerID={StreamerID}, InstanceID={InstanceID} msg: {StreamerScript.ErrorMessage}", code: "STREAMER"));
                        ErrorMsg = $"Failed connect: {StreamerScript.ErrorMessage}";
                        Pause();
                        State = StreamerStates.ConnectionLost;
                        break;
                    }
                // LoginOK moves the streamer on to ConnectorSetup; most login types also resume a
                // streamer that was waiting for the login.
                case StreamerNotify.LoginOK:
                    {
                        if (MTSettings.CurrentApp.InShutdown) return;
                        // The login type is read again here, not carried over from the LoginNeeded
                        // handling.
                        switch (SiteConfig.GetLoginType(ForTrading))
                        {
                            case SiteLoginType.OAuth:
                                State = StreamerStates.ConnectorSetup;
                                if (Status == StreamerStatus.Waiting4Login) Resume();
                                break;
                            case SiteLoginType.OAuthRefresh:
                                //we have ended back at the streamer to connect after the login process, so connect to our refresh token to get an access token, otherwise, proceed as normal.
                                if (!string.IsNullOrWhiteSpace(UserSiteInfo.CK) && !string.IsNullOrWhiteSpace(UserSiteInfo.CS) && !string.IsNullOrWhiteSpace(UserSiteInfo.AS) && UserSiteInfo.AS != "NONE") //otherwise, we skip over as though we have no refresh token to angle from
                                {
                                    // sddf keeps the exchange result so it can be checked after
                                    // the credential updates.
                                    string sddf = null;
                                    string sw = UserSiteInfo.AT + UserSiteInfo.AS;
                                    StreamerStates stateseed2 = State;
                                    bool okstate = false, notsame = false;
                                    lock (_refreshOAuthTokenLock)
                                    {
                                        okstate = stateseed2 == State;
                                        notsame = sw != UserSiteInfo.AT + UserSiteInfo.AS;
                                        // Runs only when neither the state nor AT plus AS changed
                                        // since the snapshot; otherwise okstate or notsame carries
                                        // the outcome to the check below.
                                        if (okstate && !notsame)
                                        {
                                            IOAuthStreamerScript co = StreamerScript as IOAuthStreamerScript;
                                            sddf = co!.ExchangeRefreshTokenForAccessToken(co.OAuthSession, UserSiteInfo.AS);
                                            // The literal "FAILEDCONNECT" return is treated as a
                                            // connection failure: pause, ConnectionLost, and stop
                                            // before AT is cleared further down.
                                            if (sddf == "FAILEDCONNECT")
                                            {
                                                if (MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr}: OAUTH REFRESH TOKEN FAILEDCONNECT. Faulting out");
                                                ErrorMsg = "Failed connect: " + StreamerScript.ErrorMessage;
                                                Pause();
                                                State = StreamerStates.ConnectionLost;
                                                return; //abort process and retry in 45 seconds after a streamer reset
                                            }
                                            else if (!string.IsNullOrWhiteSpace(sddf) && co!.OAuthSession?.AccessToken is not null)
                                            {
                                                UserSiteInfo.AT = co.OAuthSession.AccessToken.Token;
                                                UserSiteInfo.AS = co.OAuthSession!.AccessToken.TokenSecret;
                                                notsame = true;
                                                UpdateValidatedPasswords();
                                            }
                                            if (MTLogging.Level(10) && MTSettings.IsDeveloper && MTSettings.IsDevEnvironment) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} for {ForStr}: {eventType}: OAUTH REFRESH TOKEN received 3: AccessToken={(co.OAuthSession.AccessToken == null ? "null" : "***")} AccessSecret (Refresh Token)={(co.OAuthSession.AccessToken == null ? "null" : "***")}", "~INF~");
                                        }
                                    }
                                    // True in two cases: a new token was just stored, or the
                                    // credentials changed on another thread before the lock was
                                    // taken; both restart the connection with the current tokens.
                                    if (okstate && notsame)
                                    {
                                        State = StreamerStates.ConnectorSetup;
                                        Start(false);
                                        return; //don't wipe out the access token as we use it above
                                    }
                                }
                                // Reached without usable refresh data, when the state changed
                                // meanwhile, or when the exchange gave a blank result or no token;
                                // unlike the other branches this path does not call Resume.
                                UserSiteInfo.AT = null; //if there were failed tries previously, then wipe out the access token
                                State = StreamerStates.ConnectorSetup;
                                break;
                            // User, Code and all other login types go straight to connector setup.
                            default:
                                State = StreamerStates.ConnectorSetup;
                                if (Status == StreamerStatus.Waiting4Login) Resume();
                                break;
                        }
                        break;
                    }
                // LoginRealUp reaches ConnectReady, where SetState may pin the site settings and
                // report the validated streamer; trading streamers also refresh their validated
                // passwords.
                case StreamerNotify.LoginRealUp:
                    {
                        State = StreamerStates.ConnectReady;
                        if (IsTrading) UpdateValidatedPasswords(true);
                        break;
                    }
                // HasConnected is set only here and cleared on LoginNeeded, so it tracks whether a
                // connect was requested since the last login prompt.
                case StreamerNotify.ConnectRequested:
                    {
                        HasConnected = true;
                        State = StreamerStates.Active;
                        break;
                    }
                // Faults keeps the times of recent faults in a sliding 60-second window; for
                // example, faults at 0 s, 20 s and 50 s reach three and drop the connection, while
                // faults at 0 s, 70 s and 80 s leave two, because the 0 s entry has expired by 70
                // s.
                case StreamerNotify.ConnectionFault:
                    {
                        Faults.Add(DateTime.Now);
                        // Entries are appended in time order, so stale ones are removed from the
                        // front until the first recent entry.
                        while (Faults.Count > 0 && Faults[0] < DateTime.Now.AddSeconds(-60))
                            Faults.RemoveAt(0);
                        // Three faults within the window stop automatic reconnects:
                        // ConnectionLost, the history is cleared, and the streamer is paused.
                        if (Faults.Count >= 3)
                        {
                            if (MTLogging.Level(1)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} faulted, {Faults.Count} faults, pausing", "~INF~");
                            State = StreamerStates.ConnectionLost;
                            Faults.Clear();
                            Pause();
                        }
                        else
                        {
                            if (MTLogging.Level(1)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} faulted, reconnecting fault #{Faults.Count}", "~INF~");
                            // Fewer faults only step the state back to ConnectReady, and only from
                            // a state ordered above it in the enum, so the script reconnects
                            // without a new login.
                            if (State > StreamerStates.ConnectReady) State = StreamerStates.ConnectReady;
                        }
                        break;
                    }
                // A successful connect clears the fault history, and an Active streamer is marked
                // ReconnectActive.
                case StreamerNotify.Connected:
                    {
                        if (MTLogging.Level(1)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} RECONNECTING, reconnecting. faults cleared", "~INF~");
                        Faults.Clear();
                        if (State == StreamerStates.Active) State = StreamerStates.ReconnectActive;
                        break;
                    }
            }
        }


        /// <summary>
        /// Resets the fault window, so the next three faults are counted from zero.
        /// </summary>
        public void ClearFaults()
        {
            Faults.Clear();
        }

        /// <summary>
        /// Reads the script's current message live, unlike ErrorMsg, which SetState clears on every
        /// state except InLogin.
        /// </summary>
        public string LastErrorMessage => StreamerScript.ErrorMessage;

        /// <summary>
        /// Load a streamer specific data file, using the file code to identify the content, fileCODE is CASE SENSITIVE, if the codes are the same for two different streamers
        /// it cannot be considered a difference.
        /// </summary>
        public object LoadDataFile(string fileCODE, Type dataType)
        {
            // The file is named sitedata_{StreamerID}_{fileCODE}.xml in the app data folder; for
            // StreamerID "A" and code "cfg" that is sitedata_A_cfg.xml.
            try
            {
                // A blank code, a missing file or any exception returns null, and exceptions are
                // logged, not thrown.
                if (string.IsNullOrWhiteSpace(fileCODE)) return null;
                string FFile = Path.Combine(MTSettings.AppDataPath, $"sitedata_{StreamerID}_{fileCODE}.xml");
                if (File.Exists(FFile))
                {
                    string data = File.ReadAllText(FFile);
                    // A null dataType or string returns the raw text; any other type is
                    // deserialized from it.
                    if (dataType is null || dataType == typeof(string)) return data;
                    return Serializer.Deserialize(dataType, data);
                }
            }
            catch (Exception err)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, err, "this.StreamerID - LoadDataFile: fileCODE=" + fileCODE);
            }
            return null;
        }
        public string[] LoadStringFile(string fname)
        {
            // Unlike LoadDataFile, fname is used as given relative to the app data folder, with no
            // streamer prefix or extension.
            string FFile = null;
            string[] data = new string[0];
            try
            {
                // The empty array is returned for a blank name, a missing file or a read error, so
                // callers never get null.
                if (string.IsNullOrWhiteSpace(fname)) return data;
                FFile = Path.Combine(MTSettings.AppDataPath, fname);
                if (File.Exists(FFile))
                {
                    return data = File.ReadAllLines(FFile);
                }
            }
            catch (Exception err)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, err, "this.StreamerID - LoadStringFile: fileCODE=" + FFile);
            }
            return data;
        }

        /// <summary>
        /// Save a streamer specific data file, using the file code to identify the content, fileCODE is CASE SENSITIVE, if the codes are the same for two different streamers
        /// it cannot be considered a difference.
        /// </summary>
        public void SaveDataFile(string fileCODE, object value)
        {
            // A null value writes nothing and leaves any existing file in place.
            if (value is null) return;
            try
            {
                string FFile = Path.Combine(MTSettings.AppDataPath, $"sitedata_{StreamerID}_{fileCODE}.xml");

                string data = null;
                // Strings are written verbatim, matching LoadDataFile returning raw text for
                // string or null types; other values go through Serializer.
                if (value is string s) data = s;
                else data = Serializer.Serialize(value, false, false);
                // WriteAllText replaces any existing file with the same code; failures are logged,
                // not thrown.
                File.WriteAllText(FFile, data);
                return;
            }
            catch (Exception err)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, err, "this.StreamerID - SaveDataFile: fileCODE=" + fileCODE);
            }
            return;
        }
        /// <summary>
        /// Passes the raw record straight to the script and returns its result.
        /// </summary>
        public bool DEBUG_InjectStreamRecord(byte[] value)
        {
            return StreamerScript.DEBUG_InjectStreamRecord(value);
        }

        public void DEBUG_Break()
        {
            StreamerScript.DEBUG_Break();
        }

        /// <summary>
        /// name of the streamer instance, defaulting to StreamerID when _name is not set. 
        /// </summary>
        public string Name
        {
            get
            {
                // A blank or whitespace-only _name falls back to StreamerID, so Name is non-empty
                // whenever StreamerID is.
                if (string.IsNullOrWhiteSpace(_name))
                {
                    return StreamerID;
                }
                return _name;
            }
            private set => _name = value;
        }

        public bool ForShare { get; private set; }
        public bool ForQuotes { get; private set; }
        /// <summary>
        /// Trading and quotes are exclusive: a streamer that is not for quotes is always treated as
        /// for trading.
        /// </summary>
        public bool ForTrading => !ForQuotes;
        public string ForStr => ForQuotes ? "QUOTES" : "TRADING";
        public SmartSourcePriority SmartPriority => UserSiteInfo.SmartPriority;
        /// <summary>
        /// Outside code can only read the state; the private setter goes through SetState and
        /// always raises StateChanged.
        /// </summary>
        public StreamerStates State
        {
            get => _state;
            private set => SetState(value);
        }
        private void SetState(StreamerStates value, bool Notify = true)
        {
            if (MTLogging.Level(10) && _state != value) Trace.WriteLine($"STREAMER STATE Changing StreamerID={StreamerID}, InstanceID={InstanceID}, from {_state} to {value}", StreamerID);
            // Moving to ReconnectActive from ConnectionLost while paused is only logged with a
            // stack trace; the assignment below still happens.
            if(value == StreamerStates.ReconnectActive && State == StreamerStates.ConnectionLost && Status == StreamerStatus.Paused)
            {
                if (MTLogging.Level(10) && _state != value) Trace.WriteLine($"STREAMER STATE SETTING to IDLE while PAUSED!!!!! . Stack:\r\n{MiscUtil.StackTrace}", StreamerID);
            }
            // The old state is read before _state is written so the transition checks and the
            // event see both values.
            StreamerStates oldstate = State;
            _state = value;
            // Every state except InLogin clears ErrorMsg and LoginAborted; callers that need them
            // afterwards must set them again after this call.
            if (_state != StreamerStates.InLogin)
            {
                ErrorMsg = ""; //clean up the error message on non-login states
                LoginAborted = false;
                // The retry time is stamped in UTC ticks only when the state actually changes into
                // ConnectionLost, so repeated ConnectionLost writes do not push the retry time
                // back.
                if (oldstate != value && value == StreamerStates.ConnectionLost) _lastFailedRetryTime = DateTime.UtcNow.Ticks;
            }
            // ConnectReady pins the site settings for every login type except User.
            if (_state == StreamerStates.ConnectReady)
            {
                if (SiteConfig.GetLoginType(ForTrading) != SiteLoginType.User) UserSiteInfo.Pinned = true;
                // Only an upward move into ConnectReady, by enum order, reports the streamer as
                // validated, not a step down from Active after a fault.
                if (oldstate < _state)
                {
                    bool nodemonew = false;
                    switch (SiteConfig.GetLoginType(ForTrading))
                    {
                        case SiteLoginType.OAuth:
                        case SiteLoginType.OAuthRefresh:
                            // For OAuth types an empty or null account list sets nodemonew to true
                            // before the validated streamer is reported.
                            List<KeyVal> accs = GetAccounts(true);
                            nodemonew = (accs == null || accs.Count == 0);
                            break;
                        default:
                            break;
                    }
                    // a data login may be offered for trading; a trading streamer's login is a trade login already
                    if (MTSettings.IsUserLoaded && ForQuotes) MTSettings.CurrentApp.UpdateValidatedStreamers(InstanceID, nodemonew);
                }
            }
            // For trading streamers, a drop into ConnectionLost, ShutDown or LoginUp flushes
            // pending trade commands so none waits on a dead connection.
            if (IsTrading)
            {
                bool notify = false;
                bool notifyquote = false;
                switch (value)
                {
                    case StreamerStates.ConnectionLost:
                    case StreamerStates.ShutDown:
                    case StreamerStates.LoginUp:
                        switch (oldstate)
                        {
                            case StreamerStates.InLogin:
                            case StreamerStates.Active:
                            case StreamerStates.ConnectReady:
                                notify = true;
                                break;
                            // From ReconnectActive the flush happens only when a trading stream is
                            // required, and then notifyquote is passed to the flush as well.
                            case StreamerStates.ReconnectActive: //didn't reconnect and failed? We must notify because may have tried again?
                                if (ForTrading && TradeStreamRequired())
                                {
                                    notify = true;
                                    notifyquote = true;
                                }
                                break;
                            case StreamerStates.Offline:
                                break;
                            default:


                                break;
                        }
                        // Each flushed command is reported to the trade manager as failed, with a
                        // message naming the display ID and the new state.
                        if (notify)
                        {
                            TradeCommandLog($"STREAMER STATE CHANGE from {oldstate} to {value} - Flushing all Trade Commands");
                            List<ITradeCommand> reqs = TradeCommandFlush(notifyquote);
                            string msg = $"Connection to {StreamerIDDisplay} has failed: {value}";
                            foreach (ITradeCommand req in reqs)
                            {
                                // Commands whose target account exists and does not allow trading
                                // are still flushed but get no notification.
                                if (UserSiteInfo is TradeSettingsUser tsu && tsu.GetAccount(req.TargetAccountID) is { } acc && !TradeAccount.AllowTrading(acc)) continue;
                                TradeCmdNotifyEventArgs e = new(req, false, msg);
                                MTTradeManager.Current.NotifyCommandCompleted(StreamerID, e);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // Callers pass Notify as false to raise StateChanged themselves later, as the aborted
            // login path does after setting ErrorMsg.
            if (Notify) OnStateChanged(new StateChangedEventArgs(oldstate, value));
        }
        /// <summary>
        /// Set only by the aborted login path and cleared by any state change other than InLogin.
        /// </summary>
        public bool LoginAborted { get; private set; }

        /// <summary>
        /// The change is checked and applied under _statusLock, so StatusChanged is raised once for
        /// each real change and never for a repeated value.
        /// </summary>
        public StreamerStatus Status
        {
            get => _status;
            private set
            {
                lock (_statusLock)
                {
                    if (_status != value)
                    {
                        StreamerStatus oldstatus = _status;
                        if (MTLogging.Level(10)) Trace.WriteLine($"STREAMER STATUS Changing StreamerID={StreamerID}, InstanceID={InstanceID}, from {_status} to {value}", StreamerID);
                        _status = value;
                        OnStatusChanged(new StatusChangedEventArgs(oldstatus, value));
                    }
                }
            }
        }
        /// <summary>
        /// Cleared on LoginNeeded and set on ConnectRequested.
        /// </summary>
        public bool HasConnected { get; set; }
        public bool LoginLockedOut => StreamerScript.LoginLockedOut;
        public long InstanceID => _instanceID;
        public string StreamerID { get; private set; }
        public string StreamerIDDisplay => SiteConfig.IDDisplay;
        public string Username { get; set; }
        public string Password { get; set; }

        public string ExtraField { get; set; }
        /// <summary>
        /// The live site settings object; ScriptNotify copies its credentials into Username,
        /// Password and ExtraField only after a confirmed login.
        /// </summary>
        public SiteSettingsUser UserSiteInfo { get; private set; }

        /// <summary>
        /// Holds the last login or connect failure text; SetState clears it on every state except
        /// InLogin.
        /// </summary>
        public string ErrorMsg { get; private set; }
        public Type ScriptClass { get; private set; }



        /// <summary>
        /// Read through reflection each time, from a public static AlwaysSavePasswordREF property
        /// on the script class or its base classes.
        /// </summary>
        public bool AlwaysSavePassword => GetAlwaysSavePassword(ScriptClass);
        public static bool GetAlwaysSavePassword(Type ScriptClass)
        {
            // No class, no such property, or a value that is not a bool all give false.
            if (ScriptClass is null) return false;
            if (ScriptClass.GetProperty("AlwaysSavePasswordREF", BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public) is PropertyInfo pi)
            {
                // The property is static, so the object passed to GetValue is ignored.
                object value = pi.GetValue(ScriptClass, null);
                if (value is bool d) return d;
            }
            return false;
        }

        /// <summary>
        /// Uses the script instance's public CustomLoginInstructions property when it returns a
        /// string; anything else gives null.
        /// </summary>
        public string CustomLoginInstructions => (GetScriptProperty("CustomLoginInstructions") is string l) ? l : null;



        public TradeScriptFlags TradeFlags
        {
            // Only classes implementing ITradeStreamerScript are checked; the static value is
            // unboxed directly, and any other class gives None.
            get
            { //these values are cached from the attribute but can be manually controlled as readonly dynamic properties in the scripts! 
                if (ScriptClass.Implements(typeof(ITradeStreamerScript)))
                {
                    if (ScriptClass.GetProperty(nameof(ITradeStreamerScript.TradeFlagsREF), BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public) is PropertyInfo pi)
                    {
                        return (TradeScriptFlags)pi.GetValue(ScriptClass, null);
                    }
                }
                return TradeScriptFlags.None;
            }
        }
        /// <summary>
        /// Delegates directly to the script, so the limit can differ by subscription type.
        /// </summary>
        public int GetMaxConcurrentSymbols(StreamerSymbolSubType subType)
        {
            return StreamerScript.GetMaxConcurrentSymbols(subType);
        }

        /// <summary>
        /// Get the value of a public instance property of the script by name
        /// </summary>
        public object GetScriptProperty(string name)
        {
            // Looks up public instance properties, including inherited ones; a null script, a
            // missing or write-only property, or a throwing getter (logged) all return null.
            try
            {
                if (StreamerScript is null) return null;
                PropertyInfo pi = StreamerScript.GetType().GetProperty(name, BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);
                if (pi == null || !pi.CanRead) return null;
                object value = pi.GetValue(StreamerScript, null);
                return value;
            }
            catch (Exception err)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, err, StreamerID);
            }
            return null;
        }




        /// <summary>
        /// Get the timeframe of the streamer updates
        /// </summary>
        public TimeFrame StreamerTimeframe
        {
            get
            {
                // Null when no script is loaded.
                if (null == StreamerScript) return null;
                return StreamerScript.StreamerTimeframe;
            }
        }

        /// <summary>
        /// Based on the runtime type of the script object, so it changes if the script object is
        /// replaced.
        /// </summary>
        public bool IsSnapshot => StreamerScript is ISnapshotStreamerScript;
        public StreamerSymbolSubTypeFlags SupportedSnapTypes
        {
            get
            {
                if (!IsSnapshot) return StreamerSymbolSubTypeFlags.None;
                return (StreamerScript as ISnapshotStreamerScript).SupportedSnapTypes;
            }
        }
        public int GetFixedRefreshInterval(StreamerSymbolSubType subType)
        {
            // Non-snapshot scripts report 0.
            return (StreamerScript as ISnapshotStreamerScript)?.GetFixedRefreshInterval(subType) ?? 0;
        }
        /// <summary>
        /// Both flags default to true when there is no script or the script does not implement
        /// IL2StreamerScript.
        /// </summary>
        public bool UseSeparateL1SubWithL2 => StreamerScript is null || StreamerScript is not IL2StreamerScript || (StreamerScript as IL2StreamerScript).UseSeparateL1SubWithL2;
        public bool AllowDOMCustPriceInc => StreamerScript is null || StreamerScript is not IL2StreamerScript || (StreamerScript as IL2StreamerScript).AllowDOMCustPriceInc;
        /// <summary>
        /// Null unless the script implements IL1StreamerScript.
        /// </summary>
        public MTIndexSiteSupportedList IndexSiteSupportedList => StreamerScript is IL1StreamerScript l1 ? l1.IndexSiteSupportedList : null;

        public event StateChangedHandler StateChanged;


        /// <summary>
        /// Handlers run synchronously on the thread that changed the state, before SetState
        /// returns.
        /// </summary>
        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }


        public event StatusChangedHandler StatusChanged;

        /// <summary>
        /// The handler delegate is captured once and passed as task state, so handlers run on a
        /// separate task, and two quick status changes may be handled in either order.
        /// </summary>
        protected virtual void OnStatusChanged(StatusChangedEventArgs e)
        {
            if (StatusChanged is StatusChangedHandler o)
            {
                Task.Factory.StartNew((passedEvent) =>
                {
                    ((StatusChangedHandler)passedEvent).Invoke(this, e);
                }, o).LogExceptions();
            }
        }

        public event SymbolListChangedHandler SymbolListChanged;
        /// <summary>
        /// called when the symbol subscription list changes
        /// </summary>
        protected void OnSymbolListChanged(EventArgs e) => SymbolListChanged?.Invoke(this, e);
        /// <summary>
        /// handle the script object symbol list changing
        /// </summary>
        private void _symlist_ListChanged(object sender, EventArgs e)
        {
            OnSymbolListChanged(e);
        }
    }
}
