/*
 * Paints the trace labels that show indicator series values at the traced or hovered candle, and
 * turns an x pixel inside the padded future area into a local time. Overlay_PaintIndicatorValues
 * reads each visible indicator series at the chart x of that candle, interpolating with
 * GetMidValue and, on line charts, with FindNewY. It then measures the labels, stacks them so they
 * do not overlap and draws each as a callout joined to its point. GetPaddedDT walks the future
 * offsets pad by pad to map a pixel back to a session time. The methods share ChartWindowLock,
 * OverlayVertLineX, TraceIndex and MouseXY with the rest of the window.
 */
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Media;
using System.Numerics;
using System.Windows.Forms;
using System.Xml.Linq;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using Steema.TeeChart;
using Steema.TeeChart.Tools;
using PRIRONOR.Trading;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using Newtonsoft.Json;
using Button = System.Windows.Forms.Button;
using CheckBox = System.Windows.Forms.CheckBox;
using Point = System.Drawing.Point;
using ListBox = System.Windows.Forms.ListBox;
using CheckedListBox = System.Windows.Forms.CheckedListBox;
using ComboBox = System.Windows.Forms.ComboBox;
using TextBox = System.Windows.Forms.TextBox;
using Splitter = System.Windows.Forms.Splitter;
using ListView = System.Windows.Forms.ListView;
using System.Runtime.CompilerServices;
using Graphics = System.Drawing.Graphics;
using Path = System.IO.Path;
using File = System.IO.File;

namespace PRIRONOR
{
	// Contains all overlay and trace code
	public partial class ChartWindow 
	{
		/// <summary>
		/// Moves a series point onto the vertical overlay line. It pairs the point with its
		/// neighbour on the line's side and interpolates between them, starting from the incoming
		/// yval rather than vlist[SeriesIndex]. It returns the pixel position and updates yval to
		/// the value at that position.
		/// </summary>
		Point FindNewY(Series ser, int SeriesIndex, ValueList vlist, ref Double yval)
		{
			// We can have two lines joined (for instance like in lines, candles etc)
			// When they join the earlier edge, we want to move to the later edge.

			int ret_x = OverlayVertLineX;
			int ret_y = 0;
			int x = ser.CalcXPos(SeriesIndex);
			int y = ser.CalcYPosValue(vlist[SeriesIndex]);

			int i, j;
			int x0 = OverlayVertLineX;

			// The neighbour is the previous index when the point lies right of the line and the
			// next index otherwise, so the pair brackets the line whenever possible.
			int k = ((x > OverlayVertLineX) ? (SeriesIndex - 1) : (SeriesIndex + 1));
			lock (ChartWindowLock)
			{
				// The range check is against the candle count, not vlist's length. With no
				// neighbour the point's own pixel position is returned and yval is left unchanged.
				if (k < 0 || k > ChartData.ChartCandles.Count - 1)
				{
					ret_x = x;
					ret_y = y;
				}
				else
				{
					ret_x = OverlayVertLineX;
					i = ser.CalcXPos(k);
					j = ser.CalcYPosValue(vlist[k]);
					// If the line falls outside the span of the two points, the point itself is
					// used.
					if (OverlayVertLineX < Math.Min(x, i) || OverlayVertLineX > Math.Max(x, i))
					{
						ret_x = x;
						ret_y = y;
					}
					else if (!(i != x && OverlayVertLineX >= Math.Min(x, i) && OverlayVertLineX <= Math.Max(x, i)))
					{
						// This branch is reached only when both points share a pixel column (i ==
						// x). Interpolating there would divide by zero, so both the pixel y and
						// the value are averaged instead.
						ret_y = (y + j) / 2;
						yval = (yval + vlist[k]) / 2;
					}
					else
					{
						// Linear interpolation by pixel fraction. For example, x=100, i=120, line
						// at 110, yval=10 and vlist[k]=20 give 10 + 10*10/20 = 15.
						yval = yval + (vlist[k] - yval) * (x0 - x) / (i - x);
						ret_y = ser.CalcYPosValue(yval);
					}
				}
			}
			return new Point(ret_x, ret_y);
		}

