using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using System.Diagnostics;
using System.Windows.Forms;
using PRIRONOR.Charting;
using System.Drawing;
using PRIRONOR.Util;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using System.Text;


namespace PRIRONOR
{
    /// <summary>
    /// The main singelton PRIRONOR application.
    /// </summary>
    public partial class App : IActionQueue, IMainApp
    {
        #region Public Methods

        #region General
        /// <summary>
        /// Builds the initial layout if none exists.
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="screen"></param>
        /// <returns></returns>
        public MTConfigList<MTLayoutBase> Layout_BuildInitial(MTConfigList<MTLayoutBase> layout, Screen screen = null, bool? showRibbon = null, bool? minRibbon = null)
        {
            if (screen == null)
                screen = Screen.PrimaryScreen;

            if (layout == null)
                layout = new MTConfigList<MTLayoutBase>();


            WINDOWPLACEMENT wp;
            MTLinkColor colorLink = MTLinkColor.Blue;
            var wRect = screen.WorkingArea;
            if (MTSettings.AppAccount.Username.Equals("demo@demo.example", StringComparison.InvariantCultureIgnoreCase))
            {
                wRect = new Rectangle(wRect.Location, new Size(1280, 720));
            }

            System.Drawing.Rectangle lastWinRect = new System.Drawing.Rectangle(wRect.Left, wRect.Top, 0, 0);
            var oneSlince = wRect.Width / 6;
            var oneHeight = wRect.Height / 2;

            var showRibbonInernal = showRibbon ?? true;
            var minRibbonInternal = minRibbon ?? false;
            if (wRect.Height < 850 && showRibbon == null)
            {
                showRibbonInernal = true;
                if (minRibbon == null)
                    minRibbonInternal = true;
            }

            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("Layout_BuildInitial: screen.WorkingArea={0}, oneSlince={1}", screen.WorkingArea, oneSlince));

            string portStreamerID = null;
            PRIRONOR.Streamer.Streamer selStreamer = null;
            string portSym = null;
            Rectangle lastPortRect = default(Rectangle);
            ChartIndicator mainIndVal = null;
            string mainIndId = null;


            #region PORTFOLIO 

            lastWinRect.X += lastWinRect.Width;
            lastWinRect.Width = oneSlince * 2;
            lastWinRect.Height = oneHeight;
            lastPortRect = lastWinRect;

            List<MTLayoutBase> existingPortLayouts = layout.FindAll((X) => X.Type == typeof(PortfolioWindow));
            PortfolioBase port = (from pair in MTSettings.Portfolios where existingPortLayouts.Exists((Y) => Y.StrSymbol == pair.Key) == false select pair.Value).FirstOrDefault();

