/*
 * Builds and handles the chart window's ribbon controls for extended-hours display, timeframe,
 * period, chart type and frequency. The Populate methods rebuild dropdown lists and put on each
 * item a Tag holding the value it selects. The click handlers read that Tag back, store it in the
 * window's chart settings and reload through LoadAndSetupCharts, often via UIPost. Timeframe state
 * is shared through ChartTimeframeID and lastTimeFrameIsDefault: a blank ChartTimeframeID is shown
 * and populated as the symbol's own timeframe. Handler exceptions are caught and passed to MTError
 * rather than thrown.
 */
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		#region Form operations

		/// <summary>
		/// Lists a Default entry and then one entry per extended-hours value, selecting the one
		/// that matches _showExtendedHours. The Default entry's text and tooltip are rewritten to
		/// name the app-wide setting, e.g. "Default (X)" when MTSettings.CHART_ShowExtendedHours is
		/// the value whose label is X.
		/// </summary>
		private void PopulateRibExtendedHours()
		{
			if (IsClosed || IsDisposed) return;

			RibbonButton button = null;
			// Stays -1 when _showExtendedHours matches no added item, so the dropdown ends up with
			// nothing selected.
			int selectedIndex = -1;
			int defaultIndex = -1;
			ChartExtendedHoursDisplay defaultExtHours = MTSettings.CHART_ShowExtendedHours;

			try
			{
				ribExtendedHours.Items.Clear();

				button = new RibbonButton()
				{
					Name = ChartExtendedHoursDisplay.Default.ToString(),
					Text = "Default",
					Tag = ChartExtendedHoursDisplay.Default,
					SelectableInListItem = false
				};
				// Kept so the loop can relabel the Default entry once it reaches the value held in
				// the app-wide setting.
				defaultIndex = ribExtendedHours.Items.Add(button);
				if (_showExtendedHours == ChartExtendedHoursDisplay.Default) { selectedIndex = defaultIndex; }

				// Walks every integer value from Default + 1 up to and including 7, casting each
				// to the enum.
				for (ChartExtendedHoursDisplay exthours = ChartExtendedHoursDisplay.Default + 1; (int)exthours <= 7; exthours++)
				{
					button = new RibbonButton()
					{
						Name = exthours.ToString(),
						Tag = exthours,
						SelectableInListItem = false
					};
					button.Text = EnumUtil.GetEnumString(exthours);
					button.ToolTip = EnumUtil.GetEnumLongDescription(exthours);
					int index = ribExtendedHours.Items.Add(button);
					if (_showExtendedHours == exthours) { selectedIndex = index; }

					if (defaultExtHours == exthours)
					{
						((RibbonButton)ribExtendedHours.Items[defaultIndex]).Text = string.Format("Default ({0})", button.Text);
						ribExtendedHours.Items[defaultIndex].ToolTip = string.Format("Default ({0})", button.ToolTip);
					}
				}

				ribExtendedHours.SelectedIndex = selectedIndex;

				// The grip handle is shown only when the list is longer than the dropdown can show
				// at once.
				ribExtendedHours.GripHandleVisible = (ribExtendedHours.Items.Count > ribExtendedHours.MaxDropDownItems);
			}
			catch (System.Exception exc)
			{
				MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed) Actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions, null, null, exc);
			}
		}

		/// <summary>
		/// Builds the timeframe dropdown in this order: a label for the current timeframe; when the
		/// chart differs from the symbol's timeframe, reset and set-symbol-default buttons and a
		/// separator; app timeframes in the symbol's group; a submenu of the rest; then valid user
		/// timeframes. All toggles share one ToggleGroupName.
		/// </summary>
		private void PopulateRibTimeframes()
		{
			if (IsClosed || IsDisposed) return;

			try
			{
				ribTimeframe.Items.Clear();

				string symbolTimeframeID = null;
				string groupName = ChartTimeframeID;
				string selectedGroup = null;

				if (ChartData != null && ChartData.Symbol != null)
				{
					symbolTimeframeID = ChartData.Symbol.TimeFrameID;
				}

				// GetTimeFrameOrDefault gives a timeframe even when the symbol or its ID is
				// missing; its Group decides which app timeframes stay at the top level.
				TimeFrame symbolTimeframe = MTUtil.GetTimeFrameOrDefault(symbolTimeframeID);
				selectedGroup = symbolTimeframe.Group;

				// A blank chart timeframe means the chart follows the symbol, so groupName becomes
				// the symbol's ID and the check below adds no reset buttons.
				if (string.IsNullOrWhiteSpace(groupName)) groupName = symbolTimeframeID;

				// Add a non-interactive label for the selected timeframe at the top
				ribTimeframe.Items.Add(new RibbonLabel(string.Format("{0}: {1}",
					MTTranslate.Main.GetMiscString("CURRENTTIMEFRAME", "Current Timeframe", true),
					MTUtil.GetTimeFrameOrDefault(groupName).Name)));

				// Reached only when the chart's timeframe differs from the symbol's.
				if (groupName != symbolTimeframeID)
				{
					var defaultButton = new RibbonButton()
					{
						Name = "ResetToDefault",
						Text = string.Format("Reset to Default: {0}", symbolTimeframe.Name),
						Tag = symbolTimeframe.ID,
						SelectableInListItem = false,
						CanBeAddedToQat = false
					};
					defaultButton.Click += new EventHandler(RibTimeframe_Click);
					ribTimeframe.Items.Add(defaultButton);

					// groupName can still be blank here when both IDs are blank but unequal, such
					// as "" and null; no button is added then.
					if (!string.IsNullOrWhiteSpace(groupName))
					{
						var symbolDefaultButton = new RibbonButton()
						{
							Name = "SetSymbolDefault",
							Text = string.Format("{0}: {1}",
								MTTranslate.Main.GetMiscString("SETSYMBOLDEFAULT", "Set Symbol Default", true),
								MTUtil.GetTimeFrameOrDefault(groupName).Name),
							Tag = groupName,
							SelectableInListItem = false,
							CanBeAddedToQat = false
						};
						// Wired to a separate handler that writes the chosen timeframe onto the
						// symbol rather than onto this chart.
						symbolDefaultButton.Click += new EventHandler(RibTimeframe_SymbolDefaultClick);
						ribTimeframe.Items.Add(symbolDefaultButton);
					}

					ribTimeframe.Items.Add(new RibbonSeparator());
				}

				List<RibbonToggleButton> otherItems = new List<RibbonToggleButton>();
				int count = 0;

				count = MTSettings.CurrentApp.TimeFrames.Count;
				for (int i = 0; i < count; i++)
				{
					TimeFrame tm = MTSettings.CurrentApp.TimeFrames[i];

					if (tm.InternalOnly) continue;

					RibbonToggleButton button = new RibbonToggleButton()
					{
						Name = tm.ID,
						Text = tm.Name,
						Tag = tm.ID,
						SelectableInListItem = false,
						CanDepress = true,
						ToggleGroupName = "Timeframes",
						CanBeAddedToQat = false
					};

					button.Click += new EventHandler(RibTimeframe_Click);
					// Pressed only for the entry whose ID equals the chart's timeframe, or the
					// symbol's when the chart has none.
					button.Pressed = (tm.ID == groupName);

					// Timeframes outside the symbol's group go into the "Other Timeframes" submenu
					// added after the loop.
					if (tm.Group == selectedGroup)
						ribTimeframe.Items.Add(button);
					else
						otherItems.Add(button);
				}

				if (otherItems.Count > 0)
				{
					ribTimeframe.Items.Add(new RibbonSeparator());

					var subMenu = new RibbonMenu();
					subMenu.Text = MTTranslate.Main.GetMiscString("OTHERTIMEFRAMES", "Other Timeframes", true);
					subMenu.Items.AddRange(otherItems);
					ribTimeframe.Items.Add(subMenu);
				}

				count = MTSettings.UserTimeFrames.Count;

				if (count > 0)
				{
					ribTimeframe.Items.Add(new RibbonSeparator());
				}

				for (int i = 0; i < count; i++)
				{
					TimeFrame tm = MTSettings.UserTimeFrames[i];

					// Invalid user timeframes get no button.
					if (!tm.IsValid) continue;

					RibbonToggleButton button = new RibbonToggleButton()
					{
						Name = tm.ID,
						Text = tm.Name,
						Tag = tm.ID,
						SelectableInListItem = false,
						CanDepress = true,
						ToggleGroupName = "Timeframes",
						CanBeAddedToQat = false
					};

					button.Click += new EventHandler(RibTimeframe_Click);
					button.Pressed = (tm.ID == groupName);

					int index = ribTimeframe.Items.Add(button);
				}

				ribTimeframe.GripHandleVisible = (ribTimeframe.Items.Count > ribTimeframe.MaxDropDownItems);
			}
			catch (System.Exception exc)
			{
				MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed) Actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions, null, null, exc);
			}
		}

		/// <summary>
		/// Uses the default backfill source; the default backfill type is passed only for intraday
		/// charts, otherwise NONE.
		/// </summary>
		protected virtual void Backfill()
		{
			Backfill(MTSettings.DefaultBackfillSourceID, Intraday ? MTSettings.DefaultBackfillType : StreamerSymbolSubType.NONE, null, null, false);
		}

		/// <summary>
		/// Sets the ribbon caption to the timeframe's name, falling back to the raw ID or to
		/// ChartData.TimeframeIDDisplay. It also records lastTimeFrameIsDefault for
		/// ChartData_TimeframeIDChanged.
		/// </summary>
		private void UpdateRibTimeframe()
		{
			string displayString = ChartTimeframeID;

			if (ChartData != null && ChartData.Symbol != null)
			{
				// Compared before any display fallback, so it reflects the stored ChartTimeframeID
				// itself.
				lastTimeFrameIsDefault = ChartTimeframeID == ChartData.Symbol.TimeFrameID;

				if (string.IsNullOrWhiteSpace(displayString))
				{
					displayString = ChartData.TimeframeIDDisplay;
				}
			}

			// GetTimeFrame may return null; the raw string is then kept as the display text.
			TimeFrame tf = MTUtil.GetTimeFrame(displayString);
			if (tf != null) displayString = tf.Name;
			if (displayString == null) displayString = "";

			// Names longer than 21 characters are cut to 18 plus "...", e.g. a 25-character name
			// becomes 21 characters.
			if (displayString.Length > 21)
			{
				displayString = string.Format("{0}...", displayString.Substring(0, 18));
			}

			ribTimeframe.Text = string.Format("{0}: {1}", LABEL_Timeframe, displayString);
		}

		/// <summary>
		/// When the data's timeframe changes, the chart adopts the symbol's new timeframe only if
		/// the last caption update found it on the symbol's timeframe; an override is kept.
		/// </summary>
		private void ChartData_TimeframeIDChanged(object sender, EventArgs e)
		{
			if (IsClosed) return;

			// Cleared at once, before the posted reload runs on the UI thread.
			if (Charts != null) Charts.NewYAxisLabelWidth = 0;

			UIPost(delegate
			{
				try
				{
					if (lastTimeFrameIsDefault && ChartData != null && ChartData.Symbol != null)
					{
						ChartTimeframeID = ChartData.Symbol.TimeFrameID;
						LoadAndSetupCharts(true);
						UpdateRibTimeframe();
					}
				}
				catch (System.Exception exc)
				{
					MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
					if (!IsClosed && !IsDisposed) Actions |= MTErrorObj.Actions.Log;
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions, null, null, exc);
				}
			}, null, MTErrorObj.Actions.Log);
		}

		/// <summary>
		/// Shared by the timeframe toggles and the reset button. Choosing the symbol's own
		/// timeframe stores null, so the chart goes back to following the symbol. The finally block
		/// refreshes the caption on every path, early returns included.
		/// </summary>
		private void RibTimeframe_Click(object sender, EventArgs e)
		{
			try
			{
				RibbonItem button = sender as RibbonItem;
				if (button == null) return;

				string tag = button.Tag as string;
				if (String.IsNullOrWhiteSpace(tag)) return;

				if (button is RibbonToggleButton) (button as RibbonToggleButton).Pressed = true;

				if (ChartData != null && ChartData.Symbol != null)
				{
					if (tag == ChartData.Symbol.TimeFrameID)
					{
						tag = null;
					}
				}

				ChartTimeframeID = tag;

				if (Charts != null)
				{
					// Set to -999 before a full reload, as SetPeriod and
					// RibTimeframe_SymbolDefaultClick also do.
					SaveChartXMin = -999;
					LoadAndSetupCharts(true);
				}
			}
			catch (System.Exception exc)
			{
				MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed) Actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions, null, null, exc);
			}
			finally
			{
				UpdateRibTimeframe();
			}
		}

		/// <summary>
		/// Writes the tag into the symbol's TimeFrameID, not ChartTimeframeID, and reloads only
		/// when a symbol and charts exist.
		/// </summary>
		private void RibTimeframe_SymbolDefaultClick(object sender, EventArgs e)
		{
			try
			{
				RibbonItem button = sender as RibbonItem;
				if (button == null) return;

				string tag = button.Tag as string;
				if (String.IsNullOrWhiteSpace(tag)) return;

				if (ChartData != null && ChartData.Symbol != null)
				{
					ChartData.Symbol.TimeFrameID = tag;

					if (Charts != null)
					{
						SaveChartXMin = -999;
						LoadAndSetupCharts(true);
					}
				}
			}
			catch (System.Exception exc)
			{
				MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed) Actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions, null, null, exc);
			}
			finally
			{
				UpdateRibTimeframe();
			}
		}

		/// <summary>
		/// Accepts ribbon items or WinForms menu items. A Custom period opens ShowCustPeriod
		/// without pressing the toggle; an unchanged period presses the toggle but skips SetPeriod.
		/// </summary>
		private void RibPeriod_Click(object sender, EventArgs e)
		{
			try
			{
				// Declared dynamic so the Tag and Pressed code below works for either sender type.
				dynamic btn = sender as RibbonItem;
				if (btn == null)
				{
					btn = sender as System.Windows.Forms.ToolStripMenuItem;
					if (btn == null) return;
				}

				ChartPeriod newValue = btn.Tag as ChartPeriod;

				if (newValue.PeriodType == ChartPeriod.PeriodCategory.Custom)
				{
					ShowCustPeriod();
					return;
				}

				if (btn is RibbonToggleButton) (btn as RibbonToggleButton).Pressed = true;

				if (ChartPeriod == newValue) return;

				SetPeriod(newValue);
			}
			catch (System.Exception exc)
			{
				MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed) Actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions, null, null, exc);
			}
		}

		/// <summary>
		/// Maps each known string tag to its chart-type flag, taken from the toggle's pressed
		/// state. An unknown tag changes no flag, but the ribbon is still refreshed and charts
		/// reloaded.
		/// </summary>
		private void RibChartTypeSecondary_Click(object sender, EventArgs e)
		{
			RibbonToggleButton ribbut = sender as RibbonToggleButton;

			if (ribbut == null) return;

			if (ribbut.Tag is string)
			{
				switch ((string)ribbut.Tag)
				{
					case "HLCONLY":
						ChartTypeHLCOnly = ribbut.Pressed;
						break;

					case "HA":
						ChartTypeHA = ribbut.Pressed;
						break;

					case "HOLLOW":
						ChartTypeHollow = ribbut.Pressed;
						break;

					case "SC":
						ChartTypeSC = ribbut.Pressed;
						break;

					case "LC":
						ChartTypeLC = ribbut.Pressed;
						break;

					case "HL":
						ChartTypeHL = ribbut.Pressed;
						break;

					case "MIDPOINT":
						ChartTypeMIDPOINT = ribbut.Pressed;
						break;
				}
			}

			UpdateRibChartType();

			UIPost(delegate
			{
				LoadAndSetupCharts(true);
			}, null, MTErrorObj.Actions.Log);
		}

		/// <summary>
		/// Switches the main chart type and decides whether a full recalculation is needed before
		/// the posted reload.
		/// </summary>
		private void RibChartType_Click(object sender, EventArgs e)
		{
			try
			{
				RibbonItem button = sender as RibbonItem;
				if (button == null || !(button.Tag is MTChartType)) return;

				MTChartType ChartType = (MTChartType)button.Tag;
				if (this.ChartType == ChartType) return;

				// Stays true for any transition not listed below. Moving between the paired
				// variants (HLC-only and HLC of the same scale, hollow and solid of the same
				// scale) sets it false. For example, HLCStandard to HLCOnlyStandard gives false,
				// while HLCStandard to HLCLogarithmic gives true.
				bool RecalcCharts = true;
				switch (this.ChartType)
				{
					case MTChartType.HLCOnlyStandard:
						RecalcCharts = (ChartType != MTChartType.HLCStandard);
						break;
					case MTChartType.HLCStandard:
						RecalcCharts = (ChartType != MTChartType.HLCOnlyStandard);
						break;
					case MTChartType.HLCOnlyLogarithmic:
						RecalcCharts = (ChartType != MTChartType.HLCLogarithmic);
						break;
					case MTChartType.HLCLogarithmic:
						RecalcCharts = (ChartType != MTChartType.HLCOnlyLogarithmic);
						break;
					case MTChartType.HLCOnlyCandlestick:
						RecalcCharts = (ChartType != MTChartType.HLCCandlestick);
						break;
					case MTChartType.HLCCandlestick:
						RecalcCharts = (ChartType != MTChartType.HLCOnlyCandlestick);
						break;
					case MTChartType.StandardHollow:
						RecalcCharts = (ChartType != MTChartType.StandardSolid);
						break;
					case MTChartType.StandardSolid:
						RecalcCharts = (ChartType != MTChartType.StandardHollow);
						break;
					case MTChartType.LogarithmicHollow:
						RecalcCharts = (ChartType != MTChartType.LogarithmicSolid);
						break;
					case MTChartType.LogarithmicSolid:
						RecalcCharts = (ChartType != MTChartType.LogarithmicHollow);
						break;
				}

				this.ChartType = ChartType;

				UpdateRibChartType();
				// The frequency ribbon is refreshed too, since it follows the chart type.
				UpdateRibChartFreq();

				UIPost(delegate
				{
					// The Y-axis label width is reset only when recalculating.
					if (RecalcCharts && Charts != null) Charts.NewYAxisLabelWidth = 0;
					LoadAndSetupCharts(RecalcCharts);
				}, null, MTErrorObj.Actions.Log);
			}
			catch (System.Exception exc)
			{
				MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed) Actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions, null, null, exc);
			}
		}

		/// <summary>
		/// Presses the toggle before comparing. An unchanged frequency returns at once, and a Value
		/// of 0 opens ShowCustFrequency instead of applying it.
		/// </summary>
		private void RibFreq_Click(object sender, EventArgs e)
		{
			try
			{
				RibbonItem button = sender as RibbonItem;
				if (button == null || !(button.Tag is ChartFrequency)) return;

				if (button is RibbonToggleButton) (button as RibbonToggleButton).Pressed = true;

				ChartFrequency newvalue = (ChartFrequency)button.Tag;

				if (ChartFreq == newvalue) return;

				if (newvalue.Value == 0)
				{
					ShowCustFrequency();
					return;
				}

				SetFrequency(newvalue);
			}
			catch (System.Exception exc)
			{
				MTErrorObj.Actions Actions = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed) Actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions, null, null, exc);
			}
		}

		/// <summary>
		/// Ignores null. It resets SaveChartXMin, stores the period and reloads without
		/// recalculation, then copies the ribbon text into the tooltip.
		/// </summary>
		private void SetPeriod(ChartPeriod value)
		{
			if (value == null) return;

			SaveChartXMin = -999;
			ChartPeriod = value;

			LoadAndSetupCharts(false);
			ribPeriod.ToolTip = ribPeriod.Text;
		}
		#endregion
	}
}
