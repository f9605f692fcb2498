/*
 * Works out where a chart period starts on the bottom axis, builds the day and year separator
 * lines and their labels, deletes drawing items along with any alert linked to them, and formats
 * axis labels. Day separators come from ChartData.Offsets, walked from the last entry back to the
 * first, and only entries flagged StartDay are used. On time-based charts the x value is in
 * milliseconds; on other charts it is a candle index, so positions are found by searching
 * ChartCandles timestamps. Chart-data work runs under ChartWindowLock and stored-drawing work
 * under MTSettings.SDRAWLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using C1.Win.C1Themes;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using PRIRONOR.RScriptBase;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
namespace PRIRONOR
{
    public partial class ChartWindow 
	{
		/// <summary>
		/// Returns the x value where the period starts, and sets AnchorY to the Close of the candle
		/// found there (0 if none is found). Values below 1,000,000 are candle indices; larger
		/// values are millisecond timestamps. It returns 0 for Start and LoadFromHistory, and
		/// long.MinValue when there are no candles.
		/// </summary>
		public long GetAnchorXCoord(ChartPeriod period, out double AnchorY)
		{
			AnchorY = 0.0;
			if (period.PeriodType == ChartPeriod.PeriodCategory.Start)
				return 0;
			if (period.PeriodType == ChartPeriod.PeriodCategory.LoadFromHistory)
				return 0;

			lock (ChartWindowLock)
			{
				if (ChartData == null || ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0)
					return long.MinValue;

				// Side effect: on charts that are not time-based, each bar occupies one x unit.
				if (!ChartData.ChartIsTimeBased)
					Charts.BarXCoordWidth = 1;

				if (Intraday)
				{
					var MaxTimestamp = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].OrigTimestampEnd; // so that if Timebased and trading hours, we know which is the last trading hour
					// Walks offsets backwards, counting StartDay entries. With 5 offsets,
					// DaysValue 1 and Offsets[4].StartDay set, the loop stops with IdxOffset 3,
					// one entry before the counted day start. DaysValue 0 leaves IdxOffset on the
					// last offset.
					var IdxOffset = ChartData.Offsets.Length - 1;
					var i = period.DaysValue;
					while (IdxOffset >= 0 && i > 0)
					{
						if (ChartData.Offsets[IdxOffset].StartDay)
							i--;
						--IdxOffset;
					}

					if (IdxOffset < 0)
						IdxOffset = 0;

					long StartingTSReal; // the original timestamp (before any transformation - we keep it to show in any error message after all operations
					if (period.PeriodType == ChartPeriod.PeriodCategory.DateFromDate)
					{
						// Takes the offset's session bounds in local time, so that TimeValue's
						// time of day can be placed on the session's start date or end date.
						var OrigTimeStart = new DateTime(ChartData.Offsets[IdxOffset].OrigFrom);
						var OrigTimeEnd = new DateTime(ChartData.Offsets[IdxOffset].OrigTo);
						OrigTimeStart = TimeConvert.UTCToLocal(OrigTimeStart, ref DataUpdateConvertIndex);
						OrigTimeEnd = TimeConvert.UTCToLocal(OrigTimeEnd, ref DataUpdateConvertIndex);
						var InsT = period.TimeValue;
						var TimeSpanToAdd = new TimeSpan(InsT.Ticks);
						DateTime HourPartToAdd;
						// Prefers the time on the start date if it falls inside the session, then
						// the time on the end date if it falls inside. Otherwise it falls back to
						// midnight of the start date.
						if (OrigTimeStart.Date + TimeSpanToAdd >= OrigTimeStart)
							HourPartToAdd = OrigTimeStart.Date + TimeSpanToAdd;
						else if (OrigTimeEnd.Date + TimeSpanToAdd <= OrigTimeEnd)
							HourPartToAdd = OrigTimeEnd.Date + TimeSpanToAdd;
						else if (OrigTimeStart.Date + TimeSpanToAdd < OrigTimeStart)
							HourPartToAdd = OrigTimeStart.Date;
						else
							HourPartToAdd = OrigTimeEnd.Date;

						HourPartToAdd = TimeConvert.LocalToUTC(HourPartToAdd, ref DataUpdateConvertIndex);

						// The UTC result is shifted by the offset's Offset to move it from real
						// time onto the chart's own time line, still in ticks.
						StartingTSReal = HourPartToAdd.Ticks + ChartData.Offsets[IdxOffset].Offset;
						var IdxItem = 0;
						var IdxBar = 0;
						// FindXPointInCandles takes milliseconds, so the ticks are divided down.
						// When both indices stay 0, AnchorY is left at 0.
						ChartData.FindXPointInCandles(StartingTSReal / TimeSpan.TicksPerMillisecond, ref IdxItem, ref IdxBar); // we want to find only one value - use for both
						if ((IdxItem + IdxBar) != 0)
						{
							AnchorY = ChartData.ChartCandles[IdxBar].Close;
						}
					}
					else if (period.Unit == ChartPeriod.PeriodUnit.TimeBased)
					{
						if (period.DaysValue == 0) // if time based within last day, subtract from max timestamp
							StartingTSReal = MaxTimestamp - period.TimeSpanValue.Ticks;
						else
							StartingTSReal = ChartData.Offsets[IdxOffset + 1].ChartFrom - period.TimeSpanValue.Ticks;

						var IdxItem = 0;
						var IdxBar = 0;
						ChartData.FindXPointInCandles(StartingTSReal / TimeSpan.TicksPerMillisecond, ref IdxItem, ref IdxBar); // we want to find only one value - use for both
						if ((IdxItem + IdxBar) != 0)
						{
							AnchorY = ChartData.ChartCandles[IdxBar].Close;
						}
					}
					else // by bars
					{
						var IdxCandle = ChartData.Offsets[IdxOffset].EndCandle;
						// Counts bars back from the end candle of the selected offset, clamped at
						// 0. For example, EndCandle 250 with BarsValue 100 gives candle 150.
						IdxCandle = Math.Max(IdxCandle - period.BarsValue, 0);
						// Timestamp is in milliseconds; multiplying by 10000 gives DateTime ticks.
						StartingTSReal = ChartData.ChartCandles[IdxCandle].Timestamp * 10000L;
						if (ChartData.ChartIsTimeBased)
							StartingTSReal = ChartData.ChartCandles[IdxCandle].Timestamp * 10000L;
						else
							StartingTSReal = IdxCandle;
						AnchorY = ChartData.ChartCandles[IdxCandle].Close;
					}

					// convert to axis timestamp
					// the last offset (which should be skipped) would be
					// one where StartDay==true, with this code below, because we
					// start with this last offset,
					// so make sure we skip it
					if ((StartingTSReal > (1000L * 1000L)) && (!ChartData.ChartIsTimeBased))
					{
						var StartIndex = ChartData.Offsets[IdxOffset].StartCandle;
						if (StartIndex < 0 || StartIndex >= ChartData.ChartCandles.Count)
							return 0;
						int Step;
						if (ChartData.ChartCandles[StartIndex].Timestamp * 10000L < StartingTSReal)
							Step = +1;
						else
							Step = -1;
						for (var j = StartIndex; j >= 0 && j < ChartData.ChartCandles.Count - 1; j += Step)
						{
							if (Step == 1)
							{
								// Moving right, the target lies in the candle before the first
								// candle that starts after it, hence j - 1.
								if (StartingTSReal < ChartData.ChartCandles[j].Timestamp * 10000L)
								{
									StartingTSReal = j - 1;
									AnchorY = ChartData.ChartCandles[Math.Max(0, (int)StartingTSReal)].Close;
									break;
								}
							}
							else
							{
								// Moving left, the first candle that ends before the target is the
								// one taken.
								if (StartingTSReal > ChartData.ChartCandles[j].TimestampEnd * 10000L)
								{
									StartingTSReal = j;
									AnchorY = ChartData.ChartCandles[Math.Max(0, (int)StartingTSReal)].Close;
									break;
								}
							}
						}

						// If the search finds nothing, the last candle index is used, so the
						// result still lies within the axis.
						if (StartingTSReal > (1000L * 1000L))
							StartingTSReal = ChartData.ChartCandles.Count - 1; // so that we're bigger than the first timestamp, smaller than the last timestamp, and we don't have values skipped
					}

					// Indices pass through unchanged, and tick values are divided by 10000 to
					// match millisecond axis values.
					return (StartingTSReal < (1000L * 1000L)) ? StartingTSReal : (StartingTSReal / TimeSpan.TicksPerMillisecond);
				}
				else
				{
					// only for daily or above
					var MaxTimestamp = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].TimestampEnd;
					// Daily and longer charts: the result is always a candle index, found either
					// from a millisecond target or from a bar count.
					long Add = MaxTimestamp;
					long adj = 0;
					if (period.PeriodType == ChartPeriod.PeriodCategory.DateFromDate)
					{
						var InsT = period.TimeValue;
						// For DateFromDate, adj is TimeValue converted to milliseconds, and it is
						// searched against candle Timestamps below.
						adj = InsT.Ticks / TimeSpan.TicksPerMillisecond;
					}
					else if (period.Unit == ChartPeriod.PeriodUnit.TimeBased)
					{
						// The millisecond end time is turned back into ticks so that calendar
						// units can be subtracted. Subtracting years, then months, then days can
						// land on an earlier day than subtracting the total in one step, because
						// month lengths vary.
						var DTBase = new DateTime((long)(Add * TimeSpan.TicksPerMillisecond));
						DTBase = DTBase.AddYears(-period.YearsValue);
						DTBase = DTBase.AddMonths(-period.MonthsValue);
						DTBase = DTBase.AddDays(-period.DaysValue);
						adj = DTBase.Ticks / TimeSpan.TicksPerMillisecond;
					}
					else
					{
						// For example, with 100 candles and BarsValue 20, the result is index 79;
						// a bar count larger than the data clamps to 0.
						adj = Math.Max(0, ChartData.ChartCandles.Count - 1 - period.BarsValue);
					}

					var i = ChartData.ChartCandles.Count - 1;
					// Values above 1,000,000 are millisecond timestamps. The search walks back to
					// the last candle whose start is at or before the target, and stops at index
					// 0.
					if (adj > (1000 * 1000))
					{
						while (i >= 1 && ChartData.ChartCandles[i].Timestamp > adj)
							--i;
					}
					else
						i = (int)adj;

					if (ChartData.ChartCandles.Count > 0)
						AnchorY = ChartData.ChartCandles[Math.Max(0, i)].Close;

					return i;
				}
			}
		}

		/// <summary>
		/// Returns the pixel width of X axis units, measured from ChartXMin. For example, if
		/// ChartXMin maps to pixel 100 and ChartXMin + X maps to pixel 160, the result is 60. A
		/// zero-width range gives 0.
		/// </summary>
		private int GetChartXLen(Chart chart, double X)
		{
			if (Charts.ChartXMax != Charts.ChartXMin)
				return chart.Axes.Bottom.CalcXPosValue(Charts.ChartXMin + X) - chart.Axes.Bottom.CalcXPosValue(Charts.ChartXMin);
			else
				return 0;
		}

		/// <summary>
		/// Derived chart windows must override this; the base version only throws.
		/// </summary>
		protected virtual void DrawVertGrid(Chart chart, Graphics3D g, bool Lines)
		{
			// reference implementation
			throw (new NotImplementedException("calling DrawVertGrid in base class - should not happen"));
		}

		/// <summary>
		/// Adds a session line for each visible day start on a time-based axis, where ChartFrom
		/// ticks are divided down to milliseconds. It walks from the newest offset to the oldest
		/// and stops after the first day start that lies left of ChartXMin. That day start is still
		/// added, so the partly visible leftmost day also gets a line.
		/// </summary>
		private void DrawDaySeparatorsForTimeBased(Chart chart, Graphics3D g)
		{
			lock (ChartWindowLock)
			{
				if (Charts.ChartXMin == 0.0 && Charts.ChartXMax == 0.0)
					return;
				if (ChartData == null)
					return;
				if (ChartData.Offsets == null)
					return;
				if (ChartData.Offsets.Length == 0)
					return;

				if (mainChart.Axes.Bottom.Minimum == mainChart.Axes.Bottom.Maximum)
					return;

				var DimensionsRect = chart.AdjustedChartRect;

				// allow a little more space for the day separator
				var AddedWidth = TimeLabelWidth * 110 / 100;
				var ax = chart.Axes.Bottom;
				g.Font = ax.Labels.Font;
				// Reset for each pass; it then holds the time of the rightmost visible day start
				// in axis milliseconds, or stays 0 if none is visible.
				RightmostVisibleDayLine = 0;

				if (ChartData.Offsets.Length == 0)
					RightmostVisibleDayLine = 0;

				var prev = 0;
				var i = ChartData.Offsets.Length - 1;
				// prevTime, prev and i track the last StartDay offset handled, which lies to the
				// right of the current one.
				double prevTime = (i > 0) ? (ChartData.Offsets[i - 1].ChartFrom / TimeSpan.TicksPerMillisecond) : 0;
				for (var j = ChartData.Offsets.Length - 1; j >= 0; --j) // final offset already used in total calculation
				{
					var off = ChartData.Offsets[j];
					if (!off.StartDay)
						continue;

					var CurrentTime = off.ChartFrom / TimeSpan.TicksPerMillisecond;
					var cur = chart.Axes.Bottom.CalcXPosValue(CurrentTime);

					if (CurrentTime <= Charts.ChartXMax)
					{
						// When the previous day start lay beyond the right edge, its line is added
						// at its own pixel position, so the day that runs off the right side is
						// still marked.
						if (prevTime > Charts.ChartXMax)
						{
							SessionLines.Add(new LineDrawn(ChartData.Offsets[i].OrigFromDT, prev, j, null, null));
							SessionLines[SessionLines.Count - 1].candleNum = ChartData.Offsets[i].StartCandle;
						}

						if (RightmostVisibleDayLine == 0.0)
							RightmostVisibleDayLine = CurrentTime;

						SessionLines.Add(new LineDrawn(off.OrigFromDT, cur, j, null, null));
						SessionLines[SessionLines.Count - 1].candleNum = off.StartCandle;
						if (CurrentTime < Charts.ChartXMin)
							break;
					}

					// Day starts beyond ChartXMax are not drawn, but they are remembered for the
					// check above.
					prev = cur;
					i = j;
					prevTime = CurrentTime;
				}
			}
		}

		/// <summary>
		/// Removes the stored drawing identified by page, and records that page and the local time
		/// of removal. Nothing happens when SDRAW is null.
		/// </summary>
		private void RemoveItemFromSDRAW(int page)
		{
			lock (MTSettings.SDRAWLock)
			{
				var sd = MTSettings.SDRAW;
				if (sd != null)
				{
					sd.RemoveDrawItem(page);
					LastRemovedItem = page;
					LastRemovedItemDT = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Only trendlines and the two Fibonacci tools can carry an alert.
		/// </summary>
		private bool TypeCanBeAnAlert(DrawItem item)
		{
			return (item is ChartDrawItem_Line) || (item is ChartDrawItem_FibTrace) || (item is ChartDrawItem_FibExpansion);
		}
		/// <summary>
		/// Deletes one drawing item, or the selected one when no index is passed, from the first
		/// chart whose DrawingID matches the selected drawing ID. If the item has a live alert, the
		/// user may be asked to confirm, and the alert is removed together with the item.
		/// </summary>
		protected void DeleteDrawingItem(int drawingItemNum = -1)
		{
			if (drawingItemNum < 0)
				drawingItemNum = DrawingItemSelectedNum;

			if (drawingItemNum < 0)
				return;
			ChartDrawItem item = null;
			// The loop ends early at the first null chart slot, and after the first chart that
			// matches.
			for(var i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
			{
				var cinf = Charts[i];
				if (cinf == null)
					return;

				if (cinf.DrawingID == DrawingItemSelectedDrawingID)
				{
					var cdiTrg = cinf.ChartDrawItems[drawingItemNum];
					item = cdiTrg;
					string alertID = null;
					lock(MTSettings.SDRAWLock)
					{
						// The alert only counts if the flag is set and MTSettings.Alerts still
						// holds its ID; a stale ID is treated as no alert.
						if (TypeCanBeAnAlert(cdiTrg) && (cdiTrg.Flags & DrawItemFlags.IsAlert) != 0)
						{
							alertID = cdiTrg.AlertID;
							if (!string.IsNullOrEmpty(alertID))
							{
								if (MTSettings.Alerts[alertID] == null)
									alertID = null;
							}
						}
						if (string.IsNullOrEmpty(alertID))
						{
							// Without a live alert, the stored copy is removed at once. Monitor
							// locks are reentrant, so RemoveItemFromSDRAW taking SDRAWLock again
							// does not block here.
							RemoveItemFromSDRAW(cdiTrg.FilePage);
						}
					}
					if (!string.IsNullOrEmpty(alertID))
					{
						if (MTSettings.CHART_AlertTrendlineDeletePrompt)
						{
							var response = DialogResult.Yes;
							var trendTypePartial = "Trendline";
							var trendType = "trendline";
							if(item is ChartDrawItem_FibTrace)
							{
								trendTypePartial = "Fibonacci Retracement";
								trendType = trendTypePartial;
							}
							else if(item is ChartDrawItem_FibExpansion)
							{
								trendTypePartial = "Fibonacci Expansion";
								trendType = trendTypePartial;
							}
							var text = string.Format("This {0} has an alert associated with it. Deleting it will also delete the alert.\r\n\r\nDo you want to delete the {0} and alert?", trendType);
							response = TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("Delete {0} Alert", trendTypePartial),
																	text, null, null, null,
																	MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true), //"Do not prompt again"
																	null, null,
																	TaskDialog.eTaskDialogButtons.YesNo, TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Question);
							// Ticking "do not prompt again" turns the setting off, so later
							// deletions go ahead without asking.
							if (TaskDialog.TaskDialog.VerificationChecked)
								MTSettings.CHART_AlertTrendlineDeletePrompt = false;
							if(response != DialogResult.Yes)
							{
								// Declining leaves the alert, the stored item and the chart item
								// all in place.
								return;
							}
						}

						// Removing the alert hands back the trendline's ID; its stored line is removed
						// after the alert lock is released, and the chart item below.
						var tlID = MTSettings.Alerts.Remove(alertID);
						if (tlID != null)
							lock (MTSettings.SDRAWLock)
								MTSettings.SDRAW.RemoveTrendlinesForAlertIDs(new List<string> { tlID });
					}
					try
					{
						// A failure to remove the item is logged, not thrown, and the refresh
						// below still runs.
						cinf.ChartDrawItems.RemoveAt(drawingItemNum);
					}
					catch(Exception exc)
					{
						MTErrorObj ErrorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null,
								string.Format("DeleteDrawingItem {0} out of {1}", drawingItemNum, cinf.ChartDrawItems.Count), exc, string.Format("DeleteDrawingItem {0} out of {1}", drawingItemNum, cinf.ChartDrawItems.Count));
						MTError.AddError(ErrorObj);
					}
					// Redraws the chart, clears the selection and then notifies listeners, in that
					// order, after the list has changed.
					cinf.RefreshChart(true);
					ClearSelectedDrawItem(true);
					NotifyDrawItemChanges();
					break;
				}
			}
		}

		/// timestamps in UTC
		///
		private void DrawDaySeparatorsForNonTimeBased(Chart chart, Graphics3D g)
		{
			// Draws day starts on an axis of candle indices: each day start time is matched to the
			// first candle at or after it, and the line is placed half a bar to its left. Only
			// candles between ChartXMin and ChartXMax, clamped to the data, are considered.
			lock (ChartWindowLock)
			{
				DoNotShowTime = false;
				var ax = chart.Axes.Bottom;
				if (ChartData == null)
					return;
				if (Charts.ChartXMin < -100)
					return;
				if (ax.Minimum == ax.Maximum)
					return;

				var DimensionsRect = chart.AdjustedChartRect;
				g.Font = ax.Labels.Font;
				if (Charts.ChartXMin == 0.0 && Charts.ChartXMax <= 0)
					return;

				if (ChartData.Offsets == null)
					return;
				if (ChartData.Offsets.Length == 0)
					return;
				if (ChartData.ChartCandles == null)
					return;
				if (ChartData.ChartCandles.Count == 0)
					return;

				// A local with the same name as the field, so conversions in this method start
				// from null rather than from the shared field's value.
				int? DataUpdateConvertIndex = null;

				//
				// NOTE: perfect accuracy not necessary because we shift back the session markers to be started more to the left.
				//

				var insAfterLastCandle = (int)chart.Tag == 0;
				// MaxIdx and MinIdx are the visible candle range clamped to the data. MaxIdxAxisX
				// only moves left across the loop, because day starts are visited newest first.
				var MaxIdx = Math.Min(Convert.ToInt32(Charts.ChartXMax), ChartData.ChartCandles.Count - 1);
				var MaxIdxAxisX = MaxIdx;
				var MinIdx = Math.Max(Convert.ToInt32(Charts.ChartXMin), 0);

				if(MinIdx > MaxIdx)
					return;

				long MaxCandleTS;
				long MinCandleTS;
				try
				{
					MaxCandleTS = ChartData.ChartCandles[MaxIdx].Timestamp;
					MinCandleTS = ChartData.ChartCandles[MinIdx].Timestamp;
				}
				catch (Exception exc)
				{
					MTErrorObj ErrorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, string.Format("Error: xmax={0}, xmin={1}, maxcandle={2}, mincandle={3}, count={4}", 
						Charts.ChartXMax,
						Charts.ChartXMin, MaxIdx, MinIdx, ChartData.ChartCandles.Count), exc, "DrawDaySepNTS for " + StrSymbol + " : " + SafeText);
					MTError.AddError(ErrorObj);
					return;
				}
				var GraphDistance = (ax.CalcXPosValue(MaxIdx) - ax.CalcXPosValue(MinIdx));
				
				var Difference = MaxIdx - MinIdx;
				// Average pixels per bar. For example, candles 10 to 60 spanning 500 pixels give
				// ds = 10.
				var ds = (Difference == 0) ? 10 : Convert.ToInt32(GraphDistance / Difference); // to calculate spacing use axis.x, not timestamps

				RightmostVisibleDayLine = 0;
				for (var j = ChartData.Offsets.Length - 1; j >= 0; --j) // final offset already used in total calculation
				{
					var off = ChartData.Offsets[j];
					if (!off.StartDay)
						continue;
					var Chartposition = off.ChartFrom / TimeSpan.TicksPerMillisecond;

					// Day starts after the last visible candle are skipped. The first one before
					// the visible range is clamped to the first visible candle, drawn, and then
					// ends the loop.
					if (Chartposition > MaxCandleTS)
						continue;
					var FirstComputed = false;
					if (Chartposition < MinCandleTS)
					{
						Chartposition = MinCandleTS;
						FirstComputed = true;
					}

					// Stops on the candle k where Timestamp[k - 1] < position <= Timestamp[k], or
					// at MinIdx.
					while (MaxIdxAxisX > MinIdx)
					{
						// so that the beginning of the day is correct, we don't take into account that we have x points. we have bars spread throughout x
						//
						if (Chartposition <= ChartData.ChartCandles[MaxIdxAxisX].Timestamp && Chartposition > ChartData.ChartCandles[MaxIdxAxisX - 1].Timestamp)
						{
							break;
						}
						MaxIdxAxisX--;
					}

					// Half a bar left of the candle, so the line falls between bars. With ds = 10
					// and the candle at pixel 300, the line is at 295.
					var IndexNegative = ax.CalcXPosValue(MaxIdxAxisX) - ds / 2;

					if (RightmostVisibleDayLine == 0.0)
						RightmostVisibleDayLine = MaxIdxAxisX - 1;

					// The label uses the local calendar date of the offset's original start time.
					var DT = TimeConvert.UTCToLocal(new DateTime(off.OrigFrom), ref DataUpdateConvertIndex).Date;
					// A clamped, partly visible day is passed -999 instead of its computed
					// position.
					SessionLines.Add(new LineDrawn(DT, FirstComputed ? -999 : IndexNegative,
						IndexNegative + 2, null, null));
					SessionLines[SessionLines.Count - 1].candleNum = MaxIdxAxisX;
					if (FirstComputed)
						break;
				}
			}
		}

		/// <summary>
		/// Adds a line for January 1 of each year in the visible range, working from the latest
		/// year down, into DayLines. Each line is positioned between candles by timestamp.
		/// </summary>
		private void DrawYearSeparators(Chart chart, Graphics3D g)
		{
			lock (ChartWindowLock)
			{
				DoNotShowTime = false;
				var ax = chart.Axes.Bottom;

				if (ChartData == null)
					return;
				if (ChartData.ChartCandles == null)
					return;
				if (ChartData.ChartCandles.Count == 0)
					return;
				if (Charts.ChartXMin < -100)
					return;
				if (ax.Minimum == ax.Maximum)
					return;

				var DimensionsRect = chart.AdjustedChartRect;
				g.Font = ax.Labels.Font;
				if (Charts.ChartXMin == 0.0 && Charts.ChartXMax == 0.0)
					return;

				var insAfterLastCandle = (int)chart.Tag == 0;
				var MaxIdx = Math.Min(Convert.ToInt32(Charts.ChartXMax), ChartData.ChartCandles.Count - 1);
				var MaxIdxAxisX = MaxIdx;
				var MinIdx = Math.Max(Convert.ToInt32(Charts.ChartXMin), 0);

				// At least two visible candles are needed.
				if (MinIdx >= MaxIdx)
					return;

				var MaxCandleTS = ChartData.ChartCandles[MaxIdx].Timestamp;
				var MinCandleTS = ChartData.ChartCandles[MinIdx].Timestamp;

				var GraphDistance = (ax.CalcXPosValue(MaxIdx) - ax.CalcXPosValue(MinIdx));

				var Difference = MaxIdx - MinIdx;
				var ds = (Difference == 0) ? 10 : Convert.ToInt32(GraphDistance / Difference); // to calculate spacing use axis.x, not timestamps

				var MaxYear = ChartData.ChartCandles[MaxIdx].DTTimeStamp.Year;
				var MinYear = ChartData.ChartCandles[MinIdx].DTTimeStamp.Year;
				// The search may go up to 10 candles left of the view, so that a year start just
				// off the left edge can still be found.
				MinIdx = Math.Max(MinIdx - 10, 0); // for AxisX

				RightmostVisibleDayLine = 0;
				for (var y = MaxYear; y >= MinYear; --y)
				{
					// January 1 in milliseconds, on the same scale as candle Timestamps.
					var TS = new DateTime(y, 1, 1).Ticks / TimeSpan.TicksPerMillisecond;

					while (MaxIdxAxisX > MinIdx)
					{
						// so that the beginning of the day is correct, we don't take into account that we have x points. we have bars spread throughout x
						//
						if (TS <= ChartData.ChartCandles[MaxIdxAxisX].Timestamp && TS > ChartData.ChartCandles[MaxIdxAxisX - 1].Timestamp)
						{
							break;
						}
						MaxIdxAxisX--;
					}

					var IndexPlace = 0;
					if (ChartData.ChartCandles[MaxIdxAxisX].Timestamp == TS || MaxIdxAxisX == MinIdx)
					{
						IndexPlace = ax.CalcXPosValue(MaxIdxAxisX);
					}
					else
					{
						var LastX = ax.CalcXPosValue(MaxIdxAxisX - 1);
						var CurrX = ax.CalcXPosValue(MaxIdxAxisX);
						// Linear interpolation between neighbouring candles by time. For example,
						// LastX 100, CurrX 110 and a year start a quarter of the way between them
						// gives 102.5, which Convert.ToInt32 rounds to 102.
						IndexPlace = Convert.ToInt32(LastX + (CurrX - LastX + 0.0) * (TS - ChartData.ChartCandles[MaxIdxAxisX - 1].Timestamp) / (ChartData.ChartCandles[MaxIdxAxisX].Timestamp - ChartData.ChartCandles[MaxIdxAxisX - 1].Timestamp));
					}

					var CorrectionX = 0;
					if (IndexPlace < DimensionsRect.Left || MaxIdxAxisX == MinIdx)
					{
						// A year start left of the plot, or found only at the search limit, is
						// moved 1200 pixels left of the plot. CorrectionX then brings the third
						// argument back to Left + 2.
						IndexPlace = DimensionsRect.Left - 1200;
						CorrectionX = 1200;
					}

					// This pinned leftmost label is dropped if its text, YearWidth wide, would
					// reach the previous label's textx.
					if (MaxIdxAxisX == MinIdx && DayLines.Count > 0 && (IndexPlace + 2 + CorrectionX + YearWidth > DayLines[DayLines.Count - 1].textx - 1))
					{
						break;
					}
					DayLines.Add(new LineDrawn(new DateTime(y, 1, 1), IndexPlace, IndexPlace + 2 + CorrectionX, null, null));
					// The label is the last two digits of the year after an apostrophe, so a year
					// ending in 5 shows as '05.
					DayLines[DayLines.Count - 1].str1 = string.Format("'{0:00}", y % 100);
					DayLines[DayLines.Count - 1].str2 = null;

					RightmostVisibleDayLine = MaxIdxAxisX - 1;
				}
			}
		}
		/// <summary>
		/// Derived chart windows must override this; the base version only throws.
		/// </summary>
		protected virtual void CalcVertGridAndLabels(Chart chart, Graphics3D g)
		{
			// reference implementation
			throw (new NotImplementedException("calling CalcVertGridAndLabels in base class - should not happen"));
		}

		/// <param name="value">The value of the price (like Bid) for BTC LBL in the one BTC only, or </param>
		/// <param name="Interval">Range of the price variation entire range</param>
		/// <param name="ForceIt">Should we strictly follow what the caller wants? If no, we honor ranges automatically</param>
		/// <param name="ForPrice">This an entry price value? For tick generation</param>
		/// <param name="PriceForFormat">Judge by a different price and not the one in question - for cases like ladders</param>
		public
			static string FormatLabel(bool IsCrypto, bool IsBTC, double value, double Interval, string FormatString, bool ForceIt = false, bool ForPrice = false, double PriceForFormat = 0.0,
				bool onlyIntegers = false, double MinInc = double.MinValue)
		{
			// When ForceIt is false, large values are shortened to B, M or K, and decimal places
			// otherwise depend on the size of the price. When ForceIt is true, no shortening
			// happens and only the decimal places are chosen. ForPrice keeps the caller's
			// FormatString in both cases.
			var valueAbs = Math.Abs(value);
			// Small BTC values under ForceIt are handed to MTUtil.GetPriceValueString.
			if (IsBTC && valueAbs < 1.0 && ForceIt)
			{
				string val = MTUtil.GetPriceValueString(value, false, !ForPrice);
				return val;
			}

			Interval = Math.Abs(Interval);
			
		    if (!ForceIt)
			{
				if (valueAbs.GreaterOrEqualTo(1000L * 1000 * 1000))
				{
					return (value / (1000.0 * 1000 * 1000)).ToString("#,##0.##B", MTSettings.AppCulture);
				}

				if (valueAbs.GreaterOrEqualTo(5L * 1000 * 1000))
				{
					// Tiers: 5M and above gets one decimal, 3M to 5M gets two, and 1M to 3M gets
					// three. For example, 2,500,000 gives "2.5M".
					return (value / (1000.0 * 1000)).ToString("#,##0.#M", MTSettings.AppCulture);
				}

				if (valueAbs.GreaterOrEqualTo(3L * 1000 * 1000))
				{
					return (value / (1000.0 * 1000)).ToString("#,##0.##M", MTSettings.AppCulture);
				}

				if (valueAbs.GreaterOrEqualTo(1000L * 1000))
				{
					return (value / (1000.0 * 1000)).ToString("#,##0.###M", MTSettings.AppCulture);
				}

				// A value equal to the interval is shown as a round step. For example, 60,000
				// gives "60K", 20,000 gives "20K" and 5,000 gives "5,000", with the separator
				// depending on the culture.
				if (valueAbs == Interval && valueAbs.GreaterOrEqualTo(1000))
				{
					if (valueAbs.GreaterThan(50000L))
						return (value / 1000.0).ToString("#,##0K", MTSettings.AppCulture);
					else if (valueAbs.GreaterThan(10000L))
						return (value / 1000.0).ToString("#,##0.##K", MTSettings.AppCulture);
					else
						return value.ToString("##,###", MTSettings.AppCulture);
				}
				
				if (valueAbs.GreaterOrEqualTo(10000) && Interval.GreaterOrEqualTo(1000)) // applies to both euro and pip areas
				{
					return (value / 1000.0).ToString("#,##0K", MTSettings.AppCulture);
				}

				// An interval of exactly 1000 is caught by the check above, so this branch only
				// covers finer intervals. For example, 20,500 gives "20.5K".
				if (valueAbs.GreaterOrEqualTo(10000) && Interval.LessOrEqualTo(1000)) // so that for 20500 onwards it cuts all decimals  - applies to both euro and pip areas
				{
					return (value / 1000.0).ToString("#,##0.#K", MTSettings.AppCulture);
				}

				if (valueAbs.GreaterOrEqualTo(1000) && Interval.GreaterOrEqualTo(1000)) // so that for 1000-1500 it starts cutting decimals
				{
					return (value / 1000.0).ToString("#,##0K", MTSettings.AppCulture);
				}

				string displayStr;
				if (!ForPrice)
				{
					// Decimals depend on PriceForFormat, or on the value itself when it is 0. For
					// example, 1.2345 falls in the <= 5 tier and keeps "1.2345", while 0.5 shows
					// as "0.50".
					if (PriceForFormat == 0.0)
						PriceForFormat = value;
					PriceForFormat = Math.Abs(PriceForFormat);
					var FS = "#,###,###,##0.";
					if (PriceForFormat <= 0.001)
						FormatString = FS + "000####";
					else if (PriceForFormat <= 0.01)
						FormatString = FS + "00####";
					else if (PriceForFormat <= 0.1)
						FormatString = FS + "00###";
					else if (PriceForFormat <= 5.0)
						FormatString = FS + "00##";
					else if (PriceForFormat < 50)
						FormatString = FS + "####";
					else if (PriceForFormat < 500)
						FormatString = FS + "###";
					else if (PriceForFormat < 1000)
						FormatString = FS + "##";
					else if (PriceForFormat < 10000)
					{
						if(MinInc == 0.1)
							FormatString = FS + "#";
						else if(MinInc >= 1.0)
							FormatString = FS;
						else
							FormatString = FS + "##";
					}
					else
						FormatString = FS + "##";
				}
				displayStr = value.ToString(FormatString, MTSettings.AppCulture);
				var n = displayStr.Length;//trim trailing #, keep at least 5 characters
				// Trims two decimals at a time while the text ends in 99. For example, 12.3499
				// with "####" is reformatted with "##" to give "12.35", after which the loop ends.
				// Each pass formats before shortening the format string, and it stops once the
				// format no longer ends in "##".
				while(
					 n >= 5 &&                                    //up to 5 chars nicely
					 displayStr[n - 2] == '9' &&
					 displayStr[n - 1] == '9' &&                         //if it ends with 99
					 displayStr[n - 3] != MTSettings.AppCultureNumberDecimalSeparator) //make sure that there's a decimal sep before .
				{
					displayStr = value.ToString(FormatString, MTSettings.AppCulture);
					n = displayStr.Length;
					if((FormatString.Length >= 2) 
						&& (FormatString[FormatString.Length - 1] == '#')
						&& (FormatString[FormatString.Length - 2] == '#'))
					{
					}
					else
						break;
					FormatString = FormatString.Remove(FormatString.Length - 2);
				}
				// The cut is made on the text at the first '.', so the remaining digits are not
				// rounded again.
				if (onlyIntegers)
					displayStr = displayStr.RemoveAfter(".");
				return displayStr;
			}
			else
			{
				if (!ForPrice)
				{
					// If both PriceForFormat and value are 0, non-crypto symbols keep the caller's
					// FormatString.
					PriceForFormat = Math.Abs(PriceForFormat);
					if(PriceForFormat == 0.0)
						PriceForFormat = Math.Abs(value);
					var FS = "#,###,###,##0.";
					// Crypto tiers keep more decimals than the regular tiers at every price level.
					if (IsCrypto)
					{
						if(PriceForFormat <= 0.01)
							FormatString = FS + "00#######";
						else if (PriceForFormat <= 0.1)
							FormatString = FS + "00#######";
						else if (PriceForFormat <= 2.0)
							FormatString = FS + "00######";
						else if (PriceForFormat <= 5.0)
							FormatString = FS + "00#####";
						else if (PriceForFormat < 50)
							FormatString = FS + "######";
						else if (PriceForFormat < 500)
							FormatString = FS + "######";
						else if (PriceForFormat < 1000)
							FormatString = FS + "#####";
						else if (PriceForFormat < 10000)
							FormatString = FS + "#####";
						else
							FormatString = FS + "####";
					}
					else if (PriceForFormat != 0.0)
					{
						if (PriceForFormat <= 0.01)
							FormatString = FS + "00#####";
						else if (PriceForFormat <= 0.1)
							FormatString = FS + "00####";
						else if (PriceForFormat <= 5.0)
							FormatString = FS + "00###";
						else if (PriceForFormat < 50)
							FormatString = FS + "####";
						else if (PriceForFormat < 500)
							FormatString = FS + "####";
						else if (PriceForFormat < 1000)
							FormatString = FS + "###";
						else if (PriceForFormat < 10000)
							FormatString = FS + "##";
						else
						{
							if (MinInc == 0.1)
								FormatString = FS + "#";
							else if (MinInc >= 1.0)
								FormatString = FS;
							else
								FormatString = FS + "##";
						}
					}
				}
				string displayStr;
				// An empty format falls back to NiceFormat.
				if(string.IsNullOrEmpty(FormatString))
					displayStr = value.NiceFormat(MTSettings.AppCulture);
				else
					displayStr = value.ToString(FormatString, MTSettings.AppCulture);
				var n = displayStr.Length;//trim trailing #, keep at least 5 characters
				// Same trailing-99 trim as above, but it compares against a literal '.' rather
				// than the culture's decimal separator.
				while (
					n >= 5 &&                                         //up to 5 chars nicely
					displayStr[n - 2] == '9' &&
					displayStr[n - 1] == '9' &&                       //if it ends with 99
					displayStr[n - 3] != '.') //.ND //make sure that there's a decimal sep before .
				{
					displayStr = value.ToString(FormatString, MTSettings.AppCulture);
					n = displayStr.Length;
					if ((FormatString.Length >= 2)
						&& (FormatString[FormatString.Length - 1] == '#')
						&& (FormatString[FormatString.Length - 2] == '#'))
					{
					}
					else
						break;
					FormatString = FormatString.Remove(FormatString.Length - 2);
				}
				if (onlyIntegers)
					displayStr = displayStr.RemoveAfter(".");//.ND
				return displayStr;
			}
		}

	}
}
