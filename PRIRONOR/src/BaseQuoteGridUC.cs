/*
 * Shows quote and portfolio rows as tiles, routes tile input back to the grid, and builds hover
 * tooltips for both the grid and the tile views. PopulateTiles rebuilds the tile groups from
 * CurrentSymbolList, using the row managers keyed by item ID, while holding the grid's cell-update
 * lock. Tile clicks, checks and moves select the matching grid row and then open the trade ticket,
 * activate or link the symbol, show a menu, or save the new portfolio order. Tooltip text depends
 * on which cell image is under the mouse and appears after a delay that a shared cancellation
 * source can cancel. The fields ToolTipShownText and CellCursor track the shown text and the
 * cursor swap, so repeated mouse moves over the same item change nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Tile;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Properties;

namespace PRIRONOR
	{
	/// <summary>
	/// Common base class for grid and tile views of quote and portfolio rows
	/// </summary>
	public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
		{
		#region Portfolio
		/// <summary>
		/// Finds the underlying of an option symbol and returns its last price and yield. The
		/// Level1 ETF streamer is tried first, and only when L1SubType is Level1_ETF; the snapshot
		/// lookup comes next. A source counts only when it returns data with a nonzero Last.
		/// Returns false with both outputs zeroed when the contract has no underlying or neither
		/// source has a price.
		/// </summary>
		private bool _getUnderlyingGreekData(string optionSymbol, out double underlyingPrice, out double underlyingYield)
			{
			MTSymbolContract symbolContract = new MTSymbolContract(optionSymbol);
			if (!string.IsNullOrWhiteSpace(symbolContract.Underlying))
				{
				SymbolData sd = null;
				if (L1SubType == StreamerSymbolSubType.Level1_ETF)
					{
					sd = CurrentStreamer.GetSymbolDataForL1(symbolContract.Underlying, false, false);
					if (sd != null && sd.Last != 0.0)
						{
						underlyingPrice = sd.Last;
						underlyingYield = sd.Yield;
						return true;
						}
					}

				// fall back to the BLMF or Realtime snapshot
				sd = SData.Current.FindSymbolItem(symbolContract.Underlying, true);
				if (sd != null && sd.Last != 0.0)
					{
					underlyingPrice = sd.Last;
					underlyingYield = sd.Yield;
					return true;
					}
				}

			// Both out values must be assigned on this path because every earlier return sets them
			// only on success.
			underlyingPrice = 0.0;
			underlyingYield = 0.0;
			return false;
			}
		/// <summary>
		/// Handles tile order saving only. No grid sort saving for Port grids.
		/// </summary>
		public virtual void TileOrderSave()
			{
			// First, check to see that there really is a change, if not, just return (some gratuitous tile
			// moved events are raised as the internal controls are cleared and recreated after a tile sort).
			List<PortItem> oldlist = GetSymbolList(false);
			List<PortItem> newlist = GetTileSymbolList();
			// A true result from ComparePortLists means the tile order matches the stored list, so
			// nothing is saved.
			if (ComparePortLists(oldlist, newlist)) { return; }

			if (Portfolio != null)
				{
				// The saved order follows GetTileSymbolList, so each group's header item comes
				// right after that group's tiles.
				Portfolio.SetReorderList(newlist, false);
				}
			}

		/// <summary>
		/// Flattens the tile groups into PortItems in display order: each group's tiles first, then
		/// the group's own item. For example, group H with tiles X and Y gives X, Y, H. Tiles whose
		/// Tag is not a QuoteRowManager are skipped. Returns an empty list in grid mode or when
		/// there are no groups, and null after logging if the walk throws.
		/// </summary>
		internal List<PortItem> GetTileSymbolList()
			{
			MTTileControl tc = TileControl;
			if (DisplayType == BaseQuoteGridDisplayType.Grid || tc.Groups.Count == 0)
				return new List<PortItem>();
			try
				{
				List<PortItem> list = new List<PortItem>();
				foreach (Group grp in tc.Groups)
					{
					foreach (Tile tile in grp.Tiles)
						{
						if (tile.Tag is QuoteRowManager)
							list.Add((tile.Tag as QuoteRowManager).PortItemSymbol);
						}
					// Group header rows follow their tiles.
					if (grp.Tag is QuoteRowManager)
						list.Add((grp.Tag as QuoteRowManager).PortItemSymbol);
					}
				return list;
				}
			catch (Exception X)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					$"BaseQuoteGrid.GetTileSymbolList - ERROR: {X.Message}", null, X, "GRID");
				return null;
				}
			}
		#endregion

		/// <summary>
		/// Returns the parent's context only while the parent exists and is not closed, otherwise
		/// null. The delayed tooltip actions receive this method as a delegate, not as a value.
		/// </summary>
		protected SynchronizationContext GetSyncContext()
			{
			if (MTParent != null && !MTParent.IsClosed)
				return MTParent.SyncContext;
			else
				return null;
			}

		#region Tiles
		/// <summary>
		/// Sets Pos to -1 on the moved tile's item before saving the order. The null-conditional
		/// checks let a move with no tile or tag still reach TileOrderSave.
		/// </summary>
		private void _tileControl_TileMoved(object sender, MTTileMoveEventArgs e)
			{
			QuoteRowManager m_r = e?.Tile?.Tag as QuoteRowManager;
			if (m_r?.PortItemSymbol != null)
				m_r.PortItemSymbol.Pos = -1;
			TileOrderSave();
			}

		private void TileControl_TileClicked(object sender, TileEventArgs e)
			{
			TileClickHandler(e.Tile);
			}
		/// <summary>
		/// Handles a tile click in order of precedence: an icon click handled by ImageClickHandler,
		/// then a bid or ask click that sends a one-leg limit order to the ticket, and otherwise
		/// symbol activation, either locally or through the link group.
		/// </summary>
		private void TileClickHandler(Tile tile)
			{
			if(tile == null) { return; }
			try
				{
				QuoteRowManager m_r = tile.Tag as QuoteRowManager;
				if (m_r == null || m_r.Row == null)
					{
					if (MTLogging.Level(10)) Trace.WriteLine($"TILE CLICKED on {Parent.Text}, But tag is null or Row is null", "~INF~");
					return;
					}
				// Selects the grid row behind the tile, so handlers that work from the grid
				// selection act on the same row.
				Grid.Row = Grid.RowSel = m_r.Row.Index;
				Point tilePoint_screen = Control.MousePosition;
				Point mousePoint_form = ParentForm.PointToClient(tilePoint_screen);
				Point tileLocationInForm = tile.GetTileLocation();
				tileLocationInForm.Y += tile.Height;
				// Passes the handler's icon row count, or 1 when no tile handler exists yet.
				MTCellImage.ImageClickType cit = m_r.CellImage.GetImageClickType(tile, mousePoint_form, (tileHandler == null) ? 1 : tileHandler.IconRows);
				if (MTLogging.Level(10)) Trace.WriteLine($"TILE CLICK: sender={tile.Name}, ItemID={m_r.GridSymbol.ItemID}, Symbol={m_r.GridSymbol.Symbol}, ClickType={cit}, MousePos={mousePoint_form} X={tile.X}, Y={tile.Y}, Window Text={Parent.Text}");

				if (ImageClickHandler(cit, m_r.Row.Index))
					return; // Method internally handles send to ticket or set active symbol.
							// (Return==true the click was handled before we get here).

				if (tileHandler != null)
					{
					OrderUpdateType orderType = OrderUpdateType.None;
					TileClickType tileClickType = tileHandler.GetClickType(tile as QuoteTile, mousePoint_form);
					decimal orderPrice = 0;
					// A Bid click buys at the bid and an Ask click sells at the ask, but only when
					// a single- or double-click trade setting allows it. Any other case leaves
					// orderType at None and falls through to symbol activation.
					switch (tileClickType)
						{
						case TileClickType.Bid:
							if (AllowTradeDoubleClickBIDASK || AllowTradeSingleClickBIDASK)
								{
								orderType = OrderUpdateType.LimitPrice | OrderUpdateType.Side_Buy;
								orderPrice = (decimal)m_r.SymbolData.Bid;
								}
							break;
						case TileClickType.Ask:
							if (AllowTradeDoubleClickBIDASK || AllowTradeSingleClickBIDASK)
								{
								orderType = OrderUpdateType.LimitPrice | OrderUpdateType.Side_Sell;
								orderPrice = (decimal)m_r.SymbolData.Ask;
								}
							break;
						}

					if (orderType != OrderUpdateType.None)
						{
						Order o = new Order();
						TradeLeg leg = o.AddLeg();
						leg.Symbol = m_r.mtSymbol.Symbol;
						leg.LimitPrice = orderPrice;

						// Price is added to every ticket order. Quantity is added only when
						// portfolios are in use, the grid has a QUANTITY column and QTY is
						// nonzero. For example, a Bid click with QTY 100 sends LimitPrice,
						// Side_Buy, Price and Quantity with leg quantity 100.
						orderType |= OrderUpdateType.Price;
						if (UsePortfolios)
							{
							decimal quantity = 0;
							if(Grid.Cols.Contains("QUANTITY"))
								quantity = (decimal)m_r.GridSymbol.QTY;
							if (quantity != decimal.Zero)
								{
								leg.Quantity = quantity;
								orderType |= OrderUpdateType.Quantity;
								}
							}

						SendToTradeTicket(o, orderType);
						return;
						}
					}

				MTSymbol mtSymbol = m_r.mtSymbol;
				MTParent.ActiveWindowSymbol = mtSymbol;
		// An unlinked window, or one whose link group has no subscribers, activates the item
		// locally. Otherwise the group symbol is set and RowClicked is raised on a thread-pool
		// task, so in that branch RowClicked handlers run off the UI thread.
		if (MTParent.SymbolLinkColor == MTLinkColor.None || ! MTSettings.SymbolLinkMgr.IsGroupSubscribed(MTParent.SymbolLinkColor))
					OnItemActivate();
				else
					{
					Task.Factory.StartNew(() =>
						{
						MTSettings.SymbolLinkMgr.SetGroupSymbol(MTParent.SymbolLinkColor, mtSymbol, "BaseQuoteGridUC.TileClickHandler.Task", 0d);
						OnRowClicked(mtSymbol.Symbol);
						}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).LogExceptions();
				}
			}
			catch (Exception X)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, X);
				}
			}

		private void TileControl_TileChecked(object sender, TileEventArgs e)
			{
			if(e.Tile == null) { return; }
			TileCheckedHandler(e.Tile);
			}

		/// <summary>
		/// Treats a tile check as a menu trigger. It acts only when the tile became checked, stores
		/// the tile in ClickedTile and unchecks it at once so a later check is seen again. If
		/// unchecking raises the event, that call returns at the Checked test.
		/// </summary>
		private void TileCheckedHandler(Tile tile)
			{
			if (tile == null) { return; }
			try
				{
				if (!tile.Checked) return;
				ClickedTile = tile;
				tile.Checked = false;

				QuoteRowManager m_r = tile.Tag as QuoteRowManager;
				QuoteRowManager tag;
				if ((tag = m_r) == null || tag.Row == null)
					return;
				Grid.Row = Grid.RowSel = m_r.Row.Index;

				Point tileLocationInForm = tile.GetTileLocation();
				// The menu opens at the tile's bottom-left corner, found by adding the tile height
				// to its form location.
				tileLocationInForm.Y += tile.Height;

				// The check is ignored while _tileMenuIsOpen is set and TileMenu's Tag holds this
				// tile's name.
				if (_tileMenuIsOpen)
					if (TileMenu.Tag is string && (string)TileMenu.Tag == tile.Name)
						return;

				MTThemedContextMenu contextMenu = GetTileMenu(tile);
				if (contextMenu != null)
					{
					contextMenu.Tag = tile.Name;
					contextMenu.Show(ParentForm, tileLocationInForm);
					}
				}
			catch (Exception X)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, X);
				}
			}

		private void TileControl_MouseLeave(object sender, EventArgs e)
			{
			CellToolTipHide();
			}

		private void TileControl_MouseMove(object sender, MouseEventArgs e)
			{
			// Converts the tile control's mouse coordinates to form coordinates, which
			// TileToolTipMove expects.
			TileToolTipMove(ParentForm.PointToClient(TileControl.PointToScreen(e.Location)));
			}

		// ContextMenu for Tile view
		public virtual MTThemedContextMenu GetTileMenu(Tile tile)
			{
			// Turns on the popup's inline chart only when the current tile handler includes
			// charts, and false when there is no handler. It then returns the parent's shared
			// popup menu.
			MainPopupInlineChart = ( tileHandler?.IncludeChart ?? false );
			return MTParent.MainPopupMenu;
			}

		/// <summary>
		/// Built once on first use. Opened sets _tileMenuIsOpen, and Closed clears it 200 ms later
		/// on the UI thread through UIPost. SkinIt is applied on every get.
		/// </summary>
		public MTThemedContextMenu TileMenu
			{
			get
				{
				if (_hideTileMenu == null)
					{
					_hideTileMenu = new MTThemedContextMenu();
					_hideTileMenu.Opened += (sender, e) =>
					{
						_tileMenuIsOpen = true;
					};
					_hideTileMenu.Closed += (sender, e) =>
					{
						// LongRunning asks the scheduler for a dedicated thread, so the sleep does
						// not hold a pool thread.
						Task.Factory.StartNew(new Action(() =>
							{      // Fixes inability to reopen with TileChecked
									// (b/c of race condition resetting _tileMenuIsOpen).
								Thread.Sleep(200);
								UIPost(new SendOrPostCallback((a) =>
									{
										_tileMenuIsOpen = false;
									}));
							}), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions();
					};
					_hideTileMenu.Items.Add(new ToolStripMenuItem());
					}
				return _hideTileMenu.SkinIt();
				}
			}

		/// <summary>
		/// When a handler exists, the setter pushes the value to it and rebuilds the tiles. When
		/// there is none, the value is only stored and is applied at the next population.
		/// </summary>
		public bool TileBackgroundBasedOnChange
			{
			get { return _tileBackgroundBasedOnChange; }
			set
				{
				_tileBackgroundBasedOnChange = value;
				if (tileHandler != null)
					{
					tileHandler.BackgroundBasedOnChange = _tileBackgroundBasedOnChange;
					PopulateTiles();
					}
				}
			}

		/// <summary>
		/// Rebuilds every tile from CurrentSymbolList. It returns without work in grid mode, with a
		/// null list, when rows can't be populated, when disposed or closed, or when GetAllQRMs
		/// fails. TilePopulateCompleted is raised in the finally block only once the locked section
		/// has been entered, so these early returns do not raise it.
		/// </summary>
		private void PopulateTiles()
			{
			List<PortItem> origpart = CurrentSymbolList;

			if (DisplayType == BaseQuoteGridDisplayType.Grid || origpart == null || ! CanPopulateRows) return;
			if (IsDisposed || IsClosed) { return; }

			// create local QuoteRowManagers lookup
			Dictionary<string, QuoteRowManager> m_rows = null;
			// The lookup is keyed by ItemID, the key each PortItem is matched against below.
			if( ! GetAllQRMs(out m_rows, true) ) return;
			lock (Grid.CellUpdateLock)
				{
				try
					{
					MTTileControl tc = TileControl;
					Group grp = new Group();
					grp.Text = tileGroupText;
					_tileLookup.Clear();

					// Lazy load and initialize the appropriate tile handler if needed.
					if (tileHandler != null && tileHandler.GetType() != QuoteTileHandlerBase.GetHandlerType(DisplayType))
						{
						tileHandler.Dispose();
						tileHandler = null;
						}
					if (tileHandler == null)
						{
						tileHandler = QuoteTileHandlerBase.GetHandler(DisplayType, tc);
						InitTileControl(tileHandler.GetXMLSetup());
						tileHandler.ChartManager = ChartManager;
						}
					tileHandler.GetTileSettings();

					// Populate the tiles.
					tc.Groups.Clear(true); // Dispose them,
					// Colours are copied from the grid styles on every population, so tiles follow
					// the current scheme. The highlight uses the scheme's TileHighlightBack unless
					// it is empty, in which case the full-row highlight is used. With no scheme,
					// HighlightBackColor is left unchanged.
					tileHandler.MainBackColor = Grid.Styles.Normal.GetBorder().Color;
					if (Grid.CurrentColorScheme != null)
						{
						if (Grid.CurrentColorScheme.TileHighlightBack == Color.Empty)
							tileHandler.HighlightBackColor = Grid.StyleHighlightFullRow.GetBackColor();
						else
							tileHandler.HighlightBackColor = Grid.CurrentColorScheme.TileHighlightBack;
						}
					tileHandler.TileBackColor = Grid.Styles.Normal.GetBackColor();
					tileHandler.MainForeColor = Grid.Styles.Normal.GetForeColor();
					tileHandler.SymbolForeColor = Grid.Styles.Fixed.GetForeColor();
					tileHandler.PriceColor = Grid.Styles.Normal.GetForeColor();
					tileHandler.PositiveColor = Grid.stylePositiveValue.GetForeColor();
					tileHandler.NegativeColor = Grid.styleNegativeValue.GetForeColor();
					tileHandler.NoSignOnColoredCells = NoSignOnColoredCells;   // Passthru from MTDataGrid
					tileHandler.BackgroundBasedOnChange = TileBackgroundBasedOnChange;
					tileHandler.PopulateInit();

					bool hideEmptyGroups = MTSettings.GRID_HideEmptyGroups;
					// Cash items and items without a row manager are skipped. Symbol rows add
					// tiles to the current group. A non-symbol row closes that group, names it
					// after its CompanyName or the default text, tags it, adds it and starts a new
					// group. With hide-empty on, the items X, Y, H1, H2, Z give group H1 with X
					// and Y, drop H2, and put Z in the trailing group.
					foreach (PortItem pitem in origpart)
						{
						QuoteRowManager m_r = null;
						if (pitem.IsCash || !m_rows.TryGetValue(pitem.ItemID, out m_r))
							{
							continue;
							}
						// Non-node rows are taken whatever their visibility, while node rows are
						// taken only when visible.
						if (m_r.Row != null && ( ! m_r.Row.IsNode || m_r.Row.Visible) )	// Note the row may be null if it represents a potential listing or pending.
							{
							if ( IsSymbolRow(m_r.Row) )
								{
								QuoteTile bt = tileHandler.NewTile();
								bt.Tag = m_r;
								grp.Tiles.Add(bt);
								tileHandler.SetSymbol(bt, m_r.mtSymbol.DisplaySymbol);
								_tileLookup.Add(m_r.GridSymbol.ItemID, bt);
								}
							else
							if ( grp.Tiles.Count > 0 || ! hideEmptyGroups)
								{
								// Not a row, so treat as group.
								if (string.IsNullOrWhiteSpace(m_r.SymbolData.CompanyName))
									grp.Text = tileGroupText;
								else
									grp.Text = m_r.SymbolData.CompanyName;
								grp.Tag = m_r;
								tc.Groups.Add(grp);
								grp = new Group();
								grp.Text = tileGroupText;
								}
							}

						// Add inline sparkline if requested and no exceptions thrown.
						if (tileHandler.IncludeChart)
							{
							if (m_r.Chart == null)
								m_r.InitChart(InlineChartHist, InlineChartPeriod, Grid.CurrentColorScheme);
							m_r.Chart.TileChartFill = tileHandler.ChartFill;
							// A BackAlpha of 0 makes the chart background fully transparent, and
							// 255 makes it opaque.
							m_r.Chart.BackAlpha = (tileHandler.ChartTransparent) ? 0 : 255;
							m_r.Chart.ForTile = true;
							}
						}

					if(tileHandler.IncludeChart)
						{
						tileHandler.DrawChart = new Action<Graphics, Rectangle, QuoteTile>(ChartInlineChart.DrawChart);
						}

					// If there are no rows, still add a single empty group or the whole control will just not
					// display the empty "Tiles go here" message.
					tc.BeginUpdate();
					// The trailing group holds the tiles after the last header. When it is empty
					// and earlier groups exist, it is discarded. Group headers are shown only when
					// there is more than one group.
					if (TileControl.Groups.Count == 0 || grp.Tiles.Count > 0) tc.Groups.Add(grp);
					tileShowGroups(TileControl.Groups.Count > 1);
					tc.EndUpdate();

					Redraw(null);
					}
				catch (Exception X)
					{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, X);
					}
				finally
					{
					OnTilePopulateCompleted();
					}
				}
			}

		public event EventHandler TilePopulateCompleted;
		/// <summary>
		/// Catches and reports subscriber exceptions, so a failing handler does not escape
		/// PopulateTiles' finally block.
		/// </summary>
		protected virtual void OnTilePopulateCompleted()
			{
			Trace.WriteLine($"GRID.TilePopulateCompleted for {Name}:");
			try
				{
				TilePopulateCompleted?.Invoke(this, EventArgs.Empty);
				}
			catch (Exception ex)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser, null, null, ex);
				}
			}

		/// <summary>
		/// Event to notify RowClicked to external caller.
		/// Used for Link Notifications.
		/// </summary>
		/// <param name="symbol">Symbol clicked</param>
		public event RowClickedHandler RowClicked;
		/// <summary>
		/// Reports subscriber exceptions instead of letting them escape. In the linked-click path
		/// this runs on the background task.
		/// </summary>
		protected virtual void OnRowClicked(string symbol)
			{
			try
				{
				RowClicked?.Invoke(this, new RowClickedEventArgs(symbol));
				}
			catch (Exception ex)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser, null, null, ex);
				}
			}
		#endregion

		#region Cell Tool Tip

		/// <summary>
		/// Takes grid coordinates. A tooltip is shown only over the symbol column of a row whose
		/// UserData is a QuoteRowManager; anywhere else it is hidden.
		/// </summary>
		public void CellToolTipMove(Point location)
			{
			HitTestInfo hit = Grid.HitTest(location);
			if (hit.Row >= 0 && colSymbol != null && hit.Column == colSymbol.Index &&
				Grid.Rows[hit.Row].UserData is QuoteRowManager)
				{
				QuoteRowManager QRM = Grid.Rows[hit.Row].UserData as QuoteRowManager;
				MTCellImage.ImageClickType clickType = QRM.CellImage.GetImageClickType(Grid, location);
				CellToolTipShow(location, QRM, clickType);
				}
			else
				{
				CellToolTipHide();
				}
			}

		/// <summary>
		/// Takes form coordinates: they are converted to screen coordinates to find the tile, and
		/// to tile-control coordinates for showing the tooltip.
		/// </summary>
		public void TileToolTipMove(Point formLocation)
			{
			// Find tile.
			QuoteTile tile = TileControl.GetTileFromLocation(MTParent.PointToScreen(formLocation)) as QuoteTile;
			if (tile == null || !(tile.Tag is QuoteRowManager))
				{
				CellToolTipHide();
				}
			else
				{
				QuoteRowManager QRM = tile.Tag as QuoteRowManager;
				MTCellImage.ImageClickType clickType = QRM.CellImage.GetImageClickType(tile, formLocation, (tileHandler == null) ? 1 : tileHandler.IconRows);
				CellToolTipShow(TileControl.PointToClient(ParentForm.PointToScreen(formLocation)), QRM, clickType);
				}
			}


		/// <summary>
		/// Shifts the point 10 right, 15 more when a link colour is set, and 5 down, so (100,40)
		/// with a link becomes (125,45). It then builds text for the image kind under the mouse.
		/// Image tooltips save AdvancedCursor into CellCursor and show a hand cursor. A non-null
		/// CellCursor marks an active swap, so the hand is never saved over the real cursor.
		/// </summary>
		private void CellToolTipShow(Point formLocation, QuoteRowManager QRM, MTCellImage.ImageClickType clickType)
			{
			try
				{
				// Move to right bottom corner of image.
				formLocation.X += 10;
				if (MTParent.SymbolLinkColor != MTLinkColor.None) formLocation.X += 15;
				formLocation.Y += 5;

				switch (clickType)
					{
					case MTCellImage.ImageClickType.None:
						if (DisplayType == BaseQuoteGridDisplayType.Grid)
							{
							if (CellCursor != null)
								{
								AdvancedCursor = CellCursor;
								CellCursor = null;
								}

							// In grid mode a plain cell shows the company name and the note on
							// separate lines when the setting is on. A node row prefixes the count
							// of non-node rows in its range, so three children and the name Tech
							// give "3 Symbols: Tech". The empty Point sends the show to cursor
							// placement.
							StringBuilder tip = new StringBuilder();
							if (MTSettings.GRID_ShowNameNotesTooltip &&
								((QRM.SymbolData != null && !string.IsNullOrWhiteSpace(QRM.SymbolData.CompanyName)) ||
								 (QRM.PortItemSymbol != null && !string.IsNullOrWhiteSpace(QRM.PortItemSymbol.Note))))
								{
								if (QRM.SymbolData != null && !string.IsNullOrWhiteSpace(QRM.SymbolData.CompanyName))
									{
									tip.Append(QRM.SymbolData.CompanyName);
									}
								if (QRM.PortItemSymbol != null && !string.IsNullOrWhiteSpace(QRM.PortItemSymbol.Note))
									{
									if (tip.Length > 0) tip.Append(Environment.NewLine);
									tip.Append(QRM.PortItemSymbol.Note);
									}
								}

							if (ShowNodeCounts && QRM.Row.IsNode)
								{
								CellRange range = QRM.Row.Node.GetCellRange();
								int childcount = 0;
								for (int rowIndex = range.TopRow; rowIndex <= range.BottomRow; rowIndex++)
									{
									if (!Grid.Rows[rowIndex].IsNode)
										childcount++;
									}
								if (tip.Length == 0)
									tip.Append(string.Format("{0} Symbols", childcount));
								else
									tip.Insert(0, string.Format("{0} Symbols: ", childcount));
								}

							if (tip.Length > 0)
								{
								CellToolTipShow(tip.ToString(), new Point());
								}
							else
								{
								CellToolTipHide();
								}
							}
						else
							CellToolTipHide();
						break;
					case MTCellImage.ImageClickType.News:
						// The age is the days, hours and minutes between synced UTC now and the
						// last news time, each included only when nonzero and singular for 1. For
						// example, 1 day 3 hours gives "News  1 day 3 hours old".
						DateTime lastNews = MTSettings.CurrentApp.SNEWS.GetLastNewsDateForSymbol(QRM.GridSymbol.Symbol);
						TimeSpan ts = MTSettings.UtcNowSynced - lastNews;
						StringBuilder sb = new StringBuilder("News ");
						switch (ts.Days)
							{
							case 0:
								break;
							case 1:
								sb.Append(" 1 day");
								break;
							default:
								sb.AppendFormat(" {0} days", ts.Days);
								break;
							}
						switch (ts.Hours)
							{
							case 0:
								break;
							case 1:
								sb.Append(" 1 hour");
								break;
							default:
								sb.AppendFormat(" {0} hours", ts.Hours);
								break;
							}
						switch (ts.Minutes)
							{
							case 0:
								break;
							case 1:
								sb.Append(" 1 minute");
								break;
							default:
								sb.AppendFormat(" {0} minutes", ts.Minutes);
								break;
							}
						sb.Append(" old");
						CellToolTipShow(sb.ToString(), formLocation);
						if (CellCursor == null)
							{
							CellCursor = AdvancedCursor;
							AdvancedCursor = Cursors.Hand;
							}
						break;
					case MTCellImage.ImageClickType.Locate:
						string hint = LocateReserve.GetHint(QRM.GridSymbol.Symbol, TradeAccountKey);
						if (string.IsNullOrEmpty(hint))
							CellToolTipHide();
						else
							{
							CellToolTipShow(hint, formLocation);
							if (CellCursor == null)
								{
								CellCursor = AdvancedCursor;
								AdvancedCursor = Cursors.Hand;
								}
							}
						break;
					// Adds one line per triggered alert. Then it adds a count line when more than
					// one alert is being monitored, or the single monitored alert's description
					// when there is exactly one and nothing has triggered. Empty text is not
					// shown.
					case MTCellImage.ImageClickType.Alert:
						StringBuilder sb1 = new StringBuilder();
						List<AlertTriggerPayload> trigAlerts = MTSettings.Alerts.TriggeredAlertFindSymbol(QRM.mtSymbol);
						foreach (AlertTriggerPayload trig in trigAlerts)
							{
							if (sb1.Length > 0) sb1.AppendLine();
							sb1.AppendFormat("TRIGGERED ALERT: {0}", trig.AlertDef.GetTriggeredDesc(trig, false));
							}
						List<MTAlertBase> opAlerts = MTSettings.Alerts.FindSymbol(QRM.mtSymbol.Symbol, true);
						if (opAlerts != null && opAlerts.Count > 0)
							{
							if (opAlerts.Count > 1)
								{
								if (sb1.Length > 0) sb1.AppendLine();
								sb1.AppendFormat("Monitoring {0} Alerts", opAlerts.Count);
								}
							else if (trigAlerts.Count == 0)
								{
								sb1.AppendFormat("Monitoring Alert: {0}", opAlerts[0].Desc);
								}
							}
						CellToolTipShow(sb1.ToString(), formLocation);
						break;
					case MTCellImage.ImageClickType.UPC:
						CellToolTipShow("UPC - Restricted", formLocation);
						break;
					case MTCellImage.ImageClickType.FSI:
						StringBuilder sb2 = new StringBuilder("Financial Status Indicator - ");
						// Casts the FSIFlag value to MTSymbolImageCode to get its display string.
						sb2.Append(((MTSymbolImageCode)QRM.SymbolData.FSIFlag).GetEnumString());
						CellToolTipShow(sb2.ToString(), formLocation);
						break;
					case MTCellImage.ImageClickType.Delayed:
						CellToolTipShow("Delayed Quotes", formLocation);
						break;
					case MTCellImage.ImageClickType.Halted:
						string tipstr = Halts.GetHint(QRM.SymbolData.Symbol);
						CellToolTipShow(tipstr, formLocation);
						break;
					} // end of switch
				}
			catch (Exception e)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
				}
			}


		/// <summary>
		/// Ignores null or empty text and skips text that is already shown, so mouse moves don't
		/// restart the delay. Display time is 6000 ms times (1 + length/50) using integer division,
		/// capped at 0x7FFF. So 120 characters give 18000 ms, and 300 characters give 42000, capped
		/// to 32767. Any pending show is cancelled first.
		/// </summary>
		private void CellToolTipShow(string text, Point location)
			{
			if (string.IsNullOrEmpty(text))
				return;
			if (ToolTipShownText != text)
				{
				int delay = 6000;
				delay *= 1 + (text.Length / 50);

				CellToolTip.Active = false;
				CellToolTip.Hide();
				CellToolTip.AutomaticDelay = 1000;
				CellToolTip.AutoPopDelay = Math.Min(delay, 0x7FFF);

				ChartToolipCancelSource.Cancel();
				ChartToolipCancelSource = new CancellationTokenSource();
				if (DisplayType == BaseQuoteGridDisplayType.Grid)
					{
					MTDelayedAction.DelayedAction(600, new Action(() =>
					{
						// A coordinate sum of zero, as the empty Point from the plain-cell tooltip
						// gives, places the tip 20 pixels right of the cursor and almost one row
						// height above it.
						if (location.X + location.Y == 0)
							{       // Position within the row at the far right of the grid.
								location = Grid.PointToClient(Cursor.Position);
								location.X += 20;
								location.Y -= Grid.RowHeight - 3;
							}
						CellToolTip.Show(text, Grid, location);
					}), "BaseQuoteGridUC.CellToolTipShow 1", null, new Func<SynchronizationContext>(GetSyncContext), ChartToolipCancelSource.Token);
					}
				else
					{
					MTDelayedAction.DelayedAction(1000, new Action(() =>
					{
						CellToolTip.Show(text, TileControl, location);
					}), "BaseQuoteGridUC.CellToolTipShow 2", null, new Func<SynchronizationContext>(GetSyncContext), ChartToolipCancelSource.Token);
					}
				// The text is recorded at once, before the delayed show runs, so a repeat call or
				// a hide in the meantime compares against it.
				ToolTipShownText = text;
				}
			}

		/// <summary>
		/// Hides the tooltip, cancels any pending delayed show and restores a swapped cursor.
		/// Clearing ToolTipShownText lets the same text be shown again on the next hover.
		/// </summary>
		private void CellToolTipHide()
			{
			CellToolTip.Hide();
			ChartToolipCancelSource.Cancel();
			CellToolTip.Active = false;
			if (CellCursor != null)
				{
				AdvancedCursor = CellCursor;
				CellCursor = null;
				}
			ToolTipShownText = null;
			}
		#endregion

		}

	}	// end of namespace PRIRONOR