            if (port != null)
            {
                PortItem spFirstItem = port.GetSymbols(false).FirstOrDefault();
                portSym = (spFirstItem == null) ? null : spFirstItem.Symbol;
                port.QuotesActive = true;

                var portWin = new MTLayoutPortfolio()
                {
                    AppVersion = MTSettings.AppVersion,
                    WinPlacement = new WINDOWPLACEMENT()
                    {
                        showCmd = (int)SHOWCMD.SW_SHOWNORMAL,
                        minPosition = new POINT(-1, -1),
                        maxPosition = new POINT(-1, -1),
                        normalPosition = new RECT(lastPortRect)
                    },
                    RibbonMinimized = minRibbonInternal,
                    RibbonShown = showRibbonInernal,
                    Type = typeof(PortfolioWindow),
                    ClassType = typeof(PortfolioWindow).FullName,
                    Symbol = new MTSymbol(port.PortID),
                    SymbolLinkColor = colorLink,
                    ShowStatusBar = true,
                    FlipSeconds = 15,
                    FlipColor = MTLinkColor.Red

                };

                StringBuilder sbIndSymbols = new StringBuilder(portWin.IndexPanelLayout?.Symbols);

                portStreamerID = port.StreamerID;
                if (string.IsNullOrWhiteSpace(portStreamerID))
                    portStreamerID = port.StreamerID = (MTSettings.LastL1SourceID ?? "YAHOO");

                selStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(portStreamerID, null, null, false, null, false);


                MTIndexSiteSupportedList selIndexSiteSupportedList = selStreamer?.IndexSiteSupportedList;
                portWin.ShowIndexPanel = (selStreamer != null && selIndexSiteSupportedList != null && selIndexSiteSupportedList.Count > 0);
                if (portWin.ShowIndexPanel && string.IsNullOrWhiteSpace(portWin.IndexPanelLayout?.Symbols))
                {
                    string defaultSyms = "*DJI *COMPX *SPX *RUT";
                    string siteSym = null;
                    portWin.ShowIndexPanel = true;
                    var defArraySyms = MTUtil.ParseSymbolsToArray(defaultSyms);
                    foreach (var defSym in defArraySyms)
                    {
                        siteSym = selIndexSiteSupportedList.GetSiteSymbol(defSym);
                        if (!string.IsNullOrWhiteSpace(siteSym))
                        {
                            sbIndSymbols.Append(siteSym);
                            sbIndSymbols.Append(' ');
                        }
                    }
                    portWin.ShowIndexPanel = sbIndSymbols.Length != 0;
                }
                if (portWin.ShowIndexPanel)
                {
                    portWin.IndexPanelLayout = new MTIndexPanelLayout()
                    {
                        Symbols = sbIndSymbols.ToString(),
                        StreamerID = portStreamerID,
                        RefreshRate = 30,
                        _displayType = BaseQuoteGridDisplayType.TileIndex.ToString(),
                        TileBackgroundBasedOnChange = true
                    };
                }
                else
                    portWin.ShowIndexPanel = false;


                layout.Add(portWin);

            }


            #endregion


            #region Chart
            bool useIntraday = MTSettings.ActiveNewsSources.Count == 0;
            MTLayoutBase layoutChart = null;

            if (useIntraday)
                layoutChart = new MTLayoutChart();
            else
                layoutChart = new MTLayoutNews();

            layoutChart.AppVersion = MTSettings.AppVersion;
            wp = new WINDOWPLACEMENT()
            {
                showCmd = (int)SHOWCMD.SW_SHOWNORMAL,
                minPosition = new POINT(-1, -1),
                maxPosition = new POINT(-1, -1)
            };


            lastWinRect = lastPortRect;


            lastWinRect.Y += lastWinRect.Height;
            lastWinRect.Height = oneHeight;

            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("Layout_BuildInitial: Lower Left is {0} lastWinRect={1}", useIntraday ? "CHART" : "NEWS", lastWinRect));


            wp.normalPosition = new RECT(lastWinRect);
            layoutChart.WinPlacement = wp;
            layoutChart.RibbonMinimized = minRibbonInternal;
            layoutChart.RibbonShown = showRibbonInernal;
            layoutChart.Type = useIntraday ? typeof(ChartWindowHist) : typeof(NewsWindow);
            layoutChart.ClassType = layoutChart.Type.FullName;
            layoutChart.SymbolLinkColor = colorLink;


            if (useIntraday)
            {
                var chartLayout = (MTLayoutChart)layoutChart;
                chartLayout.ChartType = MTChartType.BarCandle;
                chartLayout.ChartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Time) { MonthsValue = 24 };
                chartLayout.ChartFreq = new List<ChartFrequency>() { new ChartFrequency(1, MTChartFreqType.Weeks) };
                chartLayout.Flags = ChartLayoutFlags.DrawSnapToCandles | ChartLayoutFlags.ShowCandleCountdown | ChartLayoutFlags.ShowTraceIndicators;
                chartLayout.ChartHeightPercent = new List<double>(new double[] { 80, 20 });

                var mainInd = new List<ChartIndicator>();

                mainIndVal = null;
                mainIndId = null;

