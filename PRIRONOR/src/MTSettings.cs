/*
 * Handles two jobs for the static settings class: loading the LULD symbol list, and deciding
 * whether the current account may use a feature. LULD loading first reads a JSON cache under
 * UserLocalDataPath and accepts it only when its VersionDate is today's synced UTC date. Otherwise
 * a delayed action downloads fresh data with account credentials, applies it and rewrites the
 * cache. ACCOUNT_AccessPrompt maps each LoginFlags feature to the ACCOUNT_* properties, which read
 * AppAccount flags and RESTRICT_ limits, and counts open windows through CurrentApp.RWinManager.
 * When access is denied it shows a task dialog, throttled by the shared _lastAccountAccessPrompt
 * timestamp. A few lazily cached development switches close the file.
 */
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using PRIRONOR.StoredData;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.HTTPHandler;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using PRIRONOR.Charting;
using System.Dynamic;
using System.Diagnostics;
using System.Net;
using DevComponents.DotNetBar;
using PRIRONOR.Config;

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        /// <summary>
        /// Loads LULD symbols cache-first. A fresh cache returns at once; otherwise, unless
        /// cacheOnly is set, a server fetch is scheduled 100 ms later and the method returns before
        /// it runs. InGetLULD is cleared in the outer finally for every non-cacheOnly call, and
        /// again when the delayed fetch finishes.
        /// </summary>
        public static void GetLUIDSymbols(bool cacheOnly)
        {
            // Only calls that may reach the server clear InGetLULD on exit, including the early
            // return after a cache hit.
            bool resetFromLocal = !cacheOnly;
            try
            {
                // internal file
                string luldFile = null;
                try
                {
                    // Built inside the try so the error message and the delayed writer both use
                    // the same path; if this line throws, luldFile stays null.
                    luldFile = Path.Combine(UserLocalDataPath, "LULDCache.json");
                    if (File.Exists(luldFile))
                    {
                        // file exists - parse it
                        string luldInfo = File.ReadAllText(luldFile);
                        // A cache from an earlier day still loads its symbols inside the parser,
                        // but the parser returns false, so control falls through to the server
                        // fetch.
                        if (_parseLULDSymbolData(luldInfo)) return;
                    }
                }
                catch (Exception err)
                {
                    // Read or parse failures are only logged; the code still goes on to the server
                    // fetch unless cacheOnly is set.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, err, "Error Reading LULDCache: " + luldFile);
                }

                // file missing or has wrong date - now load from the server
                if (cacheOnly) return;

                InGetLULD = false;

                // The delegate runs after the outer try/finally has completed, so its exceptions
                // go only to its own catch, never to the outer one.
                MTDelayedAction.DelayedAction(100, delegate ()
                {
                    try
                    {
                        // The downloaded text is written to the cache whether or not it parsed, so
                        // the next call re-reads it and re-checks its VersionDate.
                        string luldInfo = _getLULDSymbolData();
                        _parseLULDSymbolData(luldInfo);
                        // write to file
                        File.WriteAllText(luldFile, luldInfo);
                    }
                    catch (Exception err)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, err, "Error Writing LULDCache: " + luldFile);
                    }
                    finally
                    {
                        // Runs on success and on failure, so one failed download does not leave
                        // the flag set.
                        InGetLULD = false;
                    }
                }, "GetLUIDSymbols-server");
            }
            catch(Exception err)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, err, null);
            }
            finally
            {
                if (resetFromLocal)
                    InGetLULD = false;
            }
        }
        /// <summary>
        /// Returns true only when Symbols is non-blank and VersionDate equals the synced UTC date
        /// formatted yyyy-MM-dd. Blank content returns false without logging, which covers the null
        /// that a failed download yields.
        /// </summary>
        static bool _parseLULDSymbolData(string content)
        {
            if (string.IsNullOrWhiteSpace(content)) return false;

            try
            {
                var jsonObj = JSONUtil.JObjectParse(content);

                // A missing Symbols key gives null, and ToString then throws; the catch logs it
                // and the method returns false.
                var syms = jsonObj["Symbols"].ToString();
                if (!string.IsNullOrWhiteSpace(syms))
                {
                    // The symbols are applied before the date check, so stale data is still
                    // applied once with the default second argument. On a matching date they are
                    // applied again with false.
                    SymbolData.SetLULDSymbols(syms);
                    var tsttime = MTUtil.UtcNowSynced.Date.ToString("yyyy-MM-dd");
                    // A missing VersionDate throws here after the symbols were already applied;
                    // the result is logged and false is returned.
                    if (tsttime == jsonObj["VersionDate"].ToString())
                    {
                        SymbolData.SetLULDSymbols(syms, false);

                        return true;
                    }
                }
            }
            catch (Exception err)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, err, "Error PARSING LULD Data");
            }

            return false;
        }

        /// <summary>
        /// Builds a query string from the URL-encoded username, the password hash, ExeID,
        /// AppVersion, MachineID and a URL-encoded hash of the running assembly's file, then
        /// returns the body of one GET. Any exception is logged and null is returned instead.
        /// </summary>
        public static string _getLULDSymbolData()
        {
            try
            {
                var passHash = AppAccount.PasswordHash;
                var ExeFileHash = UrlHelper.UrlEncode( Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location) );
                string URLParsStr = "File=LULD&uid=" + UrlHelper.UrlEncode(AppAccount.Username, int.MaxValue, false);
                URLParsStr += "&pwd=" + passHash;
                URLParsStr += "&AppID=" + ExeID;
                URLParsStr += string.Format("&AppVer={0}&MID={1}&ExeID={2}", AppVersion, MachineID, ExeFileHash);
                HTTPConnection conn = new HTTPConnection();
                conn.UserAgent = AppUserAgent;
                conn.ResponseTimeout = 60;
                // Every URL the connection logs has the password hash replaced by a mask, so the
                // hash does not appear in logs.
                conn.LogURLFilter = (source) =>
                {
                    return source.Replace(passHash, "<**********>");
                };
                string tReqURL = VendorURL("https://www.data-vendor.example/Trader/AuthAPI/GetUpdateFile.aspx?" + URLParsStr);
                // If VendorURL yields null, GET receives an empty string rather than null.
                var tempHTML = conn.GET(tReqURL ?? "");
                MTUtil.GetHistEvents(tempHTML, null, new DateTime(1945), true);

                return tempHTML;
            }
            catch (Exception err)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, err, null);
            }

            return null;
        }

        #region --- NEW ACCOUNT_RESTRICTIONS stuff ---

        /// <summary>
        /// Returns true when the account may use reqAccess; otherwise it may show a dialog and
        /// returns false. targetQty is the total after the change. When targetQty is null, incQty
        /// is added to the count of open registered windows. Example: limit 3 with 2 charts open
        /// and incQty 1 gives 3 &lt;= 3, allowed; incQty 2 gives 4, denied. A flag with no case, or
        /// any exception, also returns false.
        /// </summary>
        public static bool ACCOUNT_AccessPrompt(Form parent, LoginFlags reqAccess, int? targetQty = null, int? incQty = null, bool SymbolRestriction = false, bool ShowPrompt = true, bool IsManual = false, bool IgnoreIfLayoutReload = true, string siteID = null)
        {
            string custMessage = null;
            string siteName = null;
            bool proAccessRequired = false;

            try
            {
                // siteName is used only in the streaming messages; without a siteID those messages
                // end with nothing after "from" or "of".
                if (!string.IsNullOrWhiteSpace(siteID))
                    siteName = CurrentApp.GetSite(siteID)?.ShortName;

                switch (reqAccess)
                {
                    // Single-line cases return true when the restriction property is off and
                    // otherwise set the denial text. SavedOrders, streaming news, MaxPain and
                    // InterestTree test an allow property instead.
                    case LoginFlags.BulkImport:             if( !ACCOUNT_RestrictImport)                    { return true; } custMessage = "Free accounts cannot import settings except ones exported specifically for your own account"; break;
                    case LoginFlags.ConditionalOrders:      if( !ACCOUNT_RestrictConditionalOrders)         { return true; } custMessage = "Free accounts cannot use conditional orders"; break;
                    case LoginFlags.Hotkeys:                if( !ACCOUNT_RestrictHotkeys)                   { return true; } custMessage = "Pro access is required for use of the Streaming API";          proAccessRequired = true; break;
                    case LoginFlags.Hotkeys2:               if( !ACCOUNT_RestrictHotkeys)                   { return true; } custMessage = "Pro access is required for use of Hotkeys"; proAccessRequired = true; break;
                    case LoginFlags.SavedOrders:            if( ACCOUNT_AllowSavedOrders)                   { return true; } custMessage = "Free accounts cannot use Saved Orders"; break;
                    case LoginFlags.AccessCharts:           
                        if (!ACCOUNT_RestrictCharts) { return true; }
                        // The test is <=, so a limit of 3 allows targetQty 3 but not 4. With both
                        // quantities null the case falls to the denial text.
                        if ((targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumCharts))
                        {
                            return true;
                        }
                        else if (targetQty == null && incQty != null)
                        {
                            // from shared, we dont know how many currently have, have to look it up if we have a incQty (increment) param
                            var winRecList = CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(ChartWindow));
                            if( (winRecList.Count + incQty.Value) <= ACCOUNT_RestrictNumCharts)
                                return true;
                        }
                        custMessage = string.Format("Free accounts cannot have more than {0} Charts open", ACCOUNT_RestrictNumCharts);
                        break;

                    // Indicators, candle patterns, alerts and symbols-in-portfolio check only
                    // targetQty; incQty is ignored, so a call with only incQty is denied while the
                    // restriction is on.
                    case LoginFlags.Indicators:
                        if (!ACCOUNT_RestrictIndicators) { return true; }
                        if ((targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumIndicators))
                        {
                            return true;
                        }
                        custMessage = string.Format("Free accounts cannot have more than {0} indicators on a chart", ACCOUNT_RestrictNumIndicators);
                        break;


                    case LoginFlags.CandlePatterns:
                        if (!ACCOUNT_RestrictCandlePatterns) { return true; }
                        if ((targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumCandlePatterns))
                        {
                            return true;
                        }
                        custMessage = string.Format("Free accounts cannot have more than {0} Candle Patterns selected on a chart", ACCOUNT_RestrictNumCandlePatterns);
                        break;

                    case LoginFlags.AccessLevelII:
                        
                        if (!ACCOUNT_RestrictLevelII) { return true; }
                        if ((targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumLevelII))
                        {
                            return true;
                        }
                        else if (targetQty == null && incQty != null)
                        {
                            // from shared, we dont know how many currently have, have to look it up if we have a incQty (increment) param
                            var winRecListLIIPane = CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(LevelIIWindow));
                            var winRecListDOM = CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(DOMWindow));
                            // Level II panes and DOM windows share one limit. Example: limit 2
                            // with one of each open and incQty 1 gives 3 > 2, denied.
                            if ((winRecListLIIPane.Count + winRecListDOM.Count + incQty.Value) <= ACCOUNT_RestrictNumLevelII)
                                return true;
                        }
                        custMessage = string.Format("Free accounts cannot have more than {0} DOM & Level II window{1} open", ACCOUNT_RestrictNumLevelII, ACCOUNT_RestrictNumLevelII == 1 ? "" : "s");

                        break;

                    // Unless this is a symbol check, the Level II limit is tested first by a
                    // recursive call. If that denies, it has already handled any prompt, so this
                    // call returns false without showing a second one.
                    case LoginFlags.AccessLevelIIDOM:  // DOM

                        // always chain to AccessLevelII first
                        if (!SymbolRestriction && !ACCOUNT_AccessPrompt(parent, LoginFlags.AccessLevelII, targetQty, incQty, false, ShowPrompt, IsManual, IgnoreIfLayoutReload) )
                            return false;  // failed - return false now

                        // At this point, if we still have issues, just check SYMBOL (Dont need to diff here)

                        if (!ACCOUNT_RestrictDOM)           { return true; }
                        // The symbol itself is not seen here. Any non-blank allowed-symbols list
                        // denies and shows the list; a blank list allows.
                        if (SymbolRestriction)
                        {
                            if( !string.IsNullOrWhiteSpace(ACCOUNT_RestrictDOMSymbols))
                                custMessage = string.Format("Free accounts have a symbol restriction on the DOM window. Allowed Symbols: {0}", ACCOUNT_RestrictDOMSymbols);
                            else
                                return true;
                        }
                        else
                        {
                            // Once past the shared Level II check, only DOM windows count toward
                            // the DOM limit.
                            if ((targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumDOM))
                            {
                                return true;
                            }
                            else if (targetQty == null && incQty != null)
                            {
                                // from shared, we dont know how many currently have, have to look it up if we have a incQty (increment) param
                                var winRecList = CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(DOMWindow));
                                if ((winRecList.Count + incQty.Value) <= ACCOUNT_RestrictNumDOM)
                                    return true;
                            }
                            custMessage = string.Format("Free accounts cannot have more than {0} DOM window{1} open", ACCOUNT_RestrictNumDOM, ACCOUNT_RestrictNumDOM == 1 ? "" : "s");
                        }
                        break;

                    case LoginFlags.AccessOptRisk:
                        if (!ACCOUNT_RestrictOptRisk)           { return true; }
                        // Follows the same symbol-or-count split as the DOM case, using the Option
                        // Risk limit and OptionRiskWindow counts.
                        if (SymbolRestriction)
                        {
                            if (!string.IsNullOrWhiteSpace(ACCOUNT_RestrictOptRiskSymbols))
                            {
                                // THIS WONT WORK FOR PORTFOLIOS, SINCE IT DOESNT KNOW ALL symbols
                                custMessage = string.Format("Free accounts have a symbol restriction on the Option Risk Analysis window. Allowed Symbols: {0}", ACCOUNT_RestrictOptRiskSymbols);
                            }
                            else
                                return true;
                        }
                        else
                        {
                            if ((targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumOptRisk))
                            {
                                return true;
                            }
                            else if (targetQty == null && incQty != null)
                            {
                                // from shared, we dont know how many currently have, have to look it up if we have a incQty (increment) param
                                var winRecList = CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(OptionRiskWindow));
                                if ((winRecList.Count + incQty.Value) <= ACCOUNT_RestrictNumOptRisk)
                                    return true;
                            }
                            custMessage = string.Format("Free accounts cannot have more than {0} Option Risk Analysis window{1} open", ACCOUNT_RestrictNumOptRisk, ACCOUNT_RestrictNumOptRisk == 1 ? "" : "s");
                        }
                        break;

                    case LoginFlags.AccessAlert:
                        if (!ACCOUNT_RestrictAlerts)			{ return true; }
                        if( (targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumAlerts)){ return true; }
                        custMessage = string.Format("Free accounts cannot have more than {0} active Alerts", ACCOUNT_RestrictNumAlerts);
                    break;
                    case LoginFlags.AccessPort:
                        if (!ACCOUNT_RestrictPortfolios)			{ return true; }
                        if( (targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumPortfolios)){ return true; }
                        else if( targetQty == null && incQty != null )
                        {
                            // from shared, we dont know how many currently have, have to look it up if we have a incQty (increment) param
                            var winRecList = CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(PortfolioWindow));
                            if ((winRecList.Count + incQty.Value) <= ACCOUNT_RestrictNumPortfolios)
                                return true;
                        }
                        custMessage = string.Format("Free accounts cannot have more than {0} Portfolio window{1} open", ACCOUNT_RestrictNumPortfolios, ACCOUNT_RestrictNumPortfolios == 1 ? "" : "s");
                    break;
                    case LoginFlags.AccessTradingAccounts:
                        if (!ACCOUNT_RestrictTradingAccounts)			{ return true; }
                        if( (targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumTradingAccounts)){ return true; }
                        // After the first prompt for this limit, later non-manual calls return
                        // false at once, with no trace and no dialog; manual calls still prompt.
                        if (PromptedMaxTradeAccounts && !IsManual)  { return false; }
                        // Set before the prompt conditions are checked, so it is set even when
                        // ShowPrompt is false or the throttle suppresses the dialog.
                        PromptedMaxTradeAccounts = true;
                        custMessage = string.Format("Free accounts cannot have more than {0} active Trading Account{1}", ACCOUNT_RestrictNumTradingAccounts, ACCOUNT_RestrictNumTradingAccounts == 1 ? "" : "s");
                    break;
                    case LoginFlags.TradingAutoTransmit:    if( !ACCOUNT_RestrictTradingAutoTransmit)       { return true; } custMessage = "Auto-Transmit is not enabled for free accounts"; break;
                    case LoginFlags.SymbolsInPortfolio:
                        if (!ACCOUNT_RestrictSymbolsInPortfolio)
                        {
                            return true;
                        }
                        if ((targetQty != null && targetQty.Value <= ACCOUNT_RestrictNumSymbolsInPortfolio))
                        {
                            return true;
                        }

                        custMessage = string.Format("Free accounts cannot have more than {0} symbols displayed in each portfolio", ACCOUNT_RestrictNumSymbolsInPortfolio);


                    break;
                    case LoginFlags.AccessFinStreamingNews: if (ACCOUNT_StreamingNews) { return true; } custMessage = "Premium access is required to use Streaming News from " + siteName; break;
                    case LoginFlags.AuthStreamingStock:
                        {
                            // Access is granted only when ACCOUNT_RestrictSites returns false for
                            // this siteID.
                            if (!ACCOUNT_RestrictSites(LoginFlags.AuthStreamingStock, siteID))
                            {
                                return true;
                            }

                            custMessage = "Premium access is required for use of " + siteName;
                        }
                        break;
                    case LoginFlags.MaxPain:                if (ACCOUNT_TrialSub) { return true; } custMessage = "Free accounts cannot use the MAX PAIN feature on the charts."; break;
                    case LoginFlags.InterestTree:           if (ACCOUNT_TrialSub) { return true; } custMessage = "Free accounts cannot use the INTEREST TREE feature on the charts."; break;
                }

                // Reached for every denial and for flags with no case, before any decision to
                // prompt.
                if (MTLogging.Level(TRADELOG_NUMDAYSSAVED)) Trace.WriteLine(string.Format("ACCCOUNT_AccessPrompt: ACCOUNT RESTRICTED: reqAccess={0}, proAccessRequired={1}, targetQty={2}, incQty={3}, ShowPrompt={4}, InLayoutReload={5}, _lastAccountAccessPrompt={6}", reqAccess, proAccessRequired, targetQty, incQty, ShowPrompt, CurrentApp.InLayoutReload, _lastAccountAccessPrompt), "~INF~");

                // A dialog needs denial text, no active layout reload unless IgnoreIfLayoutReload
                // is false, ShowPrompt, and either IsManual or more than 5 s since the last
                // prompt. Example: automatic denials at t and t+3 s show one dialog; one at t+6 s
                // shows another.
                if ( (custMessage != null && (!IgnoreIfLayoutReload || !CurrentApp.InLayoutReload) ) && 
                    ShowPrompt && (IsManual || _lastAccountAccessPrompt < DateTime.UtcNow.AddSeconds(-5)) ) // only show this once / 5 seconds
                {
                    // Stamped before the dialog so calls arriving while it is being posted are
                    // throttled; it is stamped again after the dialog call returns, so for a modal
                    // dialog the 5 s count from closing.
                    _lastAccountAccessPrompt = DateTime.UtcNow;

                    var title = "ChartPattern Trader - Account Restriction";
                    var message = null as string;
                    var contentMsg = "To get rid of this and other restrictions, please change your account to one of the <A href=\"SITELOGIN:https://www.app-vendor.example/account/pricing/#\">paid subscription plans</A>";
                    // A full subscriber hitting a pro-only feature gets the premium wording and
                    // the pro-plan link. All others get the free wording, with the pro link text
                    // only when pro access is required.
                    if (ACCOUNT_FullSub & proAccessRequired)
                    {
                        message = "You are currently using a Premium Access ChartPattern Trader account.\r\n" + custMessage + ".";
                        contentMsg = "To enable Pro level functionality, please change your account to the <A href=\"SITELOGIN:https://www.app-vendor.example/account/pricing/#\">PRO subscription plan</A>";
                    }
                    else
                    {
                        message = "You are currently using a free ChartPattern Trader account.\r\n" + custMessage + ".";
                        if (proAccessRequired)
                            contentMsg = "To enable Pro level functionality and get rid of other restrictions, please change your account to the <A href=\"SITELOGIN:https://www.app-vendor.example/account/pricing/#\">PRO subscription plan</A>";
                    }


                    // Declared before the lambda and assigned just before it runs, so the closure
                    // sees the final value. It is null only when there is neither a logo window
                    // nor a parent, and that case makes the dialog modal.
                    Form callParent = null as Form;

                    SendOrPostCallback prompt = (state) =>
                    {
                        TaskDialogParams tdp = new TaskDialogParams();
                        tdp.EventID = "ACCTACCESSRESTRICT";
                        tdp.DuplicateEventHandling = DupEventAction.TurnOffMessage;
                        tdp.DuplicateEventAction = DialogResult.None;
                        // The owner is resolved from state: a content window is used itself, an
                        // indicator selection gives its ParentChart, a pattern selection gives its
                        // MTParent, and any other form gives its ParentForm when that is an
                        // MTContentWindow. The content-window test comes before the generic Form
                        // branch.
                        if (state is MTContentWindow)
                            tdp.Owner = state as Form;
                        else if (state is ChartIndSelection)
                            tdp.Owner = (state as ChartIndSelection).ParentChart as Form;
                        else if (state is ChartPatternSelection)
                            tdp.Owner = (state as ChartPatternSelection).MTParent;
                        else if (state is Form)
                        {
                            tdp.Owner = (state as Form).ParentForm as MTContentWindow;
                            
                        }

                      

                        tdp.Title = title;
                        tdp.MainInstruction = message;
                        tdp.Content = contentMsg;
                        tdp.Buttons = eTaskDialogButtons.OK;
                        tdp.MainIcon = eSysIcons.Information;
                        tdp.FooterIcon = eSysIcons.None;
                        tdp.IsModal = false;
                        tdp.CloseOnLinkClick = true;

                        // Passes a prompt timeout of 30 seconds to the dialog.
                        tdp.PromptTimeoutSeconds = 30;

                        if (callParent == null)
                            tdp.IsModal = true;

                        TaskDialog.TaskDialog.ShowTaskDialogBox(tdp);
                        _lastAccountAccessPrompt = DateTime.UtcNow; // update it for when we close the dialog;
                    };

                    // The logo window is preferred over parent. A managed window gets the prompt
                    // posted to its UI with itself as state; otherwise the prompt runs at once
                    // with parent as state, so the owner comes from parent.
                    callParent = CurrentApp.Logo?.GetLogoWin() ?? parent;
                    if(callParent is MTManagedWindow)
                        (callParent as MTManagedWindow).UIPost(prompt, callParent);
                    else
                        prompt(parent);
                }
            }
            catch (Exception err)
            {
                // Logs the flag and any denial text, then falls through to return false.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, err, string.Format("reqAccess={0} custMessage={1}", reqAccess, custMessage));
            }
            return false;
        }


        /// <summary>
        /// These three always return true, whatever the account.
        /// </summary>
        public static bool ACCOUNT_Trading { get { return true; } }
        public static bool ACCOUNT_ChartTrading { get { return true; } }
        public static bool ACCOUNT_AlertSystem { get { return true; } }

        /// <summary>
        /// True only with a signed-in account whose flags include FullSub.
        /// </summary>
        public static bool ACCOUNT_FullSub
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.FullSub) != 0;
            }
        }

        /// <summary>
        /// Either an explicit trial or a full subscription counts, so every full subscriber also
        /// passes this check. It gates MaxPain, InterestTree and PREM indicators.
        /// </summary>
        public static bool ACCOUNT_TrialSub
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & (LoginFlags.TrialSub_Explicit | LoginFlags.FullSub)) != 0;
            }
        }

        public static bool ACCOUNT_AllowUnofficialSites
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AllowUnofficialSites) != 0;
            }
        }
        /// <summary>
        /// For the flag-based Restrict properties, a set bit means restricted, and a null account
        /// means unrestricted. The same LoginFlags values serve as feature ids in
        /// ACCOUNT_AccessPrompt.
        /// </summary>
        public static bool ACCOUNT_RestrictCharts
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessCharts) != 0;
            }
        }
        /// <summary>
        /// Gives the account's limit only while restricted and 0 otherwise. Callers check the
        /// restriction first, so the 0 is never used as a limit there.
        /// </summary>
        public static int ACCOUNT_RestrictNumCharts
        {
            get
            {
                return ACCOUNT_RestrictCharts ? AppAccount.RESTRICT_Charts : 0;
            }
        }

        public static bool ACCOUNT_RestrictIndicators
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.Indicators) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumIndicators
        {
            get
            {
                return ACCOUNT_RestrictIndicators ? AppAccount.RESTRICT_Indicators : 0;
            }
        }

        public static bool ACCOUNT_RestrictCandlePatterns
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.CandlePatterns) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumCandlePatterns
        {
            get
            {
                return ACCOUNT_RestrictCandlePatterns ? AppAccount.RESTRICT_CandlePatterns : 0;
            }
        }

        public static bool ACCOUNT_RestrictLevelII
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessLevelII) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumLevelII
        {
            get
            {
                return ACCOUNT_RestrictLevelII ? AppAccount.RESTRICT_LevelII : 0;
            }
        }

        public static bool ACCOUNT_RestrictAlerts
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessAlert) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumAlerts
        {
            get
            {
                return ACCOUNT_RestrictAlerts ? AppAccount.RESTRICT_Alerts : 0;
            }
        }

        public static bool ACCOUNT_RestrictPortfolios
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessPort) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumPortfolios
        {
            get
            {
                return ACCOUNT_RestrictPortfolios ? AppAccount.RESTRICT_Portfolios : 0;
            }
        }

        public static bool ACCOUNT_RestrictTradingAccounts
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessTradingAccounts) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumTradingAccounts
        {
            get
            {
                return ACCOUNT_RestrictTradingAccounts ? AppAccount.RESTRICT_TradingAccounts : 0;
            }
        }
        public static bool ACCOUNT_RestrictTradingAutoTransmit
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.TradingAutoTransmit) != 0;
            }
        }

        public static bool ACCOUNT_RestrictSymbolsInPortfolio
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.SymbolsInPortfolio) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumSymbolsInPortfolio
        {
            get
            {
                return ACCOUNT_RestrictSymbolsInPortfolio ? AppAccount.RESTRICT_SymbolsInPorts : 0;
            }
        }

        /// <summary>
        /// Follows the same flag-and-limit pattern for days on charts; ACCOUNT_AccessPrompt has no
        /// case for it.
        /// </summary>
        public static bool ACCOUNT_RestrictDaysOnCharts
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessDaysOnCharts) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumDaysOnCharts
        {
            get
            {
                return ACCOUNT_RestrictDaysOnCharts ? AppAccount.RESTRICT_DaysOnCharts : 0;
            }
        }

        public static bool ACCOUNT_RestrictOptRisk
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessOptRisk) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumOptRisk
        {
            get
            {
                return ACCOUNT_RestrictOptRisk ? AppAccount.RESTRICT_OptRisk : 0;
            }
        }
        /// <summary>
        /// Null while Option Risk is unrestricted; a non-blank list makes symbol checks deny.
        /// </summary>
        public static string ACCOUNT_RestrictOptRiskSymbols
        {
            get
            {
                return ACCOUNT_RestrictOptRisk ? AppAccount.RESTRICT_OptRiskSymbols : null;
            }
        }
        public static bool ACCOUNT_RestrictDOM
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessLevelIIDOM) != 0;
            }
        }
        public static int ACCOUNT_RestrictNumDOM
        {
            get
            {
                return ACCOUNT_RestrictDOM ? AppAccount.RESTRICT_DOM : 0;
            }
        }
        /// <summary>
        /// Null while DOM is unrestricted; a blank or null list lets symbol checks pass.
        /// </summary>
        public static string ACCOUNT_RestrictDOMSymbols
        {
            get
            {
                return ACCOUNT_RestrictDOM ? AppAccount.RESTRICT_DOMSymbols : null;
            }
        }
        /// <summary>
        /// Unlike the flag-based properties, a null account counts as restricted here, so
        /// conditional orders are denied before login.
        /// </summary>
        public static bool ACCOUNT_RestrictConditionalOrders
        {
            get
            {
                return AppAccount == null || AppAccount.RESTRICT_ConditionalOrders;
            }
        }
        public static bool ShowHotkeys => true;
        /// <summary>
        /// Reads and writes RUserConfig directly, with no caching in this class.
        /// </summary>
        public static bool TRADEADMIN_SyncAccounts
        {
            get
            {
                return RUserConfig.TRADEADMIN_SyncAccounts;
            }
            set
            {
                RUserConfig.TRADEADMIN_SyncAccounts = value;
            }
        }
        /// <summary>
        /// A null account counts as restricted, so both hotkey features are denied before login.
        /// </summary>
        public static bool ACCOUNT_RestrictHotkeys
        {
            get
            {
                return AppAccount == null || AppAccount.RESTRICT_Hotkeys;
            }
        }
        /// <summary>
        /// Named as a permission: false for a null account, so saved orders are denied before
        /// login.
        /// </summary>
        public static bool ACCOUNT_AllowSavedOrders
        {
            get
            {
                return AppAccount != null && !AppAccount.RESTRICT_SavedOrders;
            }
        }
        public static bool ACCOUNT_RestrictImport
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.BulkImport) != 0;
            }
        }
        public static bool ACCOUNT_StreamingNews
        {
            get
            {
                return AppAccount != null && (AppAccount.Flags & LoginFlags.AccessFinStreamingNews) != 0;
            }
        }
        /// <summary>
        /// True when stock streaming is requested and the account has that flag, or when streamerID
        /// appears in RESTRICT_Sites. The pipes stop partial matches: with "|AB|", id "A" looks for
        /// "|A|" and does not match.
        /// </summary>
        public static bool ACCOUNT_RestrictSites(LoginFlags reqFlags, string streamerID)
        {
            if ((reqFlags & LoginFlags.AuthStreamingStock) != 0)
            {
                // if we are looking for stock streaming, check if user has that ACCESS
                if (AppAccount != null && (AppAccount.Flags & LoginFlags.AuthStreamingStock) != 0)
                {
                    return true;
                }
            }

            // check for streamer specific access
            if (!string.IsNullOrWhiteSpace(streamerID))
            {
                if (AppAccount?.RESTRICT_Sites?.Contains("|" + streamerID + "|") == true)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// A blank authAccessID needs no authorization; otherwise the ids are split on '|' with
        /// empty entries dropped. One granting id is enough: PREM through a trial or full
        /// subscription, or any listed id when AUTHIND_AccessClasses is set. Example: "PREM|X1"
        /// passes for a trial user even without indicator classes.
        /// </summary>
        public static bool ACCOUNT_IsIndAuthorized(string authAccessID)
        {
            if (string.IsNullOrWhiteSpace(authAccessID))  // No Authorization required
                return true;
            if(AppAccount == null)
                return false;

            // check for any indicator authorizations (split ids first)
            var ids = authAccessID.Split( new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            foreach(var id in ids)
            {
                // special case - PREM is granted by general trial sub access
                if (id == "PREM" && ACCOUNT_TrialSub)
                    return true;

                // When AUTHIND_IDs is null, the comparison is null != false, which is true, so the
                // class flag alone grants the id.
                if ((AppAccount.Flags & LoginFlags.AUTHIND_AccessClasses) != 0 && AppAccount.AUTHIND_IDs?.Contains("|" + id + "|") != false)
                    return true;
            }

            return false;
        }

        #endregion

        #region -- Alert Session Locking ---

        /// <summary>
        /// Returns the AlertSessions folder path under the user's local data path; nothing is
        /// created.
        /// </summary>
        public static string AlertSessionPath => Path.Combine(UserLocalDataPath, "AlertSessions");

        #endregion

        #region --- NEW ACCOUNT FLAGS AND RESTRICTION PROMP CODE ---

        /// <summary>
        /// Returns LoginFlags.None before login, so callers can test bits without a null check.
        /// </summary>
        public static LoginFlags UserLoginFlags
        {
            get
            {
                return AppAccount == null ? LoginFlags.None : AppAccount.Flags;
            }
        }

        #endregion

        /// <summary>
        /// While the cache is null it checks for an attached debugger on every call. Once true it
        /// stays true even after the debugger detaches; without a debugger it returns false.
        /// </summary>
        public static bool IsDevEnvironment
        {
            get
            {
                if (_devEnvirontment == null && Debugger.IsAttached)
                    _devEnvirontment = true;

                return _devEnvirontment ?? false;
            }
        }

        /// <summary>
        /// Outside the development environment the getter ignores the stored value and returns
        /// true. The setter pushes the effective value to IndEditorHost, so setting false there
        /// still passes true.
        /// </summary>
        public static bool DefaultPopupAutoClose
        {
            get
            {
                return IsDevEnvironment ? _defaultPopupAutoClose : true;
            }
            set
            {
                _defaultPopupAutoClose = value;
                IndEditorHost.DefaultPopupAutoClose = DefaultPopupAutoClose;
            }
        }

        /// <summary>
        /// Reads /RAPIDSTART once, only in the development environment, and caches the result.
        /// Elsewhere it returns false and caches nothing.
        /// </summary>
        public static bool IsDevRapidStart
        {
            get
            {
                if (_isDevRapidStart == null && IsDevEnvironment)
                    _isDevRapidStart = CurrentApp.CommandLineGetBool("/RAPIDSTART");

                return _isDevRapidStart ?? false;
            }
        }

        /// <summary>
        /// Returns null while no layout configuration is loaded.
        /// </summary>
        public static string CurrentLayoutFileName
        {
            get
            {
                return LayoutConfig == null ? null : LayoutConfig.ConfigFileName;
            }
        }
    }
}
