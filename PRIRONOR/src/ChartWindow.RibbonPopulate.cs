/*
 * Handles double-clicks on chart panes and rebuilds the ribbon dropdowns for chart type,
 * frequency, period and colour sets. Each populate method first returns if the window is closed or
 * disposed, then clears its ribbon item and adds fresh toggle buttons. While adding them it
 * presses the button whose tag matches the window's current ChartType, ChartFreq, ChartPeriod or
 * ColorSetID, and chooses entries by the Historical flag. A grip handle is shown only when the
 * item count exceeds the dropdown's MaxDropDownItems. Exceptions are logged, and they are also
 * shown to the user while the window is still open. The colour list subscribes to settings changes
 * and rebuilds itself through a delayed action on the window's sync context.
 */
using Steema.TeeChart.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Linq;
using C1.Win.C1Command;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using C1.Win.C1List;
using C1.Win.C1FlexGrid;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using C1.Win.C1Themes;
using Microsoft.Win32;
using WebSocketSharp;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using MTShared = PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.Trading;

namespace PRIRONOR {
    public partial class ChartWindow {
        #region advOrder
        /// <summary>
        /// Double-click on a chart pane opens an indicator editor. An editor that is already open
        /// (indHost set) blocks a second one.
        /// </summary>
        private void SeparateChart_MouseDoubleClick(object sender, MouseEventArgs e) {
            if (indHost != null) return; // we are already editing

            // Elapsed ticks since LastMouseDown[0] are compared with the system double-click
            // interval in ticks. For example, 500 ms times 10,000 ticks per ms gives 5,000,000
            // ticks; anything older is ignored.
            if (DateTime.Now.Ticks - LastMouseDown[0] > SystemInformation.DoubleClickTime * TimeSpan.TicksPerMillisecond)
                return; // special case when charts get shown and the mouse is exactly above UpOrderMarker

            // just to make sure that the doubleclick actually hit the clicked legend
            ChartIndicator ind = IndLegendClicked(sender as TChart, e.Location);

            // When the setting is DoubleClick and IndLegendClicked found no legend at the click
            // point, the indicator comes from the hover-tracked indices instead.
            // MouseOverLegendChartNum must be above -100, MouseOverLegend must be zero or more,
            // and Charts must exist.
            if (MTSettings.CHART_IndEditAction == IndicatorEditHandling.DoubleClick && ind == null) {
                if (MouseOverLegendChartNum > -100
                    && MouseOverLegend >= 0
                    && Charts != null) {

                    // The hover indices are used directly as positions into Charts and that
                    // chart's Indicators list, so they must match the current chart layout.
                    var indInEdit = Charts[MouseOverLegendChartNum].Indicators[MouseOverLegend];
                    if (indInEdit != null) {
                        if (indHost != null) {
                            indHost.Focus();
                            return;
                        }

                        // The editor opens at the mouse position, and the return skips the general
                        // indicator dialog below.
                        IndEdit(indInEdit, e.X, e.Y);
                        return;


                    }
                }
            }


            // In every other case, including a legend hit from IndLegendClicked, EditIndicators is
            // posted to the UI context instead of being run inline. Failures are only logged.
            UIPost(new SendOrPostCallback(a => {
                EditIndicators();
            }), null, MTErrorObj.Actions.Log);
        }
        #endregion