                mainIndVal = new ChartIndicator(typeof(Ind_PivotPointsHist), 0, false);
                mainIndId = mainIndVal.Indicator.ID;
                mainIndVal.AssignColors(2000);
                if (MTSettings.IndicatorDefaults.ContainsKey(mainIndId))
                {
                    var prm = MTSettings.IndicatorDefaults[mainIndId];
                    mainIndVal.RestoreParamsFromXML(prm, MTSettings.CHART_AutoAssignIndColorsOnMain);
                }
                mainIndVal.ParamValues[100010].IntValue = 3;
                mainIndVal.ParamValues[100102].BooleanValue = true;
                mainIndVal.ParamValues[100101].BooleanValue = true;
                mainIndVal.ParamValues[100011].BooleanValue = true;
                mainInd.Add(mainIndVal);


                mainIndVal = new ChartIndicator(typeof(Ind_Volume), 1, true);
                mainIndId = mainIndVal.Indicator.ID;
                mainIndVal.AssignColors(2000);
                if (MTSettings.IndicatorDefaults.ContainsKey(mainIndId))
                {
                    var prm = MTSettings.IndicatorDefaults[mainIndId];
                    mainIndVal.RestoreParamsFromXML(prm, MTSettings.CHART_AutoAssignIndColorsOnMain);
                }
                mainInd.Add(mainIndVal);

