/*
 * Keeps the prices of simulated orders still being placed on the chart in step with each other,
 * and paints two overlays onto the chart graphics: horizontal alert lines with labels, and markers
 * for filled trades. GetAllCapsForOrder gathers a fake order's root capsule and the capsules of
 * the root's child transactions. SyncPlacingPrices walks VTR.TradeCapsuleList and recurses down
 * child transactions, handing each parent's position price to its children, while SyncPlacingCaps
 * prices the legs of a conditional order held in a caps list indexed by leg. Both paint methods
 * lock the collection they read, restore the smoothing mode they change, and store rectangles of
 * what they drew back onto the items.
 */
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Drawing2D;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using System.Drawing;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		/// <summary>
		/// Returns the root capsule followed by one capsule per child transaction that has a
		/// capsule which is not an old copy. If cap has no child list, the root is the capsule
		/// whose transaction lists cap's transaction as a child; if none is found, the result holds
		/// only cap. For a capsule that is not a fake transaction the result is empty.
		/// </summary>
		private List<TradeCapsule> GetAllCapsForOrder(TradeCapsule cap)
		{
			var ret = new List<TradeCapsule>();
			if (cap.IsFakeTransaction)
			{
				TradeCapsule root = cap;
				if (cap.TheTransaction.ChildTransactions == null)
				{
					root = VTR.TradeCapsuleList.Find(a => !a.IsOldCopy && a.TheTransaction != null && a.TheTransaction.ChildTransactions != null && a.TheTransaction.ChildTransactions.Contains(cap.TheTransaction));
				}

				if (root == null)
				{
					ret.Add(cap);
					return ret;
				}

				ret.Add(root);
				var kids = new List<MTTradeTransaction>(root.TheTransaction.ChildTransactions);
				foreach (var trans in kids)
				{
					// Children with no matching capsule are skipped, so the result can be shorter
					// than the child count plus one.
					var chld = VTR.TradeCapsuleList.Find(a => !a.IsOldCopy && a.TheTransaction != null && a.TheTransaction == trans);
					if (chld != null)
						ret.Add(chld);
				}
			}

			return ret;
		}

		/// <summary>
		/// Called with trans null, it acts on each placing capsule at PosInGroup 0 and takes the
		/// parent price from its position price, or from Price when that is 0. Called with a
		/// transaction, it acts only on the placing capsule holding it: it sets the transaction's
		/// prices from ParentPrice, recomputes the position price and copies the prices into the
		/// capsule by order type. Either way it then recurses into the capsule's children with the
		/// resulting price.
		/// </summary>
		private void SyncPlacingPrices(double ParentPrice, MTTradeTransaction trans)
		{
			for (int i = 0; i < VTR.TradeCapsuleList.Count; i++)
			{
				TradeCapsule cap = VTR.TradeCapsuleList[i];
				if (!cap.IsFakeBeingPlaced)
				{
					continue;
				}

				//  i set this up outside this and its for replacing a conditional order (which can have one holding capsule but more than one order)
				bool doit = (trans == null && cap.TheTransaction.PosInGroup == 0) || (trans != null && cap.TheTransaction == trans);
				if (!doit)
				{
					continue;
				}

				if (trans == null)
				{
					//  top - so just sync the position
					ParentPrice = (cap.PositionPrice == 0 ? cap.Price : cap.PositionPrice);
				}
				else
				{
					var tr = trans as MTFakeTradeTransaction;
					// The transaction's prices are set from ParentPrice first, because the switch
					// below reads StopPrice, LimitPrice and the offsets from it to fill the
					// capsule.
					tr.SetPrices(ParentPrice, GetAdjustedPrice);

					cap.CalcPositionPrice(VTR.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last, 0), MinTickSize, CapIsBeingPlaced(cap));

					//  this uses the positions prices which have been set to be parent prices or override prices (already checks which occurs)
					switch (cap.OrderType)
					{
						case OrderType.StopMarket:
						case OrderType.StopLimit:
							cap.Price = tr.StopPrice;
							switch (tr.LimitPriceType)
							{
								case OrderPriceType.OffsetTicks:
									// The limit follows the stop: in tick mode the offset is added
									// as a plain amount, in percent mode it scales. For example,
									// stop 50 with offset 2 gives 52 in tick mode and 51 in
									// percent mode.
									tr.LimitPrice = tr.StopPrice + tr.LimitOffsetValue;
									break;
								case OrderPriceType.OffsetPercent:
									tr.LimitPrice = tr.StopPrice * (1 + tr.LimitOffsetValue / 100);
									break;
								default:
									break;
							}
							cap.Price2 = tr.LimitPrice;
							break;
						case OrderType.MarketIfTouched:
							cap.Price = tr.StopPrice;
							cap.Price2 = cap.Price;
							tr.LimitPrice = tr.StopPrice;
							break;
						case OrderType.TStop:
						case OrderType.TRAILSTPIN:
						case OrderType.TStopLimit:
							// For trailing types Price holds a distance, not a level: the stop
							// minus the adjusted last price, so stop 105 against 100 gives 5. A
							// stop given as an offset uses the offset value as is, and the same
							// number becomes TrailingParam.
							cap.Price = tr.StopPrice - GetAdjustedPrice(ChartData.Symbol.Last, 0);
							if (tr.StopPriceType != OrderPriceType.Price)
							{
								cap.Price = tr.StopOffsetValue;
							}
							tr.TrailingParam = cap.Price;
							break;
						case OrderType.TRAILLIMITIN:
							// A tick offset is stored as its absolute value, so -3 becomes 3;
							// otherwise the limit level is used.
							if (tr.StopPriceType == OrderPriceType.OffsetTicks)
								cap.Price = Math.Abs(tr.StopOffsetValue);
							else
								cap.Price = tr.LimitPrice;
							break;
						default:
							cap.Price = tr.LimitPrice;
							break;
					}
					// The freshly recomputed position price becomes the parent price for this
					// capsule's children.
					ParentPrice = cap.PositionPrice;
				}

				var _trans = cap.TheTransaction;
				//  if this has children we need to sync them too
				if (_trans.ChildTransactions != null)
				{
					// Recursing over a copy means changes to ChildTransactions during the
					// recursion cannot break this enumeration.
					var copy = new List<MTTradeTransaction>(_trans.ChildTransactions);
					foreach (var t in copy)
						SyncPlacingPrices(ParentPrice, t);
				}
			}
		}

		/// <summary>
		/// caps[i] matches leg i of order, and the method uses both arguments directly, so callers
		/// must pass both despite the null defaults. The capsule at index 0 is never changed and
		/// supplies the base price pp. Legs from 1 upward are priced from that base.
		/// </summary>
		private void SyncPlacingCaps(List<TradeCapsule> caps = null, Order order = null)
		{
			for (int i = 0; i < caps.Count; i++)
			{
				TradeCapsule cap = caps[i];
				if (!cap.IsFakeBeingPlaced)
				{
					continue;
				}

				//  they are cumulative - SO: stop and limit pos 0 then either pos 1 or 2 is cumulative to pos 0
				//  pos 2 (trail param) is from the underlying (root) price as is
				double pp = caps[0].PositionPrice;
				// For PRICE_TRAILING_PARAM, the leg at index 2 builds on leg 1's position price
				// instead, which chains the legs. PRICE_UNDERLYING overrides both cases with the
				// symbol's last price.
				if (order.ConditionalType == OrderConditionalType.PRICE_TRAILING_PARAM && i == 2)
					pp = caps[1].PositionPrice;

				if (order.ConditionalType == OrderConditionalType.PRICE_UNDERLYING)
					pp = ChartData.Symbol.Last;

				if (i != 0)
				{
					var leg = order.GetLeg(i);
					//  this is the price for this, pp is the price for the cap at index 0
					switch (cap.OrderType)
					{
						case OrderType.StopMarket:
						case OrderType.StopLimit:
							// The stop and limit levels are both taken from the base pp, and the
							// position price follows the stop.
							cap.Price = CalcOffsetPrice(pp, leg.StopPrice, leg.StopPriceType);
							cap.Price2 = CalcOffsetPrice(pp, leg.LimitPrice, leg.LimitPriceType);
							cap.PositionPrice = cap.Price;
							break;
						case OrderType.TStopLimit:
							// The stop level comes from the base, Price stores its distance from
							// the base, and Price2 stores the limit minus the stop. For example,
							// base 100, stop 97 and limit 96.5 give Price 3, Price2 -0.5 and
							// position price 97.
							var price = CalcOffsetPrice(pp, leg.StopPrice, leg.StopPriceType);
							cap.Price = Math.Abs(price - pp);
							var _price = CalcOffsetPrice(price, leg.LimitPrice, leg.LimitPriceType);
							cap.Price2 = _price - price;
							cap.PositionPrice = price;
							break;
						case OrderType.TStop:
						case OrderType.TRAILSTPIN:
							var price1 = CalcOffsetPrice(pp, leg.StopPrice, leg.StopPriceType);
							cap.Price = Math.Abs(price1 - pp);
							cap.PositionPrice = price1;
							break;
						case OrderType.TRAILLIMITIN:
							// Only forces the existing Price to be non-negative; the leg's values
							// are not read.
							cap.Price = Math.Abs(cap.Price);
                            break;
						default:
							// Other types use the leg's limit as both the capsule price and its
							// position price.
							cap.Price = CalcOffsetPrice(pp, leg.LimitPrice, leg.LimitPriceType);
							cap.PositionPrice = cap.Price;
							break;
					}
				}
			}
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so a "PLACED" marker makes every capsule count.
		/// Otherwise a capsule counts only while a placement drag is running and it is either the
		/// dragged order or a fake being placed.
		/// </summary>
		private bool CapIsBeingPlaced(TradeCapsule cap)
		{
			return (PlacingOrderDragID == "PLACED" || IsDraggingCapsulePlacement &&
				(cap.OrderID == PlacingOrderDragID || cap.IsFakeBeingPlaced));
		}

		/// <summary>
		/// Each alert is drawn as a horizontal line at its price on the first chart's left axis, or
		/// on the right axis when the left one is hidden. On an inverted chart the line is placed
		/// at -Price.
		/// </summary>
		private void Overlay_PaintAlerts(System.Drawing.Graphics g)
		{
			//  NOTE: This is called just after the "chart" panel is drawn - the "dragpanels" are done right after
			//  we will need the most current data bounds for the chart at the time of drawing to update our alerts
			var x_axis = Charts[0].TheChart.Axes.Bottom;
			var y_axis = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
			//  measurements
			var chartrc = Charts[0].TheChart.Chart.AdjustedChartRect;

			var oldsm = g.SmoothingMode;
			g.SmoothingMode = MTSettings.DoAntialiasing;
			lock (DisplayedAlerts)
			{
				try
				{
					var cols = DisplayedAlerts.DispList;
					// The loop runs one step past the list: index cols.Count stands for
					// DraggingAlert, so an alert being dragged is drawn after the stored ones.
					// Null entries are skipped.
					for (int i = 0; i <= cols.Count; i++)
					{
						//  exception trap each, as we may not know required indicators immediately after switching charts
						try
						{
							MTAlertDisplayedOnChart alp = (i < cols.Count ? cols[i] : DraggingAlert);
							if (alp == null) continue;

							float y_pos = y_axis.CalcPosValue(IsInverted ? -alp.Price : alp.Price);

							//  while we are here create a detection rectangle
							alp.Detect = new Rectangle(chartrc.X, Convert.ToInt32(y_pos - 3), chartrc.Width, 6);

							float startpaint = chartrc.Left;
							float endpaint = chartrc.Right;
							// The width of a fixed sample string gives the short line length for
							// display method 1 (the right edge) and 2 (the left edge). Any other
							// value spans the whole chart.
							float strwid = g.MeasureString("0000000 XAA", OverFontNormal).Width;
							switch (alp.DisplayMethod)
							{
								case 1:
									startpaint = chartrc.Right - strwid;
									endpaint = chartrc.Right;
									break;
								case 2:
									startpaint = chartrc.Left;
									endpaint = chartrc.Left + strwid;
									break;
							}

							using (System.Drawing.Pen pen = new Pen(alp.LineCol, alp.LineWidth))
							using (var brush = new SolidBrush(alp.LineCol))
							{
								MTUtil.SetLineStyle(pen, alp.LineStyle);

								g.DrawLine(pen, startpaint, y_pos, endpaint, y_pos);

								SizeF chrsz = g.MeasureString("X", OverFontNormal);

								// Activated alerts get an exclamation mark at the right end above
								// the line. The right edge for the price text then moves in 8
								// pixels so the two do not overlap.
								if (alp.Activated)
								{
									DrawExPoint(g, brush, new RectangleF(endpaint - 6, y_pos - chrsz.Height - pen.Width, 4, chrsz.Height));
									endpaint -= 8;
								}

								// From here y_pos is the top of the text row: one character height
								// plus the pen width above the line.
								y_pos = y_pos - chrsz.Height - pen.Width;
								if (alp.ShowType || !String.IsNullOrEmpty(alp.sPrice))
								{
									SizeF pricesz = g.MeasureString(alp.sPrice, OverFontNormal);
									g.DrawString(alp.sPrice, OverFontNormal, brush, endpaint - pricesz.Width, y_pos);
									if (alp.ShowType)
									{
										// Glyphs run rightward from startpaint: a letter or pair
										// for crossing and trailing types, then an up arrow, then
										// a down arrow. CrossingUpDown gets X and both arrows, and
										// each glyph advances pos by one character width.
										float pos = startpaint;
										float typ_pos = y_pos - chrsz.Height;

										switch (alp.AlertType)
										{
											case MTAlertType.CrossingUpDown:
											case MTAlertType.CrossingUp:
											case MTAlertType.CrossingDown:
												g.DrawString("X", OverFontNormal, brush, pos, y_pos);
												pos += chrsz.Width;
												break;
											case MTAlertType.TrailingStopUp:
												g.DrawString("TB", OverFontNormal, brush, pos, y_pos);
												pos += chrsz.Width;
												break;
											case MTAlertType.TrailingStopDown:
												g.DrawString("TS", OverFontNormal, brush, pos, y_pos);
												pos += chrsz.Width;
												break;
										}
										switch (alp.AlertType)
										{
											case MTAlertType.CrossingUp:
											case MTAlertType.CrossingUpDown:
											case MTAlertType.PriceUp:
												g.DrawArrowUp(brush, new RectangleF(pos, y_pos, chrsz.Width, chrsz.Height));
												pos += chrsz.Width;
												break;
										}
										switch (alp.AlertType)
										{
											case MTAlertType.CrossingDown:
											case MTAlertType.CrossingUpDown:
											case MTAlertType.PriceDown:
												g.DrawArrowDn(brush, new RectangleF(pos, y_pos, chrsz.Width, chrsz.Height));
												pos += chrsz.Width;
												break;
										}
									}
								}
								if (!String.IsNullOrEmpty(alp.sText))
								{
									SizeF pricesz = g.MeasureString(alp.sText, OverFontNormal);
									// Centres the text horizontally between the two line ends.
									float fill_start_x = (float)(startpaint + endpaint) / 2 - (pricesz.Width) / 2;
									float fill_start_y = y_pos - chrsz.Height;

									g.DrawString(alp.sText, OverFontNormal, brush, fill_start_x, y_pos);
								}
							}
						}
						catch (Exception e)
						{
							// Errors are logged per alert with the symbol and index, so one
							// failing alert does not stop the rest from being drawn.
							var oM = String.Format("Overlay_PaintAlerts err: Sym={0}, num={1} tot={2}", Symbol.Symbol, i, cols.Count);
							Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
								MTErrorObj.Actions.ShowToUser, null, null, e, oM);
						}
					}
				}
				finally
				{
					g.SmoothingMode = oldsm;
				}
			}
		}

		/// <summary>
		/// Only runs when trading is enabled and filled trades are shown. A quantity badge sits on
		/// the chart bottom under the fill's time, with an optional dotted line up to the fill
		/// price and a marker at the fill point. The x position comes from the fill's timestamp
		/// through ChartOrigToX, taken as an absolute value.
		/// </summary>
		private void Overlay_PaintFills(System.Drawing.Graphics g)
		{
			//  if this is fake trading, paint filled transactions
			//  we will need the most current data bounds for the chart at the time of drawing to update our alerts
			if (!TradingEnabled) return;
			var x_axis = Charts[0].TheChart.Axes.Bottom;
			var y_axis = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
			//  measurements
			var chartrc = Charts[0].TheChart.Chart.AdjustedChartRect;

			var oldsm = g.SmoothingMode;
			g.SmoothingMode = MTSettings.DoAntialiasing;
			// The count is read before the lock and reported next to the count seen inside it, so
			// a change in between shows up in the error text.
			var _cnt = ShowFills.Count;
			lock (ShowFills)
			{
				try
				{
					if (TradeShowFilledTrans)
					{
						for (int i = 0; i < ShowFills.Count; i++)
						{
							try
							{
								ShownFill shw = ShowFills[i];

								int y_pos = y_axis.CalcPosValue(IsInverted ? -shw.Price : shw.Price);
								int price_pos = x_axis.CalcPosValue(Math.Abs(ChartData.ChartOrigToX(shw.DT.Ticks)));

								string drawat = shw.Qty.ToString("#,###,###,##0.#####", MTSettings.AppCulture);
								int dec = drawat.IndexOf(".");
								// Quantities with more than two decimals are cut. For example,
								// 1234.56789 formats as "1,234.56789": dec is 5 and 5 < 11 - 5, so
								// it becomes "1,234.56..".
								if (dec > 0 && dec < drawat.Length - 5) drawat = drawat.Substring(0, (dec + 3)) + "..";

								Color col, col_light, col_dark, col_contrast;
								if (!shw.Buy)
								{
									col = ChartColors.FilledOrderSell;
									col_light = ColorExtensions.Fade(col, Color.White, .4f);
									col_dark = ColorExtensions.Fade(col, Color.Black, .5f);
									col_contrast = col.GetContrastColor();
								}
								else
								{
									col = ChartColors.FilledOrderBuy;
									col_light = ColorExtensions.Fade(col, Color.White, .4f);
									col_dark = ColorExtensions.Fade(col, Color.Black, .5f);
									col_contrast = col.GetContrastColor();
								}

								SizeF sz = drawat.Measure(TradeFontSmall);
								float sizeh = sz.Width;
								// The badge is 3 pixels wider on each side than the text and
								// centred on the fill's x. It sits on the chart's bottom edge,
								// lowered by 3 pixels.
								var bounds = new RectangleF(price_pos - sizeh / 2 - 3, chartrc.Bottom - sz.Height + 3, sizeh + 6, sz.Height);

								float xpos = bounds.X + 3 + sizeh / 2;
								Brush textbrush = col_contrast.Brush();
								Pen backpen = ChartColors.Back.Pen();
								Brush backbrush = ChartColors.Back.Brush();
								//  lines linking paper/live buys - but amounts differ
								//  fill the line background
								Pen line_col = (shw.Buy ? ChartColors.Positive : ChartColors.Negative)
									.Pen(2, DashStyle.Dot);

								using (var bkgr = new LinearGradientBrush(bounds, col, col_dark, LinearGradientMode.Vertical))
								using (var path = RoundedRect(bounds, -1))
								{
									if (TradeShowFilledTransSize)
									{
										if (TradeShowFilledLines)
											g.DrawLine(line_col, xpos, bounds.Y, xpos, y_pos);

										g.FillPath(bkgr, path);
										g.DrawPath(backpen, path);
										g.DrawString(drawat, TradeFontSmall, textbrush, xpos - sz.Width / 2, bounds.Y);
										shw.Bot = bounds;
									}
									else shw.Bot = Rectangle.Empty;

									// Changes to shw are stored back into ShowFills here and after
									// each marker sets Top.
									ShowFills[i] = shw;

									//  draw the actual fill point paint
									float point_left = xpos - 8;
									float point_right = xpos + 8;
									// Each marker is centred on (xpos, y_pos), and Top records the
									// area it covers.
									switch (TradeFilledImage)
									{
										case ChartFillImage.None:
											break;

										case ChartFillImage.Arrow:
											int centre = 6;
											int height = 8;
											point_left = xpos - centre;
											point_right = xpos + centre;

											switch (shw.OpenClose)
											{
												// 'O' draws an upward triangle with its tip on the
												// fill point, 'C' a downward one above it, and 'B'
												// both at once. Any other OpenClose value draws
												// nothing and leaves Top as it was.
												case 'O':
													using (var arrows = new LinearGradientBrush(new RectangleF(xpos - centre, y_pos, centre * 2, height), col_dark, col, LinearGradientMode.Vertical))
													{
														//  upward arrow must adjust down to center on the fill point
														PointF[] uarrow = { new PointF(point_left, y_pos + height), new PointF(point_right, y_pos + height), new PointF(xpos, y_pos) };
														g.FillPolygon(arrows, uarrow);
														g.DrawPolygon(backpen, uarrow);
														shw.Top = new System.Drawing.RectangleF(point_left, y_pos, point_right - point_left, height);
														ShowFills[i] = shw;
													}
													break;

												case 'C':
													using (LinearGradientBrush arrows = new LinearGradientBrush(new RectangleF(xpos - centre, y_pos - height, centre * 2, height), col, col_dark, LinearGradientMode.Vertical))
													{
														//  downward arrow must move up to center on the fill point
														PointF[] darrow = { new PointF(point_left, y_pos - height), new PointF(point_right, y_pos - height), new PointF(xpos, y_pos) };
														g.FillPolygon(arrows, darrow);
														g.DrawPolygon(backpen, darrow);
														shw.Top = new System.Drawing.RectangleF(point_left, y_pos - height, point_right - point_left, height);
														ShowFills[i] = shw;
													}
													break;

												case 'B':
													using (var arrows = new LinearGradientBrush(new RectangleF(xpos - centre, y_pos - height, centre * 2, height * 2), col, col_dark, LinearGradientMode.Vertical))
													{
														PointF[] arrow = { new PointF(point_left, y_pos - height), new PointF(point_right, y_pos - height), new PointF(xpos, y_pos) };
														g.FillPolygon(arrows, arrow);
														g.DrawPolygon(backpen, arrow);
														arrow = new PointF[] { new PointF(point_left, y_pos + height), new PointF(point_right, y_pos + height), new PointF(xpos, y_pos) };
														g.FillPolygon(arrows, arrow);
														g.DrawPolygon(backpen, arrow);
														shw.Top = new System.Drawing.RectangleF(point_left, y_pos - height, point_right - point_left, (height * 2));
														ShowFills[i] = shw;
													}
													break;
											}
											break;

										case ChartFillImage.Dot:
											using (var fillpen = new Pen(col, 1))
											using (var fillbrush = new SolidBrush(col))
											{
												g.FillEllipse(fillbrush, xpos - 3, y_pos - 3, 6, 6);
												g.DrawEllipse(backpen, xpos - 4, y_pos - 4, 8, 8);
												g.DrawLine(fillpen, xpos - 5, (float)y_pos, xpos + 5, (float)y_pos);
												shw.Top = new RectangleF(xpos - 6, y_pos - 6, 12, 12);
												ShowFills[i] = shw;
											}
											break;

										case ChartFillImage.Circle:
											int _width = 2;
											using (var fillpen = new Pen(col, _width))
											{
												g.DrawEllipse(fillpen, xpos - 4, y_pos - 4, 8, 8);
												g.DrawEllipse(backpen, xpos - 5, y_pos - 5, 10, 10);
												// With _width 2, this inner ring is 4 pixels across,
												// centred on the fill point.
												g.DrawEllipse(backpen, xpos - (4 - _width), y_pos - 2, (4 - _width) * 2, (4 - _width) * 2);
												shw.Top = new RectangleF(xpos - 6, y_pos - 6, 12, 12);
												ShowFills[i] = shw;
											}
											break;

										case ChartFillImage.Diamond:
											using (var fillbrush = new SolidBrush(col))
											{
												PointF[] dia = { new PointF(xpos - 5, (float)y_pos), new PointF(xpos, y_pos - 5), new PointF(xpos + 5, (float)y_pos), new PointF(xpos, y_pos + 5) };
												g.FillPolygon(fillbrush, dia);
												g.DrawPolygon(backpen, dia);
												shw.Top = new RectangleF(xpos - 6, y_pos - 6, 12, 12);
												ShowFills[i] = shw;
											}
											break;
									}
								}
							}
							catch (System.Exception e)
							{
								// Logged per fill, so one failing fill does not stop the others
								// from painting.
								var oM = String.Format("PaintFills err: Sym={0}, fillnum={1} fills={2} preloop count = {3}", Symbol.Symbol, i, ShowFills.Count, _cnt);
								Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
									MTErrorObj.Actions.ShowToUser, null, null, e, oM);
							}
						}
					}
				}
				finally
				{
					// Restores the smoothing mode even when painting throws.
					g.SmoothingMode = oldsm;
				}
			}
		}

        private void AlertLog_ItemsChanged(object sender, System.EventArgs e)
        {
            //  for each alertlog, tell it should update
            if (!Charts[0].HasAlertLogIndicator) return;
            // Only one refresh is posted, and only if at least one alert log display reports
            // through Initialize that it changed.
            bool update = false;

            foreach (DisplayAlertLogOnChart alert in Charts[0].DisplayedAlertLog)
            {
                if (alert.Initialize(StrSymbol, this, alert.Indicator, ColorSetID, alert.LastUpdatedTicks, true))
                {
                    update = true;
                }
            }

            if (update)
            {
                // RefreshAllOverlays runs through UIPost rather than directly from this event
                // handler.
                this.UIPost(o => { RefreshAllOverlays(); });
            }
        }

        /// <summary>
        /// Draws an exclamation mark filling rc (an activated alert's marker): a bar over the upper
        /// three quarters and a dot below it.
        /// </summary>
        private static void DrawExPoint(Graphics g, Brush brush, RectangleF rc)
        {
            // For a 4 by 16 rectangle, dot is 4 and the bar is 16 - 7 = 9 high. The dot starts at
            // 12, leaving a 3 pixel gap between bar and dot.
            float dot = Math.Min(rc.Width, rc.Height / 4);
            g.FillRectangle(brush, rc.X + (rc.Width - dot) / 2, rc.Y, dot, rc.Height - dot * 1.75f);
            g.FillEllipse(brush, rc.X + (rc.Width - dot) / 2, rc.Bottom - dot, dot, dot);
        }
	}
}
