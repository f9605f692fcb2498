using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.SettingsUI;
using PRIRONOR.Tests.Start;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Settings
{
	[Collection("WinForms")]
	public class SettingsTests : IDisposable
	{
		public void Dispose() => Vendor.Restore();

		[Fact]
		public void SettingsPage_AppliedValueIsReadBackAfterTheConfigIsReopened()
		{
			Vendor.SignIn("page");
			bool before = MTSettings.TRADE_DoubleClickBidAskToTrade;
			using (var page = new SettingsTradingGeneral())
			{
				var cb = page.Controls.OfType<CheckBox>().Single(X => X.Text == "Double-click on BID/ASK to open a trade ticket");
				cb.Checked = !before;
				Assert.True(page.IsDirty);
				Assert.True(page.Apply());
				Assert.False(page.IsDirty);
			}
			MTSettings.Save(true);
			MTSettings.ClearUserConfig();
			Assert.True(!before == MTSettings.TRADE_DoubleClickBidAskToTrade);
		}

		// the Headline Search window's auto-scroll units set to 150, its layout saved, are read back after the config is reopened
		[Fact]
		public void HeadlineSearchLayout_ScrollUnits150_IsReadBackAfterTheConfigIsReopened()
		{
			Vendor.SignIn("hsearch");
			string id = MTContentWindow.GenerateStoredID(typeof(HeadlineSearch), "*ALL*", 1);
			MTSettings.SaveFormSettings(id, new MTLayoutHeadlineSearch { BrowserAutoScrollUnits = 150 });
			MTSettings.Save(true);
			MTSettings.ClearUserConfig();
			Assert.Equal(150, ((MTLayoutHeadlineSearch)MTSettings.GetWindowSettings(id)).BrowserAutoScrollUnits);
		}

		// a new time frame's name typed a letter at a time on the Charts - Timeframes page is the name kept
		[Fact]
		public void TimeframesPage_NameTypedLetterByLetter_IsTheNameKept()
		{
			Vendor.SignIn("timeframes");
			using (var page = new SettingsChartsTimeframes())
			{
				typeof(SettingsChartsTimeframes).GetMethod("BtNew_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
				var name = (TextBox)typeof(SettingsChartsTimeframes).GetField("txtName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
				foreach (char c in "Midday") name.Text += c;
				Assert.True(page.Apply());
			}
			Assert.Equal("Midday", MTSettings.UserTimeFrames.Items.Single(X => X.ID == "USER1").Name);
		}

		// a copy of a user's paintbar saved under its own name is listed beside the original (its header names its own ID)
		[Fact]
		public void PaintbarCopy_SavedUnderItsName_IsListedBesideTheOriginal()
		{
			Vendor.SignIn("pbcopy");
			Directory.CreateDirectory(MTSettings.PaintbarDefPath);
			new ChartPaintbarDefinition { ID = "UPBAR", Name = "Up bar", Code = "if (Close[0] > Open[0]) SetColor(Color.Lime);\r\n" }.Save(false);
			MTSettings.CurrentApp.InitPaintbars();
			MTSettings.CurrentApp.InitPaintbarsWait();
			using (var editor = new PaintbarEditor())
			{
				typeof(PaintbarEditor).GetMethod("LoadDefinition", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { "COPY:UPBAR" });   // the list's Copy
				Assert.Equal("UPBAR_Copy", ((TextBox)typeof(PaintbarEditor).GetField("txtID", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor)).Text);
				typeof(PaintbarEditor).GetMethod("Save", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);
			}
			var ids = Indicator.AvailablePaintbars.Cast<PaintbarFileHeader>().Select(X => X.ID).ToList();
			Assert.Contains("UPBAR", ids);
			Assert.Contains("UPBAR_Copy", ids);
		}

		[Fact]
		public void TradingAccountsPage_RefusesTwoAccountsOfOneName()
		{
			Vendor.SignIn("accounts");
			var login = new TradeSettingsUser() { SiteID = "FEED", Username = "demo", Password = "demo123" };
			login.Accounts.Add(new TradeAccount() { AccountID = "DEMO1", Name = "Main" });
			login.Accounts.Add(new TradeAccount() { AccountID = "DEMO2", Name = "Second" });
			login.UpdateAccountLinks();
			MTSettings.TradeSites[login.NodeID] = login;

			using (var page = new SettingsTradingAccounts())
			{
				// The user renames the second account to the first one's name (the list's label edit).
				var lv = (ListView)typeof(SettingsTradingAccounts).GetField("lvAccounts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
				typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lv, new object[] { new LabelEditEventArgs(1, "main") });
				Assert.True(page.IsDirty);
				Assert.False(page.Apply());
				Assert.Contains("Two accounts are named", page.LastError);
			}
			Assert.Equal("Second", MTSettings.TradeSites[login.NodeID].Accounts[1].Name);
		}

		// a hotkey's quantity typed in the editor's tree and ended with Return is kept though the next value is clicked while that edit still ends (Mono ends it running the message loop, as a DOM's paints keep it), and what is typed in an edit box then shown is kept too
		[Fact]
		public void HotkeyEditorTree_NextValueClickedWhileAnEditEnds_KeepsWhatIsTyped()
		{
			using (var form = new Form())
			{
				var pan = new CommandPanel() { Width = 300 };
				form.Controls.Add(pan);
				pan.Populate(null, Newtonsoft.Json.Linq.JObject.Parse(@"{ ""Order"": { ""Quantity"": ""5"", ""LimitPrice"": ""Ask"" } }"));
				form.Show();
				TreeView tree = pan.Tree;
				TreeNode qty = tree.Nodes[0].Nodes[0], price = tree.Nodes[0].Nodes[1];
				Action<TreeNode> click = n => { foreach (var m in new[] { "OnMouseDown", "OnMouseUp" }) typeof(Control).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 20, n.Bounds.Y + 2, 0) }); };
				click(qty);
				var box = tree.Controls.OfType<TextBox>().Single();
				Action<string> typeAndReturn = s => { box.Text = s; typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) }); };
				tree.BeginInvoke((Action)(() => click(price)));     // the next value's click, taken by the loop the Return's end runs
				typeAndReturn("Quantity: 7");
				bool shown = box.Visible;
				if (shown) typeAndReturn("LimitPrice: Bid");
				Assert.Equal("Quantity: 7", qty.Text);
				Assert.True(!shown || price.Text == "LimitPrice: Bid");
			}
		}

		// a value pressed while the edit before it still ends (Mono ends it running the message loop, long while a DOM streams) opens once that edit has ended, so what is typed next goes into it
		[Fact]
		public void HotkeyEditorTree_ValuePressedWhileAnEditEnds_OpensOnceItHasEnded()
		{
			using (var form = new Form())
			{
				var pan = new CommandPanel() { Width = 300 };
				form.Controls.Add(pan);
				pan.Populate(null, Newtonsoft.Json.Linq.JObject.Parse(@"{ ""Order"": { ""Quantity"": ""5"", ""LimitPrice"": ""Ask"" } }"));
				form.Show();
				TreeView tree = pan.Tree;
				TreeNode qty = tree.Nodes[0].Nodes[0], price = tree.Nodes[0].Nodes[1];
				Action<TreeNode> press = n => typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 20, n.Bounds.Y + 2, 0) });
				press(qty);
				var box = tree.Controls.OfType<TextBox>().Single();
				box.Text = "Quantity: 7";
				tree.BeginInvoke((Action)(() => press(price)));     // the next value's press, taken by the loop the Return's end runs
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
				Assert.Equal("Quantity: 7", qty.Text);
				Assert.True(price.IsEditing && box.Visible);
			}
		}

		// a double click on a hotkey's row (which opens its editor) leaves the hotkey on, though the list flips the row's box with it
		[Fact]
		public void HotkeysPage_RowDoubleClicked_LeavesTheHotkeyOn()
		{
			Vendor.SignIn("hotkeys");
			using (var page = new SettingsTradingHotkeys())
			{
				var rec = new MTHotkeyRec(null, "Buy 5", Newtonsoft.Json.Linq.JObject.Parse(@"{ ""Command"": [ { ""Hotkey"": { ""Hotkey"": ""F5"" } } ] }"));
				MTSettings.Hotkeys.AddItem(rec, true);
				var lv = (ListView)typeof(SettingsTradingHotkeys).GetField("lvKeys", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
				// as the list takes a double click: its second press, the row's box flipped, the release
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lv, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 40, 10, 0) });
				lv.Items.Cast<ListViewItem>().Single(X => (string)X.Tag == rec.UniqueID).Checked = false;
				typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lv, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 40, 10, 0) });
				Assert.True(MTSettings.Hotkeys.GetItem(rec.UniqueID).Enabled);
			}
		}

		// Print on the Hotkeys page lays the list out and previews it page by page though no printer is installed
		[Fact]
		public void HotkeysPage_Print_IsPreviewedWithNoPrinter()
		{
			Vendor.SignIn("hkprint");
			using (var page = new SettingsTradingHotkeys())
			using (var doc = new C1.C1Preview.C1PrintDocument())
			{
				MTSettings.Hotkeys.AddItem(new MTHotkeyRec(null, "Buy 5", Newtonsoft.Json.Linq.JObject.Parse(@"{ ""Command"": [ { ""Hotkey"": { ""Hotkey"": ""F5"" } } ] }")), true);
				Assert.True(page.RenderPrintPreview(doc, null, CancellationToken.None));
				using (var preview = new MTPrintPreview(doc, null))
					Assert.Equal("Page 1 of 1", preview.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripLabel>().Single().Text);
			}
		}

		[Fact]
		public void Export_ThenImportIntoAFreshUserFolder()
		{
			Vendor.SignIn("export");
			MTSettings.TRADE_ErrorTooltipDuration = 123;
			string file = Path.Combine(Vendor.Root, "settings.CPTExport");
			// Saved first (the window's SAVEFIRST also saves the layout of the open windows), for this account.
			MTSettings.Save(true);
			Assert.True(MTSettings.Export(file, null, true, ExportContent.Settings, CancellationToken.None, showErrors: false));

			// The same account on a machine of its own: a fresh user folder.
			MTSettings.ClearUserConfig();
			Vendor.UseUserFolder("export-fresh");
			MTSettings.AccountCryptObj.CryptKey = MTSettings.AppAccount.AEK;
			Assert.NotEqual(123, MTSettings.TRADE_ErrorTooltipDuration);
			MTSettings.ClearUserConfig();

			Assert.True(MTSettings.Import(file, null, null, null, false, CancellationToken.None));
			Assert.Equal(123, MTSettings.TRADE_ErrorTooltipDuration);
		}

		// File > Import of an export that holds the window layout, in a fresh home, and Yes to close the program: its
		// shutdown (the open windows taken as the layout, then the exit's save) leaves the imported layout for the next start
		[Fact]
		public void ImportWindow_CloseNow_TheNextStartShowsTheImportedLayout()
		{
			var exported = ExportTheLayoutIntoAFreshHome("importlayout", out string file);
			var app = MTSettings.CurrentApp;
			SharedUIThread.Share();
			try
			{
				ImportInTheWindow(file, "Yes");
				Assert.True(PRIRONOR.Tests.Charts.SignedIn.Pump(() => app.InShutdown), "Yes closes the program");
				app.SaveLayout(true);                                    // the shutdown, then its exit
				if (!app.ExitSaveComplete) MTSettings.Save(true);
			}
			finally
			{
				SharedUIThread.End();
				foreach (string f in new[] { "_shutdownInitialRequest", "_checkUpdatesRestart" }) typeof(App).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, false);
				app.ExitSaveComplete = app.ShutdownFast = false;
				object queue = typeof(App).GetField("ActionQueue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app);
				queue.GetType().GetMethod("Clear").Invoke(queue, null);
			}
			MTSettings.ClearUserConfig();                                // the next start
			Assert.Equal(exported.Select(X => X.ClassType), MTSettings.CurrentLayout?.Select(X => X.ClassType));
		}

		/// <summary>A user's export of the settings with a layout of its own, and the same account signed in to a fresh home.</summary>
		static PRIRONOR.Config.MTConfigList<PRIRONOR.Config.MTLayoutBase> ExportTheLayoutIntoAFreshHome(string user, out string file)
		{
			Vendor.SignIn(user);
			PRIRONOR.Tests.Charts.SignedIn.AsAppStart();
			var exported = Program.CurrentApp.Layout_BuildInitial(new PRIRONOR.Config.MTConfigList<PRIRONOR.Config.MTLayoutBase>());
			MTSettings.CurrentLayout = exported;
			MTSettings.Save(true);
			file = Path.Combine(Vendor.Root, user + ".CPTExport");
			Assert.True(MTSettings.Export(file, null, true, ExportContent.Settings, CancellationToken.None, showErrors: false));
			MTSettings.ClearUserConfig();
			Vendor.UseUserFolder(user + "-fresh");
			MTSettings.AccountCryptObj.CryptKey = MTSettings.AppAccount.AEK;
			return exported;
		}

		/// <summary>File > Import of all that file holds, answer given when asked to close the program now (the import's window left closed).</summary>
		static void ImportInTheWindow(string file, string answer)
		{
			MTSettings.ShowImport(file);
			SettingsImport w = null;
			Assert.True(PRIRONOR.Tests.Charts.SignedIn.Pump(() => (w = MTSettings.CurrentSettingsImport)?.IsHandleCreated == true), "import window");
			bool answered = false;
			using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != w && f.Text == w.Text).ToList()) { box.Controls.OfType<Button>().Single(b => b.Text == answer).PerformClick(); answered = true; } };
				timer.Start();
				w.Controls.OfType<Button>().Single(b => b.Text == "Import").PerformClick();
				Assert.True(PRIRONOR.Tests.Charts.SignedIn.Pump(() => answered), "asked to close the program");
			}
			w.Close();
		}

		// File > Import of an export that holds the window layout, in a fresh home, and No to close the program now: the
		// action queue's timed save, whose turn comes within the minutes after, leaves the imported layout for the next start
		[Fact]
		public void Import_ThenTheTimedSave_LeavesTheImportedLayout()
		{
			var exported = ExportTheLayoutIntoAFreshHome("importtimed", out string file);
			var app = MTSettings.CurrentApp;
			var next = typeof(App).GetField("ActionQueueNextTimedAction", PRIRONOR.Tests.Charts.SignedIn.Any);
			var inStartup = typeof(App).GetField("_inStartup", PRIRONOR.Tests.Charts.SignedIn.Any);
			SharedUIThread.Share();
			try
			{
				ImportInTheWindow(file, "No");
				// the queue's turn (App.ActionQueueProcess) three minutes on, the program's start long done
				inStartup.SetValue(app, false);
				if ((long)next.GetValue(app) < DateTime.UtcNow.AddMinutes(3).Ticks)
					typeof(App).GetMethod("ActionQueueTimedAction", PRIRONOR.Tests.Charts.SignedIn.Any).Invoke(app, null);
			}
			finally
			{
				SharedUIThread.End();
				inStartup.SetValue(app, true);
				next.SetValue(app, 0L);
				typeof(App).GetField("shutdownBackupComplete", PRIRONOR.Tests.Charts.SignedIn.Any).SetValue(app, false);
				app.ExitSaveComplete = false;
			}
			MTSettings.ClearUserConfig();                                // the next start
			Assert.Equal(exported.Select(X => X.ClassType), MTSettings.CurrentLayout?.Select(X => X.ClassType));
		}

		// a stored layout whose chart still holds the TradeHideFilledTransArrows setting of older versions opens with that chart
		[Fact]
		public void StoredLayout_WithTheOldHideFilledArrowsSetting_OpensWithItsChart()
		{
			Vendor.SignIn("oldlayout");
			var layout = new LayoutConfig { CurrentLayout = new PRIRONOR.Config.MTConfigList<PRIRONOR.Config.MTLayoutBase> { new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = typeof(ChartWindowIntraday), ClassType = typeof(ChartWindowIntraday).FullName } } };
			string xml = layout.GetClear();
			int chart = xml.IndexOf('>', xml.IndexOf("<MTLayoutChart")) + 1;
			Assert.True(chart > 0, xml);
			xml = xml.Insert(chart, "<TradeHideFilledTransArrows>true</TradeHideFilledTransArrows>");
			string file = Path.Combine(Vendor.Root, "oldlayout.layout");
			PRIRONOR.Shared.MTFiles.SaveConfigFile(file, xml, MTSettings.AccountCryptObj);

			var opened = MTSettings.CurrentApp.LoadLayoutConfig(file);
			Assert.Equal("AAPL", opened?.CurrentLayout?.OfType<MTLayoutChart>().Single().Symbol.Symbol);
		}

		[Fact]
		public void UpdateCheck_OffersANewerFile_NotTheSameVersion()
		{
			Vendor.SignIn("updates");
			Version have = Indicator.Available.GetByClassName("Ind_ADX").CurrentVersion;
			Version newer = new Version(have.Major + 1, 0);
			Vendor.Get($"/admin/update?SFileName=Ind_ADX.ind&Version={have}");

			var check = new CheckUpdates();
			Assert.DoesNotContain(check.GetUpdateRecord().UpdateList, r => r.CFileName == "Ind_ADX.ind");

			Vendor.Get($"/admin/update?SFileName=Ind_ADX.ind&Version={newer}");
			var offered = check.GetUpdateRecord().UpdateList.Single(r => r.SFileName == "Ind_ADX.ind");
			Assert.Equal("Ind_ADX.ind", offered.CFileName);
			Assert.Equal(newer, offered.Ver);

			// a file flagged to come only when missing is offered while it is missing, not once it is there
			File.WriteAllText(Path.Combine(MTSettings.AppDataPath, "onlyifmissing_have.txt"), "x");
			string rec(string name) => $"<FileRec><ID>1</ID><SFileName>{name}</SFileName><CFilePath>APPDATA</CFilePath><CFileName>{name}</CFileName><UpdateCmd>UPDATE</UpdateCmd><FlagsXML>32</FlagsXML></FileRec>";
			var list = (PRIRONOR.Util.ServerShared.CheckUpdatesRec)typeof(CheckUpdates).GetMethod("ProcessUpdates", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(check, new object[] {
				"<?xml version=\"1.0\" encoding=\"utf-8\"?><CheckUpdatesRec><UpdateList>" + rec("onlyifmissing_have.txt") + rec("onlyifmissing_lack.txt") + "</UpdateList><DLURLs /></CheckUpdatesRec>" });
			Assert.Equal(new[] { "onlyifmissing_lack.txt" }, list.UpdateList.Select(r => r.CFileName));
		}

		// an update list of deletes alone, nothing in it to download, is applied once
		[Fact]
		public void UpdateDownload_NothingToDownload_AppliesTheListOnce()
		{
			Vendor.SignIn("nodownload");
			var check = new CheckUpdates { Auto = true };
			int applied = 0;
			check.StatusUpdate += (s, t) => { if (t == CheckUpdates.StatusType.ApplyUpdatesStarted) applied++; };
			var list = new List<PRIRONOR.Util.ServerShared.FileRec>();
			foreach (string name in new[] { "gone1.txt", "gone2.txt" }) list.Add(new PRIRONOR.Util.ServerShared.FileRec { UpdateCmd = "DEL", CFilePath = "APPDATA", CFileName = name });
			typeof(CheckUpdates).GetProperty("UpdateRecords").SetValue(check, new PRIRONOR.Util.ServerShared.CheckUpdatesRec { UpdateList = list });
			check.DownloadFiles();
			Assert.Equal(1, applied);
		}

		// of the stored windows used in the last week, those holding a symbol are the ones found for it
		[Fact]
		public void StoredWindowsWithASymbol_AreTheOnesHoldingIt()
		{
			Vendor.SignIn("withsymbol");
			string acme = MTContentWindow.GenerateStoredID(typeof(ChartWindowIntraday), "ACME", 1), globx = MTContentWindow.GenerateStoredID(typeof(ChartWindowIntraday), "GLOBX", 1);
			MTSettings.SaveFormSettings(acme, new MTLayoutChart { NodeID = acme, Symbol = new MTSymbol("ACME") });
			MTSettings.SaveFormSettings(globx, new MTLayoutChart { NodeID = globx, Symbol = new MTSymbol("GLOBX") });
			var found = MTSettings.GetWindowsWithIndexSymbol("ACME", DateTime.UtcNow.AddDays(-7), true);
			Assert.Contains(acme, found);
			Assert.DoesNotContain(globx, found);
		}

		// a hotkey value that is a lone double quote is kept as it is
		[Fact]
		public void HotkeyValue_ALoneQuote_IsKept()
		{
			Assert.Equal("\"", HotkeyEditor.GetExpression("Text: \"", true));
		}

		// a new free-plan user: the quiet update the sign-in starts brings the vendor's built-in scans into the app data, where the scan list reads them
		[Fact]
		public void QuietUpdate_BringsTheBuiltInScans_IntoTheScanList()
		{
			Vendor.SignIn("builtin");
			Assert.True(MTSettings.RestrictScansToBuiltIn);
			QuietUpdate();
			MTSettings.CurrentApp.InitPaintbars();                       // as the next start
			MTSettings.CurrentApp.InitPaintbarsWait();
			foreach (string id in new[] { "CPT_UpDay", "CPT_DownDay" })
			{
				var scan = Indicator.AvailablePaintbars.Cast<PaintbarFileHeader>().SingleOrDefault(p => p.ID == id);
				Assert.True(scan != null && scan.HasScanResult && !scan.HasErrors, id + ", listed for a free plan");
			}
		}

		static void QuietUpdate()
		{
			var applied = new ManualResetEvent(false);
			var check = new CheckUpdates { Auto = true };                // as App.DoQuietUpdate
			check.StatusUpdate += (s, t) => { if (t == CheckUpdates.StatusType.ApplyUpdatesFinished) applied.Set(); };
			check.Start();
			Assert.True(applied.WaitOne(30000), "updates applied");
		}

		// the quiet update also brings the candle patterns' texts (the charting part's documentation): from the next
		// start the chart's Patterns dialog lists every pattern, each text on its own row
		[Fact]
		public void QuietUpdate_BringsThePatternTexts_ThePatternsDialogListsThem()
		{
			Vendor.SignIn("patterns");
			QuietUpdate();
			CandlePatternDefinition.Patterns = null;                     // as the next start
			MTSettings.CurrentApp.InitPaintbars();
			MTSettings.CurrentApp.InitPaintbarsWait();
			PRIRONOR.Tests.Charts.SignedIn.AsAppStart();
			using (var dlg = new ChartPatternSelection(new CandlePatternSelection(), "DEFAULT"))
			{
				dlg.Show();
				var grid = (C1.Win.C1FlexGrid.C1FlexGridBase)typeof(ChartPatternSelection).GetField("Grid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
				Assert.True(PRIRONOR.Tests.Charts.SignedIn.Pump(() => grid.Rows.Count == 85), "the header and the 84 patterns: " + grid.Rows.Count);
				var hammer = CandlePatternDefinition.GetPatternDefinition("Hammer");
				Assert.StartsWith("Hammer - 1-candle bullish reversal", hammer.Description);
				Assert.DoesNotContain("\n", hammer.Description);
			}
		}

		private class Status : IStatusUpdate
		{
			public readonly ManualResetEvent Ended = new ManualResetEvent(false);
			public string Error;
			public int Progress { get; private set; }
			public string UpdateText { get; private set; }
			public void BeginDisplay() { }
			public void EndDisplay() => Ended.Set();
			public void HideDisplay() { }
			public void ShowDisplay() { }
			public void Update(string UpdateText = null, int? ProgressPercent = null, bool IsError = false)
			{
				if (IsError) Error = UpdateText;
			}
			public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None) { code(state); return true; }
			public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None) { code(state); return true; }
		}

		[Fact]
		public void SendLog_IsFoundAtTheVendor()
		{
			Vendor.SignIn("sendlog");
			Directory.CreateDirectory(Path.GetDirectoryName(MTSettings.LogFileName));
			File.WriteAllText(MTSettings.LogFileName, "a line of the log");

			var status = new Status();
			// MTSendLogFile is internal: its SendAsyncHTTP is called as the send-log window calls it.
			typeof(MTSettings).Assembly.GetType("PRIRONOR.MTSendLogFile").GetMethod("SendAsyncHTTP")
				.Invoke(null, new object[] { null, status, 4711L, "it froze", "Bug", ExportContent.Logs, CancellationToken.None, false });
			Assert.True(status.Ended.WaitOne(20000));
			Assert.Null(status.Error);

			string uploads = Path.Combine(Vendor.DataDir, "uploads");
			string sent = Directory.GetFiles(uploads, "*-4711-*.CPTExport").Single();
			Assert.Equal("it froze", File.ReadAllText(sent + ".comment.txt"));
			Assert.Contains(MTSettings.ImportFileEntries(sent), X => X.EndsWith(Path.GetFileName(MTSettings.LogFileName)));
		}

		// Colors > Edit Color Sets opens the colour sets at the chart's set; a colour of it changed there and applied is what the chart's set shows, and after the settings are read again
		[Fact]
		public void EditColorSets_OpensAtTheChartsSet_AppliedColourIsTheSets()
		{
			Vendor.SignIn("colors");
			PRIRONOR.Tests.Charts.SignedIn.AsAppStart();
			MTSettings.UserChartColorSets.Items.Add(new ChartColorSet() { NodeID = "OTHER", Name = "Other" });
			MTSettings.UserChartColorSets.Items.Add(new ChartColorSet() { NodeID = "MINE", Name = "Mine" });
			var chartColors = MTSettings.CurrentApp.GetChartColorSet("MINE");
			SharedUIThread.Share();
			SettingsWindow w = null;
			try
			{
				MTSettings.ShowSettingsWindow(typeof(SettingsChartsColors), "MINE");
				Assert.True(PRIRONOR.Tests.Charts.SignedIn.Pump(() => (w = MTSettings.CurrentSettingsWindow)?.IsHandleCreated == true, 20000));
				Func<Control, IEnumerable<Control>> all = null;
				all = c => c.Controls.Cast<Control>().SelectMany(X => all(X).Prepend(X));
				var grid = all(w).OfType<PropertyGrid>().Single();
				TypeDescriptor.GetProperties(grid.SelectedObject)["Back1"].SetValue(grid.SelectedObject, Color.Navy);
				all(w).OfType<Button>().Single(X => X.Text == "Apply").PerformClick();
				Assert.Equal(Color.Navy, chartColors.Back1);
				MTSettings.Save(true);
				MTSettings.ClearUserConfig();
				Assert.Equal(Color.Navy, MTSettings.CurrentApp.GetChartColorSet("MINE").Back1);
			}
			finally
			{
				w?.Close();
				SharedUIThread.End();
			}
		}
	}
}
