/*
 * Opens drop-down selector dialogs for a chart's custom period, custom frequency, compare anchor
 * and axis parameters, and applies the chosen value to the chart. Each dialog follows one pattern:
 * a host field blocks a second copy from opening, ParameterChanged keeps the latest Params[0] as a
 * pending value, and FormClosed applies that value only on DialogResult.OK, then disposes the host
 * and sets the field back to null. Color-set and extended-hours ribbon choices also change chart
 * state and reload the charts. Handlers for chart type, period, frequency and extended-hours
 * changes post ribbon refreshes to the UI thread through UIPost.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
using C1.Win.C1SplitContainer;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using C1.Win.C1Ribbon;
using System.Linq.Expressions;
using System.CodeDom;
using System.CodeDom.Compiler;
using t = PRIRONOR.Util.MTTranslate;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Speech.Synthesis;  // Need to install the Microsoft .net Framework Speech Platform 11 SDK to get this lib (v11.0.0.0)

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        #region Custom Period
        /// <summary>
        /// Opens the custom-period selector, or focuses it if it is already open. The selector
        /// starts from LastCustPeriod, or from the current ChartPeriod when LastCustPeriod is null.
        /// </summary>
        private void ShowCustPeriod()
        {
            string caption = "Chart Custom Period";
            // The finally block clears the wait cursor on every path, including the early return
            // when a host already exists.
            base.FormWaitCursor = true;
            try
            {
                // custPeriodHost is non-null only from a successful open until
                // custPeriodHost_FormClosed sets it back to null.
                if (custPeriodHost != null)
                {
                    custPeriodHost.Focus();
                    return;
                }
                var buttons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;
                System.Drawing.Point location = System.Windows.Forms.Cursor.Position;
                // The drop-down opens at the cursor unless the cursor is outside MainContainer's
                // screen rectangle. In that case it opens 2 pixels inside the top-left corner:
                // with bounds from (100,100) to (900,700) and the cursor at (50,50), it opens at
                // (102,102).
                System.Drawing.Rectangle bounds = MainContainer.RectangleToScreen(MainContainer.ClientRectangle);
                if (!bounds.Contains(location))
                    location = new System.Drawing.Point(bounds.Left + 2, bounds.Top + 2);
                // Historical and intraday charts use different selector types. The second
                // parameter tells the selector which kind of period it edits.
                Type selectorType = Historical ? typeof(ChartPeriodHistCustSelector) : typeof(ChartPeriodIntradayCustSelector);
                object[] selectorParams = new object[] { LastCustPeriod ?? ChartPeriod, Historical ? ChartPeriodType.Historical : ChartPeriodType.Intraday };
                custPeriodHost = WinHost.OpenDropDown(this, location, ToolStripDropDownDirection.BelowRight, selectorType, selectorParams, caption, false, buttons);
                // The close handler below acts only when DialogResult is OK.
                custPeriodHost.ResultOnClose = DialogResult.OK;
                // ParameterChanged fills custPeriodValue while the dialog is open. FormClosed
                // reads it once and releases the host.
                custPeriodHost.ParameterChanged += custPeriodHost_ParameterChanged;
                custPeriodHost.FormClosed += custPeriodHost_FormClosed;
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                // Errors are always logged. They are shown to the user only while the window is
                // neither closed nor disposed.
                if (!IsClosed && !IsDisposed) actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
            }
            finally
            {
                base.FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Keeps the selector's first parameter as the pending custom period. A sender that is not
        /// a WinHost is ignored. A blank property name is only traced, and the pending value stays
        /// as it was.
        /// </summary>
        private void custPeriodHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            WinHost host = sender as WinHost;
            if (host == null) return;
            object[] values = host.Params;
            if (string.IsNullOrWhiteSpace(e.PropertyName))
            {
                // Tracing happens only when MTLogging.Level(10) is true.
                if (MTLogging.Level(10)) Trace.WriteLine("PARAMETER CHANGED: NULL PARAM ID ", "~INF~");
            }
            else
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("PARAMETER CHANGED: Name=\"{0}\"", e.PropertyName), "~INF~");
                // This guard skips an empty Params array. The direct cast throws
                // InvalidCastException if element 0 is not a ChartPeriod, and a null element
                // passes through as null.
                if (values.Length >= 1)
                    custPeriodValue = (PRIRONOR.Shared.ChartPeriod)values[0];
            }
        }

        /// <summary>
        /// Runs once when the selector closes. On OK, a pending period that is non-null, valid and
        /// different from ChartPeriod is saved as LastCustPeriod, so the next open starts from it,
        /// and is then applied. The host is disposed and cleared on every result, so ShowCustPeriod
        /// can open a new one.
        /// </summary>
        private void custPeriodHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (custPeriodHost == null) return;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("Chart Cust Period - Closed with {0}", custPeriodHost.DialogResult), "~INF~");
            if (custPeriodHost.DialogResult == DialogResult.OK)
            {
                // custPeriodValue is checked against null before IsValid is read, so a missing
                // value never reaches the property access.
                if (ChartPeriod != custPeriodValue && custPeriodValue != null && custPeriodValue.IsValid)
                {
                    LastCustPeriod = custPeriodValue;
                    SetPeriod(custPeriodValue);
                }
            }
            custPeriodHost.Dispose();
            custPeriodHost = null;
        }
        #endregion

        #region Frequency, Reversal Size and VbP Levels
        /// <summary>
        /// Saves the X-axis settings first, even when the value is then rejected. A non-positive
        /// Value returns at once, so 0 leaves ChartFreq unchanged. Otherwise ChartFreq takes
        /// value.Copy() rather than the caller's object, the charts reload, and the ribbon
        /// frequency display is refreshed.
        /// </summary>
        private void SetFrequency(ChartFrequency value)
        {
            SaveXAxisSettings();
            if (value.Value <= 0d) return;
            ChartFreq = value.Copy();
            LoadAndSetupCharts(true);
            UpdateRibChartFreq();
        }

        /// <summary>
        /// Setting the current size again returns before LoadAndSetupCharts, so no reload happens.
        /// </summary>
        private void SetReversalSize(int value)
        {
            if (ChartRevSize == value) return;
            ChartRevSize = value;
            LoadAndSetupCharts(true);
        }

        /// <summary>
        /// Setting the current level count again returns before LoadAndSetupCharts, so no reload
        /// happens.
        /// </summary>
        private void SetVbPLevels(int value)
        {
            if (ChartVbPLevels == value) return;
            ChartVbPLevels = value;
            LoadAndSetupCharts(true);
        }

        /// <summary>
        /// Opens the custom-frequency selector, or focuses it if it is already open. The caption
        /// uses the frequency display name for the current ChartType.
        /// </summary>
        private void ShowCustFrequency()
        {
            string caption = string.Format("Chart Custom {0}", MTChartUtil.GetFreqDisplayName(ChartType));
            base.FormWaitCursor = true;
            try
            {
                if (custFreqHost != null)
                {
                    custFreqHost.Focus();
                    return;
                }
                var buttons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;
                System.Drawing.Point location = System.Windows.Forms.Cursor.Position;
                System.Drawing.Rectangle bounds = MainContainer.RectangleToScreen(MainContainer.ClientRectangle);
                if (!bounds.Contains(location))
                    location = new System.Drawing.Point(bounds.Left + 2, bounds.Top + 2);
                MTChartFreqType freqType = MTChartUtil.GetFreqType(ChartType);
                // A historical chart has no time-based selector mode, so for example a Time-type
                // chart in a historical window opens the selector in Daily mode.
                if (Historical && freqType == MTChartFreqType.Time)
                    freqType = MTChartFreqType.Daily;
                // A LastCustFrequency with Value 0 means no custom frequency has been picked here
                // yet. The start value then comes from MTSettings for this Historical flag and
                // frequency type, with ChartFreq passed in as well.
                ChartFrequency startFreq = LastCustFrequency.Value == 0d ? MTSettings.GetLastUsedChartFreq(Historical, freqType, ChartFreq) : LastCustFrequency;
                custFreqHost = WinHost.OpenDropDown(this, location, ToolStripDropDownDirection.BelowRight, typeof(ChartFreqCustSelector), new object[] { startFreq, freqType }, caption, false, buttons);
                custFreqHost.ResultOnClose = DialogResult.OK;
                // OK with no change applies the value the box opened with.
                custFrequencyValue = (ChartFrequency)custFreqHost.Params[0];
                custFreqHost.ParameterChanged += custFreqHost_ParameterChanged;
                custFreqHost.FormClosed += custFreqHost_FormClosed;
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
            }
            finally
            {
                base.FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Keeps the selector's first parameter as the pending custom frequency. Blank property
        /// names are only traced, and an empty Params array leaves the pending value unchanged.
        /// </summary>
        private void custFreqHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            WinHost host = sender as WinHost;
            if (host == null) return;
            object[] values = host.Params;
            if (string.IsNullOrWhiteSpace(e.PropertyName))
            {
                if (MTLogging.Level(10)) Trace.WriteLine("PARAMETER CHANGED: NULL PARAM ID ", "~INF~");
            }
            else
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("PARAMETER CHANGED: Name=\"{0}\"", e.PropertyName), "~INF~");
                if (values.Length >= 1)
                    custFrequencyValue = (ChartFrequency)values[0];
            }
        }

        /// <summary>
        /// On OK the pending frequency is applied without comparing it to ChartFreq. Unlike the
        /// period and anchor handlers, the host is disposed and cleared on every result.
        /// </summary>
        private void custFreqHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (custFreqHost == null) return;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("Chart Cust Frequency - Closed with {0}", custFreqHost.DialogResult), "~INF~");
            if (custFreqHost.DialogResult == DialogResult.OK)
            {
                // LastCustFrequency and the stored last-used frequency are updated before
                // SetFrequency. A non-positive value is therefore remembered even though
                // SetFrequency then ignores it.
                LastCustFrequency = custFrequencyValue;
                MTSettings.SetLastUsedChartFreq(Historical, MTChartUtil.GetFreqType(ChartType), custFrequencyValue);
                SetFrequency(custFrequencyValue);
            }
            custFreqHost.Dispose();
            custFreqHost = null;
        }
        #endregion

        #region Compare Anchor
        /// <summary>
        /// A null anchor is ignored. The anchor date-time is recalculated before the compare
        /// symbols are recalculated and shown.
        /// </summary>
        private void SetAnchor(PRIRONOR.Shared.ChartPeriod value)
        {
            if (value == null) return;
            CompareAnchor = value;
            RecalcAnchorDT();
            RecalcAndShowCompareSymbols();
        }

        /// <summary>
        /// Opens the compare-anchor selector, or focuses it if it is already open. It reuses the
        /// period selector types with ChartPeriodType.Anchor and starts from the current
        /// CompareAnchor. The caption is a translated string with an English fallback.
        /// </summary>
        private void ShowCustAnchor()
        {
            string caption = t.Main.GetMiscString("CHART_ANCHORPARAMCAP", "Custom Compare Anchor Point", true);
            base.FormWaitCursor = true;
            try
            {
                if (custAnchorHost != null)
                {
                    custAnchorHost.Focus();
                    return;
                }
                var buttons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;
                System.Drawing.Point location = System.Windows.Forms.Cursor.Position;
                System.Drawing.Rectangle bounds = MainContainer.RectangleToScreen(MainContainer.ClientRectangle);
                if (!bounds.Contains(location))
                    location = new System.Drawing.Point(bounds.Left + 2, bounds.Top + 2);
                Type selectorType = Historical ? typeof(ChartPeriodHistCustSelector) : typeof(ChartPeriodIntradayCustSelector);
                custAnchorHost = WinHost.OpenDropDown(this, location, ToolStripDropDownDirection.BelowRight, selectorType, new object[] { CompareAnchor, ChartPeriodType.Anchor }, caption, false, buttons);
                custAnchorHost.ResultOnClose = DialogResult.OK;
                custAnchorHost.ParameterChanged += custAnchorHost_ParameterChanged;
                custAnchorHost.FormClosed += custAnchorHost_FormClosed;
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
            }
            finally
            {
                base.FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Keeps the selector's first parameter as the pending anchor. Blank property names are
        /// only traced.
        /// </summary>
        private void custAnchorHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            WinHost host = sender as WinHost;
            if (host == null) return;
            object[] values = host.Params;
            if (string.IsNullOrWhiteSpace(e.PropertyName))
            {
                if (MTLogging.Level(10)) Trace.WriteLine("PARAMETER CHANGED: NULL PARAM ID ", "~INF~");
            }
            else
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("PARAMETER CHANGED: Name=\"{0}\"", e.PropertyName), "~INF~");
                if (values.Length >= 1)
                    custAnchorValue = (PRIRONOR.Shared.ChartPeriod)values[0];
            }
        }

        /// <summary>
        /// On OK the pending anchor is applied only if it is non-null and differs from
        /// CompareAnchor. Unlike the period handler, it has no IsValid check.
        /// </summary>
        private void custAnchorHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (custAnchorHost == null) return;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("Chart Cust ANCHOR - Closed with {0}", custAnchorHost.DialogResult), "~INF~");
            if (custAnchorHost.DialogResult == DialogResult.OK)
            {
                if (CompareAnchor != custAnchorValue && custAnchorValue != null)
                    SetAnchor(custAnchorValue);
            }
            custAnchorHost.Dispose();
            custAnchorHost = null;
        }

        /// <summary>
        /// The menu is created once, on first access. Its Opening handler rebuilds the items each
        /// time it opens. SkinIt runs on every get, including the get inside the Opening handler.
        /// </summary>
        public PRIRONOR.RegWin.MTThemedContextMenu AnchorMenu
        {
            get
            {
                if (_anchorMenu == null)
                {
                    _anchorMenu = new PRIRONOR.RegWin.MTThemedContextMenu();
                    _anchorMenu.Opening += (sender, e) => PopulateAnchorMenu(AnchorMenu, false);
                    // Placeholder item so the menu is allowed to open and populate itself
                    _anchorMenu.Items.Add(new ToolStripMenuItem());
                }
                _anchorMenu.SkinIt();
                return _anchorMenu;
            }
        }

        /// <summary>
        /// With AddToExisting false, the existing items are cleared and replaced. With true, a
        /// separator is appended before the two anchor items. Nothing happens once the window is
        /// closed or disposed.
        /// </summary>
        private void PopulateAnchorMenu(ContextMenuStrip menu, bool AddToExisting = false)
        {
            if (IsClosed || IsDisposed) return;
            try
            {
                ToolStripMenuItem menuItem = null;
                if (!AddToExisting)
                    menu.Items.Clear();
                else
                    menu.Items.Add(new ToolStripSeparator());

                menuItem = new ToolStripMenuItem(t.Main.GetMiscString("CHART_RESETANCHORLEFT", "Reset Anchor to Chart's Left Edge", true));
                // Resetting sends a new LeftEdge period with unit None through SetAnchor, which
                // recalculates the anchor and the compare symbols.
                menuItem.Click += (sender, e) => SetAnchor(new PRIRONOR.Shared.ChartPeriod(PRIRONOR.Shared.ChartPeriod.PeriodCategory.LeftEdge, PRIRONOR.Shared.ChartPeriod.PeriodUnit.None));
                menu.Items.Add(menuItem);

                menuItem = new ToolStripMenuItem(t.Main.GetMiscString("CHART_CUSTANCHOR", "Custom Anchor...", true));
                // Opens the custom anchor drop-down, or focuses the one already open.
                menuItem.Click += (sender, e) => ShowCustAnchor();
                menu.Items.Add(menuItem);
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
            }
        }
        #endregion

        #region Axis Parameters
        /// <summary>
        /// A null value is ignored. Otherwise the charts reload with false, unlike the frequency,
        /// reversal and level setters, which pass true.
        /// </summary>
        private void SetAxisParams(ChartAxisParams value)
        {
            if (value == null) return;
            AxisParams = value;
            LoadAndSetupCharts(false);
        }

        /// <summary>
        /// Opens the axis-parameter selector, or focuses it if it is already open. It edits a copy
        /// of AxisParams, so the live settings stay unchanged until OK.
        /// </summary>
        private void ShowAxisParams()
        {
            string caption = t.Main.GetMiscString("CHART_AXISPARAMCAP", "Chart Axis Parameters", true);
            base.FormWaitCursor = true;
            try
            {
                if (axisParamHost != null)
                {
                    axisParamHost.Focus();
                    return;
                }
                var buttons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;
                System.Drawing.Point location = System.Windows.Forms.Cursor.Position;
                // With the right axis visible, the drop-down opens toward the left, so it grows
                // away from that edge.
                ToolStripDropDownDirection direction = mainChart.Chart.Axes.Right.Visible ? ToolStripDropDownDirection.BelowLeft : ToolStripDropDownDirection.BelowRight;
                System.Drawing.Rectangle bounds = MainContainer.RectangleToScreen(MainContainer.ClientRectangle);
                // The anchor point moves 50 pixels up first: a cursor at (500,400) gives
                // (500,350). If that point is outside the container, only X moves, to 2 pixels
                // inside the right or left edge, and the raised Y is kept.
                location.Y -= 50;
                if (!bounds.Contains(location))
                    location = new System.Drawing.Point(mainChart.Chart.Axes.Right.Visible ? bounds.Right - 2 : bounds.Left + 2, location.Y);
                EditAxisParams = AxisParams.Copy();
                // The copy is seeded with the current Y range of the first axis of Charts[0]. With
                // min 95 and max 105, NowWindowSize is 10.
                EditAxisParams.NowAbsFrom = Charts[0].ChartAxes[0].ChartYMin;
                EditAxisParams.NowAbsTo = Charts[0].ChartAxes[0].ChartYMax;
                EditAxisParams.NowWindowSize = Charts[0].ChartAxes[0].ChartYMax - Charts[0].ChartAxes[0].ChartYMin;
                // Logarithmic is true only for a historical chart whose ChartTypeLC is true.
                EditAxisParams.Logarithmic = ChartTypeLC && Historical;
                axisParamHost = WinHost.OpenDropDown(this, location, direction, typeof(ChartAxisSelector), new object[] { EditAxisParams }, caption, false, buttons);
                axisParamHost.ResultOnClose = DialogResult.OK;
                axisParamHost.ParameterChanged += axisParamHost_ParameterChanged;
                axisParamHost.FormClosed += axisParamHost_FormClosed;
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
            }
            finally
            {
                base.FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Keeps the selector's first parameter as the pending axis parameters. Blank property
        /// names are only traced.
        /// </summary>
        private void axisParamHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            WinHost host = sender as WinHost;
            if (host == null) return;
            object[] values = host.Params;
            if (string.IsNullOrWhiteSpace(e.PropertyName))
            {
                if (MTLogging.Level(10)) Trace.WriteLine("PARAMETER CHANGED: NULL PARAM ID ", "~INF~");
            }
            else
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("PARAMETER CHANGED: Name=\"{0}\"", e.PropertyName), "~INF~");
                if (values.Length >= 1)
                    axisParamValue = (ChartAxisParams)values[0];
            }
        }

        /// <summary>
        /// On OK, a non-null pending value that differs from AxisParams is applied. axisParamValue
        /// is cleared on close too, so a later OK with no ParameterChanged event finds null and
        /// applies nothing.
        /// </summary>
        private void axisParamHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (axisParamHost == null) return;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("Chart Axis Params - Closed with {0}", axisParamHost.DialogResult), "~INF~");
            if (axisParamHost.DialogResult == DialogResult.OK)
            {
                if (AxisParams != axisParamValue && axisParamValue != null)
                    SetAxisParams(axisParamValue);
            }
            axisParamHost.Dispose();
            axisParamHost = null;
            axisParamValue = null;
        }
        #endregion

        #region Colors and Extended Hours
        /// <summary>
        /// Ribbon color buttons carry their ChartColorSet in Tag. Items without one are ignored.
        /// The clicked toggle is pressed, its NodeID becomes ColorSetID, and the chart is
        /// recolored.
        /// </summary>
        private void RibColors_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem item = sender as RibbonItem;
                if (item == null) return;
                ChartColorSet colorSet = item.Tag as ChartColorSet;
                if (colorSet == null) return;
                RibbonToggleButton toggle = item as RibbonToggleButton;
                if (toggle != null) toggle.Pressed = true;
                ColorSetID = colorSet.NodeID;
                RecolorChart();
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
            }
        }

        /// <summary>
        /// Re-runs TChart setup for each chart from LowChartNum up to, but not including,
        /// HighChartNum: with 0 and 3 that is charts 0, 1 and 2. It then clears overlays, sets
        /// SaveChartXMin to -999, reloads and refreshes all charts.
        /// </summary>
        public void RecolorChart()
        {
            if (Charts == null) return;
            for (int chartNum = Charts.LowChartNum; chartNum < Charts.HighChartNum; chartNum++)
            {
                ChartInfo info = Charts[chartNum];
                if (info != null) SetupTChart(info.TheChart);
            }
            ClearOverlays();
            SaveChartXMin = -999d;
            LoadAndSetupCharts(false);
            Charts.RefreshAll(true);
        }

        /// <summary>
        /// The chosen ribbon item's Tag must be a ChartExtendedHoursDisplay. Any other item returns
        /// with no change.
        /// </summary>
        private void ribExtendedHours_ChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                RibbonItem selected = (RibbonItem)ribExtendedHours.SelectedItem;
                if (selected == null || !(selected.Tag is ChartExtendedHoursDisplay)) return;
                ChartExtendedHoursDisplay newDisplay = (ChartExtendedHoursDisplay)selected.Tag;
                // This compares against the backing field _showExtendedHours, while the next lines
                // go through the ShowExtendedHours property.
                if (_showExtendedHours == newDisplay) return;
                ChartExtendedHoursDisplay oldDisplay = ShowExtendedHours;
                ShowExtendedHours = newDisplay;
                if (newDisplay != oldDisplay)
                {
                    // The Y-axis label width is reset to 0 before the full reload.
                    if (Charts != null) Charts.NewYAxisLabelWidth = 0;
                    LoadAndSetupCharts(true);
                }
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) actions |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
            }
        }
        #endregion

        #region Ribbon Updates
        /// <summary>
        /// The timeframe list is rebuilt each time the drop-down opens.
        /// </summary>
        private void ribTimeframe_DropDown(object sender, EventArgs e)
        {
            PopulateRibTimeframes();
        }

        /// <summary>
        /// Ignored until the window has loaded. The ribbon work is posted to the UI thread through
        /// UIPost.
        /// </summary>
        private void ChartWindow_ChartTypeChanged(object sender, EventArgs e)
        {
            if (!IsLoaded) return;
            UIPost(new SendOrPostCallback(state =>
            {
                bool qatPaused = false;
                try
                {
                    string typeName = GetType().FullName;
                    string qatItems = MTSettings.GetQATItems(typeName);
                    PauseQATUpdates(true);
                    // qatPaused records that QAT updates are paused. If an exception is thrown
                    // before the normal resume, the finally block resumes them. After the normal
                    // resume the flag is false, so no second resume runs.
                    qatPaused = true;
                    UpdateRibChartPeriod();
                    PopulateRibFreq();
                    PopulateRibPeriod();

                    ribLineColorCode.Visible = ChartType == MTChartType.Line || ChartType == MTChartType.Area;
                    ribShowWicks.Visible = ChartType == MTChartType.Candlestick;

                    MTChartFreqType freqType = MTChartUtil.GetFreqType(ChartType);
                    // Time-based charts show bid/ask lines only when intraday, and hide the tick
                    // interval. Every other frequency type hides bid/ask lines and shows the tick
                    // interval.
                    if (freqType == MTChartFreqType.Time)
                    {
                        ribBidAskLines.Visible = !Historical;
                        ribTickInterval.Visible = false;
                    }
                    else
                    {
                        ribBidAskLines.Visible = false;
                        ribTickInterval.Visible = true;
                    }

                    if (freqType == MTChartFreqType.Reversal)
                    {
                        ribRevSize.Visible = true;
                        // The combine option shows only for Point and Figure with a reversal size
                        // of exactly 1.
                        ribPFCombine.Visible = ChartType == MTChartType.PointAndFigure && ribRevSize.Value == decimal.One;
                    }
                    else
                    {
                        ribRevSize.Visible = false;
                        ribPFCombine.Visible = false;
                    }

                    // This overrides the branch above: the reversal size shows only for a Point
                    // and Figure chart with the Reversal frequency type. Any other Reversal-type
                    // chart has it hidden again here.
                    if (ChartType != MTChartType.PointAndFigure) ribRevSize.Visible = false;
                    ribVbPLevels.Visible = ChartType == MTChartType.VolumeByPrice;

                    PauseQATUpdates(false);
                    qatPaused = false;
                    // QAT settings load only after updates resume, so they reflect the new
                    // visibility.
                    LoadQATSettings(true);
                }
                catch (Exception ex)
                {
                    MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                    if (!IsClosed && !IsDisposed) actions |= MTErrorObj.Actions.ShowToUser;
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
                }
                finally
                {
                    if (qatPaused) PauseQATUpdates(false);
                }
            }), null, MTErrorObj.Actions.None);
        }

        /// <summary>
        /// Ribbon period refresh is posted to the UI thread, with no error action.
        /// </summary>
        private void ChartWindow_ChartPeriodChanged(object sender, EventArgs e)
        {
            UIPost(new SendOrPostCallback(state => UpdateRibChartPeriod()), null, MTErrorObj.Actions.None);
        }

        /// <summary>
        /// Ribbon frequency refresh is posted to the UI thread, with no error action.
        /// </summary>
        private void ChartWindow_ChartFreqChanged(object sender, EventArgs e)
        {
            UIPost(new SendOrPostCallback(state => UpdateRibChartFreq()), null, MTErrorObj.Actions.None);
        }

        /// <summary>
        /// Unlike the other change handlers, errors from this posted refresh are logged.
        /// </summary>
        private void ChartWindow_ShowExtendedHoursChanged(object sender, EventArgs e)
        {
            UIPost(new SendOrPostCallback(state => UpdateRibExtendedHours()), null, MTErrorObj.Actions.Log);
        }

        /// <summary>
        /// Walks the period toggles in order. Toggles before a match are unpressed. The first
        /// toggle whose Tag equals the period is pressed, its text goes into the label, and the
        /// method returns without updating the tooltip or touching later toggles. With no match,
        /// every toggle is unpressed, and the label and tooltip show the period itself.
        /// </summary>
        private void UpdateRibChartPeriod()
        {
            PRIRONOR.Shared.ChartPeriod period = ChartPeriod;
            foreach (RibbonItem item in ribPeriod.Items)
            {
                RibbonToggleButton toggle = item as RibbonToggleButton;
                if (toggle == null) continue;
                if ((item.Tag as PRIRONOR.Shared.ChartPeriod) == period)
                {
                    toggle.Pressed = true;
                    ribPeriod.Text = string.Format("{0}: {1}", LABEL_Period, toggle.Text);
                    return;
                }
                toggle.Pressed = false;
            }
            ribPeriod.Text = string.Format("{0}: {1}", LABEL_Period, period);
            ribPeriod.ToolTip = ribPeriod.Text;
        }
        #endregion
    }
}
