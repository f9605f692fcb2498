using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Tests.Charts;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Depth
{
	using PRIRONOR.Trading;
	using PRIRONOR.StoredData;

	[Collection("SData")]
	public class DepthTests : IDisposable
	{
		readonly SignedIn user = new SignedIn();
		readonly List<Form> wins = new List<Form>();
		public void Dispose()
		{
			foreach (var w in wins) w.Dispose();
			user.Dispose();
		}

		internal static object Get(object o, string name)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) return f.GetValue(o);
				var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (p != null) return p.GetValue(o);
			}
			throw new MissingMemberException(name);
		}

		static void Set(object o, string name, object value) =>
			o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

		DOMWindow Dom(string symbol)
		{
			var layout = new MTLayoutDOM { Symbol = new MTSymbol(symbol) };
			var w = new DOMWindow(layout); wins.Add(w);
			w.LayoutParams = layout;
			return w;
		}

		[Fact]
		public void DOMHist_SumsTradesIntoLadderRows_AndRegroupsOnANewStep()
		{
			var h = new DOMHist("AAPL");
			h.Add(10.00, 100); h.Add(10.02, 50); h.Add(10.05, 300); h.Add(9.99, 20); h.Add(10.05, 0); // no volume: ignored
			Assert.Equal(0, h.GetPriceVolume(10.00)); // no rows before the step is known
			h.TickInc = 0.05;
			Assert.Equal((150.0, 300.0, 20.0), (h.GetPriceVolume(10.01), h.GetPriceVolume(10.05), h.GetPriceVolume(9.95)));
			Assert.Equal((300.0, 470.0), (h.MaxVolume, h.TotalVolume));
			h.TickInc = 0.10;
			Assert.Equal((450.0, 20.0), (h.GetPriceVolume(10.00), h.GetPriceVolume(9.90)));
			h.Add(10.07, 30);
			Assert.Equal(480.0, h.GetPriceVolume(10.00));
		}

		// the ladder's rows: the book's sizes summed into price steps, bids highest first and asks lowest first
		[Fact]
		public void Ladder_RowsFromTheDepthRecord_AreSummedPerPriceStep()
		{
			var w = Dom("AAPL");
			w.PriceInc = 0.05m;
			var rec = new L2FullRecord("AAPL", 50, 10);
			var t = DateTime.UtcNow;
			rec.AddItem((int)L2RecordType.Bid, "b1", "ARCA", 100, 10.00, 1, t, 0, false, null, true);
			rec.AddItem((int)L2RecordType.Bid, "b2", "NSDQ", 200, 9.97, 1, t, 0, false, null, true);
			rec.AddItem((int)L2RecordType.Bid, "b3", "BATS", 300, 9.85, 1, t, 0, false, null, true);
			rec.AddItem((int)L2RecordType.Ask, "a1", "ARCA", 70, 10.05, 1, t, 0, false, null, true);
			rec.AddItem((int)L2RecordType.Ask, "a2", "EDGX", 90, 10.20, 1, t, 0, false, null, true);
			Set(w, "GotL2", rec);
			typeof(DOMWindow).GetMethod("_getDepthData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, null);

			var bids = (L2Element[])Get(w, "BidItems");
			var asks = (L2Element[])Get(w, "AskItems");
			Assert.Equal(new[] { (10.00, 100.0), (9.95, 200), (9.90, 0), (9.85, 300) }, bids.Select(b => (Math.Round(b.Price, 2), b.Size)));
			Assert.Equal(new[] { (10.05, 70.0), (10.10, 0), (10.15, 0), (10.20, 90) }, asks.Take(4).Select(a => (Math.Round(a.Price, 2), a.Size)));
			Assert.Equal((600.0, 160.0, 300.0), ((double)Get(w, "TotalBidSize"), (double)Get(w, "TotalAskSize"), (double)Get(w, "MaxBid")));
			Assert.Equal(10.05, (double)Get(w, "MinAskPrice"), 6);
		}

		static L2FullRecord Book(string symbol, params (string side, string mm, double size, double price)[] rows)
		{
			var rec = new L2FullRecord(symbol, 50, 10);
			int n = 0;
			foreach (var r in rows)
				rec.AddItem((int)(r.side == "B" ? L2RecordType.Bid : L2RecordType.Ask), r.side + n++, r.mm, r.size, r.price, 1, DateTime.UtcNow, 0, false, null, true);
			return rec;
		}

		static bool Pump(Func<bool> done, int ms = 5000)
		{
			for (var end = DateTime.UtcNow.AddMilliseconds(ms); !done() && DateTime.UtcNow < end; System.Threading.Thread.Sleep(10))
				Application.DoEvents();
			return done();
		}

		// Level II opened from a layout as the program opens one (its own thread; the columns are built once the
		// layout is loaded; an older layout's empty column view gets the default columns): the book as it comes
		// from the stream fills the market-maker grid, and the aggregate grid sums sizes and orders per price
		[Fact]
		public void LevelII_FromALayout_DepthRecord_FillsTheGridAndAggregatesPerPrice()
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("AAPL"), Type = typeof(LevelIIWindow), ClassType = typeof(LevelIIWindow).FullName, CurrentView = new PRIRONOR.ColumnView() };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(LevelIIWindow), null, true, null, layout));
			LevelIIWindow w = null;
			var grid = new Func<C1.Win.C1FlexGrid.C1FlexGrid>(() => (C1.Win.C1FlexGrid.C1FlexGrid)Get(w, "Grid"));
			Func<string[]> shown = () => (string[])w.Invoke((Func<string[]>)(() => grid().Cols.Cast<C1.Win.C1FlexGrid.Column>().Where(c => c.Visible).Select(c => c.Name).ToArray()));
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<LevelIIWindow>().FirstOrDefault())?.IsLoaded == true && shown().Contains("BID"), 20000), "columns on layout load");
			try
			{
				Assert.Contains("ASK", shown());
				var rec = Book("AAPL", ("B", "ARCA", 100, 10.00), ("B", "NSDQ", 200, 10.00), ("B", "BATS", 300, 9.99),
					("A", "EDGX", 70, 10.01), ("A", "ARCA", 90, 10.02), ("A", "NSDQ", 10, 10.02));
				w.Invoke((Action)(() => typeof(LevelIIWindow).GetMethod("Data_DepthChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { rec, EventArgs.Empty })));
				Assert.True(Pump(() => ((L2Element[])Get(w, "AggAskItems"))?.Length > 0));

				Assert.Equal(new[] { ("NSDQ", 10.00), ("ARCA", 10.00), ("BATS", 9.99) }, ((L2Element[])Get(w, "BidItems")).Select(b => (b.MMID, b.Price)));
				Assert.Equal(new[] { (10.00, 300.0, 2), (9.99, 300, 1) }, ((L2Element[])Get(w, "AggBidItems")).Select(b => (b.Price, b.Size, b.NumOrders)));
				Assert.Equal(new[] { (10.01, 70.0, 1), (10.02, 100, 2) }, ((L2Element[])Get(w, "AggAskItems")).Select(a => (a.Price, a.Size, a.NumOrders)));
				Assert.True(Pump(() => (int)w.Invoke((Func<int>)(() => grid().Rows.Count)) == 4)); // header + 3 rows
			}
			finally { w.Invoke((Action)w.Close); }
		}

		// Level II shared as text with the header row turned off: the book's rows still carry their data
		[Fact]
		public void LevelII_ShareTextWithoutHeaders_KeepsTheBookRows()
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("AAPL"), Type = typeof(LevelIIWindow), ClassType = typeof(LevelIIWindow).FullName, CurrentView = new PRIRONOR.ColumnView() };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(LevelIIWindow), null, true, null, layout));
			LevelIIWindow w = null;
			var grid = new Func<C1.Win.C1FlexGrid.C1FlexGrid>(() => (C1.Win.C1FlexGrid.C1FlexGrid)Get(w, "Grid"));
			Func<string[]> shown = () => (string[])w.Invoke((Func<string[]>)(() => grid().Cols.Cast<C1.Win.C1FlexGrid.Column>().Where(c => c.Visible).Select(c => c.Name).ToArray()));
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<LevelIIWindow>().FirstOrDefault())?.IsLoaded == true && shown().Contains("BID"), 20000), "columns on layout load");
			try
			{
				var rec = Book("AAPL", ("B", "ARCA", 100, 10.00), ("A", "EDGX", 70, 10.01));
				w.Invoke((Action)(() => typeof(LevelIIWindow).GetMethod("Data_DepthChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { rec, EventArgs.Empty })));
				Assert.True(Pump(() => ((L2Element[])Get(w, "AggAskItems"))?.Length > 0));

				var text = (string)w.Invoke((Func<string>)(() => w.GetShareText(new PRIRONOR.Shared.ShareAction { TextDelimiter = "\t", IsSetTextHeaders = false })));
				var rows = text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				Assert.Single(rows);
				Assert.Contains("ARCA", rows[0]);
				Assert.Contains("EDGX", rows[0]);
				Assert.Contains(10.01.ToString(MTSettings.PriceFormat, MTSettings.AppCulture), rows[0]);
			}
			finally { w.Invoke((Action)w.Close); }
		}

		// a Level II opened from a new layout, View tab, Display group: Colors lists the Level II schemes (the current one ticked)
		// and Show Grid Lines (which takes the book rows' lines off), Panels its panels, Columns the bid-side columns (MMID
		// unticked hides both sides), Options its six toggles; the layout holds no highlighting, so the window gets the default one
		[Fact]
		public void LevelII_FromANewLayout_FillsItsDisplayMenus_AndGetsTheDefaultHighlighting()
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("AAPL"), Type = typeof(LevelIIWindow), ClassType = typeof(LevelIIWindow).FullName, CurrentView = new PRIRONOR.ColumnView() };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(LevelIIWindow), null, true, null, layout));
			LevelIIWindow w = null;
			Func<string, C1.Win.C1Ribbon.RibbonMenu> menu = n => (C1.Win.C1Ribbon.RibbonMenu)Get(w, n);
			Func<string, string[]> items = n => (string[])w.Invoke((Func<string[]>)(() => { menu(n).DroppedDown = false; menu(n).DroppedDown = true;   // as it drops down, a ticked entry marked *
				return menu(n).Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Select(b => b.Text + (b.Pressed ? "*" : "")).ToArray(); }));
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<LevelIIWindow>().FirstOrDefault())?.IsLoaded == true && items("ribMenuOptions").Length > 0, 20000), "Display menus");
			try
			{
				Assert.Equal(("Level II Standard*", "Show Grid Lines*"), (items("ribColors").First(), items("ribColors").Last()));
				Func<int> lines = () => (int)w.Invoke((Func<int>)(() => { var b = ((C1.Win.C1FlexGrid.C1FlexGrid)Get(w, "Grid")).Styles["Level0"].Border;   // the book rows' lines
					return b.Style == C1.Win.C1FlexGrid.BorderStyleEnum.None ? 0 : b.Width; }));
				Assert.Equal(1, lines());
				w.Invoke((Action)(() => menu("ribColors").Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Last().PerformClick()));   // Show Grid Lines
				Assert.Equal(0, lines());
				Assert.Equal(("Level I Quote*", "Depth Graph*"), (items("ribMenuPanels")[1], items("ribMenuPanels")[4]));
				Assert.Equal(new[] { "Hide Odd Lots", "Round to Lot Size", "Show Open Orders*", "Show LULD*", "Show Display Size*", "Hide Ext. Hours NYSE" }, items("ribMenuOptions"));
				Assert.Equal(new[] { "Market Maker*", "Bid*", "Size*", "Orders", "Time", "Volume $", "Tick" }, items("ribMenuColumns"));
				var grid = (C1.Win.C1FlexGrid.C1FlexGrid)Get(w, "Grid");
				w.Invoke((Action)(() => menu("ribMenuColumns").Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().First(b => b.Name == "BIDMMID").PerformClick()));
				Assert.Equal((false, false), ((bool, bool))w.Invoke((Func<(bool, bool)>)(() => (grid.Cols["BIDMMID"].Visible, grid.Cols["ASKMMID"].Visible))));
				Assert.Equal(DataHighlightType.HighLow | DataHighlightType.High_DateTime | DataHighlightType.High_Last | DataHighlightType.High_Solid | DataHighlightType.Block_Solid, w.HighlightType);
			}
			finally { w.Invoke((Action)w.Close); }
		}

		// Colors lists a second Level II scheme of the default set: picking it recolours the book's levels, picking back restores them
		[Fact]
		public void LevelII_AnotherColourScheme_RecoloursTheBook()
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("AAPL"), Type = typeof(LevelIIWindow), ClassType = typeof(LevelIIWindow).FullName, CurrentView = new PRIRONOR.ColumnView() };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(LevelIIWindow), null, true, null, layout));
			LevelIIWindow w = null;
			Func<string, C1.Win.C1Ribbon.RibbonToggleButton> scheme = n => (C1.Win.C1Ribbon.RibbonToggleButton)w.Invoke((Func<object>)(() => { var m = (C1.Win.C1Ribbon.RibbonMenu)Get(w, "ribColors"); m.DroppedDown = true;
				return m.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().FirstOrDefault(b => b.Text == n); }));
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<LevelIIWindow>().FirstOrDefault())?.IsLoaded == true && scheme("Level II Standard") != null, 20000), "Colors menu");
			try
			{
				Func<System.Drawing.Color> level0 = () => (System.Drawing.Color)w.Invoke((Func<object>)(() => ((C1.Win.C1FlexGrid.C1FlexGrid)Get(w, "Grid")).Styles["Level0"].BackColor));
				w.Invoke((Action)scheme("Level II Pastel").PerformClick);
				Assert.Equal(System.Drawing.Color.LightYellow, level0());
				w.Invoke((Action)scheme("Level II Standard").PerformClick);
				Assert.Equal(System.Drawing.Color.Yellow, level0());
			}
			finally { w.Invoke((Action)w.Close); }
		}

		// Level II's book shows a level's price as it comes, with every digit the price format asks for (as the aggregate grid does)
		[Fact]
		public void LevelII_BookPrice_IsShownInFullPrecision()
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("AAPL"), Type = typeof(LevelIIWindow), ClassType = typeof(LevelIIWindow).FullName, CurrentView = new PRIRONOR.ColumnView() };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(LevelIIWindow), null, true, null, layout));
			LevelIIWindow w = null;
			var grid = new Func<C1.Win.C1FlexGrid.C1FlexGrid>(() => (C1.Win.C1FlexGrid.C1FlexGrid)Get(w, "Grid"));
			Func<string[]> shown = () => (string[])w.Invoke((Func<string[]>)(() => grid().Cols.Cast<C1.Win.C1FlexGrid.Column>().Where(c => c.Visible).Select(c => c.Name).ToArray()));
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<LevelIIWindow>().FirstOrDefault())?.IsLoaded == true && shown().Contains("BID"), 20000), "columns on layout load");
			try
			{
				var rec = Book("AAPL", ("B", "ARCA", 100, 65432.1235), ("A", "EDGX", 70, 65432.2345));
				w.Invoke((Action)(() => typeof(LevelIIWindow).GetMethod("Data_DepthChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { rec, EventArgs.Empty })));
				Assert.True(Pump(() => ((L2Element[])Get(w, "AggAskItems"))?.Length > 0 && (int)w.Invoke((Func<int>)(() => grid().Rows.Count)) == 2)); // header + 1 row

				Func<string, string> cellText = col => (string)w.Invoke((Func<string>)(() =>
				{
					using (var bmp = new System.Drawing.Bitmap(200, 40))
					using (var g = System.Drawing.Graphics.FromImage(bmp))
					{
						var e = new C1.Win.C1FlexGrid.OwnerDrawCellEventArgs(grid(), g, grid().Rows.Fixed, grid().Cols[col].Index, grid().Styles.Normal, new System.Drawing.Rectangle(0, 0, 200, 20), "", null);
						typeof(LevelIIWindow).GetMethod("Grid_OwnerDrawCell", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { grid(), e });
						return e.Text;
					}
				}));
				Assert.Equal(65432.1235.ToString(MTSettings.PriceFormat, MTSettings.AppCulture), cellText("BID"));
				Assert.Equal(65432.2345.ToString(MTSettings.PriceFormat, MTSettings.AppCulture), cellText("ASK"));
			}
			finally { w.Invoke((Action)w.Close); }
		}

		// Options' Hide Odd Lots on leaves the book's rows under a round lot out, off brings them back
		[Fact]
		public void LevelII_HideOddLots_HidesRowsUnderARoundLot_AndOffShowsThemAgain()
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("AAPL"), Type = typeof(LevelIIWindow), ClassType = typeof(LevelIIWindow).FullName, CurrentView = new PRIRONOR.ColumnView() };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(LevelIIWindow), null, true, null, layout));
			LevelIIWindow w = null;
			Func<C1.Win.C1Ribbon.RibbonToggleButton> hide = () => (C1.Win.C1Ribbon.RibbonToggleButton)w.Invoke((Func<object>)(() => { var m = (C1.Win.C1Ribbon.RibbonMenu)Get(w, "ribMenuOptions"); m.DroppedDown = true;
				return m.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().FirstOrDefault(b => b.Text == "Hide Odd Lots"); }));
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<LevelIIWindow>().FirstOrDefault())?.IsLoaded == true && hide() != null, 20000), "Options menu");
			try
			{
				var rec = Book("AAPL", ("B", "ARCA", 100, 10.00), ("B", "NSDQ", 50, 9.99), ("A", "EDGX", 70, 10.01), ("A", "ARCA", 300, 10.02));
				w.Invoke((Action)(() => typeof(LevelIIWindow).GetMethod("Data_DepthChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { rec, EventArgs.Empty })));
				Func<double[]> sizes = () => ((L2Element[])Get(w, "BidItems")).Concat((L2Element[])Get(w, "AskItems")).Select(e => e.Size).Where(x => x > 0).ToArray();
				Assert.True(Pump(() => sizes().Length == 4), "the book");
				w.Invoke((Action)hide().PerformClick);
				Assert.True(Pump(() => sizes().SequenceEqual(new[] { 100.0, 300 })), string.Join(",", sizes()));
				w.Invoke((Action)hide().PerformClick);
				Assert.True(Pump(() => sizes().Length == 4), string.Join(",", sizes()));
			}
			finally { w.Invoke((Action)w.Close); }
		}

		// the depth chart: cumulative bid size/value to the left of the mid, ask to the right
		[Fact]
		public void DepthChart_CurvesAreCumulativeSums()
		{
			var layout = new MTLayoutCustDepth { Symbol = new MTSymbol("AAPL") };
			var w = new DepthChartWindow(layout) { Size = new System.Drawing.Size(420, 300) }; wins.Add(w);
			w.LayoutParams = layout;
			var h = w.Handle;
			var view = Get(w, "View");
			view.GetType().GetMethod("RefreshData").Invoke(view, new object[] { Book("AAPL", ("B", "ARCA", 100, 10.00), ("B", "NSDQ", 200, 9.90), ("A", "EDGX", 50, 10.10), ("A", "ARCA", 150, 10.30)) });

			var pix = ((Array)Get(view, "PixVal")).Cast<object>().Select(v => ((bool)Get(v, "BidAsk"), (double)Get(v, "Size"), Math.Round((double)Get(v, "BaseValue"), 2))).ToArray();
			Assert.Equal((true, 300.0, 2980.0), pix[1]);                       // left edge: all bids, 100 x 10 + 200 x 9.90
			Assert.Equal((false, 200.0, 2050.0), pix[pix.Length - 2]);         // right edge: all asks
			Assert.Contains((true, 100.0, 1000.0), pix);                       // best bid alone
			Assert.Contains((false, 50.0, 505.0), pix);                        // best ask alone
		}

		// a quantity tab paints itself in its own shape: the clip region it sets while painting holds
		// its inside (an empty one leaves the tab blank from its next paint on)
		[Fact]
		public void QuantityTab_ClipRegionHoldsItsInside()
		{
			using (var tab = new PRIRONOR.Trading.TradeQTYButton { Text = "100", Size = new System.Drawing.Size(40, 18) })
			using (var bmp = new System.Drawing.Bitmap(40, 18))
			using (var g = System.Drawing.Graphics.FromImage(bmp))
			{
				typeof(Control).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, new object[] { new PaintEventArgs(g, tab.ClientRectangle) });
				var clip = new System.Drawing.Region(tab.ClientRectangle); // the next paint's clip: its area within the region
				clip.Intersect(tab.Region);
				Assert.True(clip.IsVisible(20, 9));
			}
		}

		// a DOM opened with no symbol (Global_DOM without symbols) opens, shows and takes a trade
		// account without missing its symbol
		[Fact]
		public void EmptyDOM_OpensWithoutErrors()
		{
			var errors = new List<string>();
			// (the overlay's paint fails here alike with a symbol: not this job)
			MTError.OnErrorHandler onError = e => { if (e.Exception is NullReferenceException && !e.Exception.StackTrace.Contains("OverlayPaint")) lock (errors) errors.Add(e.Exception.StackTrace.Split('\n').FirstOrDefault()); };
			MTError.OnError += onError;
			try
			{
				var layout = new MTLayoutDOM();
				var w = new DOMWindow(layout); wins.Add(w);
				w.LayoutParams = layout;
				w.Show();
				w.AccountKey = "FEED:DEMO1";
				for (var end = DateTime.UtcNow.AddSeconds(2); DateTime.UtcNow < end; System.Threading.Thread.Sleep(20)) Application.DoEvents();
			}
			finally { MTError.OnError -= onError; }
			Assert.Empty(errors);
		}

		// a letter typed onto a DOM opens its "New ... Symbol" box; a second letter lists the symbols
		// of the window's lookup source that hold the typed text, and Return on a row picks it
		[Fact]
		public void TypedSymbolBox_ListsTheWindowsLookupSymbols()
		{
			var list = PRIRONOR.Shared.LookupSymbols.LookupList[(int)PRIRONOR.Shared.LookupSymbols.Source.Default];
			lock (PRIRONOR.Shared.LookupSymbols.LookupList) { list.Clear(); list.Add(new PRIRONOR.Shared.LookupSymbols.SymbolItem("ACME", "NYSE", "Acme Corp")); }
			var w = Dom("SPY");
			w.LookupSource = PRIRONOR.Shared.LookupSymbols.Source.Default;
			w.Show();
			typeof(DOMWindow).GetMethod("ShowTypedSymbol", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { "A" });
			var sel = Application.OpenForms.OfType<TextEntrySelector>().Single(); wins.Add(sel);
			var box = sel.Controls.OfType<TextBox>().Single();
			Assert.True(SignedIn.Pump(() => box.Focused));
			box.AppendText("C");
			var popup = (box as PRIRONOR.MTLookup.MTSymbolTextBox)?.popup;
			Assert.True(popup?.PopupShowing == true, "no list under the box");
			Assert.Equal("ACME", popup.AutoList.GetItemText(0, 0));
			popup.MoveDown();
			typeof(Control).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { Keys.Enter });    // Return on the row
			Assert.Equal("ACME", box.Text);
			lock (PRIRONOR.Shared.LookupSymbols.LookupList) list.Clear();
		}

		// a plan that limits the DOM to some symbols: a layout with another symbol opens on **NA**
		[Theory]
		[InlineData("SPY", "SPY")]
		[InlineData("AAPL", "**NA**")]
		public void RestrictedDOMSymbol_BecomesNA(string symbol, string shown)
		{
			var oldCrypt = MTConfigRecBase.CryptoObj;
			MTConfigRecBase.CryptoObj = new CryptoCLEAR();
			MTSettings.AppAccount.Password = "pw";
			try
			{
				// the flags the server gave at sign-in, as the account restores them: DOM limited to SPY
				MTSettings.AppAccount.FlagsCrypt = "RDOM:1:SPY";
				Assert.Equal("SPY", MTSettings.ACCOUNT_RestrictDOMSymbols);
				var w = Dom(symbol);
				Assert.Equal(shown, w.StrSymbol);
			}
			finally
			{
				MTSettings.AppAccount.FlagsCrypt = "";
				MTSettings.AppAccount.Password = null;
				MTConfigRecBase.CryptoObj = oldCrypt;
			}
			Assert.Null(MTSettings.ACCOUNT_RestrictDOMSymbols);
		}

		// a capsule pegged to the bid with an offset takes the pegged price on the ladder's steps: a bid of
		// 10.00 plus 0.03 on a ladder of 0.05 is 10.05
		[Fact]
		public void PeggedCapsule_TakesThePeggedPriceOnTheLadderStep()
		{
			var w = Dom("AAPL");
			w.PriceInc = 0.05m;
			Set(w, "lastSymData", new SymbolData("AAPL") { Bid = 10.00, Ask = 10.10, Last = 10.05 });
			var cap = new TradeCapsule { OrderType = OrderType.Limit, Peg = PricePegMode.Offset, OffsetPeg = PricePegMode.Bid, PegOffsetAmount = 0.03 };
			((List<TradeCapsule>)Get(Get(w, "VTR"), "TradeCapsuleList")).Add(cap);
			typeof(DOMWindow).GetMethod("UpdatePeggedCapsules", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, null);
			Assert.Equal(10.05, cap.Price, 6);
		}

		// a capsule's order type changed from its menu before the symbol's first quote takes the new type
		[Fact]
		public void CapsuleTypeChange_BeforeTheFirstQuote_IsApplied()
		{
			var w = Dom("AAPL");
			var cap = (TradeCapsule)typeof(DOMWindow).GetMethod("CreateNewTradeCapsule", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { 10m, true, OrderType.Limit, false, false, PricePegMode.None, null });
			Assert.True((bool)typeof(DOMWindow).GetMethod("UpdateCapsuleOrderType", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { cap, OrderType.StopMarket, false }));
			Assert.Equal(OrderType.StopMarket, cap.OrderType);
		}

		// a capsule of a broker order the ladder no longer lists gives no order to send: submitting it is refused, not thrown
		[Fact]
		public void SubmitOrder_CapsuleWithNoOrderToBuild_IsRefused()
		{
			var w = Dom("AAPL");
			typeof(PRIRONOR.Trading.TradeWindowBase).GetField("_account", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(w, new TradeAccount { AccountID = "A" });
			var cap = new TradeCapsule { TheTransaction = new MTTradeTransaction("S", "A") { Symbol = "AAPL", OrderID = "1", Action = OrderAction.Buy, OrderType = OrderType.Limit, LimitPrice = 10, QTY = 100 } };
			Assert.False((bool)typeof(DOMWindow).GetMethod("SubmitOrder", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, new object[] { cap, null }));
		}

		// a short option position dropped on a Level II with trading on gives an order to buy it back, a long one to sell it
		[Theory]
		[InlineData(-2, OrderAction.BuyClose)]
		[InlineData(2, OrderAction.SellClose)]
		public void LevelII_DroppedOptionPosition_IsClosed(double qty, OrderAction want)
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("ACME") };
			var w = new LevelIIWindow(layout); wins.Add(w);
			w.LayoutParams = layout;
			Set(w, "_tradingEnabled", true);
			var data = new DataObject("PRIRONOR.TradePositions", new List<MTTradePosition> { new MTTradePosition("S", "A") { Symbol = "ACME", QTY = qty, IsShort = qty < 0, SymbolType = PRIRONOR.Shared.SymbolType.Option } });
			typeof(LevelIIWindow).GetMethod("Window_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { w, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
			Assert.Equal((want, 2m), (w.CurrentOrder.GetLeg(0).Action, w.CurrentOrder.GetLeg(0).Quantity));
		}

		// a working market-stop order is shown on its side twice, at its limit and at its stop, and each row keeps its place on the next pass
		[Fact]
		public void LevelII_MarketStopOrder_ShowsItsStopRowToo()
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("ACME") };
			var w = new LevelIIWindow(layout); wins.Add(w);
			w.LayoutParams = layout;
			var trans = new MTTradeTransactions();
			trans.AddItem(new MTTradeTransaction("S", "A") { Symbol = "ACME", OrderID = "1", Action = OrderAction.Buy, OrderType = OrderType.Market_Stop, StatusID = OrderStatus.Open, LimitPrice = 10, StopPrice = 10.5, QTY = 100, RemainingQTY = 100 }, false);
			Set(w, "_currentTransactions", trans);
			var populate = typeof(LevelIIWindow).GetMethod("_tradePopulateAccountData", BindingFlags.Instance | BindingFlags.NonPublic);
			object[] first = null;
			for (int i = 0; i < 2; i++)
			{
				Set(w, "_changedTransactionsAll", 1);
				populate.Invoke(w, null);
				var rows = ((System.Collections.IList)Get(w, "TransBid")).Cast<object>().ToArray();
				Assert.Equal(new[] { (10.5, OrderType.StopMarket), (10.0, OrderType.Limit) }, rows.Select(r => ((double)Get(r, "Price"), (OrderType)Get(r, "Type"))));
				Assert.Equal(first = first ?? rows, rows);   // each row updated in place
			}
		}
	}
}


