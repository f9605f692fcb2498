/*
 * Draws up to two straight trendlines over the main price chart. The top line falls from the
 * highest swing high, and the bottom line rises from the lowest swing low. Both are found among
 * the last Period candles before the final Start candles. Recalculate finds the swing points and
 * keeps each line as a start x, a start price and a slope. GetTraceValues evaluates those lines at
 * any x. DrawCustomOnOverlay paints them out to the x axis maximum and records their pixel
 * segments, and Detect hit-tests against those segments, so Detect only finds lines after a paint.
 * SetValues and DoCalcAndPlaceValue do nothing, so no per-candle values are produced.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using System.Drawing;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_AutoTrendlines : Indicator
	{
		/// <summary>
		/// Only the candle count is kept as state. Recalculate compares it with the incoming list
		/// to skip work when no candle was added, restoring SavedState first when the recalculation
		/// is not a full one.
		/// </summary>
		private State SavedState, CurrentState;

		public const int ID_Period = 1;
		public const int ID_Start = 2;
		public const int ID_Strength = 3;

		public const int ID_ColorThickTop = 100200;
		public const int ID_ColorThickBot = 100201;

		/// <summary>
		/// Pixel segment of a painted line, from its start point (x1,y1) to its end at the x axis
		/// maximum (x2,y2), kept for hit testing.
		/// </summary>
		struct Line
		{
			public Int32 x1, y1, x2, y2;
			public Line(Int32 _x1, Int32 _y1, Int32 _x2, Int32 _y2)
			{
				x1 = _x1;
				y1 = _y1;
				x2 = _x2;
				y2 = _y2;
			}
		}

		/// <summary>
		/// Rebuilt by DrawCustomOnOverlay on every paint and read by Detect. It is empty before the
		/// first paint and after the draw returns early.
		/// </summary>
		private List<Line> Lines = new List<Line>();

		struct State
		{
			public Int32 TotNumCandles;
		}

		/// <summary>
		/// Lists two value names, Top and Bottom. GetTraceValues returns only the lines that exist,
		/// so with only a bottom line its array has a single element.
		/// </summary>
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				var H = new IndFileHeader
				{
					ID = "AutoTrendlines",
					Name = "Auto Trendlines",
					ShortName = "Auto Trendlines",
					CompiledType = typeof(Ind_AutoTrendlines),
					Version = new Version(1, 0, 0, 0),
					Description = "Auto Trendlines - generates, if possible, two trendlines - one ascending, one descending, based on local maxima/minima in the period specified. \r\n"
					+ "The strength parameter determines how many candles have to form the local maximum/minimum."
				};

				H.ValueNames = new List<String> { "Top", "Bottom" };

				return H;
			}
		}
		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnlyOnMain; }
		}

		/// <summary>
		/// ValueToShow and ColorForValueToShow are empty arrays because this indicator places
		/// nothing per candle; its lines are reported through GetTraceValues.
		/// </summary>
		public Ind_AutoTrendlines()
		{
			IndParamCollection Params = new IndParamCollection();
			Params.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 30));
			Params.Add(IndParamDef.NewIntegerSpinParam(ID_Start, "Start", 1, 100, 2));
			Params.Add(IndParamDef.NewIntegerSpinParam(ID_Strength, "Strength", 1, 100, 4));

			Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Top Line", MTColor.Empty, 0, DashStyle.Solid, false));
			Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Btm Line", MTColor.Empty, 0, DashStyle.Solid, false));

			ParamDefinitions = Params;
			ValueToShow = new Double[0]; ColorForValueToShow = new Int32[0];
		}

		public override String LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
		public override String ShortNameWithParams { get { return String.Format("^^ATL({0})", ParamsString()); } }

		/// <summary>
		/// Joins period, start and strength with commas, so Period 30, Start 2, Strength 4 gives
		/// 30,2,4, which both name properties embed.
		/// </summary>
		public override String ParamsString(System.Globalization.CultureInfo culture = null)
		{
			return String.Format("{0},{1},{2}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Start].IntValue.ToString(), ParamValues[ID_Strength].IntValue.ToString());
		}

		protected override void SetValues()
		{ // Ничего не делаем здесь
		}

		/// <summary>
		/// Zeroing the count makes the next Recalculate run for any non-empty candle list.
		/// </summary>
		public override void ClearState()
		{
			CurrentState.TotNumCandles = 0;
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
		}

		protected override void DoCalcAndPlaceValue(Double xCoord, ChartCandle candle, Double interval, Boolean onCandle, Boolean FullRecalc)
		{
		}

		/// <summary>
		/// Each existing line is evaluated as its start price plus slope times the distance from
		/// its start x, and only at or right of that start. XCoord must be in the units Recalculate
		/// used: the candle index when interval is 1, otherwise timestamps. The method returns null
		/// when no line reaches XCoord.
		/// </summary>
		public override TraceValue[] GetTraceValues(Double XCoord, Int32 AddIndex, Boolean ForPaintbar = false)
		{
			var R = new List<TraceValue>();

			if (UpperStartX != -1 && XCoord >= UpperStartX)
			{
				// With ShouldInvert the top line takes the bottom line's colour setting and the
				// bottom line the top's; scan output always uses black.
				var Params = ShouldInvert ? ParamValues[ID_ColorThickBot] : ParamValues[ID_ColorThickTop];
				R.Add(new TraceValue(UpperStartY + UpperSlope * (XCoord - UpperStartX),
					IsForScan ? System.Drawing.Color.Black : Params.ColorValue.GetColor(Parent.ColorSetID)));
			}
			if (LowerStartX != -1 && XCoord >= LowerStartX)
			{
				var Params = ShouldInvert ? ParamValues[ID_ColorThickTop] : ParamValues[ID_ColorThickBot];
				R.Add(new TraceValue(LowerStartY + LowerSlope * (XCoord - LowerStartX),
					IsForScan ? System.Drawing.Color.Black : Params.ColorValue.GetColor(Parent.ColorSetID)));
			}
			if (R.Count == 0)
				return null;
			return R.ToArray();
		}

		public override Boolean Detect(Indicator.Layer layer, List<Series> series, Int32 x, Int32 y)
		{
			// Only the Line layer can be hit, and any exception during the test counts as a miss.
			if (layer != Indicator.Layer.Line)
				return false;
			try
			{
				foreach (var l in Lines)
				{
					// Hit test uses the pixel segments stored by the last overlay draw, with a 9
					// pixel tolerance around the segment.
					if (x < l.x1 || x > l.x2)
						continue;
					// A cheap bounding-box rejection with the same 9 pixel margin runs before the
					// exact point-to-line distance.
					if (y > Math.Max(l.y1, l.y2) + 9 || y < Math.Min(l.y1, l.y2) - 9)
						continue;
					var dist = MTUtil.DistanceFromPointToLine(x, y, l.x1, l.y1, l.x2, l.y2);
					if (dist <= 9)
						return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		public override void DrawCustomOnOverlay(Graphics g, Rectangle R)
		{
			// Clearing first ensures Detect never matches segments from an earlier paint,
			// including when parameter 100001 or 100006 makes the method return without drawing.
			Lines.Clear();

			if (ParamValues[100001].BooleanValue ||
				ParamValues[100006].BooleanValue)
				return;

			// A line is painted only if it exists and starts left of the axis maximum. Its end
			// price is extrapolated by the slope to that maximum, and both ends are converted from
			// chart values to pixels.
			if (UpperStartX != -1 && UpperStartX < XAxis.Maximum)
			{
				int xStart = XAxis.CalcXPosValue(UpperStartX);
				int yStart = YAxis.CalcYPosValue(UpperStartY);

				int xEnd = XAxis.CalcXPosValue(XAxis.Maximum);
				int yEnd = YAxis.CalcYPosValue(UpperStartY + UpperSlope * (XAxis.Maximum - UpperStartX));

				var ParamInfo = ShouldInvert ? ParamValues[ID_ColorThickBot] : ParamValues[ID_ColorThickTop];
				// Highlighted lines use the selection colour. The pen width comes from
				// ExtraIntValue and the dash style from the parameter's third value.
				System.Drawing.Pen drawPen = Paintbox.Pen(UseColorHighlight ? SettingsSelectedColor : ParamInfo.ColorValue.GetColor(Parent.ColorSetID), ParamInfo.ExtraIntValue);
				MTUtil.SetLineStyle(drawPen, (DashStyle)ParamInfo.Values[2].Int);
				g.DrawLine(drawPen, xStart, yStart, xEnd, yEnd);

				Lines.Add(new Line(xStart, yStart, xEnd, yEnd));
			}

			if (LowerStartX != -1 && LowerStartX < XAxis.Maximum)
			{
				int xStart = XAxis.CalcXPosValue(LowerStartX);
				int yStart = YAxis.CalcYPosValue(LowerStartY);

				int xEnd = XAxis.CalcXPosValue(XAxis.Maximum);
				int yEnd = YAxis.CalcYPosValue(LowerStartY + LowerSlope * (XAxis.Maximum - LowerStartX));

				var ParamInfo = ShouldInvert ? ParamValues[ID_ColorThickTop] : ParamValues[ID_ColorThickBot];
				System.Drawing.Pen drawPen = Paintbox.Pen(UseColorHighlight ? SettingsSelectedColor : ParamInfo.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(ParamInfo.ExtraIntValue));
				MTUtil.SetLineStyle(drawPen, (DashStyle)ParamInfo.Values[2].Int);
				g.DrawLine(drawPen, xStart, yStart, xEnd, yEnd);

				Lines.Add(new Line(xStart, yStart, xEnd, yEnd));
			}
		}

		public override Int32 BarsNeededForAccurateValue()
		{
			// Period plus five, e.g. 35 for Period 30.
			return ParamValues[ID_Period].IntValue + 5;
		}

		/// <summary>
		/// Parameter copies taken at each Recalculate.
		/// </summary>
		Int32 period;
		Int32 start;
		Int32 strength;

		/// <summary>
		/// A start x of -1 means that line does not exist; the slope is price change per x unit.
		/// </summary>
		Double UpperStartX, UpperStartY, UpperSlope;
		Double LowerStartX, LowerStartY, LowerSlope;

		/// <summary>
		/// Pass 0 collects swing lows into ResL and pass 1 swing highs into ResH, remembering where
		/// the lowest low and highest high sit. Each line is anchored at that extreme pivot and
		/// aimed at the most extreme later pivot. Ends are dropped one by one until a line is found
		/// that no candle after the anchor, inside the window, breaks.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, Int64 interval, List<Series> series, Boolean FullRecalc)
		{
			if (FullRecalc)
				ClearState();
			else
				RestoreState();

			// An unchanged candle count means nothing new; the lines from the previous run stay as
			// they are.
			if (CurrentState.TotNumCandles == candles.Count)
				return;
			CurrentState.TotNumCandles = candles.Count;


			SaveState();

			period = ParamValues[ID_Period].IntValue;
			start = ParamValues[ID_Start].IntValue;
			strength = ParamValues[ID_Strength].IntValue;

			// Reset so that a run finding no valid line leaves no line drawn.
			UpperStartX = -1; LowerStartX = -1;

			// Each accepted pivot is a distinct index inside a window of at most Period candles,
			// so Period slots always suffice.
			int[] ResH = new Int32[period];
			int ResHC = 0;

			int[] ResL = new Int32[period];
			int ResLC = 0;

			Int32 HighestIdx = -1, LowestIdx = -1;

			// The window skips the last Start candles: with 100 candles, Period 30 and Start 2, x
			// runs from 68 to 97.
			Int32 forRangeStart = Math.Max(0, candles.Count - period - start);
			Int32 endRange = Math.Max(0, candles.Count - start);

			double LineStartX;
			double LineStartValue;
			double LineEndX, LineEndValue;

			for (int pass = 0; pass < 2; pass++)
			{
				int Candidate = -1;
				// UpC counts consecutive rises and DnC consecutive falls. Starting both at 100
				// makes the first bar count as rising and falling, so it becomes the first
				// candidate in either pass.
				int UpC = 100, DnC = 100;
				double LastValue = double.MinValue;
				int LastChecked = -1;

				for (int x = forRangeStart; x < endRange; x++)
				{
					var PV = pass == 0 ? candles[x].Low : candles[x].High;

					// An equal value leaves both counters unchanged, so a flat stretch continues
					// the previous direction.
					if (LastValue == double.MinValue)
					{
						UpC++;
						DnC++;
					}
					else if (PV > LastValue)
					{
						UpC++;
						DnC = 0;
					}
					else if (PV < LastValue)
					{
						UpC = 0;
						DnC++;
					}
					LastValue = PV;

					if (pass == 0)
					{
						// For lows the candidate follows the latest bar of a falling or
						// flat-after-falling run. The first rise after it triggers one check of
						// that candidate, and LastChecked prevents a repeat check.
						if (DnC >= 1)
						{
							Candidate = x;
						}
						else if (Candidate != LastChecked && UpC >= 1 && Candidate > -1)
						{
							LastChecked = Candidate;

							var ok = true;
							// With Strength above 1 the candidate needs Strength bars on each side
							// inside the whole candle list, e.g. bars 66 to 74 for a candidate at
							// 70 with Strength 4. Earlier lows may equal the candidate's low but
							// later lows must be strictly higher. This lets the last bar of a flat
							// bottom pass, and the later bars may lie past the window.
							if (strength != 1)
							{
								if (Candidate < strength || Candidate > candles.Count - 1 - strength)
								{
									ok = false;
								}
								else
								{
									for (int x2 = 1; x2 <= strength; x2++)
									{
										if (candles[Candidate - x2].Low < candles[Candidate].Low ||
											candles[Candidate + x2].Low <= candles[Candidate].Low)
										{
											ok = false;
											break;
										}
									}
								}
							}
							if (ok)
							{
								// The <= test sends ties to the later pivot.
								if (LowestIdx == -1 || candles[Candidate].Low <= candles[ResL[LowestIdx]].Low)
									LowestIdx = ResLC;
								ResL[ResLC++] = Candidate;

								// A rejected candidate stays in Candidate but is marked checked,
								// so only a new falling bar replaces it.
								Candidate = -1;
							}
						}
					}
					else
					{
						// Mirror of pass 0 for highs: candidates follow rising runs and are
						// checked on the first fall, with later highs required to be strictly
						// lower.
						if (UpC >= 1)
						{
							Candidate = x;
						}
						else if (Candidate != LastChecked && DnC >= 1 && Candidate > -1)
						{
							LastChecked = Candidate;

							var ok = true;
							if (strength != 1)
							{
								if (Candidate < strength || Candidate > candles.Count - 1 - strength)
								{
									ok = false;
								}
								else
								{
									for (int x2 = 1; x2 <= strength; x2++)
									{
										if (candles[Candidate - x2].High > candles[Candidate].High ||
											candles[Candidate + x2].High >= candles[Candidate].High)
										{
											ok = false;
											break;
										}
									}
								}
							}
							if (ok)
							{
								if (HighestIdx == -1 || candles[Candidate].High >= candles[ResH[HighestIdx]].High)
									HighestIdx = ResHC;
								ResH[ResHC++] = Candidate;

								Candidate = -1;
							}
						}
					}
				}
			}

			// A top line needs the highest high plus at least one later pivot to aim at. X is the
			// candle index when interval is 1, otherwise the timestamp, and the slope is in those
			// units.
			if (HighestIdx > -1 && HighestIdx != ResHC - 1)
			{
				LineStartX = interval == 1 ? ResH[HighestIdx] : candles[ResH[HighestIdx]].Timestamp;
				LineStartValue = candles[ResH[HighestIdx]].High;

				int EndIdx;
				do
				{
					// Ties made HighestIdx the last top pivot, so every later pivot is strictly
					// lower and the slope is negative. For example, an anchor at index 70 with
					// High 110 and an end at 80 with High 105 give a slope of -0.5. The line is
					// then at 100 at index 90, and a High of 101 there breaks it.
					var highest = double.MinValue;
					EndIdx = -1;
					for (int i = HighestIdx + 1; i < ResHC; i++)
					{
						if (ResH[i] != -1 && candles[ResH[i]].High > highest)
						{
							EndIdx = i;
							highest = candles[ResH[i]].High;
						}
					}
					if (EndIdx > -1)
					{
						LineEndX = interval == 1 ? ResH[EndIdx] : candles[ResH[EndIdx]].Timestamp;
						LineEndValue = candles[ResH[EndIdx]].High;

						var slope = (LineEndValue - LineStartValue) / (LineEndX - LineStartX);

						bool crosses = false;

						// Candles are tested from the bar after the anchor to the end of the
						// window; the last Start candles are not tested.
						for (int x = ResH[HighestIdx] + 1; x < endRange; x++)
						{
							double xm = interval == 1 ? x : candles[x].Timestamp;
							if (candles[x].High > LineStartValue + slope * (xm - LineStartX))
							{
								crosses = true;
								break;
							}
						}

						if (!crosses)
						{
							UpperStartX = LineStartX;
							UpperStartY = LineStartValue;
							UpperSlope = slope;
							break;
						}
						// A broken end is struck out with -1 and the next highest later pivot is
						// tried. When none remain the loop ends with no top line.
						ResH[EndIdx] = -1;
					}
				} while (EndIdx > -1);
			}

			// Mirror for lows: later pivots are strictly higher, so the bottom line rises, and any
			// Low below it rejects the chosen end.
			if (LowestIdx > -1 && LowestIdx != ResLC - 1)
			{
				LineStartX = interval == 1 ? ResL[LowestIdx] : candles[ResL[LowestIdx]].Timestamp;
				LineStartValue = candles[ResL[LowestIdx]].Low;

				int EndIdx;
				do
				{
					var lowest = double.MaxValue;
					EndIdx = -1;
					for (int i = LowestIdx + 1; i < ResLC; i++)
					{
						if (ResL[i] != -1 && candles[ResL[i]].Low < lowest)
						{
							EndIdx = i;
							lowest = candles[ResL[i]].Low;
						}
					}
					if (EndIdx > -1)
					{
						LineEndX = interval == 1 ? ResL[EndIdx] : candles[ResL[EndIdx]].Timestamp;
						LineEndValue = candles[ResL[EndIdx]].Low;

						var slope = (LineEndValue - LineStartValue) / (LineEndX - LineStartX);

						bool crosses = false;

						for (int x = ResL[LowestIdx] + 1; x < endRange; x++)
						{
							double xm = interval == 1 ? x : candles[x].Timestamp;
							if (candles[x].Low < LineStartValue + slope * (xm - LineStartX))
							{
								crosses = true;
								break;
							}
						}

						if (!crosses)
						{
							LowerStartX = LineStartX;
							LowerStartY = LineStartValue;
							LowerSlope = slope;
							break;
						}
						ResL[EndIdx] = -1;
					}
				} while (EndIdx > -1);
			}
		}

		public override void DrawLegendLines(Graphics3D g, Rectangle R)
		{
			// The legend draws two 2 pixel bars inset 3 pixels from the top and bottom of R. They
			// take the top and bottom colour settings without the ShouldInvert swap.
			g.Pen.Visible = false;

			ParVal Params;
			Int32 deb = 3;

			Params = ParamValues[ID_ColorThickTop];
			g.Brush.Color = Params.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Top + deb, R.Right, R.Top + 2 + deb);

			Params = ParamValues[ID_ColorThickBot];
			g.Brush.Color = Params.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Bottom - 2 - deb, R.Right, R.Bottom - deb);
		}
	}
}
