/*
 * Drives the ribbon toggles that show or hide a level II window's side panels and options, and
 * builds the column layout of its main depth grid and its aggregate grid. The panel and option
 * click handlers first call SaveView so that current column widths and visibility go into
 * CurrentView. Each then sets the matching property and control, and calls UpdatePanelPositions or
 * UpdateL1Height when something becomes visible. PopulateColumns rebuilds both grids from
 * allColumns and CurrentView under each grid's CellUpdateLock, and SetMirrorOrder then reorders
 * the columns after the separator. The imbalances panel is built lazily on first access, and only
 * then subscribes to Imbalances.Changed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;

using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Shared;

namespace PRIRONOR {
	public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject {

		#region Private Data

		/// <summary>
		/// Lets callers test for the panel without triggering the lazy creation in imbalancesPanel.
		/// </summary>
		private bool imbalancesPanelCreated { get { return _imbalancesPanel != null; } }
		/// <summary>
		/// Any read of this property, including the Visible checks in the handlers below, creates,
		/// docks and wires the panel if it does not exist yet.
		/// </summary>
		private ImbalancesPanel imbalancesPanel {
			get {
				//make in on demand
				if (_imbalancesPanel == null) {
					_imbalancesPanel = new ImbalancesPanel();
					_imbalancesPanel.GetPrevClose = GetPrevClose;
					_imbalancesPanel.GetLastPrice = GetLastPrice;
					panelMain.Controls.Add(_imbalancesPanel);
					_imbalancesPanel.Dock = DockStyle.Top;
					_imbalancesPanel.Name = "imbalancesPanel";
					var controlIndex = panelMain.Controls.GetChildIndex(splitLevel1);
					panelMain.Controls.SetChildIndex(_imbalancesPanel, controlIndex);
					_imbalancesPanel.Symbol = StrSymbol;
					_imbalancesPanel.ContextMenuStrip = (ContextMenuStrip)MainPopupMenu;
					// Sits inside the null check, so the handler is attached once per window.
					Imbalances.Changed += Imbalances_Changed;
				}
				return _imbalancesPanel;
			}
		}
		/// <summary>
		/// Gives 0 until symbol data has arrived.
		/// </summary>
		private double GetPrevClose() {
			return lastSymData?.PrevClose ?? 0d;
		}
		private double GetLastPrice() {
			return ((SymbolPersistentData)lastSymData)?.Last ?? 0d;
		}

		/// <summary>
		/// The early checks avoid posting work to a closed window or one without a handle; the
		/// posted lambda checks again because the window can close before it runs.
		/// </summary>
		private void Imbalances_Changed(object source, ImbalanceReserveEventArgs e) {
			if (IsClosed || IsDisposed || !IsHandleCreated)
				return;
			try {
				UIPost((dummy) => {
					if (IsClosed || IsDisposed) return;
					// The panel shows only when the user's toggle is on and imbalances are either
					// active or forced on manually; Visible is written only when it differs.
					var showImb = ShowImbalance && (Imbalances.Active || ImbalancesShowManual);
					if (imbalancesPanel.Visible != showImb) {
						if (MTLogging.Level(10)) Trace.WriteLine($"LEVEL II IMBALANCES CHANGING from {!showImb} to {showImb} on Symbol={Symbol}, win={SafeText}");
						imbalancesPanel.Visible = showImb;
						if (showImb) UpdatePanelPositions();
					}
				}, null, MTErrorObj.Actions.Log);
			}
			catch (Exception w) {
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, w);
				Trace.WriteLine("LevelIIWindow.Imbalances_Changed: ERROR STACK Trace:\r\n" + MiscUtil.GetStackTrace(10));
			}
		}

		#endregion

		/// <summary>
		/// Dispatches on the toggle's Name; buttons without a name, or senders that are not ribbon
		/// toggles, are ignored.
		/// </summary>
		private void MenuPanels_Click(object sender, EventArgs e) {
			try {
				SaveView();
				var b = sender as RibbonToggleButton;
				if (b == null) return;
				var n = b.Name;
				if (String.IsNullOrWhiteSpace(n)) return;
				switch (n) {
					case "SOURCE":
						panSource.Visible = ShowSiteName = b.Pressed;
						if (ShowSiteName) UpdatePanelPositions();
						break;
					case "LEVELI":
						splitLevel1.Visible = ShowLevelI = b.Pressed && IsL1Streamer;
						menuVWAPExchange.Enabled = ShowLevelI;
						menuPosition.Enabled = ShowLevelI && TradingEnabled;
						if (ShowLevelI) {
							menuVWAPExchange.Pressed = ShowVWAPExchangeRow;
							menuPosition.Pressed = ShowPositionInfo;
						}
						else {
							// update panels when L1 hidden so upon return defaults are showing
							menuVWAPExchange.Pressed = true;
							menuVWAPExchange.Pressed = false;
							menuPosition.Pressed = true;
							menuPosition.Pressed = false;
						}
                        if (ShowLevelI) {
							UpdatePanelPositions();
							UpdateL1Height();
						}
						break;
					case "VWAPEXCHANGE":
						ShowVWAPExchangeRow = b.Pressed;
						UpdateL1Height();
						break;
					case "TRADE_POSITION":
						ShowPositionInfo = b.Pressed;
						UpdateL1Height();
						break;
					case "IMB":
						ShowImbalance = b.Pressed;
						imbalancesPanel.Visible = ShowImbalance && (Imbalances.Active || ImbalancesShowManual);
						if (imbalancesPanel.Visible)
							UpdatePanelPositions();
						break;
					case "AGGREGATE":
						// Pressed takes the level count from ribNumAggregates, and unpressed
						// stores 0, which PopulateColumns treats as hiding panAgg. For example, a
						// value of 5 gives five AggGrid rows.
						ShowAggregateLevels = (b.Pressed ? (int)ribNumAggregates.Value : 0);
						ribNumAggregates.Enabled = b.Pressed;
						PopulateColumns();
						RedrawDepth(null);
						break;
					case "GRAPH":
						ShowAggregateGraph = b.Pressed;
						RedrawDepth(null);
						break;
					case "TRADE_BALANCES":
						ShowTradeBalances = b.Pressed;
						balancesPanel.Visible = ShowTradeBalances;
						balancesPanel.UpdateData();
						if (ShowTradeBalances) UpdatePanelPositions();
						break;
					case "TRADE_QTYTABS":
						ShowTradeQTYTabs = b.Pressed;
						qtyPanel.Visible = ShowTradeQTYTabs;
						qtyPanel.UpdateTabs(true);
						if (ShowTradeQTYTabs) UpdatePanelPositions();
						break;
					case "TRADE_SAVEDORDERS":
						TradeShowSavedOrders = b.Pressed;
						// The saved orders panel needs trading enabled, the ticket shown, the
						// account setting allowing it and this toggle; the toggle alone is not
						// enough.
						var visible = _tradingEnabled && TradeShowTicket && MTSettings.ACCOUNT_AllowSavedOrders && TradeShowSavedOrders;
						orderTypePanel.Visible = visible;
						orderTypePanel.UpdateButtonColors();
						if (TradeShowSavedOrders) UpdatePanelPositions();
						break;
				}
			}
			catch (Exception w) {
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, w);
			}
		}
		private void MenuOptions_Click(object sender, EventArgs e) {
			try {
				SaveView();
				var b = sender as RibbonToggleButton;
				if (b == null) return;
				var n = b.Name;
				if (String.IsNullOrWhiteSpace(n)) return;
				switch (n) {
					case "HIDEODDLOTS":
						HideOddLots = b.Pressed;
						break;
					case "HIDEPOSTPRENYSE":
						HidePostPreNYSE = b.Pressed;
						break;
					case "ROUNDLOTS":
						RoundLots = b.Pressed;
						break;
					case "SHOWOPENORDERS":
						ShowOpenOrders = b.Pressed;
						// Keeps the separate ribbon checkbox in step with the menu toggle.
						ribCBShowOpenOrders.Checked = ShowOpenOrders;
						break;
					case "SHOWLULD":
						ShowLULD = b.Pressed;
						break;
					case "SHOWDISPLAYSIZE":
						ShowDisplaySize = b.Pressed;
						if (TradeUC != null) {
							TradeUC.UpdateDisplaySize();
							// The compact ticket is resized explicitly after the display size
							// change.
							if (TradeUC is TradeTicketCompactUC compact) compact.ForceResize();
						}
						break;
				}
			}
			catch (Exception w) {
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, w);
			}
		}
		/// <summary>
		/// Refreshes each toggle's pressed and enabled state from the window's properties every
		/// time the menu opens. SHOWDISPLAYSIZE has no case here.
		/// </summary>
		private void ribMenuOptions_DropDown(object sender, EventArgs e) {
			foreach (RibbonItem ri in ribMenuOptions.Items) {
				var b = ri as RibbonToggleButton;
				switch (ri.Name) {
					case "HIDEPOSTPRENYSE":
						b.Pressed = HidePostPreNYSE;
						break;
					case "HIDEODDLOTS":
						b.Pressed = HideOddLots;
						break;
					case "ROUNDLOTS":
						b.Pressed = RoundLots;
						break;
					case "SHOWOPENORDERS":
						b.Pressed = ShowOpenOrders;
						b.Enabled = TradingEnabled;
						break;
					case "SHOWLULD":
						b.Pressed = ShowLULD;
						b.Enabled = StreamerSupportsLULD;
						break;
				}
			}
		}

		#region Column collection stuff

		/// <summary>
		/// Adds one toggle per column listed before SEPARATOR in allColumns, so only the bid-side
		/// columns appear. "Bid " is stripped from the text, so a "Bid Size" entry reads "Size".
		/// The Tag keeps the MTColumn for MenuColumns_Click.
		/// </summary>
		private void PopulateColumnList(object Dummy = null) {
			if (IsClosed || IsDisposed)
				return;
			try {
				ribMenuColumns.Items.Clear();
				for (int g = 0; g < allColumns.Count; g++) {
					if (allColumns[g].ColumnID == "SEPARATOR") break;
					var tb = new RibbonToggleButton {
						Name = allColumns[g].ColumnID,
						Text = allColumns[g].FullName.Replace("Bid ", "").Trim(),
						Tag = allColumns[g],
						SelectableInListItem = true,
						CanDepress = true
					};
					tb.Click += new EventHandler(MenuColumns_Click);
					ribMenuColumns.Items.Add(tb);
				}
			}
			catch (Exception w) {
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, w);
			}
		}
		/// <summary>
		/// Shows or hides a bid column together with its ask twin. BIDVOLDLR also drives the two
		/// volume-dollar columns of AggGrid.
		/// </summary>
		private void MenuColumns_Click(object sender, EventArgs e) {
			try {
				var b = sender as RibbonToggleButton;
				if (b == null) return;
				var n = (b.Tag as MTColumn).ColumnID;
				if (String.IsNullOrWhiteSpace(n)) return;
				Column c = Grid.Cols[n];
				Column linked = null;
				Column aggc = null, aggLinked = null;
				switch (n) {
					case "BIDMMID":
						linked = Grid.Cols["ASKMMID"];
						break;
					case "BIDNUM":
						linked = Grid.Cols["ASKNUM"];
						break;
					case "BIDSIZE":
						linked = Grid.Cols["ASKSIZE"];
						break;
					case "BIDVOLDLR":
						linked = Grid.Cols["ASKVOLDLR"];
						aggc = AggGrid.Cols["BIDVOLDLR"];
						aggLinked = AggGrid.Cols["ASKVOLDLR"];
						break;
					case "BID":
						linked = Grid.Cols["ASK"];
						break;
					case "BIDTICK":
						linked = Grid.Cols["ASKTICK"];
						break;
					case "BIDTIME":
						linked = Grid.Cols["ASKTIME"];
						break;
				}
				if (b.Pressed) {
					c.Visible = true;
					linked.Visible = true;
				}
				else {
					// Refuses to hide the last visible bid-side column, or price, by re-pressing
					// the button and returning without changing the grid. For example, with a
					// NumColumnsVisible of 1, unpressing any column leaves it shown.
					if (1 == NumColumnsVisible || (n == "BID" || n == "ASK")) {
						b.Pressed = true;
						return;
					}
					c.Visible = false;
					linked.Visible = false;
				}
				// Price columns are forced visible after every change.
				Grid.Cols["BID"].Visible = true;
				Grid.Cols["ASK"].Visible = true;
				if (aggc != null) {
					aggc.Visible = b.Pressed;
					aggLinked.Visible = b.Pressed;
					ResizeAllAggGridColumns(false);
				}
				ResizeAllGridColumns(false);
			}
			catch (Exception w) {
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, w);
			}
		}

		/// <summary>
		/// Counts visible columns up to the first one named SEPARATOR, which is the bid side of the
		/// layout PopulateColumns builds. It is 0 before the grid exists.
		/// </summary>
		public int NumColumnsVisible {
			get {
				if (Grid == null || Grid.Cols == null)
					return 0;
				var applicableColumns = 0;
				foreach (Column c in Grid.Cols) {
					if (c.Name == "SEPARATOR") break;
					if (c.Visible) applicableColumns++;
				}
				return applicableColumns;
			}
		}
		
		/// <summary>
		/// Returns without clearing when the grid has no columns, so a grid that is not yet built
		/// cannot wipe the saved view. Otherwise it rebuilds the view from every non-fixed column's
		/// name, width, visibility and bold state.
		/// </summary>
		public void SaveView() {
			if (Grid.Cols == null || Grid.Cols.Count == 0) return;
			CurrentView.Columns.Clear();
			for (var col = Grid.Cols.Fixed; col < Grid.Cols.Count; col++) {
				_currentView.Columns.Add(new ColParams(Grid.Cols[col].Name, Grid.Cols[col].Width, Grid.Cols[col].Visible) { Bold = Grid.Cols[col].IsBold() });
			}
		}
		private bool ReversePriceVolume { get; set; }

		/// <summary>
		/// _columnsPopulated is false while the grids are rebuilt. BeginUpdate/EndUpdate in
		/// try/finally makes redraw resume even if a step throws.
		/// </summary>
		private void PopulateColumns() {
			if (IsClosed || IsDisposed)
				return;
			_columnsPopulated = false;

			lock (Grid.CellUpdateLock) {
				Grid.BeginUpdate();
				try {
					Grid.Clear(ClearFlags.All);
					allColumns.Reset();
					// A saved view without a shown column (older layouts kept one) would leave the grid
					// blank: it gets the default columns.
					if (!CurrentView.Columns.Any(c => c != null && c.Visible)) allColumns.SetDefaultView(CurrentView);
					// Validate runs after any default fill, so the view matches the freshly reset
					// column list before it is applied.
					CurrentView.Validate(allColumns, allColumns.ListType, false);
					Grid.Cols.Count = allColumns.Count;
					Grid.Rows.Count = 1;
					Grid.Cols.Fixed = 0;
					Grid.Rows.Fixed = 1;
					for (int i = 0; i < allColumns.Count; i++) {
						// Every column is first created hidden; ConfigureViewColumns then applies
						// the view's width and visibility, so columns the view does not list stay
						// hidden.
						CreateColumn(allColumns[i], Grid.Cols[i], false);
					}
					ConfigureViewColumns(CurrentView);
					UpdateCellAllignment(true);
					UpdateDisplayFormats();
					Grid.Cols["SEPARATOR"].Width = (9);
					SetMirrorOrder(Grid, MirrorView);
				}
				finally {
					Grid.EndUpdate();
				}
			}


			lock (AggGrid.CellUpdateLock) {
				AggGrid.BeginUpdate();
				try {
					// AggGrid has a fixed seven-column layout: bid volume dollars, bid size and
					// price (their order depends on ReversePriceVolume), separator, ask size, ask
					// price and ask volume dollars. It has one row per aggregate level and no
					// fixed rows.
					AggGrid.Cols.Count = 7;
					AggGrid.Rows.Count = 1;
					AggGrid.Rows.Count = ShowAggregateLevels;
					AggGrid.Cols.Fixed = 0;
					AggGrid.Rows.Fixed = 0;
					if (ShowAggregateLevels > 0) {
						panAgg.Visible = true;
						// The +2 adds room beyond the rows; for example, a row height of 18 with 3
						// levels gives 56.
						panAgg.Height = (AggGrid.RowHeight * ShowAggregateLevels) + 2;
						// Both volume-dollar columns take their visibility from the main view's
						// BIDVOLDLR entry, and are hidden when the view lacks it.
						CreateColumn(allColumns["BIDVOLDLR"], AggGrid.Cols[0], CurrentView.GetColumn("BIDVOLDLR")?.Visible ?? false);
						if (ReversePriceVolume) {
							CreateColumn(allColumns["BID"], AggGrid.Cols[1]);
							CreateColumn(allColumns["BIDSIZE"], AggGrid.Cols[2]);
						}
						else {
							CreateColumn(allColumns["BIDSIZE"], AggGrid.Cols[1]);
							CreateColumn(allColumns["BID"], AggGrid.Cols[2]);
						}
						CreateColumn(allColumns["SEPARATOR"], AggGrid.Cols[3]);
						if (ReversePriceVolume) {
							CreateColumn(allColumns["ASK"], AggGrid.Cols[5]);
							CreateColumn(allColumns["ASKSIZE"], AggGrid.Cols[4]);
						}
						else {
							CreateColumn(allColumns["ASKSIZE"], AggGrid.Cols[4]);
							CreateColumn(allColumns["ASK"], AggGrid.Cols[5]);
						}
						UpdateCellAllignment(false);
						CreateColumn(allColumns["ASKVOLDLR"], AggGrid.Cols[6], CurrentView.GetColumn("BIDVOLDLR")?.Visible ?? false);
						AggGrid.Cols["SEPARATOR"].Width = (3);
						SetMirrorOrder(AggGrid, MirrorView);
					}
					else {
						panAgg.Visible = false;
					}
				}
				finally {
					AggGrid.EndUpdate();
				}
			}

			// The flag is set only after both grids are rebuilt; the aggregate resize runs only
			// when levels are shown.
			_columnsPopulated = true;
			ResizeAllGridColumns(false);
			if (ShowAggregateLevels > 0) ResizeAllAggGridColumns(false);
		}
		/// <summary>
		/// True aligns the main grid: market maker and price at left-top, time at right-top, size
		/// by VolumeAlign and everything else at right-center. False touches only AggGrid's price
		/// and size columns.
		/// </summary>
		private void UpdateCellAllignment(bool Main) {
			if (Main) {
				for (int i = 0; i < Grid.Cols.Count; i++) {
					switch (Grid.Cols[i].Name) {
						case "BIDMMID":
						case "ASKMMID":
						case "BID":
						case "ASK":
							Grid.Cols[i].TextAlign = TextAlignEnum.LeftTop;
							break;
						case "BIDTIME":
						case "ASKTIME":
							Grid.Cols[i].TextAlign = TextAlignEnum.RightTop;
							break;
						case "BIDSIZE":
						case "ASKSIZE":
							Grid.Cols[i].TextAlign = VolumeAlign;
							break;
						default:
							Grid.Cols[i].TextAlign = TextAlignEnum.RightCenter;
							break;
					}
				}
			}
			else {
				for (int i = 0; i < AggGrid.Cols.Count; i++) {
					switch (AggGrid.Cols[i].Name) {
						case "BID":
						case "ASK":
							AggGrid.Cols[i].TextAlign = TextAlignEnum.LeftTop;
							break;
						case "BIDSIZE":
						case "ASKSIZE":
							AggGrid.Cols[i].TextAlign = VolumeAlign;
							break;
					}
				}
			}
		}


		/// <summary>
		/// Returns false and leaves the column untouched when the settings are null, for example
		/// when an allColumns name lookup finds nothing. Otherwise it sets a 55-pixel width with no
		/// resizing, sorting or editing but allows dragging, and attaches a QuoteColumnManager as
		/// UserData.
		/// </summary>
		private bool CreateColumn(MTColumn colSettings, Column col, bool isVisible = true) {
			if (colSettings == null) return false;
			colSettings.InstanceExists = true;
			col.Caption = colSettings.FullName;
			col.Name = colSettings.ColumnID;
			col.Width = 55;
			col.Visible = isVisible;
			col.AllowResizing = false;
			col.AllowSorting = false;
			col.AllowEditing = false;
			col.AllowDragging = true;
			col.UserData = new QuoteColumnManager(col, colSettings);
			return true;
		}
		/// <summary>
		/// Always returns true; ConfigureColumn's result is not used.
		/// </summary>
		private bool ConfigureViewColumns(ColumnView view) {
			for (int i = 0; i < view.Columns.Count; i++) {
				if (ConfigureColumn(view.Columns[i])) {
				}
			}
			return true;
		}
		/// <summary>
		/// Skips view entries whose ID is not in allColumns. Otherwise it applies the saved width
		/// and visibility, drops the left margin on price columns and restores bold through
		/// HightlightColumn.
		/// </summary>
		private bool ConfigureColumn(ColParams viewColumn) {
			MTColumn foundColumn = allColumns[viewColumn.ID];
			if (foundColumn == null) return false;
			Column col = Grid.Cols[viewColumn.ID];
			col.Width = viewColumn.Width;
			col.Visible = viewColumn.Visible;
			switch (viewColumn.ID) {
				case "BID":
				case "ASK":
					col.StyleDisplay.Margins.Left = 0;
					break;
			}
			HightlightColumn(col, viewColumn.Bold, false, false);
			return true;
		}
		private void SetupLED() {
			StreamerLED = new StatusLED();
			StreamerLED.CanvasSize = 16;
			StreamerLED.ImageSize = 13;
			LEDUpdater = new LEDStreamerUpdater();
			// The updater's level count is matched to the LED it drives.
			LEDUpdater.NumLevels = StreamerLED.NumLevels;
		}
		/// <summary>
		/// Moves the grid columns that follow SEPARATOR in allColumns to the positions right after
		/// the grid's separator, in list order, or reversed when Mirror is set. For example, with
		/// ASK, ASKSIZE, ASKTIME after the separator, mirroring yields ASKTIME, ASKSIZE, ASK. Names
		/// the grid lacks, such as in AggGrid, are skipped without using up a position. Bid-side
		/// columns are not moved.
		/// </summary>
		private void SetMirrorOrder(BaseGrid grid, bool Mirror) {
			int columnIndex = grid.Cols["SEPARATOR"].Index;
			int separatorIndexInAll = allColumns.IndexOf(allColumns["SEPARATOR"]);

			int currentOuputIndex = columnIndex + 1;
			if (Mirror) {
				for (int i = allColumns.Count - separatorIndexInAll - 1; i > 0; i--) {
					var col = grid.Cols[allColumns[separatorIndexInAll + i].ColumnID];
					if (col != null) {
						col.Move(currentOuputIndex++);
					}
				}
			}
			else {
				for (int i = 1; i < allColumns.Count - separatorIndexInAll; i++) {
					var col = grid.Cols[allColumns[separatorIndexInAll + i].ColumnID];
					if (col != null) {
						col.Move(currentOuputIndex++);
					}
				}
			}
		}

		#endregion

	}
}