                chartLayout.IndValues = ChartWindow.GetIndParamsStore(mainInd);
            }



            layout.Add(layoutChart);

            #endregion

            #region Raw Data
            var rdLayout = new MTLayoutRawData();

            rdLayout.AppVersion = MTSettings.AppVersion;
            wp = new WINDOWPLACEMENT()
            {
                showCmd = (int)SHOWCMD.SW_SHOWNORMAL,
                minPosition = new POINT(-1, -1),
                maxPosition = new POINT(-1, -1)
            };

            lastWinRect = lastPortRect;

            int width = oneSlince;

            lastWinRect.X = wRect.Right - width;
            lastWinRect.Width = width;
            wp.normalPosition = new RECT(lastWinRect);
            rdLayout.WinPlacement = wp;

            rdLayout.RibbonMinimized = minRibbonInternal;
            rdLayout.RibbonShown = showRibbonInernal;
            rdLayout.Type = typeof(RawDataWindow);

            rdLayout.ClassType = rdLayout.Type.FullName;
            rdLayout.SymbolLinkColor = colorLink;
            rdLayout.CurrentView = new MTColumns(MTColumnListType.RawData).SetDefaultView();

            if (MTLogging.Level(10))
            {
                var sb = new StringBuilder();
                foreach (var col in rdLayout.CurrentView.Columns)
                {
                    sb.AppendLine(string.Format("\tID={0}, Visible={1}", col.ID, col.Visible));
                }
                Trace.WriteLine(string.Format("Layout_BuildInitial: RAW DATA lastWinRec={0} Columns=\r\n{1}", lastWinRect, sb));
            }

            layout.Add(rdLayout);

            #endregion

            #region L2
            string idL2 = MTSettings.LastL2SourceID;

            if (string.IsNullOrWhiteSpace(idL2))
            {
                var siteL1 = MTSettings.CurrentApp.GetSite(portStreamerID);
                if (siteL1?.Supports(StreamerSymbolSubType.LevelII) == true)
                    idL2 = portStreamerID;
                else
                    idL2 = "CBOESNAP";
            }

            if (!string.IsNullOrWhiteSpace(idL2))
            {
                var l2Layout = new MTLayoutLevelII();

                l2Layout.AppVersion = MTSettings.AppVersion;
                wp = new WINDOWPLACEMENT()
                {
                    showCmd = (int)SHOWCMD.SW_SHOWNORMAL,
                    minPosition = new POINT(-1, -1),
                    maxPosition = new POINT(-1, -1)
                };

                int widthPort = oneSlince;
                lastWinRect.X -= widthPort;
                lastWinRect.Width = widthPort;
                wp.normalPosition = new RECT(lastWinRect);
                l2Layout.WinPlacement = wp;

                l2Layout.RibbonMinimized = minRibbonInternal;
                l2Layout.RibbonShown = showRibbonInernal;
                l2Layout.Type = typeof(LevelIIWindow);

                l2Layout.ClassType = l2Layout.Type.FullName;
                l2Layout.SymbolLinkColor = colorLink;
                l2Layout.StreamerID = idL2;
                l2Layout.QuotesActive = true;
                l2Layout.CurrentView = new MTColumns(MTColumnListType.LevelII).SetDefaultView();

                layout.Add(l2Layout);
            }
            #endregion




            #region Intra-Day
            Rectangle intraDayRect = new Rectangle();

            var intraDayLayout = new MTLayoutChart();

            intraDayLayout.AppVersion = MTSettings.AppVersion;
            wp = new WINDOWPLACEMENT()
            {
                showCmd = (int)SHOWCMD.SW_SHOWNORMAL,
                minPosition = new POINT(-1, -1),
                maxPosition = new POINT(-1, -1)
            };


            lastWinRect = lastPortRect;
            lastWinRect.X += lastWinRect.Width;
            lastWinRect.Width = oneSlince * 2;
            intraDayRect = lastWinRect;

            wp.normalPosition = new RECT(lastWinRect);
            intraDayLayout.WinPlacement = wp;

            intraDayLayout.RibbonMinimized = minRibbonInternal;
            intraDayLayout.RibbonShown = showRibbonInernal;
            intraDayLayout.Type = typeof(ChartWindowIntraday);
            intraDayLayout.ClassType = intraDayLayout.Type.FullName;

            intraDayLayout.SymbolLinkColor = colorLink;

            intraDayLayout.ChartType = MTChartType.BarCandle;
            intraDayLayout.ChartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars) { BarsValue = 500 };
            intraDayLayout.ChartFreq = new List<ChartFrequency>() { new ChartFrequency(1, MTChartFreqType.Time) };
            intraDayLayout.Flags = ChartLayoutFlags.DrawSnapToCandles | ChartLayoutFlags.ShowCandleCountdown | ChartLayoutFlags.ShowPressure | ChartLayoutFlags.ShowTraceIndicators;
            intraDayLayout.ChartHeightPercent = new List<double>(new double[] { 80, 20 });


            #region TORREREN MAIN IND
            var mainIndIDDay = new List<ChartIndicator>();

            ChartIndicator mainIndValDay = null;
            string mainIndIdDay = null;

            mainIndValDay = new ChartIndicator(typeof(Ind_BollingerBands), 0, true);
            mainIndIdDay = mainIndValDay.Indicator.ID;
            mainIndValDay.AssignColors(2000);
            if (MTSettings.IndicatorDefaults.ContainsKey(mainIndIdDay))
            {
                var prm = MTSettings.IndicatorDefaults[mainIndIdDay];
                mainIndValDay.RestoreParamsFromXML(prm, MTSettings.CHART_AutoAssignIndColorsOnMain);
            }
            mainIndIDDay.Add(mainIndValDay);
            mainIndValDay = new ChartIndicator(typeof(Ind_Volume), 1, true);
            mainIndIdDay = mainIndValDay.Indicator.ID;
            mainIndValDay.AssignColors(2000);
            if (MTSettings.IndicatorDefaults.ContainsKey(mainIndIdDay))
            {
                var prm = MTSettings.IndicatorDefaults[mainIndIdDay];
                mainIndValDay.RestoreParamsFromXML(prm, MTSettings.CHART_AutoAssignIndColorsOnMain);
            }
            mainIndIDDay.Add(mainIndValDay);
            intraDayLayout.IndValues = ChartWindow.GetIndParamsStore(mainIndIDDay);
            #endregion





            layout.Add(intraDayLayout);
            #endregion

