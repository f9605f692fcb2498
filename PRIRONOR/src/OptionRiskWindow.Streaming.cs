/*
 * Connects the option risk window to a live quote streamer and keeps its ribbon, grid and chart in
 * step with the quotes that arrive. The source dropdown and the START/STOP toggle choose a
 * streamer and switch quotes on. StreamSubscribe then registers every option symbol in Opt with
 * that streamer, and Data_QuoteChanged receives each update to fill in prices and schedule chart
 * redraws. The symbols currently subscribed are tracked in _subSymbols, and StreamSubID holds the
 * streamer subscription. Both must stay paired, because StreamUnsubscribe clears them together.
 * Font, theme, culture and time zone handlers resize or reformat the grid, chart and tooltips when
 * settings change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using VisualStyle = C1.Win.C1Ribbon.VisualStyle;

using PRIRONOR.Charting;
using PRIRONOR.MTLookup;
using PRIRONOR.RScriptBase;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using PRIRONOR.Properties;
using PRIRONOR.Streamer;
using static PRIRONOR.Util.MTErrorObj;

using C1.C1Preview;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    public partial class OptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        private double SpotValue
        {
            get { return _spotvalue; }
            // Negative spot values are clamped to zero, so setting -3 stores 0.
            set { if (value < 0) value = 0; _spotvalue = value; }
        }

        private bool ORATradingEnabled { get; set; }

        #region Misc - SetupLED, PopulateSources, StreamSubscribe, StreamUnsubscribe, Data_QuoteChanged, SetQuotesAction, UpdateDisplayFormats

        /// <summary>
        /// Builds the 16-pixel status LED shown on the START/STOP button. The updater is given the
        /// LED's level count so the fade levels it reports match images the LED can draw.
        /// </summary>
        private void SetupLED()
        {
            StreamerLED = new StatusLED();
            StreamerLED.CanvasSize = 16;
            StreamerLED.ImageSize = 13;
            LEDUpdater = new LEDStreamerUpdater();
            LEDUpdater.NumLevels = StreamerLED.NumLevels;
        }

        /// <summary>
        /// Refills the source dropdown with every L1 streamer and selects the one matching the
        /// window's StreamerID. If there is no match, the dropdown text is cleared. The parameter
        /// is not read.
        /// </summary>
        private void PopulateSources(Object dummy = null)
        {
            if (IsClosed || IsDisposed) return;
            var aStreamerID = StreamerID;

            int itemindex = -1, i = 0;
            try
            {
                List<SiteSettingsGeneric> allStreamers = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.L1);  // all L1 streamers
                List<SiteSettingsUser> userStreamers10 = MTSettings.Sites.Values.ToList();
                // Pinned sites come first, each group sorted by name. For example, pinned B and D
                // with unpinned A and C give the order B, D, A, C.
                List<SiteSettingsGeneric> userStreamers = allStreamers.OrderByDescending(site => userStreamers10.Exists(X => X.NodeID == site.ID && X.Pinned)).ThenBy(site => site.Name).ToList();

                ribCmbSource.Items.Clear();
                string PreviousName = null;
                if (userStreamers != null && userStreamers.Count > 0) PreviousName = userStreamers[0].Name;
                foreach (var site in userStreamers)
                {
                    // A separator label is inserted wherever alphabetical order drops. In the
                    // example B, D, A, C, it goes before A because A sorts below D. If the first
                    // unpinned name sorts after the last pinned one, no separator appears. The
                    // labels carry no Tag, so picking one is ignored in
                    // ribCmbSource_SelectedIndexChanged.
                    if (PreviousName != null && site.Name.CompareTo(PreviousName) < 0)
                    {
                        i = ribCmbSource.Items.Add(new RibbonLabel(@"---------------------------------"));
                    }
                    PreviousName = site.Name;

                    RibbonButton E2 = new RibbonButton() { Name = site.ID, Text = site.Name, Tag = site };
                    i = ribCmbSource.Items.Add(E2);
                    if (site.ID == aStreamerID)
                    {
                        itemindex = i;
                    }
                }



                if (itemindex >= 0)
                {
                    ribCmbSource.SelectedIndex = itemindex;
                }
                else ribCmbSource.Text = null;

                // The grip handle is shown only when the list is longer than the dropdown can
                // display at once.
                ribCmbSource.GripHandleVisible = ribCmbSource.Items.Count > ribCmbSource.MaxDropDownItems;
            }
            catch (Exception ex)
            {
                MTError.AddError(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// Brings _subSymbols and the streamer subscription in line with the option symbols in Opt.
        /// First it makes sure the streamer is running: it starts a stopped streamer, and resumes a
        /// disconnected one only when ForceReconnect is set. It then opens one subscription ID,
        /// reused until StreamUnsubscribe resets it to 0. With UnsubscribeUnused, symbols no longer
        /// in Opt are dropped first. After that, new option symbols are added in a single batch.
        /// </summary>
        private void StreamSubscribe(bool ForceReconnect = false, bool UnsubscribeUnused = false)
        {
            if (MTLogging.Level(1)) { Debug.WriteLine($"OptionRiskWindow.StreamSubscribe START CurrentStreamer {(CurrentStreamer == null ? "IS" : "is NOT ")} null, Symbol={Symbol}, Form:{this.Text})", "~INF~"); }
            if (CurrentStreamer != null)
            {
                try
                {
                    if (CurrentStreamer.Status == StreamerStatus.Stopped)
                    {
                        CurrentStreamer.Start(false);
                    }
                    else
                    {
                        if (ForceReconnect && CurrentStreamer.Status == StreamerStatus.Disconnected)
                        {
                            CurrentStreamer.Resume();
                        }
                    }

                    if (StreamSubID == 0) StreamSubID = CurrentStreamer.Subscribe(1, null);

                    if (UnsubscribeUnused)
                    {
                        TList<MTSymbol> remSymbols = new TList<MTSymbol>();
                        // Walks backwards so that RemoveAt does not shift entries that are still
                        // to be checked.
                        for (int i = _subSymbols.Count - 1; i >= 0; i--)
                        {
                            MTSymbol TS = _subSymbols[i];
                            if (Opt.Exists(X => X.Symbol == TS.Symbol)) continue;
                            remSymbols.Add(TS); _subSymbols.RemoveAt(i);
                            NotifySubManager.Current.Unsubscribe(CurrentStreamer, TS, typeof(SymbolData), Data_QuoteChanged);
                        }
                        if (remSymbols.Count > 0) CurrentStreamer.SymbolDelete(remSymbols, StreamSubID, StreamerSymbolSubType.OptionRisk);
                    }

                    TList<MTSymbol> newSymbols = new TList<MTSymbol>();
                    foreach (OptionRiskInfo optRec in Opt)
                    {
                        // Non-option rows and blank symbols are never subscribed. The Contains
                        // check stops a symbol already in _subSymbols from being added twice.
                        if (!optRec.IsOption || String.IsNullOrWhiteSpace(optRec.Symbol)) continue;
                        MTSymbol S = new MTSymbol(optRec.Symbol);
                        if (!_subSymbols.Contains(S)) newSymbols.Add(S);
                    }

                    if (newSymbols.Count > 0)
                    {
                        // Each new symbol gets its Data_QuoteChanged callback registered through
                        // the notify manager before the batch is sent to the streamer. The symbols
                        // are also recorded in _subSymbols, so StreamUnsubscribe can later remove
                        // the same callbacks.
                        foreach (MTSymbol s in newSymbols) NotifySubManager.Current.Subscribe(CurrentStreamer, s, typeof(SymbolData), Data_QuoteChanged);
                        LastTimeSubscribed = DateTime.Now;
                        _subSymbols.AddRange(newSymbols);
                        CurrentStreamer.SymbolAdd(newSymbols, StreamSubID, StreamerSymbolSubType.OptionRisk);
                    }

                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
                if (MTLogging.Level(1)) { Debug.WriteLine($"OptionRiskWindow.StreamSubscribe END CurrentStreamer {(CurrentStreamer == null ? "IS" : "is NOT ")} null, Form:{this.Text})", "~INF~"); }
            }
        }

        /// <summary>
        /// Reverses StreamSubscribe. It removes every per-symbol callback, empties _subSymbols,
        /// closes the streamer subscription and resets StreamSubID to 0, so the next
        /// StreamSubscribe opens a fresh one.
        /// </summary>
        private void StreamUnsubscribe()
        {
            if (MTLogging.Level(1)) { Debug.WriteLine($"OptionRiskWindow.StreamUnsubscribe START CurrentStreamer {(CurrentStreamer == null ? "IS" : "is NOT ")} null, Form:{this.Text})", "~INF~"); }
            if (CurrentStreamer != null)
            {
                foreach (MTSymbol s in _subSymbols) NotifySubManager.Current.Unsubscribe(CurrentStreamer, s, typeof(SymbolData), Data_QuoteChanged);
                _subSymbols.Clear();

                try
                {
                    if (MTLogging.Level(1)) Debug.WriteLine($"OptionRiskWindow.StreamUnsubscribe CurrentStreamer.Unsubscribe({StreamSubID})", "~INF~");
                    CurrentStreamer.Unsubscribe(StreamSubID);
                    StreamSubID = 0;
                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
            }
            if (MTLogging.Level(1)) { Debug.WriteLine($"OptionRiskWindow.StreamUnsubscribe END CurrentStreamer {(CurrentStreamer == null ? "IS" : "is NOT ")} null, Form:{this.Text})", "~INF~"); }
        }

        /// <summary>
        /// Quote callback for each subscribed symbol. A Removing change returns at once, skipping
        /// the LED and chart updates. Refresh asks the streamer for a full quote. LastTradeChanged
        /// attaches the SymbolData to every Opt record with that symbol.
        /// </summary>
        private void Data_QuoteChanged(IMTData dataSource, EventArgs e)
        {
            try
            {
                if (e is SymbolDataEventArgs && CurrentStreamer != null)
                {
                    var SData = dataSource as SymbolData;
                    switch (((SymbolDataEventArgs)e).ChangeType)
                    {
                        case SymbolDataChangeType.Removing: return;
                        case SymbolDataChangeType.Refresh:
                            if (SData != null) CurrentStreamer.GetFullQuote(StreamSubID, SData.Symbol);
                            break;
                        case SymbolDataChangeType.LastTradeChanged:
                            if (SData != null)
                                foreach (OptionRiskInfo optRec in Opt)
                                {
                                    if (optRec.Symbol != SData.Symbol) continue;
                                    optRec.SymData = SData;

                                    // AtPrice is filled only while it is still 0, so it is set
                                    // once from the first quote and later quotes leave it alone.
                                    // It takes the bid/ask midpoint, for example bid 1.20 and ask
                                    // 1.30 give 1.25. If that comes out 0 it falls back to the
                                    // last trade.
                                    if (optRec.AtPrice == 0)
                                    {
                                        optRec.AtPrice = (SData.Bid + SData.Ask) / 2;
                                        if (optRec.AtPrice == 0) optRec.AtPrice = SData.Last;

                                        // The grid cell is written in a delayed action that first
                                        // checks the window is still open. It then searches the
                                        // rows by their OptionRiskInfo UserData, because the
                                        // grid's row order need not match Opt.
                                        MTDelayedAction.DelayedAction(50, () =>
                                        {
                                            if (IsClosed || IsDisposed) return;
                                            for (int i = 0; i < Grid.Rows.Count; i++)
                                            {
                                                if (Grid.Rows[i].UserData != null && Grid.Rows[i].UserData is OptionRiskInfo)
                                                {
                                                    OptionRiskInfo Data = (OptionRiskInfo)Grid.Rows[i].UserData;
                                                    if (Data.Symbol == optRec.Symbol)
                                                    {
                                                        Grid.Rows[i][(int)RECListColumns.AT_PRICE] = optRec.AtPrice;
                                                    }
                                                }
                                            }
                                        }, "atpricechanged");
                                    }
                                }
                            break;
                    }
                }
                LEDUpdater.UpdateLED(null, true);

                // The chart refresh delay is 1000 ms once there is data to graph and 50 ms before
                // that, so the first chart appears quickly while later quote bursts redraw less
                // often.
                DelayedActionChartRefresh_Option.RestartDelay = HasDataToDisplayGraph ? 1000 : 50;

                DelayedActionChartRefresh_Option.ActionDelayedRestart(
                    () =>
                    {
                        if (IsClosed || IsDisposed) return;
                        ResetTheChart();
                    }, false);

            }
            catch (Exception ex)
            {
                MTError.AddError(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// Turning quotes off, or on without ForceReconnect, goes through the QuotesActive
        /// property. A forced start that is not already active sets the backing field directly,
        /// subscribes with a reconnect of a disconnected streamer, switches the quote panel on, and
        /// raises QuotesActiveChanged itself.
        /// </summary>
        public void SetQuotesActive(bool value, bool ForceReconnect = false)
        {
            if (!ForceReconnect || !value) QuotesActive = value;
            else
            {
                if (_quotesActive == value) return;

                _quotesActive = true;
                StreamSubscribe(true);
                quotePanel.SetQuotesActive(value, true);
                OnQuotesActiveChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reapplies the application's integer and time formats, then updates the position and
        /// at-price column formats to match.
        /// </summary>
        private void UpdateDisplayFormats()
        {
            IntFormat = MTSettings.IntegerFormat;
            TimeFormat = MTSettings.LongTimeFormat;

            Grid.Cols[(int)RECListColumns.POSITION].Format = IntFormat;
            Grid.Cols[(int)RECListColumns.AT_PRICE].Format = PriceFormat;
        }

        /// <summary>
        /// Builds the HTML tooltips for the grow and shrink buttons, both showing the grid's
        /// current font size. A nonzero offset is appended with an explicit sign: size 9 with
        /// offset 1.5 reads "Current Font Size is 9 (+1.5)", and an offset of -2 gives "(-2)". A
        /// zero offset adds nothing.
        /// </summary>
        private void UpdateFontTootips()
        {
            string TLabel = Grid.CurrentFontSize.ToString("#0.##", MiscUtil.AppCulture);
            String TLabel2 = null;
            if (FontSizeIncrease != 0) TLabel2 = " (" + FontSizeIncrease.ToString("+#0.##;-#0.##", MiscUtil.AppCulture) + ")";
            StringBuilder sB = new StringBuilder();
            sB.Append(@"<table><tr><td><parm></parm></td><td><b><parm>Increase Font Size (CTRL+)</parm></b></td></tr></table><parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");

            sB.Append("Current Font Size is " + TLabel + TLabel2);

            sB.Append(@"</parm></div><parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontGrow.ToolTip = sB.ToString();

            sB.Clear();
            sB.Append(@"<table><tr><td><parm></parm></td><td><b><parm>Decrease Font Size (CTRL-)</parm></b></td></tr></table><parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sB.Append("Current Font Size is " + TLabel + TLabel2);

            sB.Append(@"</parm></div><parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontShrink.ToolTip = sB.ToString();
        }

        private void _redrawChart(Object source)
        {
            RedrawChart(true);
        }

        /// <summary>
        /// Adds ChangeAmount to the running offset and hands it to the grid. It then reads the
        /// grid's own offset back, so FontSizeIncrease follows whatever offset the grid actually
        /// applied. The chart font, tooltips, column widths and greeks panel height are then
        /// rebuilt from the new size.
        /// </summary>
        private void GridFontChange(float ChangeAmount)
        {
            Grid.FontSizeChange(FontSizeIncrease += ChangeAmount);
            FontSizeIncrease = Grid.FontSizeOffset;

            Chart.GridFont = new Font("Arial", Grid.BaseFontSize + FontSizeIncrease);
            OverFontBold = null;
            RedrawChart(true);
            UpdateFontTootips();
            ResizeAllGridColumns();
            ResizePanelGreeks();
        }

        /// <summary>
        /// Counts how many of the six lowest view flags (bits 0 to 5) are set and gives each a line
        /// of the chart font's height. For example, three flags with a line height of 15 make the
        /// panel 45 pixels tall.
        /// </summary>
        private void ResizePanelGreeks()
        {
            int N = 0;
            for (int i = 0; i <= 5; i++) { if (ViewOptions.HasFlag((OPTRISKViewEnum)(1 << i))) N++; }

            GreeksHeight = Convert.ToInt32("A".Measure(Chart.GridFont).Height); 

            panGreeks.Height = GreeksHeight * N;
        }

        private void ResizeAllGridColumns()
        {
            if (IsDisposed) return; 
            foreach (Column C in Grid.Cols)
            {
                ResizeColumn(C.Index);
            }
        }
        /// <summary>
        /// Autosizes a visible column to its content, then adjusts chosen columns. Columns 7 and 8
        /// are set to their command image's width plus 2. The put/call column is fixed at 20.
        /// Symbol, at-price and position are widened by 30%, so 100 becomes 130, and strike by 12%.
        /// </summary>
        protected virtual void ResizeColumn(int colIndex)
        {
            try
            {
                Column C = Grid.Cols[colIndex];
                if (!C.Visible) return;
                Grid.AutoSizeCol(C.Index);
                switch (colIndex)
                {
                    case 7:
                        C.Width = cmdImageCancel.Width + 2;
                        break;
                    case 8:
                        C.Width = cmdImageTrade.Width + 2;
                        break;
                    case (int)RECListColumns.PUT_OR_CALL:
                        C.Width = 20;
                        break;
                    case (int)RECListColumns.SYMBOL:
                    case (int)RECListColumns.AT_PRICE:
                        C.Width = (int)((double)C.Width * 1.3);
                        break;
                    case (int)RECListColumns.POSITION:
                        C.Width = (int)((double)C.Width * 1.3);
                        break;
                    case (int)RECListColumns.STRIKE:
                        C.Width = (int)((double)C.Width * 1.12);
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion Misc

        #region IWindowInterface

        public float FontSizeOffset { get; private set; }

        public override void _setCaption()
        {
            // The translated title template has its {0} replaced with the symbol's display form.
            Text = string.Format(MTTranslate.Main.GetMiscString("WINTITLE_OPTIONRISK", "Option Risk Analysis for {0}"), Symbol.DisplaySymbol);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs on the UI thread after quotes are switched on or off. The active state counts only
        /// when quotes are on and a streamer ID is set. Then the button shows STOP and the LED
        /// handler is attached, but only if it is not already attached. Otherwise the handler is
        /// detached and the button shows START.
        /// </summary>
        private void Window_QuotesActiveChanged(object sender, EventArgs e)
        {
            // Update start - stop
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                if (QuotesActive && !String.IsNullOrWhiteSpace(StreamerID))
                {
                    if (CurrentStreamer == null) return;
                    if (!LEDUpdater.IsLEDChangedSubscribed) LEDUpdater.LEDChanged += LEDUpdater_LEDChanged;
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP");
                    ribToggleStart.SmallImage = new Bitmap(Resources.StopSmall);
                }
                else
                {
                    LEDUpdater.LEDChanged -= LEDUpdater_LEDChanged;
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START");
                    ribToggleStart.SmallImage = new Bitmap(Resources.StartSmall);
                }
                // The Pressed state is set only when it differs, and a pressed button then
                // subscribes with reconnect and switches the quote panel on.
                if (ribToggleStart.Pressed != (QuotesActive && !String.IsNullOrWhiteSpace(StreamerID))) ribToggleStart.Pressed = QuotesActive && !String.IsNullOrWhiteSpace(StreamerID);

                if (ribToggleStart.Pressed)
                {
                    StreamSubscribe(true);
                    quotePanel.SetQuotesActive(true, true, true);
                }
            });
        }

        /// <summary>
        /// Both properties copy CurrentStreamer into a local first, so the null check and the
        /// member reads use the same streamer object.
        /// </summary>
        public bool IsL1Streamer
        {
            get
            {
                Streamer.Streamer curStreamer = CurrentStreamer;
                return curStreamer != null && curStreamer.ScriptClass != null && curStreamer.ScriptClass.Implements(typeof(IL1StreamerScript));
            }
        }
        public bool IsSnapshotStreamer
        {
            get
            {
                Streamer.Streamer curStreamer = CurrentStreamer;
                return curStreamer != null && (curStreamer.SupportedSnapTypes & SnapshotTypes.Snapshot) > 0;
            }
        }

        private void Window_StreamerIDChanged(object sender, EventArgs e)
        {
            quotePanel.AutoRefreshTimeFrameID = quotePanel.AutoRefreshTimeFrameID;
            // Manual refresh and refresh-rate controls, with their separators, are shown only for
            // streamers that support snapshots.
            if (IsSnapshotStreamer)
            {
                ribStartSeparator.Visible = ribFreqSeparator.Visible = ribRefreshRate.Visible = ribBtManualRefresh.Visible = true;
            }
            else
            {
                ribStartSeparator.Visible = ribFreqSeparator.Visible = ribRefreshRate.Visible = ribBtManualRefresh.Visible = false;

            }
            LEDUpdater.SetStreamer(StreamerID);

            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;

                // Brings the dropdown selection in line with the current streamer when they
                // differ. It does nothing when there is no current streamer.
                SiteSettingsGeneric selected = null;
                if (ribCmbSource != null && ribCmbSource.SelectedItem != null)
                {
                    selected = ribCmbSource.SelectedItem.Tag as SiteSettingsGeneric;
                }
                SiteSettingsGeneric curSite = null;
                if (CurrentStreamer == null) 
                    curSite = null;
                else
                    curSite = MTSettings.CurrentApp.GetSite(StreamerID);

                if (selected != curSite && curSite != null)
                {
                    if (MTLogging.Level(10)) Debug.WriteLine($"Window_StreamerIDChanged Changing CMB Selection from {selected} to {curSite}");
                    ribCmbSource.SelectedIndex = ribCmbSource.Items.IndexOf(curSite.Name);
                }
            });
        }
        private void MTSettings_DisplayTimeZoneIDChanged(object sender, PropertyChangedEventArgs e)
        {
            // Swaps in a time converter for the newly chosen display time zone.
            TimeConvert = null;
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
        }
        /// <summary>
        /// Culture changes are applied on the UI thread, and the display formats are refreshed
        /// afterwards.
        /// </summary>
        private void MTSettings_AppCultureChanged(object sender, PropertyChangedEventArgs e)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;

                SetCulture(MTSettings.AppCultureName, true);
                UpdateDisplayFormats();
            });
        }

        protected override void OnVisualThemeChanged(VisualStyle NewStyle)
        {
            base.OnVisualThemeChanged(NewStyle);

            UpdateRibbonItems((theme, item) =>
            {
                if (item == ribBtAddOption) return 99;
                else if (item == ribRecenter) return 0.9;
                else if (item == ribBtFontGrow || item == ribBtFontShrink) return 0.99;
                else return 0;
            }, (theme, item) =>
            {
                if (item == ribBtAddOption) return 99;
                else return 0;
            });
            MainScrollBar.SetTheme(IsThemed);
            // Without a theme the cached tooltips are dropped. With a theme they are recoloured
            // for the new style.
            if (!IsThemed) _toolTip = null; else ColorToolTip(ToolTip, NewStyle);
            if (!IsThemed) _WinToolTip = null; else ColorToolTip(WinToolTip, NewStyle);
        }

        private void MTSettings_TypeFormatChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDisplayFormats();
        }

        /// <summary>
        /// Coalesces LED changes that arrive from other threads. Only the call that raises
        /// LEDUpdaterCount from 0 to 1 posts a UI update. Calls made while that post is pending
        /// only bump the counter. The counter goes back to 0 after the posted work finishes, or at
        /// once if the post could not be queued, so the next change can post again.
        /// </summary>
        private void LEDUpdater_LEDChanged(object sender, LEDChangedEventArgs e)
        {
            if (IsClosed || !IsHandleCreated || IsDisposed || !LEDUpdater.IsLEDChangedSubscribed) return;
            if (SyncContext == null || StreamerLED == null) return;
            if (1 == Interlocked.Increment(ref LEDUpdaterCount))
            {
                // use the BeginInvoke version - delaying the exchange of LEDUpdaterCount to 0 until after teh invoke 
                // is completed
                if (!UIPost(a =>
                {
                    try
                    {
                        if (IsClosed || !IsHandleCreated || IsDisposed || !LEDUpdater.IsLEDChangedSubscribed) return;

                        if (ribToggleStart != null)
                        {
                            Image LEDImage = StreamerLED.GetImage(LEDUpdater.CurrentLEDType, LEDUpdater.LEDFadeLevel);
                            // The LED image replaces the button image unless the LED is paused
                            // under a theme and the setting to update LEDs for themed windows is
                            // off.
                            if (!pauseLED || !IsThemed || MTSettings.UpdateLEDForThemed) ribToggleStart.SmallImage = LEDImage;
                        }
                    }
                    finally
                    {
                        Interlocked.Exchange(ref LEDUpdaterCount, 0);
                    }
                }, null, Actions.Log))
                    Interlocked.Exchange(ref LEDUpdaterCount, 0);
            }
        }

        #endregion

        #region Overriden Event Handlers
        public event EventHandler QuotesActiveChanged;
        protected virtual void OnQuotesActiveChanged(EventArgs e)
        {
            QuotesActiveChanged?.Invoke(this, e);
        }

        public event EventHandler StreamerIDChanged;
        protected virtual void OnStreamerIDChanged(EventArgs e)
        {
            StreamerIDChanged?.Invoke(this, e);
        }
        #endregion

        #region Control Handlers

        /// <summary>
        /// Pressing START with no source selected pops the button back up and shows a warning. In
        /// every other case the label is switched and SetQuotesActive is called with
        /// ForceReconnect, so a disconnected streamer is resumed.
        /// </summary>
        private void ribToggleStart_Click(object sender, EventArgs e)
        {
            if (ribToggleStart.Pressed && String.IsNullOrWhiteSpace(StreamerID))
            {
                ribToggleStart.Pressed = false;

                string aText = string.Format("No Data Soure selected.");
                string Footer = string.Format("You do not have a Data Soure selected. Please select the data source from the SOURCE dropdown list on the window ribbon, then try clicking START again");

                TaskDialog.TaskDialog.ShowTaskDialogBox(null, "Option Risk Window - no source - ChartPattern Trader", aText, Footer, null, null, null, null, null, eTaskDialogButtons.OK, eSysIcons.Warning, eSysIcons.Warning);
            }
            else
            {
                if (ribToggleStart.Pressed)
                {
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP");
                }
                else
                {
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START");
                }
                SetQuotesActive(ribToggleStart.Pressed, true);
            }
        }

        private void ribTxtSymbol_ChangeCommitted(object sender, EventArgs e)
        {
            // Commits that do not come from the lookup's own event args are ignored within 200 ms
            // of the lookup popup opening. If the upper-cased symbol is rejected, the box reverts
            // to the current symbol.
            if (!(e is  PRIRONOR.MTLookup.MTSymbolRibbonTextBox.SymbolRibbonTextEventArgs))
            {
                if ((DateTime.Now - ribTxtSymbol.PopupWasActivatedAt) < TimeSpan.FromMilliseconds(200)) return;
            }
            if (!ChangeSymbol(ribTxtSymbol.Text.ToUpperInvariant()))
                ribTxtSymbol.Text = StrSymbol;
        }

        /// <summary>
        /// Ignores programmatic changes flagged by IgnoreCMBChange, separator labels that have no
        /// Tag, and reselection of the current source. Otherwise it switches StreamerID and
        /// remembers the source as the last L1 source used.
        /// </summary>
        private void ribCmbSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = ribCmbSource.SelectedIndex;
            if (IgnoreCMBChange || selectedIndex < 0) return;

            SiteSettingsGeneric S = ribCmbSource.Items[selectedIndex].Tag as SiteSettingsGeneric;
            if (S == null || S.ID == StreamerID) return;
            if (MTLogging.Level(10)) Debug.WriteLine("OptionRiskWindow - ribCmbSource_SelectedIndexChanged Changing StreamerID from " + StreamerID + " to " + S.ID);
            StreamerID = S.ID;
            MTSettings.LastL1SourceID = S.ID;
        }
        /// <summary>
        /// A color toggle stays pressed when clicked, and the chart is redrawn only when a
        /// different color set is chosen.
        /// </summary>
        private void ribColors_Click(object sender, EventArgs e)
        {
            if (sender is RibbonToggleButton) (sender as RibbonToggleButton).Pressed = true;
            ChartColorSet Obj = (sender as RibbonItem).Tag as ChartColorSet;
            if (Obj == null || Obj.NodeID == ColorSetID) return;
            if (MTLogging.Level(10)) Debug.WriteLine("OptionRiskWindow - ribColors_SelectedIndexChanged Changing ColorSchemeID from " + ColorSetID + " to " + Obj.NodeID);
            ColorSetID = Obj.NodeID;
            RedrawChart(true);
        }

        #endregion
    }
}
