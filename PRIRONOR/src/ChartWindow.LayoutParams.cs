/*
 * Saves a chart window's state into layout objects and restores it from them, opens chart windows
 * on request, and handles the ribbon and backfill actions. GetParams copies the live settings into
 * the chart layout produced by the base class. SetParams applies an incoming layout in one of two
 * ways: a chart layout restores its fields and rechecks account permissions, while any other
 * non-null layout is wrapped in a new chart layout filled from the window's current state.
 * Indicators pass through both directions as CIndXML records, built by GetIndParamsStore and read
 * back by SetIndParams. ShowWindow chooses between focusing a matching open window, opening stored
 * settings, or building a layout from the type's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		public int ChartLineWidth { get { return _chartLineWidth; } set { _chartLineWidth = value; } }
		public PRIRONOR.Util.MTLinkColor TraceLinkColor { get { return _traceLinkColor; } set { _traceLinkColor = value; } }

		/// <summary>
		/// Presses the frequency toggle whose Tag equals ChartFreq and captions the group as
		/// "label: button text". Toggles before the match are unpressed, but the loop returns at
		/// the match, so toggles after it keep their Pressed state. Buttons whose Tag is not a
		/// ChartFrequency are unpressed. If no button matches, the caption shows the frequency
		/// value itself.
		/// </summary>
		private void UpdateRibChartFreq()
		{
			PRIRONOR.Shared.ChartFrequency currCF = ChartFreq;
			string labelFreq = GetFreqLabel(ChartType);
			foreach (C1.Win.C1Ribbon.RibbonItem ribItem in ribFreq.Items)
			{
				if (!(ribItem is C1.Win.C1Ribbon.RibbonToggleButton)) continue;
				C1.Win.C1Ribbon.RibbonToggleButton ribButton = (ribItem as C1.Win.C1Ribbon.RibbonToggleButton);
				if (ribButton.Tag is PRIRONOR.Shared.ChartFrequency && ((PRIRONOR.Shared.ChartFrequency)ribButton.Tag) == currCF)
				{
					ribButton.Pressed = true;
					ribFreq.Text = string.Format("{0}: {1}", labelFreq, ribButton.Text);
					return;
				}
				else
					ribButton.Pressed = false;
			}
			ribFreq.Text = string.Format("{0}: {1}", labelFreq, currCF);
		}
		/// <summary>
		/// Only chart types whose frequency type is ByBoxSize get the box-size label; every other
		/// frequency type falls through to the frequency label.
		/// </summary>
		private string GetFreqLabel(PRIRONOR.Shared.MTChartType chartType)
		{
			switch (PRIRONOR.Shared.MTChartUtil.GetFreqType(chartType))
			{
				case PRIRONOR.Shared.MTChartFreqType.ByBoxSize: return LABEL_BoxSize;
			}
			return LABEL_Frequency;
		}

		/// <summary>
		/// Selects the extended-hours item whose Tag equals _showExtendedHours and returns early
		/// when that item is already selected. Both sides are compared as nullable values, so a
		/// null Tag matches a null setting. If no item matches, the current selection is left as it
		/// is.
		/// </summary>
		private void UpdateRibExtendedHours()
		{
			PRIRONOR.Shared.ChartExtendedHoursDisplay? show = _showExtendedHours;
			if (ribExtendedHours.SelectedItem != null && (PRIRONOR.Shared.ChartExtendedHoursDisplay?)ribExtendedHours.SelectedItem.Tag == show)
				return;
			foreach (C1.Win.C1Ribbon.RibbonButton ribb in ribExtendedHours.Items)
				if ((PRIRONOR.Shared.ChartExtendedHoursDisplay?)ribb.Tag == show)
				{
					ribExtendedHours.SelectedItem = ribb;
					return;
				}
		}

		public override int DisplayGroup { get { return 30; } }
		public static bool AllowMultipleInstancesSTRINGREF { get { return true; } }

		/// <summary>
		/// Starts from the base layout, which must be an MTLayoutChart for the cast to succeed. The
		/// period, custom period, compare anchor, axis params and drag boxes are stored as their
		/// Copy/GetCopy results, not as the window's live objects. SetParams reads all of these
		/// fields back.
		/// </summary>
		protected override PRIRONOR.Config.MTLayoutBase GetParams()
		{
			MTLayoutChart LayoutObj = (MTLayoutChart)base.GetParams();
			// RememberOrderTypes is pulled from the panel first because the SavedOrderType
			// decision at the end of this method reads TradeRememberOrderTypes.
			if (_orderTypePanel != null)
			{
				TradeRememberOrderTypes = _orderTypePanel.RememberOrderTypes;
			}
			
			LayoutObj.Flags = LayoutFlags;

			// A null position records that no position was set. SetParams turns null back into 0
			// and sets PositionWasSet to false.
			if (PositionWasSet)
				LayoutObj.PositionXPixPos = PositionXPixPos;
			else 
				LayoutObj.PositionXPixPos = null;

			LayoutObj.ChartType = ChartType;
			// The whole _chartFreq collection is saved here. The ChartFreq property used by
			// UpdateRibChartFreq gives a single ChartFrequency instead.
			LayoutObj.ChartFreq = _chartFreq;
			LayoutObj.ChartRevSize = ChartRevSize;
			LayoutObj.ChartPFCombine = ChartPFCombine;
			LayoutObj.ChartVbPLevels = ChartVbPLevels;
			LayoutObj.CandlePatterns = CandlePatterns;

			LayoutObj.ChartPeriod = ChartPeriod.Copy();

			if (LastCustPeriod == null)
				LayoutObj.LastCustPeriod = null;
			else
				LayoutObj.LastCustPeriod = LastCustPeriod.Copy();
			LayoutObj.ColorSetID = ColorSetID;
			LayoutObj.ChartTimeframeID = ChartTimeframeID;

			LayoutObj.IndValues = GetIndParamsStore();
			LayoutObj.MaxPainDate = MaxPainDate;
			LayoutObj.InterestTreeDates = InterestTreeDates;
			LayoutObj.PacePeriod = PacePeriod;
			LayoutObj.PaceAvgPeriod = PaceAvgPeriod;

			//save the drag boxes
			LayoutObj.DragBoxes = new List<ChartBoxBase>();
			foreach (ChartBoxBase box in DragBoxes)
			{
				// Null entries and entries whose BoxType is None are left out. SetParams indexes
				// DragBoxes by BoxType, so each saved entry needs a real type.
				if (box == null || box.BoxType == ChartDragItemType.None)
					continue;
				LayoutObj.DragBoxes.Add(box.GetCopy());
			}

			//save the compare anchor
			LayoutObj.CompareAnchor = CompareAnchor.Copy();

			LayoutObj.ShowExtendedHours = _showExtendedHours;
			if (Charts != null)
			{
				// Height percents are recalculated from the current size ratios before they are
				// read, so the stored values match the panes' present sizes.
				Charts.CalcHeightPercentsFromSizeRatios();
				LayoutObj.ChartHeightPercent = Charts.GetHeightPercent();
			}
			LayoutObj.LabelAxisHeightAdjustment = LabelAxisHeightAdjustment;
			LayoutObj.LabelAxisWidthAdjustment = LabelAxisWidthAdjustment;

			LayoutObj.TraceLinkColor = TraceLinkColor;

			//save the axis params
			LayoutObj.AxisParams = AxisParams.Copy();

			LayoutObj.AccountKey = AccountKey;
			LayoutObj.KeepAccountLinked = KeepAccountLinked;

			// SavedOrder stays null unless the order panel exists and savedOrder has a nonzero
			// conditional type. When savedOrder is null, null != 0 evaluates true, so null is
			// assigned again.
			LayoutObj.SavedOrder = null;
			//order types
			if (_orderTypePanel != null)
			{
				if (savedOrder?.ConditionalType != 0)
					LayoutObj.SavedOrder = savedOrder;
				if (TradeRememberOrderTypes)
					LayoutObj.SavedOrderType = CurrentOrderType;
			}

			return LayoutObj;
		}
		/// <summary>
		/// Applies a layout and returns the layout the window actually uses. An MTLayoutChart
		/// restores every chart field and rechecks account access. Any other non-null layout first
		/// seeds default indicators if the window has none, then is wrapped in a new MTLayoutChart
		/// filled from current state, and that wrapper is returned. Order-panel sync, color set
		/// fallback and WinStateOnLoad then run on both paths. The final line dereferences
		/// baseLayout, so base.SetParams must return a non-null layout.
		/// </summary>
		protected override PRIRONOR.Config.MTLayoutBase SetParams(PRIRONOR.Config.MTLayoutBase value, bool InUIThread = false)
		{
			if (PRIRONOR.Util.MTLogging.Level(10))
			{
				System.Text.StringBuilder strBldr = new System.Text.StringBuilder();
				// Records the window's current identity and the incoming layout before anything
				// changes, but only when logging level 10 is enabled.
				strBldr.AppendFormat("CHART WINDOW - SET PARAMS Called. Current: Symbol: {0}, InstanceID={1}, chartFreq={2}, chartPeriod={3}, linkColor={4}, linkSymbol={5}, WinID={6}, Window Text: {7}", Symbol, InstanceID, ChartFreq == null ? "NULL" : ChartFreq.CustToString(), ChartPeriod, SymbolLinkColor, LinkedSymbol, WinID, SafeText);
				strBldr.AppendLine(); strBldr.AppendFormat("NEW Layout={0}", value.ToString()); strBldr.AppendLine();
				System.Diagnostics.Trace.WriteLine(strBldr.ToString());
			}
			// Set before the base class applies the layout and not reset anywhere in this method.
			IgnoreUpdateErrors = true;
			PRIRONOR.Config.MTLayoutBase baseLayout = base.SetParams(value, InUIThread);
			if (baseLayout is PRIRONOR.Trading.MTLayoutTradeBase)
			{
				// The account key is passed through ValidateAccountKey before it is stored;
				// KeepAccountLinked is copied unchanged.
				AccountKey = PRIRONOR.Streamer.StreamerSystem.ValidateAccountKey((baseLayout as PRIRONOR.Trading.MTLayoutTradeBase).AccountKey);
				KeepAccountLinked = (baseLayout as PRIRONOR.Trading.MTLayoutTradeBase).KeepAccountLinked;
			}
			// "DEFAULT" is used when the layout's ColorSetID is blank, as the candle pattern
			// fallback when ChartColors has no NodeID, and again at the end if ColorSetID is still
			// blank.
			string defaultColorSetID = "DEFAULT";
			if (baseLayout is MTLayoutChart)
			{
				LayoutFlags = (baseLayout as MTLayoutChart).Flags;
				// Auto-transmit is switched off on every chart restore unless the
				// remember-auto-transmit setting is on.
				if (!MTSettings.TRADE_RememberAutoTransmit)
					TradeAutoTransmit = false;
				if (!(baseLayout as MTLayoutChart).PositionXPixPos.HasValue)
				{
					PositionXPixPos = 0; PositionWasSet = false;
				}
				else
				{
					PositionXPixPos = (double)((baseLayout as MTLayoutChart).PositionXPixPos.Value); PositionWasSet = true;
				}
				// Historical windows always drop the timeframe ID; only non-historical windows
				// take it from the layout.
				if (Historical)
					ChartTimeframeID = null;
				else
					ChartTimeframeID = (baseLayout as MTLayoutChart).ChartTimeframeID;

				ChartType = (baseLayout as MTLayoutChart).ChartType;
				ChartRevSize = (baseLayout as MTLayoutChart).ChartRevSize;
				ChartPFCombine = (baseLayout as MTLayoutChart).ChartPFCombine;
				ChartVbPLevels = (baseLayout as MTLayoutChart).ChartVbPLevels;
				if (!string.IsNullOrWhiteSpace((baseLayout as MTLayoutChart).ColorSetID))
					defaultColorSetID = (baseLayout as MTLayoutChart).ColorSetID;
				ColorSetID = defaultColorSetID;

				CandlePatterns = (baseLayout as MTLayoutChart).CandlePatterns;
				if (CandlePatterns != null)
				{
					// The bull color follows ChartColors' NodeID, or falls back to the layout's
					// color set or "DEFAULT" when there is none.
					CandlePatterns.ColorBull.SetColorSetID(ChartColors?.NodeID ?? defaultColorSetID);
					if (MTSettings.ACCOUNT_RestrictCandlePatterns)
					{
						int maxParams = MTSettings.ACCOUNT_RestrictCandlePatterns ? MTSettings.ACCOUNT_RestrictNumCandlePatterns : int.MaxValue;
						// Example: restriction on with a limit of 3 and a layout holding 5
						// patterns prompts with a count of 5, then trims the patterns to 3.
						if (CandlePatterns.Count > maxParams)
						{
							MTSettings.ACCOUNT_AccessPrompt(this, PRIRONOR.Util.ServerShared.LoginFlags.CHART_USE_CANDLE_PATTERNS, CandlePatterns.Count, null, false, true);
							CandlePatterns.RestrictNumPatterns(MTSettings.ACCOUNT_RestrictNumCandlePatterns);
						}
					}
				}
				// Checked after LayoutFlags has been restored. If the access prompt returns false,
				// max pain and then the interest tree are turned off.
				if (ShowMaxPain && !MTSettings.ACCOUNT_AccessPrompt(this, PRIRONOR.Util.ServerShared.LoginFlags.CHART_USE_MAXPAIN, 0, 0, false, true))
				{
					ShowMaxPain = false;
				}
				if (ShowInterestTree && !MTSettings.ACCOUNT_AccessPrompt(this, PRIRONOR.Util.ServerShared.LoginFlags.CHART_USE_GVTREE, 0, 0, false, true))
				{
					ShowInterestTree = false;
				}

				// A null frequency collection in the layout keeps the window's current _chartFreq.
				_chartFreq = (baseLayout as MTLayoutChart).ChartFreq ?? _chartFreq;
				IsInverted = InvertChart;
				// A missing period becomes a new ChartPeriod, so ChartPeriod is non-null
				// afterward; GetParams calls ChartPeriod.Copy() without a null check.
				if ((baseLayout as MTLayoutChart).ChartPeriod == null)
					ChartPeriod = new PRIRONOR.Shared.ChartPeriod();
				else
				{
					ChartPeriod = (baseLayout as MTLayoutChart).ChartPeriod.Copy();
				}
				// FlushRightPeriod is cleared on every chart restore. A null LastCustPeriod,
				// unlike ChartPeriod, keeps the window's existing value.
				FlushRightPeriod = null;
				if ((baseLayout as MTLayoutChart).LastCustPeriod != null)
					LastCustPeriod = (baseLayout as MTLayoutChart).LastCustPeriod.Copy();
				//since this fires every time a chart window is enabled, don't do the below because it takes a long time since it locks a bunch of things to do (like MTSettings Lock)
				if (InUIThread)
				{
					panelMain.BackColor = ChartColors.Back;
				}
				// Clears the indicator list and rebuilds it from the stored records (see
				// SetIndParams).
				this.SetIndParams((baseLayout as MTLayoutChart).IndValues);

				//Max Pain Date
				MaxPainDate = (baseLayout as MTLayoutChart).MaxPainDate;

				//Multi-exp Interest Tree
				InterestTreeDates = (baseLayout as MTLayoutChart).InterestTreeDates;

				//pace period/average
				PacePeriod = (baseLayout as MTLayoutChart).PacePeriod;
				PaceAvgPeriod = (baseLayout as MTLayoutChart).PaceAvgPeriod;

				//Make sure extended hours flag is copied to controls
				ShowExtendedHours = (baseLayout as MTLayoutChart).ShowExtendedHours;

				//label axis height adjustment
				LabelAxisHeightAdjustment = (baseLayout as MTLayoutChart).LabelAxisHeightAdjustment;
				LabelAxisWidthAdjustment = (baseLayout as MTLayoutChart).LabelAxisWidthAdjustment;

				ChartHeightPercent = (baseLayout as MTLayoutChart).ChartHeightPercent;

				//RESTORE DRAG BOXES
				if ((baseLayout as MTLayoutChart)?.DragBoxes != null)
				{
					// Only Location and Flags are copied, onto the window's existing box at index
					// (int)BoxType. DragBoxes must therefore hold an entry at every index a saved
					// box can name.
					foreach (ChartBoxBase newBox in (baseLayout as MTLayoutChart).DragBoxes)
					{
						if (newBox == null || newBox.BoxType == ChartDragItemType.None)
							continue;
						DragBoxes[(int)newBox.BoxType].Location = newBox.Location;
						DragBoxes[(int)newBox.BoxType].Flags = newBox.Flags;
					}
				}
				TraceLinkColor = (baseLayout as MTLayoutChart).TraceLinkColor;

				//restore the compare anchor
				if ((baseLayout as MTLayoutChart).CompareAnchor == null)
					CompareAnchor = new PRIRONOR.Shared.ChartPeriod();
				else
					CompareAnchor = (baseLayout as MTLayoutChart).CompareAnchor.Copy();

				//restore the axis params
				if ((baseLayout as MTLayoutChart).AxisParams == null)
					AxisParams = new PRIRONOR.Shared.ChartAxisParams();
				else
					AxisParams = (baseLayout as MTLayoutChart).AxisParams.Copy();

				//recall orders
				PRIRONOR.Trading.Order useOrder = (baseLayout as MTLayoutChart).SavedOrder;
				// Example: a null order gives null from ?., which is not true, so it is dropped.
				// An order with valid legs but ConditionalType None is also dropped.
				if (useOrder?.ValidateNumLegs() != true || useOrder.ConditionalType == PRIRONOR.Trading.OrderConditionalType.None)
					useOrder = null;
				this.savedOrder = useOrder;

				//order types
				if (TradeRememberOrderTypes && TradeShowOrderTypes)
					CurrentOrderType = (baseLayout as MTLayoutChart).SavedOrderType;
			}
			else if (baseLayout != null)
			{
				// Default indicators are seeded only when the window has none yet. A historical
				// window first gets an events indicator for chart 0 with three fixed parameter
				// colors. Every window then gets a volume indicator for chart 1, with pane heights
				// of 80 and 20.
				if (chartIndicators == null)
				{
					this.chartIndicators = new List<PRIRONOR.Charting.ChartIndicator>();

					if (Historical)
					{
						PRIRONOR.Charting.ChartIndicator i2 = new PRIRONOR.Charting.ChartIndicator(typeof(PRIRONOR.Charting.Ind_Events), 0, Intraday);
						i2.ParamValues[100200].ColorValue = new PRIRONOR.Shared.MTColor(2000);
						i2.ParamValues[100201].ColorValue = new PRIRONOR.Shared.MTColor(2001);
						i2.ParamValues[100202].ColorValue = new PRIRONOR.Shared.MTColor(2002);
						chartIndicators.Add(i2);
					}

					PRIRONOR.Charting.ChartIndicator i = new PRIRONOR.Charting.ChartIndicator(typeof(PRIRONOR.Charting.Ind_Volume), 1, Intraday);
					i.AssignColors(2000);
					chartIndicators.Add(i);

					//default size ratio for Volume is 20, change this if the default changes.
					this.ChartHeightPercent = new List<double> { 80, 20 };
				}

				// Wraps the non-chart layout and copies in the same fields GetParams writes,
				// except position, trace color and saved order. Heights are read without
				// recalculating ratios first. Drag boxes here skip only null entries, so None-type
				// boxes are kept.
				baseLayout = new MTLayoutChart(baseLayout);
				(baseLayout as MTLayoutChart).AccountKey = AccountKey;
				(baseLayout as MTLayoutChart).KeepAccountLinked = KeepAccountLinked;
				(baseLayout as MTLayoutChart).Flags = LayoutFlags;
				(baseLayout as MTLayoutChart).ChartTimeframeID = ChartTimeframeID;

				(baseLayout as MTLayoutChart).ChartType = ChartType;
				(baseLayout as MTLayoutChart).ChartFreq = _chartFreq;
				(baseLayout as MTLayoutChart).ChartRevSize = ChartRevSize;
				(baseLayout as MTLayoutChart).ChartPFCombine = ChartPFCombine;
				(baseLayout as MTLayoutChart).ChartVbPLevels = ChartVbPLevels;
				(baseLayout as MTLayoutChart).CandlePatterns = CandlePatterns;

				(baseLayout as MTLayoutChart).ChartPeriod = ChartPeriod.Copy();
				if (LastCustPeriod != null)
					(baseLayout as MTLayoutChart).LastCustPeriod = LastCustPeriod.Copy();
				else
					(baseLayout as MTLayoutChart).LastCustPeriod = null;
				(baseLayout as MTLayoutChart).ColorSetID = ColorSetID;
				(baseLayout as MTLayoutChart).IndValues = GetIndParamsStore();
				//Make sure extended hours, other stuff is saved
				(baseLayout as MTLayoutChart).ShowExtendedHours = _showExtendedHours;
				(baseLayout as MTLayoutChart).LabelAxisHeightAdjustment = LabelAxisHeightAdjustment;
				(baseLayout as MTLayoutChart).LabelAxisWidthAdjustment = LabelAxisWidthAdjustment;
				if (Charts != null)
					(baseLayout as MTLayoutChart).ChartHeightPercent = Charts.GetHeightPercent();

				//Save Max Pain Date
				(baseLayout as MTLayoutChart).MaxPainDate = MaxPainDate;

				//Save multi-exp Interest Tree dates
				(baseLayout as MTLayoutChart).InterestTreeDates = InterestTreeDates;

				//save the pace parameters
				(baseLayout as MTLayoutChart).PacePeriod = PacePeriod;
				(baseLayout as MTLayoutChart).PaceAvgPeriod = PaceAvgPeriod;

				(baseLayout as MTLayoutChart).CompareAnchor = CompareAnchor.Copy();

				(baseLayout as MTLayoutChart).AxisParams = AxisParams.Copy();

				//SAVE DRAG BOXES
				(baseLayout as MTLayoutChart).DragBoxes = new List<ChartBoxBase>();
				foreach (ChartBoxBase box in DragBoxes)
				{
					if (box == null) continue;
					(baseLayout as MTLayoutChart).DragBoxes.Add(box.GetCopy());
				}
			}
			// Pushes the remember and clear-after-order settings to the panel. Its order type
			// comes from savedOrder, or None when there is no saved order.
			if (_orderTypePanel != null)
			{
				_orderTypePanel.RememberOrderTypes = TradeRememberOrderTypes;
				_orderTypePanel.ClearAfterOrder = TradeClearCSOrder;
				_orderTypePanel.CurrentOrderTypeValue = savedOrder?.ConditionalType ?? PRIRONOR.Trading.OrderConditionalType.None;
			}

			// Ensures a color set ID on the non-chart path too, where it is not otherwise
			// assigned.
			if (string.IsNullOrWhiteSpace(ColorSetID)) 
				ColorSetID = defaultColorSetID;

			// baseLayout is the MTLayoutChart on both branches here, and its window placement's
			// show command is kept for use at load.
			this.WinStateOnLoad = (uint)baseLayout.WinPlacement.showCmd;

			return baseLayout;
		}
		protected override PRIRONOR.Config.MTLayoutBase GetNewParamsObj()
		{
			// a new chart starts from its type's stored default, else as ShowWindow starts one: candles over
			// 5 days (intraday) or 2 years (historical)
			MTLayoutChart layout = MTSettings.StoredWindows[MTContentWindow.GenerateDefaultStoredID(GetType())]?.DeepClone() as MTLayoutChart;
			if (layout != null)
				return layout;
			// Same fallback as ShowWindow builds: an Average category with an Unknown unit,
			// holding only a years or days value.
			layout = new MTLayoutChart { ChartType = PRIRONOR.Shared.MTChartType.Candlestick };
			layout.ChartPeriod = new PRIRONOR.Shared.ChartPeriod(PRIRONOR.Shared.ChartPeriod.PeriodCategory.Average, PRIRONOR.Shared.ChartPeriod.PeriodUnit.Unknown);
			if (Historical)
				layout.ChartPeriod.YearsValue = 2;
			else
				layout.ChartPeriod.DaysValue = 5;
			return layout;
        }

		/// <summary>
		/// Find an old chart window for the symbol given (with given chartType/freqType, or (if not found) the optional storedID, or look for standard settings for kind of chart given, or create one using standard method, and restore to it, given params as args override restored layout passed back) and open it (or bring it to the foreground/restore window state, if it is already open).
		/// </summary>
		/// <param name="Symbol"></param>
		/// <param name="chartType"></param>
		/// <param name="freqType"></param>
		/// <param name="storedID">The StoredID to open the window with.  If empty, default is the type.ToString().  If non-default and not currently open, the stored settings will be retrieved from MTSettings (if they exist)</param>
		/// <param name="TimeframeID"></param>
		/// <param name="ExtendedHours"></param>
		public static bool ShowWindow(Type type, string storedID, string Symbol, PRIRONOR.Shared.MTChartType chartType, PRIRONOR.Shared.MTChartFreqType freqType, string TimeframeID, PRIRONOR.Shared.ChartExtendedHoursDisplay ExtendedHours)
		{
			// True when the requested extended-hours setting equals the global default. In that
			// case an open window or stored layout set to None also counts as a match, and a newly
			// built layout stores None. Example: the default is X and the request is X, so a
			// stored layout with None matches.
			bool extHoursIncludeDefault = ExtendedHours == MTSettings.CHART_ShowExtendedHours;
			// For the historical type, stored layouts match whatever their extended-hours setting,
			// but the open-window check below still compares it.
			bool IsHist = type == typeof(ChartWindowHist);
			string strType = type.ToString();
			//锁定指定的窗口
			PRIRONOR.RegWin.RegWindowRec existingWin = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.GetRegWindow((PRIRONOR.RegWin.RegWindowRec X) => X.Type == strType &&
																						 X.Win is MTContentWindow &&
																						 (X.Win as MTContentWindow).StoredID == storedID);
			//没找到，有链接权限的话再找
			if (existingWin == null && storedID != null && storedID.Contains("SymbolLink"))
			{
				// For SymbolLink IDs, this fallback accepts any open window of the same type
				// showing the same symbol.
				existingWin = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.GetRegWindow((PRIRONOR.RegWin.RegWindowRec X) => X.Type == strType &&
																						 X.Win is MTContentWindow &&
																						 X.Symbol == Symbol);
			}
			//类型、币种、K线时间间隔相同 打开或更新（具有相同的货币、图表类型和频率的窗口？）
			if (existingWin != null)
			{
				// A found window is reused only when timeframe, extended hours, symbol and
				// frequency type all match. Otherwise control falls through and a new window is
				// created, leaving the found one open.
				if ((existingWin.Win as ChartWindow).ChartTimeframeID == TimeframeID &&
						((existingWin.Win as ChartWindow).ShowExtendedHours == ExtendedHours || (extHoursIncludeDefault && (existingWin.Win as ChartWindow).ShowExtendedHours == PRIRONOR.Shared.ChartExtendedHoursDisplay.None)) &&
						(existingWin.Win as ChartWindow).StrSymbol == Symbol && PRIRONOR.Shared.MTChartUtil.GetFreqType((existingWin.Win as ChartWindow).ChartType) == freqType)
				{
					// Restore and bring-to-front run through the window's own synchronization
					// context; true is returned without waiting for the posted work.
					existingWin.Context.Post((object a) =>
					{
						if (existingWin.Win.WindowState == System.Windows.Forms.FormWindowState.Minimized)
						{
							existingWin.Win.WindowState = System.Windows.Forms.FormWindowState.Normal;
						}
						existingWin.Win.BringToFront(true);
						MTSettings.ShowWindowLocator(existingWin.Win);
					}, null);
					return true;
				}
			}

			MTLayoutChart storedParams = null;

			MTLayoutChart explicitStored = null;
			// An explicit stored ID opens directly when its frequency type, timeframe and extended
			// hours match; its symbol is not checked. On a mismatch it becomes the base for the
			// layout built below.
			if (storedID != null && !storedID.Contains("SymbolLink") && MTSettings.StoredWindows.ContainsKey(storedID))
			{
				storedParams = (MTSettings.StoredWindows[storedID].DeepClone() as MTLayoutChart);
				if (storedParams != null && PRIRONOR.Shared.MTChartUtil.GetFreqType(storedParams.ChartType) == freqType && storedParams.ChartTimeframeID == TimeframeID && (IsHist ? true : storedParams.ShowExtendedHours == ExtendedHours || (extHoursIncludeDefault && storedParams.ShowExtendedHours == PRIRONOR.Shared.ChartExtendedHoursDisplay.None)))
					return MTContentWindow.CreateInThread(type, null, true, null, storedParams, false, true, false);
				else
					explicitStored = storedParams;
			}

			// Second search: the first stored chart layout of this type and symbol whose frequency
			// type, timeframe and extended hours match. A hit is opened unchanged.
			MTLayoutChart storedParams2 = (MTLayoutChart)MTSettings.StoredWindows.Values.FirstOrDefault((PRIRONOR.Config.MTLayoutBase X) =>
																							X.ClassType == strType && X.StrSymbol == Symbol &&
																							X is MTLayoutChart &&
																							PRIRONOR.Shared.MTChartUtil.GetFreqType((X as MTLayoutChart).ChartType) == freqType &&
																							(X as MTLayoutChart).ChartTimeframeID == TimeframeID &&
																							(IsHist ? true : ((X as MTLayoutChart).ShowExtendedHours == ExtendedHours || (extHoursIncludeDefault && (X as MTLayoutChart).ShowExtendedHours == PRIRONOR.Shared.ChartExtendedHoursDisplay.None))));
			if (storedParams2 == null)
			{
				MTLayoutChart defaultDefaultWindowLayout = null;
				// With no explicit stored layout, the type's default is used. A missing default,
				// or one whose period unit is not Unknown, gets an Average/Unknown period of 2
				// years (historical) or 5 days.
				if (explicitStored == null)
				{
					bool useOldDefault = false;
					string defaultWindowsID = MTContentWindow.GenerateDefaultStoredID(type);
					defaultDefaultWindowLayout = (MTSettings.StoredWindows[defaultWindowsID].DeepClone() as MTLayoutChart);
					if (defaultDefaultWindowLayout == null)
					{
						defaultDefaultWindowLayout = new MTLayoutChart();
						useOldDefault = true;
					}
					if (useOldDefault || defaultDefaultWindowLayout.ChartPeriod.Unit != PRIRONOR.Shared.ChartPeriod.PeriodUnit.Unknown)
					{
						if (IsHist)
						{
							defaultDefaultWindowLayout.ChartPeriod = new PRIRONOR.Shared.ChartPeriod(PRIRONOR.Shared.ChartPeriod.PeriodCategory.Average, PRIRONOR.Shared.ChartPeriod.PeriodUnit.Unknown);
							defaultDefaultWindowLayout.ChartPeriod.YearsValue = 2;
						}
						else
						{
							defaultDefaultWindowLayout.ChartPeriod = new PRIRONOR.Shared.ChartPeriod(PRIRONOR.Shared.ChartPeriod.PeriodCategory.Average, PRIRONOR.Shared.ChartPeriod.PeriodUnit.Unknown);
							defaultDefaultWindowLayout.ChartPeriod.DaysValue = 5;
						}
					}
				}
				else
					defaultDefaultWindowLayout = explicitStored;
				// Whatever the base, the requested symbol, chart type, timeframe and extended
				// hours override it. Symbol linking is set to None, an empty frequency list fills
				// a null one, and the window manager supplies the next instance ID.
				defaultDefaultWindowLayout.Symbol = new MTSymbol(Symbol);
				defaultDefaultWindowLayout.SymbolLinkColor = PRIRONOR.Util.MTLinkColor.None;
				defaultDefaultWindowLayout.ChartType = chartType;
				if (defaultDefaultWindowLayout.ChartFreq == null)
					defaultDefaultWindowLayout.ChartFreq = new List<PRIRONOR.Shared.ChartFrequency>();
				defaultDefaultWindowLayout.ChartTimeframeID = TimeframeID;
				defaultDefaultWindowLayout.ShowExtendedHours = extHoursIncludeDefault ? PRIRONOR.Shared.ChartExtendedHoursDisplay.None : ExtendedHours;
				defaultDefaultWindowLayout.InstanceID = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.GetRegWindowsNextInstance(type, Symbol);
				storedParams2 = defaultDefaultWindowLayout;
			}
			if (storedParams2 != null)
				return MTContentWindow.CreateInThread(type, null, true, null, storedParams2, false, true, false);
			else
				return false;
		}

		/// <summary>
		/// Waits for indicator initialization, then under ChartWindowLock clears the list and
		/// rebuilds it from the records. It returns false only for null input, after the clear, and
		/// true otherwise, including when exceptions were caught. Counting starts only after the
		/// intraday/historical filter, and records beyond the account limit are skipped. Example:
		/// limit 2 with four eligible records loads the first two.
		/// </summary>
		private bool SetIndParams(List<PRIRONOR.Charting.CIndXML> storedParams)
		{
			MTSettings.CurrentApp.InitIndicatorsWait(3000);
			try
			{
				lock (ChartWindowLock)
				{
					if (chartIndicators == null)
						chartIndicators = new List<PRIRONOR.Charting.ChartIndicator>();
					else
					{
						chartIndicators.Clear();
					}
					if (storedParams == null)
						return false;

					int maxParams = MTSettings.ACCOUNT_RestrictIndicators ? MTSettings.ACCOUNT_RestrictNumIndicators : int.MaxValue;
					int curLoadedInds = 0;
					foreach (PRIRONOR.Charting.CIndXML indXML in storedParams)
					{
						// Records without an indicator type are skipped and do not count toward
						// the limit.
						if (indXML.IndType == null) continue;
						try
						{
							// Intraday-only indicators load only into intraday windows and
							// historical-only ones only into historical windows. Any other value
							// loads in both.
							switch (PRIRONOR.Charting.Indicator.GetHistOrIntraday(indXML.IndType))
							{
								case PRIRONOR.Charting.IndicatorHistOrIntraday.Intraday:
									if (!Intraday) continue;
									break;
								case PRIRONOR.Charting.IndicatorHistOrIntraday.Historical:
									if (!Historical) continue;
									break;
							}
							++curLoadedInds;
							if (curLoadedInds > maxParams)
								continue;
							PRIRONOR.Charting.ChartIndicator newInd = new PRIRONOR.Charting.ChartIndicator(indXML.IndType, indXML.ForChart, Intraday);
							// The Unsynced flag is added only on top of Linked; an unsynced record
							// that is not linked gets neither flag.
							if (indXML.LinkedToNext)
							{
								newInd.LinkedToNext |= PRIRONOR.Charting.ChartIndicator.IndLinkType.Linked;
								if (indXML.LinkedUnsynched)
									newInd.LinkedToNext |= PRIRONOR.Charting.ChartIndicator.IndLinkType.Unsynced;
							}
							newInd.InstanceID = indXML.InstanceID;
							newInd.RestoreParamsFromXML(indXML.ParamValues, false, Symbol.Symbol);

							chartIndicators.Add(newInd);
						}
						catch (Exception ex)
						{
							// A record that fails to build is logged and skipped; the loop carries
							// on with the next record.
							PRIRONOR.Util.MTErrorObj.Actions actions = PRIRONOR.Util.MTErrorObj.Actions.Log;
							if (!IsClosed && !IsDisposed)
								actions |= PRIRONOR.Util.MTErrorObj.Actions.Log;
							PRIRONOR.Util.MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.High, actions, null, null, ex, null);
						}
						if (curLoadedInds > maxParams)
							MTSettings.ACCOUNT_AccessPrompt(this, PRIRONOR.Util.ServerShared.LoginFlags.CHART_USE_INDICATORS, curLoadedInds, null, false, true);
					}
				}
			}
			catch (Exception ex)
			{
				PRIRONOR.Util.MTErrorObj.Actions actions = PRIRONOR.Util.MTErrorObj.Actions.Log;
				// The outer handler also shows the error to the user while the window is neither
				// closed nor disposed.
				if (!IsClosed && !IsDisposed)
					actions |= PRIRONOR.Util.MTErrorObj.Actions.Log | PRIRONOR.Util.MTErrorObj.Actions.ShowToUser;
				PRIRONOR.Util.MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.High, actions, null, null, ex, null);
			}
			return true;
		}
		private List<PRIRONOR.Charting.CIndXML> GetIndParamsStore()
		{
			return GetIndParamsStore(chartIndicators);
		}

		/// <summary>
		/// Always returns a list, which is empty for null input. The indicators are first copied
		/// into a new list and the conversion walks that copy. If copying throws, one retry is
		/// made; if the retry also throws, the error is logged and the empty list is returned.
		/// </summary>
		public static List<PRIRONOR.Charting.CIndXML> GetIndParamsStore(List<PRIRONOR.Charting.ChartIndicator> chartInd)
		{
			List<PRIRONOR.Charting.CIndXML> result = null;
			result = new List<PRIRONOR.Charting.CIndXML>();
			if (chartInd != null)
			{
				List<PRIRONOR.Charting.ChartIndicator> useList = null;
				try
				{
					useList = new List<PRIRONOR.Charting.ChartIndicator>(chartInd);
				}
				catch (Exception)
				{
					try
					{
						useList = new List<PRIRONOR.Charting.ChartIndicator>(chartInd);
					}
					catch (Exception ex2)
					{
						System.Threading.Thread.Sleep(1);
						PRIRONOR.Util.MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.High, PRIRONOR.Util.MTErrorObj.Actions.Log | PRIRONOR.Util.MTErrorObj.Actions.Log, null, null, ex2, null);
					}
				}
				if (useList != null)
				{
					foreach (PRIRONOR.Charting.ChartIndicator i in useList)
					{
						result.Add(new PRIRONOR.Charting.CIndXML(i));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Collects the distinct uppercase symbols held in parameter 1 of compare-symbol
		/// indicators. Example: "abc" on one indicator and "ABC" on another yield a single "ABC".
		/// Blank values are skipped.
		/// </summary>
		public System.Collections.Generic.List<System.String> GetChartIndSymbols()
		{
			System.Collections.Generic.List<System.String> icxSymList = new System.Collections.Generic.List<System.String>();
			if(this.chartIndicators != null)
			{
				foreach(PRIRONOR.Charting.ChartIndicator thisInd in this.chartIndicators)
				{
					if (!(thisInd.Indicator is PRIRONOR.Charting.Ind_CompareSymbol)) continue;
					string indSym = (thisInd.ParamValues[1].StringValue??"").ToUpper();
					if (!System.String.IsNullOrWhiteSpace(indSym) && !icxSymList.Contains(indSym))
					{
						// The length check runs after the duplicate check, so an over-long symbol
						// that equals one already collected is left on its indicator.
						if (indSym.Length > 40)
							thisInd.ParamValues[1].StringValue = null;	//clear the sym if over 40 characters. This removes it permanently from the chart's indicator list
						else
						icxSymList.Add(indSym.ToUpper());
					}								
				}
			}
			return icxSymList;
		}

        /// <summary>
        /// Do backfill, given current value of backfill source
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ribBtBackfill_Click(object sender, EventArgs e)
		{
			Backfill();
		}

		/// <summary>
		/// For backfills, get symbol to backfill as (from user prompt), then do backfill given current backfill source, for the requested symbol
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void BackfillAs_Click(object sender, EventArgs e)
		{
			// The default source is chosen by window kind. "SMART" is resolved through
			// GetBFSource, and a null result cancels. The pointer position is captured here,
			// before any prompt opens.
			string symbol = StrSymbol;
			System.Drawing.Point mousePos = System.Windows.Forms.Cursor.Position;
			string sourceID = Historical ? MTSettings.DefaultHistBackfillSourceID : MTSettings.DefaultBackfillSourceID;
			PRIRONOR.Shared.StreamerSymbolSubType backfillType = MTSettings.DefaultBackfillType;
			if (sourceID == "SMART")
			{
				sourceID = GetBFSource(sourceID, Historical ? PRIRONOR.Shared.StreamerSymbolSubType.CHART_HIST_Years : backfillType, symbol, null, true);
				if (sourceID == null)
					return;
			}

			// Runs once the user supplies a symbol; a blank answer cancels. The chart's own symbol
			// is backfilled as symbolAs, using the default backfill type for intraday windows and
			// years for the rest.
			Action<string> gotBackfillAs = new Action<string>((string symbolAs) =>
			{
				//get the new symbol
				if (string.IsNullOrWhiteSpace(symbolAs))
					return; //stopped it
				Backfill(sourceID, Intraday ? backfillType : PRIRONOR.Shared.StreamerSymbolSubType.CHART_HIST_Years, symbol, symbolAs);
			});
			BackfillAsSelector.ShowBackfillAs(this, sourceID, symbol, gotBackfillAs, mousePos);
		}
		/// <summary>
		/// Same as Backfill, but this prompts you for the source selector before creating a new chart window for the given incoming symbol
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void BackfillUsing_Click(object sender, EventArgs e)
		{
			this.Cursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);
			// Maps the selector's flags to a backfill type, with Hist taking priority over tick
			// and minute data used when neither is set. A blank source cancels.
			Action<string, bool, bool> processSource = new Action<string, bool, bool>((string source, bool tick, bool Hist) =>
			{
				if (string.IsNullOrWhiteSpace(source))
					return;
				PRIRONOR.Shared.StreamerSymbolSubType useType = PRIRONOR.Shared.StreamerSymbolSubType.CHART_INTRADAY_MIN;
				if (Hist)
					useType = PRIRONOR.Shared.StreamerSymbolSubType.CHART_HIST_Years;
				else if (tick)
					useType = PRIRONOR.Shared.StreamerSymbolSubType.CHART_INTRADAY_TICK;
				Backfill(source, useType, null);
			});
			System.Drawing.Point mousePos = System.Windows.Forms.Cursor.Position;
			// The selector opens 50 pixels left of and 100 pixels above the pointer; the same
			// offset is used when changing the default source below.
			mousePos.X -= 50;
			mousePos.Y -= 100;
			BFSourceSelector.GetBFSource(this, null, mousePos, true, processSource, Historical);
		}
		/// <summary>
		/// Get a new default backfill source, and use that to backfill the chart
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void BackfillChangeDefault_Click(object sender, EventArgs e)
		{
			this.Cursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);
			System.Drawing.Point mousePos = System.Windows.Forms.Cursor.Position;
			mousePos.X -= 50;
			mousePos.Y -= 100;
			// Passes Historical so the selector changes the default source for this window's kind.
			BFSourceSelector.ChangeDefaultBFSource(this, mousePos, Historical);
		}
	}
}
