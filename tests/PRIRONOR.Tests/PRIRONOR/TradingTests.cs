using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PRIRONOR.HTTPHandler;
using PRIRONOR.Arbitrage;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Tests.Quotes;
using PRIRONOR.Trading;
using Xunit;

namespace PRIRONOR.Tests.Trading
{
	[Collection("WinForms")]
	public class TradingTests : IClassFixture<UserFixture>
	{

		static L2Element[] Book(params double[] priceSize)
		{
			var items = new L2Element[priceSize.Length / 2];
			for (int i = 0; i < items.Length; i++) items[i] = new L2Element() { Price = priceSize[2 * i], Size = priceSize[2 * i + 1] };
			return items;
		}

		[Fact]
		public void ArbitragePair_ProfitPercent_FromTwoBooks()
		{
			// buy 2 on A walking its asks (100 x1, 101 x5: average 100.5), sell 2 on B into its bids
			// (103 x1, 102 x5: average 102.5); 0.10% fee on each leg at BINANCE
			var a = new ArbSite("BINANCE", "BTC-USD") { AskItems = Book(101, 5, 100, 1), BidItems = Book(99, 5) };
			var b = new ArbSite("BINANCE", "BTC-USD") { AskItems = Book(104, 5), BidItems = Book(102, 5, 103, 1) };
			ArbPair.defaultL2Delay = 20;
			var pair = new ArbPair(a, b) { QuantityToTrade = 2 };
			var raise = typeof(ArbSite).GetMethod("OnL2Changed", BindingFlags.NonPublic | BindingFlags.Instance);
			raise.Invoke(a, null);
			raise.Invoke(b, null);
			// each book change restarts the pair's delayed recalculation; the last one prices both
			Assert.True(SpinWait.SpinUntil(() => pair.BuyPrice[0] > 0 && pair.SellPrice[1] > 0 && pair.Profit != 0, 5000));

			double bought = 201, sold = 205, fees = (bought + sold) * 0.001;
			Assert.Equal(sold - bought - fees, pair.Profit, 6);
			Assert.Equal((sold - bought - fees) * 100 / (sold + bought), pair.ProfitPerc, 6);
			Assert.Equal(new[] { OrderAction.Buy, OrderAction.Sell }, pair.Action);
		}

		// both legs limit legs: each site's limit is its own book's top (a buy just under the best ask,
		// a sell just over the best bid), not the higher of the two sites' prices
		[Fact]
		public void ArbitragePair_LimitLegs_EachSiteKeepsItsOwnLimitPrice()
		{
			var a = new ArbSite("BINANCE", "BTC-USD") { AskItems = Book(101, 5, 100, 1), BidItems = Book(99, 5) };
			var b = new ArbSite("BINANCE", "BTC-USD") { AskItems = Book(104, 5), BidItems = Book(102, 5, 103, 1) };
			ArbPair.defaultL2Delay = 20;
			var pair = new ArbPair(a, b) { QuantityToTrade = 2 };
			pair.DoLimit[0] = pair.DoLimit[1] = true;
			var raise = typeof(ArbSite).GetMethod("OnL2Changed", BindingFlags.NonPublic | BindingFlags.Instance);
			raise.Invoke(a, null);
			raise.Invoke(b, null);
			Assert.True(SpinWait.SpinUntil(() => pair.SiteLimitPrice[0] > 0 && pair.SiteLimitPrice[1] > 0 && pair.BuyPrice[1] > 0, 5000));

			double[] bestAsk = { 100, 104 }, bestBid = { 99, 103 };
			for (int i = 0; i < 2; i++)
				Assert.Equal(pair.Action[i] == OrderAction.Buy ? bestAsk[i] - pair.LimitOffset : bestBid[i] + pair.LimitOffset, pair.SiteLimitPrice[i], 6);
		}

		// a site whose depth fails on every pass while updates keep coming shows its message once, and logs each failure
		[Fact]
		public void ArbitrageSite_DepthFailingOnEveryPass_ShowsItsMessageOnce()
		{
			var site = new ArbSite("BINANCE", "BTC-USD");
			site.L2Changed += (s, e) => throw new InvalidOperationException("book not ready");
			var shown = new List<bool>();
			PRIRONOR.Util.MTError.OnErrorHandler onError = e => { if (e?.Code == "ARBSITE-LEVELII-GETDATA") lock (shown) shown.Add((e.Action & PRIRONOR.Util.MTErrorObj.Actions.ShowToUser) != 0); };
			PRIRONOR.Util.MTError.OnError += onError;
			try
			{
				var pass = typeof(ArbSite).GetMethod("GetDepthData", BindingFlags.NonPublic | BindingFlags.Instance);
				for (int i = 0; i < 3; i++) pass.Invoke(site, new object[] { new L2FullRecord("BTC-USD", 10, 10) });
			}
			finally { PRIRONOR.Util.MTError.OnError -= onError; }
			Assert.Equal(new[] { true, false, false }, shown);
		}

