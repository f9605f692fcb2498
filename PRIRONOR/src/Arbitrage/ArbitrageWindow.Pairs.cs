/*
 * Runs the crypto arbitrage window's pair workflow. It fills a checkbox grid of crypto trading
 * sites, then starts one ArbPair for each two-site combination of the checked sites on the entered
 * symbol, and shows each pair as a row in PairGrid. Each pair's Changed event is handed to
 * DelayedActionUI, which calls UpdateRow. UpdateRow rewrites the row, feeds the selected row's
 * profit into MovingAverage, and can fire the trade trigger. USD rates are fetched asynchronously
 * into CurrencyUSD for the USD columns, and UpdateRow refreshes them whenever
 * nextUSDCurrencyUpdate has passed. Account combo boxes are filled per site, and CalcProfit
 * compares the Before snapshots with fresh After snapshots once both sites report balance changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRIRONOR.HTTPHandler;
using PRIRONOR.RScriptBase;
using PRIRONOR.Streamer;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Config;
using PRIRONOR.HelpProvider;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;

namespace PRIRONOR.Arbitrage
{
    public partial class ArbitrageWindow : MTContentWindow
    {
        #region Arbitrage

        /// <summary>
        /// Pair_Changed is unhooked before Stop, so a late event cannot queue another refresh.
        /// Clearing DisplayRow makes any UpdateRow that is already queued return early. The grid is
        /// then cut back to its first row.
        /// </summary>
        private void StopAllPairs()
        {
            foreach (ArbPair pair in StartedPairs)
            {
                pair.Changed -= Pair_Changed;
                pair.Stop();

                pair.DisplayRow = null;
            }
            StartedPairs.Clear();
            PairGrid.Rows.Count = 1;
        }

        /// <summary>
        /// Stopped sites are gathered in toRemove and removed in the finally block, because
        /// removing from StartedSites inside the foreach would break the enumeration. If one Stop
        /// throws, the loop ends, and only the sites stopped before it leave StartedSites.
        /// </summary>
        private void StopAllSites()
        {
            List<ArbSite> toRemove = new List<ArbSite>();

            try
            {
                foreach (ArbSite site in StartedSites)
                {
                    site.Stop(true);
                    toRemove.Add(site);
                }
            }
            catch (Exception ex)
            {
                // The error is shown and logged but not rethrown, so the finally block still
                // removes the sites that did stop.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
            }
            finally
            {
                foreach (ArbSite site in toRemove)
                {
                    StartedSites.Remove(site);
                }
            }
        }
        #endregion

        #region ================ Grids ================

        /// <summary>
        /// Copies the current format strings from settings. Culture changes and type-format changes
        /// both call this.
        /// </summary>
        private void UpdateDisplayFormats()
        {
            PriceFormat = MTSettings.PriceFormat;
            IntFormat = MTSettings.IntegerFormat;
            TimeFormat = MTSettings.LongTimeFormat;
        }

        /// <summary>
        /// Rebuilds SiteGrid as two columns with no fixed rows or columns. The site list is read
        /// and cached in sites only on the first call, so later calls reuse it and only refresh
        /// each checkbox from SelectedSiteIDs.
        /// </summary>
        private void PopulateTradingSites()
        {
            SiteGrid.BeginUpdate();
            try
            {
                // UserData is cleared because every row stores its SiteSettingsGeneric there.
                SiteGrid.Clear(ClearFlags.UserData);
                SiteGrid.Cols.Count = 2;
                SiteGrid.Rows.Count = 0;
                SiteGrid.Cols.Fixed = 0;
                SiteGrid.Rows.Fixed = 0;
                SiteGrid.Tree.Column = 0;

                Column col = null;
                col = SiteGrid.Cols[gridCBCol];
                col.AllowEditing = true;
                col.AllowResizing = false;
                col.DataType = typeof(bool);

                col = SiteGrid.Cols[gridTextCol];
                col.AllowEditing = false;

                Row TradeRow = null;

                // The cache keeps only trading exchanges whose IDs are in CryptoSiteIDs, sorted by
                // name.
                if (sites == null)
                {
                    sites = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.TradingExchange);
                    sites = sites.Where(site => MTSettings.CryptoSiteIDs.Contains(site.ID)).OrderBy(site => site.Name).ToList();
                }

                // Create Row Nodes for Each Site
                foreach (SiteSettingsGeneric site in sites)
                {
                    TradeRow = SiteGrid.Rows.Add();
                    // The " (CryptoCurrency)" suffix is removed from the shown name, so "X
                    // (CryptoCurrency)" appears as "X".
                    TradeRow[gridTextCol] = site.Name.Replace(" (CryptoCurrency)", "");
                    // btStart_Click reads this UserData to get the site ID of each checked row.
                    TradeRow.UserData = site;
                    TradeRow[gridCBCol] = SelectedSiteIDs.Contains(site.ID);
                }
            }
            catch (Exception ex)
            {
                // Failures here include the Shutdown action along with showing and logging.
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, ex);
                MTError.AddError(err);
            }
            finally
            {
                SiteGrid.EndUpdate();
            }
            // Rows are auto-sized and columns resized only after EndUpdate, so the sizes reflect
            // the finished contents.
            SiteGrid.AutoSizeRows();
            ResizeGridColumns();
        }

        private void ResizeGridColumns()
        {
            SiteGrid.BeginUpdate();
            try
            {
                SiteGrid.Cols[gridCBCol].Width = MTSettings.CBColWidth;
                // The text column takes whatever client width remains after the fixed-width
                // checkbox column.
                SiteGrid.Cols[gridTextCol].Width = SiteGrid.ClientSize.Width - MTSettings.CBColWidth;
            }
            finally
            {
                SiteGrid.EndUpdate();
            }
        }
        #endregion

        #region ================ Accounts =================

        /// <summary>
        /// With sync set, the list is filled at once on the calling thread; otherwise the fill is
        /// posted through UIPost.
        /// </summary>
        public virtual void PopulateAccounts(RibbonComboBox control, string siteID, string accountKey, bool sync = false)
        {
            if (sync) _populateAccounts(control, siteID, accountKey);
            else UIPost(new SendOrPostCallback((object stat) => { _populateAccounts(control, siteID, accountKey); }), null);
        }

        /// <summary>
        /// The selection order is: the accountKey argument, then the key saved for this site in
        /// SelectedSiteAccountKeys, then DefaultTradeAccountKey, then the first item. With no
        /// accounts, nothing is selected.
        /// </summary>
        private void _populateAccounts(RibbonComboBox control, string siteID, string accountKey)
        {
            if (IsClosed || IsDisposed) return;
            int idx = -1;
            int def = -1;
            int i = 0;
            // For example, a null accountKey with a saved pair whose K equals siteID selects that
            // pair's V account, if it is listed.
            string anAccount = accountKey ?? this.SelectedSiteAccountKeys?.FirstOrDefault(X => X.K == siteID)?.V;

            try
            {
                control.Items.Clear();
                var accounts = new List<TradeAccount>();
                List<TradeSettingsUser> list = MTSettings.TradeSites.Values.OrderBy(X => X.SiteID).ToList();
                foreach (TradeSettingsUser site in list)
                {
                    // Only the requested crypto site, and no test sites
                    if (site.SiteID != siteID || !MTSettings.CryptoSiteIDs.Contains(site.SiteID) || site.Name.Contains("TEST", StringComparison.InvariantCultureIgnoreCase)) continue;

                    // Each site's accounts are copied and sorted here, but the whole list is
                    // sorted by name again after the loop.
                    List<TradeAccount> accountList = new List<TradeAccount>(site.Accounts).OrderBy(X => X.Name).ToList();
                    foreach (TradeAccount Act in accountList)
                    {
                        // Disabled accounts, and accounts whose name contains "TEST" in any case,
                        // are skipped.
                        if (!Act.Enabled || Act.Name.Contains("TEST", StringComparison.InvariantCultureIgnoreCase))
                            continue;
                        accounts.Add(Act);
                    }
                }
                accounts = accounts.OrderBy(X => X.Name).ToList();
                foreach (TradeAccount Act in accounts)
                {
                    // Name holds the AccountKey, which GetAccountKeyColor matches against to find
                    // the item's index.
                    RibbonButton rbtn = new RibbonButton() { Name = Act.AccountKey, Text = Act.Parent.Name + ": " + Act.Name, Tag = Act };
                    i = control.Items.Add(rbtn);
                    if (Act.AccountKey == anAccount) idx = i;
                    if (def < 0 && Act.AccountKey == MTSettings.DefaultTradeAccountKey) def = i;
                    // The colour index cycles 1 to 26: item 0 gets 1, item 25 gets 26, and item 26
                    // wraps back to 1.
                    var c = MTUtil.GetLinkLightColor((MTLinkColor)((i % 26) + 1));
                    rbtn.SmallImage = MTUtil.GetColoredLine(c, c, 16);
                }
                if (idx < 0) idx = def; // Last Selected Account or Default Account is not in the list, so use the default
                if (idx < 0 && control.Items.Count > 0) idx = 0; // No default in the list, so just selete the first account

                if (idx >= 0) control.SelectedIndex = idx;

                // The grip handle appears only when the items outnumber MaxDropDownItems.
                control.GripHandleVisible = control.Items.Count > control.MaxDropDownItems;

                // While savedBalancesLoadNeeded is set, every call counts, not every distinct
                // site. Once the count reaches SelectedSiteIDs.Count, the saved balance totals and
                // currencies are loaded.
                if (savedBalancesLoadNeeded)
                {
                    numSitesPopulated++;
                    if (numSitesPopulated >= SelectedSiteIDs.Count)
                    {
                        loadBalancesTotals();
                        UpdateCurrencies();
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException is only shown to the user, without logging or
                // shutdown.
                MTErrorObj.ErrorTypes type = MTErrorObj.ErrorTypes.Error;
                MTErrorObj.Severities sev = MTErrorObj.Severities.High;
                MTErrorObj.Actions act = MTErrorObj.Actions.ShowToUser;

                MTError.AddError(type, sev, act, null, null, ex);

            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, ex);
            }
            // The caption is refreshed even after an error.
            SetCaption();
        }


        /// <summary>
        /// Uses the same index-to-colour formula as the account item images, so an account's colour
        /// matches its combo entry. If the key is not found, i stays 0 and the first item's colour
        /// is returned. An empty or null list returns BackgroundColor.
        /// </summary>
        protected Color GetAccountKeyColor(string accountKey)
        {
            Color ret = BackgroundColor;

            if (ribCmbAccount1 != null && ribCmbAccount1.Items != null && ribCmbAccount1.Items.Count > 0)
            {
                int i = 0;
                for (int j = 0; j < ribCmbAccount1.Items.Count; j++)
                {
                    if (accountKey == ribCmbAccount1.Items[j].Name)
                    {
                        i = j;
                        break;
                    }
                }

                i = i % 26 + 1;
                ret = MTUtil.GetLinkLightColor((MTLinkColor)i);
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Works on the row at beforeROW and returns if that index is outside the non-fixed rows.
        /// It builds After snapshots from each site's account controls and takes their Difference
        /// from Before. It then appends both snapshots, the differences, the combined result and
        /// its USD value to txtLog.
        /// </summary>
        private void CalcProfit(bool hasTrades = true, int retry = 0)
        {
            if (beforeROW < PairGrid.Rows.Fixed || beforeROW >= PairGrid.Rows.Count) return;
            ArbPair pair = PairGrid.Rows[beforeROW].UserData as ArbPair;

            // Get the account controls for each site and create the two after snapshots.
            AccountControls site1Info = AccountControlsGetRec(pair.Site1ID);
            AccountControls site2Info = AccountControlsGetRec(pair.Site2ID);
            After[0] = new Snapshot(pair.Site1ID, site1Info);
            After[1] = new Snapshot(pair.Site2ID, site2Info);

            // Calculate the values before and after the trade, so we know what Should have happened.
            StringBuilder sb = new StringBuilder();
            sb.Append(After[0].ToString() + "   ");
            sb.Append(After[1].ToString());
            sb.Append("\r\nFinal Result\r\n");
            Difference[0] = After[0].Difference(Before[0]);
            Difference[1] = After[1].Difference(Before[1]);

            // If either site has fewer than two changed values, balances are requested again, and
            // CalcProfit retries with retry + 1. Retries 0, 1 and 2 can wait, so at the fourth
            // call the math runs regardless.
            if (retry < 3)
            {
                int site1Length = Difference[0].NumValues;
                int site2Length = Difference[1].NumValues;
                if ((site1Length < 2) || (site2Length < 2))
                {
                    Trace.WriteLine(string.Format("ARBITRAGE: WAIT FOR BALANCES " +
                        "RETRY {0} : Site {1} #Changed Values={2} | Site {3} #Changed Values={4}",
                        (retry + 1), pair.Site1ID, site1Length, pair.Site2ID, site2Length));

                    // One account might not have changes let it know it should reqest.
                    if (site1Length < 2)
                    {
                        // Get the account from the Connection, which will be used to request another balance.
                        TradeAccount acctCon = AccountControlsGetTradeAccount(pair.Site1ID);
                        // The streamer comes from the site's trade account, and the request is
                        // skipped when the result is not a Streamer.Streamer.
                        Streamer.Streamer stream1 = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(acctCon, null, false, false, null) as Streamer.Streamer;
                        if (stream1 != null)
                        {
                            // Request balances to see if it makes a difference.
                            stream1.TradeReqBalances(acctCon.AccountID, false);
                        }
                    }

                    if (site2Length < 2)
                    {
                        // Get the account from the Connection, which will be used to request another balance.
                        TradeAccount acctCon = AccountControlsGetTradeAccount(pair.Site2ID);
                        Streamer.Streamer stream2 = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(acctCon, null, false, false, null) as Streamer.Streamer;
                        if (stream2 != null)
                        {
                            // Request balances to see if it makes a difference.
                            stream2.TradeReqBalances(acctCon.AccountID, false);
                        }
                    }

                    // Each retry with trades blocks the calling thread for 2 seconds before
                    // calling again. Without trades, a single round of balance requests is made
                    // and the method returns.
                    if (hasTrades)
                    {
                        // Give it some delay and try again.
                        Thread.Sleep(2000);
                        CalcProfit(hasTrades, retry + 1);
                    }
                    return;
                }
            }

            // Don't bother to do the math unless we know there are trades there.
            if (!hasTrades) return;

            sb.Append(Difference[0].ToString() + "   ");
            sb.Append(Difference[1].ToString());
            sb.Append("\r\nAnd the profit is...\r\n");

            // Combine the results.
            FinalCombined = Difference[0].Combine(Difference[1]);
            sb.Append(FinalCombined.ToString());

            double totVal = FinalCombined.TotalValue(CurrencyUSD);
            // Totals above 0.05 use two decimals, for example 12.5 becomes "12.50". Smaller or
            // negative totals keep up to five decimals, for example 0.01234 stays "0.01234".
            string cnvVal = totVal > 0.05 ? FinalCombined.TotalValue(CurrencyUSD).ToString("#,###,###,##0.00") : FinalCombined.TotalValue(CurrencyUSD).ToString("#,###,###,##0.00###");
            sb.Append("Total Value = $" + cnvVal + "\r\n\r\n");
            txtLog.AppendText(sb.ToString());

            // At logging level 10 the same text also goes to debug output.
            if (MTLogging.Level(10))
            {
                Debug.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// WasTriggerBeforeTrade must be read before TurnOffTrigger unchecks cbTriggerArmed, or it
        /// would always be false. The panel turns lime, and the trade runs through the same handler
        /// as the trade button.
        /// </summary>
        private void TriggerIt()
        {
            WasTriggerBeforeTrade = cbTriggerArmed.Checked && cbReloadTrigger.Checked;

            TurnOffTrigger();
            panTrigger.BackColor = Color.Lime;
            btTRADE_Click(btTRADE, new EventArgs());
        }

        /// <summary>
        /// Setting TriggerPercentage to 99999 keeps the ProfitPerc &gt; TriggerPercentage test in
        /// UpdateRow from passing at any realistic percentage. Clearing MovingAverage means a later
        /// trigger starts from a fresh average.
        /// </summary>
        private void TurnOffTrigger()
        {
            cbTriggerArmed.Checked = false;
            TriggerPercentage = 99999;

            MovingAverage.Clear();
            labAverage.Text = "-";
            IsTriggerOn = false;
        }

        /// <summary>
        /// The site grid is rebuilt through UIPost rather than inside the raising call.
        /// </summary>
        protected virtual void TradeSites_ValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            UIPost(new SendOrPostCallback((object a) => { PopulateTradingSites(); }), null);
        }

        #region ================ Events ================

        /// <summary>
        /// Needs a symbol starting with "#", such as "#ETH.BTC", and at least two checked sites.
        /// For n checked sites, it tries n(n-1)/2 pairs; for sites A, B and C, those are A-B, A-C
        /// and B-C. The quantity text parses to 0 when invalid.
        /// </summary>
        private void btStart_Click(object sender, EventArgs e)
        {
            TurnOffTrigger();

            try
            {
                // The USD rate request starts before validation, so it also runs when the start
                // returns early.
                UpdateCurrencyUSD();

                List<string> siteCollection = new List<string>();

                // Make sure we have a symbol.
                if (string.IsNullOrWhiteSpace(txtSymbol.Text) || (txtSymbol.Text.StartsWith("#") == false))
                    return;

                // Look for checked boxes and save the siteIDs
                foreach (Row row in SiteGrid.Rows)
                {
                    if (row.Index < SiteGrid.Rows.Fixed || row.IsNode) //skip empty and parent rows
                        continue;

                    if (!(row.UserData is SiteSettingsGeneric)) // Make sure this site is in the cached sites.
                        continue;

                    // A site counts only when its checkbox cell holds a bool that is true.
                    if (row[gridCBCol] is bool && (bool)row[gridCBCol])
                        siteCollection.Add(((row.UserData as SiteSettingsGeneric)).ID);
                }

                if (siteCollection.Count < 2) return; // At least two sites needed for arbitrage.


                // Now start with the combination
                for (int i = 0; i < siteCollection.Count - 1; i++)
                {
                    for (int j = i + 1; j < siteCollection.Count; j++)
                    {
                        StartPair(siteCollection[i], siteCollection[j], textQty.Text.TryParse(0d, null), txtSymbol.Text, cbLimit.Checked);
                    }
                }
                UpdateSelectedSites();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// A pair is skipped when a started pair already has the same first and second site in this
        /// order, quantity, symbol, and a first-side limit flag equal to UseLimits. Errors are
        /// shown and logged without shutdown.
        /// </summary>
        private void StartPair(string siteID1, string siteID2, double QTY, string Symbol, bool UseLimits)
        {
            try
            {
                var site1 = GetSite(siteID1, Symbol);
                var site2 = GetSite(siteID2, Symbol);

                // Check for duplicates
                if (StartedPairs.Exists(X => X.Site1ID == site1.SiteID && X.QuantityToTrade == QTY && X.Site2ID == site2.SiteID && X.Symbol == Symbol && X.DoLimit[0] == UseLimits))
                    return;

                // Create and start the pair.
                ArbPair pair = new ArbPair(site1, site2);

                // See if we are in Taker mode
                if (UseLimits)
                {
                    // With UseLimits, each side gets DoLimit only when its maker fee is below its
                    // taker fee. For example, maker 0.1 and taker 0.2 gives true, while equal fees
                    // stay false.
                    for (int i = 0; i < 2; i++)
                    {
                        if (pair.Site[i].MakerFee < pair.Site[i].TakerFee)
                        {
                            pair.DoLimit[i] = true;
                        }
                    }
                }
                // Set the offset for minimums
                switch (Symbol)
                {
                    case "#LTC.BTC":
                    case "#NEO.BTC":
                        pair.LimitOffset = 0.00001;
                        break;
                    case "#ETH.BTC":
                        pair.LimitOffset = 0.00001;
                        break;
                }

                // The "L:" prefix on both site cells shows that limits were requested, whatever
                // DoLimit ended up as per side.
                string limitStr = UseLimits ? "L:" : "";

                // The handler is attached before Start, so no Changed raised from Start onward is
                // missed.
                pair.Changed += Pair_Changed;
                pair.QuantityToTrade = QTY;
                pair.UseLimits = UseLimits;
                pair.Start();

                // The row is attached after Start; until then UpdateRow returns early for this
                // pair.
                pair.DisplayRow = PairGrid.Rows.Add(); // Add another row

                pair.DisplayRow.UserData = pair;
                pair.DisplayRow["QTY"] = pair.QuantityToTrade;
                pair.DisplayRow["SYMBOL"] = site1.Symbol;
                pair.DisplayRow["SITEID1"] = limitStr + site1.SiteID;
                pair.DisplayRow["SITEID2"] = limitStr + site2.SiteID;
                pair.DisplayRow["METHOD"] = "---";
                PairGrid.SetCellImage(pair.DisplayRow.Index, 1, PRIRONOR.Properties.Resources.Cancel16);

                // Row banding: a pair with the same symbol as the row above copies its colour.
                // With a different symbol, it gets altColor only when the row above has none. So
                // ETH, ETH, LTC gives the two ETH rows one colour and the LTC row the other.
                int i2 = pair.DisplayRow.Index;
                if (i2 > 0)
                {
                    ArbPair pairPrev = PairGrid.Rows[i2 - 1].UserData as ArbPair;
                    if (pairPrev != null)
                    {
                        if (pair.Symbol == pairPrev.Symbol)
                            pair.RowBGColor = pairPrev.RowBGColor;
                        else
                        {
                            if (pairPrev.RowBGColor == Color.Empty) pair.RowBGColor = altColor;
                        }
                    }
                }
                StartedPairs.Add(pair);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Fetches a JSON array of tickers and upserts each item's "symbol" and "price_usd" into
        /// CurrencyUSD, with a missing price read as 0. The continuation runs after the request
        /// completes, and the next refresh is set to 2 minutes later whether or not parsing
        /// succeeded.
        /// </summary>
        private void UpdateCurrencyUSD()
        {
            HTTPConnection http = new HTTPConnection();
            string ret;
            string url = "https://api.coinmarketcap.com/v1/ticker/";

            http.GETAsync(url).ContinueWith(delegate (Task<string> ant)
            {
                try
                {
                    ret = ant.Result;
                    JArray ja = JArray.Parse(ret);
                    foreach (JObject item in ja)
                    {
                        string symbol = JSONUtil.GetJPropertyString(item, "symbol", null);
                        double retVal = JSONUtil.GetJPropertyDouble(item, "price_usd", 0d);

                        CurrencyUSD.AddIfNotExistsElseUpdate(symbol, retVal);
                    }
                }
                catch (Exception e)
                {
                    MTErrorObj.Actions act = MTErrorObj.Actions.ShowToUser;
                    // Shutdown is added to the error actions only while a debugger is attached.
                    if (Debugger.IsAttached) act |= MTErrorObj.Actions.Shutdown;
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, act, null, null, e);
                }
                nextUSDCurrencyUpdate = DateTime.UtcNow.AddMinutes(2).Ticks;
            });
        }

        /// <summary>
        /// The grid is not touched in the event; the refresh goes through
        /// DelayedActionUI.ActionDelayedRestart with UpdateRow.
        /// </summary>
        private void Pair_Changed(object sender, EventArgs e)
        {
            ArbPair Pair = (ArbPair)sender;
            DelayedActionUI.ActionDelayedRestart(() =>
            {
                UpdateRow(Pair);
            }, false);
        }

        /// <summary>
        /// Recomputes the pair through CalcArbitrage(0d), then fills each PairGrid column by its
        /// name. Columns with other names are left as they are.
        /// </summary>
        private void UpdateRow(ArbPair pair)
        {
            if (pair.DisplayRow == null) return;

            pair.CalcArbitrage(0d);

            foreach (Column col in PairGrid.Cols)
            {
                switch (col.Name)
                {
                    case "ACTIVE":
                        // The pair's IsActive(10L) result picks a filled dot or a circled X.
                        if (pair.IsActive(10L))
                            pair.DisplayRow[col.Index] = "●";
                        else
                            pair.DisplayRow[col.Index] = "Ⓧ";
                        break;
                    case "BUYPRICE1":
                        pair.DisplayRow[col.Index] = pair.BuyPrice[0].ToString("###,##0.00000");
                        break;
                    case "SELLPRICE1":
                        pair.DisplayRow[col.Index] = pair.SellPrice[0].ToString("###,##0.00000");
                        break;
                    case "BUYPRICE2":
                        pair.DisplayRow[col.Index] = pair.BuyPrice[1].ToString("###,##0.00000");
                        break;
                    case "SELLPRICE2":
                        pair.DisplayRow[col.Index] = pair.SellPrice[1].ToString("###,##0.00000");
                        break;
                    case "PROFNOSPREAD":
                        pair.DisplayRow[col.Index] = pair.ProfitNoSpread.ToString("###,##0.00");
                        break;
                    case "METHOD":
                        // The METHOD cell is rewritten and invalidated only when the comparison
                        // with SideStr[0] finds a difference.
                        if (pair.SideStr[0].Equals(pair.DisplayRow[col.Index]) == false)
                        {
                            pair.DisplayRow[col.Index] = pair.SideStr;
                            pair.DisplayRow.Invalidate();
                        }
                        break;
                    case "PROFITPT":
                        pair.DisplayRow[col.Index] = pair.ProfitPerc.ToString("###,##0.00");

                        // Every refresh records the profit percentage on the pair, whether or not
                        // the trigger is on.
                        pair.RecordPercentageTick(pair.ProfitPerc);

                        // While the trigger is on, only the row under the grid selection feeds
                        // MovingAverage, and the label update is posted through UIPost.
                        if (IsTriggerOn)
                        {
                            // Allow Target triggers
                            if (PairGrid.Rows[PairGrid.Selection.r1] == pair.DisplayRow)
                            {
                                // Add it to the collection to get the Average;
                                MovingAverage.Add(pair.ProfitPerc);
                                UIPost(new SendOrPostCallback((object a) =>
                                {
                                    labAverage.Text = MovingAverage.Average.ToString("###,##0.00");
                                    labAverage.ForeColor = Color.White;
                                }), null);
                            }
                        }

                        if (pair == SelectedPair)
                            UpdateDetailWindow(pair.ProfitPerc, (string)pair.DisplayRow[col.Index], txtSite1TradeQTY.Text, pair.Symbol);

                        // Firing needs both the current ProfitPerc and the average above
                        // TriggerPercentage on the selected row. With a threshold of 1.5, current
                        // 1.8 and average 1.6 fire, but average 1.4 does not. The posted check
                        // then re-tests IsTriggerOn and requires both action labels to equal the
                        // recorded trigger actions.
                        if (pair.ProfitPerc > TriggerPercentage && MovingAverage.Average > TriggerPercentage && PairGrid.Rows[PairGrid.Selection.r1] == pair.DisplayRow)
                        {
                            // Both sides MUST be identical to trigger. 
                            UIPost(new SendOrPostCallback((object a) =>
                            {
                                if (IsTriggerOn && TriggerSite1Action == labSite1Action.Text && TriggerSite2Action == labSite2Action.Text)
                                    TriggerIt();

                            }), null);
                        }
                        break;
                    case "PROFITUSD":
                        double aCNV = 1;
                        // The rate for the pair's base symbol, looked up in CurrencyUSD, is stored
                        // on the pair as UnderCurrency and used to convert Profit before fees are
                        // removed.
                        CurrencyUSD.TryGetValue(pair.BaseSymbol, out aCNV);
                        pair.UnderCurrency = aCNV;
                        // Need to remove the transaction fee.
                        pair.DisplayRow[col.Index] = pair.RemoveTransmissionFees(pair.Profit * aCNV, true).ToString("###,##0.00");
                        break;
                    case "PROFIT":
                        pair.DisplayRow[col.Index] = pair.Profit.ToString("###,##0.00000");
                        break;
                    case "MAX":
                        // Need to remove the transaction fee.
                        double mCNV;
                        CurrencyUSD.TryGetValue(pair.BaseSymbol, out mCNV);
                        // Max is converted with the base-symbol rate and passed to
                        // RemoveTransmissionFees with false, while the profit column passes true.
                        pair.DisplayRow[col.Index] = pair.RemoveTransmissionFees(pair.Max * mCNV, false).ToString("###,##0.00");
                        break;
                }
            }

            // Moving nextUSDCurrencyUpdate 20 seconds ahead stops every following refresh from
            // starting another request while this one is pending. The request's own completion
            // then sets it 2 minutes ahead.
            if (DateTime.UtcNow.Ticks > nextUSDCurrencyUpdate)
            {
                nextUSDCurrencyUpdate = DateTime.UtcNow.AddSeconds(20).Ticks;
                UpdateCurrencyUSD();
            }

            pair.DisplayRow.Invalidate();
        }



        /// <summary>
        /// The trigger is disarmed before the pairs stop, so no trade can fire during shutdown.
        /// </summary>
        private void btStop_Click(object sender, EventArgs e)
        {
            TurnOffTrigger();
            StopAllPairs();
        }

        public override void _setCaption()
        {
            Text = "Crypto Currency Arbitrage";
        }

        #region Settings Events

        /// <summary>
        /// A new converter is built from the current display time zone.
        /// </summary>
        private void MTSettings_DisplayTimeZoneIDChanged(object sender, PropertyChangedEventArgs e)
        {
            TimeConvert = null;
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
        }


        private void MTSettings_AppCultureChanged(object sender, PropertyChangedEventArgs e)
        {
            // The culture change is applied through UIPost, and skipped if the window has already
            // closed.
            UIPost(new SendOrPostCallback((object a) =>
            {
                if (IsClosed || IsDisposed) return;
                SetCulture(MTSettings.AppCultureName, true);
                UpdateDisplayFormats();
            }), null);
        }

        private void SetVisualStyle(C1.Win.C1Ribbon.VisualStyle newStyle)
        {
            // Style changes are ignored once the window is closed or disposed.
            if (this.IsClosed || this.IsDisposed) return;
            this.VisualStyleOrTheme = newStyle;
        }
        private void MTSettings_TypeFormatChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDisplayFormats();
        }

        #endregion

        #region ------------ Ribbon and Save/Load Events --------------

        private void ribSettingsLoad_Click(object sender, EventArgs e)
        {
            try
            {
                // Load failures are shown and logged, with the Shutdown action.
                LoadArbSettings();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private void ribSettingsSave_Click(object sender, EventArgs e)
        {
            SaveArbSettings();
        }

        /// <summary>
        /// The clicked item's Tag must hold a RecentFileItem. The layout is saved to its path, and
        /// that path is re-added to the recent crypto arbitrage layouts.
        /// </summary>
        private void ribSettingsSaveItem_Click(object sender, EventArgs e)
        {
            try
            {
                var item = sender as RibbonItem;
                if (item == null) return;

                var info = item.Tag as RecentFileItem;
                if (info == null) return;

                SaveArbSettings(info.FilePath);
                MTSettings.RecentFileAdd(MTSettings.RecentFileType.CryptoArbLayout, info.FilePath);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Shutdown | MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        #endregion
        #endregion
    }

}
