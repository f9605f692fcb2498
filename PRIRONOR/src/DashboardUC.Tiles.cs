/*
 * Builds the dashboard's tile control and menu bar from the TileDefs table, so each tile and its
 * matching menu item share the same Tag command, and wires tile clicks to TileClickHandler. The
 * tile order and visibility are saved as one comma-separated string of tile names, where a leading
 * '-' marks a hidden tile; LoadTileOrder applies that string and GetTileOrderStr reads it back.
 * Each change of order or visibility calls UpdateSize so a dropped-down host can size itself to
 * the visible tiles. The Update* helpers write counts and sources into Text1, but only while large
 * tiles are in use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1Tile;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The dashboard's tiles and menu: one tile for each thing the dashboard opens (its Tag is
	/// the command TileClickHandler runs), the same commands in the menu, and the helpers that
	/// keep the tiles' texts current (counts, default sources, the trading account).
	/// </summary>
	public partial class DashboardUC
	{
		#region Designer fields
		private MTTileControl tileControl;
		private MenuStrip mainMenu;
		private Template iconTextTemplate;
		private Template separatorTemplate;
		private Panel panelCOLORS;
		private Tile tileSIGNUP;
		private Tile tileTradeSelectAccount;
		private Tile tileTEST;
		private ToolStripMenuItem menuCreatePortfolio;
		private ToolStripMenuItem menuDataClearAllIntraday;
		private ToolStripMenuItem useSmallTilesToolStripMenuItem;
		private ToolStripMenuItem showFloatingLogoToolStripMenuItem;
		private ToolStripMenuItem resetDashboardLayoutToolStripMenuItem;
		private ToolStripMenuItem devOffMenuItem;
		private ToolStripMenuItem replayToolStripMenuItem;
		private ToolStripMenuItem cryptoArbitrageToolstropMenuItem;
		private ToolStripSeparator testToolStripSeparator;
		private ToolStripMenuItem testReloadIndToolStripMenuItem;
		private ToolStripMenuItem testLauncherToolStripMenuItem;
		private ToolStripMenuItem testHeadlineSearchToolStripMenuItem;
		private ToolStripMenuItem testToolStripMenuItem;
		/// <summary>
		/// The alert editor tile shows one of these two images, depending on whether alerts are
		/// enabled.
		/// </summary>
		private Image imageAlertActive;
		private Image imageAlertPassive;
		#endregion

		#region State
		private bool _useSmallTiles = false;
		private bool _autoMinimize = false;
		private bool _mainMenuDragEnabled = true;
		private MTLayoutLogo _layoutParams = null;
		/// <summary>
		/// Holds the large-tile texts keyed by "name:slot". It stays null until the first switch to
		/// small tiles.
		/// </summary>
		private Dictionary<string, string> _initTileTextVal = null;
		private MTThemedContextMenu _newPortMenu = null;
		private MTThemedContextMenu _hideTileMenu = null;
		private MTThemedContextMenu _clearMenu = null;
		/// <summary>
		/// Both open flags stay true for about 200 ms after their menu closes.
		/// </summary>
		private bool _newPortMenuIsOpen = false;
		private bool _hideTileMenuIsOpen = false;
		private MTDragDropManager _dragDropManager = null;
		private ToolStripMenuItem DraggingItem = null;
		private Rectangle DragRect = Rectangle.Empty;
		private Cursor DragCursor = Cursors.Default;
		/// <summary>
		/// These hold the large cell size; SetSmallIcons scales the small size from them and
		/// restores them when switching back.
		/// </summary>
		private int cellWidthLarge = 0;
		private int cellHeightLarge = 0;
		/// <summary>
		/// This is the palette column index, valid from 0 to 24; 9 is the starting palette.
		/// </summary>
		private int _currentIndex = 9;
		/// <summary>
		/// This is the extra height SetSmallIcons adds to one cell's height to set the minimum
		/// control size.
		/// </summary>
		private const int _palX = 24;
		#endregion

		/// <summary>
		/// The tiles: name, command (Tag), text, and the menu they also stand in.
		/// </summary>
		private static readonly (string Name, string Tag, string Text, string Menu)[] TileDefs = new (string, string, string, string)[]
		{
			("tileSIGNUP", "SIGNUP", "Upgrade your Plan", null),
			("tilePortOpen", "PortOpen", "Open Portfolio", "Portfolios"),
			("tilePortNew", "PortNew", "New Portfolio", "Portfolios"),
			("tilePortEdit", "PortEdit", "Portfolio Editor", "Portfolios"),
			("tileNewsAll", "NewsAll", "All News", "News"),
			("tileNewsSymbol", "NewsSymbol", "Symbol News", "News"),
			("tileAlertEditor", "AlertEdit", "Alert Editor", "Alerts"),
			("tileAlertLog", "AlertLog", "Alert Log", "Alerts"),
			("tilePaintbars", "PaintbarList", "Scans and Paintbars", "Alerts"),
			("tileSorters", "SorterOpen", "Sorters", "Alerts"),
			("tileHLScrollers", "HLScrollerOpen", "Highs and Lows", "Alerts"),
			("tileImbalances", "Imbalances", "Imbalances", "Alerts"),
			("tileConfigureTrading", "ConfigureTrading", "Configure Trading", "Trading"),
			("tileTradeSelectAccount", "TradeSelectAccount", "Trading Account", "Trading"),
			("tileTradeTicket", "TradeTicket", "Trade Ticket", "Trading"),
			("tileTradeAccountView", "TradeAccountView", "Account View", "Trading"),
			("tileTradeLog", "TradeLog", "Trade Log", "Trading"),
			("tileTradeAdminAccounts", "TradeAdminAccounts", "Trade Admin", "Trading"),
			("tileLocateReserve", "LocateReserve", "Locate / Reserve", "Trading"),
			("tileDataBFSource", "BFSource", "Backfill Source", "Data"),
			("tileDataHBFSource", "HistBFSource", "Historical Backfill Source", "Data"),
			("tileDataClearAll", "ClearAllData", "Clear Intraday Data", "Data"),
			("tileDataClearAllHist", "ClearAllHistData", "Clear Historical Data", "Data"),
			("tileOptionRisk", "OptionRisk", "Option Risk Analysis", "Tools"),
			("tileCryptoArbitrage", "CryptoArbitrage", "Crypto Arbitrage", "Tools"),
			("tileTradeSounds", "tradeSounds", "Trade Sounds", "Tools"),
			("tileLayoutLibrary", "LayoutLibrary", "Layout Library", "Tools"),
			("tileReplay", "REPLAY", "Replay", "Tools"),
			("tileTESTReloadInd", "TESTReloadInd", "Reload Indicators", "Tools"),
			("tileTESTLauncher", "TESTLauncher", "Test Launcher", "Tools"),
			("testHeadlineSearch", "TESTHeadlineSearch", "Headline Search", "Tools"),
			("tileTEST", "TEST", "Test", "Tools"),
			("tileSettings", "Settings", "Settings", null),
			("tileExit", "Exit", "Exit", null),
		};

		/// <summary>
		/// Builds the tile control, its templates and the menu (in place of a designer file).
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();

			tileControl = new MTTileControl();
			tileControl.Name = "tileControl";
			tileControl.Dock = DockStyle.Fill;
			tileControl.CellWidth = 150;
			tileControl.CellHeight = 108;
			tileControl.AllowRearranging = true;
			tileControl.AllowChecking = true;
			tileControl.Orientation = LayoutOrientation.Vertical;

			iconTextTemplate = new Template() { Name = "iconTextTemplate" };
			var iconPanel = new PanelElement();
			iconPanel.Children.Add(new ImageElement() { ImageSelector = 0 });
			iconPanel.Children.Add(new TextElement() { TextSelector = 0 });
			iconTextTemplate.Elements.Add(iconPanel);
			tileControl.Templates.Add(iconTextTemplate);

			separatorTemplate = new Template() { Name = "separatorTemplate" };
			var sepPanel = new PanelElement();
			sepPanel.Children.Add(new PanelElement());
			sepPanel.Children.Add(new TextElement() { TextSelector = 0 });
			separatorTemplate.Elements.Add(sepPanel);
			tileControl.Templates.Add(separatorTemplate);

			var group = new Group() { Name = "groupMain", Text = "ChartPattern Trader" };
			tileControl.Groups.Add(group);
			foreach (var def in TileDefs)
			{
				var tile = new Tile() { Name = def.Name, Tag = def.Tag, Text = def.Text, Template = iconTextTemplate };
				group.Tiles.Add(tile);
			}
			tileSIGNUP = TileByName("tileSIGNUP");
			tileTradeSelectAccount = TileByName("tileTradeSelectAccount");
			tileTEST = TileByName("tileTEST");

			tileControl.TileClicked += tileControl_TileClicked;
			tileControl.TileChecked += tileControl_TileChecked;
			tileControl.TileMoved += tileControl_TileMoved;

			panelCOLORS = new Panel() { Name = "panelCOLORS", Dock = DockStyle.Bottom, Height = 6 };

			mainMenu = new MenuStrip() { Name = "mainMenu", Dock = DockStyle.Top };
			var menus = new Dictionary<string, ToolStripMenuItem>();
			foreach (string m in new[] { "File", "Portfolios", "News", "Alerts", "Trading", "Data", "Tools", "View" })
			{
				menus[m] = new ToolStripMenuItem(m) { Name = "menu" + m };
				mainMenu.Items.Add(menus[m]);
			}
			foreach (var def in TileDefs.Where(X => X.Menu != null))
			{
				var item = new ToolStripMenuItem(def.Text) { Name = "menuItem" + def.Tag, Tag = def.Tag };
				menus[def.Menu].DropDownItems.Add(item);
			}
			menus["File"].DropDownItems.Add(new ToolStripMenuItem("Settings") { Name = "menuItemSettings", Tag = "Settings" });
			menus["File"].DropDownItems.Add(new ToolStripMenuItem("Exit") { Name = "menuItemExit", Tag = "Exit" });

			ToolStripMenuItem Item(string tag) => mainMenu.Items.OfType<ToolStripMenuItem>().SelectMany(X => X.DropDownItems.OfType<ToolStripMenuItem>()).First(X => (X.Tag as string) == tag);
			menuCreatePortfolio = Item("PortNew");
			menuCreatePortfolio.Tag = null;
			menuDataClearAllIntraday = Item("ClearAllData");
			menuDataClearAllIntraday.Tag = null;
			replayToolStripMenuItem = Item("REPLAY");
			cryptoArbitrageToolstropMenuItem = Item("CryptoArbitrage");
			testReloadIndToolStripMenuItem = Item("TESTReloadInd");
			testLauncherToolStripMenuItem = Item("TESTLauncher");
			testHeadlineSearchToolStripMenuItem = Item("TESTHeadlineSearch");
			testToolStripMenuItem = Item("TEST");
			testToolStripSeparator = new ToolStripSeparator();
			menus["Tools"].DropDownItems.Insert(menus["Tools"].DropDownItems.IndexOf(testReloadIndToolStripMenuItem), testToolStripSeparator);

			useSmallTilesToolStripMenuItem = new ToolStripMenuItem("Small Tiles") { Name = "useSmallTilesToolStripMenuItem" };
			useSmallTilesToolStripMenuItem.Click += useSmallTilesToolStripMenuItem_Click;
			showFloatingLogoToolStripMenuItem = new ToolStripMenuItem("Show Floating Logo") { Name = "showFloatingLogoToolStripMenuItem" };
			showFloatingLogoToolStripMenuItem.Click += showFloatingLogoToolStripMenuItem_Click;
			resetDashboardLayoutToolStripMenuItem = new ToolStripMenuItem("Reset Dashboard Layout") { Name = "resetDashboardLayoutToolStripMenuItem" };
			resetDashboardLayoutToolStripMenuItem.Click += resetDashboardLayoutToolStripMenuItem_Click;
			devOffMenuItem = new ToolStripMenuItem("DEV ON") { Name = "devOffMenuItem", Visible = false };
			devOffMenuItem.Click += devOffMenuItem_Click;
			menus["View"].DropDownItems.AddRange(new ToolStripItem[] { useSmallTilesToolStripMenuItem, showFloatingLogoToolStripMenuItem, resetDashboardLayoutToolStripMenuItem, devOffMenuItem });
			menus["View"].DropDownOpening += (s, e) => showFloatingLogoToolStripMenuItem.Checked = MTSettings.ShowFloatingLogo;

			Controls.Add(tileControl);
			Controls.Add(panelCOLORS);
			if (!IsHosted) Controls.Add(mainMenu);
			Name = "DashboardUC";
			Size = new Size(480, 460);
			ResumeLayout(false);
		}

		public DashboardUC()
		{
			// The controls must exist before the developer item's visibility is set and before
			// Initialize runs.
			InitializeComponent();
			devOffMenuItem.Visible = MTSettings.IsDeveloper;
			MTSettings.AppCultureChanged += MTSettings_AppCultureChanged;
			Initialize();
		}

		private void tileControl_TileClicked(object sender, TileEventArgs e)
		{
			// Clicks that carry no tile are ignored.
			if (e.Tile == null) return;
			// The signup tile goes to its own handler instead of the command dispatcher.
			if ((e.Tile.Tag as string) == "SIGNUP")
			{
				tileSIGNUP_Click(sender, e);
				return;
			}
			// The screen position of the cursor is passed so the command can place popups near the
			// click.
			TileClickHandler(e.Tile, Cursor.Position);
		}

		#region Helpers the dashboard code calls
		/// <summary>
		/// After a command the dashboard goes away when it is set to (AutoMinimize) or asked to
		/// (force): a dropped-down dashboard closes its host, the dashboard window hides.
		/// </summary>
		private void Minimize(bool afterSettings, bool force = false)
		{
			// Without AutoMinimize set or force passed, the dashboard stays as it is.
			if (!AutoMinimize && !force) return;
			// A dropped-down dashboard closes its whole host instead of hiding a logo's dashboard.
			if (IsHosted)
			{
				Host?.Close();
				return;
			}
			// After settings, hiding waits 300 ms and is posted to the UI thread; otherwise it
			// happens at once.
			if (afterSettings)
				MTDelayedAction.DelayedAction(300, () => UIPost(a => ParentLogo?.HideDashboard()), "DashboardUC.Minimize");
			else
				ParentLogo?.HideDashboard();
		}

		private bool FormWaitCursor
		{
			set
			{
				// The setter sets both the parent form and the control, so the wait cursor shows
				// over either.
				Cursor c = value ? Cursors.WaitCursor : Cursors.Default;
				if (ParentForm != null) ParentForm.Cursor = c;
				Cursor = c;
			}
		}

		private Tile TileByName(string name)
		{
			// This searches every group and returns the first tile with that name, or null when
			// none matches.
			return tileControl.Groups.SelectMany(g => g.Tiles).FirstOrDefault(t => t.Name == name);
		}

		/// <summary>
		/// Drops the dashboard down from a window (the dashboard key or button of any window).
		/// </summary>
		public static WinHost Show(Form parent, Point location)
		{
			// Without a parent, nothing is opened and null is returned.
			if (parent == null) return null;
			// The 480 by 460 rectangle matches the control's default Size. The call may adjust
			// location through the ref argument.
			ToolStripDropDownDirection dir = MTUtil.CalculateDropDownDirection(ref location, new Rectangle(location, new Size(480, 460)), ToolStripDropDownDirection.BelowLeft);
			// The floating logo's dashboard layout is passed as the constructor argument, or null
			// when there is no logo or dashboard.
			return WinHost.OpenDropDown(parent, location, dir, typeof(DashboardUC), new object[] { MTSettings.CurrentApp.Logo?.Dashboard?.LayoutParams }, "ChartPattern Trader", false);
		}

		public Tile GetTileByTag(string tag)
		{
			// A blank tag matches nothing, so menu items whose Tag was cleared never map to a
			// tile.
			if (string.IsNullOrWhiteSpace(tag)) return null;
			return tileControl.Groups.SelectMany(g => g.Tiles).FirstOrDefault(t => (t.Tag as string) == tag);
		}

		/// <summary>
		/// The tiles' order and visibility as kept in the layout: the names in order, a hidden
		/// tile's name after a '-'.
		/// </summary>
		private string GetTileOrderStr()
		{
			// Only the first group is written. For example, a hidden news tile followed by a
			// visible exit tile gives "-tileNewsAll,tileExit".
			return string.Join(",", tileControl.Groups[0].Tiles.Select(t => (t.Visible ? "" : "-") + t.Name));
		}

		/// <summary>
		/// Puts the tiles in the given order (TileOrder when none is given); tiles the order does
		/// not name keep their place after the named ones. The signup tile stays first for a plan
		/// without a subscription.
		/// </summary>
		private void LoadTileOrder(string order = null)
		{
			order = order ?? TileOrder;
			var tiles = tileControl.Groups[0].Tiles;
			var all = tiles.ToList();
			var sorted = new List<Tile>();
			if (!string.IsNullOrWhiteSpace(order))
			{
				foreach (string entry in order.Split(','))
				{
					// The leading '-' is stripped to find the tile; it only decides visibility.
					string name = entry.TrimStart('-');
					Tile t = all.FirstOrDefault(X => X.Name == name);
					// Unknown names and repeated names are skipped, so the first entry for a tile
					// wins.
					if (t == null || sorted.Contains(t)) continue;
					t.Visible = !entry.StartsWith("-");
					sorted.Add(t);
				}
			}
			// Tiles the string does not name keep their current relative order at the end, and
			// their visibility is untouched. For example, "tileExit,-tileNewsAll" puts Exit first
			// and visible, NewsAll second and hidden, then the rest.
			sorted.AddRange(all.Where(X => !sorted.Contains(X)));
			if (tileSIGNUP != null && sorted.Contains(tileSIGNUP))
			{
				sorted.Remove(tileSIGNUP);
				// The signup tile is shown only without a full subscription, whatever the stored
				// string says.
				tileSIGNUP.Visible = !MTSettings.ACCOUNT_FullSub;
				sorted.Insert(0, tileSIGNUP);
			}
			// The batch update keeps the control from laying out once per tile while the
			// collection is rebuilt.
			tileControl.BeginUpdate();
			try
			{
				tiles.Clear();
				foreach (Tile t in sorted) tiles.Add(t);
			}
			finally
			{
				tileControl.EndUpdate();
			}
			UpdateSize();
		}

		/// <summary>
		/// All tiles back, in their first order.
		/// </summary>
		private void ResetDashboardSettings()
		{
			var tiles = tileControl.Groups[0].Tiles;
			// The names are joined in table order with no '-', so the original order is restored.
			LoadTileOrder(string.Join(",", TileDefs.Select(X => X.Name)));
			foreach (Tile t in tiles) t.Visible = true;
			if (tileSIGNUP != null) tileSIGNUP.Visible = !MTSettings.ACCOUNT_FullSub;
			UpdateSize();
			// The reset layout is stored at once.
			StoreParams();
		}

		/// <summary>
		/// The room the visible tiles need (a dropped-down dashboard sizes its host by it).
		/// </summary>
		private void UpdateSize()
		{
			int visible = tileControl.Groups.Sum(g => g.Tiles.Count(t => t.Visible));
			// At most four columns are used. For example, 10 visible tiles give 4 columns and
			// (10+3)/4 = 3 rows; 0 visible tiles still count as one column and one row.
			int columns = Math.Max(1, Math.Min(4, visible));
			int rows = Math.Max(1, (visible + columns - 1) / columns);
			NeededWidth = columns * (tileControl.CellWidth + tileControl.CellSpacing) + tileControl.SurfacePadding.Horizontal;
			NeededHeight = rows * (tileControl.CellHeight + tileControl.CellSpacing) + tileControl.SurfacePadding.Vertical + (IsHosted ? mainMenu.Height : 0) + panelCOLORS.Height;
		}

		private void UpdateTileColors()
		{
			// This reapplies the palette that was last stored.
			UpdateColorPalette(_currentIndex);
		}

		private void SetTileText1(string name, string text)
		{
			Tile t = TileByName(name);
			// While UseSmallTiles is true, including whenever the control is hosted, Text1 is left
			// unchanged.
			if (t != null && !UseSmallTiles) t.Text1 = text;
		}

		public void UpdateTradeTiles()
		{
			bool configured = MTSettings.TradingIsConfigured;
			foreach (string name in new[] { "tileTradeTicket", "tileTradeAccountView", "tileTradeLog", "tileTradeSelectAccount" })
			{
				Tile t = TileByName(name);
				// These tiles are enabled by the account's trading permission, not by whether
				// trading is configured.
				if (t != null) t.Enabled = MTSettings.ACCOUNT_Trading;
			}
			// The selected account's name is shown, or "(none)" when trading is configured but no
			// account is picked.
			SetTileText1("tileTradeSelectAccount", configured ? (SelectedTradeAccount?.Name ?? "(none)") : "Not configured");
		}

		private void UpdateAlertEditorTile()
		{
			Tile t = TileByName("tileAlertEditor");
			if (t == null) return;
			// Missing alert settings count as 0.
			int count = MTSettings.Alerts?.Items?.Count ?? 0;
			// The count is pluralised: 1 gives "1 alert", while 0 or 2 give "0 alerts" or "2
			// alerts".
			SetTileText1("tileAlertEditor", $"{count} alert{(count == 1 ? "" : "s")}");
			// The image is set in both tile sizes, because only the text goes through
			// SetTileText1.
			t.Image = MTSettings.AlertsEnabled ? imageAlertActive : imageAlertPassive;
		}

		private void UpdateAlertLogTile()
		{
			int count = MTSettings.Alerts?.AlertLog?.Items?.Count ?? 0;
			SetTileText1("tileAlertLog", $"{count} triggered");
		}

		private void UpdateTradeLogTile()
		{
			int count = MTTradeManager.Current?.TradeLog?.Items?.Count ?? 0;
			// This gives "1 entry" for one entry, "3 entries" for three, and "0 entries" when
			// there is no trade manager or log.
			SetTileText1("tileTradeLog", $"{count} entr{(count == 1 ? "y" : "ies")}");
		}

		private void UpdateBackfillTiles()
		{
			// A source with no short name shows "(none)".
			SetTileText1("tileDataBFSource", MTSettings.CurrentApp.GetSiteShortName(MTSettings.DefaultBackfillSourceID) ?? "(none)");
			SetTileText1("tileDataHBFSource", MTSettings.CurrentApp.GetSiteShortName(MTSettings.DefaultHistBackfillSourceID) ?? "(none)");
		}

		private void UpdatePortfolioTiles()
		{
			int count = MTSettings.Portfolios?.Count ?? 0;
			SetTileText1("tilePortOpen", $"{count} portfolio{(count == 1 ? "" : "s")}");
		}

		private void UpdatePaintbarTile()
		{
			int count = Indicator.AvailablePaintbars?.Count ?? 0;
			SetTileText1("tilePaintbars", $"{count} available");
		}

		private void UpdateLocateReserveTile()
		{
			Tile t = TileByName("tileLocateReserve");
			// This can only hide the tile: once Visible is false it stays false here, even if the
			// service becomes operational.
			if (t != null) t.Visible = t.Visible && LocateReserve.Operational;
		}

		/// <summary>
		/// The account the trading tiles use: the one picked on the dashboard, else the only one.
		/// </summary>
		private TradeAccount GetAccountForTrading()
		{
			// An account picked on the dashboard takes precedence.
			if (SelectedTradeAccount != null) return SelectedTradeAccount;
			var accounts = MTSettings.TradeSites.Values.SelectMany(X => X.Accounts).ToList();
			// Across all sites, exactly one account is used automatically; zero accounts or
			// several give null.
			return accounts.Count == 1 ? accounts[0] : null;
		}

		private List<TilePopupItem> GetTradeAccounts(Color backColor, Color foreColor)
		{
			// An account without a Name is labelled by its AccountKey, and the account object is
			// carried as the item's value.
			return MTSettings.TradeSites.Values.SelectMany(X => X.Accounts)
				.Select(a => new TilePopupItem(a.Name ?? a.AccountKey, a, backColor, foreColor)).ToList();
		}

		private List<TilePopupItem> GetPortfolios(Color backColor, Color foreColor)
		{
			// The portfolios are ordered by name, and each item carries the PortID rather than the
			// portfolio object.
			return MTSettings.Portfolios.Values.OrderBy(X => X.Name)
				.Select(p => new TilePopupItem(p.Name, p.PortID, backColor, foreColor)).ToList();
		}

		/// <summary>
		/// A menu item dropped on the tiles shows its tile again, at the drop place.
		/// </summary>
		private void DragDropMenu(ToolStripMenuItem item, Point p)
		{
			// Items with no tag, or with a tag that no tile has, are ignored.
			Tile tile = GetTileByTag(item?.Tag as string);
			if (tile == null) return;
			var tiles = tileControl.Groups[0].Tiles;
			// p is in this control's coordinates and is converted through screen coordinates into
			// the tile control's. Only visible tiles can be the drop target.
			Tile target = tiles.FirstOrDefault(t => t.Visible && new Rectangle(t.X, t.Y, t.Width, t.Height).Contains(tileControl.PointToClient(PointToScreen(p))));
			tile.Visible = true;
			// The tile moves in front of the target. A drop on empty space or on the tile itself
			// only shows the tile where it already is.
			if (target != null && target != tile)
			{
				tiles.Remove(tile);
				tiles.Insert(tiles.IndexOf(target), tile);
			}
			UpdateSize();
			StoreParams();
		}

		private void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The layout is stored unless another handler has already cancelled the close.
			if (!e.Cancel) StoreParams();
		}

		private void ParentForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (ParentForm != null)
			{
				// The form's handlers are detached so they do not stay on the closed form.
				ParentForm.FormClosing -= ParentForm_FormClosing;
				ParentForm.FormClosed -= ParentForm_FormClosed;
			}
		}

		private void MTSettings_AppCultureChanged(object sender, PropertyChangedEventArgs e)
		{
			// The update is posted to the UI thread, and it reapplies the current tile size so the
			// tile texts are rebuilt and translated again.
			UIPost(a => SetSmallIcons(UseSmallTiles));
		}
		#endregion
	}
}
