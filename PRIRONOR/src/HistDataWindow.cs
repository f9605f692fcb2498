/*
 * Shows a symbol's daily historical quotes in a grid, with the newest day at the top, and keeps
 * that top row current from live quotes when real-time updates are on. Populate loads the stored
 * quotes into dataSource, may append a zero-filled row for today, and wraps the list in a filter
 * that the grid reads through. OwnerDrawCell paints every cell on demand from the filter, and
 * overwrites today's row with live values just before it is drawn. Quote-change notifications are
 * debounced and either repaint the top row or repopulate when a new day begins. Event letters and
 * hover tooltips come from the symbol's historical events that match each row's date.
 */
using C1.Win.C1FlexGrid;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static PRIRONOR.StoredData.SData;

namespace PRIRONOR
{
	/*************************************************************************************
   * HistDataWindow - displays all Historical data with a grid
   *************************************************************************************/
	internal class HistDataWindow : RawDataWindowBase
		{
		/// <summary>
		/// With no layout, the chained constructor skips layout parameters and only sets up theme
		/// handling.
		/// </summary>
		public HistDataWindow() : this(null)
			{ }		
		/// <summary>
		/// Local copy of the real-time setting, so that a settings change can be detected by
		/// comparing against it.
		/// </summary>
		private bool RealTimeUpdates = false;
		/// <summary>
		/// Set only when real-time updates are on and the symbol has a timeframe ID. It converts
		/// the live quote time into a session date.
		/// </summary>
		private TimeFrame timeFrame = null;
		/// <summary>
		/// Index of the last quote that was loaded from storage. Rows above this index are the
		/// synthetic today row, which Delete leaves out.
		/// </summary>
		private int MaxRealQuoteIndex = 0;
		/// <summary>
		/// Offset in ticks of the timeframe's time zone from UTC, taken at populate time.
		/// </summary>
		private long UTCTimeDiff = 0;
		/// <summary>
		/// Session start time of day in ticks. It is set only for sessions that cross midnight, and
		/// is -1 otherwise.
		/// </summary>
		private long TFSessionStartTime = -1;
		/// <summary>
		/// Position of the synthetic today row in dataSource, or -1 when none was added.
		/// </summary>
		private int realtimeRecIndex = -1;
		/// <summary>
		/// A new list built from the symbol's stored quotes, oldest first. Populate may append a
		/// synthetic today row to it.
		/// </summary>
		protected List<HistQuote> dataSource = null;
		protected HistFilter filter = null;
		protected List<HistEvent> histEvents = null;
		private Boolean SubscribedRealTimeData = false;
		private int lastEventRow = -1;
		private List<HistEvent> lastEvents = null;
		private C1.Win.C1FlexGrid.Column colEvents = null;
		private ToolTip eventToolTip = null;
		/// <summary>
		/// Debounces bursts of quote changes. It is created on the first real-time populate and
		/// reused after that.
		/// </summary>
		private MTDelayedAction DelayedActionDataUpdated = null;
		public HistDataWindow(PRIRONOR.Config.MTLayoutBase _layout) : base(_layout)
			{ 
			// The ribbon's block-trade filter and highlight controls are reused here as volume
			// thresholds. The unrelated ribbon controls are hidden.
			allColumns = new MTColumns(MTColumnListType.HistData);

			ActiveBackfillSubType = StreamerSymbolSubType.ForecastTickerSubTypeIntraday;

			//initialize ribbon options
			//togle Blocks
			ribToggleFilterTrades.Visible = false;
			ribToolBarHighLow.Visible = false;
			ribCbHighlightLast.Visible = false;
			ribbonHighlightSeparator.Visible = false;
			ribCbSolidBidAsk.Visible = false;

			ribToggleFilterBlocks.Text = "Volume";
			ribToggleFilterBlocks.KeyTip = "V";
			ribToggleFilterBlocks.ToolTip = $"<table><tr><td><parm></parm></td><td><b><parm>High Volume</parm></b></td></tr></table>" + 
				$"<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>\r\n  Show only rows with the minumum volume.  <br>\r\n" + 
				$"All other rows will be filtered out\r\n</parm></div><parm></parm><table><tr>  <td><parm></parm></td> <td><b><parm></parm></b></td></tr></table>";
			//highlightBlocks
			ribCbHighlightBlocks.Text = "Volume";
			ribCbHighlightBlocks.KeyTip = "V";
			ribCbHighlightBlocks.ToolTip = $"<table><tr><td><parm></parm></td><td><b><parm>Highlight High Volume</parm></b></td></tr></table>" + 
				$"<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>Highlight rows that are at or above <br>\r\n" + 
				$"the specified Volume.\r\n</parm></div>\r\n" + $"<parm></parm><table><tr> <td><parm></parm></td><td><b><parm></parm></b></td></tr></table>";


			//block settings
			ribFilterBlockSize.DecimalPlaces = 0;
			ribFilterBlockSize.Format = "###,###,###,##0";
			// Default threshold of 100,000, stepped by 10,000. The highlight spinner below uses
			// the same values.
			ribFilterBlockSize.Value = 100000;
			ribFilterBlockSize.Increment = 10000;
			ribFilterBlockSize.TextAreaWidth = 60;
			ribFilterBlockSize.Label = "Min. Volume";
			ribFilterBlockSize.ToolTip = $"<table><tr><td><parm></parm></td><td><b><parm>Minimum Volume</parm></b></td></tr></table>" + 
				$"<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>\r\n  The minimum Volume that should <br>\r\nbe used for filtering Volume\r\n</parm></div>" + 
				$"<parm></parm><table><tr><td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>";

			ribHighlightBlockSize.DecimalPlaces = 0;
			ribHighlightBlockSize.Format = "###,###,###,##0";
			ribHighlightBlockSize.Value = 100000;
			ribHighlightBlockSize.Increment = 10000;
			ribHighlightBlockSize.TextAreaWidth = 60;
			ribHighlightBlockSize.Label = "Min. Volume";

			// Hover handlers show event tooltips for the EVENTS column.
			Grid.MouseEnterCell += Grid_MouseEnterCell;
			Grid.MouseLeaveCell += Grid_MouseLeaveCell;
			MTSettings.ChartSettingsChanged += MTSettings_ChartSettingsChanged;
			RealTimeUpdates = MTSettings.CHART_HistRealtimeUpdates;
			ShortcutSections = new MTShortcuts.Section[] { PRIRONOR.MTShortcuts.Section.HistData };

			if (_layout != null)
				{
				// Layout parameters must be applied before theme handling starts. OnLayoutLoaded
				// is left for later while the whole application is reloading layouts.
				_layoutParams = SetParams(_layout, true);
				base.InitThemeHandling();
				InitSetParamsDone = true;
				if (!MTSettings.CurrentApp.InLayoutReload)
					OnLayoutLoaded();
				}
			else
				{
				base.InitThemeHandling();
				}
			}
		void MTSettings_ChartSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
			// Reacts only when the real-time flag actually flips. Repopulating then adds or drops
			// the today row and the quote subscription.
			if (RealTimeUpdates != MTSettings.CHART_HistRealtimeUpdates)
				{
				RealTimeUpdates = MTSettings.CHART_HistRealtimeUpdates;
				PopulateAsync();
				}
			}
		/// <summary>
		/// Smallest whole-number pair num:den (den up to 1000) whose quotient is the split ratio,
		/// e.g. 1.5 gives 3:2 and 0.1 gives 1:10. A ratio that is not positive gives 0:0.
		/// </summary>
		internal static void GetSplitRatio(double ratio, ref int numerator, ref int denominator)
		{
			numerator = 0;
			denominator = 0;
			// A negative, zero, NaN or infinite ratio fails this test and leaves the result at
			// 0:0.
			if (!(ratio > 0) || double.IsInfinity(ratio)) return;
			for (int den = 1; den <= 1000; den++)
			{
				double num = ratio * den;
				// The tolerance is relative to the size of num. For example, 1/7 times 7 lands
				// within 1e-6 of 1, so the result is 1:7.
				if (Math.Abs(num - Math.Round(num)) < 1e-6 * Math.Max(1.0, num))
				{
					numerator = (int)Math.Round(num);
					denominator = den;
					return;
				}
			}
			// If no denominator up to 1000 fits, the ratio is scaled by 1000 and rounded, and the
			// pair is not reduced.
			numerator = (int)Math.Round(ratio * 1000);
			denominator = 1000;
		}