#if true
            #region Day Chart


            var dayChartLayout = new MTLayoutChart();

            dayChartLayout.AppVersion = MTSettings.AppVersion;
            wp = new WINDOWPLACEMENT()
            {
                showCmd = (int)SHOWCMD.SW_SHOWNORMAL,
                minPosition = new POINT(-1, -1),
                maxPosition = new POINT(-1, -1)
            };


            lastWinRect = intraDayRect;

            lastWinRect.Y += lastWinRect.Height;
            lastWinRect.Height = oneHeight;

            wp.normalPosition = new RECT(lastWinRect);
            dayChartLayout.WinPlacement = wp;

            dayChartLayout.RibbonMinimized = minRibbonInternal;
            dayChartLayout.RibbonShown = showRibbonInernal;
            dayChartLayout.Type = typeof(ChartWindowHist);
            dayChartLayout.ClassType = dayChartLayout.Type.FullName;

            dayChartLayout.SymbolLinkColor = colorLink;

            dayChartLayout.ChartType = MTChartType.BarCandle;
            dayChartLayout.ChartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars) { BarsValue = 150 };
            dayChartLayout.ChartFreq = new List<ChartFrequency>() { new ChartFrequency(1, MTChartFreqType.Weeks) };
            dayChartLayout.Flags = ChartLayoutFlags.DrawSnapToCandles | ChartLayoutFlags.ShowCandleCountdown | ChartLayoutFlags.ShowTraceIndicators;
            dayChartLayout.ChartHeightPercent = new List<double>(new double[] { 80, 20 });


            #region TORREREN MAIN IND
            var mainIndID = new List<ChartIndicator>();

            mainIndVal = null;
            mainIndId = null;

            mainIndVal = new ChartIndicator(typeof(Ind_BollingerBands), 0, true);
            mainIndId = mainIndVal.Indicator.ID;
            mainIndVal.AssignColors(2000);
            if (MTSettings.IndicatorDefaults.ContainsKey(mainIndId))
            {
                var prm = MTSettings.IndicatorDefaults[mainIndId];
                mainIndVal.RestoreParamsFromXML(prm, MTSettings.CHART_AutoAssignIndColorsOnMain);
            }
            mainIndID.Add(mainIndVal);
            mainIndVal = new ChartIndicator(typeof(Ind_Volume), 1, true);
            mainIndId = mainIndVal.Indicator.ID;
            mainIndVal.AssignColors(2000);
            if (MTSettings.IndicatorDefaults.ContainsKey(mainIndId))
            {
                var prm = MTSettings.IndicatorDefaults[mainIndId];
                mainIndVal.RestoreParamsFromXML(prm, MTSettings.CHART_AutoAssignIndColorsOnMain);
            }
            mainIndID.Add(mainIndVal);
            dayChartLayout.IndValues = ChartWindow.GetIndParamsStore(mainIndID);
            #endregion



            layout.Add(dayChartLayout);
            #endregion