		// a site started by two pairs and stopped with force subscribes again on its next start (a site with no streamer says so when it subscribes)
		[Fact]
		public void ArbitrageSite_StartedTwiceThenForcedStop_NextStartSubscribesAgain()
		{
			var site = new ArbSite("NOFEED", "BTC-USD");
			Assert.Throws<MTAppException>(() => site.Start());
			site.Start();
			site.Stop(true);
			Assert.Throws<MTAppException>(() => site.Start());
		}

		[Fact]
		public void TradingPassword_WrongOneRefused_RightOneAuthorizesTheAccount()
		{
			var saved = MTSettings.TradingAuthFreq;
			MTSettings.TradingAuthFreq = SecurityAuthFreq.PerSessionPerAccount;
			TradingAuthPrompt.ClearAuth(null);
			var acct = new TradeAccount() { AccountID = "SIM-1" };
			try
			{
				Assert.True(TradingAuthPrompt.NeedsPrompt(acct));
				foreach (var (typed, expected) in new[] { ("wrong", false), (UserFixture.Password, true) })
				{
					bool? answer = null;
					using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
					{
						var deadline = DateTime.UtcNow.AddSeconds(10);
						timer.Tick += (s, e) =>
						{
							foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
							{
								var box = f.Controls.Find("txtPassword", true).FirstOrDefault();
								if (box != null && box.Text == "") { box.Text = typed; ((Button)f.Controls.Find("btOK", true)[0]).PerformClick(); }
								else if (box == null && f.Modal) f.Close();       // the "not correct" message
							}
							if (DateTime.UtcNow > deadline) foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
						};
						timer.Start();
						Assert.True(TradingAuthPrompt.ShowTradeAuth(null, acct, ok => answer = ok));
					}
					Assert.Equal(expected, answer);
					Assert.Equal(!expected, TradingAuthPrompt.NeedsPrompt(acct));
				}
			}
			finally
			{
				TradingAuthPrompt.ClearAuth(null);
				MTSettings.TradingAuthFreq = saved;
			}
		}

		// the settings page copies the account while a ticket listens to its login's Changed
		[Fact]
		public void AccountCopy_WithAWindowListeningToItsLogin_Copies()
		{
			var login = new TradeSettingsUser { SiteID = "FEED", Username = "demo" };
			var account = new TradeAccount { Parent = login, AccountID = "DEMO1" };
			login.Accounts.Add(account);
			var ticket = new Form();
			login.Changed += (s, e) => ticket.Text = "changed";
			Assert.Equal("DEMO1", account.Copy().AccountID);
		}

		// the store keeps its own record: the editor marking its record ":nosave" as it closes leaves the stored one as saved
		[Fact]
		public void HotkeyStore_KeepsItsOwnRecord_TheEditorsMarkLeavesIt()
		{
			var hotkeys = new MTHotkeys();
			var rec = new MTHotkeyRec(null, "Buy 7", JObject.Parse(@"{ ""Command"": [ { ""Hotkey"": { ""Hotkey"": ""F5"" } } ] }"));
			hotkeys.AddItem(rec, true);
			string id = rec.UniqueID;
			rec.UniqueID += ":nosave";
			Assert.Equal("Buy 7", hotkeys.GetItem(id)?.ShortDesc);
		}

		[Fact]
		public void HotkeyVars_ExpressionsAndIF_AreEvaluatedInOrder()
		{
			var run = new HotkeyRun(null, JObject.Parse(@"{ ""Vars"": {
				""Base"": ""10.5"", ""Qty"": ""round(Base * 20)"",
				""IF"": { ""Condition"": ""Qty >= 200"", ""THEN"": { ""Limit"": ""Base - 0.25"" }, ""ELSE"": { ""Limit"": ""Base + 0.25"" } } } }"));
			run.ProcessEcho();
			Assert.Equal(210m, run.Evaluator.Eval("Qty"));
			Assert.Equal(10.25m, run.Evaluator.Eval("Limit"));

			Assert.Null(HotkeyRun.EvalExpression(run.Evaluator, "Qty +", out string error, null));
			Assert.False(string.IsNullOrEmpty(error));
		}

