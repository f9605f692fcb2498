/*
 * Paints the Level II depth grid and the aggregate grid cell by cell, and handles the settings,
 * quote and depth events that lead to a redraw. Depth events store the latest L2FullRecord under
 * sourceLock and restart a delayed GetDepthData action. The paint handlers read BidItems, AskItems
 * and their aggregate counterparts under localDataLock. In the main grid, a bid or ask row that
 * has a negative NumOrders and a matching Trans, or an MMID of "LULD", is painted as one strip
 * across its side instead of cell by cell. The strip's hit rectangles are written back onto that
 * Trans. Milestone and market-hours helpers keep the session start and end times current.
 */
using PRIRONOR.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.RScriptBase;
using System.Media;
using C1.Win.C1Input;
using C1.Win.C1FlexGrid;
using PRIRONOR.Streamer;


using PRIRONOR.StoredData;
using System.Diagnostics;
using PRIRONOR.Trading;
using Newtonsoft.Json.Linq;
using PRIRONOR.Util;
using System.Drawing.Drawing2D;
using PRIRONOR.HelpProvider;

namespace PRIRONOR
{
	public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
	{
        /// <summary>
        /// In the measuring pass, header cells take the column manager's shortest name, so
        /// autosized widths fit that text. In the paint pass the header row is drawn unchanged, and
        /// each data row maps to an index into the bid and ask arrays. Order and LULD rows are
        /// drawn by hand and return with Handled set. Other cells only get Style, Text or Image
        /// assigned and are then left for the grid to draw. Exceptions are logged and swallowed, so
        /// one failing cell does not stop the repaint.
        /// </summary>
        private void Grid_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
		{
			if (e.Measuring)
			{
				// Only header cells of columns whose UserData is a QuoteColumnManager get their
				// text replaced while measuring.
				if (e.Row == 0 && Grid.Cols[e.Col].UserData is QuoteColumnManager)
				{
					e.Text = ((QuoteColumnManager)Grid.Cols[e.Col].UserData).MTCol.ShortestName;
				}
				e.DrawCell();
			}
			else
			{
				if (e.Row == 0)
				{
					e.DrawCell();
					return;
				}


				int row = e.Row;
				int col = e.Col;
				// rowOrder counts from the first data row. For example, with one fixed row, grid
				// row 3 reads BidItems[2] and AskItems[2].
				int rowOrder = row - Grid.Rows.Fixed;
				Row dataRow = Grid.Rows[row];

				L2Element bid = new L2Element();
				L2Element ask = new L2Element();

				// bidTop and askTop are read from index 1, not 0, and stay 0 when a side has fewer
				// than two items. They only feed the text shown for the sentinel prices further
				// down.
				double bidTop = 0;
				double askTop = 0;


				bool drawBid = false;
				bool drawAsk = false;
				bool drawBigBid = false;
				bool drawBigAsk = false;
				try
				{
					bool drawLULDBid = false;
					bool drawLULDAsk = false;
					bool drawCancelBid = false;
					bool drawCancelAsk = false;
					Trans bidTrans = null;
					Trans askTrans = null;

					// Both arrays are read under localDataLock so a depth update cannot replace
					// them during the read. Only the chosen elements and the flags are used after
					// the lock is released.
					lock (localDataLock)
					{

						if (BidItems.Length > 1)
							bidTop = BidItems[1].Price;
						if (AskItems.Length > 1)
							askTop = AskItems[1].Price;

						// A row past the end of a side's array leaves drawBid false and bid as a
						// new default element, so its cells later get EmptyArea and blank text.
						if (rowOrder < BidItems.Length)
						{
							
							bid = BidItems[rowOrder];
							drawLULDBid = bid.MMID == "LULD";
							// A negative NumOrders marks an order row. It is drawn as a strip only
							// when GetTransBid finds a Trans for its Tick; otherwise the row goes
							// through normal cell drawing.
							drawCancelBid =bid.NumOrders < 0;
                            if (drawCancelBid)
                            {
                                bidTrans = GetTransBid(bid.Tick);
                                if (bidTrans == null)
                                    drawCancelBid = false;
                            }

                            drawBid = true;
							// Block highlighting flags a size at or above HighlightBlockSize. With
							// Block_WholeRow every cell of the row is flagged; without it only the
							// BIDSIZE column is.
							if ((HighlightType & DataHighlightType.Blocks) != 0)
							{
								if ((HighlightType & DataHighlightType.Block_WholeRow) != 0 || Grid.Cols[e.Col].Name == "BIDSIZE")
									drawBigBid = bid.Size >= HighlightBlockSize;
							}
						}
						if (rowOrder < AskItems.Length)
						{
							ask = AskItems[rowOrder];
							drawLULDAsk = ask.MMID == "LULD";
							drawCancelAsk = ask.NumOrders < 0;
                            if (drawCancelAsk)
                                {
								askTrans = GetTransAsk(ask.Tick);
								if (askTrans == null)
									drawCancelAsk = false;
							}
							drawAsk = true;
							if ((HighlightType & DataHighlightType.Blocks) != 0)
							{
								if ((HighlightType & DataHighlightType.Block_WholeRow) != 0 || Grid.Cols[e.Col].Name == "ASKSIZE")
									drawBigAsk = ask.Size >= HighlightBlockSize;
							}

						}
					}
					bool isBold = Grid.Cols[col].IsBold();
					// Any bid column in an order or LULD row paints the whole left strip, from x =
					// 0 across LeftTransWidth, and returns. Each bid cell repainted in that row
					// draws the same strip again.
					switch (Grid.Cols[e.Col].Name)
					{

						case "BIDNUM":
						case "BIDMMID":
						case "BIDSIZE":
						case "BIDVOLDLR":
						case "BIDTICK":
						case "BIDTIME":
						case "BID":

							if (drawCancelBid || drawLULDBid)
							{
								Graphics g = e.Graphics;
								Rectangle whole = new Rectangle(0, e.Bounds.Top, LeftTransWidth, e.Bounds.Height);
								if (drawLULDBid)
								{
									CellStyle orderStyle = GetRowLevelStyle(bid.ColorLevel, isBold, false, true);
									DrawLULD(orderStyle.BackColor, orderStyle.ForeColor, true, g, whole, bid.Size);
								}
								else
								{
									CellStyle orderStyle = GetRowLevelStyle(bid.ColorLevel, isBold, false, true)  ;
									int onBox;
									// The negated NumOrders is cast to OrderType. The cancel box
									// is requested when the order is Cancelable or TransFilled.
									// DrawOrder returns the cancel and info rectangles and outputs
									// which box is under the pointer.
									Tuple<Rectangle, Rectangle> boxes = DrawOrder(true, g, whole, bid.TransFilled, bid.Cancelable || bid.TransFilled, bid.Price, bid.Size,
										(OrderType)(-bid.NumOrders), bid.MMID, orderStyle.BackColor, orderStyle.ForeColor, out onBox);

									//allow for no cancelable...when larger can split order
									bidTrans.cancel = boxes.Item1;
									bidTrans.info = boxes.Item2;
									bidTrans.whole = whole;
									bidTrans.OnBox = onBox;

								}
								// Handled keeps the grid from painting the default cell over the
								// strip.
								e.Handled = true;
								return;
							}
							break;
						case "ASKMMID":
						case "ASKNUM":
						case "ASKSIZE":
						case "ASKVOLDLR":
						case "ASKTICK":
						case "ASKTIME":
						case "ASK":
							if (drawCancelAsk || drawLULDAsk)
							{
								Graphics g = e.Graphics;
								// The ask strip starts at RightTransLeft and spans
								// RightTransWidth.
								Rectangle whole = new Rectangle(RightTransLeft, e.Bounds.Top,
									RightTransWidth, e.Bounds.Height);

								// The strip is clipped to the right edge of the last column. For
								// example, a strip starting at 300 with width 200 and a
								// last-column right edge of 450 is cut to width 150.
								if (whole.Right > Grid.GetCellRect(0, Grid.Cols.Count - 1).Right)
									whole.Width = Grid.GetCellRect(0, Grid.Cols.Count - 1).Right - whole.Left;

								if (drawLULDAsk)
								{
									CellStyle orderStyle = GetRowLevelStyle(ask.ColorLevel, isBold, false, true);
									DrawLULD(orderStyle.BackColor, orderStyle.ForeColor, true, g, whole, ask.Size);
								}
								else
								{
									CellStyle orderStyle = GetRowLevelStyle(ask.ColorLevel, isBold, false, true);
									int onBox;
									Tuple<Rectangle, Rectangle> boxes = DrawOrder(false, g, whole, ask.TransFilled, ask.Cancelable || ask.TransFilled, ask.Price, ask.Size,
										(OrderType)(-ask.NumOrders), ask.MMID, orderStyle.BackColor, orderStyle.ForeColor, out onBox);

									//allow for no cancelable...when larger can split order
									askTrans.cancel = boxes.Item1;
									askTrans.info = boxes.Item2;
									askTrans.whole = whole;
									askTrans.OnBox = onBox;

								}

								e.Handled = true;
								return;
							}

							break;
					}
					// This switch fills normal cells. A present row gets GetRowLevelStyle on its
					// ColorLevel, with the last argument true for bid columns and false for ask
					// columns. A missing row gets EmptyArea and blank text.
					switch (Grid.Cols[e.Col].Name)
					{

					// The separator draws only its background and border. For the selected row it
					// adds a triangle that points right when SelectedSide is 1 and left otherwise.
					case "SEPARATOR":
						if (sepStyle != null)
							e.Style = sepStyle;
						e.DrawCell(DrawCellFlags.Background | DrawCellFlags.Border);
							if (SelectedRow == rowOrder)
						{
							// The triangle is white when the background's red plus green is under
							// 60 and black otherwise; blue is not considered.
							using (SolidBrush br = new SolidBrush(e.Style.BackColor.R + e.Style.BackColor.G < 60 ? Color.White : Color.Black))
							{
								int x = e.Bounds.Left + 2;
								// The half-height is Height/2 - 2, capped at Width - 4. For
								// example, a cell 20 high and 10 wide gives 8, capped to 6. The
								// tip sits max pixels from the base.
								int len = e.Bounds.Height / 2 - 2;
								int max = e.Bounds.Width - 4;
								if (len > max)
									len = max;
								int y = e.Bounds.Top + e.Bounds.Height/2;

								if (SelectedSide == 1)
								{
									Point[] arrow =
									{
										new Point( x, y - len),
										new Point( x + max, y),
										new Point( x, y + len),
									};

									e.Graphics.FillPolygon(br, arrow);
								}
								else
								{
									Point[] arrow =
									{
										new Point( x + max, y - len),
										new Point( x, y),
										new Point( x + max, y + len),
									};

									e.Graphics.FillPolygon(br, arrow);

								}
							}
						}
						break;

					case "BIDMMID":
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, drawBigBid, true) : Grid.Styles.EmptyArea;
						e.Text = drawBid ? bid.MMID : "";
						break;

					case "ASKMMID":
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, drawBigAsk, false ) : Grid.Styles.EmptyArea;
						e.Text = drawAsk ? ask.MMID : "";
						break;
					case "BIDNUM":
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, drawBigBid, true) : Grid.Styles.EmptyArea;
						// A zero count shows as blank rather than "0".
						e.Text = drawBid ? bid.NumOrders == 0 ? "" : bid.NumOrders.ToString(IntFormat, MiscUtil.AppCulture) : "";
						break;

					case "ASKNUM":
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, drawBigAsk, false) : Grid.Styles.EmptyArea;
						e.Text = drawAsk ? ask.NumOrders == 0 ? "" : ask.NumOrders.ToString(IntFormat, MiscUtil.AppCulture) : "";
						break;

					case "BIDSIZE":
						// The block flag is recomputed from the size alone whenever block
						// highlighting is on. When the row is missing, drawBid false still selects
						// EmptyArea.
						drawBigBid = (drawBigBid || (HighlightType & DataHighlightType.Blocks) != 0) && bid.Size >= HighlightBlockSize;
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, drawBigBid, true) : Grid.Styles.EmptyArea;
							e.Text = drawBid ? QuoteColumnManager.MTCDecimalFormat(bid.Size, SizeFormat, IsCryptoCurrency, 1) : "";
						break;