#endif

            #region Logo
            var logoLayout = new MTLayoutLogo();
            logoLayout.AppVersion = MTSettings.AppVersion;
            wp = new WINDOWPLACEMENT()
            {
                showCmd = (int)SHOWCMD.SW_SHOWNORMAL,
                minPosition = new POINT(-1, -1),
                maxPosition = new POINT(-1, -1)
            };

            int dashWidth = wRect.Right - lastWinRect.Right;

            logoLayout.UseSmallTiles = true;
            int dashHeight = Math.Max(lastWinRect.Height, 450);


            lastWinRect.X = wRect.Right - dashWidth;
            lastWinRect.Y = wRect.Bottom - dashHeight;
            lastWinRect.Width = dashWidth;
            lastWinRect.Height = dashHeight;


            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("Layout_BuildInitial: DASHBOARD Left is lastWinRec={0} rec.UseSmallTiles={1}", lastWinRect, logoLayout.UseSmallTiles));

            wp.normalPosition = new RECT(lastWinRect);
            logoLayout.WinPlacement = wp;


            logoLayout.RibbonMinimized = minRibbonInternal;
            logoLayout.RibbonShown = true;
            logoLayout.Type = typeof(MTDashboard);
            logoLayout.ClassType = logoLayout.Type.FullName;
            logoLayout.Symbol = new MTSymbol("**NA**");
            logoLayout.CurrentTab = "ribDASH";

            layout.Add(logoLayout);
            #endregion



            if (string.IsNullOrWhiteSpace(portSym))
                portSym = "AAPL";

            MTSettings.SymbolLinkMgr.SetGroupSymbol(colorLink, new MTSymbol(portSym), "DynamicLayout");

            return layout;
        }
        #endregion

        #region Sites
        /// <summary></summary>
        /// <param name="typeData"></param>
        /// <returns></returns>
        public List<SiteSettingsGeneric> GetSiteList(StreamerSymbolSubType typeData = StreamerSymbolSubType.None)
        {
            List<SiteSettingsGeneric> siteList = null;
            InitSitesWait();

            var searchValue = typeData;

            List<SiteSettingsGeneric> initList = new List<SiteSettingsGeneric>(SiteList.ValueList);
            switch (typeData)
            {
                case StreamerSymbolSubType.None:
                    siteList = initList.Select((site) => site).ToList();
                    return siteList;
                case StreamerSymbolSubType.News:
                    searchValue = StreamerSymbolSubType.News;
                    break;
                case StreamerSymbolSubType.Option:
                case StreamerSymbolSubType.OptionMbo:
                    searchValue = StreamerSymbolSubType.Option;
                    break;
                case StreamerSymbolSubType.OptionChain:
                case StreamerSymbolSubType.OptionChainMbo:
                    searchValue = StreamerSymbolSubType.OptionChain;
                    break;
                case StreamerSymbolSubType.RefPriceSource:
                    searchValue = StreamerSymbolSubType.RefPriceSource;
                    break;
                default:
                    searchValue = typeData;
                    break;
            }

            siteList = initList.Where((site) => site.Supports(searchValue)).ToList();

            if (!MTSettings.CryptoArbitragePermitted)
                siteList.RemoveAll((X) => X.ID == "GEMINI");

            if (TORREREN_SharedData.HideQuoteQM)
                siteList.RemoveAll((X) => X.ID == "ALARICQM");

            return siteList;
        }

        /// <summary>
        /// Retrtieve a configured site by it's unique ID.
        /// </summary>
        /// <param name="SiteID"></param>
        /// <returns></returns>
        public SiteSettingsGeneric GetSite(string SiteID)
        {
            if (string.IsNullOrWhiteSpace(SiteID))
                return null;

            if (SiteID == "SMART")
            {
                var settings = new SiteSettingsGeneric
                {
                    ID = "SMART",
                    Name = "Smart Source",
                    SupportedSubs = "|L1|L2|News|Backfill|BackfillOHLC|BackfillHIST|OptionChain|"
                };
                return settings;
            }

            InitSitesWait();
            SiteSettingsGeneric stg = null;
            if (SiteList != null)
                SiteList.TryGetValue(SiteID, out stg);

            return stg;
        }

        /// <summary></summary>
        /// <param name="SiteID"></param>
        /// <returns></returns>
        public string GetSiteShortName(string SiteID)
        {
            SiteSettingsGeneric site = GetSite(SiteID);
            return site?.ShortName ?? SiteID;
        }

        /// <summary></summary>
        /// <param name="SiteID"></param>
        /// <returns></returns>
        public bool SiteExists(string SiteID)
        {
            if (string.IsNullOrWhiteSpace(SiteID))
                return false;

            InitSitesWait();
            if (SiteList != null)
                return SiteList.ContainsKey(SiteID);

            return false;
        }

        /// <summary></summary>
        /// <param name="SiteID"></param>
        public void RemoveSite(string SiteID)
        {
            if (string.IsNullOrWhiteSpace(SiteID))
                return;

            InitSitesWait();
            if (SiteList != null)
            {
                if (SiteList.ContainsKey(SiteID))
                    SiteList.Remove(SiteID);
            }
        }
        #endregion

        #region Init
        public bool InitSitesWait(int timeout = -1)
        {
            try
            {
                if (InitSitesTask != null)
                    return InitSitesTask.Wait(timeout);
            }
            #region Error
            catch (Exception) { }
            #endregion
            return true;
        }

        /// <summary>
        ///  Waits for all InitIndicators() tasks to complete.
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds or -1 to wait indefinitely.</param>
        public void InitIndicatorsWait(int timeout = -1)
        {
            try
            {
                if (InitIndicatorsTask != null)
                    InitIndicatorsTask.Wait(timeout);
                if (InitIndicatorsTask2 != null)
                    InitIndicatorsTask2.Wait(timeout);
            }
            #region Error
            catch (Exception) { }
            #endregion
        }

        /// <summary>
        ///  Waits for all InitPaintbars() tasks to complete.
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds or -1 to wait indefinitely.</param>
        public void InitPaintbarsWait(int timeout = -1)
        {
            try
            {
                if (InitPaintbarsTask != null)
                    InitPaintbarsTask.Wait(timeout);
            }
            #region Error
            catch (Exception) { }
            #endregion
        }
        #endregion

        /// <summary>
        /// Checks if the app should shut down.
        /// </summary>
        public void CheckShutdown()
        {
            bool doShutdown = false;

            doShutdown = ((InLayoutReload == false) && (RWinManager.Count() == 0));

            if (doShutdown)
            {
                Trace.WriteLine("CHECK SHUTDOWN - Should shut down", "~INF~");
                AppShutdown("CheckShutdown", false, false);
            }
        }

        /// <summary>
        /// Minizimes all forms.
        /// </summary>
        public void MinimizeAllWindows()
        {
            InMinimizeAll = true;
            AddAction(ActionCommand.MinimizeAll, null);
        }

        /// <summary>
        /// Restores all forms.
        /// </summary>
        public void RestoreAllWindows()
        {
            AddAction(ActionCommand.RestoreAll, IsMinimizedAll);
            IsMinimizedAll = false;
        }

        /// <summary>
        /// Shows the dashboard and its locator.
        /// </summary>
        /// <param name="tabValue">Dashboard tab.</param>
        public void ShowDashboard(DashboardTab tabValue = DashboardTab.None)
        {
            if (MTSettings.CurrentApp.Logo != null)
            {
                var dash = MTSettings.CurrentApp.Logo;

                dash.ShowDashboard(tabValue);
                dash.ShowLocator();
            }
        }

        /// <summary></summary>
        /// <param name="form"></param>
        public void ShowDashboardDropdown(Form form)
        {
            if (MTSettings.CurrentApp.Logo != null)
            {
                var dash = MTSettings.CurrentApp.Logo;
                dash.ShowDashboardDropdown(form);
            }
        }

        /// <summary>
        /// Brings the logo to the front and activates the application.
        /// </summary>
        public void BringToFront()
        {
            try
            {
                if (InCloseAll || InShutdown || InStartup)
                    return;

                var dash = Logo;
                if (dash != null)
                {
                    dash.BringToFront(false);

                    if (IsMinimizedAll == false)
                        AppActivate(null);
                }
            }
            #region
            catch (Exception ex)
            {
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
                MTError.AddError(err);
            }
            #endregion
        }



        /// <summary>
        /// Shows the next window.
        /// </summary>
        /// <param name="currentForm"></param>
        /// <param name="forward"></param>
        /// <param name="targetType"></param>
        /// <param name="accountKey"></param>
        /// <param name="linkColor"></param>
        /// <returns></returns>
        public bool ShowNextWin(MTManagedWindow currentForm, bool forward, Type targetType, string accountKey = null, MTLinkColor linkColor = MTLinkColor.None)
        {
            long currentId;
            bool retBool = false;
            try
            {
                if (targetType == null)
                    return false;

                currentId = currentForm == null ? 0 : currentForm.WinID;

                RegWindowRec foundWin = null;

                if (forward)
                    foundWin = RWinManager.GetNextRegWindow(targetType, currentId, accountKey, linkColor);
                else
                    foundWin = RWinManager.GetPrevRegWindow(targetType, currentId, accountKey, linkColor);

                if (foundWin != null)
                {
                    foundWin.Win.UIPost((a) =>
                    {
                        try
                        {
                            if (foundWin.Win.IsDisposed || foundWin.Win.IsClosed)
                                return;

                            foundWin.Win.BringToFront(true);
                            MTSettings.ShowWindowLocator(foundWin.Win);
                        }
                        #region
                        catch (Exception ex)
                        {
                            var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
                            MTError.AddError(err);
                        }
                        #endregion
                    }, null);
                    retBool = true;
                }
            }
            #region
            catch (Exception ex)
            {
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
                MTError.AddError(err);
            }
            #endregion
            return retBool;

        }

        #endregion

    }
}
