/*
 * Handles the chart window's ribbon toggles, the indicator editor drop-down, the loading of option
 * interest (max pain and interest tree), the trade quantity editors and double-clicks on the main
 * chart. Most toggle handlers copy a ribbon button's Pressed state into a setting, then either
 * rebuild the charts through LoadAndSetupCharts or only repaint the first chart's overlay. The
 * editor host kept in indHost reports edits through its ParameterChanged event, and
 * indHost_FormClosed disposes it and clears the field; while it is non-null, double-clicks on the
 * chart do nothing. Option data flows from UpdateMaxPainitnerestTree, directly or through a
 * streamer callback, into OnGotOptionChain. OnGotOptionChain picks the expiry dates, builds the
 * sorted interest array and the max-pain value, and posts a chart rebuild to the UI thread.
 */
using PRIRONOR.Charting;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        /// <summary>
        /// Opens the editor drop-down for the pace indicator at the given point. Returns false when
        /// there is no pace indicator or when opening throws, and true once the host is shown. The
        /// wait cursor is reset in the finally block on every path.
        /// </summary>
        private bool PaceEdit(Point location)
        {
            if (PaceIndicator == null)
                return false;
            FormWaitCursor = true;
            try
            {
                // Clearing editedInd makes indHost_FormClosed skip its default-saving and paintbar
                // branches, because each of them needs a non-null editedInd, so they do nothing
                // for the pace editor.
                editedInd = null;
                indHost = IndEditorHost.OpenDropDown(this, location, ToolStripDropDownDirection.BelowRight, ColorSetID, ChartBackgroundColor, PaceIndicator, 
                    true, IndEditorHost.DialogButtons.OkCancel, Indicator.GetMTFileInfoHeader(PaceIndicator.GetType()).HTMLDescription);
                // The pace-specific handler is wired here instead of indHost_ParameterChanged,
                // which works on editedInd and would find it null.
                indHost.ParameterChanged += indHost_PaceParameterChanged;
                indHost.FormClosed += indHost_FormClosed;
                indHost.DropDownParent = this;
                

                return true;
            }
            catch (Exception exc)
            {
                MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                // ShowToUser is added only while the window is still open; once the window is
                // closed or disposed, the error is only logged.
                if (!IsClosed && !IsDisposed) errActions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, errActions, null, null, exc);

                return false;
            }
            finally
            {
                FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Reads parameter slots 1 and 2 of the pace indicator as the period and the averaging
        /// period, recalculates pace and repaints the first chart's overlay. Any exception is
        /// reported, not rethrown.
        /// </summary>
        private void indHost_PaceParameterChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                PacePeriod = PaceIndicator.ParamValues[1].IntValue;
                PaceAvgPeriod = PaceIndicator.ParamValues[2].IntValue;
                RecalcPace(true);
                Charts[0].RefreshOverlay();
            }
            catch (Exception exc)
            {
                MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) errActions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, errActions, null, null, exc);
            }
        }

        /// <summary>
        /// Applies each edit made in the generic indicator editor to the live indicator. When the
        /// change is only the "set as default" flag being switched on, it saves the defaults and
        /// stops there. Otherwise, under ChartWindowLock, it copies the edited copy into the live
        /// indicator and recalculates it, then runs the follow-ups for panel and alert parameters.
        /// </summary>
        private void indHost_ParameterChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SetAsDefaultSelected" && indHost.SetAsDefaultSelected && editedInd != null)
                {
                    IndHost_SaveDefaults();
                    return;
                }
                lock (ChartWindowLock)
                {
                    // Setting the ResetAlertLog flag marks the alert log for a reset before the
                    // edited values are applied.
                    if (editedInd.EditingIndicator is Ind_AlertLog) ResetAlertLog = true;
                    if (editedInd.EditingIndicator is Ind_CompareSymbol)
                    {
                        Ind_CompareSymbol editingCompareSymbol = editedInd.EditingIndicator as Ind_CompareSymbol;
                        Ind_CompareSymbol indCompareSymbol = editedInd.Indicator as Ind_CompareSymbol;
                        string editingSymbol = editingCompareSymbol.ParamValues[1].StringValue;
                        string compareSymbol = indCompareSymbol.ParamValues[1].StringValue;
                        int editingScaling = editingCompareSymbol.ParamValues[Ind_CompareSymbol.ID_Scaling].IntValue;
                        int scaling = indCompareSymbol.ParamValues[Ind_CompareSymbol.ID_Scaling].IntValue;

                        // Comparing the edited copy with the live indicator, before anything is
                        // copied, detects a change of compare symbol or scaling. Either change
                        // needs a full reload: a streamer resubscription, a chart rebuild and a
                        // backfill of the new symbol. The early return skips the alert and
                        // default-saving steps below.
                        if (editingSymbol != compareSymbol || editingScaling != scaling)
                        {
                            editedInd.EditingIndicator.CopyDataForEditingTo(editedInd.Indicator);
                            UpdateStreamerSubscription(Symbol, Symbol, true);
                            LoadAndSetupCharts(false);
                            AutoBackfill(editingSymbol);
                            return;
                        }
                    }

                    // Ordinary edits are copied into the live indicator. Paintbar alerts built on
                    // indicators are then removed before the indicator is recalculated and
                    // redrawn.
                    editedInd.EditingIndicator.CopyDataForEditingTo(editedInd.Indicator);
                
                    Charts.RemovePBAlertsBasedOnIndicators();
                    RecalcAndShowIndicator(editedInd);
                }


                // Property name "100001" triggers an update of panel visibility. Names that parse
                // to an alert ID stop the matching paintbar alert, and the alert index is the ID
                // minus 100400; for example, "100403" stops alert 3.
                if (e.PropertyName == "100001")
                    ShowHideChartPanels();
                else if (IndParamDef.IsAlertID(e.PropertyName.TryParse(0)))
                {
                    PaintbarBase pb = (editedInd.Indicator as Ind_Paintbar)?.ThePaintbar;
                    if (pb != null)
                        MTSettings.Alerts.AlertManager.PBAlertStop(pb.PaintbarInstanceID, e.PropertyName.TryParse(0) - 100400, true, true);
                }

                // While the "set as default" flag stays on, every applied change is also saved as
                // the default.
                if (indHost.SetAsDefaultSelected)
                    IndHost_SaveDefaults();
            }
            catch (Exception exc)
            {
                MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) errActions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, errActions, null, null, exc);
            }
        }

        private void ribBTEditIndicators_Click(object sender, EventArgs e)
        {
            EditIndicators();
        }
        /// <summary>
        /// Runs when the editor drop-down closes. Defaults are saved only on OK with the flag set,
        /// and the editing copy is dropped. Then the sidebar button that closed the dialog is acted
        /// on (paintbar editor or list, adding paintbar indicators, or the alert editor). Finally
        /// the host is disposed and indHost is cleared, so chart double-clicks work again.
        /// </summary>
        private async void indHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (indHost == null)
                return;

            if (indHost.DialogResult == DialogResult.OK && indHost.SetAsDefaultSelected && editedInd != null)
            {
                IndHost_SaveDefaults();
            }

            if (editedInd != null)
                editedInd.EditingIndicator = null;

            if (indHost.SidebarButtonClicked == IndEditorHost.DialogButtons.PaintbarEdit)
            {
                if (editedInd != null)
                {
                    // A blank paintbar ID opens the paintbar list; any other ID opens the editor
                    // for that paintbar.
                    string paintbarID = editedInd.PaintbarID;
                    if (string.IsNullOrWhiteSpace(paintbarID))
                        MTSettings.ShowPaintbarList(ColorSetID);
                    else
                    {
                        // ConfigureAwait(true) resumes on the UI context, so the window checks and
                        // field accesses that follow stay on the UI thread. The window may close
                        // during the await, hence the check right after it.
                        await MTSettings.ShowPaintbarEditor(paintbarID, false, ColorSetID, WinCheck).LogExceptions("ChartWindow.indHost_FormClosed").ConfigureAwait(true);
                        if (IsClosed || IsDisposed) return;
                    }
                }
            }

            if (indHost.SidebarButtonClicked == IndEditorHost.DialogButtons.PaintbarAddIndicators)
            {
                if (editedInd != null)
                {
                    string paintbarID = editedInd.PaintbarID;
                    if (!string.IsNullOrWhiteSpace(paintbarID))
                    {
                        // Storing the paintbar ID in CreateIndicatorsForPaintbar before the
                        // rebuild lets LoadAndSetupCharts add that paintbar's indicators.
                        CreateIndicatorsForPaintbar = paintbarID;
                        LoadAndSetupCharts(true);
                    }
                }
            }

            if (indHost.SidebarButtonClicked == IndEditorHost.DialogButtons.AlertEdit && !string.IsNullOrEmpty(PriceAlertEditingAlertID))
            {
                MTSettings.ShowAlertEditor(PriceAlertEditingAlertID);
            }

            // The pending alert ID is cleared on every close that gets this far, whichever button
            // was used.
            PriceAlertEditingAlertID = null;

            indHost.Dispose();
            indHost = null;
        }

        /// <summary>
        /// Copies the edited values into the live indicator under ChartWindowLock and then saves
        /// that indicator as the default. Callers must make sure editedInd and its editing copy are
        /// non-null.
        /// </summary>
        private void IndHost_SaveDefaults()
        {
            lock (ChartWindowLock)
            {
                editedInd.EditingIndicator.CopyDataForEditingTo(editedInd.Indicator);
            }

            MTSettings.SaveIndicatorDefault(editedInd);
        }

        /// <summary>
        /// The bid/ask lines toggle rebuilds with LoadAndSetupCharts(true); the Y-axis toggle below
        /// only refreshes the existing charts.
        /// </summary>
        private void ribBidAskLines_Click(object sender, EventArgs e)
        {
            ShowBidAsk = ribBidAskLines.Pressed;
            LoadAndSetupCharts(true);
        }
        private void ribBidAskYAxis_Click(object sender, EventArgs e)
        {
            ShowBidAskYAxis = ribBidAskYAxis.Pressed;
            Charts.RefreshAll();
        }
        private void ribPace_Click(object sender, EventArgs e)
        {
            ShowPace = ribPace.Pressed;
            LoadAndSetupCharts(false);
        }
        /// <summary>
        /// Flips the setting itself instead of reading Pressed, then mirrors it to the button.
        /// Turning it on requires the advanced-feature account check; if that check fails, both the
        /// setting and the button go back to off. Turning it off, or a successful check, reloads
        /// the option data.
        /// </summary>
        private void ribMaxPain_Click(object sender, EventArgs e)
        {

            ShowMaxPain = !ShowMaxPain;
            ribMaxPain.Pressed = ShowMaxPain;
            if (ShowMaxPain && !MTSettings.ACCOUNT_AccessPrompt(null, PRIRONOR.Util.ServerShared.LoginFlags.Channel_CPT_Advanced_Feature))
            {
                ShowMaxPain = false;
                ribMaxPain.Pressed = false;
            }
            else
                UpdateMaxPainitnerestTree(true, false, true);
        }
        /// <summary>
        /// Loads option interest when max pain or the interest tree is shown for a US stock. It
        /// either requests a new option chain or reuses the cache by calling OnGotOptionChain
        /// directly. It always ends by posting a chart rebuild, so switching both features off
        /// still redraws. If the window is not loaded it does nothing, and if no streamer can be
        /// obtained it returns before the rebuild.
        /// </summary>
        private void UpdateMaxPainitnerestTree(bool MaxPain, bool InterestTree, bool isManual = false)
        {

            if (!IsLoaded) return;
            SetOverFontNormal();

            if (( ShowMaxPain || ShowInterestTree) && IsUSStockSymbol )
            {
                IList<OptionsForDate> day;
                DateTime AtLeastOneInterestTreeDate;
                // The streamer used for option chain requests is fetched once and then kept in
                // MaxPainStreamer.
                if (MaxPainStreamer == null)
                {
                    Streamer.Streamer sim = MTSettings.CurrentApp.StreamSys.GetStreamer("YAHOO", null, null, false, null, false);
                    if (sim == null) return;
                    MaxPainStreamer = sim;
                }

                day = streamerBase.GetAllOptionsInterest(Symbol.Symbol); //options
                // Starting from the current time means any earlier LastUpdated lowers the value,
                // so after the loop it holds the oldest update among all expiry dates.
                AtLeastOneInterestTreeDate = MTUtil.UtcNowSynced;

                if (day == null || day.Count == 0) //no data for this exp
                {
                    MaxPainValue = 0;
                    MaxPainStreamer.GetOptionChain(Symbol.Symbol, OnGotOptionChain);
                }
                else
                {
                    foreach (OptionsForDate o in day)
                    {
                        if (AtLeastOneInterestTreeDate > o.LastUpdated) AtLeastOneInterestTreeDate = o.LastUpdated;
                    }
                    
                    // The cache is reused only when the oldest update falls on the date of now
                    // plus four hours. For example, at 10:00 the shifted time is 14:00 on the same
                    // date, so data updated at 08:00 that day is reused, while data from 23:00 the
                    // day before triggers a new request.
                    if (AtLeastOneInterestTreeDate.Date != MTUtil.UtcNowSynced.AddHours(4).Date)
                    {
                        MaxPainValue = 0;
                        MaxPainStreamer.GetOptionChain(Symbol.Symbol, OnGotOptionChain);
                    }
                    else
                    {
                        MaxPainValue = 0;
                        // The synthesized key follows the "OCHAIN:<symbol>" form that
                        // OnGotOptionChain checks, so the cached data passes its filters.
                        OnGotOptionChain(null, new SubNotifyEventArgs($"OCHAIN:{Symbol.Symbol}", null));// we are in sync with cache so just go to copy of last collected InterestTree
                    }
                }
            }
            // The rebuild runs later on the UI thread, so the callback checks again whether the
            // window has since closed.
            UIPost(a=>{
                if (IsClosed || IsDisposed) return;
                LoadAndSetupCharts(false);
            });
        }
        /// <summary>
        /// Turns a menu tag into a horizon counted from today's synced UTC date. Tags 1–3 give one
        /// to three weeks, 11–19 give one to nine months, 21–22 give one or two years, and any
        /// other value gives ten years; for example, tag 12 gives two months ahead.
        /// OnGotOptionChain treats saved date entries of 500 ticks or fewer as such tags.
        /// </summary>
        private DateTime DateTimeForward(long MenuTag)
        {
            DateTime dt = MTUtil.UtcNowSynced.Date;
            switch (MenuTag)
            {
                case 1:
                    return dt.AddDays(7);
                case 2:
                    return dt.AddDays(14);
                case 3:
                    return dt.AddDays(21);

                case 11:
                    return dt.AddMonths(1);
                case 12:
                    return dt.AddMonths(2);
                case 13:
                    return dt.AddMonths(3);
                case 14:
                    return dt.AddMonths(4);
                case 15:
                    return dt.AddMonths(5);
                case 16:
                    return dt.AddMonths(6);
                case 17:
                    return dt.AddMonths(7);
                case 18:
                    return dt.AddMonths(8);
                case 19:
                    return dt.AddMonths(9);

                case 21:
                    return dt.AddYears(1);
                case 22:
                    return dt.AddYears(2);
                default:
                    return dt.AddYears(10);


            }
        }
        /// <summary>
        /// Handles a loaded or cached option chain for the current symbol and ignores keys for
        /// anything else. It finds the earliest expiry and selects the expiry dates for the
        /// interest tree. It then builds InterestTreeArray sorted by key, with its largest value
        /// and smallest key gap, and resolves the max-pain value for MaxPainDate. Errors are logged
        /// and shown with the key included.
        /// </summary>
        private void OnGotOptionChain(string sender, SubNotifyEventArgs e)

        {
            try
            {

                // Works on a copy of InterestTreeDates, so the pruning below leaves the stored
                // list unchanged.
                List<DateTime> OldIntTreeChart = InterestTreeDates == null ? null : InterestTreeDates.ToList();

                string test = e.Key;

                if (!test.StartsWith("OCHAIN:")) return;
                string thisSymbol = test.SubstringAfter("OCHAIN:");
                if (Symbol.Symbol != thisSymbol) return;

                List<OptionsForDate> allDates = streamerBase.GetAllOptionsInterest(Symbol.Symbol);
                // A default DateTime has zero ticks and marks MinDT as unset, so the first expiry
                // seeds it and later ones only lower it.
                DateTime MinDT = new DateTime();
                foreach (OptionsForDate d in allDates)
                {
                    if (MinDT.Ticks == 0 || MinDT > d.Date) MinDT = d.Date;
                }
                // Moves MaxPainDate forward to the earliest listed expiry when it is unset or
                // earlier; for example, an expiry that has dropped off the list is replaced by the
                // next one available.
                if (MaxPainDate.Ticks == 0 || MaxPainDate < MinDT) MaxPainDate = MinDT;
                if (OldIntTreeChart == null)
                {

                    // With no saved dates the filter runs over a new, empty list, so the list
                    // always ends up holding only MinDT.
                    OldIntTreeChart = new List<DateTime>();
                    OldIntTreeChart =
                    (from item in OldIntTreeChart
                     where item.Date >= MinDT
                     select item).ToList();
                    if (OldIntTreeChart.Count == 0) OldIntTreeChart.Add(MinDT);
                    
                }

                // Counts saved entries that are still usable. A real date must equal an expiry
                // exactly, and a tag counts when any expiry falls on or before its horizon; for
                // example, tag 1 counts when an expiry lies within seven days.
                int intreeCount = 0;
                for (int i = OldIntTreeChart.Count - 1; i >= 0; i--)
                {
                    DateTime DT = OldIntTreeChart[i];
                    if (DT.Ticks > 500)
                    {
                        if (allDates.Find(a => a.Date == DT) != null) intreeCount++;
                    }
                    else
                    {
                        DateTime MaxDT = DateTimeForward(DT.Ticks);
                        if (allDates.Find(a => a.Date <= MaxDT) != null) intreeCount++;

                    }

                }


                if (intreeCount == 0)
                {
                    // Walks backwards and removes real dates that have no matching expiry. At the
                    // first tag met from the end, it replaces the whole list with the distinct
                    // expiries up to that tag's horizon and stops.
                    for (int i = OldIntTreeChart.Count - 1; i >= 0; i--)
                    {
                        DateTime DT = OldIntTreeChart[i];

                        if (DT.Ticks > 500)
                        {
                            if (allDates.Find(a => a.Date == DT) == null) OldIntTreeChart.RemoveAt(i);
                        }
                        else
                        {
                            DateTime MaxDT = DateTimeForward(DT.Ticks);
                            OldIntTreeChart =
                            (from item in allDates
                             where item.Date <= MaxDT
                             select item.Date).Distinct().ToList();
                            break;
                        }
                    }

                }
                // Falls back to the earliest expiry, so GetInterest always receives at least one
                // date.
                if (OldIntTreeChart.Count == 0)
                {
                    OldIntTreeChart.Add(MinDT);
                }
                InterestTree = streamerBase.GetInterest(thisSymbol, OldIntTreeChart);
                if (InterestTree == null || InterestTree.Count == 0)
                {
                    InterestTreeMaxValue = 0;
                    InterestTreeMinDiff = 0;
                    InterestTreeArray = null;
                }
                else
                {
                    // Each key is paired with its two values into a triple, and the triples are
                    // sorted by key ascending so that adjacent entries can be compared below.
                    double[] itt = InterestTree.Keys.ToArray();
                    Tuple<double, double>[] itv = InterestTree.Values.ToArray();
                    InterestTreeArray = new Tuple<double, double, double>[itt.Length];
                    for (int i = 0; i < itt.Length; i++) InterestTreeArray[i] = new Tuple<double, double, double>(itt[i], itv[i].Item1, itv[i].Item2);
                    InterestTreeArray = InterestTreeArray.OrderBy(item => item.Item1).ToArray();

                    // The largest of either value across all entries, converted to int; for
                    // example, entries (1500.4, 900) and (300, 1200) give 1500.
                    InterestTreeMaxValue = InterestTree != null && InterestTree.Count == 0 ? 0 : Convert.ToInt32(InterestTree.Max(x => Math.Max(x.Value.Item1, x.Value.Item2)));
                    // Smallest gap between neighbouring sorted keys; for example, keys 100, 105,
                    // 110 and 112.5 give 2.5. With a single key the loop never runs and the gap
                    // stays at double.MaxValue.
                    InterestTreeMinDiff = double.MaxValue;
                    for (int i = 0; i < InterestTreeArray.Length - 1; i++)
                    {
                        InterestTreeMinDiff = Math.Min(InterestTreeMinDiff, InterestTreeArray[i + 1].Item1 - InterestTreeArray[i].Item1);
                    }
                }
                // MaxPainValue is -1 when no max-pain data comes back. When MaxPainDate has no
                // entry, the earliest date in the dictionary and its value are used instead.
                Dictionary<DateTime, double> maxPains = streamerBase.GetMaxPain(thisSymbol, 730);
                if (maxPains == null || maxPains.Count == 0) MaxPainValue = -1;
                else
                {
                    if (!maxPains.TryGetValue(MaxPainDate, out MaxPainValue))
                    {
                        DateTime tempDate = maxPains.Keys.Min();

                        if (!maxPains.TryGetValue(MaxPainDate, out MaxPainValue))
                        {
                            MaxPainDate = tempDate;
                            MaxPainValue = maxPains[tempDate];
                        }
                    }
                    
                }
                UIPost(a =>
                {
                    LoadAndSetupCharts(false);
                });
            }
            catch (Exception x)
            {
                // Failures here are logged and shown at low severity, with the notification key
                // added for context.
                MTErrorObj.ErrorTypes errType = MTErrorObj.ErrorTypes.Warning;
                MTErrorObj.Severities errSeverity = MTErrorObj.Severities.Low;
                MTErrorObj.Actions errActions = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;

                String info = "e.Key=" + e.Key;
                MTError.AddError(errType, errSeverity, errActions, null, null, x, info);
            }
        }
        /// <summary>
        /// The toggle takes effect only when DoZVR is set; otherwise pressing the button leaves
        /// ShowZVR as it was.
        /// </summary>
        private void ribZVR_Click(object sender, EventArgs e)
        {
            if (DoZVR)
            {


                ShowZVR = ribZVR.Pressed;
                LoadAndSetupCharts(false);
            }
        }

        private void ribShowQuotes_Click(object sender, EventArgs e)
        {
            ShowQuoteBox = ribShowQuotes.Pressed;
            LoadAndSetupCharts(false);
        }


        /// <summary>
        /// Pressure only switches its panel's visibility and does not rebuild the charts.
        /// </summary>
        private void ribPressure_Click(object sender, EventArgs e)
        {
            ShowPressure = ribPressure.Pressed;
            panelPressure.Visible = ShowPressure;
        }
        /// <summary>
        /// The countdown only needs an overlay repaint, which is skipped until the charts and data
        /// exist.
        /// </summary>
        private void ribCandleCountdown_Click(object sender, EventArgs e)
        {
            ShowCandleCountdown = ribCandleCountdown.Pressed;
            if (Charts != null && ChartData != null) 
                Charts[0].RefreshOverlay();
        }
        private void ribInvertChart_Click(object sender, EventArgs e)
        {
            InvertChart = ribInvertChart.Pressed;
            if (Charts != null && ChartData != null)
            {
                LoadAndSetupCharts(true);
            }
        }
        /// <summary>
        /// Only the setting is stored here; this handler triggers no rebuild.
        /// </summary>
        private void ribHidePrimaryChart_Click(object sender, EventArgs e)
        {
            HidePrimaryChart = ribHidePrimaryChart.Pressed;
        }
        private void ribTickInterval_Click(object sender, EventArgs e)
        {
            ShowTickInterval = ribTickInterval.Pressed;
            if (Charts != null && ChartData != null)
                LoadAndSetupCharts(false);
        }
        private void ribLineColorCode_Click(object sender, EventArgs e)
        {
            LineColorCode = ribLineColorCode.Pressed;
            if (Charts != null && ChartData != null)
                LoadAndSetupCharts(false);
        }
        /// <summary>
        /// A pressed legend button means the legends are shown, so both hide flags take the inverse
        /// of Pressed.
        /// </summary>
        private void ribLegends_Click(object sender, EventArgs e)
        {
            HideLegendsMain = HideLegendsSeparate = !ribLegends.Pressed;
            if (Charts != null && ChartData != null)
                LoadAndSetupCharts(false);
        }
        private void ribShowWicks_Click(object sender, EventArgs e)
        {
            ChartRenkoShowWicks = ribShowWicks.Pressed;
            LoadAndSetupCharts(true);
        }
        /// <summary>
        /// Mirrors the ribbon quantity into the quantity panel, but only after that panel has been
        /// created.
        /// </summary>
        private void ribTradeQty_ValueChanged(object sender, EventArgs e)
        {
            if (qtyPanelCreated)
                qtyPanel.CurrentValue = (double)ribTradeQty.GetValue(0.0m);
        }

        /// <summary>
        /// Stores the typed quantity in the chart layout and, while an order capsule is being
        /// dragged into place, applies it to that capsule and to every capsule still being placed.
        /// A value of zero or less leaves the capsules unchanged. The placing capsule's quantity is
        /// then written back to the ribbon, after the lock is released.
        /// </summary>
        private void ribTradeQty_TextChanged(object sender, EventArgs e)
        {
            string currentTextValue = ribTradeQty.Text;
            decimal d = ribTradeQty.GetValue(0.0m);
            if (_layoutParams is MTLayoutChart)
                ((MTLayoutChart)_layoutParams).TradeQuantity = d;
            double resetQTY = 0;
            if (IsDraggingCapsulePlacement)
            {
                // The capsule list is locked while quantities are changed and the overlay is
                // repainted, so that other code locking the same list does not run in between.
                lock (VTR.TradeCapsuleList)
                {
                    // sync all Qtys
                    try
                    {
                        TradeCapsule tcc = GetPlacingOrderCapsule();
                        if (tcc != null)
                        {
                            if (d > decimal.Zero)
                                tcc.Qty = (double)d;
                            else
                                resetQTY = tcc.Qty;
                        }
                        foreach (TradeCapsule tc in VTR.TradeCapsuleList)
                            if (tc.IsFakeBeingPlaced)
                            {
                                if (d > decimal.Zero)
                                tc.Qty = (double)d;
                            }
                    }
                    catch (Exception exc)
                    {
                        MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                        if (!IsClosed && !IsDisposed) errActions |= MTErrorObj.Actions.Log;
                        MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, errActions, null, null, exc);
                    }

                    Charts[0].RefreshOverlay();
                }
                if (resetQTY > 0)
                    ribTradeQty.Value = resetQTY.ToDecimal();
            }
            if (MTLogging.Level(10))
                Trace.WriteLine($"ChartWindow - ribTradeQty_TextChanged Symbol={StrSymbol}, AccountKey={AccountKey}, currentTextValue={currentTextValue}, resetQTY={resetQTY}, RIB.QTY={ribTradeQty.Text}, WinID={WinID} SafeText={SafeText}");
        }
        /// <summary>
        /// The check runs in a posted callback, after the Leave event has finished, so
        /// ActiveControl then names the control that received focus. If neither quantity editor
        /// kept the focus, the visible entry is committed.
        /// </summary>
        private void numQty_LostFocus(object sender, EventArgs e)
        {
            UIPost(a =>
            {
                if (numQty2 != null && numQty2.Visible && ActiveControl == numQty2) return;
                if (numQty != null && numQty.Visible && ActiveControl == numQty) return;
                if (numQty != null && numQty.Visible)
                {
                    TradeCap_SetNumQty(false);
                }
            });
        }

        private void numQty_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape (27) resets both editors to their maximum value, hides them and repaints the
            // overlay. Enter (13) commits the entry instead.
            if (e.KeyChar == 27)
            {
                if (numQty != null && numQty.Visible)
                {
                    if (MTLogging.Level(10))
                        Trace.WriteLine("numQty_KeyPress (ESCAPE) HIDING numQty", "~INF~");
                    numQty.Value = Convert.ChangeType(numQty.MaxValue, numQty.DataType);
                    numQty2.Value = Convert.ChangeType(numQty2.MaxValue, numQty2.DataType);

                    numQty.Hide();
                    numQty2.Hide();
                    Charts[0].RefreshOverlay();
                }
            }
            else if (e.KeyChar == 13)
            {
                TradeCap_SetNumQty(false);
            }
        }
        /// <summary>
        /// False when no chart data or symbol is loaded.
        /// </summary>
        private bool IsCryptoCurrency
        {
            get
            {
                if (ChartData == null) return false;
                PRIRONOR.StoredData.SymbolData sym = ChartData.Symbol;
                if (sym == null) return false;
                return sym.IsCryptoCurrency;
            }

        }
        /// <summary>
        /// Creates the first quantity editor on first use. It is added hidden to the first chart's
        /// overlay, with a minimum of 1 and the same Leave and KeyPress handlers as numQty2.
        /// Charts[0] must already exist the first time this is read.
        /// </summary>
        private MTNumericEdit numQty
        {
            get
            {
                if ((_numQty == null))
                {
                    var _with8 = new MTNumericEdit();
                    ((System.ComponentModel.ISupportInitialize)_with8).BeginInit();
                    _with8.ImagePadding = new System.Windows.Forms.Padding(0);
                    _with8.Name = "numQTY";
                    _with8.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.Keypress;
                    _with8.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;

                    _with8.DelayInitialEdit = true;
                    _with8.Leave += numQty_LostFocus;
                    _with8.KeyPress += numQty_KeyPress;
                    ((System.ComponentModel.ISupportInitialize)_with8).EndInit();
                    _with8.Visible = false;
                    _with8.MinValue = 1;
                    Charts[0].Overlay.Controls.Add(_with8);
                    _numQty = _with8;
                }
                return _numQty;
            }
        }
        /// <summary>
        /// Lets callers check whether the editor exists without the property getter creating it.
        /// </summary>
        public bool IsNumQtyInit
        {
            get { return _numQty != null; }
        }
        public bool IsNumQty2Init
        {
            get {  return _numQty2 != null; }
        }

        private MTNumericEdit numQty2
        {
            get
            {
                if ((_numQty2 == null))
                {
                    var _with = new MTNumericEdit();
                    ((System.ComponentModel.ISupportInitialize)(_with)).BeginInit();
                    _with.ImagePadding = new System.Windows.Forms.Padding(0);
                    _with.Name = "numQTY2";
                    _with.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.Keypress;
                    _with.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
                    _with.DelayInitialEdit = true;
                    _with.Leave += numQty_LostFocus;
                    _with.KeyPress += numQty_KeyPress;
                    _with.Visible = false;
                    _with.MinValue = 1;
                    ((System.ComponentModel.ISupportInitialize)(_with)).EndInit();
                    Charts[0].Overlay.Controls.Add(_with);
                    _numQty2 = _with;
                }
                return _numQty2;
            }
        }

        /// <summary>
        /// Handles a double-click on the chart in order of priority: an open editor blocks
        /// everything, then trade capsules, then indicator legends, then text drawings, and
        /// anything else toggles between maximized and normal window states. Exceptions are
        /// reported, not rethrown.
        /// </summary>
        private void MainChart_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine($"MainChart_MouseDoubleClick ms since M.Down={(DateTime.Now.Ticks - LastMouseDown[0]) / TimeSpan.TicksPerMillisecond}, {new DateTime(LastMouseDown[0])} D.Click Time={SystemInformation.DoubleClickTime}", "~INF~");
                if (indHost != null)
                    return;
                TradeCapsuleArea clickedArea = TradeCapsuleArea.None;
                ChartTradingCapsule clickedChartCap = null;
                // A hit on a capsule always ends the handler. The double-click event is raised
                // only for non-trade capsules or for trade capsules that are current copies and
                // can be modified.
                if (CapsuleGetClickedArea(e.Location, out clickedChartCap, out clickedArea))
                {
                    TradeCapsule clickedCap = clickedChartCap as TradeCapsule;
                    if (MTLogging.Level(10))
                        Trace.WriteLine($"MainChart_MouseDoubleClick before DBLClick IsTradeCapsule={clickedChartCap.IsTradeCapsule} IsOldCopy={clickedCap?.IsOldCopy} CanModify={clickedCap?.CanModify} clickArea={clickedArea}", "~INF~");
                    if (clickedChartCap != null && (!clickedChartCap.IsTradeCapsule || (!clickedCap.IsOldCopy && clickedCap.CanModify)))
                        OnTradeCapsuleDoubleClick(new CapsuleClickArgs(clickedChartCap, e.Button, clickedArea, e.Location));
                    return;
                }

                ChartIndicator ind = IndLegendClicked(sender as Steema.TeeChart.TChart, e.Location);
                // In double-click edit mode, when IndLegendClicked finds no legend, the legend
                // under the mouse is used; a chart number above -100 and a legend index of 0 or
                // more mean the mouse is over one.
                if (MTSettings.CHART_IndEditAction == IndicatorEditHandling.DoubleClick && ind == null)
                {
                    if (MouseOverLegendChartNum > -100 && MouseOverLegend >= 0 && Charts != null)
                    {
                        ChartIndicator cind = Charts[MouseOverLegendChartNum].Indicators[MouseOverLegend];
                        if (cind != null)
                        {

                            // If edit dialog is already open, just focus that editing window.

                            if (indHost != null)
                            {
                                indHost.Focus();
                                return;
                            }   
                            IndEdit(cind, e.X, e.Y);
                            return;
                        }
                    }
                }

                if (DrawingItem != null)
                {
                    if (DrawingItem.DrawType == DrawType.Text)
                    {
                        StartFixedFontText(DrawingItem);
                        return;
                    }
                }
                FormWaitCursor = true;
                try
                {
                    // A maximized window returns to normal; a normal or minimized window goes to
                    // maximized or normal, per this expression.
                    WindowState = WindowState == FormWindowState.Normal ? FormWindowState.Maximized : FormWindowState.Normal;
                }
                finally
                {
                    FormWaitCursor = false;
                }
            }
            catch (Exception exc)
            {
                MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) errActions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.High, errActions, null, null, exc);
            }
        }
    }
}