		// a long position partly sold at a profit (100 bought at 10, 30 sold at 12) realizes 60, or 2 a share, whichever P&L method works it out
		[Theory]
		[InlineData(PLMethod.AverageCostBasis)]
		[InlineData(PLMethod.FIFO)]
		[InlineData(PLMethod.LIFO)]
		public void LongPartlySoldAtAProfit_RealizesAPositivePLPerShare(PLMethod method)
		{
			var now = DateTime.UtcNow;
			var trans = new List<MTTradeTransaction>
			{
				new MTTradeTransaction("S", "A") { Symbol = "IBM", Action = OrderAction.Buy, Fills = new List<MTTradeTransactionsFill> { new MTTradeTransactionsFill { QTY = 100, Price = 10, FillDT = now.AddMinutes(-2) } } },
				new MTTradeTransaction("S", "A") { Symbol = "IBM", Action = OrderAction.Sell, Fills = new List<MTTradeTransactionsFill> { new MTTradeTransactionsFill { QTY = 30, Price = 12, FillDT = now.AddMinutes(-1) } } },
			};
			var pos = new MTTradePosition("S", "A") { Symbol = "IBM", QTY = 70, CalcBoughtQTY = 100, CalcSoldQTY = 30, CalcDayBaseTimeTicks = now.AddHours(-1).Ticks };
			Assert.True(pos.CalcPL(trans.GroupBy(t => t.Symbol).Single(), method, null));
			Assert.Equal(60, pos.CalcRealizedPL, 6);
			Assert.Equal(2, pos.CalcRealizedPLPerShare, 6);
		}

		// the price peg button's list (the compact ticket's): each mode once, though None has a second name (NONE)
		[Fact]
		public void PricePegList_ShowsEachModeOnce()
		{
			using (var form = new Form())
			{
				var peg = new PricePegButton();
				form.Controls.Add(peg);
				form.Show();
				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(peg, new object[] { EventArgs.Empty });
				var menu = (ContextMenuStrip)typeof(PricePegButton).GetProperty("MainPopupMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(peg);
				var texts = menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList();
				menu.Close();
				Assert.Equal(new[] { "--", "Bid", "Ask", "Last", "Mid", "Offset $", "Offset %" }, texts);
			}
		}
	}
}

namespace PRIRONOR.Tests.Trading
{
	using PRIRONOR.Tests.Streams;

	/// <summary>
	/// The trade ticket on the stand-in broker, signed in as the streams tests sign in (their
	/// fixture). The trader's broker login is in the user's trade sites, as the settings page keeps it.
	/// </summary>
	[Collection("SData")]
	public class TicketTests : IClassFixture<FeedFixture>, IDisposable
	{
		readonly FeedFixture feed;
		readonly TradeAccount account;
		readonly TradeTicketWindow win;

		public TicketTests(FeedFixture feed)
		{
			this.feed = feed;
			ScriptPrompt.GetDisplayNameFromAccountKey = MTSettings.GetAccountDisplayName;   // as the start sets it
			RegWinManager.App = new PRIRONOR.Tests.RegWin.FakeApp();
			new RegWinManager();
			// the app counts the windows there (a closed grid window asks it whether any are left, else it shuts down)
			MTSettings.CurrentApp.RWinManager = PRIRONOR.RegWin.MTManagedWindow.RegWinManager;
			var login = MTSettings.TradeSites.Values.FirstOrDefault(u => u.SiteID == "FEED");
			if (login == null)
			{
				login = new TradeSettingsUser { SiteID = "FEED", Username = "demo", Password = "demo123" };
				login.Accounts.Add(new TradeAccount { Parent = login, AccountID = "DEMO1" });
				MTSettings.TradeSites.Add(login);
			}
			account = login.Accounts[0];
			win = new TradeTicketWindow(new MTLayoutTradeTicket { AccountKey = account.AccountKey, Symbol = new MTSymbol("ACME") });
			win.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			win.Close();
			PRIRONOR.Tests.RegWin.RegWinTests.EndCaptionThread();
		}

		static bool Pump(Func<bool> done, int ms = 8000)
		{
			for (var end = DateTime.UtcNow.AddMilliseconds(ms); !done() && DateTime.UtcNow < end; Thread.Sleep(20))
				Application.DoEvents();
			return done();
		}

		Control Find(string name) => win.CurrentUC.Controls.Find(name, true)[0];

		/// <summary>Picks an item of a list of the ticket as the user does.</summary>
		void Pick(string name, string item)
		{
			var box = (ComboBox)Find(name);
			box.SelectedIndex = box.FindStringExact(item);
			typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
		}

		/// <summary>The ticket on ACME with the broker's order types, ready for an order.</summary>
		void Ready()
		{
			Assert.Equal(account.AccountKey, win.Account?.AccountKey);
			Assert.True(Pump(() => (feed.Sys.GetTradeStreamer(account, null, false, false, null) as PRIRONOR.Streamer.Streamer)?.State == StreamerStates.IdleOrStreaming));
			win.SetOrder("ACME");
			Assert.True(Pump(() => win.CurrentOrder.GetLeg(0).Symbol == "ACME" && win.StrSymbol == "ACME"));
			Assert.True(Pump(() => ((C1.Win.C1List.C1Combo)Find("cmbOrderType")).ListCount > 0 && ((C1.Win.C1List.C1Combo)Find("cmbAction")).ListCount > 0));
		}