		/// <summary>
		/// Straight-line interpolation of Y at X between two points. Equal X1 and X2 return Y1 to
		/// avoid dividing by zero. For example, (0,10),(4,30) at X=1 gives 15.
		/// </summary>
		double GetMidValue(double X1, double Y1, double X2, double Y2, double X)
		{
			return X2 == X1 ? Y1 : Y1 + (Y2 - Y1) * (X - X1) / (X2 - X1);
		}

		/// <summary>
		/// Which is the chart pane index. In normal mode it labels every indicator that has its
		/// display flag on, at the trace candle. In hover mode it labels only the hovered legend
		/// entry's value nearest the mouse, at the candle under the mouse.
		/// </summary>
		private void Overlay_PaintIndicatorValues(Graphics g, int Which, bool OnlyShowHoveredIndicatorValue = false)
		{
			if (Charts == null || base.IsClosed)
				return;
			if (ChartData == null)
				return;
			if (ChartData.ChartCandles == null)
				return;
			if (ChartData.ChartCandles.Count == 0)
				return;
			if (Charts.MainSeries == null)
				return;
			if (Charts.MainSeries.Count == 0)
				return;
			// Normal mode needs an active trace. Hover mode needs the hovered legend to belong to
			// this pane.
			if (!OnlyShowHoveredIndicatorValue)
			{
				if (TraceIndex == -1)
					return; // No trace going on
			}
			else
			{
				if (MouseOverLegendChartNum != Which)
					return;
			}

			// Once we got this far there is a trace going on so we have better safeguards in here to stop crashes!

			int curIndicator = TraceIndex;
			// Reached only in hover mode, because normal mode has already returned on -1. The
			// mouse candle is clamped to the last candle.
			if (curIndicator == -1) // No trace
				curIndicator = Math.Min(GetCandleFromX(MouseXY.X, true), ChartData.ChartCandles.Count - 1);

			lock (ChartWindowLock)
			{
				try
				{
					Rectangle cr = Charts[Which].TheChart.Chart.AdjustedChartRect;
					// With trade beads shown, nothing is labelled while the mouse is over the
					// right-hand bead and padding strip.
					if (MouseXY.X > cr.Right - Charts[Which].TheChart.Chart.PAD_FOR_BEADS - Charts[Which].TheChart.Chart.PAD_ON_THE_RIGHT)
						if (ShowTradeBeads)
							return;

					ChartInfo ci = Charts[Which];
					List<ChartInfo.IndValueShown> VI = new List<ChartInfo.IndValueShown>();
					string longestValue = "";
					int chartIndicatorIndex = -1;

					foreach (ChartIndicator chartIndicator in ci.Indicators)
					{
						// On an inverted main pane, non-volume values are shown with their sign
						// flipped. Positions still use the real value.
						bool neg = ((Which == 0) && (IsInverted) && (Indicator.GetShowType(chartIndicator.Indicator.GetType()) != IndicatorShowType.Volume));
						chartIndicatorIndex++;

						if (OnlyShowHoveredIndicatorValue)
						{
							if (MouseOverLegend != chartIndicatorIndex)
								continue;
						}
						else
						{
							// An indicator whose label flag (parameter 100003) is off is still
							// labelled when it is the hovered legend entry and both highlight
							// settings are on.
							if (!(MTSettings.CHART_IndSelectHighlight && MTSettings.CHART_IndSelectValue && (MouseOverLegendChartNum == Which) && (MouseOverLegend == chartIndicatorIndex)))
								if (!OnlyShowHoveredIndicatorValue && !chartIndicator.ParamValues[100003].BooleanValue)
									continue;
						}
                        // Indicators that hide parameter 100003 never get a label.
                        if (chartIndicator.Indicator.ParamDefinitions[100003].HideParam)
						    continue; // for chart indicators that dont support display label
						
						// X is in bottom-axis units: the candle timestamp on time-based charts,
						// otherwise the candle index.
						double X = ChartData.ChartIsTimeBased ? ChartData.ChartCandles[curIndicator].Timestamp : (double) curIndicator;
                            
						int xpos = Charts[Which].TheChart.Chart.Axes.Bottom.CalcXPosValue(X);

						List<int> notToTrace = chartIndicator.SeriesNotToTrace;

						foreach (Series ser1 in chartIndicator.SeriesList)
						{
							int i = chartIndicator.SeriesList.IndexOf(ser1);

							if (notToTrace.Contains(i)) continue;
							Series ser = ser1;

							if (!ser.Visible) continue;

							int xp = 0, xp2 = 0;
							// xp and xp2 bracket X in the series. An xp2 of -1 means the series
							// has no usable point there. xp is then moved to the nearer of the
							// two.
							Indicator.FindXPointInSeries(ser, X, ref xp, ref xp2);
							if (xp2 == -1) continue;
							if (Math.Abs(X - ser.XValues[xp]) > Math.Abs(X - ser.XValues[xp2])) xp = xp2;

							int xxp = xp;

							ChartInfo.IndValueShown V = new ChartInfo.IndValueShown();
							// HighLow series can yield two labels: the high value, then the low
							// value when the low pen is drawn as a line.
							if (ser is HighLow)
							{
								V.Value = GetMidValue(ser.XValues[xp], ((HighLow)ser).HighValues[xp], ser.XValues[xp2], ((HighLow)ser).HighValues[xp2], X);
								if (ChartType == MTChartType.Line)
									V.ValuePos = FindNewY(ser, xxp, ((HighLow)ser).HighValues, ref V.Value);
								else
									V.ValuePos = new Point(xpos, ser.CalcYPosValue(V.Value));

								V.sValue = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, neg ? -V.Value : V.Value, V.Value, ci.ChartValueFormatString, Which == 0, false, 0, chartIndicator.Indicator.OnlyIntegers, ChartData.Symbol.MinTickSize);

								// X2 marks a hidden high pen. Such a value neither widens
								// longestValue nor gets a label.
								bool X2 = false;
								if (((HighLow)ser).IsArea)
								{
									if (V.Value >= 0)
										V.IndColor = ((HighLow)ser).HighBrush.Color;
									else
										V.IndColor = ((HighLow)ser).LowBrush.Color;
								}
								else
								{
									V.IndColor = ((HighLow)ser).HighPen.Color;
									X2 = !((HighLow)ser).HighPen.Visible;
								}
								if (!X2)
								{
									if (V.sValue.Length > longestValue.Length) longestValue = V.sValue;
									// A label is kept only when its colour is not fully
									// transparent and its point lies within ±10000 px and between
									// the plot rectangle's top and bottom.
									if (V.IndColor.A != 0 && V.ValuePos.Y > -10000 && V.ValuePos.Y < 10000 && V.ValuePos.Y >= cr.Top && V.ValuePos.Y <= cr.Bottom)
										VI.Add(V);
								}


								if (!((HighLow)ser).IsArea && ((HighLow)ser).LowPen.Visible)
								{
									V = new ChartInfo.IndValueShown();
									V.Value = GetMidValue(ser.XValues[xp], ((HighLow)ser).LowValues[xp], ser.XValues[xp2], ((HighLow)ser).LowValues[xp2], X);
									if (ChartType == MTChartType.Line)
										V.ValuePos = FindNewY(ser, xxp, ((HighLow)ser).LowValues, ref V.Value);
									else
										V.ValuePos = new Point(xpos, ser.CalcYPosValue(V.Value));
									V.sValue = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, neg ? -V.Value : V.Value, V.Value, ci.ChartValueFormatString, Which == 0, false, 0, false, ChartData.Symbol.MinTickSize);
									V.IndColor = ((HighLow)ser).LowPen.Color;
									if (V.sValue.Length > longestValue.Length) longestValue = V.sValue;
									if (V.IndColor.A != 0 && V.ValuePos.Y > -10000 && V.ValuePos.Y < 10000 && V.ValuePos.Y >= cr.Top && V.ValuePos.Y <= cr.Bottom)
										VI.Add(V);
								}
							}
							else
							{
								if (ser is Bar)
								{
									// Bars show the exact value at the nearest point, without
									// interpolation. The anchor is the horizontal centre of the
									// bar.
									V.Value = ser.YValues[xxp];
									V.sValue = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, neg ? -V.Value : V.Value, V.Value, ci.ChartValueFormatString, Which == 0, false, 0, chartIndicator.Indicator.OnlyIntegers, ChartData.Symbol.MinTickSize);
									V.ValuePos = new Point(ser.CalcXPos(xxp) + ((Bar)ser).CustomBarWidth / 2, ser.CalcYPosValue(V.Value));
									V.IndColor = ((Bar)ser).Colors[xxp];

									// Crypto volume gets a notional value appended: the mean of
									// the candle's open, high, low and close times the volume,
									// tagged with the symbol text after the dot. This branch's
									// filter has no top bound.
									if (chartIndicator.Indicator is Ind_Volume && ChartData.Symbol.IsCryptoCurrency)
									{
										string crSymbol = StrSymbol.SubstringAfter(".", StringComparison.CurrentCulture);
										double ave = (ChartData.ChartCandles[curIndicator].Open + ChartData.ChartCandles[curIndicator].Close + ChartData.ChartCandles[curIndicator].High + ChartData.ChartCandles[curIndicator].Low) / 4;
										ave = ave * V.Value;
										string sP = FormatLabel(true, false, ave, ave, "###,##0.######", false, false, 0, false, double.MinValue);
										V.sValue += "(" + sP + " " + crSymbol + ")";
										if (V.IndColor.A != 0 && V.ValuePos.Y > -10000 && V.ValuePos.Y < 10000 && V.ValuePos.Y <= cr.Bottom)
											VI.Add(V);
									}
									else
										if (V.IndColor.A != 0 && V.ValuePos.Y > -10000 && V.ValuePos.Y < 10000 && V.ValuePos.Y >= cr.Top && V.ValuePos.Y <= cr.Bottom)
										VI.Add(V);


									if (V.sValue.Length > longestValue.Length) longestValue = V.sValue;
								}
								else if (ser is FastLine || ser is Line)
								{
									// Lines are interpolated between the bracketing points. On
									// line charts FindNewY refines the value and position against
									// the overlay line.
									V.Value = GetMidValue(ser.XValues[xp], ser.YValues[xp], ser.XValues[xp2], ser.YValues[xp2], X);
									if (ChartType == MTChartType.Line)
										V.ValuePos = FindNewY(ser, xxp, ser.YValues, ref V.Value); // Returns the new y position on the line
									else
										V.ValuePos = new Point(xpos, ser.CalcYPosValue(V.Value));
									V.sValue = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, neg ? -V.Value : V.Value, V.Value, ci.ChartValueFormatString, Which == 0, false, 0, chartIndicator.Indicator.OnlyIntegers, ChartData.Symbol.MinTickSize);
									if (chartIndicator.Indicator is Ind_Volume && ChartData.Symbol.IsCryptoCurrency)
									{
										string crSymbol = StrSymbol.SubstringAfter(".", StringComparison.CurrentCulture);
										double ave = (ChartData.ChartCandles[curIndicator].Open + ChartData.ChartCandles[curIndicator].Close + ChartData.ChartCandles[curIndicator].High + ChartData.ChartCandles[curIndicator].Low) / 4;
										ave = ave * V.Value;
										string sP = FormatLabel(true, false, ave, ave, "###,##0.######", false, false, 0, false, double.MinValue);
										V.sValue += "(" + sP + " " + crSymbol + ")";
									}
									V.IndColor = ser is Line ? ((Line)ser).LinePen.Color : ((FastLine)ser).LinePen.Color;
									if (V.sValue.Length > longestValue.Length) longestValue = V.sValue;
									if (V.IndColor.A != 0 && V.ValuePos.Y > -10000 && V.ValuePos.Y < 10000 && V.ValuePos.Y >= cr.Top && V.ValuePos.Y <= cr.Bottom)
										VI.Add(V);
								}
								else
								{
									// Any other series type is interpolated the same way and
									// coloured with the series colour.
									V.Value = GetMidValue(ser.XValues[xp], ser.YValues[xp], ser.XValues[xp2], ser.YValues[xp2], X);
									if (ChartType == MTChartType.Line)
										V.ValuePos = FindNewY(ser, xxp, ser.YValues, ref V.Value);
									else
										V.ValuePos = new Point(xpos, ser.CalcYPosValue(V.Value));
									V.sValue = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, neg ? -V.Value : V.Value, V.Value, ci.ChartValueFormatString, Which == 0, false, 0, chartIndicator.Indicator.OnlyIntegers, ChartData.Symbol.MinTickSize);
									V.IndColor = ser.Color;
									if (V.sValue.Length > longestValue.Length) longestValue = V.sValue;
									if (V.IndColor.A != 0 && V.ValuePos.Y > -10000 && V.ValuePos.Y < 10000 && V.ValuePos.Y >= cr.Top && V.ValuePos.Y <= cr.Bottom)
										VI.Add(V);
								}
							}
						}