        #region ribbon menus
        /// <summary>
        /// Rebuilds the chart-type dropdown in two blocks: the display option toggles first, then
        /// one button per chart type. The chart-type buttons share one toggle group, so only one
        /// stays pressed. Each option toggle has its own group, so options can be combined.
        /// </summary>
        private void PopulateRibChartTypes() {
            try {
                if (IsClosed || IsDisposed) return;
                ribChartType.Items.Clear();


                // Each option toggle goes to RibChartTypeSecondary_Click, and its Tag string is
                // what tells the handler which option was clicked.
                this.ribButtonHA = new RibbonToggleButton() {
                    Name = "Heiken Ashi",
                    Text = "Heiken Ashi",
                    Tag = "HA",
                    SelectableInListItem = true,
                    CanDepress = true,
                    ToggleGroupName = "HA"
                };
                this.ribButtonHA.Click += new EventHandler(this.RibChartTypeSecondary_Click);
                this.ribChartType.Items.Add(this.ribButtonHA);

                this.ribButtonHollow = new RibbonToggleButton() {
                    Name = "Hollow Candles",
                    Text = "Hollow Candles",
                    Tag = "HOLLOW",
                    SelectableInListItem = true,
                    CanDepress = true,
                    ToggleGroupName = "HOLLOW"
                };
                this.ribButtonHollow.Click += new EventHandler(this.RibChartTypeSecondary_Click);
                this.ribChartType.Items.Add(this.ribButtonHollow);

                this.ribButtonSC = new RibbonToggleButton() {
                    Name = "Staircase",
                    Text = "Staircase",
                    Tag = "SC",
                    SelectableInListItem = true,
                    CanDepress = true,
                    ToggleGroupName = "SC"
                };
                this.ribButtonSC.Click += new EventHandler(this.RibChartTypeSecondary_Click);
                this.ribChartType.Items.Add(this.ribButtonSC);

                // Historical charts offer log scale and high/low options, while intraday charts
                // offer the bid/ask midpoint option instead.
                if (Historical) {
                    this.ribButtonLC = new RibbonToggleButton() {
                        Name = "Logarithmic",
                        Text = "Logarithmic Scale",
                        Tag = "LC",
                        SelectableInListItem = true,
                        CanDepress = true,
                        ToggleGroupName = "ChartTypeLog"
                    };
                    this.ribButtonLC.Click += new EventHandler(this.RibChartTypeSecondary_Click);
                    this.ribChartType.Items.Add(this.ribButtonLC);

                    this.ribButtonHL = new RibbonToggleButton() {
                        Name = "UseHighLow",
                        Text = "Use High/Low",
                        Tag = "HL",
                        SelectableInListItem = true,
                        CanDepress = true,
                        ToggleGroupName = "ChartTypeHighLow"
                    };
                    this.ribButtonHL.Click += new EventHandler(this.RibChartTypeSecondary_Click);
                    this.ribChartType.Items.Add(this.ribButtonHL);
                }
                else {
                    this.ribButtonMIDPOINT = new RibbonToggleButton() {
                        Name = "UseMidPoint",
                        Text = "Use Bid/Ask Midpoint",
                        ToolTip = "Use the Midpoint between Bid and Ask for charting instead of LAST.  For options for example",
                        Tag = "MIDPOINT",
                        SelectableInListItem = true,
                        CanDepress = true,
                        ToggleGroupName = "ChartTypeMidpoint"
                    };
                    this.ribButtonMIDPOINT.Click += new EventHandler(this.RibChartTypeSecondary_Click);
                    this.ribChartType.Items.Add(this.ribButtonMIDPOINT);
                }


                this.ribButtonHLCOnly = new RibbonToggleButton() {
                    Name = "HLCONLY",
                    Text = "Show HLC only",
                    Tag = "HLCONLY",
                    SelectableInListItem = true,
                    CanDepress = true,
                    ToggleGroupName = "HLCONLY"
                };
                this.ribButtonHLCOnly.Click += new EventHandler(this.RibChartTypeSecondary_Click);
                this.ribChartType.Items.Add(this.ribButtonHLCOnly);

                // Separates the option toggles from the chart-type list that follows.
                this.ribChartType.Items.Add(new RibbonSeparator());

                // This limit also decides, after the loop, whether the grip handle is shown.
                ribChartType.MaxDropDownItems = 40;

                // Seeding with HistChart1's frequency type means no separator is placed before the
                // first chart-type button.
                MTShared.MTChartFreqType lastFreqType = MTChartUtil.GetFreqType(MTShared.MTChartType.HistChart1);
                // Walks the MTChartType values in declared order, from HistChart1 up to but not
                // including MaxDef.
                for (MTChartType i = MTChartType.HistChart1; i < MTChartType.MaxDef; i++) {
                    // On historical charts these intraday bar and "full minus 1" types, and the
                    // tick types, which have no historical frequency, are skipped.
                    if (Historical) {
                        switch (i) {
                            case MTChartType.Tick_Candlestick:
                            case MTChartType.Tick_OHLC:
                            case MTChartType.HistChartFullMinus1:
                            case MTChartType.HistBar1:
                            case MTChartType.HistBar5:
                            case MTChartType.HistBar10:
                            case MTChartType.HistBar15:
                            case MTChartType.HistBar20:
                            case MTChartType.HistBar30:
                            case MTChartType.HistBar60:
                            case MTChartType.HistBarDay:
                            case MTChartType.HistBarWeek:
                                continue;
                        }
                    }

                    // A separator is inserted each time consecutive listed types change frequency
                    // type. Skipped types never update lastFreqType, so the comparison always uses
                    // the last type actually added.
                    if (lastFreqType != MTChartUtil.GetFreqType(i)) {
                        ribChartType.Items.Add(new RibbonSeparator());
                        lastFreqType = MTChartUtil.GetFreqType(i);
                    }

                    RibbonToggleButton but = new RibbonToggleButton() {
                        Name = i.ToString(), Text = MTChartUtil.GetChartTypeDisplayName(i),
                        Tag = i,
                        SelectableInListItem = false, CanDepress = true, ToggleGroupName = "ChartType",
                    };
                    but.Click += new EventHandler(this.RibChartType_Click);
                    int newIndex = ribChartType.Items.Add(but);
                    // Only the button matching the window's current ChartType starts pressed.
                    if (ChartType == i) {
                        but.Pressed = true;
                    }
                }
                // The grip handle appears only when the list, separators included, has more than
                // 40 items.
                ribChartType.GripHandleVisible = ribChartType.Items.Count > ribChartType.MaxDropDownItems;

                // Runs after all buttons exist, so UpdateRibChartType sees the complete list.
                UpdateRibChartType();
            } catch (Exception ex) {
                // Logging always happens; showing the error to the user is added only while the
                // window is still open.
                var xy = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) xy |= (MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser);
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, xy, null, null, ex);
            }
        }

        /// <summary>
        /// Rebuilds the frequency dropdown from the frequencies valid for the current ChartType and
        /// mode. The early return comes before BeginUpdate, so every BeginUpdate is matched by the
        /// EndUpdate in finally, even when an exception is thrown.
        /// </summary>
        private void PopulateRibFreq() {
            if (IsClosed || IsDisposed) return;
            ribFreq.Items.BeginUpdate();
            try {
                ribFreq.Items.Clear();
                MTShared.ChartFrequency[] dispVals = null;
                if (Historical) {
                    dispVals = MTChartUtil.GetFreqDisplayHistValues(ChartType);
                } else {
                    dispVals = MTChartUtil.GetFreqDisplayIntradayValues(ChartType);
                }
                string currFreqLabel = null;

                foreach (MTShared.ChartFrequency d in dispVals) {
                    Keys shortcut;
                    if (Historical) {
                        // Historical and intraday frequencies have separate shortcut mappings.
                        shortcut = MTChartUtil.GetFreqHistShortcut(d);
                    } else {
                        shortcut = MTChartUtil.GetFreqIntradayShortcut(d);
                    }

                    var newitem = new RibbonToggleButton() {
                        Name = d.ToString(),
                        Tag = d,
                        SelectableInListItem = false,
                        CanDepress = true,
                        ToggleGroupName = "Freq",
                        ShortcutKeys = shortcut,
                    };

                    // A frequency with Value 0 is the custom entry. It gets a fixed name, a
                    // translated label and permission to be added to the Quick Access Toolbar,
                    // while every other entry uses its own string as the label.
                    if (d.Value == 0) {
                        newitem.Name = "freq:Custom";
                        newitem.Text = MTTranslate.Main.GetMiscString("CUSTFREQ", "Custom Freq...", true);
                        newitem.CanBeAddedToQat = true;
                    } else {
                        newitem.Text = d.ToString();
                    }

                    if (d.Value == 0) {
                        // The custom entry shows a two-key shortcut hint in place of a single
                        // mapped shortcut.
                        newitem.ShortcutKeyDisplayString = "Ctrl+0 & Ctrl+=";
                    }

                    newitem.Click += new EventHandler(this.RibFreq_Click);
                    ribFreq.Items.Add(newitem);
                    // The pressed entry's label becomes the text shown on the dropdown itself.
                    if (d == ChartFreq) {
                        newitem.Pressed = true;
                        currFreqLabel = newitem.Text;
                    }
                }

                // No listed entry matched, meaning the current frequency is a custom one.
                // LastCustFrequency is then reloaded from settings for this mode and frequency
                // type, and ChartFreq's own string becomes the label.
                if (String.IsNullOrWhiteSpace(currFreqLabel)) {
                    LastCustFrequency = MTSettings.GetLastUsedChartFreq(Historical, MTChartUtil.GetFreqType(ChartType), ChartFreq);
                    currFreqLabel = String.Format("{0}", ChartFreq);
                    var temp = ChartFreq.ToString();
                }

                // The dropdown text has the form "<label from GetFreqLabel>: <current frequency
                // label>".
                ribFreq.Text = String.Format("{0}: {1}", GetFreqLabel(ChartType), currFreqLabel);

                ribFreq.GripHandleVisible = ribFreq.Items.Count > ribFreq.MaxDropDownItems;
            } catch (Exception ex) {
                var xy = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) xy |= (MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser);
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, xy, null, null, ex);
            } finally {
                ribFreq.Items.EndUpdate();
            }
        }

        /// <summary>
        /// Rebuilds the period dropdown, where a null entry in the list becomes a separator. The
        /// custom entry is always appended last. dispVals[0] is read before the loop, so the list
        /// must contain at least one element.
        /// </summary>
        private void PopulateRibPeriod() {
            try {
                if (IsClosed || IsDisposed) return;

                ribPeriod.Items.Clear();
                List<ChartPeriod> dispVals = null;
                if (Historical) {
                    dispVals = MTChartUtil.GetPeriodDisplayHistValues(ChartType);
                } else {
                    dispVals = MTChartUtil.GetPeriodDisplayIntradayValues(ChartType);
                }

                ChartPeriod.PeriodCategory lastType = dispVals[0].PeriodType;

                string currPrdLab = null;
                RibbonToggleButton but;
                Keys shortcut;
                string shortcutdisplay;
                foreach (MTShared.ChartPeriod d in dispVals) {
                    if (d == null) {
                        ribPeriod.Items.Add(new RibbonSeparator());
                        continue;
                    }
                    shortcut = d.ShortcutKey;
                    shortcutdisplay = null;

                    // GetPeriodShortcut may change the shortcut key by ref and fills in the hint
                    // text shown next to it.
                    MTChartUtil.GetPeriodShortcut(ref shortcut, ref shortcutdisplay);

                    but = new RibbonToggleButton() {
                        Name = d.ToString(), Text = d.ToString(),
                        Tag = d,
                        SelectableInListItem = false, CanDepress = true, ToggleGroupName = "Period",
                        ShortcutKeys = shortcut,
                        ShortcutKeyDisplayString = shortcutdisplay,
                    };

                    but.Click += new EventHandler(this.RibPeriod_Click);
                    ribPeriod.Items.Add(but);
                    if (d == ChartPeriod) {
                        but.Pressed = true;
                        currPrdLab = but.Text;
                    }
                }
                ribPeriod.Items.Add(new RibbonSeparator());

                // The custom entry maps D0 through the same shortcut conversion, then appends " &
                // =" to its hint to advertise a second key.
                shortcut = Keys.D0;
                shortcutdisplay = null;
                MTChartUtil.GetPeriodShortcut(ref shortcut, ref shortcutdisplay);
                shortcutdisplay += " & =";
                // Its Tag is a new Custom/MINUTE period carrying ShortcutKey D0, so
                // RibPeriod_Click receives a period object here as for every other entry.
                // CanDepress is false and the entry is never compared with ChartPeriod, so it is
                // never shown pressed.
                but = new RibbonToggleButton() {
                    Name = "period:Custom", Text = "Custom Period...",
                    Tag = new ChartPeriod(ChartPeriod.PeriodCategory.Custom, ChartPeriod.PeriodUnit.MINUTE) { ShortcutKey = Keys.D0 },
                    SelectableInListItem = false, CanDepress = false, ToggleGroupName = "Period",
                    ShortcutKeys = shortcut,
                    ShortcutKeyDisplayString = shortcutdisplay,
                    CanBeAddedToQat = true,
                };
                but.Click += new EventHandler(this.RibPeriod_Click);
                ribPeriod.Items.Add(but);

                // When the current period is not in the list, ChartPeriod's own string is used as
                // the label.
                if (String.IsNullOrWhiteSpace(currPrdLab)) {
                    currPrdLab = ChartPeriod.ToString();
                }
                // This text is also used as the tooltip, so the full current period can be read
                // even when the ribbon truncates the label.
                ribPeriod.Text = String.Format("{0}: {1}", LABEL_Period, currPrdLab);

                ribPeriod.GripHandleVisible = ribPeriod.Items.Count > ribPeriod.MaxDropDownItems;
                ribPeriod.ToolTip = ribPeriod.Text;


            } catch (Exception ex) {
                var xy = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) xy |= (MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser);
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, xy, null, null, ex);
            }
        }

        /// <summary>
        /// Rebuilds the colour-set dropdown: user sets first, then application sets, then an edit
        /// button.
        /// </summary>
        private void PopulateColors() {
            try {
                if (IsClosed || IsDisposed) return;
                // Removing the handler before adding it keeps the subscription at exactly one,
                // however often this method runs. Removing a handler that is not attached does
                // nothing.
                MTSettings.UserChartColorSetsChanged -= this.MTSettings_UserChartColorSetsChanged;
                MTSettings.UserChartColorSetsChanged += this.MTSettings_UserChartColorSetsChanged;
                ribColors.Items.Clear();

                int cnt = 0;

                cnt = MTSettings.UserChartColorSets.Count;
                for (int i = 0; i < cnt; i++) {
                    var d = MTSettings.UserChartColorSets[i];
                    // User colour sets are matched to ColorSetID by NodeID and can be shown
                    // pressed.
                    RibbonToggleButton but = new RibbonToggleButton() {
                        Name = d.NodeID, Text = d.Name,
                        Tag = d,
                        SelectableInListItem = false, CanDepress = true, ToggleGroupName = "Colors",
                        CanBeAddedToQat = false,
                    };
                    but.Click += new EventHandler(this.RibColors_Click);
                    int newIndex = ribColors.Items.Add(but);
                    if (ColorSetID == d.NodeID) {
                        but.Pressed = true;
                    }
                }

                // The separator is added only when both user sets and application sets exist.
                cnt = MTSettings.CurrentApp.ChartColorSets.Count;
                if (cnt > 0 && ribColors.Items.Count > 0) {
                    ribColors.Items.Add(new RibbonSeparator());
                }
                for (int i = 0; i < cnt; i++) {
                    var d = MTSettings.CurrentApp.ChartColorSets[i];
                    // Application sets use CanDepress false, unlike user sets, but are still
                    // marked pressed when their NodeID equals ColorSetID.
                    RibbonToggleButton but = new RibbonToggleButton() {
                        Name = d.NodeID, Text = d.Name,
                        Tag = d,
                        SelectableInListItem = false, CanDepress = false, ToggleGroupName = "Colors",
                        CanBeAddedToQat = false,
                    };
                    but.Click += new EventHandler(this.RibColors_Click);
                    int newIndex = ribColors.Items.Add(but);
                    if (ColorSetID == d.NodeID) {
                        but.Pressed = true;
                    }
                }


                // The edit button is always last. It opens the chart colour settings page at the
                // currently selected set.
                ribColors.Items.Add(new RibbonSeparator());
                RibbonButton editbut = new RibbonButton() {
                    Name = "EDIT",
                    Text = "Edit Color Sets",
                    SelectableInListItem = false,
                };
                editbut.Click += new EventHandler((sender, e) => {
                    MTSettings.ShowSettingsWindow(typeof(PRIRONOR.SettingsUI.SettingsChartsColors), ColorSetID);
                });
                int newIndex2 = ribColors.Items.Add(editbut);

                ribColors.GripHandleVisible = ribColors.Items.Count > ribColors.MaxDropDownItems;

            } catch (Exception ex) {
                var xy = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) xy |= (MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser);
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, xy, null, null, ex);
            }
        }

        /// <summary>
        /// A change to user colour sets schedules PopulateColors to run 400 ms later on this
        /// window's sync context. The action is named after the window's Symbol.
        /// </summary>
        private void MTSettings_UserChartColorSetsChanged(object sender, PropertyChangedEventArgs e) {
            MTDelayedAction.DelayedAction(400, () => {
                this.PopulateColors();
            }, $"ChartWindow - ChartColors changedPopulateColor Sets - {Symbol}",
                null, this.GetSyncContext);
        }

        #endregion
        /// <summary>
        /// Empty virtual hooks that derived chart windows can override to fill the clear, backfill
        /// and portfolio display ribbon items.
        /// </summary>
        protected virtual void PopulateRibBtClear() { }
        protected virtual void PopulateRibBackfill(RibbonSplitButton button) { }
        protected virtual void PopulateRibPortDisplayType() { }
    }
}
