using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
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
			RegWinManager.App = new PRIRONOR.Tests.RegWin.FakeApp();
			new RegWinManager();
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

		// A job step only: the order types stay empty here, as the ticket settings that come back
		// through StreamSys.GetTradeStreamer(account) carry no order types (see the report).
		[Fact]
		public void TicketFromLayout_OpensOnTheAccount_AndTakesTheSymbol()
		{
			Assert.Equal(account.AccountKey, win.Account?.AccountKey);
			Assert.NotNull(win.CurrentUC);
			Assert.True(Pump(() => (feed.Sys.GetTradeStreamer(account, null, false, false, null) as PRIRONOR.Streamer.Streamer)?.State == StreamerStates.IdleOrStreaming));
			win.SetTradeSymbol("ACME");
			Assert.Equal("ACME", win.StrSymbol);
			var actions = (ComboBox)win.CurrentUC.Controls.Find("cmbAction", true)[0];
			Assert.True(Pump(() => actions.Items.Count > 0));
		}
	}
}