						// Some indicators also provide trace values of their own.
						var VC = chartIndicator.Indicator.GetTraceValues(X, 0, false);
						if (VC != null)
							foreach (Indicator.TraceValue TV in VC)
							{
								ChartInfo.IndValueShown V = new ChartInfo.IndValueShown();
								V.Value = TV.value;
								V.sValue = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, neg ? -V.Value : V.Value, V.Value, ci.ChartValueFormatString, Which == 0, false, 0, false, ChartData.Symbol.MinTickSize);
								V.IndColor = TV.color;

								if (V.sValue.Length > longestValue.Length)
									longestValue = V.sValue;
								var Ax = Charts[Which].TheChart.Chart.Axes.Left.Visible ? Charts[Which].TheChart.Chart.Axes.Left : Charts[Which].TheChart.Chart.Axes.Right;
								V.ValuePos = new Point(xpos, (int)Ax.CalcYPosValue(TV.value));
								if (V.IndColor.A != 0 && V.ValuePos.Y > -10000 && V.ValuePos.Y < 10000 && V.ValuePos.Y >= cr.Top && V.ValuePos.Y <= cr.Bottom)
									VI.Add(V);
							}
					}

					// OK now we have all info
					if (VI.Count == 0) return;
					// The widest label decides the side for all labels. They sit 6 px right of and
					// above their points if the widest one fits before the plot's right edge less
					// 10 px, otherwise 6 px to the left.
					var MS = longestValue.Measure(OverFontNormal);
					foreach (ChartInfo.IndValueShown V in VI)
					{
						var S = V.sValue.Measure(OverFontNormal);
						int w1 = Convert.ToInt32(S.Width);
						int h1 = Convert.ToInt32(S.Height);
						if (OverlayVertLineX + MS.Width < cr.Right - 10)
							V.LabelPos = new Rectangle(V.ValuePos.X + 6, V.ValuePos.Y - 6 - h1, w1, h1);
						else
							V.LabelPos = new Rectangle(V.ValuePos.X - 6 - w1, V.ValuePos.Y - 6 - h1, w1, h1);
					}
					// Find out if we are moving top->bottom or bottom->top depending on where the cursor is		
					int ist = 0;
					int inc = 1;
					// Hover mode keeps only the value nearest the mouse, by squared pixel
					// distance.
					if (OnlyShowHoveredIndicatorValue && VI.Count > 0)
					{
						foreach (ChartInfo.IndValueShown V in VI)
						{
							V.dist = (V.ValuePos.X - MouseXY.X) * (V.ValuePos.X - MouseXY.X) + (V.ValuePos.Y - MouseXY.Y) * (V.ValuePos.Y - MouseXY.Y);
						}
						VI.Sort((x, y) => x.dist.CompareTo(y.dist));
						VI.RemoveRange(1, VI.Count - 1);
						if (MouseInLegend) return; // almost espetially on candles - we want no value hover over legend -- but +D and -D seems to be far in dist from the bulli/barr bar, so big hack to not display for it
					}
					// Sorts top to bottom by point y. Ties put the larger value first, so the
					// stacking passes below work in screen order.
					VI.Sort((x, y) => x.ValuePos.Y == y.ValuePos.Y ? y.Value.CompareTo(x.Value) : (-y.ValuePos.Y.CompareTo(x.ValuePos.Y)));


					// The top label is clamped into the plot. If the bottom label overflows, it is
					// clamped and stacking runs upward from it (ist = last, inc = -1).
					Rectangle r = VI[0].LabelPos;
					if (r.Top < cr.Top)
					{
						r.Y = cr.Top;
						VI[0].LabelPos = r;
					}
					r = VI[VI.Count - 1].LabelPos;
					if (r.Bottom > cr.Bottom)
					{
						r.Y = cr.Bottom - r.Height;
						VI[VI.Count - 1].LabelPos = r;
						ist = VI.Count - 1;
						inc = -1;
					}

					// Labels overlapping a legend rectangle of pane 0 are pushed below it. Because
					// of the sort, the pass stops at the first label outside pane 0's legend area.
					for(int i = 0; i < VI.Count; i++)
					{
						r = VI[i].LabelPos;
						if (r.Top < Charts[0].maxLegendY && r.Left < Charts[0].maxLegendX)
						{
							foreach (ChartIndicator ci1 in Charts[0].Indicators)
							{
								if (Rectangle.Intersect(r, ci1.LegendRect) != Rectangle.Empty)
								{
									r.Y = ci1.LegendRect.Bottom;
								}
							}
							VI[i].LabelPos = r;
						}
						else
							break;
					}
					
					// Each label pushes every following label in the stacking direction until none
					// overlap. Going down, a label starts 2 px below the previous one. Going up,
					// it is placed the previous label's height plus 2 px above that label's top.
					for (int i1 = ist; i1 < VI.Count && i1 >= 0; i1 += inc)
					{
						for (int j = i1; j + inc < VI.Count && j + inc >= 0; j += inc)
						{
							var r1 = VI[j].LabelPos;
							var r2 = VI[j + inc].LabelPos;
							if (inc == 1)
							{
								if (r2.Top < r1.Bottom)
								{
									r2.Y = r1.Bottom + 2;
									VI[j + inc].LabelPos = r2;
								}
							}
							else // inc == -1
							{
								if (r2.Bottom >= r1.Top)
								{
									r2.Y = r1.Top - r1.Height - 2;
									VI[j + inc].LabelPos = r2;
								}
							}
						}
					}

					// Check we havent exceeded the bottom of the destination chart - if so, reduce till we are
					int ey = 0;
					foreach (ChartInfo.IndValueShown V in VI)
					{
						if (V.LabelPos.Bottom > ((Control)mainChart).Height)
							ey = Math.Max(ey, V.LabelPos.Bottom - ((Control)mainChart).Height);
					}
					foreach (ChartInfo.IndValueShown V in VI)
					{
						V.LabelPos.Y -= ey;
						Point[] poly;
						// Builds a six-point callout from the value point into the label box. It
						// touches the box's left side when the point lies left of the label,
						// otherwise the right side, joining at the side's midpoint and the nearer
						// corner.
						if (V.ValuePos.X < V.LabelPos.Left)
						{
							if (V.ValuePos.Y >= V.LabelPos.Bottom)
							{
								poly = new Point[] {
									new Point(V.ValuePos.X, V.ValuePos.Y),
									new Point(V.LabelPos.Left, V.LabelPos.Bottom - V.LabelPos.Height/2),
									new Point(V.LabelPos.Left, V.LabelPos.Top),
									new Point(V.LabelPos.Right, V.LabelPos.Top),
									new Point(V.LabelPos.Right, V.LabelPos.Bottom),
									new Point(V.LabelPos.Left, V.LabelPos.Bottom)
                                    };
							}
							else
							{
								poly = new Point[] {
									new Point(V.ValuePos.X, V.ValuePos.Y),
									new Point(V.LabelPos.Left, V.LabelPos.Top),
									new Point(V.LabelPos.Right, V.LabelPos.Top),
									new Point(V.LabelPos.Right, V.LabelPos.Bottom),
									new Point(V.LabelPos.Left, V.LabelPos.Bottom),
									new Point(V.LabelPos.Left, V.LabelPos.Top + V.LabelPos.Height/2)
                                    };
							}
						}
						else
						{
							if (V.ValuePos.Y >= V.LabelPos.Bottom)
							{
								poly = new Point[] {
									new Point(V.ValuePos.X, V.ValuePos.Y),
									new Point(V.LabelPos.Right, V.LabelPos.Bottom - V.LabelPos.Height/2),
									new Point(V.LabelPos.Right, V.LabelPos.Top),
									new Point(V.LabelPos.Left, V.LabelPos.Top),
									new Point(V.LabelPos.Left, V.LabelPos.Bottom),
									new Point(V.LabelPos.Right, V.LabelPos.Bottom)
                                    };
							}
							else
							{
								poly = new Point[] {
									new Point(V.ValuePos.X, V.ValuePos.Y),
									new Point(V.LabelPos.Right, V.LabelPos.Top),
									new Point(V.LabelPos.Left, V.LabelPos.Top),
									new Point(V.LabelPos.Left, V.LabelPos.Bottom),
									new Point(V.LabelPos.Right, V.LabelPos.Bottom),
									new Point(V.LabelPos.Right, V.LabelPos.Top + V.LabelPos.Height/2)
                                    };
							}
						}

						// The callout is filled with the chart background, outlined in the
						// indicator colour, and the text is drawn at the label's top-left.
						g.FillPolygon(PRIRONOR.Util.Paintbox.SolidBrush(ChartColors.Back), poly);
						Pen p = PRIRONOR.Util.Paintbox.Pen(V.IndColor, 1);
						g.DrawPolygon(p, poly);
						g.DrawString(V.sValue, OverFontNormal, OverFontBrush, V.LabelPos.Left, V.LabelPos.Top);
					}

				}
				catch (System.Exception ) {
				}
			}
		}

        // Helper function to build the matching padded time, in local time zone, from the x use clicked at
        private DateTime GetPaddedDT(int X)
		{
			// Last value in offset is always the current time padding at the extreme right and left side.
			Int64 rolloverChartDT = ChartData.Offsets[ChartData.Offsets.Length - 1].Rollover;
			// off keeps the last offset examined, so the final return uses the last pad's session
			// end when X lies beyond every pad.
			var off = new TimeOffset();

			Axis ax = mainChart.Chart.Axes.Bottom;
			// Chart x values are tick values divided by 10000, so rollover and session lengths are
			// scaled the same way before conversion to pixels.
			int PadStartX = ax.CalcXPosValue(rolloverChartDT / 10000);
			int PadFinishx;
			// Each future offset is one padded session. Its pixel span starts where the previous
			// one ended and is as wide as its original session length.
			for (int i = 0; i < ChartData.FutureOffset.Length; i++)
			{
				if (i == 0 && X < PadStartX)
				{
					// Because the calc above is based on ChartData.Offsets.Last() is likely to be the last candle which may be a padded candle 
					// e.g. on a Mon, pad will be Sun 17:00NY to Mon Last Candle timestamp, not ChartData.Offsets.Last() aka last candle TS to next Sun 17:00NY 
					// as displayed. So locate the last real candle to calc from rather than padded candle
					int sd = ChartData.Offsets.Length - 1;
					while (!ChartData.Offsets[sd].StartDay) --sd;

					// The pixel is converted to a chart value and scaled back to ticks, so it can
					// be matched against the real offsets' ChartFrom..ChartTo ranges.
					var c1 = Charts[0].PixelToChart(X, 100);
					c1.X = (double)c1.X * 10000;

					// The search starts at the last StartDay offset. Subtracting the matching
					// Offset turns the chart ticks into UTC ticks.
					for (int ix = sd; ix < ChartData.Offsets.Length; ix++)
					{
						off = ChartData.Offsets[ix];
						if (c1.X >= off.ChartFrom && c1.X <= off.ChartTo)
						{
							var dt = new DateTime(Convert.ToInt64(c1.X - off.Offset));
							return TimeConvert.UTCToLocal(dt, ref OverlayTimeIndex);
						}
					}
				}
				// Pads after the first take this path directly. The first pad also does when the
				// click is not left of it or no real offset matched.
				off = ChartData.FutureOffset[i];
				Int64 rOrigMainChart = rolloverChartDT + (off.OrigSessionEnd - off.OrigSessionStart);

				PadFinishx = ax.CalcXPosValue(rOrigMainChart / 10000);
				if (X <= PadFinishx)
				{
					// Linear map of the click across this pad's pixel span onto its original
					// session span. Example: pad 100..300 px, session 8h, click at 200 gives
					// session start + 4h. A pad of zero pixels maps to its session start.
					var dt = new DateTime(off.OrigSessionStart + (PadFinishx == PadStartX ? 0 : ((X - PadStartX) * (off.OrigSessionEnd - off.OrigSessionStart)) / (PadFinishx - PadStartX)));
					return TimeConvert.UTCToLocal(dt, ref OverlayTimeIndex);
				}
				// The next pad begins where this one ends, in both tick and pixel terms.
				rolloverChartDT = rOrigMainChart;
				PadStartX = PadFinishx;
			}
			return TimeConvert.UTCToLocal(new DateTime(off.OrigSessionEnd), ref OverlayTimeIndex);
		}

		/// <summary>
		/// Pairs indexes: 0 and 1 swap, and any other p maps to 5 - p. For example, 2 gives 3, 3
		/// gives 2, 4 gives 1 and 5 gives 0.
		/// </summary>
		private int OppositePoint(int p)
		{
			if (p == 0 || p == 1)
				return 1 - p;
			else
				return 5 - p;
		}
	}
}