		/// <summary>Does what opens the trading password prompt, typing the password into it.</summary>
		void Authorize(Action act)
		{
			var saved = MTSettings.TradingAuthFreq;
			MTSettings.TradingAuthFreq = SecurityAuthFreq.PerSessionPerAccount;
			MTSettings.TRADE_ConfirmSubmit = false;
			TradingAuthPrompt.ClearAuth(null);
			using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
						if (f.Controls.Find("txtPassword", true).FirstOrDefault() is Control box && box.Text == "")
						{ box.Text = FeedFixture.AppPassword; ((Button)f.Controls.Find("btOK", true)[0]).PerformClick(); }
				};
				timer.Start();
				act();
				Assert.True(Pump(() => !TradingAuthPrompt.NeedsPrompt(account)), "trading password");
			}
			MTSettings.TradingAuthFreq = saved;
		}

		/// <summary>The signed-in user's plan gets hotkeys and saved orders (the stand-in's admin call; the free plan has neither).</summary>
		internal static void GrantHotkeys()
		{
			new HTTPConnection().GET(MTSettings.VendorServicesURL + "admin/flags?uid=tester&flags=RESTWS%20RESTWS_MAIN%20HOTKEYS%20SAVEDORD");
			Assert.True(MTSettings.AppAccount.Authenticate());
			Assert.False(MTSettings.ACCOUNT_RestrictHotkeys);
		}

		double Position() => MTTradeManager.Current.GetPositions(account.AccountKey).Items.ToList().Where(p => p.Symbol == "ACME").Sum(p => p.QTY);
		List<MTTradeTransaction> Orders() => MTTradeManager.Current.GetTransactions(account.AccountKey).Items.ToList();

		/// <summary>Fills the ticket for a limit order on ACME and sends it through the trading password.</summary>
		void SendLimit(string action, decimal qty, decimal limit)
		{
			Ready();
			Pick("cmbAction", action);
			Pick("cmbOrderType", "Limit");
			((MTNumericEdit)Find("numQTY")).Value = qty;
			((MTNumericEdit)Find("numPrice1")).Value = limit;
			Authorize(() => ((Button)Find("btSubmit")).PerformClick());
		}

		[Fact]
		public void LimitOrderFromTheTicket_FillsAtTheBroker_AndShowsInPositions()
		{
			double before = Position();
			SendLimit("BUY", 100, 1000m);   // over the ask: fills at the ask
			Assert.True(Pump(() => Position() == before + 100), $"position {Position()}");
		}

		// Stop Market picked from the ticket's list sends a stop order, which fills once the ask reaches its stop
		[Fact]
		public void StopPickedInTheTicket_SendsAStopOrder_ThatFills()
		{
			Ready();
			Pick("cmbAction", "BUY");
			((ComboBox)Find("cmbOrderType")).SelectedIndex = ((ComboBox)Find("cmbOrderType")).FindStringExact("Stop Market");   // picked in its list
			Assert.Equal(OrderType.StopMarket, win.CurrentOrder.GetLeg(0).OrderType);
			((MTNumericEdit)Find("numQTY")).Value = 10m;
			((MTNumericEdit)Find("numPrice1")).Value = 1m;   // a buy stop under the ask: reached at once
			double before = Position();
			Authorize(() => ((Button)Find("btSubmit")).PerformClick());
			Assert.True(Pump(() => Position() == before + 10), $"position {Position()}");
			Assert.Contains(Orders(), t => t.Symbol == "ACME" && t.OrderType == OrderType.StopMarket && t.StopPrice == 1);
		}

		// a symbol typed letter by letter is taken once, on Enter
		[Fact]
		public void SymbolTypedLetterByLetter_IsTakenOnEnter()
		{
			Ready();
			var box = (TextBox)Find("txtSymbol");
			foreach (string typed in new[] { "G", "GL", "GLO", "GLOB", "GLOBX" }) { box.Text = typed; Pump(() => false, 100); }
			Assert.Equal("ACME", win.CurrentOrder.GetLeg(0).Symbol);
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
			Assert.True(Pump(() => win.CurrentOrder.GetLeg(0).Symbol == "GLOBX"), win.CurrentOrder.GetLeg(0).Symbol);
		}

		// a stop entered for ACME is not kept when the ticket moves to another symbol
		[Fact]
		public void SymbolChange_DropsTheOldSymbolsStopPrice()
		{
			Ready();
			Pick("cmbOrderType", "Stop Market");
			((MTNumericEdit)Find("numPrice1")).Value = 1m;
			Assert.Equal(1m, win.CurrentOrder.GetLeg(0).StopPrice);
			win.SetOrder("GLOBX");
			Assert.True(Pump(() => win.CurrentOrder.GetLeg(0).Symbol == "GLOBX"));
			Assert.NotEqual(1m, win.CurrentOrder.GetLeg(0).StopPrice);
		}

