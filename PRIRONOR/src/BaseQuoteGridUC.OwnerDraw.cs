/*
 * Paints and measures the quote grid's cells: `Grid_OwnerDrawCell` handles the grid's owner-draw
 * event for every cell, both while it is measured and while it is painted. First, header cells
 * being measured are sized from the column's shortest name. Next, an optional external
 * `OwnerDrawCell` handler gets the chance to draw the cell itself. If it doesn't, the row's
 * `QuoteRowManager` and its symbol data pick a column-specific style, replacement text or custom
 * painting, chosen by column name. Cells that fall through the switch are finished by drawing
 * background and border and letting the column's `QuoteColumnManager` draw digit-aligned text.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Threading;
using System.Linq;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1Sizer;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using Newtonsoft.Json;
using C1.Win.C1Themes;
using Timer = System.Windows.Forms.Timer;

namespace PRIRONOR
{
	public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
	{
		public void Grid_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
		{
			if (e.Measuring)
			{
				// While measuring the header row, the text is swapped for the column's shortest
				// name before drawing, so auto-sizing fits that name rather than the full caption.
				if (e.Row == 0 && Grid.Cols[e.Col].UserData is QuoteColumnManager headerColumn)
				{
					e.Text = headerColumn.MTCol.ShortestName;
					e.DrawCell();
					return;
				}
			}

			// With no color scheme set, nothing below is applied and the grid keeps its default
			// drawing.
			if (Grid.CurrentColorScheme == null)
				return;

			if (OwnerDrawCell != null)
			{
				try
				{
					// An external handler that returns true has fully handled the cell, so all
					// built-in formatting is skipped; returning false lets the built-in logic run
					// after it.
					if (OwnerDrawCell(sender, e))
						return;
				}
				catch (Exception ex)
				{
					// Exceptions from the external handler are swallowed, and logged only when the
					// control is still alive and error logging is enabled; drawing then continues
					// with the built-in logic.
					if (IsDisposed || IsClosed)
						return;
					if (MTLogging.Level(LogLevels.Error))
						MTError.AddError(etype: MTErrorObj.ErrorTypes.None, sev: MTErrorObj.Severities.Critical, act: MTErrorObj.Actions.Log,
						 mess: string.Format("BaseQuoteGridUC - OwnerDrawCell ERROR:\r\nCurrentData: e.Row={1}, e.Col={2}, ColName={3} \r\n{0}", ex.Message, e.Row, e.Col, e.Col < 0 ? "" : Grid.Cols[e.Col].Name),
						 code: "OwnerDrawCell", exception: ex);
				}
			}

			int Row = e.Row;
			int Col = e.Col;
			Row row = Grid.Rows[e.Row];
			// This is the node's tree level only for a node row that is not a symbol row, and -1
			// otherwise. A level-1 group node gives 1, while a symbol row gives -1. Several
			// columns below blank or reformat their text when it is 0 or more.
			int isSymbolRowOrNodeLevel = !(IsSymbolRow(row) || !row.IsNode) ? row.Node.Level : -1;

			ISymbolData SymbolData = null;
			QuoteRowManager qrm = null;
			QuoteColumnManager qcm = Grid.Cols[e.Col].UserData as QuoteColumnManager;
			// `pct` is true only when percent signs are enabled and the column's definition is a
			// percent column; it later decides whether a "%" suffix or percent formatting applies.
			bool pct = ShowPercentSign && qcm is {MTCol: {IsPercent: true}};
			// `numTicks` is declared outside the try so the error log can report the tick count
			// that was being read.
			int numTicks = 0;

			try
			{
				qrm = row.UserData as QuoteRowManager;
				// Rows without a row manager or symbol data get no custom formatting and keep the
				// grid's default drawing.
				if (qrm == null)
					return;
				SymbolData = qrm.SymbolData;
				if (SymbolData == null)
					return;
				switch (Grid.Cols[e.Col].Name)
				{
					case "SYMBOL":
					{
						if (e.Measuring)
							return;
						if (e.Graphics != null)
						{
							// The row's cached symbol image is rebuilt only when flagged, and the
							// flag is cleared first, so repeated paints reuse the cached image.
							if (qrm.NeedUpdateRowImage)
							{
								qrm.NeedUpdateRowImage = false;
								qrm.UpdateRowImage();
							}

							e.DrawCell();

							// When the cell's row is in the selection at the selection's first
							// column, the image is drawn with the selection's back and fore colors
							// so it blends with the highlight.
							if (Grid.Selection.IsValid && Grid.Selection.Contains(e.Row,
								    Grid.Selection.c1))
								qrm.CellImage.DrawImage(e.Graphics, e.Bounds,
									e.Style.GetBackColor(),
									e.Style.GetForeColor());
							else qrm.CellImage.DrawImage(e.Graphics, e.Bounds);
						}

						return;
					}
					case "BID":
					{
						if (isSymbolRowOrNodeLevel >= 0)
						{
							e.Text = null;
							return;
						}

						double val = SymbolData.Bid;
						numTicks = SymbolData.NumTicks;
						if (val != 0)
						{
							double valPrev = 0;
							// The previous bid comes from the second-to-last tick. Given ticks
							// [10.10, 10.05] and a bid of 10.05, valPrev is 10.10 and the lower
							// style is chosen.
							if (numTicks > 1 && numTicks <= SymbolData.NumTicks)
							{
								try
								{
									valPrev = SymbolData.Ticks[numTicks - 2].Bid.ToDouble();
								}
								catch
								{
									// If reading the tick fails, the current tick count is read
									// again and the lookup is retried once; a second failure
									// reaches the outer handler and is logged.
									numTicks = SymbolData.NumTicks;
									if (numTicks > 1 && numTicks <= SymbolData.NumTicks)
										valPrev = SymbolData.Ticks[numTicks - 2].Bid.ToDouble();
								}
							}
							else
							{
								// With fewer than two ticks, the tick direction flag decides
								// instead. 'U' makes valPrev the smallest double, so the bid
								// compares higher; 'D' makes it the largest, so the bid compares
								// lower. Any other flag makes them equal and leaves the style
								// unchanged.
								switch (SymbolData.BidTick)
								{
									case 'U':
										valPrev = double.MinValue;
										break;
									case 'D':
										valPrev = double.MaxValue;
										break;
									default:
										valPrev = val;
										break;
								}
							}

							// A previous value of 0 leaves the style unchanged.
							if (valPrev != 0)
							{
								if (val < valPrev)
									e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleBidAskLoBold : Grid.StyleBidAskLo;
								else if (val > valPrev)
									e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleBidAskHiBold : Grid.StyleBidAskHi;
							}
						}

						break;
					}
					case "ASK":
					{
						if (isSymbolRowOrNodeLevel >= 0)
						{
							e.Text = null;
							return;
						}

						double val = SymbolData.Ask;
						numTicks = SymbolData.NumTicks;
						if (val != 0)
						{
							double valPrev = 0;
							// Same previous-tick lookup and direction fallback as the bid column,
							// but for ask prices.
							if (numTicks > 1 && numTicks <= SymbolData.NumTicks)
							{
								try
								{
									valPrev = SymbolData.Ticks[numTicks - 2].Ask.ToDouble();
								}
								catch
								{
									numTicks = SymbolData.NumTicks;
									if (numTicks > 1 && numTicks <= SymbolData.NumTicks)
										valPrev = SymbolData.Ticks[numTicks - 2].Ask.ToDouble();
								}
							}
							else
							{
								switch (SymbolData.AskTick)
								{
									case 'U':
										valPrev = double.MinValue;
										break;
									case 'D':
										valPrev = double.MaxValue;
										break;
									default:
										valPrev = val;
										break;
								}
							}

							if (val < valPrev)
								e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleBidAskLoBold : Grid.StyleBidAskLo;
							else if (val > valPrev)
								e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleBidAskHiBold : Grid.StyleBidAskHi;
						}

						break;
					}
					case "MIDPOINT":
					{
						if (isSymbolRowOrNodeLevel >= 0)
						{
							e.Text = null;
							return;
						}

						break;
					}

					case "SHORTABLE":
					{
						// Anti-aliased text is set only for drawing the marks and reset to the
						// system default before returning, so other cells keep their rendering
						// hint.
						e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
						e.DrawCell(DrawCellFlags.Background);
						switch (SymbolData.Shortable)
						{
							case ShortableEnum.No:
						{
							Brush b = Paintbox.Brush(Grid.styleNegativeValue.ForeColor);
							SizeF sf = "X".Measure(Grid.StyleBidAskLoBold.Font);
							// Each mark is centered by offsetting the cell's center by half the
							// string's measured width and height.
							e.Graphics.DrawString("X", Grid.StyleBidAskLoBold.Font, b, new PointF(e.Bounds.Center().X - sf.Width / 2, e.Bounds.Center().Y - sf.Height / 2));
							break;
						}
							case ShortableEnum.Yes:
							{
							Brush b = Paintbox.Brush(Grid.stylePositiveValue.ForeColor);
							SizeF sf = "✓".Measure(Grid.StyleBidAskLoBold.Font);
							e.Graphics.DrawString("✓", Grid.StyleBidAskLoBold.Font, b, new PointF(e.Bounds.Center().X - sf.Width / 2, e.Bounds.Center().Y - sf.Height / 2));
							break;
						}
							case ShortableEnum.None:
								break;
							default:
						{
							// Any other shortable value draws a yellow filled triangle, then a
							// black outlined triangle over it at the same spot.
							Brush b = Paintbox.Brush(Color.Yellow);
							SizeF sf = "▲".Measure(Grid.StyleBidAskLo.Font);
							e.Graphics.DrawString("▲", Grid.StyleBidAskLo.Font, b, new PointF(e.Bounds.Center().X - sf.Width / 2, e.Bounds.Center().Y - sf.Height / 2));
							b = Paintbox.Brush(Color.Black);
							e.Graphics.DrawString("△", Grid.StyleBidAskLo.Font, b, new PointF(e.Bounds.Center().X - sf.Width / 2, e.Bounds.Center().Y - sf.Height / 2));
							break;
						}
						}

						e.DrawCell(DrawCellFlags.Border);
						e.Graphics.TextRenderingHint = TextRenderingHint.SystemDefault;
						// `Handled` tells the grid the cell is fully painted, so it draws nothing
						// more.
						e.Handled = true;
						return;
					}
					case "LAST":
					{
						if (e.Text == "")
							return;
						// The day high/low coloring applies only when a distinct low-last style is
						// configured.
						if (Grid.StyleLastLo != Grid.StyleEmpty)
						{
							double low = SymbolData.Low;
							double high = SymbolData.High;
							double last = SymbolData.Last;

							// The last price must be nonzero and the day range non-empty. At or
							// below a nonzero low it gets the low style; at or above a nonzero
							// high it gets the high style. The break then skips the range bar
							// below.
							if (last != 0 && high != low)
							{
								if (low != 0 && last <= low)
								{
									e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleLastLoBold : Grid.StyleLastLo;
									break;
								}

								if (high != 0 && last >= high)
								{
									e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleLastHiBold : Grid.StyleLastHi;
									break;
								}
							}
						}

						// Range coloring splits the cell by `DayRangePT`. For an 80-pixel cell at
						// 0.25, the left 20 pixels are filled with the high brush and the
						// remaining 60 with the low brush. Text is then drawn with the range
						// foreground style.
						if (e.Graphics != null && _lastColoringByRange && !e.Measuring && SymbolData.DayRangePT != 0)
						{
							e.Style = Grid.StyleLastPriceRangeFore;
							Rectangle rect = e.Bounds;
							double width = rect.Width * SymbolData.DayRangePT;
							rect.Width = (int) width;
							e.Graphics.FillRectangle(Grid.LastPriceRangeHighBrush, rect);

							rect.X += rect.Width;
							rect.Width = (int) (e.Bounds.Width - width);
							e.Graphics.FillRectangle(Grid.LastPriceRangeLowBrush, rect);
							e.DrawCell(DrawCellFlags.Border);
							(Grid.Cols[e.Col].UserData as QuoteColumnManager).DrawCellAlignedDigits(e);
							return;
						}

						break;
					}
					case "VALUE":
					{
						// Blank values show a dash and skip all later drawing for this cell.
						if (string.IsNullOrWhiteSpace(e.Text))
						{
							e.Text = "-";
							return;
						}
						double low = SymbolData.Low;
						double high = SymbolData.High;
						double val = SymbolData.Last;
						// Uses the same day high/low test as the last-price column, based on the
						// last price.
						if (val != 0 && high != low)
						{
							if (low != 0 && val <= low)
							{
								e.Style = IsBoldColumn(Grid.Cols[e.Col])
									? Grid.StyleLastLoBold
									: Grid.StyleLastLo;
							}
							else if (high != 0 && val >= high)
							{
								e.Style = IsBoldColumn(Grid.Cols[e.Col])
									? Grid.StyleLastHiBold
									: Grid.StyleLastHi;
							}
						}

						break;
					}
					case "HIGH":
					{
						if (e.Text == "")
							return;
						var val = SymbolData.Last;
						var high = SymbolData.High;
						var low = SymbolData.Low;
						// The high is highlighted only when the last price has reached a nonzero
						// high and the day's high and low differ.
						if (val != 0 && high != 0 && high != low && val >= high)
						{
							e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleLastHiBold : Grid.StyleLastHi;
						}

						break;
					}
					case "LOW":
					{
						var val = SymbolData.Last;
						var high = SymbolData.High;
						var low = SymbolData.Low;
						// The low is highlighted only when the last price has reached a nonzero
						// low and the day's high and low differ.
						if (val != 0 && low != 0 && high != low && val <= low)
						{
							e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleLastLoBold : Grid.StyleLastLo;
						}

						break;
					}
					case "HIGH52W":
					{
						if (e.Text == "")
							return;
						var val = SymbolData.Last;
						var high52 = SymbolData.High52;
						var low52 = SymbolData.Low52;
						// Same test as the day high, but against the 52-week high and low.
						if (val != 0 && high52 != 0 && high52 != low52 && val >= high52)
						{
							e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleLastHiBold : Grid.StyleLastHi;
						}

						break;
					}
					case "LOW52W":
					{
						var val = SymbolData.Last;
						var high52 = SymbolData.High52;
						var low52 = SymbolData.Low52;
						if (val != 0 && low52 != 0 && high52 != low52 && val <= low52)
						{
							e.Style = IsBoldColumn(Grid.Cols[e.Col]) ? Grid.StyleLastLoBold : Grid.StyleLastLo;
						}

						break;
					}
					case "SEPARATOR":
					{
						// Non-fixed rows of a separator column take the fixed-row style so the
						// column looks like a divider. Returning here skips the shared digit
						// drawing.
						if (Row >= Grid.Rows.Fixed)
						{
							e.Style = Grid.StyleFixed;
						}

						return;
					}
					case "VOLPT":
					{
						double val = SymbolData.VolPT;
						// Volume percent is reduced to 1.0 when above 1, and 0.0 otherwise, so
						// `_formatCell` sees only which side of 1 the value falls on.
						if (val > 1) _formatCell(1.0, e, qrm, isSymbolRowOrNodeLevel, pct);
						else _formatCell(0.0, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;
					}
					case "MKTCAP":
					case "OUTSTANDING":
					case "FLOAT":
					case "TURNOVER":
					{
						if (!IsSymbolRow(row) || string.IsNullOrWhiteSpace(e.Text))
							e.Text = "-";
						else
							e.Text = string.Format(new ScaleFormatter(), "{0:K#,##0.00}", e.Text.TryParse(0L, Thread.CurrentThread.CurrentCulture));
						break;
					}
					case "CHANGE":
						_formatCell(SymbolData.Change, e, qrm, isSymbolRowOrNodeLevel, false);
						break;
					case "IMB_TOTIMB":
						{
							var val = row[e.Col];
							// A null cell value is formatted as 0. A nullable-double value has
							// `noSignChars` trimmed from its text before formatting; any other
							// value type is left as is.
							if (val == null)
								_formatCell(0, e, qrm, isSymbolRowOrNodeLevel, false);
							else if (val is double?)
							{
								e.Text = e.Text.Trim(noSignChars);
								_formatCell((double)val, e, qrm, isSymbolRowOrNodeLevel, false);
							}
						}
						break;
					case "GAP":
					case "GAPPT":
						_formatCell(SymbolData.Gap, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;
					case "CHANGEOP":
					case "CHANGEOPPT":
						_formatCell(SymbolData.ChangeOp, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;
					case "CHANGEHIGH52PT":
						_formatCell(SymbolData.ChangeHigh52PT, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;
					case "CHANGELOW52PT":
						_formatCell(SymbolData.ChangeLow52PT, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;
					case "OPENTOLOW":
						_formatCell(SymbolData.OpenToLow, e, qrm, isSymbolRowOrNodeLevel, false);
						break;
					case "OPENTOHIGH":
						_formatCell(SymbolData.OpenToHigh, e, qrm, isSymbolRowOrNodeLevel, false);
						break;
					case "DAYRANGE":
					case "DAYRANGEPT":
					{
						var val = SymbolData.DayRangePT;
						// The range fraction is reduced to a band before formatting: 0.2 becomes
						// -1, 0.5 becomes 0 and 0.8 becomes 1.
						if (val <= 0.25)
							_formatCell(-1, e, qrm, isSymbolRowOrNodeLevel, pct);
						else if (val >= 0.75)
							_formatCell(1, e, qrm, isSymbolRowOrNodeLevel, pct);
						else
							_formatCell(0, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;
					}

					case "PREVDAYRANGE":
					{
						_formatCell(0, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;
					}

					case "HIGHLOWCOUNT":
					case "HIGHLOWCOUNTREPEAT":
					case "HIGHTOTALCOUNT":
					case "HIGHTOTALCOUNTREPEAT":
					case "LOWTOTALCOUNT":
					case "LOWTOTALCOUNTREPEAT":
						_formatCell(e.Text, e, qrm, isSymbolRowOrNodeLevel, false);
						break;

					case "CHANGEHIGHPT":
					case "CHANGELOWPT":
						_formatCell(e.Text, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;

					case "RANGE52":
					case "RANGE52PT":
					{
						var val = SymbolData.Range52PT;
						// Uses the same banding as the day range, applied to the 52-week range
						// fraction.
						if (val <= 0.25)
							_formatCell(-1, e, qrm, isSymbolRowOrNodeLevel, pct);
						else if (val >= 0.75)
							_formatCell(1, e, qrm, isSymbolRowOrNodeLevel, pct);
						else
							_formatCell(0, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;
					}

					case "CHANGEPT":
					case "GAINPT":
					case "UnrealizedGAINPT":
						_formatCell(e.Text, e, qrm, isSymbolRowOrNodeLevel, pct);
						break;

					case "PORTpt":
					{
						// On portfolio node rows below the root, the node's portfolio fraction is
						// shown as a percentage, for example 0.125 as 12.5, using the column's
						// display format.
						if (isSymbolRowOrNodeLevel > 0 && (qrm.GridSymbol is PortNodeItem))
						{
							double val = 100 * (qrm.GridSymbol as PortNodeItem).PortPT;
							e.Text = val.ToString((Grid.Cols[e.Col].UserData as QuoteColumnManager).MTCol.DisplayFormat);
							_formatCell(val, e, qrm, isSymbolRowOrNodeLevel, pct);
						}
						else
						{
							if (qrm.GridSymbol.QTY != 0)
							{
								// Other rows with a nonzero quantity are expressed as a percent of
								// the first grid node's last value: a value of 2500 against a node
								// value of 10000 gives 25.
								QuoteRowManager nodeQRM = (Grid.Nodes[0].Row.UserData as QuoteRowManager);
								if (nodeQRM.SymbolData.Last != 0)
								{
									double val = 100 * (qrm.PortItemSymbol.GetValue(SymbolData)) / nodeQRM.SymbolData.Last;
									string displayText = val.ToString((Grid.Cols[e.Col].UserData as QuoteColumnManager).MTCol.DisplayFormat);
									if (displayText != e.Text)
									{
										e.Text = displayText;
										// The recomputed value is written back to the grid only
										// when its formatted text differs, which keeps the stored
										// cell value in step with the displayed text.
										Grid[Row, Col] = val;
									}
								}
							}

							_formatCell(e.Text, e, qrm, isSymbolRowOrNodeLevel, pct);
						}

						break;
					}

					case "CHANGEDLR":
					case "GAINDLR":
					case "RealizedGAINDLR":
					case "UnrealizedGAINDLR":
					{
						_formatCell(e, qrm, isSymbolRowOrNodeLevel);
						break;
					}

					case "IMB_INDCHANGE":
					{
						_formatCell(e, qrm, isSymbolRowOrNodeLevel);
						break;
					}

					case "QUOTETREND":
					{
						if (qrm.Pressure == null)
						{
							e.Text = "-";
							return;
						}

						// Trend bars draw the cell themselves; when nothing can be drawn a dash is
						// shown. Either way, returning here skips the shared digit drawing.
						if (!qrm.Pressure.DrawTrendBars(Grid.CurrentColorScheme, e, TrendShowUnchanged))
						{
							e.Text = "-";
						}

						return;
					}

					case "PRESSURE":
					{
						if (qrm.Pressure == null)
						{
							e.Text = "-";
							return;
						}

						// Pressure data is switched on the first time its cell is painted, and
						// refreshed immediately so the first draw has data.
						if (!qrm.Pressure.Visible)
						{
							qrm.Pressure.Visible = true;
							qrm.UpdatePressure();
						}

						// `Pressure_UseOriginal` selects between the two pressure renderings; both
						// fall back to a dash when nothing is drawn.
						if (Pressure_UseOriginal)
						{
							if (!qrm.Pressure.DrawPressureOriginal(Grid.CurrentColorScheme, e))
							{
								e.Text = "-";
							}
						}
						else
						{
							if (!qrm.Pressure.DrawPressure(Grid.CurrentColorScheme, e))
							{
								e.Text = "-";
							}
						}
						
						return;
					}

					case "ZVR":
					{
						if (qrm.ZVR == null)
						{
							// ZVR data is created lazily on the first paint for normal rows; total
							// rows just show a dash. While uninitialized, the cell falls through
							// to the shared drawing.
							if (IsTotalRow(row))
								e.Text = "-";
							else
								qrm.InitZVR(MTParent);
						}
						else
						{
							if (e.Graphics != null)
							{
								// The cell is filled with the ZVR color and the text drawn in a
								// contrasting color so it stays readable on that background.
								e.Graphics.FillRectangle(Paintbox.Brush(qrm.ZVR.ZVRColor), e.Bounds);
								e.DrawCell(DrawCellFlags.Border);
								DrawCellText(e, qrm.ZVR.ZVRColor.GetContrastColor());
								return;
							}
						}

						break;
					}
					case "CHART":
					{
						// The inline chart is created on first paint from the control's history
						// and period settings, then drawn opaque and not in tile mode.
						if (qrm.Chart == null)
							qrm.InitChart(InlineChartHist, InlineChartPeriod, Grid.CurrentColorScheme);
						qrm.Chart.ForTile = false;
						qrm.Chart.BackAlpha = 255;
						if (qrm.Chart.DrawChart(Grid.CurrentColorScheme, e))
						{
							e.Text = "-";
						}

						// A chart that still reports pending updates is handed to `ChartManager`.
						if (qrm.Chart.NeededUpdate != ChartInlineChart.UpdateType.None)
							ChartManager.Add(qrm.Chart);
						return;
					}
					case "VOLUME":
					case "VOLUME24":
					{
						if (!IsSymbolRow(row) || string.IsNullOrWhiteSpace(e.Text))
							e.Text = "-";
						break;
					}
					case "TREEBASE":
					{
						// The tree base cell shows a dash except on node rows below the root
						// level, and always skips the shared drawing.
						if (!row.IsNode || row.Node.Level == 0)
							e.Text = "-";
						return;
					}

					case "IMB_SIDE":
					{
						if (e.Text == "B")
							e.Style = StyleImbalanceBuy;
						else if (e.Text == "S")
							e.Style = StyleImbalanceSell;
						return;
					}
					default:
					{
						// The date prefix must be tested before the plain result prefix, because
						// every date column name also begins with "SCANRESULT".
						if (Grid.Cols[e.Col].Name.StartsWith("SCANRESULTDATE"))
						{
							if (string.IsNullOrWhiteSpace(e.Text) || qrm.Scan == null || qrm.Scan.ScanResultSetTime == DateTime.MinValue)
							{
								e.Text = "-";
							}
							else
							{
								int scanNum = MTColumns.GetScanNum(Grid.Cols[e.Col].Name);
								// A triggered scan with a first result color fills the cell with
								// that color and draws contrasting text; otherwise the cell falls
								// through to the shared drawing.
								if (qrm.ScanIsTriggered(scanNum) && !qrm.Scan.GetFirstScanResultColor().IsEmpty)
								{
									Color scanColor = qrm.Scan.GetFirstScanResultColor().GetColor("DEFAULT");
									if (e.Graphics != null)
									{
										e.Graphics.FillRectangle(Paintbox.Brush(scanColor), e.Bounds);
										DrawCellText(e, scanColor.GetContrastColor());
										e.DrawCell(DrawCellFlags.Border);
									}

									return;
								}
							}
						}
						else if (Grid.Cols[e.Col].Name.StartsWith("SCANRESULT"))
						{
							if (string.IsNullOrWhiteSpace(e.Text) || qrm.Scan == null)
							{
								e.Text = "-";
							}
							else
							{
								int scanNum = MTColumns.GetScanNum(Grid.Cols[e.Col].Name);
								int resultNum = MTColumns.GetScanResultNum(Grid.Cols[e.Col].Name);
								// `flags` starts with the border; content is added only for a text
								// result with no color, so `DrawCell` paints that text itself.
								if (qrm.ScanIsTriggered(true))
								{
									Color scanResultColor = default;
									DrawCellFlags flags = DrawCellFlags.Border;
									if (e.Graphics != null)
									{
										MTColor resultColor = qrm.Scan.GetScanResultColor(resultNum);
										if (resultColor.IsEmpty)
											e.DrawCell(DrawCellFlags.Background);
										else
										{
											scanResultColor = resultColor.GetColor("DEFAULT");
											e.Graphics.FillRectangle(Paintbox.Brush(scanResultColor), e.Bounds);
										}

										// A result with no string is drawn as digit-aligned text
										// with argument 2, in a contrasting color when the result
										// has a color.
										if (qrm.Scan.GetScanResultString(resultNum) == null)
										{
											if (scanResultColor == Color.Empty)
												(Grid.Cols[e.Col].UserData as QuoteColumnManager).DrawCellAlignedDigits(e, 2);
											else 
												(Grid.Cols[e.Col].UserData as QuoteColumnManager).DrawCellAlignedDigits(e, 2, scanResultColor.GetContrastColor());
										}
										else
										{
											if (scanResultColor == Color.Empty)
												flags |= DrawCellFlags.Content;
											else
												DrawCellText(e, scanResultColor.GetContrastColor());
										}
											
										e.DrawCell(flags);
									}

									return;
								}
							}
						}
						else if (string.IsNullOrWhiteSpace(e.Text) && qcm != null)
							e.Text = "-";
						else if (pct)
							e.Text += "%";
						break;
					}
				}

				if (Grid.Cols[e.Col].UserData is QuoteColumnManager)
				{
					// Cells that reach this point get their background and border painted here;
					// the column manager then draws the text with aligned digits.
					if (e.Graphics != null)
						e.DrawCell(DrawCellFlags.Background | DrawCellFlags.Border);
					// On node rows, percent-type columns use the column manager's default
					// alignment. Other columns pass 0 when the column has a maximum digit count
					// set, and use the default otherwise.
					if (isSymbolRowOrNodeLevel >= 0)
					{
						switch (Grid.Cols[e.Col].Name)
						{
							case "CHANGEHIGHPT":
							case "CHANGELOWPT":
							case "GAPPT":
							case "CHANGEPT":
							case "CHANGEOPPT":
							case "CHANGEHIGH52PT":
							case "CHANGELOW52PT":
							case "TURNOVERPT":
							case "GAINPT":
							case "PORTpt":
							case "UnrealizedGAINPT":
								(Grid.Cols[e.Col].UserData as QuoteColumnManager).DrawCellAlignedDigits(e);
								break;
							default:
								if ((Grid.Cols[e.Col].UserData as QuoteColumnManager).MaxNumDigits == null)
									(Grid.Cols[e.Col].UserData as QuoteColumnManager).DrawCellAlignedDigits(e);
								else
									(Grid.Cols[e.Col].UserData as QuoteColumnManager).DrawCellAlignedDigits(e, 0);
								break;
						}
					}
					else
					{
						(Grid.Cols[e.Col].UserData as QuoteColumnManager).DrawCellAlignedDigits(e);
					}
				}
			}
			catch (Exception ex)
			{
				// Drawing errors are logged with the row, column, symbol and tick counts, except
				// after the control is disposed or closed. The cell is left as drawn so far.
				if (IsDisposed || IsClosed)
					return;
				if (MTLogging.Level(LogLevels.Error))
					MTError.AddError(etype: MTErrorObj.ErrorTypes.None, sev: MTErrorObj.Severities.Critical, act: MTErrorObj.Actions.Log,
					mess: string.Format("BaseQuoteGrid - OwnerDraw ERROR:\r\nCurrentData: e.Row={1}, e.Col={2}, QRM.GridSymbol.Symbol={3}, QRM.GridSymbol.ItemID={4}, " +
					"numTicks={5}, SymbolData.NumTicks={6} \r\n{0}", ex.Message, Row, Col, qrm.GridSymbol.Symbol, qrm.GridSymbol.ItemID, numTicks, SymbolData.NumTicks),
					exception: ex, code: "OwnerDraw");
			}
		}
	}
}
