/*
 * Handles clicks, checks and moves on the dashboard's tiles. A click is routed on the tile's
 * string Tag to open a window, editor, selection popup or context menu, and most routes then call
 * Minimize. Selection popups are wrapped in OnListDropDown and OnListDropDownClosed; when a popup
 * host form comes back, the closing call waits for TilePopupUC_FormClosing. Checking a tile shows
 * a menu for hiding it, and moving a tile saves the order through StoreParams. Developer helpers
 * build sample multi-leg orders for a trade streamer, and another routine seeds one tick per
 * stored symbol.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Tile;

using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.SettingsUI;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
   public partial class DashboardUC : BaseWinEditor, PRIRONOR.Config.IContentWin
   {
      #region Event Handlers

      /// <summary>
      /// If the account lacks a full subscription and the sign-up tile is visible but has been
      /// dragged away from index 0, LoadTileOrder(null) runs first. StoreParams then saves the tile
      /// order whether or not that reload happened.
      /// </summary>
      private void tileControl_TileMoved(object sender, MTTileMoveEventArgs e)
      {
         if (!MTSettings.ACCOUNT_FullSub && tileSIGNUP.Visible && tileSIGNUP.Index != 0)
            LoadTileOrder(null);

         StoreParams();
      }

      #region Window Management Event Handlers

      /// <summary>
      /// Attached to every popup host form opened from the tile handlers. The closed notification
      /// is raised only when this control is not disposed or closed and no earlier handler
      /// cancelled the close. A cancelled close keeps the popup on screen, so the drop-down state
      /// must stay as it is.
      /// </summary>
      private void TilePopupUC_FormClosing(object sender, FormClosingEventArgs e)
      {
         if (!IsDisposed && !IsClosed && !e.Cancel)
            OnListDropDownClosed();
      }

      /// <summary>
      /// Routes on tile.Tag, so a null or unknown tag reaches the default branch and does nothing.
      /// Popups are placed at screenLocation. Context menus are shown on ParentForm, so they use
      /// clientLocation, which is the same point converted to ParentForm coordinates. Any exception
      /// is logged as a high-severity error and not rethrown, so a failing tile cannot break the
      /// tile control's event dispatch.
      /// </summary>
      private void TileClickHandler(C1.Win.C1Tile.Tile tile, Point screenLocation)
      {
         try
         {
            // Throws when called off the UI thread; the catch below logs that like any other
            // failure.
            ThrowIfNotUIThread();
            var tag = tile.Tag as string;
            var clientLocation = ParentForm.PointToClient(screenLocation);
            var mouseBtns = MouseButtons;
            // Verbose trace, written only when MTLogging.Level(10) is true; the last value logged
            // is Cursor.Position.
            if (MTLogging.Level(10))
               Trace.WriteLine(string.Format("TILE CLICK: tile={0}, Tag={1}, Tile.Loc={2} x {3}, screenLocation={4}, clientLocation={5}, Mouse={6}",
                                             tile.Name, tag, tile.X, tile.Y, screenLocation, clientLocation, Cursor.Position));
            switch (tag)
            {
               case "SorterOpen":
                  // The wait cursor covers window creation. The finally block clears it even if
                  // ShowSorterWindow or Minimize throws.
                  FormWaitCursor = true;
                  try
                  {
                     MTSettings.ShowSorterWindow(new MTSymbol("**NA**"), true);
                     Minimize(false, false);
                  }
                  finally
                  {
                     FormWaitCursor = false;
                  }
                  break;
               case "HLScrollerOpen":
                  FormWaitCursor = true;
                  try
                  {
                     MTSettings.ShowHLScrollerWindow(new MTSymbol("**NA**"), true);
                     Minimize(false, false);
                  }
                  finally
                  {
                     FormWaitCursor = false;
                  }
                  break;
               case "PortOpen":
                  // With no portfolios there is nothing to open, so the portfolio editor is shown
                  // instead.
                  if (MTSettings.Portfolios.Count > 0)
                  {
                     // One callback serves both the direct path and the popup selection. A payload
                     // that is not a string is ignored, so no window opens.
                     Action<object> verifyPort = payload =>
                     {
                        string portID = null;
                        if (payload is string)
                           portID = (string)payload;
                        else
                           return;

                        FormWaitCursor = true;
                        try
                        {
                           MTContentWindow.CreateInThread(typeof(PortfolioWindow), new MTSymbol(portID), false, null, null, false, true);
                           Minimize(false, false);
                        }
                        finally
                        {
                           FormWaitCursor = false;
                        }
                     };
                     // Example: with Count 1 the single PortID opens at once; with Count 3 the
                     // user picks one from the popup list.
                     if (MTSettings.Portfolios.Count == 1)
                        verifyPort(MTSettings.Portfolios.Values.First().PortID);
                     else
                     {
                        // The drop-down flag is raised before the popup is shown. If ShowTilePopup
                        // returns null, the flag is cleared at once. Otherwise it is cleared when
                        // the host form closes.
                        OnListDropDown();
                        var host = TilePopupUC.ShowTilePopup(this, "Select a portfolio to open", screenLocation, "PORTOPEN", GetPortfolios(tile.BackColor, tile.ForeColor), verifyPort);
                        if (host == null)
                           OnListDropDownClosed();
                        else
                           host.FormClosing += TilePopupUC_FormClosing;
                     }
                  }
                  else
                     MTSettings.ShowPortEditor();
                  break;
               case "PortNew":
                  // NewPortMenu.Tag records which tile opened the menu. A second click on the same
                  // tile while the menu is open is ignored. A click from another tile re-shows the
                  // menu at the new spot.
                  if (_newPortMenuIsOpen)
                  {
                     if (NewPortMenu.Tag is string && (string)NewPortMenu.Tag == tile.Name)
                        return;
                  }
                  NewPortMenu.Tag = tile.Name;
                  NewPortMenu.Show(ParentForm, clientLocation);

                  break;
               case "ConfigureTrading":
                  // Each trading case first checks ACCOUNT_Trading; without it the click does
                  // nothing at all.
                  if (MTSettings.ACCOUNT_Trading)
                  {
                     MTSettings.ShowSettingsWindow(typeof(SettingsTradingAccounts), null);
                     Minimize(true, false);
                  }
                  break;
               case "TradeSelectAccount":
                  if (MTSettings.ACCOUNT_Trading)
                  {
                     if (MTSettings.TradingIsConfigured)
                     {
                        // Picking an account only changes the default SelectedTradeAccount and
                        // refreshes the trade tiles; no window is opened.
                        Action<object> tradeAcctSelected = payload =>
                        {
                           if (payload is TradeAccount)
                           {
                              SelectedTradeAccount = payload as TradeAccount;
                              UpdateTradeTiles();
                           }
                        };
                        OnListDropDown();
                        var host = TilePopupUC.ShowTilePopup(this, "Select a default Trading Account", screenLocation, "TRADEACCOUNT", GetTradeAccounts(tile.BackColor, tile.ForeColor), tradeAcctSelected);
                        if (host == null)
                           OnListDropDownClosed();
                        else
                           host.FormClosing += TilePopupUC_FormClosing;
                     }
                     else
                     {
                        MTSettings.ShowSettingsWindow(typeof(SettingsTradingAccounts), null);
                        Minimize(true, false);
                     }
                  }
                  break;
               case "TradeTicket":
                  if (MTSettings.ACCOUNT_Trading)
                  {
                     // Three outcomes follow. If GetAccountForTrading returns an account, the
                     // ticket opens for it. If trading is not configured, the trading account
                     // settings open. If trading is configured but no account came back, a popup
                     // asks which account to use.
                     var account = GetAccountForTrading();
                     if (account != null)
                     {
                        TradeWindowBase.CreateInThread(typeof(TradeTicketWindow), account.AccountKey, true, null, null, false, true);
                        Minimize(false, false);
                     }
                     else if (!MTSettings.TradingIsConfigured)
                     {
                        MTSettings.ShowSettingsWindow(typeof(SettingsTradingAccounts), null);
                        Minimize(true, false);
                     }
                     else
                     {
                        Action<object> tradeAcctSelected = payload =>
                        {
                           var trdAcct = payload as TradeAccount;
                           if (trdAcct != null)
                           {
                              TradeWindowBase.CreateInThread(typeof(TradeTicketWindow), trdAcct.AccountKey, true, null, null, false, true);
                              Minimize(false, false);
                           }
                        };
                        OnListDropDown();
                        var host = TilePopupUC.ShowTilePopup(this, "Select Account for Trade Ticket", screenLocation, "TRADEACCOUNT", GetTradeAccounts(tile.BackColor, tile.ForeColor), tradeAcctSelected);
                        if (host == null)
                           OnListDropDownClosed();
                        else
                           host.FormClosing += TilePopupUC_FormClosing;
                     }
                  }
                  break;
               // Follows the same three-way choice as TradeTicket, but opens a TradeAccountView
               // for the account key.
               case "TradeAccountView":
                  if (MTSettings.ACCOUNT_Trading)
                  {
                     var account = GetAccountForTrading();
                     if (account != null)
                     {
                        TradeAccountView.CreateInThread(typeof(TradeAccountView), account.AccountKey, true, null, null, false, true);
                        Minimize(false, false);
                     }
                     else if (!MTSettings.TradingIsConfigured)
                     {
                        MTSettings.ShowSettingsWindow(typeof(SettingsTradingAccounts), null);
                        Minimize(true, false);
                     }
                     else
                     {
                        Action<object> tradeAcctSelected = payload =>
                        {
                           var trdAcct = payload as TradeAccount;
                           if (trdAcct != null)
                           {
                              TradeAccountView.CreateInThread(typeof(TradeAccountView), trdAcct.AccountKey, true, null, null, false, true);
                              Minimize(false, false);
                           }
                        };
                        OnListDropDown();
                        var host = TilePopupUC.ShowTilePopup(this, "Select Account to View", screenLocation, "TRADEACCOUNT", GetTradeAccounts(tile.BackColor, tile.ForeColor), tradeAcctSelected);
                        if (host == null)
                           OnListDropDownClosed();
                        else
                           host.FormClosing += TilePopupUC_FormClosing;
                     }
                  }
                  break;
               case "TradeLog":
                  if (MTSettings.ACCOUNT_Trading)
                  {
                     // The trade log needs configured trading; otherwise the trading account
                     // settings page is shown instead.
                     if (MTSettings.TradingIsConfigured)
                     {
                        MTContentWindow.CreateInThread(typeof(TradeLogWindow), new MTSymbol("**NA**"), false, null, null, false, true);
                        Minimize(false, false);
                     }
                     else
                     {
                        MTSettings.ShowSettingsWindow(typeof(SettingsTradingAccounts), null);
                        Minimize(true, false);
                     }
                  }
                  break;
               case "PortEdit":
                  MTSettings.ShowPortEditor();
                  Minimize(false, false);
                  break;
               case "BFSource":
                  OnListDropDown();
                  // The same selector as the HistBFSource case, called with false as the third
                  // argument where that case passes true. A null host means nothing stays open, so
                  // the flag is cleared at once.
                  var bfBost = BFSourceSelector.ChangeDefaultBFSource(this, screenLocation, false);
                  if (bfBost == null)
                     OnListDropDownClosed();
                  else
                     bfBost.FormClosing += TilePopupUC_FormClosing;
                  break;
               case "HistBFSource":
                  OnListDropDown();
                  var histHost = BFSourceSelector.ChangeDefaultBFSource(this, screenLocation, true);
                  if (histHost == null)
                     OnListDropDownClosed();
                  else
                     histHost.FormClosing += TilePopupUC_FormClosing;
                  break;
               case "ClearAllData":
                  // No OnListDropDown bracket is needed here, because the ClearMenu property
                  // attaches Opening and Closing handlers that raise and clear the drop-down
                  // state.
                  ClearMenu.Show(ParentForm, clientLocation);
                  break;
               case "ClearAllHistData":
                  // ClearAllHistData runs synchronously between the open and closed notifications,
                  // so the drop-down state covers the whole clear.
                  OnListDropDown();
                  MTSettings.ClearAllHistData();
                  OnListDropDownClosed();
                  break;
               case "AlertEdit":
                  MTSettings.ShowAlertEditor(null);
                  Minimize(false, false);
                  break;
               case "AlertLog":
                  MTContentWindow.CreateInThread(typeof(AlertLogWindow), new MTSymbol("**NA**"), false, null, null, false, true);
                  Minimize(false, false);
                  break;
               case "Settings":
                  MTSettings.ShowSettingsWindow();
                  Minimize(false, false);
                  break;
               case "NewsSymbol":
                  MTSettings.ShowNewsWindow(new MTSymbol("**NA**"), MTLinkColor.None);
                  Minimize(false, false);
                  break;
               case "NewsAll":
                  NewsWindow.CreateInThread(typeof(NewsWindow), new MTSymbol("*ALL*"), PRIRONOR.Util.MTLinkColor.None, false, null, null, false, true);
                  Minimize(false, false);
                  break;
               case "PaintbarList":
                  // The click returns silently only when paintbars are off and scans are either
                  // off or limited to built-in ones. Example: AllowPaintbars false, AllowScans
                  // true and RestrictScansToBuiltIn false lets the list open.
                  if (!MTSettings.AllowPaintbars && (!MTSettings.AllowScans || MTSettings.RestrictScansToBuiltIn))
                     return;
                  MTSettings.ShowPaintbarList("DEFAULT");
                  Minimize(false, false);
                  break;
               case "LocateReserve":
                  string lrSymbol = null;
                  string lrAcctKey = null;
                  // The dashboard's host form may record the content window it was dropped down
                  // from. That window fills in the symbol and account. Both stay null when there
                  // is no such window, and ShowLocateReserve then gets nulls.
                  var parentWin = (ParentForm as WinHost)?.DropDownParent as MTContentWindow;
                  if (parentWin != null)
                  {
                     // Only the listed window types, matched by full type name, pass their
                     // StrSymbol on. The account key is taken separately from any ITradeWin,
                     // whether or not its type is in the list.
                     switch (parentWin.GetType().FullName)
                     {
                        case "PRIRONOR.ChartWindowHist":
                        case "PRIRONOR.ChartWindowIntraday":
                        case "PRIRONOR.DOMWindow":
                        case "PRIRONOR.DepthChartWindow":
                        case "PRIRONOR.HistDataWindow":
                        case "PRIRONOR.LevelIIWindow":
                        case "PRIRONOR.MTDetailedQuote":
                        case "PRIRONOR.OptionChainWindow":
                        case "PRIRONOR.RawDataWindow":
                        case "PRIRONOR.Trading.TradeTicketWindow":
                           lrSymbol = parentWin.StrSymbol;
                           break;
                     }
                     if (parentWin is ITradeWin)
                        lrAcctKey = parentWin.TradeAccountKey;
                  }
                  MTSettings.ShowLocateReserve(lrSymbol, lrAcctKey);
                  Minimize(false, false);
                  break;
               case "Imbalances":
                  MTSettings.ShowImbalanceWindow(new MTSymbol("**NA**"), false);
                  Minimize(false, false);
                  break;
               case "TradeAdminAccounts":
                  MTSettings.ShowTradeAdminAccountsWindow();
                  Minimize(false, false);
                  break;
               case "tradeSounds":
                  MTSettings.ShowIQXPWindow();
                  Minimize(false, false);
                  break;
               case "OptionRisk":
                  MTSettings.ShowOptionRiskWindow();
                  Minimize(false, false);
                  break;
               case "LayoutLibrary":
                  // The library selector is shown at the current cursor position rather than at
                  // the tile, and the dashboard is not minimized.
                  LayoutLibrarySelector.Show(ParentForm, Cursor.Position);
                  break;
               case "CryptoArbitrage":
                  MTSettings.ShowArbitrageWindow();
                  Minimize(false, false);
                  break;
               case "Exit":
                  // AppShutdown is asked first, and the dashboard is minimized after it returns.
                  MTSettings.CurrentApp.AppShutdown("Dashboard", false, false);
                  Minimize(false, false);
                  break;
               // The remaining tags open test tools or reload indicators. TEST goes through
               // TEST_Click, which does nothing unless the user is a developer.
               case "REPLAY":
                  new TESTReplay().Show();
                  break;
               case "TESTReloadInd":
                  MTSettings.CurrentApp.InitIndicators(true, true);
                  break;
               case "TESTLauncher":
                  MTContentWindow.CreateInThread(typeof(TestLauncher), new MTSymbol("**NA**"), false, null, null, false, true);
                  Minimize(false, false);
                  break;
               case "TESTHeadlineSearch":
                  MTContentWindow.CreateInThread(typeof(HeadlineSearch), new MTSymbol("**NA**"), true, null, null, false, true);
                  Minimize(false, false);
                  break;
               case "TEST":
                  TEST_Click();
                  break;
               default:
                  break;
            }
         }
         catch (Exception ex)
         {
            // Every handler failure ends here. It is recorded through MTError and the click is
            // dropped.
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
         }
      } // TileClickHandler

      /// <summary>
      /// Sleeps in 200 ms steps with no exit condition, so a thread running this method never
      /// returns from it.
      /// </summary>
      private void _chartRecalcThreadMain()
      {
         while (true)
         {
            System.Threading.Thread.Sleep(200);
         }
      }

      /// <summary>
      /// Gathers translatable text from this control's children and from balances strings, MT
      /// properties, enums and column names. It then saves the translation table and turns
      /// translation on. The gathering must happen before Save for the saved table to include the
      /// new strings.
      /// </summary>
      private void RunTranslate()
      {
         var tg = MTTranslateGather.MainGather;
         tg.ProcessContainer(this);
         tg.CollectAllBalancesStrings();
         tg.CollectAllMTProperties();
         tg.CollectAllEnums();
         tg.CollectAllColumnNames();
         MTSettings.Translate.Save();
         MTTranslate.Enabled = true;

      }
      #endregion

      /// <summary>
      /// Runs only when SData.FLOODVERSION is set. For each shared symbol it makes sure a stored
      /// item exists, and gives any item with no ticks a single bid tick at price 100 stamped with
      /// the synced UTC time. Batch mode covers the whole loop and is switched off in finally, even
      /// after an exception. The elapsed time goes to the trace in raw ticks. The tile shows it in
      /// milliseconds, since a tick is 100 ns, so 10,000 ticks make a millisecond: 2.5 s is
      /// 25,000,000 ticks, shown as "2500".
      /// </summary>
      private void SDATA_PrefillFile()
      {
         if (!SData.FLOODVERSION) return;

         var sl = TORREREN_SharedData.GetAllSymbols();
         var start = DateTime.Now;
         // now fill all with fake tick.
         SData.Current.BatchMode = true;
         try
         {
            foreach (var sym in sl)
            {
               var dataObj = SData.Current.AddSymbolItem(new MTSymbol(sym));
               if (dataObj.NumTicks == 0)
               {
                  // we add a bs tick so we save the date
                  var q = new TickQuote();
                  q.Flags = TickFlags.Bid;
                  q.Price = 100f;
                  q.QuoteTimeTicks = PRIRONOR.Shared.MTUtil.UtcNowSynced.Ticks;
                  dataObj.AddTick(q);
                  // After the seeded tick is added, Last is set back to 0.
                  dataObj.Last = 0;
               }
            }
         }
         finally
         {
            SData.Current.BatchMode = false;
         }
         Trace.WriteLine("CREATING BIG FILE " + (DateTime.Now - start).Ticks);

         tileTEST.Text = ((DateTime.Now - start).Ticks/10000).ToString();
      }

      #region Misc Event Handlers

      /// <summary>
      /// Only developers get past the guard; for them it runs the translation gathering.
      /// </summary>
      private void TEST_Click()
      {
         // don't do anything in here it's for testing...
         if (!MTSettings.IsDeveloper) return;

         RunTranslate();
      }

      #endregion

      #endregion
      #region WebSockets

      private void siteWebLogin_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
      {
      }

      /// <summary>
      /// Each test helper builds the streamer key as a prefix, a colon and a fixed account ID, and
      /// asks for that trade streamer with false as the second argument. It stops if the result is
      /// not a Streamer.Streamer. Some helpers then send a sample order or a transactions request
      /// for that account.
      /// </summary>
      private void testGAIN()
      {
         var loginAccountID = "0000";
         var mtLogin = "GAIN" + ":" + loginAccountID;
         var Stream = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(mtLogin, false) as Streamer.Streamer;
         if (Stream == null) return;
         SendOrderOTA(Stream, loginAccountID);
      }
      private void testAMTD()
      {
         var loginAccountID = "000000000";
         var mtLogin = "AMTD" + ":" + loginAccountID;
         var Stream = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(mtLogin, false) as Streamer.Streamer;
         if (Stream == null) return;
      }
      private void testTS()
      {
         var loginAccountID = "SIM0000000M";
         var mtLogin = "TSSIM" + ":" + loginAccountID;
         var Stream = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(mtLogin, false) as Streamer.Streamer;
         if (Stream == null) return;
         ReqTransactions(Stream, loginAccountID);
      }
      private void testMBT()
      {
         var loginAccountID = "MBT:MBT:DEMO:00000000";
         var mtLogin = "MBT" + ":" + loginAccountID;
         var Stream = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(mtLogin, false) as Streamer.Streamer;
         if (Stream == null) return;
         SendOrderOTOTA(Stream, loginAccountID);
      }
      private void testQuestrade()
      {
         var loginAccountID = "00000000";
         var mtLogin = "QUESTRADE" + ":" + loginAccountID;
         var Stream = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(mtLogin, false) as Streamer.Streamer;
         if (Stream == null) return;
      }

      /// <summary>
      /// Sends a one-leg limit buy of 10 at 20, good-till-cancel extended. Every order sender here
      /// adds the order to PendingCommands before sending, but only if the dashboard's host was
      /// dropped down from a TradeWindowBase; otherwise the add is skipped and the order is still
      /// sent.
      /// </summary>
      public void SendOrderNormal(Streamer.Streamer stream, string loginAccountID)
      {
         if (stream == null) return;

         Order order = new Order(TradeCommandType.Order);
         order.ConditionalType = OrderConditionalType.None;
         order.TargetAccountID = loginAccountID;
         IOrderLeg leg;
         leg = order.AddLeg();
         leg.Action = OrderAction.Buy;
         leg.Symbol = "BAC";
         leg.LimitPrice = 20;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 10;
         leg.TIF = OrderTimeInForce.GTC_ext;
         (Host?.DropDownParent as TradeWindowBase)?.PendingCommands.Add(order);
         stream.TradeSendCommand(order);
      }
      /// <summary>
      /// A single stop-limit buy leg with limit 2600, stop 2700 and quantity 1. ConditionalType is
      /// None, so no linked legs are involved.
      /// </summary>
      public void SendOrderBracket(Streamer.Streamer stream, string loginAccountID)
      {
         if (stream == null) return;

         Order order = new Order(TradeCommandType.Order);
         order.ConditionalType = OrderConditionalType.None;
         order.TargetAccountID = loginAccountID;
         IOrderLeg leg;
         leg = order.AddLeg();
         leg.Action = OrderAction.Buy;
         leg.Symbol = "@ESH19";
         leg.LimitPrice = 2600;
         leg.StopPrice = 2700;
         leg.OrderType = OrderType.StopLimit;
         leg.Quantity = 1;
         leg.TIF = OrderTimeInForce.GTC_ext;
         (Host?.DropDownParent as TradeWindowBase)?.PendingCommands.Add(order);
         stream.TradeSendCommand(order);
      }
      /// <summary>
      /// An OCA order with two sell legs of quantity 1 on the same symbol: a limit at 34 and a
      /// stop-market at 19.
      /// </summary>
      public void SendOrderOCA(Streamer.Streamer stream, string loginAccountID)
      {
         if (stream == null) return;

         Order order = new Order(TradeCommandType.Order);
         order.ConditionalType = OrderConditionalType.OCA;
         order.TargetAccountID = loginAccountID;
         IOrderLeg leg;
         leg = order.AddLeg();
         leg.Action = OrderAction.Sell;
         leg.Symbol = "BAC";
         leg.LimitPrice = 34;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 1;
         leg.TIF = OrderTimeInForce.GTC_ext;
         leg = order.AddLeg();
         leg.Action = OrderAction.Sell;
         leg.Symbol = "BAC";
         leg.StopPrice = 19;
         leg.OrderType = OrderType.StopMarket;
         leg.Quantity = 1;
         leg.TIF = OrderTimeInForce.GTC_ext;
         (Host?.DropDownParent as TradeWindowBase)?.PendingCommands.Add(order);
         stream.TradeSendCommand(order);
      }
      /// <summary>
      /// An OTA order whose first leg buys 10 at a limit of 2600 and whose second leg sells 10 at a
      /// limit of 2700, both day orders.
      /// </summary>
      public void SendOrderOTA(Streamer.Streamer stream, string loginAccountID)
      {
         if (stream == null) return;

         Order order = new Order(TradeCommandType.Order);
         order.ConditionalType = OrderConditionalType.OTA;
         order.TargetAccountID = loginAccountID;
         IOrderLeg leg;
         leg = order.AddLeg();
         leg.Action = OrderAction.Buy;
         leg.Symbol = "@ESH19";
         leg.LimitPrice = 2600;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 10;
         leg.TIF = OrderTimeInForce.Day;
         leg = order.AddLeg();
         leg.Action = OrderAction.Sell;
         leg.Symbol = "@ESH19";
         leg.LimitPrice = 2700;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 10;
         leg.TIF = OrderTimeInForce.Day;
         (Host?.DropDownParent as TradeWindowBase)?.PendingCommands.Add(order);
         stream.TradeSendCommand(order);
      }
      /// <summary>
      /// An OTOCA order with three GTC legs of 100 on one symbol, added in this order: a limit buy
      /// at 27.01, a stop-market sell at 26.90 and a limit sell at 32.18.
      /// </summary>
      public void SendOrderOTOCA(Streamer.Streamer stream, string loginAccountID)
      {
         if (stream == null) return;

         var order = new Order(TradeCommandType.Order);
         order.ConditionalType = OrderConditionalType.OTOCA;
         order.TargetAccountID = loginAccountID;
         IOrderLeg leg;
         leg = order.AddLeg();
         leg.Action = OrderAction.Buy;
         leg.Symbol = "T";
         leg.LimitPrice = 27.01m;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 100;
         leg.TIF = OrderTimeInForce.GTC;
         leg = order.AddLeg();
         leg.Action = OrderAction.Sell;
         leg.Symbol = "T";
         leg.StopPrice = 26.90m;
         leg.OrderType = OrderType.StopMarket;
         leg.Quantity = 100;
         leg.TIF = OrderTimeInForce.GTC;
         leg = order.AddLeg();
         leg.Action = OrderAction.Sell;
         leg.Symbol = "T";
         leg.LimitPrice = 32.18m;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 100;
         leg.TIF = OrderTimeInForce.GTC;
         (Host?.DropDownParent as TradeWindowBase)?.PendingCommands.Add(order);
         stream.TradeSendCommand(order);
      }
      /// <summary>
      /// An OTT order that buys 10 at 20.15 and then sells in two legs of 5 at 33 and 34. The sell
      /// quantities, 5 + 5, add up to the 10 bought.
      /// </summary>
      public void SendOrderOTT(Streamer.Streamer stream, string loginAccountID)
      {
         if (stream == null) return;

         var order = new Order(TradeCommandType.Order);
         order.ConditionalType = OrderConditionalType.OTT;
         order.TargetAccountID = loginAccountID;
         IOrderLeg leg;
         leg = order.AddLeg();
         leg.Action = OrderAction.Buy;
         leg.Symbol = "BAC";
         leg.LimitPrice = 20.15m;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 10;
         leg.TIF = OrderTimeInForce.GTC;
         leg = order.AddLeg();
         leg.Action = OrderAction.Sell;
         leg.Symbol = "BAC";
         leg.LimitPrice = 33;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 5;
         leg.TIF = OrderTimeInForce.GTC;
         leg = order.AddLeg();
         leg.Action = OrderAction.Sell;
         leg.Symbol = "BAC";
         leg.LimitPrice = 34;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 5;
         leg.TIF = OrderTimeInForce.GTC;
         (Host?.DropDownParent as TradeWindowBase)?.PendingCommands.Add(order);
         stream.TradeSendCommand(order);
      }

      /// <summary>
      /// An OTOTA order with three one-share GTC limit legs on one symbol, in this order: buy at
      /// 68, sell at 72, buy at 68.
      /// </summary>
      public void SendOrderOTOTA(Streamer.Streamer stream, string loginAccountID)
      {
         if (stream == null) return;

         var order = new Order(TradeCommandType.Order);
         order.ConditionalType = OrderConditionalType.OTOTA;
         order.TargetAccountID = loginAccountID;
         IOrderLeg leg;
         leg = order.AddLeg();
         leg.Action = OrderAction.Buy;
         leg.Symbol = "ABT";
         leg.LimitPrice = 68;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 1;
         leg.TIF = OrderTimeInForce.GTC;
         leg = order.AddLeg();
         leg.Action = OrderAction.Sell;
         leg.Symbol = "ABT";
         leg.LimitPrice = 72;
         leg.OrderType = OrderType.Limit;
         leg.Quantity = 1;
         leg.TIF = OrderTimeInForce.GTC;
         leg = order.AddLeg();
         leg.Action = OrderAction.Buy;
         leg.Symbol = "ABT";
         leg.OrderType = OrderType.Limit;
         leg.LimitPrice = 68;
         leg.Quantity = 1;
         leg.TIF = OrderTimeInForce.GTC;
         (Host?.DropDownParent as TradeWindowBase)?.PendingCommands.Add(order);
         stream.TradeSendCommand(order);
      }

      /// <summary>
      /// Asks the streamer for the account's transactions; a null streamer is ignored.
      /// </summary>
      public void ReqTransactions(Streamer.Streamer stream, string loginAccountID)
      {
         if (stream == null) return;

         stream.TradeReqTransactions(loginAccountID);

      }
      #region TileControl event handlers

      /// <summary>
      /// Events without a tile are ignored.
      /// </summary>
      private void tileControl_TileChecked(object sender, C1.Win.C1Tile.TileEventArgs e)
      {
         if (e.Tile == null) return;
         TileCheckedHandler(e.Tile);
      }

      /// <summary>
      /// The Checked state is used as a one-shot trigger. Only a tile that is checked goes on, and
      /// it is unchecked at once so it never stays checked. The hide menu opens just under the
      /// tile, because its height is added to Y.
      /// </summary>
      private void TileCheckedHandler(Tile tile)
      {
         try
         {
            var tag = tile.Tag as string;
            var tileLocation = tile.GetTileLocation();
            tileLocation.Y += tile.Height;
            var screenLocation = PointToScreen(tileLocation);
            var mouseBtns = MouseButtons;
            if (!tile.Checked)
               return;
            tile.Checked = false;
            if (string.IsNullOrWhiteSpace(tag))
               return;
            // The same repeat-click guard as NewPortMenu: if the hide menu is already open for
            // this tile, the click is ignored.
            if (_hideTileMenuIsOpen)
               if (HideTileMenu.Tag is string && (string)HideTileMenu.Tag == tile.Name)
                  return;
            // GetHideTileMenu may return null, and then nothing is shown. Otherwise the menu's Tag
            // records the tile so the guard above can match it next time.
            MTThemedContextMenu m = GetHideTileMenu(tile);
            if (m != null)
            {
               m.Tag = tile.Name;
               m.Show(ParentForm, tileLocation);
            }
         }
         catch (Exception ex)
         {
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
         }
      }

      /// <summary>
      /// The menu is built on first use. An empty item goes in first, and PopulateClearMenu then
      /// fills the item list. The Opening and Closing handlers are attached only at creation, so
      /// they are never doubled. SkinIt runs on every access so the menu follows the current theme.
      /// The Closing handler uses the same disposed, closed and cancelled checks as
      /// TilePopupUC_FormClosing.
      /// </summary>
      private MTThemedContextMenu ClearMenu
      {
         get
         {
            if (_clearMenu == null)
            {
               _clearMenu = new MTThemedContextMenu();
               _clearMenu.Items.Add(new ToolStripMenuItem());
               this.PopulateClearMenu(_clearMenu.Items);
               _clearMenu.Opening += (sender, e) =>
               {
                  OnListDropDown();
               };
               _clearMenu.Closing += (sender, e) =>
               {
                  if (!IsDisposed && !IsClosed && !e.Cancel)
                     OnListDropDownClosed();
               };
            }
            _clearMenu.SkinIt();
            return _clearMenu;
         }
      }
      #endregion
      #endregion
   }
}