		// a short option position of the account dragged onto the ticket gives an order to buy it back
		[Fact]
		public void DroppedShortOptionPosition_IsBoughtToClose()
		{
			Ready();
			var pos = new MTTradePosition(account.SiteID, account.AccountID) { Symbol = ".ACME_301220C100", QTY = -2, IsShort = true, SymbolType = PRIRONOR.Shared.SymbolType.Option };
			var positions = MTTradeManager.Current.GetPositions(account.AccountKey);
			positions.SetItem(pos, true);
			try
			{
				var data = new DataObject("PRIRONOR.TradePositions", new List<MTTradePosition> { pos });
				typeof(TradeTicketWindow).GetMethod("Window_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(win, new object[] { win, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
				Assert.Equal((pos.Symbol, OrderAction.BuyClose), (win.CurrentOrder.GetLeg(0).Symbol, win.CurrentOrder.GetLeg(0).Action));
			}
			finally { positions.RemoveItem(pos.PositionID, true); }
		}

		// a trailing stop limit picked for a leg with no limit basis keeps the basis it is given
		[Fact]
		public void TrailingStopLimit_KeepsItsDefaultLimitBasis()
		{
			Ready();
			var leg = win.CurrentOrder.GetLeg(0);
			leg.LimitPriceType = OrderPriceType.None;
			leg.OrderType = OrderType.TStopLimit;   // as the order type list sets it, before the defaults
			var sdata = typeof(App).GetField("SDATA", BindingFlags.Instance | BindingFlags.NonPublic);
			var oldStore = sdata.GetValue(MTSettings.CurrentApp);
			sdata.SetValue(MTSettings.CurrentApp, feed.Store);   // as App's start opens it: the stop's tick size is looked up there
			try { typeof(TradeTicketUC).GetMethod("UpdatePriceDefaults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(win.CurrentUC, new object[] { OrderType.Limit, OrderUpdateType.NONE }); }
			finally { sdata.SetValue(MTSettings.CurrentApp, oldStore); }
			Assert.NotEqual(OrderPriceType.None, leg.LimitPriceType);
		}

		// a leg with all-or-none at the midpoint, on a ticket offering both joined instructions: the list shows the midpoint one
		[Fact]
		public void JoinedInstructions_BothOffered_ShowTheLegsOwn()
		{
			Ready();
			var settings = win.CurrentUC.CurrentTicketSettings;
			var (oldSI, oldRouting) = (settings.SpInstructions, settings.RoutingSpInstructions);
			settings.SpInstructions = OrderSpInstructions.AON | OrderSpInstructions.MID | OrderSpInstructions.MKT100;
			settings.RoutingSpInstructions = null;
			try
			{
				win.CurrentOrder.GetLeg(0).SpInstructions = OrderSpInstructions.AON | OrderSpInstructions.MID;
				typeof(TradeTicketUC).GetMethod("PopulateSpInst", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(win.CurrentUC, null);
				Assert.Same(settings, win.CurrentUC.CurrentTicketSettings);
				Assert.Equal("AON MID", ((ComboBox)Find("cmbSpInst")).Text);
			}
			finally { (settings.SpInstructions, settings.RoutingSpInstructions) = (oldSI, oldRouting); }
		}

		// a stop limit's stop and limit, left for a limit order and picked again: both come back as they were
		[Fact]
		public void StopLimitPickedAgain_BringsBackItsStopAndLimit()
		{
			Ready();
			Pick("cmbOrderType", "Stop Limit");
			((MTNumericEdit)Find("numPrice1")).Value = 5m;
			((MTNumericEdit)Find("numPrice2")).Value = 6m;
			TradeLeg Leg() => win.CurrentOrder.GetLeg(0);
			Assert.Equal((5m, 6m), (Leg().StopPrice, Leg().LimitPrice));
			Pick("cmbOrderType", "Limit");
			Pick("cmbOrderType", "Stop Limit");
			Assert.Equal((OrderType.StopLimit, 5m, 6m), (Leg().OrderType, Leg().StopPrice, Leg().LimitPrice));
		}

		// an OTOCA bracket from the ticket (the plus legs' prices offsets from the main price): the buy fills, then its
		// target fills and the stop is canceled
		[Fact]
		public void BracketFromTheTicket_BuyFills_ThenTheTargetFillsAndTheStopIsCanceled()
		{
			new HTTPConnection().GET(MTSettings.VendorServicesURL + "admin/flags?uid=tester&flags=RESTWS%20RESTWS_MAIN%20CORD");
			Assert.True(MTSettings.AppAccount.Authenticate());
			Ready();
			Pick("cmbAction", "BUY");
			Pick("cmbOrderType", "Limit");
			((MTNumericEdit)Find("numQTY")).Value = 10m;
			((MTNumericEdit)Find("numPrice1")).Value = 1000m;   // over the ask: fills at once
			void Click(string name) => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find(name), new object[] { EventArgs.Empty });
			Click("cbShowConditional");
			Click("cbOTOCA");
			Click("cbPlusLeg1");
			Pick("cmbLeg1Action", "SELL");
			Pick("cmbLeg1OrderType", "Limit");
			((MTNumericEdit)Find("numLeg1Price1")).Value = -990m;   // 10: under the bid, fills once it works
			Click("cbPlusLeg2");
			Pick("cmbLeg2Action", "SELL");
			Pick("cmbLeg2OrderType", "Stop Market");
			((MTNumericEdit)Find("numLeg2Price1")).Value = -999.5m;   // 0.5: never reached
			double before = Position();
			int count = Orders().Count;
			Authorize(() => ((Button)Find("btSubmit")).PerformClick());
			List<MTTradeTransaction> Sent() => Orders().Skip(count).ToList();
			Assert.True(Pump(() => Sent().Count == 3 && Sent().All(t => !t.IsOpen)), string.Join("\n", Sent()));
			Assert.Equal(new[] { OrderStatus.Filled, OrderStatus.Filled, OrderStatus.Canceled }, Sent().Select(t => t.StatusID).ToArray());
			Assert.Equal(new[] { 1000, 10, 0.5 }, Sent().Select(t => t.LimitPrice + t.StopPrice).ToArray());
			Assert.Equal(before, Position());
		}

		[Fact]
		public void RestingOrder_IsCanceledByCancelAll()
		{
			SendLimit("BUY", 10, 1m);       // far under the ask: stays open
			MTTradeTransaction Resting() => Orders().FirstOrDefault(t => t.Symbol == "ACME" && t.LimitPrice == 1 && t.IsOpen);
			Assert.True(Pump(() => Resting() != null));
			string id = Resting().OrderID;
			Assert.True(win.TRADE_CancelAll());
			Assert.True(Pump(() => Orders().Any(t => t.OrderID == id && t.StatusID == OrderStatus.Canceled)));
		}

		[Fact]
		public void AccountView_PopupMenuCancelsTheSelectedOrder()
		{
			SendLimit("BUY", 10, 1m);       // far under the ask: stays open
			MTTradeTransaction Resting() => Orders().FirstOrDefault(t => t.Symbol == "ACME" && t.LimitPrice == 1 && t.IsOpen);
			Assert.True(Pump(() => Resting() != null));
			string id = Resting().OrderID;
			var sdata = typeof(App).GetField("SDATA", BindingFlags.Instance | BindingFlags.NonPublic);
			var oldStore = sdata.GetValue(MTSettings.CurrentApp);
			sdata.SetValue(MTSettings.CurrentApp, feed.Store);   // as App's start opens it: the menu looks the symbol up there
			var view = new TradeAccountView(new MTLayoutTradeBase { AccountKey = account.AccountKey });
			view.Show();
			try
			{
				var grid = ((TradeTransactionsUC)view.Controls.Find("transactionsUC", true)[0]).Grid;
				int Row() => grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().FirstOrDefault(r => ((r.UserData as QuoteRowManager)?.GridSymbol ?? r.UserData) is MTTradeTransaction t && t.OrderID == id)?.Index ?? -1;
				Assert.True(Pump(() => Row() > 0), "the order's row");
				grid.Select(Row(), 1);
				view.MainPopupMenuPreload = true;   // builds the menu as its opening does
				var cancel = view.MainPopupMenu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Cancel Transaction(s)");
				Assert.True(cancel.Enabled);
				Authorize(() => cancel.PerformClick());
				Assert.True(Pump(() => Orders().Any(t => t.OrderID == id && t.StatusID == OrderStatus.Canceled)));
			}
			finally { view.Close(); sdata.SetValue(MTSettings.CurrentApp, oldStore); }
		}

		[Fact]
		public void ZeroQuantity_IsRefused_AndNothingFills()
		{
			int orders = Orders().Count;
			double before = Position();
			TradeCmdNotifyEventArgs done = null;
			MTTradeCmdNotifyHandler onDone = (o, e) => { if (e.Command is Order) done = e; };
			MTTradeManager.Current.CommandCompleted += onDone;
			try
			{
				SendLimit("BUY", 0, 1000m);
				Pump(() => done != null, 3000);   // the ticket or the broker refuses it
			}
			finally { MTTradeManager.Current.CommandCompleted -= onDone; }
			Assert.False(done?.IsSuccess ?? false);
			Assert.Equal(orders, Orders().Count);
			Assert.Equal(before, Position());
		}

		[Fact]
		public void HotkeyJSON_ItsExpressionsAreEvaluatedIntoTheTicketsOrder()
		{
			GrantHotkeys();
			Ready();
			win.JSONPaste(@"{ ""Vars"": { ""Lots"": ""3"" }, ""Command"": [
				{ ""Order"": { ""Send"": false, ""Drop"": true, ""Legs"": [ { ""Action"": ""Buy"", ""OrderType"": ""Limit"", ""Quantity"": 1, ""LimitPrice"": 1 } ] } },
				{ ""ChangeOrder"": { ""NewPrice"": ""round_inc(Lots * 17.333, 0.01)"", ""NewQty"": ""Lots * 10"" } } ] }", false, false, "hk-test");
			TradeLeg Leg() => win.CurrentOrder.GetLeg(0);
			Assert.True(Pump(() => Leg().LimitPrice == 52.00m), $"{win.CurrentOrder.GetDescription()}");
			Assert.Equal("ACME", Leg().Symbol);
			// the dropped Buy stays, its quantity 1 changed to Lots * 10, on the order and on the ticket
			Assert.Equal((OrderAction.Buy, 30m), (Leg().Action, Leg().Quantity));
			Assert.True(Pump(() => Convert.ToDecimal(((MTNumericEdit)Find("numQTY")).Value) == 30m && Find("cmbAction").Text == "BUY"),
				$"{Find("cmbAction").Text} {((MTNumericEdit)Find("numQTY")).Value}");
		}

		// a hotkey's leg values written as expressions of the window's variables are worked out into the dropped order
		[Fact]
		public void HotkeyLegExpressions_AreWorkedOutIntoTheTicketsOrder()
		{
			GrantHotkeys();
			Ready();
			((MTNumericEdit)Find("numQTY")).Value = 7m;
			decimal bid = Convert.ToDecimal(win.quotePanel.QuoteBid);
			win.JSONPaste(@"{ ""Command"": [ { ""Order"": { ""Send"": false, ""Drop"": true,
				""Legs"": [ { ""Action"": ""Sell"", ""OrderType"": ""Limit"", ""Quantity"": ""DefaultQty"", ""LimitPrice"": ""bid+0.5"" } ] } } ] }", false, false, "hk-legs");
			TradeLeg Leg() => win.CurrentOrder.GetLeg(0);
			// at the bid then or now, for the ticket's quantity
			Assert.True(Pump(() => (Leg().Action, Leg().Quantity) == (OrderAction.Sell, 7m) && (Leg().LimitPrice == bid + 0.5m || Leg().LimitPrice == Convert.ToDecimal(win.quotePanel.QuoteBid) + 0.5m)),
				$"{win.CurrentOrder.GetDescription()} {Leg().LimitPrice} bid {bid}");
		}

		[Fact]
		public void SavedOrder_SentFromTheSavedOrdersMenu_Fills()
		{
			GrantHotkeys();
			Ready();
			var rec = new MTHotkeyRec("SO-test", "Buy 30", JObject.Parse(@"{ ""Command"": { ""Order"": { ""Send"": false, ""Drop"": true,
				""Legs"": [ { ""Action"": ""Buy"", ""OrderType"": ""Limit"", ""Quantity"": 30, ""LimitPrice"": 1000 } ] } } }")) { IsSavedOrder = true };
			MTSettings.Hotkeys.AddItem(rec, true);
			double before = Position();
			var run = typeof(TradeTicketWindow).GetMethod("DoSavedOrders", BindingFlags.NonPublic | BindingFlags.Instance);
			Authorize(() => run.Invoke(win, new object[] { StoredOrderDropdownActions.Send, rec.UniqueID }));
			Assert.True(Pump(() => Position() == before + 30), $"position {Position()}");
		}

		// a saved order made from the ticket's order (Save Order): its legs are written by their declared names and prices, and it sends and fills
		[Fact]
		public void SavedOrder_MadeFromTheTicketsOrder_SendsAndFills()
		{
			GrantHotkeys();
			Ready();
			win.JSONPaste(@"{ ""Command"": [ { ""Order"": { ""Send"": false, ""Drop"": true, ""Legs"": [ { ""Action"": ""Buy"", ""OrderType"": ""Limit"", ""Quantity"": 20, ""LimitPrice"": 1000 } ] } } ] }", false, false, "hk-save");
			Assert.True(Pump(() => win.CurrentOrder?.GetLeg(0)?.LimitPrice == 1000m), "the ticket's order");
			var rec = MTSettings.Hotkeys.MakeHotkeyFromOrder("SO-made", "Buy 20", win.CurrentOrder, 50);   // the ticket's last price
			rec.IsSavedOrder = true;
			var leg = rec.JSON.SelectToken("Command.Order.Legs[0]");
			Assert.Equal(("Buy", "Limit"), ((string)leg["Action"], (string)leg["OrderType"]));
			MTSettings.Hotkeys.AddItem(rec, true);
			double before = Position();
			var run = typeof(TradeTicketWindow).GetMethod("DoSavedOrders", BindingFlags.NonPublic | BindingFlags.Instance);
			Authorize(() => run.Invoke(win, new object[] { StoredOrderDropdownActions.Send, rec.UniqueID }));
			Assert.True(Pump(() => Position() == before + 20), $"position {Position()}");
		}

		// the ticket's limit price pegged to the bid with its peg button: the saved order made from the ticket keeps the peg
		[Fact]
		public void SavedOrder_MadeFromTheTicket_KeepsItsPeggedLimitPrice()
		{
			Ready();
			Pick("cmbOrderType", "Limit");
			((MTNumericEdit)Find("numQTY")).Value = 30m;
			((MTNumericEdit)Find("numPrice1")).Value = 58.25m;
			((PricePegButton)Find("pricePeg1")).PegMode = PricePegMode.Bid;
			win.CurrentUC.BuildOrder(true);   // as Save Order does
			var rec = MTSettings.Hotkeys.MakeHotkeyFromOrder("SO-peg", null, win.CurrentOrder, 50);
			typeof(TradeTicketBaseUC).GetMethod("UpdateSavedOrder", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(win.CurrentUC, new object[] { rec });
			Assert.Equal("peg(Bid,0)", (string)rec.JSON.SelectToken("Command.Order.Legs[0].LimitPrice"));
		}

		[Fact]
		public void HotkeySavedForTheTicket_RunsOnItsKey_AndFills()
		{
			GrantHotkeys();
			Ready();
			// as the hotkey editor saves it: its key typed into a Hotkey command, the Ticket box ticked
			var rec = new MTHotkeyRec(null, "Buy 40 on F9", JObject.Parse(@"{ ""Command"": [ { ""Hotkey"": { ""Enabled"": ""true"", ""Hotkey"": ""F9"" } },
				{ ""Order"": { ""Send"": ""true"", ""Legs"": [ { ""Action"": ""Buy"", ""OrderType"": ""Limit"", ""Quantity"": ""40"", ""LimitPrice"": ""1000"" } ] } } ] }"))
				{ ActiveWinType = MTHotkeyWinType.TicketWin };
			MTSettings.Hotkeys.AddItem(rec, true);
			MTSettings.Hotkeys.RecalcActiveKeys();
			double before = Position();
			// F9 as Windows Forms delivers a key: to the focused control, up to the window
			var key = Message.Create(win.ActiveControl?.Handle ?? win.Handle, 0x100, (IntPtr)Keys.F9, IntPtr.Zero);
			Authorize(() => Assert.True((win.ActiveControl ?? win).PreProcessMessage(ref key)));
			Assert.True(Pump(() => Position() == before + 40), $"position {Position()}");
			MTSettings.Hotkeys.Remove(rec.UniqueID);
		}

		// an option risk window on an underlying, its layout loaded twice while it is open (a layout keeps its symbol
		// in UnderlyingSymbol): the window is found by its account and reused, not opened again
		[Fact]
		public void LayoutLoadedTwice_KeepsOneOptionRiskWindow()
		{
			var app = RegWinManager.App;
			PRIRONOR.Tests.Charts.SignedIn.AsAppStart();   // the chart colours the window draws with
			RegWinManager.App = app;
			MTSettings.ShowOptionRiskWindow();
			Func<List<OptionRiskWindow>> open = () => MTManagedWindow.RegWinManager.RegWin.Select(r => r.Win).OfType<OptionRiskWindow>().Where(w => !w.IsClosed).ToList();
			Assert.True(Pump(() => open().Count == 1 && open()[0].IsLoaded && open()[0].AccountKey == account.AccountKey), "option risk opened on the account");
			var risk = open()[0];
			try
			{
				risk.Invoke((Action)(() => risk.Symbol = new MTSymbol("ACME")));
				var saved = (PRIRONOR.Config.MTLayoutBase)risk.Invoke((Func<PRIRONOR.Config.MTLayoutBase>)(() => risk.LayoutParams.DeepClone()));   // as a layout is saved
				for (int i = 0; i < 2; i++)
					Assert.True(MTContentWindow.CreateInThread(saved.Type, null, true, null, saved.DeepClone()));   // as App opens a layout's windows
				Pump(() => false, 1000);
				Assert.Single(open());
			}
			finally { foreach (var w in open()) w.Invoke((Action)w.Close); }
		}

		[Fact]
		public void AccountView_ShowsTheBrokersBalances()
		{
			Ready();
			var view = new TradeAccountView(new MTLayoutTradeBase { AccountKey = account.AccountKey });
			view.Show();
			try
			{
				var grid = ((TradeBalancesUC)view.Controls.Find("balancesUC", true)[0]).Grid;
				string Cash() => Enumerable.Range(0, grid.Rows.Count).Where(r => grid[r, 0] as string == "Cash").Select(r => grid[r, 1]?.ToString()).FirstOrDefault();
				Assert.True(Pump(() => !string.IsNullOrEmpty(Cash())), "cash shown");
				Assert.True(double.Parse(Cash(), System.Globalization.NumberStyles.Any) > 0);
				Assert.True(grid.Redraw, "balances painted");   // each populate ends its grid update
				Assert.Contains("Account View: ", view.Text);
			}
			finally { view.Close(); }
		}
	}
}
