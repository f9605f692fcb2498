/*
 * Reacts to settings changes, incoming quote, depth and histogram data, streamer LED ticks, and
 * changes to the streamer or the quote state. A depth update stores the latest L2 record in GotL2
 * and schedules _getDepthData through a delayed action. _getDepthData buckets the raw bid and ask
 * levels into rows spaced dblPriceInc apart, under localDataLock, and then asks for a redraw. A
 * quote update turns cumulative volume into trade volume for the DOM histogram, runs a backfill
 * when the histogram timeframe rolls over, and refreshes the halted and locate indicators. Most UI
 * work goes through UIPost and checks IsClosed/IsDisposed first, because the window may be closing
 * by the time the posted delegate runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using C1.Win.C1Command;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.RScriptBase;
using PRIRONOR.RegWin;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class DOMWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// Builds a new time converter for the selected display time zone, then redraws so the
        /// depth view shows times in that zone.
        /// </summary>
        private void MTSettings_DisplayTimeZoneIDChanged(Object sender, PropertyChangedEventArgs e)
        {
            TimeConvert = null;
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
            RedrawDepth();
        }

        private void MTSettings_AppCultureChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Runs on the UI thread and reapplies the culture to the form, the quantity editor,
            // the display formats, the depth view and the quantity tabs.
            UIPost(delegate(Object a)
            {
                if (IsClosed || IsDisposed)
                    return; // Done closing.
                SetCulture(MTSettings.AppCultureName);
                _numQty?.SetCultureInfo(MTSettings.AppCulture);
                UpdateDisplayFormats();
                RedrawDepth();
                qtyPanel.UpdateTabs(true);
            });
        }

        protected override void OnBeforeChangingVisualStyle(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            // The buy and sell buttons are painted manually, so they are listed as excluded and
            // theming is turned off for them before the new style is applied.
            ExcludedFromTheme = new List<String>() { "btBuy", "btSell" };

            //buttons that need themes turned off because they are painting them manually
            ThemeController.SetTheme(btBuy, "(none)");
            ThemeController.SetTheme(btSell, "(none)");
            ((Control)labelChange).Tag = "NoThemeFore";
        }
        

        protected override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
                
        {
            base.OnVisualThemeChanged(NewStyle);

            
            // The first selector returns 99 for the add-option button and 0.99 for the panels menu
            // and the font grow/shrink buttons, and 0 for every other item. The second selector
            // returns 0 for all items.
            UpdateRibbonItems((theme, item) =>
                {
                    if (item == this.ribBtAddOption) return 99;
                    else if (item == this.ribMenuPanels) return 0.99;
                    else if (item == this.ribBtFontGrow || item == this.ribBtFontShrink) return 0.99;

                    return 0;
                }, (theme, item) => 0);

            //change colors of non-theme items if they were set manually using Template defaults
            BorderColor = GetAccountKeyColor(AccountKey);
            UpdateLevelIColors();
            SetColorScheme(ColorSchemeID);


            // With a fixed color scheme the cached tooltip field is cleared. When themed, the
            // existing tooltip is recolored for the new style instead.
            if (!IsThemed)//using fixed color scheme
            {
                _domToolTip = null;
            }
            else
                MTRibbonForm.ColorToolTip(DOMToolTip, NewStyle);

            if (_orderTypePanel != null)
                _orderTypePanel.UpdateButtonColors();

            // The change label uses the up color only when Change is positive. A zero or negative
            // change gets the down color.
            if (this.lastSymData != null)
                ((Control)labelChange).ForeColor = lastSymData.Change > 0 ? MTThemes.GetColor(RegWin.Theme_Color.UpColor) : MTThemes.GetColor(RegWin.Theme_Color.DownColor);
        }


        private void MTSettings_TradeSettingsChanged(Object sender, PropertyChangedEventArgs e)
        {

            // Trade settings can change the grid columns and whether flatten and reverse are
            // allowed, so columns are resized and both buttons are shown or hidden on the UI
            // thread.
            UIPost(delegate (Object a)
            {
                ResizeAllGridColumns();
                ((Control)btFlatten).Visible = CanFlatten;
                ((Control)btReverse).Visible = CanReverse;
            });
        }

        private void MTSettings_DOMSettingsChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Posts to the UI only when the cursor P/L setting actually differs from the current
            // state, and keeps the ribbon checkbox in step with it.
            if (DrawPLs != MTSettings.DOM_ShowCursorPL)
            {
                UIPost(delegate (Object a)
                {
                    DrawPLs = MTSettings.DOM_ShowCursorPL;

                    ribCBCursorPL.Checked = DrawPLs;
                });
            }

            // Delays are recalculated on every DOM settings change, whether or not the P/L setting
            // changed.
            UpdateDelayedActionPerformance();
        }

        private void UpdateDelayedActionPerformance()
        {
            // Worked example: with a sleep of 50 and a performance value of 100, the depth fetch
            // waits 200 and the redraw waits 150.
            DelayedActionGetDepthData.RestartDelay = MTSettings.PERFORMANCE_LEVELII_SLEEP *2 + MTSettings.LEVELII_Performance; //wait for calls to stop
            DelayedActionRedrawDepth.RestartDelay = MTSettings.PERFORMANCE_LEVELII_SLEEP + MTSettings.LEVELII_Performance; //wait for calls to stop

        }

        private void MTSettings_ChartSettingsChanged(Object sender, PropertyChangedEventArgs e)
        {
            SETTINGS_AntiAliasLines = MTSettings.CHART_AntiAliasLines;
        }


        private void MTSettings_TypeFormatChanged(Object sender, PropertyChangedEventArgs e)
        {
            UpdateDisplayFormats();
            RedrawDepth();
        }

        private void Data_QuoteChanged(IMTData dataSource, EventArgs e)
        {
            try
            {
                if (e is SymbolDataEventArgs)
                {
                    SymbolDataEventArgs sde = e as SymbolDataEventArgs;

                    if (CurrentStreamer != null)
                    {
                        switch (sde.ChangeType)
                        {
                            case SymbolDataChangeType.L1:
                                {
                                    if (!StreamingPriceVolume)
                                    {
                                        SymbolData sdata = dataSource as SymbolData;

                                        // The first update (PrevPriceVolume 0) uses LastVol. Later
                                        // updates use the growth in cumulative volume: going from
                                        // 10000 to 10300 adds 300 at the last price. Deltas of
                                        // zero or less are not added.
                                        if (sdata.Volume != PrevPriceVolume || PrevPriceVolume == 0)
                                        {
                                            float dVol = sdata.LastVol;
                                            if (PrevPriceVolume != 0)
                                                dVol = (int)(sdata.Volume - PrevPriceVolume);

                                            PrevPriceVolume = sdata.Volume;

                                            // Any exception from adding to the histogram is
                                            // swallowed, including when _domhist is still null, so
                                            // quote processing carries on.
                                            try
                                            {
                                                if (dVol > 0)
                                                    _domhist.Add(sdata.Last, dVol, false);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }

                                        //See if a new bar, then recalc the histgram
                                        if (_domhist != null && _domhist.TF != null)
                                        {
                                            DateTime now = MTSettings.UtcNowSynced;
                                            // Zero ticks means no rollover has been computed yet,
                                            // so the first pass only sets it. Once the synced time
                                            // passes it, the histogram is backfilled and the next
                                            // rollover is computed from the current time.
                                            if (NextTFRollover.Ticks == 0)
                                            {
                                                NextTFRollover = _domhist.TF.GetNextRollover(now);
                                            }
                                            if (now > NextTFRollover)
                                            {
                                                DoDOMBackfill();
                                                NextTFRollover = _domhist.TF.GetNextRollover(now);
                                            }
                                        }
                                    }
                                }
                                break;

                            // Z1 and ZNODATA changes get no histogram work here.
                            case SymbolDataChangeType.Z1:
                                break;
                            case SymbolDataChangeType.ZNODATA:
                                break;
                        }
                    }
                }

                RedrawQuote(dataSource);
                RedrawDepth();

                if (dataSource is SymbolData)
                {
                    SymbolData sData = dataSource as SymbolData;
                    // ShowHaltedAndLocateReserve reads this stored record later on the UI thread.
                    LastUpdatedL1SymbolData = sData;

                    UIPost(delegate (Object a)
                    {
                        ShowHaltedAndLocateReserve();
                    });
                    
                }
            }
            catch (Exception ex)
            {
                // Any failure in quote handling is logged with the Shutdown action.
                MTError.AddError(act: MTErrorObj.Actions.Shutdown, exception: ex);
            }
        }

        #region "BTN Locate / Halted"

        /// <summary>
        /// Places the locate button just left of LocateX when trading is enabled and the button has
        /// a picture, and shows the halted label just right of LocateX.
        /// </summary>
        public void ShowHaltedAndLocateReserve()
        {
            try
            {
                int topright = LocateX;

                if (TradingEnabled && btLocateReserve.pic != null)
                {
                    //layout button
                    btLocateReserve.Left = topright - ((Control)btLocateReserve).Width - 2;
                    btLocateReserve.Visible = true;
                    btLocateReserve.BringToFront();
                    topright = btLocateReserve.Left - 1;
                }
                else
                    btLocateReserve.Visible = false;

                // The halted label is hidden only when L1 data exists with HaltedFlag 0 and SSRI
                // false. Before the first quote arrives, it is shown.
                if (LastUpdatedL1SymbolData != null && (LastUpdatedL1SymbolData.HaltedFlag == 0 && !LastUpdatedL1SymbolData.SSRI))
                {
                    //hide halted label
                    btHalted.Visible = false;
                }
                else
                {
                    btHalted.Visible = true;
                    btHalted.BringToFront();
                    btHalted.Left = LocateX + 1;
                }


            }
            catch (Exception ex)
            {
                MTError.AddError(act: MTErrorObj.Actions.None, exception: ex);
            }

        }


        #endregion

        private void SData_QuoteChanged(IMTData dataSource, EventArgs e)
        {
            try
            {
                if (e is SymbolDataEventArgs)
                {
                    SymbolDataEventArgs sde = e as SymbolDataEventArgs;

                    if (CurrentStreamer != null)
                    {
                        switch (sde.ChangeType)
                        {
                            case SymbolDataChangeType.L1:
                                return;
                        }

                        RecalcPriceVolume(false);
                        RedrawDepth();
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(act: MTErrorObj.Actions.Shutdown, exception: ex);
            }
        }
        
        /// <summary>
        /// Only L2 records for this window's symbol are accepted. Storing the record in GotL2
        /// before the delayed fetch means the fetch reads whichever record arrived last.
        /// </summary>
        private void Data_DepthChanged(IMTData dataSource, EventArgs e)
        {
            L2FullRecord symData = dataSource as L2FullRecord;
            if (symData == null || symData.Symbol != StrSymbol)
                return;

            GotL2 = symData;
            if (MTLogging.Level(11))
                Trace.WriteLine($"DOMWindow: TEST TEST: Data_DepthChanged Symbol={Symbol} SetGotL2Bid : BidItems Count={GotL2._L2Item[(int)L2RecordType.Bid].Count} AskItems Count={GotL2._L2Item[(int)L2RecordType.Ask].Count} ");

            //Get the data items
            GetDepthData();
        }



        private void Data_HistChanged(IMTData dataSource, EventArgs e)
        {
            DOMHist domhist = dataSource as DOMHist;
            if (domhist == null || domhist.Symbol != StrSymbol)
                return;

            _domhist = domhist;
            RedrawDepth();
        }

        private void GetDepthData()
        {
            // DelayedActionGetDepthData uses the RestartDelay set in
            // UpdateDelayedActionPerformance.
            DelayedActionGetDepthData.ActionDelayedRestart(() => _getDepthData());
        }

        /// <summary>
        /// Rebuilds BidItems and AskItems as rows on the price-increment grid from the latest L2
        /// record. Totals, maxima and edge prices are updated along the way. The symbol is checked
        /// again because it may have changed since the fetch was scheduled.
        /// </summary>
        private void _getDepthData()
        {
            L2FullRecord symData = GotL2;

            if (MTLogging.Level(11))
                Trace.WriteLine($"DOMWindow: TEST TEST: GetDepthData Symbol={Symbol} BidItems Count={symData?._L2Item[(int)L2RecordType.Bid].Count} AskItems Count={symData?._L2Item[(int)L2RecordType.Ask].Count}");
            
            if (symData == null || symData.Symbol != StrSymbol)
                return;

            IsCryptoCurrency = symData.IsCryptoCurrency;

            L2Element[] bidItems = null;
            L2Element[] askItems = null;

            try
            {
                // TopBid is taken from the first element before the array is reversed.
                bidItems = symData.GetBidItems(false, true, false);

                TopBid = bidItems == null || bidItems.Length == 0 ? 0 : bidItems[0].Price;
                Array.Reverse(bidItems);

                askItems = symData.GetAskItems(false, true, false);

                TopAsk = askItems == null || askItems.Length == 0 ? 0 : askItems[0].Price;

                // The maxima and totals are reset before the rebuild so that values from the
                // previous book are not carried over.
                MaxBid = 0;
                MaxAsk = 0;
                TotalBidSize = 0;
                TotalAskSize = 0;
                TotalVolSize = 0;

                lock (localDataLock)
                {
                    // With no price increment or no bids, the raw levels are used as they are,
                    // without bucketing.
                    if (dblPriceInc == 0 || bidItems.Length == 0)
                    {
                        BidItems = bidItems;
                    }
                    else
                    {
                        // The range is snapped down to the tick grid. The 1.000001 factor guards
                        // against floating error: 10.25/0.01 gives 1024.9999… and floors to 1024,
                        // but 10.25*1.000001/0.01 floors to 1025.
                        MaxBidPrice = (Math.Floor(Math.Max(bidItems[0].Price * 1.000001, bidItems[bidItems.Length - 1].Price * 1.000001) / dblPriceInc) * dblPriceInc).ToDouble(MidpointRounding.ToEven, 10);
                        double minBidPrice = (Math.Floor(Math.Min(bidItems[0].Price * 1.000001, bidItems[bidItems.Length - 1].Price * 1.000001) / dblPriceInc) * dblPriceInc).ToDouble(MidpointRounding.ToEven, 10);
                        try
                        {
                            // The row count includes both ends: max 10.25, min 10.20, tick 0.01
                            // gives 5+1 = 6 rows. If the conversion fails, it is logged with the
                            // prices and rethrown with its original stack, which reaches the outer
                            // catch.
                            TotBid = Math.Max(0, Convert.ToInt32(Math.Round((MaxBidPrice - minBidPrice) / dblPriceInc) + 1));
                        }
                        catch (Exception convertEx)
                        {
                            MTError.AddError(etype: MTErrorObj.ErrorTypes.Error
                                            , sev: MTErrorObj.Severities.High
                                            , act: MTErrorObj.Actions.None
                                            , mess: null
                                            , exception: convertEx
                                            , details: $"MaxBidPrice={MaxBidPrice.ToString(CultureInfo.InvariantCulture)}, MinBidPrice={minBidPrice.ToString(CultureInfo.InvariantCulture)}, dblPriceInc={dblPriceInc.ToString(CultureInfo.InvariantCulture)}");
                            ExceptionDispatchInfo.Capture(convertEx).Throw();
                        }
                        // Rows ascend from minBidPrice, one tick apart. Raw levels that fall in
                        // the same tick row are summed in the loop below.
                        BidItems = new L2Element[TotBid];

                        for (int idx = 0; idx < BidItems.Length; idx++)
                            BidItems[idx].Price = minBidPrice + idx * dblPriceInc;

                        // Int32.MinValue acts as the starting point, and MaxBidPrice is raised to
                        // the highest row with a nonzero size. Levels with a zero price are
                        // skipped.
                        MaxBidPrice = Int32.MinValue;
                        for (int i = 0; i < bidItems.Length; i++)
                        {
                            if (bidItems[i].Price == 0) continue;
                            double dblBidPrice = bidItems[i].Price;

                            // Example: min 10.20, tick 0.01 and price 10.23 give floor(3.00…) = 3,
                            // so row 3 at 10.23. Indexes outside 0..TotBid-1 are dropped.
                            double newIndex = Math.Floor(((dblBidPrice * 1.000001) - minBidPrice) / dblPriceInc * 1.000001);
                            if (newIndex >= 0 && newIndex < TotBid)
                            {
                                int iBid = Convert.ToInt32(newIndex);
                                BidItems[iBid].Size += bidItems[i].Size;
                                MaxBid = Math.Max(MaxBid, BidItems[iBid].Size);
                                if (BidItems[iBid].Size > 0 && BidItems[iBid].Price > MaxBidPrice) 
                                    MaxBidPrice = BidItems[iBid].Price;
                                TotalBidSize += bidItems[i].Size;
                            }
                        }

                        // The array is reversed so the highest bid row comes first.
                        Array.Reverse(BidItems);
                    }

                    if (dblPriceInc == 0 || askItems.Length == 0)
                    {
                        AskItems = askItems;
                    }
                    else
                    {
                        // Ask rows equal the price span in ticks, capped at 100000, plus 2. For
                        // example, 10.26 to 10.30 with tick 0.01 gives 4+2 = 6 rows.
                        double dBUFF = Math.Abs(askItems[0].Price - askItems[askItems.Length - 1].Price) / dblPriceInc;
                        if (dBUFF > 100000)
                            dBUFF = 100000;
                        TotAsk = Convert.ToInt32(dBUFF) + 2;

                        // The lowest ask is snapped down to the grid as the first row's price. Ask
                        // rows stay in ascending order.
                        MinAskPrice = (Math.Floor(Math.Min(askItems[0].Price, askItems[askItems.Length - 1].Price) * 1.000001 / dblPriceInc) * dblPriceInc).ToDouble(MidpointRounding.ToEven, 10);

                        AskItems = new L2Element[TotAsk];
                        for (int idx = 0; idx < AskItems.Length; idx++)
                            AskItems[idx].Price = MinAskPrice + idx * dblPriceInc;

                        // After the loop, MinAskPrice becomes the lowest row with size. It stays
                        // double.MaxValue if no level landed in range.
                        double minpriceL2 = double.MaxValue;
                        for (int i = 0; i < askItems.Length; i++)
                        {
                            if (askItems[i].Price == 0) continue;
                            double dblBidPrice = askItems[i].Price;

                            double newIndex = Math.Floor(((dblBidPrice * 1.000001) - MinAskPrice) / dblPriceInc * 1.000001);
                            if (newIndex >= 0 && newIndex < TotAsk)
                            {
                                int iBid = Convert.ToInt32(newIndex);
                                AskItems[iBid].Size += askItems[i].Size;
                                MaxAsk = Math.Max(MaxAsk, AskItems[iBid].Size);
                                TotalAskSize += askItems[i].Size;
                                if (AskItems[iBid].Size > 0 && AskItems[iBid].Price < minpriceL2) minpriceL2 = AskItems[iBid].Price;
                            }
                        }

                        MinAskPrice = minpriceL2;
                    }
                }

                // After each rebuild the calling thread pauses for PERFORMANCE_LEVELII_SLEEP
                // milliseconds.
                RedrawDepth();
                Thread.Sleep(MTSettings.PERFORMANCE_LEVELII_SLEEP);
            }
            catch (InvalidOperationException inv)
            {
                MTErrorObj.Actions act = MTErrorObj.Actions.Shutdown;
                if (!IsClosed && !IsDisposed)
                {
                    act = act | MTErrorObj.Actions.Shutdown;
                }
                MTError.AddError(act: act, exception: inv, mess: $"DOMWindow GetDepthData Task ERROR: {inv.Message}", details: "DOM-GETDATA");
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions act = MTErrorObj.Actions.Shutdown;
                if (!IsClosed && !IsDisposed)
                {
                    act = act | MTErrorObj.Actions.None;
                }
                MTError.AddError(act: act, exception: ex, mess: $"DOMWindow GetDepthData Task ERROR: {ex.Message}", details: "DOM-GETDATA");

                // For other errors, the raw bid prices are written to the trace next to the
                // derived row counts so the failing layout can be rebuilt.
                StringBuilder addtxt = new StringBuilder();
                for (int i = 0; bidItems != null && i < bidItems.Length; i++)
                {
                    addtxt.AppendLine($"#{i}: {bidItems[i].Price.ToString(CultureInfo.InvariantCulture)}");
                }
                Trace.WriteLine($"DOM ERROR. TotBid={TotBid}, TotAsk={TotAsk}, MaxBidPrice={MaxBidPrice.ToString(CultureInfo.InvariantCulture)}, TEMP BID ITEMS:\r\n{addtxt}");
            }
        }

        /// <summary>
        /// Updates the start button image with the streamer LED state. Only the call that raises
        /// LEDUpdaterCount from 0 to 1 posts work. Later ticks are dropped until the posted
        /// delegate resets the counter, or until the reset below runs when UIPost returns false.
        /// </summary>
        private void LEDUpdater_LEDChanged(Object sender, LEDChangedEventArgs e)
        {
            if ((IsClosed || !IsHandleCreated || IsDisposed) || !LEDUpdater.IsLEDChangedSubscribed)
                return;

            //No way to invoke
            if (SyncContext == null || StreamerLED == null)
                return;

            //let us know if we are already in the process of painting to not overload
            if (1 == Interlocked.Increment(ref LEDUpdaterCount))
            {
                //This gets called a lot, don't use TryPost which blocks when not ready. 
                //This will shed load if the UI Thread is busy.
                if (!UIPost((a) =>
                {
                    try
                    {
                        // Checked again because the window or the subscription can change between
                        // posting and running.
                        if ((IsClosed || !IsHandleCreated || IsDisposed) || !LEDUpdater.IsLEDChangedSubscribed)
                            return;

                        if (ribToggleStart == null) return;

                        Image img = StreamerLED.GetImage(LEDUpdater.CurrentLEDType, LEDUpdater.LEDFadeLevel);

                        // The image is applied unless the LED is paused on a themed window and
                        // UpdateLEDForThemed is off.
                        if (!pauseLED || !IsThemed || MTSettings.UpdateLEDForThemed)
                            ribToggleStart.SmallImage = img;
                    }
                    finally
                    {
                        // The reset is in finally so that an exception cannot leave the counter
                        // stuck, which would stop all later LED updates.
                        Interlocked.Exchange(ref LEDUpdaterCount, 0);
                    }
                }, null, MTErrorObj.Actions.Shutdown))
                    Interlocked.Exchange(ref LEDUpdaterCount, 0);
            }
        }

        public event EventHandler QuotesActiveChanged;

        /// <summary>
        /// Button text, image and LED subscription are updated on the UI thread.
        /// QuotesActiveChanged is raised right away on the calling thread, so subscribers may run
        /// before the button changes.
        /// </summary>
        protected virtual void OnQuotesActiveChanged(EventArgs e)
        {
            UIPost(delegate (Object a)
            {
                if (IsClosed || IsDisposed)
                    return; // Done closing.

                // Quotes count as active only with a non-blank StreamerID. If CurrentStreamer is
                // null, the delegate returns and leaves the button untouched.
                if (QuotesActive && !String.IsNullOrWhiteSpace(StreamerID))
                {
                    if (CurrentStreamer == null)
                        return;

                    //Advise of changes to the LED
                    if (!LEDUpdater.IsLEDChangedSubscribed)
                        LEDUpdater.LEDChanged += LEDUpdater_LEDChanged;

                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP", true);
                    ribToggleStart.SmallImage = new Bitmap(Properties.Resources.StopSmall);
                }
                else
                {
                    LEDUpdater.LEDChanged -= LEDUpdater_LEDChanged;

                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START", true);
                    ribToggleStart.SmallImage = new Bitmap(Properties.Resources.StartSmall);
                }

                // Pressed is set only when it differs from the active-quote state, so the button
                // matches that state.
                if (ribToggleStart.Pressed != (QuotesActive && !String.IsNullOrWhiteSpace(StreamerID)))
                    ribToggleStart.Pressed = (QuotesActive && !String.IsNullOrWhiteSpace(StreamerID));
            });

            QuotesActiveChanged?.Invoke(this, e);
        }

        public event EventHandler StreamerIDChanged;

        protected virtual void OnStreamerIDChanged(EventArgs e)
        {
            LEDUpdater.SetStreamer(StreamerID);
            
            UIPost(delegate (Object a)
            {
                if (IsClosed || IsDisposed)
                    return; // Done closing.

                // Get CMB Site and CurrentStreamer
                SiteSettingsGeneric cmbSite = null;
                if (ribCmbSource != null && ribCmbSource.SelectedItem != null)
                {
                    cmbSite = (ribCmbSource.SelectedItem.Tag as SiteSettingsGeneric);
                }

                SiteSettingsGeneric curSite = null;
                if (CurrentStreamer != null)
                    curSite = MTSettings.CurrentApp.GetSite(StreamerID);

                // Changing SelectedIndex can raise ribCmbSource_SelectedIndexChanged. That handler
                // returns when the chosen site ID already equals StreamerID.
                if (cmbSite != curSite && curSite != null)
                {
                    if (MTLogging.Level(LogLevels.Info))
                        Debug.WriteLine(string.Format("Window_StreamerIDChanged Changing CMB Selection from {0} to {1}", cmbSite, curSite));
                    ribCmbSource.SelectedIndex = ribCmbSource.Items.IndexOf(curSite.Name);
                }
                splitLevel1.Visible = ShowLevelI && IsL1Streamer;


                UpdateSourcePanel();
            });

            StreamerIDChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Shows one "Broker:" name when the data and trade sources match. Otherwise it shows both,
        /// for example "Q: A : T: B". The trade site ID is replaced by its display name when the
        /// site is found.
        /// </summary>
        private void UpdateSourcePanel()
        {
            string strData = null, strTrade = null;
            if (CurrentStreamer == null)
                strData = "** None Selected *";
            else
                strData = CurrentStreamer.StreamerIDDisplay;

            if (Account == null)
                strTrade = "** None Selected *";
            else
            {
                strTrade = Account.SiteID;
                SiteSettingsGeneric rep = MTSettings.CurrentApp.GetSite(strTrade);
                if (rep != null)
                    strTrade = rep.IDDisplay;
            }

            if (strData == strTrade)
                SourceName.Text = "Broker: " + strData;
            else
                SourceName.Text = "Q: " + strData + " : T: " + strTrade;
        }
    }
}
