/*
 * Exposes application and user settings as static properties, most of which read and write fields
 * on RUserConfig, LUserConfig or AppConfig. Many setters do more than store the value: they
 * restart the HTTP or WebSocket API, pass proxy values to the socket layer, or raise
 * DataFilterChanged or ChartSettingsChanged asynchronously. The option lists and the OptionChains
 * instance are built lazily on first access and then cached in static fields, so every caller
 * shares the same instance. It also holds the trading PIN rules, which count failed attempts and
 * clear the PIN after repeated failures, and a polling wait that blocks until the application is
 * active and ready.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        /// <summary>
        /// Menu entries for clearing intraday data. Key 0 clears everything, a positive key N
        /// clears the N most recent days, and a negative key -N clears the N oldest days. Key 999
        /// with text "---" marks a separator and appears twice, so lookups by key cannot tell the
        /// two apart. The list is built once, so its translated texts come from the language in
        /// effect on first access.
        /// </summary>
        public static List<KeyValuePair<int, string>> ClearDataIntradayOptions
        {
            get
            {
                if (_clearDataIntradayOptions == null)
                {
                    List<KeyValuePair<int, string>> tmp = new List<KeyValuePair<int, string>>();
                    tmp.Add(new KeyValuePair<int, string>(0, MTTranslate.Main.GetMiscString("CLEARDATA_ALL", "Clear All", true)));
                    tmp.Add(new KeyValuePair<int, string>(999, "---"));

                    tmp.Add(new KeyValuePair<int, string>(1, MTTranslate.Main.GetMiscString("CLEARDATA_CURRENT", "Clear Current Day", true)));
                    tmp.Add(new KeyValuePair<int, string>(2, MTTranslate.Main.GetMiscString("CLEARDATA_CUR2", "Clear Most Current 2 Days", true)));
                    tmp.Add(new KeyValuePair<int, string>(3, MTTranslate.Main.GetMiscString("CLEARDATA_CUR3", "Clear Most Current 3 Days", true)));
                    tmp.Add(new KeyValuePair<int, string>(4, MTTranslate.Main.GetMiscString("CLEARDATA_CUR4", "Clear Most Current 4 Days", true)));
                    tmp.Add(new KeyValuePair<int, string>(5, MTTranslate.Main.GetMiscString("CLEARDATA_CUR5", "Clear Most Current 5 Days", true)));
                    tmp.Add(new KeyValuePair<int, string>(999, "---"));

                    tmp.Add(new KeyValuePair<int, string>(-1, MTTranslate.Main.GetMiscString("CLEARDATA_OLDEST", "Clear Oldest Day", true)));
                    tmp.Add(new KeyValuePair<int, string>(-2, MTTranslate.Main.GetMiscString("CLEARDATA_OLD2", "Clear Oldest 2 Days", true)));
                    tmp.Add(new KeyValuePair<int, string>(-3, MTTranslate.Main.GetMiscString("CLEARDATA_OLD3", "Clear Oldest 3 Days", true)));
                    tmp.Add(new KeyValuePair<int, string>(-4, MTTranslate.Main.GetMiscString("CLEARDATA_OLD4", "Clear Oldest 4 Days", true)));
                    tmp.Add(new KeyValuePair<int, string>(-5, MTTranslate.Main.GetMiscString("CLEARDATA_OLD5", "Clear Oldest 5 Days", true)));

                    // The field is assigned only after the list is complete, so a reader never
                    // sees a half-filled list through the field.
                    _clearDataIntradayOptions = tmp;
                }
                return _clearDataIntradayOptions;
            }
        }

        public static SymbolLinkManager SymbolLinkMgr
        {
            get { return RUserConfig.SymbolLinkMgr; }
            set { RUserConfig.SymbolLinkMgr = value; }
        }
        public static TraceLinkManager TraceLinkMgr
        {
            get { return _traceLinkMgr; }
        }

        /// <summary>
        /// When a data store is open, its own value wins over AppConfig. Otherwise the AppConfig
        /// value is returned.
        /// </summary>
        public static int MaxStoredDays
        {
            get
            {
                if (CurrentApp != null && CurrentApp.SDATA != null && CurrentApp.SDATA.IsOpen)
                {
                    // A stored value of zero is treated as unset: the AppConfig value is copied
                    // into the store and then returned.
                    if (CurrentApp.SDATA.MaxStoredDays == 0)
                        CurrentApp.SDATA.MaxStoredDays = AppConfig.MaxStoredDays;
                    return CurrentApp.SDATA.MaxStoredDays;
                }
                else
                    return AppConfig.MaxStoredDays;
            }
            // Writes the value to both AppConfig and, if one is open, the data store, so the
            // getter's two branches stay in agreement.
            set
            {
                AppConfig.MaxStoredDays = value;
                if (CurrentApp != null && CurrentApp.SDATA != null && CurrentApp.SDATA.IsOpen)
                {
                    CurrentApp.SDATA.MaxStoredDays = value;
                }
            }
        }
        ///*** Performance ***///
        public static int PERFORMANCE_CHART_SLEEP
        {
            // When Charts_no_increase is set, the result is the configured sleep plus
            // CHART_Performance. It gets neither the FastCharts halving nor the handle-count term.
            get
            {
                if (Charts_no_increase)
                    return AppConfig.PERFORMANCE_CHART_SLEEP + CHART_Performance;
                else
                {
                    // The larger of the current and average process handle counts drives extra
                    // delay. Example with TRADELOG_NUMDAYSSAVED of 5 and 3200 handles:
                    // (3200-1200)/5 = 400, extraSleep = (400/200)*100 = 200 (50 with FastCharts),
                    // so 600 is added. TRADELOG_NUMDAYSSAVED must be nonzero or the division
                    // throws.
                    int handleAvg = Math.Max(CurrentApp.ProcessHandleCount, CurrentApp.ProcessHandleCountAvg);
                    int doubleSleep = (handleAvg - 1200) / TRADELOG_NUMDAYSSAVED;
                    int extraSleep = (doubleSleep / 200) * (FastCharts ? 50 : 100);
                    // The added delay is clamped to 0..1100 ms. A handle count below 1200 gives a
                    // negative value, which becomes 0.
                    doubleSleep = Math.Max(0, Math.Min(doubleSleep + extraSleep, 1100));

                    // FastCharts halves the configured base sleep (integer division) before
                    // CHART_Performance and the handle-based delay are added.
                    return AppConfig.PERFORMANCE_CHART_SLEEP / (FastCharts ? 2 : 1) + CHART_Performance + doubleSleep;
                }
            }
        }
        public static int PERFORMANCE_INLINECHART_SLEEP
        {
            get
            {
                // Same handle-based calculation as the chart sleep, but the extra step is always
                // 100, the cap is 1200 ms, and there is no FastCharts halving.
                int handleAvg = Math.Max(CurrentApp.ProcessHandleCount, CurrentApp.ProcessHandleCountAvg);
                int doubleSleep = (handleAvg - 1200) / TRADELOG_NUMDAYSSAVED;
                int extraSleep = (doubleSleep / 200) * 100;
                doubleSleep = Math.Max(0, Math.Min(doubleSleep + extraSleep, 1200));

                return AppConfig.PERFORMANCE_INLINECHART_SLEEP + CHART_InlinePerformance + (doubleSleep);
            }
        }
        public static int PERFORMANCE_PORT_SLEEP
        {
            get
            {
                return AppConfig.PERFORMANCE_PORT_SLEEP;
            }
        }
        public static int PERFORMANCE_LEVELII_SLEEP
        {
            get
            {
                return AppConfig.PERFORMANCE_LEVELII_SLEEP;
            }
        }
        public static int PERFORMANCE_CUSTDEPTH_SLEEP
        {
            get
            {
                return AppConfig.PERFORMANCE_CUSTDEPTH_SLEEP;
            }
        }
        public static int PERFORMANCE_RAWDATA_SLEEP
        {
            get
            {
                return AppConfig.PERFORMANCE_RAWDATA_SLEEP;
            }
        }
        public static int PERFORMANCE_NEWS_SLEEP
        {
            get
            {
                return AppConfig.PERFORMANCE_NEWS_SLEEP;
            }
        }

        /// <summary>
        /// Default spin steps for trade prices. Each KeyVal pairs a threshold string with a step
        /// string. Keys ascend and end at int.MaxValue. The cached list is shared, so a change made
        /// to it is seen by every later caller.
        /// </summary>
        public static List<KeyVal> DEFAULT_PRICE_Spins
        {
            get
            {
                if (_default_PRICE_Spins == null)
                {
                    _default_PRICE_Spins = new List<KeyVal>();
                    _default_PRICE_Spins.Add(new KeyVal("0.0001", "0.00000001"));
                    _default_PRICE_Spins.Add(new KeyVal("0.1", "0.00001"));
                    _default_PRICE_Spins.Add(new KeyVal("1", "0.001"));
                    _default_PRICE_Spins.Add(new KeyVal("1000", "0.01"));
                    _default_PRICE_Spins.Add(new KeyVal(int.MaxValue.ToString(), "0.1"));
                }
                return _default_PRICE_Spins;
            }
        }
        /// <summary>
        /// Same layout as DEFAULT_PRICE_Spins, with a different set of thresholds and steps. The
        /// list is built once and shared.
        /// </summary>
        public static List<KeyVal> DEFAULT_NONTRADE_PRICE_Spins
        {
            get
            {
                if (_default_NONTRADE_PRICE_Spins == null)
                {
                    _default_NONTRADE_PRICE_Spins = new List<KeyVal>();
                    _default_NONTRADE_PRICE_Spins.Add(new KeyVal("0.1", "0.00001"));
                    _default_NONTRADE_PRICE_Spins.Add(new KeyVal("1", "0.001"));
                    _default_NONTRADE_PRICE_Spins.Add(new KeyVal("10", "0.01"));
                    _default_NONTRADE_PRICE_Spins.Add(new KeyVal("100", "0.05"));
                    _default_NONTRADE_PRICE_Spins.Add(new KeyVal(int.MaxValue.ToString(), "0.1"));
                }
                return _default_NONTRADE_PRICE_Spins;
            }
        }
        /// <summary>
        /// Option-price variant of the spin table. Keys ascend and end at int.MaxValue. The list is
        /// cached and shared.
        /// </summary>
        public static List<KeyVal> DEFAULT_OPTION_PRICE_Spins
        {
            get
            {
                if (_default_OPTION_PRICE_Spins == null)
                {
                    _default_OPTION_PRICE_Spins = new List<KeyVal>();
                    _default_OPTION_PRICE_Spins.Add(new KeyVal("0.01", "0.001"));
                    _default_OPTION_PRICE_Spins.Add(new KeyVal("3", "0.01"));
                    _default_OPTION_PRICE_Spins.Add(new KeyVal("100", "0.05"));
                    _default_OPTION_PRICE_Spins.Add(new KeyVal(int.MaxValue.ToString(), "0.1"));
                }
                return _default_OPTION_PRICE_Spins;
            }
        }
        /// <summary>
        /// Quantity spin table with whole-number steps. The last key, int.MaxValue, carries a step
        /// of 100.
        /// </summary>
        public static List<KeyVal> DEFAULT_QTY_Spins
        {
            get
            {
                if (_default_QTY_Spins == null)
                {
                    _default_QTY_Spins = new List<KeyVal>();
                    _default_QTY_Spins.Add(new KeyVal("20", "1"));
                    _default_QTY_Spins.Add(new KeyVal("100", "10"));
                    _default_QTY_Spins.Add(new KeyVal("500", "50"));
                    _default_QTY_Spins.Add(new KeyVal(int.MaxValue.ToString(), "100"));
                }
                return _default_QTY_Spins;
            }
        }
        /// <summary>
        /// A single entry keyed by int.MaxValue, so one step of 0.1 covers the whole percent range.
        /// </summary>
        public static List<KeyVal> DEFAULT_PERCENT_Spins
        {
            get
            {
                if (_default_PERCENT_Spins == null)
                {
                    _default_PERCENT_Spins = new List<KeyVal>();
                    _default_PERCENT_Spins.Add(new KeyVal(int.MaxValue.ToString(), "0.1"));
                }
                return _default_PERCENT_Spins;
            }
        }

        /// <summary>
        /// Creates the shared OptionChains instance on first use.
        /// </summary>
        public static OptionChains OptionChains
        {
            get
            {
                if (_optionChains == null)
                {
                    // CompareExchange installs the new instance only if the field is still null.
                    // Only the thread whose instance won sets the save directory; an instance
                    // built by a losing thread is discarded.
                    if (Interlocked.CompareExchange(ref _optionChains, new OptionChains(), null) == null)
                        _optionChains.SaveDirectoryPath = Path.Combine(UserLocalDataPath, "OptionChains");
                }
                return _optionChains;
            }
        }

        /// <summary>
        /// Holds a UTC expiry time. The getter resets it to DateTime.MinValue once the synced UTC
        /// clock has passed it, so callers only ever see a future time or MinValue.
        /// </summary>
        public static DateTime TRADE_LimitToCloseExpireTime
        {
            get
            {
                if (_trade_LimitToCloseExpireTime < PRIRONOR.Shared.MTUtil.UtcNowSynced)
                    _trade_LimitToCloseExpireTime = DateTime.MinValue;
                return _trade_LimitToCloseExpireTime;
            }
            set
            {
                // The time can only move later. Example: with 10:00 stored, setting 09:00 is
                // ignored and setting 11:00 replaces it.
                if (value < _trade_LimitToCloseExpireTime)
                    return;
                // Any value more than one day ahead of the synced clock is cut down to exactly now
                // plus one day.
                if (value > PRIRONOR.Shared.MTUtil.UtcNowSynced.AddDays(1))
                    value = PRIRONOR.Shared.MTUtil.UtcNowSynced.AddDays(1);
                _trade_LimitToCloseExpireTime = value;
            }
        }


        /// <summary>
        /// Polls every 100 ms and blocks the calling thread until the application is ready for user
        /// interaction: windows enabled, activated or focused, user loaded, EULA signed, and not in
        /// a layout reload or startup. A timeout of zero or less waits with no time limit. Returns
        /// false on timeout or once shutdown begins.
        /// </summary>
        public static bool WaitForAppActivated(long timeout)
        {
            DateTime endTicks = DateTime.MaxValue;
            if (timeout > 0)
                endTicks = DateTime.UtcNow.AddMilliseconds(timeout);

            while (DateTime.UtcNow < endTicks)
            {
                // Which activation test applies depends on BringWindowsToFrontWhenActive: the
                // window manager's IsAppActivated flag, or WinAPI.AppIsFocused otherwise.
                if (BringWindowsToFrontWhenActive)
                {
                    if (!CurrentApp.RWinManager.AllWindowsDisabled && CurrentApp.RWinManager.IsAppActivated && IsUserLoaded && EULASigned
                        && !CurrentApp.InLayoutReload && !CurrentApp.InStartup)
                        return true;
                }
                else
                {
                    if (!CurrentApp.RWinManager.AllWindowsDisabled && WinAPI.AppIsFocused && IsUserLoaded && EULASigned
                        && !CurrentApp.InLayoutReload && !CurrentApp.InStartup)
                        return true;
                }

                // Shutdown is checked only after a readiness check has failed, so a loop started
                // during shutdown can still return true if every condition holds.
                if (CurrentApp.InShutdown)
                    return false;
                Thread.Sleep(100);
            }
            return false;
        }

        [CategoryAttribute("AppAPI")]
        [MTProperty("Legacy API Enabled", PropDisplayType.CheckBox, false)]
        public static bool APIHTTPEnabled
        {
            get
            {
                return LUserConfig.APIHTTPEnabled;
            }
            // Setting the same value does nothing, so the HTTP API is started or stopped only on a
            // real change.
            set
            {
                if (LUserConfig.APIHTTPEnabled == value)
                    return;

                LUserConfig.APIHTTPEnabled = value;
                // APIHTTPEnabled now reads the value just stored, so this branch follows the new
                // setting.
                if (APIHTTPEnabled)
                {
                    CurrentApp.API_HTTPStart();
                }
                else
                {
                    CurrentApp.API_HTTPStop();
                }
            }
        }

        [CategoryAttribute("AppAPI")]
        [MTProperty("API HTTP Port", PropDisplayType.Numeric, 16239)]
        [MTDisplayMinMax(100, 99999999)]
        public static ushort APIHTTPPort
        {
            get
            {
                return LUserConfig.APIHTTPPort;
            }
            // A changed port restarts the HTTP API only while it is enabled. When disabled, the
            // port is simply stored for the next start.
            set
            {
                if (LUserConfig.APIHTTPPort == value)
                    return;

                LUserConfig.APIHTTPPort = value;
                if (APIHTTPEnabled)
                {
                    CurrentApp.API_HTTPStop();
                    CurrentApp.API_HTTPStart();
                }
            }
        }

        [CategoryAttribute("AppAPI")]
        [MTProperty("Allow HTTP connections from local/private network", PropDisplayType.CheckBox, false)]
        public static bool APIHTTPAllowLocal
        {
            get
            {
                return LUserConfig.APIHTTPAllowLocal;
            }
            // Changing local-network access takes effect by a stop and start of the running HTTP
            // API. When the API is disabled, the value is only stored.
            set
            {
                if (LUserConfig.APIHTTPAllowLocal == value)
                    return;

                LUserConfig.APIHTTPAllowLocal = value;
                if (APIHTTPEnabled)
                {
                    CurrentApp.API_HTTPStop();
                    CurrentApp.API_HTTPStart();
                }
            }
        }

        [MTProperty("WebSocket API Enabled", PropDisplayType.CheckBox, false)]
        public static bool APIWSEnabled
        {
            get
            {
                return LUserConfig.APIWSEnabled;
            }
            // Starts or stops the WebSocket API only when the value actually changes. The stop
            // passes a reason text.
            set
            {
                if (LUserConfig.APIWSEnabled == value)
                    return;

                LUserConfig.APIWSEnabled = value;

                if (APIWSEnabled)
                {
                    CurrentApp.API_WSStart();
                }
                else
                {
                    CurrentApp.API_WSStop("API disabled in Main App Settings");
                }
            }
        }

        [MTProperty("WebSocket API Port", PropDisplayType.Numeric, 16400)]
        [MTDisplayMinMax(100, 99999999)]
        public static ushort APIWSPort
        {
            get
            {
                return LUserConfig.APIWSPort;
            }
            // A changed WebSocket port restarts the API only while it is enabled. The stop reason
            // text names the port change.
            set
            {
                if (LUserConfig.APIWSPort == value)
                    return;

                LUserConfig.APIWSPort = value;

                if (APIWSEnabled)
                {
                    CurrentApp.API_WSStop("API Port changed in Main App Settings");
                    CurrentApp.API_WSStart();
                }
            }
        }

        [MTProperty("Allow WebSocket connections from local/private network", PropDisplayType.CheckBox, false)]
        public static bool APIWSAllowLocal
        {
            get
            {
                return LUserConfig.APIWSAllowLocal;
            }
            // A stop and start applies the new local-connection rule to the running WebSocket API.
            // When the API is disabled, nothing else happens.
            set
            {
                if (LUserConfig.APIWSAllowLocal == value)
                    return;

                LUserConfig.APIWSAllowLocal = value;

                if (APIWSEnabled)
                {
                    CurrentApp.API_WSStop("Allow local networks connections setting changed in Main App Settings");
                    CurrentApp.API_WSStart();
                }
            }
        }


        [MTProperty("PASTE API Enabled", PropDisplayType.CheckBox, false)]
        public static bool APIPASTEEnabled
        {
            get
            {
                return LUserConfig.APIPASTEEnabled;
            }
            // Only stores the flag. Unlike the other API switches, no start or stop call is made
            // here.
            set
            {
                if (LUserConfig.APIPASTEEnabled == value)
                    return;

                LUserConfig.APIPASTEEnabled = value;
            }
        }

        [CategoryAttribute("AppProxies")]
        [MTProperty("WebSocket Proxy Address", PropDisplayType.Text)]
        public static string WSProxyAddress
        {
            get { return LUserConfig.WSProxyAddress; }
            // Each proxy setter stores the value and also pushes it to the static settings of the
            // socket connection classes. There is no equality check, so every assignment is passed
            // on.
            set
            {
                LUserConfig.WSProxyAddress = value;
                PRIRONOR.SocketHandler.WebSocketConnection.ProxyAddress = value;
            }
        }

        [CategoryAttribute("AppProxies")]
        [MTProperty("WebSocket Proxy Port", PropDisplayType.Numeric)]
        public static ushort WSProxyPort
        {
            get { return LUserConfig.WSProxyPort; }
            set
            {
                LUserConfig.WSProxyPort = value;
                PRIRONOR.SocketHandler.WebSocketConnection.ProxyPort = value;
            }
        }

        [CategoryAttribute("AppProxies")]
        [MTProperty("Socks Proxy Address", PropDisplayType.Text)]
        public static string SocksProxyAddress
        {
            get { return LUserConfig.SocksProxyAddress; }
            set
            {
                LUserConfig.SocksProxyAddress = value;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyAddress = value;
            }
        }

        [CategoryAttribute("AppProxies")]
        [MTProperty("Socks Proxy Port", PropDisplayType.Numeric)]
        public static ushort SocksProxyPort
        {
            get { return LUserConfig.SocksProxyPort; }
            set
            {
                LUserConfig.SocksProxyPort = value;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyPort = value;
            }
        }

        public static PRIRONOR.SocketHandler.ProxyTypes SocksProxyType
        {
            get { return LUserConfig.SocksProxyType; }
            set
            {
                LUserConfig.SocksProxyType = value;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyType = value;
            }
        }

        [CategoryAttribute("AppProxies")]
        [MTProperty("Socks Proxy Login Name", PropDisplayType.Text)]
        public static string SocksProxyLoginName
        {
            get { return LUserConfig.SocksProxyLoginName; }
            set
            {
                LUserConfig.SocksProxyLoginName = value;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyLoginName = value;
            }
        }

        [CategoryAttribute("AppProxies")]
        [MTProperty("Socks Proxy Password", PropDisplayType.Text)]
        public static string SocksProxyLoginPassword
        {
            get { return LUserConfig.SocksProxyLoginPassword; }
            set
            {
                LUserConfig.SocksProxyLoginPassword = value;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyLoginPassword = value;
            }
        }

        [CategoryAttribute("AppProxies")]
        [MTProperty("Ignore Proxy for these addresses", PropDisplayType.Text)]
        public static string IgnoreProxyAddresses
        {
            get { return LUserConfig.IgnoreProxyAddresses; }
            // The ignore list is passed unchanged to SocketConnection.SocksProxyIgnoreAddresses.
            set
            {
                LUserConfig.IgnoreProxyAddresses = value;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyIgnoreAddresses = value;
            }
        }

        #region Data Zones (Spike Filtering)
        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Enable Spike Filtering", PropDisplayType.CheckBox)]
        public static bool SPIKEFILTER_Enabled
        {
            get 
            { 
                return RUserConfig.SPIKEFILTER_Enabled; 
            }
            // Enabling or disabling is applied straight to the SpikeFilterManager rather than
            // through DataFilterChanged.
            set 
            { 
                RUserConfig.SPIKEFILTER_Enabled = value;
                CurrentApp.SpikeFilterManager.Enabled = value;
            }
        }

        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Minimum security price for the spike filter to be applied", PropDisplayType.Numeric)]
        [MTDisplayMinMax(0, 1000000000)]
        public static double SPIKEFILTER_MinPrice
        {
            get { return RUserConfig.SPIKEFILTER_MinPrice; }
            set 
            { 
                // Unchanged values return early, so DataFilterChanged is raised only on a real
                // change. The same pattern repeats in the spike-filter setters below.
                if (RUserConfig.SPIKEFILTER_MinPrice == value)
                    return;
                RUserConfig.SPIKEFILTER_MinPrice = value;
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_MinPrice));
            }
        }

        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Excluded Symbols", PropDisplayType.Text)]
        public static string SPIKEFILTER_ExcludedSymbols
        {
            get { return RUserConfig.SPIKEFILTER_ExcludedSymbols; }
            set 
            { 
                // The input is parsed into symbols and written back as a string, so the stored
                // form is the normalized list. There is no equality check, so the event fires on
                // every assignment.
                RUserConfig.SPIKEFILTER_ExcludedSymbols = MTSymbol.ToString(value.ParseSymbolsToArray());
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_ExcludedSymbols));
            }
        }

        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Max Allowed Difference % from Previous Price", PropDisplayType.Numeric)]
        [MTDisplayMinMax(0.05, 20)]
        public static double SPIKEFILTER_TriggerVariancePT
        {
            get { return RUserConfig.SPIKEFILTER_TriggerVariancePT; }
            set 
            {
                if (RUserConfig.SPIKEFILTER_TriggerVariancePT == value)
                    return;
                RUserConfig.SPIKEFILTER_TriggerVariancePT = value;
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_TriggerVariancePT)); 
            }
        }

        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Max Time Distance from Previous Price in Seconds", PropDisplayType.Numeric)]
        [MTDisplayMinMax(0.1, 999)]
        public static double SPIKEFILTER_MaxTimeFromPreviousQuote
        {
            get { return RUserConfig.SPIKEFILTER_MaxTimeFromPreviousQuote; }
            set 
            {
                if (RUserConfig.SPIKEFILTER_MaxTimeFromPreviousQuote == value)
                    return;
                RUserConfig.SPIKEFILTER_MaxTimeFromPreviousQuote = value;
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_MaxTimeFromPreviousQuote));
            }
        }

        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Max Allowed Difference in Ticks from Previous Price", PropDisplayType.Numeric)]
        [MTDisplayMinMax(2, 40)]
        public static int SPIKEFILTER_TriggerVarianceTicks
        {
            get { return RUserConfig.SPIKEFILTER_TriggerVarianceTicks; }
            set
            {
                if (RUserConfig.SPIKEFILTER_TriggerVarianceTicks == value)
                    return;
                RUserConfig.SPIKEFILTER_TriggerVarianceTicks = value;
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_TriggerVarianceTicks));
            }
        }

        /// <summary>
        /// A seconds view over the stored tick value. Reading truncates toward zero, so 2.5 s of
        /// ticks reads back as 2. Writing 30 stores 300,000,000 ticks.
        /// </summary>
        [MTDisplayMinMax(1, 200)]
        public static int SPIKEFILTER_MaxDurationSeconds
        {
            get { return (int)(SPIKEFILTER_MaxDurationTimeTicks / TimeSpan.TicksPerSecond); }
            set { SPIKEFILTER_MaxDurationTimeTicks = value * TimeSpan.TicksPerSecond; }
        }

        /// <summary>
        /// The tick value is the one actually stored, and its setter is the one that raises
        /// DataFilterChanged. A change through SPIKEFILTER_MaxDurationSeconds therefore raises it
        /// too.
        /// </summary>
        public static long SPIKEFILTER_MaxDurationTimeTicks
        {
            get { return RUserConfig.SPIKEFILTER_MaxDurationTimeTicks; }
            set
            {
                if (RUserConfig.SPIKEFILTER_MaxDurationTimeTicks == value)
                    return;
                RUserConfig.SPIKEFILTER_MaxDurationTimeTicks = value;
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_MaxDurationTimeTicks));
            }
        }

        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Maximum Spike Duration (in # of trades)", PropDisplayType.Numeric)]
        [MTDisplayMinMax(1, 40)]
        public static int SPIKEFILTER_MaxDurationTrades
        {
            get { return RUserConfig.SPIKEFILTER_MaxDurationTrades; }
            set
            {
                if (RUserConfig.SPIKEFILTER_MaxDurationTrades == value)
                    return;
                RUserConfig.SPIKEFILTER_MaxDurationTrades = value;
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_MaxDurationTrades));
            }
        }

        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Max Allowed Difference % Below the Bid", PropDisplayType.Numeric)]
        [MTDisplayMinMax(0, 20)]
        public static double SPIKEFILTER_PTFromBid
        {
            get { return RUserConfig.SPIKEFILTER_PTFromBid; }
            set
            {
                if (RUserConfig.SPIKEFILTER_PTFromBid == value)
                    return;
                RUserConfig.SPIKEFILTER_PTFromBid = value;
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_PTFromBid));
            }
        }

        [CategoryAttribute("SpikeFiltering")]
        [MTProperty("Max Allowed Difference % Above the Ask", PropDisplayType.Numeric)]
        [MTDisplayMinMax(0, 20)]
        public static double SPIKEFILTER_PTFromAsk
        {
            get { return RUserConfig.SPIKEFILTER_PTFromAsk; }
            set
            {
                if (RUserConfig.SPIKEFILTER_PTFromAsk == value)
                    return;
                RUserConfig.SPIKEFILTER_PTFromAsk = value;
                OnPropertyChangedAsync(DataFilterChanged, nameof(SPIKEFILTER_PTFromAsk));
            }
        }
        #endregion Data Zones

        #region PrintSettings

        /// <summary>
        /// Key is a unique string (i.e. a print file name) and value are the associated <see cref="MTPrintPreviewSettings"/>
        /// </summary>
        public static void SavePrintSettings(string key, MTPrintPreviewSettings value)
        {
            // A blank key or null settings object is ignored without error. Otherwise the entry is
            // added, or updated if the key already exists.
            if (string.IsNullOrWhiteSpace(key) || value == null)
                return;

            PrintSettings.AddIfNotExistsElseUpdate(key, value);
        }

        public static MTPrintPreviewSettings GetPrintSettings(string key)
        {
            MTPrintPreviewSettings vals = null;
            // Returns null for a blank key, a missing entry, or a null PrintSettings dictionary.
            // The ?. together with != true covers the null-dictionary case.
            if (string.IsNullOrWhiteSpace(key) || PrintSettings?.TryGetValue(key, out vals) != true)
                return null;

            return vals;
        }

        public static SafeSerializableDictionary<string, MTPrintPreviewSettings> PrintSettings
        {
            get
            {
                return LUserConfig.PrintSettings;
            }
        }
        #endregion PrintSettings

        #region QuotePanelSettings

        public static bool EULASigned
        {
            // Reads as false when RUserConfig is null. The setter has no such guard and needs
            // RUserConfig to exist.
            get { return RUserConfig?.EULASigned == true; }
            set
            {
                if (RUserConfig.EULASigned != value)
                {
                    RUserConfig.EULASigned = value;
                }
            }
        }
        #endregion QuotePanelSettings

        #region FilesLocation

        /// <summary>
        /// A stored path that is blank or no longer exists on disk reads as DocumentsPath, so
        /// callers always get a usable default.
        /// </summary>
        public static string UserSavePath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(LUserConfig.UserSavePath) || !Directory.Exists(LUserConfig.UserSavePath))
                    return DocumentsPath;
                return LUserConfig.UserSavePath;
            }
            set
            {
                if (LUserConfig.UserSavePath != value)
                {
                    // The default is represented by storing null. A blank value, a directory that
                    // does not exist, or a case-insensitive match with DocumentsPath all store
                    // null instead of the text.
                    if (string.IsNullOrWhiteSpace(value) || !Directory.Exists(value) || value.Equals(DocumentsPath, StringComparison.InvariantCultureIgnoreCase))
                        LUserConfig.UserSavePath = null;
                    else
                        LUserConfig.UserSavePath = value;
                }
            }
        }

        public static bool UserSavePathIsDefault
        {
            get
            {
                // Uses ordinal string equality on the getter's result. This is true whenever the
                // getter fell back to DocumentsPath, including when a stored directory has since
                // been deleted.
                if (UserSavePath == DocumentsPath)
                    return true;
                return false;
            }
        }
        #endregion FilesLocation

        #region TradingRelated

        #region PIN

        /// <summary>
        /// Private, so the PIN is read and written only through TradingPINIsSet, TradingPINValidate
        /// and TradingPINSet.
        /// </summary>
        private static string TradingPIN
        {
            get
            {
                return RUserConfig.TradingPIN;
            }
            set
            {
                RUserConfig.TradingPIN = value;
            }
        }

        public static bool TRADE_RememberAutoTransmit
        {
            get { return RUserConfig.TRADE_RememberAutoTransmit; }
            set { RUserConfig.TRADE_RememberAutoTransmit = value; }
        }

        public static SecurityAuthFreq TradingAuthFreq
        {
            get { return RUserConfig.TradingAuthFreq; }
            // On a real change, TradingAuthPrompt is told so it can react to the new frequency.
            set
            {
                if (RUserConfig.TradingAuthFreq == value)
                    return;
                RUserConfig.TradingAuthFreq = value;

                TradingAuthPrompt.OnTradingAuthChanged();
            }
        }

        internal static int TradingPINNumFails
        {
            get { return RUserConfig.TradingPINNumFails; }
            set { RUserConfig.TradingPINNumFails = value; }
        }

        public static int TradingAuthInactivityMin
        {
            get { return RUserConfig.TradingAuthInactivityMin; }
            set { RUserConfig.TradingAuthInactivityMin = value; }
        }

        /// <summary>
        /// True only when a PIN with non-whitespace content is stored.
        /// </summary>
        public static bool TradingPINIsSet
        {
            get { return !string.IsNullOrWhiteSpace(TradingPIN); }
        }

        /// <summary>
        /// Compares trimmed strings, so leading or trailing spaces in either PIN do not matter. A
        /// blank input or an unset PIN always fails. With passiveCheck, a mismatch returns false
        /// without being counted.
        /// </summary>
        public static bool TradingPINValidate(string checkPIN, bool passiveCheck = false)
        {
            if (string.IsNullOrWhiteSpace(checkPIN))
                return false;
            if (string.IsNullOrWhiteSpace(TradingPIN))
                return false;

            if (!checkPIN.Trim().Equals(TradingPIN.Trim()))
            {
                if (passiveCheck)
                    return false;

                // Each counted mismatch increments the counter. On the third failure in a row, the
                // PIN is cleared and the counter is reset, which leaves no PIN set. The counter is
                // then saved asynchronously.
                TradingPINNumFails += 1;
                if (TradingPINNumFails >= 3)
                {
                    TradingPIN = null;
                    TradingPINNumFails = 0;
                }
                SaveAsync();
                return false;
            }
            else
            {
                // A correct PIN resets the failure count, so only consecutive failures lead to
                // clearing.
                TradingPINNumFails = 0;
            }
            return true;
        }

        /// <summary>
        /// A null or blank newPIN clears the PIN and its failure count, returning true without
        /// checking the password. A non-blank PIN must be at least 4 characters long, and the
        /// account password must validate before it replaces the old PIN.
        /// </summary>
        public static bool TradingPINSet(string newPIN, string accountPassword)
        {
            if (string.IsNullOrWhiteSpace(newPIN))
            {
                TradingPIN = newPIN;
                TradingPINNumFails = 0;
                return true;
            }
            if (newPIN.Length < 4)
                return false;

            if (!AppAccount.ValidateCurrentPassword(accountPassword))
                return false;
            TradingPIN = newPIN;
            TradingPINNumFails = 0;
            return true;
        }
        #endregion PIN
        #endregion TradingRelated

        #region GeneralChartRelated
        [CategoryAttribute("ChartsDisplay")]
        [MTPropertyAttribute("Show News Bulbs")]
        public static bool CHARTS_ShowNewsBulbs
        {
            get { return RUserConfig.CHARTS_ShowNewsBulbs; }
            set
            {
                // ChartSettingsChanged is raised asynchronously, and only when the value differs
                // from the stored one.
                if (RUserConfig.CHARTS_ShowNewsBulbs != value)
                {
                    RUserConfig.CHARTS_ShowNewsBulbs = value;
                    OnPropertyChangedAsync(ChartSettingsChanged, nameof(CHARTS_ShowNewsBulbs));
                }
            }
        }
        #endregion GeneralChartRelated

        #region Welcome/News Screen
        public static bool ShowTipsOnStartup
        {
            get { return RUserConfig.ShowTipsOnStartup; }
            set { RUserConfig.ShowTipsOnStartup = value; }
        }
        public static int LastTipShown
        {
            get { return RUserConfig.LastTipShown; }
            set { RUserConfig.LastTipShown = value; }
        }
        #endregion Welcome/News Screen
    }
}
