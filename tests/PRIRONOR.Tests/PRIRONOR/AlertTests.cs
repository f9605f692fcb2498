using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using Xunit;

namespace PRIRONOR.Tests.Alerts
{
	/// <summary>
	/// A signed-in user (name and account key) with the program's folders in a temp folder, the
	/// app's symbol store (App.SDATA) and news store (App.SNEWS) opened there, and the alert
	/// engine started as App's start does (MTSettings.Alerts, then AlertManager.Start()).
	/// Put back on dispose.
	/// </summary>
	public sealed class AlertFixture : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "prironor001a_" + Guid.NewGuid().ToString("N"));
		public readonly SData Store;
		static readonly string[] envNames = { "XDG_DATA_HOME", "XDG_CONFIG_HOME" };
		readonly string[] oldEnv;
		static readonly FieldInfo sdataField = typeof(App).GetField("SDATA", BindingFlags.Instance | BindingFlags.NonPublic);
		readonly object oldSData;
		public static SNews News => (SNews)typeof(App).GetField("SNEWS", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MTSettings.CurrentApp);

		public AlertFixture()
		{
			Directory.CreateDirectory(Folder);
			oldEnv = envNames.Select(Environment.GetEnvironmentVariable).ToArray();
			UserKeyStore.Keep();
			SharedUIThread.HoldNotifier();
			foreach (var n in envNames) Environment.SetEnvironmentVariable(n, Path.Combine(Folder, n));
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			Directory.CreateDirectory(MTSettings.UserLocalDataPath);
			Directory.CreateDirectory(MTSettings.AppDataPath);     // as the program's start makes it: a window's colour schemes are read there
			if (PRIRONOR.Trading.MTTradeManager.Current == null) PRIRONOR.Trading.MTTradeManager.Current = new PRIRONOR.Trading.MTTradeManager();
			MTSettings.AppAccount.Username = "tester";
			MTSettings.AccountCryptObj = new CryptoCLEAR { CryptKey = "k" };
			Store = new SData(Folder, "ticks.mmf", false) { AppVersion = new Version(1, 0, 9000, 1) };
			Store.CreateMMF();
			oldSData = sdataField.GetValue(MTSettings.CurrentApp);
			sdataField.SetValue(MTSettings.CurrentApp, Store);
			News.Open(Path.Combine(Folder, "news.sqlite"), true);
			SetInStartup(false);                                 // as at the end of App's start: queued alert recalcs wait for it
			MTSettings.Alerts.AlertManager.Start();
			Assert.True(MTSettings.Alerts.AlertManager.Started);
		}

		public void Dispose()
		{
			MTSettings.Alerts?.AlertManager.Stop();
			SetInStartup(true);
			News.Close();
			News.ClearCache();                                   // its item cache would outlive this store's file
			sdataField.SetValue(MTSettings.CurrentApp, oldSData);
			Store.CloseMMF();
			MTSettings.SDRAWClose();
			MTSettings.ClearUserConfig();
			MTSettings.AccountCryptObj = null;
			MTSettings.AppAccount.Username = null;
			for (int i = 0; i < envNames.Length; i++) Environment.SetEnvironmentVariable(envNames[i], oldEnv[i]);
			try { Directory.Delete(Folder, true); } catch { }
		}

		static void SetInStartup(bool value) => typeof(App).GetProperty("InStartup").SetValue(MTSettings.CurrentApp, value);

		public static bool WaitUntil(Func<bool> cond, int ms = 5000)
		{
			var until = DateTime.UtcNow.AddMilliseconds(ms);
			while (!cond()) { if (DateTime.UtcNow > until) return false; Thread.Sleep(20); }
			return true;
		}
	}

	[Collection("SData")]
	public class AlertTests : IClassFixture<AlertFixture>
	{
		readonly AlertFixture fx;
		public AlertTests(AlertFixture fx) { this.fx = fx; }

		static MTAlerts Alerts => MTSettings.Alerts;

		static List<MTAlertLogRec> Log(string symbol) => Alerts.AlertLog.GetItems(symbol);

		/// <summary>an alert defined as the editor saves it (MTAlerts.Update starts it on the running manager)</summary>
		static MTAlertBase Define(MTAlertBase a)
		{
			Alerts.Update(a);
			return a;
		}

		/// <summary>
		/// A quote as the feed stores it: the tick added to the symbol and its change notified.
		/// Returns once every DataChanged listener of the symbol (the alert's subscriber came
		/// first) has seen it.
		/// </summary>
		void Feed(string symbol, float price, double volume = 100, long time = 0)
		{
			var sd = fx.Store.AddSymbolItem(new MTSymbol(symbol));
			var seen = new ManualResetEventSlim();
			DataChangedHandler probe = (s, e) => { if (Math.Abs(((SymbolData)s).Last - price) < 1e-4) seen.Set(); };
			fx.Store.Subscribe(symbol, SData.SubscribeType.DataChanged, probe);
			try
			{
				Assert.True(sd.AddTick(new TickQuote(price, price - 0.01f, price + 0.01f, volume, time == 0 ? DateTime.UtcNow.Ticks : time)));
				sd.Notify(SymbolDataChangeType.Added);
				Assert.True(seen.Wait(5000), "quote delivered");
			}
			finally { fx.Store.Unsubscribe(symbol, SData.SubscribeType.DataChanged, probe); }
		}

		[Fact]
		public void PriceAlert_TriggersWhenQuoteCrossesItsLevel_NotBefore_AndIsLogged()
		{
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.PriceUp, internalSymbols = "PRCA", MainPrice = 50 });
			try
			{
				Feed("PRCA", 49.5f);
				Feed("PRCA", 49.9f);
				Assert.Empty(Log("PRCA"));

				Feed("PRCA", 50.25f);
				Assert.True(AlertFixture.WaitUntil(() => Log("PRCA").Count > 0), "price alert logged");
				var rec = Log("PRCA").Single();
				Assert.Equal(MTAlertType.PriceUp, rec.AlertType);
				Assert.Equal(50.25, rec.TriggerValue, 3);
				Assert.False(string.IsNullOrWhiteSpace(rec.Desc));

				Feed("PRCA", 51f);                               // stays triggered until cleared: one log entry
				Assert.Single(Log("PRCA"));
			}
			finally { Alerts.Remove(a.ID); }
		}

		// the taskbar popup of a trigger, and its Disable button (the popup's pause) as a user presses it
		[Fact]
		public void Popup_ShowsTheTrigger_ItsDisableButtonPausesTheAlert()
		{
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.PriceUp, internalSymbols = "POPA", MainPrice = 20, Notify_PopupWindow = true });
			SharedUIThread.Share();                             // the notifier runs on the app's UI thread, this one
			var notifier = MTSettings.CurrentApp.NotifyManager;
			notifier.Start();
			Func<Func<bool>, int, bool> pump = (done, ms) => PRIRONOR.Tests.Charts.SignedIn.Pump(done, ms);
			try
			{
				Feed("POPA", 21f);
				PRIRONOR.TaskbarNotifier.TBNotifyWinBase win = null;
				Assert.True(pump(() => (win = notifier.FindEvent(e => (e as PRIRONOR.TaskbarNotifier.TBNotifyEventAlert)?.Symbol == "POPA")?.NotificationWindow) != null, 10000), "popup shown");
				Assert.True(pump(() => win.Text.Contains("POPA"), 5000), "its title");   // set after the window is made
				System.Windows.Forms.Control disable = null; // the popup lays out its buttons on the notifier's thread
				Assert.True(pump(() => win.IsHandleCreated && (disable = (System.Windows.Forms.Control)win.Invoke((Func<object>)(() => win.Controls.Find("AlertDisable", true).FirstOrDefault()))) != null, 5000), "its Disable button");
				win.Invoke((Action)((System.Windows.Forms.Button)disable).PerformClick);
				Assert.True(pump(() => !Alerts[a.ID].Enabled, 5000), "the alert is paused");
			}
			finally
			{
				Alerts.Remove(a.ID);
				notifier.Clear();
				notifier.Shutdown();
				System.Windows.Forms.Application.DoEvents();    // its form closes
				SharedUIThread.End();
			}
		}

		[Fact]
		public void AlertsDisabled_NothingTriggers_UntilEnabledAgain()
		{
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.PriceDown, internalSymbols = "OFFA", MainPrice = 20 });
			try
			{
				MTSettings.AlertsEnabled = false;
				Assert.False(Alerts.AlertManager.Started);
				Feed("OFFA", 19f);
				Thread.Sleep(200);
				Assert.Empty(Log("OFFA"));

				MTSettings.AlertsEnabled = true;                 // restarts every enabled alert
				Assert.True(Alerts.AlertManager.Started);
				Feed("OFFA", 18.5f);
				Assert.True(AlertFixture.WaitUntil(() => Log("OFFA").Count > 0), "triggered after re-enable");
			}
			finally { MTSettings.AlertsEnabled = true; Alerts.Remove(a.ID); }
		}

		// a quote landing exactly on a cross alert's level: a later move through the level still fires
		[Fact]
		public void CrossDownAlert_AfterAQuoteExactlyOnItsLevel_StillFiresOnTheNextCrossDown()
		{
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.CrossingDown, internalSymbols = "CRSL", MainPrice = 50 });
			try
			{
				Feed("CRSL", 49.5f);
				Feed("CRSL", 50f);                               // exactly on the level
				Feed("CRSL", 51f);
				Assert.Empty(Log("CRSL"));

				Feed("CRSL", 49f);
				Assert.True(AlertFixture.WaitUntil(() => Log("CRSL").Count > 0), "cross down logged");
				Assert.Equal(MTAlertType.CrossingDown, Log("CRSL").Single().AlertType);
			}
			finally { Alerts.Remove(a.ID); }
		}

		// a cross-range alert (50% of the day's range): a new low moves the level below a price that stayed under it, that is no cross
		[Fact]
		public void CrossRangeDownAlert_ANewLowMovingTheLevel_IsNoCross()
		{
			var sd = fx.Store.AddSymbolItem(new MTSymbol("CRRL"));
			Action<float> trade = p => { sd.High = Math.Max(sd.High, p); sd.Low = sd.Low == 0 ? p : Math.Min(sd.Low, p); Feed("CRRL", p); };
			trade(90f); trade(110f); trade(99f);             // the level is 100
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.CrossingDownRangePercent, internalSymbols = "CRRL", MainPrice = 50 });
			try
			{
				trade(95f);
				trade(85f);                                      // the level is now 97.5, the price was under it all along
				Thread.Sleep(200);
				Assert.Empty(Log("CRRL"));
			}
			finally { Alerts.Remove(a.ID); }
		}

		// Start before a user's drawings are open (no user name yet): the alerts start all the same
		[Fact]
		public void Start_WithNoDrawingsStoreOpen_StartsTheAlerts()
		{
			var m = Alerts.AlertManager;
			m.Stop();
			MTSettings.SDRAWClose();
			MTSettings.AppAccount.Username = null;
			try
			{
				m.Start();
				Assert.True(m.Started);
			}
			finally { MTSettings.AppAccount.Username = "tester"; m.Start(); }
		}

		[Fact]
		public void TrailingStop_FollowsTheHigh_TriggersOnThePullBack()
		{
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.TrailingStopDown, internalSymbols = "TSTP", MainPrice = 2 });
			try
			{
				Feed("TSTP", 100f);
				Feed("TSTP", 105f);                              // stop now 103
				Feed("TSTP", 103.5f);
				Assert.Empty(Log("TSTP"));
				Assert.Equal(103, Alerts.GetStopPrice(a.ID, "TSTP"), 3);

				Feed("TSTP", 102.9f);
				Assert.True(AlertFixture.WaitUntil(() => Log("TSTP").Count > 0), "trailing stop logged");
				Assert.Equal(MTAlertType.TrailingStopDown, Log("TSTP").Single().AlertType);
			}
			finally { Alerts.Remove(a.ID); }
		}

		// a Daily High / Low alert made during the day: a live tick inside the day's range does not fire it, the one making a new day high / low does
		[Theory]
		[InlineData(MTAlertType.NewHigh, "DHIA", 1)]
		[InlineData(MTAlertType.NewLow, "DLOA", -1)]
		public void DailyHighLowAlert_FiresOnTheLiveTickMakingANewDayHighOrLow(MTAlertType type, string sym, int dir)
		{
			var sd = fx.Store.AddSymbolItem(new MTSymbol(sym));
			Action<float> trade = p => { sd.High = Math.Max(sd.High, p); sd.Low = sd.Low == 0 ? p : Math.Min(sd.Low, p); Feed(sym, p); };   // as the feed writes a trade
			trade(30f); trade(30f + dir * 0.2f); trade(30f - dir * 0.1f);
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = type, internalSymbols = sym });
			try
			{
				trade(30f + dir * 0.05f);
				Thread.Sleep(200);
				Assert.Empty(Log(sym));

				trade(30f + dir * 0.4f);
				Assert.True(AlertFixture.WaitUntil(() => Log(sym).Count > 0), "new high / low logged");
				Assert.Equal(type, Log(sym).Single().AlertType);
				Assert.Equal(30 + dir * 0.4, Log(sym).Single().TriggerValue, 3);
			}
			finally { Alerts.Remove(a.ID); }
		}

		// a Daily Low alert that highlights its row: the quote grid's row takes the alert's down colour, the colour of its Alert Log entry
		[Fact]
		public void DailyLowAlert_HighlightsItsRowInItsDownColour_AsItsLogEntry()
		{
			var sd = fx.Store.AddSymbolItem(new MTSymbol("DLOH"));
			Action<float> trade = p => { sd.High = Math.Max(sd.High, p); sd.Low = sd.Low == 0 ? p : Math.Min(sd.Low, p); Feed("DLOH", p); };
			trade(30f); trade(29.8f);
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.NewLow, internalSymbols = "DLOH", Notify_HighlightRow = true,
				NotifyUpColor = System.Drawing.Color.LimeGreen, NotifyDownColor = System.Drawing.Color.Pink });
			try
			{
				trade(29.5f);
				Assert.True(AlertFixture.WaitUntil(() => Log("DLOH").Count > 0), "new low logged");
				using (var grid = new BaseQuoteGridUC())
				{
					var row = new QuoteRowManager(new PortItem("DLOH"), grid.Grid.Rows.Add(), grid, true);   // the grid's row of the symbol
					row.UpdateRowImage();
					Assert.Equal(System.Drawing.Color.Pink.ToArgb(), row.RowHighlightColor?.ToArgb());
					Assert.Equal(Log("DLOH").Single().HighlightColor.ToArgb(), row.RowHighlightColor?.ToArgb());
				}
			}
			finally { Alerts.Remove(a.ID); }
		}

		// a pivot point alert: the day before (high 110, low 90, close 100) gives the pivot 100; today's tick that crosses it fires at its price
		[Fact]
		public void PivotPointAlert_FiresWhenTodaysTickCrossesThePreviousDaysPivot()
		{
			var days = new PRIRONOR.Charting.ChartDataObject("T", fx.Store.AddSymbolItem(new MTSymbol("PIVA")), true) { NumDays = 2 };
			days.FullRecalc(false);
			long before = days.Offsets[0].OrigSessionStart, today = days.Offsets[1].OrigSessionStart, m = TimeSpan.TicksPerMinute;
			Feed("PIVA", 100f, 100, before + m); Feed("PIVA", 110f, 100, before + 2 * m); Feed("PIVA", 90f, 100, before + 3 * m); Feed("PIVA", 100f, 100, before + 4 * m);
			var a = Define(new MTAlertPivotPoints { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.PivotPointUp, internalSymbols = "PIVA", PPType = MTAlertPivotPoints.PivotFlags.Type_PivotPoints, Point_Pivot = true });
			try
			{
				Feed("PIVA", 98f, 100, today + m);
				Feed("PIVA", 101f, 100, today + 2 * m);
				Assert.True(AlertFixture.WaitUntil(() => Log("PIVA").Count > 0), "pivot alert logged");
				Assert.Equal(101, Log("PIVA").Single().TriggerValue, 3);
			}
			finally { Alerts.Remove(a.ID); }
		}

		[Fact]
		public void VolumeAlert_CountsOnlyTheTicksInsideItsWindow()
		{
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.Volume, internalSymbols = "VOLA", MainValue = 1000, MainDuration = TimeSpan.FromSeconds(60).Ticks });
			try
			{
				long now = DateTime.UtcNow.Ticks;
				Feed("VOLA", 10f, 900, now - TimeSpan.FromMinutes(5).Ticks);   // outside the minute
				Feed("VOLA", 10.1f, 400, now - TimeSpan.FromSeconds(30).Ticks);
				Feed("VOLA", 10.2f, 500, now - TimeSpan.FromSeconds(20).Ticks);
				Assert.Empty(Log("VOLA"));

				Feed("VOLA", 10.3f, 100, now);                   // 400 + 500 + 100 in the window
				Assert.True(AlertFixture.WaitUntil(() => Log("VOLA").Count > 0), "volume alert logged");
				Assert.Equal(1000, Log("VOLA").Single().TriggerValue);
			}
			finally { Alerts.Remove(a.ID); }
		}

		// volume of the last minute against the average minute of the alert's window (TimeVolumeQueue)
		[Fact]
		public void VolumeIncreaseAlert_TriggersOnABurstOverTheWindowsAverageMinute()
		{
			var a = Define(new MTAlertVolumeInc { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.VolumeInc, internalSymbols = "VINC", MainValue = 100, MainDuration = TimeSpan.FromMinutes(10).Ticks });
			try
			{
				// noon (UTC) of the last Saturday, out of any trading day: each tick queues a full recalc
				long now = DateTime.UtcNow.Date.AddDays(-1 - (int)DateTime.UtcNow.DayOfWeek).AddHours(12).Ticks;
				for (int m = 10; m >= 2; m -= 2) Feed("VINC", 10f + m / 100f, 100, now - TimeSpan.FromMinutes(m).Ticks);
				Feed("VINC", 10.3f, 100, now - TimeSpan.FromSeconds(20).Ticks);
				Thread.Sleep(200);
				Assert.Empty(Log("VINC"));

				// the burst comes while the recalc queued by the tick before it runs (it has taken its
				// tick count and waits for the symbol's lock)
				var sd = fx.Store.FindSymbolItem("VINC", true);
				Assert.True(sd.AddTick(new TickQuote(10.35f, 10.34f, 10.36f, 1, now - TimeSpan.FromSeconds(10).Ticks)));
				var held = new ManualResetEventSlim();
				var writer = new Thread(() => { sd.SymbolLock.EnterWriteLock(); held.Set(); Thread.Sleep(1000); sd.SymbolLock.ExitWriteLock(); });
				writer.Start();
				held.Wait();
				sd.Notify(SymbolDataChangeType.Added);
				Thread.Sleep(300);
				Feed("VINC", 10.4f, 1000, now);                  // 1100 in the last minute, the window's minute averages 160
				Assert.True(AlertFixture.WaitUntil(() => Log("VINC").Count > 0), "volume increase alert logged");
				Assert.Equal(MTAlertType.VolumeInc, Log("VINC").Single().AlertType);
			}
			finally { Alerts.Remove(a.ID); }
		}

		// the editor refuses to store an alert without a symbol
		[Fact]
		public void AlertEditor_RefusesAnAlertWithNoSymbol()
		{
			using (var ed = new AlertEditor())
			{
				ed.LoadAlert("NEW", null);
				var flags = BindingFlags.Instance | BindingFlags.NonPublic;
				Assert.False((bool)typeof(AlertEditor).GetMethod("ApplyEditing", flags).Invoke(ed, null));
				Assert.Equal("Enter a symbol for the alert.", ((System.Windows.Forms.Label)typeof(AlertEditor).GetField("lblStatus", flags).GetValue(ed)).Text);
				Assert.DoesNotContain(Alerts.ToList(), x => string.IsNullOrWhiteSpace(x.GetSymbols()));
			}
		}

		// an alert the editor shares by email: sent from the user's e-mail (kept apart from the sign-in name) through the mail server /SMTPRELAY names (the stand-in receiver)
		[Fact]
		public void AlertWithEmailShare_IsMailedThroughTheRelay()
		{
			string mail = Path.Combine(fx.Folder, "mail");
			int port = PRIRONOR.Tests.Streams.FeedFixture.FreePort();
			var smtp = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "SmtpReceiver.exe")}\" --port {port} --data \"{mail}\"") { UseShellExecute = false, RedirectStandardOutput = true });
			MTSettings.SMTPRelay = "127.0.0.1:" + port;
			MTSettings.AppUserEmail = "me@mail.example";         // as the sign-in of PRIRONOR:me@mail.example keeps it
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.PriceUp, internalSymbols = "MAIL", MainPrice = 10 });
			try
			{
				using (var ed = new AlertEditor())
				{
					ed.LoadAlert(a.ID, null);
					var flags = BindingFlags.Instance | BindingFlags.NonPublic;
					((System.Windows.Forms.CheckBox)typeof(AlertEditor).GetField("cbShare", flags).GetValue(ed)).Checked = true;
					((System.Windows.Forms.TextBox)typeof(AlertEditor).GetField("txtShareTo", flags).GetValue(ed)).Text = "friend@mail.example";
					Assert.True((bool)typeof(AlertEditor).GetMethod("ApplyEditing", flags).Invoke(ed, null));
				}
				Assert.True(AlertFixture.WaitUntil(() => { try { using (new System.Net.Sockets.TcpClient("127.0.0.1", port)) return true; } catch { return false; } }, 15000));
				Feed("MAIL", 10.5f);
				Assert.True(AlertFixture.WaitUntil(() => Directory.Exists(mail) && Directory.GetFiles(mail, "*.eml").Length > 0, 15000), "mail received");
				string eml = File.ReadAllText(Directory.GetFiles(mail, "*.eml").Single());
				Assert.Contains("From: me@mail.example", eml);
				Assert.Contains("To: friend@mail.example", eml);
				Assert.Contains("MAIL", eml);
			}
			finally { Alerts.Remove(a.ID); MTSettings.SMTPRelay = MTSettings.AppUserEmail = null; try { smtp.Kill(); } catch { } smtp.Dispose(); }
		}

		// a news alert filtered by headline or by source fires on the headline that passes, not on the other
		[Theory]
		[InlineData("NWSH", "merger", null)]
		[InlineData("NWSS", null, "WIRE")]
		public void NewsAlert_FiresOnAHeadlinePassingItsFilter_AddedToTheNewsStore(string sym, string headlineFilter, string sourceFilter)
		{
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.News, internalSymbols = sym, FilterHeadline = headlineFilter, FilterSource = sourceFilter, MainDuration = TimeSpan.FromHours(1).Ticks });
			try
			{
				var news = AlertFixture.News;
				DateTime now = DateTime.UtcNow;
				Assert.True(news.AddNewsItem(now, now, sym + " posts quarterly results", "PRESS", "PRESS::" + sym, new[] { sym }));
				Thread.Sleep(200);
				Assert.Empty(Log(sym));

				Assert.True(news.AddNewsItem(now, now, sym + " agrees merger with rival", "WIRE", "WIRE::" + sym, new[] { sym }));
				Assert.True(AlertFixture.WaitUntil(() => Log(sym).Count > 0), "news alert logged");
				var rec = Log(sym).Single();
				Assert.Equal(MTAlertType.News, rec.AlertType);
				Assert.Contains("merger", news.GetNewsItem(rec.NewsItemID, false).Title);
			}
			finally { Alerts.Remove(a.ID); }
		}

		[Fact]
		public void Reminder_FiresFromItsTimer_AtItsTime()
		{
			var a = Define(new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.Reminder, internalSymbols = "RMDR", MainDuration = MTSettings.UtcNowSynced.AddMilliseconds(1500).Ticks });
			try
			{
				Thread.Sleep(200);
				Assert.Empty(Log("RMDR"));
				Assert.True(AlertFixture.WaitUntil(() => Log("RMDR").Count > 0), "reminder logged");
				Assert.Equal(MTAlertType.Reminder, Log("RMDR").Single().AlertType);
			}
			finally { Alerts.Remove(a.ID); }
		}
	}

	[Collection("SData")]
	public class PaintbarScanTests : IClassFixture<AlertFixture>
	{
		public PaintbarScanTests(AlertFixture fx) { }

		static List<PRIRONOR.Charting.ChartCandle> Bars(params double[] closes) => closes.Select((c, i) =>
			new PRIRONOR.Charting.ChartCandle { candlenum = i, Timestamp = i, Open = c, High = c + 1, Low = c - 1, Close = c, PreHAClose = c, Volume = 1000 }).ToList();

		// a paintbar written by the user: saved, loaded and compiled at run time, its scan value on the last bar
		[Fact]
		public void PaintbarDefinition_SavedLoadedAndCompiled_GivesItsValueOnTheLastBar()
		{
			var def = new ChartPaintbarDefinition { ID = "UPBARTEST", Name = "Up bar", NumScanResults = 1,
				Code = "if (Close[0] > Close[1]) SetScanResult(Close[0] - Close[1]);\r\n" };
			Directory.CreateDirectory(MTSettings.PaintbarDefPath);
			def.Save(false);
			Type type = MTSettings.CurrentApp.CompilePaintbar("UPBARTEST");

			var rising = (PRIRONOR.Charting.PaintbarBase)Activator.CreateInstance(type);
			rising.Recalculate(Bars(10, 11, 10.5, 12.25), 1, new List<Steema.TeeChart.Styles.Series>(), true);
			Assert.True(rising.GetScanResultIsTriggered(0));
			Assert.Equal(1.75, rising.GetScanResultNum(0), 6);

			var falling = (PRIRONOR.Charting.PaintbarBase)Activator.CreateInstance(type);
			falling.Recalculate(Bars(10, 12, 13, 12.5), 1, new List<Steema.TeeChart.Styles.Series>(), true);
			Assert.False(falling.GetScanResultIsTriggered(0));
		}
	}

	[Collection("SData")]
	public class NewsFilterTests : IClassFixture<AlertFixture>
	{
		public NewsFilterTests(AlertFixture fx) { }

		// the news window's filter run over the stored headlines keeps those its expressions pass
		[Fact]
		public void NewsWindowFilter_KeepsMatchingHeadlines_DropsTheRest()
		{
			var news = AlertFixture.News;
			DateTime now = DateTime.UtcNow;
			Assert.True(news.AddNewsItem(now.AddMinutes(-3), now, "AAA beats estimates", "WIRE", "WIRE::11", new[] { "AAA" }, parseTitleForSymbols: false));
			Assert.True(news.AddNewsItem(now.AddMinutes(-2), now, "BBB in merger talks", "PRESS", "PRESS::12", new[] { "BBB" }, parseTitleForSymbols: false));
			Assert.True(news.AddNewsItem(now.AddMinutes(-1), now, "AAA merger closes", "PRESS", "PRESS::13", new[] { "AAA" }, parseTitleForSymbols: false));
			int[] index = news.GetDateTimeIndex();
			Assert.Equal(3, index.Length);

			using (var w = new NewsWindow())
			{
				// the window of all news (Dashboard "NewsAll"), its symbol as CreateInThread gives it
				typeof(MTContentWindow).GetField("_symbol", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(w, new MTSymbol("*ALL*"));
				Func<NewsFilter, string[]> run = f =>
				{
					lock (w.CurrentFilterLock) w.CurrentFilter = f;
					typeof(NewsWindow).GetMethod("RunNewsFilterOnIndex", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { index });
					Assert.True(AlertFixture.WaitUntil(() => { lock (w.CurrentFilterLock) return w.LastFilter.IsSame(f) && w.LastFilterResult.LastResult != null; }), "filter ran");
					return w.LastFilterResult.LastResult.Select(id => news.GetNewsItem(id, false).Title).ToArray();
				};
				Assert.Equal(new[] { "BBB in merger talks", "AAA merger closes" },
					run(new NewsFilter { Filter_HeadlineOn = true, Filter_HeadlineText = "merger" }));
				Assert.Equal(new[] { "AAA merger closes" },
					run(new NewsFilter { Filter_HeadlineOn = true, Filter_HeadlineText = "merger", Filter_SymbolOn = true, Filter_SymbolText = "AAA" }));
				Assert.Equal(new[] { "AAA beats estimates" },
					run(new NewsFilter { Filter_SourceOn = true, Filter_SourceText = "WIRE" }));
			}
		}
	}

	/// <summary>The news window of all news, open, filtered from its ribbon's Filter tab.</summary>
	[Collection("SData")]
	public class NewsWindowFilterTests : IClassFixture<AlertFixture>, IDisposable
	{
		NewsWindow win;
		public NewsWindowFilterTests(AlertFixture fx)
		{
			PRIRONOR.RegWin.RegWinManager.App = MTSettings.CurrentApp;        // as App's start
			if (PRIRONOR.RegWin.MTManagedWindow.RegWinManager == null) new PRIRONOR.RegWin.RegWinManager();
			MTSettings.CurrentApp.RWinManager = PRIRONOR.RegWin.MTManagedWindow.RegWinManager;
		}
		public void Dispose()
		{
			win?.Dispose();
			SharedUIThread.End();
			MTSettings.CurrentApp.RWinManager = null;
		}

		static bool Pump(Func<bool> done)
		{
			var until = DateTime.UtcNow.AddSeconds(30);
			while (!done()) { if (DateTime.UtcNow > until) return false; System.Windows.Forms.Application.DoEvents(); Thread.Sleep(10); }
			return true;
		}

		// Symbols "zebq" then "yakq", each passing two headlines: the rows show the YAKQ ones
		[Fact]
		public void SymbolsFilterChanged_AsManyHeadlines_ShowsTheNewFiltersOnes()
		{
			DateTime now = DateTime.UtcNow;
			foreach (var (title, sym) in new[] { ("Zebq opens a plant", "ZEBQ"), ("Zebq wins a contract", "ZEBQ"), ("Yakq raises fares", "YAKQ"), ("Yakq adds routes", "YAKQ") })
				Assert.True(AlertFixture.News.AddNewsItem(now.AddMinutes(-1), now, title, "WIRE", "WIRE::" + title, new[] { sym }, parseTitleForSymbols: false));
			var layout = new MTLayoutNews { Type = typeof(NewsWindow), ClassType = typeof(NewsWindow).FullName, Symbol = new MTSymbol("*ALL*"), InstanceID = 78 };
			win = new NewsWindow(layout);                     // as CreateInThread makes the Dashboard's All News
			if (!win.InitSetParamsDone) win.LayoutParams = layout;
			win.Show();
			Assert.True(Pump(() => win.IsLoaded && win.IsHandleCreated), "news opened");
			T Field<T>(string name) => (T)typeof(NewsWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(win);
			Func<string> shown = () =>                       // the window is on this thread: read and click it here
			{
				var grid = Field<C1.Win.C1FlexGrid.C1FlexGrid>("HeadlineGrid");
				var item = typeof(NewsWindow).GetMethod("GetNewsItem", BindingFlags.Instance | BindingFlags.NonPublic);
				return string.Join("|", Enumerable.Range(grid.Rows.Fixed, grid.Rows.Count - grid.Rows.Fixed).Select(r => ((NewsItem)item.Invoke(win, new object[] { r, true }))?.Title).OrderBy(t => t));
			};
			foreach (var (symbols, expected) in new[] { ("zebq", "Zebq opens a plant|Zebq wins a contract"), ("yakq", "Yakq adds routes|Yakq raises fares") })
			{
				Field<C1.Win.C1Ribbon.RibbonTextBox>("ribTextSymbols").Text = symbols;                     // typed (ticks Symbols)
				typeof(NewsWindow).GetMethod("ribButFilter_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(win, new object[] { null, EventArgs.Empty });   // Filter
				Assert.True(Pump(() => shown() == expected), $"{symbols}: {shown()}");
			}
		}
	}

	/// <summary>
	/// The plan limits on alerts and on paintbars/scans, read from the account's flags as the
	/// vendor's sign-in service sends them (set by the stand-in's admin call, then a sign-in).
	/// </summary>
	[Collection("SData")]
	public class AlertPlanTests : IDisposable
	{
		readonly string folder = Path.Combine(Path.GetTempPath(), "prironor001ap_" + Guid.NewGuid().ToString("N"));
		readonly System.Diagnostics.Process vendor;
		readonly PRIRONOR.HTTPHandler.HTTPConnection http = new PRIRONOR.HTTPHandler.HTTPConnection();

		public AlertPlanTests()
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "PRIRONOR.sln"))) root = Path.GetDirectoryName(root);
			int port = PRIRONOR.Tests.Streams.FeedFixture.FreePort();
			string exe = Path.Combine(root, "stubs", "VendorServices", "bin", "Debug", "net48", "VendorServices.exe");
			vendor = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", $"\"{exe}\" --port {port} --data \"{folder}\"") { UseShellExecute = false });
			MTSettings.VendorServicesURL = $"http://127.0.0.1:{port}/";
			Assert.True(AlertFixture.WaitUntil(() => { try { http.GET(MTSettings.VendorServicesURL + "admin/user?uid=tester&pwd=pw-9"); return true; } catch { return false; } }, 15000));
			SharedUIThread.HoldNotifier();
			MTSettings.AccountCryptObj = new CryptoAES();
			Directory.CreateDirectory(MTSettings.AppDataPath);	// as the program's start makes it: the sign-in's update check reads its config
		}

		void SignIn(string flags)
		{
			http.GET(MTSettings.VendorServicesURL + "admin/flags?uid=tester&flags=" + Uri.EscapeDataString(flags));
			MTSettings.AppAccount.Username = "PRIRONOR:tester";
			MTSettings.AppAccount.Password = "pw-9";
			Assert.True(MTSettings.AppAccount.Authenticate(), "sign-in");
		}

		public void Dispose()
		{
			try { SignIn(""); } catch { }                       // no plan flags left for later tests
			MTSettings.AppAccount.Username = null;
			MTSettings.AppAccount.Password = null;
			MTSettings.AccountCryptObj = null;
			MTSettings.VendorServicesURL = null;
			try { vendor.Kill(); } catch { }
			vendor.Dispose();
			try { Directory.Delete(folder, true); } catch { }
		}

		[Fact]
		public void FreePlan_LimitsActiveAlerts_AndShutsPaintbarsAndCustomScans()
		{
			SignIn("RALERTS:2 RIND:3");
			Assert.Equal("tester", MTSettings.AppUserEmail);     // the name after PRIRONOR: is the e-mail sharing sends from
			// the alert editor's check for one more active alert (AlertEditor.Save)
			Assert.True(MTSettings.ACCOUNT_AccessPrompt(null, LoginFlags.AccessAlert, 2, 1, ShowPrompt: false));
			Assert.False(MTSettings.ACCOUNT_AccessPrompt(null, LoginFlags.AccessAlert, 3, 1, ShowPrompt: false));
			Assert.False(MTSettings.AllowPaintbars);
			Assert.False(MTSettings.AllowScans);
			Assert.True(MTSettings.RestrictScansToBuiltIn);

			SignIn("");
			Assert.True(MTSettings.ACCOUNT_AccessPrompt(null, LoginFlags.AccessAlert, 50, 1, ShowPrompt: false));
			Assert.True(MTSettings.AllowPaintbars);
			Assert.True(MTSettings.AllowScans);
			Assert.False(MTSettings.RestrictScansToBuiltIn);
		}

		// the refusal box shows its <A href> markup as a link (handed to the program's link handler, closing the box) and "&" as itself
		[Fact]
		public void RefusalBox_ShowsItsLinkAsALink()
		{
			SignIn("RALERTS:2");
			string clicked = null, text = null;
			var oldHandler = PRIRONOR.TaskDialog.TaskDialog.LinkClicked;
			PRIRONOR.TaskDialog.TaskDialog.LinkClicked = (s, e) => clicked = e.Link.LinkData as string;
			var timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				var box = System.Windows.Forms.Application.OpenForms.OfType<PRIRONOR.TaskDialog.frmTaskDialog>().FirstOrDefault();
				var label = box?.Controls[0].Controls.OfType<System.Windows.Forms.LinkLabel>().FirstOrDefault(l => l.Links.Count > 0);
				if (label == null) return;
				timer.Stop();
				text = label.Text;
				Assert.False(label.UseMnemonic);
				typeof(System.Windows.Forms.LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(label, new object[] { new System.Windows.Forms.LinkLabelLinkClickedEventArgs(label.Links[0]) });
			};
			try
			{
				timer.Start();
				Assert.False(MTSettings.ACCOUNT_AccessPrompt(null, LoginFlags.AccessAlert, 3, 1, IsManual: true));   // modal: returns once the box closed
				Assert.StartsWith("To get rid of this and other restrictions", text);
				Assert.EndsWith("paid subscription plans", text);
				Assert.DoesNotContain("<A", text);
				Assert.StartsWith("SITELOGIN:", clicked);
			}
			finally { timer.Dispose(); PRIRONOR.TaskDialog.TaskDialog.LinkClicked = oldHandler; }
		}
	}
}
