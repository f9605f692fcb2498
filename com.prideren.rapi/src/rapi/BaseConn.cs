using System;
using System.Globalization;
using System.Diagnostics;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using com.prideren.omne;
using com.prideren.omne.om;
using com.prideren.omne.ose;
using com.prideren.omne.omnechannel;

namespace com.prideren.rapi
{
  /// <summary>
  /// Internal class designed to support per-connection customizations.
  /// </summary>
  internal abstract class BaseConn
  {
    /// <summary>
    /// Description of this connection.
    /// </summary>
    /// <returns>String for print out..</returns>
    public abstract string Description();

    /// <summary>
    /// ConnectionId of this connection.
    /// </summary>
    public abstract ConnectionId ConnectionId {get;} 

    /// <summary>
    /// Engine object associated with this connection.
    /// </summary>
    public REngine Engine {
      get {return PRO_oEngine;}
    }
    /// <summary>
    /// Asascociated Connect Point.
    /// </summary>
    public string CnnctPt {
      get {return PRI_sCnnctPt;}
    }
    /// <summary>
    /// Cxn State
    /// </summary>
    public ConnState ConnState {
      get {return PRI_eConnState;}
    }
    /// <summary>
    /// Environment for connection - default is "system".
    /// </summary>
    public string EnvironmentKey {
      get {return PRI_sEnvironmentKey;}
    }
    /// <summary>
    /// Service ID for Futures Clearing Merchant values.
    /// </summary>
    public string FcmId {
      get {return PRI_sFcmId;}
      set {PRI_sFcmId = value;}
    }
    /// <summary>
    /// Introducing Broker Id.
    /// </summary>
    public string IbId {
      get {return PRI_sIbId;}
      set {PRI_sIbId = value;}
    }
    /// <summary>
    /// Underlying OmneStreamEngine instance.
    /// </summary>
    public OmneStreamEngine Ose
    {
      get { return PRO_oOse; }
    }
    /// <summary>
    /// Callbacks to user instance.
    /// </summary>
    public RCallbacks Callbacks
    {
      get { return PRO_oCallbacks; }
      set { PRO_oCallbacks = value; }
    }
    /// <summary>
    /// Welteno password.
    /// </summary>
    public string Password
    {
      get { return PRI_sPassword; }
      set { PRI_sPassword = value; }
    }
    /// <summary>
    /// Welteno user.
    /// </summary>
    public string User
    {
      get { return PRI_sUser; }
      set { PRI_sUser = value; }
    }
    /// <summary>
    /// Welteno user type, e.g. 3.
    /// </summary>
    public string UserType
    {
      get { return PRI_sUserType; }
      set { PRI_sUserType = value; }
    }

    /// <summary>
    /// Single Constructor for BaseConn class.
    /// </summary>
    /// <param name="oEngine">Parent Engine object.</param>
    /// <param name="sName">Name of this object - for diagnostics.</param>
    public BaseConn(REngine oEngine, string sName)
    {
      if (oEngine == null || sName == null)
        throw OMErrors.OMcreate((int) OMError.OM_IOR_E_SNULL, this, "constructor");
      init(oEngine, sName);
    }

