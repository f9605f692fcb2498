/*
 * Implements the chart window's layout-load and first-show sequence, plus mouse-click handling and
 * copy/edit of drawing items. OnLayoutLoaded copies the stored chart settings onto the ribbon
 * controls and trading panels. Depending on InitSetParamsDone and IsLoaded, the window state and
 * LayoutLoad2 run either there or in OnShown and OnLoadCompleted. OnLoadCompleted fills the ribbon
 * menus, some of them after a short delay. Chart_MouseClick goes through the click targets in a
 * fixed order, and the first one that matches handles the click and returns. The copy and edit
 * methods use the selection fields DrawingItemSelectedChartNum and DrawingItemSelectedNum, where
 * -999 and -1 mean nothing is selected.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using C1.Win.C1SplitContainer;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Charting;
using PRIRONOR.HelpProvider;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System.Net.Sockets;
using System.Threading;
using PRIRONOR.RScriptBase;
using System.ComponentModel.Design.Serialization;
using System.Xml.Linq;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics;
using System.Runtime;
using System.Numerics;
using DevComponents.DotNetBar;
using PRIRONOR.Shared;
namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		protected override void OnLayoutLoaded()
		{
            base.OnLayoutLoaded();
            // The pattern editor button stays visible unless candle patterns are restricted and
            // the allowed count is zero.
            ribBTEditPatterns.Visible = !MTSettings.ACCOUNT_RestrictCandlePatterns || MTSettings.ACCOUNT_RestrictNumCandlePatterns > 0;

			try
			{
				// This runs under the opposite condition to the one in OnShown, so the saved
				// window state is applied in one of the two places, not both.
				if (!InitSetParamsDone || 
					IsLoaded)
				{
					FormWindowState initWindState = FormWindowState.Normal;

					// Only maximized and minimized are mapped; every other stored show command
					// gives Normal.
					switch (WinStateOnLoad)
					{
						case (uint)SHOWCMD.SW_SHOWMAXIMIZED:
							initWindState = FormWindowState.Maximized;
							break;
						case (uint)SHOWCMD.SW_SHOWMINIMIZED:
							initWindState = FormWindowState.Minimized;
							break;
					}

					if (initWindState != WindowState)
					{
						if (MTLogging.Level(10)) Trace.WriteLine(
						string.Format("ChartWindow_LayoutLoaded changing window state to {0}", initWindState), "~INF~");
						WindowState = initWindState;
					}
				}

				UpdateHideIndicatorsUI(true);
				ribBtClear.Items.Clear();

				UpdateRibChartType();
				UpdateRibChartFreq();

				// Presses exactly the colour-set toggle whose tag's NodeID equals ColorSetID and
				// releases the others. Every toggle button here must carry a ChartColorSet in its
				// Tag, or the cast throws and the catch below logs it.
				foreach (RibbonItem rB in ribColors.Items)
				{
					if (!(rB is RibbonToggleButton)) continue;

					if (((ChartColorSet)rB.Tag).NodeID == ColorSetID)
					{
						(rB as RibbonToggleButton).Pressed = true;
					}
					else
					{
						(rB as RibbonToggleButton).Pressed = false;
					}
				}

				MTChartFreqType ChartFreqTypeVar = MTChartUtil.GetFreqType(ChartType);

				ribBidAskLines.Pressed = ShowBidAsk;
				ribBidAskYAxis.Pressed = ShowBidAskYAxis;
				panelPressure.Visible = ShowPressure;
				TraceLinkObject.AutoScroll = TraceLinkAutoScroll;

				// Bid/ask lines are offered only for ticker-frequency charts that are also
				// intraday.
				if (ChartFreqTypeVar == MTChartFreqType.Ticker)
				{
					ribBidAskLines.Visible = Intraday;
				}
				else
				{
					ribBidAskLines.Visible = false;
				}

				switch (ChartType)
				{
					case MTChartType.CandleStick:
					case MTChartType.HLCBar:
						ribLineColorCode.Visible = true;
						break;
					default:
						ribLineColorCode.Visible = false;
						break;
				}

				ribShowWicks.Visible = ChartType == MTChartType.Renko;
				ribTickInterval.Visible = ChartFreqTypeVar != MTChartFreqType.Ticker;

				ribRevSize.Value = ChartRevSize;

				// The combine option only makes sense for a one-box reversal: a reversal size of 3
				// hides it, a size of 1 shows it.
				if (ChartType == MTChartType.PointAndFigure)
				{
					ribRevSize.Visible = true;
					ribPFCombine.Visible = ribRevSize.Value == 1;
					ribPFCombine.Checked = ChartPFCombine;
				}
				else
				{
					ribRevSize.Visible = false;
					ribPFCombine.Visible = false;
				}

				ribVbPLevels.Value = ChartVbPLevels;

				if (ChartType == MTChartType.VolumeByPrice)
					ribVbPLevels.Visible = true;
				else
					ribVbPLevels.Visible = false;

				ribLineColorCode.Pressed = LineColorCode;
				ribCandleCountdown.Pressed = ShowCandleCountdown;
				ribInvertChart.Pressed = InvertChart;
				ribHidePrimaryChart.Pressed = HidePrimaryChart;
				ribTickInterval.Pressed = ShowTickInterval;
				ribDrawSnapToCandles.Pressed = DrawSnapToCandles;
				ribLegends.Pressed = !HideLegendsMain || !HideLegendsSeparate;
				
				ribPace.Pressed = ShowPace;
				ribMaxPain.Pressed = ShowMaxPain;
				ribInterestTree.Pressed = ShowInterestTree;
				ribTradeBeads.Pressed = ShowTradeBeads;
				ribZVR.Pressed = ShowZVR;

				ribShowQuotes.Pressed = ShowQuoteBox;
				ribShowWicks.Pressed = ChartRenkoShowWicks;
				ribShowEntireDay.Pressed = ChartShowEntireDay;
				ribAdjustDividends.Pressed = ChartAdjustDividends;
				ribPressure.Pressed = ShowPressure;

				ribCBTradingShowFilledTrans.Pressed = TradeShowFilledTrans;
				ribCBTradingAdjustScaleTrans.Pressed = TradeAdjustScaleTrans;
				ribCBTradingCapsuleFixedPosition.Pressed = TradeCapsuleFixedPosition;

				ribCBTradingShowPos.Pressed = TradeShowPos;
				ribCBTradingAdjustScalePos.Pressed = TradeAdjustScalePos;
				ribCBTradingShowPosPL.Pressed = TradeShowPosPL;
				ribCBTradingShowTransPL.Pressed = TradeShowTransPL;


				// The position P&L and scale options depend on showing positions, so they are
				// disabled whenever TradeShowPos is off.
				ribCBTradingAdjustScalePos.Enabled = TradeShowPos;
				ribCBTradingShowPosPL.Enabled = TradeShowPos;

				DefaultDrawType();
				ribCBTradingArm.Checked = TradeAutoTransmit;
				ribCBTradingEnable.Checked = TradingEnabled;
				TradingEnabled = TradingEnabled;

				TradeUpdateDefaults(true);

				ClearOverlays();

				// Resets the remembered left X value to the -999 marker and clears the Y axis
				// label width, so the next load starts from a fresh scroll position and axis
				// width.
				SaveChartXMin = -999;

				if (Charts != null) Charts.NewYAxisLabelWidth = 0;

				ChartLineWidth = MTSettings.CHART_LineWidth;

				ribCBTradingShowOrderTypes.Pressed				= TradeShowOrderTypes;
				ribCBTradingShowQTYTabs.Pressed					= ShowTradeQTYTabs;
				ribCBTradingShowRoutes.Pressed					= TradeShowRouting;


				// The panel is touched only if qtyPanelCreated is set or it is about to be shown,
				// so it is never set up just to be hidden.
				if (qtyPanelCreated || (ShowTradeQTYTabs && TradingEnabled)) qtyPanel.Visible = ShowTradeQTYTabs;

				if (orderTypePanelCreated || (TradeShowOrderTypes  && TradingEnabled)) 
				orderTypePanel.Visible = TradeShowOrderTypes  && TradingEnabled  && !String.IsNullOrWhiteSpace(AccountKey);


				if (!InitSetParamsDone || IsLoaded)
				{
					LayoutLoad2();

					if (TradeShowOrderTypes  && TradingEnabled)
					orderTypePanel.UpdateEnabledOrderTypes(CurrentTradeTicketSettings?.OrderType ?? OrderType.Market, "CHART:" + Account?.SiteID);
				}
			}
			catch (Exception ex)
			{
				var log = MTErrorObj.Actions.Log;
				// The error is shown to the user only while the window is still open; otherwise it
				// is only logged.
				if (!IsClosed && !IsDisposed) log |= MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, log, null, null, ex);
			}
			finally
			{
				// Runs after both success and an exception, so IgnoreUpdateErrors never stays set
				// past this method.
				IgnoreUpdateErrors = false;
			}

			// Runs even when the try block failed, because the catch does not rethrow.
			AddToChartsShown();
		}

		/// <summary>
		/// Loads the charts, then applies link colour, symbol-dependent ribbon items, timeframe and
		/// caption. Called from OnLayoutLoaded and from OnLoadCompleted.
		/// </summary>
		private void LayoutLoad2()
		{
			LoadAndSetupCharts(true);

			TraceLinkObject.Value = TraceLinkColor;
			// Ribbon items are enabled from the symbol lookup only when a symbol is set.
			if (Symbol != null) RibbonItemsEnable(MTSettings.CurrentApp.SDATA.FindSymbolItem(Symbol, true));
			UpdateRibTimeframe();
			SetCaption();

			// Backfill is skipped while the application is reloading a layout.
			if (!MTSettings.CurrentApp.InLayoutReload)
			AutoBackfill(null);
		}

		/// <summary>
		/// Maps a drawing type to its ribbon toggle and returns null for types that have no button,
		/// so callers must check for null.
		/// </summary>
		private RibbonToggleButton GetDrawingButton(DrawType value)
		{
			switch (value)
			{
				case DrawType.DragScroll:
					return ribDragScroll;
				case DrawType.Line:
					return ribDrawLine;
				case DrawType.HLine:
					return ribDrawHLine;
				case DrawType.Text:
					return ribDrawText;
				case DrawType.Oval:
					return ribDrawOval;
				case DrawType.Box:
					return ribDrawBox;
				case DrawType.Triangle:
					return ribDrawTriangle;
				case DrawType.RiskReward:
					return ribDrawRiskReward;
				case DrawType.FibRetracements:
					return ribDrawFibRetracements;
				case DrawType.FibExpansions:
					return ribDrawFibExpansions;
				case DrawType.FibFans:
					return ribDrawFibFans;
				case DrawType.AndrewsPitchfork:
					return ribDrawAndrewsPitchfork;
				case DrawType.Channel:
					return ribDrawChannel;
				case DrawType.FibTime:
					return ribDrawFibTime;
				case DrawType.Circle:
					return ribDrawCircle;
				case DrawType.Spiral:
					return ribDrawSpiral;
				case DrawType.Alert:
					return ribDrawLineAlert;
				default:
					return null;
			}
		}

		private void SetDrawingType(DrawType typeValue)
		{
			// An alert is drawn as a line with SelectedDrawAlert set, while the ribbon still
			// presses the line-alert button, not the plain line button.
			if (typeValue == DrawType.Alert)
			{
				SelectedDrawType = DrawType.Line;
				SelectedDrawAlert = true;
			}
			else
			{
				SelectedDrawType = typeValue;
				SelectedDrawAlert = false;
			}

			RibbonToggleButton button = GetDrawingButton(typeValue);
			if (button != null) button.Pressed = true;
		}

		private void DefaultDrawType()
		{
			SetDrawingType(MTSettings.CHART_DefaultDrawItemType);
		}

		/// <summary>
		/// Applies the saved window state here only in the InitSetParamsDone &amp;&amp; !IsLoaded
		/// case that OnLayoutLoaded skips.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			if (InitSetParamsDone && !IsLoaded)
			{
				FormWindowState initWindState = FormWindowState.Normal;

				switch (WinStateOnLoad)
				{
					case (uint)SHOWCMD.SW_SHOWMAXIMIZED:
						initWindState = FormWindowState.Maximized;
						break;
					case (uint)SHOWCMD.SW_SHOWMINIMIZED:
						initWindState = FormWindowState.Minimized;
						break;
				}

				if (initWindState != WindowState)
				{
					if (MTLogging.Level(10)) Trace.WriteLine(
						string.Format("ChartWindow.OnShown changing window state to {0}", initWindState), "~INF~");
					WindowState = initWindState;
				}
			}

			base.OnShown(e);

			// Posted to the UI queue to run after showing finishes. By then the window may be
			// closed, hence the check before switching to the Trading tab.
			UIPost(state =>
			{
				try
				{
					if (IsDisposed || IsClosed) return;
					if (TradingEnabled) Ribbon.SelectedTab = ribTabTrading;
				}
				catch (Exception ex)
				{
					MTErrorObj.Actions log = MTErrorObj.Actions.Log;
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, log, null, null, ex);
				}
			});
		}

		protected override void OnLoadCompleted(EventArgs e)
		{
			base.OnLoadCompleted(e);

			LayoutLoad2();

			// These ribbon lists are filled about 400 ms later on the window's synchronization
			// context, so the window appears first. Colours are refilled only if fewer than two
			// items exist.
			MTDelayedAction.DelayedAction(400, () =>
			{
				if (ribColors.Items.Count < 2) PopulateColors();
				PopulateRibPortDisplayType();
				if (Intraday) PopulateRibExtendedHours();
				PopulateRibSyncOpen(false);
			}, $"Chart.OnLoadCompleted - Various Delayed WinID={WinID}", 
				null, GetSyncContext, CancellationToken.None, true);

			PlacingOrderTickSize = PlacingOrderTickSize;

			if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
				"ChartWindow_LoadCompleted - STARTED"), "~INF~");

			PopulateRibChartTypes();
			PopulateRibFreq();
			PopulateRibPeriod();

			Keys ks = MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Chart_ToggleTradeBeads);
			string ksd = MTShortcuts.GetKeyDisplay(ks);
			ribTradeBeads.ShortcutKeyDisplayString = ksd;

			// Removing the handler before adding it keeps a single subscription even if this
			// method runs more than once.
			MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;
			MTTradeManager.Current.CommandCompleted += TradeManager_CommandCompleted;
			
			RibbonSplitButton ts = ribTemplateLoad;
			// The "Recent Templates" header goes in at index 0 only when templates were filled in
			// and the list is not empty. The grip shows once the count, header included, goes over
			// MaxDropDownItems.
			if (PopulateRibChartTemplates(ts.Items, RibLoadTemplateItem_Click) &&
				ts.Items.Count > 0)
			{
				ts.Items.Insert(0, new RibbonLabel("Recent Templates"));
				ts.GripHandleVisible = ts.Items.Count > ts.MaxDropDownItems;
			}
		
			// The clear-drawings menu is built only when the quick access toolbar settings contain
			// a CLEARDRAW_ entry.
			if (GetQATSettings()?.Contains("CLEARDRAW_") == true) PopulateDrawClear();

			LoadQATSettings(false);

			UpdateTradeBeads(false);

			UpdateMaxPainitnerestTree(true, true, false);
		}

		/// <summary>
		/// Checks click targets in priority order: capsule, trade beads, pace box, max pain box,
		/// interest tree, drawing item, Y axis, X axis, gear boxes, legends, then the main popup
		/// menu. Most targets return once handled, so a click triggers at most one of them.
		/// </summary>
		private void Chart_MouseClick(object sender, MouseEventArgs e)
		{
			try
			{
				if (!IsLoaded || Charts == null) return;

				// Clicks that end a drawing, drag-zoom or drag are ignored, so the release does
				// not also open a menu or editor.
				if (IsDrawingItem || DragZooming || Dragging != ChartDragItemType.None) return;

				MouseActionChart = (TChart)sender;

				Rectangle cr = MouseActionChart.Chart.AdjustedChartRect;
				// The chart's Tag holds its index, and index 0 is the main price chart. Most
				// targets below are handled only there.
				int cci = (int)MouseActionChart.Tag;

				TradeCapsuleArea hitArea = TradeCapsuleArea.None;
				ChartTradingCapsule capsule = null;

				if (cci == 0 && CapsuleGetClickedArea(e.Location, out capsule, out hitArea))
				{
					OnCapsuleClick(new CapsuleClickArgs(capsule, e.Button, hitArea, e.Location));
					return;
				}

				if (ShowTradeBeads)
				{
					DetectTradeBead(e.X, e.Y);

					if (cci == 0 && BeadArrowUnderMouse)
					{
						ShowTradeBeadsOnAxis = !ShowTradeBeadsOnAxis;
						LoadAndSetupCharts(false);
						return;
					}

					// A left click on a bead's cancel mark empties that slot by setting its Price
					// to 0, the value used for an unused slot.
					if (cci == 0 && e.Button == System.Windows.Forms.MouseButtons.Left && CurrentTradeBeadCancel != -1)
					{
						TradeBeads[CurrentTradeBeadCancel].Price = 0;
						Charts[0].RefreshChart(true);
						SetCurrentBeadsAndNotify();

						LoadAndSetupCharts(false);

						return;
					}

					// A right click opens the bead editor in two cases: with beads drawn in the
					// chart, when X lies strictly between TradeBeadsLeftX and TradeBeadsRightX;
					// with beads on the axis, when a bead is under the mouse.
					if ((cci == 0 && e.Button == System.Windows.Forms.MouseButtons.Right && !ShowTradeBeadsOnAxis &&
						e.X > TradeBeadsLeftX && e.X < TradeBeadsRightX) ||
						(cci == 0 && e.Button == System.Windows.Forms.MouseButtons.Right && ShowTradeBeadsOnAxis && CurrentTradeBead != -1))
					{
						// The editor works on EditBeads. Its contents are written back into
						// TradeBeads and the chart refreshed only if the callback reports OK, so a
						// cancelled edit leaves the beads as they were.
						Action<bool> HandleEditResults = (bool HitOK) =>
						{
							if (HitOK)
							{
								EditBeads.CopyTo(TradeBeads, 0);
								Charts[0].RefreshChart();
								SetCurrentBeadsAndNotify();
							}
						};
						EditBeads = TradeBeads.ToArray();
						TradeBeadsEditor.ShowEditor(this, EditBeads, HandleEditResults, e.Location);

						return;
					}

					if (cci == 0 && e.Button == System.Windows.Forms.MouseButtons.Left && CurrentTradeBeadLineClick != 0)
					{
						if (IsDraggingBead >= 0) return;
						// A bead is added only if no bead already has the clicked price. The
						// match's Price is 0 when none is found, and the new price then goes into
						// the first slot whose Price is 0. If all TRADEBEADS_MAX slots are taken,
						// nothing is added, but the chart is still refreshed.
						if (TradeBeads.FirstOrDefault(a => a.Price == CurrentTradeBeadLineClick).Price == 0)
						{
							for (int i = 0; i < TRADEBEADS_MAX; i++)
							{
								if (TradeBeads[i].Price == 0)
								{
									TradeBeads[i].Price = CurrentTradeBeadLineClick;
									SetCurrentBeadsAndNotify();
									LoadAndSetupCharts(false);
									break;
								}
							}

							Charts[0].RefreshChart(true);
						}

						return;
					}
				}

				if (cci == 0 && e.Button == System.Windows.Forms.MouseButtons.Right &&
					ShowPace)
				{
					// Drag box 4 holds the pace display and drag box 6 holds max pain. The editor
					// opens at the box's lower edge.
					Rectangle pr = DragBoxes[4].BoxRect;
					if (MouseActionChart == mainChart && pr.Contains(e.Location))
					{
						Point p = mainChart.PointToScreen(new Point(pr.Left, pr.Bottom));
						PaceEdit(p);
						return;
					}
				}

				if (cci == 0 && e.Button == System.Windows.Forms.MouseButtons.Right &&
					ShowMaxPain && IsUSStockSymbol)
				{
					Rectangle pr = DragBoxes[6].BoxRect;
					if (MouseActionChart == mainChart && pr.Contains(e.Location))
					{
						Point p = new Point(pr.Center().X, pr.Bottom );
						MaxPainEdit(p);
						return;
					}
				}

				// The interest tree menu opens on a right click over a highlighted entry or inside
				// InterestTreeArea, and only for US stock symbols.
				if (cci == 0 && (InterestTreeHighlighted.Item1 != 0 || InterestTreeArea.Contains(e.X, e.Y)) && (e.Button == System.Windows.Forms.MouseButtons.Right &&
					ShowInterestTree && IsUSStockSymbol))
				{
					var pnt = new Point(e.X, e.Y);
					InterestTreeMenuShowPoint = pnt;
					InterestTreeMenu.Show(mainChart, pnt, ToolStripDropDownDirection.BelowRight);

					return;
				}

				if (ClickedOnDraw && e.Button == System.Windows.Forms.MouseButtons.Right)
				{
					EditCurrentlySelectedDrawItem(sender, e.X, e.Y);
					return;
				}

				// The Y axis strip is on whichever side the axis is drawn. With the right axis
				// visible it runs from the plot's right edge to the window's right edge; otherwise
				// it runs from 0 to the plot's left edge.
				Rectangle mainChartYAxisPortion = cr;
				if (mainChart.Axes.Right.Visible)
				{
					mainChartYAxisPortion.X = cr.Right;
					mainChartYAxisPortion.Width = ClientRectangle.Right - mainChartYAxisPortion.X;
				}
				else
				{
					mainChartYAxisPortion.X = 0;
					mainChartYAxisPortion.Width = cr.Left;
				}
				if (MouseActionChart == mainChart && e.Button == System.Windows.Forms.MouseButtons.Right && mainChartYAxisPortion.Contains(e.Location))
				{
					YAxisMenu.Show(mainChart, new Point(e.X, e.Y),
						mainChart.Axes.Right.Visible ? ToolStripDropDownDirection.BelowLeft : ToolStripDropDownDirection.BelowRight);
					return;
				}

				Rectangle mainChartChartRectangle = mainChart.Chart.AdjustedChartRect;
				BottomAxisRectangle = new Rectangle(mainChartChartRectangle.Left, mainChartChartRectangle.Bottom + 1,
					mainChartChartRectangle.Right, mainChart.Height - mainChartChartRectangle.Bottom);
				if (MouseActionChart == mainChart && e.Button == System.Windows.Forms.MouseButtons.Right && BottomAxisRectangle.Contains(e.Location))
				{
					XAxisMenu.Show(mainChart, new Point(e.X, e.Y), ToolStripDropDownDirection.AboveRight);
					return;
				}

				if (MouseActionChart == mainChart)
				{
					if (DragBoxGearBoxClick(e.Location)) return;
				}

				ChartIndicator ci = IndLegendClicked(sender as TChart, e.Location);

				// MouseOverLegend values -99 and -98 are the news and borrow legend icons. Their
				// windows open on background tasks with exceptions logged. Neither branch returns,
				// so the checks below still run for the same click.
				if (MouseOverLegendChartNum == 0 && MouseOverLegend == -99 && 
					Charts != null && 
					e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					// Chart NEWS
					Task.Factory.StartNew(() =>
					{
						MTSettings.ShowNewsWindow(Symbol, SymbolLinkColor);
					}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).LogExceptions();
				}

				if (MouseOverLegendChartNum == 0 && MouseOverLegend == -98 && 
					Charts != null && 
					e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					// Chart BORROW
					if ((Borrow.Which & LocateReserve.HTBIcons.Fail) != 0)
					{
						Task.Factory.StartNew(() =>
						{
							MTSettings.ShowImbalanceWindow(Symbol, false);
						}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).LogExceptions();
					}
					else 
						Task.Factory.StartNew(() =>
					{
						string acctKey = null;
						if (Account != null && TradingEnabled) acctKey = Account.AccountKey;

						MTSettings.ShowLocateReserve(StrSymbol, acctKey);
					}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).LogExceptions();
				}

				// A chart number above -100 and a legend index of zero or more mean the mouse is
				// over an indicator legend entry.
				if (MouseOverLegendChartNum > -100 && MouseOverLegend >= 0 && Charts != null)
				{
					var ind = Charts[MouseOverLegendChartNum].Indicators[MouseOverLegend];
					if (ind != null)
					{
						if (e.Button == System.Windows.Forms.MouseButtons.Left && (ci != null || MTSettings.CHART_IndEditAction == IndicatorEditHandling.SingleClick))
						{
							// Editing is suppressed when the click comes within
							// MinTimeFor600000ticks of CapsuleButtonClicked, measured in DateTime
							// ticks, so the capsule button click does not also start an indicator
							// edit.
							if (Math.Abs(CapsuleButtonClicked - DateTime.Now.Ticks) > MinTimeFor600000ticks)
							{
								// If an indicator editor host already exists it is focused instead
								// of opening a second editor.
								if (indHost != null)
								{
									indHost.Focus();
									return;
								}

								IndEdit(ind, e.X, e.Y);
							}
						}
						else if (e.Button == MouseButtons.Right && ci != null)
						{
							Point p = (sender as Control).PointToScreen(e.Location);
							IndicatorMenu.Tag = ci;
							IndicatorMenu.Show(p);
							return;
						}
					}
				}

				// A right click that reached this point and is not on a drawing opens the main
				// popup at the screen mouse position. CalculateDropDownDirection may move that
				// point and picks the direction.
				if (!ClickedOnDraw && (e.Button == System.Windows.Forms.MouseButtons.Right))
				{
					if (MainPopupMenu != null)
					{
						MainPopupMenuPreload = true;
						MainMenuLocation = new Point(e.X, e.Y);
						var p = MousePosition;
						var d = MTUtil.CalculateDropDownDirection(ref p, MainPopupMenu.DisplayRectangle, ToolStripDropDownDirection.BelowRight);
						MainPopupMenu.Show(p, d);
					}

					return;
				}

				DrawItemSelectedChanged();
			}
			catch (Exception ex)
			{
				var log = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed) log |= MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, log, null, null, ex);
			}
		}

		/// <summary>
		/// Either copies the selected drawing item, shifted slightly or mirrored, or adds
		/// TakeThisOne as given. The item is registered in the shared drawing store and in the
		/// chart, and becomes the new selection.
		/// </summary>
		private void CopyCurrentlySelectedDrawItem(bool MirrorIt, ChartDrawItem TakeThisOne = null)
		{
			if (DrawingItemSelectedChartNum == -999) return;
			if (DrawingItemSelectedNum == -1) return;

			ChartDrawItem newItem = (TakeThisOne != null) ? TakeThisOne : Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum].Copy();

			// Alert status is read before the copy is changed, so the new line can be made an
			// alert at the end.
			bool isAlert = newItem is ChartDrawItem_Line && !String.IsNullOrEmpty(((ChartDrawItem_Line)newItem).AlertID);

			// The copy is not tied to its source: the ConfigHLine anchor and flag are cleared, it
			// starts on page 0 and has no extension item.
			if ((newItem.Flags & DrawItemFlags.ConfigHLine) != 0) newItem.Coords[3] = new DrawItem.AnchorCoord();
			newItem.Flags &= ~(DrawItemFlags.ConfigHLine);
			newItem.FilePage = 0;
			newItem.ExtensionItem = -1;

			if (TakeThisOne == null)
			{
				Axis ax = (Charts[DrawingItemSelectedChartNum].TheChart.Axes.Left.Visible) ?
							Charts[DrawingItemSelectedChartNum].TheChart.Axes.Left :
							Charts[DrawingItemSelectedChartNum].TheChart.Axes.Right;
				int kx = ax.CalcPosValue(newItem.Coords[0].Y);
				double cval = ax.CalcPosPoint(kx - 8) - newItem.Coords[0].Y;

				// Mirroring swaps the Y values of the first two anchors, which flips a two-point
				// item vertically within the same price range.
				if (MirrorIt)
				{
					double tmp1 = newItem.Coords[1].Y;
					newItem.Coords[1].Y = newItem.Coords[0].Y;
					newItem.Coords[0].Y = tmp1;
				}
				else
				{
					int cx = 10;
					int cy = 10;

					// Pixel coordinates move by 10 pixels each way. For a two-point item whose X
					// and Y grow together, cx becomes -10 so the copy moves off the line instead
					// of along it. Example: (0,0)-(100,100) becomes (-10,10)-(90,110), not
					// (10,10)-(110,110).
					if (newItem.RelevantCoords == 2 && ((newItem.PixelCoord[0].X < newItem.PixelCoord[1].X &&
						newItem.PixelCoord[0].Y < newItem.PixelCoord[1].Y) ||
						(newItem.PixelCoord[0].X > newItem.PixelCoord[1].X &&
						newItem.PixelCoord[0].Y > newItem.PixelCoord[1].Y))) cx = -10;

					for (int i = 0; i < newItem.RelevantCoords; i++)
					{
						newItem.PixelCoord[i].X += cx;
						newItem.PixelCoord[i].Y += cy;
					}

					newItem.CalcRotation();
					// Rotated pixel coordinates are recalculated after CalcRotation, so hit
					// testing and drawing use the moved points.
					for (int i = 0; i < newItem.RelevantCoords; i++) newItem.RotatedPixelCoord[i] = newItem.RotatePoint(newItem.PixelCoord[i]);

					Charts[DrawingItemSelectedChartNum].SetDrawingItem(newItem, false, false, true);
				}
			}

			// The store is updated under SDRAWLock, and only if MTSettings.SDRAW is not null.
			lock (MTSettings.SDRAWLock)
			{
				SDraw sd = MTSettings.SDRAW;
				if (sd != null) sd.AddDrawItem(DrawListSymbol, newItem, 0);
			}

			Charts[DrawingItemSelectedChartNum].ChartDrawItems.Add(newItem);
			// The selection moves to the copy, which is now the last item in the chart's list.
			DrawingItemSelectedNum = Charts[DrawingItemSelectedChartNum].ChartDrawItems.Count - 1;

			DrawingItemSelectedDrawingID = Charts[DrawingItemSelectedChartNum].DrawingID;

			Charts.RefreshAll(true);

			NotifyDrawItemChanges();

			// MakeCurrentLineAnAlert works on the current selection, which now points to the copy.
			if (isAlert)
			{
				MakeCurrentLineAnAlert(true);
			}
		}

		private void EditCurrentlySelectedDrawItem(object sender, int X, int Y)
		{
			if (DrawingItemSelectedChartNum == -999) return;
			if (DrawingItemSelectedNum == -1) return;

			// The editor is created once and reused, so its event handlers are attached only once.
			if (DrawEditor == null)
			{
				DrawEditor = new AnnotationParamEditor();
				DrawEditor.PropertyChanged += DrawEditor_PropertyChanged;
				DrawEditor.EditorClosed += DrawEditor_EditorClosed;
			}

			var draw = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum];
			EditingItem = draw;
			draw.BeingEdited = true;
			
			// Only a horizontal line on the main chart counts as a horizontal line here.
			bool horzLine = DrawingItemSelectedChartNum == 0 && draw.DrawType == DrawType.Line && draw.IsHorizontal;
			DrawEditor.SetParams(Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemSelectedNum], 
				DrawingItemSelectedChartNum == 0 && ((Intraday && ChartData.ChartIsTimeBased) | (horzLine) || !Intraday),
				Intraday,
				horzLine && (draw.Flags & DrawItemFlags.ConfigHLine) != 0  && (!Intraday || !ChartData.ChartIsTimeBased));

			DrawEditor.ColorSetID = ColorSetID;
			DrawEditor.ChartBackgroundColor = ChartBackgroundColor;

			Point p;
			// With no sender, X and Y are taken as screen coordinates already; otherwise they are
			// converted from the sender's client coordinates.
			if (sender == null)
			{
				p = new Point(X, Y);
			}
			else
			{
				Point p1 = (sender as Control).PointToScreen(new Point(X, Y));
				p = new Point(p1.X, p1.Y);
			}

			// The pending change counter is cleared before showing, so edits from an earlier
			// session are not counted.
			DrawEditorPropChangedPending = 0;
			DrawEditor.Show(this, p, ToolStripDropDownDirection.BelowRight);
		}
	}
}
