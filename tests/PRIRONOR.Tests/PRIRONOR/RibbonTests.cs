using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.Tests.Charts;
using Xunit;

namespace PRIRONOR.Tests.Ribbons
{
	/// <summary>Windows' ribbons as the user reaches them: painted at the window's size, then clicked where an item shows.</summary>
	[Collection("SData")]
	public class RibbonTests : IDisposable
	{
		readonly SignedIn user = new SignedIn();
		readonly List<Form> wins = new List<Form>();
		public void Dispose()
		{
			foreach (var w in wins) w.Dispose();
			user.Dispose();
		}

		static object Get(object o, string name) => PRIRONOR.Tests.Depth.DepthTests.Get(o, name);

		static object Call(object o, Type t, string name, params object[] args) =>
			t.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);

		/// <summary>The ribbon (or a group drop-down) painted at its size: the items it shows and the groups it folds to a button.</summary>
		internal static (List<(RibbonItem item, Rectangle rect)> shown, List<(RibbonGroup group, Rectangle rect)> folded) Paint(Control ribbon)
		{
			using (var bmp = new Bitmap(Math.Max(1, ribbon.Width), Math.Max(1, ribbon.Height)))
			using (var g = Graphics.FromImage(bmp))
				Call(ribbon, typeof(Control), "OnPaint", new PaintEventArgs(g, ribbon.ClientRectangle));
			return (((List<(RibbonItem, Rectangle)>)Get(ribbon, "shown")).ToList(), ((List<(RibbonGroup, Rectangle)>)Get(ribbon, "folded")).ToList());
		}

