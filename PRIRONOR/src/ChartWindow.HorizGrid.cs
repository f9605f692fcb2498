/*
 * Draws the horizontal grid lines and Y value labels of a TeeChart pane, and declares the chart
 * type, frequency and period change events. DrawHorizGridAndLabels reads the pane index from
 * chart.Tag, checks the first axis range of that ChartInfo, and picks a round step for each band
 * of the plot height. It then writes labels for up to three axis groups, adds percent labels
 * relative to the main anchor, and draws dashed special-mark lines for indicator panes.
 * DrawHorizGridAndLabelsOld does a single pass over the first axis range. Both collect the widest
 * labels in maxlabel and maxPercentLabel, grow Charts.NewYAxisLabelWidth when needed and finish by
 * calling CheckIfNeedToUpdateLabelMargins.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Runtime.Versioning;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		/// <summary>
		/// Needs chart.Tag to hold an int index into Charts. Pixel positions come from each
		/// ChartAxes entry's own TeeChart axis (secaxis), so every group's labels follow its own
		/// scale. Any exception is logged through MTError and drawing stops, leaving whatever was
		/// already painted.
		/// </summary>
		private void DrawHorizGridAndLabels(Steema.TeeChart.Chart chart, Steema.TeeChart.Drawing.Graphics3D g)
		{
			try {
				//Quick fix for right side Y axis
				Steema.TeeChart.Axis ax = (chart.Axes.Left.Visible) ? chart.Axes.Left : chart.Axes.Right;
				// RightYAxis flips which plot edge each axis group's labels go to in the switch
				// statements further down.
				bool RightYAxis = (ax == chart.Axes.Right);
				Rectangle rect = chart.AdjustedChartRect;
				// The unboxing cast throws if Tag is not an int, and the outer catch then logs it.
				int ChartNumber = (int)chart.Tag;
				// Only the main pane of a historical LC chart splits the plot height into several
				// bands. The 5 is only a marker that is replaced below by a height-based count.
				// Every other pane uses one band covering the whole height.
				int MinimumLabelSpacing = (ChartTypeLC && Historical && ChartNumber == 0) ? 5 : 1;

			  // Nothing is drawn, and the label width is left unchanged, unless the window is open
			  // and a ChartInfo exists for this pane.
			  if ((!IsClosed && Charts != null) && Charts[ChartNumber] != null) {
				// Drawing ends without touching the label width when ChartYMax or ChartYMin is
				// below -1e20 or ChartYMax is above 1e20.
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax < -1e+20) {
					return;
				}
				if (Charts[ChartNumber].ChartAxes[0].ChartYMin < -1e+20) {
					return;
				}
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax > 1e+20) {
					return;
				}
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax > 1e+20) {
					return;
				}
				// A range collapsed to exactly zero has nothing to label.
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax == Charts[ChartNumber].ChartAxes[0].ChartYMin && Charts[ChartNumber].ChartAxes[0].ChartYMax == 0) {
					return;
				}

				// The default value format keeps four decimals. When the visible axis maximum is
				// below 1 it widens to six, and to eight on the main pane of a crypto symbol.
				Charts[ChartNumber].ChartValueFormatString = "#,###,###,##0.####";
				if (ax.Maximum < 1) {
					Charts[ChartNumber].ChartValueFormatString = "#,###,###,##0.######";
					if (ChartData.Symbol.IsCryptoCurrency && ChartNumber == 0)
						Charts[ChartNumber].ChartValueFormatString = "#,###,###,##0.########";
				}
				// A flat nonzero range would give a zero step and divide by zero later, so it is
				// widened. Values above 10 get ±1 (100 becomes 99..101) and smaller values get
				// ±0.1 (5 becomes 4.9..5.1). The stored ChartAxes[0] range itself is changed, so
				// later passes see the widened range.
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax == Charts[ChartNumber].ChartAxes[0].ChartYMin) {
					if (Charts[ChartNumber].ChartAxes[0].ChartYMax > 10) {
						Charts[ChartNumber].ChartAxes[0].ChartYMax = Charts[ChartNumber].ChartAxes[0].ChartYMax + 1;
						Charts[ChartNumber].ChartAxes[0].ChartYMin = Charts[ChartNumber].ChartAxes[0].ChartYMin - 1;
					} else {
						Charts[ChartNumber].ChartAxes[0].ChartYMax = Charts[ChartNumber].ChartAxes[0].ChartYMax + 0.1;
						Charts[ChartNumber].ChartAxes[0].ChartYMin = Charts[ChartNumber].ChartAxes[0].ChartYMin - 0.1;
					}
				}

				// Reset on each pass so the width check at the end reflects only the labels drawn
				// now.
				maxlabel = "";
				maxPercentLabel = "";
				g.Pen.Color = ChartColors.Grid;
				// Style 0 is DashStyle.Solid, so the dash pattern is copied from the axis grid pen
				// only when the current style is not solid. The style is set back to Solid at the
				// end.
				if (g.Pen.Style != 0)
					g.Pen.DashPattern = ((Steema.TeeChart.Drawing.ChartPen)ax.Grid).DrawingPen.DashPattern;
				g.Pen.DashCap = ((Steema.TeeChart.Drawing.ChartPen)ax.Grid).DrawingPen.DashCap;
				g.Pen.Width = 1;
				g.Pen.Style = ((Steema.TeeChart.Drawing.ChartPen)ax.Grid).DrawingPen.DashStyle;

				// Correct font
				g.Font = ((Steema.TeeChart.Drawing.TextShape)ax.Labels).Font;

				// f is the label row height plus 10 percent in pixels. It is both the minimum gap
				// between labels and the row size used to count how many labels fit. For example,
				// LabelHeight 20 gives f = 22.
				var f = Convert.ToInt32(LabelHeight * 110 / 100.0);

				int MainLabelWidth = 0;
				//First do main Chart Axis
				if (MinimumLabelSpacing > 1) {
					// In the multi-band case the band count becomes height / f / 5 in integer
					// division, clamped to 3..8. A 600 px plot with f = 22 gives 27 / 5 = 5 bands.
					MinimumLabelSpacing = Math.Min(8, Math.Max(rect.Height / f / 5, 3));
				}
				// do grid and labels for each chart Axis
				var axctr = 0;
				var firstaxis = true;
				foreach (var chartAxis in Charts[ChartNumber].ChartAxes) {
					// The main pane labels only its first axis group. Other panes stop after three
					// groups, matching the three label positions.
					if (axctr == 3 || (ChartNumber == 0 && axctr == 1))
						break;
					// Entries with AxisGroup -1 get no labels, grid lines or special marks, and do
					// not clear firstaxis.
					if (chartAxis.AxisGroup == -1)
						continue;

					double min = chartAxis.ChartYMin;
					double max = chartAxis.ChartYMax;
					double Start = 0;
					double End = 0;
					// Prev is the pixel Y of the last label drawn for this axis. Starting at 10000
					// puts it far below any plot, so the first label is never skipped. It carries
					// across bands so a new band does not begin within f pixels of the previous
					// band's last label.
					double Prev = 10000;
					var secaxis = chartAxis.axis;

					// Only the first axis of a group draws value labels. Later members of the same
					// group still reach the special-mark block below.
					if (chartAxis.FirstInGroup) {

						//Special marks settings
						int LowLight = -999;
						int HighLight = -999;
						int SpecialMarkIndex = 0;
						double[] SpecialMarksCopy = null;
						//array sometimes results in KeyNotFoundException - I don't know why, but I'll just make a copy ...
						try {
							// Only on indicator sub-panes with a SpecialGrid row: the values are
							// copied, and the first two become the starting LowLight and HighLight
							// pixels.
							if (chartAxis.BelongsToIndicator != -1 && ChartNumber != 0) {  // Only not main Axis
								if (Charts[ChartNumber].SpecialGrid != null && chartAxis.BelongsToIndicator < Charts[ChartNumber].SpecialGrid.Length && Charts[ChartNumber].SpecialGrid[chartAxis.BelongsToIndicator] != null) {
									if (Charts[ChartNumber].SpecialGrid.Length > 0) {
										if (Charts[ChartNumber].SpecialGrid[chartAxis.BelongsToIndicator] != null) {
											var specialMarksLen = Charts[ChartNumber].SpecialGrid[chartAxis.BelongsToIndicator].Length;
											SpecialMarksCopy = new double[specialMarksLen];
											Array.Copy(Charts[ChartNumber].SpecialGrid[chartAxis.BelongsToIndicator], SpecialMarksCopy, specialMarksLen);
										}
										if (SpecialMarksCopy.Length > SpecialMarkIndex) LowLight = secaxis.CalcPosValue(SpecialMarksCopy[SpecialMarkIndex]);
										if (SpecialMarksCopy.Length > (SpecialMarkIndex + 1)) HighLight = secaxis.CalcPosValue(SpecialMarksCopy[SpecialMarkIndex + 1]);
									}
								}
							}
						} catch (Exception e) {
							// A failure here abandons the whole draw, including the width update
							// at the end.
							MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, $"DrawHorizGridAndLabels for {StrSymbol} : {SafeText}");
							MTError.AddError(AnError);
							return;
						}

						g.Font.Color = ChartColors.Text;

						// Band k covers 1/MinimumLabelSpacing of the plot height counted from the
						// bottom. Each band gets its own step, matched to the value span it
						// covers.
						for (int k = 0; k < MinimumLabelSpacing; k++) {
							// Value labels are drawn on every sub-pane. On the main pane they are
							// skipped only when NeedsAnchor is set and CompareScale is neither
							// None nor Both.
							if ((ChartNumber != 0 || !NeedsAnchor) || (ChartNumber == 0 && (AxisParams.CompareScale == ChartAxisParams.CompareShow.None || AxisParams.CompareScale == ChartAxisParams.CompareShow.Both))) {
								// LabelH is how many f-high rows fit in one band. For example, 600
								// px over 5 bands with f = 22 gives 120 / 22 ≈ 5.45.
								double LabelH = (rect.Height + 0.0) / (MinimumLabelSpacing) / f;
								double increment = 1.0;
								// Start and End are the axis values at the lower and upper edge of
								// band k, found by mapping pixel positions back through the axis.
								Start = secaxis.CalcPosPoint(rect.Height - (k) * rect.Height / (MinimumLabelSpacing));
								End = secaxis.CalcPosPoint(rect.Height - (k + 1) * rect.Height / (MinimumLabelSpacing));

								// A NaN edge means the axis cannot map this band, so the remaining
								// bands of this axis are skipped.
								if (double.IsNaN(Start) || double.IsNaN(End)) {
									break;
								}

								// The raw step spreads the band's value span over its label rows.
								// A span of 10 over 5.45 rows gives 1.83, which AdjustIncrement
								// then rounds.
								increment = (End - Start) / LabelH;

								// This writes to ChartData, so every later user of
								// SmallestIncrement sees the lowered floor for crypto symbols.
								if (ChartData.Symbol.IsCryptoCurrency)
									ChartData.SmallestIncrement = 0.0000000001;

								// Sub-panes always use a fixed floor of 1e-11. The main pane uses
								// SmallestIncrement and the overload that also takes
								// LabelAxisHeightAdjustment by ref together with the span.
								if (ChartNumber != 0)
									increment = ChartInfo.AdjustIncrement(increment, ChartNumber == 0 ? ChartData.SmallestIncrement : 0.00000000001);
								else
									increment = ChartInfo.AdjustIncrement(increment, ChartNumber == 0 ? ChartData.SmallestIncrement : 0.00000000001, ref LabelAxisHeightAdjustment, Math.Abs(End - Start));

								// On LineTick and TickCandle charts the step is raised to at least
								// ChartFreq.Value.
								if ((ChartType == MTChartType.LineTick || ChartType == MTChartType.TickCandle) && increment < ChartFreq.Value)
									increment = ChartFreq.Value;

								// First is the first multiple of increment above Start, nudged by
								// increment/100 against rounding. With increment 0.5, Start 12.3
								// gives 24.58, which truncates to 24; adding Sign(+)=1 gives 25 ×
								// 0.5 = 12.5. Start -3.2 gives -6.41, which truncates to -6;
								// adding Sign(-)=-1 gives -3.5, and the negative correction of
								// +0.5 gives -3.0.
								double First = (Math.Truncate((Start - increment / 100.0) / increment) + Math.Sign(Start)) * increment + ((Start < 0) ? increment : 0);
								// Last is the highest multiple at or below End. End 14.8 with step
								// 0.5 gives 29.59, which truncates to 29, so Last = 14.5.
								double Last = Math.Truncate((End - increment / 100.0) / increment) * increment;

								double ctr = First;

								int Max = 0;
								// Skips values whose label would land less than f pixels above the
								// previous band's last label, so labels at band edges do not
								// overlap. Max caps this at 1000 steps.
								while ((Prev - secaxis.CalcPosValue(ctr)) < f && (Prev - secaxis.CalcPosValue(ctr)) > 0 && Max++ < 1000)
									ctr += increment;

                                // Builds a format with as many decimals as the step needs. Step
                                // 0.25 prints as 0.2500000000 in F10 and trims to 0.25, leaving 2
                                // digits after the separator, so the format is #,###,###,##0.00.
                                // Step 5 trims to "5." and leaves 0 decimals.
                                var NFI = MTSettings.AppCulture.NumberFormat;
                                var A1Decimal = NFI.NumberDecimalSeparator;
                                var A1Value = increment.ToString("F10", MTSettings.AppCulture);
                                A1Value = A1Value.TrimEnd('0');
								var decLen = A1Value.Length - A1Value.IndexOf(A1Decimal) - 1;
								var formatString = "#,###,###,##0." + "0000000000".Substring(0, decLen);
								// PriceFormatString is shared state and keeps the format of the
								// last band drawn.
								PriceFormatString = formatString;
								ChartInfo ci = Charts[ChartNumber];

								// axctr is counted once per axis, on its first band, so all bands
								// of that axis use the same label position.
								if (k == 0)
									axctr++;
								// The bound is Last plus a tenth of a step, so a final value that
								// lands slightly past Last through floating error is still drawn.
								while (ctr < Last + (increment / 10)) {
									string s;
									// On an inverted main pane the label text shows -ctr, while
									// the position below still uses ctr.
									if (ChartNumber == 0 && IsInverted) {
										s = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, -ctr, increment, formatString, ChartNumber == 0, true);
									} else {
										s = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, ctr, increment, formatString, ChartNumber == 0, true);
									}
									// Only the first axis feeds maxlabel, which sizes the Y label
									// margin at the end.
									if (firstaxis && s.Length > maxlabel.Length)
										maxlabel = s;
									// The corrected position of the value
									int Ypos = secaxis.CalcYPosValue(ctr);
									// Prev carries this position into the next band's overlap
									// skip.
									Prev = Ypos;

									// Check if a special mark is comming so we dont place 2 marks too close togheter
									try {
										// Once a label lies above the current upper mark (smaller
										// Y), this advances to the next mark pair, so LowLight and
										// HighLight bracket the region being labelled. When the
										// marks run out, both stay at the last mark.
										while (Ypos < HighLight && SpecialMarksCopy != null) {
											SpecialMarkIndex++;
											LowLight = HighLight;
											if (SpecialMarksCopy.Length > SpecialMarkIndex)
												HighLight = secaxis.CalcPosValue(SpecialMarksCopy[SpecialMarkIndex]);
											else {
												break;
											}
										}
									} catch (Exception e) {
										MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, $"DrawHorizGridAndLabels - SPECIAL marks for {StrSymbol} : {SafeText} SpecialMarkIndex = {SpecialMarkIndex} length = {SpecialMarksCopy.Length}");
										MTError.AddError(AnError);
										return;
									}

									// A value label is dropped when it falls within f pixels of
									// either nearby special mark, because each special mark prints
									// its own label further down.
									if (Math.Abs(Ypos - LowLight) > f && Math.Abs(Ypos - HighLight) > f) {
										try {
											// Position 1 is outside the plot on the axis side.
											// Position 2 is inside the plot at the opposite edge.
											// Position 3 is inside the plot on the axis side.
											// Subtracting half of LabelHeight centres each label
											// on Ypos.
											switch (axctr) {
												case 1:
													if (RightYAxis) g.TextOut(rect.Right + 3, Ypos - LabelHeight / 2, s);
													else g.TextOut(rect.Left - 3 - Convert.ToInt32(g.TextWidth(s)), Ypos - LabelHeight / 2, s);
													break;
												case 2:
													if (RightYAxis) g.TextOut(rect.Left + 3, Ypos - LabelHeight / 2, s);
													else g.TextOut(rect.Right - 3 - Convert.ToInt32(g.TextWidth(s)), Ypos - LabelHeight / 2, s);
													break;
												case 3:
													if (RightYAxis) g.TextOut(rect.Right - 3 - Convert.ToInt32(g.TextWidth(s)), Ypos - LabelHeight / 2, s);
													else g.TextOut(rect.Left + 3, Ypos - LabelHeight / 2, s);
													break;
											}
											// Draw Grid
											if (MTSettings.CHART_GridLinesHorizontal & firstaxis)
												g.Line(rect.Left, Ypos, rect.Right, Ypos);
										} catch (Exception e) {
											MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | (IgnoreUpdateErrors ? MTErrorObj.Actions.None : MTErrorObj.Actions.Log), null, null, e, $"DrawHorizString for {StrSymbol} : {SafeText}");
											MTError.AddError(AnError);
										}
									}
									ctr += increment;
									// When the step is too small to change ctr at its magnitude,
									// the loop stops here instead of running forever.
									if (ctr==ctr+increment)
										break;
								}
								// MainLabelWidth pushes the percent labels out beyond the widest
								// value label.
								MainLabelWidth = Convert.ToInt32(g.TextWidth(maxlabel));
							}
						}
						//	Normally this is sharable chart
						//	If the chart can have a main anchor do the axis there otherwise its shown in a special chart with is own values
						// Relative increase axis
						if (ChartNumber == 0 && NeedsAnchor && (AxisParams.CompareScale == ChartAxisParams.CompareShow.Normal || AxisParams.CompareScale == ChartAxisParams.CompareShow.Both)) {
							// LabelHei counts f-high rows over the full plot height, not per band,
							// and is the divisor for the percent step.
							int LabelHei = rect.Height / f;

							// Values become percent change from the main pane's anchor. With
							// anchor 100, a range of 95..110 gives -5..10 percent.
							double Anchor = Charts[0].AnchorMainY;
							double Min_Anchor = Charts[ChartNumber].ChartAxes[0].ChartYMin * 100 / Anchor - 100;
							double Max_Anchor = Charts[ChartNumber].ChartAxes[0].ChartYMax * 100 / Anchor - 100;

							double Inc_Anchor = (Max_Anchor - Min_Anchor) / LabelHei;

							if (ChartNumber != 0)
								Inc_Anchor = ChartInfo.AdjustIncrement(Inc_Anchor, 0.01);
							else
								Inc_Anchor = ChartInfo.AdjustIncrement(Inc_Anchor, 0.01, ref LabelAxisHeightAdjustment, Math.Abs(Max_Anchor - Min_Anchor));

							// Floor rounding puts the first label above the minimum and the last
							// at or below the maximum. For -5..10 with step 2: First =
							// (Floor(-2.51) + 1) × 2 = -4, and Last = Floor(4.99) × 2 = 8.
							double First_Anchor1 = (Math.Floor((Min_Anchor - Inc_Anchor / 100.0) / Inc_Anchor) + 1) * Inc_Anchor;
							double Last_Anchor1 = Math.Floor((Max_Anchor - Inc_Anchor / 100.0) / Inc_Anchor) * Inc_Anchor;

							double First_Anchor = (IsInverted) ? Last_Anchor1 : First_Anchor1;
							double Last_Anchor = (IsInverted) ? First_Anchor1 : Last_Anchor1;

                            var NFI = MTSettings.AppCulture.NumberFormat;
                            var A1Decimal = NFI.NumberDecimalSeparator;
                            var A1Value = Inc_Anchor.ToString("F10", MTSettings.AppCulture);
                            A1Value = A1Value.TrimEnd('0');
							var decLen = A1Value.Length - A1Value.IndexOf(A1Decimal) - 1;
							var formatString = "#,###,###,##0." + "0000000000".Substring(0, decLen);

							ChartInfo ci = Charts[ChartNumber];
							while (First_Anchor < ((IsInverted) ? Last_Anchor - Inc_Anchor / 10 : Last_Anchor + Inc_Anchor / 10)) {
								// Percent labels use the same decimal rule as the value labels,
								// with a % suffix added.
								var label = string.Format("{0}%", FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, First_Anchor, Inc_Anchor, formatString, true, false));
								if (label.Length > maxPercentLabel.Length)
									maxPercentLabel = label;
								// The corrected position of the value
								int Ypos = ci.ChartToPixel(rect, Charts.ChartXMax, Anchor * (100 + First_Anchor) / 100).Y;
								try {
									if (RightYAxis) g.TextOut(rect.Right + 3 + MainLabelWidth, Ypos - LabelHeight / 2, label);
									else g.TextOut(rect.Left - 3 - MainLabelWidth - Convert.ToInt32(g.TextWidth(label)), Ypos - LabelHeight / 2, label);
								} catch (Exception e) {
									MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | (IgnoreUpdateErrors ? MTErrorObj.Actions.None : MTErrorObj.Actions.Log), null, null, e, $"DrawHorizString for {StrSymbol} : {SafeText}");
									MTError.AddError(AnError);
								}
								// Draw the compare (Zero) grid
								if (MTSettings.CHART_GridLinesHorizontal)
									if (AxisParams.CompareScale == ChartAxisParams.CompareShow.Normal)
										g.Line(rect.Left, Ypos, rect.Right, Ypos);

								First_Anchor += Inc_Anchor;
							}
						}
					}

					// Each value in the indicator's SpecialGrid row gets a label at the same axctr
					// position as the value labels. On the first axis it also gets a dashed 3-on,
					// 3-off line across the plot.
					if (chartAxis.BelongsToIndicator != -1 && ChartNumber != 0 && Charts[ChartNumber].SpecialGrid != null && chartAxis.BelongsToIndicator < Charts[ChartNumber].SpecialGrid.Length && Charts[ChartNumber].SpecialGrid[chartAxis.BelongsToIndicator] != null) {
						ChartInfo ci = Charts[ChartNumber];
						// The font colour is saved and restored because later drawing reuses the
						// same Graphics3D font.
						Color oldcolor = g.Font.Color;
						g.Font.Color = ChartColors.Text;

						// This GDI+ pen draws directly on the underlying canvas and is disposed
						// when the using block ends.
						using (Pen MarkPen = new Pen(ChartColors.Text)) {
							MarkPen.DashPattern = new float[] { 3, 3 };
							for (int j = 0; j < Charts[ChartNumber].SpecialGrid[chartAxis.BelongsToIndicator].Length; j++) {
								double value = Charts[ChartNumber].SpecialGrid[chartAxis.BelongsToIndicator][j];
								// Special values use the pane's SpecialFormat rather than the
								// format computed from the step.
								string s = value.ToString(ci.SpecialFormat, MTSettings.AppCulture);
								if (firstaxis && s.Length > maxlabel.Length)
									maxlabel = s;
								int ypos = secaxis.CalcYPosValue(value);

								// Values that map more than 1e8 pixels away are skipped before any
								// text is drawn.
								if (ypos > 100000000 || ypos < -100000000)
									continue;

								try {
									switch (axctr) {
										case 1:
											if (RightYAxis)
												g.TextOut(rect.Right + 3, ypos - LabelHeight / 2, s);
											else
												g.TextOut(rect.Left - 3 - Convert.ToInt32(g.TextWidth(s)), ypos - LabelHeight / 2, s);
											break;
										case 2:
											if (RightYAxis) g.TextOut(rect.Left + 3, ypos - LabelHeight / 2, s);
											else g.TextOut(rect.Right - 3 - Convert.ToInt32(g.TextWidth(s)), ypos - LabelHeight / 2, s);
											break;
										case 3:
											if (RightYAxis) g.TextOut(rect.Right - 3 - Convert.ToInt32(g.TextWidth(s)), ypos - LabelHeight / 2, s);
											else g.TextOut(rect.Left + 3, ypos - LabelHeight / 2, s);
											break;
									}
								} catch (Exception e) {
									MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | (IgnoreUpdateErrors ? MTErrorObj.Actions.None : MTErrorObj.Actions.Log), null, null, e, $"DrawHorizStringSpecial for {StrSymbol} : {SafeText}");
									MTError.AddError(AnError);
								}

								// Draw the Special min/max Grid
								if (firstaxis)
									g.GDIplusCanvas.DrawLine(MarkPen, rect.Left, ypos, rect.Right, ypos);
							}
						}
						g.Font.Color = oldcolor;
					}
					else {
						if (chartAxis.BelongsToIndicator != -1 && ChartNumber != 0) { // this is not normal ...
							// An indicator axis whose pane has no SpecialGrid is logged together
							// with a stack trace.
							if (Charts[ChartNumber].SpecialGrid == null) {
								MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, $"SpecialGrid problem: Charts[{ChartNumber}].SpecialGrid is null!\r\n{MiscUtil.StackTrace}", null, $"SpecialGrid for {StrSymbol} : {SafeText}");
								MTError.AddError(AnError);
							}
							if (Charts[ChartNumber].SpecialGrid != null && chartAxis.BelongsToIndicator >= Charts[ChartNumber].SpecialGrid.Length) {
								MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, $"SpecialGrid problem: ChartNumber={ChartNumber}, BelongsToIndicator={chartAxis.BelongsToIndicator}, length={Charts[ChartNumber].SpecialGrid.Length}\r\n{MiscUtil.StackTrace}", null, $"SpecialGrid for {StrSymbol} : {SafeText}");
							}
						}
					}
					// Reached only by entries not skipped for AxisGroup -1.
					firstaxis = false;
				}

				// NewYAxisLabelWidth only grows here. It is raised to the combined width of the
				// widest value and percent labels plus 4 px, rounded up, before
				// CheckIfNeedToUpdateLabelMargins is called.
				if (g.TextWidth(maxlabel) + g.TextWidth(maxPercentLabel) + 4 > Charts.NewYAxisLabelWidth) {
					Charts.NewYAxisLabelWidth = Convert.ToInt32(Math.Ceiling(g.TextWidth(maxlabel) + g.TextWidth(maxPercentLabel) + 4));
					if (MTLogging.Level(100))
						System.Diagnostics.Trace.WriteLine($"widen Y axis DHG: {maxlabel} {Charts.NewYAxisLabelWidth} {Charts.OldYAxisLabelWidth}");
				}
				// Restores the solid pen style for other drawing on this canvas.
				g.Pen.Style = System.Drawing.Drawing2D.DashStyle.Solid;
				CheckIfNeedToUpdateLabelMargins();
			  }
			} catch (Exception e) {
				// Any failure is logged, and the rest of the grid for this paint is not drawn.
				MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | (IgnoreUpdateErrors ? MTErrorObj.Actions.None : MTErrorObj.Actions.Log), null, null, e, $"DrawHoriz for {StrSymbol} : {SafeText}");
				MTError.AddError(AnError);
			}
		}

		/// <summary>
		/// Single-pass variant. It takes one step over the whole first-axis range and draws labels
		/// only outside the plot on the axis side, with positions from ChartInfo.ChartToPixel
		/// instead of the TeeChart axis. It has no bands, no special marks and no extra axis
		/// groups.
		/// </summary>
		private void DrawHorizGridAndLabelsOld(Steema.TeeChart.Chart chart, Steema.TeeChart.Drawing.Graphics3D g)
		{
			try {
				//Quick fix for right side Y axis
				Steema.TeeChart.Axis ax = (chart.Axes.Left.Visible) ? chart.Axes.Left : chart.Axes.Right;
				bool RightYAxis = (ax == chart.Axes.Right);
				Rectangle rect = chart.AdjustedChartRect;
				int ChartNumber = (int)chart.Tag;

			  if ((!IsClosed && Charts != null) && Charts[ChartNumber] != null) {
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax < -1e+20) {
					return;
				}
				if (Charts[ChartNumber].ChartAxes[0].ChartYMin < -1e+20) {
					return;
				}
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax > 1e+20) {
					return;
				}
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax > 1e+20) {
					return;
				}
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax == Charts[ChartNumber].ChartAxes[0].ChartYMin && Charts[ChartNumber].ChartAxes[0].ChartYMax == 0) {
					return;
				}

				Charts[ChartNumber].ChartValueFormatString = "#,###,###,##0.####";
				if (Charts[ChartNumber].ChartAxes[0].ChartYMax == Charts[ChartNumber].ChartAxes[0].ChartYMin) {
					if (Charts[ChartNumber].ChartAxes[0].ChartYMax > 10) {
						Charts[ChartNumber].ChartAxes[0].ChartYMax = Charts[ChartNumber].ChartAxes[0].ChartYMax + 1;
						Charts[ChartNumber].ChartAxes[0].ChartYMin = Charts[ChartNumber].ChartAxes[0].ChartYMin - 1;
					} else {
						Charts[ChartNumber].ChartAxes[0].ChartYMax = Charts[ChartNumber].ChartAxes[0].ChartYMax + 0.1;
						Charts[ChartNumber].ChartAxes[0].ChartYMin = Charts[ChartNumber].ChartAxes[0].ChartYMin - 0.1;
					}
				}

				maxlabel = "";
				maxPercentLabel = "";
				g.Pen.Color = ChartColors.Grid;
				if (g.Pen.Style != 0)
					g.Pen.DashPattern = ((Steema.TeeChart.Drawing.ChartPen)ax.Grid).DrawingPen.DashPattern;
				g.Pen.DashCap = ((Steema.TeeChart.Drawing.ChartPen)ax.Grid).DrawingPen.DashCap;
				g.Pen.Width = 1;
				g.Pen.Style = ((Steema.TeeChart.Drawing.ChartPen)ax.Grid).DrawingPen.DashStyle;

				// Correct font
				g.Font = ((Steema.TeeChart.Drawing.TextShape)ax.Labels).Font;

				// This is integer arithmetic, so LabelHeight 20 gives 22 and 15 gives 16 (1650 /
				// 100 truncated).
				var f = LabelHeight * 110 / 100;

				int MainLabelWidth = 0;
				//First do main Chart Axis
				if (!NeedsAnchor || (AxisParams.CompareScale == ChartAxisParams.CompareShow.None || AxisParams.CompareScale == ChartAxisParams.CompareShow.Both)) {

					int LabelH = rect.Height / f;
					// The step is the value span divided by the label rows. A range of 90..110
					// over 600 / 22 = 27 rows gives 0.74 before AdjustIncrement.
					double increment = (Charts[ChartNumber].ChartAxes[0].ChartYMax - Charts[ChartNumber].ChartAxes[0].ChartYMin) / LabelH;

					if (ChartNumber != 0)
						increment = ChartInfo.AdjustIncrement(increment, ChartData.SmallestIncrement);
					else
						increment = ChartInfo.AdjustIncrement(increment, ChartData.SmallestIncrement, ref LabelAxisHeightAdjustment, Charts[ChartNumber].ChartAxes[0].ChartYMax - Charts[ChartNumber].ChartAxes[0].ChartYMin);

					if ((ChartType == MTChartType.LineTick || ChartType == MTChartType.TickCandle) && increment < ChartFreq.Value)
						increment = ChartFreq.Value;

					// Truncate plus one gives the first multiple above the minimum. Min 90.3 with
					// step 0.5 gives 180.59, which truncates to 180, so First = 181 × 0.5 = 90.5.
					double First = (Math.Truncate((Charts[ChartNumber].ChartAxes[0].ChartYMin - increment / 100.0) / increment) + 1) * increment;
					double Last = Math.Truncate((Charts[ChartNumber].ChartAxes[0].ChartYMax - increment / 100.0) / increment) * increment;
					double dbl = First;

                    var NFI = MTSettings.AppCulture.NumberFormat;
                    var A1Decimal = NFI.NumberDecimalSeparator;
                    var A1Value = increment.ToString("F10", MTSettings.AppCulture);
                    A1Value = A1Value.TrimEnd('0');
					var decLen = A1Value.Length - A1Value.IndexOf(A1Decimal) - 1;
					var formatString = "#,###,###,##0." + "0000000000".Substring(0, decLen);
					Charts[ChartNumber].ChartValueFormatString = "#,###,###,##0.####";
					PriceFormatString = formatString;
					ChartInfo ci = Charts[ChartNumber];
					while (dbl < Last + (increment / 10)) {
						var label = FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, dbl, increment, formatString, ChartNumber == 0, false);
						if (label.Length > maxlabel.Length)
							maxlabel = label;
						// The corrected position of the value
						int Ypos = ci.ChartToPixel(rect, Charts.ChartXMax, dbl).Y;
						try {
							if (RightYAxis) g.TextOut(rect.Right + 3, Ypos - LabelHeight / 2, label);
							else g.TextOut(rect.Left - 3 - Convert.ToInt32(g.TextWidth(label)), Ypos - LabelHeight / 2, label);
						} catch (Exception e) {
							MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, "DrawHorizString");
							MTError.AddError(AnError);
						}
						// Draw Grid
						if (MTSettings.CHART_GridLinesHorizontal)
							g.Line(rect.Left, Ypos, rect.Right, Ypos);

						dbl += increment;
					}
					MainLabelWidth = Convert.ToInt32(g.TextWidth(maxlabel));
				}
				//	Normally this is sharable chart
				//	If the chart can have a main anchor do the axis there otherwise its shown in a special chart with is own values
				// Relative increase axis
				if (NeedsAnchor && (AxisParams.CompareScale == ChartAxisParams.CompareShow.Normal || AxisParams.CompareScale == ChartAxisParams.CompareShow.Both)) {

					// Runs for any pane with NeedsAnchor, using SmallestIncrement as the step
					// floor.
					int LabelH = rect.Height / f;

					double Anchor = Charts[0].AnchorMainY;
					double Min_Anchor = Charts[ChartNumber].ChartAxes[0].ChartYMin * 100 / Anchor - 100;
					double Max_Anchor = Charts[ChartNumber].ChartAxes[0].ChartYMax * 100 / Anchor - 100;

					double Inc_Anchor = (Max_Anchor - Min_Anchor) / LabelH;

					if (ChartNumber != 0)
						Inc_Anchor = ChartInfo.AdjustIncrement(Inc_Anchor, ChartData.SmallestIncrement);
					else
						Inc_Anchor = ChartInfo.AdjustIncrement(Inc_Anchor, ChartData.SmallestIncrement, ref LabelAxisHeightAdjustment, Max_Anchor - Min_Anchor);

					// Truncate rounds a negative minimum toward zero, so -5 with step 2 starts at
					// (-2 + 1) × 2 = -2.
					double First_Anchor = (Math.Truncate((Min_Anchor - Inc_Anchor / 100.0) / Inc_Anchor) + 1) * Inc_Anchor;
					double Last_Anchor = Math.Truncate((Max_Anchor - Inc_Anchor / 100.0) / Inc_Anchor) * Inc_Anchor;

                    var NFI = MTSettings.AppCulture.NumberFormat;
                    var A1Decimal = NFI.NumberDecimalSeparator;
                    var A1Value = Inc_Anchor.ToString("F10", MTSettings.AppCulture);
                    A1Value = A1Value.TrimEnd('0');
					var decLen = A1Value.Length - A1Value.IndexOf(A1Decimal) - 1;
					var formatString = "#,###,###,##0." + "0000000000".Substring(0, decLen);

					ChartInfo ci = Charts[ChartNumber];
					while (First_Anchor < Last_Anchor + Inc_Anchor / 10) {
						var label = string.Format("{0}%", FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, First_Anchor, Inc_Anchor, formatString, true, false));
						if (label.Length > maxPercentLabel.Length)
							maxPercentLabel = label;
						// The corrected position of the value
						int Ypos = ci.ChartToPixel(rect, Charts.ChartXMax, Anchor * (100 + First_Anchor) / 100).Y;
						try {
							// Percent labels sit beyond the value labels by MainLabelWidth, which
							// stays 0 when no value labels were drawn.
							if (RightYAxis) g.TextOut(rect.Right + 3 + MainLabelWidth, Ypos - LabelHeight / 2, label);
							else g.TextOut(rect.Left - 3 - MainLabelWidth - Convert.ToInt32(g.TextWidth(label)), Ypos - LabelHeight / 2, label);
						} catch (Exception e) {
							MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, "DrawHorizString");
							MTError.AddError(AnError);
						}
						// Draw the compare (Zero) grid
						if (MTSettings.CHART_GridLinesHorizontal)
							if (AxisParams.CompareScale == ChartAxisParams.CompareShow.Normal)
								g.Line(rect.Left, Ypos, rect.Right, Ypos);

						First_Anchor += Inc_Anchor;
					}
				}

				if (g.TextWidth(maxlabel) + g.TextWidth(maxPercentLabel) + 4 > Charts.NewYAxisLabelWidth) {
					Charts.NewYAxisLabelWidth = Convert.ToInt32(Math.Ceiling(g.TextWidth(maxlabel) + g.TextWidth(maxPercentLabel) + 4));
					if (MTLogging.Level(100))
						System.Diagnostics.Trace.WriteLine($"widen Y axis DHGO: {maxlabel} {Charts.NewYAxisLabelWidth} {Charts.OldYAxisLabelWidth}");
				}
				g.Pen.Style = System.Drawing.Drawing2D.DashStyle.Solid;
				CheckIfNeedToUpdateLabelMargins();
			  }
			} catch (Exception e) {
				MTErrorObj AnError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e, "DrawHoriz");
				MTError.AddError(AnError);
			}
		}

		public event EventHandler ChartTypeChanged;
		/// <summary>
		/// Subscribers of ChartTypeChanged run before PopulateRibSyncOpen(true) is called.
		/// </summary>
		private void OnChartTypeChanged()
		{
			ChartTypeChanged?.Invoke(this, EventArgs.Empty);
			PopulateRibSyncOpen(true);
		}

		public event EventHandler ChartFreqChanged;
		private void OnChartFreqChanged()
		{
			SetCaptionAsync();
			ChartFreqChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler ChartPeriodChanged;
	}
}