					case "ASKSIZE":
						drawBigAsk = (drawBigAsk || (HighlightType & DataHighlightType.Blocks) != 0) && ask.Size >= HighlightBlockSize;
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, drawBigAsk, false) : Grid.Styles.EmptyArea;
							e.Text = drawAsk ? QuoteColumnManager.MTCDecimalFormat(ask.Size, SizeFormat, IsCryptoCurrency, 1) : "";
						break;

					case "BID":
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, drawBigBid, true) : Grid.Styles.EmptyArea;
						// A bid price of double.MaxValue is not printed. The text becomes bidTop
						// followed by "+"; for example, bidTop 10.5 with a two-decimal format
						// shows "10.50+".
						if (bid.Price == double.MaxValue)
							e.Text = bidTop.ToString(PriceFormat, MTSettings.AppCulture) + "+";
						else
							e.Text = drawBid ? bid.Price == 0 ? "" : bid.Price.ToString(PriceFormat, MTSettings.AppCulture) : "";
						// LogWhenShowing makes the first painted bid price write one trace line,
						// then clears itself so later paints stay silent.
						if(LogWhenShowing)
						{
							LogWhenShowing = false;
							Trace.WriteLine($"First L2 {StrSymbol} OWNERDRAW");
						}

						break;

					case "ASK":
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, drawBigAsk, false) : Grid.Styles.EmptyArea;
						// Mirrors the bid case: an ask of double.MinValue shows askTop followed by
						// "-".
						if (ask.Price == double.MinValue)
							e.Text = askTop.ToString(PriceFormat, MTSettings.AppCulture) + "-";
						else
							e.Text = drawAsk ? ask.Price == 0 ? "" : ask.Price.ToString(PriceFormat, MTSettings.AppCulture) : "";

						break;

					case "BIDVOLDLR":
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, drawBigBid, true) : Grid.Styles.EmptyArea;
							// Dollar volume is Size × Price × LotSize; for example, 200 × 12.5 × 1
							// gives 2500. It is blank when the price is 0.
							e.Text = drawBid ? bid.Price == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(bid.Size * bid.Price * LotSize, IntFormat, IsCryptoCurrency, 1) : "";
						break;

					case "ASKVOLDLR":
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, drawBigAsk, false) : Grid.Styles.EmptyArea;
							e.Text = drawAsk ? ask.Price == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(ask.Size * ask.Price * LotSize, IntFormat, IsCryptoCurrency, 1) : "";
						break;

					case "BIDTICK":
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, drawBigBid, true) : Grid.Styles.EmptyArea;
						// The image height comes from RowImageHeight, four pixels less than the
						// row height.
						e.Image = drawBid ?  GetTickImage(bid.Tick, RowImageHeight) : null;
						break;

					case "ASKTICK":
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, drawBigAsk, false) : Grid.Styles.EmptyArea;
						e.Image = drawAsk ? GetTickImage(ask.Tick, RowImageHeight) : null;
						break;

					case "BIDTIME":
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, drawBigBid, true) : Grid.Styles.EmptyArea;
							// Times are converted from UTC with TimeConvert, and DateTime.MinValue
							// shows as blank. TimeConvertIndex is passed by ref, so the converter
							// may update it between cells.
							e.Text = drawBid ? bid.Time > DateTime.MinValue ? TimeConvert.UTCToLocal(bid.Time, ref TimeConvertIndex).ToString(TimeFormat) : "" : "";
						break;

					case "ASKTIME":
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, drawBigAsk, false) : Grid.Styles.EmptyArea;
							e.Text = drawAsk ? ask.Time > DateTime.MinValue ? TimeConvert.UTCToLocal(ask.Time, ref TimeConvertIndex).ToString(TimeFormat) : "" : "";
						break;

				}
				}
				catch (Exception exc)
				{
					// The error is recorded only when MTLogging.Level(0) holds. Whatever was
					// assigned to the cell before the exception stays in place.
					if (MTLogging.Level(0))
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None,
							$"LevelIIWindow.Grid_OwnerDrawCell ERROR: Symbol{StrSymbol} WinID={WinID}\r\n {exc.Message}", null, exc, "L2DataUpdate");
				}
			}
		}

		public int RowImageHeight
		{
			get
			{
				return (Grid.RowHeight - 4);
			}
		}

		private void AggGrid_Resize(object sender, EventArgs e)
		{
			ResizeAllAggGridColumns(false);
		}

		/// <summary>
		/// Paints the aggregate grid in the same way as the main grid's normal cells, from
		/// AggBidItems and AggAskItems, either of which may be null. There are no order strips,
		/// block highlights, ticks or times here, and GetRowLevelStyle receives true for both
		/// sides.
		/// </summary>
		private void AggGrid_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
		{
			int row = e.Row;
			int col = e.Col;
			int rowOrder = row - AggGrid.Rows.Fixed;
			Row dataRow = AggGrid.Rows[row];

			L2Element bid = new L2Element();
			L2Element ask = new L2Element();

			bool drawBid = false;
			bool drawAsk = false;

			try
			{
				lock (localDataLock)
				{
					if (AggBidItems != null &&
						rowOrder < AggBidItems.Length)
					{
						bid = AggBidItems[rowOrder];
						drawBid = true;
					}
					if (AggAskItems != null &&
						rowOrder < AggAskItems.Length)
					{
						ask = AggAskItems[rowOrder];
						drawAsk = true;
					}
				}

				var colName = AggGrid.Cols[e.Col].Name;
				var colInMainGrid = Grid.Cols[colName];		// Could be null if we've changed symbols and shown param changed
				// isBold is false when the column is absent from the main grid.
				bool isBold = colInMainGrid?.IsBold() == true;
				switch (colName)
				{

					case "SEPARATOR":
						break;

					case "BIDSIZE":
						// When ShowAggregateLevels is 1, grid row 0 of the size columns uses
						// AggGridRow0Style instead of the level style; the text is still taken
						// from the element.
						if ( row == 0 && ShowAggregateLevels == 1)
						{
							e.Style = AggGridRow0Style;
						} else
						{
							e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, false, true) : Grid.Styles.EmptyArea;
						}
						e.Text = drawBid ? bid.Size == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(bid.Size, SizeFormat, IsCryptoCurrency, 1) : "";
						break;

					case "ASKSIZE":
						if (row == 0 && ShowAggregateLevels == 1)
						{
							e.Style = AggGridRow0Style;
						}
						else
						{
							e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, false, true) : Grid.Styles.EmptyArea;
						}
						e.Text = drawAsk ? ask.Size == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(ask.Size, SizeFormat, IsCryptoCurrency, 1) : "";
						break;

					case "BID":
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, false, true) : Grid.Styles.EmptyArea;
						e.Text = drawBid ? bid.Price == 0 ? "" : bid.Price.ToString(PriceFormat, MTSettings.AppCulture) : "";
						break;

					case "ASK":
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, false, true) : Grid.Styles.EmptyArea;
						e.Text = drawAsk ? ask.Price == 0 ? "" : ask.Price.ToString(PriceFormat, MTSettings.AppCulture) : "";
						break;

					case "BIDVOLDLR":
						e.Style = drawBid ? GetRowLevelStyle(bid.ColorLevel, isBold, false, true) : Grid.Styles.EmptyArea;
						e.Text = drawBid ? bid.Price == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(bid.Size * bid.Price * LotSize, IntFormat, IsCryptoCurrency, 1) : "";
						break;

					case "ASKVOLDLR":
						e.Style = drawAsk ? GetRowLevelStyle(ask.ColorLevel, isBold, false, true) : Grid.Styles.EmptyArea;
						e.Text = drawAsk ? ask.Price == 0 ? "" : QuoteColumnManager.MTCDecimalFormat(ask.Size * ask.Price * LotSize, IntFormat, IsCryptoCurrency, 1) : "";
						break;
				}
			} catch (Exception exc)
			{
				if (MTLogging.Level(0))
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, 
						$"LevelIIWindow.AggGrid_OwnerDrawCell ERROR: {exc.Message}", null, exc, "L2DataUpdate");
			}
		}

		private void MTSettings_DisplayTimeZoneIDChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The converter is replaced for the new display zone, then depth is redrawn so the
			// time columns use it.
			TimeConvert = null;
			TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
			RedrawDepth();

		}

		private void MTSettings_AppCultureChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The work goes through UIPost. Its error action escalates to Log only once
			// PostErrorCount exceeds 5.
			UIPost((a) =>
			{
				SetCulture(MTSettings.AppCultureName);
				UpdateDisplayFormats();
				RedrawDepth();
			}, null, PostErrorCount > 5 ? MTErrorObj.Actions.Log : MTErrorObj.Actions.None); // Don't erlly raise unless unhappy too long

		}

		private void MTSettings_TypeFormatChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateDisplayFormats();
			RedrawDepth();
		}



		/// <summary>
		/// Quote and notification redraws happen for every change except SymbolChanged. Exceptions
		/// are logged at high severity and swallowed.
		/// </summary>
		private void Data_QuoteChanged(IMTData dataSource, EventArgs e)
		{
			try
			{
				var ee = e as SymbolDataEventArgs;

				if(ee != null && CurrentStreamer != null)
				{
					// Symbol changes return without redrawing. A new symbol first requests a full
					// quote, then falls through to redraw.
					switch (ee.ChangeType)
						{
						case SymbolDataChangeType.SymbolNew:
							CurrentStreamer.GetFullQuote(StreamSubID, (dataSource as SymbolData).Symbol);
							break;

						case SymbolDataChangeType.SymbolChanged:
							return;
						}
				}

				RedrawQuote(dataSource);
				Notify(dataSource, e);

				// Check that we have full data yet...or we need to set it...we may be sending from datasource
				if ((PrevBidItems == null || PrevBidItems.Length == 0) &&
					(PrevAskItems == null || PrevAskItems.Length == 0))
				{
					// The trigger is that both previous arrays are null or empty; if either side
					// already has data, this step is skipped.
					GetDepthData();
					RedrawDepth();
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}

		/// <summary>
		/// Places the locate/reserve and halted buttons over the header row at colSepX. It does
		/// nothing unless either button's visibility changed since the last call or force is set.
		/// When both are visible they sit side by side: locate/reserve ends one pixel left of
		/// colSepX and halted starts at it. Otherwise each is centred on colSepX. Both are
		/// vertically centred on the first row and raised above the grid.
		/// </summary>
		void PositionLocateReserveHalt(bool force = false)
		{
			if(!force && OldReserveVis == btLocateReserve.Visible && OldHaltVis == btHalted.Visible)
				return ;
			OldReserveVis = btLocateReserve.Visible;
			OldHaltVis = btHalted.Visible;

			if(btLocateReserve.Visible && btHalted.Visible)
			{
				btLocateReserve.Location = new Point(colSepX - btLocateReserve.Width -1 , Grid.Top + Grid.RowHeight / 2 - btLocateReserve.Height / 2 +1);
				btLocateReserve.BackColor = Grid.Styles.Fixed.BackColor;
				btLocateReserve.BringToFront();
				btHalted.Location = new Point(colSepX, Grid.Top + Grid.RowHeight / 2 - btHalted.Height / 2 +1);
				btHalted.BackColor =  Grid.Styles.Fixed.BackColor;
				btHalted.BringToFront();
			}
			else
			{
				btLocateReserve.Location = new Point(colSepX - btLocateReserve.Width / 2 + 1, Grid.Top + Grid.RowHeight / 2 - btLocateReserve.Height / 2 +1);
				btLocateReserve.BackColor = Grid.Styles.Fixed.BackColor;
				btLocateReserve.BringToFront();
				btHalted.Location = new Point(colSepX - btHalted.Width / 2 + 1 , Grid.Top + Grid.RowHeight / 2 - btHalted.Height / 2);
				btHalted.BackColor = Grid.Styles.Fixed.BackColor;
				btHalted.BringToFront();
			}
		}

		//This occurs on background...need to send to UI

		#region Depth

		void Data_DepthChanged(IMTData dataSource, EventArgs e)
		{
			// Records that are not an L2FullRecord, or that belong to another symbol, are ignored.
			// Any other record replaces _lastL2Source under sourceLock and then restarts the
			// delayed depth read.
			MTSymbol symSource = dataSource as L2FullRecord;
			if (symSource == null || symSource.Symbol != StrSymbol)
				return;

			// The first record is traced only at logging level 10.
			if (MTLogging.Level(10) && (dataSource as L2FullRecord).WasFirst)
				System.Diagnostics.Trace.WriteLine($"First L2 {StrSymbol} RECEIVED bids={(dataSource as L2FullRecord).BidItems} asks={(dataSource as L2FullRecord).AskItems}  WinID={WinID} DEBUG LEVEL II ");


			lock (sourceLock)
			{
				_lastL2Source = (L2FullRecord) dataSource;
			}
			GetDepthData();
		}


		private void GetDepthData(object State = null)
		{
			// Calls ActionDelayedRestart with _getDepthData; the State parameter is not used.
			DelayedActionGetDepthData.ActionDelayedRestart(_getDepthData);
		}

		bool IsMarketHours()
		{
			// Converts synced UTC now through ESTTimeConvert and tests whether the time of day
			// falls in the half-open range from MarketStart up to, but not including, MarketEnd.
			DateTime sessionTimeET = ESTTimeConvert.UTCToLocal(MTUtil.UtcNowSynced, ref ESTTimeConvertIndex);
			return sessionTimeET.TimeOfDay >= MarketStart && sessionTimeET.TimeOfDay < MarketEnd;
		}
		bool CheckMilestones()
		{
			// Returns false until synced UTC now passes nextMilestoneDT. After that it keeps the
			// old EndOfSession in prevEndOfSession and asks the USMKT time frame for the next
			// milestone. It stores that milestone in nextMilestoneDT and returns true, including
			// for milestone kinds that leave both session bounds unchanged.
			DateTime utcNow = MTUtil.UtcNowSynced;
			if (utcNow > nextMilestoneDT)
			{
				TimeFrame tfUSMKT = MTUtil.GetTimeFrame("USMKT");
				prevEndOfSession = EndOfSession;
				TimeFrameMilestone which;
				nextMilestoneDT = tfUSMKT.GetMilestone(utcNow, out which,
							0, TimeFrameMilestone.All, 0);
				switch (which)
				{
					case TimeFrameMilestone.MarketClose:
						// A coming close becomes EndOfSession, and StartOfSession is built from
						// the ticks in OrigSessionStart of the second offset computed around now.
						EndOfSession = nextMilestoneDT;

						//Recalc Opening for the session we're leaving
						TimeOffset[] pOffset = MTUtil.CalcTimeOffsets(utcNow, 2, tfUSMKT,
							ChartExtendedHoursDisplay.IncludePremarketPostMarket, 1,
								false, true, true);
						StartOfSession = new DateTime(pOffset[1].OrigSessionStart);
						break;

					case TimeFrameMilestone.MarketOpen:
						// A coming open becomes StartOfSession, and EndOfSession comes from
						// offsets computed one minute past that open.
						StartOfSession = nextMilestoneDT;
						TimeOffset[] pOffset2 = MTUtil.CalcTimeOffsets(
							nextMilestoneDT.AddMinutes(1.0), 2, tfUSMKT,
							ChartExtendedHoursDisplay.IncludePremarketPostMarket, 1,
								false, true, true);
						EndOfSession = new DateTime(pOffset2[1].OrigSessionEnd);
						break;
				}

				return true;
			}
			return false;
		}
        #endregion



    }
}
