/*
 * Builds and tears down the engine, and services requests that read or change named environment
 * sets. The constructor validates REngineParams and optionally opens a file logger first. It then
 * reads overrides from process environment variables, creates the OMNEVerse, the rendezvous,
 * meters and lookup dictionaries, registers admin pages and stores itself in the Verse. The
 * environment methods count each call in the engine meters, query OMMisc, and hand results
 * synchronously to the caller's admin callbacks, passing the caller's context back unchanged.
 * shutdown enters the shutdown session state, wakes blocked calls, logs out, shuts the Verse down,
 * leaves the shutdown state and closes the logger. log does nothing whenever no logger is set, so
 * every path may log freely.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using com.prideren.omne.om;

namespace com.prideren.rapi
{
  public sealed partial class REngine
  {
    object PRI_oOrdNumCtxLocker = new object();

    int iEnterChange = -1;
    int iExitChange = 1;
    int iLogoutNeed = -1;
    public REngine(REngineParams oParams)
    {
      // This check runs before any logger exists, so a null argument is not logged; code 6 is the
      // error this file raises for every invalid-argument case.
      if (oParams == null)
        throw OMErrors.OMcreate(6, this, "constructor");
      // A logger is built only when a log file path is given; without one, log and logParams
      // return at once and nothing is written.
      if (!string.IsNullOrEmpty(oParams.LogFilePath))
      {
        // split the log file path
        string sBaseDir = System.IO.Path.GetDirectoryName(oParams.LogFilePath);
        // The path is split into directory and file name, e.g. "C:\logs\eng.log" gives directory
        // "C:\logs" and base name "eng.log".
        string sLogFile = System.IO.Path.GetFileName(oParams.LogFilePath);
        // logParams runs right after the logger is made and before any validation below, so even
        // parameters that are then rejected end up in the log.
        LoggerParams oParams2 = new LoggerParams();
        oParams2.LogFileDir = sBaseDir;
        oParams2.LogBaseFileName = sLogFile;
        oParams2.MaxFileSize = 500000000;
        oParams2.UseTraceSource = oParams.UseTraceSource;
        oParams2.Listeners = oParams.Listeners;

        // hook up the real logger
        PRI_oLogger = new Logger(oParams2);
        // log the params
        logParams(oParams);
      }
      // Everything after logger creation sits in this try so that any failure closes the logger
      // before the exception leaves the constructor.
      try
      {
        // All seven strings must be non-empty and AdmCallbacks non-null; LogFilePath is the only
        // optional input.
        if (
           string.IsNullOrEmpty(oParams.AppName) ||
           string.IsNullOrEmpty(oParams.AppVersion) ||
           string.IsNullOrEmpty(oParams.DmnSrvrAddr) ||
           string.IsNullOrEmpty(oParams.LicSrvrAddr) ||
           string.IsNullOrEmpty(oParams.LocBrokAddr) ||
           string.IsNullOrEmpty(oParams.LoggerAddr) ||
           string.IsNullOrEmpty(oParams.DomainName)
           ||
           oParams.AdmCallbacks == null
           )
          throw OMErrors.OMcreate(6, this, "constructor");

        // validateString needs every character in the printable ASCII range and at least one
        // letter or digit, e.g. "App 1" passes while "--" fails for lack of an alphanumeric.
        if (!validateString(oParams.AppName))
        {
          log("REngineParams.AppName invalid : " + oParams.AppName + " (entire string must be printable with at least one alphanumeric)", TraceEventType.Information);
          throw OMErrors.OMcreate(6, this, "constructor");
        }
        if (!validateString(oParams.AppVersion))
        {
          log("REngineParams.AppVersion invalid : " + oParams.AppVersion + " (entire string must be printable with at least one alphanumeric)", TraceEventType.Information);
          throw OMErrors.OMcreate(6, this, "constructor");
        }


        // build the name for this engine...
        string sTemp = OMMisc.OMgetEnv("RAPI_ADMIN_NAME");
        // A non-empty RAPI_ADMIN_NAME in the process environment wins outright; only otherwise is
        // a name generated from the parameters.
        if (!string.IsNullOrEmpty(sTemp))
          PRI_sAdminName = sTemp;
        else
          PRI_sAdminName = buildAdminName(oParams);
        log("AdminName : " + PRI_sAdminName, TraceEventType.Information);

        // get the optional admin listen address (a localhost:port string, where we listen for REnterprise broadcast attaches)
        sTemp = OMMisc.OMgetEnv("RAPI_ADM_CNNCT_PT");
        // A non-empty connect point both sets the listen address passed to the Verse and, further
        // down, turns on bAdmAccept.
        if (!string.IsNullOrEmpty(sTemp))
        {
          PRI_sAdmCnnctPt = sTemp;
          log("AdmCnnctPt : " + PRI_sAdmCnnctPt, TraceEventType.Information);
        }
        else
          PRI_sAdmCnnctPt = string.Empty;

        // get the optional ssl cert name
        string sCertName = OMMisc.OMgetEnv("MML_SSL_CERT_NAME");
        // Without MML_SSL_CERT_NAME the engine falls back to a built-in default certificate name.
        if (!string.IsNullOrEmpty(sCertName))
          PRI_sCertName = sCertName;
        else
          PRI_sCertName = "welteno.com";

        // get the app md5 checksum
        PRI_sAppMd5 = Utils.getAppMd5();

        // Parameters are copied into fields only after every validation has passed, so a rejected
        // construction leaves none of them set.
        PRI_sAppName = oParams.AppName;
        PRI_sAppVersion = oParams.AppVersion;
        PRI_oAdmCallbacks = oParams.AdmCallbacks;
        PRI_sDmnSrvrAddr = oParams.DmnSrvrAddr;
        PRI_sLicSrvrAddr = oParams.LicSrvrAddr;
        PRI_sLocBrokAddr = oParams.LocBrokAddr;
        PRI_sLoggerAddr = oParams.LoggerAddr;
        PRI_sDomainName = oParams.DomainName;
        // explicitly disable log url in the Verse
        PRI_sLogType = "log_net";
        // With the log type fixed to "log_net", the Verse receives null for both log file and log
        // directory.
        PRI_sLogFile = null;
        PRI_sLogDir = null;
        // The license server address is published into the process environment, where code reading
        // MML_LIC_SRVR_ADDR can find it.
        OMMisc.OMsetEnv("MML_LIC_SRVR_ADDR", PRI_sLicSrvrAddr);

        // handle legacy ADM_OPEN_CNNCTRS (deprecated in 11.1)
        PRI_bAdmOpenCnnctrs = false;
        sTemp = OMMisc.OMgetEnv("RAPI_ADM_OPEN_CNNCTRS");
        // Only the exact string "1" enables this; values such as "true" or "yes" leave it false.
        if (!string.IsNullOrEmpty(sTemp) && "1" == sTemp)
          PRI_bAdmOpenCnnctrs = true;

        // handle ADM_ENCODING (new in 11.1) and ADM_CNNCT_PT (new in 11.1)
        PRI_bAdmSecure = true;
        sTemp = OMMisc.OMgetEnv("RAPI_ADM_ENCODING");
        // Secure admin encoding stays on unless the variable is exactly "0".
        if (!string.IsNullOrEmpty(sTemp) && "0" == sTemp)
          PRI_bAdmSecure = false;

        // decide whether to listen for admin connections
        // previously the setting came from the config file
        // as of 11.1 we use the API to decide
        bool bAdmAccept = false;
        // Admin connections are accepted only when a connect point was supplied through
        // RAPI_ADM_CNNCT_PT.
        if (!string.IsNullOrEmpty(PRI_sAdmCnnctPt))
          bAdmAccept = true;

        // create the Verse
        log("OMNEVerse::OMNEVerse : in", TraceEventType.Information);
        // The Verse is created only after every value it takes has been computed above; the
        // arguments are positional, so their order must match the OMNEVerse constructor.
        PRI_oVerse = new OMNEVerse(PRI_sAdminName, PRI_sDmnSrvrAddr, PRI_sLocBrokAddr, PRI_sLoggerAddr, PRI_sDomainName, PRI_sLogType, PRI_sLogFile, PRI_sLogDir, PRI_sAdmCnnctPt,
           null, PRI_sCertName, null, true, PRI_bAdmOpenCnnctrs, bAdmAccept, PRI_bAdmSecure, true);
        log("OMNEVerse::OMNEVerse : out", TraceEventType.Information);
        PRI_oVerse.OMenableLogging();

        // create the rendezvous
        PRI_oRendezvous = new OMRendezvous();

        // load up host info
        PRI_sHostName = OMMisc.OMgetHostName();
        // The OS caption comes from WMI; on any failure the runtime version string is used
        // instead, so OsName and OsVersion can end up identical.
        try
        {
          PRI_sOsName = Utils.getWMIFieldFromObj("Win32_OperatingSystem", "Caption").Trim();
        }
        catch (Exception eException)
        {
          if (PRI_oLogger != null)
            PRI_oLogger.logBuffer("wmi exception : " + eException.GetType() + " : " + eException.StackTrace, TraceEventType.Information);
          // fall back to the runtime os version string
          PRI_sOsName = System.Environment.OSVersion.VersionString;
        }
        PRI_sOsVersion = System.Environment.OSVersion.VersionString;

        // create the engine meters
        INT_oEngineMeters = new REngineMeters();
        INT_oCallbackMeters = new RCallbackMeters();

        // by default, we allow orders
        PRI_bTradingEnabled = true;

        // create the accounts dictionary
        INT_oAccounts = new Dictionary<string, AccountInfo>();

        // create the fcm/ib dictionary
        INT_oFcmIbs = new Dictionary<string, FcmIb>();

        // create the tst dictionary
        PRI_oTstDict = new Dictionary<string, TickSizeTable>();

        // create the prd dictionary
        PRI_oPrdDict = new Dictionary<string, PriceRefData>();

        // create the order number and request dictionaries
        PRI_oOrderNumDict = new Dictionary<string, OrderNumContext>();
        // Every dictionary and both meter objects are created before the admin pages are
        // registered and the engine is stored in the Verse below.
        PRI_oRqDict = new Dictionary<string, OrderNumContext>();

        // add our little version string
        OMMisc.OMappendVersion(Constants.RAPI_NAME, Constants.RAPI_VERSION);

        // finally, add our pages to the encyclopaedia
        addAdminPages();

        // and make it available within the engine object
        PRI_oVerse.OMstoreObject(Constants.RENGINE_NAME, this);


        // open up a session with the RepositoryResolver
        initRepositorySession();

        // finish up
        log("The REngine has been opened.", TraceEventType.Information);
      }
      catch(Exception oExp)
      {
        // The inner exception is logged too, since wrapper exceptions often carry the real cause
        // there.
        log("exception : " + oExp.GetType() + " : " + oExp.Message + " : " + oExp.StackTrace, TraceEventType.Error);
        if(oExp.InnerException != null)
          log("inner exception : " + oExp.InnerException.GetType() + " : " + oExp.InnerException.Message + " : " + oExp.InnerException.StackTrace, TraceEventType.Error);

        // close the REngine logger
        if (PRI_oLogger != null)
        {
          // The field is cleared before the file is closed, so later log calls return early
          // instead of writing to a closed logger.
          Logger oLogger = PRI_oLogger;
          PRI_oLogger = null;
          oLogger.logBuffer("REngine::REngine() : closing file", TraceEventType.Information);
          oLogger.closeFile();
        }

        // A bare throw rethrows with the original stack trace intact.
        throw;
      }
    }



    /// <summary>
    /// Maps the connection id to its connection field: an id outside the five handled values raises
    /// code 6, and a connection that is still null raises code 11. Otherwise it returns whatever
    /// getPendingInput reports for that connection.
    /// </summary>
    public long getPendingInputSize(ConnectionId eConnId)
    {
      // obtain the corresponding object reference
      BaseConn oInnerConn;
      if(eConnId == ConnectionId.MarketData)
        oInnerConn = PRI_oMdConn;
      else if(eConnId == ConnectionId.TradingSystem)
        oInnerConn = PRI_oTsConn;
      else if(eConnId == ConnectionId.PnL)
        oInnerConn = PRI_oPnlConn;
      else if(eConnId == ConnectionId.History)
        oInnerConn = PRI_oIhConn;
      else if(eConnId == ConnectionId.Repository)
        oInnerConn = PRI_oRepConn;
      else
        throw OMErrors.OMcreate(6, this, "getPendingInputSize");

      // validate the connection context
      if(oInnerConn == null)
        throw OMErrors.OMcreate(11, this, "getPendingInputSize");

      // all set
      long lSize = oInnerConn.getPendingInput();
      return lSize;
    }


    // Engine callbacks
    internal void invokeEnvironmentCb(EnvironmentInfo oInfo)
    {
      // The callback runs on the caller's thread; an exception from it is counted and logged but
      // not rethrown, so a faulty handler cannot break the engine call that triggered it.
      log("RCallbacks::Environment() : in", TraceEventType.Information);
      INT_oCallbackMeters.PRO_iEnvironment++;
      try
      {
        PRI_oAdmCallbacks.Environment(oInfo);
      }
      catch(Exception oExp)
      {
        INT_oCallbackMeters.PRO_iEnvironmentBad++;
        log("RCallbacks::Environment() : " + oExp.GetType() + " : " + oExp.Message + " : " + oExp.StackTrace, TraceEventType.Error);
      }
      INT_oCallbackMeters.PRO_iEnvironmentGood++;
    }
    /// <summary>
    /// Same pattern as invokeEnvironmentCb, for the list of environment names.
    /// </summary>
    internal void invokeEnvironmentListCb(EnvironmentListInfo oInfo)
    {
      log("RCallbacks::EnvironmentList() : in", TraceEventType.Information);
      INT_oCallbackMeters.PRO_iEnvironmentList++;
      try
      {
        PRI_oAdmCallbacks.EnvironmentList(oInfo);
      }
      catch(Exception oExp)
      {
        INT_oCallbackMeters.PRO_iEnvironmentListBad++;
        log("RCallbacks::EnvironmentList() : " + oExp.GetType() + " : " + oExp.Message + " : " + oExp.StackTrace, TraceEventType.Error);
      }
      INT_oCallbackMeters.PRO_iEnvironmentListGood++;
    }
    /// <summary>
    /// Gathers every environment name from OMgetEnvList into one EnvironmentListInfo and delivers
    /// it through the EnvironmentList callback before returning.
    /// </summary>
    public void listEnvironments(object oContext)
    {
      log("REngine::listEnvironments() : in", TraceEventType.Information);
      INT_oEngineMeters.PRO_iListEnvironments++;

      try
      {
        // roll the envs up into a list and callback
        EnvironmentListInfo oInfo = new EnvironmentListInfo();
        IList oEnvList = OMMisc.OMgetEnvList();
        // Each entry is cast to string; a non-string entry would throw InvalidCastException, which
        // the catch below counts as bad and rethrows.
        foreach(string sEnv in oEnvList)
          oInfo.Environments.Add(sEnv);
        oInfo.Context = oContext;
        // Exceptions thrown by the user's callback are absorbed inside invokeEnvironmentListCb, so
        // only failures in collecting the list reach the catch below.
        invokeEnvironmentListCb(oInfo);
      }
      catch(Exception oExp)
      {
        INT_oEngineMeters.PRO_iListEnvironmentsBad++;
        log("REngine::listEnvironments() : " + oExp.GetType() + " : " + oExp.Message + " : " + oExp.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oEngineMeters.PRO_iListEnvironmentsGood++;
    }
    public void getEnvironment(string sKey, object oContext)
    {
      log("REngine::getEnvironment() : in", TraceEventType.Information);
      INT_oEngineMeters.PRO_iGetEnvironment++;
      // Both argument checks happen before the try: an empty key raises code 6 and an unknown key
      // raises code 7, each counted as bad with no callback made.
      if(string.IsNullOrEmpty(sKey))
      {
        INT_oEngineMeters.PRO_iGetEnvironmentBad++;
        throw OMErrors.OMcreate(6, this, "getEnvironment");
      }
      if(!envExists(sKey))
      {
        INT_oEngineMeters.PRO_iGetEnvironmentBad++;
        throw OMErrors.OMcreate(7, this, "getEnvironment");
      }

      try
      {
        // roll the vars up into a list and callback
        EnvironmentInfo oInfo = new EnvironmentInfo();
        oInfo.Key = sKey;
        oInfo.Context = oContext;
        // Every variable of the named set is copied into oInfo.Variables as strings, using
        // ToString on both key and value.
        IDictionary oVars = OMMisc.OMgetEnvSet(sKey);
        IDictionaryEnumerator oEnum = oVars.GetEnumerator();
        while(oEnum.MoveNext())
          oInfo.Variables.Add(oEnum.Key.ToString(), oEnum.Value.ToString());
        invokeEnvironmentCb(oInfo);
      }
      catch(Exception oExp)
      {
        INT_oEngineMeters.PRO_iGetEnvironmentBad++;
        log("REngine::getEnvironment() : " + oExp.GetType() + " : " + oExp.Message + " : " + oExp.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oEngineMeters.PRO_iGetEnvironmentGood++;
    }
    /// <summary>
    /// Logs the call first, then checks the three arguments in order and raises code 6 for the
    /// first null or empty one. Unlike unsetEnvironmentVariable, it makes no envExists check, so
    /// any non-empty key goes straight to OMsetEnv.
    /// </summary>
    public void setEnvironmentVariable(string sKey, string sVariable, string sValue)
    {
      // string builder
      StringBuilder sb = new StringBuilder();

      // build safe string values
      string sKeyVal;
      // Placeholders keep null and empty apart in the log, e.g. (null, "X", "") logs as "<null> :
      // X : <empty>".
      if (sKey == null)                     sKeyVal = "<null>";
      else if (sKey == string.Empty)        sKeyVal = "<empty>";
      else                                  sKeyVal = sKey;
      string sVariableVal;
      if (sVariable == null)                sVariableVal = "<null>";
      else if (sVariable == string.Empty)   sVariableVal = "<empty>";
      else                                  sVariableVal = sVariable;
      string sValueVal;
      if (sValue == null)                   sValueVal = "<null>";
      else if (sValue == string.Empty)      sValueVal = "<empty>";
      else                                  sValueVal = sValue;

      sb.Length = 0;
      sb.AppendFormat("REngine::setEnvironmentVariable() : {0} : {1} : {2}", sKeyVal, sVariableVal, sValueVal);
      log(sb.ToString(), TraceEventType.Information);
      INT_oEngineMeters.PRO_iSetEnvironmentVariable++;
      // Each failed check bumps the bad counter after the total counter was already bumped, so the
      // total always counts every call.
      if(string.IsNullOrEmpty(sKey))
      {
        INT_oEngineMeters.PRO_iSetEnvironmentVariableBad++;
        log("REngine::setEnvironmentVariable() error : sKey is null or empty : " + OMErrors.OMgetErrorDesc(6), TraceEventType.Error);
        throw OMErrors.OMcreate(6, this, "setEnvironmentVariable");
      }
      if(string.IsNullOrEmpty(sVariable))
      {
        INT_oEngineMeters.PRO_iSetEnvironmentVariableBad++;
        log("REngine::setEnvironmentVariable() error : sVariable is null or empty : " + OMErrors.OMgetErrorDesc(6), TraceEventType.Error);
        throw OMErrors.OMcreate(6, this, "setEnvironmentVariable");
      }
      if(string.IsNullOrEmpty(sValue))
      {
        INT_oEngineMeters.PRO_iSetEnvironmentVariableBad++;
        log("REngine::setEnvironmentVariable() error : sValue is null or empty : " + OMErrors.OMgetErrorDesc(6), TraceEventType.Error);
        throw OMErrors.OMcreate(6, this, "setEnvironmentVariable");
      }

      try
      {
        OMMisc.OMsetEnv(sKey, sVariable, sValue);
      }
      catch(Exception oExp)
      {
        INT_oEngineMeters.PRO_iSetEnvironmentVariableBad++;
        log("REngine::setEnvironmentVariable() : " + oExp.GetType() + " : " + oExp.Message + " : " + oExp.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oEngineMeters.PRO_iSetEnvironmentVariableGood++;
    }
    /// <summary>
    /// Follows the same sequence as setEnvironmentVariable but takes no value; it also requires the
    /// key to name an existing set, raising code 7 if it does not.
    /// </summary>
    public void unsetEnvironmentVariable(string sKey, string sVariable)
    {
      StringBuilder sb = new StringBuilder();
      string sKeyVal;
      if (sKey == null)                     sKeyVal = "<null>";
      else if (sKey == string.Empty)        sKeyVal = "<empty>";
      else                                  sKeyVal = sKey;
      string sVariableVal;
      if (sVariable == null)                sVariableVal = "<null>";
      else if (sVariable == string.Empty)   sVariableVal = "<empty>";
      else                                  sVariableVal = sVariable;

      sb.Length = 0;
      sb.AppendFormat("REngine::unsetEnvironmentVariable() : {0} : {1}", sKeyVal, sVariableVal);
      log(sb.ToString(), TraceEventType.Information);
      INT_oEngineMeters.PRO_iUnsetEnvironmentVariable++;
      if(string.IsNullOrEmpty(sKey))
      {
        INT_oEngineMeters.PRO_iUnsetEnvironmentVariableBad++;
        log("REngine::unsetEnvironmentVariable() error : sKey is null or empty : " + OMErrors.OMgetErrorDesc(6), TraceEventType.Error);
        throw OMErrors.OMcreate(6, this, "unsetEnvironmentVariable");
      }
      if(string.IsNullOrEmpty(sVariable))
      {
        INT_oEngineMeters.PRO_iUnsetEnvironmentVariableBad++;
        log("REngine::unsetEnvironmentVariable() error : sVariable is null or empty : " + OMErrors.OMgetErrorDesc(6), TraceEventType.Error);
        throw OMErrors.OMcreate(6, this, "unsetEnvironmentVariable");
      }

      // validate the key
      if(!envExists(sKey))
      {
        INT_oEngineMeters.PRO_iUnsetEnvironmentVariableBad++;
        log("REngine::unsetEnvironmentVariable() error : key doesn't exist : " + OMErrors.OMgetErrorDesc(6), TraceEventType.Error);
        throw OMErrors.OMcreate(7, this, "unsetEnvironmentVariable");
      }

      try
      {
        OMMisc.OMunsetEnv(sKey, sVariable);
      }
      catch(Exception oExp)
      {
        INT_oEngineMeters.PRO_iUnsetEnvironmentVariableBad++;
        log("REngine::unsetEnvironmentVariable() : " + oExp.GetType() + " : " + oExp.Message + " : " + oExp.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oEngineMeters.PRO_iUnsetEnvironmentVariableGood++;
    }

    /// <summary>
    /// Adds the package to the page encyclopaedia and then registers each admin page by name. All
    /// additions share one try, so an error on one page skips every page after it.
    /// </summary>
    private void addAdminPages()
    {
      // get the Encyclopaedia reference
      OMEnc oEnc = PRI_oVerse.OMgetEncRef("pages_encyclopaedia");
      // add package
      oEnc.OMaddPackage(Constants.PACKAGE_NAME);

      try
      {
        oEnc.OMaddPageRef("display_meters");
        oEnc.OMaddPageRef("display_rates");
        oEnc.OMaddPageRef("display_rengine_info");
        oEnc.OMaddPageRef("display_threads");
        oEnc.OMaddPageRef("reset_meters");
        oEnc.OMaddPageRef("disable_trading");
        oEnc.OMaddPageRef("display_account_info");
        oEnc.OMaddPageRef("display_conn_info");
        oEnc.OMaddPageRef("display_fcmib_info");
        oEnc.OMaddPageRef("display_price_ref_data");
        oEnc.OMaddPageRef("display_order_number_context");
        oEnc.OMaddPageRef("display_tst_info");
        oEnc.OMaddPageRef("enable_trading");
      }
      catch(OMException oEx)
      {
        // An OMException whose last error is 8 is tolerated and ends registration quietly; any
        // other error propagates and fails the constructor.
        if(oEx.OMgetLastError() != 8)
          throw;
      }
    }

    /// <summary>
    /// Builds "AppName-AppVersion-pid-seconds.micros", e.g. AppName "Trader", AppVersion "2.0", pid
    /// 4312, seconds 12345 and micros 42 give "Trader-2.0-4312-12345.000042". A part that
    /// Utils.isUnprintable rejects is left out.
    /// </summary>
    private static string buildAdminName(REngineParams oParams)
    {
      string sAdminName = string.Empty;
      int iFetchSecs = 0;
      int iFetchMuSec = 0;
      if(oParams == null || string.IsNullOrEmpty(oParams.AppName) || string.IsNullOrEmpty(oParams.AppVersion))
        throw OMErrors.OMcreate(6, null, "REngine.buildAdminName");

      Utils.getTimestamp(out iFetchSecs, out iFetchMuSec);
      if (!Utils.isUnprintable(oParams.AppName))
          sAdminName = oParams.AppName;
      if (!Utils.isUnprintable(oParams.AppVersion))
      {
          sAdminName += '-';
          sAdminName += oParams.AppVersion;
      }
      { // limit scope of 'Process'
        Process oProc = Process.GetCurrentProcess();
        sAdminName += '-';
        sAdminName += oProc.Id.ToString(CultureInfo.InvariantCulture);
      }
      sAdminName += '-';
      sAdminName += iFetchSecs.ToString(CultureInfo.InvariantCulture);
      sAdminName += '.';
      // "D6" pads the microseconds to six digits, so 42 becomes "000042" and the fraction keeps a
      // fixed width.
      sAdminName += iFetchMuSec.ToString("D6", CultureInfo.InvariantCulture);
      return sAdminName;
    }

    /// <summary>
    /// Linear scan of the current environment names using ordinal, case-sensitive string equality;
    /// it returns false when the list is empty.
    /// </summary>
    private bool envExists(string sKeyIn)
    {
      // validate envs
      IList oEnvList = OMMisc.OMgetEnvList();
      foreach(string sKey in oEnvList)
      {
        if(sKey == sKeyIn)
          return true;
      }
      return false;
    }
    /// <summary>
    /// Returns false with an empty sMissingVar when the key is empty or unknown. Otherwise it
    /// checks the five variables in the listed order and reports the first empty one, e.g. an empty
    /// MML_DOMAIN_NAME is reported even if later ones are missing too.
    /// </summary>
    private bool envIsValid(string sKeyIn, out string sMissingVar)
    {
      // validate the key
      if(string.IsNullOrEmpty(sKeyIn))
      {
        sMissingVar = string.Empty;
        return false;
      }
      bool bHasKey = envExists(sKeyIn);
      if(!bHasKey)
      {
        sMissingVar = string.Empty;
        return false;
      }

      // validate the vars
      List<string> aVars = new List<string>();
      aVars.Add("MML_DMN_SRVR_ADDR");
      aVars.Add("MML_DOMAIN_NAME");
      aVars.Add("MML_LIC_SRVR_ADDR");
      aVars.Add("MML_LOC_BROK_ADDR");
      aVars.Add("MML_LOGGER_ADDR");
      foreach(string sVar in aVars)
      {
        string sVal = OMMisc.OMgetEnv(sKeyIn, sVar);
        if(string.IsNullOrEmpty(sVal))
        {
          sMissingVar = sVar;
          return false;
        }
      }

      sMissingVar = string.Empty;
      return true;
    }

    /// <summary>
    /// Every exception from the logger is swallowed so that logging can never change the outcome of
    /// the calling method; after shutdown clears the logger, calls simply return.
    /// </summary>
    internal void log(string sMsg, TraceEventType eTraceEventType)
    {
      try {
          if (PRI_oLogger == null)
              return;
          PRI_oLogger.logBuffer(sMsg, eTraceEventType);
      } catch (Exception) {
      }
    }
    /// <summary>
    /// Writes every process environment entry on its own line and then each parameter, with an
    /// empty value shown as a bare "Name : ". For Listeners only the count is written; oParams is
    /// not null-checked here and relies on the constructor's check.
    /// </summary>
    internal void logParams(REngineParams oParams)
    {
      if (PRI_oLogger == null)
        return;
      // log the environment
      IDictionary oEnv = OMMisc.OMgetEnvSet();
      StringBuilder sb = new StringBuilder();
      foreach (DictionaryEntry eEntry in oEnv)
      {
        sb.AppendFormat("environment : {0}={1}", eEntry.Key, eEntry.Value);
        log(sb.ToString(), TraceEventType.Information);
        // The builder is reset after each entry so that each log line holds a single variable.
        sb.Length = 0;
      }
      sb.Length = 0;
      if (string.IsNullOrEmpty(oParams.AppName)) sb.AppendFormat("REngineParams::AppName : ");
      else                    sb.AppendFormat("REngineParams::AppName : {0}", oParams.AppName);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      if (string.IsNullOrEmpty(oParams.AppVersion)) sb.AppendFormat("REngineParams::AppVersion : ");
      else                       sb.AppendFormat("REngineParams::AppVersion : {0}", oParams.AppVersion);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      if (string.IsNullOrEmpty(oParams.DmnSrvrAddr)) sb.AppendFormat("REngineParams::DmnSrvrAddr : ");
      else                        sb.AppendFormat("REngineParams::DmnSrvrAddr : {0}", oParams.DmnSrvrAddr);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      if (string.IsNullOrEmpty(oParams.DomainName)) sb.AppendFormat("REngineParams::DomainName : ");
      else                       sb.AppendFormat("REngineParams::DomainName : {0}", oParams.DomainName);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      if (string.IsNullOrEmpty(oParams.LicSrvrAddr)) sb.AppendFormat("REngineParams::LicSrvrAddr : ");
      else                        sb.AppendFormat("REngineParams::LicSrvrAddr : {0}", oParams.LicSrvrAddr);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      if (string.IsNullOrEmpty(oParams.LocBrokAddr)) sb.AppendFormat("REngineParams::LocBrokAddr : ");
      else                        sb.AppendFormat("REngineParams::LocBrokAddr : {0}", oParams.LocBrokAddr);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      if (string.IsNullOrEmpty(oParams.LogFilePath)) sb.AppendFormat("REngineParams::LogFilePath : ");
      else                        sb.AppendFormat("REngineParams::LogFilePath : {0}", oParams.LogFilePath);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      if (string.IsNullOrEmpty(oParams.LoggerAddr)) sb.AppendFormat("REngineParams::LoggerAddr : ");
      else                        sb.AppendFormat("REngineParams::LoggerAddr : {0}", oParams.LoggerAddr);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      sb.AppendFormat("REngineParams::UseTraceSource : {0}", oParams.UseTraceSource);
      log(sb.ToString(), TraceEventType.Information);
      sb.Length = 0;
      if (oParams.Listeners == null)
        sb.AppendFormat("REngineParams::Listeners : ");
      else
        sb.AppendFormat("REngineParams::Listeners : {0}", oParams.Listeners.Count);
      log(sb.ToString(), TraceEventType.Information);
    }
    /// <summary>
    /// Accepts only characters from space (0x20) to '~' (0x7E) and needs at least one ASCII letter
    /// or digit. "v1.2" passes, "..." fails, and "a\tb" fails at the tab; an empty or null string
    /// raises code 6 rather than returning false.
    /// </summary>
    private bool validateString(string s)
    {
      if (string.IsNullOrEmpty(s))
        throw OMErrors.OMcreate(6, this, "validateString");

      bool bHaveAlphaNumeric = false;
      foreach (char c in s)
      {
        // Anything above '~', including DEL and all non-ASCII characters, and every control
        // character below space ends the scan at once with false.
        if (c > '~' || c < '\x0020')
          return false;
        else if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
          bHaveAlphaNumeric = true;
      }
      return bHaveAlphaNumeric;
    }

    internal string AppMd5                              { get { return PRI_sAppMd5; } }

    internal OMNEVerse OMNEVerse                        { get { return PRI_oVerse; } }
    /// <summary>
    /// These setters let other code replace the host and OS values that the constructor filled in.
    /// </summary>
    internal string HostName                            { get { return PRI_sHostName; } set { PRI_sHostName = value; } }
    internal string OsName                              { get { return PRI_sOsName; } set { PRI_sOsName = value; } }
    internal string OsVersion                           { get { return PRI_sOsVersion; } set { PRI_sOsVersion = value; } }
    internal string CertName                            { get { return PRI_sCertName; } }

    // enter the shutdown session state, wake any blocking calls, log out and shut down the Verse
    public void shutdown()
    {
      // Only the ShutdownEnter transition runs under the lock; if it throws, shutdown stops here
      // with no signal, logout or logger close.
      lock (this)
      {
        log("REngine::shutdown() : in", TraceEventType.Information);
        try
        {
          manageSession(SessionEvent.ShutdownEnter);
        }
        catch (Exception eException)
        {
          log("REngine::shutdown() : manageSession error : " + eException.GetType() + " : " + eException.Message + " : " + eException.StackTrace, TraceEventType.Error);
          throw;
        }
      }

      // wake any blocking calls and keep going
      PRI_oRendezvous.OMsignal(iShutdownNeed, iQueryChange, true);
      // The steps run in a fixed order: trading logout, repository logout, then Verse shutdown. A
      // failure skips the remaining steps, but the finally block still runs.
      try
      {
        innerLogout();
        innerLogoutRepository();
        log("REngine::shutdown() : OMshutdown() : in", TraceEventType.Information);
        PRI_oVerse.OMshutdown();
        log("REngine::shutdown() : OMshutdown() : out", TraceEventType.Information);
      }
      catch (Exception eException2)
      {
        log("REngine::shutdown() : " + eException2.GetType() + " : " + eException2.Message + " : " + eException2.StackTrace, TraceEventType.Error);
        throw;
      }
      finally
      {
        // ShutdownExit is always attempted; if it throws, that exception replaces any earlier one
        // and the logger below is left open.
        log("REngine::shutdown() : out", TraceEventType.Information);
        try
        {
          manageSession(SessionEvent.ShutdownExit);
        }
        catch (Exception eException3)
        {
          log("REngine::shutdown() : manageSession (ShutdownExit) error : " + eException3.GetType() + " : " + eException3.Message + " : " + eException3.StackTrace, TraceEventType.Error);
          throw;
        }

        // close the REngine logger
        if (PRI_oLogger != null)
        {
          // The field is cleared before closing, just as in the constructor's failure path, so any
          // later log call becomes a no-op.
          Logger oLogger = PRI_oLogger;
          PRI_oLogger = null;
          oLogger.logBuffer("REngine::shutdown() : closing file", TraceEventType.Information);
          oLogger.closeFile();
        }
      }
    }

    // Log AlertInfo
    // note : oInfo.MsgId not used, see RAlert.cs
    internal void logAlertInfo(AlertInfo oInfo)
    {
      // we require a valid logger pointer
      if (PRI_oLogger == null) return;

      StringBuilder sb = new StringBuilder();
      string sFieldDelimiter = "|";

      sb.AppendFormat("AlertInfo : ");
      // Empty or null text fields still get their delimiter, so positions stay fixed, e.g. Symbol
      // "ABC", no Exchange and Message "halt" start as "AlertInfo : ABC||halt|".
      if (!string.IsNullOrEmpty(oInfo.Symbol)) sb.AppendFormat("{0}", oInfo.Symbol);
      sb.AppendFormat("{0}", sFieldDelimiter);
      if (!string.IsNullOrEmpty(oInfo.Exchange)) sb.AppendFormat("{0}", oInfo.Exchange);
      sb.AppendFormat("{0}", sFieldDelimiter);
      if (!string.IsNullOrEmpty(oInfo.Message)) sb.AppendFormat("{0}", oInfo.Message);
      sb.AppendFormat("{0}", sFieldDelimiter);

      sb.AppendFormat("{0}", oInfo.AlertType);
      sb.AppendFormat("{0}", sFieldDelimiter);
      sb.AppendFormat("{0}", oInfo.ConnectionId);
      sb.AppendFormat("{0}", sFieldDelimiter);
      sb.AppendFormat("{0}", oInfo.RpCode);

      log(sb.ToString(), TraceEventType.Information);
    }
  }
}