		#region Overrides
		public override string DisplayType => "Historical Data";
		public override int DisplayGroup => 30;
		/// <summary>
		/// Leaves out the menu item that would open another historical data window.
		/// </summary>
		public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
			{
			get
				{
				List<MTShortcuts.Action> list = new List<MTShortcuts.Action>();
				list.Add(MTShortcuts.Action.Global_HistData);
				return list;
				}
			}
		public override void _setCaption()
		{
			Text = string.Format(MTTranslate.Main.GetMiscString("HISTDATACAPTION", "{0} Hist. Data"), Symbol.DisplaySymbol);
		}

		protected override string CopyText(string separator, bool onlySelected, bool includeHeaders)
			{
			// There is nothing to copy when only header rows exist.
			if (Grid.Rows.Count <= Grid.Rows.Fixed || Grid.Cols.Count == 0)
				{
				return null;
				}
			if (string.IsNullOrEmpty(separator))
				separator = "\t";
			StringBuilder bldr = new StringBuilder();
			// Without a selection, the range spans every data row. Only column 0 is given, because
			// the output always has the same six fields whatever grid columns are shown.
			CellRange range = onlySelected ? Grid.Selection : Grid.GetCellRange(Grid.Rows.Fixed, 0, Grid.Rows.Count - 1, 0);
			int filterRow = -1;
			if (includeHeaders)
				{
				bldr.AppendFormat("Date{0}Open{0}High{0}Low{0}Close{0}Volume\r\n", separator);
				}
			// Rows are written in grid order, so the newest day comes first. A single row that
			// does not map into the filter makes the whole copy return null.
			for (Int32 row = range.TopRow; row <= range.BottomRow; row++)
				{
				filterRow = GetFilterRow(row);
				if (filterRow < 0)
					return null;
				HistQuote histQuote = filter[filterRow]; 
				bldr.AppendFormat("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}\r\n", separator, histQuote.QuoteDateTime.ToString(allColumns["QUOTEDATE"].DisplayFormat),
					histQuote.Open.ToString(allColumns["OPEN"].DisplayFormat, MiscUtil.AppCulture),
					histQuote.High.ToString(allColumns["HIGH"].DisplayFormat, MiscUtil.AppCulture),
					histQuote.Low.ToString(allColumns["LOW"].DisplayFormat, MiscUtil.AppCulture),
					histQuote.Close.ToString(allColumns["LAST"].DisplayFormat, MiscUtil.AppCulture),
					histQuote.Volume.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture));
				}
			return bldr.ToString();
			}
		protected override void Delete()
			{
			base.FormWaitCursor = true;
			try
				{
				CellRange sel = Grid.Selection;
				// Does nothing on an invalid selection, on a selection that starts inside the
				// header rows, or when no symbol data is loaded.
				if (!(!sel.IsValid || Grid.Selection.TopRow < Grid.Rows.Fixed || symData == null))
					{					
					if (MTLogging.Level(20))
						System.Diagnostics.Debug.WriteLine(string.Format("HISTORICAL DATA: DELETE START from {0}, to{1}", sel.TopRow, sel.BottomRow));

					int filterRow = -1;
					List<int> deleteRows = new List<int>();
					//build the list
					for (int row = sel.TopRow; row <= sel.BottomRow; row++)
						{
						filterRow = GetFilterRow(row);

						// A row that does not map leaves the method without deleting anything. The
						// finally block still restores the cursor.
						if (filterRow < 0)
							return;
						HistQuote histQuote = filter[filterRow];

						//Do not delete last real tick (protection! This should not happen)
						int index = filter.GetQuoteIndex(filterRow);
						// Indices above MaxRealQuoteIndex belong to the synthetic today row, so it
						// is never sent for deletion.
						if (index <= MaxRealQuoteIndex)
							deleteRows.Add(index);
						}
					if (MTLogging.Level(10))
						System.Diagnostics.Debug.WriteLine(string.Format("HISTORICAL DATA - BEFORE Delete: " + 
							"StoredDataIndex={0} filter.Count={1}, Grid.Rows.Count={2}, Grid.TopRow={3}, dataIndex={4} ",
							HighlightAfterDeleteIndex, filter.Count, Grid.Rows.Count, Grid.TopRow, filterRow));
					// Keeps any index that is already pending. Otherwise it picks the filter row
					// just before the last row processed, clamped at 0.
					if (HighlightAfterDeleteIndex < 0)
						HighlightAfterDeleteIndex = Math.Max(filterRow - 1, 0);
					if (MTLogging.Level(20))
						System.Diagnostics.Debug.WriteLine(string.Format("HISTORICAL DATA: DELETE BUILD LIST - FINISHED"));
					
					//no need to delete from SymbolData. This will be done in SymbolData.DataHasBeenChanged (raised by AppData.DeleteData)
					if (symData.DeleteHistQuoteArray(deleteRows))
						{
						}
					}
				}
			finally
				{
				base.FormWaitCursor = false;
				}
		}
		protected override long GetTimeFromRow(Int32 rowIndex)
			{
			int dataIndex = -1;
			try
				{
				dataIndex = GetFilterRow(rowIndex);

				if (dataIndex < 0)
					return -1;

				HistQuote histQuote = filter[dataIndex];
				// QuoteDate counts whole days, so multiplying by TicksPerDay gives midnight of
				// that date in DateTime ticks.
				return histQuote.QuoteDate * TimeSpan.TicksPerDay;
				}
			catch (Exception ex)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, string.Format("filter.Count={0}, dataIndex={1}", filter.Count, dataIndex));
				}
			return -1;
			}
		protected override int GetRowFromTime(long timeTicks)
			{
			int ret = -1;

			// Finds the date in filter order and converts it to a grid row. It returns -1 when
			// either step fails.
			int index = filter.FindDateTime(timeTicks);
			if (index >= 0)
				{
				index = GetGridRow(index);
				if (index >= 0)
					ret = index;
				}
			return ret;
			}


		protected override Boolean OwnerDrawCell(Object sender, OwnerDrawCellEventArgs e)
			{
			// Same reversed mapping as GetFilterRow. With one header row and five filtered quotes,
			// grid row 1 maps to index 4 and grid row 5 maps to index 0.
			int dataIndex = filter.Count - e.Row - Grid.Rows.Fixed + 1;
			if (dataIndex < 0)
				return false;
			HistQuote currentTick = filter[dataIndex];
			//data correction: first row can be forecast and symData.QuoteDate can be different from the currentTick.QuoteDate
			if (e.Row == Grid.Rows.Fixed)
				{
				// Live patching applies only to the top data row, and only when it is the last
				// entry of dataSource. Under a filter that hides that entry, the top row is left
				// as stored.
				if (symData !=null && RealTimeUpdates && filter.GetQuoteIndex(dataIndex) == dataSource.Count - 1)
					{
					DateTime calcDate = DateTime.MinValue;
					if (symData.QuoteDate > DateTime.MinValue)
						{
						// The live quote time is moved to the timeframe's latest valid time and
						// shifted into the session's time zone. Its day number is then compared
						// with the row's date.
						calcDate = timeFrame.GetLatestValidDateTime(symData.QuoteDate).AddTicks(UTCTimeDiff);
						if (TFSessionStartTime >= 0)
							{
							//for TZOffset != 0, real tick R1 from time Ti might belong not to the actual date period, but to the next one for RealTime updates
							//(R1 started in trading prior to the session start but still belongs to the same period )
							if (calcDate.TimeOfDay.Ticks >= TFSessionStartTime)
								calcDate = calcDate.AddDays(1);
							}
						}
                    // When symData has no quote date, calcDate stays at DateTime.MinValue. Its day
                    // 0 then matches no row, and nothing is patched.
                    int newDateInt = (int)(calcDate.Ticks / TimeSpan.TicksPerDay);
                    //only when current date is today and the data is -1 (e.g. calcDate)
                    if (newDateInt == currentTick.QuoteDate &&
						(!symData.HasVolume || symData.Volume > 0))
						{
						// Nonzero live values replace the stored ones. A missing open falls back
						// to the previous filtered row's close, or to the row's own close when it
						// is the only row. A missing high or low falls back to close.
						currentTick.Volume = (Int64)symData.Volume;
						currentTick.QuoteDate = newDateInt;       // just in case
						if (symData.Last != 0)
							currentTick.Close = Convert.ToSingle(symData.Last);
						if (symData.Open != 0)
							currentTick.Open = Convert.ToSingle(symData.Open);
						else
							if (currentTick.Open == 0)
							{
							if (dataIndex > 0)
								currentTick.Open = filter[dataIndex - 1].Close;
							else
								currentTick.Open = currentTick.Close; //V.3.5.4
							}
						if (symData.High != 0)
							currentTick.High = Convert.ToSingle(symData.High);
						else
							if (currentTick.High == 0)
							{
							currentTick.High = currentTick.Close; //V.3.5.4
							}
						if (symData.Low != 0)
							currentTick.Low = Convert.ToSingle(symData.Low);
						else
							if (currentTick.Low == 0)
							{
							currentTick.Low = currentTick.Close; //V.3.5.4
							}
						//remove wrongly communicated high/lows by the streamer
						switch (MTSymbolContract.GetSymbolType(symData.Symbol))
							{
							case SymbolType.Future:
							case SymbolType.FutureOpt:
							case SymbolType.Option:
								// For futures and options, the high is raised to at least the
								// larger of open and close.
								currentTick.High = Math.Max(currentTick.High, Math.Max(currentTick.Open, currentTick.Close));
								break;
							}
						//check & correct lows
						float newLow = Math.Min(currentTick.Low == 0 ? float.MaxValue : currentTick.Low, Math.Min(currentTick.Open == 0 ? float.MaxValue : currentTick.Open, currentTick.Close == 0 ? float.MaxValue : currentTick.Close));
						if (newLow < float.MaxValue)
							currentTick.Low = newLow;
						}
					}
				}
			// The previous day is taken from the unfiltered store, so direction colours compare
			// against the real prior day even when rows are filtered out.
			HistQuote prevTick = GetPrevTick(dataIndex);
			Double prevTickLast = prevTick.Close.ToDouble();
			Double lastTickLast = currentTick.Close.ToDouble();
			// Decides block-style highlighting for the VOLUME cell or for the whole row, depending
			// on the highlight mode.
			Boolean isVolHighlited = this.HighlightBlockSize <= currentTick.Volume;
			switch (Grid.Cols[e.Col].Name)
				{

				case "QUOTEDATE":
					e.Text = currentTick.QuoteDateTime.ToString(allColumns["QUOTEDATE"].DisplayFormat);
					break;
				case "LAST":
					e.Text = lastTickLast.ToString(allColumns["LAST"].DisplayFormat, MiscUtil.AppCulture);
					// A previous close of zero means there is nothing to compare with, so the cell
					// keeps its plain format. FormatCell receives -1 for a fall and 1 for a rise.
					if (prevTickLast != 0)
						{
						if (lastTickLast < prevTickLast)
							{
							FormatCell(-1, e, 0);
							}
						else
							if (lastTickLast > prevTickLast)
							{
							FormatCell(1, e, 0);
							}
						}
					break;
				case "VOLUME":
					e.Text = currentTick.Volume.ToString(allColumns["VOLUME"].DisplayFormat, MiscUtil.AppCulture);
					Boolean neutral = true;
					// In cell-only mode, a high-volume cell gets the positive, negative or neutral
					// block style. An unchanged close, or no previous close, gives the neutral
					// style.
					if (isVolHighlited && (Int64)(HighlightType & DataHighlightType.Block_WholeRow) == 0)
						{
						if (prevTickLast != 0)
							{
							if (lastTickLast < prevTickLast)
								{
								neutral = false;
								e.Style = HLStyleBlockNeg;
								}
							else
								if (lastTickLast > prevTickLast)
								{
								neutral = false;
								e.Style = HLStyleBlockPos;
								}
							}
						if (neutral)
							{
							e.Style = HLStyleBlockNeutral;
							}
						}
					else
						{
						if (prevTickLast != 0)
							{
							if (lastTickLast < prevTickLast)
								{
								FormatCell(-1, e, 0);
								}
							else
								if (lastTickLast > prevTickLast)
								{
								FormatCell(1, e, 0);
								}
							}
						}
					break;
				case "OPEN":
					// A zero price is shown as an empty cell instead of 0.
					if (currentTick.Open == 0)
						e.Text = "";
					else
						e.Text = currentTick.Open.ToString(allColumns["OPEN"].DisplayFormat, MiscUtil.AppCulture);
					break;
				case "HIGH":
					if (currentTick.High == 0)
						e.Text = "";
					else
						e.Text = currentTick.High.ToString(allColumns["HIGH"].DisplayFormat, MiscUtil.AppCulture);
					break;
				case "LOW":
					if (currentTick.Low == 0)
						e.Text = "";
					else
						e.Text = currentTick.Low.ToString(allColumns["LOW"].DisplayFormat, MiscUtil.AppCulture);
					break;
				case "EVENTS":
					// Every event on the row's date adds one letter, so a dividend and a split on
					// the same day show as "DS".
					List<HistEvent> events = histEvents.FindAll(X => X.EventDate == currentTick.QuoteDate); 
					if (events == null || events.Count == 0)
						break;
					string text = string.Empty;
					foreach (HistEvent he in events)
						{
						switch (he.EventType)
							{
							case HistEvent.HistEventType.None:
								break;
							case HistEvent.HistEventType.Dividend:
								text += "D";
								break;
							case HistEvent.HistEventType.Earnings:
								text += "E";
								break;
							case HistEvent.HistEventType.Split:
								text += "S";
								break;
							}
						}
					e.Text = text;
					break;
				}

			// In whole-row mode, the block style is applied to every column after its text is set,
			// and it replaces any direction format chosen above.
			if (isVolHighlited && ((Int64)HighlightType & (Int64)DataHighlightType.Block_WholeRow) != 0)
				{
				Boolean neutral = true;
				if (prevTickLast != 0)
					{
					if (lastTickLast < prevTickLast)
						{
						neutral = false;
						e.Style = HLStyleBlockNeg;
						}
					else
						if (lastTickLast > prevTickLast)
						{
						neutral = false;
						e.Style = HLStyleBlockPos;
						}
					}
				if (neutral)
					{
					e.Style = HLStyleBlockNeutral;
					}
				}
			// Returning true tells the base class that the cell was handled here.
			return true;
			}
		protected HistQuote GetPrevTick(int index)
			{
			//CAREFUL: this does not work with filter if there are rows that were filtered out. Think about how to deal with this
			HistQuote ret;
			// Converts the filter index to a store index and steps back one. When there is no
			// earlier quote, it returns an empty HistQuote.
			int index2 = filter.GetQuoteIndex(index);
			index2--;
			if (index2 < 0 || dataSource.Count == 0)
				ret = new HistQuote();
			else
				ret = dataSource[index2];
			return ret;
			}
		/// <summary>
		/// Previous row in filter order, or an empty HistQuote for the first row.
		/// </summary>
		protected HistQuote GetPrevTickFiltered(int index)
			{
			if (index >= 1)
				return filter[index - 1];
			else
				return new HistQuote();
			}
		protected override void PopulateColumns()
			{
			base.PopulateColumns();
			// Caches the EVENTS column so the hover handlers can check the column index quickly.
			colEvents = Grid.Cols["EVENTS"];
			}
		protected override void Populate()
			{
			try
				{
				if (IsClosed || IsDisposed)
					return;

				if (Symbol == null)
					return;

				base.FormWaitCursor = true;

				// The data sources and the row count are swapped while the grid's cell-update lock
				// is held.
				lock (Grid.CellUpdateLock)
					{
					timeFrame = null;
					// Detaches from the previous symbol first: handlers are unsubscribed and its
					// history is unloaded. The quote subscription is dropped only if one was made.
					if (symData != null)
						{
						symData.TimeframeIDChanged -= SymbolData_TimeFrameIDChanged;
						MTSettings.CurrentApp.SDATA.Unsubscribe(symData.Symbol, SubscribeType.HistDataChanged, SymbolData_DataChanged);
						symData.UnloadHistQuotes();
						symData.UnloadHistEvents();
						if (SubscribedRealTimeData)
							{
							MTSettings.CurrentApp.SDATA.Unsubscribe(symData.Symbol, SubscribeType.QuoteChanged, SymbolData_QuoteDataChanged);
							SubscribedRealTimeData = false;
							}
						}
					symData = MTSettings.CurrentApp.SDATA.Subscribe(StrSymbol, SubscribeType.HistDataChanged, SymbolData_DataChanged);
					symData.TimeframeIDChanged += SymbolData_TimeFrameIDChanged;
					symData.LoadHistQuotes();
					symData.LoadHistEvents();
					histEvents = symData.HistEvents;
					dataSource = symData.HistQuotes.ToList();
					realtimeRecIndex = -1;
					//watch out - this logic might need to be changed later - because add/delede might reload entire hist quote list(s)
					MaxRealQuoteIndex = dataSource.Count -1;

					if (RealTimeUpdates && !string.IsNullOrWhiteSpace(symData.TimeFrameID))
						{
						timeFrame = MTUtil.GetTimeFrameOrDefault(symData.TimeFrameID);
						// The time zone lookup throws for an unknown ID. The outer catch logs the
						// error and leaves the window partly populated.
						TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(timeFrame.tzID);
						UTCTimeDiff = tz.GetUtcOffset(DateTime.Now).Ticks;
						TFSessionStartTime = -1;

						// An end time at or before the start time means the session crosses
						// midnight. Futures and options keep TFSessionStartTime at -1, so their
						// dates are not rolled forward.
						if (timeFrame.Session.TZEnd <= timeFrame.Session.TZStart)
							{
							//remove this symbol types for now
							switch (MTSymbolContract.GetSymbolType(symData.Symbol))
								{
								case SymbolType.Future:
								case SymbolType.Option:
									break;
								default:
									//session crosses the EOD
									TFSessionStartTime = timeFrame.Session.TZStart.Ticks;
									break;
								}
							}
						DateTime calcDate = DateTime.MinValue;
						// Quote dates more than an hour ahead of the synced current time are
						// ignored. calcDate then stays at MinValue, and its day 0 adds no row.
						if (symData.QuoteDate > DateTime.MinValue && symData.QuoteDate < MTUtil.UtcNowSynced.AddHours(1))
							{
							calcDate = timeFrame.GetLatestValidDateTime(symData.QuoteDate).AddTicks(UTCTimeDiff);
							if (TFSessionStartTime >= 0)
								{
								//for TZOffset != 0, real tick R1 from time Ti might belong not to the actual date period, but to the next one for RealTime updates
								//(R1 started in trading prior to the session start but still belongs to the same period )
								if (calcDate.TimeOfDay.Ticks >= TFSessionStartTime)
									calcDate = calcDate.AddDays(1);
								}
							}
						long newDateInt = calcDate.Ticks / TimeSpan.TicksPerDay;
						if (PRIRONOR.Util.MTLogging.Level(10))
							System.Diagnostics.Debug.WriteLine(string.Format(
								"HISTORICAL DATA WINDOW: POPULATE - REAL-TIME calc Info: TimeFrameID={0} UTCTimeDiff={1}, TFSessionStartTime={2}, symData.QuoteDate={3}, newDate={4},  dataSource.Count={5} SymDataDate={6} last DataSource.QuoteDate={7}",
								symData.TimeFrameID, UTCTimeDiff, TFSessionStartTime, symData.QuoteDate, calcDate, dataSource.Count, newDateInt, dataSource.Count == 0 ? 0 : dataSource[dataSource.Count - 1].QuoteDate));
						//add today's entry when necessary
						if ((dataSource.Count == 0 || newDateInt > dataSource[dataSource.Count-1].QuoteDate) &&
							(!symData.HasVolume || symData.Volume > 0))
							{
							if (realtimeRecIndex < 0)
								{
								dataSource.Add(new HistQuote(0, new DateTime(newDateInt*TimeSpan.TicksPerDay), 0, 0, 0, 0));
								realtimeRecIndex = dataSource.Count - 1;
								}
							else //do not add, but replace it
								{
								dataSource[dataSource.Count -1] = new HistQuote(0, new DateTime(newDateInt*TimeSpan.TicksPerDay), 0, 0, 0, 0);
								}
							}
						}
		
					//create filter
					switch (FilterType)
						{
						// Block-trade filtering keeps only rows whose volume reaches
						// FilterBlockSize. Every other mode shows all rows.
						case DataFilterType.BlockTrades:
							filter = new HistFilterVolume(dataSource, this.FilterBlockSize);
							break;
						default:
							filter = new HistFilter(dataSource);
							break;
						}

					ResetVScroll();
					
					// One grid row per filtered quote, below the header rows.
					Grid.Rows.Count = Grid.Rows.Fixed + FilteredCount;

					RestoreHiddenRows();

					if (RealTimeUpdates)
						{
						// The debounce delay is twice the raw-data performance sleep. The quote
						// subscription is renewed on every real-time populate.
						if (DelayedActionDataUpdated == null)
							{
							DelayedActionDataUpdated = new MTDelayedAction(MTSettings.PERFORMANCE_RAWDATA_SLEEP * 2, "HIST DATA WINDOW: DelayedActionDataUpdated");
							DelayedActionDataUpdated.GetSyncContext = GetSyncContext;
							}
						MTSettings.CurrentApp.SDATA.Subscribe(StrSymbol, SubscribeType.QuoteChanged, SymbolData_QuoteDataChanged);
						SubscribedRealTimeData = true;
						}
					}
				ResizeAllColumns();
				UpdateScrollBar();
				}
			catch (Exception ex)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				}
			finally
				{
				base.FormWaitCursor = false;
				}
			}
		protected override void OnFormClosed(FormClosedEventArgs e)
			{
			try
				{
				MTSettings.ChartSettingsChanged -= MTSettings_ChartSettingsChanged;
				if (symData != null)
					{
					// Handlers are detached before base closing runs. The history is unloaded
					// after it, and only when symbol data was loaded.
					symData.DataChanged -= SymbolData_QuoteDataChanged;
					symData.HistDataChanged -= SymbolData_DataChanged;
					SubscribedRealTimeData = false;
					}
				}
			finally
				{
				base.OnFormClosed(e);
				}
			if (symData != null)
				{
				symData.UnloadHistQuotes();
				symData.UnloadHistEvents();
				}
			}
		protected void SymbolData_QuoteDataChanged(IMTData sender, EventArgs e)
			{
			// Ignores changes that arrive before the first populate.
			if (dataSource == null)
				return;
			// Each new change restarts the delay, so a burst of quotes leads to a single run.
			DelayedActionDataUpdated.ActionDelayedRestart(
			() =>
				{
				try
					{
					// The quote timestamp is shifted by the zone offset and then reduced to a day
					// number. For example, 23:30 UTC with a +2h offset falls on the next day. That
					// is newer than the last row, so the window repopulates to add a row for it.
					long forecastDate = (symData.TimeStamp.Ticks + UTCTimeDiff) / TimeSpan.TicksPerDay;
					if (dataSource.Count == 0 || forecastDate > dataSource[dataSource.Count - 1].QuoteDate)
						{
						Populate();
						}
					else
						{
						// For the same day, only the top data row is repainted, and only when it
						// is scrolled into view. OwnerDrawCell then re-reads the live values.
						if (Grid.TopRow <= Grid.Rows.Fixed)
							Grid.Invalidate(Grid.Rows.Fixed, 0, Grid.Rows.Fixed, Grid.Cols.Count - 1);
						}
					}
				catch (Exception ex)
					{
					if (!IsClosed)
						PRIRONOR.Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, PRIRONOR.Util.MTErrorObj.Actions.Log, null, null, ex);
					}
				}, 
			false);
			}
		protected override bool DataSourceExists => dataSource != null && filter != null;
		protected override int FilteredCount => filter == null ? 0 : filter.Count;
		protected override int UnfilteredCount => dataSource == null? 0: dataSource.Count;
		protected override int FilteredFindDateTime(long findTime, long leanDirection)
			{
			return filter.FindDateTime(findTime, leanDirection);
			}
		protected override int FilteredFindHighest()
			{
			return filter.FindHighest();
			}
		protected override int FilteredFindLowest()
			{
			return filter.FindLowest();
			}
		protected override int FilteredFindBadSequence()
			{
			return filter.FindBadSequence();
			}
		/// <summary>
		/// Every stored-data change triggers an asynchronous full repopulate, whatever the change
		/// type. The return value is always 0.
		/// </summary>
		protected override int FilterUpdate(StoredData.SymbolDataChangeType ChangeTypeBeingProcessed)
			{
			if (filter != null)
				PopulateAsync();
			return 0;
			}

		protected override int GetFilterRow(int gridRow)
			{
			if (!(filter != null && Grid != null  && Grid.Rows != null))
				return -1;
			// Grid rows run newest first, so the filter index counts down as the grid row counts
			// up. Results below 0 mean the row is outside the data.
			return filter.Count - gridRow - Grid.Rows.Fixed + 1;
			}
		protected override int GetGridRow(int filterRow)
			{
			if (!(filter != null && Grid != null && Grid.Rows != null))
				return -1;
			// The same formula maps in both directions, because it is its own inverse.
			return filter.Count - filterRow - Grid.Rows.Fixed + 1;
			}
		#endregion Overrides

		#region Events

		private void Grid_MouseEnterCell(Object sender, RowColEventArgs e)
			{
			try
				{
				// Only data rows of the EVENTS column produce a tooltip.
				if (colEvents == null || e.Col != colEvents.Index || e.Row < Grid.Rows.Fixed)
					return;
				List<HistEvent> events = getTickEvents(e.Row);
				if (events == null || events.Count == 0)
					return;
				if (eventToolTip == null)
					{
					eventToolTip = new ToolTip();
					// Tag holds the grid row whose tooltip is showing. The check below keeps the
					// tip from being shown again while the mouse stays on the same row.
					eventToolTip.Tag = -1; //initialize last index
					eventToolTip.ToolTipTitle = "Events";
					eventToolTip.InitialDelay = 200;
					eventToolTip.UseFading = true;
					}
				if (eventToolTip.Active && e.Row == (int) (eventToolTip.Tag))
					return;
				eventToolTip.Tag = e.Row;
				StringBuilder sb = new StringBuilder();
				foreach (HistEvent hEvent in events)
					{
					if (sb.Length > 0)
						sb.AppendLine();
					switch (hEvent.EventType)
						{
						case HistEvent.HistEventType.Dividend:
							sb.AppendFormat("Dividend: {0}", hEvent.EventValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
							break;
						case HistEvent.HistEventType.Earnings:
							sb.AppendFormat("Earnings: {0}", hEvent.EventValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
							break;
						case HistEvent.HistEventType.Split:
							int numerator = 0;
							int denominator = 0;
							// The split event's value is the ratio (new shares per old share).
							double dRatio = hEvent.EventValue;
							// A split value of 2.0 is shown as "Split: 2:1", and 0.5 as "Split:
							// 1:2".
							GetSplitRatio(dRatio, ref numerator, ref denominator);
							sb.AppendFormat("Split: {0}:{1}", numerator, denominator);
							break;

						}
					}
				//calculate position
				Rectangle rect = Grid.GetCellRect(e.Row, e.Col);
				Point loc = rect.Location;
				loc.X += (rect.Width / 2);
				// The tip is centred horizontally on the cell, placed 38 pixels above it, and
				// shown for five seconds.
				loc.Y -= 38;
				eventToolTip.Show(sb.ToString(), (IWin32Window) Grid, loc, 5000);
				}
			catch (Exception ex)
				{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				}
			}
		private void Grid_MouseLeaveCell(Object sender, RowColEventArgs e)
			{
			if (eventToolTip != null)
				{
				eventToolTip.Hide((IWin32Window) Grid);
				// Resetting Tag lets the tooltip show again when the mouse returns to the same
				// row.
				eventToolTip.Tag = -1;
				}
			}
		private List<HistEvent> getTickEvents(int rowNum)
			{
			List<HistEvent> ret = null;
			// Returns the events found last time when the same grid row is asked for again,
			// without searching histEvents.
			if (rowNum == lastEventRow)
				return lastEvents;
			// Returns null until the quotes, the filter and the events are all loaded.
			if (!DataSourceExists || filter == null ||histEvents == null)
				return ret;
			int dataIndex = filter.Count - rowNum - Grid.Rows.Fixed + 1;
			if (dataIndex >=0)
				{
				HistQuote currentTick = filter[dataIndex];
				ret = histEvents.FindAll(X => X.EventDate == currentTick.QuoteDate);
				lastEventRow = rowNum;
				lastEvents = ret;
				}
			return ret;
			}
		#endregion Events
		}
	}