namespace PRIRONOR.Tests.Depth
{
	using PRIRONOR.Tests.Streams;
	using PRIRONOR.Trading;
	using PRIRONOR.StoredData;

	/// <summary>The DOM ladder on the stand-in feed and broker, signed in as the streams tests sign in.</summary>
	[Collection("SData")]
	public class DomOrderTests : IClassFixture<FeedFixture>
	{
		readonly FeedFixture feed;
		public DomOrderTests(FeedFixture feed)
		{
			this.feed = feed;
			PRIRONOR.RegWin.RegWinManager.App = new PRIRONOR.Tests.RegWin.FakeApp();
			new PRIRONOR.RegWin.RegWinManager();
		}

		static object Get(object o, string name) => DepthTests.Get(o, name);

		static bool Pump(Func<bool> done, int ms = 10000)
		{
			for (var end = DateTime.UtcNow.AddMilliseconds(ms); !done() && DateTime.UtcNow < end; System.Threading.Thread.Sleep(20))
				Application.DoEvents();
			return done();
		}

		static void Raise(Control c, string on, EventArgs e) =>
			typeof(Control).GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });

		static readonly System.Reflection.FieldInfo sdata = typeof(App).GetField("SDATA", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>The feed's demo trade account, with windows subscribing through the feed's store (as App's start opens it) and the data site signed in; oldStore is the store it replaced.</summary>
		TradeAccount FeedAccount(out object oldStore)
		{
			var login = MTSettings.TradeSites.Values.FirstOrDefault(u => u.SiteID == "FEED");
			if (login == null)
			{
				login = new TradeSettingsUser { SiteID = "FEED", Username = "demo", Password = "demo123" };
				login.Accounts.Add(new TradeAccount { Parent = login, AccountID = "DEMO1" });
				MTSettings.TradeSites.Add(login);
			}
			oldStore = sdata.GetValue(MTSettings.CurrentApp);
			sdata.SetValue(MTSettings.CurrentApp, feed.Store);
			var feedStreamer = feed.Sys.GetStreamer("FEED", new SiteSettingsUser { NodeID = "FEED", Username = "demo", Password = "demo123" }); // the data site's sign-in
			Assert.True(FeedFixture.WaitUntil(() => feedStreamer.State == PRIRONOR.Shared.StreamerStates.IdleOrStreaming));
			return login.Accounts[0];
		}

		// Level II opened from a layout lists the sources serving depth; a quote shown, then a symbol with none: no NBBO row is left from the other
		[Fact]
		public void LevelII_ListsItsSources_AndANewSymbolClearsTheQuote()
		{
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("ACME"), StreamerID = "YAHOO", Type = typeof(LevelIIWindow), ClassType = typeof(LevelIIWindow).FullName, CurrentView = new PRIRONOR.ColumnView() };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(LevelIIWindow), null, true, null, layout));
			LevelIIWindow w = null;
			Func<int> sources = () => (int)w.Invoke((Func<int>)(() => ((C1.Win.C1Ribbon.RibbonComboBox)Get(w, "ribCmbSource")).Items.Count));
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<LevelIIWindow>().FirstOrDefault())?.IsLoaded == true && sources() > 0, 20000), "sources listed");
			try
			{
				Assert.True(Pump(() => (double)Get(w, "L1Bid") > 0, 20000), "ACME's quote");
				w.Invoke((Action)(() => w.Symbol = new MTSymbol("ZZZQ")));
				Assert.Equal(0d, (double)Get(w, "L1Bid"));
				Assert.Equal(0d, (double)Get(w, "L1Ask"));
			}
			finally { w.Invoke((Action)w.Close); SharedUIThread.End(); }
		}

		// the first-run layout's Blue Raw Data window (its own thread, as the program opens it) takes the Blue group's symbols
		// and lists that symbol's data; with Highlighting > Solid Bid/Ask ticked, its layout opens a window Blue and ticked
		[Fact]
		public void RawData_LinkedBlue_FollowsTheGroup_AndItsLayoutKeepsBlueAndSolidBidAsk()
		{
			var type = typeof(RawDataWindowBase).Assembly.GetType("PRIRONOR.RawDataWindow");
			var layout = new MTLayoutRawData { Symbol = new MTSymbol("SymbolLink:Blue"), SymbolLinkColor = MTLinkColor.Blue, Type = type, ClassType = type.FullName };
			var oldStore = sdata.GetValue(MTSettings.CurrentApp);
			sdata.SetValue(MTSettings.CurrentApp, feed.Store);      // the store App's start opens
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(type, null, true, null, layout));
			RawDataWindowBase w = null;
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<RawDataWindowBase>().FirstOrDefault(x => x.GetType() == type))?.IsLoaded == true, 20000));
			try
			{
				foreach (var sym in new[] { "ACME", "GLOBX" })
				{
					MTSettings.SymbolLinkMgr.SetGroupSymbol(MTLinkColor.Blue, new MTSymbol(sym));
					Assert.True(Pump(() => w.StrSymbol == sym && (Get(w, "symData") as PRIRONOR.StoredData.SymbolData)?.Symbol == sym), $"{sym}: {w.StrSymbol}");
				}
				var saved = (MTLayoutBase)w.Invoke((Func<MTLayoutBase>)(() => { ((C1.Win.C1Ribbon.RibbonCheckBox)Get(w, "ribCbSolidBidAsk")).Checked = true;
					typeof(RawDataWindowBase).GetMethod("ribHighlight_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, EventArgs.Empty });
					return w.LayoutParams; }));
				Assert.Equal("SymbolLink:Blue", saved.StrSymbol);
				using (var again = (RawDataWindowBase)Activator.CreateInstance(type, saved))
					Assert.Equal((MTLinkColor.Blue, true), (again.SymbolLinkColor, again.Grid.HighlightSolidBidAsk));
			}
			finally { w.Invoke((Action)w.Close); SharedUIThread.End(); sdata.SetValue(MTSettings.CurrentApp, oldStore); }
		}

		// the bottom bar as the user meets it: its buttons are not covered, a quantity tab sets the order
		// quantity, the Market type button sets the order type
		[Fact]
		public void BottomBar_ButtonsUncovered_QuantityTabAndMarketButtonTakeEffect()
		{
			var account = FeedAccount(out var oldStore);
			var layout = new MTLayoutDOM { Symbol = new MTSymbol("ACME"), StreamerID = "FEED", AccountKey = account.AccountKey };
			var w = new DOMWindow(layout) { Size = new System.Drawing.Size(300, 700), StartPosition = FormStartPosition.Manual, Location = System.Drawing.Point.Empty };
			try
			{
				w.LayoutParams = layout;
				w.Show();
				Assert.True(Pump(() => (Get(w, "lastSymData") as SymbolData)?.Ask > 0 && w.Account?.AccountKey == account.AccountKey), $"{w.Account?.AccountKey} {(Get(w, "lastSymData") as SymbolData)?.Ask}");
				// a button is not covered: it is the topmost control at its own centre
				// (Reverse and Flatten show as the account's preferences say; their place is checked all the same)
				void Uncovered(string name)
				{
					var bt = (Control)Get(w, name);
					var at = w.PointToClient(bt.PointToScreen(new System.Drawing.Point(bt.Width / 2, bt.Height / 2)));
					Assert.Same(bt, w.GetChildAtPoint(at, GetChildAtPointSkip.None) is Control c ? Deepest(c, w, at) : null);
				}
				foreach (var name in new[] { "btBuy", "btSell", "btCancelAll" }) Uncovered(name);
				var tabs = (System.Collections.IList)Get(Get(w, "qtyPanel"), "tabs");
				var tab100 = tabs.Cast<Control>().First(t => t.Text == "100");
				Raise(tab100, "OnClick", EventArgs.Empty);
				var market = ((System.Collections.Generic.Dictionary<OrderType, CheckBox>)Get(Get(w, "orderTypePanel"), "typeButtons"))[OrderType.Market];
				Raise(market, "OnClick", EventArgs.Empty);
				Assert.Equal(OrderType.Market, (OrderType)Get(w, "CurrentOrderType"));
				Assert.Equal(100, (double)Get(w, "TheQty"));
				Uncovered("btReverse");
				Uncovered("btFlatten");
			}
			finally
			{
				w.Close();
				sdata.SetValue(MTSettings.CurrentApp, oldStore);
			}
		}

		// a quantity tab, then BUY (a market capsule at the quick buttons' default) confirmed, buys that
		// quantity at the broker; the Reverse and Flatten buttons the account shows turn the position
		// to a short of it and back to none
		[Fact]
		public void MarketBuy_Reverse_Flatten_ReachTheBroker()
		{
			var account = FeedAccount(out var oldStore);
			var (confirm, frConfirm, freq, notice) = (MTSettings.TRADE_ConfirmSubmit, MTSettings.TRADE_ConfirmFlattenReverse, MTSettings.TradingAuthFreq, MTSettings.TRADE_ShowSuccessSubmit);
			MTSettings.TRADE_ConfirmSubmit = MTSettings.TRADE_ConfirmFlattenReverse = MTSettings.TRADE_ShowSuccessSubmit = false;
			MTSettings.TradingAuthFreq = SecurityAuthFreq.PerSessionPerAccount;
			TradingAuthPrompt.ClearAuth(null);
			// rows of 0.25 (as the Inc box gives): the feed's replay moves the last price by up to a dollar a second, past a ladder of cents
			bool hadInc = MTSettings.DOMSymbolPriceInc.TryGetValue("ACME", out var oldInc);
			MTSettings.DOMSymbolPriceInc.AddIfNotExistsElseUpdate("ACME", 0.25m);
			var layout = new MTLayoutDOM { Symbol = new MTSymbol("ACME"), StreamerID = "FEED", AccountKey = account.AccountKey };
			var w = new DOMWindow(layout) { Size = new System.Drawing.Size(500, 700), StartPosition = FormStartPosition.Manual, Location = System.Drawing.Point.Empty };
			var timer = new Timer { Interval = 50 }; // answers the trading password prompt with the app password
			timer.Tick += (s, a) =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					if (f.Controls.Find("txtPassword", true).FirstOrDefault() is Control box && box.Text == "")
					{ box.Text = FeedFixture.AppPassword; ((Button)f.Controls.Find("btOK", true)[0]).PerformClick(); }
			};
			try
			{
				w.LayoutParams = layout;
				w.Show();
				timer.Start();
				var grid = (BaseGrid)Get(w, "Grid");
				Assert.True(Pump(() => (Get(w, "lastSymData") as SymbolData)?.Ask > 0 && w.Account?.AccountKey == account.AccountKey && (double)Get(w, "TopRowPrice") > 0));
				Func<double> position = () => MTTradeManager.Current.GetPositions(account.AccountKey).Items.ToList().Where(p => p.Symbol == "ACME").Sum(p => p.QTY);
				double before = position();
				var tabs = (System.Collections.IList)Get(Get(w, "qtyPanel"), "tabs");
				Raise(tabs.Cast<Control>().First(t => t.Text == "100"), "OnClick", EventArgs.Empty);
				Raise((Control)Get(w, "btBuy"), "OnClick", EventArgs.Empty);
				var cap = ((List<TradeCapsule>)Get(Get(w, "VTR"), "TradeCapsuleList")).Single();
				Assert.Equal((OrderType.Market, 100d), (cap.OrderType, cap.Qty));
				// it sits at the last price, which the feed moves several times a second: the ladder is
				// brought to it (as its off-ladder arrow does) and painted until a paint draws it; the
				// grid paints nothing over the cell the DOM drew it in; then the mouse is put on the pill
				// where a paint drew it until its buttons show (a price that moves during the paint
				// leaves the pill a row from its price, and no buttons)
				var center = typeof(DOMWindow).GetMethod("CenterPrices", BindingFlags.Instance | BindingFlags.NonPublic);
				Func<System.Drawing.Bitmap> paint = () =>
				{
					cap.RPill = System.Drawing.Rectangle.Empty;   // set again by a paint that draws it
					var bm = new System.Drawing.Bitmap(grid.Width, grid.Height);
					grid.DrawToBitmap(bm, new System.Drawing.Rectangle(System.Drawing.Point.Empty, grid.Size));
					// a pill drawn in a row the grid cuts off is brought to the centre as one not drawn
					if (cap.TopInDOM && cap.RPill.Width > 0 && new System.Drawing.Rectangle(System.Drawing.Point.Empty, bm.Size).Contains(cap.RPill.X + 4, cap.RPill.Y + cap.RPill.Height / 2)) return bm;
					bm.Dispose();
					center.Invoke(w, new object[] { cap.PositionPrice });
					return null;
				};
				bool drawn = false, shown = false;   // Pump asks once more when done
				Assert.True(Pump(() => { if (drawn) return true; using (var bm = paint()) return drawn = bm?.GetPixel(cap.RPill.X + 4, cap.RPill.Y + cap.RPill.Height / 2).ToArgb() is int c && c != System.Drawing.Color.White.ToArgb(); }, 20000), "the pill");
				Control confirmBt = null;
				Assert.True(Pump(() =>
				{
					if (shown) return true;
					using (var bm = paint()) if (bm == null) return false;
					var pt = new System.Drawing.Point(cap.RPill.X + cap.RPill.Width / 2, cap.RPill.Y + cap.RPill.Height / 2);
					Cursor.Position = grid.PointToScreen(pt);
					Raise(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
					return shown = (confirmBt = (Control)Get(w, "btConfirm"))?.Visible == true && confirmBt.Tag == cap;
				}, 20000), "its buttons");
				Raise(confirmBt, "OnClick", EventArgs.Empty);
				Assert.True(Pump(() => position() == before + 100, 20000), $"{position()}");
				foreach (var (name, after) in new[] { ("btReverse", -before - 100), ("btFlatten", 0d) })
				{
					var bt = (Control)Get(w, name);
					Assert.True(bt.Visible, name);
					Raise(bt, "OnClick", EventArgs.Empty);
					Assert.True(Pump(() => position() == after, 20000), $"{name}: {position()}");
				}
			}
			finally
			{
				timer.Dispose();
				w.Close();
				sdata.SetValue(MTSettings.CurrentApp, oldStore);
				MTSettings.TRADE_ConfirmSubmit = confirm;
				MTSettings.TRADE_ConfirmFlattenReverse = frConfirm;
				MTSettings.TradingAuthFreq = freq;
				MTSettings.TRADE_ShowSuccessSubmit = notice;
				TradingAuthPrompt.ClearAuth(null);
				if (hadInc) MTSettings.DOMSymbolPriceInc["ACME"] = oldInc; else MTSettings.DOMSymbolPriceInc.Remove("ACME");
			}
		}

		// a hotkey's order in a DOM is staged on its ladder, to be placed with a click
		[Fact]
		public void HotkeyOrder_IsStagedOnTheLadder()
		{
			var account = FeedAccount(out var oldStore);
			PRIRONOR.Tests.Trading.TicketTests.GrantHotkeys();
			var layout = new MTLayoutDOM { Symbol = new MTSymbol("ACME"), StreamerID = "FEED", AccountKey = account.AccountKey };
			var w = new DOMWindow(layout);
			try
			{
				w.LayoutParams = layout;
				w.Show();
				Assert.True(Pump(() => w.Account?.AccountKey == account.AccountKey));
				Assert.Null(w.JSONPaste(@"{ ""Command"": [ { ""Order"": { ""Send"": false, ""Legs"": [ { ""Action"": ""Buy"", ""OrderType"": ""Market"", ""Quantity"": ""5"" } ] } } ] }", false, false, "hk-dom"));
				Assert.True(Pump(() => Get(w, "JSONPasteTempSavedOrder") is Order o && (o.GetLeg(0).Action, o.GetLeg(0).OrderType, o.GetLeg(0).Quantity) == (OrderAction.Buy, OrderType.Market, 5m)));
			}
			finally
			{
				w.Close();
				sdata.SetValue(MTSettings.CurrentApp, oldStore);
			}
		}

		// a hotkey's Sell order staged in a DOM is placed by a click in the ask column, selling at that row's price
		[Fact]
		public void HotkeySell_StagedInTheDOM_IsPlacedByAClickInTheAskColumn()
		{
			var account = FeedAccount(out var oldStore);
			PRIRONOR.Tests.Trading.TicketTests.GrantHotkeys();
			var layout = new MTLayoutDOM { Symbol = new MTSymbol("ACME"), StreamerID = "FEED", AccountKey = account.AccountKey };
			var w = new DOMWindow(layout) { Size = new System.Drawing.Size(500, 700), StartPosition = FormStartPosition.Manual, Location = System.Drawing.Point.Empty };
			try
			{
				w.LayoutParams = layout;
				w.Show();
				var grid = (BaseGrid)Get(w, "Grid");
				Assert.True(Pump(() => (Get(w, "lastSymData") as SymbolData)?.Ask > 0 && w.Account?.AccountKey == account.AccountKey && (double)Get(w, "TopRowPrice") > 0));
				double price = Math.Round(((SymbolData)Get(w, "lastSymData")).Ask + 2, 2);
				int row = 1 + (int)Math.Round(((double)Get(w, "TopRowPrice") - price) / (double)(decimal)Get(w, "PriceInc"));
				grid.ScrollPosition = new System.Drawing.Point(grid.ScrollPosition.X, (2 - row) * grid.RowHeight);
				var pt = new System.Drawing.Point(grid.Cols["ASKS"].Left + 3, 2 * grid.RowHeight + grid.RowHeight / 2);
				Cursor.Position = grid.PointToScreen(pt);
				Assert.Null(w.JSONPaste(@"{ ""Command"": [ { ""Order"": { ""Send"": false, ""Legs"": [ { ""Action"": ""Sell"", ""OrderType"": ""Limit"", ""Quantity"": ""4"", ""LimitPrice"": ""bid+0.5"" } ] } } ] }", false, false, "hk-sell"));
				Assert.True(Pump(() => Get(w, "JSONPasteTempSavedOrder") != null));
				var e = new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0);
				Raise(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
				Raise(grid, "OnMouseDown", e);
				Raise(grid, "OnMouseUp", e);
				Raise(grid, "OnMouseClick", e);
				var caps = (List<TradeCapsule>)Get(Get(w, "VTR"), "TradeCapsuleList");
				Assert.True(Pump(() => caps.Count == 1), "placed");
				Assert.Equal((false, 4d), (caps[0].BuySide, caps[0].Qty));   // a sell (named by the position held, as the ladder's own)
				Assert.Equal(price, caps[0].Price, 6);
			}
			finally
			{
				w.Close();
				sdata.SetValue(MTSettings.CurrentApp, oldStore);
			}
		}

		// a saved order of one limit leg of 10, and a Level II of ACME on the stand-in feed's account opened from its layout
		// (trading on in it when said)
		LevelIIWindow LevelIIWithSavedOrder(string id, OrderAction side, string limit, bool tradeEnabled, out MTHotkeyRec rec, out object oldStore)
		{
			var account = FeedAccount(out oldStore);
			PRIRONOR.Tests.Trading.TicketTests.GrantHotkeys();
			rec = new MTHotkeyRec(id, "HS", Newtonsoft.Json.Linq.JObject.Parse(@"{ ""Command"": { ""Order"": { ""Send"": ""true"", ""Drop"": ""false"",
				""Legs"": [ { ""Action"": """ + side + @""", ""OrderType"": ""Limit"", ""Quantity"": 10, ""LimitPrice"": """ + limit + @""", ""TIF"": ""Day"" } ] } } }")) { IsSavedOrder = true };
			MTSettings.Hotkeys.AddItem(rec, true);
			var layout = new MTLayoutLevelII { Symbol = new MTSymbol("ACME"), StreamerID = "FEED", AccountKey = account.AccountKey, TradeEnabled = tradeEnabled,
				Type = typeof(LevelIIWindow), ClassType = typeof(LevelIIWindow).FullName, CurrentView = new PRIRONOR.ColumnView() };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(LevelIIWindow), null, true, null, layout));
			LevelIIWindow w = null;
			Assert.True(Pump(() => (w = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<LevelIIWindow>().FirstOrDefault())?.IsLoaded == true, 20000));
			return w;
		}

		// the window's Saved Orders > the order > Drop
		static void DropSaved(LevelIIWindow w, MTHotkeyRec rec) => w.Invoke((Action)(() => typeof(LevelIIWindow).GetMethod("DoSavedOrders", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { StoredOrderDropdownActions.Drop, rec.UniqueID })));

		// Level II, Saved Orders > a saved order > Drop: the order's side (shown in the side box), quantity, type and price
		// fill the ticket panel; a limit pegged to the bid with an offset is pegged there too, its price the bid + the offset
		[Theory]
		[InlineData("52.45", "", OrderAction.Sell)]
		[InlineData("peg(Bid, 0.1)", "Offset", OrderAction.Buy)]
		public void LevelII_SavedOrderDrop_FillsTheTicketPanel(string limit, string peg, OrderAction side)
		{
			var w = LevelIIWithSavedOrder("SO-l2", side, limit, false, out var rec, out var oldStore);
			w.Invoke((Action)(() => { ((C1.Win.C1Ribbon.RibbonCheckBox)Get(w, "ribCBTradingEnable")).Checked = true;   // the ribbon's Trading box
				typeof(LevelIIWindow).GetMethod("ribCBTradingEnable_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, EventArgs.Empty }); }));
			Assert.True(Pump(() => w.TradeUC is TradeTicketCompactUC && (double)Get(w, "L1Bid") > 0, 20000), "Level II trading");
			try
			{
				var ticket = (TradeTicketCompactUC)w.TradeUC;
				DropSaved(w, rec);
				decimal Want() => limit == "52.45" ? 52.45m : Convert.ToDecimal(Get(w, "L1Bid")) + 0.1m;
				Assert.True(Pump(() => (bool)w.Invoke((Func<bool>)(() => ticket.CurrentOrder.GetLeg(0) is TradeLeg l && (l.Action, l.Quantity, l.OrderType, l.LimitPrice) == (side, 10m, OrderType.Limit, Want())
					&& ((Control)Get(ticket, "cmbAction")).Text == side.ToString().ToUpper() && ticket.numQTY.GetValue(0m) == 10m && (peg == "" ? PricePegMode.None : PricePegMode.Offset) == ticket.GetLimitPricePegMode()))),
					(string)w.Invoke((Func<string>)(() => ((Control)Get(ticket, "cmbAction")).Text + ": " + ticket.CurrentOrder.GetDescription() + " peg " + ticket.GetLimitPricePegMode() + " bid " + Get(w, "L1Bid"))));
			}
			finally { w.Invoke((Action)w.Close); SharedUIThread.End(); sdata.SetValue(MTSettings.CurrentApp, oldStore); }
		}

		// a Level II restored from its layout with trading on builds its ticket panel, as one whose Trading box is
		// ticked does, with an order of its symbol, and Saved Orders > a saved order > Drop fills it
		[Fact]
		public void LevelII_RestoredWithTradingOn_SavedOrderDropFillsItsTicketPanel()
		{
			var w = LevelIIWithSavedOrder("SO-l2r", OrderAction.Sell, "52.45", true, out var rec, out var oldStore);
			try
			{
				Assert.True(Pump(() => w.TradeUC is TradeTicketCompactUC, 20000), "Level II ticket");
				DropSaved(w, rec);
				Assert.True(Pump(() => (bool)w.Invoke((Func<bool>)(() => w.TradeUC.CurrentOrder.GetLeg(0) is TradeLeg l && (l.Symbol, l.Action, l.Quantity, l.LimitPrice) == ("ACME", OrderAction.Sell, 10m, 52.45m)))));
			}
			finally { w.Invoke((Action)w.Close); SharedUIThread.End(); sdata.SetValue(MTSettings.CurrentApp, oldStore); }
		}

		static Control Deepest(Control c, Control root, System.Drawing.Point inRoot)
		{
			var p = c.PointToClient(root.PointToScreen(inRoot));
			var child = c.GetChildAtPoint(p, GetChildAtPointSkip.None);
			return child == null ? c : Deepest(child, root, inRoot);
		}

		// a click in the bid column at a price's row places a buy capsule; its confirm button sends it
		// behind the trading password, the broker's working order is drawn on that row, and its cancel
		// button cancels it
		[Fact]
		public void LadderClick_ConfirmedOrderWorksOnItsRow_AndItsCancelButtonCancelsIt()
		{
			var account = FeedAccount(out var oldStore);
			var (confirm, freq, notice) = (MTSettings.TRADE_ConfirmSubmit, MTSettings.TradingAuthFreq, MTSettings.TRADE_ShowSuccessSubmit);
			MTSettings.TRADE_ConfirmSubmit = MTSettings.TRADE_ShowSuccessSubmit = false;
			MTSettings.TradingAuthFreq = SecurityAuthFreq.PerSessionPerAccount;
			TradingAuthPrompt.ClearAuth(null);
			var layout = new MTLayoutDOM { Symbol = new MTSymbol("ACME"), StreamerID = "FEED", AccountKey = account.AccountKey };
			var w = new DOMWindow(layout) { Size = new System.Drawing.Size(500, 700), StartPosition = FormStartPosition.Manual, Location = System.Drawing.Point.Empty };
			try
			{
				w.LayoutParams = layout;
				w.Show();
				var grid = (BaseGrid)Get(w, "Grid");
				Assert.True(Pump(() => (Get(w, "lastSymData") as SymbolData)?.Ask > 0 && ((L2Element[])Get(w, "BidItems"))?.Length > 0 && (double)Get(w, "TopRowPrice") > 0));
				double price = Math.Round(((SymbolData)Get(w, "lastSymData")).Ask - 2, 2); // under the feed's day: the order keeps working

				((MTRibNumericEdit)Get(w, "ribTradeQty")).Value = 100; // the quantity, as typed in the ribbon
				// the ladder row of the price, scrolled to the ladder's second row under the mouse in the bid
				// column: the ladder follows the feed's swings unless the mouse is over it, and the capsule's
				// buttons show where the mouse points
				int row = 1 + (int)Math.Round(((double)Get(w, "TopRowPrice") - price) / (double)(decimal)Get(w, "PriceInc"));
				grid.ScrollPosition = new System.Drawing.Point(grid.ScrollPosition.X, (2 - row) * grid.RowHeight);
				var pt = new System.Drawing.Point(grid.Cols["BIDS"].Left + 3, 2 * grid.RowHeight + grid.RowHeight / 2);
				Cursor.Position = grid.PointToScreen(pt);
				var e = new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0);
				Raise(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
				Raise(grid, "OnMouseDown", e);
				Raise(grid, "OnMouseUp", e);
				Raise(grid, "OnMouseClick", e);
				Control confirmBt = null;
				Assert.True(Pump(() => (confirmBt = (Control)Get(w, "btConfirm"))?.Visible == true && confirmBt.Tag is TradeCapsule));
				Assert.Equal(price, ((TradeCapsule)confirmBt.Tag).Price, 6);

				// the trading password prompt, answered with the app password
				var trans = MTTradeManager.Current.GetTransactions(account.AccountKey);
				bool asked = false;
				using (var timer = new Timer { Interval = 50 })
				{
					timer.Tick += (s, a) =>
					{
						foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
						{
							var box = f.Controls.Find("txtPassword", true).FirstOrDefault();
							if (box != null && box.Text == "") { asked = true; box.Text = FeedFixture.AppPassword; ((Button)f.Controls.Find("btOK", true)[0]).PerformClick(); }
						}
					};
					timer.Start();
					Raise(confirmBt, "OnClick", EventArgs.Empty);
					Assert.True(Pump(() => trans.GetItemsBySymbol("ACME").Any(t => t.IsOpen && t.LimitPrice == price && t.QTY == 100), 30000));
				}
				Assert.True(asked);

				// the broker's working order takes the sent capsule's place and is drawn on its row
				var caps = (List<TradeCapsule>)Get(Get(w, "VTR"), "TradeCapsuleList");
				TradeCapsule cap = null;
				Assert.True(Pump(() => caps.Count == 1 && !(cap = caps[0]).IsClientOnly && cap.TheTransaction.IsOpen));
				cap.TopInDOM = false;
				grid.Invalidate();
				Assert.True(Pump(() => cap.TopInDOM));
				Assert.Equal(price, cap.PositionPrice, 6);

				// dragged a row down, its modify capsule's button moves it at the broker, and the changed
				// order takes the place of the old copy and of the modify capsule
				var from = new System.Drawing.Point(cap.RPill.X + cap.RPill.Width / 2, cap.RPill.Y + cap.RPill.Height / 2);
				pt = new System.Drawing.Point(from.X, from.Y + grid.RowHeight);
				price = Math.Round(price - (double)(decimal)Get(w, "PriceInc"), 2);
				Raise(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
				Raise(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0));
				Cursor.Position = grid.PointToScreen(pt);
				Raise(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
				Control modifyBt = null;
				Assert.True(Pump(() => (modifyBt = (Control)Get(w, "btModify"))?.Visible == true && (modifyBt.Tag as TradeCapsule)?.IsModify == true));
				Raise(modifyBt, "OnClick", EventArgs.Empty);
				Assert.True(Pump(() => caps.Count == 1 && !(cap = caps[0]).IsModify && Math.Abs(cap.TheTransaction.LimitPrice - price) < 1e-6 && Math.Abs(cap.Price - price) < 1e-6, 30000));

				// its cancel button cancels it at the broker, and it leaves the ladder
				Raise(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
				Control cancelBt = null;
				Assert.True(Pump(() => (cancelBt = (Control)Get(w, "btCancel"))?.Visible == true && cancelBt.Tag == cap));
				Raise(cancelBt, "OnClick", EventArgs.Empty);
				string id = cap.TheTransaction.OrderID;
				Assert.True(Pump(() => trans.GetItemsBySymbol("ACME").Any(t => t.OrderID == id && t.StatusID == OrderStatus.Canceled) && caps.Count == 0));
			}
			finally
			{
				w.Close();
				sdata.SetValue(MTSettings.CurrentApp, oldStore);
				MTSettings.TRADE_ConfirmSubmit = confirm;
				MTSettings.TradingAuthFreq = freq;
				MTSettings.TRADE_ShowSuccessSubmit = notice;
				TradingAuthPrompt.ClearAuth(null);
			}
		}

	}
}