		internal static void Click(Control host, Rectangle r) =>
			Call(host, typeof(Control), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, r.Right - 4, r.Top + 4, 0));

		ChartWindowIntraday Chart()
		{
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL") };
			var w = new ChartWindowIntraday(layout) { LayoutParams = layout }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded), "chart loaded");
			return w;
		}

		/// <summary>The chart at its own size with the ribbon group holding its Timeframe menu (or the item named) dropped down
		/// by a click: the drop-down's window.</summary>
		internal static Form FoldedGroupDroppedDown(ChartWindowIntraday w, string item = "ribTimeframe")
		{
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			ribbon.Minimized = false;
			var menu = (RibbonItem)Get(w, item);
			ribbon.SelectedTab = menu.Tab;
			Click(ribbon, Paint(ribbon).folded.Single(f => f.group.Items.Contains(menu)).rect);
			return Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.Cast<Control>()).Single(c => c.GetType().Name == "RibbonGroupsDropDown").FindForm();
		}

		// a folded group's drop-down is the active window once dropped, so the user's first click in it opens an item's list
		// (a click that first activated it would close that list again)
		[Fact]
		public void Chart_FoldedGroupDroppedDown_IsActive()
		{
			var drop = FoldedGroupDroppedDown(Chart());
			Assert.True(SignedIn.Pump(() => Form.ActiveForm == drop, 3000));
		}

		// Escape closes a group drop-down
		[Fact]
		public void Chart_FoldedGroupDroppedDown_EscapeClosesIt()
		{
			var drop = FoldedGroupDroppedDown(Chart());
			Control view = drop.Controls[0];
			Call(view, typeof(Control), "WndProc", Message.Create(view.Handle, 0x100, (IntPtr)Keys.Escape, IntPtr.Zero));   // WM_KEYDOWN
			Assert.True(SignedIn.Pump(() => drop.IsDisposed, 3000));
		}

		// a click on the chart's Main tab while the Timeframes group is dropped down shows the Main tab uncovered
		[Fact]
		public void Chart_FoldedGroupDroppedDown_MainTabClickedClosesIt()
		{
			var w = Chart();
			var drop = FoldedGroupDroppedDown(w);
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			SignedIn.Pump(() => Form.ActiveForm == drop, 3000);
			w.Activate();   // the click activates the chart's window
			Click(ribbon, ((List<(RibbonTab tab, Rectangle rect)>)Get(ribbon, "tabRects")).Single(t => t.tab.Text == "Main").rect);
			Assert.True(SignedIn.Pump(() => drop.IsDisposed, 3000));
		}

		// picking a timeframe from the Timeframe list in the dropped down group closes the drop-down
		[Fact]
		public void Chart_TimeframePickedInFoldedGroup_ClosesTheDropDown()
		{
			var w = Chart();
			var drop = FoldedGroupDroppedDown(w);
			Control view = drop.Controls[0];
			Click(view, Paint(view).shown.Single(s => s.item == Get(w, "ribTimeframe")).rect);
			var list = ((List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
				.Select(r => r.Target).OfType<ContextMenuStrip>().Single(m => m.Visible);
			list.Items.OfType<ToolStripMenuItem>().Last(i => !i.HasDropDownItems).PerformClick();
			Assert.True(SignedIn.Pump(() => drop.IsDisposed, 3000));
		}

		// a click on the button part of a split button in the dropped down Data group (Clear; Save Template's opens a dialog)
		// closes the drop-down before the button's click is handled
		[Fact]
		public void Chart_SplitButtonPartClickedInFoldedGroup_ClosesTheDropDownFirst()
		{
			var w = Chart();
			var drop = FoldedGroupDroppedDown(w, "ribBtClear");
			var clear = (RibbonSplitButton)Get(w, "ribBtClear");
			bool closed = false;
			clear.Click += (s, e) => closed = drop.IsDisposed;
			Control view = drop.Controls[0];
			var r = Paint(view).shown.Single(s => s.item == clear).rect;
			Call(view, typeof(Control), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, r.Left + 4, r.Top + 4, 0));
			Assert.True(closed);
		}

		// a plain click on a tab of the chart's minimized ribbon drops that tab's groups down
		[Fact]
		public void Chart_MinimizedRibbon_TabClicked_DropsItsGroupsDown()
		{
			var w = Chart();
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			ribbon.Minimized = true;
			Paint(ribbon);
			var tab = ((List<(RibbonTab tab, Rectangle rect)>)Get(ribbon, "tabRects")).First(t => t.tab.Groups.Any(g => g.Visible));
			Click(ribbon, tab.rect);
			var drop = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.Cast<Control>()).FirstOrDefault(c => c.GetType().Name == "RibbonGroupsDropDown");
			Assert.NotNull(drop);
			Assert.Equal(tab.tab.Groups.Where(g => g.Visible), (List<RibbonGroup>)Get(drop, "groups"));
			drop.FindForm().Close();
		}

		// at the chart's own size, each group of each tab is on the ribbon: its items shown, or folded to a button
		[Fact]
		public void Chart_AtItsSize_EveryRibbonGroupIsReachable()
		{
			var w = Chart();
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			ribbon.Minimized = false;
			foreach (RibbonTab tab in ribbon.Tabs.Where(t => t.Visible).ToList())
			{
				ribbon.SelectedTab = tab;
				var (shown, folded) = Paint(ribbon);
				foreach (RibbonGroup grp in tab.Groups.Where(g => g.Visible))
					Assert.True(folded.Any(f => f.group == grp && f.rect.Right <= ribbon.Width)
						|| grp.Items.Where(i => i.Visible && !(i is RibbonToolBar)).All(i => shown.Any(s => s.item == i && s.rect.Right <= ribbon.Width)), tab.Text + " > " + grp.Text);
			}
		}

		// a click on the Timeframe menu lists the timeframes the chart fills it with as it drops down
		[Fact]
		public void Chart_TimeframeMenuClicked_ListsTheTimeframes()
		{
			var w = Chart();
			w.Width = 3000;   // the Timeframes group shown on the ribbon
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			ribbon.Minimized = false;
			var menu = (RibbonMenu)Get(w, "ribTimeframe");
			ribbon.SelectedTab = menu.Tab;
			Click(ribbon, Paint(ribbon).shown.Single(s => s.item == menu).rect);
			Assert.Contains(menu.Items.Cast<RibbonItem>(), i => i.Visible && !(i is RibbonSeparator));
		}

		// the Timeframe group's dialog launcher, drawn beside the group's name on the chart's ribbon, opens Settings at Charts - Timeframes
		[Fact]
		public void Chart_TimeframeGroupLauncherClicked_OpensTheTimeframesPage()
		{
			var w = Chart();
			w.Width = 3000;   // the Timeframes group shown on the ribbon
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			ribbon.Minimized = false;
			var group = (RibbonGroup)Get(w, "ribGroupTimeframes");
			ribbon.SelectedTab = ((RibbonItem)Get(w, "ribTimeframe")).Tab;
			SharedUIThread.Share();
			try
			{
				Click(ribbon, Paint(ribbon).shown.Single(s => s.item == group).rect);
				Assert.True(SignedIn.Pump(() => MTSettings.CurrentSettingsWindow?.IsHandleCreated == true
					&& Get(MTSettings.CurrentSettingsWindow, "CurrentPage") is PRIRONOR.SettingsUI.SettingsChartsTimeframes, 20000));
			}
			finally
			{
				MTSettings.CurrentSettingsWindow?.Close();
				SharedUIThread.End();
			}
		}

		// "Always" picked from the extended-hours list is committed: the chart takes it
		[Fact]
		public void Chart_ExtendedHoursPickedFromTheList_IsTaken()
		{
			var w = Chart();
			w.Width = 3000;   // the Timeframes group shown on the ribbon
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			ribbon.Minimized = false;
			var combo = (RibbonComboBox)Get(w, "ribExtendedHours");
			ribbon.SelectedTab = combo.Tab;
			Click(ribbon, Paint(ribbon).shown.Single(s => s.item == combo).rect);
			var list = ((List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
				.Select(r => r.Target).OfType<ContextMenuStrip>().Single(m => m.Visible);
			list.Items[combo.Items.Cast<RibbonItem>().ToList().FindIndex(i => (ChartExtendedHoursDisplay)i.Tag == ChartExtendedHoursDisplay.Always)].PerformClick();
			Assert.Equal(ChartExtendedHoursDisplay.Always, w.ShowExtendedHours);
		}

		// the chart's Symbol Link colour is picked from the list its arrow drops on the ribbon's config toolbar
		[Fact]
		public void Chart_SymbolLinkColourPickedOnTheRibbon_LinksTheChart()
		{
			var w = Chart();
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			Click(ribbon, Paint(ribbon).shown.Single(s => s.item == Get(w, "ribSymbolLink")).rect);
			((List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
				.Select(r => r.Target).OfType<ContextMenuStrip>().Where(m => m.Visible).SelectMany(m => m.Items.OfType<ToolStripMenuItem>()).Single(i => i.Text == "Red").PerformClick();
			Assert.Equal(PRIRONOR.Util.MTLinkColor.Red, ((MTLinkSymbolObject)Get(w, "SymbolLinkObject")).Value);
		}

		// Minimize All hides the chart, and the restore (as the logo's click asks it) shows it again
		[Fact]
		public void Chart_MinimizeAllThenRestore_ShowsItAgain()
		{
			var w = Chart();
			Call(MTSettings.CurrentApp, typeof(App), "_onMinimizeAll", new object[] { null });
			Assert.False(w.Visible);
			Call(MTSettings.CurrentApp, typeof(App), "_onRestoreAll", true);
			Assert.True(w.Visible);
		}

		// option risk opens on its Main tab (its Trading tab hidden), and an underlying typed and entered with Return is
		// taken, also when leaving the box for the lookup popup had committed it first (a commit the window ignores)
		[Fact]
		public void OptionRisk_ShowsMain_AndTakesAnUnderlyingEnteredWithReturn()
		{
			SharedUIThread.Share();
			MTSettings.ShowOptionRiskWindow();
			OptionRiskWindow risk = null;
			Assert.True(SignedIn.Pump(() => (risk = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(r => r.Win).OfType<OptionRiskWindow>().FirstOrDefault())?.IsLoaded == true), "option risk opened");
			try
			{
				risk.Invoke((Action)(() =>
				{
					var ribbon = (C1Ribbon)Get(risk, "Ribbon");
					Assert.Equal("Main", ribbon.SelectedTab.Text);
					var item = (RibbonTextBox)Get(risk, "ribTxtSymbol");
					var box = item.TextBox;
					Click(ribbon, Paint(ribbon).shown.Single(s => s.item == item).rect);   // the box opens for typing
					box.Text = "MSFT";
					var pop = Get(Get(item, "popup"), "pop");
					pop.GetType().GetProperty("Activated").SetValue(pop, DateTime.Now);   // the lookup popup just opened
					Call(box, typeof(Control), "OnLostFocus", EventArgs.Empty);
				}));
				System.Threading.Thread.Sleep(300);   // the user's Return comes later
				risk.Invoke((Action)(() => Call(((RibbonTextBox)Get(risk, "ribTxtSymbol")).TextBox, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.Enter))));
				Assert.True(SignedIn.Pump(() => risk.StrSymbol == "MSFT"), risk.StrSymbol);
			}
			finally { risk.Invoke((Action)risk.Close); }
		}

		/// <summary>A DOM shown wide, its ribbon on the tab of the item named: the ribbon, the item and its place on it.</summary>
		(C1Ribbon ribbon, RibbonNumericBox box, Rectangle rect) DomBox(string name)
		{
			var layout = new MTLayoutDOM { Symbol = new MTSymbol("AAPL") };
			var w = new DOMWindow(layout) { LayoutParams = layout, Width = 3000 }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded), "DOM loaded");
			var ribbon = (C1Ribbon)Get(w, "Ribbon");
			var box = (RibbonNumericBox)Get(w, name);
			ribbon.Minimized = false;
			ribbon.SelectedTab = box.Tab;
			return (ribbon, box, Paint(ribbon).shown.Single(s => s.item == box).rect);
		}

		static void ClickAt(Control host, int x, Rectangle r) =>
			Call(host, typeof(Control), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, r.Top + 4, 0));

		// the DOM's Inc arrows step its increment ladder (custom increments allowed): up from 0.01 goes 0.02, 0.03, the
		// down arrow comes back, as the Down key does while typing in it; the ladder takes each increment
		[Fact]
		public void Dom_IncArrowsClicked_StepTheIncrementLadder()
		{
			var (ribbon, inc, r) = DomBox("ribNumPriceInc");
			inc.Value = 0.01m;
			var seen = new List<decimal>();
			foreach (int delta in new[] { 1, 1, -1 })
			{
				ClickAt(ribbon, r.Right - (delta > 0 ? 18 : 6), r);   // the up arrow, or the down arrow at the right end
				seen.Add(((DOMWindow)ribbon.FindForm()).PriceInc);
			}
			ClickAt(ribbon, r.Left + 30, r);   // its text area opens for typing
			Call(inc.TextBox, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.Down));
			seen.Add(((DOMWindow)ribbon.FindForm()).PriceInc);
			Assert.Equal(new[] { 0.02m, 0.03m, 0.02m, 0.01m }, seen);
		}

		// the DOM's quantity box takes a typed 250 (Enter), the quantity orders go for; "abc" then leaves it at 250
		[Fact]
		public void Dom_QuantityTyped_IsTheOrderQuantity()
		{
			var (ribbon, qty, r) = DomBox("ribTradeQty");
			foreach (string typed in new[] { "250", "abc" })
			{
				Click(ribbon, new Rectangle(r.Left, r.Top, 40, r.Height));   // its text area opens for typing
				qty.TextBox.Text = typed;
				Call(qty.TextBox, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.Enter));
			}
			Assert.Equal((250m, "250", 250d), (qty.Value, qty.Text, (double)Get(ribbon.FindForm(), "TheQty")));
		}

		// moving the mouse over a DOM whose ladder columns are not made yet throws nothing
		[Fact]
		public void FreshDom_MouseMovedOverItsLadder_ThrowsNothing()
		{
			var layout = new MTLayoutDOM { Symbol = new MTSymbol("AAPL") };
			var w = new DOMWindow(layout) { LayoutParams = layout }; wins.Add(w);
			var grid = (C1.Win.C1FlexGrid.C1FlexGridBase)Get(w, "Grid");
			Assert.Equal(0, grid.Cols.Count);
			grid.Size = new Size(200, 300);
			Call(grid, grid.GetType(), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 50, 100, 0));
		}

		// the IQXP window at its default size shows its edit panel's panels, boxes and buttons whole, also once the
		// symbol grid beside it widens for its symbols
		[Fact]
		public void IqxpWindow_AtItsDefaultSize_ShowsTheEditPanelWhole()
		{
			var layout = new PRIRONOR.ChartPattern.MTLayoutIQXP { Symbol = new MTSymbol("**NA**") };
			var w = new PRIRONOR.ChartPattern.IQXPWindow(layout) { LayoutParams = layout }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded), "loaded");
			var panel = (Control)Get(w, "panelEditSymbols");
			for (int pass = 0; pass < 2; pass++, ((Control)Get(w, "Grid")).Width += 40)
				foreach (Control c in panel.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())))
					Assert.True(!c.Visible || c.Parent.ClientRectangle.Contains(c.Bounds), c.Name + " " + c.Bounds + " in " + c.Parent.Name + " " + c.Parent.ClientSize);
		}

		// a symbol listed in the IQXP window and selected in its grid is what the window's Copy takes and what its callers get as
		// the selected symbols
		[Fact]
		public void IqxpWindow_CopiesTheSelectedSymbol()
		{
			var layout = new PRIRONOR.ChartPattern.MTLayoutIQXP { Symbol = new MTSymbol("**NA**") };
			var w = new PRIRONOR.ChartPattern.IQXPWindow(layout) { LayoutParams = layout }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded), "loaded");
			var syms = Get(w, "Symbols");
			syms.GetType().GetMethod("Add", new[] { typeof(string), typeof(PRIRONOR.ChartPattern.IQXPRec) }).Invoke(syms, new object[] { "AAPL", new PRIRONOR.ChartPattern.IQXPRec("AAPL", true, 1000) });
			Call(w, typeof(PRIRONOR.ChartPattern.IQXPWindow), "_populate", false);
			var grid = (C1.Win.C1FlexGrid.C1FlexGridBase)Get(w, "Grid");
			Assert.Equal(2, grid.Rows.Count);
			grid.Select(1, 0);
			Assert.Equal("AAPL", string.Join(",", w.GetSelectedMTSymbols().Select(s => s.Symbol)));
			var data = (DataObject)Call(w, typeof(PRIRONOR.ChartPattern.IQXPWindow), "GridGetDragData", grid);
			Assert.Contains("AAPL", data?.GetText());
		}

		// the application menu lists Save Layout once, right after Load Layout
		[Fact]
		public void AppMenu_ListsSaveLayoutOnce_AfterLoadLayout()
		{
			var menu = new RibbonApplicationMenu();
			var handler = Activator.CreateInstance(typeof(ChartWindowIntraday).Assembly.GetType("PRIRONOR.RibbonAppMenuHandler"), menu);
			Call(handler, handler.GetType(), "CreateAppMenu");
			var names = menu.LeftPaneItems.Cast<RibbonItem>().Select(i => i.Name).ToList();
			Assert.Single(names, n => n == "SaveLayout");
			Assert.Equal(names.IndexOf("LoadLayout") + 1, names.IndexOf("SaveLayout"));
		}

		// the chart's Patterns dialog and the dashboard's Headline Search open
		[Fact]
		public void PatternsAndHeadlineSearch_Open()
		{
			using (var patterns = new ChartPatternSelection(new PRIRONOR.Charting.CandlePatternSelection(), "DEFAULT"))
				Assert.Equal(4, ((C1.Win.C1FlexGrid.C1FlexGridBase)Get(patterns, "Grid")).Cols.Count);
			var search = new HeadlineSearch(); wins.Add(search);
		}
	}
}
