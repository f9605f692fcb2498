/*
 * Paints user drawing items, indicator overlays, legends, restricted-period hatching and an
 * empty-data notice after each TeeChart draw, and clears or deselects drawing items.
 * Chart_AfterDraw runs once per chart. It resyncs the chart frequency, lets indicators paint,
 * collects axis value labels and then calls DrawDrawItems. DrawDrawItems copies shared chart state
 * onto each ChartDrawItem, draws it and adds its price labels to that chart's VertAxisValues,
 * which ShowValues renders next. The clear methods remove items from the persisted SDRAW store
 * under MTSettings.SDRAWLock and from each chart's list, then reset the selection and notify
 * listeners. ChartTimer_Tick refreshes overlays for time-sensitive charts and turns itself off
 * once the last candle is stale.
 */
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		/// <summary>
		/// Draws the drawing items of chart chartinfonum that belong to the requested pass,
		/// foreground by default. For line, horizontal-line and risk/reward items, it also queues
		/// their value labels into the chart's VertAxisValues.
		/// </summary>
		private void DrawDrawItems(int chartinfonum, Steema.TeeChart.Drawing.Graphics3D g, bool background = false)
		{
			// The brush colour is saved here and restored in the finally block, so colour changes
			// made by items do not leak into later painting.
			Color brushColor = g.Brush.Color;
			// A call for chart 0 restarts the running count of risk/reward items, which is passed
			// to RecalcProfitLossRectangles as each item's index.
			if (chartinfonum == 0)
			{
				RRValuesTot = 0;
			}
			try
			{
				if (ChartData == null || ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0)
				{
					return;
				}
				try
				{
					// An exact 0..100 bottom range is treated as an axis not yet scaled to data,
					// and nothing is drawn.
					if (mainChart.Axes.Bottom.Minimum == 0.0 && mainChart.Axes.Bottom.Maximum == 100.0)
					{
						return;
					}
					Rectangle ClipRect = Rectangle.Empty;
					if (Charts == null || Charts[chartinfonum] == null || Charts[chartinfonum].TheChart == null || Charts[chartinfonum].TheChart.Chart == null)
					{
						return;
					}
					Rectangle adjustedChartRect = Charts[chartinfonum].TheChart.Chart.AdjustedChartRect;
					ClipRect = adjustedChartRect;
					// Only the background pass recomputes item pixel positions; the foreground
					// pass reuses them.
					if (background)
					{
						Charts[chartinfonum].CalcDrawItemPixels();
					}
					// The loop runs under the list's own lock, so items cannot be added or removed
					// while they are being drawn.
					Charts[chartinfonum].ChartDrawItems.CallLocked(delegate
					{
						for (int i = 0; i < Charts[chartinfonum].ChartDrawItems.Count; i++)
						{
							ChartDrawItem drawItem = Charts[chartinfonum].ChartDrawItems[i];
							if (drawItem == null)
							{
								continue;
							}
							// Traced cases: a FibTime item is drawn only in the background pass,
							// whatever ShowInBackground returns. Any other item is drawn only when
							// background equals ShowInBackground.
							bool showInBackground = drawItem.ShowInBackground();
							bool isFibTime = drawItem is ChartDrawItem_FibTime;
							if (!(isFibTime && background) && (isFibTime || background != showInBackground))
							{
								continue;
							}
							if (drawItem is ChartDrawItem_FibTime)
							{
								// CandleDistance is pixels per candle, and it stays 1.0 when the X
								// range is empty. In the time-based case, X values are
								// milliseconds and CandleSize is in ticks, hence the /10000.
								// Example: a 600,000,000-tick candle is 60,000 ms, so an X span of
								// 3,600,000 ms holds 60 candles, and 600 px gives 10 px per
								// candle.
								drawItem.CandleDistance = 1.0;
								Steema.TeeChart.Axis bottom = mainChart.Axes.Bottom;
								if (ChartData.ChartIsTimeBased)
								{
									if (Charts.ChartXMin != Charts.ChartXMax)
									{
										drawItem.CandleDistance = (bottom.CalcXPosValue(Charts.ChartXMax) - bottom.CalcXPosValue(Charts.ChartXMin)) / ((Charts.ChartXMax - Charts.ChartXMin) / (ChartData.CandleSize / 10000));
									}
								}
								else
								{
									// Without a time axis, X values are candle indexes, so the
									// index span is the candle count.
									drawItem.CandleDistance = (bottom.CalcXPosValue(Charts.ChartXMax) - bottom.CalcXPosValue(Charts.ChartXMin)) / (Charts.ChartXMax - Charts.ChartXMin);
								}
							}
							// Shared chart state is pushed onto every item on every draw. The font
							// falls back to 8 pt Arial when OverFontNormal is null.
							drawItem.chartfontsize = ((OverFontNormal == null) ? 8f : OverFontNormal.Size);
							drawItem.chartfontfamily = ((OverFontNormal == null) ? "Arial" : OverFontNormal.FontFamily.Name);
							drawItem.BackColor = _chartColors.Back;
							drawItem.ValueFormat = Charts[chartinfonum].ChartValueFormatString;
							// Items measure prices against the left axis when it is visible,
							// otherwise against the right axis.
							drawItem.VAxis = (Charts[chartinfonum].TheChart.Chart.Axes.Left.Visible ? Charts[chartinfonum].TheChart.Chart.Axes.Left : Charts[chartinfonum].TheChart.Chart.Axes.Right);
							drawItem.HAxis = Charts[chartinfonum].TheChart.Chart.Axes.Bottom;
							drawItem.ShowSatoshi = ChartData.IsBTC;
							drawItem.ChartLast = ChartData.Symbol.Last;
							// A zero bid or ask falls back to the last price.
							drawItem.ChartBid = ((ChartData.Symbol.Bid == 0.0) ? ChartData.Symbol.Last : ChartData.Symbol.Bid);
							drawItem.ChartAsk = ((ChartData.Symbol.Ask == 0.0) ? ChartData.Symbol.Last : ChartData.Symbol.Ask);
							drawItem.Parent = this;
							if (drawItem.DrawType == DrawType.RiskReward_FreeForm)
							{
								// Each risk/reward item gets the next sequential index, counted
								// across all charts since the chart 0 call.
								RecalcProfitLossRectangles(drawItem as ChartDrawItem_RiskReward, RRValuesTot);
								RRValuesTot++;
							}
							// An item counts as selected only when both its index and its
							// WhichChart match. A selected risk/reward item is not drawn at all
							// while IsDrawingItem is true.
							if (i == DrawingItemSelectedNum && drawItem.WhichChart == DrawingItemSelectedDrawingID)
							{
								if (drawItem.DrawType != DrawType.RiskReward_FreeForm || !IsDrawingItem)
								{
									drawItem.Draw(g, ClipRect, ColorSetID, ChartDrawItem.DrawMode.Selected);
								}
							}
							else
							{
								drawItem.Draw(g, ClipRect, ColorSetID, ChartDrawItem.DrawMode.Regular);
							}
							// Line and horizontal-line items add their labels here; risk/reward
							// items are handled after this block.
							if (drawItem.HasValuesToShow && Charts.MainSeries.Count > 0 && drawItem.DrawType != DrawType.RiskReward_FreeForm)
							{
								if (drawItem is ChartDrawItem_Line chartDrawItem_Line)
								{
									SetDrawItemIntersectValue(chartDrawItem_Line);
									if (!string.IsNullOrEmpty(chartDrawItem_Line.IntersectLabel))
									{
										// The intersect label is pinned at the line's right-end
										// pixel row, YRight.
										ChartInfo.IndValueShown item = new ChartInfo.IndValueShown(chartDrawItem_Line.IntersectValue, chartDrawItem_Line.IntersectLabel, new Point(0, chartDrawItem_Line.YRight), new Rectangle(0, chartDrawItem_Line.YRight, 10, 1), drawItem.ValueToShowColor[0], ChartColors.Back1);
										Charts[chartinfonum].VertAxisValues.Add(item);
									}
									Steema.TeeChart.Chart theChart = Charts[chartinfonum].TheChart.Chart;
									// Pixel X of the last main-series point. FindIntersection
									// returns the line's Y pixel there.
									double lastXPos = theChart.Axes.Bottom.CalcPosValue(Charts.MainSeries.XValues[Charts.MainSeries.Count - 1]);
									double intersection = FindIntersection(chartDrawItem_Line.anchorX1, chartDrawItem_Line.anchorY1, chartDrawItem_Line.anchorX2, chartDrawItem_Line.anchorY2, lastXPos, chartDrawItem_Line.ExtendRight());
									// Results at or above int.MaxValue mean no intersection; this
									// guard also keeps Convert.ToInt32 in range.
									if (intersection < 2147483647.0)
									{
										int intersectY = Convert.ToInt32(intersection);
										// Horizontal lines use their stored price; other lines
										// convert the pixel Y back to a value.
										double intersectValue = (chartDrawItem_Line.IsHorizontal ? chartDrawItem_Line.Coords[0].Y : drawItem.VAxis.CalcPosPoint(intersectY));
										// On the inverted main chart the label is built from the
										// negated value, so a stored -105.5 is labelled as 105.5.
										string label = ((!(IsInverted && chartinfonum == 0)) ? Charts[chartinfonum].GetLabel(intersectValue) : Charts[chartinfonum].GetLabel(0.0 - intersectValue));
										ChartInfo.IndValueShown item2 = new ChartInfo.IndValueShown(intersectValue, label, new Point(0, intersectY), new Rectangle(0, intersectY, 10, 1), drawItem.ValueToShowColor[0], ChartColors.Back1);
										Charts[chartinfonum].VertAxisValues.Add(item2);
									}
									if (!drawItem.WasReset)
									{
										drawItem.WasReset = true;
									}
								}
								if (drawItem is ChartDrawItem_HLine chartDrawItem_HLine)
								{
									SetDrawItemIntersectValue(chartDrawItem_HLine);
									Steema.TeeChart.Chart theChart2 = Charts[chartinfonum].TheChart.Chart;
									// The result is discarded; the horizontal line's label depends
									// only on its price.
									double _ = theChart2.Axes.Bottom.CalcPosValue(Charts.MainSeries.XValues[Charts.MainSeries.Count - 1]);
									double y = chartDrawItem_HLine.Coords[0].Y;
									// Price to pixel Y on the item's vertical axis.
									double hLineY = drawItem.VAxis.CalcYPosValue(y);
									string label2 = ((!(IsInverted && chartinfonum == 0)) ? Charts[chartinfonum].GetLabel(y) : Charts[chartinfonum].GetLabel(0.0 - y));
									ChartInfo.IndValueShown item3 = new ChartInfo.IndValueShown(y, label2, new Point(0, Convert.ToInt32(hLineY)), new Rectangle(0, Convert.ToInt32(hLineY), 10, 1), drawItem.ValueToShowColor[0], ChartColors.Back1);
									Charts[chartinfonum].VertAxisValues.Add(item3);
									if (!drawItem.WasReset)
									{
										drawItem.WasReset = true;
									}
								}
							}
							// Only risk/reward items with values continue to the per-value labels
							// below.
							if (!drawItem.HasValuesToShow || Charts.MainSeries.Count <= 0 || drawItem.DrawType != DrawType.RiskReward_FreeForm)
							{
								continue;
							}
							// Each ValueToShow entry is labelled using the ValueToShowColor entry
							// at the same index.
							for (int j = 0; j < drawItem.ValueToShow.Length; j++)
							{
								double value = drawItem.ValueToShow[j];
								string label3 = ((!(IsInverted && chartinfonum == 0)) ? Charts[chartinfonum].GetLabel(value) : Charts[chartinfonum].GetLabel(0.0 - value));
								int valueY = drawItem.VAxis.CalcPosValue(drawItem.ValueToShow[j]);
								ChartInfo.IndValueShown item4 = new ChartInfo.IndValueShown(value, label3, new Point(0, valueY), new Rectangle(0, valueY, 10, 1), drawItem.ValueToShowColor[j], ChartColors.Back1);
								Charts[chartinfonum].VertAxisValues.Add(item4);
							}
						}
					}, false);
				}
				catch (Exception ex)
				{
					// Any exception aborts the remaining items for this chart and is shown to the
					// user at medium severity.
					MTErrorObj item5 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, "DrawDrawItems");
					MTError.AddError(item5);
				}
			}
			finally
			{
				g.Brush.Color = brushColor;
			}
		}
		/// <summary>
		/// The edit, copy and delete ribbon buttons are enabled only when both the selection index
		/// and the drawing ID are set. Exceptions are swallowed.
		/// </summary>
		private void DrawItemSelectedChanged()
		{
			try
			{
				bool hasSelection = DrawingItemSelectedNum >= 0 && DrawingItemSelectedDrawingID != -1;
				ribDrawEdit.Enabled = (ribDrawCopy.Enabled = (ribDrawDelete.Enabled = hasSelection));
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Resets the selection to the -1 sentinels. A call from off the UI thread raises a
		/// Critical error with a Shutdown action, but the reset still happens.
		/// </summary>
		private void ClearSelectedDrawItem(bool DoRefresh = true)
		{
			if (InvokeRequired)
			{
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Shutdown, null, null, null, "DrawingItem is being nulled NOT in GUI context - 2!"));
			}
			DrawingItemSelectedNum = -1;
			DrawingItemSelectedDrawingID = -1L;
			DrawingItem = null;
			if (DoRefresh)
			{
				Charts.RefreshAll();
			}
			DrawItemSelectedChanged();
		}
		/// <summary>
		/// Deletes the persisted items for DrawListSymbol, empties every chart's list, then reloads
		/// items, updates alerts and notifies listeners.
		/// </summary>
		private void ClearAllDrawItems(bool Refresh = true)
		{
			try
			{
				lock (MTSettings.SDRAWLock)
				{
					StoredData.SDraw sDRAW = MTSettings.SDRAW;
					sDRAW?.DeleteAllDrawItemsForSymbol(DrawListSymbol);
				}
				// The loop stops at the first null chart, so charts after a gap keep their items.
				for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
				{
					ChartInfo chartInfo = Charts[i];
					if (chartInfo == null)
					{
						break;
					}
					chartInfo.ChartDrawItems.Clear();
				}
			}
			catch (Exception ex)
			{
				MTErrorObj item = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, "ClearAllDrawItems");
				MTError.AddError(item);
			}
			ClearSelectedDrawItem();
			// Items are reloaded from the store; trendline alerts are re-synced only when the
			// reload reports true.
			if (GetDrawItems(ForceIt: true))
			{
				UpdateAllExistingTrendlineAlerts();
			}
			NotifyDrawItemChanges();
			if (Refresh)
			{
				// The refresh is posted to the UI thread instead of running inline.
				UIPost(RefreshAllCharts, 0);
			}
		}
		/// <summary>
		/// Runs in one of two modes. With clearAlerts, it removes every alert-flagged item and
		/// ignores clearType. Otherwise, it removes items whose type implements clearType.
		/// </summary>
		private void ClearDrawItems(Type clearType, bool clearAlerts, bool Refresh = true)
		{
			// Neither mode was requested.
			if (clearType == null && !clearAlerts)
			{
				return;
			}
			try
			{
				for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
				{
					ChartInfo chartInfo = Charts[i];
					if (chartInfo == null)
					{
						break;
					}
					if (chartInfo.ChartDrawItems == null)
					{
						continue;
					}
					// A snapshot is iterated, so Remove on the live list does not disturb the
					// foreach.
					List<ChartDrawItem> list = chartInfo.ChartDrawItems.ToList();
					lock (MTSettings.SDRAWLock)
					{
						StoredData.SDraw sDRAW = MTSettings.SDRAW;
						if (clearAlerts)
						{
							foreach (ChartDrawItem item in list)
							{
								if (TypeCanBeAnAlert(item) && (item.Flags & PRIRONOR.StoredData.DrawItemFlags.IsAlert) != 0)
								{
									// The alert is dropped from the global alerts, the stored
									// record is deleted, and the item is removed from the chart.
									MTSettings.Alerts.Remove(item.AlertID);
									if (sDRAW != null)
									{
										RemoveItemFromSDRAW(item.FilePage);
									}
									chartInfo.ChartDrawItems.Remove(item);
								}
							}
							// In alert mode, the type-based pass is skipped for this chart.
							continue;
						}
						foreach (ChartDrawItem item2 in list)
						{
							if (!item2.GetType().Implements(clearType))
							{
								continue;
							}
							if (sDRAW != null)
							{
								// Alert items are kept only when a store exists. With a null
								// store, matching alert items are removed from the chart list as
								// well.
								if (TypeCanBeAnAlert(item2) && (item2.Flags & PRIRONOR.StoredData.DrawItemFlags.IsAlert) != 0)
								{
									continue;
								}
								RemoveItemFromSDRAW(item2.FilePage);
							}
							chartInfo.ChartDrawItems.Remove(item2);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MTErrorObj item3 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, "ClearAllDrawItems");
				MTError.AddError(item3);
			}
			ClearSelectedDrawItem();
			DrawItemSelectedChanged();
			NotifyDrawItemChanges();
		}
		/// <summary>
		/// Sorts labels top to bottom by pixel Y, ties by higher value first, and spreads them so
		/// they don't overlap inside CRect. LabelPos is a Rectangle struct, so each change is
		/// written back through the element.
		/// </summary>
		private void RearrangeLabels(ref List<ChartInfo.IndValueShown> values, Rectangle CRect)
		{
			if (values.Count == 0)
			{
				return;
			}
			int start = 0;
			int step = 1;
			values.Sort((ChartInfo.IndValueShown x, ChartInfo.IndValueShown y) => (x.ValuePos.Y != y.ValuePos.Y) ? (-y.ValuePos.Y.CompareTo(x.ValuePos.Y)) : y.Value.CompareTo(x.Value));
			Rectangle labelPos = values[0].LabelPos;
			// The top label is clamped into the area.
			if (labelPos.Top < CRect.Top)
			{
				labelPos.Y = CRect.Top;
				values[0].LabelPos = labelPos;
			}
			labelPos = values[values.Count - 1].LabelPos;
			// When the bottom label has to be clamped, the sweep runs upward from the bottom
			// instead of downward from the top.
			if (labelPos.Bottom > CRect.Bottom)
			{
				labelPos.Y = CRect.Bottom - labelPos.Height;
				values[values.Count - 1].LabelPos = labelPos;
				start = values.Count - 1;
				step = -1;
			}
			for (int i = start; i < values.Count && i >= 0; i += step)
			{
				for (int j = i; j + step < values.Count && j + step >= 0; j += step)
				{
					Rectangle labelPos2 = values[j].LabelPos;
					Rectangle labelPos3 = values[j + step].LabelPos;
					// Downward sweep: a label starting above the previous one's bottom is moved 2
					// px below it. Example: height 12 at Y 100 and 105 puts the second at 114.
					if (step == 1 && labelPos3.Top < labelPos2.Bottom)
					{
						labelPos3.Y = labelPos2.Bottom + 2;
						values[j + step].LabelPos = labelPos3;
					}
					// Upward sweep: the label is placed 2 px above the previous one, using the
					// previous label's height as its own.
					if (step == -1 && labelPos3.Bottom >= labelPos2.Top)
					{
						labelPos3.Y = labelPos2.Top - labelPos2.Height - 2;
						values[j + step].LabelPos = labelPos3;
					}
				}
			}
		}
		/// <summary>
		/// Built lazily and rebuilt whenever the text colour changes. The hatch colour is the text
		/// colour faded halfway toward the background, and the back colour is that hatch colour at
		/// alpha 180. FullHideBrush is refreshed at the same time.
		/// </summary>
		private HatchBrush HideHatchBrush
		{
			get
			{
				if (_hidehatchbrush == null || _hidehatchcolor != ChartColors.Text)
				{
					_hidehatchcolor = ChartColors.Text;
					Color hatchColor = _hidehatchcolor.Fade(ChartColors.Back, 0.5);
					Color backColor = Color.FromArgb(180, hatchColor);
					_hidehatchbrush = new HatchBrush(HatchStyle.LargeConfetti, hatchColor, backColor);
					FullHideBrush = Paintbox.SolidBrush(hatchColor);
				}
				return _hidehatchbrush;
			}
		}
		/// <summary>
		/// After-draw handler shared by every chart; the chart index comes from the sender's Tag.
		/// </summary>
		private void Chart_AfterDraw(object sender, Steema.TeeChart.Drawing.Graphics3D g)
		{
			Color color = g.Brush.Color;
			try
			{
				if (ChartData == null)
				{
					return;
				}
				// The non-short-circuit | evaluates both comparisons. A change in either candle
				// size resyncs the frequency and the ribbon, then records the new sizes.
				if (PreCalcCandleSize != ChartData.CandleSize | (HistPreCalcCandleSize != ChartData.HistCandleSize.Value))
				{
					SetChartFreqFromCandleSize();
					UpdateRibChartFreq();
					PreCalcCandleSize = ChartData.CandleSize;
					HistPreCalcCandleSize = ChartData.HistCandleSize.Value;
				}
				int which = 0;
				// -1 marks the background brightness as not yet computed. It picks the anchor line
				// colour: white at 0.4 or below, otherwise black.
				if (BackBrightness == -1f)
				{
					BackBrightness = ChartColors.Back.GetBrightness();
				}
				try
				{
					// Nothing is drawn until a recalculation has run and the symbol link is
					// filled.
					if (!RanRecalcAtLeastOnce || !FilledOutSymbolLink())
					{
						return;
					}
					Rectangle rectangle;
					if (Charts != null)
					{
						which = (int)((Control)(Steema.TeeChart.TChart)sender).Tag;
						// Only the main chart, index 0, refreshes the pressure and VbP panels.
						if (which == 0 && panelPressure.Visible)
						{
							panelPressure.Refresh();
						}
						if (which == 0 && panelVbP.Visible)
						{
							panelVbP.Refresh();
						}
						ShouldRedraw = false;
						if (Charts[which] != null)
						{
							if (Charts[which].TheChart.Chart.XClipPoint > 0.0)
							{
								Charts[which].TheChart.Graphics3D.SetClipRegion(new Region(Charts[which].TheChart.Chart.XClipRect));
							}
							// The chosen paintbar offset list is cleared, then shared by every
							// paintbar indicator on this chart, so they all accumulate into one
							// list per draw.
							if (ChartInfo.IndependentPBOffsets)
							{
								Charts[which].PBOffsetsFore.Clear();
							}
							else
							{
								Charts[which].PBOffsetsBack.Clear();
							}
							foreach (Charting.ChartIndicator indicator in Charts[which].Indicators)
							{
								if (indicator.Indicator is Charting.Ind_Paintbar)
								{
									if (ChartInfo.IndependentPBOffsets)
									{
										indicator.Indicator.PBOffsets = Charts[which].PBOffsetsFore;
									}
									else
									{
										indicator.Indicator.PBOffsets = Charts[which].PBOffsetsBack;
									}
									indicator.Indicator.IndependentPBOffsets = ChartInfo.IndependentPBOffsets;
								}
								// Indicators without a full recalculation skip custom drawing.
								if (!indicator.DidFullRecalc)
								{
									continue;
								}
								try
								{
									Steema.TeeChart.Drawing.ChartBrush brush = g.Brush;
									Steema.TeeChart.Drawing.ChartPen pen = g.Pen;
									g.Font = mainChart.Axes.Bottom.Labels.Font;
									// Custom after-series drawing runs only when both boolean
									// parameters are false. The brush and pen are restored
									// afterwards either way.
									if (!indicator.Indicator.ParamValues[100001].BooleanValue && !indicator.Indicator.ParamValues[100006].BooleanValue)
									{
										ShouldRedraw = indicator.Indicator.DrawCustomAfterSeries(g, indicator.SeriesList, Charts[which].TheChart.Chart.ChartRect, false);
									}
									g.Brush = brush;
									g.Pen = pen;
								}
								catch (Exception ex)
								{
									MTErrorObj.Actions action = MTErrorObj.Actions.ShowToUser;
									// Indicator drawing errors also request a Shutdown unless
									// IgnoreUpdateErrors is set.
									if (!IgnoreUpdateErrors)
									{
										action |= MTErrorObj.Actions.Shutdown;
									}
									string message = $"AfterDraw - Charts.Count={Charts.Count}, Which={which} Charts[Which] is null = {Charts[which]}";
									MTErrorObj item = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, action, null, null, ex, message);
									MTError.AddError(item);
								}
							}
							if (which == 0)
							{
								// double.MinValue means no anchor, and AnchorXPos becomes
								// int.MinValue. A value of -1 pins the anchor 2 px inside the left
								// edge. The dashed 2-px line is drawn only when its X falls within
								// the chart rectangle.
								if (AnchorXCoord != double.MinValue)
								{
									rectangle = Charts[which].TheChart.Chart.AdjustedChartRect;
									if (AnchorXCoord == -1.0)
									{
										AnchorXPos = rectangle.Left + 2;
									}
									else
									{
										AnchorXPos = Charts[0].TheChart.Chart.Axes.Bottom.CalcXPosValue(AnchorXCoord);
									}
									if (AnchorXPos >= rectangle.Left && AnchorXPos <= rectangle.Right)
									{
										g.Pen.Color = ((!((double)BackBrightness <= 0.4)) ? Color.Black : Color.White);
										g.Pen.Style = DashStyle.Dash;
										g.Pen.Width = 2;
										g.Line(AnchorXPos, 0, AnchorXPos, rectangle.Height);
										g.Pen.Width = 1;
									}
								}
								else
								{
									AnchorXPos = int.MinValue;
								}
							}
							// Resets the dash style left by the anchor line before the grid is
							// drawn.
							g.Pen.Style = DashStyle.Solid;
							DrawVertGrid(Charts[which].TheChart.Chart, g, Lines: false);
							Charts[which].TheChart.Graphics3D.UnClip();
							// Value labels are computed into a temporary list under
							// ChartWindowLock, then appended to VertAxisValues.
							lock (ChartWindowLock)
							{
								if (ChartData != null && ChartData.ChartCandles != null && ChartData.ChartCandles.Count != 0 && Charts.MainSeries != null && Charts.MainSeries.Count != 0)
								{
									if (which == 0)
									{
										Charts[which].NeedsAnchor = NeedsAnchor;
										Charts[which].CompareScale = AxisParams.CompareScale;
									}
									Charts[which].HasCompare = HasCompare;
									List<ChartInfo.IndValueShown> valuesOut = new List<ChartInfo.IndValueShown>();
									Charts[which].CalcValues(g, ref valuesOut);
									Charts[which].VertAxisValues.AddRange(valuesOut);
								}
							}
							g.Pen.Visible = true;
							if (ChartData != null)
							{
								// When legends are hidden, a sub-chart still draws its volume and
								// the main chart still draws news, then the legends are removed.
								if (which != 0 && !HideLegendsSeparate || (which == 0 && !HideLegendsMain))
								{
									Charts[which].DrawLegends();
								}
								else
								{
									if (which != 0)
									{
										Charts[which].DrawVolume();
									}
									else
									{
										Charts[which].DrawLegends(NewsOnly: true);
									}
									Charts[which].RemoveLegends();
								}
							}
							g.Pen.Visible = true;
						}
					}
					else
					{
						return;
					}
					g.Pen.Visible = true;
					if (Charts != null && ShowAnnotations)
					{
						g.ClearClipRegions();
						if (Charts[which].TheChart.Chart.XClipPoint > 0.0)
						{
							rectangle = Charts[which].TheChart.Chart.XClipRect;
							g.SetClipRegion(new Region(rectangle));
						}
						// Drawing items join VertAxisValues before ShowValues renders the whole
						// set.
						DrawDrawItems(which, g);
						g.ClearClipRegions();
					}
					Charts[which].ShowValues(g, ref Charts[which].VertAxisValues);
					if (which == 0 && ShowTradeBeads)
					{
						DrawTradeBeads(g);
					}
					Rectangle adjustedChartRect = Charts[which].TheChart.Chart.AdjustedChartRect;
					if (which == 0)
					{
						// The clickable help box is cleared on each main-chart draw and set again
						// below only if drawn.
						HideHatchClick = Rectangle.Empty;
					}
					// RestrictedDayHatchStart is a candle index. The hatch covers from the left
					// edge up to that candle's X position, below the legend area.
					if (ChartData.RestrictedDayHatchStart > 0)
					{
						lock (ChartWindowLock)
						{
							if (ChartData != null && ChartData.ChartCandles != null && ChartData.RestrictedDayHatchStart < ChartData.ChartCandles.Count)
							{
								g.ClearClipRegions();
								if (Charts[which].TheChart.Chart.XClipPoint > 0.0)
								{
									rectangle = Charts[which].TheChart.Chart.XClipRect;
									g.SetClipRegion(new Region(rectangle));
								}
								Steema.TeeChart.Axis bottom = Charts[which].TheChart.Chart.Axes.Bottom;
								int hatchEnd = 0;
								hatchEnd = ((!ChartData.ChartIsTimeBased) ? bottom.CalcPosValue(ChartData.RestrictedDayHatchStart) : bottom.CalcPosValue(ChartData.ChartCandles[ChartData.RestrictedDayHatchStart].Timestamp));
								if (hatchEnd > adjustedChartRect.Left)
								{
									g.FillRectangle(HideHatchBrush, adjustedChartRect.Left, Charts[which].maxLegendY, hatchEnd - adjustedChartRect.Left, adjustedChartRect.Height - Charts[which].maxLegendY);
									if (which == 0)
									{
										// Example: a height of 400 with maxLegendY 40 leaves 360,
										// so the quarter is 90. The solid band starts 90 below the
										// legend and is 180 high, and the "?" box is centred 180
										// below the legend.
										int quarterHeight = (adjustedChartRect.Height - Charts[which].maxLegendY) / 4;
										g.FillRectangle(FullHideBrush, adjustedChartRect.Left, Charts[which].maxLegendY + quarterHeight, hatchEnd - adjustedChartRect.Left, quarterHeight * 2);
										int oldFontSize = g.Font.Size;
										g.Font.Size = 10;
										g.Font.Bold = true;
										SizeF sizeF = g.MeasureString(g.Font, "?");
										// The box is square, 4 px larger than the wider of the
										// glyph's width and height.
										int boxSize = Convert.ToInt32(Math.Max(sizeF.Height, sizeF.Width)) + 4;
										int boxCenterX = adjustedChartRect.Left + (hatchEnd - adjustedChartRect.Left) / 2;
										int boxCenterY = Charts[which].maxLegendY + quarterHeight * 2;
										Rectangle helpBox = new Rectangle(boxCenterX - boxSize / 2, boxCenterY - boxSize / 2, boxSize, boxSize);
										g.Pen.Color = ChartColors.Text;
										g.Pen.Width = 1;
										g.FillRectangle(Paintbox.Brush(ChartColors.Back), helpBox.Left, helpBox.Top, helpBox.Width, helpBox.Height);
										g.Rectangle(helpBox);
										g.TextOut(boxCenterX - Convert.ToInt32(sizeF.Width) / 2, boxCenterY - Convert.ToInt32(sizeF.Height) / 2, "?");
										g.Font.Size = oldFontSize;
										g.Font.Bold = false;
										// The box rectangle becomes the click target for the hatch
										// help.
										HideHatchClick = helpBox;
									}
								}
								g.ClearClipRegions();
							}
						}
					}
					if (which == 0 && ChartData != null && ChartData.ChartCandles != null && ChartData.ChartCandles.Count == 0)
					{
						int savedFontSize = g.Font.Size;
						int padding = 20;
						g.Brush.Gradient.EndColor = Color.White;
						g.Brush.Gradient.StartColor = Color.Gray;
						g.Brush.Gradient.Visible = true;
						g.Brush.Gradient.UseMiddle = false;
						g.Brush.Gradient.GammaCorrection = false;
						g.Pen.Color = Color.Silver;
						g.Pen.Width = 2;
						g.Pen.Visible = true;
						g.Font.Name = "Arial";
						g.Font.Size = 16;
						string text = "There is no data to chart.";
						double textWidth = g.TextWidth(text) + padding;
						rectangle = Charts[0].TheChart.Chart.AdjustedChartRect;
						// The font shrinks one point at a time until the text plus padding fits 10
						// px inside the chart width, or the size drops below 6.
						while (g.Font.Size >= 6 && textWidth > (double)(rectangle.Width - 10))
						{
							g.Font.Size--;
							textWidth = g.TextWidth(text) + padding;
						}
						int textHeight = Convert.ToInt32(g.TextHeight("A") + padding);
						int centerX = rectangle.Left + rectangle.Width / 2;
						int centerY = rectangle.Top + rectangle.Height / 2 + 20;
						rectangle = new Rectangle(centerX - Convert.ToInt32(textWidth) / 2, centerY - textHeight / 2, Convert.ToInt32(textWidth), textHeight);
						g.RoundRectangle(rectangle, 6);
						g.Font.Color = Color.Black;
						// The text is inset by half the padding inside the rounded box.
						g.TextOut(centerX - (Convert.ToInt32(textWidth) - padding) / 2, centerY - (textHeight - padding) / 2, text);
						g.Font.Size = savedFontSize;
					}
					if (Charts != null && Charts[which] != null)
					{
						Charts[which].RefreshOverlay();
					}
				}
				catch (Exception ex2)
				{
					MTErrorObj.Actions action2 = MTErrorObj.Actions.ShowToUser;
					if (!IgnoreUpdateErrors)
					{
						// GDI ExternalExceptions are counted in _gdiErrorQueue, and logging is
						// added only when its bandwidth exceeds 5. All other exceptions are always
						// logged unless IgnoreUpdateErrors is set.
						if (ex2 is ExternalException)
						{
							lock (_gdiErrorQueue)
							{
								_gdiErrorQueue.Add(60);
								if (_gdiErrorQueue.GetBandwidth() > 5)
								{
									action2 |= MTErrorObj.Actions.Log;
								}
							}
						}
						else
						{
							action2 |= MTErrorObj.Actions.Log;
						}
					}
					MTErrorObj item = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, action2, null, null, ex2, $"After Draw Which={which}");
					MTError.AddError(item);
				}
			}
			finally
			{
				// Restores the brush colour and applies the antialiasing mode from the setting.
				g.Brush.Color = color;
				g.SmoothingMode = (SETTINGS_AntiAliasLines ? MTSettings.DoAntialiasing : MTSettings.NoAntialiasing);
			}
		}
		/// <summary>
		/// Refreshes overlays on charts that show time or the candle countdown. The timer disables
		/// itself when there is no data, the chart isn't time-based, or the last candle is stale.
		/// </summary>
		private void ChartTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (ChartData == null || ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0)
				{
					ChartTimer.Enabled = false;
					return;
				}
				if (Charts.NeedsTimeUpdates || ShowCandleCountdown)
				{
					// Stops at the first null chart.
					for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
					{
						ChartInfo chartInfo = Charts[i];
						if (chartInfo == null)
						{
							break;
						}
						if (chartInfo != null && (chartInfo.NeedsTimeUpdates || (chartInfo.ChartNumber == 0 && ShowCandleCountdown)))
						{
							chartInfo.RefreshOverlay();
						}
					}
				}
				lock (ChartWindowLock)
				{
					if (ChartData.ChartCandles == null)
					{
						return;
					}
					if (ChartData.ChartCandles.Count == 0)
					{
						ChartTimer.Enabled = false;
					}
					else
					{
						Charting.ChartCandle chartCandle = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1];
						// Timestamp is in milliseconds, so multiplying by 10000 converts it to
						// ticks. Example: a 600,000,000-tick candle stops the timer once
						// 700,000,000 ticks have passed since the last candle's timestamp.
						long elapsedTicks = MTSettings.UtcNowSynced.Ticks - chartCandle.Timestamp * 10000;
						if (!ChartData.ChartIsTimeBased || elapsedTicks > ChartData.CandleSize + 100000000)
						{
							ChartTimer.Enabled = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Timer errors are logged with a Shutdown action.
				MTErrorObj.Actions action = MTErrorObj.Actions.Shutdown;
				action |= MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, action, null, null, ex);
			}
		}
	}
}