    /// <summary>
    /// Prints out a description of this BaseConn object.
    /// </summary>
    /// <param name="sb">StringBuilder to add description to.</param>
    public virtual void DisplayInfo(StringBuilder sb)
    {
      const string sFormat = "{0,17} : {1}\n";

      sb.AppendFormat(sFormat, "name", PRI_sName);
      sb.AppendFormat(sFormat, "environment key", PRI_sEnvironmentKey);
      sb.AppendFormat(sFormat, "connect point", PRI_sCnnctPt);
      sb.AppendFormat(sFormat, "proxy", PRI_sProxy);
      sb.AppendFormat(sFormat, "heartbeat freq", 
                          PRI_lHeartbeatFreq.ToString(CultureInfo.InvariantCulture));
      string sEncodeString = Utils.getEncodingString(PRI_iEncoding, PRI_bSecure);
      sb.AppendFormat(sFormat, "encoding", 
                          sEncodeString + " (" + 
                          PRI_iEncoding.ToString(CultureInfo.InvariantCulture) + ")");
      sb.AppendFormat(sFormat, "init recover freq", 
                          PRI_iInitRecoverFreq.ToString(CultureInfo.InvariantCulture));
      sb.AppendFormat(sFormat, "cur recover freq", 
                          PRI_iRecoverFreq.ToString(CultureInfo.InvariantCulture));
      sb.AppendFormat(sFormat, "connection state", PRI_eConnState);
      sb.AppendFormat(sFormat, "user", PRI_sUser);
      sb.AppendFormat(sFormat, "user type", PRI_sUserType);
      sb.AppendFormat(sFormat, "fcm id", PRI_sFcmId);
      sb.AppendFormat(sFormat, "ib id", PRI_sIbId);
      sb.AppendFormat(sFormat, "login session id", PRI_sLoginSessionId);
      sb.AppendFormat(sFormat, "login rp code",
                          PRI_iLoginRpCode.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Initialize most data.
    /// </summary>
    /// <param name="oEngine">Engine object.</param>
    /// <param name="sName">Name of this instance.</param>
    protected internal void init(REngine oEngine, string sName)
    {
      PRO_oEngine = oEngine;
      PRI_sName = sName;
      PRI_sEnvironmentKey = "system";

      PRI_oStethoscope = new Stethoscope(this);
      PRI_oConnListener = new ConnListener(this);
      PRI_eConnState = ConnState.NotLoggedIn;

      PRI_iInitRecoverFreq = 0;
      PRI_iRecoverFreq = 0;

      PRI_oLoginWatchCb = new LoginWatchCb(this);
      PRI_oLogoutWatchCb = new LogoutWatchCb(this);
      PRI_iLoginRpCode = (int) OMError.OM_S_SUCCESS;

      PRI_lSeqNum = 0;
      PRO_oLoginInfoRqCb = new LoginInfoRqCb(this);
      PRO_oPriceRefDataRqCb = new PriceRefDataRqCb(this);
      PRO_oPriceRefDataWatchCb = new PriceRefDataWatchCb(this);
      PRO_oTstDefRqCb = new TstDefRqCb(this);
    }

    /// <summary>
    /// Invoke RAPI alert callback, with specified AlertInfo object.
    /// </summary>
    /// <param name="oInfo">AlertInfo object to send to the callback.</param>
    public virtual void invokeAlertCb(AlertInfo oInfo)
    {
      if (PRO_oCallbacks != null)
      {
        PRO_oEngine.invokeAlertCb(PRO_oCallbacks, oInfo);
        return;
      }
      PRO_oEngine.invokeAlertCb(oInfo);
    }

    /// <summary>
    /// Connection closed abruptly.  Invoke callback if one; otherwise
    /// do "standard" processing.
    /// </summary>
    public virtual void connBroken()
    {
      manageConnState(ConnEvent.ConnBroken);
      // Invoke Alert Callback
      AlertInfo oInfo = new AlertInfo();

      oInfo.Exchange = null;
      oInfo.Symbol = null;
      oInfo.ConnectionId = this.ConnectionId;
      oInfo.RpCode = (int) OMError.OM_S_SUCCESS;
      oInfo.AlertType = AlertType.ConnectionBroken;
      oInfo.Message = this.Description() + " Broken";
      
      invokeAlertCb(oInfo);
    }

    /// <summary>
    /// Connection closed pleasantly.  Invoke callback if one; otherwise
    /// do "standard" processing.
    /// </summary>
    public virtual void connClosed()
    {
      manageConnState(ConnEvent.ConnClosed);
      // Invoke Alert Callback
      AlertInfo oInfo = new AlertInfo();

      oInfo.Exchange = null;
      oInfo.Symbol = null;
      oInfo.ConnectionId = this.ConnectionId;
      oInfo.RpCode = (int) OMError.OM_S_SUCCESS;
      oInfo.AlertType = AlertType.ConnectionClosed;
      oInfo.Message = this.Description() + " Closed";
      
      invokeAlertCb(oInfo);
    }

    /// <summary>
    /// Connection opened.  Invoke callback if one; otherwise
    /// do "standard" processing.
    /// </summary>
    public virtual void connOpened()
    {
      logDeviceInfo();

      // Invoke Alert Callback
      AlertInfo oInfo = new AlertInfo();

      oInfo.Exchange = null;
      oInfo.Symbol = null;
      oInfo.ConnectionId = this.ConnectionId;
      oInfo.RpCode = (int) OMError.OM_S_SUCCESS;
      oInfo.AlertType = AlertType.ConnectionOpened;
      oInfo.Message = this.Description() + " Opened";
      
      invokeAlertCb(oInfo);
    }

    /// <summary>
    /// Quiet Channel.  Invoke callback if one; otherwise
    /// do "standard" processing.
    /// </summary>
    /// <param name="lLastMsgRcvd">number of msecs since last msg.</param>
    /// <param name="oChannel">OmneChannel instance.</param>
    /// <param name="oContext">User context object.</param>
    public void quietChannel(long lLastMsgRcvd, OmneChannel oChannel, 
                             Object oContext)
    {
      // Invoke Alert Callback
      AlertInfo oInfo = new AlertInfo();

      oInfo.Exchange = null;
      oInfo.Symbol = null;
      oInfo.ConnectionId = this.ConnectionId;
      oInfo.RpCode = (int) OMError.OM_S_SUCCESS;
      oInfo.AlertType = AlertType.QuietHeartbeat;
      oInfo.Message = this.Description() + 
                      " - Heartbeat has been quiet for " +
                      (lLastMsgRcvd / 1000) + " seconds.";
      invokeAlertCb(oInfo);
    }

    /// <summary>
    /// Ask if it is ok to proceed.  Returns true if it is ok to proceed.
    /// False if not. If it returns false, do not proceed and
    /// return immediately.  Should be used in all callbacks.
    /// </summary>
    /// <param name="bRendezvous">true - rendezvous.</param>
    /// <param name="bStrict">boolean to decide if run() has to be called.</param>
    /// <param name="iCodeIn">returns thread confinement error code.</param>
    /// <returns>True if API is ready to process.</returns>
    public virtual bool okToProceed(Boolean bRendezvous, Boolean bStrict, 
                                    out int iCodeIn)
    {
      return PRO_oEngine.okToProceed(bRendezvous, bStrict, out iCodeIn);
    }

    /// <summary>
    /// Tell AP that it is done proceeding after a callback.
    /// </summary>
    public virtual void doneProceeding()
    {
      PRO_oEngine.doneProceeding();
    }

    /// <summary>
    /// Perform logout.  Called from ConnListener.
    /// </summary>
    public virtual void sessionLogout()
    {
        try
        {
      PRO_oEngine.logout();
    }
        catch (OMException e)
        {
          int iCode = e.OMgetLastError();
          switch (iCode)
          {
            case (int)WeltenoErrors.EC_RAPI_A_LOGOUT_RECURSE:
              PRO_oEngine.LogoutAsap = true;
              break;
            case (int)WeltenoErrors.EC_RAPI_E_NO_ENGINE:
            case (int)WeltenoErrors.EC_RAPI_E_NOT_CONCURRENT:
            case (int)WeltenoErrors.EC_RAPI_E_ALREADY_LOGOUT:
              break;
            default:
              throw;
          }
        }
      }

    /// <summary>
    /// Manage an associated VT in a connection-specific way.  
    /// All connections must have an associated VT to work.
    /// </summary>
    /// <param name="eEvent">Event describing state change.</param>
    public virtual void manageSession(ConnEvent eEvent)
    {
      // Basic RAPI connection -- no associated VT
      PRO_oEngine.manageSession();
    }

    /// <summary>
    /// This must be called to begin a connection.  <br/>
    /// This will create a connection to the appropriate Welteno gateway.<br/>
    /// It will login into that gateway and pass back any pertinent Alerts that
    /// pertain to login activities.<br/><br/>
    /// Once the session is established (State = LoggedIn), the user should
    /// request product and system based information.  When that information
    /// is received by the RApiPlus Engine instance, it will call your
    /// user defined callbacks with the updated data.
    /// </summary>
    public void login(string sEnvironmentKey, string sUser, 
                             string sPassword, string sCnnctPt, string sProxy,
                             int iEncoding, Boolean bConvertEncodingToAscii)
    {
      manageConnState(ConnEvent.LoginEnter);

      PRI_bSecure = false;

      PRI_bQueued = true;
      PRI_iFlowControl = 2;
      PRI_sCertName = PRO_oEngine.CertName;
      PRI_lMemThreshold = 0;

      if (!String.IsNullOrEmpty(sEnvironmentKey))
        PRI_sEnvironmentKey = sEnvironmentKey;
      else
        PRI_sEnvironmentKey = "system";

      PRI_sCnnctPt = sCnnctPt;
      PRI_sProxy = sProxy;
      PRI_iEncoding = iEncoding;

      String oHbStr = 
        OMMisc.OMgetEnv(PRI_sEnvironmentKey, "RAPI_HEARTBEAT_FREQ_MILLISECS");
      if (String.IsNullOrEmpty(oHbStr) ||
          !Utils.TryParseInt64(oHbStr, out PRI_lHeartbeatFreq))
          PRI_lHeartbeatFreq = 40000L;

      String oInitStr =
        OMMisc.OMgetEnv(PRI_sEnvironmentKey, "RAPI_INIT_RECOVER_FREQ_MILLISECS");
      if (String.IsNullOrEmpty(oInitStr) ||
          !Utils.TryParseInt32(oInitStr, out PRI_iInitRecoverFreq))
          PRI_iInitRecoverFreq = 100;

      String oRecStr =
        OMMisc.OMgetEnv(PRI_sEnvironmentKey, "RAPI_RECOVER_FREQ_MILLISECS");
      if (String.IsNullOrEmpty(oRecStr) ||
          !Utils.TryParseInt32(oRecStr, out PRI_iRecoverFreq))
          PRI_iRecoverFreq = 5021;

      try
      {
        PRO_oOse = new OmneStreamEngine(
                       PRO_oEngine.OMNEVerse, 
                       PRI_sName,
                       PRI_bSecure,
                       false,   //serverMode
                       null,    //host not meaningful for client
                       PRI_sCertName,
                       PRI_sProxy,
                       PRI_sCnnctPt,
                       PRI_sEnvironmentKey,
                       PRI_bQueued,
                       PRI_iFlowControl,
                       PRI_iEncoding,
                       PRI_lMemThreshold,
                       false
                       );

        PRO_oOse.setConnectionListener(PRI_oConnListener);
        PRO_oOse.enableHeartbeat(PRI_oStethoscope, PRI_lHeartbeatFreq);

        OmneChannel oChannel = PRO_oOse.getOmneChannel();
        oChannel.setInitRecoverFreq(PRI_iInitRecoverFreq);
        oChannel.setRecoverFreq(PRI_iRecoverFreq);

        addLoginWatch(sUser, sPassword);
        addLogoutWatch();
        preStart();
        PRO_oEngine.log("Ose::start() : in (" + this.ConnectionId + ")",
                            TraceEventType.Information);
        PRO_oOse.start();
        PRO_oEngine.log("Ose::start() : out (" + this.ConnectionId + ")",
                            TraceEventType.Information);
        manageConnState(ConnEvent.LoginExitOk);
      }
      catch (Exception e)
      {
        // Something went wrong -- get ready to go away.
        PRO_oEngine.log("BaseConn::login() : exception " + e.GetType()
                                   + " : " + e.Message + 
                                   " : " + e.StackTrace, 
                                   TraceEventType.Error);
        manageConnState(ConnEvent.LoginExitNotOk);
      }
    }

    /// <summary>
     /// This invokes the logout sequence.  
     /// It causes the RApiPlus.Engine to cleanup the connection and
    /// invoke any cleanup that's appropriate.
    /// As a result, all of your subscriptions will end and their final 
    /// states will stay in your callbacks.
    /// </summary>
    public virtual void logout()
    {
      manageConnState(ConnEvent.LogoutEnter);

      OmneStreamEngine oTempOse = PRO_oOse;
      PRI_oLogoutWatch = null;
      PRI_oLoginWatch = null;
      PRO_oOse = null;

      try
      {
        if (oTempOse != null)
        {
          PRO_oEngine.log("Ose::stop() : in (" + this.ConnectionId + ")",
                            TraceEventType.Information);
            oTempOse.stop();
          PRO_oEngine.log("Ose::stop() : out (" + this.ConnectionId + ")",
                            TraceEventType.Information);
        }
        manageConnState(ConnEvent.LogoutExitOk);
      }
      catch (Exception)
      {
        manageConnState(ConnEvent.LogoutExitNotOk);
        throw;
      }
      finally
      {
        postStop();
      }
    }

    /// <summary>
    /// Add Login watch -- happens automatically during login.
    /// </summary>
    /// <param name="sUser">User id.</param>
    /// <param name="sPassword">User's password.</param>
    protected virtual void addLoginWatch(String sUser, String sPassword)
    {
      List<Int32> oFieldList = new List<Int32>();

      List<String> oDataList = new List<String>();

      PRI_sUser = sUser;
      PRI_sPassword = sPassword;

      oFieldList.Add(31003);
      oDataList.Add(PRI_sUser);

      oFieldList.Add(30004);
      oDataList.Add(Utils.EncryptDataToMd5HashAndFormat(PRI_sPassword,
                                                        "X2", "-"));

      String sUserName = 
      OMMisc.OMgetEnv(PRI_sEnvironmentKey, "USERNAME");
      if (String.IsNullOrEmpty(sUserName))
        sUserName = "n/a";
      oFieldList.Add(54272);
      oDataList.Add(sUserName);

      oFieldList.Add(20013);
      oDataList.Add(PRO_oEngine.HostName);

      oFieldList.Add(44020);
      oDataList.Add(PRO_oEngine.OsName);

      oFieldList.Add(44021);
      oDataList.Add(PRO_oEngine.OsVersion);

      oFieldList.Add(30007);
      oDataList.Add(Constants.RAPI_NAME);

      oFieldList.Add(31805);
      oDataList.Add(Constants.RAPI_VERSION);

      oFieldList.Add(49078);
      oDataList.Add("YOUR_API_HANDSHAKE");

      oFieldList.Add(30002);
      oDataList.Add(PRO_oEngine.AppName);

      oFieldList.Add(31804);
      oDataList.Add(PRO_oEngine.AppVersion);

      oFieldList.Add(49074);
      oDataList.Add(PRO_oEngine.AppMd5);

      buildLoginSessionId();
      oFieldList.Add(54034);
      oDataList.Add(PRI_sLoginSessionId);

      IList oMacList = OMMisc.OMgetMacAddrList();
      for (int i = 0; i < oMacList.Count; i++)
      {
        oFieldList.Add(44108);
        oDataList.Add((String)oMacList[i]);
      }

      addToLoginRq(oFieldList, oDataList);

      Int32[] iFields = oFieldList.ToArray();
      String[] sValues = oDataList.ToArray();

      PRI_oLoginRqInfo =
        PRO_oOse.addRqInfo(iFields, Constants.LOGIN_RQ);

      PRI_oLoginWatch =
        PRO_oOse.addWatch(PRI_oLoginRqInfo, sValues,
                          1, 
                          PRI_oLoginWatchCb, null, false, true);
    }

    protected virtual void addToLoginRq(List<Int32> oFieldList, 
                                        List<String> oDataList)
    {
    }

    /// <summary>
    /// Create a login session ID.
    /// </summary>
    private void buildLoginSessionId()
    {
      String oHostName = PRO_oEngine.HostName;
      int iManagedThreadId = Thread.CurrentThread.ManagedThreadId;
      String sUniqueName = PRO_oEngine.OMNEVerse.OMgetUniqueName();
      int iEpochSeconds;
      int iMilliSeconds;
      Utils.getTimestamp(out iEpochSeconds, out iMilliSeconds);

      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("{0}-{1}-{2}-{3}.{4:000000}", oHostName,
                      iManagedThreadId.ToString(), sUniqueName,
                      iEpochSeconds, iMilliSeconds);

      PRI_sLoginSessionId = sb.ToString();

      PRI_sLoginSessionId = 
      Utils.EncryptDataToMd5HashAndFormat(sb.ToString(), "x2", String.Empty);
    }

    /// <summary>
    ///  Handle connection state changes.
    /// </summary>
    /// <param name="eEvent">Current event.</param>
    private void manageConnState(ConnEvent eEvent)
    {
        int iState;
      int i = 10000;

      int[,] connStateMachine = {
        {1, 0, 0, 0, 0, 0, 0},
        {0, 2, 2, 3, 4, 0, 0},
        {0, 3, 3, 3, 3, 0, 0},
        {5, 0, 5, 5, 5, 0, 5},
        {0, 5, 2, 3, 4, 0, 6},
        {0, 5, 2, 3, 4, 6, 6},
        {0, 1, 2, 3, 4, 5, 6},
        {0, 0, 0, 0, 0, 0, 0},
        {2, 2, 2, 3, 2, 5, 6},
        {0, 1, 2, 3, 4, 5, 6},
        {4, 4, 4, 4, 4, 5, 4},
        {3, 3, 3, 3, 3, 5, 6},
        {0, 1, 2, 3, 4, 5, 6}

        //not_inited, logging_in, logged_in, closing, closed, 
        //login_failed, logout_failed
      };

      int[,] connStateMachine2;
      connStateMachine2 = connStateMachine;

      connStateMachine2[0, 1] = i + 10;
      connStateMachine2[0, 2] = i + 10;
      connStateMachine2[0, 3] = i + 9;
      connStateMachine2[0, 4] = i + 8;
      connStateMachine2[0, 5] = i + 9;
      connStateMachine2[0, 6] = i + 9;

      connStateMachine2[1, 0] = i + 31;
      connStateMachine2[1, 5] = i + 31;
      connStateMachine2[1, 6] = i + 31;

      connStateMachine2[2, 0] = i + 31;
      connStateMachine2[2, 5] = i + 31;
      connStateMachine2[2, 6] = i + 31;

      connStateMachine2[3, 1] = i + 9;
      connStateMachine2[3, 5] = i + 9;

      lock(this)
      {
        iState = connStateMachine2[(int) eEvent, 
                              (int) PRI_eConnState];
        if (iState > i)
        {

          PRO_oEngine.log("BaseConn::manageConnState() : " +
              Description() + " state : " + PRI_eConnState +
              " event : " + eEvent + " error : " +
              (iState - i), TraceEventType.Error);
          throw OMErrors.OMcreate((iState - i), this,
                                   "manageConnState");
        }

        PRI_eConnState = (ConnState) iState;
      }

      if (PRI_eConnState == ConnState.NotLoggedIn || 
          PRI_eConnState == ConnState.LoggedIn ||
          PRI_eConnState == ConnState.LoginFailed ||
          PRI_eConnState == ConnState.LogoutFailed)
      {
        // Manage my associated VT.
        manageSession(eEvent);
      }
    }

    /// <summary>
    /// Add Logout watch -- happens automatically.
    /// </summary>
    protected void addLogoutWatch()
    {
      List<Int32> oFieldList = new List<Int32>();

      List<String> oDataList = new List<String>();

      oFieldList.Add(31003);
      oDataList.Add(PRI_sUser);

      oFieldList.Add(54342);
      oDataList.Add(String.Empty);

      addToLogoutWatch(oFieldList, oDataList);

      Int32[] iFields = oFieldList.ToArray();
      String[] sValues = oDataList.ToArray();

      PRI_oLogoutWatch =
      PRO_oOse.addWatch(iFields, sValues, 
                        PRI_oLogoutWatchCb, null, false, 0, true, 
                        false, true, false);
    }

    protected virtual void addToLogoutWatch(List<Int32>oFieldList, 
                                            List<String> oDataList)
    {
    }

    /// <summary>
    /// Process forced logout from connection.
    /// </summary>
    public virtual void forcedLogout()
    {
      // Invoke Alert Callback
      AlertInfo oInfo = new AlertInfo();

      oInfo.Exchange = null;
      oInfo.Symbol = null;
      oInfo.ConnectionId = this.ConnectionId;
      oInfo.RpCode = (int) OMError.OM_S_SUCCESS;
      oInfo.AlertType = AlertType.ForcedLogout;
      oInfo.Message = "Received logout message - logging out.";

      invokeAlertCb(oInfo);
      sessionLogout();
    }

    /// <summary>
    /// Process a login callback to insure that the login completed OK.
    /// </summary>
    /// <param name="oNM">Omne message.</param>
    /// <param name="iType">OSTYPE_CB_INITIAL for initial call when watch is added;
    /// OSTYPE_CB_ACTIVE when watch is activated.</param>
    /// <param name="oWatch">Watch Id created when adding a watch.</param>
    /// <param name="oContext">object defined by user and passed into API on each call.</param>
    /// <param name="sRp">Welteno reply code - 0 for success, otherwise failure code.</param>
    protected internal virtual void processLoginRp(
      OMNM oNM, int iType, WatchInfo oWatch, object oContext, String sRp)
    {
      if (String.IsNullOrEmpty(sRp) || sRp == "0")
      {
        manageConnState(ConnEvent.WeltenoLoginOk);
        PRI_iLoginRpCode = 0;
      }
      else
      {
        manageConnState(ConnEvent.WeltenoLoginNotOk);
        if (!Utils.TryParseInt32(sRp, out PRI_iLoginRpCode))
          PRI_iLoginRpCode = (int) WeltenoErrors.EC_RAPI_E_LAST_ERROR_SET;
      }

      // Invoke Alert Callback
      AlertInfo oInfo = new AlertInfo();

      oInfo.Exchange = null;
      oInfo.Symbol = null;
      oInfo.ConnectionId = this.ConnectionId;
      if (String.IsNullOrEmpty(sRp) || sRp == "0")
      {
        oInfo.RpCode = 0;
        oInfo.AlertType = AlertType.LoginComplete;
        oInfo.Message = this.Description() + " Login Complete";
      }
      else
      {
        oInfo.RpCode = PRI_iLoginRpCode;
        oInfo.AlertType = AlertType.LoginFailed;
        oInfo.Message = this.Description() + " Login Failed.  " + 
          "Please contact the FCM/IB who issued your login id for assistance";
      }
      invokeAlertCb(oInfo);
      if (PRI_eConnState == ConnState.LoginFailed)
      {
        logout();
        sessionLogout();
      }
    }

    /// <summary>
    /// Build a request Id from the login session id and a sequence number.
    /// </summary>
    /// <returns>A request Id.</returns>
    protected virtual String buildRqId()
    {
      StringBuilder sb = new StringBuilder();

      Int64 c = Interlocked.Increment(ref PRI_lSeqNum);
      sb.AppendFormat("{0}:{1}",
                      PRI_sLoginSessionId, 
                      c.ToString(CultureInfo.InvariantCulture));
      return sb.ToString();
    }

    /// <summary>
    ///  Ask Welteno for specific user login information.
    /// </summary>
    protected internal void loginInfo()
    {
      // Build Request Object
      OMNM oRq = new OMNM();
      oRq.OMaddData(0, Constants.LOGIN_INFO_RQ);
      PRO_oOse.addRq(oRq, PRO_oLoginInfoRqCb, null);
    }
    /// <summary>
    ///  Ask Welteno for specific user login information.
    /// </summary>
    /// <param name="oUserCtx">Any sort of user context.</param>
    protected internal void loginInfo(Object oUserCtx)
    {
      LoginInfoRqCtx oInfoCtx = new LoginInfoRqCtx(oUserCtx);
      // Build Request Object
      OMNM oRq = new OMNM();
      oRq.OMaddData(0, Constants.LOGIN_INFO_RQ);
      PRO_oOse.addRq(oRq, PRO_oLoginInfoRqCb, oInfoCtx);
    }

    /// <summary>
    /// Ask Welteno for specific PriceRefData.
    /// </summary>
    /// <param name="oCtx">Any sort of user context.</param>
    /// <returns>Request info for this request.</returns>
    protected internal OMRequest priceRefData(PriceRefDataRqCtx oCtx)
    {
      OMNM oRq = new OMNM();

      int[] iFields = {54384,
                       54385,
                       54386,
                       54387,
                       54167,
                       54940,
                       54950,
                       54941,
                       54951,
                       749,
                       10116,
                       54050,};

      OMRequest oRqInfo = null;
      PriceRefData oData = null;

      oRq.OMaddData(0, Constants.PRICE_REF_DATA_RQ);

      Utils.addFieldsOfInterest(oRq, iFields);

      foreach (KeyValuePair<string, PriceRefData> kvp in oCtx.PRO_oPrdDict)
      {
        if (PRO_oEngine.TryGetPrd(kvp.Key, out oData))
        {
          oRq.OMaddData(10101, oData.PRO_sExch);
          oRq.OMaddData(10100, oData.PRO_sSym);
        }
      }

      oRqInfo = PRO_oOse.addRq(oRq, PRO_oPriceRefDataRqCb, oCtx);
      return oRqInfo;
    }

    /// <summary>
    /// Watch on price ref data prices.
    /// </summary>
    /// <param name="sExch">Product exchange.</param>
    /// <param name="sSym">Product symbol.</param>
    /// <returns>Watch for prd price ref data.</returns>
    protected internal WatchInfo addPrdWatch(string sExch, string sSym)
    {
      String[] aQuery = {sExch, sSym, null, null, null};

      WatchInfo oWatch = PRO_oOse.addWatch(PRO_aiPriceRefDataFlds, 
                                           aQuery, 
                                           PRO_oPriceRefDataWatchCb, 
                                           this, false, 0, true, 
                                           false, false, false);
      PRO_oOse.activateWatch(oWatch);
      return oWatch;
    }

    /// <summary>
    ///  Ask Welteno for all the tick size tables needed.
    /// </summary>
    /// <param name="oCtx">User context.</param>
    protected internal void giveTstypeTbl(TstDefRqCtx oCtx)
    {
      OMNM oRq = new OMNM();

      TickSizeTable oTst = null;

      oRq.OMaddData(0, Constants.TICK_SIZE_TABLE_RQ);
      foreach (KeyValuePair<string, TickSizeTable> kvp in oCtx.PRO_oTstDict)
      {
        if (!PRO_oEngine.TryGetTst(kvp.Key, out oTst))
        {
          oTst = PRO_oEngine.addTst(kvp.Key);
        }
        oRq.OMaddData(54167, oTst.Key);
      }
      PRO_oOse.addRq(oRq, PRO_oTstDefRqCb, oCtx);
    }

    /// <summary>
    /// Gets the number of bytes pending in the input VT queue.
    /// </summary>
    /// <returns>The number of bytes in the queue. </returns>
    protected internal long getPendingInput()
    {
      string sQueueSuffix = ":service_queue";
      string sDeviceName = PRI_sName + sQueueSuffix;
      OMDeviceInfo oDevInfo =
        PRO_oEngine.OMNEVerse.OMgetDeviceInState(sDeviceName, 8, 4, false);
      if (oDevInfo == null && PRO_oOse != null)
      {
        OmneChannel oChannel = PRO_oOse.getOmneChannel();
        if (oChannel != null)
          return oChannel.getPendingInput();
        throw OMErrors.OMcreate(11, this, "BaseConn::getPendingInput");
      }
      OMQueueMeters oMeters = ((OMQueueDeviceInfo) oDevInfo).OMgetQueueMeters();
      if (oMeters == null)
        throw OMErrors.OMcreate(11, this, "BaseConn::getPendingInput");
      long lQueued = oMeters.OMgetBytesQueued();
      long lConsumed = oMeters.OMgetBytesConsumed();
      return lQueued - lConsumed;
    }

    /// <summary>
    /// Return the connections device info.
    /// </summary>
    /// <returns>The device info for this connection.</returns>
    protected internal OMDeviceInfo getDeviceInfo()
    {
      if (PRO_oEngine == null)
        return null;
      OMNEVerse oVerse = PRO_oEngine.OMNEVerse;
      if (oVerse == null)
        return null;
      IList oDeviceList = oVerse.OMgetDeviceList();
      if (oDeviceList == null)
        return null;
      IEnumerator oenumDevices = oDeviceList.GetEnumerator();
      if (oenumDevices == null)
        return null;

      OMDeviceInfo oDevInfo = null;
      // found device flag
      bool bFound = false;
      string deviceName = PRI_sName + "=>" + PRI_sCnnctPt;
      while (!bFound && oenumDevices.MoveNext())
      {
        oDevInfo = (OMDeviceInfo)oenumDevices.Current;
        string sName = oDevInfo.OMgetDeviceName();
        if (sName.CompareTo(deviceName) == 0 /*match found*/)
          return oDevInfo; // return
      }
      return null;
    }

    protected internal void logDeviceInfo()
    {
      OMDeviceInfo oDevInfo = getDeviceInfo();
      if (oDevInfo == null)
        return;
      int iType = oDevInfo.OMgetType();
      if (iType != 2)
        return;
      OMIODeviceInfo oIODevInfoImpl = (OMIODeviceInfo)oDevInfo;
      int iIoType = oIODevInfoImpl.OMgetIOType();
      if (iIoType != 1)
        return;
      OMAddress oAddress = null;
      StringBuilder sb = new StringBuilder();
      oAddress = oIODevInfoImpl.OMgetStreamMeters().OMgetLocalAddress();
      sb.Append(PRI_sCnnctPt + " : Local Address : " + oAddress.OMgetHost() + 
                "(" + oAddress.OMgetAddress() + ")" + ":" + 
                oAddress.OMgetPort());
      PRO_oEngine.log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      oAddress = oIODevInfoImpl.OMgetStreamMeters().OMgetPeerAddress();
      sb.Append(PRI_sCnnctPt + " : Peer Address : " + oAddress.OMgetHost() + 
                "(" + oAddress.OMgetAddress() + ")" + ":" + 
                oAddress.OMgetPort());
      PRO_oEngine.log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
    }

    /// <summary>
    /// Place to perform anything before the OmneStreamEngine start() method.
    /// </summary>
    protected virtual void preStart()
    {
    }

    /// <summary>
    /// Place to perform anything after the OmneStreamEngine stop() method.
    /// </summary>
    protected virtual void postStop()
    {
    }

    protected REngine PRO_oEngine;
    protected RCallbacks PRO_oCallbacks;
    protected OmneStreamEngine PRO_oOse;
    private string PRI_sEnvironmentKey;
    private string PRI_sName;
    private string PRI_sCnnctPt;
    private string PRI_sProxy;
    private int PRI_iEncoding;
    private ConnListener PRI_oConnListener;
    private Stethoscope PRI_oStethoscope;
    private long PRI_lHeartbeatFreq;
    private bool PRI_bSecure;
    private string PRI_sCertName;
    private bool PRI_bQueued;
    private int PRI_iFlowControl;
    private long PRI_lMemThreshold;
    private ConnState PRI_eConnState;
    private int PRI_iRecoverFreq;
    private int PRI_iInitRecoverFreq;
    private RqInfo PRI_oLoginRqInfo;
    private LoginWatchCb PRI_oLoginWatchCb;
    private WatchInfo PRI_oLoginWatch;
    private LogoutWatchCb PRI_oLogoutWatchCb;
    private WatchInfo PRI_oLogoutWatch;
    private string PRI_sLoginSessionId;
    private string PRI_sUser;
    private string PRI_sPassword;
    private int PRI_iLoginRpCode;
    private string PRI_sUserType;
    private string PRI_sFcmId;
    private string PRI_sIbId;
    private long PRI_lSeqNum;
    protected internal LoginInfoRqCb PRO_oLoginInfoRqCb;
    protected internal PriceRefDataRqCb PRO_oPriceRefDataRqCb;
    protected internal PriceRefDataWatchCb PRO_oPriceRefDataWatchCb;
    protected internal TstDefRqCb PRO_oTstDefRqCb;

    protected static int[] PRO_aiPriceRefDataFlds = {10101, 10100, 54167, 54384, 54385};
  }
}
